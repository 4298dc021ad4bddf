using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Branelor.DataStream;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Reads and writes scalar attributes. A value is stored with the type of its CLR type and read
    /// back boxed as that same CLR type (int, long, string, ...), so callers can unbox it. Strings
    /// are variable-length.
    /// </summary>
    internal static class AttributeHelper
    {
        private static readonly Dictionary<enRawDataType, Type> clrTypes = new Dictionary<enRawDataType, Type>()
        {
            { enRawDataType.Byte, typeof(byte) },
            { enRawDataType.SByte, typeof(sbyte) },
            { enRawDataType.TwoByte, typeof(short) },
            { enRawDataType.UTwoByte, typeof(ushort) },
            { enRawDataType.FourByte, typeof(int) },
            { enRawDataType.UFourByte, typeof(uint) },
            { enRawDataType.EightByte, typeof(long) },
            { enRawDataType.UEightByte, typeof(ulong) },
            { enRawDataType.Single, typeof(float) },
            { enRawDataType.Double, typeof(double) },
            { enRawDataType.Text, typeof(string) },
        };

        /// <summary>
        /// Fills the list with the attributes its parent has in the file. A parent not yet in the
        /// file (a dataset before Initialize) has none.
        /// </summary>
        public static void LoadAttributes(Hdf5Attributes attributes)
        {
            // Missing paths are probed here and by the callers; no error stack is printed for them.
            H5E.set_auto(H5E.DEFAULT, null, IntPtr.Zero);

            Hdf5Object parent = attributes.ParentObject;
            bool isRoot = parent.Id == parent.FileId;
            long objId = isRoot ? parent.Id : H5O.open(parent.FileId, parent.Path.FullPath);
            if (objId <= 0)
            {
                return;
            }

            var names = new List<string>();
            ulong index = 0;
            H5A.iterate(objId, H5.index_t.NAME, H5.iter_order_t.NATIVE, ref index,
                (long location, IntPtr name, ref H5A.info_t info, IntPtr data) =>
                {
                    names.Add(Marshal.PtrToStringAnsi(name));
                    return 0;
                }, IntPtr.Zero);

            foreach (string name in names)
            {
                long attrId = H5A.open(objId, name);
                attributes.Add(new Hdf5Attribute() { Name = name, Value = Read(attrId) });
                H5A.close(attrId);
            }

            if (!isRoot)
            {
                H5O.close(objId);
            }
        }

        public static Hdf5Attribute CreateAttributeAddToList<T>(long objId, Hdf5Attributes attributes, string name, T value)
        {
            if (!Create(objId, name, value))
            {
                return null;
            }

            var attribute = new Hdf5Attribute() { Name = name, Value = value };
            attributes.Add(attribute);
            return attribute;
        }

        /// <summary>
        /// Deleted and made again, so a value of another type replaces the old one too.
        /// </summary>
        public static void UpdateAttribute(long objId, Hdf5Attribute attribute)
        {
            if (H5A.exists(objId, attribute.Name) > 0)
            {
                H5A.delete(objId, attribute.Name);
            }
            Create(objId, attribute.Name, attribute.Value);
        }

        public static void DeleteAttribute(long objId, string name)
        {
            H5A.delete(objId, name);
        }

        private static bool Create(long objId, string name, object value)
        {
            enRawDataType type = clrTypes.First(t => t.Value == value.GetType()).Key;
            long typeId = TypeHelper.GetNativeType(type);
            long spaceId = H5S.create(H5S.class_t.SCALAR);
            long attrId = H5A.create(objId, name, typeId, spaceId);
            H5S.close(spaceId);
            if (attrId <= 0)
            {
                return false;
            }

            Array buffer = Array.CreateInstance(type == enRawDataType.Text ? typeof(IntPtr) : value.GetType(), 1);
            buffer.SetValue(type == enRawDataType.Text ? Marshal.StringToHGlobalAnsi((string)value) : value, 0);
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            H5A.write(attrId, typeId, handle.AddrOfPinnedObject());
            handle.Free();
            if (type == enRawDataType.Text)
            {
                Marshal.FreeHGlobal((IntPtr)buffer.GetValue(0));
            }
            H5A.close(attrId);
            return true;
        }

        private static object Read(long attrId)
        {
            long fileType = H5A.get_type(attrId);
            enRawDataType type = TypeHelper.GetRawDataType(fileType);
            object value;
            if (type == enRawDataType.Text)
            {
                // Read with the stored string type, as a pointer (variable length) or as the
                // characters themselves (fixed length).
                byte[] buffer = new byte[(int)H5T.get_size(fileType)];
                GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                H5A.read(attrId, fileType, handle.AddrOfPinnedObject());
                handle.Free();
                if (H5T.is_variable_str(fileType) > 0)
                {
                    IntPtr text = new IntPtr(BitConverter.ToInt64(buffer, 0));
                    value = Marshal.PtrToStringAnsi(text);
                    H5.free_memory(text);
                }
                else
                {
                    value = Encoding.UTF8.GetString(buffer).TrimEnd('\0');
                }
            }
            else
            {
                Array buffer = Array.CreateInstance(clrTypes[type], 1);
                GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                H5A.read(attrId, TypeHelper.GetNativeType(type), handle.AddrOfPinnedObject());
                handle.Free();
                value = buffer.GetValue(0);
            }
            H5T.close(fileType);
            return value;
        }
    }
}
