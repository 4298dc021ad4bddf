using System.Collections.Generic;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// A list of groups, datasets or attributes that can also be looked up by name.
    /// </summary>
    public class NamedItemList<T> : List<T> where T : IHasName
    {
        /// <summary>
        /// The first item of that name, or null when there is none.
        /// </summary>
        public T this[string name]
        {
            get { return Find(item => item.Name == name); }
        }

        public bool Contains(string name)
        {
            return Exists(item => item.Name == name);
        }
    }
}
