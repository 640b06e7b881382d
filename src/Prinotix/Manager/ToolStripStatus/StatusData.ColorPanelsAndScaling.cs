/*
 * Builds the checkbox lists of file colors and color labels shown in this status control's side
 * panels, and sizes its child panels for the screen's DPI. Color lists come from quantized
 * per-file color data, merged with the active search colors, and become VirtualCheckItem lists
 * whose checked state follows _activeColors and the asset filter settings. Color labels are read
 * from the plugin database's custom colors table and kept in two cache fields until
 * InvalidateColorLabelCache clears them. Stored defaults stand in when the table yields nothing.
 * Checking an item writes to the filter configuration, and SwitchPanel changes the layout between
 * the asset tab and the file view.
 */
#region

using Prinotix.ImageStorage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Drawing;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Proxy;
using Prinotix.Resources;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using VelroRen.Core.Helpers;

#endregion

namespace Prinotix.Manager.ToolStripStatus {
    public partial class StatusData : UserControl
    {
        #region Colors Logic

        /// <summary>
        /// Reduces colorsData to at most maxColors representative colors through
        /// QuantizeAndSortColors. When quantizedColors is false, the caller's own list is used as
        /// the result and is rewritten in place if active colors are merged. Because of that merge,
        /// the returned list can hold more than maxColors entries.
        /// </summary>
        private List<FileColorInfo> GetColorsCentroids(List<FileColorInfo> colorsData, int maxColors, SortColors sort, bool isSelected, bool quantizedColors = true)
        {
            if (colorsData == null || colorsData.Count == 0)
                return [];

            List<FileColorInfo> centroids;
            if (quantizedColors)
                centroids = QuantizeAndSortColors(colorsData, maxColors, sort);
            else
                centroids = colorsData;

            // The merge runs only when there are active colors, color search or color filtering is
            // on, and the caller is not building the selection list. Selection lists therefore
            // show only the selection's own colors.
            if (_activeColors.Count > 0 && (_isSearchColors || GetConfig().AssetFilters.EnableFilterColors) && !isSelected)
            {
                // Active colors with no similar centroid go first, then all centroids; the second
                // pass keeps the first of any similar pair. For example, active [A, C] and
                // centroids [B, A2] with A similar to A2 give [C, B, A2].
                var activeList = new List<FileColorInfo>();

                foreach (var colorInfo in _activeColors)
                    if (!centroids.Any(c => IsEqualsColors(c, colorInfo)))
                        activeList.Add(colorInfo);

                activeList.AddRange(centroids);
                centroids.Clear();

                foreach (var colorInfo in activeList)
                    if (!centroids.Any(c => IsEqualsColors(c, colorInfo)))
                        centroids.Add(colorInfo);
            }

            return centroids;
        }

        private void PopulatePanelWithColors(VirtualCheckBoxPanel panel, List<FileColorInfo> centroids)
        {
            // Null or empty input clears the panel instead of leaving stale items.
            if (centroids == null || centroids.Count == 0)
            {
                panel.SetItems(null);
                return;
            }

            var checkItems = new List<VirtualCheckItem>();

            foreach (var colorInfo in centroids)
            {
                var color = colorInfo.ToRgb();
                var itm = new VirtualCheckItem(string.Empty, colorInfo)
                {
                    CheckboxColor = color,
                    Checked = _activeColors.Any(c => IsEqualsColors(colorInfo, c)) || GetConfig().AssetFilters.IsColorChecked(colorInfo)
                };
                checkItems.Add(itm);
            }

            panel.SetItems(checkItems);
            // Removing the handler before adding it keeps exactly one subscription, however often
            // the panel is repopulated.
            panel.CheckedChanged -= Color_CheckedChanged;
            panel.CheckedChanged += Color_CheckedChanged;

            panel.ItemContextMenu = menuColors;
        }

