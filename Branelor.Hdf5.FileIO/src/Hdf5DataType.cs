using System;
using System.Collections.Generic;
using Branelor.DataStream;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Describes a dataset element type. Size is in bytes and is used for every buffer calculation,
    /// so -1 means it is not yet known.
    /// </summary>
    public class Hdf5DataType
    {
        /// <summary>
        /// The native data type.
        /// </summary>
        internal long Id { get; set; } = -1;

        /// <summary>
        /// The data type class i.e. integer, float, etc.
        /// </summary>
        public enRawDataTypeClass Class { get; set; } = enRawDataTypeClass.Undefined;

        /// <summary>
        /// The native data type.
        /// </summary>
        internal long NativeTypeId { get; set; } = -1;

        /// <summary>
        /// If Type is integer or floating point this reflects the type.
        /// </summary>
        public enRawDataType Type { get; set; }

        /// <summary>
        /// The size of the data type.
        /// </summary>
        public int Size { get; set; } = -1;

        /// <summary>
        /// The byte order of the data type.
        /// </summary>
        public Hdf5ByteOrder ByteOrder { get; set; } = Hdf5ByteOrder.None;

        /// <summary>
        /// If type is a compound type, this member holds all sub types.
        /// </summary>
        public List<Hdf5DataType> CompoundTypes { get; set; } = new List<Hdf5DataType>();

        /// <summary>
        /// A name assigned to a compund type member.
        /// </summary>
        public string CompoundMemberName { get; set; } = "";
    }
}
