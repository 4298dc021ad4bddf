using System;
using System.Collections.Generic;
using System.Xml;

using Branelor.DataStream;


namespace Branelor.CMOS.DeviceSettings
{
    /// <summary>
    /// Provides information on measured data.
    /// </summary>
    public class SettingsDataSource : Branelor.InstrumentBase.Settings
    {
        /// <summary>
        /// Provides information about an reset event.
        /// </summary>
        public class ResetEventArgs : EventArgs
        {
            /// <summary>
            /// Provides the settings of the data source.
            /// </summary>
            public SettingsDataSource Settings { get; private set; }

            /// <summary>
            /// Initializes a new instance of the ResetEventArgs class.
            /// </summary>
            /// <param name="settings">The settings of the data source.</param>
            public ResetEventArgs(SettingsDataSource settings)
            {
                Settings = settings;
            }
        }

        /// <summary>
        /// Provides information if the settings are reset.
        /// </summary>
        public event Action<ResetEventArgs> EvtReset;

        /// <summary>
        /// Provides information about the tick.
        /// </summary>
        public event Action<ResetEventArgs> EvtTick;

        /// <summary>
        /// Provides information about the conversion factor.
        /// </summary>
        public event Action<ResetEventArgs> EvtConversionFactor;

        /// <summary>
        /// Provides the name of the xml file element.
        /// </summary>
        private const string name = "SettingsDataSource";

        /// <summary>
        /// The tick in mircoseconds.
        /// </summary>
        private Int64 tick = 50;

        /// <summary>
        /// The data source type.
        /// </summary>
        public enSourceType sourceType = enSourceType.SensorChip;


        /// <summary>
        /// Gets or sets the type of the data source device.
        /// </summary>
        public enSourceType SourceType { get; set; }

        /// <summary>
        /// Gets or sets the name and version of the data source driver firmware.
        /// </summary>
        public String DriverVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the maximum sample rate.
        /// </summary>
        public Int32 MaximumSampleRate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the minimum sample rate step.
        /// </summary>
        public Int32 MinimumSampleRateStep
        {
            get;
            set;
        }


        /// <summary>
        /// Gets or sets the type of the simulated signal.
        /// </summary>
        public enSimulatorSignalType SimulatorSignalType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the ID of the chip frame.
        /// </summary>
        public Int32 ChipFrameID
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets the input stream of frame data of the acquisition unit.
        /// </summary>
        public InfoStreamFrame InputStreamFrame
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the output stream of frame data of the acquisition unit.
        /// </summary>
        public InfoStreamFrame OutputStreamFrame
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the input stream of the auxiliary channel data.
        /// </summary>
        public InfoStreamAnalog InputStreamAuxiliary
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the output stream of the auxiliary channel data.
        /// </summary>
        public InfoStreamAnalog OutputStreamAuxiliary
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the input stream of the digital channel data.
        /// </summary>
        public InfoStreamAnalog InputStreamDigital
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the output stream of the digital channel data.
        /// </summary>
        public InfoStreamAnalog OutputStreamDigital
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the ID of the digital input channel.
        /// </summary>
        public Int32 DigitalInChannelID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the input stream of the current channel data.
        /// </summary>
        public InfoStreamAnalog InputStreamCurrent
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the output stream of the current channel data.
        /// </summary>
        public InfoStreamAnalog OutputStreamCurrent
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Gets or sets the ID of the bath current channel.
        /// </summary>
        public Int32 BathCurrentChannelID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ID of the sensor current channel.
        /// </summary>
        public Int32 SensorCurrentChannelID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the input stream of the temperature channel data.
        /// </summary>
        public InfoStreamAnalog InputStreamTemperature
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the output stream of the temperature channel data.
        /// </summary>
        public InfoStreamAnalog OutputStreamTemperature
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the ID of the chip temperature channel.
        /// </summary>
        public Int32 ChipTemperatureChannelID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the input stream of the stimulator sideband data.
        /// </summary>
        public InfoStreamAnalog InputStreamStgSideband
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the output stream of the stimulator sideband data.
        /// </summary>
        public InfoStreamAnalog OutputStreamStgSideband
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the input stream of the stimulator waveform data.
        /// </summary>
        public InfoStreamAnalog InputStreamStgWaveform
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the output stream of the stimulator waveform data.
        /// </summary>
        public InfoStreamAnalog OutputStreamStgWaveform
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the selectable sample rates.
        /// </summary>
        public List<Int32> SelectableSampleRates
        {
            get
            {
                List<Int32> sampleRates = new List<Int32>();

                // A MinimumSampleRateStep of zero or less would make this loop endless or skip it,
                // so the step must be positive. Every rate added here divides 1,000,000, so
                // SampleRate turns it into a whole microsecond tick.
                for (Int32 sr = this.MinimumSampleRateStep; sr <= this.MaximumSampleRate; sr += this.MinimumSampleRateStep)
                {
                    // At 10 kHz and above, only whole-kHz divisors of 1,000,000 are accepted. For
                    // example, 20000 and 50000 pass but 12500 does not.
                    if (sr >= 10000)
                    {
                        if (sr % 1000 == 0 && InstrumentBase.Convert.s2µs % sr == 0)
                        {
                            sampleRates.Add(sr);
                        }
                    }
                    else if (sr >= 1000)
                    {
                        // From 1 kHz up, a rate must divide 1,000,000 and also be a whole kHz. For
                        // example, 2000 and 5000 pass, while 1250 and 1600 are dropped.
                        if (InstrumentBase.Convert.s2µs % sr == 0)
                        {
                            if (sr % 1000 == 0)
                            {
                                sampleRates.Add(sr);
                            }
                        }
                    }
                    else if (InstrumentBase.Convert.s2µs % sr == 0)
                    {
                        sampleRates.Add(sr);
                    }
                }

                return sampleRates;
            }
        }

