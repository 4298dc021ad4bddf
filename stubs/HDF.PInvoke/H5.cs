// A small stand-in for HDF.PInvoke, written from this project's calls (Branelor.Hdf5.FileIO).
// It hands all work to Debian's libhdf5 1.10.8 (libhdf5_serial.so.103) and has only the members
// the project calls. This file: the library-wide members (H5, H5E) and the reader of the
// library's global ids.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    /// <summary>
    /// Library name and the reader of the global type and property-list class ids
    /// (H5T_NATIVE_*_g, H5P_CLS_*_ID_g), which are variables in the library, not functions.
    /// </summary>
    internal static class Native
    {
        internal const string Lib = "libhdf5_serial.so.103";

        private const int RTLD_NOW = 2;
        private static IntPtr handle = IntPtr.Zero;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string file, int mode);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string name);

        /// <summary>
        /// Reads the hid_t held by the named global. H5open runs first, since the ids are only set
        /// once the library is initialised.
        /// </summary>
        internal static long Global(string name)
        {
            if (H5.open() < 0)
                throw new InvalidOperationException("H5open failed");
            if (handle == IntPtr.Zero)
            {
                handle = dlopen(Lib, RTLD_NOW);
                if (handle == IntPtr.Zero)
                    throw new DllNotFoundException(Lib);
            }
            IntPtr address = dlsym(handle, name);
            if (address == IntPtr.Zero)
                throw new EntryPointNotFoundException(name);
            return Marshal.ReadInt64(address);
        }
    }

    public sealed class H5
    {
        public enum index_t { UNKNOWN = -1, NAME = 0, CRT_ORDER = 1, N = 2 }

        public enum iter_order_t { UNKNOWN = -1, INC = 0, DEC = 1, NATIVE = 2, N = 3 }

        /// <summary>H5_ih_info_t: index and heap sizes, part of H5O.info_t.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ih_info_t
        {
            public ulong index_size;
            public ulong heap_size;
        }

        [DllImport(Native.Lib, EntryPoint = "H5open", CallingConvention = CallingConvention.Cdecl)]
        public static extern int open();

        [DllImport(Native.Lib, EntryPoint = "H5free_memory", CallingConvention = CallingConvention.Cdecl)]
        public static extern int free_memory(IntPtr mem);
    }

    public sealed class H5E
    {
        public const long DEFAULT = 0;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int auto_t(long estack, IntPtr client_data);

        /// <summary>Passing null for func stops the automatic printing of the error stack.</summary>
        [DllImport(Native.Lib, EntryPoint = "H5Eset_auto2", CallingConvention = CallingConvention.Cdecl)]
        public static extern int set_auto(long estack_id, auto_t func, IntPtr client_data);
    }
}
