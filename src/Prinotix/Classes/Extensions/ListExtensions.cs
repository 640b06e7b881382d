using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinotix.Classes.Extensions
{
    /// <summary>
    /// List and sequence helpers: adding without duplicates, case-insensitive lookups, slicing.
    /// </summary>
    public static partial class ListExtensions
    {
        public static bool Contains(this IEnumerable<string> list, string value, bool ignoreCase)
        {
            if (list == null)
                return false;

            var comparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
            return list.Any(item => comparer.Equals(item, value));
        }

        /// <summary>
        /// Adds the item when the list does not hold it yet; true when it was added.
        /// </summary>
        public static bool AddUnique<T>(this ICollection<T> list, T item)
        {
            if (list.Contains(item))
                return false;

            list.Add(item);
            return true;
        }

        public static bool AddUnique(this ICollection<string> list, string item, bool ignoreCase)
        {
            if (ignoreCase ? list.Contains(item, true) : list.Contains(item))
                return false;

            list.Add(item);
            return true;
        }

        /// <summary>
        /// Adds each of the items the list does not hold yet; true when any was added.
        /// </summary>
        public static bool AddUnique<T>(this ICollection<T> list, IEnumerable<T> items)
        {
            bool added = false;
            foreach (var item in items.ToList())
                added |= list.AddUnique(item);
            return added;
        }

        public static bool AddUnique(this ICollection<string> list, IEnumerable<string> items, bool ignoreCase)
        {
            bool added = false;
            foreach (var item in items.ToList())
                added |= list.AddUnique(item, ignoreCase);
            return added;
        }

        /// <summary>
        /// Adds the key with its value when it is missing; an existing key gets the value only when
        /// <paramref name="replace"/> is set. True when the key was added.
        /// </summary>
        public static bool AddUnique<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value, bool replace = true)
        {
            if (dictionary.ContainsKey(key))
            {
                if (replace)
                    dictionary[key] = value;
                return false;
            }

            dictionary.Add(key, value);
            return true;
        }

        /// <summary>
        /// Splits the sequence into arrays of at most <paramref name="size"/> items (as .NET 6's Chunk).
        /// </summary>
        public static IEnumerable<T[]> Chunk<T>(this IEnumerable<T> source, int size)
        {
            if (size < 1)
                throw new ArgumentOutOfRangeException(nameof(size));

            var chunk = new List<T>(size);
            foreach (var item in source)
            {
                chunk.Add(item);
                if (chunk.Count == size)
                {
                    yield return chunk.ToArray();
                    chunk.Clear();
                }
            }

            if (chunk.Count > 0)
                yield return chunk.ToArray();
        }

        public static IEnumerable<T> DistinctBy<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer) => source.Distinct(comparer);

        /// <summary>
        /// A copy of the first <paramref name="count"/> items, taken under the list's lock.
        /// </summary>
        public static List<T> CopyRange<T>(this List<T> list, int count)
        {
            lock (((System.Collections.ICollection)list).SyncRoot)
                return list.GetRange(0, Math.Min(count, list.Count));
        }

        /// <summary>
        /// The folders of the list that lie inside no other folder of the list.
        /// </summary>
        public static IEnumerable<string> RemoveSubDirectories(this IEnumerable<string> directories)
        {
            var roots = directories.Where(dir => !string.IsNullOrWhiteSpace(dir))
                .Select(dir => dir.TrimEnd('\\', '/')).OrderBy(dir => dir.Length).ToList();
            var result = new List<string>();
            foreach (var dir in roots)
            {
                if (!result.Any(root => dir.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase)
                                        || dir.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase)))
                    result.Add(dir);
            }

            return result;
        }
    }
}
