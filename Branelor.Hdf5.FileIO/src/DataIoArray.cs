/*
 * Stores sensor frames as one 3-D HDF5 dataset indexed by frame, column and row, and reads them
 * back as DataBlocks with per-sensor metadata. CreateDataset builds the dataset from the InfoFrame
 * and tags it with an Identifier and integer attributes. Write appends blocks for a time window,
 * and ReadNextChunk walks the dataset chunk by chunk, tracking the running time window inherited
 * from DataIOBase. The Read overloads cut out a sub-region and time window, converting times to
 * frame indices through Meta.Tick.
 */
using System;
using System.Collections.Generic;

using HDF.PInvoke;
using Branelor.DataStream;


namespace Branelor.Hdf5.FileIO
{
	public class DataIOArray : DataIOBase
	{
		public InfoFrame Meta { get; }

		/// <summary>
		/// Chunk shape defaults; the frame count is replaced in CreateDataset, while the column and
		/// row sizes act as upper bounds.
		/// </summary>
		private ulong chunkFrameItems = 1000;
		private ulong chunkColItems = 13;
		private ulong chunkRowItems = 13;

		/// <summary>
		/// Stays -1 when the single-argument constructor is used, and that value is written as the
		/// DataChunkID attribute.
		/// </summary>
		private int dataChunkID = -1;

		public DataIOArray(InfoFrame meta)
		{
			Version = 1;
			this.Meta = meta;
		}

		public DataIOArray(InfoFrame infoFrame, int dataChunkID)
		{
			Version = 1;
			this.Meta = infoFrame;
			this.dataChunkID = dataChunkID;
		}

		internal override void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline)
		{
			// Sizes each chunk to cover a fixed span of 100000 time units; for example, Tick 50
			// gives 2000 frames per chunk.
			chunkFrameItems = (ulong)(100000 / Meta.Tick);

			// The frame extent is ulong.MaxValue, the value HDF5 uses for an unlimited dimension,
			// so frames can keep being appended. Column and row extents are fixed by the frame
			// size.
			ulong[] dims = new ulong[] { ulong.MaxValue, (ulong)Meta.Frame.Width, (ulong)Meta.Frame.Height };
			// The spatial chunk sizes are clamped to the frame size; an 8-wide frame gets 8
			// columns per chunk instead of 13.
			ulong[] chunks = new ulong[] { chunkFrameItems, Math.Min(chunkColItems, (ulong)Meta.Frame.Width), Math.Min(chunkRowItems, (ulong)Meta.Frame.Height) };

			identifier = new Identifier()
			{
				Instance = name,
				InstanceID = Guid.NewGuid(),
				Type = BaseH5IO.TypeSensorEntityData,
				TypeID = BaseH5IO.TypeIDSensorEntityData
			};

			// The dataset is added and initialized before the identifier and attributes are
			// written onto it.
			dataset = group.Datasets.Add(identifier.Instance);

			dataset.Initialize(filterPipeline, Meta.RawDataType, dims, chunks);


			identifier.Write(dataset);

			dataset.Attributes.Add<int>("RegionID", Meta.ID);
			dataset.Attributes.Add<int>("DataChunkID", dataChunkID);
			dataset.Attributes.Add<int>("Version", Version);
		}

		/// <summary>
		/// Converts the block's int dimensions to the ulong form the dataset expects and passes the
		/// from and to time window through unchanged.
		/// </summary>
		internal void Write<T>(long from, long to, DataBlock<T> dataBlock)
		{
			ulong[] dims = new ulong[dataBlock.Dims.Length];
			for (var i = 0; i < dataBlock.Dims.Length; i++)
			{
				dims[i] = (ulong)dataBlock.Dims[i];
			}

			dataset.Write(from, to, new DatasetPacket<T>(dataBlock.Data, dims));
		}

		internal DataBlock<T> ReadNextChunk<T>()
		{
			// A null packet means no chunk remains, and the method then returns null.
			var packet = dataset.ReadNextChunk<T>();
			if (packet != null)
			{
				int[] dims = new int[packet.Dims.Length];
				for (var i = 0; i < packet.Dims.Length; i++)
				{
					dims[i] = (int)packet.Dims[i];
				}

				// Consecutive blocks tile time, each starting where the previous one ended. The
				// first block after SetFilePosToFirstChunk starts at From. Example: 2000 frames at
				// Tick 50 span 100000 units.
				from = to;
				to = from + dims[0] * Meta.Tick;

				// The block's metadata covers the whole frame and carries the full
				// conversion-factor table.
				var meta = new DataBlockMeta()
				{
					From = this.from,
					To = this.to,
					Tick = Meta.Tick,
					Region = new Frame(Meta.Frame),
					ConversionFactor = Meta.SensorConversionFactors,
				};

				return new DataBlock<T>(ref packet.Data, dims, meta);
			}
			return null;
		}

