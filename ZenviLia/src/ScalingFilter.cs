using Branelor.DataStream;
using System;

namespace ZenviLia
{
    /// <summary>
    /// Only one factor array is set, depending on the constructor; factors are indexed [column,
    /// row] and must cover the block's dims 1 and 2.
    /// </summary>
    public class ScalingFilter : IFilter
    {
        /// <summary>
        /// Stores which specialized Filterfunction to use
        /// </summary>
        bool use_lFactors, use_dFactors;

        /// <summary>
        /// Filter factors for scaling
        /// </summary>
        readonly double[,] dFactors;
        /// <summary>
        /// Each product converts the Int64 factor to double, so factors above 2^53 lose precision.
        /// </summary>
        readonly Int64[,] lFactors;

        /// <summary>
        /// Filter, scaling every trace by its floating point factor
        /// </summary>
        /// <param name="factors"></param>
        public ScalingFilter(double[,] factors)
        {
            dFactors = factors;
            use_dFactors = true;
        }

        /// <summary>
        /// Filter, designed to save some computation time if all scaling factors are integer
        /// </summary>
        /// <param name="factors"></param>
        public ScalingFilter(Int64[,] factors)
        {
            lFactors = factors;
            use_lFactors = true;
        }

        public void Apply(DataBlock<double> source, IProgress<int> progress = null)
        {
            // The double factors take priority when checking which constructor was used.
            if (use_dFactors)
                source.ApplyAlongAxis(Scale_dFactor, 0, progress);
            
            else if (use_lFactors)
                source.ApplyAlongAxis(Scale_lFactor, 0, progress);
        }

        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        private void Scale_dFactor(double[] trace, int col, int row)
        {
            // Each trace is multiplied in place; ApplyAlongAxis then writes it back into the
            // block.
            for (int i = 0; i < trace.Length; i++)
                trace[i] *= dFactors[col,row];
        }

        private void Scale_lFactor(double[] trace, int col, int row)
        {
            for (int i = 0; i < trace.Length; i++)
                trace[i] *= lFactors[col, row];
        }

    }
}
