/*
 * Implements the StatusData control's reactions to the file list: navigation, selection, item
 * changes, clearing, filter text and resizing all refresh the category, material, color and
 * color-label panels and the file and asset info. Selection bursts collapse into one queued
 * UI-thread update. Each selection replaces a cancellation token source, so a slow file-info or
 * texture preload from an older selection stops before it can overwrite the panel. Item changes
 * are debounced with Task.Delay and filter typing with a WinForms timer. The color filter rows
 * choose between configured filters and search colors, which share the _activeColors and _isSearch
 * flags with navigation and SetColorSearch.
 */
using Autodesk.Max.IPathConfigMgr;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.Proxy;
using Prinotix.Manager.AssetData;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings;
using Plugin = Prinotix.Product.Plugin;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static Prinotix.Configuration.FilterSettings;

namespace Prinotix.Manager.ToolStripStatus
{
    using Prinotix.Manager.Localization.Properties;
    /// <remarks>
    /// 설명 :작업 대상 파일의 상태와 에셋 정보를 보여주는 기능 제공\n
    /// </remarks>
    public partial class StatusData : UserControl
    {
        #region >>> Event Methods <<<

        /// <summary>
        /// Handles the NavigationComplete event of the Listview control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NavigationCompleteEventArgs"/> instance containing the event data.</param>
        private void Listview_NavigationComplete(object sender, NavigationCompleteEventArgs e)
        {
            // Navigation ends any color or color-label search, so the new folder starts from the
            // configured filters only.
            _isSearchColors = false;
            _isSearchColorLabels = false;

            // After clearing, _activeColors is refilled only from the configured filter colors,
            // and only when color filtering is enabled, so it mirrors the configuration rather
            // than a previous search.
            _activeColors.Clear();
            _activeSearchColorLabels.Clear();

            if (GetConfig().AssetFilters.EnableFilterColors)
            {
                _activeColors.AddRange(GetConfig().AssetFilters.FilterColors);
            }

            // Every panel's scroll helper is reset so the lists for the new folder start at the
            // top.
            foreach (var pair in _scrollHelpers)
            {
                pair.Value.ResetScroll();
            }

            UpdateCategoriesSelectionPanel();
            UpdateMaterialsSelectionPanel();

            ResetMaterialLibraryBitmaps();
            ResetFileInfoData();
        }

