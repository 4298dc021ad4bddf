/*
 * Holds the settings for a color-mapped sensor image: activity type, sensor size, color map, color
 * count, inversion, interpolation and a value range. While Notify is true, every setter reports
 * its change: Min, Max, MinMax and AutoMinMax raise EvtMinMax, and the other properties call
 * NotifyReset. The settings persist either as a fixed-order binary buffer (ToArray, ToObject,
 * described by GetH5DataType) or as one XML element (Write, Read). Read silences notifications
 * while parsing and ends with one NotifyReset; Copy leaves them on and adds a final NotifyReset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Branelor.CMOS.Base;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.GuiTools
{
    public class SettingsMapCreator : SettingsBase
    {
        /// <summary>
        /// Type and TypeID go into the Identifier built in the constructor, and ID.Type is the XML
        /// element name that Write emits and Read insists on.
        /// </summary>
        public static string Type = "SettingsMapCreator";
        public static Guid TypeID = new Guid("A95DB4A1-D124-4C52-8889-2264FCDB489B");
        private enActivityType activityType;
        private Size sensorSize;
        private enColorMap colorMap;
        private int colorCount;
        private bool invertMap;
        /// <summary>
        /// Range bounds, defaulting to -100000 and 100000; the setters accept any pair, including
        /// Min above Max.
        /// </summary>
        private long min;
        private long max;
        private InterpolationMode interpolation;
        private bool autoMinMax;

        /// <summary>
        /// Argument of EvtMinMax. It carries the instance itself, so handlers read the current Min,
        /// Max and AutoMinMax from it.
        /// </summary>
        public class SettingsEventArgs : EventArgs
        {
            public SettingsMapCreator Settings { get; private set; }
            public SettingsEventArgs(SettingsMapCreator settings)
            {
                this.Settings = settings;
            }
        }
        /// <summary>
        /// Like SensorSize, ColorMap, ColorCount, InvertMap and Interpolation, a change here calls
        /// NotifyReset only while Notify is true, so Read can assign it without a reset per
        /// element.
        /// </summary>
        public enActivityType ActivityType
        {
            get { return this.activityType; }
            set
            {
                this.activityType = value;
                if (Notify)
                    NotifyReset();
            }
        }
        public Size SensorSize
        {
            get { return this.sensorSize; }
            set
            {
                this.sensorSize = value;
                if (Notify)
                    NotifyReset();
            }
        }

        public enColorMap ColorMap
        {
            get { return colorMap; }
            set
            {
                colorMap = value;
                if (Notify)
                    NotifyReset();
            }
        }

        public int ColorCount
        {
            get { return colorCount; }
            set
            {
                this.colorCount = value;
                if (Notify)
                    NotifyReset();
            }
        }

        public bool InvertMap
        {
            get { return this.invertMap; }
            set
            {
                this.invertMap = value;
                if (Notify)
                    NotifyReset();
            }
        }

        /// <remarks>sets min = -value and max = value</remarks>
        public long MinMax
        {
            // Write-only; both bounds change before a single EvtMinMax fires. A negative value
            // flips the range, e.g. -50 gives Min 50 and Max -50.
            set
            {
                this.min = -value;
                this.max = value;
                if (Notify)
                    EvtMinMax?.Invoke(new SettingsEventArgs(this));
            }
        }
        /// <summary>
        /// The range setters raise EvtMinMax instead of NotifyReset, with the new value already
        /// stored. Min and Max change independently, so a handler may see them mid-update.
        /// </summary>
        public long Min
        {
            get { return this.min; }
            set
            {
                this.min = value;
                if (Notify)
                    EvtMinMax?.Invoke(new SettingsEventArgs(this));
            }
        }
        public long Max
        {
            get { return this.max; }
            set
            {
                this.max = value;
                if (Notify)
                    EvtMinMax?.Invoke(new SettingsEventArgs(this));
            }
        }

        public bool AutoMinMax
        {
            get { return this.autoMinMax; }
            set
            {
                this.autoMinMax = value;
                if (Notify)
                    EvtMinMax?.Invoke(new SettingsEventArgs(this));
            }
        }

        public InterpolationMode Interpolation
        {
            get { return this.interpolation; }
            set
            {
                this.interpolation = value;
                if (Notify)
                    NotifyReset();
            }
        }

        public event Action<SettingsEventArgs> EvtMinMax;
        /// <summary>
        /// Builds a new list on each access from the enColorMap member names in declaration order,
        /// the same strings that ColorMap.ToString writes and Enum.Parse reads back.
        /// </summary>
        public List<string> SelectableColorMaps => new List<string>(Enum.GetNames(typeof(enColorMap)));

        /// <summary>
        /// Assigns backing fields directly, so no notification fires during construction; the name
        /// becomes the Identifier's instance name with a fresh Guid. Version 2 is what Write stamps
        /// into the XML, and Read applies its color-map rename only to version 1 files.
        /// </summary>
        public SettingsMapCreator(string name)
        {
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            Version = 2;
            Notify = true;
            activityType = enActivityType.offline;
            sensorSize = new Size(1, 1);
            colorMap = enColorMap.BlueRed;
            interpolation = InterpolationMode.NearestNeighbor;
            colorCount = 256;
            invertMap = false;
            min = -100000;
            max = 100000;
            autoMinMax = false;
        }

        /// <summary>
        /// Silently ignores an argument that is not a SettingsMapCreator. Values go through the
        /// public setters, so with Notify on each property raises its own event before the closing
        /// NotifyReset. Max is copied before Min, so an EvtMinMax handler in between sees the new
        /// Max with the old Min.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            if (copyFrom is SettingsMapCreator)
            {
                SettingsMapCreator source = copyFrom as SettingsMapCreator;
                ActivityType = source.ActivityType;
                Interpolation = source.Interpolation;
                AutoMinMax = source.AutoMinMax;
                ColorMap = source.ColorMap;
                ColorCount = source.ColorCount;
                InvertMap = source.InvertMap;
                Max = source.Max;
                Min = source.Min;
                SensorSize = source.SensorSize;
                NotifyReset();
            }
        }
        /// <summary>
        /// Writes in a fixed order that ToObject reads back one for one: ActivityType,
        /// Interpolation, AutoMinMax and ColorMap as 8-byte values, ColorCount as a 4-byte int,
        /// InvertMap as 8 bytes, Max and Min as 8-byte longs, then width and height as 4-byte ints,
        /// 68 bytes in all.
        /// </summary>
        public override byte[] ToArray()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(Marshal.StringToHGlobalAnsi(this.ActivityType.ToString().Trim()).ToInt64());
            bw.Write(Marshal.StringToHGlobalAnsi(this.Interpolation.ToString().Trim()).ToInt64());
            bw.Write(Marshal.StringToHGlobalAnsi(this.AutoMinMax.ToString().Trim()).ToInt64());
            bw.Write(Marshal.StringToHGlobalAnsi(ColorMap.ToString().Trim()).ToInt64());
            bw.Write(this.ColorCount);
            bw.Write(Marshal.StringToHGlobalAnsi(this.InvertMap.ToString().Trim()).ToInt64());
            bw.Write(this.Max);
            bw.Write(this.Min);
            bw.Write(this.SensorSize.Width);
            bw.Write(this.SensorSize.Height);
            return ms.ToArray();
        }

        /// <summary>
        /// Reads the same order and widths as ToArray; version is not consulted. Each value goes
        /// through its setter, and a buffer shorter than 68 bytes throws EndOfStreamException after
        /// the earlier fields are already assigned.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(buffer));
            this.ActivityType = (enActivityType)Enum.Parse(typeof(enActivityType), Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));
            this.Interpolation = (InterpolationMode)Enum.Parse(typeof(InterpolationMode), Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));
            this.AutoMinMax = bool.Parse(Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));
            ColorMap = (enColorMap)Enum.Parse(typeof(enColorMap), Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));
            this.ColorCount = br.ReadInt32();
            this.InvertMap = bool.Parse(Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));
            this.Max = br.ReadInt64();
            this.Min = br.ReadInt64();
            int width = br.ReadInt32();
            int height = br.ReadInt32();
            this.SensorSize = new Size(width, height);
        }

        /// <summary>
        /// Entry i names and types the i-th value in the ToArray buffer, so a new field means
        /// changing ToArray, ToObject and this list together.
        /// </summary>
        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>>()
            {
                new Tuple<string, enRawDataType>("ActivityType", enRawDataType.String),
                new Tuple<string, enRawDataType>("Interpolation", enRawDataType.String),
                new Tuple<string, enRawDataType>("AutoMinMax", enRawDataType.String),
                new Tuple<string, enRawDataType>("ColorMap", enRawDataType.String),
                new Tuple<string, enRawDataType>("ColorCount", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("InvertMap", enRawDataType.String),
                new Tuple<string, enRawDataType>("Max", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("Min", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("SensorWidth", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("SensorHeight", enRawDataType.Int32)
            };
        }
        /// <summary>
        /// Values use ToString, so enums and bools appear as member names such as NearestNeighbor
        /// or True. The color map goes in a child called Type, the name Read looks for.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(ID.Type);
            writer.WriteAttributeString("Version", Version.ToString());
            writer.WriteElementString("ActivityType", ActivityType.ToString());
            writer.WriteElementString("SensorWidth", SensorSize.Width.ToString());
            writer.WriteElementString("SensorHeight", SensorSize.Height.ToString());
            writer.WriteElementString("Type", ColorMap.ToString());
            writer.WriteElementString("Interpolation", Interpolation.ToString());
            writer.WriteElementString("ColorCount", ColorCount.ToString());
            writer.WriteElementString("InvertMap", InvertMap.ToString());
            writer.WriteElementString("AutoMinMax", AutoMinMax.ToString());
            writer.WriteElementString("Min", Min.ToString());
            writer.WriteElementString("Max", Max.ToString());
            writer.WriteEndElement();
        }
        /// <exception cref="FieldAccessException"></exception>
        public void Read(XmlReader reader)
        {
            // Setters stay silent while parsing; the NotifyReset at the end stands in for every
            // per-property event.
            Notify = false;
            // A root element without a Version attribute is treated as version 1.
            int version = 1;

            // Read steps onto the first node and IsStartElement moves past whitespace or a
            // declaration to the content; its result is ignored, and the name check below decides
            // whether to go on.
            reader.Read();
            reader.IsStartElement();
            if (ID.Type == reader.Name)
            {
                string attrVersion = reader.GetAttribute("Version");
                if (attrVersion != null)
                    version = int.Parse(attrVersion);
            }
            else
            {
                throw new FieldAccessException("Cannot read " + ID.Type);
            }
            // Width and height are separate elements, and SensorSize is set only once both are
            // non-zero, by whichever arrives second. E.g. SensorWidth 64 then SensorHeight 32: the
            // first sees height 0 and sets nothing, the second sets 64x32. A missing or zero
            // dimension leaves SensorSize as it was.
            int width = 0, height = 0;
            while (reader.Read())
            {
                // Stops on this element's closing tag and leaves the reader there; children with
                // other names are read past and ignored.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == ID.Type)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // An empty element such as <Min/> is skipped, and the field keeps its current
                    // value.
                    if (reader.IsEmptyElement)
                        continue;
                    if ("ActivityType" == reader.Name)
                    {
                        this.ActivityType = (enActivityType)Enum.Parse(typeof(enActivityType), reader.ReadString());
                    }
                    else if ("SensorWidth" == reader.Name)
                    {
                        width = int.Parse(reader.ReadString());
                        if (height != 0)
                            this.SensorSize = new Size(width, height);
                    }
                    else if ("SensorHeight" == reader.Name)
                    {
                        height = int.Parse(reader.ReadString());
                        if (width != 0)
                            this.SensorSize = new Size(width, height);
                    }
                    else if ("Type" == reader.Name)
                    {
                        string colorMapName = reader.ReadString();
                        // In version 1 files the name Red maps to WhiteRed before parsing; later
                        // versions pass the name through unchanged.
                        if (version == 1)
                        {
                            if (colorMapName == "Red")
                                colorMapName = "WhiteRed";
                        }

                        ColorMap = (enColorMap)Enum.Parse(typeof(enColorMap), colorMapName);
                    }
                    else if ("Interpolation" == reader.Name)
                    {
                        Interpolation = (InterpolationMode)Enum.Parse(typeof(InterpolationMode), reader.ReadString());
                    }
                    else if ("ColorCount" == reader.Name)
                    {
                        this.ColorCount = int.Parse(reader.ReadString());
                    }
                    else if ("InvertMap" == reader.Name)
                    {
                        this.InvertMap = bool.Parse(reader.ReadString());
                    }
                    else if ("AutoMinMax" == reader.Name)
                    {
                        this.AutoMinMax = bool.Parse(reader.ReadString());
                    }
                    else if ("Min" == reader.Name)
                    {
                        this.Min = long.Parse(reader.ReadString());
                    }
                    else if ("Max" == reader.Name)
                    {
                        this.Max = long.Parse(reader.ReadString());
                    }
                }
            }

            // One reset covers every field read, including Min, Max and AutoMinMax, which raised
            // nothing during parsing.
            Notify = true;
            NotifyReset();
        }
    }
}
