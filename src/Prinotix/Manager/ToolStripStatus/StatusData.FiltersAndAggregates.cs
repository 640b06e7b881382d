/*
 * Filters, aggregates and menus for the categories and colour sections of the StatusData status
 * control. FilterCategories and GetMainCategories narrow category lists using the Explorer
 * settings and a name filter. GetCategoryAggregate merges the categories of the listed items into
 * one entry per (type, ID) with a count. It caches the result against a signature from
 * ComputeItemsCategorySig until InvalidateCategoryAggregate clears it. The menu handlers write the
 * AND/OR mode and the has/has-not category mode to the AssetFilters config, reapply the category
 * filter through OnManageCategories, and call UpdateData to refresh.
 */
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using VelroRen.Core.Services;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.AssetData;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Resources;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static Prinotix.Configuration.FilterSettings;

namespace Prinotix.Manager.ToolStripStatus
{
    public partial class StatusData : UserControl
    {
        /// <summary>
        /// Takes the list by ref because deduplication replaces it with a new list. Hidden AI
        /// categories remove Adobe and ExternalSource entries, and hidden user categories remove
        /// Favorites. Deduplication keys on type plus display name and keeps the first, so two
        /// Favorites named "Sky" become one, while a Favorites and an Adobe "Sky" both stay.
        /// </summary>
        private void FilterCategories(ref List<CategoriesData> categories, bool removeDuplicates = true)
        {
            if(!GetConfig().Explorer.ShowAiCategories)
                categories.RemoveAll(cat => cat.Type == DirectoryType.Adobe || cat.Type == DirectoryType.ExternalSource);

            if(!GetConfig().Explorer.ShowUserCategories) 
                categories.RemoveAll(cat => cat.Type == DirectoryType.Favorites);

            // only display one category with the same name
            if(removeDuplicates)
                categories = categories.GroupBy(x => new{ x.Type, Name = x.GetName()} ).Select(g => g.First()).ToList();
        }

