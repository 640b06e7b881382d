using Prinotix.DataBase;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.WinApi;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using VelroRen.Core.Connectors;
using VelroRen.Core.Helpers;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using SearchFlags = Prinotix.Configuration.SearchFlags;

namespace Prinotix.Manager.Finder
{
    public sealed partial class SearchTree : SearchBase<ShellTreeNode>
    {
        public static float EmbeddingMinSimilarity { get; set; } = 0.70f;
        public static long EmbeddingScoreMargin = 1000;
        public static float TextEmbeddingMinSimilarity { get; set; } = 0.165f;
        private const int DB_LIMIT = 2_000;
        private const int DB_ID_SPAN = 20_000;
        private readonly SearchRangeClaims searchRanges = new SearchRangeClaims();
        public NodeFlags Flags;
        public int EmbeddingTopK { get; set; } = 100;
        public const float TextEmbeddingGateMinSimilarity = 0.03f;
        private const int EmbeddingOverFetchFactor = 4;
        private const int EmbeddingMaxFetch = 2_000;
        private readonly ConcurrentDictionary<string, int> _embeddingGroupByPath =
            new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentQueue<string> _embeddingMissingFiles = new ConcurrentQueue<string>();

        public SearchTree(AssetCategory filter, TreeviewAsset treeView)
            : base(filter, treeView)
        {
        }

        public void Stop(FolderBase cancelledNode)
        {
            this.CancelledNode = cancelledNode;
            this.Stop();
        }

        public override void StartSearch(Product.Plugin plugin, ShellTreeNode[] treeNodes, string[] regexSearchPattern, Prinotix.Configuration.SearchFlags searchFlag, int level = -1, bool firstFileOnly = false, bool optimizeDirectories = true)
        {
            this.Plugin = plugin;
            if (this.SearchParentNode is Catalog)
                this.SearchParentNode.UpdateNodes(false, true);

            var searchDirs = new List<ShellTreeNode>(treeNodes);
            // A level of -1 or above zero adds the top shell subfolders of nodes that have no
            // shell folder of their own.
            if (level == -1 || level > 0)
            {
                foreach (var dir in treeNodes)
                    if (dir.NodeShell == null)
                        GetNodeTopSubfolders(dir, searchDirs);
            }

            var searchRegexFiles = new List<string>(regexSearchPattern);
            this.PrepareSearch(ref searchDirs, searchRegexFiles, searchFlag, level, firstFileOnly, optimizeDirectories);
            // Without prepared settings no worker starts, and completion is reported at once with
            // an empty result.
            if (searchSettings != null)
                this.SearchWorker.RunWorkerAsync();
            else
            {
                var info = new AddItemsEventArgs(string.Empty, new List<object>(), 0, TimeSpan.Zero, this.Filter, 0, false);
                this.OnCompleted(info);
            }
        }

        public List<TreeNode> Categories { private get; set; }
        public IEnumerable<IEnumerable<Manager.FileColorInfo>> SearchColors { get; set; }
        public IEnumerable<long> PreMatchedFileIds { get; set; }
        public Manager.ColorSearcher.Parameters ColorParameters { get; set; }
        public IEnumerable<Manager.AiCategoryGroup> SearchAiCategoryGroups { get; set; }
        public IEnumerable<int> SearchColorLabelIds { get; set; }
        public IList<string> SearchFilePaths { get; set; }
        public IList<float[]> QueryEmbeddings { get; set; }
        /// <summary>Optional category gate for the embedding search. It narrows the visible items
        /// searched first and is passed on to the database similarity query.</summary>
        public Manager.AiCategoryGroup EmbeddingAiGroup { get; set; }
        /// <summary>Target result count for the color search's follow-up passes.
        /// N &gt; 0 = stop once N distinct file ids were found; 0 = no such stop.</summary>
        public int ColorTopK { get; set; }
        /// <summary>Per-search override of <see cref="EmbeddingMinSimilarity"/>. Null (default) means
        /// "use the static class member".</summary>
        public float? EmbeddingMinSimilarityOverride { get; set; }
        private float EffectiveEmbeddingMinSimilarity => this.EmbeddingMinSimilarityOverride ?? EmbeddingMinSimilarity;
        public IList<string> EmbeddingQueryNames { get; set; }
        public Dictionary<long, List<DataBase.CategoriesData>> EmbeddingVisibleItemIds { get; set; }
        public bool EmbeddingAllowFullScan { get; set; }
        public float[] EmbeddingGateVector { get; set; }
        /// <summary>Index into the last embedding search's QueryEmbeddings for the query that
        /// found this path, or -1 if not from embedding search.</summary>
        public int GetEmbeddingGroupIndex(string path)
        {
            // Null paths and paths not found by the embedding search both give -1.
            return path != null && _embeddingGroupByPath.TryGetValue(path, out var idx) ? idx : -1;
        }

        /// <summary>Library-root availability check used by the file existence check.</summary>
        public Func<string, bool> EmbeddingRootAvailable { get; set; }
        public List<string> TakeEmbeddingMissingFiles()
        {
            var list = new List<string>();
            // This drains the queue, so each missing path is returned only once.
            while (_embeddingMissingFiles.TryDequeue(out var p))
                list.Add(p);
            return list;
        }

        protected override void searchWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            this.StopWatch.Start();
            this.SearchFoldersCount = 0;
            TreeviewAsset treeview = null;
            var searchFlag = searchSettings.SearchFlag;

            if (this.SearchParentNode != null)
            {
                this.SearchParentNode.Flags |= NodeFlags.Parent;
                treeview = (TreeviewAsset)this.SearchParentNode.TreeView;
            }