        /// <summary>
        /// Shows up to ten colors of the selected files, sorted by percentage. Passing isSelected
        /// as true keeps active search colors out of this list.
        /// </summary>
        private void UpdateColorsSelectionPanel(List<FileColorInfo> selectedColorsData)
        {
            if (selectedColorsData == null || selectedColorsData.Count == 0)
            {
                colorsSectionPanel.UpdateSelectionList(null, false);
                return;
            }

            const int selectedColorsMaxCentroids = 10;
            var centroids = GetColorsCentroids(selectedColorsData, selectedColorsMaxCentroids, SortColors.Percentage, true);

            var checkItems = new List<VirtualCheckItem>();

            foreach (var colorInfo in centroids)
            {
                var color = colorInfo.ToRgb();
                var itm = new VirtualCheckItem(string.Empty, colorInfo)
                {
                    CheckboxColor = color,
                    Checked = _activeColors.Any(c => IsEqualsColors(colorInfo, c)) || GetConfig().AssetFilters.IsColorChecked(colorInfo)
                };
                checkItems.Add(itm);
            }

            colorsSectionPanel.SelectionList.CheckedChanged -= Color_CheckedChanged;
            colorsSectionPanel.SelectionList.CheckedChanged += Color_CheckedChanged;
            colorsSectionPanel.SelectionList.ItemContextMenu = menuColors;

            colorsSectionPanel.UpdateSelectionList(checkItems, true);
        }

        /// <summary>
        /// Lists the user's custom search colors from the configuration unquantized, and hides the
        /// general list when there are none.
        /// </summary>
        private void UpdateColorsGeneralPanel()
        {
            var allowedColors = GetConfig().AssetFilters.CustomSearchColors;
            if (allowedColors == null || allowedColors.Count == 0)
            {
                colorsSectionPanel.SetGeneralListVisible(false);
                return;
            }
            colorsSectionPanel.SetGeneralListVisible(true);

            var panel = colorsSectionPanel.GeneralList;
            var checkItems = new List<VirtualCheckItem>();

            foreach (var colorInfo in allowedColors)
            {
                var color = colorInfo.ToRgb();
                var itm = new VirtualCheckItem(string.Empty, colorInfo)
                {
                    CheckboxColor = color,
                    Tag = colorInfo,
                    Checked = _activeColors.Any(c => IsEqualsColors(colorInfo, c)) || GetConfig().AssetFilters.IsColorChecked(colorInfo)
                };
                checkItems.Add(itm);
            }

            panel.SetItems(checkItems);
            panel.CheckedChanged -= Color_CheckedChanged;
            panel.CheckedChanged += Color_CheckedChanged;

            panel.ItemContextMenu = menuColors;
        }

        /// <summary>
        /// Two colors count as equal when ColorSearcher finds them close at threshold 950 with
        /// lightness ignored. All the merging and check-state tests above use this match rather
        /// than exact RGB equality.
        /// </summary>
        bool IsEqualsColors(FileColorInfo c1, FileColorInfo c2)
        {
            var similarityThreshold = 950;
            return ColorSearcher.HasClosestColors([c1], [c2], ColorSearcher.Lightness.Ignore, ColorSearcher.SearchType.AND, similarityThreshold);
        }

