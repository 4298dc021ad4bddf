/*
 * Keeps an in-memory list of named attributes for one HDF5 object and mirrors each add, update and
 * delete onto the file through AttributeHelper. Each operation first compares the parent's handle
 * with its file handle. If they match, the file root is addressed directly. Otherwise the object
 * is reopened by its full path with H5O.open and closed again after the helper call.
 */
using Branelor.Hdf5.FileIO.Helpers;
using System;
using static HDF.PInvoke.H5A;

namespace Branelor.Hdf5.FileIO
{
    public class Hdf5Attribute : Hdf5Object, IHasName
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class Hdf5Attributes : NamedItemList<Hdf5Attribute>
    {
        internal Hdf5Object ParentObject { get; private set; }

        /// <summary>
        /// Bound to one parent at construction; that parent's Id, FileId and Path decide where each
        /// change is written.
        /// </summary>
        internal Hdf5Attributes(Hdf5Object _parentObject)
        {
            ParentObject = _parentObject;
        }

        public bool Exists(string _name)
        {
            foreach (Hdf5Attribute wAttribute in this)
            {
                if (wAttribute.Name == _name)
                {
                    return true;
                }
            }
            return false;
        }

        public Hdf5Attribute Add<T>(string _name, T _value)
        {
            // Names must be unique: the list is scanned linearly, and a duplicate throws before
            // the file is touched.
            if (Exists(_name))
            {
                throw new Hdf5AttributeAlreadyExistException();
            }
            if (ParentObject.Id.Equals(ParentObject.FileId))
            {
                return AttributeHelper.CreateAttributeAddToList(ParentObject.Id, this, _name, _value);
            }

            Hdf5Attribute wAttribute = null;

            var wLinkToElement = HDF.PInvoke.H5O.open(ParentObject.FileId, ParentObject.Path.FullPath);

            // A handle of zero or below means the path could not be opened; then no attribute is
            // created and null is returned.
            if (wLinkToElement > 0)
            {
                wAttribute = AttributeHelper.CreateAttributeAddToList(wLinkToElement, this, _name, _value);
                HDF.PInvoke.H5O.close(wLinkToElement);
            }

            return wAttribute;
        }


        public void Update(Hdf5Attribute _attribute)
        {
            if (ParentObject.Id.Equals(ParentObject.FileId))
            {
                AttributeHelper.UpdateAttribute(ParentObject.Id, _attribute);
            }

            var wLinkToElement = HDF.PInvoke.H5O.open(ParentObject.FileId, ParentObject.Path.FullPath);

            if (wLinkToElement > 0)
            {
                AttributeHelper.UpdateAttribute(wLinkToElement, _attribute);
                HDF.PInvoke.H5O.close(wLinkToElement);
            }
        }

        public void Delete(Hdf5Attribute _attribute)
        {
            if (ParentObject.Id.Equals(ParentObject.FileId))
            {
                AttributeHelper.DeleteAttribute(ParentObject.Id, _attribute.Name);
            }
            else
            {
                var wLinkToElement = HDF.PInvoke.H5O.open(ParentObject.FileId, ParentObject.Path.FullPath);

                if (wLinkToElement > 0)
                {
                    AttributeHelper.DeleteAttribute(wLinkToElement, _attribute.Name);
                    HDF.PInvoke.H5O.close(wLinkToElement);
                }
            }
            // The list entry is removed after the file-side delete, in either branch, and also
            // when the object could not be opened.
            Remove(_attribute);
        }
    }
}
