using System;

namespace Branelor.InstrumentBase
{
    /// <summary>
    /// Watchdog EventArgs Class. Contains the size of the instrument's data queue.
    /// </summary>
    public class WatchdogEventArgs : EventArgs
    {
        /// <summary>
        /// The timestamp of the report.
        /// </summary>
        public long TimeStamp { get; private set; }

        /// <summary>
        /// The Id of the Instrument.
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// The Name of the Instrument.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The number of packets waiting in the queue.
        /// </summary>
        public long DataQueueSize { get; private set; }

        public WatchdogEventArgs(long timeStamp, int id, string name, long dataQueueSize)
        {
            TimeStamp = timeStamp;
            ID = id;
            Name = name;
            DataQueueSize = dataQueueSize;
        }
    }
}