            // Only one special search runs, picked in this order. Any other flag combination falls
            // through to the name and property search.
            if (searchFlag.HasFlag(Prinotix.Configuration.SearchFlags.ImageColor))
                this.DataBaseSearchByColor();
            else if (searchFlag.HasFlag(Prinotix.Configuration.SearchFlags.AiCategory))
                this.DataBaseSearchByAiCategories();
            else if (searchFlag.HasFlag(Prinotix.Configuration.SearchFlags.ColorLabel))
                this.DataBaseSearchByColorLabel();
            else if (searchFlag.HasFlag(Prinotix.Configuration.SearchFlags.Embedding))
                this.DataBaseSearchByEmbedding();
            else if (searchFlag.HasFlag(Prinotix.Configuration.SearchFlags.FilePaths))
                this.DisplayFilePaths();
            else
            {
                if (!Cancelled && !worker.CancellationPending)
                    this.DataBaseSearch();

                // Material searches use only the database, and disk folders are scanned only for
                // other categories.
                if (this.Filter != AssetCategory.Materials)
                {
                    if (Disposed || Cancelled)
                        return;

                    var directories = searchSettings.Directories.ToArray();
                    var dirPaths = new List<string>();
                    foreach (var dir in directories)
                    {
                        if (Disposed || Cancelled)
                            return;

                        if (e.Cancel || worker.CancellationPending || (treeview != null && (treeview.Disposing || treeview.IsDisposed)))
                            break;

                        // Demo catalogs and nodes without a shell folder have no disk path to
                        // scan.
                        if (dir is DemoCatalog || dir.NodeShell == null)
                            continue;
                        else
                            dirPaths.Add(dir.NodeShell.ParsingName);
                    }
                    this.RecurseDirectories(dirPaths, searchSettings.Level, searchSettings.FileNames);
                    this.FlushFoundItems(true);
                }
            }

            ShellTreeNode lastNode = null;
            if (searchSettings.Directories.Any())
                lastNode = searchSettings.Directories.Last();

            // The last searched directory names the result: a catalog or a node without a shell
            // folder gives its text, any other node gives its parsing name.
            var searchParent = lastNode == null ? string.Empty :
                (lastNode is Catalog || lastNode.NodeShell == null ?
                lastNode.Text : lastNode.NodeShell.ParsingName);

            e.Result = new AddItemsEventArgs(searchParent, searchSettings.Files, this.SearchFoldersCount, StopWatch.Elapsed, this.Filter, 0, this.SearchWorker.CancellationPending || Cancelled);
        }

        private void DataBaseSearchByColor()
        {
            if (this.SearchColors == null || this.ColorParameters == null)
                return;

            var pluginData = PluginContext.Get(this.Plugin);
            var dataBase = pluginData.DataBase;
            var dbService = dataBase.GetDbService();

            var allMatchedIds = new HashSet<long>();
            if (this.PreMatchedFileIds != null)
                allMatchedIds.UnionWith(this.PreMatchedFileIds);

            var colors = this.SearchColors.Select(g => g?.ToList())
                .Where(g => g != null && g.Count > 0)
                .ToList();
            // This records the rows read per swatch and becomes the starting offset for pass 2.
            var colorCounts = new int[colors.Count];
            var tierLimitReached = false;

            // Pass 1: a limited probe per color swatch.
            int perGroupLimit = 1_000;
            for (int ci = 0; ci < colors.Count; ci++)
            {
                // The 1000-row probe is split across the colours of a swatch, with at least one
                // row each. A swatch of three colours reads 333 rows.
                var swatchLimit = Math.Max(1, perGroupLimit / colors[ci].Count);
                var ids = dbService?.GetFilesByColors(colors[ci], this.ColorParameters,
                    sqlLimit: swatchLimit);
                if (ids != null)
                {
                    colorCounts[ci] = ids.Count;
                    allMatchedIds.UnionWith(ids);
                    // A full probe means more rows may exist past it, which allows the follow-up
                    // passes.
                    if (ids.Count >= swatchLimit)
                        tierLimitReached = true;
                }
            }

            if (this.Cancelled)
                return;

            this.DisplayResults(allMatchedIds.ToList(), dbService);

            // An empty first pass may still leave matches beyond the probe; keep searching.
            if (allMatchedIds.Count == 0)
                tierLimitReached = true;

            if (!tierLimitReached)
                return;

            if (this.Cancelled)
                return;

            // ColorTopK stops the search once enough distinct ids are known. Pre-matched ids count
            // toward it.
            if (this.ColorTopK > 0 && allMatchedIds.Count >= this.ColorTopK)
                return;

            // Pass 2: 4000 rows per swatch, continuing after the rows already read.
            var pass2 = RunColorSearchStage(colors, dbService,
                sqlLimit: 4_000,
                offsets: colorCounts,
                excludeIds: allMatchedIds,
                hitLimit: out tierLimitReached);
            if (pass2.Count > 0 && !this.Cancelled)
                this.DisplayResults(pass2.ToList(), dbService);

            if (!tierLimitReached)
                return;

            if (this.Cancelled)
                return;

            if (this.ColorTopK > 0 && allMatchedIds.Count + pass2.Count >= this.ColorTopK)
                return;

            // Pass 3: DB_ID_SPAN rows per swatch.
            var pass3Excludes = new HashSet<long>(allMatchedIds);
            // Pass 3 excludes the results of both earlier passes.
            pass3Excludes.UnionWith(pass2);

            var pass3 = RunColorSearchStage(colors, dbService,
                sqlLimit: DB_ID_SPAN,
                offsets: colorCounts,
                excludeIds: pass3Excludes,
                hitLimit: out _);
            if (pass3.Count > 0 && !this.Cancelled)
                this.DisplayResults(pass3.ToList(), dbService);
        }

