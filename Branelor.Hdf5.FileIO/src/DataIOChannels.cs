/*
 * Writes and reads multi-channel samples as one two-dimensional HDF5 dataset whose rows are
 * channels and whose columns are frames. Both constructors fix the channel order in chIDs and take
 * the sample size, tick and raw type from the first channel. CreateDataset must run before Write
 * or Read, because it creates the dataset the other methods use. Write lays each channel's samples
 * end to end in chIDs order, and Read slices the block it gets back in that same order, so chIDs
 * is what ties rows to channel IDs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Branelor.DataStream;

namespace Branelor.Hdf5.FileIO
{
    public class DataIOChannels : DataIOBase
    {
        /// <summary>
        /// Maps channel ID to its metadata, and its keys give the row order of the dataset.
        /// </summary>
        public Dictionary<int, InfoChannel> Meta { get; private set; }
        ulong chunkItems = 1000;
        enRawDataType rawDataType;
        int sizeT;
        int dataChunkID = -1;
        long tick;
        int channelCount;
        List<int> chIDs = new List<int>();

        public DataIOChannels(Dictionary<int, InfoChannel> meta)
        {
            Version = 1;
            Meta = new Dictionary<int, InfoChannel>();

            if (meta.Count == 0) throw new ArgumentException("Empty channel stream is not allowed.");

            chIDs = new List<int>(meta.Keys);
            Meta = meta;

            sizeT = Meta[chIDs[0]].RawDataBytes;
            tick = Meta[chIDs[0]].Tick;
            rawDataType = Meta[chIDs[0]].RawDataType;
            channelCount = Meta.Keys.Count;
        }

        public DataIOChannels(InfoStreamAnalog infoStream, int dataChunkID)
        {
            Version = 1;
            Meta = new Dictionary<int, InfoChannel>();
            this.dataChunkID = dataChunkID;

            if (infoStream.Entities.Count == 0) throw new ArgumentException("Empty channel stream is not allowed.");

            foreach (var entityID in infoStream.Entities.GetIDs())
            {
                chIDs.Add(entityID);
                Meta.Add(entityID, infoStream.Entities.GetItem(entityID));
            }
                        
            sizeT = Meta[chIDs[0]].RawDataBytes;
            tick = Meta[chIDs[0]].Tick;
            rawDataType = Meta[chIDs[0]].RawDataType;
            channelCount = Meta.Keys.Count;
        }

        internal override void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
            // Frames per chunk come from the tick, so a tick of 100 gives 1,000,000 / 100 = 10,000
            // frames in each chunk.
            chunkItems = (ulong)(1000000 / tick);

            // The row count is fixed at the channel count, while the frame dimension has no upper
            // limit so later writes can append.
            var maxDims = new ulong[] { (ulong)channelCount, UInt64.MaxValue };
            var chunkDims = new ulong[] { (ulong)channelCount, chunkItems };

            identifier = new Identifier()
            {
                Instance = name,
                InstanceID = Guid.NewGuid(),
                Type = BaseH5IO.TypeChannelEntityData,
                TypeID = BaseH5IO.TypeIDChannelEntityData
            };

            dataset = group.Datasets.Add(identifier.Instance);
            dataset.Initialize(filterPipeline, rawDataType, maxDims, chunkDims);
            identifier.Write(dataset);
            dataset.Attributes.Add("DataChunkID", dataChunkID);
            dataset.Attributes.Add("Version", Version);
        }

        internal void Write<T>(long timeStamp, Dictionary<int, DataChunk<T>> packet) where T : struct
        {
            int index = 0;
            // The frame count comes from the first channel only, so every other channel must hold
            // at least that many samples or Array.Copy throws, and extra samples are dropped.
            var numFrames = packet[chIDs[0]].Data.Length;
            var data = new T[channelCount * numFrames];
            // With 3 channels of 4 frames, the buffer has 12 elements and the k-th channel in
            // chIDs starts at element 4k.
            foreach(var chID in chIDs)
            {
                Array.Copy(packet[chID].Data, 0, data, index, numFrames);
                index += numFrames;
            }
            var dims = new ulong[] { (ulong)channelCount, (ulong)numFrames};

            // The end time is the start plus one tick per frame, so timestamp 1000 with 4 frames
            // and tick 50 gives 1200.
            to = timeStamp + numFrames * tick;
            dataset.Write(timeStamp, to, new DatasetPacket<T>(data, dims));
        }

        /// <summary>
        /// Same flattening as the DataChunk overload, but it takes plain arrays for each channel.
        /// </summary>
        internal void Write<T>(long timeStamp, Dictionary<int,T[]> data) where T : struct
        {
            int index = 0;
            var numFrames = data[chIDs[0]].Length;
            var packet = new T[channelCount * numFrames];
            foreach (var chID in chIDs)
            {
                Array.Copy(data[chID], 0, packet, index, numFrames);
                index += numFrames;
            }
            var dims = new ulong[] { (ulong)channelCount, (ulong)numFrames };

            to = timeStamp + numFrames * tick;
            dataset.Write(timeStamp, to, new DatasetPacket<T>(packet, dims));
        }

        internal Dictionary<int, T[]> Read<T>()
        {
            return Read<T>(dataset.From, dataset.To);
        }

        internal Dictionary<int, T[]> Read<T>(long from, long to)
        {           
            // A range that is not wholly inside From..To returns null rather than a partial
            // result.
            if (from >= From && to <= To)
            {
                var data = new Dictionary<int, T[]>();

                // Times are turned into frame indices by integer division, so with From 0, from
                // 250, to 650 and tick 100 the read starts at frame 2 and spans 4 frames.
                var offset = new ulong[] { 0, (ulong)((from - From) / tick) };
                var block = new ulong[] { dataset.FileSpace.Dims[0], (ulong)((to - from) / tick) };

                var packet = dataset.ReadRegion<T>(offset, block);
                if (packet != null)
                {
                    // The frame count is taken from what the read returned, and row i of the
                    // packet is assigned to chIDs[i].
                    var nFrames = (long)packet.Dims[1];
                    long pos = 0;
                    for (int i = 0; i < chIDs.Count; i++)
                    {
                        var values = new T[nFrames];
                        Array.Copy(packet.Data, pos, values, 0, nFrames);
                        data.Add(chIDs[i], values);
                        pos += nFrames;
                    }
                    return data;
                }
            }
            return null;
        }
    }
}