        /// <summary>
        /// colors may hold one entry per file, so repeats are expected and feed the most-used sort.
        /// Names come from the cached database labels whose values appear in colors; if none match,
        /// the built-in defaults are tried instead. Value 0 never gets a named entry and is
        /// appended as a separate last item.
        /// </summary>
        private void PopulatePanelWithColorLabels(VirtualCheckBoxPanel panel, List<int> colors, List<int> selectedColors)
        {
            if (colors == null)
                colors = [];

            var labelsData = new List<(string Name, int Value)>();
            var distinctColors = colors.Distinct().ToList();
            // Zero is removed here so it never matches a named label; it is handled after sorting.
            distinctColors.RemoveAll(col => col == 0);

            if (distinctColors.Count > 0)
            {
                var colorsSet = distinctColors.ToHashSet();
                labelsData = GetCachedColorLabelData()
                    .Where(label => colorsSet.Contains(label.Value))
                    .ToList();

                if (labelsData.Count == 0)
                {
                    foreach (var label in ColorLabelDefaults.Labels)
                    {
                        var argb = label.color.ToArgb();
                        if (colorsSet.Contains(argb))
                            labelsData.Add((label.name, argb));
                    }
                }
            }

            // Sorting gets the original list, duplicates included, so counts reflect how many
            // entries carry each color.
            SortColorLabels(colors, selectedColors, labelsData);

            var selectedSet = selectedColors != null ? new HashSet<int>(selectedColors) : [];
            var checkItems = new List<VirtualCheckItem>();

            foreach (var cLabel in labelsData)
            {
                var itm = new VirtualCheckItem(cLabel.Name, cLabel.Value);
                itm.CheckboxColor = Color.FromArgb(cLabel.Value);
                // During a color label search the checked state follows the active search labels;
                // otherwise it follows the stored filter.
                itm.Checked = _isSearchColorLabels ? _activeSearchColorLabels.Any(c => c.Color.ToArgb() == cLabel.Value) : GetConfig().AssetFilters.IsColorLabelChecked(cLabel.Value);
                // Labels present in the current selection are drawn with white text; Color.Empty
                // leaves the panel's default color.
                itm.ForeColor = selectedSet.Contains(cLabel.Value) ? Color.White : Color.Empty;
                checkItems.Add(itm);
            }

            // The zero entry is added after sorting, so it always stays at the end. Its checked
            // state always comes from the filter configuration, even during a search.
            if (colors.Contains(0))
                checkItems.Add(new VirtualCheckItem(Prinotix.Manager.Localization.Properties.Resources.Enum_NodePlaceMode_Default, 0)
                {
                    CheckboxColor = Color.FromArgb(0),
                    Checked = GetConfig().AssetFilters.IsColorLabelChecked(0)
                });

            panel.EmptyText = checkItems.Count > 0 ? string.Empty : Prinotix.Manager.Localization.Properties.Resources.Common_EmptyBracket;
            panel.SetItems(checkItems);
            panel.CheckedChanged -= ColorLabel_CheckedChanged;
            panel.CheckedChanged += ColorLabel_CheckedChanged;

            panel.ItemContextMenu = menuColorLabels;
        }

        /// <summary>
        /// Clears both caches so that the next GetCachedColorLabelData call reloads from the
        /// database.
        /// </summary>
        private void InvalidateColorLabelCache()
        {
            _cachedGeneralColorLabels = null;
            _cachedColorLabelData = null;
        }

        /// <summary>
        /// Loads each distinct color and name pair of type 1 from the custom colors table, ordered
        /// by the lowest ID in each group, so labels appear in creation order. Rows with an empty
        /// name or a color of 0 are skipped. With no list view, no database or no usable rows, the
        /// defaults are cached instead and stay until invalidated. Both cache fields are filled
        /// together.
        /// </summary>
        private List<(string Name, int Value)> GetCachedColorLabelData()
        {
            if (_cachedColorLabelData != null)
                return _cachedColorLabelData;

            var result = new List<(string Name, int Value)>();
            var context = _currentListView != null ? PluginContext.Get(_currentListView.Plugin) : null;
            if (context?.DataBase != null)
            {
                var cmd = $"SELECT {Column.Color},{Column.Name} " +
                    $"FROM {VelroRen.Core.Types.Tables.customColors} " +
                    $"WHERE {Column.Type}={1} " +
                    $"GROUP BY {Column.Color},{Column.Name} ORDER BY MIN({Column.ID})";

                Prinotix.Proxy.Logging.Instance.Debug($"[ColorLabels] {Prinotix.Proxy.Logging.GetCurrentMethod()} Loading cache: " + cmd);
                using (var tables = context.DataBase.GetDbService().DbConnector.GetTable(cmd))
                {
                    if (tables != null)
                    {
                        foreach (DataRow row in tables.Rows)
                        {
                            var name = row.Field<string>(Column.Name);
                            // The stored long is cast to int so it compares directly with
                            // Color.ToArgb values.
                            var value = (int) row.FieldConvert<long>(Column.Color).Value;
                            if (!string.IsNullOrEmpty(name) && value != 0  /*black*/)
                                result.Add((name, value));
                        }
                    }
                }
            }

            if (result.Count == 0)
                foreach (var label in ColorLabelDefaults.Labels)
                    result.Add((label.name, label.color.ToArgb()));

            _cachedColorLabelData = result;
            _cachedGeneralColorLabels = result.Select(label => label.Value).ToList();
            return _cachedColorLabelData;
        }