        /// <summary>One color-search stage across all swatches, reading up to
        /// <paramref name="sqlLimit"/> rows per swatch. <paramref name="offsets"/> is advanced by the
        /// number of rows read per swatch.</summary>
        private HashSet<long> RunColorSearchStage(
            List<List<Manager.FileColorInfo>> groups,
            DbService dbService,
            int sqlLimit,
            int[] offsets,
            HashSet<long> excludeIds,
            out bool hitLimit)
        {
            hitLimit = false;
            var result = new HashSet<long>();
            for (int gi = 0; gi < groups.Count; gi++)
            {
                if (this.Cancelled)
                    break;
                var chunk = dbService?.GetFilesByColors(groups[gi], this.ColorParameters,
                    sqlLimit: sqlLimit,
                    sqlOffset: offsets[gi]);
                if (chunk != null)
                {
                    result.UnionWith(chunk);
                    // A full chunk means more rows may follow.
                    if (chunk.Count >= sqlLimit)
                        hitLimit = true;
                    // Offsets are shared between stages, so pass 3 continues after the rows that
                    // passes 1 and 2 already read.
                    offsets[gi] += chunk.Count;
                }
            }
            // Ids shown by earlier passes are removed after the union, so each file is displayed
            // only once.
            result.ExceptWith(excludeIds);
            return result;
        }

        private void DataBaseSearchByAiCategories()
        {
            if (this.SearchAiCategoryGroups == null)
                return;

            var pluginData = PluginContext.Get(this.Plugin);
            var dataBase = pluginData.DataBase;
            var dbService = dataBase.GetDbService();

            var allMatchedIds = new HashSet<long>();
            if (this.PreMatchedFileIds != null)
                allMatchedIds.UnionWith(this.PreMatchedFileIds);

            var hasMore = false;
            var defaultLimit = 1_000;
            var validGroups = this.SearchAiCategoryGroups.Where(g => g.IsValid).ToList();
            // Per-group offsets let the expanded pass continue after the rows the first pass read.
            var groupOffsets = new int[validGroups.Count];
            for (var gi = 0; gi < validGroups.Count; gi++)
            {
                var ids = dbService?.GetFilesByAiCategories(validGroups[gi], sqlLimit: defaultLimit);
                if (ids != null)
                {
                    groupOffsets[gi] = ids.Count;
                    allMatchedIds.UnionWith(ids);
                    if (ids.Count >= defaultLimit)
                        hasMore = true;
                }
            }

            if (this.Cancelled)
                return;

            // An empty first pass may still leave matches beyond the probe; keep searching.
            if (allMatchedIds.Count == 0)
                hasMore = true;

            this.DisplayResults(allMatchedIds.ToList(), dbService);

            if (!hasMore || this.Cancelled)
                return;

            // Expanded pass — continues per group after the rows already read.
            var expandedIds = new HashSet<long>();
            int expandedLimit = 2_000;
            for (int gi = 0; gi < validGroups.Count; gi++)
            {
                if (this.Cancelled)
                    break;
                var ids = dbService?.GetFilesByAiCategories(validGroups[gi],
                    sqlLimit: expandedLimit, sqlOffset: groupOffsets[gi]);
                if (ids != null)
                    expandedIds.UnionWith(ids);
            }
            // Only ids not shown by the first pass are displayed again.
            expandedIds.ExceptWith(allMatchedIds);

            if (expandedIds.Count > 0 && !this.Cancelled)
                this.DisplayResults(expandedIds.ToList(), dbService);
        }

        private void DataBaseSearchByColorLabel()
        {
            if (this.SearchColorLabelIds == null)
                return;

            var pluginData = PluginContext.Get(this.Plugin);
            var dataBase = pluginData.DataBase;
            var dbService = dataBase.GetDbService();

            var matchedIds = dbService?.GetFilesByColorLabels(this.SearchColorLabelIds);
            if (matchedIds == null || matchedIds.Count == 0 || this.Cancelled)
                return;

            this.DisplayResults(matchedIds, dbService);
        }

        private void DisplayFilePaths()
        {
            var paths = this.SearchFilePaths;
            if (paths == null || paths.Count == 0)
                return;

            // Paths are checked and reported in DB_LIMIT-sized chunks, so cancellation is seen
            // between chunks.
            for (int offset = 0; offset < paths.Count; offset += DB_LIMIT)
            {
                if (this.Cancelled || this.SearchWorker.CancellationPending)
                    break;

                int count = Math.Min(DB_LIMIT, paths.Count - offset);
                var chunk = new List<string>(count);
                for (int i = offset; i < offset + count; i++)
                {
                    var p = paths[i];
                    if (string.IsNullOrEmpty(p))
                        continue;
                    if (!ItemsFilter.FilterItem(this.Filter, p))
                        continue;
                    if (searchSettings.ContainsFile(p))
                        continue;

                    chunk.Add(p);
                    // Paths listed by the caller get no size or dates. ContainsFile above keeps
                    // duplicates out.
                    searchSettings.TryAddFile(new FileFindData(p, 0, DateTime.MinValue, DateTime.MinValue));
                }

                if (chunk.Count > 0 && !this.Cancelled)
                    this.OnFoundItems(new AddItemsEventArgs(string.Empty, chunk.ToArray(), this.SearchFoldersCount, StopWatch.Elapsed, this.Filter, 0, this.SearchWorker.CancellationPending || Cancelled));
            }
        }

