using System;
using System.Collections.Generic;
using System.Threading;
using Branelor.DataStream;

namespace Branelor.InstrumentBase
{
    /// <summary>
    /// Base for instruments that consume dictionaries of RawDataPacket&lt;T&gt; keyed by buffer id.
    /// When synchronous, Work runs DoWork on the caller's thread. When asynchronous, packets pass
    /// through a DataQueue and DoWork runs from its data event, which can be a different thread, so
    /// derived classes must guard shared state, for example with updateSettings.
    /// </summary>
    public abstract class Instrument<T> where T : struct
    {
        #region public Enums
        /// <summary>
        /// State Enum.
        /// </summary>
        public enum enState
        {
            /// <summary>
            /// When the downstream processing of the instrument starts, this state is Evented
            /// </summary>
            DataQueueStarted,

            /// <summary>
            /// When the downstream processing of the instrument finished, this state is Evented
            /// </summary>
            DataQueueFinished,

            /// <summary>
            /// When the downstream processing of the instrument are cleared by the queue size watchdog, this state is Evented
            /// </summary>
            DataQueueCleared,

            /// <summary>
            /// When the instrument starts to settings update, this state is Evented
            /// </summary>
            UpdateSettings,

            /// <summary>
            /// When the instrument settings update finished, this state is Evented
            /// </summary>
            UpdateSettingsFinished

        }
        #endregion
        #region Events
        /// <summary>
        /// State Event Handler.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Instrument.StateEventArgs</param>
        public delegate void StateEventHandler(object sender, StateEventArgs e);

        /// <summary>
        /// The Instrument Event that is handelt for downstream information.
        /// </summary>
        public event StateEventHandler EvtState;

        /// <summary>
        /// Watchdog Event Handler.
        /// </summary>
        public event Action<WatchdogEventArgs> EvtWatchdog;

        /// <summary>
        /// QueueLimit Settings Event Handler.
        /// </summary>
        public event Action<QueueLimitEventArgs> EvtQueueLimit;

        #endregion

        #region Eventargs Classes 
        /// <summary>
        /// State EventArgs Class. Contains the new State and a time information.
        /// </summary>
        public class StateEventArgs : EventArgs
        {
            /// <summary>
            /// The timestamp of the state change.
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
            /// The State of the Instrument.
            /// </summary>
            public enState State { get; private set; }

            /// <summary>
            /// Constructor for the StateEventArgs 
            /// </summary>
            /// <param name="timeStamp">timeStamp as int64</param>
            /// <param name="id">Instrument's id</param>
            /// <param name="name">Instrument's name</param>
            /// <param name="state">enState of the Instrument</param>
            public StateEventArgs(long timeStamp, int id, string name, enState state)
            {
                TimeStamp = timeStamp;
                ID = id;
                Name = name;
                State = state;
            }
        }

        /// <summary>
        /// QueueLimit EventArgs Class. Contains Information about the Queuesize settings.
        /// </summary>
        public class QueueLimitEventArgs : EventArgs
        {
            /// <summary>
            /// The Id of the Instrument.
            /// </summary>
            public int ID { get; private set; }

            /// <summary>
            /// The Name of the Instrument.
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// The Boolean Setting for the Queue Limit.
            /// </summary>
            public bool DataQueueLimited { get; private set; }

            /// <summary>
            /// The maximum size of the Queue Limit.
            /// </summary>
            public long DataQueueMaxSize { get; private set; }

            /// <summary>
            /// Constructor for the QueueLimit Eventargs.
            /// </summary>
            /// <param name="id">Instrument's id</param>
            /// <param name="name">Instrument's name</param>
            /// <param name="dataQueueLimited">the Boolean Setting for the Queue Limit</param>
            /// <param name="dataQueueMaxSize">the Setting for the Queue Limit</param>
            public QueueLimitEventArgs(int id, string name, bool dataQueueLimited, long dataQueueMaxSize)
            {
                ID = id;
                Name = name;
                DataQueueLimited = dataQueueLimited;
                DataQueueMaxSize = dataQueueMaxSize;
            }
        }
        #endregion

        #region Class Properties
        /// <summary>
        /// True when data processing is asynchron.
        /// </summary>
        public bool Asynchron { get; private set; }

        /// <summary>
        /// ID of this instrument.
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// Name of the instrument.
        /// </summary>
        public string Name { get; set; }
        
        #endregion

        #region Fields

        /// <summary>
        /// Thread bound dataQueue for downstream processing.
        /// </summary>
        private DataQueue<Dictionary<int, RawDataPacket<T>>> dataQueue;

        /// <summary>
        /// Thread bound dataQueue size limit.
        /// </summary>
        private bool dataQueueLimit;

        /// <summary>
        /// Thread bound dataQueue size limit amount.
        /// </summary>
        private long maxDataQueueSize;

        /// <summary>
        /// Use this object for lock(){}. Every derived class is blocked from accesing this fiedl by user setting updates.
        /// </summary>
        protected readonly object updateSettings = new object();
        #endregion

        #region Abstract Methods
        /// <summary>
        /// Derived class must implement this method for each downstream task.
        /// </summary>
        /// <param name="packets">Dictionary with DataStream buffer id's and related RawDataPacket<T> objects</param>
        public abstract void DoWork(Dictionary<int, RawDataPacket<T>> packets);

        /// <summary>
        /// Derived Classes customized function will be called when the instrument is started.
        /// </summary>
        public abstract void Initialize();
        #endregion
        