        /// <summary>
        /// Reorders labelsData in place according to the configured sort type; any other type keeps
        /// the load order. List.Sort is not stable, so labels that compare equal may swap places.
        /// </summary>
        private void SortColorLabels(List<int> colors, List<int> selectedColors, List<(string Name, int Value)> labelsData)
        {
            var colorCount = colors
                .GroupBy(c => c)
                .ToDictionary(g => g.Key, g => g.Count());

            switch (GetConfig().Explorer.SortColorLabels)
            {
                case SortCategoriesType.Alphabetical:
                    labelsData.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
                    break;
                // Labels used by more entries come first. For colors [red, red, blue], red counts
                // 2 and blue 1, so red sorts ahead.
                case SortCategoriesType.MostUsed:
                    labelsData.Sort((a, b) =>
                    {
                        var ca = colorCount.TryGetValue(a.Value, out var va) ? va : 0;
                        var cb = colorCount.TryGetValue(b.Value, out var vb) ? vb : 0;
                        return cb.CompareTo(ca);
                    });
                    break;
                // Labels in the selection come first, and among equals the checked ones lead.
                case SortCategoriesType.Selection:
                    labelsData.Sort((a, b) =>
                    {
                        var aSel = selectedColors.Contains(a.Value);
                        var bSel = selectedColors.Contains(b.Value);
                        if (aSel != bSel) return aSel ? -1 : 1;

                        var aComp = GetConfig().AssetFilters.IsColorLabelChecked(a.Value);
                        var bComp = GetConfig().AssetFilters.IsColorLabelChecked(b.Value);
                        if (aComp != bComp) return aComp ? -1 : 1;

                        return 0;
                    });
                    break;
                // Same two keys as Selection, with checked taking priority over selected.
                case SortCategoriesType.Checked:
                    labelsData.Sort((a, b) =>
                    {
                        var aComp = GetConfig().AssetFilters.IsColorLabelChecked(a.Value);
                        var bComp = GetConfig().AssetFilters.IsColorLabelChecked(b.Value);
                        if (aComp != bComp) return aComp ? -1 : 1;

                        var aSel = selectedColors.Contains(a.Value);
                        var bSel = selectedColors.Contains(b.Value);
                        if (aSel != bSel) return aSel ? -1 : 1;

                        return 0;
                    });
                    break;
            }
        }

