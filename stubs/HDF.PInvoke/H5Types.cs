// A small stand-in for HDF.PInvoke, written from this project's calls (Branelor.Hdf5.FileIO).
// It hands all work to Debian's libhdf5 1.10.8 (libhdf5_serial.so.103) and has only the members
// the project calls. This file: property lists, dataspaces and datatypes.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public sealed class H5P
    {
        public const long DEFAULT = 0;

        // Property-list class ids, read from the library's globals (after H5open).
        public static long FILE_ACCESS { get { return Native.Global("H5P_CLS_FILE_ACCESS_ID_g"); } }
        public static long DATASET_CREATE { get { return Native.Global("H5P_CLS_DATASET_CREATE_ID_g"); } }
        public static long LINK_CREATE { get { return Native.Global("H5P_CLS_LINK_CREATE_ID_g"); } }

        [DllImport(Native.Lib, EntryPoint = "H5Pcreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern long create(long cls_id);

        [DllImport(Native.Lib, EntryPoint = "H5Pclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long plist);

        [DllImport(Native.Lib, EntryPoint = "H5Pset_elink_file_cache_size", CallingConvention = CallingConvention.Cdecl)]
        public static extern int set_elink_file_cache_size(long fapl_id, uint efc_size);

        [DllImport(Native.Lib, EntryPoint = "H5Pset_char_encoding", CallingConvention = CallingConvention.Cdecl)]
        public static extern int set_char_encoding(long plist_id, H5T.cset_t encoding);

        [DllImport(Native.Lib, EntryPoint = "H5Pset_chunk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int set_chunk(long plist_id, int ndims, ulong[] dim);

        [DllImport(Native.Lib, EntryPoint = "H5Pget_chunk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_chunk(long plist_id, int max_ndims, [In, Out] ulong[] dims);

        [DllImport(Native.Lib, EntryPoint = "H5Pset_shuffle", CallingConvention = CallingConvention.Cdecl)]
        public static extern int set_shuffle(long plist_id);

        [DllImport(Native.Lib, EntryPoint = "H5Pset_deflate", CallingConvention = CallingConvention.Cdecl)]
        public static extern int set_deflate(long plist_id, uint level);

        [DllImport(Native.Lib, EntryPoint = "H5Pget_layout", CallingConvention = CallingConvention.Cdecl)]
        public static extern H5D.layout_t get_layout(long plist_id);
    }

    public sealed class H5S
    {
        public const ulong UNLIMITED = ulong.MaxValue;

        public enum class_t { NO_CLASS = -1, SCALAR = 0, SIMPLE = 1, NULL = 2 }

        public enum seloper_t { NOOP = -1, SET = 0, OR, AND, XOR, NOTB, NOTA, APPEND, PREPEND, INVALID }

        [DllImport(Native.Lib, EntryPoint = "H5Screate", CallingConvention = CallingConvention.Cdecl)]
        public static extern long create(class_t type);

        /// <summary>maxdims may be null (the maximum is then the current size).</summary>
        [DllImport(Native.Lib, EntryPoint = "H5Screate_simple", CallingConvention = CallingConvention.Cdecl)]
        public static extern long create_simple(int rank, ulong[] dims, ulong[] maxdims);

        [DllImport(Native.Lib, EntryPoint = "H5Sget_simple_extent_ndims", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_simple_extent_ndims(long space_id);

        [DllImport(Native.Lib, EntryPoint = "H5Sget_simple_extent_dims", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_simple_extent_dims(long space_id, [In, Out] ulong[] dims, [In, Out] ulong[] maxdims);

        /// <summary>stride and block may be null (all ones).</summary>
        [DllImport(Native.Lib, EntryPoint = "H5Sselect_hyperslab", CallingConvention = CallingConvention.Cdecl)]
        public static extern int select_hyperslab(long space_id, seloper_t op, ulong[] start, ulong[] stride, ulong[] count, ulong[] block);

        [DllImport(Native.Lib, EntryPoint = "H5Sclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long space_id);
    }

    public sealed class H5T
    {
        public enum class_t { NO_CLASS = -1, INTEGER = 0, FLOAT = 1, TIME = 2, STRING = 3, BITFIELD = 4, OPAQUE = 5, COMPOUND = 6, REFERENCE = 7, ENUM = 8, VLEN = 9, ARRAY = 10, NCLASSES }

        public enum order_t { ERROR = -1, LE = 0, BE = 1, VAX = 2, MIXED = 3, NONE = 4 }

        public enum sign_t { ERROR = -1, NONE = 0, SGN_2 = 1, NSGN = 2 }

        public enum cset_t { ERROR = -1, ASCII = 0, UTF8 = 1 }

        /// <summary>H5T_VARIABLE, (size_t)-1: the size of a variable-length string type.</summary>
        public static readonly IntPtr VARIABLE = new IntPtr(-1);

        // Predefined type ids, read from the library's globals (after H5open).
        public static long NATIVE_INT8 { get { return Native.Global("H5T_NATIVE_INT8_g"); } }
        public static long NATIVE_UINT8 { get { return Native.Global("H5T_NATIVE_UINT8_g"); } }
        public static long NATIVE_INT16 { get { return Native.Global("H5T_NATIVE_INT16_g"); } }
        public static long NATIVE_UINT16 { get { return Native.Global("H5T_NATIVE_UINT16_g"); } }
        public static long NATIVE_INT32 { get { return Native.Global("H5T_NATIVE_INT32_g"); } }
        public static long NATIVE_UINT32 { get { return Native.Global("H5T_NATIVE_UINT32_g"); } }
        public static long NATIVE_INT64 { get { return Native.Global("H5T_NATIVE_INT64_g"); } }
        public static long NATIVE_UINT64 { get { return Native.Global("H5T_NATIVE_UINT64_g"); } }
        public static long NATIVE_FLOAT { get { return Native.Global("H5T_NATIVE_FLOAT_g"); } }
        public static long NATIVE_DOUBLE { get { return Native.Global("H5T_NATIVE_DOUBLE_g"); } }
        public static long C_S1 { get { return Native.Global("H5T_C_S1_g"); } }

        [DllImport(Native.Lib, EntryPoint = "H5Tcreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern long create(class_t type, IntPtr size);

        [DllImport(Native.Lib, EntryPoint = "H5Tcopy", CallingConvention = CallingConvention.Cdecl)]
        public static extern long copy(long type_id);

        [DllImport(Native.Lib, EntryPoint = "H5Tclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long type_id);

        [DllImport(Native.Lib, EntryPoint = "H5Tinsert", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int insert(long dtype_id, string name, IntPtr offset, long field_id);

        [DllImport(Native.Lib, EntryPoint = "H5Tget_class", CallingConvention = CallingConvention.Cdecl)]
        public static extern class_t get_class(long type_id);

        [DllImport(Native.Lib, EntryPoint = "H5Tget_size", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr get_size(long type_id);

        [DllImport(Native.Lib, EntryPoint = "H5Tset_size", CallingConvention = CallingConvention.Cdecl)]
        public static extern int set_size(long type_id, IntPtr size);

        [DllImport(Native.Lib, EntryPoint = "H5Tget_order", CallingConvention = CallingConvention.Cdecl)]
        public static extern order_t get_order(long type_id);

        [DllImport(Native.Lib, EntryPoint = "H5Tget_sign", CallingConvention = CallingConvention.Cdecl)]
        public static extern sign_t get_sign(long type_id);

        [DllImport(Native.Lib, EntryPoint = "H5Tget_nmembers", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_nmembers(long type_id);

        /// <summary>The returned name is allocated by the library; free it with H5.free_memory.</summary>
        [DllImport(Native.Lib, EntryPoint = "H5Tget_member_name", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr get_member_name(long type_id, uint membno);

        [DllImport(Native.Lib, EntryPoint = "H5Tget_member_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern long get_member_type(long type_id, uint membno);

        [DllImport(Native.Lib, EntryPoint = "H5Tis_variable_str", CallingConvention = CallingConvention.Cdecl)]
        public static extern int is_variable_str(long type_id);
    }
}
