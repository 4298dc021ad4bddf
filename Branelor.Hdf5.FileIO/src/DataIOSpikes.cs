/*
 * Stores spike events as fixed-size records in an extensible one-dimensional dataset, where each
 * record holds a sensor ID, a timestamp and optional waveform samples. CreateDataset takes the
 * record layout from the first entry in Meta, so every spike that is written must fit that layout.
 * Write adds one record through the dataset's buffer. Read rewinds to the first chunk, then pulls
 * chunks until none are left and groups the decoded spikes by sensor ID.
 */
using System;
using System.Collections.Generic;
using Branelor.DataTypes;
using Branelor.DataStream;
using System.Linq;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Stores spike data in a HDF5 dataset of records [sensorid, timestamp, waveform Dim1, Waveform Dim2...]
    /// </summary>
    public class DataIOSpikes : DataIOBase
    {
        public Dictionary<int, InfoSpike> Meta { get; private set; }

        public DataIOSpikes(Dictionary<int, InfoSpike> meta)
        {
            Version = 1;
            Meta = meta;
        }

        internal override void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
            var maxDims = new ulong[] {UInt64.MaxValue };
            var chunkDims = new ulong[] { 1000 };
            var blockLengths = new ulong[] { 1000};

            identifier = new Identifier()
            {
                Instance = name,
                InstanceID = Guid.NewGuid(),
                Type = BaseH5IO.TypeSpikeEntityData,
                TypeID = BaseH5IO.TypeIDSpikeEntityData
            };

            // Only the first key's metadata sets the record type, so an empty Meta makes keys[0]
            // throw.
            var keys = new List<int>(Meta.Keys);

            dataset = group.Datasets.Add(identifier.Instance);
            dataset.Initialize(filterPipeline, Meta[keys[0]].GetSpikeDataType(), chunkDims, maxDims, blockLengths);
            identifier.Write(dataset);
            dataset.Attributes.Add("Version", Version);
        }

        /// <summary>
        /// A null waveform writes only the 12-byte sensor ID and timestamp header.
        /// </summary>
        internal void Write<T>(int sensorID, long timeStamp,  T[] waveform=null)where T : struct
        {
            dataset.WriteToBuffer(ToArray(sensorID, timeStamp, waveform), 1);
        }

        internal Dictionary<int,List<Spike>> Read()
        {
            var spikeCycles = new Dictionary<int, List<Spike>>();
            // ReadNextChunk moves the read position forward, so the position is rewound first to
            // read the whole dataset.
            SetFilePosToFirstChunk();

            while (true)
            {
                var spikes = ReadNextChunk();
                if (spikes == null) break;
                foreach (Spike spike in spikes)
                {
                    if (!spikeCycles.ContainsKey(spike.SensorID))
                        spikeCycles[spike.SensorID] = new List<Spike>();
                    spikeCycles[spike.SensorID].Add(spike);
                }
            }                       

            return spikeCycles;
        }

        internal List<Spike> ReadNextChunk()
        {   
            var packet = dataset.ReadNextChunk();

            if (packet == null) return null;

            // Records are packed at a fixed size, so record i starts at byte i * sizeT of the
            // packet.
            int sizeT = dataset.DataType.Size;
            byte[] spike = new byte[sizeT];
            int startindex = 0;

            var spikes = new List<Spike>();

            for (ulong i = 0; i < packet.Dims[0]; i++)
            {
                Buffer.BlockCopy(packet.Data, startindex, spike, 0, sizeT);
                spikes.Add(new Spike(spike));
                startindex += sizeT;
            }

            return spikes;
        }

        byte[] ToArray<T>(int sensorID, long timeStamp, T[] waveform=null)where T : struct
        {
            var spike = new List<byte>();
            // The byte layout is a 4-byte sensor ID, an 8-byte timestamp and then the raw waveform
            // bytes, in machine byte order and in the same field order as GetSpikeDataType, so 32
            // float samples give 4 + 8 + 128 = 140 bytes.
            spike.AddRange(BitConverter.GetBytes(sensorID));
            spike.AddRange(BitConverter.GetBytes(timeStamp));
            if (waveform != null)
            {
                var waveformBytes = new byte[Buffer.ByteLength(waveform)];
                Buffer.BlockCopy(waveform, 0, waveformBytes, 0, waveformBytes.Length);
                spike.AddRange(waveformBytes);
            }
            return spike.ToArray();
        }
    }
}
