using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Prinotix.Configuration;
using Prinotix.IO;
using Prinotix.IO.WinApi;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Finder
{
    /// <summary>
    /// A search that runs on a background worker over folders (of type <typeparamref name="T"/>: paths or tree
    /// nodes). The subclass's <see cref="searchWorker_DoWork"/> walks them, the files found are gathered in
    /// <see cref="FoundFiles"/> and reported in portions through <see cref="FoundItems"/> on the thread that started
    /// the search; <see cref="Completed"/> brings the worker's result.
    /// </summary>
    public abstract class SearchBase<T> : IDisposable
    {
        /// <summary>How many found files make a portion.</summary>
        private const int PortionSize = 100;

        /// <summary>The longest a found file waits before it is reported, in milliseconds.</summary>
        private const int PortionDelay = 500;

        private readonly List<FileFindData> _portion = new List<FileFindData>();
        private long _lastFlush;
        private bool _paused;

        protected SearchSettings searchSettings;

        protected readonly BackgroundWorker SearchWorker;

        protected readonly Stopwatch StopWatch = new Stopwatch();

        /// <summary>How many folders were searched.</summary>
        protected long SearchFoldersCount;

        protected SearchBase(AssetCategory filter, TreeviewAsset treeView)
        {
            Filter = filter;
            TreeView = treeView;
            SearchId = Guid.NewGuid();
            SearchWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            SearchWorker.DoWork += searchWorker_DoWork;
            SearchWorker.ProgressChanged += SearchWorker_ProgressChanged;
            SearchWorker.RunWorkerCompleted += SearchWorker_RunWorkerCompleted;
        }

        /// <summary>Files (or items) found since the last report, and the folder being searched.</summary>
        public event EventHandler<AddItemsEventArgs> FoundItems;

        public event EventHandler<AddItemsEventArgs> Completed;

        /// <summary>Which files the search lists.</summary>
        public AssetCategory Filter { get; protected set; }

        public Plugin Plugin { get; protected set; }

        /// <summary>The tree whose filter the folders pass; null for none.</summary>
        public TreeviewAsset TreeView { get; }

        /// <summary>Tells this search's reports from those of an earlier one.</summary>
        public Guid SearchId { get; }

        public Prinotix.Configuration.SearchFlags SearchFlag => searchSettings?.SearchFlag ?? Prinotix.Configuration.SearchFlags.None;

        public bool IsBusy => SearchWorker.IsBusy;

        public bool Cancelled { get; protected set; }

        public bool Disposed { get; private set; }

        /// <summary>Holds the worker (between folders) while set, e.g. while the user is asked whether to cancel.</summary>
        public bool Paused
        {
            get => _paused;
            set
            {
                _paused = value;
                if (value)
                {
                    WaitHandle.Reset();
                }
                else
                {
                    WaitHandle.Set();
                }
            }
        }

        /// <summary>Set lets a held worker go on.</summary>
        public EventWaitHandle WaitHandle { get; } = new ManualResetEvent(true);

        /// <summary>Every file found so far.</summary>
        public List<FileFindData> FoundFiles => searchSettings?.Files ?? new List<FileFindData>();

        public abstract void StartSearch(Plugin plugin, T[] directories, string[] regexSearchPattern, Prinotix.Configuration.SearchFlags searchFlag, int level = -1, bool firstFileOnly = false, bool optimizeDirectories = true);

        protected abstract void searchWorker_DoWork(object sender, DoWorkEventArgs e);

        /// <summary>Leaves out folders that lie inside others of the list.</summary>
        protected abstract void GetOptimizedDirs(ref List<T> directories);

        /// <summary>Whether a folder (or file) passes the tree's filter.</summary>
        protected abstract bool FilterItem<TItem>(TItem item);

        /// <summary>Whether a found file is listed; the handlers of a subclass may say no.</summary>
        protected virtual bool OnFilterFile(string path) => true;

        /// <summary>
        /// Makes the search's settings: the folders (less those inside others, where asked), and from the patterns
        /// the names to look for. With nothing to search (no folder, and no search of the catalogue alone) the
        /// settings stay null.
        /// </summary>
        protected void PrepareSearch(ref List<T> directories, List<string> regexSearchPattern, Prinotix.Configuration.SearchFlags searchFlag, int level, bool firstFileOnly, bool optimizeDirectories)
        {
            Cancelled = false;
            directories = directories.Where(directory => directory != null).ToList();
            if (optimizeDirectories)
            {
                GetOptimizedDirs(ref directories);
            }

            const Prinotix.Configuration.SearchFlags dataBaseOnly = Prinotix.Configuration.SearchFlags.ByColor | Prinotix.Configuration.SearchFlags.ByAiCategories | Prinotix.Configuration.SearchFlags.ByColorLabel | Prinotix.Configuration.SearchFlags.ByEmbedding | Prinotix.Configuration.SearchFlags.ByFilePaths | Prinotix.Configuration.SearchFlags.EverywhereDatabase;
            if (directories.Count == 0 && (searchFlag & dataBaseOnly) == 0)
            {
                searchSettings = null;
                return;
            }

            searchSettings = new SearchSettings(directories, regexSearchPattern.Where(pattern => pattern != null).ToList(), searchFlag, level, firstFileOnly);
        }

        /// <summary>Searches the folders one after the other.</summary>
        protected void RecurseDirectories(List<string> directories, int level, List<string> fileNames)
        {
            foreach (var directory in directories)
            {
                if (Cancelled || SearchWorker.CancellationPending)
                {
                    return;
                }
                RecurseDirectory(directory, level, new List<FileFindData>(), fileNames);
            }
        }

        /// <summary>
        /// Lists the files of the folder that match the search into <paramref name="files"/> and the search's found
        /// files, then the subfolders down to <paramref name="level"/> folders deep (-1: all, 1: the folder alone).
        /// </summary>
        protected void RecurseDirectory(string directory, int level, List<FileFindData> files, List<string> fileNames)
        {
            if (Cancelled || SearchWorker.CancellationPending || !searchSettings.HasNamesLeft)
            {
                return;
            }
            WaitHandle.WaitOne();
            SearchFoldersCount++;
            CurrentDirectory = directory;

            var subDirectories = new List<string>();
            var handle = LibWrap.FindFirstFile(directory.TrimEnd('\\', '/') + "\\*", out var data);
            if (LibWrap.IsValidHandle(handle))
            {
                try
                {
                    do
                    {
                        if (data.cFileName == "." || data.cFileName == ".." || string.IsNullOrEmpty(data.cFileName))
                        {
                            continue;
                        }
                        var path = AssetPath.Combine(directory, data.cFileName);
                        if (data.dwFileAttributes.HasFlag(FileAttributes.Directory))
                        {
                            subDirectories.Add(path);
                            continue;
                        }
                        if (!searchSettings.IsMatch(data.cFileName) || searchSettings.ContainsFile(path)
                            || !ItemsFilter.FilterItem(Filter, path) || !FilterItem(path) || !OnFilterFile(path))
                        {
                            continue;
                        }
                        var found = new FileFindData(path, ((long)data.nFileSizeHigh << 32) | data.nFileSizeLow,
                            DateTime.FromFileTime(((long)data.ftCreationTime.dwHighDateTime << 32) | (uint)data.ftCreationTime.dwLowDateTime),
                            DateTime.FromFileTime(((long)data.ftLastWriteTime.dwHighDateTime << 32) | (uint)data.ftLastWriteTime.dwLowDateTime));
                        if (searchSettings.TryAddFile(found))
                        {
                            files.Add(found);
                            lock (_portion)
                            {
                                _portion.Add(found);
                            }
                        }
                    }
                    while (LibWrap.FindNextFile(handle, out data));
                }
                finally
                {
                    LibWrap.FindClose(handle);
                }
            }
            FlushFoundItems(false);

            if (level == 1)
            {
                return;
            }
            foreach (var subDirectory in subDirectories)
            {
                RecurseDirectory(subDirectory, level - 1, files, fileNames);
            }
        }

        /// <summary>The folder being searched.</summary>
        protected string CurrentDirectory { get; private set; }

        /// <summary>Reports the files found since the last report: at once with <paramref name="force"/>, else once a portion is full or waited long enough.</summary>
        protected void FlushFoundItems(bool force)
        {
            FileFindData[] portion;
            lock (_portion)
            {
                var now = StopWatch.ElapsedMilliseconds;
                if (!force && _portion.Count < PortionSize && now - _lastFlush < PortionDelay)
                {
                    return;
                }
                _lastFlush = now;
                portion = _portion.ToArray();
                _portion.Clear();
            }
            OnFoundItems(new AddItemsEventArgs(CurrentDirectory ?? string.Empty, portion, SearchFoldersCount, StopWatch.Elapsed, Filter, 0, SearchWorker.CancellationPending || Cancelled));
        }

        /// <summary>Hands the report to the thread that started the search.</summary>
        protected void OnFoundItems(AddItemsEventArgs e)
        {
            if (Disposed)
            {
                return;
            }
            if (SearchWorker.IsBusy)
            {
                SearchWorker.ReportProgress(0, e);
            }
            else
            {
                FoundItems?.Invoke(this, e);
            }
        }

        protected void OnCompleted(AddItemsEventArgs e)
        {
            StopWatch.Stop();
            Completed?.Invoke(this, e);
        }

        private void SearchWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (!Disposed && e.UserState is AddItemsEventArgs args)
            {
                FoundItems?.Invoke(this, args);
            }
        }

        private void SearchWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Disposed)
            {
                return;
            }
            if (e.Error != null)
            {
                Proxy.Logging.Instance.Error(e.Error);
            }
            var result = e.Error == null && !e.Cancelled ? e.Result as AddItemsEventArgs : null;
            OnCompleted(result ?? new AddItemsEventArgs(string.Empty, new object[0], SearchFoldersCount, StopWatch.Elapsed, Filter, 0, true));
        }

        /// <summary>Stops the search; the worker ends at its next check.</summary>
        public void Stop()
        {
            Cancelled = true;
            if (SearchWorker.IsBusy)
            {
                SearchWorker.CancelAsync();
            }
            WaitHandle.Set();
        }

        public void Dispose()
        {
            if (Disposed)
            {
                return;
            }
            Stop();
            Disposed = true;
            FoundItems = null;
            Completed = null;
            SearchWorker.Dispose();
        }

        /// <summary>
        /// What a search looks for and has found: its folders and depth, its text (as typed, and split into the
        /// names or words to match), its flags, and the files found.
        /// </summary>
        protected class SearchSettings
        {
            private readonly HashSet<string> _found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            private readonly HashSet<string> _namesLeft;
            private readonly Regex _regex;
            private readonly bool _firstFileOnly;

            public SearchSettings(List<T> directories, List<string> patterns, Prinotix.Configuration.SearchFlags searchFlag, int level, bool firstFileOnly)
            {
                Directories = directories;
                SearchFlag = searchFlag;
                Level = level;
                _firstFileOnly = firstFileOnly;
                RegexPattern = string.Join(" ", patterns).Trim();
                // A list of names: the asset search's, and the relinks' of their missing assets.
                if ((searchFlag & (Prinotix.Configuration.SearchFlags.FindList | Prinotix.Configuration.SearchFlags.DontPromptForCaching | Prinotix.Configuration.SearchFlags.FileAttributes)) != 0)
                {
                    FileNames = patterns.Where(name => !string.IsNullOrWhiteSpace(name)).Select(name => Path.GetFileName(name.Trim())).ToList();
                    _namesLeft = new HashSet<string>(FileNames, StringComparer.OrdinalIgnoreCase);
                }
                else
                {
                    FileNames = RegexPattern.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if ((searchFlag.HasFlag(Prinotix.Configuration.SearchFlags.Regex) || searchFlag.HasFlag(Prinotix.Configuration.SearchFlags.CustomRegex)) && RegexPattern.Length > 0)
                    {
                        _regex = new Regex(RegexPattern, RegexOptions.IgnoreCase);
                    }
                    else
                    {
                        // The catalogue's query looks for each word in the searched columns.
                        SQLPatterns.AddRange(FileNames.Select((word, i) => new VelroRen.Core.Services.DbService.SQLQuery
                            { Query = "{0} LIKE @word" + i, Parameter = "@word" + i, Search = "%" + word + "%" }));
                    }
                }
            }

            public List<T> Directories { get; }

            public Prinotix.Configuration.SearchFlags SearchFlag { get; }

            /// <summary>How deep the folders are searched: -1 all, 1 the folders alone.</summary>
            public int Level { get; }

            /// <summary>The search's text as typed.</summary>
            public string RegexPattern { get; }

            /// <summary>The file names to find (a list search), else the words of the text.</summary>
            public List<string> FileNames { get; }

            /// <summary>The conditions of the catalogue's query: each word of a typed text (a pattern matches by itself).</summary>
            public List<VelroRen.Core.Services.DbService.SQLQuery> SQLPatterns { get; } = new List<VelroRen.Core.Services.DbService.SQLQuery>();

            public List<FileFindData> Files { get; } = new List<FileFindData>();

            /// <summary>Whether some name of a list search (that takes the first file of each name) is still to be found.</summary>
            public bool HasNamesLeft => _namesLeft == null || !_firstFileOnly || _namesLeft.Count > 0;

            /// <summary>Whether a file name matches: a name of the list, the pattern, or the words (all of them, or any with OR).</summary>
            public bool IsMatch(string fileName)
            {
                if (_namesLeft != null)
                {
                    return FileNames.Contains(fileName, StringComparer.OrdinalIgnoreCase)
                        && (!_firstFileOnly || _namesLeft.Contains(fileName));
                }
                if (_regex != null)
                {
                    return _regex.IsMatch(fileName);
                }
                if (FileNames.Count == 0)
                {
                    return true;
                }
                return SearchFlag.HasFlag(Prinotix.Configuration.SearchFlags.OR)
                    ? FileNames.Any(word => fileName.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                    : FileNames.All(word => fileName.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            public bool ContainsFile(string path)
            {
                lock (_found)
                {
                    return _found.Contains(path);
                }
            }

            /// <summary>Adds a found file; false if it was found before.</summary>
            public bool TryAddFile(FileFindData file)
            {
                lock (_found)
                {
                    if (!_found.Add(file.Path))
                    {
                        return false;
                    }
                    Files.Add(file);
                    _namesLeft?.Remove(Path.GetFileName(file.Path));
                    return true;
                }
            }
        }
    }
}
