using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using HDF.PInvoke;


namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// A group keeps its own lists of child groups, datasets and attributes. The attributes load on
    /// construction, while the children load only through LoadChildObjects.
    /// </summary>
    public class Hdf5Group : Hdf5Object, IHasGroups, IHasAttributes, IHasDatasets, IHasName
    {
        internal Hdf5Group(long _fileId, long _groupId, string _path)
        {
            FileId = _fileId;
            Id = _groupId;

            // Initially creating name and path from absolute path
            // FullPath of path changes when add this object to groups
            Path = new Hdf5Path(_path);
            Name = Path.Name;
            Groups = new Hdf5Groups(this);
            Datasets = new Hdf5Datasets(this);
            Attributes = new Hdf5Attributes(this);
            AttributeHelper.LoadAttributes(Attributes);
        }

        /// <summary>
        /// Name of the group.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Child groups contained in this group.
        /// </summary>
        public Hdf5Groups Groups { get; set; }

        /// <summary>
        /// Child datasets contained in this group.
        /// </summary>
        public Hdf5Datasets Datasets { get; set; }

        /// <summary>
        /// Attributes contained in this group.
        /// </summary>
        public Hdf5Attributes Attributes { get; private set; }

        /// <summary>
        /// Fills Groups and Datasets from the file, so a group's child lists stay empty until this
        /// runs.
        /// </summary>
        internal void LoadChildObjects()
        {
            GroupHelper.PopulateChildrenObjects(FileId, this);
        }

    }
}
