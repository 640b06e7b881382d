using System;
using System.Runtime.Caching;

namespace Prinotix
{
    /// <summary>
    /// A named in-memory cache whose entries expire a fixed number of seconds after they are set.
    /// </summary>
    public partial class CacheMemory
    {
        private readonly MemoryCache _memoryCache;
        private readonly string _name;
        private readonly int _cacheTimeSeconds;

        public CacheMemory(string name, int memoryMb, int cacheTimeSeconds)
        {
            _name = name;
            _cacheTimeSeconds = cacheTimeSeconds;
            _memoryCache = new MemoryCache(name, new System.Collections.Specialized.NameValueCollection
            {
                { "CacheMemoryLimitMegabytes", memoryMb.ToString() }
            });
        }

        public bool Contains(string key) => _memoryCache.Contains(key);

        public T Get<T>(string key) => _memoryCache.Get(key) is T value ? value : default;

        public void Set(string key, object value)
        {
            if (value == null)
            {
                _memoryCache.Remove(key);
                return;
            }
            _memoryCache.Set(key, value, DateTimeOffset.Now.AddSeconds(_cacheTimeSeconds));
        }

        /// <summary>
        /// Drops every entry.
        /// </summary>
        public void Clear()
        {
            foreach (var entry in _memoryCache)
                _memoryCache.Remove(entry.Key);
        }
    }
}
