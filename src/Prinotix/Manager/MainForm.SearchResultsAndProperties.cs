using Autodesk.Max;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.IO;
using Prinotix.IO.WinApi;
using Prinotix.Manager.Assets;
using static Prinotix.Manager.BatchRelink;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Thumbnail;
using Prinotix.Manager.TreeViewData;
using Plugin = Prinotix.Product.Plugin;
using static Prinotix.Product.Plugin;
using Prinotix.Thumbnail;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ListViewItem = System.Windows.Forms.ListViewItem;

namespace Prinotix.Manager
{
    using Prinotix.Manager.Localization.Properties;

    public sealed partial class MainForm : MainFormBase
    {
        private IEnumerable<long> CollectMatchingVisibleItemIdsForAiCategories(IEnumerable<AiCategoryGroup> groups)
        {
            var result = new List<long>();
            var items = ExplorerFilesList?.GetAllItems(false);
            if (items == null) return result;
            // Invalid groups are ignored; if none remain the result is empty, not every item.
            var activeGroups = groups?.Where(g => g.IsValid).ToList();
            if (activeGroups == null || activeGroups.Count == 0) return result;
            foreach (var item in items)
            {
                if (!item.ItemData.IsInit || item.ItemData.Categories == null || item.ItemData.Categories.Length == 0) continue;
                // Items without a positive database index cannot be referenced by id, so they are
                // skipped.
                var id = (item as IDataBaseItem)?.DbIndex ?? 0L;
                if (id <= 0) continue;
                var itemCategoryIds = item.ItemData.Categories.Select(c => c.ID).ToHashSet();
                if (activeGroups.Any(group => group.AiCategories.Any(cat => itemCategoryIds.Contains(cat.ID))))
                    result.Add(id);
            }
            return result;
        }
        private void StopSearh()
        {
            UnfreezeListForSearch();
            _totalSearchResult = 0;
            _explorerSearchClass?.Stop();
            itemsPortion?.Clear();
        }

        private void ResetSearchGroups()
        {
            if (ExplorerFilesList == null) return;

            _embeddingGroupsActive = false;
            // Clearing the virtual groups before the sorter is restored keeps the group assignment
            // from being applied to the next result set.
            if (ExplorerFilesList.VirtualGroupsEnabled)
                ExplorerFilesList.ClearGroups();
            // The sorter saved in _embeddingGroupsSorter is put back once and the field is nulled,
            // so a second reset cannot overwrite the current sorter with a stale one.
            if (_embeddingGroupsSorter != null)
            {
                ExplorerFilesList.ListViewItemSorter = _embeddingGroupsSorter;
                _embeddingGroupsSorter = null;
            }
            if (ExplorerFilesList.ShowGroups)
                ExplorerFilesList.ShowGroups = false;
            if (ExplorerFilesList.Groups.Count > 0)
                ExplorerFilesList.Groups.Clear();
        }

        private void ApplyEmbeddingGroups(SearchTree searchClass)
        {
            if (!_embeddingGroupsActive || searchClass == null) return;
            // Grouping applies only to combined embedding searches with at least two queries. With
            // a single query every item would fall into one group.
            if (!searchClass.SearchFlag.HasFlag(Prinotix.Configuration.SearchFlags.EmbeddingCombined) ||
                (searchClass.QueryEmbeddings?.Count ?? 0) <= 1) return;

            var sc = searchClass;
            ExplorerFilesList.SetGroups(
                item =>
                {
                    var gi = sc.GetEmbeddingGroupIndex(item.Name);
                    // Items that match no query share the "EmbeddingQueryOther" key. Query names
                    // fall back to "Query n", which is one-based, so group index 0 is shown as
                    // "Query 1".
                    return gi >= 0 ? EMBEDDING_GROUP_KEY_PREFIX + gi : "EmbeddingQueryOther";
                },
                item =>
                {
                    var gi = sc.GetEmbeddingGroupIndex(item.Name);
                    if (gi < 0) return "Other";
                    var names = sc.EmbeddingQueryNames;
                    return names != null && gi < names.Count && !string.IsNullOrEmpty(names[gi])
                        ? names[gi]
                        : string.Format("Query {0}", gi + 1);
                });
        }

