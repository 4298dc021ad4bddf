/*
 * Stores time-stamped segments, each holding a fixed number of samples per source channel, as one
 * compound element per segment in a chunked, unlimited HDF5 dataset. CreateDataset derives the
 * element layout from the segment info and sets the sample size that Write uses, so it must run
 * before Write. Reading decodes chunk after chunk into a flat list, taking the sample size from
 * the dataset's own type and the sample count from the segment info.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
	public class DataIOSegment : DataIOBase
	{
		/// <summary>
		/// Byte size of one source sample; it stays 0 until CreateDataset runs, and with 0 ToArray
		/// copies no sample bytes, only the channel IDs.
		/// </summary>
		private int sizeT;
		InfoSegment infoEntity;

        public DataIOSegment(InfoSegment infoSegment)
		{
			Version = 1;
			this.infoEntity = infoSegment;
		}

		internal override void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline)
		{
			// One element per segment, as ToArray lays it out: the time stamp, then per source
			// channel its ID and its samples, of the sample type of the source.
			var source = (InfoBaseAnalog)infoEntity.SourceFrame;
			sizeT = source.RawDataBytes;
			// Samples per channel are (PreInterval + PostInterval) / Tick, truncated. With 1000 +
			// 2000 and a tick of 100 that is 30, so two channels with 2-byte samples give 8 + 2 *
			// (4 + 60) = 136 bytes per element.
			long samples = (infoEntity.PreInterval + infoEntity.PostInterval) / source.Tick;
			var dataType = new List<Tuple<string, enRawDataType>>() { Tuple.Create("TimeStamp", enRawDataType.RawInt64) };
			foreach (int channelID in infoEntity.SourceChannels.Keys)
			{
				dataType.Add(Tuple.Create("ChannelID " + channelID, enRawDataType.RawInt32));
				for (int i = 1; i <= samples; i++)
				{
					dataType.Add(Tuple.Create("Sample " + channelID + "." + i, source.RawDataType));
				}
			}

			// Serves as both the initial size and the chunk size, 100 elements.
			ulong[] chunk = { 100 };
			identifier = new Identifier()
			{
				Instance = name,
				InstanceID = Guid.NewGuid(),
				Type = BaseH5IO.TypeSegmentEntityData,
				TypeID = BaseH5IO.TypeIDSegmentEntityData
			};

			dataset = group.Datasets.Add(identifier.Instance);
			dataset.Initialize(filterPipeline, dataType, chunk, new ulong[] { ulong.MaxValue }, chunk);
			identifier.Write(dataset);
			dataset.Attributes.Add("Version", Version);
		}

        internal void Write<T>(Branelor.DataStream.DataSegment<T> segment) where T : struct
        {
			dataset.WriteToBuffer(ToArray(segment, sizeT), 1);
		}

		/// <summary>
		/// Segments come back in stored order; an empty dataset gives an empty list.
		/// </summary>
		internal List<Branelor.DataStream.DataSegment<T>> Read<T>() where T : struct
		{
			var result = new List<Branelor.DataStream.DataSegment<T>>();
			SetFilePosToFirstChunk();

			while (true)
			{
				List<Branelor.DataStream.DataSegment<T>> events = ReadNextChunk<T>();
				if (events == null)
					break;

				result.AddRange(events);
			}

			return result;
		}

		internal List<Branelor.DataStream.DataSegment<T>> ReadNextChunk<T>() where T : struct
		{
			DatasetPacket<byte> data = dataset.ReadNextChunk();
			if (data == null) return null;

			int size = dataset.DataType.Size;
			byte[] buf = new byte[size];
			int start = 0;
			List<Branelor.DataStream.DataSegment<T>> result = new List<Branelor.DataStream.DataSegment<T>>();
            // Shadows the field and comes from the dataset type, so reading needs no prior
            // CreateDataset.
            int sizeT = GetSegmentDataTypeSize(); // size in byte of T
            // With 30 samples of 2 bytes this is 60 bytes per channel.
            int segmentSize = (int)((infoEntity.PreInterval + infoEntity.PostInterval) / ((InfoBaseAnalog)infoEntity.SourceFrame).Tick) * sizeT; //size in byte of each segment

            for (ulong i = 0; i < data.Dims[0]; i++)
			{
				Buffer.BlockCopy(data.Data, start, buf, 0, size);
				Branelor.DataStream.DataSegment<T> s = ToSegment<T>(buf, segmentSize, sizeT);
				result.Add(s);
				start += size;
			}

			return result;
		}

		/// <summary>
		/// Each channel writes its 4-byte ID and then Length * sizeT bytes of samples; a null or
		/// empty array writes only the ID.
		/// </summary>
		private byte[] ToArray<T>(Branelor.DataStream.DataSegment<T> segment, int sizeT) where T : struct
        {
            var record = new List<byte>();
			record.AddRange(System.BitConverter.GetBytes(segment.TimeStamp));
            
            //by specification, the channelIDs shall be stored segment.Segments dictionary keys in the same order as the order defined in the dataset creation specification in _dataprepoerties

			foreach (int channelID in segment.Segments.Keys)
            {
                record.AddRange(System.BitConverter.GetBytes(channelID));
                if (segment.Segments[channelID] != null)
                {
	                int bytesSegment = segment.Segments[channelID].Length * sizeT;
	                if (bytesSegment > 0)
                    {
                        byte[] byteSegment = new byte[bytesSegment];
                        Buffer.BlockCopy(segment.Segments[channelID], 0, byteSegment, 0, bytesSegment);
                        record.AddRange(byteSegment);
                    }
                }
            }

			return record.ToArray();
		}

		private Branelor.DataStream.DataSegment<T> ToSegment<T>(byte[] record, int segmentSize, int sizeT) where T : struct
		{
            // warning, all the pointers shall be inline with the way of writing the array, otherwise the data will be larger or lower
			int p = 0;
            long ts = System.BitConverter.ToInt64(record, p);
            p += 8;

			Dictionary<int, T[]> segments = new Dictionary<int, T[]>();
            // One ID and one snippet per channel until the end of the element.
            while (p < record.Length)
            {
                // Tracing the 136-byte element: ID at 8, samples 12 to 71, next ID at 72, samples
                // 76 to 135, and p reaches 136. Every channel is read as exactly segmentSize
                // bytes.
                int signalID = System.BitConverter.ToInt32(record, p);
                p += 4;
                T[] data = new T[(segmentSize/ sizeT)];
                Buffer.BlockCopy(record, p, data, 0, segmentSize);
                p += segmentSize;
                // A channel ID repeated in one element makes Add throw ArgumentException.
                segments.Add(signalID, data);
            }
			return new Branelor.DataStream.DataSegment<T>(infoEntity.ID, ts, false, segments);
		}
        /// <summary>
        /// Returns the size of the first compound member whose name contains Sample, which is one
        /// source sample; a type with no such member, as with no channels or zero samples, throws.
        /// </summary>
        private int GetSegmentDataTypeSize()
        {
            for (int i = 0; i < dataset.DataType.CompoundTypes.Count; i++)
            {
                if (dataset.DataType.CompoundTypes[i].CompoundMemberName.Contains("Sample"))
                    return dataset.DataType.CompoundTypes[i].Size;
            }
            throw new ArgumentOutOfRangeException("_datatype", "Unknown type");
        }

    }
}