        /// <summary>
        /// Handles the ItemsSelectionCompleted event of the currentListView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CurrentListView_ItemsSelectionCompleted(object sender, EventArgs e)
        {
            // Bursts of selection events collapse here: while a queued update has not started yet,
            // further events are dropped. The flag is cleared as soon as the queued callback runs,
            // so at most one update is waiting at any time.
            if (_updatePending) return;
            _updatePending = true;

            // The new token source is installed before the old one is cancelled, so this update
            // never sees a cancelled token. Cancelling the previous source makes an earlier update
            // that is still awaiting a preload return early.
            var oldCts = _statusUpdateCts;
            _statusUpdateCts = new CancellationTokenSource();
            var ct = _statusUpdateCts.Token;

            if (oldCts != null)
            {
                // Cancel can throw an AggregateException from registered callbacks; swallowing it
                // makes sure Dispose still runs.
                try { oldCts.Cancel(); } catch { }
                oldCts.Dispose();
            }

            // BeginInvoke queues the work on the UI thread. The async lambda behaves as async
            // void, so the try/catch inside it is the only place its exceptions are handled.
            this.BeginInvoke((Action)(async () =>
            {
                _updatePending = false;
                try
                {
                    // With a selection and a selection-based or checked-based category sort, the
                    // order depends on the selection. The whole list therefore goes back through
                    // UpdateData for all panels, and this path returns without the focused-item
                    // preload.
                    if (_currentListView.SelectedIndices.Count > 0)
                    {
                        if (GetConfig().Explorer.SortCategories == SortCategoriesType.Selection || GetConfig().Explorer.SortCategories == SortCategoriesType.Checked)
                        {
                            var items = _currentListView.GetAllItems();

                            UpdateData(items.ToArray(), StatusPanel.All, true);
                            return;
                        }
                    }
                    UpdateCategoriesSelectionPanel();
                    UpdateMaterialsSelectionPanel();

                    UpdateColorsPanel();
                    UpdateColorLabels();

                    // The focused item, not the whole selection, drives the asset info panel. The
                    // value is null when nothing is focused or the item is not a ListItemBase.
                    var item = _currentListView.GetFocusedItem() as ListItemBase;
                    if (item != null)
                    {
                        try
                        {
                            // For a non-demo max file, already-loaded info is used when present.
                            // Otherwise the FileInfo getter runs on a worker thread so the UI
                            // stays responsive, and the result is preloaded with the same token.
                            if (item is MaxFileListItem maxItem && !maxItem.isDemo)
                            {
                                var info = maxItem.FileInfoIfLoaded
                                           ?? await Task.Run(() => maxItem.FileInfo, ct);

                                await MaxFileInfo.PreloadAsync(info, ct);
                            }
                            else
                            {
                                // For a texture, Width, Bits and HasAlfa are read and discarded on
                                // a worker thread, so any work their getters do happens off the UI
                                // thread. Any failure there is ignored, and the panel still
                                // updates.
                                var asset = item.ItemData?.Asset;
                                if (asset is TextureDataFile tex)
                                {
                                    await Task.Run(() =>
                                    {
                                        try { _ = tex.Width; _ = tex.Bits; _ = tex.HasAlfa; }
                                        catch { }
                                    }, ct).ConfigureAwait(true);
                                }

                            }
                        }
                        catch (OperationCanceledException) { return; }
                        // After the awaits, a newer selection may have cancelled this one or the
                        // control may be disposed. In either case the stale item must not be
                        // written into the panel.
                        if (ct.IsCancellationRequested || IsDisposed) return;
                    }

                    // Also reached with a null item, or with a focused item that needed no
                    // preload.
                    UpdateStatusAssetData(item);

                    // 선택된 카테고리 체크박스 처리.
                    HighlightSelectedCategories();
                }
                catch (Exception error)
                {
                    // Errors are logged instead of rethrown because nothing awaits this lambda.
                    Logging.Instance.Error(error);
                }
            }));
        }

        #endregion



        #region >>> Color Panel Methods <<<

        #region Filter bool dot
        /// <summary>
        /// Updates the color labels filter dot indicator.
        /// </summary>
        /// <param name="activeColors">The list of active checkbox color items.</param>
        private void UpdateColorLabelsFilterDot(List<VirtualCheckItem> activeColors = null)
        {
            // hasFilters is the configured color-label filter switch. isSearch needs both the
            // search flag and at least one search label, so an empty search counts as no search.
            bool hasFilters = GetConfig().AssetFilters.EnableFilterColorLabels;
            bool isSearch = _isSearchColorLabels && _activeSearchColorLabels.Count > 0;

            // With neither source active, the row is shown inactive under the Filters label.
            if (!hasFilters && !isSearch)
            {
                colorLabelsSectionPanel.FiltersRowLabelText = Resources.Common_FiltersColon;
                colorLabelsSectionPanel.UpdateFiltersRow(null, active: false);
                return;
            }

            // 비트 필터 우선
            List<(string, Color)> colors;
            // Search labels are shown only when the configured filter is off. With filters on, the
            // checked checkboxes win even during a search. For example, hasFilters true and
            // isSearch true take the checkbox path under the Filters label.
            if (isSearch && !hasFilters)
            {
                colors = _activeSearchColorLabels;
            }
            else
            {
                // A caller that already gathered the checked items can pass them in; otherwise
                // they are read from the panel here.
                var trueColors = activeColors ?? colorLabelsSectionPanel
                    .GetCheckboxes(CheckState.Checked);
                colors = trueColors.Select(item => (item.Text, item.CheckboxColor)).ToList();
            }

            colorLabelsSectionPanel.FiltersRowLabelText = (isSearch && !hasFilters) ? Resources.Common_SearchColon : Resources.Common_FiltersColon;
            colorLabelsSectionPanel.UpdateFiltersRow(colors, active: true);
        }

