/*
 * Reports a tool's queue limit setting, meaning whether limiting is on and the item count above
 * which the queue is cleared; it is raised when an asynchronous tool starts.
 */
using System;

namespace Branelor.CMOS.Base
{
    public class QueueLimitEventArgs : EventArgs
    {
        public int ID { get; private set; }
        public string Name { get; private set; }
        public bool DataQueueLimited { get; private set; }
        public long DataQueueMaxSize { get; private set; }

        public QueueLimitEventArgs(int id, string name, bool dataQueueLimited, long dataQueueMaxSize)
        {
            ID = id;
            Name = name;
            DataQueueLimited = dataQueueLimited;
            DataQueueMaxSize = dataQueueMaxSize;
        }
    }
}
