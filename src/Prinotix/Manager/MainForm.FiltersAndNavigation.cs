/*
 * Filters the explorer file list and handles navigation from the address bar, the file list and
 * the category tree for the main form. The filter handler runs when the list raises its filter
 * event. It prefills item data from the database, tests each item against a metadata cache, and
 * reorders the result by similarity. Before the list navigates, its handler stops any running
 * search, resets sort and filter state, records history and reattaches the filter handler. Tree
 * multi-selection detaches the navigation handlers so that several folders can load into one list,
 * and fields such as _isFilterItems, _isSearchProcessing, _pendingNavigation and _selNodes carry
 * state between these handlers.
 */
using Autodesk.Max;
using ExplorerFramework.Nodes;
using Prinotix.Classes;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using static Prinotix.Configuration.FilterSettings;
using Prinotix.DataBase;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Database;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Properties;
using Prinotix.Manager.Settings;
using static Prinotix.Manager.Settings.History;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Thumbnail;
using VelroRen.Core.Services;
using MaxCustomControls;
using Microsoft.VisualBasic;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Schema;
using MouseButtons = System.Windows.Forms.MouseButtons;

namespace Prinotix.Manager;

public sealed partial class MainForm : MainFormBase
{
    private void ClearFilters()
    {
        // Drawing is suspended so the list repaints once, after every filter setting has been
        // cleared and the filters have been applied again.
        ExplorerFilesList.SuspendDrawing();
        UpdateResetFilters();
        foreach (ToolStripItem item in ExplorerUtilityToolStrip.FilterModelsMenuStrip.Items)
        {
            // Only menu entries tagged with an AssetFilter are filter toggles; separators and
            // other entries are skipped.
            if (item.Tag is not AssetFilter assetFilter)
            {
                continue;
            }

            // Only split buttons have their check cleared here; other entries tagged with an
            // AssetFilter keep their state.
            if (item is ToolStripSplitButtonEx button)
            {
                button.Checked = false;
            }
        }

        this.PluginContext.Config.AssetFilters.EnableFilterColors = false;
        this.PluginContext.Config.AssetFilters.EnableFilterColorLabels = false;
        FindSimilarObjects.ClearEmbeddingFilter(this.PluginContext.Config.AssetFilters, ExplorerFilesList);
        this.PluginContext.Config.AssetFilters.Update(AssetFilter.Additional, FilterHas.Advanced, false);
        ExplorerUtilityToolStrip.TextBoxFilter.Text = string.Empty;
        // This runs after all config changes so the list is filtered once, against the combined
        // cleared state.
        ExplorerUtilityToolStrip.ApplyFilters();
        ExplorerFilesList.ResumeDrawing(true);
    }

    /// <summary>
    /// Hides both empty-result labels and clears the flag recording that the last filter pass
    /// removed items.
    /// </summary>
    private void UpdateResetFilters()
    {
        resetFiltersLabel.Hide();
        nothingFoundLabel.Hide();
        _isFilterItems = false;
    }

