/*
 * A MemoryCache under a given name with a megabyte limit; each Set gives the entry an absolute
 * expiry counted from that moment. Null keys and values are ignored, and Get gives the type's
 * default when the entry is missing or of another type.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Runtime.Caching;

namespace Prinotix.Extensions
{
    /// <summary>
    /// A named in-memory cache with a size limit in megabytes; each entry expires a fixed number of
    /// seconds after it was set.
    /// </summary>
    public class CacheMemory : IDisposable
    {
        private readonly MemoryCache _cache;
        private readonly int _cacheTimeSeconds;

        public CacheMemory(string name, int memoryMb, int cacheTimeSeconds)
        {
            // A limit of 0 or less becomes 1 MB.
            var config = new NameValueCollection
            {
                { "cacheMemoryLimitMegabytes", Math.Max(memoryMb, 1).ToString(CultureInfo.InvariantCulture) }
            };
            _cache = new MemoryCache(name, config);
            _cacheTimeSeconds = cacheTimeSeconds;
        }

        public bool Contains(string key) => key != null && _cache.Contains(key);

        /// <summary>
        /// The value must be a T: an int stored under a key, read with Get&lt;string&gt;, gives
        /// null.
        /// </summary>
        public T Get<T>(string key) => key != null && _cache.Get(key) is T value ? value : default;

        public void Set(string key, object value)
        {
            if (key == null || value == null)
                return;

            // Setting a key again replaces the value and restarts its expiry.
            _cache.Set(key, value, DateTimeOffset.Now.AddSeconds(_cacheTimeSeconds));
        }

        public void Remove(string key)
        {
            if (key != null)
                _cache.Remove(key);
        }

        public void Clear()
        {
            // Keys are copied to a list first so the cache is not changed while it is being
            // enumerated.
            foreach (var key in _cache.Select(entry => entry.Key).ToList())
                _cache.Remove(key);
        }

        public void Dispose() => _cache.Dispose();
    }
}