        /// <summary>
        /// Updates the colors filter dot indicator.
        /// </summary>
        /// <param name="activeColors">The list of active checkbox color items.</param>
        private void UpdateColorsFilterDot(List<VirtualCheckItem> activeColors = null)
        {
            // Same rule as the color-label row: isSearch is false when the search flag is set but
            // _activeColors is empty.
            bool hasFilters = GetConfig().AssetFilters.EnableFilterColors;
            bool isSearch = _isSearchColors && _activeColors.Count > 0;

            if (!hasFilters && !isSearch)
            {
                colorsSectionPanel.FiltersRowLabelText = Resources.Common_FiltersColon;
                colorsSectionPanel.UpdateFiltersRow(null, active: false);
                return;
            }

            // 비트 필터 우선
            List<(string, Color)> colors;
            if (isSearch && !hasFilters)
            {
                // Search colors carry no text, so the row shows color dots only.
                colors = _activeColors.Select(c => ((string)string.Empty, c.ToRgb())).ToList();
            }
            else if (activeColors != null)
            {
                // Items passed in by the caller keep their checkbox text next to the color.
                colors = activeColors.Select(c => ((string)c.Text, c.CheckboxColor)).ToList();
            }
            else
            {
                // Without passed items, the configured filter colors are shown, also without text.
                colors = GetConfig().AssetFilters.FilterColors.Select(c => ((string)string.Empty, c.ToRgb())).ToList();
            }

            colorsSectionPanel.FiltersRowLabelText = (isSearch && !hasFilters) ? Resources.Common_SearchColon : Resources.Common_FiltersColon;
            colorsSectionPanel.UpdateFiltersRow(colors, active: true);
        }
        #endregion

        /// <summary>
        /// Enters color search mode. The configured color filter is switched off and its list
        /// emptied, and the given colors become _activeColors; null becomes an empty list, which
        /// the dot then treats as no search. A running label search is ended first and its dot
        /// refreshed, so at most one of the two searches is active.
        /// </summary>
        public void SetColorSearch(IEnumerable<FileColorInfo> colors)
        {
            GetConfig().AssetFilters.EnableFilterColors = false;
            _isSearchColors = true;
            _activeColors = colors?.ToList() ?? new List<FileColorInfo>();
            GetConfig().AssetFilters.UpdateColorsFilter(new FileColorInfo[] { });
            if (_isSearchColorLabels)
            {
                _isSearchColorLabels = false;
                UpdateColorLabelsFilterDot();
            }
            UpdateColorsFilterDot();
        }

        /// <summary>
        /// Updates the colors.
        /// </summary>
        public void UpdateColors()
        {
            // Set to -1, which no real item count equals, before the panels are rebuilt.
            _cachedColorsItemCount = -1;

            var allItems = _currentListView.GetAllItems();
            var selectedItems = _currentListView.SelectedShellItems.ToArray();

            var itemsColor = new List<FileColorInfo>();
            var selectedItemsColor = new List<FileColorInfo>();

            // Only items whose data is initialized and has color data contribute. Other items are
            // skipped, so a partly loaded list gives a partial palette.
            foreach (var item in allItems)
            {
                if (item.ItemData.IsInit && item.ItemData.ColorsData != null)
                {
                    itemsColor.AddRange(item.ItemData.ColorsData);
                }
            }

            foreach (var item in selectedItems)
            {
                if (item.ItemData.IsInit && item.ItemData.ColorsData != null)
                {
                    selectedItemsColor.AddRange(item.ItemData.ColorsData);
                }
            }

            // Colors from the whole list are reduced by GetColorsCentroids and placed in the
            // panel's current list. Colors from the selection go separately to the selection
            // section.
            PopulatePanelWithColors(colorsSectionPanel.CurrentList, GetColorsCentroids(itemsColor, 40, StatusData.SortColors.Color, false, true));

            UpdateColorsSelectionPanel(selectedItemsColor);
            UpdateColorsGeneralPanel();

            // Height is recalculated only after all three sections are filled.
            colorsSectionPanel.RecalculateHeight();

            UpdateColorsFilterDot(null);
        }
        #endregion