    private void ExplorerFilesList_OnFilterItems(object sender, FilterItemsEventArgs e)
    {
        // The flag is reset first so that every early return reports no change and the list keeps
        // its items as they are.
        e.IsChanged = false;
        if (CurrentTreeView is null || IsClosing)
        {
            return;
        }

        int addFilesPortion = ADD_FILES_PORTION;
        if (e.Items.Count == 0)
        {
            return;
        }

        // Catalog items need their item controls before they are filtered, so controls are created
        // only for items that have none yet.
        if (CurrentTreeView.Type == AssetCategory.Catalog)
        {
            foreach (ListItemBase listItem in e.Items)
            {
                if (listItem.ItemControls.Count == 0)
                {
                    InitItemControls(listItem);
                }
            }
        }

        // One cache instance is shared by the parallel and sequential paths below, and it is
        // flushed only once every IsVisible call has finished.
        FilterMetaCacheCollector metaCache = new(this.PluginContext, false);
        List<ListItemBase> values = new(e.Items);
        // There are three paths. Above TIME_SORT items, only the first TIME_SORT are filtered now
        // and a full ApplyFilters is queued. From ADD_FILES_PORTION items up, the filter runs in
        // parallel. Below that, it runs sequentially.
        bool largeFilter = values.Count > TIME_SORT;
        bool useParallel = values.Count >= addFilesPortion;

        List<ListItemBase> filteredItems;
        if (largeFilter)
        {
            // Items after the first TIME_SORT are not part of this pass's result.
            List<ListItemBase> rangeItems = values.GetRange(0, TIME_SORT);
            PrepareItemsForFilter(rangeItems);
            // AsOrdered keeps the surviving items in their original list order despite parallel
            // evaluation, and ToList forces evaluation before Flush is called.
            filteredItems = rangeItems
                .AsParallel()
                .AsOrdered()
                .Where(item => metaCache.IsVisible(item).visible)
                .ToList();
            // BeginInvoke queues the call instead of running it, so ApplyFilters starts after this
            // handler returns. It is skipped if the form began closing in the meantime.
            ExplorerFilesList.BeginInvoke(new Action(() =>
            {
                if (!IsClosing)
                {
                    ApplyFilters();
                }
            }));
        }
        else if (useParallel)
        {
            PrepareItemsForFilter(values);
            filteredItems = values
                .AsParallel()
                .AsOrdered()
                .Where(item => metaCache.IsVisible(item).visible)
                .ToList();
        }
        else
        {
            PrepareItemsForFilter(values);
            filteredItems = new List<ListItemBase>(values.Count);
            foreach (ListItemBase item in values)
            {
                if (metaCache.IsVisible(item).visible)
                {
                    filteredItems.Add(item);
                }
            }
        }

        metaCache.Flush();

        // Similarity sorting can reorder items without changing their count, so IsChanged also
        // reports a reorder.
        bool sortingChanged = FilterSimilarObjects.SortItemsBySimilarity(filteredItems);
        // A change is detected by count alone. For example, 120 items in and 120 out counts as
        // unchanged, even if the filter result differs.
        bool isChanged = filteredItems.Count != e.Items.Count;
        e.IsChanged = isChanged || sortingChanged;
        e.Items = filteredItems;
        _isFilterItems = isChanged;
        // The reset label appears only when filtering removed items and both the list and the
        // result are empty. For example, 10 items in, 0 out, on an empty list.
        if (_isFilterItems && ExplorerFilesList.Items.Count == 0 && filteredItems.Count == 0)
        {
            resetFiltersLabel.Show();
        }
    }

    private void PrepareItemsForFilter(List<ListItemBase> items)
    {
        // Loads missing ItemData for the items before filtering. The IsClosing delegate lets the
        // parallel fetch and the apply step stop partway through.
        if (IsClosing)
        {
            return;
        }

        try
        {
            // When every item is already prefilled, the database is not touched. The finally block
            // still computes similarity scores.
            List<ListItemBase> pending = ItemDataLoader.GetPrefillPending(items);
            if (pending.Count == 0)
            {
                return;
            }

            ConcurrentDictionary<string, ItemData> fetched = ItemDataLoader.FetchItemDataParallel(pending, this.PluginContext.DataBase, () => IsClosing);
            ItemDataLoader.ApplyItemData(pending, fetched, () => IsClosing);
        }
        finally
        {
            // This runs in finally, so similarity scores are ensured even when nothing was pending
            // or the fetch threw.
            FilterSimilarObjects.EnsureScoresFor(this, items);
        }
    }

