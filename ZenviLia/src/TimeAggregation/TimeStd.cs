using Branelor.DataStream;

namespace ZenviLia.TimeAggregation
{
    /// <summary>
    ///     Calculate temporal standard deviation of 3D data block. Always aggregate along dim0.
    /// </summary>
    public class TimeStd : Aggregation<DataBlock<double>, double[,]>
    {
        public override double[,] Apply(DataBlock<double> source)
        {
            // Population std over time for each channel; a constant channel gives 0.
            return source.AggregateAlongAxis((data, col, row) => FilterMath.Std(data), 0);
        }
    }
}
