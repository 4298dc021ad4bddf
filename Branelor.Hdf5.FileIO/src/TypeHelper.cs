using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Branelor.DataStream;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Maps enRawDataType to HDF5 types. The string types (Char, RawChar, String, Text, hString)
    /// are variable-length C strings, held in a record as an 8-byte char pointer. Compound types
    /// are packed: each member starts where the one before it ends, as the byte records of this
    /// library are laid out.
    /// </summary>
    internal static class TypeHelper
    {
        private static long stringType = -1;

        /// <summary>
        /// The type of one element. The ids are shared and must not be closed by the caller.
        /// </summary>
        public static long GetNativeType(enRawDataType type)
        {
            switch (type)
            {
                case enRawDataType.Byte: return H5T.NATIVE_UINT8;
                case enRawDataType.SByte: return H5T.NATIVE_INT8;
                case enRawDataType.Int16:
                case enRawDataType.TwoByte: return H5T.NATIVE_INT16;
                case enRawDataType.UTwoByte: return H5T.NATIVE_UINT16;
                case enRawDataType.Int:
                case enRawDataType.Int32:
                case enRawDataType.RawInt32:
                case enRawDataType.FourByte:
                case enRawDataType.hInteger: return H5T.NATIVE_INT32;
                case enRawDataType.UFourByte: return H5T.NATIVE_UINT32;
                case enRawDataType.Int64:
                case enRawDataType.RawInt64:
                case enRawDataType.Long:
                case enRawDataType.EightByte: return H5T.NATIVE_INT64;
                case enRawDataType.UEightByte: return H5T.NATIVE_UINT64;
                case enRawDataType.Single: return H5T.NATIVE_FLOAT;
                case enRawDataType.Double: return H5T.NATIVE_DOUBLE;
                default:
                    if (stringType < 0)
                    {
                        stringType = H5T.copy(H5T.C_S1);
                        H5T.set_size(stringType, H5T.VARIABLE);
                    }
                    return stringType;
            }
        }

        /// <summary>
        /// The element type of a stored atomic type: integers by size and sign, floats by size,
        /// anything else as Text.
        /// </summary>
        public static enRawDataType GetRawDataType(long typeId)
        {
            int size = (int)H5T.get_size(typeId);
            switch (H5T.get_class(typeId))
            {
                case H5T.class_t.INTEGER:
                    int k = size == 1 ? 0 : size == 2 ? 1 : size == 4 ? 2 : 3;
                    return H5T.get_sign(typeId) == H5T.sign_t.NONE
                        ? new[] { enRawDataType.Byte, enRawDataType.UTwoByte, enRawDataType.UFourByte, enRawDataType.UEightByte }[k]
                        : new[] { enRawDataType.SByte, enRawDataType.TwoByte, enRawDataType.FourByte, enRawDataType.EightByte }[k];
                case H5T.class_t.FLOAT:
                    return size == 4 ? enRawDataType.Single : enRawDataType.Double;
                default:
                    return enRawDataType.Text;
            }
        }

        /// <summary>
        /// A packed compound type with one member per entry, in list order.
        /// </summary>
        public static long CreateMemoryType(List<Tuple<string, enRawDataType>> dataTypes)
        {
            long size = 0;
            foreach (var member in dataTypes)
            {
                size += (long)H5T.get_size(GetNativeType(member.Item2));
            }

            long typeId = H5T.create(H5T.class_t.COMPOUND, new IntPtr(size));
            long offset = 0;
            foreach (var member in dataTypes)
            {
                long memberType = GetNativeType(member.Item2);
                H5T.insert(typeId, member.Item1, new IntPtr(offset), memberType);
                offset += (long)H5T.get_size(memberType);
            }
            return typeId;
        }

        /// <summary>
        /// The element type of the dataset as stored. Its id is the memory type of every read and
        /// write of the dataset, so it stays open. A native type would pad compounds and no longer
        /// match the packed records.
        /// </summary>
        public static Hdf5DataType GetDataTypeFromDataset(long datasetId)
        {
            long typeId = H5D.get_type(datasetId);
            Hdf5DataType dataType = Describe(typeId);
            dataType.Id = typeId;
            return dataType;
        }

        private static Hdf5DataType Describe(long typeId)
        {
            var dataType = new Hdf5DataType() { Size = (int)H5T.get_size(typeId) };
            H5T.class_t typeClass = H5T.get_class(typeId);
            dataType.Class = typeClass == H5T.class_t.INTEGER ? enRawDataTypeClass.Integer
                : typeClass == H5T.class_t.FLOAT ? enRawDataTypeClass.Float
                : typeClass == H5T.class_t.STRING ? enRawDataTypeClass.String
                : typeClass == H5T.class_t.COMPOUND ? enRawDataTypeClass.Compound : enRawDataTypeClass.Undefined;
            H5T.order_t order = H5T.get_order(typeId);
            dataType.ByteOrder = order == H5T.order_t.LE ? Hdf5ByteOrder.LittleEndian
                : order == H5T.order_t.BE ? Hdf5ByteOrder.BigEndian : Hdf5ByteOrder.None;

            if (typeClass != H5T.class_t.COMPOUND)
            {
                dataType.Type = GetRawDataType(typeId);
                return dataType;
            }

            for (uint i = 0; i < (uint)H5T.get_nmembers(typeId); i++)
            {
                long memberType = H5T.get_member_type(typeId, i);
                Hdf5DataType member = Describe(memberType);
                H5T.close(memberType);
                IntPtr name = H5T.get_member_name(typeId, i);
                member.CompoundMemberName = Marshal.PtrToStringAnsi(name);
                H5.free_memory(name);
                dataType.CompoundTypes.Add(member);
            }
            return dataType;
        }
    }
}
