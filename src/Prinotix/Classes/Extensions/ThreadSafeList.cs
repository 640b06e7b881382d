using System.Collections;
using System.Collections.Generic;

namespace Prinotix.Classes.Extensions
{
    /// <summary>
    /// A list whose every call takes one lock; enumeration runs over a snapshot, so other threads
    /// may add and remove while a caller walks it.
    /// </summary>
    public partial class ThreadSafeList<T> : ICollection<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly object _lock = new object();

        public int Count { get { lock (_lock) return _items.Count; } }

        public bool IsReadOnly => false;

        public void Add(T item) { lock (_lock) _items.Add(item); }

        public void AddRange(IEnumerable<T> items) { lock (_lock) _items.AddRange(items); }

        public bool Remove(T item) { lock (_lock) return _items.Remove(item); }

        public void Clear() { lock (_lock) _items.Clear(); }

        public bool Contains(T item) { lock (_lock) return _items.Contains(item); }

        public void CopyTo(T[] array, int arrayIndex) { lock (_lock) _items.CopyTo(array, arrayIndex); }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> snapshot;
            lock (_lock) snapshot = new List<T>(_items);
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