        /// <summary>
        /// Gets or sets the tick in microseconds.
        /// </summary>
        public Int64 Tick
        {
            get
            {
                return this.tick;
            }
            set
            {
                this.tick = value;

                // then apply new tick to all data streams
                foreach (InfoFrame frameInfo in this.InputStreamFrame.Entities)
                {
                    frameInfo.Tick = this.tick;
                }
                foreach (InfoChannel channelInfo in this.InputStreamAuxiliary.Entities)
                {
                    channelInfo.Tick = this.tick;
                }
                foreach (InfoChannel channelInfo in this.InputStreamDigital.Entities)
                {
                    channelInfo.Tick = this.tick;
                }
                foreach (InfoChannel channelInfo in this.InputStreamCurrent.Entities)
                {
                    channelInfo.Tick = this.tick;
                }
                foreach (InfoChannel channelInfo in this.InputStreamTemperature.Entities)
                {
                    channelInfo.Tick = this.tick;
                }
                foreach (InfoChannel channelInfo in this.InputStreamStgSideband.Entities)
                {
                    channelInfo.Tick = this.tick;
                }
                // This stream is iterated through GetItems().Values, unlike the other streams,
                // which are enumerated directly.
                foreach (InfoChannel channelInfo in this.InputStreamStgWaveform.Entities.GetItems().Values)
                {
                    channelInfo.Tick = this.tick;
                }

                foreach (InfoFrame frameInfo in this.OutputStreamFrame.Entities)
                {
                    frameInfo.Tick = this.tick;
                }
                // A tick event is only sent for streams that hold entities, so empty output
                // streams stay silent.
                if (this.Notify && this.OutputStreamFrame.Entities.Count > 0)
                {
                    this.OutputStreamFrame.SendEvtTick();
                }
                foreach (InfoChannel channelInfo in this.OutputStreamAuxiliary.Entities)
                {
                    channelInfo.Tick = this.tick;
                }
                if (this.Notify && this.OutputStreamAuxiliary.Entities.Count > 0)
                {
                    this.OutputStreamAuxiliary.SendEvtTick();
                }
                foreach (InfoChannel channelInfo in this.OutputStreamDigital.Entities)
                {
                    channelInfo.Tick = this.tick;
                }
                if (this.Notify && this.OutputStreamDigital.Entities.Count > 0)
                {
                    this.OutputStreamDigital.SendEvtTick();
                }
                foreach (InfoChannel channelInfo in this.OutputStreamCurrent.Entities)
                {
                    channelInfo.Tick = this.tick;
                }
                if (this.Notify && this.OutputStreamCurrent.Entities.Count > 0)
                {
                    this.OutputStreamCurrent.SendEvtTick();
                }
                foreach (InfoChannel channelInfo in this.OutputStreamTemperature.Entities)
                {
                    channelInfo.Tick = this.tick;
                }
                if (this.Notify && this.OutputStreamTemperature.Entities.Count > 0)
                {
                    this.OutputStreamTemperature.SendEvtTick();
                }
                foreach (InfoChannel channelInfo in this.OutputStreamStgSideband.Entities)
                {
                    channelInfo.Tick = this.tick;
                }
                if (this.Notify && this.OutputStreamStgSideband.Entities.Count > 0)
                {
                    this.OutputStreamStgSideband.SendEvtTick();
                }
                foreach (InfoChannel channelInfo in this.OutputStreamStgWaveform.Entities.GetItems().Values)
                {
                    channelInfo.Tick = this.tick;
                }
                if (this.Notify && this.OutputStreamStgWaveform.Entities.Count > 0)
                {
                    this.OutputStreamStgWaveform.SendEvtTick();
                }


                // EvtTick fires once, after all streams carry the new tick, so handlers see a
                // consistent state.
                if (this.Notify)
                {
                    this.EvtTick?.Invoke(new ResetEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Gets or sets the sample rate in hertz.
        /// </summary>
        public Int32 SampleRate
        {
            get
            {
                // A rate is derived from the tick in microseconds. The default tick of 50 gives
                // 1,000,000 / 50 = 20000 Hz. A tick of zero throws DivideByZeroException.
                return (Int32)(InstrumentBase.Convert.s2µs / this.Tick);
            }
            set
            {
                // Integer division truncates, so a rate that does not divide 1,000,000 does not
                // round-trip. For example, 3000 Hz gives tick 333, which reads back as 3003 Hz. A
                // value of zero throws.
                this.Tick = (InstrumentBase.Convert.s2µs / value);
            }
        }

        /// <summary>
        /// Provides a map of hardware IDs to digital input channel IDs.
        /// </summary>
        public Dictionary<Int32, Int32> MapHWIDs2DigitalInChIDs = new Dictionary<Int32, Int32>();

        /// <summary>
        /// Provides a map of hardware IDs to stimulator IDs.
        /// </summary>
        public Dictionary<Int32, Int32> MapHWIDs2StgIDs = new Dictionary<Int32, Int32>();

        /// <summary>
		/// Initializes a new instance of the SettingsDataSource class.
        /// </summary>
        public SettingsDataSource()
        {
            // This Version is written as the attribute in Write and marks files that include the
            // stimulator waveform stream.
            this.Version = 2;

            this.InputStreamFrame = new InfoStreamFrame();
            this.InputStreamFrame.StreamType = enStreamType.Frame;
            this.InputStreamFrame.DataSubType = enFrameSubType.SensorFrame;
            this.InputStreamFrame.Stream = Guid.NewGuid();
            this.InputStreamFrame.SourceStream = Guid.Empty;
            this.InputStreamFrame.Label = "Sensor Data";

            this.OutputStreamFrame = new InfoStreamFrame();
            this.OutputStreamFrame.StreamType = enStreamType.Frame;
            this.OutputStreamFrame.DataSubType = enFrameSubType.SensorFrame;
            this.OutputStreamFrame.Stream = Guid.NewGuid();
            // Each output stream records its input stream's ID as its source. The current and
            // temperature outputs point to the auxiliary input instead.
            this.OutputStreamFrame.SourceStream = this.InputStreamFrame.Stream;
            this.OutputStreamFrame.Label = this.InputStreamFrame.Label;

            this.InputStreamDigital = new InfoStreamAnalog();
            this.InputStreamDigital.StreamType = enStreamType.Analog;
            this.InputStreamDigital.DataSubType = enAnalogSubType.DigitalData;
            this.InputStreamDigital.Stream = Guid.NewGuid();
            this.InputStreamDigital.SourceStream = Guid.Empty;
            this.InputStreamDigital.Label = "Digital Data";

            this.OutputStreamDigital = new InfoStreamAnalog();
            this.OutputStreamDigital.StreamType = enStreamType.Analog;
            this.OutputStreamDigital.DataSubType = enAnalogSubType.DigitalData;
            this.OutputStreamDigital.Stream = Guid.NewGuid();
            this.OutputStreamDigital.SourceStream = this.InputStreamDigital.Stream;
            this.OutputStreamDigital.Label = this.InputStreamDigital.Label;

            this.InputStreamAuxiliary = new InfoStreamAnalog();
            this.InputStreamAuxiliary.StreamType = enStreamType.Analog;
            this.InputStreamAuxiliary.DataSubType = enAnalogSubType.AuxiliaryData;
            this.InputStreamAuxiliary.Stream = Guid.NewGuid();
            this.InputStreamAuxiliary.SourceStream = Guid.Empty;
            this.InputStreamAuxiliary.Label = "Auxiliary Data";

            this.OutputStreamAuxiliary = new InfoStreamAnalog();
            this.OutputStreamAuxiliary.StreamType = enStreamType.Analog;
            this.OutputStreamAuxiliary.DataSubType = enAnalogSubType.AuxiliaryData;
            this.OutputStreamAuxiliary.Stream = Guid.NewGuid();
            this.OutputStreamAuxiliary.SourceStream = this.InputStreamAuxiliary.Stream;
            this.OutputStreamAuxiliary.Label = this.InputStreamAuxiliary.Label;

            this.InputStreamCurrent = new InfoStreamAnalog();
            this.InputStreamCurrent.StreamType = enStreamType.Analog;
            this.InputStreamCurrent.DataSubType = enAnalogSubType.AuxiliaryData;
            this.InputStreamCurrent.Stream = Guid.NewGuid();
            this.InputStreamCurrent.SourceStream = Guid.Empty;
            this.InputStreamCurrent.Label = "Sensor Current";

            this.OutputStreamCurrent = new InfoStreamAnalog();
            this.OutputStreamCurrent.StreamType = enStreamType.Analog;
            this.OutputStreamCurrent.DataSubType = enAnalogSubType.AuxiliaryData;
            this.OutputStreamCurrent.Stream = Guid.NewGuid();
            this.OutputStreamCurrent.SourceStream = this.InputStreamAuxiliary.Stream;
            this.OutputStreamCurrent.Label = this.InputStreamCurrent.Label;

            this.InputStreamTemperature = new InfoStreamAnalog();
            this.InputStreamTemperature.StreamType = enStreamType.Analog;
            this.InputStreamTemperature.DataSubType = enAnalogSubType.AuxiliaryData;
            this.InputStreamTemperature.Stream = Guid.NewGuid();
            this.InputStreamTemperature.SourceStream = Guid.Empty;
            this.InputStreamTemperature.Label = "Chip Temperature";

            this.OutputStreamTemperature = new InfoStreamAnalog();
            this.OutputStreamTemperature.StreamType = enStreamType.Analog;
            this.OutputStreamTemperature.DataSubType = enAnalogSubType.AuxiliaryData;
            this.OutputStreamTemperature.Stream = Guid.NewGuid();
            this.OutputStreamTemperature.SourceStream = this.InputStreamAuxiliary.Stream;
            this.OutputStreamTemperature.Label = this.InputStreamTemperature.Label;

            this.InputStreamStgSideband = new InfoStreamAnalog();
            this.InputStreamStgSideband.StreamType = enStreamType.Analog;
            this.InputStreamStgSideband.DataSubType = enAnalogSubType.DigitalData;
            this.InputStreamStgSideband.Stream = Guid.NewGuid();
            this.InputStreamStgSideband.SourceStream = Guid.Empty;
            this.InputStreamStgSideband.Label = "STG Sideband";

            this.OutputStreamStgSideband = new InfoStreamAnalog();
            this.OutputStreamStgSideband.StreamType = enStreamType.Analog;
            this.OutputStreamStgSideband.DataSubType = enAnalogSubType.DigitalData;
            this.OutputStreamStgSideband.Stream = Guid.NewGuid();
            this.OutputStreamStgSideband.SourceStream = this.InputStreamStgSideband.Stream;
            this.OutputStreamStgSideband.Label = this.InputStreamStgSideband.Label;

            this.InputStreamStgWaveform = new InfoStreamAnalog();
            this.InputStreamStgWaveform.StreamType = enStreamType.Analog;
            this.InputStreamStgWaveform.DataSubType = enAnalogSubType.DacData;
            this.InputStreamStgWaveform.Stream = Guid.NewGuid();
            this.InputStreamStgWaveform.SourceStream = Guid.Empty;
            this.InputStreamStgWaveform.Label = "STG Waveform";

            this.OutputStreamStgWaveform = new InfoStreamAnalog();
            this.OutputStreamStgWaveform.StreamType = enStreamType.Analog;
            this.OutputStreamStgWaveform.DataSubType = enAnalogSubType.DacData;
            this.OutputStreamStgWaveform.Stream = Guid.NewGuid();
            this.OutputStreamStgWaveform.SourceStream = this.InputStreamStgWaveform.Stream;
            this.OutputStreamStgWaveform.Label = this.InputStreamStgWaveform.Label;

            // The constructor sets the device to the simulator, while the public sourceType field
            // defaults to SensorChip; the two are separate values.
            this.SourceType = enSourceType.Simulator;

            this.SimulatorSignalType = enSimulatorSignalType.Spike;

            // Notify is switched on last, so building the streams raises no events.
            this.Notify = true;
        }

        #region Reset methods

        /// <summary>
        /// Resets the sensor chip information.
        /// </summary>
        /// <param name="type">The type of the sensor chip.</param>
        /// <param name="sensorFrame">The chip frame.</param>
        public void ResetChip(enChipType type, Frame sensorFrame)
        {
            // An unknown chip clears both frame streams, which leaves no entry at ChipFrameID.
            // ResetConversionFactors and SetConversionFactors index that entry, so they must not
            // be called in this state.
            if (type == enChipType.Unknown)
            {
                this.InputStreamFrame.Entities.Clear();
                this.OutputStreamFrame.Entities.Clear();
            }
            else
            {
                // The output ROIs are not cleared here, because SelectROIs below clears them and
                // rebuilds them from the new chip frame.
                this.InputStreamFrame.Entities.Clear();

                InfoFrame frameInfo = new InfoFrame();
                frameInfo.ID = this.ChipFrameID;
                frameInfo.GroupID = 1;   // fixed, allows for moving of ROIs only
                frameInfo.ADZero = 0;
                frameInfo.ADCBits = 16;
                frameInfo.Frame = sensorFrame;
                frameInfo.ReferenceFrame = sensorFrame;
                frameInfo.Label = "Chip Frame " + frameInfo.ID.ToString();
                frameInfo.RawDataType = enRawDataType.Int16;
                frameInfo.SensorSpacing = 1;
                frameInfo.Tick = this.Tick;

                frameInfo.Unit.Type = enUnit.Volt;
                frameInfo.Unit.Exponent = -9;

                frameInfo.HighPassFilterType = "";               // string - no filtering
                frameInfo.HighPassFilterOrder = -1;              // integer - filter order
                frameInfo.HighPassFilterCutOffFrequency = -1;    // decimal - in hertz
                frameInfo.LowPassFilterType = "";                // string - no filtering
                frameInfo.LowPassFilterOrder = -1;               // integer - filter order
                frameInfo.LowPassFilterCutOffFrequency = -1;     // decimal - in hertz

                // The chip frame must be added before SelectROIs, which copies it and reads its
                // conversion factors.
                this.InputStreamFrame.Entities.Add(frameInfo);

                Frame roiFrame = frameInfo.Frame;
                
                // The whole chip becomes the single ROI with ID 1, so the output stream at first
                // mirrors the full frame.
                Dictionary<Int32, Frame> frames = new Dictionary<Int32, Frame>();
                frames.Add(1, roiFrame);
                this.SelectROIs(frames);

                // Every sensor of the new chip starts at conversion factor 1, and the ROI copies
                // are refreshed to match.
                this.ResetConversionFactors(1);
            }
        }

        /// <summary>
        /// Resets the sensor conversion factors to the specified value.
        /// </summary>
        /// <param name="value">The value to which ALL the sensor conversion factors are set.</param>
        public void ResetConversionFactors(Int32 value)
        {
            // reset the source / sensor / chip frame...
            Int32 left = this.InputStreamFrame.Entities[this.ChipFrameID].Frame.Left;
            Int32 top = this.InputStreamFrame.Entities[this.ChipFrameID].Frame.Top;
            Int32 right = this.InputStreamFrame.Entities[this.ChipFrameID].Frame.Right;
            Int32 bottom = this.InputStreamFrame.Entities[this.ChipFrameID].Frame.Bottom;

            // Frame bounds are inclusive on both ends, so a frame from 0 to 63 covers 64 columns.
            for (Int32 x = left; x <= right; x++)
            {
                for (Int32 y = top; y <= bottom; y++)
                {
                    this.InputStreamFrame.Entities[this.ChipFrameID].SetSensorConversionFactor(x, y, value);
                }
            }

            // then reset the "fixed"/ROI frames
            foreach (InfoFrame frameInfo in this.OutputStreamFrame.Entities)
            {
                for (Int32 x = frameInfo.Frame.Left; x <= frameInfo.Frame.Right; x++)
                {
                    for (Int32 y = frameInfo.Frame.Top; y <= frameInfo.Frame.Bottom; y++)
                    {
                        frameInfo.SetSensorConversionFactor(x, y, this.InputStreamFrame.Entities[this.ChipFrameID].GetSensorConversionFactor(x, y));
                    }
                }
            }

            if (this.EvtConversionFactor != null)
            {
                this.EvtConversionFactor(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// Sets the sensor conversion factors to the specified values.
        /// </summary>
        /// <param name="conversionFactors">The conversion factor to set.</param>
        public void SetConversionFactors(Int64[,] conversionFactors)
        {
            // An array whose dimensions differ from the stored factor grid is ignored without any
            // error or event.
            if  ((this.InputStreamFrame.Entities[this.ChipFrameID].SensorConversionFactors.GetLength(0) != conversionFactors.GetLength(0)) ||
                 (this.InputStreamFrame.Entities[this.ChipFrameID].SensorConversionFactors.GetLength(1) != conversionFactors.GetLength(1)))
            {
                return;
            }

            // set for the chip frame
            for (Int32 i = 0; i < conversionFactors.GetLength(0); i++)
            {
                for (Int32 j = 0; j < conversionFactors.GetLength(1); j++)
                {
                    // Array index (0, 0) maps to the chip frame's Left/Top corner, so the array is
                    // laid out by column first and then by row, offset from the frame origin.
                    Int32 x = this.InputStreamFrame.Entities[this.ChipFrameID].Frame.Left + i;
                    Int32 y = this.InputStreamFrame.Entities[this.ChipFrameID].Frame.Top + j;
                    this.InputStreamFrame.Entities[this.ChipFrameID].SetSensorConversionFactor(x, y, conversionFactors[i, j]);
                }
            }

            // then reset the "fixed"/ROI frames
            foreach (InfoFrame frameInfo in this.OutputStreamFrame.Entities)
            {
                for (Int32 x = frameInfo.Frame.Left; x <= frameInfo.Frame.Right; x++)
                {
                    for (Int32 y = frameInfo.Frame.Top; y <= frameInfo.Frame.Bottom; y++)
                    {
                        frameInfo.SetSensorConversionFactor(x, y, this.InputStreamFrame.Entities[this.ChipFrameID].GetSensorConversionFactor(x, y));
                    }
                }
            }

            // The output stream event is raised even when Notify is false, unlike the tick events.
            this.OutputStreamFrame.SendEvtConversionFactor();

            if (this.EvtConversionFactor != null)
            {
                this.EvtConversionFactor(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// Adds the selected ROIs to the output stream.
        /// </summary>
        /// <param name="rois">The selected ROIs.</param>
        public void SelectROIs(Dictionary<Int32, Frame> rois)
        {
            // All earlier ROIs are dropped. IDs come from the dictionary keys, so each ROI ID is
            // unique.
            this.OutputStreamFrame.Entities.Clear();

            foreach (Int32 id in rois.Keys)
            {
                InfoFrame newFrameInfo = new InfoFrame();
                // Each ROI starts as a copy of the chip frame, keeping its unit, tick and filter
                // settings, and then takes its own frame and ID.
                newFrameInfo.Copy(this.InputStreamFrame.Entities[this.ChipFrameID]);
                newFrameInfo.ReferenceFrame = this.InputStreamFrame.Entities[this.ChipFrameID].Frame;
                newFrameInfo.ID = id;
                newFrameInfo.Label = "ROI " + newFrameInfo.ID.ToString();
                newFrameInfo.Frame = rois[id];

                // The ROI's factors are copied from the chip frame at the same chip coordinates,
                // so an ROI must lie inside the chip frame.
                for (Int32 x = newFrameInfo.Frame.Left; x <= newFrameInfo.Frame.Right; x++)
                {
                    for (Int32 y = newFrameInfo.Frame.Top; y <= newFrameInfo.Frame.Bottom; y++)
                    {
                        newFrameInfo.SetSensorConversionFactor(x, y, this.InputStreamFrame.Entities[this.ChipFrameID].GetSensorConversionFactor(x, y));
                    }
                }

                this.OutputStreamFrame.Entities.Add(newFrameInfo);
            }
        }

        /// <summary>
        /// Selects the current channels.
        /// </summary>
        /// <param name="channelIDs">The IDs of the channels to select.</param>
        public void SelectCurrentChannels(List<Int32> channelIDs)
        {
            // The existing IDs are captured before any removal, so the add loop below only skips
            // channels that were already selected. Entries shared with the input stream are added
            // as they are, not duplicated.
            List<Int32> ids = this.OutputStreamCurrent.Entities.GetIDs();

            foreach (Int32 id in ids)
            {
                if (!channelIDs.Contains(id))
                {
                    this.OutputStreamCurrent.Entities.Remove(id);
                }
            }

            // Duplicate IDs in the list are only guarded by the snapshot, so a repeated new ID is
            // passed to Add twice.
            foreach (Int32 id in channelIDs)
            {
                if (!ids.Contains(id))
                {
                    this.OutputStreamCurrent.Entities.Add(this.InputStreamCurrent.Entities[id]);
                }
            }
        }

        /// <summary>
        /// Selects the temperature channels.
        /// </summary>
        /// <param name="channelIDs">The IDs of the channels to select.</param>
        public void SelectTemperatureChannels(List<Int32> channelIDs)
        {
            List<Int32> ids = this.OutputStreamTemperature.Entities.GetIDs();

            foreach (Int32 id in ids)
            {
                if (!channelIDs.Contains(id))
                {
                    this.OutputStreamTemperature.Entities.Remove(id);
                }
            }

            foreach (Int32 id in channelIDs)
            {
                if (!ids.Contains(id))
                {
                    this.OutputStreamTemperature.Entities.Add(this.InputStreamTemperature.Entities[id]);
                }
            }
        }

        /// <summary>
        /// Selects the digital channels.
        /// </summary>
        /// <param name="channelIDs">The IDs of the channels to select.</param>
        public void SelectDigitalChannels(List<Int32> channelIDs)
        {
            List<Int32> ids = this.OutputStreamDigital.Entities.GetIDs();

            foreach (Int32 id in ids)
            {
                if (!channelIDs.Contains(id))
                {
                    this.OutputStreamDigital.Entities.Remove(id);
                }
            }

            foreach (Int32 id in channelIDs)
            {
                if (!ids.Contains(id))
                {
                    this.OutputStreamDigital.Entities.Add(this.InputStreamDigital.Entities[id]);
                }
            }
        }

        /// <summary>
        /// Selects the stimulator sideband channels.
        /// </summary>
        /// <param name="stimulatorIDs">The IDs of the stimulators to select.</param>
        public void SelectStgSidebandChannels(List<Int32> stimulatorIDs)
        {
            List<Int32> ids = this.OutputStreamStgSideband.Entities.GetIDs();

            foreach (Int32 id in ids)
            {
                if (!stimulatorIDs.Contains(id))
                {
                    this.OutputStreamStgSideband.Entities.Remove(id);
                }
            }

            foreach (Int32 id in stimulatorIDs)
            {
                if (!ids.Contains(id))
                {
                    this.OutputStreamStgSideband.Entities.Add(this.InputStreamStgSideband.Entities[id]);
                }
            }
        }

        /// <summary>
        /// Selects a stimulator sideband channel.
        /// </summary>
        /// <param name="stimulatorID">The ID of the stimulator to select.</param>
        public void SelectStgSidebandChannel(Int32 stimulatorID)
        {
            // Re-selecting an already selected channel does nothing, and removing one that is not
            // selected does nothing either.
            if (!this.OutputStreamStgSideband.Entities.Contains(stimulatorID))
            {
                this.OutputStreamStgSideband.Entities.Add(this.InputStreamStgSideband.Entities.GetItem(stimulatorID));
            }
        }

        /// <summary>
        /// Removes the selection of a stimulator sideband channel.
        /// </summary>
        /// <param name="stimulatorID">The ID of the stimulator to remove.</param>
        public void RemoveStgSidebandChannel(Int32 stimulatorID)
        {
            if (this.OutputStreamStgSideband.Entities.Contains(stimulatorID))
            {
                this.OutputStreamStgSideband.Entities.Remove(stimulatorID);
            }
        }

        /// <summary>
        /// Selects the stimulator waveform channels.
        /// </summary>
        /// <param name="stimulatorIDs">The IDs of the stimulators to select.</param>
        public void SelectStgWaveformChannels(List<Int32> stimulatorIDs)
        {
            List<Int32> ids = this.OutputStreamStgWaveform.Entities.GetIDs();

            foreach (Int32 id in ids)
            {
                if (!stimulatorIDs.Contains(id))
                {
                    this.OutputStreamStgWaveform.Entities.Remove(id);
                }
            }

            foreach (Int32 id in stimulatorIDs)
            {
                if (!ids.Contains(id))
                {
                    this.OutputStreamStgWaveform.Entities.Add(this.InputStreamStgWaveform.Entities[id]);
                }
            }
        }

        /// <summary>
        /// Selects a stimulator waveform channel.
        /// </summary>
        /// <param name="stimulatorID">The ID of the stimulator to select.</param>
        public void SelectStgWaveformChannel(Int32 stimulatorID)
        {
            if (!this.OutputStreamStgWaveform.Entities.Contains(stimulatorID))
            {
                this.OutputStreamStgWaveform.Entities.Add(this.InputStreamStgWaveform.Entities.GetItem(stimulatorID));
            }
        }

        /// <summary>
        /// Removes the selection of a stimulator waveform channel.
        /// </summary>
        /// <param name="stimulatorID">The ID of the stimulator to remove.</param>
        public void RemoveStgWaveformChannel(Int32 stimulatorID)
        {
            if (this.OutputStreamStgWaveform.Entities.Contains(stimulatorID))
            {
                this.OutputStreamStgWaveform.Entities.Remove(stimulatorID);
            }
        }

        /// <summary>
        /// Selects the auxiliary channels.
        /// </summary>
        /// <param name="channelIDs">The IDs of the channels to select.</param>
        public void SelectAuxiliaryChannels(List<Int32> channelIDs)
        {
            List<Int32> ids = this.OutputStreamAuxiliary.Entities.GetIDs();

            foreach (Int32 id in ids)
            {
                if (!channelIDs.Contains(id))
                {
                    this.OutputStreamAuxiliary.Entities.Remove(id);
                }
            }

            foreach (Int32 id in channelIDs)
            {
                if (!ids.Contains(id))
                {
                    this.OutputStreamAuxiliary.Entities.Add(this.InputStreamAuxiliary.Entities[id]);
                }
            }
        }
        #endregion

        #region Template
        /// <summary>
        /// Overwrites the settings with the settings from the xml file reader.
        /// </summary>
        /// <param name="reader">An xml file reader.</param>
        public void ReadTemplate(XmlReader reader)
        {
            // first clear any output streams
            this.OutputStreamFrame.Entities.Clear();
            this.OutputStreamAuxiliary.Entities.Clear();
            this.OutputStreamDigital.Entities.Clear();
            this.OutputStreamStgSideband.Entities.Clear();
            this.OutputStreamTemperature.Entities.Clear();
            this.OutputStreamCurrent.Entities.Clear();
            this.OutputStreamStgWaveform.Entities.Clear();

            Int32 version = 1;

            reader.Read();

            // Check.
            reader.IsStartElement();
            // The start element must be SettingsDataSource. Any other root throws, with the output
            // streams already cleared.
            if (SettingsDataSource.name == reader.Name)
            {
                String attributeValue = reader.GetAttribute("Version");

                if (attributeValue != null)
                {
                    version = Int32.Parse(attributeValue);
                }
            }
            else
            {
                throw new FieldAccessException("Cannot read SettingsDataSource");
            }

            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == SettingsDataSource.name))
                {
                    break;
                }

                // Empty elements are skipped, so an empty Tick or DriverVersion element leaves the
                // current value untouched.
                if ((reader.NodeType == XmlNodeType.Element) && (reader.IsEmptyElement == false))
                {
                    if ("DataSource" == reader.Name) // ignored without disconnect
                    {
                        // The parsed type is thrown away, so a template never changes SourceType.
                        // An unknown name still throws ArgumentException from Enum.Parse.
                        enSourceType type = (enSourceType)Enum.Parse(typeof(enSourceType), reader.ReadString());
                    }
					else if ("DriverVersion" == reader.Name)
					{
                        this.DriverVersion = reader.ReadString();
                    }
                    else if ("Tick" == reader.Name)
                    {
                        // The Tick setter runs here with Notify as it stands, and ReadTemplate
                        // never sets it false, so loading a template fires the stream tick events
                        // and EvtTick.
                        this.Tick = Int64.Parse(reader.ReadString());
                    }
                    else if ("OutputStreams" == reader.Name)
                    {
                        // The stored streams are read into temporary objects and only their IDs
                        // are used. The ROIs are then rebuilt from the current chip frame, and the
                        // channels are taken from the current input streams, so the saved
                        // conversion factors and channel details are not restored.
                        InfoStreamFrame frameInfos = new InfoStreamFrame();
                        frameInfos.Read(reader);

                        Dictionary<Int32, Frame> rois = new Dictionary<Int32, Frame>();
                        foreach (Int32 id in frameInfos.Entities.GetIDs())
                        {
                            rois.Add(id, frameInfos.Entities[id].Frame);
                        }
                        // SelectROIs reads the chip frame by ChipFrameID, so a chip must have been
                        // set up through ResetChip before a template with ROIs can be loaded.
                        this.SelectROIs(rois);

                        InfoStreamAnalog channelInfos;
                        channelInfos = new InfoStreamAnalog();
                        channelInfos.Read(reader);
                        this.SelectAuxiliaryChannels(channelInfos.Entities.GetIDs());

                        channelInfos = new InfoStreamAnalog();
                        channelInfos.Read(reader);
                        this.SelectDigitalChannels(channelInfos.Entities.GetIDs());

                        channelInfos = new InfoStreamAnalog();
                        channelInfos.Read(reader);
                        this.SelectStgSidebandChannels(channelInfos.Entities.GetIDs());

                        channelInfos = new InfoStreamAnalog();
                        channelInfos.Read(reader);
                        this.SelectTemperatureChannels(channelInfos.Entities.GetIDs());

                        channelInfos = new InfoStreamAnalog();
                        channelInfos.Read(reader);
                        this.SelectCurrentChannels(channelInfos.Entities.GetIDs());

                        // The file's Version attribute decides this: version 1 templates hold
                        // only six output streams.
                        if (version >= 2)
                        {
                            channelInfos = new InfoStreamAnalog();
                            channelInfos.Read(reader);
                            this.SelectStgWaveformChannels(channelInfos.Entities.GetIDs());
                        }
                    }
                }
            }

            // Notify is set true at the end even though ReadTemplate never turned it off.
            this.Notify = true;

            if (this.EvtReset != null)
            {
                EvtReset(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// Writes the settings to the xml file writer.
        /// </summary>
        /// <param name="writer">An xml file writer.</param>
        public void WriteTemplate(XmlWriter writer)
        {
            this.Write(writer);
        }
        #endregion

        #region Other Files
        /// <summary>
        /// Overwrites the settings with the settings from the xml file reader.
        /// </summary>
        /// <param name="reader">An xml file reader.</param>
        public void Read(XmlReader reader)
        {
            // Notifications are muted while the streams are rebuilt, so listeners only see the
            // single EvtReset at the end.
            this.Notify = false;

            // The sideband stream is not included here or in the re-enable block below, so it
            // keeps its notification state while being cleared and read.
            this.OutputStreamFrame.Entities.Notify = false;
            this.OutputStreamAuxiliary.Entities.Notify = false;
            this.OutputStreamDigital.Entities.Notify = false;
            this.OutputStreamTemperature.Entities.Notify = false;
            this.OutputStreamCurrent.Entities.Notify = false;
            this.OutputStreamStgWaveform.Entities.Notify = false;

            // first clear any output streams
            this.OutputStreamFrame.Entities.Clear();
            this.OutputStreamAuxiliary.Entities.Clear();
            this.OutputStreamDigital.Entities.Clear();
            this.OutputStreamStgSideband.Entities.Clear();
            this.OutputStreamTemperature.Entities.Clear();
            this.OutputStreamCurrent.Entities.Clear();
            this.OutputStreamStgWaveform.Entities.Clear();

            // Files without a Version attribute are treated as version 1, which means no
            // stimulator waveform stream is read.
            Int32 version = 1;

            reader.Read();

            // Check.
            reader.IsStartElement();
            if (SettingsDataSource.name == reader.Name)
            {
                String attributeValue = reader.GetAttribute("Version");

                if (attributeValue != null)
                {
                    version = Int32.Parse(attributeValue);
                }
            }
            else
            {
                throw new FieldAccessException("Cannot read SettingsDataSource");
            }

            
            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == SettingsDataSource.name))
                {
                    break;
                }

                if ((reader.NodeType == XmlNodeType.Element) && (reader.IsEmptyElement == false))
                {
                    if ("DataSource" == reader.Name)
                    {
                        this.SourceType = (enSourceType)Enum.Parse(typeof(enSourceType), reader.ReadString());
                    }
					else if ("DriverVersion" == reader.Name)
					{
						this.DriverVersion = reader.ReadString();
					}
					else if ("Tick" == reader.Name)
                    {
                        // The Tick setter pushes the new tick into every input and output stream
                        // entity and, while Notify is true, raises tick events; Notify was set
                        // false above, so reading a file updates the ticks without firing these
                        // events.
                        this.Tick = Int64.Parse(reader.ReadString());
                    }
                    else if ("OutputStreams" == reader.Name)
                    {
                        // These streams must be read in exactly the order Write emits them (frame,
                        // auxiliary, digital, sideband, temperature, current, waveform), because
                        // each stream reads the next element in sequence.
                        this.OutputStreamFrame.Read(reader);
                        this.OutputStreamAuxiliary.Read(reader);
                        this.OutputStreamDigital.Read(reader);
                        this.OutputStreamStgSideband.Read(reader);
                        this.OutputStreamTemperature.Read(reader);
                        this.OutputStreamCurrent.Read(reader);

                        // The file's Version attribute decides this: files written with version 1
                        // hold only six output streams, and reading a seventh would consume the
                        // closing OutputStreams element or whatever follows it.
                        if (version >= 2)
                        {
                            this.OutputStreamStgWaveform.Read(reader);
                        }
                    }
                }
            }

            // The flags are only restored on the normal path. If parsing throws, Notify and the
            // stream Notify flags stay false.
            this.Notify = true;
            this.OutputStreamFrame.Entities.Notify = true;
            this.OutputStreamAuxiliary.Entities.Notify = true;
            this.OutputStreamDigital.Entities.Notify = true;
            this.OutputStreamTemperature.Entities.Notify = true;
            this.OutputStreamCurrent.Entities.Notify = true;
            this.OutputStreamStgWaveform.Entities.Notify = true;

            if (this.EvtReset != null)
            {
                EvtReset(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// Writes the settings to the xml file writer.
        /// </summary>
        /// <param name="writer">An xml file writer.</param>
        public void Write(XmlWriter writer)
        {
            // Element order is the contract for Read: the OutputStreams element must list its
            // seven streams in this same order.
            writer.WriteStartElement(SettingsDataSource.name);
            writer.WriteAttributeString("Version", this.Version.ToString());

            writer.WriteElementString("DataSource", this.SourceType.ToString());
			writer.WriteElementString("DriverVersion", this.DriverVersion);
			writer.WriteElementString("Tick", this.Tick.ToString());

			writer.WriteStartElement("OutputStreams");
            this.OutputStreamFrame.Write(writer);
            this.OutputStreamAuxiliary.Write(writer);
            this.OutputStreamDigital.Write(writer);
            this.OutputStreamStgSideband.Write(writer);
            this.OutputStreamTemperature.Write(writer);
            this.OutputStreamCurrent.Write(writer);
            this.OutputStreamStgWaveform.Write(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        #endregion
    }
}
