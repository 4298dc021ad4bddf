/*
 * Base of HDF5 items: native handle, containing file handle and path.
 */
using Branelor.DataTypes;
using System;

namespace Branelor.Hdf5.FileIO
{
    public abstract class Hdf5Object
    {
        internal Int64 Id { get; set; }
        internal Int64 FileId { get; set; }
        internal Hdf5Path Path { get; set; }
    }
}
