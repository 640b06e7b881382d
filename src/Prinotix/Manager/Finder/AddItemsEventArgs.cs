using System;
using System.Collections;
using System.Linq;
using Prinotix.Configuration;

namespace Prinotix.Manager.Finder
{
    /// <summary>
    /// A search's report: the folder it reached, what it found since the last report (found files, paths or list
    /// items), how many folders it searched in what time, the category it lists, and how much of a list of names it
    /// found (in percent).
    /// </summary>
    public class AddItemsEventArgs : EventArgs
    {
        public AddItemsEventArgs(string directory, IEnumerable foundItems, long foldersCount, TimeSpan elapsedTime, AssetCategory filter, int found, bool cancel)
        {
            Directory = directory;
            FoundItems = foundItems?.Cast<object>().ToArray() ?? new object[0];
            FoldersCount = foldersCount;
            ElapsedTime = elapsedTime;
            Filter = filter;
            Found = found;
            Cancel = cancel;
        }

        public string Directory { get; }

        public object[] FoundItems { get; }

        public long FoldersCount { get; }

        public TimeSpan ElapsedTime { get; }

        public AssetCategory Filter { get; }

        /// <summary>The part of the names asked for that were found, in percent.</summary>
        public int Found { get; }

        public bool Cancel { get; }
    }
}