    private void addressComboBox_Navigate(object sender, Prinotix.Forms.NavigateEventArgs e)
    {
        Cursor.Current = Cursors.WaitCursor;
        Cursor.Show();
        // A node that already belongs to a tree view is selected directly. Otherwise the current
        // tree is searched by name, and the file list navigates to the shell folder as a fallback.
        if (e.Node?.TreeView != null)
        {
            e.Node.TreeView.SelectedNode = e.Node;
            e.Node.EnsureVisibleFixScrolling();
        }
        else
        {
            TreeNode node = null;
            if (e.Node != null && e.Node.NodeShell != null && CurrentTreeView != null)
            {
                node = CurrentTreeView.FindNodeByName(CurrentTreeView.Nodes, e.Node);
                CurrentTreeView.SelectedNode = node;
            }

            // The shell-folder fallback runs only when no tree node matched and the file list is
            // the current list.
            if (node == null && CurrentList == ExplorerFilesList && ExplorerFilesList != null)
            {
                if (e.Node != null && e.Node.NodeShell != null)
                {
                    ExplorerFilesList.Navigate(new SystemFolder(e.Node.NodeShell), true, true);
                }
            }
            else if (node != null)
            {
                node.EnsureVisibleFixScrolling();
            }

            // If the address text names an existing file, list items whose key equals the trimmed
            // path are selected, and the first one is scrolled into view.
            if (ExplorerFilesList.Items.Count > 0)
            {
                AddressComboBox ad = (AddressComboBox)sender;
                if (File.Exists(ad.Text.Trim()))
                {
                    ListViewItem[] lvis = ExplorerFilesList.Items.Find(ad.Text.Trim(), false);
                    foreach (ListViewItem lvi in lvis)
                    {
                        lvi.Selected = true;
                    }

                    ListViewItem itemFirst = lvis.FirstOrDefault();
                    itemFirst?.EnsureVisible();
                }
            }
        }

        Cursor.Current = Cursors.Default;
        Cursor.Show();
    }