        /// <summary>
        /// Filters the list in place and keeps only categories whose name contains the text,
        /// ignoring case. A null or empty filter leaves the list unchanged.
        /// </summary>
        private void FilterCategories(List<Prinotix.DataBase.CategoriesData> currentCategories, string filterText)
        {
            if (string.IsNullOrEmpty(filterText))
                return;
            currentCategories.RemoveAll(cat => !cat.GetName().Contains(filterText, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Keeps only Favorites and Adobe categories, at most one per display name across both
        /// types. The first one met wins, so an Adobe "Sky" after a Favorites "Sky" is dropped. The
        /// name match uses == and is case-sensitive.
        /// </summary>
        private static CategoriesData[] GetMainCategories(IEnumerable<CategoriesData> categories)
        {
            DirectoryType[] limitedToType = { DirectoryType.Favorites, DirectoryType.Adobe };
            List<CategoriesData> mainCategories = new List<CategoriesData>();
            foreach (CategoriesData category in categories)
            {
                if (limitedToType.Contains(category.Type)
                    && !mainCategories.Contains(category) && !mainCategories.Any(cat => cat.GetName() == category.GetName()))
                    mainCategories.Add(category);
            }
            return mainCategories.ToArray();
        }

        /// <summary>
        /// Returns the newest directory timestamp for the current tree type's category. COALESCE
        /// turns an empty table into 0. Any query or conversion failure also yields 0, so callers
        /// cannot tell "no rows" from an error.
        /// </summary>
        private long GetCategoriesMaxTimestamp(TreeDataBase dataBase)
        {
            try
            {
                string castAs = dataBase.GetDbService().DbConnector.GetCastAsInt64Query(Column.Timestamp);
                string sql = $"SELECT COALESCE(MAX({castAs}), 0) as {Column.Timestamp} FROM {VelroRen.Core.Types.Tables.directory} " +
                             $"WHERE {Column.Category} = {(byte)TreeDataBase.ConvertToDbCategory(_treeType)}";
                using(var dt = dataBase.GetDbService().DbConnector.GetTable(sql))
                {
                    if(dt?.Rows.Count > 0)
                    {
                        long? result = dt.Rows[0].Field<long?>(Column.Timestamp);
                        return result ?? 0;
                    }
                }
            }
            catch
            {
                // ignored
            }
            return 0;
        }

        private void SelectionColorsRow_Click(object sender, MouseEventArgs e)
        {

        }

        private void FiltersColorsRow_Click(object sender, MouseEventArgs e)
        {
            // With no colours in the row, no menu is built.
            List<(string ColorName, Color ColorValue)> colors = colorsSectionPanel.FiltersRowColorItems;
            if (colors.Count == 0)
                return;

            Prinotix.Forms.Label anchor = colorsSectionPanel.FiltersDropdownAnchor;

            // Only one colour menu lives at a time, so a still-open earlier menu is closed and
            // released before the new one replaces it.
            if (_lastMenu != null && _lastMenu.Visible == true)
            {
                _lastMenu.Close();
                _lastMenu.Dispose();
                _lastMenu = null;
            }

            _lastMenu = new DelayedContextMenuStrip();
            DelayedContextMenuStrip menu = _lastMenu;

            menu.ShowCheckMargin = false;
            menu.ShowImageMargin = true;
            // AutoClose is off so that ticking items does not close the menu, and the user can
            // untick several colours before the Closed handler applies them.
            menu.AutoClose = false;

            foreach ((string colorName, Color colorValue) in colors)
            {
                // Every colour starts checked, and the Tag keeps the Color that the Closed handler
                // reads back.
                ToolStripMenuItemEx item = new ToolStripMenuItemEx(colorName)
                {
                    Checked = true,
                    CheckOnClick = true,
                    Tag = colorValue
                };
                item.Image = ImageUtils.ChangeColor(ImageResources.color_label_default, colorValue, true);
                if (_isSearchColors == false)
                {
                    _toolTip?.SetToolTip(item, Prinotix.Manager.Localization.Properties.Resources.StatusData_UncheckDisableColorFilter);
                }
                menu.Items.Add(item);
            }

            // Applies the choices only if something was unticked. With nothing ticked, all active
            // colours are cleared and an empty filter is sent. Otherwise _activeColors keeps the
            // entries whose RGB matches a ticked colour by ARGB value, and the reduced list is
            // sent.
            menu.Closed += (s, args) => {
                bool anyUnchecked = false;
                List<Color> keepColors = new List<Color>();

                foreach (ToolStripMenuItemEx item in menu.Items.OfType<ToolStripMenuItemEx>())
                {
                    if (item.Checked)
                        keepColors.Add((Color)item.Tag);
                    else
                        anyUnchecked = true;
                }

                if (anyUnchecked)
                {
                    if (keepColors.Count == 0)
                    {
                        _activeColors.Clear();
                        FilterColors?.Invoke(menu, Array.Empty<FileColorInfo>(), ManageType.Filter);
                    }
                    else
                    {
                        _activeColors = _activeColors
                            .Where(ac => keepColors.Any(kc => kc.ToArgb() == ac.ToRgb().ToArgb()))
                            .ToList();
                        FilterColors?.Invoke(menu, _activeColors, ManageType.Filter);
                    }
                    UpdateColors();
                }
            };

            ColorTheme.UpdateContextMenuColor(menu);
            Point position = anchor.PointToScreen(new Point(0, anchor.Height));
            Screen screen = Screen.FromPoint(position);
            // Opens upward when dropping down from the anchor's bottom edge would pass the bottom
            // of that screen's working area.
            if (position.Y + menu.Height > screen.WorkingArea.Bottom)
            {
                menu.Show(anchor, new Point(0, 0), ToolStripDropDownDirection.AboveRight);
            }
            else
            {
                menu.Show(anchor, new Point(0, anchor.Height));
            }
        }

        /// <summary>
        /// Fills colorLabels with one label per initialized item. uniqueCats gets one
        /// representative per (type, ID) of the standard categories, and _currentAggCounts gets
        /// their item counts. If the signature matches the last run and a cached list exists, the
        /// cached lists are returned as shared references rather than copies.
        /// </summary>
        private void GetCategoryAggregate(
            ListItemBase[] listItems,
            out List<CategoriesData> uniqueCats,
            out List<int> colorLabels)
        {
            colorLabels = new List<int>(listItems.Length);
            long sig = ComputeItemsCategorySig(listItems, colorLabels);

            _cachedColorLabels = new List<int>(colorLabels);

            if (sig == _cachedAggItemsSig && _cachedUniqueCats != null)
            {
                uniqueCats = _cachedUniqueCats;
                _currentAggCounts = _cachedCatCounts;
                return;
            }

            // ── Full ID-based aggregation ─────────────────────────────────────
            var idTracker = new Dictionary<(DirectoryType, long), CatAggregate>();

            foreach (ListItemBase listItem in listItems)
            {
                // Skips items that are null, not initialized or without categories.
                if (listItem?.ItemData is not {IsInit: true} itemData || itemData.Categories == null)
                    continue;

                foreach (CategoriesData cat in itemData.Categories)
                {
                    if (!AssetFilters.IsStandartCategory(cat, false))
                        continue;

                    var idKey = (cat.Type, cat.ID);

                    if (!idTracker.TryGetValue(idKey, out CatAggregate agg))
                    {
                        agg = new CatAggregate();
                        idTracker[idKey] = agg;
                    }

                    agg.Count++;

                    // Counts each keyword spelling under the same ID and keeps the first
                    // CategoriesData seen with it. For ID 5 seen as "Tree", "tree", "Tree", the
                    // result is Count 3 and KeywordCounts {"Tree": (2, first), "tree": (1,
                    // first)}.
                    if (agg.KeywordCounts.TryGetValue(cat.Keyword, out var info))
                        agg.KeywordCounts[cat.Keyword] = (info.Count + 1, info.First);
                    else
                        agg.KeywordCounts[cat.Keyword] = (1, cat);
                }
            }

            uniqueCats = new List<CategoriesData>(idTracker.Count);
            var catCounts = new Dictionary<(DirectoryType, long), int>(idTracker.Count);

            // For each ID, the representative is the first occurrence of its most frequent
            // keyword. Because the comparison is strict, on a tie the variant reached first while
            // walking the dictionary stays. In the example, "Tree" is picked.
            foreach (KeyValuePair<(DirectoryType, long), CatAggregate> kvp in idTracker)
            {
                // Most-frequent keyword variant.
                int bestKeywordCount = -1;
                CategoriesData canonicalCat = default;
                foreach (KeyValuePair<string, (int Count, CategoriesData FirstOccurrence)> kw in kvp.Value.KeywordCounts)
                {
                    if (kw.Value.Count > bestKeywordCount)
                    {
                        bestKeywordCount = kw.Value.Count;
                        canonicalCat = kw.Value.FirstOccurrence;
                    }
                }

                uniqueCats.Add(canonicalCat);
                catCounts[kvp.Key] = kvp.Value.Count;
            }

            // Cache everything.
            _cachedUniqueCats = uniqueCats;
            _cachedCatCounts = catCounts;
            _cachedColorLabels = colorLabels;
            _cachedAggItemsSig = sig;
            _currentAggCounts = catCounts;
        }

        /// <summary>
        /// Collects the distinct colour labels of initialized items. Null and uninitialized items
        /// are ignored.
        /// </summary>
        private HashSet<int> GetColorLabels(ListItemBase[] listItems)
        {
            HashSet<int> labelsSet = new HashSet<int>();

            foreach (ListItemBase listItem in listItems)
            {
                if (listItem?.ItemData is not {IsInit: true} itemData)
                    continue;
                labelsSet.Add(itemData.ColorLabel);
            }

            return labelsSet;
        }

        /// <summary>
        /// Builds a running hash over the item count and the IDs of standard categories in item
        /// order, and appends each initialized item's colour label to colorLabels as it goes. For
        /// two items, the first with category IDs 4 and 9 and the second uninitialized, the result
        /// is 17*31+2=529, then 529*31+4=16403, then 16403*31+9=508502.
        /// </summary>
        private long ComputeItemsCategorySig(
            ListItemBase[] items,
            List<int> colorLabels)
        {
            long hash = 17;
            hash = hash * 31 + items.Length;

            foreach (ListItemBase listItem in items)
            {
                if (listItem?.ItemData is not {IsInit: true} itemData)
                    continue;

                if (itemData.Categories != null)
                {
                    foreach (CategoriesData cat in itemData.Categories)
                    {
                        if (AssetFilters.IsStandartCategory(cat, false))
                            hash = hash * 31 + cat.ID;
                    }
                }

                colorLabels.Add(listItem.ItemData.ColorLabel);
            }

            return hash;
        }

        /// <summary>
        /// Nulling _cachedUniqueCats forces the next GetCategoryAggregate call to recompute,
        /// whatever signature it computes.
        /// </summary>
        private void InvalidateCategoryAggregate()
        {
            _cachedAggItemsSig = long.MinValue;
            _cachedUniqueCats = null;
            _cachedCatCounts = null;
            _cachedColorLabels = null;
            _currentAggCounts = null;
        }

        private void OnFilterCatsMenuItemOnDropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem is RadioToolStripMenuItem menuItem)
            {
                // The clicked AND or OR item toggles, the config takes the AND item's state, and
                // the OR item is set to the opposite.
                menuItem.Checked = !menuItem.Checked;
                bool oldValue = GetConfig().AssetFilters.CategoriesFilterAnd;
                GetConfig().AssetFilters.CategoriesFilterAnd = catsFilterItemAnd.Checked;
                catsFilterItemOr.Checked = !catsFilterItemAnd.Checked;

                // change en/disable filters only if categories are activated
                if (oldValue != GetConfig().AssetFilters.CategoriesFilterAnd
                    && GetConfig().AssetFilters.IsFilterCategories() && GetConfig().AssetFilters.SelectedCategories.Length > 1)
                {
                    // ItemsChanged is detached while the filter is rebuilt from the checked boxes
                    // and reattached before UpdateData, so the list's change handler does not run
                    // during OnManageCategories.
                    _currentListView.ItemsChanged -= _currentListView_ItemsChanged;

                    IEnumerable<VirtualCheckItem> categories = GetAllCheckBoxCategories(CheckState.Checked);
                    List<AssetFilters.Category> filteredcategories =
                        AssetFilters.Category.FromCategoriesData(
                                categories.SelectMany(checkbox => GetCategories(checkbox))).ToList();

                    PreserveNonPanelFilters(filteredcategories);
                    OnManageCategories(menuObjectCategories, filteredcategories, ManageType.Filter);
                    _currentListView.ItemsChanged += _currentListView_ItemsChanged;
                    UpdateData();
                }
            }
        }

        private void OnFilterCatsMenuItemOnDropDownOpening(object sender, EventArgs e)
        {
            // Syncs the submenu checks with the config each time it opens, so they reflect changes
            // made elsewhere.
            catsFilterItemAnd.Checked = GetConfig().AssetFilters.CategoriesFilterAnd;
            catsFilterItemOr.Checked = !catsFilterItemAnd.Checked;

            var filterHas = GetConfig().AssetFilters.EnableFilterCategories;
            filterHasCategories.Checked = filterHas == FilterHas.Yes;
            filterNoCategories.Checked = filterHas == FilterHas.No;
        }

        private void OnFilterHasCategoriesOnClick(object sender, EventArgs e)
        {
            // Acts as a toggle. If "has categories" is already on, it is switched off. Otherwise
            // it is switched on and the selected-category filter is replaced by an empty one.
            bool isActive = GetConfig().AssetFilters.EnableFilterCategories == FilterHas.Yes;
            if (isActive)
                GetConfig().AssetFilters.Update(AssetFilter.Categories, FilterHas.Yes, false);
            else
            {
                GetConfig().AssetFilters.Update(AssetFilter.Categories, FilterHas.Yes, true);
                OnManageCategories(menuObjectCategories, Array.Empty<AssetFilters.Category>(), ManageType.Filter);
            }
            ShowHideCategoriesPanels(false);
            UpdateData();
        }

        private void OnFilterNoCategoriesOnClick(object sender, EventArgs e)
        {
            // Same toggle as the "has categories" handler, for the "no categories" mode.
            bool isActive = GetConfig().AssetFilters.EnableFilterCategories == FilterHas.No;
            if (isActive)
                GetConfig().AssetFilters.Update(AssetFilter.Categories, FilterHas.No, false);
            else
            {
                GetConfig().AssetFilters.Update(AssetFilter.Categories, FilterHas.No, true);
                OnManageCategories(menuObjectCategories, Array.Empty<AssetFilters.Category>(), ManageType.Filter);
            }
            ShowHideCategoriesPanels(false);
            UpdateData();
        }

        private void SortCatsToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            // Refreshes only when SortMenuItemClicked reports a change.
            if (SortMenuItemClicked(menuItem, e.ClickedItem as ToolStripMenuItem))
                UpdateData();
        }