        private void AddItemsToListView(List<ListItemBase> items, SearchTree searchClass, bool ensureVisible = false, bool filter = false)
        {
            this.InvokeIfNeeded(() =>
            {
                // The batch is discarded if the form is closing or a newer search has replaced
                // this one, so older results never overwrite the list.
                if (IsClosing || IsDisposed || searchClass.Cancelled || _searchId != searchClass.SearchId) return;

                ExplorerFilesList.BeginUpdate();
                try
                {
                    // The list is rebuilt in full from items, not appended to. Callers therefore
                    // pass the whole accumulated set each time.
                    ExplorerFilesList.Items.Clear();
                    foreach (var item in items)
                        ExplorerFilesList.Items.Add(item);
                }
                finally
                {
                    ExplorerFilesList.EndUpdate();
                }
                ApplyEmbeddingGroups(searchClass);

                UpdateItemCounter(ExplorerFilesList.Items.Count);
                if (!filter)
                {
                    if (ExplorerFilesList.Items.Count == 1)
                        SetLabelWithWarning(lblIndexing, Resources.MainForm_Item);
                    else if (lblIndexing.Text != Resources.MainForm_Items)
                        SetLabelWithWarning(lblIndexing, Resources.MainForm_Items);
                    if (itemsPortion != null)
                    {
                        foreach (var item in itemsPortion.Flush())
                            ProcessItem(item);
                    }
                }
                if (ChckBox_LoadCachedVideoCheckBox.Checked) ThumbnailExecutor.LoadCachedGifFiles();
                StartThumbnailsForListItems();
                if (ensureVisible)
                {
                    if (ExplorerFilesList.Columns.Count > (int)Prinotix.Forms.ListColumnType.Size)
                        ExplorerFilesList.View = Prinotix.Forms.ListViewType.Details;
                    else
                        ExplorerFilesList.View = Prinotix.Forms.ListViewType.List;
                    // DoEvents lets the view switch lay out before EnsureVisible and TopItem run.
                    // Both index item 0, so this branch expects at least one item.
                    Application.DoEvents();
                    ExplorerFilesList.EnsureVisible(0);
                    ExplorerFilesList.TopItem = ExplorerFilesList.Items[0];
                    StatusDataPanel.UpdateData();
                }

                // Only the first 100 items are sampled for missing data or a zero size, which
                // keeps this check cheap on large result sets.
                var requiredInit = items.Count > 100 ? items.Take(100) : items;
                if (requiredInit.Any(x => !x.ItemData.IsInit || x.Size == 0))
                    InitFilesList((Prinotix.Configuration.AssetCategory)CurrentCategoryInfo.TreeView.Tag, CurrentCategoryInfo.TreeView.Type, false, filter);

                if (_isFilterItems)
                {
                    if (TreeNodesData.IsTagsFilter || items.Count == 0)
                    {
                        foreach (var item in items.Where(item => string.IsNullOrEmpty(item.DetailsInfo) && !string.IsNullOrEmpty(item.DetailsInfoSource)))
                            item.DetailsInfo = item.DetailsInfoSource;
                        NodeTagsFilter nodeTagsFilter = TreeNodesData.NodeLeafFilters.Where(x => x is NodeTagsFilter).FirstOrDefault() as NodeTagsFilter;
                        nodeTagsFilter?.UpdateTagDetailsInfo(CurrentCategoryInfo);
                    }
                    resetFiltersLabel.Visible = ExplorerFilesList.Items.Count == 0;
                }
            });
        }

        private async Task<List<ListItemBase>> AddSearchItemsOffUiAsync(
            object[] foundItems,
            Prinotix.Configuration.AssetCategory activeAssetType,
            SearchTree searchClass)
        {
            var hiddenPathPredicate = GetHiddenPathPredicate(activeAssetType);

            List<SearchAsset> assets;
            // When called off the UI thread, filtering runs inline on that thread. On the UI
            // thread it is moved to Task.Run so the UI does not block. Both paths return null on
            // cancellation.
            if (this.InvokeRequired)
            {
                var canceled = false;
                assets = FilterSearchAssets(foundItems, hiddenPathPredicate, searchClass, ref canceled);
                if (canceled) return null;
            }
            else
            {
                var filtered = await Task.Run(() =>
                {
                    var cancelled = false;
                    var result = FilterSearchAssets(foundItems, hiddenPathPredicate, searchClass, ref cancelled);
                    return cancelled ? null : result;
                });
                assets = filtered;
                if (assets == null) return null;
            }

            // Item creation goes through ExplorerFilesList, so it is marshalled to the UI thread
            // and checks again whether the search is still current.
            return this.InvokeIfNeeded(() =>
            {
                if (IsClosing || IsDisposed || searchClass.Cancelled || _searchId != searchClass.SearchId) return null;

                var cancel = false;
                var items = CreateSearchItems(assets, searchClass, ref cancel);
                return cancel ? null : items;
            });
        }

