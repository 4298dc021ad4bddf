using System;
using System.Collections;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// The entities of a stream, keyed by their ID. EvtState is raised on every change while Notify is true.
    /// </summary>
    public class StreamItems<T> : IEnumerable<T> where T : InfoBase
    {
        private readonly Dictionary<int, T> items = new Dictionary<int, T>();

        public event Action EvtState;

        public bool Notify { get; set; }

        public StreamItems()
        {
            Notify = true;
        }

        public int Count { get { return items.Count; } }

        public T this[int id] { get { return items[id]; } }

        public T GetItem(int id)
        {
            return items[id];
        }

        /// <summary>
        /// Adds the item under its ID; an item with the same ID is replaced.
        /// </summary>
        public void Add(T item)
        {
            items[item.ID] = item;
            SendEvtState();
        }

        public void Remove(int id)
        {
            if (items.Remove(id))
            {
                SendEvtState();
            }
        }

        public void Clear()
        {
            items.Clear();
            SendEvtState();
        }

        public bool Contains(int id)
        {
            return items.ContainsKey(id);
        }

        /// <summary>
        /// A copy of the IDs.
        /// </summary>
        public List<int> GetIDs()
        {
            return new List<int>(items.Keys);
        }

        /// <summary>
        /// A copy of the ID to item map.
        /// </summary>
        public Dictionary<int, T> GetItems()
        {
            return new Dictionary<int, T>(items);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void SendEvtState()
        {
            if (Notify)
            {
                EvtState?.Invoke();
            }
        }
    }
}