        private void DataBaseSearchByEmbedding()
        {
            if (this.QueryEmbeddings == null || this.QueryEmbeddings.Count == 0)
                return;

            var pluginData = PluginContext.Get(this.Plugin);
            var dataBase = pluginData.DataBase;
            var dbService = dataBase.GetDbService();
            if (dbService == null)
                return;

            // Group indices describe only the latest embedding search, so the map is reset first.
            this._embeddingGroupByPath.Clear();

            var allIds = new HashSet<long>();
            var totalSw = Stopwatch.StartNew();
            Proxy.Logging.Instance.Info($"DataBaseSearchByEmbedding: start, QueryEmbeddings.Count={this.QueryEmbeddings.Count}");

            for (var i = 0; i < this.QueryEmbeddings.Count; i++)
            {
                if (this.Cancelled || this.SearchWorker.CancellationPending)
                    return;

                var embedding = this.QueryEmbeddings[i];
                if (embedding == null || embedding.Length == 0)
                    continue;

                var sw = Stopwatch.StartNew();
                var foundIds = 0;

                // Pre-search: when visible items are available, search within them first
                if (this.EmbeddingVisibleItemIds != null && this.EmbeddingVisibleItemIds.Count > 0 && !this.Cancelled)
                {
                    // Narrow the visible items to those matching the AI-category gate, if any.
                    var candidateIds = FilterVisibleByAiGroup(this.EmbeddingVisibleItemIds, this.EmbeddingAiGroup);
                    List<DbService.SimilarItem> preSimilar;
                    if (candidateIds.Count > 0)
                    {
                        // The pre-search among visible items uses a fixed 0.9 threshold, which is
                        // stricter than the global minimum similarity.
                        var minSim = 0.9f;
                        preSimilar = dbService.FindSimilarAmongIds(embedding, candidateIds, this.EmbeddingTopK, minSim);
                    }
                    else
                    {
                        preSimilar = new List<DbService.SimilarItem>();
                    }

                    if (preSimilar.Count > 0 && !this.Cancelled)
                    {
                        var preIds = new List<long>(preSimilar.Count);
                        foreach (var item in preSimilar)
                        {
                            // allIds spans all queries, so an item found by an earlier query is
                            // not reported again.
                            if (allIds.Add(item.FileDataId))
                                preIds.Add(item.FileDataId);
                        }

                        if (preIds.Count > 0)
                        {
                            // Remember which query found each path.
                            foreach (var itemData in dbService.GetFilesItemData(preIds))
                            {
                                if (!string.IsNullOrWhiteSpace(itemData.Name))
                                    this._embeddingGroupByPath[itemData.Name] = i;
                            }

                            this.DisplayResults(preIds, dbService);
                            foundIds = preIds.Count;

                            // Once the pre-search alone fills topK, the global query for this
                            // embedding is skipped.
                            if (preIds.Count >= this.EmbeddingTopK)
                            {
                                // Visible items have enough similar results, skip global search
                                Proxy.Logging.Instance.Info($"DataBaseSearchByEmbedding: query {i + 1}/{this.QueryEmbeddings.Count} " +
                                    $"completed by pre-search in {sw.ElapsedMilliseconds}ms (preIds={preIds.Count})");
                                continue;
                            }
                        }
                    }
                }

                var stage = Stopwatch.StartNew();
                // The global search asks only for the places the pre-search left open. Zero or
                // less returns no results at once.
                var filePaths = FindExistingSimilar(dbService, embedding, this.EmbeddingTopK - foundIds,
                    allIds, out var fetched, out var missing);
                stage.Stop();
                Proxy.Logging.Instance.Info($"DataBaseSearchByEmbedding: query {i + 1}/{this.QueryEmbeddings.Count} " +
                    $"FindSimilarByEmbedding={stage.ElapsedMilliseconds}ms (fetched={fetched}, missing={missing}, results={filePaths.Count}), " +
                    $"query-total={sw.ElapsedMilliseconds}ms");

                if (filePaths.Count == 0 || this.Cancelled)
                    continue;

                // A path found by several queries keeps the index of the last query that reported
                // it.
                foreach (var fd in filePaths)
                    this._embeddingGroupByPath[fd.Path] = i;

                this.DisplayVerifiedResults(filePaths);
            }

            totalSw.Stop();
            Proxy.Logging.Instance.Info($"DataBaseSearchByEmbedding: completed, total={totalSw.ElapsedMilliseconds}ms " +
                $"for {this.QueryEmbeddings.Count} query files");
        }

