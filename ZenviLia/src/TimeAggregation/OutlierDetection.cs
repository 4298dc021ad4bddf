using Branelor.DataStream;

namespace ZenviLia.TimeAggregation
{
    public class OutlierDetection : Aggregation<DataBlock<double>, bool[,]>
    {
        private readonly double _threshold;
        private readonly TimeStd _timeStd = new TimeStd();

        public OutlierDetection(double threshold = 5.0)
        {
            _threshold = threshold;
        }

        public override bool[,] Apply(DataBlock<double> source)
        {
            var result = new bool[source.Dims[1], source.Dims[2]];

            var tempStd = _timeStd.Apply(source);
            // A channel is flagged when its std exceeds the mean of all channel stds by more than
            // threshold times their spread.
            var stdTotal = FilterMath.Std(FilterMath.Flatten(tempStd));
            var limit = FilterMath.Mean(tempStd) + _threshold*stdTotal;

            for(var i = 0; i < source.Dims[1]; i++)
            for(var j = 0; j < source.Dims[2]; j++)
                result[i, j] = (tempStd[i, j] > limit);
            return result;
        }
    }
}