        /// <summary>
        /// Fills the general list with database labels that are not already in the current list,
        /// plus the zero entry when the current list lacks it. Nothing is done on the asset tab or
        /// while the control is being disposed.
        /// </summary>
        private void UpdateColorLabelsGeneralPanel(List<int> selectedColors)
        {
            if (IsAssetTab || IsDisposed || Disposing)
                return;

            var context = PluginContext.Get(_currentListView.Plugin);
            if (context?.DataBase == null)
            {
                colorLabelsSectionPanel.SetGeneralListVisible(false);
                return;
            }

            List<int> colors = new List<int>();
            var currentColors = colorLabelsSectionPanel.CurrentList.Items.Select(i => i.CheckboxColor.ToArgb()).ToHashSet();
            if (_cachedGeneralColorLabels != null)
            {
                colors = _cachedGeneralColorLabels.Where(col => !currentColors.Contains(col)).ToList();
            }
            else
                colors = GetCachedColorLabelData().Select(label => label.Value).Where(col => !currentColors.Contains(col)).ToList();

            // The zero entry is offered here unless the current list already shows it.
            if (!currentColors.Contains(0))
                colors.Add(0);

            colorLabelsSectionPanel.SetGeneralListVisible(colors.Count > 0);
            var panel = colorLabelsSectionPanel.GeneralList;
            if (colors.Count < 1)
            {
                panel.SetItems([]);
                return;
            }

            var generalListColors = colorLabelsSectionPanel.GeneralList.Items.Select(i => i.CheckboxColor.ToArgb()).ToHashSet();
            // When the general list already holds the same colors, only the highlighting is
            // refreshed, which avoids rebuilding and re-sorting the items.
            if (generalListColors.Count == colors.Count && generalListColors.ToHashSet().SetEquals(colors))
            {
                UpdateGeneralListSelectedColors(panel, selectedColors);
                return;
            }

            PopulatePanelWithColorLabels(panel, colors, selectedColors);
        }

        /// <summary>
        /// Highlights the items whose color is in selectedColors in white and resets the others to
        /// the panel's fore color. Color.FromArgb(0) is not Color.Empty, so the zero entry can be
        /// highlighted too.
        /// </summary>
        private void UpdateGeneralListSelectedColors(VirtualCheckBoxPanel panel, List<int> selectedColors)
        {
            var selectedSet = selectedColors != null ? new HashSet<int>(selectedColors) : [];

            panel.HighlightItems(item => !item.CheckboxColor.IsEmpty && selectedSet.Contains(item.CheckboxColor.ToArgb()),
                                   Color.White, panel.ForeColor);
        }

        private void ColorLabel_CheckedChanged(object sender, VirtualCheckItem item)
        {
            // Check changes made while _checkboxUpdating is set are ignored, so programmatic
            // updates do not write back to the configuration.
            if (_checkboxUpdating) return;

            // The filter configuration is always updated, but a filter update is raised only while
            // color label filtering is enabled; the indicator dot is refreshed in both cases.
            GetConfig().AssetFilters.Update(FilterSettings.AssetFilter.ColorLabel, item.CheckboxColor.ToArgb(), item.Checked);

            if (GetConfig().AssetFilters.EnableFilterColorLabels)
            {
                var colorLabels = GetConfig().AssetFilters.ColorLabels.Select(Color.FromArgb).ToList();
                OnFilterUpdate(menuColorLabels, colorLabels, ManageType.Filter);
            }
            UpdateColorLabelsFilterDot();
        }

        /// <summary>
        /// Refreshes the placeholder content of one side panel. StatusPanel values are combined as
        /// flags, so the Categories and Materials pair is listed explicitly and, like each of them
        /// alone, does nothing.
        /// </summary>
        private void UpdatePlaceHolders(StatusPanel panel)
        {
            switch (panel)
            {
                case StatusPanel.ColorLabels:
                    colorLabelsSectionPanel.RecalculateHeight();
                    UpdateColorLabels();
                    break;

                case StatusPanel.Colors:
                    // The selection list is cleared before the general list is rebuilt and the
                    // height recalculated.
                    colorsSectionPanel.UpdateSelectionList(null, false);
                    UpdateColorsGeneralPanel();
                    colorsSectionPanel.RecalculateHeight();
                    UpdateColorsFilterDot();
                    break;

                case StatusPanel.Categories:
                case StatusPanel.Materials:
                case StatusPanel.Categories | StatusPanel.Materials:
                    break;
            }
        }

