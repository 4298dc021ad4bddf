/*
 * Interfaces for objects exposing dataset or group collections.
 */
namespace Branelor.Hdf5.FileIO
{
    public interface IHasDatasets
    {
        Hdf5Datasets Datasets{ get; }

    }

    public interface IHasGroups
    {
        Hdf5Groups Groups{ get; }

    }
}