        #region >>> Category Panel Methods <<<

        /// <summary>
        /// Gets all checkbox categories.
        /// </summary>
        private IEnumerable<VirtualCheckItem> GetAllCheckBoxCategories(CheckState state = CheckState.Checked)
        {
            // Merges the category panel's items and the material panel's checkboxes in the given
            // state into one list.
            var list = categoriesSectionPanel.GetCheckedItems(state).ToList();
            var materialCheckboxes = materialsSectionPanel.GetCheckboxes(state);
            list.AddRange(materialCheckboxes);
            return list;
        }

        /// <summary>
        /// Adds configured category and material filters that have no key among the panels'
        /// indeterminate-state checkboxes, so applying a panel selection keeps them. For example,
        /// selected {A}, configured {A,B,C} and panel keys {B} give {A,C}. A is already present and
        /// B belongs to the panel. The passed list is changed in place and returned.
        /// </summary>
        private List<AssetFilters.Category> PreserveNonPanelFilters(List<AssetFilters.Category> selectedCategories)
        {
            var panelKeys = new HashSet<AssetFilters.Category>(
                AssetFilters.Category.FromCategoriesData(
                    GetAllCheckBoxCategories(CheckState.Indeterminate)
                        .SelectMany(checkbox => GetCategories(checkbox))));

            // resultKeys blocks duplicates when a configured key is already in the selection.
            var resultKeys = new HashSet<AssetFilters.Category>(selectedCategories);

            var currentFilters = GetConfig().AssetFilters.SelectedCategories
                .Concat(GetConfig().AssetFilters.SelectedMaterials);

            foreach (var key in currentFilters)
            {
                if (panelKeys.Contains(key))
                {
                    continue;
                }

                if (resultKeys.Add(key))
                {
                    selectedCategories.Add(key);
                }
            }

            return selectedCategories;
        }

        /// <summary>
        /// A checkbox Tag may hold an array or a single CategoriesData. Any other Tag, including
        /// null, yields an empty array.
        /// </summary>
        private static CategoriesData[] GetCategories(VirtualCheckItem item)
        {
            if (item.Tag is CategoriesData[] arr)
            {
                return arr;
            }

            if (item.Tag is CategoriesData one)
            {
                return new[] { one };
            }

            return Array.Empty<CategoriesData>();
        }

        #endregion


        #region >>> UpdateData Methods <<<

        /// <summary>
        /// Handles the OnClearItems event of the _currentListView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void _currentListView_OnClearItems(object sender, EventArgs e)
        {
            // Clearing the list resets the count and empties every panel with no items.
            UpdateItemsCount();
            UpdateData(Array.Empty<ListItemBase>(), StatusPanel.All, false);
        }

        /// <summary>
        /// _forceImmediateUpdate is set before the event is raised. The visible items are then
        /// re-cached and the list repainted under the new color filter.
        /// </summary>
        private void OnFilterUpdate(object sender, IEnumerable<Color> colors, ManageType type)
        {
            _forceImmediateUpdate = true;
            FilterUpdate?.Invoke(sender, colors, type);
            _currentListView.CacheThread.StartCacheVisibleItems();
            _currentListView.Update();
        }

        /// <summary>
        /// Same sequence as the color filter path, but marshalled to the UI thread because the call
        /// may arrive from another thread.
        /// </summary>
        private void OnManageCategories(Control sender, IEnumerable<AssetFilters.Category> categories, ManageType type)
        {
            _forceImmediateUpdate = true;
            this.InvokeIfNeeded(() =>
            {
                ManageCategories?.Invoke(sender, categories, type);
                _currentListView.CacheThread.StartCacheVisibleItems();
                _currentListView.Update();
            });
        }

