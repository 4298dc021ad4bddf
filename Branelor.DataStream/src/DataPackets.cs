using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Consecutive samples of one entity (channel, frame or ROI), starting at TimeStamp.
    /// </summary>
    public class DataChunk<T>
    {
        public int ID { get; private set; }
        public long TimeStamp { get; private set; }

        /// <summary>
        /// True for the last chunk of the entity.
        /// </summary>
        public bool Last { get; private set; }
        public T[] Data { get; private set; }

        public DataChunk()
        {
            Data = new T[0];
        }

        public DataChunk(int id, long timeStamp, bool last, T[] data)
        {
            ID = id;
            TimeStamp = timeStamp;
            Last = last;
            Data = data;
        }
    }

    /// <summary>
    /// The chunks of several entities over one time span, keyed by entity.
    /// </summary>
    public class RawDataPacket<T>
    {
        public long From { get; private set; }
        public long To { get; private set; }
        public Dictionary<int, DataChunk<T>> Data { get; private set; }

        public RawDataPacket(long from, long to, Dictionary<int, DataChunk<T>> data)
        {
            From = from;
            To = to;
            Data = data;
        }
    }

    /// <summary>
    /// One event of an event entity.
    /// </summary>
    public class DataEvent<T>
    {
        public int EventID { get; private set; }
        public long TimeStamp { get; private set; }
        public long Duration { get; private set; }
        public bool Last { get; private set; }
        public T[] Data { get; private set; }

        public DataEvent(int eventID, long timeStamp, long duration, bool last, T[] data)
        {
            EventID = eventID;
            TimeStamp = timeStamp;
            Duration = duration;
            Last = last;
            Data = data;
        }
    }

    /// <summary>
    /// One segment (e.g. a spike cut-out) of a segment entity: a snippet per source channel.
    /// </summary>
    public class DataSegment<T>
    {
        public int ID { get; private set; }
        public long TimeStamp { get; private set; }
        public bool Last { get; private set; }
        public Dictionary<int, T[]> Segments { get; private set; }

        public DataSegment(int id, long timeStamp, bool last, Dictionary<int, T[]> segments)
        {
            ID = id;
            TimeStamp = timeStamp;
            Last = last;
            Segments = segments;
        }
    }

    /// <summary>
    /// The time stamps of one time stamp entity between From and To.
    /// </summary>
    public class DataTimeStamp
    {
        public int ID { get; private set; }
        public long From { get; private set; }
        public long To { get; private set; }
        public bool Last { get; private set; }
        public long[] TimeStamps { get; private set; }

        public DataTimeStamp(int id, long from, long to, bool last, long[] timeStamps)
        {
            ID = id;
            From = from;
            To = to;
            Last = last;
            TimeStamps = timeStamps;
        }
    }

    /// <summary>
    /// An average over several stimulations: mean and standard deviation per sample.
    /// </summary>
    public class DataAverage<T>
    {
        public int ID { get; private set; }
        public long TimeStamp { get; private set; }
        public long TickAverage { get; private set; }
        public bool Last { get; private set; }
        public T[] Mean { get; private set; }
        public T[] StdDev { get; private set; }
        public int NumberOfStimulations { get; private set; }

        public DataAverage(int id, long timeStamp, long tickAverage, bool last, T[] mean, T[] stdDev, int numberOfStimulations)
        {
            ID = id;
            TimeStamp = timeStamp;
            TickAverage = tickAverage;
            Last = last;
            Mean = mean;
            StdDev = stdDev;
            NumberOfStimulations = numberOfStimulations;
        }
    }
}
