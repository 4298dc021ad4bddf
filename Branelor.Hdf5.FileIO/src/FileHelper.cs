/*
 * Flushes the HDF5 file with the given identifier, using global scope so the whole virtual file is
 * written out.
 */
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    public static class FileHelper
    {
        public static void FlushToFile(long _fileId)
        {
            H5F.flush(_fileId, H5F.scope_t.GLOBAL);
        }
    }
}
