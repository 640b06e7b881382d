/*
 * Keeps up to 500 parsed text-query results and evicts the least recently used one when full. A
 * linked list holds the keys from most to least recently used, and a dictionary maps each key to
 * its result; both change only under one lock.
 */
using System;
using System.Collections.Generic;
using static Prinotix.Shared.AssetAIQuery;

namespace Prinotix.Manager
{
    /// <summary>
    /// Process-wide, size-bounded cache of parsed AI text queries, keyed by the
    /// normalized query text and the language setting.
    /// </summary>
    internal static class AiTextQueryCache
    {
        private const int Capacity = 500;

        private static readonly object _lock = new object();
        private static readonly LinkedList<string> _order = new LinkedList<string>();
        private static readonly Dictionary<string, TextQueryResult> _map
            = new Dictionary<string, TextQueryResult>(StringComparer.Ordinal);

        public static string MakeKey(string text, string langSetting)
        {
            // The key is the trimmed, lower-cased text, then a control-character separator, then
            // the setting, so " Red Chair " with "en" and "red chair" with "en" share one key.
            return (text ?? string.Empty).Trim().ToLowerInvariant() + "\u0001" + (langSetting ?? string.Empty);
        }

        public static bool TryGet(string key, out TextQueryResult result)
        {
            lock (_lock)
            {
                if (_map.TryGetValue(key, out result))
                {
                    // A hit moves its key to the front, marking it as most recently used.
                    _order.Remove(key);
                    _order.AddFirst(key);
                    return true;
                }
                return false;
            }
        }

        public static void Put(string key, TextQueryResult result)
        {
            lock (_lock)
            {
                if (_map.ContainsKey(key))
                {
                    _order.Remove(key);
                }
                else if (_map.Count >= Capacity && _order.Last != null)
                {
                    // At capacity a new key evicts the tail key, which is the least recently used.
                    _map.Remove(_order.Last.Value);
                    _order.RemoveLast();
                }
                _map[key] = result;
                _order.AddFirst(key);
            }
        }
    }
}
