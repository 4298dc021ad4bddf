/*
 * Holds a block of raw data read from a dataset, with its dimensions.
 */
namespace Branelor.Hdf5.FileIO
{

	public class DatasetPacket<T>
	{
		public DatasetPacket(T[] data, ulong[] dims)
		{
			Data = data;
			Dims = dims;
		}

		public ulong[] Dims;
		public T[] Data;
	}

}
