/*
 * Carries one watchdog sample of a tool's data queue: the queue's timestamp, the tool's ID and
 * name, and how many items were waiting.
 */
using System;

namespace Branelor.CMOS.Base
{
    public class QueueWatchdogEventArgs : EventArgs
    {
        public long TimeStamp { get; private set; }
        public int ID { get; private set; }
        public string Name { get; private set; }
        public long DataQueueSize { get; private set; }

        public QueueWatchdogEventArgs(long timeStamp, int id, string name, long dataQueueSize)
        {
            TimeStamp = timeStamp;
            ID = id;
            Name = name;
            DataQueueSize = dataQueueSize;
        }
    }
}
