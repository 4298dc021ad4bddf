/*
 * Holds one event record and converts it to and from bytes. The layout is a fixed 20-byte part
 * (source, ID, timestamp and data, in machine byte order) followed by the label as UTF-16 bytes
 * filling the rest. ToArray and the array constructor use the same layout, so ByteStream can send
 * an event as one data block and rebuild it on the receiving side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Branelor.CMOS.StreamIO
{
    public class Event
    {

        public enum enSource : int
        {
            Application = 1,
            Stimulator = 2,
            DigitalIn = 3,
            Timer = 4
        }

        private UnicodeEncoding stringEncoding;

        public Event.enSource Source { get; set; }
        public int ID { get; set; }
        public long TimeStamp { get; set; }
        public uint Data { get; set; }
        public string Label { get; set; }

        public Event(enSource source, int id, long timeStamp, uint data, string label)
        {
            stringEncoding = new UnicodeEncoding();

            this.Source = source;
            this.ID = id;
            this.TimeStamp = timeStamp;
            this.Data = data;
            this.Label = label;
        }


        // V1

        // 4 Source
        // 4 ID
        // 8 TimeStamp
        // 4 Data
        // x Label

        public Event(byte[] array)
        {
            stringEncoding = new UnicodeEncoding();

            int counter = 0;
            // Source is cast without a range check, so a number outside enSource is kept as is.
            Source = (Event.enSource)BitConverter.ToInt32(array, counter);
            ID = BitConverter.ToInt32(array, counter += 4);
            TimeStamp = BitConverter.ToInt64(array, counter += 4);
            Data = BitConverter.ToUInt32(array, counter += 8);

            // After the four fixed fields, counter is 20. Any bytes beyond that are the label; a
            // 20-byte array leaves Label null.
            if (array.Length > (counter += 4))
            {
                var messageData = new byte[array.Length - counter];
                Buffer.BlockCopy(array, counter, messageData, 0, array.Length - counter);
                Label = stringEncoding.GetString(messageData);
            }
        }

        public byte[] ToArray()
        {
            List<byte> lstData = new List<byte>();

            lstData.AddRange(BitConverter.GetBytes((int)this.Source));
            lstData.AddRange(BitConverter.GetBytes(this.ID));
            lstData.AddRange(BitConverter.GetBytes(this.TimeStamp));
            lstData.AddRange(BitConverter.GetBytes(this.Data));

            // A null label is written as no bytes, the same as an empty label, so both come back
            // as null after a round trip.
            lstData.AddRange(stringEncoding.GetBytes(Label ?? ""));

            return lstData.ToArray();
        }

    }
}