    private void ExplorerFilesListBeforeNavigate(object sender, Prinotix.Manager.ShellControls.NavigateEventArgs e)
    {
        if (IsClosing)
        {
            return;
        }

        // Each navigation advances the archive check generation and hides the archive problem
        // label left from the previous folder.
        _archiveCheckGeneration++;
        archiveProblemLabel.Hide();
        FindSimilarObjects.DisableSort = false;
        // With the similarity or text-vector filter on, the list uses a similarity sorter, and the
        // current sorter stays if none is created. Otherwise the existing sort column is reset to
        // ascending.
        if (this.PluginContext.Config.AssetFilters.FilterSimilarObjects ||
            this.PluginContext.Config.AssetFilters.FilterByTextVector)
        {
            IComparer comparer = FilterSimilarObjects.CreateSimilaritySorter();
            if (comparer is not null)
            {
                ExplorerFilesList.ListViewItemSorter = comparer;
            }
        }
        else if (ExplorerFilesList.SortColumn != null)
        {
            ExplorerFilesList.SetSortColumn(ExplorerFilesList.SortColumn, ascending: true);
        }

        ResetSearchGroups();
        CancelApplyFilters();
        UnfreezeListForSearch();
        // Drawing and refresh are suspended here and resumed in finally, so cancelled navigations
        // and early returns still restore painting.
        ExplorerFilesList.Parent.SuspendDrawing();
        ExplorerFilesList.SuspendDrawing();
        ExplorerFilesList.BeginUpdateRefresh();
        try
        {
            // While the form is still loading, the navigation is cancelled and replayed to the
            // same target once the form has finished showing.
            if (BeforeLoad)
            {
                e.Cancel = true;
                OnAfterCompleteShow += (s, args) =>
                {
                    if (e.NextNode is not null)
                    {
                        ExplorerFilesList.Navigate((FolderBase)e.NextNode, addToHistory: true, useTreeWalker: true);
                    }
                };

                return;
            }

            UpdateResetFilters();
            if (!e.Cancel)
            {
                _searchId = Guid.Empty;
            }

            // The filter handler stays detached while the list is reset, so clearing items does
            // not trigger a filter pass. It is reattached after ClearItems.
            ExplorerFilesList.OnFilterItems -= ExplorerFilesList_OnFilterItems;

            if (_isSearchProcessing)
            {
                _explorerSearchClass?.Stop();
                // When a search is still running and the target differs, a 50 ms timer polls until
                // the search stops being busy. It allows up to 40 attempts, which is 40 × 50 =
                // 2000 ms, and then navigates to the target. _pendingNavigation prevents a second
                // timer.
                if (e.NextNode != null && e.NextNode != e.PrevNode)
                {
                    if (!_pendingNavigation)
                    {
                        _explorerSearchClass?.Stop();

                        // The search instance is captured before the field is cleared below, so
                        // the timer can still check its IsBusy state.
                        SearchTree stoppingSearch = _explorerSearchClass;
                        _pendingNavigation = true;
                        System.Windows.Forms.Timer timer = new() { Interval = 50 };
                        int attempts = 40;
                        timer.Start();
                        timer.Tick += (o, args) =>
                        {
                            attempts--;
                            if (!_isSearchProcessing || (stoppingSearch is null || !stoppingSearch.IsBusy) || IsClosing || IsDisposed || attempts == 0)
                            {
                                _isSearchProcessing = false; timer.Stop();
                                timer.Dispose();
                                _pendingNavigation = false;
                                itemsPortion?.Clear();
                                if (!IsClosing && !IsDisposed)
                                {
                                    ExplorerFilesList.Navigate((FolderBase)e.NextNode, addToHistory: true, useTreeWalker: true);
                                }
                            }
                        };
                    }

                    _explorerSearchClass?.Dispose();
                    _explorerSearchClass = null;
                    // If the search is still flagged as running, this navigation is cancelled and
                    // the timer performs it later.
                    if (_isSearchProcessing)
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                itemsPortion?.Clear();
                _explorerSearchClass?.Dispose();
                _explorerSearchClass = null;
            }

            _explorerSearchClass?.Dispose();
            _explorerSearchClass = null;

            _isSearchProcessing = false;
            if (!e.Cancel)
            {
                _searchId = Guid.Empty;
                if (e.PrevNode is not null)
                {
                    e.PrevNode.Flags &= ~NodeFlags.SearchResults;
                }

                if (e.NextNode is not null)
                {
                    e.NextNode.Flags &= ~NodeFlags.SearchResults;
                }
            }

            _totalSearchResult = 0;
            // The source list is updated when an uncancelled navigation has no target, or when the
            // target is neither Favorites nor flagged as Searching. For example, a navigation to a
            // Favorites node yields false.
            bool updateSourceList = (!e.Cancel && e.NextNode is null) ||
                                    (e.NextNode is not null &&
                                     e.NextNode is not Favorites &&
                                     !e.NextNode.Flags.HasAnyEnum(NodeFlags.Searching));
            UpdateSearch(false, updateSourceList, true);
            // History is recorded only for uncancelled navigations that have a target node.
            if (!e.Cancel && CurrentTreeView is not null && CurrentCategoryInfo.History is not null)
            {
                if (e.NextNode is not null)
                {
                    PathInfo newPathInfo = new(e.NextNode, (TreeViewBase)e.NextNode.TreeView);
                    CurrentCategoryInfo.History.HistoryNavigate(ExplorerFilesList, e.PrevNode, newPathInfo,
                        e.SelectedIndices);
                }
            }

            ExplorerNavigationPanel.SearchButton.Checked = false;
            ExplorerFilesList.ClearItems();
            UpdateResetFilters();
            ExplorerFilesList.OnFilterItems += ExplorerFilesList_OnFilterItems;

            // In the Scripts category, texture excludes are keyed by the target. A catalog without
            // a shell uses its DbIndex, other shell-less nodes use an empty string, and shell
            // folders use their parsing name.
            switch (CurrentCategoryInfo.TreeView.Type)
            {
                case AssetCategory.Scripts:
                    if (e.NextNode is null)
                    {
                        break;
                    }

                    if (e.NextNode.NodeShell is null)
                    {
                        if (e.NextNode is Catalog && e.NextNode.TreeView is not null)
                        {
                            FolderBase item = (FolderBase)e.NextNode;
                            this.PluginContext.Config.Extensions.TextureExcludes.UpdateExtensions(
                                item.DbIndex.ToString());
                        }
                        else
                        {
                            this.PluginContext.Config.Extensions.TextureExcludes.UpdateExtensions(string.Empty);
                        }
                    }
                    else
                    {
                        this.PluginContext.Config.Extensions.TextureExcludes.UpdateExtensions(
                            e.NextNode.NodeShell.ParsingName);
                    }

                    break;
            }
        }
        finally
        {
            ExplorerFilesList.EndUpdateRefresh(false);
            ExplorerFilesList.ResumeDrawing();
            ExplorerFilesList.Parent.ResumeDrawing();
            ExplorerFilesList.Invalidate();
        }
    }

    private void Categories_SelectedNodesChanged(object sender, TreeViewNodesEventArgs e)
    {
        if (IsClosing)
        {
            return;
        }

        if (ExplorerFilesList.TreeView?.Equals(sender) != true)
        {
            return;
        }

        CancelApplyFilters();
        TreeviewAsset tree = (TreeviewAsset)sender;
        // For a single selection that follows an earlier selection from the active tree, the
        // change is a plain history navigation, and _selNodes is reset to that one node.
        if (tree.SelectedNodes.Length < 2)
        {
            if (tree.SelectedNode != null && _selNodes.Length != 0 && _selNodes.Any(node => node.TreeView == ActiveTreeView))
            {
                ExplorerFilesList.Navigate((FolderBase)tree.SelectedNode, addToHistory: true, useTreeWalker: true);
                _selNodes = new[] { (ShellTreeNode)tree.SelectedNode };
                return;
            }

            _selNodes = Array.Empty<ShellTreeNode>();
        }

        if (_selNodes.Length == 0)
        {
            ExplorerFilesList.ClearItems();
        }

        // Once the list holds 50000 items, no further folders are added.
        if (ExplorerFilesList.Items.Count >= 50000)
        {
            return;
        }

        // BeforeNavigate clears the list, so it and NavigationComplete are detached here. This
        // lets several folders load into the same list one after another. Both are reattached at
        // the end.
        ExplorerFilesList.BeforeNavigate -= ExplorerFilesListBeforeNavigate;
        ExplorerFilesList.NavigationComplete -= this.OnNavigationComplete;
        ExplorerFilesList.BeginUpdateRefresh();

        // When the setting is on and at least two Favorites with DbIndex above 0 are selected,
        // they load through a single Navigate call.
        bool fastAdd = this.PluginContext.Config.Explorer.CategoriesShowAnd;
        List<Favorites> favorites = null;
        if (fastAdd)
        {
            favorites = tree.SelectedNodes.Where(node => node is Favorites { DbIndex: > 0 }).Select(node => (Favorites)node).ToList();
            if (favorites.Count < 2)
            {
                fastAdd = false;
            }
        }

        if (fastAdd)
        {
            ExplorerFilesList.Navigate(favorites);
        }

        else if (e.RemovedNodes.Any())
        {
            // After a removal, the list is rebuilt from every node still selected, stopping at the
            // 50000-item cap.
            ExplorerFilesList.ClearItems();
            foreach (ShellTreeNode node in tree.SelectedNodes)
            {
                if (ExplorerFilesList.Items.Count < 50000)
                {
                    ExplorerFilesList.Navigate((FolderBase)node, addToHistory: false, useTreeWalker: true);
                }
            }
        }
        else
        {
            // When nodes were only added, each new node not already shown is appended, and nodes
            // already in _selNodes or currently displayed are skipped.
            foreach (ShellTreeNode node in e.NewNodes)
            {
                if (_selNodes.Contains(node) || ExplorerFilesList.CurrentNode == node || ExplorerFilesList.Items.Count >= 50000)
                {
                    continue;
                }

                ExplorerFilesList.Navigate((FolderBase)node, addToHistory: false, useTreeWalker: false);
            }
        }

        ExplorerFilesList.EndUpdateRefresh(false);
        // The selection is remembered so the next change can tell added nodes from existing ones.
        _selNodes = tree.SelectedNodes.ToArray();
        StatusDataPanel.UpdateStatusDataPanel();
        ExplorerFilesList.BeforeNavigate += ExplorerFilesListBeforeNavigate;
        ExplorerFilesList.NavigationComplete += this.OnNavigationComplete;
    }
}
