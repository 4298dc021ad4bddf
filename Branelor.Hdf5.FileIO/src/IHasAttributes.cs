/*
 * Interfaces for objects exposing an attribute collection or a name.
 */
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    public interface IHasAttributes
    {
        Hdf5Attributes Attributes{ get; }
    }

    public interface IHasName
    {
        string Name { get; }
    }
}
