using Branelor.DataStream;

namespace ZenviLia.TimeAggregation
{
    /// <summary>
    ///     Calculate temporal mean of 3D data block. Always aggregate along dim0.
    /// </summary>
    public class TimeMean : Aggregation<DataBlock<double>, double[,]>
    {
        public override double[,] Apply(DataBlock<double> source)
        {
            // Gives one mean per (row, column); an empty time axis yields NaN.
            return source.AggregateAlongAxis((data, col, row) => FilterMath.Mean(data), 0);
        }
    }
}
