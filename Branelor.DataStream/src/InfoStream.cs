using System;
using System.IO;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Description of a data stream: its identity, type and source.
    /// </summary>
    public abstract class InfoStreamBase
    {
        /// <summary>
        /// Name of the XML element.
        /// </summary>
        protected string name;

        protected int writeVersion = 1;

        public int Version { get { return writeVersion; } }

        public Guid Stream { get; set; }

        public enStreamType StreamType { get; set; }

        /// <summary>
        /// The stream this one is derived from.
        /// </summary>
        public Guid SourceStream { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Raised when the entities of the stream change.
        /// </summary>
        public event Action<InfoStreamBase> EvtEntities;

        /// <summary>
        /// Raised when the tick of the entities changed.
        /// </summary>
        public event Action<InfoStreamBase> EvtTick;

        protected InfoStreamBase()
        {
            name = GetType().Name;
            Label = "";
        }

        protected void SendEvtEntities()
        {
            EvtEntities?.Invoke(this);
        }

        public void SendEvtTick()
        {
            EvtTick?.Invoke(this);
        }

        protected void Copy(InfoStreamBase source)
        {
            Stream = source.Stream;
            StreamType = source.StreamType;
            SourceStream = source.SourceStream;
            Label = source.Label;
        }

        public abstract InfoStreamBase Copy();

        public abstract void Write(XmlWriter writer);

        public abstract void Read(XmlReader reader);
    }

    /// <summary>
    /// A stream of entities of type TItem with a sub type TSubType. Write and Read give it as one
    /// XML element with its entities in an Items element; Read consumes exactly that element.
    /// </summary>
    public abstract class InfoStream<TSubType, TItem> : InfoStreamBase where TSubType : struct where TItem : InfoBase, new()
    {
        public TSubType DataSubType { get; set; }

        public StreamItems<TItem> Entities { get; private set; }

        protected InfoStream()
        {
            Entities = new StreamItems<TItem>();
            Entities.EvtState += SendEvtEntities;
        }

        /// <summary>
        /// A copy with copies of the entities.
        /// </summary>
        public override InfoStreamBase Copy()
        {
            var copy = (InfoStream<TSubType, TItem>)Activator.CreateInstance(GetType());
            copy.Copy(this);
            copy.DataSubType = DataSubType;
            foreach (var item in Entities)
            {
                var text = new StringWriter();
                using (var writer = XmlWriter.Create(text))
                {
                    item.Write(writer);
                }
                var entity = new TItem();
                using (var reader = XmlReader.Create(new StringReader(text.ToString())))
                {
                    entity.Read(reader);
                }
                copy.Entities.Add(entity);
            }
            return copy;
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("Stream", Stream.ToString());
            writer.WriteElementString("StreamType", StreamType.ToString());
            writer.WriteElementString("SourceStream", SourceStream.ToString());
            writer.WriteElementString("DataSubType", DataSubType.ToString());
            writer.WriteElementString("Label", Label);
            writer.WriteStartElement("Items");
            writer.WriteAttributeString("Count", Entities.Count.ToString());
            foreach (var item in Entities)
            {
                item.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Moves onto the next element, which must be this stream's, and reads it up to its end element.
        /// </summary>
        public override void Read(XmlReader reader)
        {
            Entities.Clear();
            reader.Read();
            reader.MoveToContent();
            if (name != reader.Name) throw new FieldAccessException("Cannot read " + name);
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("Stream" == reader.Name)
                    {
                        Stream = new Guid(reader.ReadString());
                    }
                    else if ("StreamType" == reader.Name)
                    {
                        StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), reader.ReadString());
                    }
                    else if ("SourceStream" == reader.Name)
                    {
                        SourceStream = new Guid(reader.ReadString());
                    }
                    else if ("DataSubType" == reader.Name)
                    {
                        DataSubType = (TSubType)Enum.Parse(typeof(TSubType), reader.ReadString());
                    }
                    else if ("Label" == reader.Name)
                    {
                        Label = reader.ReadString();
                    }
                    else if ("Items" == reader.Name)
                    {
                        int count = Int32.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < count; i++)
                        {
                            var item = new TItem();
                            item.Read(reader);
                            Entities.Add(item);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A stream of sensor frames.
    /// </summary>
    public class InfoStreamFrame : InfoStream<enFrameSubType, InfoFrame>
    {
        /// <summary>
        /// Raised when the conversion factors of the frames changed.
        /// </summary>
        public event Action<InfoStreamFrame> EvtConversionFactor;

        public void SendEvtConversionFactor()
        {
            EvtConversionFactor?.Invoke(this);
        }
    }

    /// <summary>
    /// A stream of analog channels.
    /// </summary>
    public class InfoStreamAnalog : InfoStream<enAnalogSubType, InfoChannel>
    {
    }

    /// <summary>
    /// A stream of events.
    /// </summary>
    public class InfoStreamEvent : InfoStream<enEventSubType, InfoEvent>
    {
    }

    /// <summary>
    /// A stream of segments.
    /// </summary>
    public class InfoStreamSegment : InfoStream<enSegmentSubType, InfoSegment>
    {
    }

    /// <summary>
    /// A stream of time stamps.
    /// </summary>
    public class InfoStreamTimeStamp : InfoStream<enTimeStampSubType, InfoTimeStamp>
    {
    }
}
