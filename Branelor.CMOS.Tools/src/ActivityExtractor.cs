/*
 * Fans incoming per-ROI data blocks out to one ActivityExtractorWorker per region and merges the
 * workers' outputs into synchronized rounds. Assigning SensorRois rebuilds the workers and their
 * bookkeeping, and Process routes each block by ROI id to its worker. Workers report per-window
 * activity packets and spike-sum arrays back through two handlers. The handlers collect these
 * under the same ROI ids and fire EvtData or EvtSumActivity only once every ROI has reported, then
 * reset the completion flags for the next round. One settings object is shared by every worker,
 * and replacing it is forwarded to all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.DataStream;

namespace Branelor.CMOS.Tools
{
    public class ActivityExtractor
    {
        #region private member
        /// <summary>
        /// Shared by reference with every worker; see the Settings setter below.
        /// </summary>
        private SettingsActivityExtractor settings;
        private Dictionary<int, InfoFrame> sensorRois = new Dictionary<int, InfoFrame>();       
        private Dictionary<int, ActivityExtractorWorker> roiActivityExtractors = new Dictionary<int, ActivityExtractorWorker>();
        /// <summary>
        /// Per-ROI packets collected for the current round, keyed by ROI id; it is replaced rather
        /// than cleared after EvtData fires, so subscribers keep the dictionary they received.
        /// </summary>
        private Dictionary<int, RawDataPacket<Int32>> results = new Dictionary<int, RawDataPacket<Int32>>();
        /// <summary>
        /// One flag per ROI; a round is complete when all of them are true.
        /// </summary>
        private Dictionary<int, bool> frameResultExists = new Dictionary<int, bool>();
        private Dictionary<int, bool> sumFrameResultExists = new Dictionary<int, bool>();
        /// <summary>
        /// Element-wise total of the workers' spike-sum arrays for the current round; an empty
        /// array means no worker has reported yet in this round.
        /// </summary>
        private int[] sumFrames = new int[0];
        #endregion

        #region public member
        public event Action<DataEventArgs> EvtData;
        public event Action<SumActivityEventArgs> EvtSumActivity;
        #endregion

        #region properties

        public SettingsActivityExtractor Settings
        {
            get
            {
                return settings;
            }
            set
            {
                settings = value;
                // Pushes the new object into each worker, whose own setter moves its event
                // subscriptions and flags a full reload for its next Process call.
                foreach (int roiID in roiActivityExtractors.Keys)
                {                    
                    roiActivityExtractors[roiID].Settings = settings;
                }
            }
        }
		
        public Dictionary<int, InfoFrame> SensorRois
        {
            get
            {
                return sensorRois;
            }
            set
            {
                sensorRois = value;
                foreach (int roiID in roiActivityExtractors.Keys)
                {
                    // Old workers are unhooked before being dropped, so a late window or sum from
                    // them cannot land in the new result set.
                    roiActivityExtractors[roiID].EvtData -= OnFrameActivityExtractorEvtData;
                    roiActivityExtractors[roiID].EvtSumActivity -= OnFrameActivityExtractorEvtSumActivity;
                }
                
                // Everything keyed by ROI is rebuilt from the new dictionary, so any partly
                // collected round is discarded.
                roiActivityExtractors.Clear();
                frameResultExists.Clear();
                sumFrameResultExists.Clear();
                sumFrames = new int[0];

                results = new Dictionary<int, RawDataPacket<int>>();

                foreach (int roiID in SensorRois.Keys)
                {                    
                    // New workers take whatever Settings holds at this moment; a later Settings
                    // assignment reaches them through the setter above.
                    ActivityExtractorWorker worker = new ActivityExtractorWorker(Settings);                        
                    worker.InitializeFrame(SensorRois[roiID]);
                    worker.EvtData += OnFrameActivityExtractorEvtData;
                    worker.EvtSumActivity += OnFrameActivityExtractorEvtSumActivity;
                    roiActivityExtractors.Add(roiID, worker);                    
                    frameResultExists.Add(roiID, false);
                    sumFrameResultExists.Add(roiID, false);
                }
                
               
            }
        }
        #endregion

        public class DataEventArgs
        {
            #region properties

            public Dictionary<int, RawDataPacket<Int32>> Packets
            {
                get;
                private set;
            }
            #endregion
            public DataEventArgs(Dictionary<int, RawDataPacket<Int32>> packets)
            {
                this.Packets = packets;
            }
        }

        public class SumActivityEventArgs
        {
            #region properties

            public long From { get; private set; }
            public long To { get; private set; }
            public int[] SumActivity { get; private set; }


            #endregion

            public SumActivityEventArgs(long from, long to, int[] sumActivity)
            {
                this.From = from;
                this.To = to;
                this.SumActivity = sumActivity;
            }
        }

        public ActivityExtractor()
        {            
            // Settings is assigned first so that it exists when the SensorRois setter creates
            // workers from it.
            Settings = new SettingsActivityExtractor("SettingsActivityExtractor");
            SensorRois = new Dictionary<int, InfoFrame>();
            roiActivityExtractors = new Dictionary<int, ActivityExtractorWorker>();
            
        }

        /// <summary>
        /// Reallocates every worker's buffers, statistics and spike history, then restarts
        /// threshold learning and recomputes the sampling step from each worker's cached
        /// MaxSamplingTick.
        /// </summary>
        public void InitializeWorker()
        {
            foreach (int roiID in roiActivityExtractors.Keys)
            {
                roiActivityExtractors[roiID].Clear();                
                roiActivityExtractors[roiID].Initialize();
            }            
        }

        /// <summary>
        /// Starts a fresh run: it drops pending results and sums, resets the workers and marks
        /// every ROI in SensorRois as not yet reported, keeping the flag dictionaries' keys.
        /// </summary>
        public void Initialize()
        {            
            results = new Dictionary<int, RawDataPacket<Int32>>();
            sumFrames = new int[0];
            InitializeWorker();            
            foreach (int roiID in SensorRois.Keys)
            {                
                frameResultExists[roiID] = false;
                sumFrameResultExists[roiID] = false;
            }
        }
        
        /// <summary>
        /// Blocks for ROI ids without a worker are ignored. Workers raise their events
        /// synchronously inside this call, so EvtData and EvtSumActivity can fire before Process
        /// returns.
        /// </summary>
        public void Process(Dictionary<int, DataBlock<Int16>> packet)
        {            
            foreach (int roiID in packet.Keys)
            {
                if (roiActivityExtractors.ContainsKey(roiID))
                {
                    roiActivityExtractors[roiID].Process(packet[roiID]);
                }
            }

        }        

        /// <summary>
        /// Collects one packet per ROI; Add throws ArgumentException if the same ROI reports twice
        /// before the round completes. Example: with ROIs 1 and 2, a packet from 1 is only stored;
        /// when 2 arrives FrameCompleted is true, EvtData gets both packets and both flags go back
        /// to false.
        /// </summary>
        void OnFrameActivityExtractorEvtData(ActivityExtractorWorker.DataEventArgs e)
        {
            results.Add(e.FrameID, e.Packet);
            frameResultExists[e.FrameID] = true;
            if (FrameCompleted())
            {
                if (EvtData != null)
                    EvtData(new DataEventArgs(results));
                results = new Dictionary<int, RawDataPacket<Int32>>();


                // Iterates a copy of the keys so that writing the flags does not disturb
                // enumeration of the dictionary being modified.
                foreach (int id in new List<int>(frameResultExists.Keys))
                {
                    frameResultExists[id] = false;
                }
            }            
        }

        private void OnFrameActivityExtractorEvtSumActivity(ActivityExtractorWorker.SumActivityEventArgs e)
        {
            // With no EvtSumActivity subscriber, incoming sums are neither added nor flagged, so
            // nothing accumulates.
            if (EvtSumActivity != null)
            {
                // The first report of a round sizes the total to its own array; later reports add
                // element-wise over their own length. Example: [1, 2] followed by [3, 4] gives [4,
                // 6].
                if (sumFrames.Length == 0)
                {
                    this.sumFrames = new int[e.SumActivity.Length];
                    for (int i = 0; i < e.SumActivity.Length; i++)
                    {
                        sumFrames[i] += e.SumActivity[i];
                    }
                }
                else
                {                    
                    for (int i = 0; i < e.SumActivity.Length; i++)
                    {
                        sumFrames[i] += e.SumActivity[i];
                    }
                }
                sumFrameResultExists[e.FrameID] = true;
                if (SumCompleted())
                {
                    // From and To come from whichever worker completed the round; the summed array
                    // is handed over and then replaced, so the subscriber owns it.
                    EvtSumActivity(new SumActivityEventArgs(e.From, e.To, sumFrames));
                    sumFrames = new int[0];
                    foreach (int id in new List<int>(sumFrameResultExists.Keys))
                    {
                        sumFrameResultExists[id] = false;
                    }
                }
            }
            
        }

        /// <summary>
        /// True when no flag is false, which includes the case of no ROIs at all.
        /// </summary>
        private bool FrameCompleted()
        {
            
            foreach (int id in frameResultExists.Keys)
            {
                if (!frameResultExists[id])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Same check as FrameCompleted, over the spike-sum flags.
        /// </summary>
        private bool SumCompleted()
        {
            
            foreach (int id in sumFrameResultExists.Keys)
            {
                if (!sumFrameResultExists[id])
                    return false;
            }
            return true;
        }
    }
}
