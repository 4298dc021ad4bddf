using System;
using Branelor.DataStream;

namespace ZenviLia
{
    public class OffsetFilter : IFilter
    {
        private readonly int _axis;
        private double[,] _offsetStore;
        private bool _useStore;

        public OffsetFilter(int axis, bool useStore = true)
        {
            _axis = axis;
            _useStore = useStore;
        }

        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            // With the store enabled, only the first call measures offsets; later calls reuse
            // them, so a block with other dimensions can index outside the stored grid. The store
            // holds one offset per pair of fixed indices that ApplyAlongAxis passes for the axis.
            if(_offsetStore == null || !_useStore)
            {
                _offsetStore = new double[source.Dims[_axis == 1 ? 0 : 1], source.Dims[_axis == 2 ? 0 : 2]];

                source.ApplyAlongAxis((data, col, row) => CorrectOffset(data, col, row), _axis, progress);
            }
            else
                source.ApplyAlongAxis((data, col, row) => CorrectStoredOffset(data, col, row), _axis, progress);
        }

        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        private void CorrectOffset(double[] source, int col, int row)
        {
            // Mean of the full trace along _axis. For {2,4,6} the mean is 4 and the result is
            // {-2,0,2}.
            var mean = FilterMath.Mean(source);

            for(var j = 0; j < source.Length; j++)
            {
                source[j] -= mean;
                _offsetStore[col, row] = mean;
            }
        }

        private void CorrectStoredOffset(double[] source, int col, int row)
        {
            for (var i = 0; i < source.Length; i++)
                source[i] -= _offsetStore[col, row];
        }
    }
}
