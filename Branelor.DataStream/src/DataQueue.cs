using System;
using System.Collections.Generic;
using System.Threading;

namespace Branelor.DataStream
{
    /// <summary>
    /// A state change of a data queue.
    /// </summary>
    public class DataQueueState : EventArgs
    {
        public enDataQueueState State { get; private set; }

        /// <summary>
        /// Time of the change (DateTime ticks).
        /// </summary>
        public long TimeStamp { get; private set; }

        public DataQueueState(enDataQueueState state, long timeStamp)
        {
            State = state;
            TimeStamp = timeStamp;
        }
    }

    /// <summary>
    /// The periodic report of a running data queue: how many items wait in it.
    /// </summary>
    public class DataQueueWatchdog : EventArgs
    {
        public long TimeStamp { get; private set; }
        public long DataQueueSize { get; private set; }

        public DataQueueWatchdog(long timeStamp, long dataQueueSize)
        {
            TimeStamp = timeStamp;
            DataQueueSize = dataQueueSize;
        }
    }

    /// <summary>
    /// A first-in first-out queue with its own worker thread: after Start, EvtData is raised on
    /// that thread once per item in the order they were added. EvtState reports Started and
    /// Finished, and EvtWatchdog reports the queue size while the queue runs.
    /// </summary>
    public class DataQueue<T>
    {
        /// <summary>
        /// Period of the watchdog reports (ms).
        /// </summary>
        private const int watchdogPeriod = 100;

        private readonly Queue<T> queue = new Queue<T>();
        private readonly object sync = new object();
        private Thread worker;
        private Timer watchdog;
        private bool finishRequested;
        private bool breakRequested;

        public event EventHandler<T> EvtData;
        public event EventHandler<DataQueueState> EvtState;
        public event EventHandler<DataQueueWatchdog> EvtWatchdog;

        public string Name { get; set; }

        public DataQueue()
        {
            Name = "DataQueue";
        }

        /// <summary>
        /// Adds an item; safe from any thread.
        /// </summary>
        public void Add(T item)
        {
            lock (sync)
            {
                queue.Enqueue(item);
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// Starts the worker thread. While it still runs (a Finish or Break not yet reached), it
        /// is kept and goes on.
        /// </summary>
        public void Start()
        {
            lock (sync)
            {
                finishRequested = false;
                breakRequested = false;
                if (worker != null)
                {
                    return;
                }
                worker = new Thread(Run) { IsBackground = true, Name = Name };
                watchdog = new Timer(OnWatchdog, null, watchdogPeriod, watchdogPeriod);
                worker.Start();
            }
        }

        /// <summary>
        /// Stops the worker once every queued item has been handed on.
        /// </summary>
        public void Finish()
        {
            lock (sync)
            {
                finishRequested = true;
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// Stops the worker at once; queued items are dropped.
        /// </summary>
        public void Break()
        {
            lock (sync)
            {
                breakRequested = true;
                queue.Clear();
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// Drops the queued items; the worker keeps running.
        /// </summary>
        public void Clear()
        {
            lock (sync)
            {
                queue.Clear();
            }
        }

        private void Run()
        {
            EvtState?.Invoke(this, new DataQueueState(enDataQueueState.Started, DateTime.Now.Ticks));
            while (true)
            {
                T item;
                lock (sync)
                {
                    while (queue.Count == 0 && !finishRequested && !breakRequested)
                    {
                        Monitor.Wait(sync);
                    }
                    if (breakRequested || queue.Count == 0)
                    {
                        watchdog.Dispose();
                        worker = null;
                        break;
                    }
                    item = queue.Dequeue();
                }
                EvtData?.Invoke(this, item);
            }
            EvtState?.Invoke(this, new DataQueueState(enDataQueueState.Finished, DateTime.Now.Ticks));
        }

        private void OnWatchdog(object state)
        {
            long size;
            lock (sync)
            {
                if (worker == null)
                {
                    return;
                }
                size = queue.Count;
            }
            EvtWatchdog?.Invoke(this, new DataQueueWatchdog(DateTime.Now.Ticks, size));
        }
    }
}