        /// <summary>
        /// Debounces item changes: each call cancels the previous delay, so only the last call of a
        /// burst refreshes after LOAD_DEBOUNCE_MS. Empty change sets do nothing, and all exceptions
        /// are swallowed because this async void handler has no caller.
        /// </summary>
        private async void _currentListView_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            try
            {
                if (e.Items.Length > 0)
                {
                    _itemsUpdatedCts?.Cancel();
                    _itemsUpdatedCts?.Dispose();
                    _itemsUpdatedCts = new CancellationTokenSource();
                    var lCt = _itemsUpdatedCts.Token;
                    try
                    {
                        await Task.Delay(LOAD_DEBOUNCE_MS, lCt);
                    }
                    catch (TaskCanceledException)      
                    {
                        // A cancelled wait still continues when fast load is active and either the
                        // stored count or the list count exceeds 50. For example, stored 30, list
                        // 120 and fast load on continue, so large lists keep refreshing during a
                        // burst.
                        if ((_storeItemsNum <= 50 && _currentListView.Items.Count <= 50) || !IsFastLoadActive())
                        {
                            return;
                        }
                    }
                    // An immediate update is forced only when fast load is active and there were
                    // stored items.
                    _forceImmediateUpdate = _storeItemsNum > 0 && IsFastLoadActive();

                    UpdateData();
                }
            }
            catch
            { }
        }

        #endregion



        #region >>> Items Filter Events Methods <<<

        #region Static.

        /// <summary>
        /// The timer is created on first use. Each keystroke restarts it, so DoFilterObjCatsUpdate
        /// runs once after FILTER_TEXT_DEBOUNCE_MS without typing. Non-empty text is drawn in the
        /// highlight color.
        /// </summary>
        private void TextBoxFilterObjCats_TextChanged(object sender, EventArgs e)
        {
            if (_filterTextDebounce == null)
            {
                _filterTextDebounce = new System.Windows.Forms.Timer { Interval = FILTER_TEXT_DEBOUNCE_MS };
                _filterTextDebounce.Tick += (s, ev) =>
                {
                    _filterTextDebounce.Stop();
                    DoFilterObjCatsUpdate();
                };
            }

            if (sender is TextBox tb)
            {
                if (string.IsNullOrWhiteSpace(tb.Text))
                    tb.ForeColor = tb.Parent.ForeColor;
                else
                    tb.ForeColor = ColorTheme.HighlightFore;
            }

            _filterTextDebounce.Stop();
            _filterTextDebounce.Start();
        }

        /// <summary>
        /// Only the category and material panels are rebuilt. With filter text present, the scroll
        /// is reset both before and after UpdateData, so the filtered list ends at the top.
        /// </summary>
        private void DoFilterObjCatsUpdate()
        {
            if (!string.IsNullOrWhiteSpace(categoriesSectionPanel.FilterText))
            {
                _scrollHelpers[StatusPanel.Categories].ResetScroll();
            }

            var items = _currentListView.GetAllItems();

            UpdateData(items.ToArray(), StatusPanel.Categories | StatusPanel.Materials, true);

            if (!string.IsNullOrWhiteSpace(categoriesSectionPanel.FilterText))
            {
                _scrollHelpers[StatusPanel.Categories].ResetScroll();
            }
        }
        #endregion

        /// <summary>
        /// Reads the configuration from the PluginContext of the list view's plugin. It returns
        /// null while no list view is attached.
        /// </summary>
        private Configuration GetConfig()
        {
            if (_currentListView != null)
            {
                PluginContext host = PluginContext.Get(_currentListView.Plugin);
                return host.Config;
            }
            return null;
        }

