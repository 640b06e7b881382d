/*
 * Maps keys to values up to a fixed capacity and evicts the least recently used entry when a new
 * key arrives at a full cache. A dictionary points each key at its node in a linked list kept in
 * most-recent-first order, so lookup, move-to-front and eviction need no scan. Each public member
 * takes one shared lock. The optional dispose action receives values leaving through eviction,
 * Remove or Clear.
 */
namespace Prinotix.Manager.Assets {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class LRUCache<TKey, TValue> {
        private readonly int _capacity;
        /// <summary>
        /// Each node held here is the very node in _lruList, so a list removal by node needs no
        /// search.
        /// </summary>
        private readonly Dictionary<TKey, LinkedListNode<(TKey, TValue)>> _cacheMap;
        private readonly LinkedList<(TKey, TValue)> _lruList;
        private readonly Action<TValue> _disposeAction;
        private readonly object _lock = new object();

        public LRUCache(int capacity, Action<TValue> disposeAction = null, IEqualityComparer<TKey> comparer = null) {
            this._capacity = capacity;
            // The optional comparer decides which keys count as the same entry.
            this._cacheMap = comparer != null
                              ? new Dictionary<TKey, LinkedListNode<(TKey, TValue)>>( comparer )
                              : new Dictionary<TKey, LinkedListNode<(TKey, TValue)>>();

            this._lruList = new LinkedList<(TKey, TValue)>();
            this._disposeAction = disposeAction;
        }

        public TValue Get(TKey key) {
            lock (this._lock) {
                // A missing key returns default(TValue), which callers cannot tell apart from a
                // stored default value.
                if (this._cacheMap.TryGetValue( key, out var node )) {
                    this._lruList.Remove( node );
                    this._lruList.AddFirst( node );

                    return node.Value.Item2;
                }

                return default;
            }
        }

        public void Add(TKey key, TValue value) {
            lock (this._lock) {
                // An existing key gets a fresh node at the front and the count stays the same, so
                // nothing is evicted.
                if (this._cacheMap.ContainsKey( key )) {
                    var node = this._cacheMap[key];

                    this._lruList.Remove( node );
                    var newNode = new LinkedListNode<(TKey, TValue)>( (key, value) );
                    this._lruList.AddFirst( newNode );
                    this._cacheMap[key] = newNode;

                    return;
                }

                // With capacity 2, adding A then B, reading A and then adding C evicts B, since
                // the read moved A ahead of it.
                if (this._cacheMap.Count >= this._capacity) {
                    this.RemoveLast();
                }

                var newCacheItem = new LinkedListNode<(TKey, TValue)>( (key, value) );
                this._lruList.AddFirst( newCacheItem );
                this._cacheMap[key] = newCacheItem;
            }
        }

        private void Remove(TKey key) {
            lock (this._lock) {
                if (this._cacheMap.TryGetValue( key, out var node )) {
                    this._disposeAction?.Invoke( node.Value.Item2 );
                    this._lruList.Remove( node );
                    this._cacheMap.Remove( key );
                }
            }
        }

        /// <summary>
        /// Takes no lock of its own and is called only from Add while _lock is already held.
        /// </summary>
        private void RemoveLast() {
            var lastNode = this._lruList.Last;

            if (lastNode != null) {
                this._disposeAction?.Invoke( lastNode.Value.Item2 );
                this._cacheMap.Remove( lastNode.Value.Item1 );
                this._lruList.RemoveLast();
            }
        }

        /// <summary>   Gets all cached entries, most recently used first. </summary>
        /// <returns>   The cached entries. </returns>
        public (TKey, TValue)[] TryGetAll() {
            lock (this._lock) {
                (TKey, TValue)[] values = this._lruList.ToArray();
                return values;
            }
        }

        /// <summary>   Gets the number of. </summary>
        /// <value>   The count. </value>
        public int Count {
            get {
                lock (this._lock) {
                    return this._cacheMap.Count;
                }
            }
        }

        /// <summary>   Clears this object to its blank/initial state. </summary>
        public void Clear() {
            lock (this._lock) {
                if (this._disposeAction != null) {
                    foreach (var item in this._lruList) {
                        this._disposeAction.Invoke( item.Item2 );
                    }
                }

                this._cacheMap.Clear();
                this._lruList.Clear();
            }
        }
    }
}
