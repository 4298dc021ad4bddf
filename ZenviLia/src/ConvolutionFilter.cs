/*
 * Filters a DataBlock along one axis by padding each 1D slice with the chosen border handling and
 * convolving it with Kernel through FilterMath.
 */
using System;
using Branelor.DataStream;

namespace ZenviLia
{
    /// <summary>
    ///     Naive Convolution Filter which convolves an arbitrary kernel row by row.
    /// </summary>
    public class ConvolutionFilter : IFilter
    {
        public ConvolutionFilter(int axis, BorderHandlingMethod borderHandling, double[] kernel)
        {
            this.Kernel = kernel;
            this.BorderHandling = borderHandling;
            this.Axis = axis;
        }

        protected BorderHandlingMethod BorderHandling { get; set; }

        protected int Axis { get; set; }

        public double[] Kernel { get; set; }

        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            // Padding by Kernel.Length / 2 per side makes up the length Convolve1D trims. A 5-tap
            // kernel on 10 samples gives 14, then 10 again. Even-length kernels throw
            // ArgumentException.
            source.ApplyAlongAxis(x => FilterMath.Convolve1D(FilterMath.ExtendBorders(x, BorderHandling, Kernel.Length / 2), Kernel), Axis, progress);
        }
    }
}
