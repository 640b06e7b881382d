using System;
using Prinotix.Configuration;

namespace Prinotix.Manager.Finder
{
    /// <summary>What a search showed besides its results.</summary>
    [Flags]
    public enum SearchStats
    {
        None = 0,
        /// <summary>The folder's own content was shown before the results.</summary>
        FolderContentShowed = 1 << 0,
    }

    /// <summary>The search's members that the main window reads when it ends.</summary>
    public sealed partial class SearchTree
    {
        public SearchStats Stats { get; set; }

        /// <summary>The path of the folder the search looked in.</summary>
        public string SearchParentPath => SearchParentNode?.NodeShell?.ParsingName ?? SearchParentNode?.FullPath;

        /// <summary>How many results the AI search ranked by similarity to a query.</summary>
        public int ItemsAccuracyCounter => _embeddingGroupByPath.Count;

        /// <summary>When the results are sorted, as the plug-in's settings say.</summary>
        public SearchSort SortType
        {
            get
            {
                var context = PluginContext.GetExisting(Plugin);
                return context?.Config?.Explorer.SearchSortMode ?? SearchSort.FinalOnly;
            }
        }
    }
}
