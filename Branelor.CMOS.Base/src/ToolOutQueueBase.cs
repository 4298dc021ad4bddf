/*
 * Output tools push produced data into their own queue, from which it reaches HandleData through
 * the queue's data event.
 */
using System;

namespace Branelor.CMOS.Base
{
    public abstract class ToolOutQueueBase<T> : ToolQueueBase<T>
    {
        public ToolOutQueueBase(int id, string name, Guid guid, bool asynchron = true)
            : base (id, name, guid, asynchron)
        { }

        protected void AddToQueue(T data)
        {
            dataQueue.Add(data);
        }
    }
}
