/*
 * Runs the status bar's checkbox panels for categories, materials, colors and color labels. It
 * shows warning boxes when an action has no selection, and keeps a color's check state the same
 * across the three color lists while raising the color filter. It quantizes and sorts colors,
 * opens a label's popup menu above or below it, and builds category lists, optionally folding a
 * large brand group into one menu item. Category checks rebuild the filters, and the categories
 * and labels of the selected items are highlighted. The _checkboxUpdating flag is set while code
 * changes Checked itself, so the check handlers return early and do not react to their own
 * updates.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Classes;
using Prinotix.Classes.Extensions;
using Prinotix.DataBase;
using Prinotix.Manager.Localization;
using Prinotix.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Thumbnail;
using Prinotix.Manager.ToolStripStatus.Controls;
using Prinotix.Thumbnail;

namespace Prinotix.Manager.ToolStripStatus
{
    public partial class StatusData : UserControl
    {
        /// <summary>
        /// Returns false and shows a modal warning when the current list view has no selected
        /// indices, with suffix filled into the localized format string; otherwise true with no
        /// side effects.
        /// </summary>
        private bool HasSelectionItems(string caption, string suffix)
        {
            if (_currentListView.SelectedIndices.Count == 0)
            {
                // ReleaseMenuDrawingFreeze runs before the modal box is shown, not after it
                // closes.
                ReleaseMenuDrawingFreeze();
        
                MessageBox.Show(
                    this, 
                    string.Format(Prinotix.Manager.Localization.Properties.Resources.StatusData_NoItemsSelectedAssignFormat, suffix),
                    caption, 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Warning);
                
                return false;
            }
        
            return true;
        }
        
        /// <summary>
        /// True when the panel has at least one checked checkbox. The warning is shown only when
        /// showMessage is true, so by default this is a silent test; caption may stay null.
        /// </summary>
        private bool HasSelectedCategories(VirtualCheckBoxPanel panel, string caption = null, bool showMessage = false)
        {
            if (!panel.GetCheckboxes(CheckState.Checked).Any())
            {
                if (showMessage)
                {
                    ShowCategoryMessage(caption);
                }
                return false;
            }
        
            return true;
        }
        
        private void ShowCategoryMessage(string caption)
        {
            ReleaseMenuDrawingFreeze();
        
            MessageBox.Show(
                this,
                Prinotix.Manager.Localization.Properties.Resources.StatusData_NoCategoriesSelected,
                caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Handles a check change in any color list. The clicked color is matched by
        /// IsEqualsColors, not by reference, in each other visible list, and those items are set to
        /// the same state.
        /// </summary>
        private void Color_CheckedChanged(object sender, VirtualCheckItem item)
        {
            // Setting other.Checked below raises this handler again for the other panels, and this
            // guard makes those nested calls return at once.
            if (_checkboxUpdating) return;

            var colorInfo = (FileColorInfo)item.Tag;

            var sourcePanel = (VirtualCheckBoxPanel)sender;
            _checkboxUpdating = true;
            foreach (var panel in new[] { colorsSectionPanel.SelectionList, colorsSectionPanel.CurrentList, colorsSectionPanel.GeneralList })
            {
                // The source panel is skipped because it already holds the new state; hidden
                // panels are left untouched and not repainted.
                if (panel == sourcePanel || !panel.Visible) continue;
                foreach (var other in panel.Items)
                {
                    if (other.Tag is FileColorInfo otherColor && IsEqualsColors(colorInfo, otherColor))
                        other.Checked = item.Checked;
                }
                panel.Invalidate();
            }
            _checkboxUpdating = false;

            // Keep _activeColors in step with the checked colors.
            if (item.Checked)
            {
                // _activeColors holds at most one entry per equal color: a check adds it only if
                // absent, and an uncheck removes every equal entry.
                if (!_activeColors.Any(c => IsEqualsColors(c, colorInfo)))
                    _activeColors.Add(colorInfo);
            }
            else
            {
                _activeColors.RemoveAll(c => IsEqualsColors(c, colorInfo));
            }
            // With the config flag on, any color change, check or uncheck, marks the colors filter
            // menu item as checked.
            if (GetConfig().AssetFilters.EnableFilterColors)
                itemColorsFilter.Checked = true;

            // When a search form is open, let it own the filter execution.
            if (_colorSearchForm != null && !_colorSearchForm.IsDisposed && _colorSearchForm.Visible)
                _colorSearchForm.NotifyStatusBarColorsChanged();
            else
                FilterColors?.Invoke(menuColors, _activeColors, ManageType.Filter);

            // The filter indicator is refreshed on both paths, whether the search form or the
            // FilterColors event handled the change.
            UpdateColorsFilterDot();
        }

        /// <summary>
        /// Quantize using the shared V2 (global + area-based) path.
        /// </summary>
        private static List<FileColorInfo> QuantizeAndSortColors(List<FileColorInfo> colorsData, int maxColors, SortColors sort, int stepAB = 200)
        {
            // Input with no more than maxColors entries is returned as the same list, neither
            // quantized nor sorted. For example, 15 colors with maxColors 20 come back unchanged
            // in their original order.
            if (colorsData == null || colorsData.Count == 0 || colorsData.Count <= maxColors) return colorsData;

            var quantized = FileColorInfo.ComputeQuantizedColorsV2_GlobalArea(colorsData, maxColors, stepAB);

            switch (sort)
            {
                case SortColors.Lightness:
                    return quantized.OrderByDescending(c => c.L).ToList();
                case SortColors.Color:
                {
                    // Reverse runs after all three keys. The returned order is therefore neutral
                    // colors first, then hue angle from high to low, with lighter colors after
                    // darker ones for the same hue.
                    return quantized
                        .OrderBy(c => IsNeutral(c))              // chromatic colors first
                        .ThenBy(c => GetHueAngle(c))          // by hue
                        .ThenByDescending(c => c.L)           // lightness within same hue
                        .Reverse()
                        .ToList();
                }
                case SortColors.Percentage:
                    return quantized.OrderByDescending(c => c.Percent).ToList();
                default:
                    return quantized;
            }
        }

        private static double GetHueAngle(FileColorInfo c)
        {
            // Atan2(B, A) returns the angle of the A/B pair in radians, from -π to π. For example,
            // A = 0, B = 50 gives π/2, and A = -50, B = 0 gives π.
            return Math.Atan2(c.B, c.A);
        }

        private static bool IsNeutral(FileColorInfo c)
        {
            // Chroma is the distance of A/B from the origin. For example, A = 30, B = 40 gives 50,
            // which is below 60, so that color counts as neutral.
            double chroma = Math.Sqrt(c.A * c.A + c.B * c.B);
            return chroma < 60;
        }

        /// <summary>
        /// Opens the label's context menu below the label, or above it when the estimated menu
        /// height would pass the bottom of the screen's working area.
        /// </summary>
        private void ApplyButton_Click(object sender, MouseEventArgs e)
        {
            // Estimates height from the items: 4 to start, 7 per separator, and each other item's
            // Height, or 22 when it reports 0. For example, three zero-height items and one
            // separator give 4 + 66 + 7 = 77.
            int GetMenuHeight(ContextMenuStrip menu)
            {
                int height = 4;
                foreach (ToolStripItem item in menu.Items)
                {
                    if (item is ToolStripSeparator)
                        height += 7;
                    else
                        height += item.Height > 0 ? item.Height : 22;
                }
                return height;
            }

            var label = (System.Windows.Forms.Label)sender;
            var screenPoint = label.PointToScreen(new Point(0, label.Height));
            var screen = Screen.FromPoint(screenPoint);
            var menu = label.ContextMenuStrip;
            // A label without a context menu ignores the click.
            if (menu == null) return;
            int menuHeight = GetMenuHeight(menu);

            if (screenPoint.Y + menuHeight > screen.WorkingArea.Bottom)
            {
                // AboveRight from the label's top-left corner makes the menu grow upward from the
                // label's top edge.
                menu.Show(label, new Point(0, 0), ToolStripDropDownDirection.AboveRight);
            }
            else
            {
                menu.Show(label, new Point(0, label.Height));
            }
        }

        

        /// <summary>
        /// Fills a category or material panel. If the displayed categories match the existing
        /// items, only their check states are updated; otherwise every item is rebuilt. Either way,
        /// the categories of the selected items are highlighted afterwards.
        /// </summary>
        private void PopulatePanelWithCheckBoxes(
            VirtualCheckBoxPanel panel,
            ContextMenuStrip contextMenuStrip,
            CategoriesData[] categories,
            AssetFilters filterAdditional = null,
            StatusPanel filterType = StatusPanel.Categories,
            bool allowBrandMenu = false)
        {
            // On the asset tab the panel is left as it is, and the scroll settings below are not
            // touched.
            if (IsAssetTab) return;

            _scrollHelpers[StatusPanel.Categories].ShowScroll = true;
            _scrollHelpers[StatusPanel.Materials].ShowScroll = true;

            CategoriesData[] brandCats = null;
            if (allowBrandMenu)
            {
                var bc = categories.Where(cat => cat.FullPath.Contains("AI Brands")).ToArray();
                // Brand categories are split out only when there are more than 5 of them and more
                // than 20 categories in total. For example, 6 brand paths among 25 categories are
                // split, while 4 brand paths stay ordinary checkboxes.
                if (bc.Length > 5 && categories.Length > 20)               
                // Only split when it's a real, well-populated brand tree.
                // The guard condition prevents showing a menu for a single brand,
                // which is still just an ordinary category.
                {
                    brandCats   = bc;
                    categories  = categories.Where(cat => !cat.FullPath.Contains("AI Brands")).ToArray();
                }
            }
            

            // Detect whether categories have changed. When the set is identical we can
            // safely preserve existing checkbox states.
            var selectedItems = panel.GetCheckboxes(CheckState.Indeterminate).ToArray();
            // Collects the categories checked before the rebuild. For a menu item these come from
            // its checked menu entries, and for a plain item from its Tag, but only when it is
            // checked.
            var newCatsSelected = selectedItems
                .SelectMany(ch => 
                {
                    if (ch.ViewType == CheckItemViewType.Menu && ch.MenuItems != null)
                    {
                        return ch.MenuItems
                                 .Where(mi => mi.Checked)
                                 .SelectMany(mi => GetCategories(mi));
                    }
                    if (!ch.Checked)
                        return Enumerable.Empty<CategoriesData>();

                    var cats = GetCategories(ch);
                    return cats;
                })
                .ToArray();

            var newAssetCategories = new List<AssetFilters.Category>(AssetFilters.Category.FromCategoriesData(newCatsSelected));

            // For filter panels, preserve the user's current filter selection over categories.
            var isFilterCategories = filterAdditional?.IsFilterCategories() ?? false;

            // When category filtering is on, the stored filter selection replaces the collected
            // check states, so rebuilt items follow the filter rather than the old checkboxes.
            if (isFilterCategories)
            {
                // The Materials panel takes the selected materials, the others the selected categories.
                if (filterType == StatusPanel.Materials)
                {
                    newAssetCategories = filterAdditional.SelectedMaterials.ToList();
                }
                else
                {
                    newAssetCategories = filterAdditional.SelectedCategories.ToList();
                }
            }

            // When the displayed categories are identical and there is no brand menu,
            // preserve the checkbox states.
            var allLeafCategories = categories
                .GroupBy(CategoriesDataLocalization.GetDisplayName)
                .ToList();


            // Takes the display name of the first category of each non-menu item. It is compared
            // below in order, so the same names in a different order still count as changed.
            var newCategoriesSelected = selectedItems
                .Where(ch => !(ch.ViewType == CheckItemViewType.Menu))
                .Select(GetCategories)
                .Where(a => a.Length > 0)
                .Select(a => CategoriesDataLocalization.GetDisplayName(a[0])); // only the top-level, irrespective of how many children it has
            
            // The quick path needs no brand split now and no menu item before, because a brand
            // menu item cannot be updated by setting Checked alone.
            bool sameCategories = brandCats == null
                               && selectedItems.All(ch => !(ch.ViewType == CheckItemViewType.Menu)) // not when a menu is present
                               && newCategoriesSelected.SequenceEqual(allLeafCategories.Select(g => g.Key));

            if (sameCategories)
            {
                // The flag keeps CategoryCheckbox_CheckedChanged from rebuilding filters while old
                // items are rechecked, and is cleared only after highlighting.
                _checkboxUpdating = true;
                var shouldSet = new HashSet<AssetFilters.Category>(newAssetCategories);
                foreach (var ch in selectedItems)
                {
                    var cats = GetCategories(ch);
                    ch.Checked = cats.Any(cat => shouldSet.Contains(cat));
                }

                HighlightSelectedCategories();
                _checkboxUpdating = false;
                return;
            }

            // --- Full rebuild path ---

            var shouldSetFull = new HashSet<AssetFilters.Category>(newAssetCategories);
            // The old brand menu's strip is disposed before the items are replaced, unless it
            // belongs to _cachedBrandItem.
            var existingBrandItem = selectedItems.FirstOrDefault(ch => ch.ViewType == CheckItemViewType.Menu);
            if (existingBrandItem != null && existingBrandItem != _cachedBrandItem)
            {
                // Dispose the menu of a menu item that is not the cached brand item.
                existingBrandItem.MenuStrip?.Dispose();
            }
            
            var items = new List<VirtualCheckItem>();
            if (brandCats != null)
            {
                // When present, the brand menu item always comes first, ahead of the grouped
                // categories.
                items.Add(BuildBrandVirtualItem(brandCats, shouldSetFull, panel));
            }
            items.AddRange(
                allLeafCategories.Select(group =>
                {
                    var catArray = group.ToArray();
                    // A grouped checkbox starts checked if any of its categories is in the
                    // preserved selection.
                    return new VirtualCheckItem(group.Key, null) { Tag = catArray, Checked = catArray.Any(cat => shouldSetFull.Contains(cat)) };
                })
            );
            
            panel.SetItems(items);

            // Removing the handler before adding it keeps one subscription however many times the
            // panel is rebuilt.
            panel.CheckedChanged -= CategoryCheckbox_CheckedChanged;
            panel.CheckedChanged += CategoryCheckbox_CheckedChanged;
            panel.ItemContextMenu = contextMenuStrip;

            HighlightSelectedCategories();
        }

        private void ClearItems(VirtualCheckBoxPanel panel)
        {
            if (IsAssetTab) return;
            // Empties the panel by setting an empty item list; like the populate method, it does
            // nothing on the asset tab.
            panel.SetItems(new List<VirtualCheckItem>());
        }
        
        /// <summary>
        /// Reacts to a category checkbox change. When category filtering is on it rebuilds the
        /// category filter, and in the Selection or Checked sort modes it refreshes all status
        /// data.
        /// </summary>
        private void CategoryCheckbox_CheckedChanged(object sender, VirtualCheckItem virtualCheckItem)
        {
            // Move the focus from the filter text box to the list that raised the change.
            if (categoriesSectionPanel.IsFilterTextFocused)
            {
                // The focus move happens before the _checkboxUpdating check, so it also runs
                // during state changes made by code.
                var control = (Control)sender;
                control.Focus();
            }

            // If we are not restoring state, proceed with UI updates
            if (_checkboxUpdating) return;

            if (GetConfig().AssetFilters.IsFilterCategories())
            {
                var checkBoxes = GetAllCheckBoxCategories().ToList();
                var categories = AssetFilters.Category
                    .FromCategoriesData(checkBoxes.SelectMany(checkbox => GetCategories(checkbox)))
                    .ToList();

                // Filters that do not come from these panels are kept before the category filter
                // is replaced with the list built from the checkboxes.
                PreserveNonPanelFilters(categories);

                // rebuild the filter panel
                OnManageCategories(menuObjectCategories, categories, ManageType.Filter);
                UpdateCategoriesFiltersPanel();
                UpdateMaterialsFiltersPanel();
            }
            

            



            // Both conditions apply together: changes from the general list never trigger this
            // refresh, which also uses every unfiltered item, not just visible ones.
            if (sender != categoriesSectionPanel.GeneralList)
            if (GetConfig().Explorer.SortCategories == SortCategoriesType.Selection ||
                GetConfig().Explorer.SortCategories == SortCategoriesType.Checked)
            {
                var allItems = _currentListView.GetAllItems(false);
                UpdateData(allItems.ToArray(), StatusPanel.All);
            }
        }

        /// <summary>
        /// Highlights categories (in Materials, Categories panels) and color labels
        /// based on the items currently selected in the ListView.
        /// </summary>
        private void HighlightSelectedCategories()
        {
            // Skipped entirely while _suppressHighlight is set, leaving the previous highlight
            // colors in place.
            if (_suppressHighlight) return;
            var selectedItems = _currentListView.SelectedShellItems.ToArray();
            // Items of the unfiltered list that are not in GetAllItems(true) are
            // hidden by the filters → their categories are candidates to show
            // with isHide (darkened) coloring.
            var visibleItems = _currentListView.GetAllItems(true).ToArray().ToHashSet();
            var allItemsUnfiltered = _currentListView.GetAllItems(false).ToArray();
            // Despite its name, this holds every unfiltered item that the filters hide, whether
            // selected or not.
            var hiddenSelectedItems = allItemsUnfiltered.Where(item => !visibleItems.Contains(item)).ToArray();

            var selectedCategories = new List<CategoriesData>(); // categories of the selected items
            var hiddenCategories = new List<CategoriesData>();   // hidden-only categories (hide colors)
            var highlightedLabels = new List<int>();

            // 1. Selected categories + labels → normal highlight
            foreach (var lv in selectedItems)
            {
                if (lv.ItemData.IsInit)
                {
                    selectedCategories.AddRange(lv.ItemData.Categories);
                    // A ColorLabel of 0 is skipped, so items without a label add nothing to the
                    // label highlight.
                    if (lv.ItemData.ColorLabel != 0)
                        highlightedLabels.AddUnique(lv.ItemData.ColorLabel);
                }
            }
            selectedCategories = selectedCategories.Distinct().ToList();

            // 2. Categories that only hidden items have → hide colors
            if (hiddenSelectedItems.Any())
            {
                var visibleCatSet = new HashSet<CategoriesData>();
                foreach (var item in visibleItems)
                    if (item.ItemData.IsInit)
                    {
                        foreach (var cat in item.ItemData.Categories) visibleCatSet.Add(cat);
                    }

                // Each category is added to hiddenCategories at most once, and only if no visible
                // item has it.
                var addedHiddenSet = new HashSet<CategoriesData>();

                foreach (var hiddenItem in hiddenSelectedItems)
                {
                    if (!hiddenItem.ItemData.IsInit) continue;

                    // Add categories unique to hidden items (not in visible set)
                    foreach (var cat in hiddenItem.ItemData.Categories)
                        if (!visibleCatSet.Contains(cat) && addedHiddenSet.Add(cat))
                            hiddenCategories.Add(cat);
                }
            }

            // --- Materials panel ---
            var catSet = new HashSet<CategoriesData>(selectedCategories);
            // Material items whose category array shares any category with the selected items are
            // drawn in white.
            materialsSectionPanel.CurrentList.HighlightItems(
                item => item.Tag is CategoriesData[] cats && cats.Any(f => catSet.Contains(f)),
                Color.White, materialsSectionPanel.CurrentList.ForeColor);

            // hide (darkened) color for categories that only hidden items have
            var hideColor2 = Colors.GetOffsetColor(materialsSectionPanel.CurrentList.ForeColor, -60);
            // The lookup stays null when there are no hidden-only categories, and then both
            // darkening passes are skipped.
            var hiddenCatLookup = hiddenCategories.Count > 0 
                ? new HashSet<CategoriesData>(hiddenCategories) 
                : null;
            if (hiddenCatLookup != null)
            {
                materialsSectionPanel.CurrentList.HighlightItems(
                    item => item.Tag is CategoriesData[] cats && cats.Any(f => hiddenCatLookup.Contains(f)),
                    hideColor2, Color.Empty);
            }

            // --- Categories panel ---
            // Main categories of the selected items.
            // Hidden-only categories also get hide color for Categories panel.
            var mainCategorySet = new HashSet<CategoriesData>(GetMainCategories(selectedCategories));
            // The Categories panel matches on the main categories derived from the selection
            // instead of on every selected category.
            categoriesSectionPanel.CurrentList.HighlightItems(
                item => item.Tag is CategoriesData[] cats && cats.Any(f => mainCategorySet.Contains(f)),
                Color.White, categoriesSectionPanel.CurrentList.ForeColor);
            if (hiddenCatLookup != null)
            {
                categoriesSectionPanel.CurrentList.HighlightItems(
                    item => item.Tag is CategoriesData[] cats && cats.Any(f => hiddenCatLookup.Contains(f)),
                    hideColor2, Color.Empty);
            }

            // --- Color label panels ---
            // Highlight the color labels of the selected items.
            var selectedLabelSet = new HashSet<int>(highlightedLabels);
            // Label checkboxes are matched by comparing the ARGB value of their checkbox color
            // with the item's ColorLabel integer.
            colorLabelsSectionPanel.CurrentList.HighlightItems(
                item => selectedLabelSet.Contains(item.CheckboxColor.ToArgb()),
                Color.White, colorLabelsSectionPanel.ForeColor);
            colorLabelsSectionPanel.GeneralList.HighlightItems(
                item => selectedLabelSet.Contains(item.CheckboxColor.ToArgb()),
                Color.White, colorLabelsSectionPanel.ForeColor);
        }

        // ==================== COLOR PANEL ====================

        private void UpdateColorsPanel()
        {
            // Colors are gathered from every unfiltered item and separately from the selected
            // ones; items not initialized or without color data contribute nothing.
            var filteredItems = _currentListView.GetAllItems(false).ToArray();
            var selectedItems = _currentListView.SelectedShellItems.ToArray();

            var allColorsData = new List<FileColorInfo>();
            var selectedColorsData = new List<FileColorInfo>();
            foreach (var item in filteredItems)
            {
                if (item.ItemData.IsInit && item.ItemData.ColorsData != null)
                    allColorsData.AddRange(item.ItemData.ColorsData);
            }
            foreach (var item in selectedItems)
            {
                if (item.ItemData.IsInit && item.ItemData.ColorsData != null)
                    selectedColorsData.AddRange(item.ItemData.ColorsData);
            }

            var portionSize = 20;

            // The current list is rebuilt only when the item count or the total number of color
            // entries changes. If both counts match, the earlier centroids are kept.
            bool itemsChanged = filteredItems.Length != _cachedColorsItemCount
                               || allColorsData.Count != _cachedColorsTotalCount;
            if (itemsChanged)
            {
                _cachedColorsItemCount = filteredItems.Length;
                _cachedColorsTotalCount = allColorsData.Count;
                // Reduces all gathered colors to portionSize (20) centroids sorted in Color order
                // before they fill the current list.
                var quantizedColors = GetColorsCentroids(allColorsData, portionSize, SortColors.Color, false);
                PopulatePanelWithColors(colorsSectionPanel.CurrentList, quantizedColors);
            }

            // The selection and general color lists are refreshed on every call, even when the
            // current list was reused.
            UpdateColorsSelectionPanel(selectedColorsData);
            UpdateColorsGeneralPanel();

            colorsSectionPanel.RecalculateHeight();
            UpdateColorsFilterDot();
            _scrollHelpers[StatusPanel.Colors].ShowScroll = true;
        }
    }
}
