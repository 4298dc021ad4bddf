/*
 * Divides each 1D slice along Axis by its own population standard deviation, so each scaled slice
 * ends with std 1.
 */
using System;
using Branelor.DataStream;

namespace ZenviLia
{
    public class StdScalingFilter : IFilter
    {
        public int Axis { get; set; }

        public StdScalingFilter(int axis)
        {
            Axis = axis;
        }

        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            source.ApplyAlongAxis((x, y, z) => Scale(x), Axis, progress);
        }

        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        private void Scale(double[] source)
        {
            var std = FilterMath.Std(source);
            // A constant slice has std 0 and is left unchanged rather than divided by zero.
            if(std == 0)
                return;
            for(var j = 0; j < source.Length; j++)
                source[j] /= std;
        }
    }
}