        /// <summary>
        /// Runs once the control sits on a form: the info labels stop auto-sizing and take the
        /// width and height of their panels, and the form's FormClosed is hooked for cleanup.
        /// </summary>
        private void StatusData_ParentChanged(object sender, EventArgs e)
        {
            var form = FindForm();
            if (form != null)
            {
                labelAssetInfo.AutoSize = false;
                labelAssetInfo.Width = panelAssetInfo.Width - labelAssetInfo.Left;
                labelFileInfo.AutoSize = false;
                labelFileInfo.Width = panelFileInfo.Width - labelFileInfo.Left;

                labelFileInfo.Height = panelFileInfo.Height;
                labelAssetInfo.Height = panelAssetInfo.Height;

                form.ClientSizeChanged -= Parent_SizeChanged;
                form.FormClosed += Parent_FormClosed;
            }
        }

        /// <summary>
        /// The first call records the file panel's width as the minimum. Below a parent width of
        /// 900, the fixed widths are used. Above it, a sixth of the excess is added. For example, a
        /// parent of 1500 and a minimum of 200 give an extra of 100: file and category panels 300,
        /// asset panel 280. With an extra of 20 or less, the asset panel keeps its width.
        /// </summary>
        private void Parent_SizeChanged(object sender, EventArgs e)
        {
            if (panelMinimumWidth == 0)
                panelMinimumWidth = panelFileInfo.Width;

            // Layout is suspended so the several width changes cause a single layout pass at the
            // final ResumeLayout(true).
            panelFileInfo.SuspendLayout();
            panelAssetInfo.SuspendLayout();

            Parent.SuspendLayout();

            if (Parent.Width < 900)
            {
                panelFileInfo.Width = panelMinimumWidth;
                panelAssetInfo.Width = panelMinimumWidth - 20;
                categoriesSectionPanel.Width = panelMinimumWidth;
            }
            else
            {
                var extraWidth = (Parent.Width - 900) / 6;

                panelFileInfo.Width = panelMinimumWidth + extraWidth;
                if (extraWidth > 20)
                    panelAssetInfo.Width = panelMinimumWidth + (extraWidth - 20);
                categoriesSectionPanel.Width = panelMinimumWidth + extraWidth;

                labelFileInfo.Height = panelFileInfo.Height;
                labelAssetInfo.Height = panelAssetInfo.Height;
            }

            labelAssetInfo.Width = panelAssetInfo.Width - labelAssetInfo.Left;
            labelFileInfo.Width = panelFileInfo.Width - labelFileInfo.Left;
            panelFileInfo.ResumeLayout(false);
            panelAssetInfo.ResumeLayout(false);
            Parent.ResumeLayout(true);
        }

        private bool IsAssetTab => _currentListView is AssetListView;

        private bool IsSupportManageAssetsForMaxFile => _treeType == AssetCategory.MaxFiles || _treeType == AssetCategory.MaxFilesRecursively;

        /// <summary>
        /// Cancels pending selection-size work and unhooks the static OnFiltersChanged event, which
        /// would otherwise keep this control referenced after the form closes.
        /// </summary>
        private void Parent_FormClosed(object sender, FormClosedEventArgs formClosedEventArgs)
        {
            _selectionSizeCts?.Cancel();
            _selectionSizeCts?.Dispose();

            AssetFilters.OnFiltersChanged -= AssetFilters_OnFiltersChanged;
        }