        private void MenuObjectCategories_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ContextMenuStrip menu = (ContextMenuStrip)sender;
            // Items that act on individual categories are hidden when the menu opens over the
            // general list.
            bool isGeneralList = menu.SourceControl == categoriesSectionPanel.GeneralList;
            sortCatsMenuItem.Visible =
                manageCategoriesCatsMenuItem.Visible =
                    toolStripSeparatorAIvisible.Visible =
                        aICategoriesCatsMenuItem.Visible =
                            userCategoriesCatsMenuItem.Visible =
                                selectMatchingCatsMenuItem.Visible =
                                    removeCatsMenuItem.Visible = !isGeneralList;

            userCategoriesCatsMenuItem.Checked = GetConfig().Explorer.ShowUserCategories;
            aICategoriesCatsMenuItem.Checked = GetConfig().Explorer.ShowAiCategories;

            // The AI and user category toggles also require the Catalog tree type.
            bool category = _treeType == AssetCategory.Catalog;
            aICategoriesCatsMenuItem.Visible = userCategoriesCatsMenuItem.Visible = category && !isGeneralList;

            var filterHas = GetConfig().AssetFilters.EnableFilterCategories;
            // The filter entry shows checked for any active category mode: Selected, Yes or No.
            filterCatsMenuItem.Checked =
                filterHas == FilterHas.Selected
                || filterHas == FilterHas.Yes
                || filterHas == FilterHas.No;

            uncheckAllCatsMenuItem.Visible = true;
            // "Uncheck all" stays visible but is enabled only while at least one category checkbox
            // is checked.
            uncheckAllCatsMenuItem.Enabled =
                categoriesSectionPanel.GetCheckboxes(CheckState.Checked).Any();

            findInLibraryCatsMenuItem.Visible = false;

            UpdateTooltips(menu);
        }
    }
}
