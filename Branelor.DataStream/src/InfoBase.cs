using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Description of one entity of a stream (a channel, a frame, an event source, ...).
    /// Write and Read give it as one XML element named after the class.
    /// </summary>
    public abstract class InfoBase
    {
        /// <summary>
        /// Name of the XML element.
        /// </summary>
        protected string name;

        protected int writeVersion = 1;

        public int Version { get { return writeVersion; } }

        public int ID { get; set; }

        public int GroupID { get; set; }

        public string Label { get; set; }

        protected InfoBase()
        {
            name = GetType().Name;
            Label = "";
        }

        public virtual void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("GroupID", GroupID.ToString());
            writer.WriteElementString("Label", Label);
            WriteFields(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Moves onto the next element, which must be this item's, and reads it up to its end element.
        /// </summary>
        public virtual void Read(XmlReader reader)
        {
            reader.Read();
            reader.MoveToContent();
            if (name != reader.Name) throw new FieldAccessException("Cannot read " + name);
            if (reader.IsEmptyElement)
            {
                return;
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    string field = reader.Name;
                    string value = reader.ReadString();
                    if ("ID" == field)
                    {
                        ID = Int32.Parse(value);
                    }
                    else if ("GroupID" == field)
                    {
                        GroupID = Int32.Parse(value);
                    }
                    else if ("Label" == field)
                    {
                        Label = value;
                    }
                    else
                    {
                        ReadField(field, value);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the fields of a derived class as elements.
        /// </summary>
        protected virtual void WriteFields(XmlWriter writer)
        {
        }

        /// <summary>
        /// Takes one field written by WriteFields.
        /// </summary>
        protected virtual void ReadField(string field, string value)
        {
        }
    }

    /// <summary>
    /// An entity that carries sampled data: sample type, A/D conversion, unit, tick and filters.
    /// </summary>
    public abstract class InfoBaseAnalog : InfoBase
    {
        public enRawDataType RawDataType { get; set; }

        /// <summary>
        /// Bytes per sample of RawDataType.
        /// </summary>
        public int RawDataBytes { get { return RawDataType.Bytes(); } }

        public int ADZero { get; set; }

        public int ADCBits { get; set; }

        public Unit Unit { get; set; }

        /// <summary>
        /// Time per sample (µs).
        /// </summary>
        public long Tick { get; set; }

        public string HighPassFilterType { get; set; }
        public int HighPassFilterOrder { get; set; }
        public decimal HighPassFilterCutOffFrequency { get; set; }
        public string LowPassFilterType { get; set; }
        public int LowPassFilterOrder { get; set; }
        public decimal LowPassFilterCutOffFrequency { get; set; }

        protected InfoBaseAnalog()
        {
            Unit = new Unit();
            HighPassFilterType = "";
            LowPassFilterType = "";
        }

        protected void Copy(InfoBaseAnalog source)
        {
            ID = source.ID;
            GroupID = source.GroupID;
            Label = source.Label;
            RawDataType = source.RawDataType;
            ADZero = source.ADZero;
            ADCBits = source.ADCBits;
            Unit = new Unit(source.Unit);
            Tick = source.Tick;
            HighPassFilterType = source.HighPassFilterType;
            HighPassFilterOrder = source.HighPassFilterOrder;
            HighPassFilterCutOffFrequency = source.HighPassFilterCutOffFrequency;
            LowPassFilterType = source.LowPassFilterType;
            LowPassFilterOrder = source.LowPassFilterOrder;
            LowPassFilterCutOffFrequency = source.LowPassFilterCutOffFrequency;
        }

        protected override void WriteFields(XmlWriter writer)
        {
            writer.WriteElementString("RawDataType", RawDataType.ToString());
            writer.WriteElementString("ADZero", ADZero.ToString());
            writer.WriteElementString("ADCBits", ADCBits.ToString());
            writer.WriteElementString("UnitType", Unit.Type.ToString());
            writer.WriteElementString("UnitExponent", Unit.Exponent.ToString());
            writer.WriteElementString("Tick", Tick.ToString());
            writer.WriteElementString("HighPassFilterType", HighPassFilterType);
            writer.WriteElementString("HighPassFilterOrder", HighPassFilterOrder.ToString());
            writer.WriteElementString("HighPassFilterCutOffFrequency", HighPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("LowPassFilterType", LowPassFilterType);
            writer.WriteElementString("LowPassFilterOrder", LowPassFilterOrder.ToString());
            writer.WriteElementString("LowPassFilterCutOffFrequency", LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture));
        }

        protected override void ReadField(string field, string value)
        {
            switch (field)
            {
                case "RawDataType": RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), value); break;
                case "ADZero": ADZero = Int32.Parse(value); break;
                case "ADCBits": ADCBits = Int32.Parse(value); break;
                case "UnitType": Unit.Type = (enUnit)Enum.Parse(typeof(enUnit), value); break;
                case "UnitExponent": Unit.Exponent = Int32.Parse(value); break;
                case "Tick": Tick = Int64.Parse(value); break;
                case "HighPassFilterType": HighPassFilterType = value; break;
                case "HighPassFilterOrder": HighPassFilterOrder = Int32.Parse(value); break;
                case "HighPassFilterCutOffFrequency": HighPassFilterCutOffFrequency = Decimal.Parse(value, CultureInfo.InvariantCulture); break;
                case "LowPassFilterType": LowPassFilterType = value; break;
                case "LowPassFilterOrder": LowPassFilterOrder = Int32.Parse(value); break;
                case "LowPassFilterCutOffFrequency": LowPassFilterCutOffFrequency = Decimal.Parse(value, CultureInfo.InvariantCulture); break;
            }
        }
    }

    /// <summary>
    /// An analog channel.
    /// </summary>
    public class InfoChannel : InfoBaseAnalog
    {
        /// <summary>
        /// Factor from raw values to the unit.
        /// </summary>
        public long ConversionFactor { get; set; }

        protected override void WriteFields(XmlWriter writer)
        {
            base.WriteFields(writer);
            writer.WriteElementString("ConversionFactor", ConversionFactor.ToString());
        }

        protected override void ReadField(string field, string value)
        {
            if ("ConversionFactor" == field)
            {
                ConversionFactor = Int64.Parse(value);
            }
            else
            {
                base.ReadField(field, value);
            }
        }
    }

    /// <summary>
    /// A rectangle of sensors on the chip, with a conversion factor per sensor.
    /// </summary>
    public class InfoFrame : InfoBaseAnalog
    {
        private Frame frame;
        private long[,] factors = new long[0, 0];

        /// <summary>
        /// The sensors of this entity. Setting it keeps the factors of the sensors that stay
        /// and gives new sensors the factor 1.
        /// </summary>
        public Frame Frame
        {
            get { return frame; }
            set
            {
                var old = frame;
                var oldFactors = factors;
                frame = value;
                factors = new long[value.Width, value.Height];
                for (int i = 0; i < value.Width; i++)
                {
                    for (int j = 0; j < value.Height; j++)
                    {
                        int x = value.Left + i, y = value.Top + j;
                        factors[i, j] = old != null && old.Containes(x, y) ? oldFactors[x - old.Left, y - old.Top] : 1;
                    }
                }
            }
        }

        /// <summary>
        /// The whole chip.
        /// </summary>
        public Frame ReferenceFrame { get; set; }

        public int SensorSpacing { get; set; }

        /// <summary>
        /// [i, j] is the factor of the sensor (Frame.Left + i, Frame.Top + j).
        /// </summary>
        public long[,] SensorConversionFactors { get { return factors; } }

        /// <summary>
        /// Sets the factor of the sensor at chip position (x, y).
        /// </summary>
        public void SetSensorConversionFactor(int x, int y, long value)
        {
            factors[x - frame.Left, y - frame.Top] = value;
        }

        /// <summary>
        /// The factor of the sensor at chip position (x, y).
        /// </summary>
        public long GetSensorConversionFactor(int x, int y)
        {
            return factors[x - frame.Left, y - frame.Top];
        }

        /// <summary>
        /// The sensors of Frame, column by column.
        /// </summary>
        public List<Location> GetSelectedSensors()
        {
            var list = new List<Location>();
            for (int x = frame.Left; x <= frame.Right; x++)
            {
                for (int y = frame.Top; y <= frame.Bottom; y++)
                {
                    list.Add(new Location(x, y));
                }
            }
            return list;
        }

        public void Copy(InfoFrame source)
        {
            base.Copy(source);
            frame = source.frame;
            factors = (long[,])source.factors.Clone();
            ReferenceFrame = source.ReferenceFrame;
            SensorSpacing = source.SensorSpacing;
        }

        private static string ToText(Frame f)
        {
            return f.Left + "," + f.Top + "," + f.Right + "," + f.Bottom;
        }

        private static Frame ToFrame(string text)
        {
            var v = Array.ConvertAll(text.Split(','), Int32.Parse);
            return new Frame(v[0], v[1], v[2], v[3]);
        }

        protected override void WriteFields(XmlWriter writer)
        {
            base.WriteFields(writer);
            if (frame != null)
            {
                writer.WriteElementString("Frame", ToText(frame));
                writer.WriteElementString("ConversionFactors", string.Join(",", factors.Cast<long>()));
            }
            if (ReferenceFrame != null)
            {
                writer.WriteElementString("ReferenceFrame", ToText(ReferenceFrame));
            }
            writer.WriteElementString("SensorSpacing", SensorSpacing.ToString());
        }

        protected override void ReadField(string field, string value)
        {
            switch (field)
            {
                case "Frame": Frame = ToFrame(value); break;
                case "ReferenceFrame": ReferenceFrame = ToFrame(value); break;
                case "SensorSpacing": SensorSpacing = Int32.Parse(value); break;
                case "ConversionFactors":
                    var v = value.Split(',');
                    int h = factors.GetLength(1);
                    for (int k = 0; k < v.Length; k++)
                    {
                        factors[k / h, k % h] = Int64.Parse(v[k]);
                    }
                    break;
                default: base.ReadField(field, value); break;
            }
        }
    }

    /// <summary>
    /// A source of events, with the channels it is derived from.
    /// </summary>
    public class InfoEvent : InfoBase
    {
        public enRawDataType RawDataType { get; set; }

        public int RawDataBytes { get { return RawDataType.Bytes(); } }

        public Dictionary<int, InfoChannel> SourceChannels { get; private set; }

        public InfoEvent()
        {
            SourceChannels = new Dictionary<int, InfoChannel>();
        }
    }

    /// <summary>
    /// A source of time stamps, with the channels it is derived from.
    /// </summary>
    public class InfoTimeStamp : InfoBase
    {
        public Unit Unit { get; private set; }

        public Dictionary<int, InfoChannel> SourceChannels { get; private set; }

        public InfoTimeStamp()
        {
            Unit = new Unit();
            SourceChannels = new Dictionary<int, InfoChannel>();
        }
    }

    /// <summary>
    /// A source of segments cut around a time stamp from PreInterval before to PostInterval after it.
    /// </summary>
    public class InfoSegment : InfoBase
    {
        public enSegmentType SegmentType { get; set; }

        public long PreInterval { get; set; }

        public long PostInterval { get; set; }

        public Dictionary<int, InfoChannel> SourceChannels { get; private set; }

        /// <summary>
        /// The frame entity the segments are cut from, when they come from a frame.
        /// </summary>
        public InfoBase SourceFrame { get; set; }

        public InfoSegment()
        {
            SourceChannels = new Dictionary<int, InfoChannel>();
        }
    }
}