        /// <summary>
        /// Sorts the categories.
        /// </summary>
        /// <param name="sortType">Type of the sort.</param>
        /// <param name="categories">The categories.</param>
        /// <param name="selectedCategories">The selected categories.</param>
        /// <param name="checkedCategories">The checked categories.</param>
        private List<CategoriesData> SortCategories(SortCategoriesType sortType, IEnumerable<CategoriesData> categories, List<CategoriesData> selectedCategories, List<CategoriesData> checkedCategories)
        {
            // selectedId maps each ID to its first selected entry, so a row shows the selected
            // instance of a category. All three lookups are null for empty or missing input, and
            // null means nothing is flagged.
            var selectedId = selectedCategories != null && selectedCategories.Count > 0 ? selectedCategories.GroupBy(c => c.ID).ToDictionary(g => g.Key, g => g.First()) : null;

            var selectedSet = selectedCategories != null && selectedCategories.Count > 0
                ? new HashSet<CategoriesData>(selectedCategories)
                : null;

            var checkedSet = checkedCategories != null && checkedCategories.Count > 0
                ? new HashSet<CategoriesData>(checkedCategories)
                : null;

            var rows = new List<(CategoriesData Cat, int Count, bool isSelected, bool isChecked)>();

            // With aggregate counts, every input becomes its own row; a missing count defaults to
            // 1. Repeated categories give repeated rows, which Distinct removes at the end.
            if (_currentAggCounts != null)
            {
                foreach (var cat in categories)
                {
                    CategoriesData displayCat = cat;
                    if (selectedId != null && selectedId.TryGetValue(cat.ID, out var selCat))
                        displayCat = selCat;

                    var count = _currentAggCounts.TryGetValue((cat.Type, cat.ID), out var c) ? c : 1;

                    rows.Add((displayCat,
                          count,
                          selectedSet != null && selectedSet.Contains(displayCat),
                          checkedSet != null && checkedSet.Contains(displayCat)));
                }
            }
            else
            {
                // Fallback: when _currentAggCounts is null (e.g. file filters)
                // aggregate by ID and find the most common keyword per group
                var groups = new Dictionary<(DirectoryType, long), CatAggregate>();

                // Without counts, inputs are grouped by type and ID. Count is the group size, and
                // each keyword keeps its frequency and first occurrence.
                foreach (var cat in categories)
                {
                    var key = (cat.Type, cat.ID);
                    if (!groups.TryGetValue(key, out var agg))
                    {
                        agg = new CatAggregate();
                        groups[key] = agg;
                    }
                    agg.Count++;
                    if (agg.KeywordCounts.TryGetValue(cat.Keyword, out var kc))
                        agg.KeywordCounts[cat.Keyword] = (kc.Count + 1, kc.First);
                    else
                        agg.KeywordCounts[cat.Keyword] = (1, cat);                    
                }
                // For example, a group with keyword x twice and y once gives one row with count 3,
                // showing the first x entry, unless a selected entry with that ID takes its place.
                foreach (var entry in groups)
                {
                    CategoriesData catCmp;
                    if (selectedId != null && selectedId.TryGetValue(entry.Key.Item2, out var selectedData))
                    {
                        catCmp = selectedData;
                    }
                    else
                    {
                        // Most common keyword wins; the earlier entry breaks ties
                        int maxCount = -1;
                        CategoriesData resolved = default;
                        foreach (var kw in entry.Value.KeywordCounts)
                        {
                            if (kw.Value.Count > maxCount)
                            {
                                maxCount = kw.Value.Count;
                                resolved = kw.Value.First;
                            }
                        }
                        catCmp = resolved;
                    }
                    rows.Add((catCmp, entry.Value.Count, selectedSet != null && selectedSet.Contains(catCmp), checkedSet != null && checkedSet.Contains(catCmp)));
                }
            }
            // 정렬 적용
            IOrderedEnumerable<(CategoriesData Cat, int Count, bool isSelected, bool isChecked)> ordered = rows.OrderBy(x => x.Cat.GetName());
            switch (sortType)
            {
                case SortCategoriesType.Selection:
                    ordered = ordered.OrderByDescending(x => x.isSelected)
                                     .ThenByDescending(x => x.isChecked);
                    break;
                case SortCategoriesType.Checked:
                    ordered = ordered.OrderByDescending(x => x.isChecked)
                                     .ThenByDescending(x => x.isSelected);
                    break;
                case SortCategoriesType.Alphabetical:
                    break;
                default:
                    ordered = ordered.ThenByDescending(x => x.Count);
                    break;
            }

            // Distinct keeps the first occurrence of each category, so the sorted order survives
            // the removal of repeated rows.
            return ordered.Select(x => x.Cat).Distinct().ToList();
        }
        #endregion
    }
}
