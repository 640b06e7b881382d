namespace Prinotix.Classes.Extensions
{
    public partial class ThreadSafeList<T>
    {
        /// <summary>Takes all items out at once: returns them and leaves the list empty.</summary>
        public T[] Flush()
        {
            lock (_lock)
            {
                var items = _items.ToArray();
                _items.Clear();
                return items;
            }
        }
    }
}
