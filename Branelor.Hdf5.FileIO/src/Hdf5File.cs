/*
 * Opens an existing HDF5 file read-write and loads its attributes, child groups and datasets into
 * object lists rooted at path ".". Create truncates or makes a file, closes the raw handle and
 * reopens it through the constructor before writing an identifier. A file carries an identifier
 * when four ID.* attributes are present, and that identifier is then read into BranelorID. Close
 * shuts every datatype, attribute, dataset and group handle still open in the file, then the file
 * handles themselves, and zeroes Id so Dispose does nothing afterwards.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using HDF.PInvoke;

using Branelor.Hdf5.FileIO;

namespace Branelor.Hdf5.FileIO
{
    public class Hdf5File : Hdf5Object, IDisposable, IHasGroups, IHasDatasets, IHasAttributes
    {
        /// <summary>
        /// Opens the file only to test for the identifier attributes and closes it again; a missing
        /// file throws from the constructor.
        /// </summary>
        public static bool HasBranelorIdentifier(string fileName)
        {
            Hdf5File testFile = new Hdf5File(fileName);
            bool testResult = testFile.HasBranelorIdentifier();
            testFile.Close();
            return testResult;
        }

        public Identifier BranelorID { get; internal set; }

        public Hdf5Attributes Attributes { get; private set; }

        public Hdf5Groups Groups { get; internal set; }

        public Hdf5Datasets Datasets { get; internal set; }

        public string FileName { get; private set; }

        /// <summary>
        /// All four ID attributes must exist; if any one is absent the result is false.
        /// </summary>
        public bool HasBranelorIdentifier()
        {
            if (Attributes.Exists("ID.Type") &&
               Attributes.Exists("ID.TypeID") &&
               Attributes.Exists("ID.Instance") &&
               Attributes.Exists("ID.InstanceID"))
            {
                return true;
            }

            return false;
        }

        public static Hdf5File Create(string filename, Identifier fileID)
        {
            // ACC_TRUNC replaces any existing file of that name with an empty one.
            long fid = H5F.create(filename, H5F.ACC_TRUNC);
            if (fid > 0)
            {
                // The raw handle is closed so the constructor can reopen the file and build its
                // object lists before the identifier is written.
                H5F.close(fid);
                Hdf5File hdfFile = new Hdf5File(filename);
                fileID.Write(hdfFile);
                return hdfFile;
            }

            throw new Exception("Error creating file " + filename);
        }

        public Hdf5File(string filename)
        {
            // Only existing files are opened; Create makes new ones.
            if (File.Exists(filename) == false)
            {
                throw new Hdf5FileNotFoundException();
            }

            BranelorID = new Identifier();
            long properties = H5P.create(H5P.FILE_ACCESS);
            // Keeps up to two files opened through external links cached; Close clears this cache.
            H5P.set_elink_file_cache_size(properties, 2);
            Id = H5F.open(filename, H5F.ACC_RDWR, properties);
            H5P.close(properties);

            if (Id > 0)
            {
                FileId = Id;
                // Children build their paths by appending to this root path.
                Path = new Hdf5Path(".");
                Groups = new Hdf5Groups(this);
                Datasets = new Hdf5Datasets(this);
                Attributes = new Hdf5Attributes(this);
                // Loaded before the identifier check below, which reads these attributes.
                AttributeHelper.LoadAttributes(Attributes);
                GroupHelper.PopulateChildrenObjects(Id, this);

                if (HasBranelorIdentifier())
                {
                    BranelorID.Read(this);
                }

                FileName = filename;
                return;
            }

            throw new Hdf5UnknownException();
        }

        public void Close()
        {

            // A count above one means objects other than the file handle itself are still open in
            // this file.
            if ((int)H5F.get_obj_count(Id, H5F.OBJ_ALL) > 1)
            {
                // Open handles are closed by kind: datatypes, attributes, datasets, then groups;
                // each block pins an array for H5F.get_obj_ids to fill.
                var typeObjectCount = H5F.get_obj_count(Id, H5F.OBJ_DATATYPE);
                if ((int)typeObjectCount > 0)
                {
                    long[] objIds = new long[(int)typeObjectCount];
                    GCHandle pinned = GCHandle.Alloc(objIds, GCHandleType.Pinned);
                    H5F.get_obj_ids(Id, H5F.OBJ_DATATYPE, typeObjectCount, pinned.AddrOfPinnedObject());
                    pinned.Free();

                    foreach (long item in objIds)
                    {
                        H5T.close(item);
                    }
                }

                var attrObjectCount = H5F.get_obj_count(Id, H5F.OBJ_ATTR);
                if ((int)attrObjectCount > 0)
                {
                    long[] objIds = new long[(int)attrObjectCount];
                    GCHandle pinned = GCHandle.Alloc(objIds, GCHandleType.Pinned);
                    H5F.get_obj_ids(Id, H5F.OBJ_ATTR, attrObjectCount, pinned.AddrOfPinnedObject());
                    pinned.Free();

                    foreach (long item in objIds)
                    {
                        H5A.close(item);
                    }
                }

                var datasetsObjectCount = H5F.get_obj_count(Id, H5F.OBJ_DATASET);

                if ((int)datasetsObjectCount > 0)
                {
                    long[] objIds = new long[(int)datasetsObjectCount];
                    GCHandle pinned = GCHandle.Alloc(objIds, GCHandleType.Pinned);
                    H5F.get_obj_ids(Id, H5F.OBJ_DATASET, datasetsObjectCount, pinned.AddrOfPinnedObject());
                    pinned.Free();

                    foreach (long item in objIds)
                    {
                        H5D.close(item);
                    }
                }

                var groupsObjectCount = H5F.get_obj_count(Id, H5F.OBJ_GROUP);

                if ((int)groupsObjectCount > 0)
                {
                    long[] objIds = new long[(int)groupsObjectCount];
                    GCHandle pinned = GCHandle.Alloc(objIds, GCHandleType.Pinned);
                    H5F.get_obj_ids(Id, H5F.OBJ_GROUP, groupsObjectCount, pinned.AddrOfPinnedObject());
                    pinned.Free();

                    foreach (long item in objIds)
                    {
                        H5G.close(item);
                    }
                }
            }

            var filesObjectCount = H5F.get_obj_count(Id, H5F.OBJ_FILE);

            // Clearing the external link cache can release files it held open, so the file count
            // is taken again afterwards.
            H5F.clear_elink_file_cache(Id);
            filesObjectCount = H5F.get_obj_count(Id, H5F.OBJ_FILE);

            if ((int)filesObjectCount > 0)
            {
                long[] objIds = new long[(int)filesObjectCount];
                GCHandle pinned = GCHandle.Alloc(objIds, GCHandleType.Pinned);
                H5F.get_obj_ids(Id, H5F.OBJ_FILE, filesObjectCount, pinned.AddrOfPinnedObject());
                pinned.Free();

                foreach (long item in objIds)
                {
                    // The list includes this file's own handle, so this closes Id as well.
                    H5F.close(item);
                }
            }

            H5F.get_obj_count(Id, H5F.OBJ_ALL);

            // Zero marks the object closed; Dispose checks for it.
            Id = 0;
        }

        public void Dispose()
        {
            // Skips Close when already closed, so Dispose may be called after Close.
            if (Id != 0)
                Close();
        }
    }
}
