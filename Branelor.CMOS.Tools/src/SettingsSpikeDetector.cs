/*
 * Holds spike detection parameters in three groups, each tied to its own parameterless event.
 * Changing the detection method, threshold or polarity raises EvtResetSpikeDetection. Changing
 * waveform extraction or the pre/post detection intervals raises EvtResetSpikeCutout. Changing any
 * noise-measure setting raises EvtResetNoiseMeasure. DeadTime and SpikeAlignment are
 * auto-properties and raise nothing. The grouped setters never consult the inherited Notify flag,
 * so bulk operations such as Copy, ReadTemplate and ToObject raise one event per grouped property
 * whenever a handler is attached. Settings travel as XML templates and as a packed record whose
 * layout ToArray, ToObject and GetH5DataType must keep identical.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Tools
{
    public class SettingsSpikeDetector : SettingsBase
    {
        /// <summary>
        /// Reaches the XML through ID.Type, which the constructor sets from this field.
        /// WriteTemplate and ReadTemplate therefore use it as the element name.
        /// </summary>
        public static string Type = "SettingsSpikeDetector";

        /// <summary>
        /// Paired with Type in each instance's Identifier, next to a per-instance Guid that the
        /// constructor generates.
        /// </summary>
        public static Guid TypeID = new Guid("58C92502-516E-46F6-AC50-44E6DD17A3FF");

        private enSpikeDetectionMethod spikeDetectionMethod;

        private double threshold;

        private enSpikePolarity polarity;

        private enNoiseMeasure noiseMeasure;

        private enNoiseMeasureTiming noiseMeasureTiming;

        private long noiseMeasureDuration;

        private long noiseMeasureRepeatInterval;

        private bool extractWaveform;

        private long preDetectionInterval;

        private long postDetectionInterval;

        private enSpikeAlignment spikeAlignment;

        public enSpikeDetectionMethod SpikeDetectionMethod
        {
            get
            {
                return spikeDetectionMethod;
            }

            set
            {
                // There is no equality check, so assigning the current value again still raises
                // the event. The same holds for every grouped setter in this class.
                spikeDetectionMethod = value;
                if (EvtResetSpikeDetection != null)
                {
                    EvtResetSpikeDetection();
                }
            }
        }

        public double Threshold
        {
            get
            {
                return threshold;
            }

            set
            {
                threshold = value;
                if (EvtResetSpikeDetection != null)
                {
                    EvtResetSpikeDetection();
                }
            }
        }

        public enSpikePolarity Polarity
        {
            get
            {
                return polarity;
            }

            set
            {
                polarity = value;
                if (EvtResetSpikeDetection != null)
                {
                    EvtResetSpikeDetection();
                }
            }
        }

        /// <summary>
        /// A plain auto-property: changing it raises no event. It is still copied, templated and
        /// packed like the grouped settings.
        /// </summary>
        public long DeadTime { get; set; }

        public bool ExtractWaveform
        {
            get
            {
                return extractWaveform;
            }

            set
            {
                extractWaveform = value;
                // Waveform extraction shares EvtResetSpikeCutout with the two detection intervals
                // below, so toggling it signals the same reset as resizing the cutout.
                if (EvtResetSpikeCutout != null)
                {
                    EvtResetSpikeCutout();
                }
            }
        }

        public long PreDetectionInterval
        {
            get
            {
                return preDetectionInterval;
            }

            set
            {
                preDetectionInterval = value;
                if (EvtResetSpikeCutout != null)
                {
                    EvtResetSpikeCutout();
                }
            }
        }

        public long PostDetectionInterval
        {
            get
            {
                return postDetectionInterval;
            }

            set
            {
                postDetectionInterval = value;
                if (EvtResetSpikeCutout != null)
                {
                    EvtResetSpikeCutout();
                }
            }
        }

        /// <summary>
        /// Like DeadTime, it raises no event when changed, yet it is included in both Copy methods,
        /// the templates and the packed record.
        /// </summary>
        public enSpikeAlignment SpikeAlignment { get; set; }

        public enNoiseMeasure NoiseMeasure
        {
            get
            {
                return noiseMeasure;
            }

            set
            {
                noiseMeasure = value;
                if (EvtResetNoiseMeasure != null)
                {
                    EvtResetNoiseMeasure();
                }
            }
        }

        public enNoiseMeasureTiming NoiseMeasureTiming
        {
            get
            {
                return noiseMeasureTiming;
            }

            set
            {
                noiseMeasureTiming = value;
                if (EvtResetNoiseMeasure != null)
                {
                    EvtResetNoiseMeasure();
                }
            }
        }

        public long NoiseMeasureDuration
        {
            get
            {
                return noiseMeasureDuration;
            }

            set
            {
                noiseMeasureDuration = value;
                if (EvtResetNoiseMeasure != null)
                {
                    EvtResetNoiseMeasure();
                }
            }
        }

        public long NoiseMeasureRepeatInterval
        {
            get
            {
                return noiseMeasureRepeatInterval;
            }

            set
            {
                noiseMeasureRepeatInterval = value;
                if (EvtResetNoiseMeasure != null)
                {
                    EvtResetNoiseMeasure();
                }
            }
        }

        /// <summary>
        /// Raised by the NoiseMeasure, NoiseMeasureTiming, NoiseMeasureDuration and
        /// NoiseMeasureRepeatInterval setters.
        /// </summary>
        public event Action EvtResetNoiseMeasure;

        /// <summary>
        /// Raised by the SpikeDetectionMethod, Threshold and Polarity setters.
        /// </summary>
        public event Action EvtResetSpikeDetection;

        /// <summary>
        /// Raised by the ExtractWaveform, PreDetectionInterval and PostDetectionInterval setters.
        /// </summary>
        public event Action EvtResetSpikeCutout;

        /// <summary>
        /// Builds a new list of names on each get, so a caller may change it without affecting the
        /// enum. These are the same strings that ToString produces and that Enum.Parse accepts in
        /// ReadTemplate. The other Selectable lists work the same way.
        /// </summary>
        public List<string> SelectableSpikeDetectionMethod
        {
            get
            {
                return new List<string>(Enum.GetNames(typeof(enSpikeDetectionMethod)));
            }
        }

        public List<string> SelectableSpikePolarities
        {
            get
            {
                return new List<string>(Enum.GetNames(typeof(enSpikePolarity)));
            }
        }

        public List<string> SelectableSpikeAlignments
        {
            get
            {
                return new List<string>(Enum.GetNames(typeof(enSpikeAlignment)));
            }
        }

        public List<string> SelectableNoiseMeasures
        {
            get
            {
                return new List<string>(Enum.GetNames(typeof(enNoiseMeasure)));
            }
        }

        public List<string> SelectableNoiseMeasureTimings
        {
            get
            {
                return new List<string>(Enum.GetNames(typeof(enNoiseMeasureTiming)));
            }
        }

        /// <summary>
        /// No handler can be attached yet, so none of the setter calls below raises an event during
        /// construction. Notify is set, but none of this class's setters read it.
        /// </summary>
        public SettingsSpikeDetector(string name)
        {
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            Version = 2;
            Notify = true;

            ExtractWaveform = true;

            SpikeDetectionMethod = enSpikeDetectionMethod.Threshold;
            Threshold = 5;
            Polarity = enSpikePolarity.Negative;
            DeadTime = 3000;
            // The default cutout spans 1000 + 2000 = 3000, the same number as the DeadTime
            // default.
            PreDetectionInterval = 1000;
            PostDetectionInterval = 2000;
            SpikeAlignment = enSpikeAlignment.Min;

            NoiseMeasure = enNoiseMeasure.StandardDeviation;
            NoiseMeasureTiming = enNoiseMeasureTiming.SingleInterval;
            NoiseMeasureDuration = 300000;
            // The repeat interval default is about 33 times the measurement duration (10,000,000 /
            // 300,000).
            NoiseMeasureRepeatInterval = 10000000;
        }

        /// <summary>
        /// Copies all twelve values but not ID or Version, and does not call NotifyReset. With
        /// handlers attached, one call can raise EvtResetSpikeDetection three times,
        /// EvtResetSpikeCutout three times and EvtResetNoiseMeasure four times. A null settings
        /// throws NullReferenceException on its first read.
        /// </summary>
        public void Copy(SettingsSpikeDetector settings)
        {
            ExtractWaveform = settings.ExtractWaveform;

            SpikeDetectionMethod = settings.spikeDetectionMethod;
            Threshold = settings.Threshold;
            Polarity = settings.Polarity;
            DeadTime = settings.DeadTime;
            PreDetectionInterval = settings.PreDetectionInterval;
            PostDetectionInterval = settings.PostDetectionInterval;
            SpikeAlignment = settings.SpikeAlignment;

            NoiseMeasure = settings.NoiseMeasure;
            NoiseMeasureTiming = settings.NoiseMeasureTiming;
            NoiseMeasureDuration = settings.NoiseMeasureDuration;
            NoiseMeasureRepeatInterval = settings.NoiseMeasureRepeatInterval;
        }

        /// <summary>
        /// Gives the copy the same instance name but a fresh Guid through the constructor, then
        /// overwrites the constructor defaults with this object's values. The copy starts with no
        /// event handlers, so the overwrite raises nothing.
        /// </summary>
        public SettingsSpikeDetector Copy()
        {
            SettingsSpikeDetector copy = new SettingsSpikeDetector(ID.Instance);
            copy.Copy(this);

            return copy;
        }

        /// <summary>
        /// Writes one element named ID.Type with a Version attribute and one child per setting, in
        /// alphabetical order. ReadTemplate matches children by name, so it does not depend on this
        /// order.
        /// </summary>
        public void WriteTemplate(XmlWriter writer)
        {
            writer.WriteStartElement(ID.Type);
            writer.WriteAttributeString("Version", Version.ToString());

            writer.WriteElementString("DeadTime", DeadTime.ToString());
            writer.WriteElementString("ExtractWaveform", ExtractWaveform.ToString());
            writer.WriteElementString("NoiseMeasure", NoiseMeasure.ToString());
            writer.WriteElementString("NoiseMeasureDuration", NoiseMeasureDuration.ToString());
            writer.WriteElementString("NoiseMeasureRepeatInterval", NoiseMeasureRepeatInterval.ToString());
            writer.WriteElementString("NoiseMeasureTiming", NoiseMeasureTiming.ToString());
            writer.WriteElementString("Polarity", Polarity.ToString());
            writer.WriteElementString("PostDetectionInterval", PostDetectionInterval.ToString());
            writer.WriteElementString("PreDetectionInterval", PreDetectionInterval.ToString());
            writer.WriteElementString("SpikeAlignment", SpikeAlignment.ToString());
            writer.WriteElementString("SpikeDetectionMethod", SpikeDetectionMethod.ToString());
            writer.WriteElementString("Threshold", Threshold.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader just before the template element. Read advances onto it,
        /// IsStartElement moves to content, and any other name throws FieldAccessException.
        /// </summary>
        public void ReadTemplate(XmlReader reader)
        {
            // This does not silence anything here, because the grouped setters never check Notify.
            // Each parsed element of a grouped property still raises its event.
            Notify = false;

            reader.Read();

            reader.IsStartElement();

            if (ID.Type == reader.Name)
            {
                string version = reader.GetAttribute("Version");
                if (version != null)
                {
                    int.Parse(version);
                }
            }
            else
            {
                throw new System.FieldAccessException("Cannot read " + ID.Type);
            }

            // Stops at the closing tag of the template element. Unknown children and empty
            // elements are skipped, and any setting that is absent keeps its current value.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == ID.Type)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("DeadTime" == reader.Name)
                    {
                        DeadTime = long.Parse(reader.ReadString());
                    }
                    else if ("ExtractWaveform" == reader.Name)
                    {
                        // bool.Parse accepts True or False in any letter case. Any other text
                        // throws FormatException.
                        ExtractWaveform = bool.Parse(reader.ReadString());
                    }
                    else if ("NoiseMeasure" == reader.Name)
                    {
                        NoiseMeasure = (enNoiseMeasure)Enum.Parse(typeof(enNoiseMeasure), reader.ReadString());
                    }
                    else if ("NoiseMeasureDuration" == reader.Name)
                    {
                        NoiseMeasureDuration = long.Parse(reader.ReadString());
                    }
                    else if ("NoiseMeasureRepeatInterval" == reader.Name)
                    {
                        NoiseMeasureRepeatInterval = long.Parse(reader.ReadString());
                    }
                    else if ("NoiseMeasureTiming" == reader.Name)
                    {
                        NoiseMeasureTiming = (enNoiseMeasureTiming)Enum.Parse(typeof(enNoiseMeasureTiming), reader.ReadString());
                    }
                    else if ("Polarity" == reader.Name)
                    {
                        Polarity = (enSpikePolarity)Enum.Parse(typeof(enSpikePolarity), reader.ReadString());
                    }
                    else if ("PostDetectionInterval" == reader.Name)
                    {
                        PostDetectionInterval = long.Parse(reader.ReadString());
                    }
                    else if ("PreDetectionInterval" == reader.Name)
                    {
                        PreDetectionInterval = long.Parse(reader.ReadString());
                    }
                    else if ("SpikeAlignment" == reader.Name)
                    {
                        SpikeAlignment = (enSpikeAlignment)Enum.Parse(typeof(enSpikeAlignment), reader.ReadString());
                    }
                    else if ("SpikeDetectionMethod" == reader.Name)
                    {
                        SpikeDetectionMethod = (enSpikeDetectionMethod)Enum.Parse(typeof(enSpikeDetectionMethod), reader.ReadString());
                    }
                    else if ("Threshold" == reader.Name)
                    {
                        Threshold = double.Parse(reader.ReadString());
                    }
                }
            }

            // No reset is raised after the loop; listeners have only the per-property events
            // already fired while parsing.
            Notify = true;
        }

        /// <summary>
        /// Acts only when copyFrom is a SettingsSpikeDetector; otherwise nothing changes. It
        /// assigns the same twelve values as Copy(SettingsSpikeDetector), in alphabetical order,
        /// and then calls the inherited NotifyReset. Listeners therefore get the grouped
        /// per-property events followed by one reset.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            if (copyFrom is SettingsSpikeDetector)
            {
                SettingsSpikeDetector settings = copyFrom as SettingsSpikeDetector;

                DeadTime = settings.DeadTime;
                ExtractWaveform = settings.ExtractWaveform;
                NoiseMeasure = settings.NoiseMeasure;
                NoiseMeasureDuration = settings.NoiseMeasureDuration;
                NoiseMeasureRepeatInterval = settings.NoiseMeasureRepeatInterval;
                NoiseMeasureTiming = settings.NoiseMeasureTiming;
                Polarity = settings.Polarity;
                PostDetectionInterval = settings.PostDetectionInterval;
                PreDetectionInterval = settings.PreDetectionInterval;
                SpikeAlignment = settings.SpikeAlignment;
                SpikeDetectionMethod = settings.SpikeDetectionMethod;
                Threshold = settings.Threshold;

                NotifyReset();
            }
        }

        /// <summary>
        /// Packs twelve 8-byte slots, 96 bytes in all. The five enum values and ExtractWaveform
        /// each take one slot, Threshold takes a double and the remaining five are longs. The
        /// sequence must line up entry for entry with GetH5DataType and be read back in the same
        /// order by ToObject.
        /// </summary>
        public override byte[] ToArray()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            bw.Write(Marshal.StringToHGlobalAnsi(SpikeDetectionMethod.ToString().Trim()).ToInt64());
            bw.Write(Marshal.StringToHGlobalAnsi(NoiseMeasure.ToString().Trim()).ToInt64());
            bw.Write(Marshal.StringToHGlobalAnsi(Polarity.ToString().Trim()).ToInt64());
            bw.Write(Marshal.StringToHGlobalAnsi(SpikeAlignment.ToString().Trim()).ToInt64());

            bw.Write(Threshold);
            bw.Write(DeadTime);

            // ExtractWaveform goes through the same string path as the enums, as True or False
            // text. That matches its String entry in GetH5DataType and the bool.Parse in ToObject.
            bw.Write(Marshal.StringToHGlobalAnsi(ExtractWaveform.ToString()).ToInt64());
            bw.Write(PreDetectionInterval);
            bw.Write(PostDetectionInterval);

            bw.Write(Marshal.StringToHGlobalAnsi(NoiseMeasureTiming.ToString()).ToInt64());
            bw.Write(NoiseMeasureDuration);
            bw.Write(NoiseMeasureRepeatInterval);

            return ms.ToArray();
        }

        /// <summary>
        /// Reads the twelve slots back in ToArray's order. The ten grouped setters each raise their
        /// event when a handler is attached, while DeadTime and SpikeAlignment stay silent. A
        /// buffer under 96 bytes throws EndOfStreamException part way through, and properties
        /// already assigned keep their new values.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(buffer));

            SpikeDetectionMethod = (enSpikeDetectionMethod)Enum.Parse(typeof(enSpikeDetectionMethod), Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));
            NoiseMeasure = (enNoiseMeasure)Enum.Parse(typeof(enNoiseMeasure), Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));
            Polarity = (enSpikePolarity)Enum.Parse(typeof(enSpikePolarity), Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));
            SpikeAlignment = (enSpikeAlignment)Enum.Parse(typeof(enSpikeAlignment), Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));

            Threshold = br.ReadDouble();
            DeadTime = br.ReadInt64();

            ExtractWaveform = bool.Parse(Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));
            PreDetectionInterval = br.ReadInt64();
            PostDetectionInterval = br.ReadInt64();

            NoiseMeasureTiming = (enNoiseMeasureTiming)Enum.Parse(typeof(enNoiseMeasureTiming), Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));
            NoiseMeasureDuration = br.ReadInt64();
            NoiseMeasureRepeatInterval = br.ReadInt64();
        }

        /// <summary>
        /// Twelve column descriptions in ToArray's order: six String (five enums and
        /// ExtractWaveform), one Double for Threshold and five Int64.
        /// </summary>
        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("SpikeDetectionMethod", enRawDataType.String),
                new Tuple<string, enRawDataType>("NoiseMeasure", enRawDataType.String),
                new Tuple<string, enRawDataType>("Polarity", enRawDataType.String),
                new Tuple<string, enRawDataType>("SpikeAlignment", enRawDataType.String),

                new Tuple<string, enRawDataType>("Threshold", enRawDataType.Double),
                new Tuple<string, enRawDataType>("DeadTime", enRawDataType.Int64),

                new Tuple<string, enRawDataType>("ExtractWaveform", enRawDataType.String),
                new Tuple<string, enRawDataType>("PreDetectionInterval", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("PostDetectionInterval", enRawDataType.Int64),

                new Tuple<string, enRawDataType>("NoiseMeasureTiming", enRawDataType.String),
                new Tuple<string, enRawDataType>("NoiseMeasureDuration", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("NoiseMeasureRepeatInterval", enRawDataType.Int64)
            };
        }
    }
}