        /// <summary>Fetches similar items in growing windows until <paramref name="topK"/> visible files
        /// that exist on disk are found, the results run out or the fetch cap is reached. Files missing
        /// under a reachable root are queued for <see cref="TakeEmbeddingMissingFiles"/>.</summary>
        private List<FileFindData> FindExistingSimilar(DbService dbService, float[] embedding,
            int topK, HashSet<long> shownIds, out int fetchedCount, out int missingCount)
        {
            var filePaths = new List<FileFindData>();
            var pathSeen = new HashSet<long>();
            fetchedCount = 0;
            missingCount = 0;
            if (topK <= 0)
                return filePaths;

            var maxFetch = Math.Max(topK, EmbeddingMaxFetch);
            // The first fetch asks for four times topK, capped at maxFetch. maxFetch is never
            // below topK. For topK = 100 the fetches are 400, then 1600, then 2000, and the loop
            // stops at the cap.
            var fetchCount = (int)Math.Min((long)topK * EmbeddingOverFetchFactor, maxFetch);
            while (true)
            {
                if (this.Cancelled || this.SearchWorker.CancellationPending)
                    break;

                var fetched = dbService.FindSimilarByEmbedding(embedding, this.EmbeddingAiGroup, fetchCount, -1,
                    EffectiveEmbeddingMinSimilarity, this.EmbeddingAllowFullScan, this.EmbeddingGateVector,
                    TextEmbeddingGateMinSimilarity);
                if (fetched == null || fetched.Count == 0)
                    break;

                // This holds only the size of the last window, not a running total.
                fetchedCount = fetched.Count;
                var candidates = new List<DbService.SimilarItem>();
                foreach (var item in fetched)
                {
                    if (string.IsNullOrWhiteSpace(item.Path))
                        continue;
                    // Ids already shown by earlier queries or by the pre-search are skipped, so
                    // results stay unique across all query embeddings.
                    if (shownIds.Contains(item.FileDataId))
                        continue;
                    // The same id can come back in a later, larger window. This set keeps each id
                    // from being checked twice within one query.
                    if (!pathSeen.Add(item.FileDataId))
                        continue;
                    if (!ItemsFilter.FilterItem(this.Filter, item.Path))
                        continue;
                    candidates.Add(item);
                }

                if (candidates.Count > 0)
                {
                    // Only ids the database reports as visible stay as candidates, which happens
                    // before any disk check.
                    var allowedIds = dbService.GetVisibleFileDataIds(candidates.Select(c => c.FileDataId));
                    candidates.RemoveAll(c => !allowedIds.Contains(c.FileDataId));
                }

                if (candidates.Count > 0)
                {
                    var results = FileExistenceBatchChecker.Check(candidates.Select(c => c.Path),
                        () => Cancelled || SearchWorker.CancellationPending,
                        this.EmbeddingRootAvailable, null, null);
                    // A null check result ends the fetch loop and returns only the files found so
                    // far.
                    if (results == null)
                        break;
                    foreach (var item in candidates)
                    {
                        if (!results.TryGetValue(item.Path, out var result))
                            continue;

                        switch (result.State)
                        {
                            case FileCheckState.Found:
                                // Adding to shownIds here also marks the id for later queries.
                                // Results past topK are dropped even when the file is visible.
                                if (filePaths.Count >= topK || !shownIds.Add(item.FileDataId))
                                    break;
                                filePaths.Add(result.Data);
                                break;
                            // Files that are missing while their library root is reachable are
                            // queued for TakeEmbeddingMissingFiles. Files under an unreachable
                            // root are neither shown nor queued.
                            case FileCheckState.Removed:
                                _embeddingMissingFiles.Enqueue(item.Path);
                                missingCount++;
                                break;
                        }
                    }
                }

                // The loop stops once topK files are found, when the database returns fewer rows
                // than asked for (no more rows exist), or when a fetch already hit the cap.
                if (filePaths.Count >= topK || fetched.Count < fetchCount || fetchCount >= maxFetch)
                    break;
                fetchCount = (int)Math.Min((long)fetchCount * EmbeddingOverFetchFactor, maxFetch);
            }
            return filePaths;
        }

        private void DisplayVerifiedResults(List<FileFindData> files)
        {
            var displayed = new List<FileFindData>(files.Count);
            foreach (var fd in files)
            {
                if (this.Cancelled || this.SearchWorker.CancellationPending)
                    return;
                if (ItemsFilter.FilterItem(this.Filter, fd.Path) && !searchSettings.ContainsFile(fd.Path))
                {
                    searchSettings.TryAddFile(fd);
                    displayed.Add(fd);
                }
            }
            if (displayed.Count > 0 && !this.Cancelled)
            {
                var searchInfo = new AddItemsEventArgs(string.Empty, displayed, this.SearchFoldersCount,
                    StopWatch.Elapsed, this.Filter, 0, this.SearchWorker.CancellationPending || Cancelled);
                this.OnFoundItems(searchInfo);
            }
        }

        /// <summary>Filter visible items by a valid <see cref="Manager.AiCategoryGroup"/>.
        /// Returns the ids whose category list holds one of the gate's top three categories with a
        /// score close to it. When <paramref name="aiGroup"/> is invalid, returns every visible
        /// item id unchanged.</summary>
        private static List<long> FilterVisibleByAiGroup(
            Dictionary<long, List<DataBase.CategoriesData>> visibleItems,
            Manager.AiCategoryGroup aiGroup)
        {
            // An invalid gate leaves every visible item as a candidate.
            if (!aiGroup.IsValid)
                return visibleItems.Keys.ToList();

            var topCats = aiGroup.AiCategories
                .OrderByDescending(e => e.Score)
                .Take(3)
                .ToList();
            // Only categories among the gate's three highest scores can admit an item.
            var topIds = new HashSet<long>(topCats.Select(c => c.ID));

            var result = new List<long>(visibleItems.Count);
            foreach (var kvp in visibleItems)
            {
                var cats = kvp.Value;
                // Items with no categories can never pass an active gate.
                if (cats == null || cats.Count == 0)
                    continue;
                foreach (var cat in cats)
                {
                    if (!topIds.Contains(cat.ID))
                        continue;
                    var topCat = topCats.FirstOrDefault(c => c.ID == cat.ID);
                    // A visible item passes when its score for one of the gate's top three
                    // categories is within 150 of the gate's score for that category. The gate
                    // score must be above zero. For a gate score of 900, any score of 750 or more
                    // passes.
                    if (topCat.Score > 0 && cat.Score >= topCat.Score - 150)
                    {
                        result.Add(kvp.Key);
                        break;
                    }
                }
            }
            return result;
        }

