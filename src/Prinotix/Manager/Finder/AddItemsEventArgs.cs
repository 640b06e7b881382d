using System;
using System.Collections;
using System.Linq;
using Prinotix.Configuration;

namespace Prinotix.Manager.Finder
{
    /// <summary>
    /// A portion of a search's results, or its end: the items found, the folder the search is in
    /// (or searched from), how many folders it has gone through and for how long, the asset type it
    /// looks for, and whether it was cancelled.
    /// </summary>
    public class AddItemsEventArgs : EventArgs
    {
        public AddItemsEventArgs(string directory, IEnumerable foundItems, long foldersCount, TimeSpan elapsedTime, AssetCategory filter, int accuracyCount, bool cancel)
        {
            Directory = directory;
            FoundItems = foundItems?.Cast<object>().ToArray() ?? Array.Empty<object>();
            FoldersCount = foldersCount;
            ElapsedTime = elapsedTime;
            Filter = filter;
            AccuracyCount = accuracyCount;
            Cancel = cancel;
        }

        public string Directory { get; }
        public object[] FoundItems { get; }
        public long FoldersCount { get; }
        public TimeSpan ElapsedTime { get; }
        public AssetCategory Filter { get; }

        /// <summary>How many of the items matched closely (the AI search's count).</summary>
        public int AccuracyCount { get; }

        public bool Cancel { get; }
    }
}
