/*
 * Writes and reads variable-length event records in a chunked, unlimited one-dimensional HDF5
 * dataset. The constructor takes the raw sample size from the first entry of the metadata
 * dictionary. CreateDataset must run before either Write overload, since both write to the dataset
 * it makes. Read decodes chunk after chunk until none is left and groups the events by event ID.
 */
using System.Collections.Generic;
using Branelor.DataStream;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    public class DataIOEvent : DataIOBase
    {
        /// <summary>
        /// Initial length and chunk length, in elements, of the dataset.
        /// </summary>
        private ulong chunkItems = 100;
        private int infoSamples = 1;
        /// <summary>
        /// Raw byte size of one info sample, taken from the first metadata entry only.
        /// </summary>
        private int sizeT;
        Branelor.DataStream.enRawDataType rawDataType;

        public Dictionary<int, InfoEvent> Meta { get; private set; }

        /// <summary>
        /// An empty dictionary makes ids[0] throw ArgumentOutOfRangeException, since the first
        /// key's entry supplies the size and type.
        /// </summary>
        public DataIOEvent(Dictionary<int, InfoEvent> meta)
        {
            Version = 1;
            Meta = meta;
            List<int> ids = new List<int>(Meta.Keys);
            sizeT = Meta[ids[0]].RawDataBytes;
            rawDataType = Meta[ids[0]].RawDataType;
        }

        internal override void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
            ulong[] dims = { chunkItems }; // current dimension (actually 1x rawDev, but since rawDev is unknown and item list [rawDev1,rawDev1,..,rawDev2, ...], don't populate rawDev dimension
            ulong[] maxdims = { ulong.MaxValue }; // max dimension is unlimited
            ulong[] chunk = { chunkItems };
            identifier = new Identifier()
            {
                Instance = name,
                InstanceID = System.Guid.NewGuid(),
                Type = BaseH5IO.TypeEventEntityData,
                TypeID = BaseH5IO.TypeIDEventEntityData
            };

            List<int> ids = new List<int>(Meta.Keys);
            dataset = group.Datasets.Add(identifier.Instance);
            dataset.Initialize(filterPipeline, Meta[ids[0]].GetEventDataType(), dims, maxdims, chunk);
            identifier.Write(dataset);
            dataset.Attributes.Add("Version", Version);
        }

        internal void Write<T>(Branelor.DataStream.DataEvent<T> evt) where T : struct
        {
            dataset.WriteToBuffer(evt.ToArray(sizeT), 1);
        }

        internal void Write<T>(int eventID, long timeStamp, long duration, T[] info = null) where T : struct
        {
            // Unlike the other overload, this one looks up the info size per event ID, so an ID
            // missing from Meta throws KeyNotFoundException.
            dataset.WriteToBuffer(ToArray(eventID, timeStamp, duration, info), 1);
        }

        internal Dictionary<int, List<Branelor.DataStream.DataEvent<T>>> Read<T>() where T : struct
        {
            var result = new Dictionary<int, List<Branelor.DataStream.DataEvent<T>>>();
            SetFilePosToFirstChunk();

            // The loop ends when ReadNextChunk returns null; events keep their stored order within
            // each ID's list, and an empty dataset yields an empty dictionary.
            while (true)
            {
                List<Branelor.DataStream.DataEvent<T>> events = ReadNextChunk<T>();
                if (events == null)
                    break;

                foreach (Branelor.DataStream.DataEvent<T> evt in events)
                {
                    if (!result.ContainsKey(evt.EventID))
                        result.Add(evt.EventID, new List<Branelor.DataStream.DataEvent<T>>());

                    result[evt.EventID].Add(evt);
                }
            }

            return result;
        }

        internal List<Branelor.DataStream.DataEvent<T>> ReadNextChunk<T>() where T : struct
        {
			DatasetPacket<byte> data = dataset.ReadNextChunk();
			if (data == null) return null;

            // Each element has the dataset type's fixed size, so element i begins at byte i * size
            // of the chunk, and Dims[0] gives the element count.
            int size = dataset.DataType.Size;
            byte[] buf = new byte[size];
            int start = 0;
            List<Branelor.DataStream.DataEvent<T>> result = new List<Branelor.DataStream.DataEvent<T>>();

            for (ulong i = 0; i < data.Dims[0]; i++)
            {
                System.Buffer.BlockCopy(data.Data, start, buf, 0, size);
                Branelor.DataStream.DataEvent<T> evt = buf.ToEvent<T>(sizeT);
                result.Add(evt);
                start += size;
            }

            return result;
        }

        /// <summary>
        /// Layout: 4-byte event ID, 8-byte time stamp, 8-byte duration, then info.Length *
        /// RawDataBytes bytes, all in the machine's byte order. With three info samples of 2 bytes,
        /// the record is 4 + 8 + 8 + 6 = 26 bytes.
        /// </summary>
        private byte[] ToArray<T>(int eventID, long timeStamp, long duration, T[] info = null) where T :struct
		{
			var record = new List<byte>();
            record.AddRange(System.BitConverter.GetBytes(eventID));
            record.AddRange(System.BitConverter.GetBytes(timeStamp));
            record.AddRange(System.BitConverter.GetBytes(duration));
            // Without info the record stops after the duration, at 20 bytes.
            if (info != null)
            {
                byte[] infoBuffer = new byte[info.Length*Meta[eventID].RawDataBytes];
                System.Buffer.BlockCopy(info, 0, infoBuffer, 0, infoBuffer.Length); // first part is of mandatory bytes, the rest of eventdata which can vary in length for each event
                record.AddRange(infoBuffer);
            }

            return record.ToArray();
		}
    }
}
