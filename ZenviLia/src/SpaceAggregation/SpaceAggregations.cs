/*
 * Reduces each frame of a block to a single number, its spatial standard deviation or mean, and
 * returns one value per frame.
 */
using Branelor.DataStream;

namespace ZenviLia.SpaceAggregation
{
    public class SpaceStd : Aggregation<DataBlock<double>, double[]>
    {
        public override double[] Apply(DataBlock<double> source)
        {
            return source.AggregateFromFrames((data, time) => FilterMath.Std(data));
        }
    }

    public class SpaceMean : Aggregation<DataBlock<double>, double[]>
    {
        public override double[] Apply(DataBlock<double> source)
        {
            return source.AggregateFromFrames((data, time) => FilterMath.Mean(data));
        }
    }
}
