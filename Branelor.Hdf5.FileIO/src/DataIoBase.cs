/*
 * Base class for objects that wrap one HDF5 dataset. It exposes the dataset's time bounds, size
 * and element count, and keeps the running from and to window used by chunked reads. SetDataset or
 * a subclass's CreateDataset must attach the dataset first; until then every property access
 * throws NullReferenceException.
 */
using System;
using System.Collections.Generic;

using HDF.PInvoke;
using Branelor.DataStream;


namespace Branelor.Hdf5.FileIO
{
	public abstract class DataIOBase
	{
		public int Version { get; protected set; }
		/// <summary>
		/// Reads and writes go straight to the dataset's stored bounds, not to the protected from
		/// and to fields.
		/// </summary>
		public long From
		{
			get
			{
				if(dataset != null)
				{
					return dataset.From;
				}
				throw new NullReferenceException();
			}
			set
			{
				if(dataset != null)
				{
					dataset.From = value;
				}
				else
				{
					throw new NullReferenceException();
				}
			}
		}

		public long To
		{
			get
			{
				if(dataset != null)
				{
					return dataset.To;
				}
				throw new NullReferenceException();
			}
			set
			{
				if(dataset != null)
				{
					dataset.To = value;
				}
				else
				{
					throw new NullReferenceException();
				}
			}
		}

		/// <summary>
		/// Byte size is the element count times the element type's size; for example, 338000
		/// elements of a 2-byte type give 676000.
		/// </summary>
		public long Size
		{
			get
			{
				if(dataset != null)
				{
					return (long)(dataset.FileSpace.Items) * dataset.DataType.Size;
				}
				throw new NullReferenceException();
			}
		}

		public long Items
		{
			get
			{
				if(dataset != null)
				{
					return (long)(dataset.FileSpace.Items);
				}
				throw new NullReferenceException();
			}
		}

		protected Hdf5Dataset dataset;
		protected Identifier identifier;
		/// <summary>
		/// The time window of the last block handed out by chunked reading; rewinding to the first
		/// chunk sets to to From. These are separate from the From and To properties.
		/// </summary>
		protected long from;
		protected long to;

		public DataIOBase()
		{
			Version = 1;
		}

		internal void SetDataset(Hdf5Dataset dataset)
		{
			this.dataset = dataset;
		}

		internal void Close()
		{
			dataset.Close();
		}

		/// <summary>
		/// Rewinds both the dataset's read position and the time cursor, so the next ReadNextChunk
		/// block starts at From.
		/// </summary>
		internal void SetFilePosToFirstChunk()
		{
			dataset.SetPosToFirstChunk();
			to = From;
		}

		internal abstract void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline);


	}
}
