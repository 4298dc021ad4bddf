/*
 * Holds the stimulus and recording timing used for calibration, with defaults set in the
 * constructor in the units its comments name, and moves these values to and from an XML element
 * called SettingsCalibration. Write emits every stored value plus the derived baseline shift. Read
 * and ReadTemplate parse that element the same way: they clear Notify, assign each child by name,
 * restore Notify and raise EvtReset with this instance. WriteTemplate delegates to Write, so
 * templates and full settings share one format.
 */
using Branelor.InstrumentBase;
using System;
using System.Xml;

namespace Branelor.CMOS.DeviceSettings
{
    /// <summary>
    /// This setting class is used to store the stimulus and measurement timing values
    /// used for the calibration.
    /// </summary>
    public class SettingsCalibration : Settings
    {
        #region Events

        /// <summary>
        /// Provides an event which will be raised after the settings have been read.
        /// </summary>
        public event Action<ResetEventArgs> EvtReset;

        #endregion EVENTS

        /// <summary>
        /// Written as the root element by Write and required as the first element by Read and
        /// ReadTemplate, so renaming it stops existing files from being read.
        /// </summary>
        private const string name = "SettingsCalibration";

        #region ATTRIBUTES

        public int StimulusPPAmplitude { get; set; }

        public int StimulusFrequency { get; set; }

        /// <summary>
        /// Stimulus period in the tick unit, rounded down to a whole number of StimulusTick steps,
        /// or -1 when frequency or tick is zero.
        /// </summary>
        public long Periode
        {
            get
            {
                // Guards both divisors, so callers get the -1 sentinel instead of a
                // DivideByZeroException.
                if (StimulusFrequency == 0 || StimulusTick == 0)
                    return -1;

                // The result is a long, so the division is integral and truncates twice;
                // multiplying back by StimulusTick snaps the period down to a tick multiple. With
                // the defaults of 70 and 10, the per-second count is divided by 70 and truncated,
                // divided by 10 and truncated, then multiplied by 10.
                return (InstrumentBase.Convert.s2µs / StimulusFrequency / StimulusTick) * StimulusTick;
            }
        }

        public int StimulusPhase { get; set; }

        public long StimulusBaselineShift
        {
            get
            {
                // Integer halving of the peak-to-peak amplitude: the default 3000 gives 1500, and
                // 3001 also gives 1500.
                return StimulusPPAmplitude / 2;
            }
        }

        /// <summary>
        /// Step of the stimulus time base; Periode divides by it, so a zero here makes Periode
        /// return -1.
        /// </summary>
        public long StimulusTick { get; set; }

        public long RecordingTick { get; set; }

        public long MeasureDuration { get; set; }

        public long MeasureWaitStart { get; set; }

        public long MeasureWaitStop { get; set; }

        #endregion ATTRIBUTES

        #region CONSTRUCT

        public SettingsCalibration()
        {
            // Emitted as the Version attribute of the root element.
            Version = 1;

            StimulusPPAmplitude = 3000; //[uv]

            StimulusFrequency = 70; //[Hz]

            StimulusPhase = 270; //[Grad]

            StimulusTick = 10; //[us]

            RecordingTick = 100; //[us]

            MeasureDuration = 100000; //[us]

            MeasureWaitStart = 2000000; //[us];

            MeasureWaitStop = 1000000; //[us];
        }

        #endregion CONSTRUCT

        #region XML

        /// <summary>
        /// This function can be used to write the calibration settings.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteTemplate(XmlWriter writer)
        {
            // Templates use the full format, so anything written here is accepted by both
            // ReadTemplate and Read.
            Write(writer);
        }

