/*
 * Turns a stream of 16-bit sensor blocks for one region into periodic 32-bit activity maps. It
 * first learns a mean and spread per sensor from samples taken over a configured window, and from
 * these derives a lower and an upper threshold band scaled by a factor. Later blocks are
 * subsampled by sampleStep and reduced by the selected activity type: largest out-of-band
 * amplitude, plain mean, or dead-time-limited spike counts. Window state persists across Process
 * calls, so a window can span several blocks; when the accumulated sampled time reaches
 * UpdateWindow, a packet goes out through EvtData, and in spike mode a per-frame sum list through
 * EvtSumActivity. Settings events only set flags under a lock, and Process applies them at its
 * start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.MathTools;
using Branelor.DataStream;

namespace Branelor.CMOS.Tools
{
    internal class ActivityExtractorWorker
    {
        #region public member
        public event Action<DataEventArgs> EvtData;
        public event Action<SumActivityEventArgs> EvtSumActivity;
        #endregion

        #region private member              
        SettingsActivityExtractor settings;
        /// <summary>
        /// Number of samples stored for threshold learning; reset when learning ends or restarts.
        /// </summary>
        long frameCounter = 0;
        enActivityType activityType;
        long UpdateWindow;
        long AccumulateWindow;
        long MeasureStdDevWindow;
        long MeasureStdDevWindowOffset;
        /// <summary>
        /// True while thresholds are still being learned; Process calls CalculateThreshold on each
        /// block until it returns false.
        /// </summary>
        bool updateStdDev = false;
        decimal activityThresholdFactor = 0;
        long MaxSamplingTick;
        long SpikeDetectionDeadTime;
        /// <summary>
        /// Only every sampleStep-th frame of a block is processed, and sampleTick is the span of
        /// time that one processed frame stands for.
        /// </summary>
        long sampleTick;
        int sampleStep = 1;
        /// <summary>
        /// Sampled time accumulated in the output window in progress; zero marks the start of a new
        /// window.
        /// </summary>
        long updateInterval = 0;
        /// <summary>
        /// Sampled time accumulated toward MeasureStdDevWindow during threshold learning.
        /// </summary>
        long stdDevInterval = 0;
        /// <summary>
        /// Per-sensor output for the window in progress, in the same order as a frame's samples;
        /// replaced by a new array after each emit.
        /// </summary>
        int[] activityData;
        /// <summary>
        /// Per-sensor running sums for MeanAmplitude; sampleCount holds how many sampled frames
        /// they cover.
        /// </summary>
        long[] sumForMean;
        long sampleCount = 0;

        /// <summary>
        /// One growing list of learning samples per sensor.
        /// </summary>
        List<List<double>> dataForThreshold = new List<List<double>>();
        /// <summary>
        /// Per-sensor timestamps of counted spikes, oldest first, pruned to AccumulateWindow at
        /// each window end.
        /// </summary>
        Dictionary<int, Queue<long>> spikeTimeStamps = new Dictionary<int, Queue<long>>();
        /// <summary>
        /// Time of each sensor's last counted spike, used for the dead-time check; starts at 0.
        /// </summary>
        Dictionary<int, long> lastSpikeTimeStamp = new Dictionary<int, long>();
        /// <summary>
        /// Per-frame spike totals for the window in progress, sent through EvtSumActivity when the
        /// window closes.
        /// </summary>
        List<int> framesSumActivity = new List<int>();
        int sensors;
        AveResult[] signalSTD;
        const int outlier = 5;
        Int16[] minThresholds;
        Int16[] maxThresholds;
        InfoFrame infoFrame = new InfoFrame();
        bool updateActivityThresholdFactor;
        /// <summary>
        /// Set by settings events; makes the next Process call copy every value from settings.
        /// </summary>
        volatile bool updateAll = false;

        /// <summary>
        /// Guards the flags and cached values shared between the settings event handlers and
        /// Process.
        /// </summary>
        private volatile object updateSettings = new object();

        #endregion

        #region properties

        public int FrameID
        {
            get
            {
                return infoFrame.ID;
            }
        }

        public SettingsActivityExtractor Settings
        {
            get
            {
                return settings;
            }
            // Moves the event subscriptions from the old settings object to the new one and leaves
            // copying its values to the next Process call.
            set
            {
                lock (updateSettings)
                {
                    settings.EvtSettings -= OnSettingsEvtSettings;
                    settings.EvtThresholdFactor -= OnSettingsEvtThresholdFactor;
                    settings = value;
                    settings.EvtSettings += OnSettingsEvtSettings;
                    settings.EvtThresholdFactor += OnSettingsEvtThresholdFactor;
                    updateAll = true;
                }
            }
        }

        /// <summary>
        /// Start and end timestamps of the window in progress; kept as fields because a window can
        /// span blocks.
        /// </summary>
        private long from;
        private long to;
        #endregion

        #region subclass
        public class DataEventArgs
        {
            public int FrameID { get; private set; }
            public RawDataPacket<Int32> Packet { get; private set; }

            public DataEventArgs(int frameID, RawDataPacket<int> packet)
            {
                this.FrameID = frameID;
                this.Packet = packet;

            }
        }

        public class SumActivityEventArgs
        {
            public int FrameID { get; private set; }
            public long From { get; private set; }
            public long To { get; private set; }
            public int[] SumActivity { get; private set; }

            public SumActivityEventArgs(int frameID, long from, long to, int[] sumActivity)
            {
                this.FrameID = frameID;
                this.From = from;
                this.To = to;
                this.SumActivity = sumActivity;
            }
        }
        #endregion

        /// <summary>
        /// Caches the settings values directly, mirroring the reload in Process. Because
        /// activityThresholdFactor starts at 0, any nonzero factor also flags a threshold rebuild.
        /// Initialize is not run here; InitializeFrame does that.
        /// </summary>
        public ActivityExtractorWorker(SettingsActivityExtractor settings)
        {
            this.settings = settings;
            this.settings.EvtSettings += OnSettingsEvtSettings;
            this.settings.EvtThresholdFactor += OnSettingsEvtThresholdFactor;
            AccumulateWindow = settings.AccumulateWindow;
            if (activityThresholdFactor != settings.ActivityThresholdFactor)
            {
                activityThresholdFactor = settings.ActivityThresholdFactor;
                updateActivityThresholdFactor = true;
            }
            activityType = settings.ActivityType;
            MaxSamplingTick = settings.MaxSamplingTick;
            MeasureStdDevWindow = settings.MeasureStdDevWindow;
            MeasureStdDevWindowOffset = settings.MeasureStdDevWindowOffset;
            SpikeDetectionDeadTime = settings.SpikeDetectionDeadTime;
            UpdateWindow = settings.UpdateWindow;
        }

        /// <summary>
        /// Only flags a reload, so the cached values change only at the start of a Process call.
        /// </summary>
        private void OnSettingsEvtSettings(SettingsActivityExtractor.SettingsEventArgs e)
        {
            lock (updateSettings)
            {
                updateAll = true;                
            }
        }

        /// <summary>
        /// Flags a rebuild of the threshold band from the stored statistics without restarting
        /// learning.
        /// </summary>
        private void OnSettingsEvtThresholdFactor(SettingsActivityExtractor.SettingsEventArgs e)
        {
            lock (updateSettings)
            { 
                updateActivityThresholdFactor = true;
            }
        }


        /// <summary>
        /// Must run once per worker before Process. It sizes all per-sensor arrays to Width *
        /// Height and fills the statistics, spike queues and last-spike times; a second call throws
        /// ArgumentException from the dictionary Add calls.
        /// </summary>
        public void InitializeFrame(InfoFrame infoFrame)
        {
            this.infoFrame = infoFrame;
            sensors = infoFrame.Frame.Width * infoFrame.Frame.Height;
            activityData = new int[sensors];
            sumForMean = new long[sensors];
            minThresholds = new Int16[sensors];
            maxThresholds = new Int16[sensors];
            signalSTD = new AveResult[sensors];
            // Initialize needs the sensors count set above to build the learning lists.
            Initialize();
            for (int i = 0; i < sensors; i++)
            {
                signalSTD[i] = new AveResult();
                spikeTimeStamps.Add(i, new Queue<long>());
                lastSpikeTimeStamp.Add(i, 0);
            }            
        }

        public void Initialize()
        {
            lock (updateSettings)
            {
                updateStdDev = true;
                frameCounter = 0;                
                if (infoFrame.Tick >= MaxSamplingTick)
                {
                    sampleStep = 1;
                    sampleTick = infoFrame.Tick;
                }
                else
                {
                    // Ratio rounded half away from zero. Example: Tick 50 and MaxSamplingTick 200
                    // give step 4 and sampleTick 200; Tick 60 gives 3.33, so step 3 and sampleTick
                    // 180; Tick 250 takes the branch above with step 1.
                    sampleStep = (int)Math.Round((decimal)MaxSamplingTick / (decimal)infoFrame.Tick, MidpointRounding.AwayFromZero);
                    sampleTick = infoFrame.Tick * sampleStep;
                }
                dataForThreshold = new List<List<double>>();
                for (int i = 0; i < sensors; i++)
                {
                    dataForThreshold.Add(new List<double>());                    
                }
            }
        }

        /// <summary>
        /// Reallocates the per-sensor buffers and statistics and empties the spike history, but
        /// leaves the window counters, pending spike sums and stdDevInterval as they are; it
        /// indexes dataForThreshold, so InitializeFrame must have run first.
        /// </summary>
        public void Clear()
        {
            if (infoFrame != null)
            {
                sensors = infoFrame.Frame.Width * infoFrame.Frame.Height;
                activityData = new int[sensors];
                sumForMean = new long[sensors];
                sampleCount = 0;
                minThresholds = new Int16[sensors];                
                maxThresholds = new Int16[sensors];
                signalSTD = new AveResult[sensors];                
                for (int i = 0; i < sensors; i++)
                {
                    dataForThreshold[i] = new List<double>();
                    signalSTD[i] = new AveResult();
                    spikeTimeStamps[i] = new Queue<long>();
                    lastSpikeTimeStamp[i] = 0;
                }
            }
        }        
        /// <summary>
        /// Steps run in a fixed order: settings are reloaded, learning may update the statistics,
        /// then the band is rebuilt, so the reduction below uses thresholds that match the latest
        /// factor.
        /// </summary>
        public void Process(DataBlock<Int16> data)
        {
            lock (updateSettings)
            {
                if (updateAll)
                {
                    AccumulateWindow = settings.AccumulateWindow;
                    if (activityThresholdFactor != settings.ActivityThresholdFactor)
                    {
                        activityThresholdFactor = settings.ActivityThresholdFactor;
                        updateActivityThresholdFactor = true;
                    }
                    activityType = settings.ActivityType;
                    MaxSamplingTick = settings.MaxSamplingTick;
                    MeasureStdDevWindow = settings.MeasureStdDevWindow;
                    MeasureStdDevWindowOffset = settings.MeasureStdDevWindowOffset;
                    SpikeDetectionDeadTime = settings.SpikeDetectionDeadTime;
                    UpdateWindow = settings.UpdateWindow;
                    updateAll = false;
                }
            }
            // While learning is on, every block also forces the band to be rebuilt below.
            if (updateStdDev)
            {
                updateStdDev = CalculateThreshold(data);
                updateActivityThresholdFactor = true;
            }
            lock (updateSettings)
            {
                if (updateActivityThresholdFactor)
                {                
                    activityThresholdFactor = settings.ActivityThresholdFactor;
                    for (int s = 0; s < dataForThreshold.Count; s++)
                    {
                        // The band is mean ± factor × stdDev, truncated to short. Example: mean
                        // 10, stdDev 4 and factor 5 give -10 and 30.
                        minThresholds[s] = (short)(signalSTD[s].mean - ((double)activityThresholdFactor * signalSTD[s].stdDev));
                        maxThresholds[s] = (short)(signalSTD[s].mean + ((double)activityThresholdFactor * signalSTD[s].stdDev));
                    }
                    updateActivityThresholdFactor = false;
                }
            }
            // Any other activity type leaves the block unprocessed.
            if (activityType == enActivityType.MaxAmplitude)
            {                
                MaxAmplitude(data);
            }
            else if (activityType == enActivityType.MeanAmplitude)
            {                
                MeanAmplitude(data);
            }
            else if (activityType == enActivityType.SpikeCount)
            {                
                SpikeCount(data);
            }
        }

        /// <summary>
        /// Returns whether learning must go on. Blocks starting before MeasureStdDevWindowOffset
        /// are skipped and learning stays on. Otherwise each sampled frame adds sampleTick to
        /// stdDevInterval and is stored only while that total stays below MeasureStdDevWindow; the
        /// first frame that reaches it ends learning and resets the counters.
        /// </summary>
        private bool CalculateThreshold(DataBlock<Int16> data)
        {
            bool updateStdDev = false;

            if (data.Meta.From >= MeasureStdDevWindowOffset)
            {
                updateStdDev = true;
                int frames = data.Dims[0];								
                for (int frame = 0; frame < frames; frame += sampleStep )
                {	                        
                    short[] singleFrame = data.Get(frame);
                    // Example: sampleTick 200 and MeasureStdDevWindow 1000 store the frames at
                    // 200, 400, 600 and 800; the fifth reaches 1000 and ends learning.
                    stdDevInterval += sampleTick;
                    if (stdDevInterval < MeasureStdDevWindow)
                    {
                        for (int sensor = 0; sensor < singleFrame.Length; sensor++)
                        {                            
                            dataForThreshold[sensor].Add(singleFrame[sensor]);
                        }                        
                        frameCounter++;
                    }
                    else
                    {
                        updateStdDev = false;
			            stdDevInterval = 0;
			            frameCounter = 0;
			            break;                    
                    }    
                
                }

                // Statistics are recomputed from all samples gathered so far on every learning
                // block, including the one that ends learning, and the band uses the current
                // factor.
                for (int s = 0; s < dataForThreshold.Count; s++)
                {                    
                    signalSTD[s] = TBUtil.Ave(dataForThreshold[s].ToArray(), outlier);                    
                    minThresholds[s] = (Int16)(signalSTD[s].mean - ((double)activityThresholdFactor * signalSTD[s].stdDev));
                    maxThresholds[s] = (Int16)(signalSTD[s].mean + ((double)activityThresholdFactor * signalSTD[s].stdDev));                    
                }                
            }
            else
            {
                updateStdDev = true;
            }
            return updateStdDev;
        }
        
        /// <summary>
        /// For each sensor keeps, over the window, the out-of-band sample with the largest
        /// magnitude, sign included; in-band samples are ignored, and a sensor with none stays 0.
        /// </summary>
        private void MaxAmplitude(DataBlock<Int16> data)
        {            
            int frames = data.Dims[0];
            for (int frame = 0; frame < frames; frame += sampleStep) 
            {	                        
                short[] singleFrame = data.Get(frame);
                for (int sensor = 0; sensor < singleFrame.Length; sensor++)
                {     
		            if(singleFrame[sensor] < minThresholds[sensor] || singleFrame[sensor] > maxThresholds[sensor])
		            {                        
			            // Math.Abs on Int16 throws OverflowException for Int16.MinValue, so such a
			            // sample is raised to -32767 before the comparison.
			            if(singleFrame[sensor] == Int16.MinValue)
				            singleFrame[sensor]++;
			            if(Math.Abs(activityData[sensor]) < Math.Abs(singleFrame[sensor]))
			            {
				            activityData[sensor] = singleFrame[sensor];
			            }
		            } 
                    
                }
	            
                // from is the timestamp of the first sampled frame in a window: the block start
                // plus the frame index times the raw tick.
                if(updateInterval == 0)
		            from = data.Meta.From + frame * infoFrame.Tick;                
	            
                updateInterval += sampleTick;

	            // Example: with sampleTick 200 and UpdateWindow 1000, a packet goes out on every
	            // fifth sampled frame, counted across blocks.
	            if(updateInterval >= UpdateWindow)
	            {           
                    to = data.Meta.From + frame * infoFrame.Tick;

		            int c = 0;
                    // c runs with columns outer and rows inner, so entry c gets the factor for
                    // column c / Height and row c % Height, offset by the frame's Left and Top;
                    // the factor is truncated to int.
                    for (int col = 0; col < infoFrame.Frame.Width; col++)
                    {
			            for(int row = 0; row < infoFrame.Frame.Height; row++)
                        {
                            activityData[c] *= (int)infoFrame.GetSensorConversionFactor(infoFrame.Frame.Left + col, infoFrame.Frame.Top + row);
                            c++;
                        }
                        
                    }
                    
                    // The packet carries a single chunk under key 0 and spans from to to.
                    DataChunk<int> dataChunk = new DataChunk<Int32>(0, to, false, activityData);
                    Dictionary<int, DataChunk<Int32>> chunks = new Dictionary<int, DataChunk<Int32>>();
                    chunks.Add(0, dataChunk);
                    RawDataPacket<Int32> packet = new RawDataPacket<Int32>(from, to, chunks);
                    if (EvtData != null)
                        EvtData(new DataEventArgs(FrameID, packet));
		            // A new array replaces the emitted one, so the packet keeps its values.
		            activityData = new int[sensors];		            
		            updateInterval = 0;
	            }
            }
        }

        /// <summary>
        /// Averages every sampled value per sensor over the window, with no threshold band
        /// involved. The mean uses long integer division, truncating toward zero: samples 3, 4 and
        /// 4 sum to 11 and give 3, which is then scaled by the conversion factor.
        /// </summary>
        private void MeanAmplitude(DataBlock<Int16> data)
        {
            
            int frames = data.Dims[0];

            for (int frame = 0; frame < frames; frame += sampleStep)
            {	                        

                short[] singleFrame = data.Get(frame);

                for (int sensor = 0; sensor < singleFrame.Length; sensor++)
                {     
		            sumForMean[sensor] += singleFrame[sensor];			                
                }
                sampleCount++;

                if(updateInterval == 0)
		            from = data.Meta.From + frame * infoFrame.Tick;                
	            
                updateInterval += sampleTick;

	            if(updateInterval >= UpdateWindow)
	            {
                    to = data.Meta.From + frame * infoFrame.Tick;
		             
		            for (int index = 0; index < sumForMean.Length; index++) 
		            {
			            activityData[index] = (int)(sumForMean[index] / sampleCount);
			            sumForMean[index] = 0;
		            }

		            int c = 0;
                    for (int col = 0; col < infoFrame.Frame.Width; col++)
                    {
			            for(int row = 0; row < infoFrame.Frame.Height; row++)
                        {
                            activityData[c] *= (int)infoFrame.GetSensorConversionFactor(infoFrame.Frame.Left + col, infoFrame.Frame.Top + row);
                            c++;
                        }
                    }
                    DataChunk<int> dataChunk = new DataChunk<Int32>(0, to, false, activityData);
                    Dictionary<int, DataChunk<Int32>> chunks = new Dictionary<int, DataChunk<Int32>>();
                    chunks.Add(0, dataChunk);
                    RawDataPacket<Int32> packet = new RawDataPacket<Int32>(from, to, chunks);
                    if (EvtData != null)
                        EvtData(new DataEventArgs(FrameID, packet));
		            activityData = new int[sensors];
		            updateInterval = 0;
		            sampleCount = 0;
	            }
                
            }

        }

        /// <summary>
        /// Counts a spike when a sample leaves the band and more than SpikeDetectionDeadTime has
        /// passed since that sensor's last counted spike. Example: with dead time 1000 and a last
        /// spike at 5000, a crossing at 5800 is ignored and one at 6200 is counted. Because the
        /// last-spike time starts at 0, the first spike needs a timestamp above the dead time.
        /// </summary>
        private void SpikeCount(DataBlock<Int16> data)
        {
            

            // Local counter, separate from the field of the same name; it is not reset between
            // frames, so each value appended below is the running total since the start of this
            // block.
            int framesSumActivity = 0;
            int frames = data.Dims[0];
            for (int frame = 0; frame < frames; frame += sampleStep)
            {

                short[] singleFrame = data.Get(frame);
                long frameTimeStamp = data.Meta.From + frame * infoFrame.Tick;

                for (int sensor = 0; sensor < singleFrame.Length; sensor++)
                {                    
                    if (singleFrame[sensor] < minThresholds[sensor] || singleFrame[sensor] > maxThresholds[sensor])
                    {
                        if (lastSpikeTimeStamp[sensor] + SpikeDetectionDeadTime < frameTimeStamp)
                        {
                            lastSpikeTimeStamp[sensor] = frameTimeStamp;
                            spikeTimeStamps[sensor].Enqueue(frameTimeStamp);
                            framesSumActivity++;
                        }
                    }
                }
                this.framesSumActivity.Add(framesSumActivity);

                if (updateInterval == 0)
                    from = frameTimeStamp;
                updateInterval += sampleTick;

                //Spike window over, spit out the spike rates to evaluation task
                if (updateInterval >= UpdateWindow)
                {
                    to = frameTimeStamp;

                    long enqueueTimeStamp = 0;
                    // Spikes older than AccumulateWindow before the window's last frame are
                    // dropped. Example: AccumulateWindow 10000 and a last frame at 25000 keep
                    // spikes from 15000 on; up to 10000 the cutoff stays 0 and nothing is dropped.
                    if (frameTimeStamp > AccumulateWindow)
                        enqueueTimeStamp = frameTimeStamp - AccumulateWindow;
                    if(EvtSumActivity != null)
                        EvtSumActivity(new SumActivityEventArgs(FrameID, from, to, this.framesSumActivity.ToArray()));
                    this.framesSumActivity.Clear();

                    foreach (int sensor in spikeTimeStamps.Keys)
                    {                                                
                        while (spikeTimeStamps[sensor].Count > 0)
                        {
                            if (spikeTimeStamps[sensor].Peek() < enqueueTimeStamp)
                                spikeTimeStamps[sensor].Dequeue();
                            else
                                break;
                        }
                        // The reported value is the number of spikes left in the queue, a sliding
                        // count over AccumulateWindow rather than UpdateWindow, and no conversion
                        // factor is applied.
                        activityData[sensor] = (short)spikeTimeStamps[sensor].Count;
                    }
                                        
                    DataChunk<int> dataChunk = new DataChunk<Int32>(0, to, false, activityData);
                    Dictionary<int, DataChunk<Int32>> chunks = new Dictionary<int, DataChunk<Int32>>();
                    chunks.Add(0, dataChunk);
                    RawDataPacket<Int32> packet = new RawDataPacket<Int32>(from, to, chunks);
                    if (EvtData != null)
                        EvtData(new DataEventArgs(FrameID, packet));
                    activityData = new int[sensors];
                    updateInterval = 0;
                }
            }
            
             
        }
    }
}
