/*
 * Fills and reacts to the materials and color-label sections of the status control. The row-update
 * methods read the current list view's selection, the asset-filter settings or the plugin
 * database's material categories, and hand the results to materialsSectionPanel or
 * colorLabelsSectionPanel; they return early while IsAssetTab is set. Click handlers open a
 * dropdown of checked entries under a row anchor. When that menu closes, unchecked entries become
 * a removal or a narrowed filter through OnFilterUpdate or OnManageCategories, followed by a
 * refresh. Every menu is stored in the shared _lastMenu field, so a visible one is closed and
 * disposed before a new one is built. General materials come from a cache keyed on tree type and
 * the categories' newest timestamp.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Prinotix.Classes;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.ShellControls;
using Prinotix.Configuration;
using Prinotix.Classes.Extensions;
using Prinotix.DataBase;
using Prinotix.Drawing;
using VelroRen.Core.Helpers;
using Prinotix.Forms;

using Prinotix.Manager.Localization.Properties;
using Prinotix.Resources;
using VelroRen.Core.Types;
using Prinotix.Manager.Settings;

using Label = Prinotix.Forms.Label;
using DataRowExtensions = VelroRen.Core.Helpers.DataRowExtensions;

namespace Prinotix.Manager.ToolStripStatus
{
    using Prinotix.Manager.Localization.Properties;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    public partial class StatusData : UserControl
    {
        #region Selected Materials / Filtered Materials

        /// <summary>
        /// Builds the selection row from the material-library categories of the selected items,
        /// merged through AddUnique.
        /// </summary>
        private void UpdateMaterialsSelectionPanel()
        {
            if (IsAssetTab)
                return;

            // A missing list view, a missing selection and an empty selection all end up here as
            // null or zero length and are handled alike.
            ListItemBase[] items = _currentListView?.SelectedShellItems?.ToArray();
            if (items == null || items.Length == 0)
            {
                // The row gets null when nothing is selected. Selected items that carry no
                // material categories instead reach the end with an empty list.
                materialsSectionPanel.UpdateSelectionRow(null);
                return;
            }

            var cats = new List<CategoriesData>();
            foreach (ListItemBase item in items)
            {
                // Items without data or without categories add nothing.
                if (item.ItemData?.Categories == null)
                    continue;

                foreach (CategoriesData c in item.ItemData.Categories)
                {
                    // Only MaterialLibrary categories count. Categories of other directory types
                    // on the same item are ignored.
                    if (c.Type == DirectoryType.MaterialLibrary)
                        cats.AddUnique(c);
                }
            }

            materialsSectionPanel.UpdateSelectionRow(cats);
        }

        /// <summary>
        /// Forwards to the shared selection-menu routine with the materials panel.
        /// </summary>
        private void SelectionMatsLabel_Click(object sender, MouseEventArgs e)
        {
            SelectedCategoriesClick(materialsSectionPanel);
        }

        /// <summary>
        /// Pushes the configured material filters, plus whether any category filtering is active,
        /// into the filters row.
        /// </summary>
        private void UpdateMaterialsFiltersPanel()
        {
            if (IsAssetTab)
                return;

            List<AssetFilters.Category> selected = GetConfig().AssetFilters.SelectedMaterials.ToList();
            bool hasCategoryFilters = GetConfig().AssetFilters.IsFilterCategories();
            materialsSectionPanel.UpdateFiltersRow(selected, hasCategoryFilters);
        }

        /// <summary>
        /// Forwards to the shared filter-menu routine with the materials panel.
        /// </summary>
        private void FiltersMatsLabel_Click(object sender, MouseEventArgs e)
        {
            FilterCategoriesClick(materialsSectionPanel);
        }
        #endregion Selected Materials / Filtered Materials

        #region Color Labels

        /// <summary>
        /// Shows the color labels of the current selection, given as ARGB integers.
        /// </summary>
        private void UpdateColorLabelsSelectionPanel(List<int> colorLabelsSelected)
        {
            if (IsAssetTab)
                return;

            bool hasNoValidSelection = colorLabelsSelected == null || colorLabelsSelected.Count == 0;
            // hasActivePlugin is the exact opposite of hasZeroItemsSelected, so the test below
            // reduces to: hide when no item is selected or the color list is null or empty. For
            // example, 3 selected items with an empty list make the first term true and hide the
            // row.
            bool hasZeroItemsSelected = _currentListView.SelectedIndices.Count == 0;
            bool hasActivePlugin = _currentListView.SelectedIndices.Count > 0;

            if (hasNoValidSelection && hasActivePlugin || hasZeroItemsSelected)
            {
                colorLabelsSectionPanel.UpdateSelectionRow(null, false);
                return;
            }

            // Names are looked up in the current and general lists together, so a label found in
            // either list keeps its display text.
            List<VirtualCheckItem> availableColorLabels = colorLabelsSectionPanel.CurrentList.Items
                .Concat(colorLabelsSectionPanel.GeneralList.Items)
                .ToList();

            var labels = new List<(string Name, Color Color)>();
            if (colorLabelsSelected != null)
            {
                // Duplicates are shown once. A color matches a list item when their ARGB values
                // are equal. An unknown value such as one not in either list is shown as "?" with
                // its own color rebuilt from the integer.
                foreach (int colorInt in colorLabelsSelected.Distinct())
                {
                    VirtualCheckItem existingItem = availableColorLabels.FirstOrDefault(i => i.CheckboxColor.ToArgb() == colorInt);
                    if (existingItem != null)
                        labels.Add((existingItem.Text, existingItem.CheckboxColor));
                    else
                        labels.Add(("?", Color.FromArgb(colorInt)));
                }
            }

            colorLabelsSectionPanel.UpdateSelectionRow(labels, true);
        }

        /// <summary>
        /// Opens a menu that removes color labels from the selected items. Entries whose ARGB value
        /// is 0, such as Color.Empty, are dropped first; if none remain, no menu opens.
        /// </summary>
        private void SelectionColorLabelsLabel_Click(object sender, MouseEventArgs e)
        {
            var items = colorLabelsSectionPanel.SelectionRowColorItems.ToList();
            items.RemoveAll(c => c.Color.ToArgb() == 0);
            if (items.Count == 0)
                return;

            Label anchor = colorLabelsSectionPanel.SelectionDropdownAnchor;

            // Only one dropdown is kept at a time. A visible earlier menu is closed and disposed
            // before it is replaced.
            if (_lastMenu != null && _lastMenu.Visible)
            {
                _lastMenu.Close();
                _lastMenu.Dispose();
                _lastMenu = null;
            }

            _lastMenu = new DelayedContextMenuStrip();
            DelayedContextMenuStrip menu = _lastMenu;
            menu.ShowCheckMargin = false;
            menu.ShowImageMargin = true;
            // With AutoClose off, clicking an item does not close the menu, so several labels can
            // be unchecked before Closed fires.
            menu.AutoClose = false;

            foreach ((string Name, Color Color) item in items)
            {
                // The Tag carries the color back to the Closed handler. The icon is the default
                // label image recolored to that color.
                var menuItem = new ToolStripMenuItemEx(item.Name)
                {
                    Checked = true,
                    CheckOnClick = true,
                    Tag = item.Color,
                    Image = ImageUtils.ChangeColor(ImageResources.color_label_default, item.Color)
                };

                _toolTip?.SetToolTip(menuItem, Resources.StatusData_UncheckRemoveColorLabel);
                menu.Items.Add(menuItem);
            }

            // On close, only the unchecked colors are collected and sent as a Remove. If every
            // item is still checked, nothing is sent and nothing is refreshed.
            menu.Closed += (s, args) =>
            {
                List<Color> removedLabelColors = new List<Color>();
                foreach (var menuItem in menu.Items.OfType<ToolStripMenuItemEx>())
                {
                    if (!menuItem.Checked)
                        removedLabelColors.Add((Color)menuItem.Tag);
                }

                if (removedLabelColors.Count > 0)
                {
                    OnFilterUpdate(menu, removedLabelColors, ManageType.Remove);
                    UpdateColorLabels();
                }
            };

            ColorTheme.UpdateContextMenuColor(menu);

            // The menu opens below the anchor unless it would run past the working area's bottom
            // edge. For example, a point at y=1050 with a 200-pixel menu on a screen whose working
            // area ends at 1040 opens the menu upward from the anchor's top-left corner.
            Point screenPoint = anchor.PointToScreen(new Point(0, anchor.Height));

            Screen screen = Screen.FromPoint(screenPoint);
            if (screenPoint.Y + menu.Height > screen.WorkingArea.Bottom)
                menu.Show(anchor, new Point(0, 0), ToolStripDropDownDirection.AboveRight);
            else
                menu.Show(anchor, new Point(0, anchor.Height));
        }

        /// <summary>
        /// Opens a menu for the active color-label filters. Unlike the removal menu, on close it
        /// sends the colors that are still checked as the new filter set.
        /// </summary>
        private void FiltersColorLabelsLabel_Click(object sender, MouseEventArgs e)
        {
            List<(string Name, Color Color)> colorLabels = colorLabelsSectionPanel.FiltersRowColorItems;

            if (colorLabels.Count == 0)
                return;

            Label anchor = colorLabelsSectionPanel.FiltersDropdownAnchor;

            if (_lastMenu != null && _lastMenu.Visible)
            {
                _lastMenu.Close();
                _lastMenu.Dispose();
                _lastMenu = null;
            }

            _lastMenu = new DelayedContextMenuStrip();
            DelayedContextMenuStrip menu = _lastMenu;
            menu.ShowCheckMargin = false;
            menu.ShowImageMargin = true;
            menu.AutoClose = false;

            foreach ((string Name, Color Color) item in colorLabels)
            {
                // An empty color has no label image to tint, so it gets a blank 10x10 bitmap to
                // keep the image margin aligned.
                var menuItem = new ToolStripMenuItemEx(item.Name)
                {
                    Checked = true,
                    CheckOnClick = true,
                    Tag = item.Color,
                    Image = item.Color.IsEmpty
                                ? new Bitmap(10, 10)
                                : ImageUtils.ChangeColor(ImageResources.color_label_default, item.Color)
                };

                // The tooltip about disabling the filter is only added when _isSearchColorLabels
                // is not set.
                if (!_isSearchColorLabels)
                    _toolTip?.SetToolTip(menuItem, string.Format(Resources.StatusData_UncheckDisableFilterByFormat, item.Name));

                menu.Items.Add(menuItem);
            }

            // Checked colors become the new filter. If the user unchecks all of them, an empty
            // list is sent with ManageType.Filter.
            menu.Closed += (s, args) =>
            {
                bool hasRemoved = false;
                List<Color> colors = new List<Color>();

                foreach (var menuItem in menu.Items.OfType<ToolStripMenuItemEx>())
                {
                    if (menuItem.Checked)
                    {
                        colors.Add((Color)menuItem.Tag);
                    }
                    else
                    {
                        hasRemoved = true;
                    }
                }

                // The filter is only resent when at least one entry was unchecked. Closing the
                // menu with everything checked changes nothing.
                if (hasRemoved)
                {
                    OnFilterUpdate(menu, colors, ManageType.Filter);
                    UpdateColorLabels();
                }
            };

            ColorTheme.UpdateContextMenuColor(menu);

            Point screenPoint = anchor.PointToScreen(new Point(0, anchor.Height));

            Screen screen = Screen.FromPoint(screenPoint);
            if (screenPoint.Y + menu.Height > screen.WorkingArea.Bottom)
                menu.Show(anchor, new Point(0, 0), ToolStripDropDownDirection.AboveRight);
            else
                menu.Show(anchor, new Point(0, anchor.Height));
        }

        #endregion Color Labels

        #region General materials

/// <summary>
/// Fills the General list with material categories that are not already in the Current list.
/// </summary>
private void UpdateMaterialsGeneralPanel()
        {
            if (IsAssetTab)
                return;

            // Collect materials already present in the displayed result items so they are not duplicated in General
            HashSet<long> currentMatIds = new HashSet<long>(
                materialsSectionPanel.CurrentList.Items
                    .Where(i => i.Tag is CategoriesData[])
                    .SelectMany(i => ((CategoriesData[])i.Tag).Select(cd => cd.ID))
            );

            // Get up to 20 material categories from the current category tree
            var materials = GetAllLeafMaterialCategories(maximum: 20);

            // Remove any that are already shown as Current, so the General pool
            // contains only categories that are new relative to the current result items
            if (currentMatIds.Count > 0)
                materials = materials.Where(c => !currentMatIds.Contains(c.ID)).ToList();

            // Visibility is set before the early return, so an empty pool hides the General list
            // instead of leaving old entries visible.
            materialsSectionPanel.SetGeneralListVisible(materials.Count > 0);

            if (materials.Count == 0)
                return;

            AssetFilters config = GetConfig().AssetFilters;
            // The candidates become checkboxes in the General list, driven by the same
            // asset-filter settings as the other rows.
            PopulatePanelWithCheckBoxes(
                materialsSectionPanel.GeneralList,
                menuMaterialCategories,
                materials.ToArray(),
                config,
                StatusPanel.Materials,
                false);
        }
        /// <summary>
        /// Returns material categories for the current tree, leaving out those already on loaded
        /// items, sorted by name and capped at maximum. A maximum of 0 or less returns everything.
        /// The database is queried only when the cache's tree type or timestamp no longer matches.
        /// </summary>
        private List<CategoriesData> GetAllLeafMaterialCategories(int maximum)
        {
            ListViewBase currentItem = _currentListView;
            if (currentItem == null)
                return new List<CategoriesData>();

            // Without a plugin context or database, an empty list is returned and the cache is not
            // touched.
            PluginContext pct = PluginContext.Get(currentItem.Plugin);
            if (pct?.DataBase == null)
                return new List<CategoriesData>();

            // The newest category timestamp is part of the cache key, so changes in the database
            // invalidate the cached list.
            long maxTimestamp = GetCategoriesMaxTimestamp(pct.DataBase);

            if (_cachedLeafMaterialCategories.data == null ||
                _cachedLeafMaterialCategories.categoryType != _treeType ||
                _cachedLeafMaterialCategories.maxTimestamp != maxTimestamp)
            {
                var materials = new List<CategoriesData>();

                // The DataTable is disposed once the rows have been copied into CategoriesData
                // objects.
                using (DataTable dt = pct.DataBase.GetDbService()
                    .GetAllCategories(TreeDataBase.ConvertToDbCategory(_treeType), new[] { DirectoryType.MaterialLibrary }))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Each row is read in its own try block, so one row that cannot be
                            // read is skipped instead of aborting the whole list.
                            try
                            {
                                // Skip rows without a folder path
                                string folderPath = DataRowExtensions.Field<string>(row, Column.Path);
                                if (string.IsNullOrWhiteSpace(folderPath))
                                    continue;

                                // Skip the "Other" bucket
                                if (folderPath == "Other")
                                    continue;

                                // The directory type column is read as a long and narrowed to int
                                // before the enum cast.
                                DirectoryType dirType = (DirectoryType)(int)DataRowExtensions.Field<long>(row, Column.DirectoryType);
                                if (dirType != DirectoryType.MaterialLibrary)
                                    continue;

                                long catID = DataRowExtensions.Field<long>(row, Column.ID);
                                // The display name is the last path segment. For example, a path
                                // of Metals\Steel gives "Steel".
                                string catName = Path.GetFileName(folderPath);

                                // altName is read from the same Path column as folderPath, so it
                                // ends up as the full folder path.
                                string altName = DataRowExtensions.Field<string>(row, Column.Path);
                                if (string.IsNullOrWhiteSpace(altName))
                                    altName = folderPath;

                                materials.Add(new CategoriesData(catID, catName, dirType, null, altName, 0));
                            }
                            catch { }
                        }
                    }

                    // The cache holds what the query returned, an empty result included, under
                    // the current keys, so the same query is not repeated.
                    _cachedLeafMaterialCategories = (materials, _treeType, maxTimestamp);
                }
            }

            // A null or empty cache is normalised to an empty list under the current keys.
            if (_cachedLeafMaterialCategories.data == null || _cachedLeafMaterialCategories.data.Count == 0)
            {
                _cachedLeafMaterialCategories = (new List<CategoriesData>(), _treeType, maxTimestamp);
                return new List<CategoriesData>();
            }

            // Filter out materials already present in the result items and sort by name
            var result = _cachedLeafMaterialCategories.data.ToList();

            // The cached list is copied first, so filtering here never alters the cache. Items
            // whose data is not initialised yet contribute no materials.
            ListItemBase[] allItems = currentItem?.GetAllItems(false)?.ToArray();
            if (allItems != null && allItems.Length > 0)
            {
                var currentMaterials = new List<CategoriesData>();
                foreach (ListItemBase item in allItems)
                {
                    if (!item.ItemData.IsInit)
                        continue;

                    if (item.ItemData?.Categories != null)
                    {
                        currentMaterials.AddRange(
                            item.ItemData.Categories.Where(c => c.Type == DirectoryType.MaterialLibrary));
                    }
                }
                // Distinct and the Contains check below depend on CategoriesData's equality to
                // recognise the same category.
                currentMaterials = currentMaterials.Distinct().ToList();

                result = result.Where(cat => !currentMaterials.Contains(cat)).ToList();
            }

            // Sorting happens before the cap, so the first categories by name are kept. For
            // example, 30 candidates with a maximum of 20 keep the first 20 names.
            result = result.OrderBy(cat => cat.GetName()).ToList();

            if (maximum > 0)
                return result.Take(maximum).ToList();

            return result;
        }
        /// <summary>
        /// Refreshes the selection row, then the filters row, then (unless skipped) the General
        /// list, and finally the panel height. Only the height recalculation is marshalled to the
        /// UI thread when called from another thread.
        /// </summary>
        private void ShowHideMaterialsPanels(bool skipGeneral = false)
        {
            UpdateMaterialsSelectionPanel();
            UpdateMaterialsFiltersPanel();

            if (!skipGeneral)
                UpdateMaterialsGeneralPanel();

            if (InvokeRequired)
                BeginInvoke(new Action(RecalculateMaterialsPanelHeight));
            else
                RecalculateMaterialsPanelHeight();
        }

        /// <summary>
        /// Lets the section panel resize after its rows change.
        /// </summary>
        private void RecalculateMaterialsPanelHeight()
        {
            materialsSectionPanel.RecalculateHeight();
        }

        /// <summary>
        /// Opens a menu for removing categories from the current selection. It does nothing while
        /// the anchor is hidden or the row holds no categories. This menu leaves AutoClose at its
        /// default.
        /// </summary>
        private void SelectedCategoriesClick(CategorySectionPanel categoryPanel)
        {
            Label menuAnchor = categoryPanel.SelectionDropdownAnchor;

            if (!menuAnchor.Visible)
                return;

            List<CategoriesData> selectedCategories = categoryPanel.SelectionRowItems;
            if (selectedCategories.Count == 0)
                return;

            if (_lastMenu != null && _lastMenu.Visible)
            {
                _lastMenu.Close();
                _lastMenu.Dispose();
                _lastMenu = null;
            }

            _lastMenu = new DelayedContextMenuStrip();
            DelayedContextMenuStrip menu = _lastMenu;
            menu.ShowCheckMargin = true;
            menu.ShowImageMargin = false;

            foreach (CategoriesData category in selectedCategories)
            {
                // The Tag keeps the CategoriesData so the Closed handler can convert it with the
                // explicit cast to AssetFilters.Category.
                var menuItem = new ToolStripMenuItem(CategoriesDataLocalization.GetName(category))
                {
                    Checked = true,
                    CheckOnClick = true,
                    Tag = category
                };

                _toolTip.SetToolTip(menuItem, string.Format(Resources.StatusData_UncheckRemoveCategoryFromSelectionFormat, menuItem.Text));
                menu.Items.Add(menuItem);
            }

            // Unchecked categories are sent as a Remove, and the whole display is then refreshed
            // through UpdateData.
            menu.Closed += (s, args) =>
            {
                bool hasRemoved = false;
                List<AssetFilters.Category> removed = new List<AssetFilters.Category>();
                foreach (var menuItem in menu.Items.OfType<ToolStripMenuItem>())
                {
                    if (!menuItem.Checked)
                    {
                        CategoriesData catData = (CategoriesData)menuItem.Tag;
                        removed.Add((AssetFilters.Category)catData);
                        hasRemoved = true;
                    }
                }

                if (hasRemoved)
                {
                    OnManageCategories(menu, removed.ToArray(), ManageType.Remove);
                    UpdateData();
                }
            };

            ColorTheme.UpdateContextMenuColor(menu);

            Point screenPoint = menuAnchor.PointToScreen(new Point(0, menuAnchor.Height));

            Screen screen = Screen.FromPoint(screenPoint);
            if (screenPoint.Y + menu.Height > screen.WorkingArea.Bottom)
                menu.Show(menuAnchor, new Point(0, 0), ToolStripDropDownDirection.AboveRight);
            else
                menu.Show(menuAnchor, new Point(0, menuAnchor.Height));
        }

        /// <summary>
        /// Opens a menu of active category filters. On close, the entries still checked become the
        /// new filter set.
        /// </summary>
        private void FilterCategoriesClick(CategorySectionPanel categoryPanel)
        {
            List<AssetFilters.Category> selectedFilters = categoryPanel.FiltersRowItems;
            if (selectedFilters.Count == 0)
                return;

            Label menuAnchor = categoryPanel.FiltersDropdownAnchor;

            if (_lastMenu != null && _lastMenu.Visible)
            {
                _lastMenu.Close();
                _lastMenu.Dispose();
                _lastMenu = null;
            }

            _lastMenu = new DelayedContextMenuStrip();
            DelayedContextMenuStrip menu = _lastMenu;
            menu.ShowCheckMargin = true;
            menu.ShowImageMargin = false;
            menu.AutoClose = false;

            foreach (AssetFilters.Category filter in selectedFilters)
            {
                // The Tag is a CategoriesData rebuilt from the filter with empty path fields. The
                // Closed handler turns it back into a filter with FromCategoriesData.
                var menuItem = new ToolStripMenuItem(CategoriesDataLocalization.GetName(filter))
                {
                    Checked = true,
                    CheckOnClick = true,
                    Tag = new CategoriesData(filter.ID, filter.Name, filter.Type, string.Empty, string.Empty, 0)
                };

                _toolTip.SetToolTip(menuItem, string.Format(Resources.StatusData_UncheckDisableFilterByFormat, menuItem.Text));
                menu.Items.Add(menuItem);
            }

            // As with color filters, the remaining checked entries are sent, not the unchecked
            // ones. Unchecking all of them sends an empty array.
            menu.Closed += (s, args) =>
            {
                bool hasRemoved = false;
                List<AssetFilters.Category> remainingFilters = new List<AssetFilters.Category>();

                foreach (var menuItem in menu.Items.OfType<ToolStripMenuItem>())
                {
                    if (menuItem.Checked)
                    {
                        CategoriesData catData = (CategoriesData)menuItem.Tag;
                        remainingFilters.Add(AssetFilters.Category.FromCategoriesData(catData));
                    }
                    else
                    {
                        hasRemoved = true;
                    }
                }

                if (hasRemoved)
                {
                    // After the filter changes, both filter rows are redrawn before the data is
                    // recomputed, so the rows and the status data match.
                    OnManageCategories(menu, remainingFilters.ToArray(), ManageType.Filter);
                    UpdateCategoriesFiltersPanel();
                    UpdateMaterialsFiltersPanel();
                    // The data is recomputed over all items in the list, not only the selected
                    // ones, and covers every status panel.
                    ListItemBase[] items = _currentListView.GetAllItems(false).ToArray();
                    UpdateData(items, StatusPanel.All, true);
                }
            };

            ColorTheme.UpdateContextMenuColor(menu);

            Point screenPoint = menuAnchor.PointToScreen(new Point(0, menuAnchor.Height));
            Screen screen = Screen.FromPoint(screenPoint);
            if (screenPoint.Y + menu.Height > screen.WorkingArea.Bottom)
                menu.Show(menuAnchor, new Point(0, 0), ToolStripDropDownDirection.AboveRight);
            else
                menu.Show(menuAnchor, new Point(0, menuAnchor.Height));
        }

        #endregion General materials
    }
}
