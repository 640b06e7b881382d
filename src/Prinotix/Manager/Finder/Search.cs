/*
 * Searches directories for requested file names on the base class's background worker and reports
 * a summary when done. StartSearch lets the base PrepareSearch build the settings, then either
 * starts the worker or, when no settings result, raises Completed at once with empty results. The
 * worker walks each usable directory, flushes the buffered items, and stores a summary with folder
 * count, elapsed time and the share of requested names found. Optional FilterFile subscribers
 * decide for each path whether the file is kept.
 */
#region Used Directives

using Prinotix.Configuration;
using Prinotix.Extensions;
using Prinotix.IO;
using Prinotix.IO.WinApi;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

#endregion

namespace Prinotix.Manager.Finder
{
    public sealed class Search : SearchBase<string>
    {
        private string _parentFile;

        public override void StartSearch(Plugin plugin, string[] directories, string[] regexSearchPattern, Prinotix.Configuration.SearchFlags searchFlag, int level = -1, bool firstFileOnly = false, bool optimizeDirectories = true)
        {
            Plugin = plugin;

            var directoriesList = new List<string>(directories);
            var regexSearchPatternList = new List<string>(regexSearchPattern);

            // prepare files and directories for search
            PrepareSearch(ref directoriesList, regexSearchPatternList, searchFlag, level, firstFileOnly, optimizeDirectories);

            // Null settings leave nothing to search. Completed is raised directly so that a
            // waiting dialog still closes.
            if (searchSettings != null)
            {
                // start searching
                SearchWorker.RunWorkerAsync();
            }
            else
            {
                // close search form
                var eventArgs = new AddItemsEventArgs(string.Empty, new List<FileFindData>(), 0, TimeSpan.Zero, Filter, 0, false);

                OnCompleted(eventArgs);
            }
        }

        public event EventHandler<FilterItemsEventArgs> FilterFile;

        public void SetParentFile(string path)
        {
            // Null is stored as empty so the filter arguments always receive a string.
            _parentFile = path ?? string.Empty;
        }

        protected override void searchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // performance
            SearchFoldersCount = 0;

            StopWatch.Start();

            foreach (var directory in searchSettings.Directories)
            {
                // Cancellation is checked only between directories; a directory already being
                // walked is left to RecurseDirectory.
                if (e.Cancel || SearchWorker.CancellationPending)
                {
                    break;
                }

                // Blank, illegal and missing directories are skipped instead of failing the whole
                // search.
                if (string.IsNullOrWhiteSpace(directory.Trim()) || !AssetPath.IsLegalPath(directory))
                {
                    continue;
                }

                var fullPath = AssetPath.GetFullPath(directory);

                if (!AssetDirectory.Exists(fullPath))
                {
                    continue;
                }

                var files = new List<FileFindData>();

                RecurseDirectory(fullPath, searchSettings.Level, files, searchSettings.FileNames);
            }
            
            // Flushes the buffered items so FoundFiles is complete before the percentage is
            // computed.
            FlushFoundItems(true);

            var found = 0;

            // Each file name counts once even if found in several folders, and integer division
            // truncates: 2 distinct names of 3 requested gives 200 / 3 = 66.
            if (searchSettings.FileNames.Count > 0)
            {
                var foundFiles = FoundFiles.Select(file => System.IO.Path.GetFileName(file.Path)).Distinct().ToList();

                found = 100 * foundFiles.Count / searchSettings.FileNames.Count;
            }

            // Reports cancellation if either the worker's pending flag or the base Cancelled flag
            // is set.
            var event_ = new AddItemsEventArgs(searchSettings.Directories.LastOrDefault(), searchSettings.Files, SearchFoldersCount, StopWatch.Elapsed, Filter, found, (SearchWorker.CancellationPending || Cancelled));

            e.Result = event_;
        }

        protected override void GetOptimizedDirs(ref List<string> directories)
        {
            directories = AssetDirectory.GetOptimizedDirs(directories).ToList();
        }

        protected override bool FilterItem<T>(T item)
        {
            return true;
        }

        /// <summary>
        /// With no subscriber every path is kept. Otherwise a subscriber sets IsFilter on the
        /// shared arguments, which also carry the parent file from SetParentFile.
        /// </summary>
        protected override bool OnFilterFile(string path)
        {
            if (FilterFile == null)
            {
                return true;
            }

            var item = new FilterItemsEventArgs(_parentFile, path);

            FilterFile?.Invoke(this, item);

            return item.IsFilter;
        }

        #region Construction/Destruction

        public Search(AssetCategory filter, TreeviewAsset treeView)
            : base(filter, treeView)
        {
        }

        public Search(AssetCategory filter)
            : base(filter, null)
        {
        }

        #endregion
    }
}
