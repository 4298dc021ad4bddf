using Branelor.DataStream;

namespace ZenviLia.TimeAggregation
{
    /// <summary>
    ///     Calculate the temporal sum. Always aggregated along dim0
    /// </summary>
    public class TimeSum : Aggregation<DataBlock<bool>, double[,]>
    {
        public override double[,] Apply(DataBlock<bool> source)
        {
            // Counts true samples over time for each channel.
            return source.AggregateAlongAxis((data, col, row) => FilterMath.Sum(data), 0);
        }
    }
}
