/*
 * Common core for queue-based tools: an asynchronous tool owns a DataQueue and turns its data,
 * state and watchdog events into HandleData calls and its own tool-tagged events, while a
 * synchronous tool has no queue and its Start, Finish and Break skip queue work. Callers set the
 * queue limit, then call Start, which runs Initialize before starting the queue, and end with
 * Finish or Break.
 */
using System;
using Branelor.DataStream;

namespace Branelor.CMOS.Base
{
    public abstract class ToolQueueBase<T>
    {
        /// <summary>
        /// Stays null for synchronous tools; Start, Finish and Break check Asynchron before
        /// touching it.
        /// </summary>
        protected DataQueue<T> dataQueue;
        private bool dataQueueLimit;
        private long maxDataQueueSize;
        protected enToolState toolState;
       
        protected abstract void HandleData(T packet);
        public abstract void Initialize();

        public event Action<ToolStateEventArgs> EvtToolState;
        public event Action<QueueStateEventArgs> EvtQueueState;
        public event Action<QueueWatchdogEventArgs> EvtQueueWatchdog;
        public event Action<QueueLimitEventArgs> EvtQueueLimit;
        public event Action<ProgressEventArgs> EvtProgress;

        public int ID { get; private set; }
        public string Name { get; set; }
        public Guid Guid { get; private set; }

        public bool Asynchron { get; private set; }

        public bool Watchdog { get; set; }
        /// <summary>
        /// delta time to send the next watchdog message as long as queue is filling up
        /// </summary>
        public long WatchdogTick { get; set; }

        public ToolQueueBase(int id, string name, Guid guid, bool asynchron)
        {
            ID = id;
            Guid = guid;
            Name = name;
            Asynchron = asynchron;

            if (Asynchron)
            {
                // Name is copied to the queue here, so a later change to the tool's Name does not
                // reach the queue.
                dataQueue = new DataQueue<T>();
                dataQueue.Name = Name;

                dataQueue.EvtData += OnDataQueueEvtData;
                dataQueue.EvtState += OnDataQueueEvtState;
                dataQueue.EvtWatchdog += OnDataQueueEvtWatchdog;
            }
        }

        public void SetToolState(enToolState state)
        {
            toolState = state;

            EvtToolState?.Invoke(new ToolStateEventArgs(ID, Name, toolState));
        }
        protected void NotifyProgress(int toolID, DataStream.enStreamType streamType, Guid stream, long timeStamp)
        {
            EvtProgress?.Invoke(new ProgressEventArgs(toolID, streamType, stream, timeStamp));
        }

        private void OnDataQueueEvtState(object sender, DataQueueState e)
        {
            // Only Started and Finished are forwarded; any other queue state is dropped.
            if (e.State == enDataQueueState.Started)
            {
                EvtQueueState?.Invoke(new QueueStateEventArgs(e.TimeStamp, ID, Name, enQueueState.DataQueueStarted));
            }
            if (e.State == enDataQueueState.Finished)
            {
                EvtQueueState?.Invoke(new QueueStateEventArgs(e.TimeStamp, ID, Name, enQueueState.DataQueueFinished));
            }
        }

        private void OnDataQueueEvtWatchdog(object sender, DataQueueWatchdog e)
        {
            EvtQueueWatchdog?.Invoke(new QueueWatchdogEventArgs(e.TimeStamp, ID, Name, e.DataQueueSize));

            // test for queue overloaded:
            if (dataQueueLimit && e.DataQueueSize > maxDataQueueSize)
            {
                // With the limit on and a max of 1000, a watchdog size of 1500 clears the queue
                // and reports DataQueueCleared; a size of exactly 1000 does not.
                dataQueue.Clear();
                EvtQueueState?.Invoke(new QueueStateEventArgs(e.TimeStamp, ID, Name, enQueueState.DataQueueCleared));
            }
        }

        /// <summary>
        /// Call before Start: the watchdog handler reads these values, and Start reports them once
        /// through EvtQueueLimit.
        /// </summary>
        public void SetDataQueueLimit(bool enable, long  maxItems)
        {
            dataQueueLimit = enable;
            maxDataQueueSize = maxItems;
        }


        private void OnDataQueueEvtData(object sender, T data)
        {
            HandleData(data);
        }

        public void Start()
        {
            // Initialize runs first in both modes, before the queue starts delivering data.
            Initialize();
            if (Asynchron)
            {
                EvtQueueLimit?.Invoke(new QueueLimitEventArgs(ID, Name,  dataQueueLimit,  maxDataQueueSize));
                dataQueue.Start();
            }
        }
        public void Finish()
        {
            if (Asynchron)
                dataQueue.Finish();
        }

        public void Break()
        {
            if (Asynchron)
                dataQueue.Break();
        }
    }
}
