/*
 * Input tools receive data through Work, which queues it when asynchronous, or else calls
 * HandleData directly on the caller's thread.
 */
using System;

namespace Branelor.CMOS.Base
{
    public abstract class ToolInQueueBase<T> : ToolQueueBase<T>
    {
        public ToolInQueueBase(int id, string name, Guid guid, bool asynchron = true)
            : base (id, name, guid, asynchron)
        {

        }

        public void Work(T packets)
        {
            if (Asynchron)
                dataQueue.Add(packets);
            else
                HandleData(packets);
        }
    }
}
