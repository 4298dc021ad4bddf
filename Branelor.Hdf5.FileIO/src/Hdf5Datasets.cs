/*
 * Holds one parent's datasets and adds new ones located under the parent's path.
 */
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    public class Hdf5Datasets : NamedItemList<Hdf5Dataset>
    {
        internal Hdf5Object ParentObject { get; private set; }

        internal Hdf5Datasets(Hdf5Object _parentObject)
        {
            ParentObject = _parentObject;
        }

        public Hdf5Dataset Add(string name)
        {
            // The new dataset has no handle yet; Initialize or Open creates or opens it.
            var dataset = new Hdf5Dataset(ParentObject.FileId, PathHelper.Append(ParentObject.Path, name).FullPath);
            Add(dataset);
            return dataset;
        }
    }
}
