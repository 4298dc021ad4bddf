/*
 * Creates a dataset object for a file handle, a dataset handle and a full path, and opens it
 * before returning it, so callers get a dataset that is ready to use.
 */
namespace Branelor.Hdf5.FileIO
{
    internal static class DatasetHelper
    {
        public static Hdf5Dataset LoadDataset(long fileId, long datasetId, string fullPath)
        {
            var dataset = new Hdf5Dataset(fileId, datasetId, fullPath);
            dataset.Open();
            return dataset;
        }
    }
}
