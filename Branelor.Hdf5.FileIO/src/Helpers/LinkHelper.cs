/*
 * Creates, inspects and reads HDF5 external links through the HDF.PInvoke H5L and H5P bindings.
 * Each method takes the Hdf5Object whose Id gives the location, plus a link name relative to it.
 * CreateExternalLink and GetExternalLinkTarget both call IsExternalLink first: the first to decide
 * whether an existing link may be replaced, the second to reject other link kinds before reading
 * the stored value. Failures surface as Hdf5LinkCreationFailedException or
 * Hdf5LinkAccessException.
 */
using System;
using System.Linq;
using System.Text;
using HDF.PInvoke;
using System.Runtime.InteropServices;

namespace Branelor.Hdf5.FileIO.Helpers
{
    internal static class LinkHelper
    {
        /// <summary>
        /// Creates the external link.
        /// </summary>
        public static void CreateExternalLink(Hdf5Object linkLocation, string linkName, string fileName, string linkTargetPath)
        {
            // A same-named link is replaced only when it is itself external; any other kind makes
            // creation fail.
            if (H5L.exists(linkLocation.Id, linkName) > 0) {
                if (!IsExternalLink(linkLocation, linkName)) {
                    throw new Hdf5LinkCreationFailedException();
                }
                // Link Exists. Delete it.
                H5L.delete(linkLocation.Id, linkName);
            }

            // The link-creation property list is set to UTF-8 for the link name, and it is closed
            // before the result check, so it is released on failure too.
            long lcpl =H5P.create(H5P.LINK_CREATE);
            H5P.set_char_encoding(lcpl, H5T.cset_t.UTF8);
            int result = H5L.create_external(fileName, linkTargetPath, linkLocation.Id, linkName, lcpl);
            H5P.close(lcpl);
            if (result < 0){
                throw new Hdf5LinkCreationFailedException();
            }
        }

        /// <summary>
        /// Determines whether [is external link].
        /// </summary>
        public static bool IsExternalLink(Hdf5Object obj, string linkName)
        {
            /* External Link */
            H5L.info_t linfo= new H5L.info_t();
            H5L.get_info(obj.Id, linkName, ref linfo);

            return (linfo.type == H5L.type_t.EXTERNAL);
        }

        /// <summary>
        /// Gets the external link target.
        /// </summary>
        /// <returns>The external link target.</returns>
        /// <param name="parent">Parent.</param>
        /// <param name="linkName">Link name.</param>
        public static string GetExternalLinkTarget(Hdf5Object parent, string linkName)
        {

            if (!LinkHelper.IsExternalLink(parent, linkName)) {
                throw new Hdf5LinkAccessException(parent.Path.FullPath + linkName + " is not an external link!");
            }

            /* External Link */
            H5L.info_t linfo= new H5L.info_t();
            H5L.get_info(parent.Id, linkName, ref linfo);
            // val_size is the byte length of the stored link value and sizes the buffer.
            int size = (int)linfo.u.val_size;
            Encoding encoding = Encoding.UTF8;
            if (linfo.cset == H5T.cset_t.ASCII) {
                encoding = Encoding.ASCII;
            }

            byte[] pathBuffer = new byte[size];
            // The array is pinned so native code can write into it without the garbage collector
            // moving it, and it is freed after decoding.
            GCHandle gch = GCHandle.Alloc(pathBuffer, GCHandleType.Pinned);
            H5L.get_val(parent.Id, linkName, gch.AddrOfPinnedObject(), (IntPtr)size);
            String path = encoding.GetString(pathBuffer);
            gch.Free();

            // The value holds NUL-separated strings. Empty segments are dropped and the first
            // remaining one is returned, so "\0x\0y" gives "x". If every segment is empty, First
            // throws.
            String[] parts = path.Split(new char[]{(char)0});
            if (parts.Length == 0) {
                return null;
            }
           return (from x in parts where x.Length > 0 select x).First();
        }
    }
}
