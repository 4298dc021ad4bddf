/*
 * Describes one packet with three 32-bit fields (block type, block size and item size) and
 * converts them to and from a 12-byte array in machine byte order. A new header has type Undefined
 * and sizes of -1 until the writer fills it in or Set decodes received bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Branelor.CMOS.StreamIO
{
    public class PacketHeader
    {
        // V1

        // 4 DataBlockType
        // 4 DataBlockSize
        // 4 DataItemSize

        // Header = 12 Bytes

        public enum enDataBlockType : int
        {
            Undefined = -1,
            Handshake = 1,
            Event = 2,
            SpikeData = 3
        }

        public PacketHeader.enDataBlockType DataBlockType { get; set; }
        public int DataBlockSize { get; set; }
        public int ItemSize { get; set; }

        public PacketHeader()
        {
            this.DataBlockType = enDataBlockType.Undefined;
            this.DataBlockSize = -1;
            this.ItemSize = -1;
        }

        /// <summary>
        /// Needs at least 12 bytes; the fields are read at offsets 0, 4 and 8, and the type is cast
        /// without validation.
        /// </summary>
        public void Set(byte[] array)
        {
            int counter = 0;

            this.DataBlockType = (enDataBlockType)BitConverter.ToInt32(array, counter);
            DataBlockSize = BitConverter.ToInt32(array, counter += 4);
            ItemSize = BitConverter.ToInt32(array, counter += 4);
        }

        public byte[] ToArray()
        {
            List<byte> lstData = new List<byte>();

            lstData.AddRange(BitConverter.GetBytes((int)DataBlockType));
            lstData.AddRange(BitConverter.GetBytes(DataBlockSize));
            lstData.AddRange(BitConverter.GetBytes(ItemSize));

            return lstData.ToArray();
        }

        public int GetLength()
        {
            // The length is found by serializing the three fields, which gives 12 for every
            // header.
            return this.ToArray().Length;
        }
    }
}
