/*
 * Applies one 1D kernel separably over the two spatial axes. One ConvolutionFilter runs along axis
 * 1, then another along axis 2, both with the same border handling.
 */
using System;
using Branelor.DataStream;

namespace ZenviLia.SpaceFilter
{
    public class GenericSpaceFilter : IFilter
    {
        private readonly ConvolutionFilter _colFilter;
        private readonly ConvolutionFilter _rowFilter;

        public GenericSpaceFilter(BorderHandlingMethod bhand, double[] kernel)
        {
            _colFilter = new ConvolutionFilter(1, bhand, kernel);
            _rowFilter = new ConvolutionFilter(2, bhand, kernel);
        }

        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        /// <summary>
        /// The caller's 0–100 progress is split in halves. The column pass maps i to i / 2, and the
        /// row pass maps it to i / 2 + 50, so 100 from the row pass reports 100.
        /// </summary>
        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            Progress<int> colProg = null;
            if(progress != null)
            {
                colProg = new Progress<int>(i =>
                {
                    progress.Report(i / 2);
                });
            }
            _colFilter.Apply(source, colProg);

            Progress<int> rowProg = null;
            if (progress != null)
            {
                rowProg = new Progress<int>(i =>
                {
                    progress.Report(i / 2 + 50);
                });
            }
            // The row pass works on the block as the column pass left it.
            _rowFilter.Apply(source, rowProg);
        }
    }
}
