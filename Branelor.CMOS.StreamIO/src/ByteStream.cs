/*
 * Frames data on a byte stream as packets: a 12-byte PacketHeader followed by a data block, and
 * reads such packets back. The write methods serialize a handshake string, an Event or a
 * dictionary of spikes, put a header in front and write the whole packet in one call. Spikes are
 * split over several packets when MaxPacketSize would be reached. A reader calls ReadPacketHeader,
 * then ReadPacketDataBlock with the header's DataBlockSize, then hands the block and the header's
 * ItemSize to the Extract method that matches DataBlockType. Writing and reading come in
 * synchronous and asynchronous forms that produce the same bytes, sharing one stream and one
 * UTF-16 encoding.
 */
using Branelor.DataTypes;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Branelor.CMOS.StreamIO
{

    public class ByteStream
    {
        /// <summary>
        /// Limit on a spike packet's total size, header included, and on an accepted handshake
        /// block. With the default of 0, the handshake check is off; PipeServer sets it to 65536.
        /// </summary>
        public int MaxPacketSize { get; set; }

        private System.IO.Stream ioStream;
        /// <summary>
        /// UTF-16 little-endian encoding shared by the handshake writers and ExtractStrings, so
        /// both ends turn the same bytes into the same text; GetBytes emits no byte order mark.
        /// </summary>
        private UnicodeEncoding messageEncoding;
        public ByteStream(System.IO.Stream ioStream)
        {
            this.ioStream = ioStream;
            messageEncoding = new UnicodeEncoding();
        }

        public void WriteHandshake(string id)
        {
            // Characters outside surrogate pairs become two bytes each, so "ab" gives 4 bytes.
            // DataBlockSize and ItemSize both equal that count, so the reader extracts exactly one
            // string.
            byte[] data = messageEncoding.GetBytes(id);

            PacketHeader hdr = new PacketHeader();
            hdr.DataBlockType = PacketHeader.enDataBlockType.Handshake;
            hdr.DataBlockSize = data.Length;
            hdr.ItemSize = data.Length;

            List<byte> lstData = new List<byte>();
            lstData.AddRange(hdr.ToArray());
            lstData.AddRange(data);

            var packet = lstData.ToArray();
            // Header and body go out in a single Write call instead of two separate writes.
            ioStream.Write(packet, 0, packet.Length);
        }

        public async Task WriteHandshakeAsync(string id, CancellationToken cancellationToken)
        {
            byte[] data = messageEncoding.GetBytes(id);

            PacketHeader hdr = new PacketHeader();
            hdr.DataBlockType = PacketHeader.enDataBlockType.Handshake;
            hdr.DataBlockSize = data.Length;
            hdr.ItemSize = data.Length;

            List<byte> lstData = new List<byte>();
            lstData.AddRange(hdr.ToArray());
            lstData.AddRange(data);

            var packet = lstData.ToArray();
            await ioStream.WriteAsync(packet, 0, packet.Length, cancellationToken);
        }

        public string ReadHandshake()
        {
            PacketHeader hdr = this.ReadPacketHeader();
            // The size is checked before any buffer is allocated, so an oversized handshake fails
            // with InvalidDataException before its body is read. A negative size is rejected later
            // by ReadPacketDataBlock.
            CheckHandshakeSize(hdr.DataBlockSize);
            byte[] dataBlock = this.ReadPacketDataBlock(hdr.DataBlockSize);
            // Because ItemSize equals the block length, ExtractStrings returns one string and
            // lst[0] is that string. A zero-length handshake has ItemSize 0 and is rejected by
            // CheckItemSize.
            var lst = ExtractStrings(dataBlock, hdr.ItemSize);
            return lst[0];
        }

        public async Task<string> ReadHandshakeAsync(CancellationToken cancellationToken)
        {
            var hdr = await ReadPacketHeaderAsync(cancellationToken);
            CheckHandshakeSize(hdr.DataBlockSize);
            var dataBlock = await ReadPacketDataBlockAsync(hdr.DataBlockSize, cancellationToken);

            var lst = ExtractStrings(dataBlock, hdr.ItemSize);

            return lst[0];
        }

        public int WriteEvent(Event evt)
        {
            // The serialized event is one item, so ItemSize equals DataBlockSize. The return value
            // counts header plus body, for example 12 + 20 = 32 bytes for an event whose label is
            // empty.
            var evtDataBlock = evt.ToArray();

            PacketHeader hdr = new PacketHeader();

            hdr.DataBlockType = PacketHeader.enDataBlockType.Event;
            hdr.DataBlockSize = evtDataBlock.Length;
            hdr.ItemSize = evtDataBlock.Length;

            List<byte> lstData = new List<byte>();
            lstData.AddRange(hdr.ToArray());
            lstData.AddRange(evtDataBlock);

            var packet = lstData.ToArray();
            ioStream.Write(packet, 0, packet.Length);

            return packet.Length;
        }

        public async Task<int> WriteEventAsync(Event evt, CancellationToken cancellationToken)
        {
            var evtDataBlock = evt.ToArray();

            PacketHeader hdr = new PacketHeader();

            hdr.DataBlockType = PacketHeader.enDataBlockType.Event;
            hdr.DataBlockSize = evtDataBlock.Length;
            hdr.ItemSize = evtDataBlock.Length;

            List<byte> lstData = new List<byte>();
            lstData.AddRange(hdr.ToArray());
            lstData.AddRange(evtDataBlock);

            var packet = lstData.ToArray();
            await ioStream.WriteAsync(packet, 0, packet.Length, cancellationToken);

            return packet.Length;
        }

        /// <summary>
        /// Packs spikes from every sensor into packets that stay below MaxPacketSize and returns
        /// the total bytes written, headers included.
        /// </summary>
        public int WriteSpikes(Dictionary<int, List<Spike>> spikes)
        {
            int transferredBytes = 0;

            PacketHeader hdr = new PacketHeader();
            hdr.DataBlockType = PacketHeader.enDataBlockType.SpikeData;
            // The item size comes from the first spike, so every spike must serialize to the same
            // length for the reader to split the block. An empty dictionary or an empty first list
            // makes First() throw InvalidOperationException.
            hdr.ItemSize = spikes.First().Value.First().ToArray().Length;

            List<byte> lstData = new List<byte>();
            lstData.AddRange(hdr.ToArray());

            foreach (int sensorId in spikes.Keys)
            {
                foreach (Spike spike in spikes[sensorId])
                {
                    var spikeArray = spike.ToArray();
                    // The strict less-than keeps each packet below MaxPacketSize. With 65536 and
                    // 20-byte spikes, 12 + 3276 × 20 = 65532 fits, and the next spike (65552)
                    // starts a new packet, so a full packet holds 3276 spikes with DataBlockSize
                    // 65520.
                    if (lstData.Count + spikeArray.Length < this.MaxPacketSize)
                    {
                        lstData.AddRange(spikeArray);
                    }
                    else
                    {
                        // Packet is full, send it and create a new one 

                        var packet = lstData.ToArray();
                        transferredBytes += packet.Length;
                        // The header was added to the list before its size was known.
                        // DataBlockSize is now computed from the finished packet, and the first
                        // header bytes are overwritten in place.
                        hdr.DataBlockSize = packet.Length - hdr.GetLength();
                        Buffer.BlockCopy(hdr.ToArray(), 0, packet, 0, hdr.GetLength());

                        ioStream.Write(packet, 0, packet.Length);

                        // Create the next packet
                        lstData = new List<byte>();
                        // The new packet starts with a header that still carries the previous
                        // packet's size; that size is replaced again when this packet is sent.
                        lstData.AddRange(hdr.ToArray());
                        lstData.AddRange(spikeArray);
                    }
                }
            }

            // Sends the last, partly filled packet so that spikes collected after the final full
            // packet still go out.
            if (lstData.Count > 0)
            {
                var packet = lstData.ToArray();
                transferredBytes += packet.Length;
                hdr.DataBlockSize = packet.Length - hdr.GetLength();
                Buffer.BlockCopy(hdr.ToArray(), 0, packet, 0, hdr.GetLength());

                ioStream.Write(packet, 0, packet.Length);
            }

            return transferredBytes;
        }

        /// <summary>
        /// Uses the same packing rule and header patching as WriteSpikes, with each packet written
        /// through WriteAsync and the cancellation token.
        /// </summary>
        public async Task<int> WriteSpikesAsync(Dictionary<int, List<Spike>> spikes, CancellationToken cancellationToken)
        {
            int transferredBytes = 0;

            PacketHeader hdr = new PacketHeader();
            hdr.DataBlockType = PacketHeader.enDataBlockType.SpikeData;
            hdr.ItemSize = spikes.First().Value.First().ToArray().Length;

            List<byte> lstData = new List<byte>();
            lstData.AddRange(hdr.ToArray());

            foreach (int sensorId in spikes.Keys)
            {
                foreach (Spike spike in spikes[sensorId])
                {
                    var spikeArray = spike.ToArray();
                    if (lstData.Count + spikeArray.Length < this.MaxPacketSize)
                    {
                        lstData.AddRange(spikeArray);
                    }
                    else
                    {
                        // Packet is full, send it and create a new one 
                        var packet = lstData.ToArray();
                        transferredBytes += packet.Length;
                        hdr.DataBlockSize = packet.Length - hdr.GetLength();
                        Buffer.BlockCopy(hdr.ToArray(), 0, packet, 0, hdr.GetLength());

                        await ioStream.WriteAsync(packet, 0, packet.Length, cancellationToken);

                        // Create the next packet
                        lstData = new List<byte>();
                        lstData.AddRange(hdr.ToArray());
                        lstData.AddRange(spikeArray);

                    }
                }
            }

            if (lstData.Count > 0)
            {
                var packet = lstData.ToArray();
                transferredBytes += packet.Length;
                hdr.DataBlockSize = packet.Length - hdr.GetLength();
                Buffer.BlockCopy(hdr.ToArray(), 0, packet, 0, hdr.GetLength());

                await ioStream.WriteAsync(packet, 0, packet.Length, cancellationToken);
            }

            return transferredBytes;
        }

        /// <summary>
        /// Blocks until exactly 12 header bytes have arrived, then decodes them. The values are
        /// checked only by the later size checks.
        /// </summary>
        public PacketHeader ReadPacketHeader()
        {
            PacketHeader hdr = new PacketHeader();
            int hdrLength = hdr.GetLength();
            byte[] hdrArray = new byte[hdrLength];

            ReadFully(hdrArray);
            hdr.Set(hdrArray);

            return hdr;
        }

        public async Task<PacketHeader> ReadPacketHeaderAsync(CancellationToken cancellationToken)
        {
            PacketHeader hdr = new PacketHeader();

            int hdrLength = hdr.GetLength();
            byte[] hdrArray = new byte[hdrLength];

            await ReadFullyAsync(hdrArray, cancellationToken);
            hdr.Set(hdrArray);

            return hdr;
        }


        /// <summary>
        /// The caller passes the DataBlockSize from the header just read. A size of 0 returns an
        /// empty array without touching the stream.
        /// </summary>
        public byte[] ReadPacketDataBlock(int size)
        {
            CheckDataBlockSize(size);
            byte[] data = new byte[size];
            ReadFully(data);

            return data;
        }

        public async Task<byte[]> ReadPacketDataBlockAsync(int size, CancellationToken cancellationToken)
        {
            CheckDataBlockSize(size);
            byte[] dataBlock = new byte[size];
            await ReadFullyAsync(dataBlock, cancellationToken);

            return dataBlock;
        }

        // A stream may return fewer bytes than asked for, so reads go on until the buffer is full
        private void ReadFully(byte[] buffer)
        {
            for (int offset = 0, count; offset < buffer.Length; offset += count)
            {
                // A zero return means the other end has closed the stream; EndOfStreamException
                // then stops the loop instead of retrying forever.
                if ((count = ioStream.Read(buffer, offset, buffer.Length - offset)) == 0)
                {
                    throw new EndOfStreamException();
                }
            }
        }

        private async Task ReadFullyAsync(byte[] buffer, CancellationToken cancellationToken)
        {
            for (int offset = 0, count; offset < buffer.Length; offset += count)
            {
                if ((count = await ioStream.ReadAsync(buffer, offset, buffer.Length - offset, cancellationToken)) == 0)
                {
                    throw new EndOfStreamException();
                }
            }
        }

        private void CheckHandshakeSize(int size)
        {
            // The check applies only when MaxPacketSize is positive. The client keeps 0, so only
            // the server limits handshakes, to 65536 bytes.
            if (MaxPacketSize > 0 && size > MaxPacketSize)
            {
                throw new InvalidDataException("Invalid handshake size: " + size);
            }
        }

        private static void CheckDataBlockSize(int size)
        {
            // Zero is allowed and gives an empty block. Negative values, such as the -1 of a
            // default PacketHeader, are rejected.
            if (size < 0)
            {
                throw new InvalidDataException("Invalid data block size: " + size);
            }
        }

        private static void CheckItemSize(int itemSize)
        {
            // Guards the loop step in the Extract methods: with 0, i would never advance, and a
            // negative size would make BlockCopy throw.
            if (itemSize <= 0)
            {
                throw new InvalidDataException("Invalid item size: " + itemSize);
            }
        }

        public List<int> ExtractIntegers(byte[] dataBlock, int itemSize)
        {
            CheckItemSize(itemSize);
            List<int> lst = new List<int>();

            // The block is cut into itemSize slices, and each slice is read as a 32-bit integer in
            // machine byte order. itemSize must be at least 4 and the block length a multiple of
            // itemSize, or the last slice makes BlockCopy or ToInt32 throw.
            for (int i = 0; i < dataBlock.Length; i = i + itemSize)
            {
                byte[] data = new byte[itemSize];
                Buffer.BlockCopy(dataBlock, i, data, 0, itemSize);
                lst.Add(BitConverter.ToInt32(data, 0));
            }

            return lst;
        }

        public List<string> ExtractStrings(byte[] dataBlock, int itemSize)
        {
            CheckItemSize(itemSize);
            List<string> lst = new List<string>();

            // Each itemSize slice decodes to one string. For a handshake, itemSize equals the
            // block length, so there is exactly one slice.
            for (int i = 0; i < dataBlock.Length; i = i + itemSize)
            {
                byte[] data = new byte[itemSize];
                Buffer.BlockCopy(dataBlock, i, data, 0, itemSize);
                lst.Add(messageEncoding.GetString(data));
            }

            return lst;
        }

        public Event ExtractEvent(byte[] dataBlock, int itemSize)
        {
            // The whole block is one serialized event, decoded by the Event array constructor.
            return new Event(dataBlock);
        }

        public Dictionary<int, List<Spike>> ExtractSpikes(byte[] dataBlock, int itemSize)
        {
            CheckItemSize(itemSize);
            Dictionary<int, List<Spike>> spikesBySensorId = new Dictionary<int, List<Spike>>();

            byte[] data = new byte[itemSize];
            // Each slice becomes a Spike filed under its SensorID. Within a sensor the list keeps
            // the order of the block, which is the order the sender wrote.
            for (int i = 0; i < dataBlock.Length; i = i + itemSize)
            {
                Buffer.BlockCopy(dataBlock, i, data, 0, itemSize);

                Spike spike = new Spike(data);
                if (!spikesBySensorId.ContainsKey(spike.SensorID))
                {
                    spikesBySensorId.Add(spike.SensorID, new List<Spike>());
                }
                spikesBySensorId[spike.SensorID].Add(spike);
            }

            return spikesBySensorId;
        }

    }
}