        private List<ListItemBase> AddSearchItems(
            object[] foundItems,
            Prinotix.Configuration.AssetCategory activeAssetType,
            SearchTree searchClass,
            ref bool cancel)
        {
            var assets = FilterSearchAssets(foundItems, GetHiddenPathPredicate(activeAssetType), searchClass, ref cancel);
            if (cancel) return new List<ListItemBase>();
            return CreateSearchItems(assets, searchClass, ref cancel);
        }

        /// <summary>
        /// The hidden path predicate is built on the UI thread even when the caller is a worker,
        /// because it reads TreeNodesData; the returned delegate is then used off the UI thread.
        /// </summary>
        private Func<string, bool> GetHiddenPathPredicate(Prinotix.Configuration.AssetCategory activeAssetType)
        {
            return this.InvokeIfNeeded(() => TreeNodesData.CreateHiddenPathPredicate(activeAssetType));
        }

        /// <summary>
        /// Turns raw search hits into assets, skipping hidden folders and any path that contains
        /// \cache\ (case-insensitive). A FileFindData hit keeps its file data, while a plain string
        /// path has no data and is queued in unverifiedFiles for a later existence check. When
        /// cancelled it sets cancel and returns an empty list, never a partial one.
        /// </summary>
        private List<SearchAsset> FilterSearchAssets(object[] foundItems, Func<string, bool> isHiddenPath, SearchTree searchClass, ref bool cancel)
        {
            var result = new List<SearchAsset>(foundItems.Length);
            if (foundItems.Length == 0) return result;

            var paths = new List<string>(foundItems.Length);
            var dataList = new List<FileFindData?>(foundItems.Length);
            foreach (var item in foundItems)
            {
                // Elements that are neither FileFindData nor string are dropped, so paths and
                // dataList stay the same length and index i always refers to the same hit in both.
                switch (item)
                {
                    case FileFindData data:
                        paths.Add(data.Path);
                        dataList.Add(data);
                        break;
                    case string itemPath:
                        paths.Add(itemPath);
                        dataList.Add(null);
                        break;
                }
            }
            // The total counts every path that was parsed, including those filtered out below, so
            // it can be larger than the number of items shown.
            _totalSearchResult += paths.Count;

            for (int i = 0; i < paths.Count; i++)
            {
                var path = paths[i];
                // Cancellation is checked for each path, so a newer search (a different SearchId)
                // stops this loop within one item.
                if (searchClass.Cancelled || _searchId != searchClass.SearchId)
                {
                    cancel = true;
                    return new List<SearchAsset>();
                }
                if (isHiddenPath is { } && isHiddenPath(AssetPath.GetDirectoryName(path))) continue;
                if (StringExtensions.Contains(path, @"\cache\", true)) continue;

                result.Add(new SearchAsset { Path = path, Data = dataList[i] });
                if (!dataList[i].HasValue) unverifiedFiles.Add(path);
            }
            return result;
        }

        /// <summary>
        /// For local paths only the drive root is checked, which is cheap. Any other path goes
        /// through FileEx.IsPathReady. A null or empty path counts as unavailable.
        /// </summary>
        private static bool IsSearchRootAvailable(string anyPathInRoot)
        {
            if (string.IsNullOrEmpty(anyPathInRoot)) return false;
            if (Shares.IsLocalPath(anyPathInRoot) || Shares.IsPathOnLocal(anyPathInRoot))
            {
                var root = AssetPath.GetPathRoot(anyPathInRoot);
                return !string.IsNullOrEmpty(root) && AssetDirectory.Exists(root);
            }
            return FileEx.IsPathReady(anyPathInRoot);
        }

        /// <summary>
        /// Hands the queued unverified paths to a background verifier. The search id is captured
        /// now, so results that arrive after a new search has started are ignored, both by the
        /// cancel callback and by ApplyFileVerification.
        /// </summary>
        private void StartShownFilesVerification()
        {
            // Flush empties the queue, so each path is checked only once per batch.
            var files = unverifiedFiles.Flush().ToList();
            if (files.Count == 0) return;
            var searchId = _searchId;
            Task.Run(() =>
            {
                try
                {
                    BackgroundFileVerifier.Run(files,
                        results => ApplyFileVerification(results, searchId),
                        () => IsClosing || _searchId != searchId,
                        IsSearchRootAvailable,
                        FileEx.Exists,
                        ex => Prinotix.Proxy.Logging.Instance.Error(ex),
                        ADD_FILES_PORTION);
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Error(ex);
                }
            });
        }

        private void RemoveEmbeddingMissingFiles(SearchTree searchClass)
        {
            var missing = searchClass?.TakeEmbeddingMissingFiles();
            if (missing == null || missing.Count == 0) return;
            Task.Run(() => RemoveMissingFilesFromDb(missing));
        }

        /// <summary>
        /// Deletes shortcut records for missing files. On SQL Server only UNC paths are removed, so
        /// a local path that is missing on this machine is left alone. Any failure is logged and
        /// does not propagate.
        /// </summary>
        private void RemoveMissingFilesFromDb(List<string> missing)
        {
            if (missing == null || missing.Count == 0) return;
            try
            {
                var shortCuts = PluginContext.SQLType == SQLType.SQLServer ? missing.Where(IsUncPath).ToList() : missing;
                if (shortCuts.Count == 0) return;

                PluginContext.DataBase.GetDbService().RemoveShortCuts(shortCuts);
            }
            catch (Exception ex) { Prinotix.Proxy.Logging.Instance.Error(ex); }
        }

        /// <summary>
        /// Accepts \\server\share and \\?\UNC\... paths. It rejects the device prefixes \\?\ and
        /// \\.\, which start with two backslashes but do not name a network share. For example,
        /// \\srv\a gives true and \\?\C:\x gives false.
        /// </summary>
        private static bool IsUncPath(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith(@"\\", StringComparison.Ordinal))
                return false;

            if (path.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase))
                return true;

            return !path.StartsWith(@"\\?\", StringComparison.Ordinal)
                && !path.StartsWith(@"\\.\", StringComparison.Ordinal);
        }

        /// <summary>
        /// Only Removed entries are deleted from the database. RootUnavailable and Unknown entries
        /// are hidden from the list but kept in the catalogue, because an unreachable drive does
        /// not prove that the file is gone.
        /// </summary>
        private void ApplyFileVerification(Dictionary<string, FileCheckResult> results, Guid searchId)
        {
            var gone = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var goneList = new List<string>();
            var found = new Dictionary<string, FileFindData>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in results)
            {
                switch (kv.Value.State)
                {
                    case FileCheckState.Found:
                        found[kv.Key] = kv.Value.Data;
                        break;
                    case FileCheckState.Removed:
                        goneList.Add(kv.Key);
                        gone.Add(kv.Key);
                        break;
                    case FileCheckState.RootUnavailable:
                    case FileCheckState.Unknown:
                        gone.Add(kv.Key);
                        break;
                }
            }
            RemoveMissingFilesFromDb(goneList);
            // The database cleanup above runs even when nothing in the list changes. Only the UI
            // pass is skipped when there are no results.
            if (gone.Count == 0 && found.Count == 0) return;
            this.InvokeIfNeeded(() =>
            {
                // The search may have changed while verification ran; stale results must not touch
                // the list of a newer search.
                if (IsClosing || IsDisposed || _searchId != searchId) return;
                var toRemove = new List<ListViewItem>();
                ExplorerFilesList.BeginUpdate();
                try
                {
                    // The items are copied with ToList first, so removing them later does not
                    // change the sequence being iterated.
                    foreach (var item in ExplorerFilesList.GetAllItems(false).ToList())
                    {
                        var name = item?.Name;
                        if (string.IsNullOrEmpty(name)) continue;
                        if (gone.Contains(name))
                        {
                            toRemove.Add(item);
                            continue;
                        }
                        // Shell data is attached only to items that have none yet, so data that is
                        // already present is not overwritten. Material items are excluded. A
                        // Created value of DateTime.MinValue marks data with no real file info and
                        // is skipped.
                        if (found.TryGetValue(name, out var data) && item is not MaterialListItem && !item.HasShell() && data.Created != DateTime.MinValue)
                        {
                            item.SetShell(new ShellData(data));
                            foreach (ListViewColumn column in ExplorerFilesList.Columns)
                                ExplorerFilesList.SetItemText(item, column);
                        }
                    }
                    if (toRemove.Count > 0)
                        ExplorerFilesList.Items.Remove(toRemove.ToArray());
                }
                finally
                {
                    ExplorerFilesList.EndUpdate();
                }
                if (toRemove.Count == 0) return;
                if (_isFilterItems && ExplorerFilesList.Items.Count == 0)
                    resetFiltersLabel.Show();
                StatusDataPanel.UpdateData();
            });
        }

        /// <summary>
        /// Builds the list items on the calling thread. Items with blank text are dropped. Each
        /// item starts as Unchecked. When cancelled it returns an empty list, as FilterSearchAssets
        /// does.
        /// </summary>
        private List<ListItemBase> CreateSearchItems(List<SearchAsset> assets, SearchTree searchClass, ref bool cancel)
        {
            var result = new List<ListItemBase>(assets.Count);
            foreach (var asset in assets)
            {
                if (searchClass.Cancelled || _searchId != searchClass.SearchId)
                {
                    cancel = true;
                    return new List<ListItemBase>();
                }
                var item = ExplorerFilesList.CreateListItem(asset.Path);
                if (string.IsNullOrWhiteSpace(item.Text)) continue;
                if (asset.Data is { } data && data.Created != DateTime.MinValue)
                {
                    var shell = new ShellData(data);
                    item.SetShell(shell);
                    foreach (ListViewColumn column in ExplorerFilesList.Columns)
                        ExplorerFilesList.SetItemText(item, column);
                }
                item.ItemStatus = Status.Unchecked;
                result.Add(item);
            }
            return result;
        }

        internal override Dictionary<Prinotix.Configuration.AssetCategory, CategoryInfo> CategoryInfoDictionary
        {
            get
            {
                // The dictionary is built lazily and only once the window handle exists. Before
                // that it may return null.
                if (_categoryInfo == null && IsHandleCreated && !IsDisposed) InitCategoryInfo(); return _categoryInfo;
            }
        }

        private CategoryInfo CategoryPrevious { get; set; }

        /// <summary>
        /// This throws if the selected tab's Tag is not a key in the dictionary.
        /// TryGetCurrentCategoryInfo returns null in that case instead.
        /// </summary>
        internal override CategoryInfo CurrentCategoryInfo => CategoryInfoDictionary[(Prinotix.Configuration.AssetCategory)_CategoryTabs.SelectedTab.Tag];

        private CategoryInfo TryGetCurrentCategoryInfo()
        {
            if (_CategoryTabs?.SelectedTab?.Tag is not Prinotix.Configuration.AssetCategory category)
                return null;
            CategoryInfo info = null;
            CategoryInfoDictionary?.TryGetValue(category, out info);
            return info;
        }

        public override Prinotix.Configuration.AssetCategory CurrentCategory
        {
            get
            {
                if (_PanelSwichTab.SelectedTab == _TabAssetFiles) return Prinotix.Configuration.AssetCategory.AssetTracking;
                return CurrentCategoryInfo.TreeView.Type;
            }
        }

        public override ListViewBase CurrentList
        {
            get
            {
                if (Disposing || IsDisposed) return null;
                return this.InvokeIfNeeded<ListViewBase>(() =>
                {
                    if (Disposing || IsDisposed) return null;
                    if (AssetFilesList == null || _PanelSwichTab.SelectedTab == _Tab3DExplorer)
                        return ExplorerFilesList;

                    return AssetFilesList;
                });
            }
        }

        internal override TreeviewAsset CurrentTreeView => CurrentCategoryInfo?.TreeView;

        internal override TreeNodesData TreeNodesData
        {
            get
            {
                // The tree data is rebuilt whenever the database type changes. The old instance is
                // disposed, and the settings panel is pointed at the new one.
                if (_treeNodesData == null || _treeNodesData.SQLType != PluginContext.SQLType)
                {
                    _treeNodesData?.Dispose();
                    _treeNodesData = new TreeNodesData(PluginContext);
                    treeSettingsPanel?.SetTreeNodesData(_treeNodesData);
                }

                return _treeNodesData;
            }
        }

        public override ShellListView ExplorerFilesList => ExplorerPanel.ListView;

        public override Assets.AssetListView AssetFilesList => AssetTabPage.AssetFilesList;

        public bool InPaintMode
        {
            get => _inPaintMode;
            set
            {
                _inPaintMode = value;
                ExplorerPanel.PanelPlaceObjects.Enabled = !_inPaintMode;
            }
        }

        private void ApplyLocalization()
        {
            StatusSplit.Text = _PanelSwichTab.SelectedTab == _Tab3DExplorer
                ? Resources.MainForm_AssetInspector
                : string.Empty;
            _Models.Text = Resources.Enum_AssetCategory_Models;
            _Materials.Text = Resources.Enum_AssetCategory_Materials;
            _Textures.Text = Resources.Enum_AssetCategory_Textures;
            _IES.Text = Resources.Enum_AssetCategory_IES;
            _Tab3DExplorer.Text = Resources.Enum_AssetCategory_Explorer;
            _TabAssetFiles.Text = Resources.Enum_AssetCategory_AssetTracking;

            Menu_Item_File.Text = Resources.MainForm_MenuFile;
            Menu_Item_Help.Text = Resources.MainForm_MenuHelp;

            columnSceneName.Text = Resources.MainForm_ColumnSceneName;
            columnScenePath.Text = Resources.Renamer_ColumnPath;
            columnSceneType.Text = Resources.AssetTabPage_ColumnType;
            columnSceneStatus.Text = Resources.Renamer_ColumnStatus;

            toolTip1.SetToolTip(checkBoxRelationOR, Resources.MainForm_CategoriesOrTooltip);
            toolTip1.SetToolTip(checkBoxRelationAnd, Resources.MainForm_CategoriesAndTooltip);
            toolTip1.SetToolTip(sortToolStripItemsButton, Resources.Relink_SortCaption);
            sortMaterialsByDefaultToolStripMenuItem.Text = Resources.Enum_NodePlaceMode_Default;
            sortByNameToolStripMenuItem.Text = Resources.Common_Name;
            sortByFolderToolStripMenuItem.Text = Resources.Common_Folder;
            sortByDateModifiedToolStripMenuItem.Text = Resources.MainForm_DateModified;
            sortByTypeToolStripMenuItem.Text = Resources.InitCommonControls_FileType;
            sortBySizeToolStripMenuItem.Text = Resources.MainForm_FileSize;
            sortSearchResult.Text = Resources.MainForm_SearchSortingLabel;
            sortSearchContinuous.Text = Resources.MainForm_Continuous;
            sortSearchFinalOnly.Text = Resources.MainForm_FinalOnly;
            sortSearchDisabled.Text = Resources.MainForm_Disabled;

            HelpMenuItem.Text = Resources.Common_Help;
            WhatNewMenuItem.Text = Resources.MainForm_WhatsNew;
            VideoTutorsMenuItem.Text = Resources.BatchRelink_VideoTutorials;
            HotKeysMenuItem.Text = Resources.MainForm_HotKeys;
            ActivateMenuItem.Text = Resources.BatchRelink_Activation;
            BackupSettings.Text = Resources.MainForm_ExportImportSettings;
            SupportRequestMenuItem.Text = Resources.BatchRelink_CreateSupportRequest;
            ChekUpdateMenuItem.Text = Resources.BatchRelink_CheckForUpdates;
            AboutMenuItem.Text = Resources.BatchRelink_About;

            if (fileHeaderItem != null)
            {
                fileHeaderItem.Text = Resources.MainForm_File;
                toolsHeaderItem.Text = Resources.Common_Tools;
                customizeHeaderItem.Text = Resources.BatchRelink_Customize;
                helpHeaderItem.Text = Resources.Common_Help;
                RedrawHeader();
            }
        }

        /// <summary>
        /// This walks the whole control tree recursively and gives every container the form's
        /// AutoScaleMode.
        /// </summary>
        private void SetAutoScaleModes(Control parent)
        {
            switch (parent)
            {
                case ContainerControl container:
                    container.AutoScaleMode = AutoScaleMode;
                    break;
            }

            foreach (Control con in parent.Controls) SetAutoScaleModes(con);
        }

    }
}
