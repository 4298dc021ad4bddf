/*
 * Holds a spike stream's descriptive fields and its set of per-sensor spike descriptions, copies
 * them deeply, and writes or reads them as XML. The constructor wires the entity collection's
 * state event to the base class's entity notification, so changes to the collection are passed on
 * through the base class. Write emits the header fields, then an Items element whose Count
 * attribute says how many InfoSpike elements follow; Read relies on that count to know how many
 * entities to read.
 */
using Branelor.DataStream;
using System;
using System.Xml;

namespace Branelor.DataTypes
{
    /// <summary>
    /// InfoSpikeStream 
    /// </summary>
    public class InfoStreamSpike : InfoStreamBase
    {
        /// <summary>
        /// Gets or sets the type of the data sub.
        /// </summary>
        /// <value>
        /// The type of the data sub.
        /// </value>
        public enSpikeSubType DataSubType { get; set; }
        /// <summary>
        /// Gets the entities.
        /// </summary>
        /// <value>
        /// The entities.
        /// </value>
        public StreamItems<InfoSpike> Entities { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="InfoStreamSpike"/> class.
        /// </summary>
        public InfoStreamSpike()
        {
            name = "InfoStreamSpike";
            writeVersion = 1;
            Entities = new StreamItems<InfoSpike>();
            // Subscribing here means every instance, including copies made by Copy, forwards
            // collection changes.
            Entities.EvtState += OnEntitiesEvtState;
        }
        /// <summary>
        /// Called when [entities event state].
        /// </summary>
        void OnEntitiesEvtState()
        {
            base.SendEvtEntities();
        }
        /// <summary>
        /// Copies the specified information.
        /// </summary>
        /// <param name="info">The information.</param>
        public void Copy( InfoStreamSpike info ) {
            base.Copy( info );
            DataSubType = info.DataSubType;
            // Clearing first makes the copy replace the existing entities instead of appending to
            // them.
            Entities.Clear();
            foreach ( var e in info.Entities.GetItems().Values ) {
                // Each entity is copied through InfoSpike.Copy, which also builds a new Unit, so
                // the two streams share no InfoSpike or Unit objects.
                Entities.Add( e.Copy() );
            }
        }
        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns></returns>
        public override InfoStreamBase Copy() {
            InfoStreamSpike copy = new InfoStreamSpike();
            copy.Copy( this );
            return copy;
        }
        /// <summary>
        /// Reads the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <exception cref="FieldAccessException">Cannot read {name}</exception>
        public override void Read( XmlReader reader ) {
            // Clearing up front makes a repeated Read replace the entities instead of accumulating
            // them.
            Entities.Clear();
            reader.Read();
            reader.IsStartElement();
            if ( name != reader.Name ) throw new FieldAccessException( "Cannot read " + name );
            string version = reader.GetAttribute( "Version" );
            if ( version != null )
                Int32.Parse( version );
            while ( reader.Read() ) {
                // Stops at this element's own end tag, leaving the reader there for the caller.
                if ( reader.NodeType == XmlNodeType.EndElement && reader.Name == name )
                    break;
                if ( reader.NodeType == XmlNodeType.Element ) {
                    // Empty elements are skipped and leave their field unchanged. For example,
                    // with zero entities Write produces a self-closing Items element, which is
                    // skipped here, so Entities stays empty after the Clear above.
                    if ( !reader.IsEmptyElement ) {
                        if ( "Stream" == reader.Name ) {
                            Stream = new Guid( reader.ReadString() );
                        }
                        else if ( "StreamType" == reader.Name ) {
                            StreamType = (enStreamType)Enum.Parse( typeof( enStreamType ), reader.ReadString() );
                        }
                        else if ( "SourceStream" == reader.Name ) {
                            SourceStream = new Guid( reader.ReadString() );
                        }
                        else if ( "DataSubType" == reader.Name ) {
                            DataSubType = ( enSpikeSubType )Enum.Parse( typeof( enSpikeSubType ), reader.ReadString() );
                        }
                        else if ( "Label" == reader.Name ) {
                            Label = reader.ReadString();
                        }
                        else if ( "Items" == reader.Name ) {
                            // GetAttribute returns null when Count is missing, and Int32.Parse
                            // then throws.
                            int count = Int32.Parse( reader.GetAttribute( "Count" ) );
                            for ( int i = 0; i < count; i++ ) {
                                InfoSpike info = new InfoSpike();
                                // InfoSpike.Read first advances to the next element and returns at
                                // that entity's end tag, so consecutive calls step through the
                                // sibling entities in document order.
                                info.Read( reader );
                                Entities.Add( info );
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write( XmlWriter writer ) {
            writer.WriteStartElement( name );
            writer.WriteAttributeString( "Version", writeVersion.ToString() );
            writer.WriteElementString( "Stream", Stream.ToString() );
            writer.WriteElementString( "StreamType", StreamType.ToString() );
            writer.WriteElementString( "SourceStream", SourceStream.ToString() );
            writer.WriteElementString( "DataSubType", DataSubType.ToString() );
            writer.WriteElementString( "Label", Label.ToString() );
            writer.WriteStartElement( "Items" );
            var items = Entities.GetItems();
            // The count is written before the entities because Read needs it to decide how many
            // InfoSpike elements to read.
            writer.WriteAttributeString( "Count", items.Count.ToString() );
            foreach ( var entity in items.Values ) {
                entity.Write( writer );
            }
            // Closes Items first and then the stream element, matching the nesting that Read
            // expects.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
