/*
 * Part of the StatusData status control: it localizes its menus and panel titles, binds it to the
 * active list view, refreshes the categories, materials, color-label and colors panels from item
 * data, draws a timer-driven progress strip and reacts to asset filter changes. UpdateCurrentList
 * must run first, because it sets _currentListView and _treeType, which UpdateData, ResetData,
 * ResetFileInfoData and UpdateColorLabels all read. UpdateData works out a category key for each
 * item under _navLock and uses the _inFlight set so two overlapping calls do not queue the same
 * item twice. It then rebuilds the category lists and hands them to ApplyUpdateData, which redraws
 * only the panels named by the StatusPanel flags. StartProgress, UpdateProgress and
 * StopFakeProgress share the fake-progress fields, and the owner token lets a caller stop only the
 * run it started.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using Prinotix.Configuration;
using static Prinotix.Configuration.FilterSettings;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.AssetData;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Prinotix.Shared;
using ItemData = Prinotix.Manager.AssetData.ItemData;

namespace Prinotix.Manager.ToolStripStatus
{
    public partial class StatusData : UserControl
    {
        /// <summary>
        /// Sets every visible caption and tooltip from the localization resources, so calling it
        /// again after the UI culture changes relabels the control in place. Several items on
        /// different panels reuse one resource string, such as the shared filter, select, sort and
        /// uncheck captions.
        /// </summary>
        private void ApplyLocalization()
        {
            // Asset Tab
            // Context Menu
            itemCopyPath.Text =
                Localization.Properties.Resources.StatusData_CopyPath;
            // The asset tab's path context menu has three entries, and each takes one resource
            // string.
            itemShowInExplorer.Text =
                Localization.Properties.Resources.StatusData_ShowInExplorer;
            // This caption reads the same as the matching command in other asset views.
            itemShowInManager.Text =
                Localization.Properties.Resources.StatusData_ShowInManager;

            // Labels
            UpdateFilePropsHeader();
            // UpdateFilePropsHeader runs before the asset header is set; it is also called from
            // UpdateCurrentList once _treeType is known.
            labelAssetProp.Text =
                Localization.Properties.Resources.StatusData_AssetPropertiesHeader;

            // Description Row
            DescriptionTextBox.Text =
                Localization.Properties.Resources.Forms_ColumnDescription;
            // The description save button reuses the Save caption from the exclude-expression
            // editor.
            SaveDescriptionButton.Text =
                Localization.Properties.Resources.CustomExcludeExpression_Save;
            // The template button and checkbox together let a description be saved as a template
            // and reused.
            TemplateDescriptionButton.Text =
                Localization.Properties.Resources.StatusData_SaveAsTemplate;
            UseTemplateCheckbox.Text =
                Localization.Properties.Resources.StatusData_UseTemplate;
            // Cancel uses the common caption that is shared across forms.
            CancelCommentButton.Text =
                Localization.Properties.Resources.Common_Cancel;

            // File Tab
            // Colors (Filter)
            // Context Menu
            itemColorsFilter.Text =
                Localization.Properties.Resources.StatusData_FilterEllipsis;
            // The colors filter item shows only items that have the checked colors, as its tooltip
            // states.
            itemColorsFilter.ToolTipText =
                Localization.Properties.Resources.StatusData_ShowOnlyCheckedColorsTooltip;

            // Colors (Search)
            // Context Menu
            itemColorsSelect.Text =
                Localization.Properties.Resources.StatusData_SelectMatchingItems;
            // The Select, Search and Find-by-similar items below act on the colors that are
            // checked in the colors panel.
            itemColorsSelect.ToolTipText =
                Localization.Properties.Resources.StatusData_SelectAllCheckedColorsTooltip;
            itemColorsSearch.Text =
                Localization.Properties.Resources.StatusData_SearchEllipsis;
            itemColorsSearch.ToolTipText =
                Localization.Properties.Resources.StatusData_FindAllCheckedColorsTooltip;
            itemColorsFindBySimilar.Text =
                Localization.Properties.Resources.StatusData_FindBySimilarColors;
            // The filter/search options submenu holds the OR and AND match modes and the settings
            // entry.
            itemColorsFilterOptions.Text =
                Localization.Properties.Resources.StatusData_FilterSearchOptions;
            itemColorsMatchOrItem.Text =
                Localization.Properties.Resources.ColorSearch_MatchAnyOr;
            // OR mode matches items that have at least one of the checked colors.
            itemColorsMatchOrItem.ToolTipText =
                Localization.Properties.Resources.StatusData_FindItemsAtLeastOneColorTooltip;
            itemColorsMatchAndItem.Text =
                Localization.Properties.Resources.ColorSearch_MatchAllAnd;
            // AND mode matches only items that have every checked color.
            itemColorsMatchAndItem.ToolTipText =
                Localization.Properties.Resources.StatusData_FindItemsAllColorsTooltip;
            // The settings entry uses an ellipsis caption because it opens further settings.
            searchSettingsToolMenuItem.Text =
                Localization.Properties.Resources.StatusData_SettingsEllipsis;

            // Colors
            // Context Menu
            itemColorsUncheck.Text =
                Localization.Properties.Resources.StatusData_UncheckAll;

            // Color Labels
            // Context Menu
            itemColorLabelsAssign.Text =
                Localization.Properties.Resources.Commands_AssignToSelectionCaption;
            // The color-label menu mirrors the categories and materials menus: assign, remove,
            // filter, select, search, uncheck, sort and edit.
            itemColorLabelsAssign.ToolTipText =
                Localization.Properties.Resources.StatusData_TooltipAssignChecked;
            itemColorLabelsRemove.Text =
                Localization.Properties.Resources.StatusData_RemoveFromSelection;
            itemColorLabelsRemove.ToolTipText =
                Localization.Properties.Resources.StatusData_TooltipRemoveChecked;
            itemColorLabelsFilter.Text =
                Localization.Properties.Resources.StatusData_FilterEllipsis;
            // Every Filter item in these menus shares one tooltip about filtering by the checked
            // entries.
            itemColorLabelsFilter.ToolTipText =
                Localization.Properties.Resources.StatusData_TooltipFilterChecked;
            itemColorLabelsSelect.Text =
                Localization.Properties.Resources.StatusData_SelectMatchingItems;
            itemColorLabelsSelect.ToolTipText =
                Localization.Properties.Resources.StatusData_TooltipSelectMatchingChecked;
            itemColorLabelsSearch.Text =
                Localization.Properties.Resources.StatusData_SearchEllipsis;
            itemColorLabelsSearch.ToolTipText =
                Localization.Properties.Resources.StatusData_FindAllCheckedLabelsTooltip;
            itemColorLabelsUncheck.Text =
                Localization.Properties.Resources.StatusData_UncheckAll;
            // The sort submenu offers default, alphabetical, most-used, selection-first and
            // checked-first orders.
            itemColorLabelsSort.Text =
                Localization.Properties.Resources.Relink_SortCaption;
            // The Default sort caption reuses a resource string from an unrelated enum.
            itemColorLabelsDefault.Text =
                Localization.Properties.Resources.Enum_NodePlaceMode_Default;
            itemColorLabelsAlphabetical.Text =
                Localization.Properties.Resources.StatusData_Alphabetical;
            itemColorLabelsMostUsed.Text =
                Localization.Properties.Resources.StatusData_MostUsedFirst;
            itemColorLabelsSelection.Text =
                Localization.Properties.Resources.StatusData_SelectionFirst;
            itemColorLabelsChecked.Text =
                Localization.Properties.Resources.StatusData_CheckedFirst;
            // Edit opens the editing of the label colors.
            itemColorLabelsEdit.Text =
                Localization.Properties.Resources.StatusData_EditColors;


            // Categories
            // Context Menu
            menuItemFilterFullPath.Text =
                Localization.Properties.Resources.StatusData_IncludeFullPath;

            // Categories
            // Context Menu
            assignCatsMenuItem.Text =
                Localization.Properties.Resources.Commands_AssignToSelectionCaption;
            // The categories menu repeats the assign, remove and filter captions and tooltips used
            // by the color-label menu.
            assignCatsMenuItem.ToolTipText =
                Localization.Properties.Resources.StatusData_TooltipAssignChecked;
            removeCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_RemoveFromSelection;
            removeCatsMenuItem.ToolTipText =
                Localization.Properties.Resources.StatusData_TooltipRemoveChecked;
            filterCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_FilterEllipsis;
            filterCatsMenuItem.ToolTipText =
                Localization.Properties.Resources.StatusData_TooltipFilterChecked;
            catsFilterItemOr.Text =
                Localization.Properties.Resources.ColorSearch_MatchAnyOr;
            // The categories filter has its own OR and AND items, with tooltips about categories
            // in place of colors.
            catsFilterItemOr.ToolTipText =
                Localization.Properties.Resources.StatusData_FilterItemsAtLeastOneCategoryTooltip;
            catsFilterItemAnd.Text =
                Localization.Properties.Resources.ColorSearch_MatchAllAnd;
            catsFilterItemAnd.ToolTipText =
                Localization.Properties.Resources.StatusData_FilterItemsAllCategoriesTooltip;
            filterNoCategories.Text =
                Localization.Properties.Resources.StatusData_Uncategorised;
            // Uncategorised and Categorised filter on whether an item has any category at all.
            filterNoCategories.ToolTipText =
                Localization.Properties.Resources.StatusData_ShowItemsNotAssignedTooltip;
            filterHasCategories.Text =
                Localization.Properties.Resources.StatusData_Categorised;
            filterHasCategories.ToolTipText =
                Localization.Properties.Resources.StatusData_ShowItemsAssignedTooltip;
            selectMatchingCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_SelectMatchingItems;
            selectMatchingCatsMenuItem.ToolTipText =
                Localization.Properties.Resources.StatusData_TooltipSelectMatchingChecked;
            findInLibraryCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_FindInLibrary;
            // Find in library searches for every checked category.
            findInLibraryCatsMenuItem.ToolTipText =
                Localization.Properties.Resources.StatusData_FindAllCheckedCategoriesTooltip;
            navigateToCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_NavigateToEllipsis;
            userCategoriesCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_UserCategories;
            // The user and AI category toggles show or hide those two kinds of category in the
            // panel.
            userCategoriesCatsMenuItem.ToolTipText =
                Localization.Properties.Resources.StatusData_ShowHideUserCategoriesTooltip;
            aICategoriesCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_AiCategories;
            aICategoriesCatsMenuItem.ToolTipText =
                Localization.Properties.Resources.StatusData_ShowHideAiCategoriesTooltip;
            uncheckAllCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_UncheckAll;
            sortCatsMenuItem.Text =
                Localization.Properties.Resources.Relink_SortCaption;
            alphabeticalCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_Alphabetical;
            mostUsedFirstCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_MostUsedFirst;
            selectionFirstCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_SelectionFirst;
            checkedFirstCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_CheckedFirst;
            // Manage opens the category management entry.
            manageCategoriesCatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_ManageCategories;

            // Materials
            // Context Menu
            assignMatsMenuItem.Text =
                Localization.Properties.Resources.Commands_AssignToSelectionCaption;
            // The materials menu has no AND/OR items and no checked-first sort, unlike the
            // categories menu.
            assignMatsMenuItem.ToolTipText =
                Localization.Properties.Resources.StatusData_TooltipAssignChecked;
            removeMatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_RemoveFromSelection;
            removeMatsMenuItem.ToolTipText =
                Localization.Properties.Resources.StatusData_TooltipRemoveChecked;
            filterMatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_FilterEllipsis;
            filterMatsMenuItem.ToolTipText =
                Localization.Properties.Resources.StatusData_TooltipFilterChecked;
            selectMatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_SelectMatchingItems;
            selectMatsMenuItem.ToolTipText =
                Localization.Properties.Resources.StatusData_TooltipSelectMatchingChecked;
            findInLibraryMatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_FindInLibrary;
            // The materials find-in-library item reuses the tooltip string written for categories.
            findInLibraryMatsMenuItem.ToolTipText =
                Localization.Properties.Resources.StatusData_FindAllCheckedCategoriesTooltip;
            uncheckAllMatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_UncheckAll;
            sortMatsMenuItem.Text =
                Localization.Properties.Resources.Relink_SortCaption;
            sortAlphabetMatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_Alphabetical;
            sortMostMatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_MostUsedFirst;
            sortSelectionMatsMenuItem.Text =
                Localization.Properties.Resources.StatusData_SelectionFirst;

            // Section Panels
            categoriesSectionPanel.TitleLabel.Text =
                Localization.Properties.Resources.StatusData_PanelCategories;
            // Each section panel exposes a TitleLabel, so each title is set here and not in the
            // designer.
            materialsSectionPanel.TitleLabel.Text =
                Localization.Properties.Resources.StatusData_PanelMaterials;
            colorLabelsSectionPanel.TitleLabel.Text =
                Localization.Properties.Resources.StatusData_PanelLabels;
            colorsSectionPanel.TitleLabel.Text =
                Localization.Properties.Resources.StatusData_PanelColors;
        }

        /// <summary>
        /// Switches the selected-items status between text only and an icon with text.
        /// </summary>
        public bool ShowCache
        {
            get
            {
                return _showCache;
            }
            set
            {
                _showCache = value;

                // Turning the cache off changes only the display style; the image assigned earlier
                // stays on the item but is not drawn.
                if (!_showCache)
                {
                    StatusSelectedItems.DisplayStyle = ToolStripItemDisplayStyle.Text;
                }
                else
                {
                    // The image is assigned before ImageAndText is set, so the icon is already in
                    // place when the style change makes it drawable.
                    StatusSelectedItems.Image = Resources.Properties.ResourceImages.thread_status;
                    StatusSelectedItems.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                }
            }
        }

        /// <summary>
        /// Set only from inside this class.
        /// </summary>
        public int PanelMaximumHeight { get; private set; }

        public bool Multiselection
        {
            get;
            private set;
        }

        /// <summary>
        /// Rebinds the control to a new list view and tree type, then resets and redraws the
        /// panels. fitWidth defaults to -1 and is passed through to SwitchPanel.
        /// </summary>
        public void UpdateCurrentList(ListViewBase listView, AssetCategory treeType, int fitWidth = -1, bool isFormLoaded = true)
        {
            // All cached counts are cleared, because they describe the previous list; -1 marks the
            // color counts as not yet computed.
            InvalidateColorLabelCache();
            _cachedColorsItemCount = -1;
            _cachedColorsTotalCount = -1;
            _totalSize = string.Empty;

            if (_currentListView != null)
            {
                // Handlers are detached from the old list first, so it no longer drives this
                // control and no handler is attached twice when the same list is passed again.
                _currentListView.ItemsChanged -= _currentListView_ItemsChanged;
                _currentListView.OnClearItems -= _currentListView_OnClearItems;
                _currentListView.ItemsSelectionCompleted -= CurrentListView_ItemsSelectionCompleted;

                // NavigationComplete exists only on ShellListView, so it is unhooked only when the
                // old list is one.
                if (_currentListView is ShellListView shellListView)
                {
                    shellListView.NavigationComplete -= Listview_NavigationComplete;
                }
            }

            _currentListView = listView;

            if (_currentListView != null)
            {
                _currentListView.ItemsChanged += _currentListView_ItemsChanged;
                _currentListView.OnClearItems += _currentListView_OnClearItems;

                // Audio lists never get the selection-completed handler, so selecting audio items
                // does not trigger the refresh that handler drives.
                if (treeType != AssetCategory.Audio)
                {
                    _currentListView.ItemsSelectionCompleted += CurrentListView_ItemsSelectionCompleted;
                }

                if (_currentListView is ShellListView shellList)
                {
                    shellList.NavigationComplete += Listview_NavigationComplete;
                }
            }

            // A new tree type sets _cacheItemsNum to -1; because no selection count is negative,
            // the check below then always runs ResetData.
            if (_treeType != treeType)
            {
                _cacheItemsNum = -1;
            }

            _treeType = treeType;

            // Runs after _treeType is updated, so the header follows the new type.
            UpdateFilePropsHeader();

            if (_cacheItemsNum < 0)
            {
                ResetData();
            }

            // The first argument tells SwitchPanel whether the list is an AssetListView or a file
            // list.
            SwitchPanel(listView is AssetListView, fitWidth);
            UpdateStatusDataPanel();
            UpdateVisibility();

            // The full-path menu check mirrors the saved explorer setting each time a list is
            // bound.
            menuItemFilterFullPath.Checked = GetConfig().Explorer.FilterCategoriesByFullPath;

            // make sure panels are hidden
            ShowHideCategoriesPanels(false);
            // Both panels start hidden after a rebind; ApplyUpdateData later shows them through
            // ShowHide* with the selection flag.
            ShowHideMaterialsPanels(false);
        }

        /// <summary>
        /// Sets which panels show for the current tab and tree type. On the asset tab all four
        /// section panels are hidden. Otherwise categories and color labels always show, materials
        /// shows only for Models, and colors shows for Models and Textures. The size status is
        /// hidden only for Materials.
        /// </summary>
        private void UpdateVisibility()
        {
            StatusSize.Visible = _treeType != AssetCategory.Materials;

            categoriesSectionPanel.Visible = !IsAssetTab;
            materialsSectionPanel.Visible = !IsAssetTab && _treeType == AssetCategory.Models;
            colorLabelsSectionPanel.Visible = !IsAssetTab;
            colorsSectionPanel.Visible = !IsAssetTab && (_treeType == AssetCategory.Models || _treeType == AssetCategory.Textures);
        }

        /// <summary>
        /// Refreshes every panel from all items of the current list. It returns when no list is
        /// bound or the list is disposed.
        /// </summary>
        public void UpdateData()
        {
            if (_currentListView is null || _currentListView.IsDisposed)
            {
                return;
            }

            var itemList = _currentListView.GetAllItems();
            UpdateData(itemList.ToArray(), StatusPanel.All);
        }

        /// <summary>
        /// Refreshes the panels for the given items. Each usable item gets a category key. For
        /// example, with no current nav, a texture item gets the key (data, Textures). With a
        /// Models nav, the same item gets Textures if its stored nav is Local, and Models
        /// otherwise. Items whose key is already cached, or already being worked on, are skipped.
        /// The rest are mapped on a worker thread, and then the panels are redrawn. It is async
        /// void, so callers cannot await it.
        /// </summary>
        public async void UpdateData(ListItemBase[] listItems, StatusPanel panels = StatusPanel.All, bool selectionChanged = false)
        {
            // The nav is taken once, so the key loop, the worker and the finally block all use the
            // same value even if navigation changes while the method waits.
            NavCategory? realNav = SnapCurrentNav();

            List<ListItemBase> pending = new List<ListItemBase>();

            // _navLock guards _computedCategories and _inFlight, which overlapping calls of this
            // method share.
            lock (_navLock)
            {
                foreach (ListItemBase item in listItems)
                {
                    ItemData md = item?.ItemData;

                    // Null items and items whose data is not initialized get no key; they are
                    // neither cached nor queued.
                    if (md is null || !md.IsInit)
                    {
                        continue;
                    }

                    NavCategory contentType = AssetFilters.DetermineContentType(md);
                    NavCategory targetNav = realNav ?? contentType;

                    // Local, Recent files and External devices are synthetic views, so their items
                    // are keyed by their own content type and not by the view.
                    bool isSynthetic =
                        targetNav == NavCategory.Local ||
                        targetNav == NavCategory.RecentFiles ||
                        targetNav == NavCategory.ExternalDevices;

                    NavCategory cacheKey;

                    if (isSynthetic)
                    {
                        cacheKey = contentType;
                    }
                    else if (realNav.HasValue && realNav.Value != contentType)
                    {
                        NavCategory existing = AssetFilters.DetermineNavCategory(md);
                        cacheKey = existing == NavCategory.Local
                            ? contentType
                            : realNav.Value;
                    }
                    else
                    {
                        cacheKey = contentType;
                    }

                    // A key is treated as cached only when its stored list is not null.
                    if (_computedCategories.TryGetValue((md, cacheKey), out List<DataBase.CategoriesData> cached) && cached is not null)
                    {
                        continue;
                    }

                    // Add returns false when another call has already queued this key, so each key
                    // is worked on by at most one call at a time.
                    if (_inFlight.Add((md, cacheKey)))
                    {
                        pending.Add(item);
                    }
                }
            }

            // everything already cached
            if (pending.Count == 0)
            {
                RebuildCurrentCategories(_selectedListItems.ToList(), selectionChanged);
                ApplyUpdateData(_currentCategories, _selectedCategories, _colorLabels, _colorLabelsSelected, _focusedItem, _canAssignCategory, panels, selectionChanged);
                return;
            }

            List<CategoriesData> currentCategories =
                new List<CategoriesData>();

            // map items to their category key
            void Map(ListItemBase item)
            {
                ItemData md = item.ItemData;
                NavCategory dbt = AssetFilters.DetermineContentType(md);
                NavCategory target = realNav ?? dbt;

                if (target == NavCategory.Local ||
                    target == NavCategory.RecentFiles ||
                    target == NavCategory.ExternalDevices)
                {
                    currentCategories.Add(new CategoriesData((int)dbt, null, default, null, null));
                    return;
                }

                if (realNav.HasValue && target != dbt)
                {
                    NavCategory stored = AssetFilters.DetermineNavCategory(md);

                    if (stored == NavCategory.Local)
                    {
                        currentCategories.Add(new CategoriesData((int)dbt, null, default, null, null));
                        return;
                    }

                    currentCategories.Add(new CategoriesData((int)target, null, default, null, null));
                    return;
                }

                currentCategories.Add(new CategoriesData((int)dbt, null, default, null, null));
            }

            try
            {
                // Only the mapping runs on the thread pool. When called from the UI thread, the
                // code after the await resumes there, so the panel updates stay on the UI thread.
                await Task.Run(() =>
                {
                    foreach (ListItemBase item in pending)
                    {
                        Map(item);
                    }
                });

                RebuildCurrentCategories(_selectedListItems.ToList(), selectionChanged);
                ApplyUpdateData(_currentCategories, _selectedCategories, _colorLabels, _colorLabelsSelected, _focusedItem, _canAssignCategory, panels, selectionChanged);
            }
            finally
            {
                // Every key added to _inFlight must be removed, even if the mapping or redraw
                // throws. Otherwise later calls would skip those items for good.
                lock (_navLock)
                {
                    // The key is derived again with the same rules as the first loop; if the two
                    // derivations ever differ, the remove misses and the entry stays in _inFlight.
                    foreach (ListItemBase item in pending)
                    {
                        ItemData md = item.ItemData;

                        NavCategory contentType = AssetFilters.DetermineContentType(md);
                        NavCategory targetNav = realNav ?? contentType;

                        bool isSynthetic =
                            targetNav == NavCategory.Local ||
                            targetNav == NavCategory.RecentFiles ||
                            targetNav == NavCategory.ExternalDevices;

                        if (isSynthetic)
                        {
                            _inFlight.Remove((md, contentType));
                        }
                        else if (realNav.HasValue && realNav.Value != contentType)
                        {
                            NavCategory existing = AssetFilters.DetermineNavCategory(md);

                            _inFlight.Remove(
                                (md, existing == NavCategory.Local
                                    ? contentType
                                    : realNav.Value));
                        }
                        else
                        {
                            _inFlight.Remove((md, contentType));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes computed data into the panels that the flags select. The focused item's asset
        /// data is updated whatever the flags are.
        /// </summary>
        private void ApplyUpdateData(
            List<CategoriesData> currentCategories,
            List<CategoriesData> selectedCategories,
            List<int> colorLabels,
            List<int> colorLabelsSelected,
            ListItemBase focusedItem,
            bool canAssignCategory,
            StatusPanel panels,
            bool selectionChanged = false)
        {
            // Categories and materials share one update, since UpdateCategories fills both panels.
            if (panels.HasFlag(StatusPanel.Categories) || panels.HasFlag(StatusPanel.Materials))
            {
                // Highlighting is suppressed while the lists are rebuilt and shown, then done once
                // at the end over the final contents.
                _suppressHighlight = true;
                UpdateCategories(currentCategories, selectedCategories, true, canAssignCategory);
                ShowHideCategoriesPanels(selectionChanged);
                ShowHideMaterialsPanels(selectionChanged);
                _suppressHighlight = false;
                HighlightSelectedCategories();
            }

            // Order matters here: the list is filled, the general and selection views follow from
            // the selected labels, then height and filter dot are recomputed for the new contents.
            if (panels.HasFlag(StatusPanel.ColorLabels))
            {
                var list = colorLabelsSectionPanel.CurrentList;
                PopulatePanelWithColorLabels(list, colorLabels, colorLabelsSelected);
                UpdateColorLabelsGeneralPanel(colorLabelsSelected);
                UpdateColorLabelsSelectionPanel(colorLabelsSelected);
                colorLabelsSectionPanel.RecalculateHeight();
                UpdateColorLabelsFilterDot();
            }

            if (panels.HasFlag(StatusPanel.Colors))
            {
                // The colors panel reads its own data, so no lists are passed in.
                UpdateColorsPanel();
            }

            UpdateStatusAssetData(focusedItem);
        }

        /// <summary>
        /// Computes a signature of the items, the selection, the panels and the category filter,
        /// so that an update with an unchanged signature can be skipped.
        /// </summary>
        private long ComputeUpdateSignature(ListItemBase[] items, IReadOnlyList<ListItemBase> selected, StatusPanel panels)
        {
            // Multiply-by-31 rolling hash seeded with 17; unchecked lets the long wrap on overflow
            // instead of throwing.
            unchecked
            {
                long h = 17;
                h = h * 31 + items.Length;
                h = h * 31 + (int)panels;

                // Each initialized item adds its color label and its count of standard categories.
                // An item whose categories change but keep the same count does not change the
                // hash.
                foreach (ListItemBase item in items)
                {
                    ItemData data = item?.ItemData;

                    // Skipped items add nothing, but they still count through items.Length above.
                    if (data is null || !data.IsInit)
                    {
                        continue;
                    }

                    // color label + count of standard categories
                    h = h * 31 + data.ColorLabel;

                    if (data.Categories is not null)
                    {
                        int count = 0;
                        foreach (CategoriesData c in data.Categories)
                        {
                            if (AssetFilters.IsStandartCategory(c))
                            {
                                count++;
                            }
                        }

                        h = h * 31 + count;
                    }
                    else
                    {
                        // No category list multiplies by 31 without adding, which gives the same
                        // result as a count of zero.
                        h *= 31;
                    }
                }

                if (selected is not null)
                {
                    // The selection is hashed by list index, in order, and a null entry adds -1.
                    foreach (ListItemBase sel in selected)
                    {
                        h = h * 31 + (sel?.Index ?? -1);
                    }
                }

                // The category filter text is included, so typing in the filter changes the
                // signature even when the items stay the same.
                h = h * 31 + (categoriesSectionPanel.FilterText?.GetHashCode() ?? 0);
                return h;
            }
        }

        /// <summary>
        /// Clears the panels when the list has no items, then resets the file info labels. The
        /// whole method is skipped when the selection count equals the count stored by the last
        /// run.
        /// </summary>
        public void ResetData(Type type = null, bool allowMatRelink = false, bool updateCategories = true, bool updateColorLabels = true)
        {
            // No tree type or no bound list leaves nothing to reset. A -1 from UpdateCurrentList
            // never equals a count, so that path always gets through.
            if (_treeType == AssetCategory.None || _currentListView is null || _cacheItemsNum == _currentListView.SelectedIndices.Count)
            {
                return;
            }

            // The count is stored before the work is done, so a second call with the same
            // selection count returns early.
            _cacheItemsNum = _currentListView.SelectedIndices.Count;

            // Collect the list once
            var itemList = _currentListView.GetAllItems().ToList();

            // Each clear runs only when the list is empty. With items present, only
            // ResetFileInfoData below runs.
            if (updateCategories && !itemList.Any())
            {
                UpdateCategories(null, null, false);
            }

            if (updateColorLabels && !itemList.Any())
            {
                colorLabelsSectionPanel.CurrentList.SetItems(null);
                colorLabelsSectionPanel.FilterDotVisible = false;
                UpdatePlaceHolders(StatusPanel.ColorLabels);
            }

            if (!itemList.Any())
            {
                colorsSectionPanel.CurrentList.SetItems(null);
                UpdatePlaceHolders(StatusPanel.Colors);

                // All three section lists are emptied and the materials panel is hidden.
                ClearItems(categoriesSectionPanel.CurrentList);
                ClearItems(materialsSectionPanel.CurrentList);
                ClearItems(colorsSectionPanel.CurrentList);
                ShowHideMaterialsPanels(false);
            }

            // labels
            ResetFileInfoData();
        }

        /// <summary>
        /// Chooses the data-file type for the current tree type and resets the asset info labels to
        /// their defaults.
        /// </summary>
        public void ResetFileInfoData(Type type = null)
        {
            bool showCategories = false;

            // A type passed in is overwritten for the listed tree types; for any other tree type
            // the argument is used as given.
            switch (_treeType)
            {
                case AssetCategory.Models:
                {
                    type = typeof(MaxDataFile);
                    break;
                }
                case AssetCategory.Materials:
                {
                    // Materials show categories in the defaults only when the list has at least
                    // one item.
                    showCategories = _currentListView.Items.Count > 0;

                    type = typeof(MaterialDataFile);
                    break;
                }
                case AssetCategory.Textures:
                {
                    type = typeof(TextureDataFile);
                    break;
                }
                case AssetCategory.IES:
                {
                    type = typeof(IesDataFile);
                    break;
                }
                // Video and Audio use the texture data-file type.
                case AssetCategory.Video:
                case AssetCategory.Audio:
                {
                    type = typeof(TextureDataFile);
                    break;
                }
            }

            // labels
            labelAssetInfoNames.Text = string.Empty;
            labelAssetInfo.Text = string.Empty;
            labelAssetInfo.Underline = false;
            labelFileInfo.Underline = false;
            // The underline and click handler are removed so the file label stops acting as a
            // link; removing a handler that is not attached does not throw, so repeated resets are
            // fine.
            labelFileInfo.Click -= LabelFileInfo_Click;

            UpdateDefaultAssetData(type, showCategories);
        }

        /// <summary>
        /// Rebuilds the color-label panel straight from the current list. All initialized items add
        /// their label, including 0, while selected items add only labels other than 0. For
        /// example, labels {0, 2, 2} with a selected item labelled 0 give colorLabels [0, 2, 2] and
        /// an empty colorLabelsSelected.
        /// </summary>
        public void UpdateColorLabels()
        {
            var itemList = _currentListView.GetAllItems();
            var itemListSelected = _currentListView.SelectedShellItems.ToArray();

            List<int> colorLabels = new List<int>();
            List<int> colorLabelsSelected = new List<int>();

            foreach (ListItemBase item in itemList)
            {
                if (item.ItemData.IsInit)
                {
                    colorLabels.Add(item.ItemData.ColorLabel);
                }
            }

            foreach (ListItemBase item in itemListSelected)
            {
                if (item.ItemData.IsInit && item.ItemData.ColorLabel != 0)
                {
                    colorLabelsSelected.Add(item.ItemData.ColorLabel);
                }
            }

            // Same panel sequence as the color-label branch of ApplyUpdateData.
            var panel = colorLabelsSectionPanel.CurrentList;
            PopulatePanelWithColorLabels(panel, colorLabels, colorLabelsSelected);
            UpdateColorLabelsGeneralPanel(colorLabelsSelected);
            UpdateColorLabelsSelectionPanel(colorLabelsSelected);
            colorLabelsSectionPanel.RecalculateHeight();
            UpdateColorLabelsFilterDot();
        }

        /// <summary>
        /// Stops any fake progress run and repaints the status area and progress label. The repaint
        /// replaces the strip that UpdateProgress drew straight onto the window.
        /// </summary>
        public void ResetProgress()
        {
            StopFakeProgress();
            StatusLocation.Invalidate();
            LabelProgress.Refresh();
        }

        /// <summary>
        /// Resets only when the token matches the current run, so a caller holding the token from
        /// an earlier StartProgress cannot stop a newer run.
        /// </summary>
        public void ResetProgress(object owner)
        {
            if (owner is not null && owner == _fakeProgressOwner)
            {
                ResetProgress();
            }
        }

        /// <summary>
        /// Starts a timer that advances the progress strip by 6 every 100 ms and returns a new
        /// owner token for ResetProgress(object). Any earlier run is stopped first, so at most one
        /// timer exists.
        /// </summary>
        public object StartProgress(string text)
        {
            StopFakeProgress();

            _fakeProgressText = text;
            _fakeProgressValue = 0;
            _fakeProgressOwner = new object();

            _fakeProgressTimer = new System.Windows.Forms.Timer()
            {
                Interval = 100,
            };

            _fakeProgressTimer.Tick += FakeProgressTick;
            _fakeProgressTimer.Start();

            return _fakeProgressOwner;
        }

        /// <summary>
        /// Any exception while drawing ends the run instead of leaving a timer that fails on every
        /// tick.
        /// </summary>
        private void FakeProgressTick(object sender, EventArgs e)
        {
            _fakeProgressValue += 6;

            try
            {
                UpdateProgress(_fakeProgressValue, _fakeProgressText);
            }
            catch
            {
                StopFakeProgress();
            }
        }
        
        /// <summary>
        /// Clearing the owner first makes any token held by a caller stop matching, even when no
        /// timer is running.
        /// </summary>
        public void StopFakeProgress()
        {
            _fakeProgressOwner = null;

            if (_fakeProgressTimer is null)
            {
                return;
            }

            // Stop FIRST so any tick already queued returns immediately —
            // Dispose() alone doesn't unhook the delegate, so a queued tick
            // would still fire FakeProgressTick() against the disposed timer.
            _fakeProgressTimer.Stop();
            _fakeProgressTimer.Tick -= FakeProgressTick;
            _fakeProgressTimer.Dispose();
            _fakeProgressTimer = null;
        }

        // Caller responsible to resetProgress when completed
        public void UpdateProgress(int progressData, string text)
        {
            // Draws a progress bar and text straight onto the label's window. The width is scaled
            // by GetProgress so the bar always fits. For example, on a 200 px label the limit is
            // 185: 6 doubles to 12; 120 doubles to 240, which is too wide, so it is divided by 2.5
            // to 96.
            Prinotix.Forms.Label control = LabelProgress;

            double GetProgress(double searchProgress)
            {
                double registeredDivider = 2.5;

                // if we can count
                if (control.Width - 15 > searchProgress)
                {
                    searchProgress *= 2;
                }
                else
                {
                    searchProgress /= 1.51;
                }

                // Each pass divides by a divisor that grows by 0.5, so the loop ends quickly. A
                // label 15 px wide or less returns 0, and nothing is drawn.
                while (searchProgress >= control.Width - 15)
                {
                    searchProgress /= registeredDivider;
                    registeredDivider += 0.5;

                    if (!(control.Width - 15 > 0))
                    {
                        return 0;
                    }
                }

                return searchProgress;
            }

            double dataProgress = GetProgress(progressData);

            if (dataProgress < 1)
            {
                return;
            }

            using (Graphics g = Graphics.FromHwnd(control.Handle))
            {
                // A label with no visible height, such as a hidden one, is not drawn.
                if (g.VisibleClipBounds.Height < 1)
                {
                    return;
                }

                // double buffering to avoid tearing
                Rectangle rectDraw = control.ClientRectangle;
                // Starting at Y = 2 leaves the top two pixels of the label untouched by the strip.
                rectDraw.Y = 2;
                BufferedGraphics mybuffer = BufferedGraphicsManager.Current.Allocate(g, rectDraw);
                using (mybuffer)
                {
                    Graphics gr = mybuffer.Graphics;

                    Rectangle rectAccent = rectDraw;
                    rectAccent.Width = (int)dataProgress;

                    // invalidate area
                    gr.Clear(StatusLocation.BackColor);
                    using (SolidBrush brush = new SolidBrush(ThemeColors.AccentColor))
                    {
                        gr.FillRectangle(brush, new RectangleF(rectAccent.X, rectAccent.Y, (float)dataProgress, rectAccent.Height));
                    }

                    // Text is drawn only when the label is taller than 18 px; a shorter one shows
                    // only the bar.
                    if (control.Height > 18)
                    {
                        StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Center;
                        // EllipsisPath trims the middle of long text, which keeps the start and
                        // the end of a path visible.
                        format.Trimming = StringTrimming.EllipsisPath;

                        using (format)
                        {
                            int marginX = 10;
                            rectDraw = new Rectangle(rectDraw.X + marginX, rectDraw.Y, rectDraw.Width - marginX, rectDraw.Height);

                            using (SolidBrush brush = new SolidBrush(ForeColor))
                            {
                                gr.DrawString(text, Font, brush, rectDraw, format);
                            }
                        }
                    }

                    // Rendering the buffer copies the finished frame to the window in one step.
                    mybuffer.Render(g);
                }
            }
        }

        #region Events

        /// <summary>
        /// Syncs the panels when the asset filters change, unless _suppressFilterChanged is set by
        /// code that changes filters itself.
        /// </summary>
        private void AssetFilters_OnFiltersChanged(object sender, AssetFilter filter)
        {
            if (_suppressFilterChanged)
            {
                return;
            }

            switch (filter)
            {
                case AssetFilter.Color:
                {
                    // With image-based color filtering, only the filter dot is refreshed;
                    // otherwise the filter item is checked and its menu click handler is run as if
                    // the user had chosen it.
                    if (GetConfig().AssetFilters.EnableFilterColorsByImage)
                    {
                        UpdateColorsFilterDot();
                    }
                    else
                    {
                        itemColorsFilter.Checked = true;
                        MenuColors_ItemClicked(itemColorsFilter.Owner, new ToolStripItemClickedEventArgs(itemColorsFilter));
                    }

                    break;
                }
                case AssetFilter.ColorLabel:
                {
                    UpdateColorLabelsFilterDot();
                    break;
                }
                case AssetFilter.Categories:
                {
                    // A category filter change replays a click on the categories Filter menu item,
                    // so it takes the same path as a user click.
                    MenuObjectCategories_ItemClicked(filterCatsMenuItem.Owner, new ToolStripItemClickedEventArgs(filterCatsMenuItem));
                    break;
                }
              
                // These filter kinds do not affect this control's panels, so they are ignored.
                case AssetFilter.Preview:
                case AssetFilter.Version:
                case AssetFilter.Renderer:
                case AssetFilter.IsolateSelection:
                case AssetFilter.Description:
                case AssetFilter.Text:
                {
                    break;
                }
            }
        }

        #endregion
    }
}
