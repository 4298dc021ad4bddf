using System;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Holds one dataspace handle with a snapshot of its extent. Rank -1 and Id -1 mean Update has
    /// not run.
    /// </summary>
    public class Hdf5Dataspace
    {
        public Hdf5Dataspace()
        {
            Id = -1;
            Rank = -1;
        }

        internal long Id { get; private set; }

        /// <summary>
        /// Dimensions of the dataspace
        /// </summary>
        public int Rank { get; private set; }

        /// <summary>
        /// Current dimensiona length of the dataspace
        /// </summary>
        public ulong[] Dims { get; private set; }

        /// <summary>
        /// Maximum dimension length of the dataspace.
        /// </summary>
        public ulong[] MaxDims { get; private set; }

        /// <summary>
        /// Provides the number of total items contained in the file dataspace.
        /// </summary>
        public ulong Items
        {
            get
            {
                if (Dims.Length == 1)
                    return Dims[0];
                else if (Dims.Length == 2)
                    return Dims[0] * Dims[1];
                else if (Dims.Length == 3)
                    return Dims[0] * Dims[1] * Dims[2];
                else
                    throw new Exception();
            }
        }

        /// <summary>
        /// Each call takes a new dataspace handle, so the earlier one must be closed first or it
        /// stays open.
        /// </summary>
        internal void Update(long datasetId)
        {
            Id = H5D.get_space(datasetId);
            Rank = H5S.get_simple_extent_ndims(Id);
            Dims = new ulong[Rank];
            MaxDims = new ulong[Rank];
            H5S.get_simple_extent_dims(Id, Dims, MaxDims);
        }

        internal void Close()
        {
            H5S.close(Id);
        }
    }
}
