/*
 * Turns a double block into a boolean mask by comparing each value with a fixed threshold,
 * choosing the comparison by direction.
 */
using Branelor.DataStream;

namespace ZenviLia.BlockAggregation
{
    public class Threshold : Aggregation<DataBlock<double>, DataBlock<bool>>
    {
        private readonly bool _direction;
        private readonly double _threshold;

        public Threshold(double threshold, bool direction)
        {
            _threshold = threshold;
            _direction = direction;
        }

        public override DataBlock<bool> Apply(DataBlock<double> source)
        {
            // When direction is false the threshold is negated, so a threshold of 2 tests against
            // -2.
            return _direction ? source.IsGreater(_threshold) : source.IsSmaller(-_threshold);
        }
    }
}
