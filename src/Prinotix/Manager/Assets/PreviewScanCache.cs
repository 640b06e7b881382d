/*
 * Memoizes filesystem lookups during preview assignment. Directory listings are fetched through
 * SystemSearch on first request and reused, while file and preview lists are stored and read back
 * by callers through Try/Set pairs. Each cache keys on a prefix joined to the directory with '|',
 * compared case-insensitively. The three caches are plain Dictionary instances, unlike the two
 * concurrent flag maps.
 */
namespace Prinotix.Manager.Assets
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;

    using Prinotix.Manager.Finder;
    using Prinotix.Shared;

    /// <summary>
    /// Caches the directory, file and preview enumeration while assigning previews.
    /// </summary>
    public sealed class PreviewScanCache
    {
        private readonly Dictionary<string, string[]> _directories = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<string>> _files = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<PreviewFile>> _previews = new Dictionary<string, List<PreviewFile>>(StringComparer.OrdinalIgnoreCase);

        public string[] GetDirectories(string root, int level)
        {
            // The level is part of the key, so the same root searched at different depths is
            // cached separately.
            var key = level + "|" + root;
            return this._directories.TryGetValue(key, out var directories)
                ? directories
                : this._directories[key] = SystemSearch.GetDirectories(root, "*", level, true);
        }

        public bool TryGetFiles(string directory, string pattern, out List<string> files)
        {
            return this._files.TryGetValue(pattern + "|" + directory, out files);
        }

        public void SetFiles(string directory, string pattern, List<string> files)
        {
            this._files[pattern + "|" + directory] = files;
        }

        /// <summary>
        /// Path-keyed flag maps usable from parallel code; Clear leaves them untouched.
        /// </summary>
        public ConcurrentDictionary<string, bool> OwnModels { get; } = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        public ConcurrentDictionary<string, bool> SingleModelFolders { get; } = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public bool TryGetPreviews(string directory, string key, out List<PreviewFile> previews)
        {
            return this._previews.TryGetValue(key + "|" + directory, out previews);
        }

        public void SetPreviews(string directory, string key, List<PreviewFile> previews)
        {
            this._previews[key + "|" + directory] = previews;
        }

        /// <summary>
        /// Empties the three listing caches so the next lookups read the filesystem again;
        /// OwnModels and SingleModelFolders keep their entries.
        /// </summary>
        public void Clear()
        {
            this._directories.Clear();
            this._files.Clear();
            this._previews.Clear();
        }
    }
}
