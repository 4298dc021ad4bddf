using System;
using System.Collections.Generic;

namespace Branelor.DataTypes
{
    /// <summary>
    /// Spike
    /// </summary>
    public class Spike
    {
        /// <summary>
        /// Gets or sets the sensor identifier.
        /// </summary>
        /// <value>
        /// The sensor identifier.
        /// </value>
        public int SensorID { get; set; }
        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>
        /// The time stamp.
        /// </value>
        public long TimeStamp { get; set; }
        /// <summary>
        /// Gets or sets the waveform.
        /// </summary>
        /// <value>
        /// The waveform.
        /// </value>
        public double[] Waveform { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Spike"/> class.
        /// </summary>
        /// <param name="sensorID">The sensor identifier.</param>
        /// <param name="timeStamp">The time stamp.</param>
        public Spike( int sensorID, long timeStamp ) {
            SensorID = sensorID;
            TimeStamp = timeStamp;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Spike"/> class.
        /// </summary>
        /// <param name="sensorID">The sensor identifier.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="waveform">The waveform.</param>
        public Spike( int sensorID, long timeStamp, double[] waveform ) {
            SensorID = sensorID;
            TimeStamp = timeStamp;
            Waveform = waveform;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Spike"/> class.
        /// </summary>
        /// <param name="spike">The spike.</param>
        public Spike( Spike spike ) {
            // Waveform is shared with the source spike, so changing its samples changes both.
            SensorID = spike.SensorID;
            TimeStamp = spike.TimeStamp;
            Waveform = spike.Waveform;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Spike"/> class.
        /// </summary>
        /// <param name="array">The array.</param>
        public Spike( byte[] array ) {
            // Byte layout shared with ToArray: 4-byte sensor ID, 8-byte time stamp, then 8 bytes
            // per waveform sample, all in machine byte order.
            int pos = 0;
            SensorID = BitConverter.ToInt32( array, pos );
            TimeStamp = BitConverter.ToInt64( array, pos += 4 );
            // A 12-byte array leaves Waveform null; trailing bytes that are not a whole sample are
            // dropped from the count, e.g. 12 + 20 bytes gives 2 samples.
            if ( array.Length > ( pos += 8 ) ) {
                Waveform = new double[ ( array.Length - pos ) / 8 ];
                // BlockCopy counts bytes, so the full remainder is copied; a remainder that is not
                // a multiple of 8 makes it run past the array and throw.
                Buffer.BlockCopy( array, pos, Waveform, 0, array.Length - pos );
            }
        }
        /// <summary>
        /// Converts to array.
        /// </summary>
        /// <returns></returns>
        public byte[] ToArray() {
            var result = new List<byte>();
            // Must stay in the same order and widths as the byte-array constructor reads them.
            result.AddRange( BitConverter.GetBytes( SensorID ) );
            result.AddRange( BitConverter.GetBytes( TimeStamp ) );
            // A null waveform writes only the 12-byte header, which reads back as a null waveform.
            if ( Waveform != null ) {
                byte[] wf = new byte[ Waveform.Length * 8 ];
                Buffer.BlockCopy( Waveform, 0, wf, 0, wf.Length );
                result.AddRange( wf );
            }
            return result.ToArray();
        }
        /// <summary>
        /// Converts to array with alternative time stamp.
        /// </summary>
        /// <param name="newTimeStamp">The new time stamp.</param>
        /// <returns></returns>
        public byte[] ToArray( long newTimeStamp ) {
            // Same layout as ToArray(), with only the time stamp replaced; SensorID and TimeStamp
            // of this instance stay unchanged.
            var result = new List<byte>();
            result.AddRange( BitConverter.GetBytes( SensorID ) );
            result.AddRange( BitConverter.GetBytes( newTimeStamp ) );
            if ( Waveform != null ) {
                byte[] wf = new byte[ Waveform.Length * 8 ];
                Buffer.BlockCopy( Waveform, 0, wf, 0, wf.Length );
                result.AddRange( wf );
            }
            return result.ToArray();
        }
    }
}