        /// <summary>
        /// Layout and drawing are suspended for the whole change and resumed from the innermost
        /// panel outward. Entering the asset tab applies a border, left docking and fitWidth only
        /// when no border is present yet and fitWidth is positive. Leaving reverses this only when
        /// a border is present, so the height changes pair up.
        /// </summary>
        private void SwitchPanel(bool assetTab, int fitWidth)
        {
            SuspendLayout();
            LayoutPanelParent.SuspendLayout();
            panelTop.SuspendLayout();
            panelDescriptionTextBox.SuspendLayout();
            categoriesSectionPanel.SuspendLayout();
            materialsSectionPanel.SuspendLayout();
            colorLabelsSectionPanel.SuspendLayout();

            this.SuspendDrawing();

            var personalSpace = 6;
            bool hasBorder = LayoutPanelParent.BorderStyle == BorderStyle.FixedSingle;
            if (assetTab)
            {
                if (!hasBorder && fitWidth > 0)
                {
                    LayoutPanelParent.BorderStyle = BorderStyle.FixedSingle;
                    LayoutPanelParent.Dock = DockStyle.Left;
                    LayoutPanelParent.Width = fitWidth;
                    panelTop.Padding = new Padding(4, 8, 0, 6);
                    LayoutPanelParent.Padding = new Padding(0, personalSpace, 0, 4);
                    // Adds 9 pixels of height (6 times 1.5), which the else branch removes again.
                    this.Height += (int)(personalSpace * 1.5f);
                    materialsSectionPanel.Padding = new Padding(0, 0, 10, 4);
                    ResetFileInfoData(typeof(Prinotix.Manager.Assets.AssetListItem));
                }
            }
            else
            {
                if (hasBorder)
                {
                    LayoutPanelParent.BorderStyle = BorderStyle.None;
                    LayoutPanelParent.Dock = DockStyle.Fill;
                    panelTop.Padding = new Padding(0, 8, 0, 6);
                    materialsSectionPanel.Padding = new Padding(0, 0, 0, 4);
                    LayoutPanelParent.Padding = new Padding(0, 0, 0, 4);
                    this.Height -= (int)(personalSpace * 1.5f);
                }
            }
            // The asset tab hides the description and categories sections.
            panelDescriptionTextBox.Visible = !assetTab;
            categoriesSectionPanel.Visible = !assetTab;

            this.ResumeDrawing();
            this.InvalidateDelay(true, FILTER_TEXT_DEBOUNCE_MS);

            materialsSectionPanel.ResumeLayout(true);
            categoriesSectionPanel.ResumeLayout(true);
            colorLabelsSectionPanel.ResumeLayout(true);
            panelDescriptionTextBox.ResumeLayout(true);
            panelTop.ResumeLayout(true);
            LayoutPanelParent.ResumeLayout(true);
            this.ResumeLayout(true);
        }

        #endregion

        #region Scaling

        /// <summary>
        /// Sets each panel's width from the matching entry of col, scaled by the DPI factor. For
        /// example, a factor of 1.5 makes panelFileInfo 240 wide. The two arrays must stay the same
        /// length and in the same order.
        /// </summary>
        private void ScaleControls()
        {
            var sf = ImageUtils.GetDpiScaleFactor();
            var col = new int[] { 160, 145, 210, 155, 100, 110 };

            Control[] controls = { panelFileInfo, panelAssetInfo, categoriesSectionPanel, materialsSectionPanel, colorLabelsSectionPanel, colorsSectionPanel };

            for (int i = 0; i < controls.Length; i++)
            {
                var c = controls[i];
                c.Width = (int) (col[i] * sf);
            }

            // The checkbox size and maximum height are scaled from their current values, so each
            // further call scales them again.
            _colorCheckboxSize = (int) (_colorCheckboxSize * sf);
            PanelMaximumHeight = (int) (Height * sf);
        }

        #endregion
    }
}
