/*
 * Serializes access with one shared auto-reset event that starts signaled: Lock blocks until it is
 * free, and Release lets one waiter through.
 */
using System.Threading;

namespace Branelor.Hdf5.FileIO.Helpers
{
    /// <summary>
    /// Process-wide lock for serializing HDF access
    /// </summary>
    public static class AccessLock
    {
        static AutoResetEvent accessLock = new AutoResetEvent(true);

        public static void Lock()
        {
            accessLock.WaitOne();
        }

        public static void Release()
        {
            accessLock.Set();
        }
    }
}