        private void DataBaseSearch()
        {
            var dataBase = PluginContext.Get(this.Plugin).DataBase;

            if (this.Filter == AssetCategory.Materials)
            {
                this.DataBaseSearchMaterials(dataBase, searchSettings.Directories, searchSettings.Level);
                return;
            }

            var columnsToSearch = new List<Column>();
            if (searchSettings.SearchFlag.HasFlag(Prinotix.Configuration.SearchFlags.FileNameAndLabel))
                columnsToSearch.Add(Column.FileName);
            if (searchSettings.SearchFlag.HasFlag(Prinotix.Configuration.SearchFlags.SQL))
                columnsToSearch.Add(Column.UserComment);

            var settings = new DbService.SearchSettings(searchSettings.RegexPattern,
                searchSettings.FileNames, searchSettings.SQLPatterns, (VelroRen.Core.Services.SearchFlags)searchSettings.SearchFlag,
                searchSettings.Level) { Columns = columnsToSearch.ToArray() };

            // Full-text search is used only on a MySQL connector, with file names given, without
            // Regex, and when the name or properties column is searched.
            var fulltextSearch = settings.FileNames.Length > 0 && dataBase.GetDbService().DbConnector is VelroRen.Core.Connectors.MySqlConnector
                        && !settings.SearchFlags.HasFlag(VelroRen.Core.Services.SearchFlags.Regex)
                        && (settings.Columns.Contains(Column.FileName) || settings.Columns.Contains(Column.UserComment));

            var searchDirs = searchSettings.Directories;
            if (searchSettings.SearchFlag.HasFlag(Prinotix.Configuration.SearchFlags.TagsAndCategory))
            {
                if (this.Categories?.Count > 0)
                    searchDirs = searchSettings.Directories.Concat(this.Categories.OfType<ShellTreeNode>()).Distinct().ToList();
            }

            var idRangePaging = DbService.UseIdRangePaging(settings, DB_LIMIT);
            // Range claims from an earlier search are dropped so this search can read every start
            // again.
            this.searchRanges.Clear();
            if (this.Flags.HasFlag(NodeFlags.SearchParents))
            {
                dataBase.PrepareSearchParents(searchDirs, searchSettings.Level, settings);
                var hasDirs = (settings.Parent.Directories != null && settings.Parent.Directories.Length > 0);
                var hasIds = (settings.Parent.IDs != null && settings.Parent.IDs.Length > 0);
                // Directories that resolve to no parent ids are searched once by directory, which
                // skips the paged and parallel paths below.
                if (hasDirs && !hasIds)
                {
                    this.DataBaseSearchFiles(dataBase, settings, false, 0, 0, searchDirs);
                    return;
                }
            }

            if (dataBase.SQLType == SQLType.PostgreSQL)
            {
                if (idRangePaging)
                {
                    dataBase.PrepareSearchParents(searchDirs, searchSettings.Level, settings);
                    var                           maxId = dataBase.GetDbService().GetMaxFileDataId();
                    // Each of the four workers gets an id span that is a whole multiple of
                    // DB_ID_SPAN and at least a quarter of the largest id. For maxId = 100000:
                    // 100000 / 4 = 25000, 25000 / 20000 = 1, (1 + 1) * 20000 = 40000. The starts
                    // are then 0, 40000, 80000 and 120000, and the last one is skipped because it
                    // lies past maxId.
                    var chunk = ((maxId / 4) / DB_ID_SPAN + 1) * DB_ID_SPAN;

                    System.Threading.Tasks.Parallel.For(0, 4,
                          new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = 4 },
                            (int i) =>
                            {
                                var                           start = i * chunk;
                                // A worker whose start is already beyond the largest id has no
                                // rows to read, so it returns without querying.
                                if (this.Cancelled || start > maxId)
                                    return;
                                this.DataBaseSearchFiles(dataBase, settings, false, start,
                                        DB_ID_SPAN, searchDirs);
                            });
                }
                else
                {
                    System.Threading.Tasks.Parallel.ForEach(Enumerable.Range(0, 2),
                          new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = 4 },
                            (int i) =>
                            {
                        // Only even indices search. With Range(0, 2) that means index 0 alone does
                        // the work.
                        if (i % 2 != 0)
                                    return;
                                if (this.Cancelled)
                                    return;

                        // A full-text first page reads up to 8000 rows, a plain page 1000, and
                        // id-range paging DB_ID_SPAN.
                        var                           limit = idRangePaging ? DB_ID_SPAN : 1_000;
                        if (!idRangePaging && fulltextSearch && i == 0)
                                    limit = 8_000;
                                var                           start = i * limit;
                                this.DataBaseSearchFiles(dataBase, settings,
                                         fulltextSearch && i == 0 && !idRangePaging,
                                          start, limit, searchDirs);
                            });
                }
            }
            else
                this.DataBaseSearchFiles(dataBase, settings, fulltextSearch, 0,
                    idRangePaging ? DB_ID_SPAN : DB_LIMIT, searchDirs);
        }

        /// <summary>Resolve matched file ids to paths in DB_LIMIT-sized chunks and report
        /// them as found items.</summary>
        private void DisplayResults(List<long> matchedIds, DbService dbService)
        {
            for (int offset = 0; offset < matchedIds.Count; offset += DB_LIMIT)
            {
                if (this.Cancelled || this.SearchWorker.CancellationPending)
                    break;

                // The last chunk holds only the remaining ids, for example 500 of 4500.
                var chunk = matchedIds.GetRange(offset, Math.Min(DB_LIMIT, matchedIds.Count - offset));
                var itemDetails = dbService.GetFilesItemData(chunk);

                var filePaths = new List<string>();
                foreach (var item in itemDetails)
                {
                    if (this.Cancelled)
                        break;
                    if (this.SearchWorker.CancellationPending)
                        break;
                    if (ItemsFilter.FilterItem(this.Filter, item.Name) && !searchSettings.ContainsFile(item.Name))
                    {
                        filePaths.Add(item.Name);
                        var fd = new FileFindData(item.Name, 0, DateTime.MinValue, DateTime.MinValue);
                        searchSettings.TryAddFile(fd);
                    }
                }

                if (filePaths.Count > 0 && !this.Cancelled)
                {
                    var searchInfo = new AddItemsEventArgs(string.Empty, filePaths.ToArray(),
                        this.SearchFoldersCount, StopWatch.Elapsed, this.Filter, 0,
                        this.SearchWorker.CancellationPending || Cancelled);
                    this.OnFoundItems(searchInfo);
                }
            }
        }

        // Search for materials
        private void DataBaseSearchMaterials(TreeDataBase dataBase, IEnumerable<ShellTreeNode> nodes, int level, List<long> foundId = null)
        {
            if (this.SearchWorker.CancellationPending)
                return;

            var columnsToSearch = new List<Column>();
            if (searchSettings.SearchFlag.HasFlag(Prinotix.Configuration.SearchFlags.FileNameAndLabel))
                columnsToSearch.Add(Column.Name);
            if (searchSettings.SearchFlag.HasFlag(Prinotix.Configuration.SearchFlags.SQL))
                columnsToSearch.Add(Column.UserComment);

            var settings = new DbService.SearchSettings(
                searchSettings.RegexPattern, searchSettings.FileNames,
                searchSettings.SQLPatterns, (VelroRen.Core.Services.SearchFlags)searchSettings.SearchFlag, searchSettings.Level);
            settings.Columns = columnsToSearch.ToArray();
            // A non-blank regex pattern turns on regex matching even when the Regex flag is not
            // set.
            settings.Regex = searchSettings.SearchFlag.HasFlag(Prinotix.Configuration.SearchFlags.Regex) ||
                    !string.IsNullOrWhiteSpace(settings.RegexPattern);
            using (var tbl = dataBase.FindMaterials(nodes, level, settings, Prinotix.MaxOps.Scene.Renderers.MeditRend))
            {
                if (tbl == null)
                    return;

                if (foundId != null)
                {
                    // Rows are walked backwards because Delete marks them for removal.
                    // AcceptChanges then removes them from the table.
                    for (int i = tbl.Rows.Count - 1; i >= 0; i--)
                    {
                        var dbRow = tbl.Rows[i];
                        var fileId = dbRow.Field<long?>($"{VelroRen.Core.Types.Tables.materialdata}{Column.Id}");
                        var materialId = dbRow.Field<long?>(Column.Id);
                        var materialValue = dbRow.Field<string>(Column.Name);
                        if (fileId.HasValue && foundId.Contains(fileId.Value))
                            dbRow.Delete();
                    }

                    tbl.AcceptChanges();
                }

                var materials = Prinotix.Manager.Settings.TreeDataBase.GetMaterialsFromDataBase(tbl, nodes, out var toMatch);
                // toMatch from the material table is added to the folder count reported with the
                // results.
                this.SearchFoldersCount += toMatch;
                var parent = nodes.Any() ? nodes.First().Text : string.Empty;
                var eventData = new AddItemsEventArgs(parent, materials, this.SearchFoldersCount, StopWatch.Elapsed, this.Filter, 0,
                    this.SearchWorker.CancellationPending || Cancelled);
                this.OnFoundItems(eventData);
            }
        }

        // Search the database by file names and SQL patterns, page by page.
        private void DataBaseSearchFiles(TreeDataBase dataBase, DbService.SearchSettings settings,
            bool fulltextSearch, long start, int limit, IEnumerable<ShellTreeNode> parentNodes = null)
        {
            var idRangePaging = DbService.UseIdRangePaging(settings, limit);
            while (true)
            {
                if (this.SearchWorker.CancellationPending || Cancelled)
                    break;

                // Parallel workers and the id jump below can reach the same start. Claiming it
                // first ensures each page is read and reported only once, and the loop ends as
                // soon as another caller already owns that start.
                if (!searchRanges.TryClaim(start))
                    break;

                var originalFoundPaths = dataBase.FindFiles(parentNodes ?? searchSettings.Directories, searchSettings.Level, settings, start, limit, true);                
                // The parent nodes narrow only the first query. Later pages fall back to the
                // search settings' directories.
                parentNodes = null; // only need to filter once, then it is done
                var processedFoundPaths = originalFoundPaths;

                // A full-text first page advances the start by one, while every other page
                // advances by the limit. Full-text applies only to the first page, so it is turned
                // off right after.
                var nextStart = !idRangePaging && fulltextSearch && originalFoundPaths.Count > 0 ? start + 1 : start + limit;
                fulltextSearch = false;
                // A zero limit or an empty page ends plain paging. Id-range paging may set this
                // again below.
                var continueSearch = limit > 0 && originalFoundPaths.Count > 0;

                var filteredProcessedFoundPaths = new List<string>();
                foreach (var foundPath in processedFoundPaths)
                {
                    if (ItemsFilter.FilterItem(this.Filter, foundPath) && !searchSettings.ContainsFile(foundPath))
                    {
                        if (this.SearchWorker.CancellationPending)
                            break;
                        if (Cancelled)
                            break;

                        filteredProcessedFoundPaths.Add(foundPath);
                        var fileFindData = new FileFindData(foundPath, 0, DateTime.MinValue, DateTime.MinValue);
                        searchSettings.TryAddFile(fileFindData);
                    }
                }

                // The raw page is cleared once the filtered copy is built, because only the
                // filtered paths are reported.
                originalFoundPaths.Clear();
                if (filteredProcessedFoundPaths.Count > 0)
                {
                    var searchInfo = new AddItemsEventArgs(string.Empty, filteredProcessedFoundPaths.ToArray(),
                            this.SearchFoldersCount, StopWatch.Elapsed, this.Filter, 0,
                            this.SearchWorker.CancellationPending || Cancelled);

                    filteredProcessedFoundPaths.Clear();
                    this.OnFoundItems(searchInfo);
                }

                if (idRangePaging)
                {
                    // Jump to the id range that holds the next file.
                    var firstNotMaterial = dataBase.GetDbService()
                        .GetNextFileDataId(nextStart);
                    if (!firstNotMaterial.HasValue)
                        break;
                    // The next existing id is rounded down to the start of its id range, so pages
                    // stay on multiples of the limit and line up with what other workers claim.
                    // For id 45123 with limit 20000: 45123 - 5123 = 40000.
                    nextStart = firstNotMaterial.Value - (firstNotMaterial.Value % limit);
                    // Id-range paging keeps going while ids remain, even when this range returned
                    // no paths, because gaps between ids can leave whole ranges empty.
                    continueSearch = true;
                }

                if (!continueSearch || SearchWorker.CancellationPending)
                    break;

                start = nextStart;
            }
        }

        public static List<string> GetMaterialNames(string fileName)
        {
            var names = new List<string>();

            if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
                return names;

            try
            {
                using (OpenMcdf.CompoundFile compoundFile = new OpenMcdf.CompoundFile(fileName,
                    OpenMcdf.CFSUpdateMode.ReadOnly, OpenMcdf.CFSConfiguration.Default))
                {
                    if (compoundFile.HasSourceStream)
                    {
                        var matLibStream = compoundFile.RootStorage.GetStream("MatLib");
                        if (matLibStream != null)
                        {
                            var startPos = new byte[] { 0x2E, 0xB0, 0x21, 0x10, 0, 0, 0x80, 0x20, 0x10, 0x0A, 0, 0, 0 };
                            var emptyPos = new byte[] { 0, 0, 0 };
                            var endPos = new byte[] { 0, 3, 0x40, 0x0A };
                            var data = matLibStream.GetData();

                            using (var strm = new MemoryStream(data))
                            using (var reader = new BinaryReader(strm, Encoding.ASCII))
                            {
                                // Scanning stops 64 bytes before the end of the stream, so the
                                // reads below stay inside the data.
                                while (reader.BaseStream.CanSeek && reader.BaseStream.Position < reader.BaseStream.Length - 64)
                                {
                                    var initPos = Classes.Extensions.StreamExtensions.FindPosition(reader.BaseStream, startPos);
                                    if (initPos < 0)
                                        break;

                                    // At most 64 bytes are read past each start marker while
                                    // looking for the name's start.
                                    var tryCounter = 64;
                                    while (tryCounter > 0 && reader.BaseStream.Position < reader.BaseStream.Length - 64)
                                    {
                                        tryCounter--;
                                        initPos++;
                                        var stepByRead = reader.ReadByte();
                                        if (stepByRead == 0x40)
                                        {
                                            reader.ReadByte();
                                            var empty = reader.ReadBytes(3);
                                            initPos += 4;
                                            if (empty.SequenceEqual(emptyPos))
                                                break;
                                        }
                                    }

                                    var endPos_ = Classes.Extensions.StreamExtensions.FindPosition(reader.BaseStream, endPos);
                                    var directLenght = endPos_ - initPos;

                                    // A name is read only when its start lies past the first two
                                    // bytes.
                                    if (initPos > 2)
                                    {
                                        reader.BaseStream.Seek(initPos, SeekOrigin.Begin);
                                        // The read spans from the name's start to the end marker,
                                        // one byte included.
                                        var data_ = reader.ReadBytes((int)directLenght + 1);
                                        string matName = Encoding.Unicode.GetString(data_);

                                        if (!string.IsNullOrWhiteSpace(matName))
                                            names.Add(matName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (OverflowException)
            {
                // An overflow ends parsing. The names collected so far are still returned.
                GC.Collect();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return names;
            }

            return names;
        }

        protected override void GetOptimizedDirs(ref List<ShellTreeNode> directories)
        {
            if (directories == null)
                return;

            // Null nodes and shell nodes with illegal paths are dropped before optimizing. Nodes
            // without a shell folder stay.
            directories.RemoveAll(dir => dir == null || (dir.NodeShell != null && !AssetPath.IsLegalPath(dir.NodeShell.ParsingName)));

            var stringDirs = new List<string>();
            foreach (var dir in directories)
            {
                if (dir.NodeShell != null)
                    stringDirs.Add(dir.NodeShell.ParsingName);
            }
            stringDirs = AssetDirectory.GetOptimizedDirs(stringDirs).Select(AssetPath.NormalizeDir).ToList();

            // Shell nodes are kept only when their normalized path survived optimization.
            directories.RemoveAll(dir => dir.NodeShell != null && !stringDirs.Contains(AssetPath.NormalizeDir(dir.NodeShell.ParsingName)));
        }

        protected override bool FilterItem<NN>(NN item)
        {
            // Without a tree view, every item passes.
            if (this.TreeView == null)
                return true;
            else if (item is string)
                return this.TreeView.FilterNode(null, (string)(object)item);
            else if (item is ShellTreeNode)
                return this.TreeView.FilterNode((ShellTreeNode)(object)item, "");

            return true;
        }

        public static void GetNodeTopSubfolders(ShellTreeNode treeNode, List<ShellTreeNode> subFolders)
        {
            if (treeNode == null)
                return;

            // Nodes without a shell folder are descended into until shell folders are found, and
            // only those shell folders are collected.
            foreach (ShellTreeNode dir in treeNode.Nodes)
            {
                if (dir.NodeShell != null)
                    subFolders.Add(dir);
                else
                    GetNodeTopSubfolders(dir, subFolders);
            }
        }

        public FolderBase CancelledNode { get; private set; }
        public ShellTreeNode SearchParentNode
        {
            get
            {
                // The first directory of the current search is the parent. With no settings or no
                // directories it is null.
                if (searchSettings?.Directories == null || !searchSettings.Directories.Any())
                    return null;
                return searchSettings.Directories.First();
            }
        }
    }
}
