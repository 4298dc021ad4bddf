using System.Collections.Generic;
using Branelor.DataStream;

namespace ZenviLia
{
    /// <summary>
    ///     Defines a pipeline of filters defined by IFilter objects.
    /// </summary>
    public class FilterPipeline : List<IFilter>
    {
        /// <summary>
        ///     Applies filters in the order added on top of a copy of the source data block.
        ///     Returns a copy of the filtered datablock
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public DataBlock<double> Apply(DataBlock<double> source)
        {
            // The filters act on the copy, so source is left untouched.
            var dat = new DataBlock<double>(source);

            foreach(var filter in this)
                filter.Apply(dat);
            return dat;
        }

        /// <summary>
        ///     Applies filters in the order added inplace of the source data block.
        ///     The source datablock contains the filtered data after the operation
        /// </summary>
        /// <param name="sourceSensorData">Input Sensor data</param>
        public void ApplyInplace(DataBlock<double> sourceSensorData)
        {
            // Filters run in list order and each one sees the previous filter's output.
            foreach(var filter in this)
                filter.Apply(sourceSensorData);
        }
    }
}
