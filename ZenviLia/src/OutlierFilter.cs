/*
 * Zeroes every axis-0 trace at a position the outlier detection flags, optionally reusing the
 * first mask it computed.
 */
using Branelor.DataStream;
using System;

namespace ZenviLia
{
    public class OutlierFilter : IFilter
    {
        private TimeAggregation.OutlierDetection _outDetection;
        private bool[,] _outlier;
        private bool _useStore;
        public OutlierFilter(double threshold = 5, bool useStore = true)
        {
            _useStore = useStore;
            _outDetection = new TimeAggregation.OutlierDetection(threshold);
        }

        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            // With useStore, the mask from the first block is kept for later blocks, which need
            // matching Dims[1] and Dims[2].
            if (!_useStore || _outlier == null)
                _outlier = _outDetection.Apply(source);

            // Axis 0 gives y = i1 and z = i2.
            source.ApplyAlongAxis((x, y, z) => { if (_outlier[y, z]) for (var i = 0; i < x.Length; i++) x[i] = 0; } , 0, progress);
        }

        public void Apply(DataBlock<double> source)
        {
            this.Apply(source, null);
        }
    }
}