		/// <summary>
		/// Returns null unless the requested window lies inside [From, To] and the region lies
		/// inside Meta.Frame.
		/// </summary>
		internal DataBlock<T> Read<T>(Frame region, long from, long to, ref T[] array)
		{
			if (from >= From && to <= To && Meta.Frame.Containes(region))
			{

				// Converts the start time to a frame offset and makes the region relative to the
				// stored frame. For example, From 0, from 1000 and Tick 50 start at frame 20.
				ulong[] pos = new ulong[3]
				{
					(ulong)((from - From)/Meta.Tick),
					(ulong)(region.Left - Meta.Frame.Left),
					(ulong)(region.Top - Meta.Frame.Top),

				};

				// The frame count is (to - from) / Tick with integer truncation, so a partial tick
				// at the end is dropped.
				ulong[] counts = new ulong[3]
				{
					(ulong)((to - from)/Meta.Tick),
					(ulong)region.Width,
					(ulong)region.Height
				};

				var packet = dataset.ReadRegion<short>(pos, counts);
				if (packet != null)
				{
					int[] dims = new int[packet.Dims.Length];
					for (var i = 0; i < packet.Dims.Length; i++)
					{
						dims[i] = (int)packet.Dims[i];
					}

					// To is recomputed from the frames actually returned, so it can be earlier
					// than the requested end.
					to = from + dims[0] * Meta.Tick;


					var meta = new DataBlockMeta()
					{
						From = from,
						To = to,
						Tick = Meta.Tick,
						Region = new Frame(region),
						ConversionFactor = new long[region.Width, region.Height],
						SensorID = new int[region.Width, region.Height],

					};
					for (var i = 0; i < meta.Region.Width; i++)
					{
						for (var j = 0; j < meta.Region.Height; j++)
						{
							meta.ConversionFactor[i, j] = Meta.GetSensorConversionFactor(region.Left + i, region.Top + j);
							// Example: Left 3, i 0, ReferenceFrame.Height 64, Top 5 and j 1 give
							// 2*64 + 6 = 134.
							meta.SensorID[i, j] = (region.Left + i - 1) * Meta.ReferenceFrame.Height + region.Top + j;
						}
					}

					// copy T data to result array
					if (array.Length != packet.Data.Length) array = new T[packet.Data.Length];
					// The caller's array is reused when its length already matches; otherwise it
					// is replaced, and the caller sees the new array through ref.
					Array.Copy(packet.Data, array, packet.Data.Length);

					return new DataBlock<T>(ref array, dims, meta);
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike the ref overload, this always allocates a new array for the result.
		/// </summary>
		internal DataBlock<T> Read<T>(Frame region, long from, long to)
		{
			if (from >= From && to <= To && Meta.Frame.Containes(region))
			{

				ulong[] pos = new ulong[3]
				{
					(ulong)((from - From)/Meta.Tick),
					(ulong)(region.Left - Meta.Frame.Left),
					(ulong)(region.Top - Meta.Frame.Top),

				};

				ulong[] counts = new ulong[3]
				{
					(ulong)((to - from)/Meta.Tick),
					(ulong)region.Width,
					(ulong)region.Height
				};

				var packet = dataset.ReadRegion<short>(pos, counts);
				if (packet != null)
				{
					int[] dims = new int[packet.Dims.Length];
					for (var i = 0; i < packet.Dims.Length; i++)
					{
						dims[i] = (int)packet.Dims[i];
					}

					to = from + dims[0] * Meta.Tick;


					var meta = new DataBlockMeta()
					{
						From = from,
						To = to,
						Tick = Meta.Tick,
						Region = new Frame(region),
						ConversionFactor = new long[region.Width, region.Height],
						SensorID = new int[region.Width, region.Height],

					};
					for (var i = 0; i < meta.Region.Width; i++)
					{
						for (var j = 0; j < meta.Region.Height; j++)
						{
							meta.ConversionFactor[i, j] = Meta.GetSensorConversionFactor(region.Left + i, region.Top + j);
							meta.SensorID[i, j] = (region.Left + i - 1) * Meta.ReferenceFrame.Height + region.Top + j;
						}
					}

					// copy T data to result array
					T[] data = new T[packet.Data.Length];
					Array.Copy(packet.Data, data, packet.Data.Length);

					return new DataBlock<T>(ref data, dims, meta);
				}
			}
			return null;
		}

		/// <summary>
		/// Reads the region over the dataset's whole stored time range.
		/// </summary>
		internal DataBlock<T> Read<T>(Frame region)
		{
			return Read<T>(region, From, To);
		}

		internal DataBlock<T> Read<T>(Frame region, ref T[] array)
		{
			return Read<T>(region, From, To, ref array);
		}
	}
}
