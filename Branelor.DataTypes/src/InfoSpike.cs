using Branelor.DataStream;
using System;
using System.Xml;

namespace Branelor.DataTypes
{
    /// <summary>
    /// Spike Sensor information
    /// </summary>
    public class InfoSpike : InfoBase
    {
        /// <summary>
        /// Interval before the spike
        /// </summary>
        /// <value>
        /// The pre interval.
        /// </value>
        public long PreInterval { get; set; }
        /// <summary>
        /// Interval after the spike
        /// </summary>
        /// <value>
        /// The post interval.
        /// </value>
        public long PostInterval { get; set; }
        /// <summary>
        /// Gets or sets the Tick.
        /// </summary>
        /// <value>
        /// The time tick.
        /// </value>
        public long Tick { get; set; }
        /// <summary>
        /// Gets the length of the waveform.
        /// </summary>
        /// <value>
        /// The length of the waveform.
        /// </value>
        public int WaveformLength {
            get {
                // Integer division truncates, e.g. Pre 1000 + Post 1500 with Tick 1000 gives 2;
                // with the default Tick of -1 the result is negative, and a Tick of 0 throws.
                return ( int )( ( PreInterval + PostInterval ) / Tick );
            }
        }
        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public Unit Unit { get; set; }
        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        /// <value>
        /// The type of the data.
        /// </value>
        public enRawDataType DataType { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="InfoSpike"/> class.
        /// </summary>
        public InfoSpike() {
            this.PreInterval = 0;
            this.PostInterval = 0;
            // -1 marks a tick that has not been set.
            this.Tick = -1;
            Unit = new Unit();
        }
        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns></returns>
        public InfoSpike Copy() {
            InfoSpike result = new InfoSpike();
            result.Copy( this );
            return result;
        }
        /// <summary>
        /// Copies the specified information.
        /// </summary>
        /// <param name="info">The information.</param>
        public void Copy( InfoSpike info ) {
            this.ID = info.ID; this.GroupID = info.GroupID; this.Label = info.Label;
            this.Tick = info.Tick;
            this.PreInterval = info.PreInterval;
            this.PostInterval = info.PostInterval;
            this.DataType = info.DataType;
            // Unit is duplicated rather than shared, so later edits to one copy do not reach the
            // other.
            this.Unit = new Unit( info.Unit );
        }
        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write( XmlWriter writer ) {
            // Element names here must match the names Read looks for.
            writer.WriteStartElement( name );
            writer.WriteAttributeString( "Version", writeVersion.ToString() );
            writer.WriteElementString( "ID", this.ID.ToString() );
            writer.WriteElementString( "GroupID", this.GroupID.ToString() );
            writer.WriteElementString( "Label", this.Label );
            writer.WriteElementString( "Tick", Tick.ToString() );
            writer.WriteElementString( "UnitExponent", Unit.Exponent.ToString() );
            writer.WriteElementString( "UnitType", Unit.Type.ToString() );
            writer.WriteElementString( "DataType", DataType.ToString() );
            writer.WriteElementString( "PreInterval", PreInterval.ToString() );
            writer.WriteElementString( "PostInterval", PostInterval.ToString() );
            writer.WriteEndElement();
        }
        /// <summary>
        /// Reads the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <exception cref="FieldAccessException">Cannot read {name}</exception>
        public override void Read( XmlReader reader ) {
            // Moves onto the element after the current position, which must be this item's start
            // element.
            reader.Read();
            reader.IsStartElement();
            if ( name != reader.Name ) throw new FieldAccessException( "Cannot read " + name );
            string version = reader.GetAttribute( "Version" );
            // The version is parsed only to reject a malformed value; the result does not change
            // how fields are read.
            if ( version != null )
                Int32.Parse( version );
            while ( reader.Read() ) {
                // Stops at this item's own end tag so the caller's loop continues with the next
                // item.
                if ( reader.NodeType == XmlNodeType.EndElement && reader.Name == name )
                    break;
                if ( reader.NodeType == XmlNodeType.Element ) {
                    // Empty elements are skipped and keep the current value.
                    if ( !reader.IsEmptyElement ) {
                        if ( "ID" == reader.Name ) {
                            this.ID = Int32.Parse( reader.ReadString() );
                        }
                        else if ( "GroupID" == reader.Name ) {
                            this.GroupID = Int32.Parse( reader.ReadString() );
                        }
                        else if ( "Label" == reader.Name ) {
                            this.Label = reader.ReadString();
                        }
                        else if ( "Tick" == reader.Name ) {
                            Tick = Int64.Parse( reader.ReadString() );
                        }
                        else if ( "UnitExponent" == reader.Name ) {
                            // Writes into the existing Unit, so Read must run on an instance whose
                            // Unit is not null.
                            Unit.Exponent = Int32.Parse( reader.ReadString() );
                        }
                        else if ( "UnitType" == reader.Name ) {
                            Unit.Type = ( enUnit )Enum.Parse( typeof( enUnit ), reader.ReadString() );
                        }
                        else if ( "DataType" == reader.Name ) {
                            DataType = ( enRawDataType )Enum.Parse( typeof( enRawDataType ), reader.ReadString() );
                        }
                        else if ( "PreInterval" == reader.Name ) {
                            PreInterval = Int64.Parse( reader.ReadString() );
                        }
                        else if ( "PostInterval" == reader.Name ) {
                            PostInterval = Int64.Parse( reader.ReadString() );
                        }
                    }
                }
            }
        }
    }
}
