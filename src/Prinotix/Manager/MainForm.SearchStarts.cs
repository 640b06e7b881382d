/*
 * Starts the form's non-text searches: color palettes, image embeddings, color labels, an explicit
 * file list and AI object categories. Each entry point first clears the current search identity
 * (_searchId, _searchText, _totalSearchResult). It then stops, unhooks and disposes any running
 * SearchTree, resets filter and group state, and builds a new SearchTree configured for its kind
 * of query. The new tree's SearchId is stored in _searchId, which UpdateNothingFound compares
 * against so that late callbacks from an older search are ignored. Color and object searches
 * collect the ids of matching items that are already visible before the list is cleared, and pass
 * them along as PreMatchedFileIds.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.Max;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Settings;
using Prinotix.MaxBindings;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ShellControls;
using Prinotix.Configuration;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.Localization;
using Prinotix.Classes;
using Prinotix.Proxy;
using Microsoft.WindowsAPICodePack.Shell;
using static Prinotix.Manager.Extensions;
using SearchFlags = Prinotix.Configuration.SearchFlags;

namespace Prinotix.Manager
{
	public sealed partial class MainForm : MainFormBase
	{
        #region Methods

        /// <summary>
        /// Shows the "nothing found" label for a finished search, but only if the form is still
        /// alive and the search is the current, uncancelled one. The list must also be empty, and
        /// no item filtering may be active.
        /// </summary>
        private void UpdateNothingFound(SearchTree searchClass)
        {
            if (IsClosing || IsDisposed || ExplorerFilesList == null || searchClass == null)
            {
                return;
            }
            // A search that was replaced (its SearchId no longer equals _searchId) or cancelled
            // must not show the label over the results of the newer search.
            if (_searchId != searchClass.SearchId || searchClass.Cancelled)
            {
                return;
            }
            if (ExplorerFilesList.Items.Count == 0 && !_isFilterItems)
            {
                nothingFoundLabel.Show();
            }
        }

        /// <summary>
        /// Runs a palette search over the database: it tears down the previous search, clears
        /// filters and the list, then starts a new SearchTree with the ByColor flag and the given
        /// colors, parameters, pre-matched ids and topK.
        /// </summary>
        private void StartSearchByColor(
            IEnumerable<IEnumerable<FileColorInfo>> colorGroups,
            ColorSearcher.Parameters colorParameters,
            IEnumerable<long> preMatchedFileIds = null,
            int topK = 0)
        {
            // The identity is reset before the null check, so even when the method returns early,
            // results from the old search no longer match _searchId.
            _searchId = Guid.Empty;
            _searchText = null;
            _totalSearchResult = 0;

            if (ExplorerFilesList == default)
            {
                return;
            }

            // The handlers are detached before Stop so that items still produced by the old tree
            // cannot reach the list. If the tree is still busy, messages are pumped once before
            // Dispose. itemsPortion is cleared both before and after, so the buffer is empty
            // whatever was queued during shutdown.
            if (_explorerSearchClass != default)
            {
                itemsPortion.Clear();

                lock (_lockObject)
                {
                    _explorerSearchClass.FoundItems -= explorerSearchClass_FoundItemsHandler;
                    _explorerSearchClass.Completed -= ExplorerSearchClass_Completed;

                    _explorerSearchClass.Stop();

                    if (_explorerSearchClass.IsBusy)
                    {
                        Application.DoEvents();
                    }

                    _explorerSearchClass.Dispose();

                    itemsPortion.Clear();

                    _explorerSearchClass = null;
                }
            }

            // Filters, pending filter application and search groups are reset before the list is
            // frozen and cleared, so the new results arrive into a blank, unfiltered list.
            TurnOffComplexFilters();

            UpdateResetFilters();

            CancelApplyFilters();

            ResetSearchGroups();

            FreezeListForSearch();

            ExplorerFilesList.ClearItems();

            itemsPortion.Clear();

            var flags = SearchFlags.ByColor;

            // The color search is scoped to the database category that matches the list's current
            // asset category.
            colorParameters.Category = TreeDataBase.ConvertToDbCategory(ExplorerFilesList.AssetCategory);

            lock (_lockObject)
            {
                // The tree is created, wired and recorded as current under _lockObject, so code
                // that takes the same lock sees either the old tree or a fully configured new one.
                _explorerSearchClass = new SearchTree(ExplorerFilesList.AssetCategory, CurrentTreeView);

                _explorerSearchClass.FoundItems += explorerSearchClass_FoundItemsHandler;
                _explorerSearchClass.Completed += ExplorerSearchClass_Completed;
                _explorerSearchClass.SearchColors = colorGroups;
                _explorerSearchClass.ColorParameters = colorParameters;
                _explorerSearchClass.PreMatchedFileIds = preMatchedFileIds;
                _explorerSearchClass.ColorTopK = topK;
                _searchId = _explorerSearchClass.SearchId;
            }

            lock (_lockObject)
            {
                // MarkDestroyItems is cleared and ShowLoadingInfo is set on both the tree and the
                // list's current node before the search starts, so a loading indicator can be
                // shown while results arrive.
                _explorerSearchClass.Flags &= ~NodeFlags.MarkDestroyItems;

                _explorerSearchClass.Flags |= NodeFlags.ShowLoadingInfo;

                if (ExplorerFilesList.CurrentNode != null)
                {
                    ExplorerFilesList.CurrentNode.Flags |= NodeFlags.ShowLoadingInfo;
                }

                // No tree nodes or paths are passed; the query is carried entirely by the
                // properties set on the tree above.
                _explorerSearchClass.StartSearch(Plugin, Array.Empty<ShellTreeNode>(), Array.Empty<string>(), flags, -1, false, true);
            }
        }

        /// <summary>
        /// Ranks database items by similarity to one or more query embeddings. The visible items'
        /// ids and categories are captured first, then the new SearchTree is configured on the UI
        /// thread, and finally it is started with the ByEmbedding flag.
        /// </summary>
        internal override void StartEmbeddingSearch(
            IList<float[]> queryEmbeddings,
            IList<string> queryNames,
            AiCategoryGroup aiGroup,
            int topK = 1000,
            float? minSimilarity = null)
        {
            // An empty query returns before _searchId is touched, so a running search is left in
            // place and stays current.
            if (queryEmbeddings == null || queryEmbeddings.Count == 0)
            {
                return;
            }

            _searchId = Guid.Empty;
            _searchText = null;
            _totalSearchResult = 0;

            if (ExplorerFilesList == null || queryEmbeddings == null || queryEmbeddings.Count == 0)
            {
                return;
            }

            if (_explorerSearchClass != default)
            {
                itemsPortion.Clear();

                lock (_lockObject)
                {
                    _explorerSearchClass.FoundItems -= explorerSearchClass_FoundItemsHandler;
                    _explorerSearchClass.Completed -= ExplorerSearchClass_Completed;

                    _explorerSearchClass.Stop();

                    if (_explorerSearchClass.IsBusy)
                    {
                        Application.DoEvents();
                    }

                    _explorerSearchClass.Dispose();

                    itemsPortion.Clear();

                    _explorerSearchClass = null;
                }
            }

            // Embedding is a pure ranking query — disable UI-level auto-sort.
            FindSimilarObjects.DisableSort = true;

            // Collect visible item DB ids upfront (UI thread, before async search)
            var visibleIds = new Dictionary<long, List<Prinotix.DataBase.CategoriesData>>();

            // Only initialized items with a positive DbIndex and at least one category are
            // recorded. A later item with the same DbIndex overwrites the earlier entry. For
            // example, items with ids 0, 7 (no categories) and 12 (two categories) yield a single
            // entry, 12 mapped to those two categories.
            var allItems = ExplorerFilesList?.GetAllItems(false);
            if (allItems != null)
            {
                foreach (var li in allItems)
                {
                    if (!li.ItemData.IsInit)
                    {
                        continue;
                    }

                    var dbIdx = (li as IDataBaseItem)?.DbIndex ?? 0L;
                    if (dbIdx <= 0)
                    {
                        continue;
                    }

                    var categories = li.ItemData.Categories?.ToList();
                    if (categories == null || categories.Count == 0)
                    {
                        continue;
                    }

                    visibleIds[dbIdx] = categories;
                }
            }

            // All ExplorerFilesList mutations run on the UI thread.
            bool initialized = false;
            // If the delegate never runs, initialized stays false and the search is not started;
            // the log message names the handle-not-ready or disposing case.
            Prinotix.Forms.Extensions.ControlExtensions.InvokeIfNeeded(this, () =>
            {
                // This path does not call FreezeListForSearch or ClearItems itself; all list
                // preparation happens through these calls on the UI thread.
                UpdateSearch(true, false, true);

                TurnOffComplexFilters();

                CancelApplyFilters();

                UpdateResetFilters();

                ResetSearchGroups();

                itemsPortion.Clear();

                lock (_lockObject)
                {
                    StatusDataPanel?.StartProgress("Searching by image…");
                    _explorerSearchClass = new SearchTree(ExplorerFilesList.AssetCategory, CurrentTreeView);

                    _explorerSearchClass.FoundItems += explorerSearchClass_FoundItemsHandler;
                    _explorerSearchClass.Completed += ExplorerSearchClass_Completed;
                    _explorerSearchClass.QueryEmbeddings = queryEmbeddings;
                    _explorerSearchClass.EmbeddingAiGroup = aiGroup;
                    // NextEmbeddingSearchFullScan and NextEmbeddingSearchGate are one-shot
                    // settings. Each is copied onto this tree and then reset, so it affects only
                    // this search.
                    _explorerSearchClass.EmbeddingAllowFullScan = NextEmbeddingSearchFullScan;
                    NextEmbeddingSearchFullScan = false;
                    _explorerSearchClass.EmbeddingGateVector = NextEmbeddingSearchGate;
                    NextEmbeddingSearchGate = null;
                    _explorerSearchClass.EmbeddingTopK = topK;
                    _explorerSearchClass.EmbeddingMinSimilarityOverride = minSimilarity;
                    _explorerSearchClass.EmbeddingQueryNames = queryNames;
                    // An empty visible-id map is passed as null rather than as an empty
                    // dictionary.
                    _explorerSearchClass.EmbeddingVisibleItemIds = visibleIds.Count > 0 ? visibleIds : null;
                    _explorerSearchClass.EmbeddingRootAvailable = IsSearchRootAvailable;
                    _searchId = _explorerSearchClass.SearchId;

                    initialized = true;
                }
            });

            // Starting is done outside the invoked delegate, under the lock, and only after the
            // tree is known to exist.
            if (!initialized)
            {
                Logging.Instance.Debug("StartEmbeddingSearch: skipped — UI handle not ready or form disposing");
                return;
            }

            lock (_lockObject)
            {
                _explorerSearchClass.Flags &= ~NodeFlags.MarkDestroyItems;

                _explorerSearchClass.Flags |= NodeFlags.ShowLoadingInfo;

                if (ExplorerFilesList.CurrentNode != null)
                {
                    ExplorerFilesList.CurrentNode.Flags |= NodeFlags.ShowLoadingInfo;
                }

                // The query is carried by the tree's embedding properties, so no nodes or paths
                // are passed.
                _explorerSearchClass.StartSearch(Plugin, Array.Empty<ShellTreeNode>(), Array.Empty<string>(), SearchFlags.ByEmbedding, -1, false, true);
            }
        }

        /// <inheritdoc />
        internal override void StartEmbeddingSearchByVectors(
            IList<float[]> queryEmbeddings,
            IList<string> queryNames = null,
            IEnumerable<Prinotix.DataBase.CategoriesData> queryCategories = null,
            int topK = 1000,
            float? minSimilarity = null)
        {
            // Nothing happens for null or empty vectors, matching the guard in
            // StartEmbeddingSearch.
            if (queryEmbeddings == null || queryEmbeddings.Count == 0)
            {
                return;
            }

            // Without query categories the group stays default. Otherwise the categories are
            // wrapped in one AiCategoryGroup that uses SearchTree.EmbeddingScoreMargin; for
            // example, two categories give a single group holding both.
            AiCategoryGroup aiGroup = default;
            if (queryCategories != null)
            {
                aiGroup = new AiCategoryGroup(queryCategories.ToArray(), null, SearchTree.EmbeddingScoreMargin);
            }

            StartEmbeddingSearch(queryEmbeddings, queryNames, aiGroup, topK, minSimilarity);
        }

        /// <summary>
        /// Searches by color label, passing the ARGB values as SearchColorLabelIds and using the
        /// ByColorLabel flag. Unlike the color and object searches, it does not call
        /// TurnOffComplexFilters.
        /// </summary>
        internal void StartSearchByColorLabels(IEnumerable<int> colorLabelArgbValues)
        {
            _searchId = Guid.Empty;
            _searchText = null;
            _totalSearchResult = 0;

            if (ExplorerFilesList == default)
            {
                return;
            }

            // Stops and disposes the previous tree with the same detach, stop, pump and dispose
            // sequence as the other entry points.
            if (_explorerSearchClass != default)
            {
                itemsPortion.Clear();

                lock (_lockObject)
                {
                    _explorerSearchClass.FoundItems -= explorerSearchClass_FoundItemsHandler;
                    _explorerSearchClass.Completed -= ExplorerSearchClass_Completed;

                    _explorerSearchClass.Stop();

                    if (_explorerSearchClass.IsBusy)
                    {
                        Application.DoEvents();
                    }

                    _explorerSearchClass.Dispose();

                    itemsPortion.Clear();

                    _explorerSearchClass = null;
                }
            }

            CancelApplyFilters();

            UpdateResetFilters();

            ResetSearchGroups();

            // The list is frozen and emptied before the new tree exists, so no stale rows remain
            // when the first results arrive.
            FreezeListForSearch();

            ExplorerFilesList.ClearItems();

            itemsPortion.Clear();

            lock (_lockObject)
            {
                _explorerSearchClass = new SearchTree(ExplorerFilesList.AssetCategory, CurrentTreeView);

                _explorerSearchClass.FoundItems += explorerSearchClass_FoundItemsHandler;
                _explorerSearchClass.Completed += ExplorerSearchClass_Completed;
                _explorerSearchClass.SearchColorLabelIds = colorLabelArgbValues;
                _searchId = _explorerSearchClass.SearchId;
            }

            lock (_lockObject)
            {
                _explorerSearchClass.Flags &= ~NodeFlags.MarkDestroyItems;
                _explorerSearchClass.Flags |= NodeFlags.ShowLoadingInfo;

                if (ExplorerFilesList.CurrentNode != null)
                {
                    ExplorerFilesList.CurrentNode.Flags |= NodeFlags.ShowLoadingInfo;
                }

                _explorerSearchClass.StartSearch(Plugin, Array.Empty<ShellTreeNode>(), Array.Empty<string>(), SearchFlags.ByColorLabel, -1, false, true);
            }
        }

        /// <summary>
        /// Shows a given set of file paths as a search result by running a SearchTree with the
        /// ExternalSearch flag over those paths. Empty input or a missing list does nothing.
        /// </summary>
        internal override void ShowFileList(IList<string> filePaths)
        {
            if (filePaths == null || filePaths.Count == 0 || ExplorerFilesList == null)
            {
                return;
            }

            // The paths are copied once, so later changes to the caller's list do not affect the
            // running search.
            var paths = filePaths.ToList();

            // UpdateSearch runs before the identity is reset and the old tree is stopped; this
            // method does not call FreezeListForSearch or ClearItems.
            UpdateSearch(true, false, true);

            _searchId = Guid.Empty;
            _searchText = null;
            _totalSearchResult = 0;

            if (_explorerSearchClass != default)
            {
                itemsPortion.Clear();

                lock (_lockObject)
                {
                    _explorerSearchClass.FoundItems -= explorerSearchClass_FoundItemsHandler;
                    _explorerSearchClass.Completed -= ExplorerSearchClass_Completed;

                    _explorerSearchClass.Stop();

                    if (_explorerSearchClass.IsBusy)
                    {
                        Application.DoEvents();
                    }

                    _explorerSearchClass.Dispose();

                    itemsPortion.Clear();

                    _explorerSearchClass = null;
                }
            }

            TurnOffComplexFilters();

            CancelApplyFilters();

            UpdateResetFilters();

            ResetSearchGroups();

            itemsPortion.Clear();

            // Creation, wiring, flag setup and start all happen inside a single lock here, unlike
            // the other entry points, which use two separate lock sections.
            lock (_lockObject)
            {
                _explorerSearchClass = new SearchTree(ExplorerFilesList.AssetCategory, CurrentTreeView);

                _explorerSearchClass.FoundItems += explorerSearchClass_FoundItemsHandler;
                _explorerSearchClass.Completed += ExplorerSearchClass_Completed;
                _explorerSearchClass.SearchFilePaths = paths;
                _searchId = _explorerSearchClass.SearchId;

                _explorerSearchClass.Flags &= ~NodeFlags.MarkDestroyItems;
                _explorerSearchClass.Flags |= NodeFlags.ShowLoadingInfo;

                if (ExplorerFilesList.CurrentNode != null)
                {
                    ExplorerFilesList.CurrentNode.Flags |= NodeFlags.ShowLoadingInfo;
                }

                _explorerSearchClass.StartSearch(Plugin, Array.Empty<ShellTreeNode>(), Array.Empty<string>(), SearchFlags.ExternalSearch, -1, false, true);
            }
        }

        /// <summary>
        /// Runs an AI object-category search: the groups and optional pre-matched ids are set on a
        /// new tree, which is started with the SearchPosterized flag.
        /// </summary>
        private void StartSearchByAiCategories(IEnumerable<AiCategoryGroup> groups, IEnumerable<long> preMatchedFileIds = null)
        {
            _searchId = Guid.Empty;
            _searchText = null;
            _totalSearchResult = 0;

            if (ExplorerFilesList == default)
            {
                return;
            }

            if (_explorerSearchClass != default)
            {
                itemsPortion.Clear();

                lock (_lockObject)
                {
                    _explorerSearchClass.FoundItems -= explorerSearchClass_FoundItemsHandler;
                    _explorerSearchClass.Completed -= ExplorerSearchClass_Completed;

                    _explorerSearchClass.Stop();

                    if (_explorerSearchClass.IsBusy)
                    {
                        Application.DoEvents();
                    }

                    _explorerSearchClass.Dispose();

                    itemsPortion.Clear();

                    _explorerSearchClass = null;
                }
            }

            TurnOffComplexFilters();

            CancelApplyFilters();

            UpdateResetFilters();

            ResetSearchGroups();

            FreezeListForSearch();

            ExplorerFilesList.ClearItems();

            itemsPortion.Clear();

            lock (_lockObject)
            {
                _explorerSearchClass = new SearchTree(ExplorerFilesList.AssetCategory, CurrentTreeView);

                _explorerSearchClass.FoundItems += explorerSearchClass_FoundItemsHandler;
                _explorerSearchClass.Completed += ExplorerSearchClass_Completed;
                _explorerSearchClass.SearchAiCategoryGroups = groups;
                _explorerSearchClass.PreMatchedFileIds = preMatchedFileIds;
                _searchId = _explorerSearchClass.SearchId;
            }

            lock (_lockObject)
            {
                _explorerSearchClass.Flags &= ~NodeFlags.MarkDestroyItems;

                _explorerSearchClass.Flags |= NodeFlags.ShowLoadingInfo;

                if (ExplorerFilesList.CurrentNode != null)
                {
                    ExplorerFilesList.CurrentNode.Flags |= NodeFlags.ShowLoadingInfo;
                }

                _explorerSearchClass.StartSearch(Plugin, Array.Empty<ShellTreeNode>(), Array.Empty<string>(), SearchFlags.SearchPosterized, -1, false, true);
            }
        }

        /// <summary>
        /// The order of steps matters here. Matching ids are collected from the items that are
        /// visible now, before StartSearchByColor clears the list; reversed, there would be nothing
        /// left to match.
        /// </summary>
        internal override void StartColorSearch(
            IEnumerable<IEnumerable<FileColorInfo>> colorGroups,
            ColorSearcher.Parameters colorParameters,
            int topK = 0)
        {
            // The status panel receives every color from every group, flattened; a null
            // colorGroups gives an empty sequence.
            StatusDataPanel.SetColorSearch(colorGroups?.SelectMany(g => g) ?? Enumerable.Empty<FileColorInfo>());
            var preMatchedIds = CollectMatchingVisibleItemIds(colorGroups, colorParameters);
            UpdateResetFilters();
            UpdateSearch(true, false, true);
            StartSearchByColor(colorGroups, colorParameters, preMatchedIds, topK);
        }

        /// <summary>
        /// Returns the DbIndex of each visible item whose stored colors are close to any one of the
        /// query groups. It never returns null, only a possibly empty list.
        /// </summary>
        private IEnumerable<long> CollectMatchingVisibleItemIds(
            IEnumerable<IEnumerable<FileColorInfo>> colorGroups,
            ColorSearcher.Parameters colorParameters)
        {
            var ids = new List<long>();
            var allItems = ExplorerFilesList?.GetAllItems(false);
            if (allItems == null)
            {
                return ids;
            }

            // Null and empty groups are dropped and each group is materialized once, so it can be
            // enumerated for every item. For example, groups [[red], [], null] become [[red]].
            var normGroups = colorGroups?
                .Where(g => g != null)
                .Select(g => g.ToList())
                .Where(g => g.Count > 0)
                .ToList();
            if (normGroups == null || normGroups.Count == 0)
            {
                return ids;
            }

            foreach (var li in allItems)
            {
                if (!li.ItemData.IsInit)
                {
                    continue;
                }
                // Items without stored colors or without a positive database index cannot be
                // matched or identified, so they are skipped.
                if (li.ItemData.ColorsData == null || li.ItemData.ColorsData.Length == 0)
                {
                    continue;
                }

                var dbIdx = (li as IDataBaseItem)?.DbIndex ?? 0L;
                if (dbIdx <= 0)
                {
                    continue;
                }

                // The item's stored colors are copied into FileColorInfo values (L, A, B and
                // Percent) so they can be compared by ColorSearcher.HasClosestColors.
                var itemColors = li.ItemData.ColorsData
                    .Select(c => new FileColorInfo
                    {
                        L = c.L, A = c.A, B = c.B, Percent = c.Percent
                    }).ToArray();

                // A single matching group is enough. For example, with groups [[red], [blue]], an
                // item with id 42 whose colors are close to blue is added as 42.
                bool hit = normGroups.Any(group =>
                    ColorSearcher.HasClosestColors(group, itemColors, colorParameters));

                if (hit)
                {
                    ids.Add(dbIdx);
                }
            }

            return ids;
        }

        /// <summary>
        /// Reapplies the reset-filter state while the wait cursor is shown. The finally block
        /// restores the default cursor even if UpdateResetFilters throws.
        /// </summary>
        private void FilterSearchItems()
        {
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                UpdateResetFilters();
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Like StartColorSearch, it collects matching visible ids before StartSearchByAiCategories
        /// clears the list, then starts the category search with them.
        /// </summary>
        internal override void StartObjectSearch(IEnumerable<AiCategoryGroup> groups)
        {
            var preMatchedIds = CollectMatchingVisibleItemIdsForAiCategories(groups);
            UpdateSearch(true, false, true);
            StartSearchByAiCategories(groups, preMatchedIds);
        }

        #endregion
    }
}
