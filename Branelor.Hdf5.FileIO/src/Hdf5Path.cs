using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Splits an HDF5 object path into its last segment (Name) and everything before it
    /// (ParentPath), e.g. "/a/b/c" gives Name "c" and ParentPath "/a/b".
    /// </summary>
    public class Hdf5Path
    {
        public Hdf5Path(string _fullPath)
        {
            this.FullPath = _fullPath;
            string[] arr = _fullPath.Split("/".ToCharArray());
            if (arr.Length > 0) {
                this.Name = arr[arr.Length - 1];
            }
            // A path ending in "." stands for the root, so both paths collapse to "/".
            if (this.Name == ".") {
                this.FullPath = "/";
                this.ParentPath = "/";
                return;
            }
            // A path without any slash has no parent segment and is treated as a child of the
            // root.
            if (arr.Length == 1) {
                this.ParentPath = "/";
                return;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < arr.Length - 1; i++) {
                sb.Append(arr[i]);
                sb.Append("/");
            }
            // Keeps the lone "/" for root children: "/x" yields "/" after the loop, while "/a/b"
            // yields "/a/" and is trimmed to "/a", and "a/b" yields "a/" and is trimmed to "a".
            if (sb.Length > 1) {
                sb.Remove(sb.Length - 1, 1);
            }
            this.ParentPath = sb.ToString();
        }
        public string FullPath { get; private set; }
        public string ParentPath { get; private set; }
        public string Name { get; private set; }
    }
}
