/*
 * Exception types for HDF5 access failures. Only the missing-identifier and link-access exceptions
 * take a message; the rest carry the default Exception message.
 */
using System;

namespace Branelor.Hdf5.FileIO
{
    public class Hdf5MissingIdentifierException : Exception
    {
        public Hdf5MissingIdentifierException(string message) : base(message)
        {
        }
    }

    public class Hdf5FileNotFoundException : Exception
    {
    }

    public class Hdf5UnknownException : Exception
    {
    }

    public class Hdf5AttributeAlreadyExistException : Exception
    {
    }

    public class Hdf5LinkCreationFailedException : Exception
    {
    }

    public class Hdf5LinkAccessException : Exception
    {
        public Hdf5LinkAccessException(string message) : base(message)
        {
        }
    }
}