        #region Constructor - Destructors etc.
        /// <summary>
        /// Constuctor that sets name of dataQueue, when asynchronous.
        /// </summary>
        /// <param name="id">Instrument id</param>
        /// <param name="name">Instrument name</param>
        /// <param name="asynchron">if true, downstream task will be invoked by a separate thread</param>
        public Instrument(int id, string name, bool asynchron)
        {
            this.ID = id;
            this.Name = name;
            Asynchron = asynchron;

            // The queue exists only in asynchronous mode, and all queue access below is guarded by
            // Asynchron so a synchronous instrument never touches the null field.
            if (Asynchron)
            {
                //Instanciate a new Queue
                dataQueue = new DataQueue<Dictionary<int, RawDataPacket<T>>>();
                // Name is copied at construction time; assigning Name later does not rename the
                // queue.
                dataQueue.Name = Name;
                
                //Subscribe for dataevents
                dataQueue.EvtData += OnDataQueueEvtData;
                dataQueue.EvtState += OnDataQueueEvtState;
                dataQueue.EvtWatchdog += OnDataQueueEvtWatchdog;
            }
        }

        /// <summary>
        /// This method handles the event of the dataQueue and checks whether an EvtState subscriper exists. If true, a StateEventArgs object is created and sent.
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">DataQueueState object that was sent as event args</param>
        private void OnDataQueueEvtState(object sender, DataQueueState e)
        {
            // Inform all guys about the current instrument's state
            if (EvtState != null)
            {
                // Downstream task starts
                if (e.State == enDataQueueState.Started)
                {
                    EvtState(this, new StateEventArgs(e.TimeStamp, this.ID, Name, enState.DataQueueStarted));
                }

                // Downstream task finished
                if (e.State == enDataQueueState.Finished)
                {
                    EvtState(this, new StateEventArgs(e.TimeStamp, this.ID, Name, enState.DataQueueFinished));
                }
            }
        }

        /// <summary>
        /// This method handles the event of the dataQueue and checks whether an EvtWatchdog subscriper exists. If true, a WatchdogEventArgs object is created and sent.
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">DataQueueWatchdog object that was sent as event args</param>
        private void OnDataQueueEvtWatchdog(object sender, DataQueueWatchdog e)
        {
            // Inform all guys about the current instrument's queue status
            if (EvtWatchdog != null)
            {
                // The watchdog report is sent before any clearing, so subscribers see the size
                // that triggered it.
                EvtWatchdog(new WatchdogEventArgs(e.TimeStamp, this.ID, Name, e.DataQueueSize));
            }

            // Clear downstream queue if size limit exceeded.
            bool limited;
            long maxSize;
            lock (updateSettings)
            {
                limited = dataQueueLimit;
                maxSize = maxDataQueueSize;
            }
            if (limited)
            {
                // Strictly greater: a queue holding exactly maxDataQueueSize items is kept. With
                // the limit on and a max of 0, any non-empty report clears the queue.
                if (e.DataQueueSize > maxSize)
                {
                    // Queued packets are discarded without reaching DoWork.
                    dataQueue.Clear();
                    if (EvtState != null)
                    {
                        EvtState(this, new StateEventArgs(e.TimeStamp, ID, Name, enState.DataQueueCleared));
                    }
                }
            }
        }

        /// <summary>
        /// This method handles the event of the dataQueue and invokes the DoWork Method. Doesn't care about the sender thread.
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">The Dictionary that was sent as event args</param>
        private void OnDataQueueEvtData(object sender, Dictionary<int, RawDataPacket<T>> e)
        {
            // Runs on whatever thread raises the queue's data event.
            DoWork(e);
        }

        /// <summary>
        /// The SetQueueLimit method tells the instrument to set the downstream-queue to a fix maximum size.
        /// </summary>
        /// <param name="enable">true: the queue will get limited</param>
        /// <param name="maxItems">after this maximum the queueu gets cleared</param>
        public void SetDataQueueLimit(bool enable, long maxItems)
        {
            // Written together under the lock, as the watchdog handler reads them on another thread.
            lock (updateSettings)
            {
                dataQueueLimit = enable;
                maxDataQueueSize = maxItems;
            }
        }

        #endregion

        #region Data-Processing

        /// <summary>
        /// This method is called by the parent thread and passes the packets to the downstream queue or immedently invokes DoWork().
        /// </summary>
        /// <param name="packets">Dictionary with the bufferid of the placeholder object and the def<T>.RawDataPacket</param>
        public void Work(Dictionary<int, RawDataPacket<T>> packets)
        {
            if (Asynchron)
            {
                // Packets are only queued here. Whether they are processed depends on
                // dataQueue.Start having been called through Start.
                dataQueue.Add(packets);
            }
            else
            {
                DoWork(packets);
            }
        }

        #endregion

        #region State control
        /// <summary>
        /// This method starts the downstream processing of the instrument.
        /// </summary>
        public void Start()
        {
            // Initialize runs before the queue starts, so derived setup completes before any
            // queued DoWork call; in synchronous mode it is the only effect of Start.
            Initialize();
            if (Asynchron)
            {
                // Subscribers learn the queue limit settings only once per Start; later
                // SetDataQueueLimit calls raise no event.
                if (EvtQueueLimit != null)
                {
                    EvtQueueLimit(new QueueLimitEventArgs(ID, Name, dataQueueLimit, maxDataQueueSize));
                }
                dataQueue.Start();
            }
        }

        /// <summary>
        /// This methods finishes the instrument downsteam processing but attends that all queued packets get processed.
        /// </summary>
        public void Finish()
        {
            // Finish and Break do nothing for synchronous instruments, since there is no queue.
            if (Asynchron)
            {
                dataQueue.Finish();
            }
        }

        /// <summary>
        /// This methods breaks the instrument downsteam processing, the queue gets cleared and all running tasks are canceled.
        /// </summary>
        public void Break()
        {
            if (Asynchron)
            {
                dataQueue.Break();
            }
        }

        public bool Watchdog { get; set;}

        public long WatchdogTick { get; set; }
        #endregion
    }
}