        /// <summary>
        /// This function can be used to read the calibration settings values.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadTemplate(XmlReader reader)
        {
            // Notify stays false while fields are assigned and is set again only after the loop,
            // so an exception from any Parse call leaves it false.
            Notify = false;

            // **** read calibration settings
            reader.Read();
            // The boolean result is ignored; the call's MoveToContent step skips whitespace and
            // comments so that reader.Name names the first element.
            reader.IsStartElement();
            // A different first element throws FieldAccessException before any property is
            // assigned.
            if (name == reader.Name)
            {
                // try to get version
                string version = reader.GetAttribute("Version");
                if (version != null)
                {
                    // A Version attribute that is not an integer throws FormatException; a missing
                    // attribute is accepted.
                    int numVersion = int.Parse(version);
                }
            }
            else
                throw new System.FieldAccessException("Cannot read SettingsCalibration");

            // Children are matched by name in any order; unknown elements and self-closing
            // elements are passed over and leave the current value in place.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    // Only the root's closing tag ends the loop, because child end tags carry
                    // other names.
                    if (reader.Name == name)
                        break;
                }
                else
                {
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("StimulusPPAmplitude" == reader.Name)
                        {
                            StimulusPPAmplitude = int.Parse(reader.ReadString());
                        }
                        else if ("StimulusFrequency" == reader.Name)
                        {
                            StimulusFrequency = int.Parse(reader.ReadString());
                        }
                        else if ("StimulusTick" == reader.Name)
                        {
                            // Tick, duration and wait fields parse as Int64 to match their long
                            // properties; text outside that range throws OverflowException.
                            StimulusTick = Int64.Parse(reader.ReadString());
                        }
                        else if ("StimulusPhase" == reader.Name)
                        {
                            StimulusPhase = int.Parse(reader.ReadString());
                        }
                        else if ("RecordingTick" == reader.Name)
                        {
                            RecordingTick = Int64.Parse(reader.ReadString());
                        }
                        else if ("MeasureDuration" == reader.Name)
                        {
                            MeasureDuration = Int64.Parse(reader.ReadString());
                        }
                        else if ("MeasureWaitStart" == reader.Name)
                        {
                            MeasureWaitStart = Int64.Parse(reader.ReadString());
                        }
                        else if ("MeasureWaitStop" == reader.Name)
                        {
                            MeasureWaitStop = Int64.Parse(reader.ReadString());
                        }
                    }
                }
            }

            Notify = true;

            // Raised once, after Notify is restored, with this instance as the payload.
            if (EvtReset != null)
                EvtReset.Invoke(new ResetEventArgs(this));
        }

        /// <summary>
        /// This function can be used to write the calibration settings.
        /// </summary>
        /// <param name="writer"></param>
        public void Write(XmlWriter writer)
        {
            // **** write calibration settings
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", Version.ToString());
            writer.WriteElementString("StimulusPPAmplitude", this.StimulusPPAmplitude.ToString());
            writer.WriteElementString("StimulusFrequency", this.StimulusFrequency.ToString());
            writer.WriteElementString("StimulusTick", this.StimulusTick.ToString());
            // Derived from the amplitude, so Read has no branch for it and skips this element,
            // recomputing the value instead.
            writer.WriteElementString("StimulusBaselineShift", this.StimulusBaselineShift.ToString());
            writer.WriteElementString("StimulusPhase", this.StimulusPhase.ToString());
            writer.WriteElementString("RecordingTick", this.RecordingTick.ToString());
            writer.WriteElementString("MeasureDuration", this.MeasureDuration.ToString());
            writer.WriteElementString("MeasureWaitStart", this.MeasureWaitStart.ToString());
            writer.WriteElementString("MeasureWaitStop", this.MeasureWaitStop.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// This function can be used to read the calibration settings values.
        /// </summary>
        /// <param name="reader"></param>
        public void Read(XmlReader reader)
        {
            // Same parse as ReadTemplate, including the FieldAccessException on a wrong root and
            // the skipping of unknown or self-closing children.
            Notify = false;

            // **** read calibration settings
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                // try to get version
                string version = reader.GetAttribute("Version");
                if (version != null)
                {
                    int numVersion = int.Parse(version);
                }
            }
            else
                throw new System.FieldAccessException("Cannot read SettingsCalibration");

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == name)
                        break;
                }
                else
                {
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("StimulusPPAmplitude" == reader.Name)
                        {
                            StimulusPPAmplitude = int.Parse(reader.ReadString());
                        }
                        else if ("StimulusFrequency" == reader.Name)
                        {
                            StimulusFrequency = int.Parse(reader.ReadString());
                        }
                        else if ("StimulusTick" == reader.Name)
                        {
                            StimulusTick = Int64.Parse(reader.ReadString());
                        }
                        else if ("StimulusPhase" == reader.Name)
                        {
                            StimulusPhase = int.Parse(reader.ReadString());
                        }
                        else if ("RecordingTick" == reader.Name)
                        {
                            RecordingTick = Int64.Parse(reader.ReadString());
                        }
                        else if ("MeasureDuration" == reader.Name)
                        {
                            MeasureDuration = Int64.Parse(reader.ReadString());
                        }
                        else if ("MeasureWaitStart" == reader.Name)
                        {
                            MeasureWaitStart = Int64.Parse(reader.ReadString());
                        }
                        else if ("MeasureWaitStop" == reader.Name)
                        {
                            MeasureWaitStop = Int64.Parse(reader.ReadString());
                        }
                    }
                }
            }

            Notify = true;

            // Subscribers see every field already assigned, since this runs after the loop reaches
            // the closing tag of the root.
            EvtReset?.Invoke(new ResetEventArgs(this));
        }

        #endregion XML

        #region RESETEVENTARGS

        /// <summary>
        /// Carries the instance that has just been read to EvtReset subscribers.
        /// </summary>
        public class ResetEventArgs : EventArgs
        {
            public SettingsCalibration Settings { get; private set; }

            public ResetEventArgs(SettingsCalibration settings)
            {
                Settings = settings;
            }
        }

        #endregion RESETEVENTARGS
    }
}
