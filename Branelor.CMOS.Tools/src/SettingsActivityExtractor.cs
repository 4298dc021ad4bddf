/*
 * Holds the settings of an activity extractor and keeps them in step with listeners, XML files and
 * a packed binary/HDF5 record. Each setter stores its value and, while the inherited Notify flag
 * is true, raises EvtSettings. The exception is ActivityThresholdFactor, which raises
 * EvtThresholdFactor instead. The constructor, both Copy methods and Read turn Notify off while
 * they assign, so those bulk assignments raise no per-field event. Read then raises EvtReset, and
 * the SettingsBase override of Copy calls the inherited NotifyReset. ToArray, ToObject and
 * GetH5DataType share one field order, and a change to any one of them has to be mirrored in the
 * other two.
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
    public class SettingsActivityExtractor : SettingsBase
    {
        /// <summary>
        /// Carries the instance that raised the event, so one handler can serve several extractors
        /// and read the new values straight from it.
        /// </summary>
        public class SettingsEventArgs : EventArgs
        {
            public SettingsActivityExtractor Settings { get; private set; }

            public SettingsEventArgs(SettingsActivityExtractor settings)
            {
                Settings = settings;
            }
        }

        /// <summary>
        /// Raised at the end of Read, once every element has been applied. It is raised without
        /// checking Notify, so subscribers always hear about an XML load.
        /// </summary>
        public event Action<SettingsEventArgs> EvtReset;

        /// <summary>
        /// Raised by every setter except ActivityThresholdFactor, and only while Notify is true.
        /// </summary>
        public event Action<SettingsEventArgs> EvtSettings;

        /// <summary>
        /// Raised only by the ActivityThresholdFactor setter, so a listener can react to the
        /// threshold factor apart from the other settings.
        /// </summary>
        public event Action<SettingsEventArgs> EvtThresholdFactor;

        /// <summary>
        /// Also the XML element name that Write emits and Read demands. Renaming it makes Read
        /// throw on files written under the old name.
        /// </summary>
        public static string Type = "SettingsActivityExtractor";

        /// <summary>
        /// Paired with Type in every instance's Identifier. Each instance also gets its own fresh
        /// Guid in the constructor.
        /// </summary>
        public static Guid TypeID = new Guid("5ED094D4-4F31-4F9F-B0FC-5002AEE1BF04");

        private long updateWindow;

        private long accumulateWindow;

        private long measureStdDevWindow;

        private decimal activityThresholdFactor;

        private enActivityType activityType;

        private long measureStdDevWindowOffset;

        /// <summary>
        /// Set by the constructor, the SettingsBase Copy override and ToObject. It is not touched
        /// by Copy(SettingsActivityExtractor) or by the XML Write/Read pair.
        /// </summary>
        private long maxSamplingTick;

        private long spikeDetectionDeadTime;

        public enActivityType ActivityType
        {
            get
            {
                return activityType;
            }

            set
            {
                activityType = value;

                // Notify is false during the constructor, both Copy methods and Read, so these
                // assignments stay silent there. Every other setter below follows the same rule.
                if (Notify && EvtSettings != null)
                {
                    EvtSettings(new SettingsEventArgs(this));
                }
            }
        }

        public long UpdateWindow
        {
            get
            {
                return updateWindow;
            }

            set
            {
                updateWindow = value;

                if (Notify && EvtSettings != null)
                {
                    EvtSettings(new SettingsEventArgs(this));
                }
            }
        }

        public long AccumulateWindow
        {
            get
            {
                return accumulateWindow;
            }

            set
            {
                accumulateWindow = value;

                if (Notify && EvtSettings != null)
                {
                    EvtSettings(new SettingsEventArgs(this));
                }
            }
        }

        public long MeasureStdDevWindowOffset
        {
            get
            {
                return measureStdDevWindowOffset;
            }

            set
            {
                measureStdDevWindowOffset = value;

                if (Notify && EvtSettings != null)
                {
                    EvtSettings(new SettingsEventArgs(this));
                }
            }
        }

        public long MeasureStdDevWindow
        {
            get
            {
                return measureStdDevWindow;
            }

            set
            {
                measureStdDevWindow = value;

                if (Notify && EvtSettings != null)
                {
                    EvtSettings(new SettingsEventArgs(this));
                }
            }
        }

        public decimal ActivityThresholdFactor
        {
            get
            {
                return activityThresholdFactor;
            }

            set
            {
                activityThresholdFactor = value;

                // Goes to EvtThresholdFactor rather than EvtSettings, so changing only the factor
                // does not signal the other settings as changed.
                if (Notify && EvtThresholdFactor != null)
                {
                    EvtThresholdFactor(new SettingsEventArgs(this));
                }
            }
        }

        public long MaxSamplingTick
        {
            get
            {
                return maxSamplingTick;
            }

            set
            {
                maxSamplingTick = value;

                if (Notify && EvtSettings != null)
                {
                    EvtSettings(new SettingsEventArgs(this));
                }
            }
        }

        public long SpikeDetectionDeadTime
        {
            get
            {
                return spikeDetectionDeadTime;
            }

            set
            {
                spikeDetectionDeadTime = value;

                if (Notify && EvtSettings != null)
                {
                    EvtSettings(new SettingsEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Creates a fresh Guid on every call, so two extractors built with the same instance name
        /// still have distinct IDs.
        /// </summary>
        public SettingsActivityExtractor(string instance)
        {
            ID = new Identifier(Type, TypeID, instance, Guid.NewGuid());
            Version = 1;

            // Notify stays off while the defaults are assigned and is switched on at the end, so
            // events fire only for changes made after construction.
            Notify = false;

            MaxSamplingTick = 200;
            ActivityType = enActivityType.SpikeCount;
            UpdateWindow = 200000;
            // AccumulateWindow defaults to 25 times UpdateWindow (5,000,000 / 200,000).
            // MeasureStdDevWindow equals UpdateWindow and has no offset.
            AccumulateWindow = 5000000;
            MeasureStdDevWindow = 200000;
            MeasureStdDevWindowOffset = 0;
            ActivityThresholdFactor = 0.0m;
            SpikeDetectionDeadTime = 1000;

            Notify = true;
        }

        /// <summary>
        /// Copies seven of the eight values with Notify off, so no per-field event fires.
        /// MaxSamplingTick is left as it was, and nothing is raised after Notify goes back to true.
        /// </summary>
        public void Copy(SettingsActivityExtractor source)
        {
            Notify = false;

            ActivityType = source.ActivityType;
            UpdateWindow = source.UpdateWindow;
            AccumulateWindow = source.AccumulateWindow;
            MeasureStdDevWindow = source.MeasureStdDevWindow;
            MeasureStdDevWindowOffset = source.MeasureStdDevWindowOffset;
            ActivityThresholdFactor = source.ActivityThresholdFactor;
            SpikeDetectionDeadTime = source.SpikeDetectionDeadTime;

            Notify = true;
        }

        /// <summary>
        /// Acts only when copyFrom is a SettingsActivityExtractor; any other type leaves this
        /// object unchanged. After the seven-field copy it takes MaxSamplingTick as well, and that
        /// assignment raises EvtSettings because Notify is on again. It then finishes with
        /// NotifyReset.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            if (copyFrom is SettingsActivityExtractor)
            {
                SettingsActivityExtractor settings = copyFrom as SettingsActivityExtractor;

                Copy(settings);
                MaxSamplingTick = settings.MaxSamplingTick;

                NotifyReset();
            }
        }

        /// <summary>
        /// Packs eight 8-byte slots, 64 bytes in all, in the order that GetH5DataType lists. The
        /// ActivityType name takes one slot, the threshold factor takes a double and the rest are
        /// longs.
        /// </summary>
        public override byte[] ToArray()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            bw.Write(Marshal.StringToHGlobalAnsi(ActivityType.ToString().Trim()).ToInt64());
            bw.Write(UpdateWindow);
            bw.Write(AccumulateWindow);
            bw.Write(MeasureStdDevWindow);
            bw.Write(MeasureStdDevWindowOffset);
            // The decimal is stored as a double and converted back in ToObject. A value such as
            // 1.5m survives unchanged, while digits beyond double precision do not.
            bw.Write((double)ActivityThresholdFactor);
            bw.Write(MaxSamplingTick);
            bw.Write(SpikeDetectionDeadTime);

            return ms.ToArray();
        }

        /// <summary>
        /// Reads the slots in exactly ToArray's order. With Notify true, the eight assignments
        /// raise seven EvtSettings and one EvtThresholdFactor. A buffer shorter than 64 bytes makes
        /// a read throw EndOfStreamException, and the fields assigned before that point keep their
        /// new values.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(buffer));

            ActivityType = (enActivityType)Enum.Parse(typeof(enActivityType), Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));
            UpdateWindow = br.ReadInt64();
            AccumulateWindow = br.ReadInt64();
            MeasureStdDevWindow = br.ReadInt64();
            MeasureStdDevWindowOffset = br.ReadInt64();
            ActivityThresholdFactor = (decimal)br.ReadDouble();
            MaxSamplingTick = br.ReadInt64();
            SpikeDetectionDeadTime = br.ReadInt64();
        }

        /// <summary>
        /// One column per slot of ToArray, in the same order. The String entry matches the
        /// ActivityType slot and the Double entry matches the threshold factor.
        /// </summary>
        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("ActivityType", enRawDataType.String),
                new Tuple<string, enRawDataType>("UpdateWindow", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("AccumulateWindow", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("MeasureStdDevWindow", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("MeasureStdDevWindowOffset", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("ActivityThresholdFactor", enRawDataType.Double),
                new Tuple<string, enRawDataType>("MaxSamplingTick", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("SpikeDetectionDeadTime", enRawDataType.Int64)
            };
        }

        /// <summary>
        /// Writes one element named after Type with a Version attribute and one child per setting,
        /// each as its ToString text. MaxSamplingTick is not written, so reading this output back
        /// leaves that value unchanged.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Type);
            writer.WriteAttributeString("Version", Version.ToString());

            writer.WriteElementString("ActivityType", ActivityType.ToString());
            writer.WriteElementString("UpdateWindow", UpdateWindow.ToString());
            writer.WriteElementString("AccumulateWindow", AccumulateWindow.ToString());
            writer.WriteElementString("MeasureStdDevWindow", MeasureStdDevWindow.ToString());
            writer.WriteElementString("MeasureStdDevWindowOffset", MeasureStdDevWindowOffset.ToString());
            writer.WriteElementString("ActivityThresholdFactor", ActivityThresholdFactor.ToString());
            writer.WriteElementString("SpikeDetectionDeadTime", SpikeDetectionDeadTime.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader just before the settings element. Read advances onto it and
        /// IsStartElement moves past any whitespace to the content. Any other element name throws
        /// FieldAccessException.
        /// </summary>
        public void Read(XmlReader reader)
        {
            Notify = false;

            reader.Read();

            reader.IsStartElement();

            if (Type == reader.Name)
            {
                string version = reader.GetAttribute("Version");
                if (version != null)
                {
                    int.Parse(version);
                }
            }
            else
            {
                throw new System.FieldAccessException("Cannot read " + Type);
            }

            // Scans the children until the closing tag of the settings element. Children may come
            // in any order and unknown names are skipped. An empty element such as <UpdateWindow/>
            // is skipped too, so the current value is kept.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Type)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("ActivityType" == reader.Name)
                    {
                        // Enum.Parse throws ArgumentException when the text is not a name of
                        // enActivityType.
                        ActivityType = (enActivityType)Enum.Parse(typeof(enActivityType), reader.ReadString());
                    }
                    else if ("UpdateWindow" == reader.Name)
                    {
                        UpdateWindow = long.Parse(reader.ReadString());
                    }
                    else if ("AccumulateWindow" == reader.Name)
                    {
                        AccumulateWindow = long.Parse(reader.ReadString());
                    }
                    else if ("MeasureStdDevWindow" == reader.Name)
                    {
                        MeasureStdDevWindow = long.Parse(reader.ReadString());
                    }
                    else if ("MeasureStdDevWindowOffset" == reader.Name)
                    {
                        MeasureStdDevWindowOffset = long.Parse(reader.ReadString());
                    }
                    else if ("ActivityThresholdFactor" == reader.Name)
                    {
                        ActivityThresholdFactor = decimal.Parse(reader.ReadString());
                    }
                    else if ("SpikeDetectionDeadTime" == reader.Name)
                    {
                        SpikeDetectionDeadTime = long.Parse(reader.ReadString());
                    }
                }
            }

            // Notify is back on before EvtReset fires, so any setting a handler changes in
            // response raises its usual event.
            Notify = true;

            if (EvtReset != null)
            {
                EvtReset(new SettingsEventArgs(this));
            }
        }
    }
}
