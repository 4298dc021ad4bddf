// A small stand-in for HDF.PInvoke, written from this project's calls (Branelor.Hdf5.FileIO).
// It hands all work to Debian's libhdf5 1.10.8 (libhdf5_serial.so.103) and has only the members
// the project calls. This file: attributes, datasets, files, groups, links and objects.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public sealed class H5A
    {
        /// <summary>H5A_info_t, 24 bytes: corder_valid@0, corder@4, cset@8, data_size@16.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct info_t
        {
            [MarshalAs(UnmanagedType.U1)]
            public bool corder_valid;
            public uint corder;
            public H5T.cset_t cset;
            public ulong data_size;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int operator_t(long location_id, IntPtr attr_name, ref info_t ainfo, IntPtr op_data);

        [DllImport(Native.Lib, EntryPoint = "H5Acreate2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern long create(long loc_id, string attr_name, long type_id, long space_id, long acpl_id = H5P.DEFAULT, long aapl_id = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Aopen", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern long open(long obj_id, string attr_name, long aapl_id = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Aclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long attr_id);

        [DllImport(Native.Lib, EntryPoint = "H5Aread", CallingConvention = CallingConvention.Cdecl)]
        public static extern int read(long attr_id, long type_id, IntPtr buf);

        [DllImport(Native.Lib, EntryPoint = "H5Awrite", CallingConvention = CallingConvention.Cdecl)]
        public static extern int write(long attr_id, long type_id, IntPtr buf);

        [DllImport(Native.Lib, EntryPoint = "H5Adelete", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int delete(long loc_id, string name);

        [DllImport(Native.Lib, EntryPoint = "H5Aexists", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int exists(long obj_id, string attr_name);

        [DllImport(Native.Lib, EntryPoint = "H5Aget_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern long get_type(long attr_id);

        [DllImport(Native.Lib, EntryPoint = "H5Aiterate2", CallingConvention = CallingConvention.Cdecl)]
        public static extern int iterate(long obj_id, H5.index_t idx_type, H5.iter_order_t order, ref ulong n, operator_t op, IntPtr op_data);
    }

    public sealed class H5D
    {
        public enum layout_t { LAYOUT_ERROR = -1, COMPACT = 0, CONTIGUOUS = 1, CHUNKED = 2, VIRTUAL = 3, NLAYOUTS = 4 }

        [DllImport(Native.Lib, EntryPoint = "H5Dcreate2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern long create(long loc_id, string name, long type_id, long space_id, long lcpl_id = H5P.DEFAULT, long dcpl_id = H5P.DEFAULT, long dapl_id = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Dopen2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern long open(long file_id, string name, long dapl_id = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Dclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long dset_id);

        [DllImport(Native.Lib, EntryPoint = "H5Dget_space", CallingConvention = CallingConvention.Cdecl)]
        public static extern long get_space(long dset_id);

        [DllImport(Native.Lib, EntryPoint = "H5Dget_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern long get_type(long dset_id);

        [DllImport(Native.Lib, EntryPoint = "H5Dget_create_plist", CallingConvention = CallingConvention.Cdecl)]
        public static extern long get_create_plist(long dset_id);

        [DllImport(Native.Lib, EntryPoint = "H5Dread", CallingConvention = CallingConvention.Cdecl)]
        public static extern int read(long dset_id, long mem_type_id, long mem_space_id, long file_space_id, long plist_id, IntPtr buf);

        [DllImport(Native.Lib, EntryPoint = "H5Dwrite", CallingConvention = CallingConvention.Cdecl)]
        public static extern int write(long dset_id, long mem_type_id, long mem_space_id, long file_space_id, long plist_id, IntPtr buf);

        [DllImport(Native.Lib, EntryPoint = "H5Dset_extent", CallingConvention = CallingConvention.Cdecl)]
        public static extern int set_extent(long dset_id, ulong[] size);
    }

    public sealed class H5F
    {
        /// <summary>
        /// HDF.PInvoke also defines ACC_RDONLY (0) and other access flags such as ACC_EXCL, which
        /// this stub lacks; because HDF5's read-only flag is 0, passing 0 as the flags to open
        /// gives a read-only file.
        /// </summary>
        public const uint ACC_RDWR = 0x0001u;
        public const uint ACC_TRUNC = 0x0002u;

        public const uint OBJ_FILE = 0x0001u;
        public const uint OBJ_DATASET = 0x0002u;
        public const uint OBJ_GROUP = 0x0004u;
        public const uint OBJ_DATATYPE = 0x0008u;
        public const uint OBJ_ATTR = 0x0010u;
        public const uint OBJ_ALL = OBJ_FILE | OBJ_DATASET | OBJ_GROUP | OBJ_DATATYPE | OBJ_ATTR;

        public enum scope_t { LOCAL = 0, GLOBAL = 1 }

        [DllImport(Native.Lib, EntryPoint = "H5Fcreate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern long create(string filename, uint flags, long create_plist = H5P.DEFAULT, long access_plist = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Fopen", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern long open(string filename, uint flags, long plist = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Fclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long file_id);

        [DllImport(Native.Lib, EntryPoint = "H5Fflush", CallingConvention = CallingConvention.Cdecl)]
        public static extern int flush(long object_id, scope_t scope);

        /// <summary>Returns an ssize_t.</summary>
        [DllImport(Native.Lib, EntryPoint = "H5Fget_obj_count", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr get_obj_count(long file_id, uint types);

        /// <summary>obj_id_list points to max_objs hid_t (long) slots.</summary>
        [DllImport(Native.Lib, EntryPoint = "H5Fget_obj_ids", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr get_obj_ids(long file_id, uint types, IntPtr max_objs, IntPtr obj_id_list);

        [DllImport(Native.Lib, EntryPoint = "H5Fclear_elink_file_cache", CallingConvention = CallingConvention.Cdecl)]
        public static extern int clear_elink_file_cache(long file_id);
    }

    public sealed class H5G
    {
        [DllImport(Native.Lib, EntryPoint = "H5Gcreate2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern long create(long loc_id, string name, long lcpl_id = H5P.DEFAULT, long gcpl_id = H5P.DEFAULT, long gapl_id = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Gopen2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern long open(long loc_id, string name, long gapl_id = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Gclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long group_id);
    }

    public sealed class H5L
    {
        public enum type_t { ERROR = -1, HARD = 0, SOFT = 1, EXTERNAL = 64, MAX = 255 }

        /// <summary>The union in H5L_info_t: an object address for hard links, the value size otherwise.</summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct u_t
        {
            [FieldOffset(0)]
            public ulong address;
            [FieldOffset(0)]
            public IntPtr val_size;
        }

        /// <summary>H5L_info_t, 32 bytes: type@0, corder_valid@4, corder@8, cset@16, u@24.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct info_t
        {
            public type_t type;
            [MarshalAs(UnmanagedType.U1)]
            public bool corder_valid;
            public long corder;
            public H5T.cset_t cset;
            public u_t u;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int iterate_t(long group, IntPtr name, ref info_t info, IntPtr op_data);

        [DllImport(Native.Lib, EntryPoint = "H5Literate", CallingConvention = CallingConvention.Cdecl)]
        public static extern int iterate(long grp_id, H5.index_t idx_type, H5.iter_order_t order, ref ulong idx, iterate_t op, IntPtr op_data);

        [DllImport(Native.Lib, EntryPoint = "H5Lexists", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int exists(long loc_id, string name, long lapl_id = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Ldelete", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int delete(long loc_id, string name, long lapl_id = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Lcreate_external", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int create_external(string file_name, string obj_name, long link_loc_id, string link_name, long lcpl_id = H5P.DEFAULT, long lapl_id = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Lget_info", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int get_info(long loc_id, string name, ref info_t linfo, long lapl_id = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Lget_val", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int get_val(long loc_id, string name, IntPtr buf, IntPtr size, long lapl_id = H5P.DEFAULT);
    }

    public sealed class H5O
    {
        public enum type_t { UNKNOWN = -1, GROUP = 0, DATASET = 1, NAMED_DATATYPE = 2, NTYPES = 3 }

        [StructLayout(LayoutKind.Sequential)]
        public struct space_t
        {
            public ulong total;
            public ulong meta;
            public ulong mesg;
            public ulong free;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct mesg_t
        {
            public ulong present;
            public ulong shared;
        }

        /// <summary>H5O_hdr_info_t, 64 bytes.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct hdr_info_t
        {
            public uint version;
            public uint nmesgs;
            public uint nchunks;
            public uint flags;
            public space_t space;
            public mesg_t mesg;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct meta_size_t
        {
            public H5.ih_info_t obj;
            public H5.ih_info_t attr;
        }

        /// <summary>
        /// H5O_info_t, 160 bytes: type@16, num_attrs@56, hdr@64, meta_size@128. The native call writes
        /// all of it, so the whole struct is laid out even though only type is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct info_t
        {
            public ulong fileno;
            public ulong addr;
            public type_t type;
            public uint rc;
            public long atime;
            public long mtime;
            public long ctime;
            public long btime;
            public ulong num_attrs;
            public hdr_info_t hdr;
            public meta_size_t meta_size;
        }

        [DllImport(Native.Lib, EntryPoint = "H5Oopen", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern long open(long loc_id, string name, long lapl_id = H5P.DEFAULT);

        [DllImport(Native.Lib, EntryPoint = "H5Oclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long object_id);

        [DllImport(Native.Lib, EntryPoint = "H5Oget_info_by_name", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int get_info_by_name(long loc_id, string name, ref info_t oinfo, long lapl_id = H5P.DEFAULT);
    }
}
