/*
 * Fills the status panel's asset details and its category panels. The material and texture methods
 * build ordered label-to-value tables, using localized property descriptions as labels, and write
 * keys and values into two side-by-side labels. UpdateCategories sorts, filters and extends the
 * category and material checkbox lists from the filter settings. ShowHideCategoriesPanels
 * refreshes the selection, filters and general rows, then recalculates the panel height. The
 * general row draws on GetAllLeafCategories, which caches leaf categories per tree type and
 * database timestamp in _cachedLeafCategories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Manager.AssetData;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using VelroRen.Core.Helpers;
using DbColumn = VelroRen.Core.Types.Column;
using DbDirectoryType = VelroRen.Core.Types.DirectoryType;

namespace Prinotix.Manager.ToolStripStatus
{
    public partial class StatusData : UserControl
    {
        private void UpdateMaterialData(AssetData.AssetData assetData, bool allowMatRelink = false)
        {
            // Keys are localized property descriptions, and their insertion order sets the display
            // order; Add throws if two properties share a description.
            Dictionary<string, string> displayFileInfo = new Dictionary<string, string>();

            string keyTmp;
            string valueTmp;

            MaterialDataFile fileData = (MaterialDataFile)assetData;
            Type fileType = assetData.GetType();

            keyTmp = GetCustomAttribute(fileType, nameof(MaterialDataFile.Name));
            valueTmp = fileData.Name;
            displayFileInfo.Add(keyTmp, valueTmp);

            keyTmp = GetCustomAttribute(fileType, nameof(MaterialDataFile.Type));
            valueTmp = fileData.Type;
            displayFileInfo.Add(keyTmp, valueTmp);

            keyTmp = GetCustomAttribute(fileType, nameof(MaterialDataFile.Modifiers));
            valueTmp = string.Join(", ", fileData.Modifiers);
            displayFileInfo.Add(keyTmp, valueTmp);

            keyTmp = GetCustomAttribute(fileType, nameof(MaterialDataFile.Renderers));
            // An empty renderer array gives an empty value, which FillEmptyData handles later;
            // several renderers each take their own line in the value label.
            valueTmp = fileData.Renderers.Length == 0 ? string.Empty : string.Join(Environment.NewLine, fileData.Renderers);
            displayFileInfo.Add(keyTmp, valueTmp);

            (int, int) bitmaps = (0, 0);
            // Link counts come from the file itself when it can be relinked; the shared default
            // material only gets them from the material library when allowMatRelink is set.
            // Otherwise bitmaps stays (0, 0) and no links row is shown.
            if (fileData != defaultMaterialData)
            {
                if (fileData.IsCanRelink)
                    bitmaps = fileData.Bitmaps;
            }
            else
            {
                if (allowMatRelink)
                    bitmaps = GetMaterialLibraryBitmaps();
            }


            // Only a positive first count adds the links row and makes the value label clickable.
            if (bitmaps.Item1 > 0)
            {
                keyTmp = Localization.Properties.Resources.StatusData_LinksColon;
                valueTmp = UpdateExternalLinks(bitmaps);
                displayFileInfo.Add(keyTmp, valueTmp);

                // Add underline
                labelFileInfo.Underline = true;
                // The underline starts at the first character of the value label and spans as many
                // characters as the links text.
                labelFileInfo.UnderlineStartIndex = 0;
                labelFileInfo.UnderlineLength = valueTmp.Length;
                // Removing the handler before adding it keeps exactly one subscription, however
                // often this method runs.
                labelFileInfo.Click -= LabelFileInfo_Click;
                labelFileInfo.Click += LabelFileInfo_Click;
            }
            else
            {
                labelFileInfo.Underline = false;
                // Removing a handler that was never attached does nothing, so this is valid on the
                // first call too.
                labelFileInfo.Click -= LabelFileInfo_Click;
            }

            // Material details use the file-info labels only, so the texture panel is hidden.
            panelAssetInfo.Hide();

            // For the default material with links, blank values become a dotted placeholder before
            // FillEmptyData runs.
            if (fileData == defaultMaterialData && bitmaps.Item1 > 0)
            {
                // Keys are copied with ToList because assigning through the indexer while
                // enumerating the live key collection would throw.
                foreach (string s in displayFileInfo.Keys.ToList())
                {
                    if (string.IsNullOrWhiteSpace(displayFileInfo[s]))
                        displayFileInfo[s] = "      ...";
                }
            }

            FillEmptyData(displayFileInfo);

            // Keys and values enumerate in matching order, so each name lines up with its value on
            // the same line.
            labelFileInfoNames.Text = string.Join(Environment.NewLine, displayFileInfo.Keys);
            labelFileInfo.Text = string.Join(Environment.NewLine, displayFileInfo.Values);
        }

        /// <summary>
        /// Texture details go to the asset-info label pair, not the file-info labels used for
        /// materials.
        /// </summary>
        private void UpdateTextureData(AssetData.AssetData assetData)
        {
            Dictionary<string, string> displayFileInfo = new Dictionary<string, string>();

            TextureDataFile fileData = (TextureDataFile)assetData;
            Type fileType = assetData.GetType();

            string keyTmp = GetCustomAttribute(fileType, nameof(TextureDataFile.Width));
            string valueTmp = fileData.Width;
            // The unit is only appended to non-blank values, so a missing width stays blank and is
            // not shown as " px".
            if (!string.IsNullOrWhiteSpace(valueTmp))
                valueTmp += " px";

            displayFileInfo.Add(keyTmp, valueTmp);

            keyTmp = GetCustomAttribute(fileType, nameof(TextureDataFile.Height));
            valueTmp = fileData.Height;
            if (!string.IsNullOrWhiteSpace(valueTmp))
                valueTmp += " px";

            displayFileInfo.Add(keyTmp, valueTmp);

            keyTmp = GetCustomAttribute(fileType, nameof(TextureDataFile.Bits));
            valueTmp = fileData.Bits;
            displayFileInfo.Add(keyTmp, valueTmp);

            keyTmp = GetCustomAttribute(fileType, nameof(TextureDataFile.ColorMode));
            valueTmp = fileData.ColorMode;
            displayFileInfo.Add(keyTmp, valueTmp);

            keyTmp = GetCustomAttribute(fileType, nameof(TextureDataFile.HasAlfa));
            // A nullable flag maps to three states: null gives an empty value, true gives "Yes",
            // false gives "No".
            valueTmp = fileData.HasAlfa == null ? string.Empty : fileData.HasAlfa.Value ? "Yes" : "No";
            displayFileInfo.Add(keyTmp, valueTmp);

            FillEmptyData(displayFileInfo);

            labelAssetInfoNames.Text = string.Join(Environment.NewLine, displayFileInfo.Keys);
            labelAssetInfo.Text = string.Join(Environment.NewLine, displayFileInfo.Values);
        }

        /// <summary>
        /// An unset date (default DateTime, i.e. DateTime.MinValue) gives an empty value instead of
        /// a misleading year-one date.
        /// </summary>
        private (string, string) GetDateModified(AssetDataFile maxData)
        {
            string key = GetCustomAttribute(typeof(MaxDataFile), nameof(AssetDataFile.Modified));
            DateTime dateTmp = maxData.Modified;
            if (dateTmp == default(DateTime))
                return (key, string.Empty);

            // Both parts use the current culture's short patterns, joined by one space.
            return (key, dateTmp.ToShortDateString() + " " + dateTmp.ToShortTimeString());
        }

        private (string , string) GetDateCreated(AssetDataFile maxData)
        {
            // The label comes from the MaxDataFile description of the Created property, the same
            // pattern as GetDateModified.
            string key = GetCustomAttribute(typeof(MaxDataFile), nameof(AssetDataFile.Created));
            DateTime dateTmp = maxData.Created;
            if (dateTmp == default(DateTime))
                return (key, string.Empty);

            return (key, dateTmp.ToShortDateString() + " " + dateTmp.ToShortTimeString());
        }

        private (string , string) GetFileSize(AssetDataFile maxData)
        {
            string key = GetCustomAttribute(typeof(MaxDataFile), nameof(AssetDataFile.FileSize));
            // The size is shown only when at least one of the two dates is set; if both are
            // default, the value is empty.
            string value = maxData.Created == default(DateTime) && maxData.Modified == default(DateTime)
                ? string.Empty
                : Strings.FormatSize(maxData.FileSize);

            return (key, value);
        }

        private (string, string) GetFileType(AssetDataFile maxData)
        {
            // Unlike the date and size helpers, this label is looked up on AssetDataFile itself
            // rather than MaxDataFile.
            string key = GetCustomAttribute(typeof(AssetDataFile), nameof(AssetDataFile.FileType));
            string value = maxData.FileType;

            return (key, value);
        }

        /// <summary>
        /// Returns the localized description of the named property on the given type; every label
        /// key in this file comes through here.
        /// </summary>
        private static string GetCustomAttribute(Type type, string name)
        {
            return LocalizedDescriptionExtensions.GetLocalizedPropertyDescription(type, name);
        }

        public void UpdateCategories(List<CategoriesData> categories, List<CategoriesData> selectedCategories, bool hasSelection, bool canAssignCategory = true)
        {
            AssetFilters filterConfig = GetConfig().AssetFilters;
            // The filter counts as active only when category filtering is switched on and at least
            // one category or material is selected.
            bool filterCatsActive = filterConfig.IsFilterCategories() && (filterConfig.SelectedCategories.Length > 0 || filterConfig.SelectedMaterials.Length > 0);

            // With no categories, no active filter, and either no selection or assignment allowed,
            // both lists are cleared. If categories is null, a selection exists and assignment is
            // not allowed, neither branch runs and the lists are left as they are.
            if ((categories == null || categories.Count == 0) && (!hasSelection || canAssignCategory) && !filterCatsActive)
            {
                // Clear current list
                ClearItems(categoriesSectionPanel.CurrentList);
                ClearItems(materialsSectionPanel.CurrentList);
                return;
            }
            
            if (categories != null || filterCatsActive)
            {
                // When only the filter is active, an empty list stands in so the filtered
                // categories can still be added below.
                categories = categories ?? new List<CategoriesData>();

                // Sort
                AssetFilters filterAdditional = GetConfig().AssetFilters;

                List<CategoriesData> currenActiveCats;
                // Without selected filter categories, the active set is whatever is checked in the
                // panel now; otherwise it is the incoming categories that appear in the filter
                // selection.
                if (filterAdditional.SelectedCategories.Length == 0)
                {
                    currenActiveCats = categoriesSectionPanel.CurrentList
                        .GetCheckboxes(CheckState.Checked)
                        .SelectMany(cb => GetCategories(cb))
                        .ToList();
                }
                else
                {
                    HashSet<AssetFilters.Category> selectedSet = new HashSet<AssetFilters.Category>(filterAdditional.SelectedCategories);
                    // Membership relies on equality of AssetFilters.Category after casting each
                    // CategoriesData.
                    currenActiveCats = categories.Where(cat => selectedSet.Contains((AssetFilters.Category)cat)).ToList();
                }

                categories = SortCategories(GetConfig().Explorer.SortCategories, categories, selectedCategories, currenActiveCats);
                FilterCategories(ref categories, true);

                // Material library entries are taken from the sorted and filtered list, so they
                // keep that order before their own sort below.
                IEnumerable<CategoriesData> materials = categories.Where(cat => cat.Type == DbDirectoryType.MaterialLibrary);
                
                CategoriesData[] mainCategories = GetMainCategories(categories);
                // Checked categories that match the filter by ID but are missing from the main
                // list are put in front. Example: main [A, B] with checked filtered C gives [C, A,
                // B], so the active filter stays visible and can be unchecked.
                if (filterAdditional.IsFilterCategories() && filterAdditional.SelectedCategories.Length > 0)
                {
                    // Add filtered category if not in original categories 
                    List<CategoriesData> activeCategories = categoriesSectionPanel.CurrentList
                        .GetCheckboxes(CheckState.Checked)
                        .SelectMany(cb => GetCategories(cb))
                        .Where(cat => filterAdditional.SelectedCategories.Any(sc => sc.ID == cat.ID))
                        .ToList();

                    List<CategoriesData> categoriesToAdd = activeCategories.Where(activeCat => !mainCategories.Contains(activeCat)).ToList();

                    if (categoriesToAdd.Count > 0)
                    {
                        categoriesToAdd.AddRange(mainCategories);
                        mainCategories = categoriesToAdd.ToArray();
                    }
                }

                PopulatePanelWithCheckBoxes(categoriesSectionPanel.CurrentList, menuObjectCategories, mainCategories, filterAdditional, StatusPanel.Categories);

                materials = SortCategories(GetConfig().Explorer.SortMaterials, materials, selectedCategories, currenActiveCats);
                CategoriesData[] materialCategoriesArray = materials.ToArray();

                // Same prepend rule for materials, except that matches use equality against
                // SelectedMaterials instead of comparing IDs.
                if (filterAdditional.IsFilterCategories() && filterAdditional.SelectedMaterials.Length > 0)
                {
                    // Add filtered category if not in original categories 
                    List<CategoriesData> activeCategories = materialsSectionPanel.CurrentList
                        .GetCheckboxes(CheckState.Checked)
                        .SelectMany(cb => GetCategories(cb))
                        .Where(cat => filterAdditional.SelectedMaterials.Contains(cat))
                        .ToList();

                    List<CategoriesData> categoriesToAdd = activeCategories.Where(activeMat => !materialCategoriesArray.Contains(activeMat)).ToList();

                    if (categoriesToAdd.Count > 0)
                    {
                        categoriesToAdd.AddRange(materialCategoriesArray);
                        materialCategoriesArray = categoriesToAdd.ToArray();
                    }
                }

                PopulatePanelWithCheckBoxes(materialsSectionPanel.CurrentList, menuMaterialCategories, materialCategoriesArray, filterAdditional, StatusPanel.Materials, false);
            }
        }

        private void UpdateCategoriesSelectionPanel()
        {
            // The categories rows do not apply on the asset tab, so nothing is updated there.
            if (IsAssetTab)
            {
                return;
            }

            ListItemBase[] shellItems = _currentListView?.SelectedShellItems?.ToArray();
            // No list view or no selected items shows an empty selection row.
            if (shellItems == null || shellItems.Length == 0)
            {    
                categoriesSectionPanel.UpdateSelectionRow(new List<CategoriesData>());
                return;
            }

            List<CategoriesData> categoriesData = new List<CategoriesData>();

            foreach (ListItemBase item in shellItems)
            {
                if (item.ItemData?.Categories != null)
                {
                    foreach (CategoriesData cat in item.ItemData.Categories)
                    {
                        // AddUnique keeps a category shared by several selected items from
                        // appearing more than once.
                        categoriesData.AddUnique(cat);
                    }
                }
            }

            // The selection row shows main categories only, reduced by GetMainCategories.
            categoriesData = GetMainCategories(categoriesData).ToList();
            categoriesSectionPanel.UpdateSelectionRow(categoriesData);
        }

        private void SelectionCatsLabel_Click(object sender, MouseEventArgs e)
        {
            SelectedCategoriesClick(categoriesSectionPanel);
        }

        private void UpdateCategoriesFiltersPanel()
        {
            if (IsAssetTab)
            {
                return;
            }

            FilterSettings.FilterHas filterHas = GetConfig().AssetFilters.EnableFilterCategories;

            // The "has any" and "has none" filter modes show fixed text instead of a category
            // list.
            if (filterHas == FilterSettings.FilterHas.Yes)
            {
                categoriesSectionPanel.UpdateFiltersRow(Localization.Properties.Resources.StatusData_AnyCategorised, true);
                return;
            }

            if (filterHas == FilterSettings.FilterHas.No)
            {
                categoriesSectionPanel.UpdateFiltersRow(Localization.Properties.Resources.StatusData_AllUncategorised, true);
                return;
            }

            List<AssetFilters.Category> filterCategories = GetConfig().AssetFilters.SelectedCategories.ToList();
            // Whether category filtering is switched on is passed along with the selected
            // categories for the row to display.
            bool isCtrlKey = GetConfig().AssetFilters.IsFilterCategories();

            categoriesSectionPanel.UpdateFiltersRow(filterCategories, isCtrlKey);
        }

        private void FiltersCatsLabel_Click(object sender, MouseEventArgs e)
        {
            FilterCategoriesClick(categoriesSectionPanel);
        }

        private void UpdateCategoriesGeneralPanel()
        {
            if (IsAssetTab)
            {
                return;
            }

            // At most 20 leaf categories are requested, with those already used by items in the
            // view removed.
            List<CategoriesData> allLeafCats = GetAllLeafCategories(20, true);
            // IDs already in the current list are read from item tags that hold CategoriesData
            // arrays; items with other tags are skipped.
            var currentCatIds = new HashSet<long>(
                categoriesSectionPanel.CurrentList.Items
                    .Where(i => i.Tag is CategoriesData[])
                    .SelectMany(i => ((CategoriesData[])i.Tag).Select(cd => cd.ID)));
            if (currentCatIds.Count > 0)
            {
                // This removal happens after the cap of 20, so fewer than 20 may remain.
                allLeafCats = allLeafCats.Where(c => !currentCatIds.Contains(c.ID)).ToList();
            }
            // The general list is hidden when nothing is left, and then is not repopulated.
            categoriesSectionPanel.SetGeneralListVisible(allLeafCats.Count > 0);
            if (allLeafCats.Count == 0)
                return;

            AssetFilters filterConfig = GetConfig().AssetFilters;
            PopulatePanelWithCheckBoxes(categoriesSectionPanel.GeneralList, menuObjectCategories, allLeafCats.ToArray(), filterConfig, StatusPanel.Categories, false);
        }

        private List<CategoriesData> GetAllLeafCategories(int maximum, bool hideBrands = true)
        {
            ListViewBase selectedTree = _currentListView;
            if (selectedTree == null)
                return new List<CategoriesData>();

            PluginContext ctx = PluginContext.Get(selectedTree.Plugin);
            if (ctx?.DataBase == null)
                return new List<CategoriesData>();

            long dbMaxTimestamp = GetCategoriesMaxTimestamp(ctx.DataBase);
            // The cache is rebuilt when it is empty, when the tree type has changed, or when the
            // categories' max timestamp in the database has changed.
            if (_cachedLeafCategories.Item1 == null
                || _cachedLeafCategories.Item2 != _treeType
                || _cachedLeafCategories.Item3 != dbMaxTimestamp)
            {
                List<CategoriesData> allCats = new List<CategoriesData>();
                using (System.Data.DataTable dbTable = ctx.DataBase.GetDbService()
                    .GetAllCategories(TreeDataBase.ConvertToDbCategory(_treeType)))
                {
                    // An empty result is stored before parsing, so a null or empty table stays
                    // cached for this tree type and timestamp.
                    _cachedLeafCategories = (new List<CategoriesData>(), _treeType, dbMaxTimestamp);
                    if (dbTable != null && dbTable.Rows.Count > 0)
                    {
                        // Rows with a blank path, or whose fields cannot be read as the expected
                        // types, give null and are skipped instead of stopping the load.
                        CategoriesData? MakeCategoriesData(System.Data.DataRow row)
                        {
                            try
                            {
                                string personalPath = row.Field<string>(DbColumn.Path);
                                if (string.IsNullOrWhiteSpace(personalPath))
                                    return null;

                                // The directory type is stored as a 64-bit integer and narrowed to
                                // int before the enum cast.
                                DbDirectoryType type = (DbDirectoryType)(int)row.Field<long>(DbColumn.DirectoryType);
                                long id = row.Field<long>(DbColumn.ID);
                                // The display name is the last segment of the stored path.
                                string name = Path.GetFileName(personalPath);
                                string fullPath = personalPath;
                                string imagePath = row.Field<string>(DbColumn.Path);
                                if (!string.IsNullOrWhiteSpace(imagePath))
                                    fullPath = imagePath;

                                return new CategoriesData(id, name, type, keyword: null, fullPath: fullPath);
                            }
                            catch
                            {
                                return null;
                            }
                        }
                        foreach (System.Data.DataRow row in dbTable.Rows)
                        {
                            CategoriesData? parsed = MakeCategoriesData(row);
                            if (parsed != null)
                                allCats.Add((CategoriesData) parsed);
                        }

                        // These early returns leave the empty list stored above, stamped with the
                        // current tree type and timestamp, so an empty database is not queried
                        // again until its timestamp changes.
                        if (allCats.Count == 0)
                            return new List<CategoriesData>();

                        var leafCats = GetMainCategories(allCats).ToList();
                        if (leafCats.Count == 0)
                            return new List<CategoriesData>();

                        FilterCategories(ref leafCats, true);

                        // IDs that appear as a parent of any non-demo row are collected. A
                        // category with such a child is not a leaf: rows A (ID 1) and B (ID 2,
                        // parent 1) give {1}, so A is dropped and B kept.
                        var childIds = dbTable.AsEnumerable()
                            .Where(r => (int)r.Field<long>(DbColumn.DirectoryType) != (int)DbDirectoryType.DemoCatalog)
                            .Select(r => r.Field<long?>(DbColumn.ParentId))
                            .Where(id => id.HasValue)
                            .Select(id => id.Value)
                            .ToHashSet();
                        // Distinct removes repeated entries left after the main-category reduction
                        // and filtering.
                        leafCats = leafCats.Where(cat => !childIds.Contains(cat.ID)).Distinct().ToList();

                        var dbService = ctx.DataBase.GetDbService();
                        var catIds = leafCats.Select(c => c.ID).ToList();
                        // Categories with a top keyword are replaced by copies that carry that
                        // keyword's text, keeping ID, name, type, path and score. Those without
                        // one, or whose keyword ID is missing from the map, stay unchanged.
                        var topKeywordIds = dbService.GetTopKeywordIdsForCategories(catIds);
                        if (topKeywordIds.Count > 0)
                        {
                            var keywordsMap = dbService.GetAllKeywords();
                            leafCats = leafCats.Select(cat =>
                            {
                                if (topKeywordIds.TryGetValue(cat.ID, out long kid)
                                    && keywordsMap.TryGetValue(kid, out string kw))
                                {
                                    return new CategoriesData(cat.ID, cat.Name, cat.Type,
                                        keyword: kw, fullPath: cat.FullPath, score: cat.Score);
                                }
                                return cat;
                            }).ToList();
                        }

                        // The cache is only replaced with real results once every step above has
                        // run.
                        _cachedLeafCategories = (leafCats, _treeType, dbMaxTimestamp);
                    }
                }
            }

            // This also covers a null or empty table, for which the block above stored an empty
            // list.
            if (_cachedLeafCategories.Item1 == null || _cachedLeafCategories.Item1.Count == 0)
            {
                _cachedLeafCategories = (new List<CategoriesData>(), _treeType, dbMaxTimestamp);
                return new List<CategoriesData>();
            }

            // The cached list is copied so the brand, text and sort steps below never change the
            // cache.
            List<CategoriesData> result = new List<CategoriesData>(_cachedLeafCategories.Item1);

            if (hideBrands)
            {
                // Get category IDs of brands that appear on objects in the current tab
                ListItemBase[] currentItems = _currentListView?.GetAllItems(false)?.ToArray();
                List<CategoriesData> currentCategories = new List<CategoriesData>();
                if (currentItems != null && currentItems.Length > 0)
                {
                    foreach (ListItemBase item in currentItems)
                    {
                        // Items whose data is not initialized are skipped, so their categories are
                        // not hidden.
                        if (!item.ItemData.IsInit)
                            continue;
                        if (item.ItemData?.Categories != null)
                            currentCategories.AddRange(item.ItemData.Categories);
                    }
                }

                currentCategories = currentCategories.Distinct().ToList();
                // Categories already assigned to items in the current view are removed.
                result = result.Where(c => !currentCategories.Contains(c)).ToList();
            }

            // Apply text filter
            FilterCategories(result, categoriesSectionPanel.FilterText);

            // Sort alphabetically for consistency
            result = result.OrderBy(cat => cat.GetName()).ToList();

            // A maximum of zero or less returns the full list.
            if (maximum > 0)
                return result.Take(maximum).ToList();

            return result;
        }

        private void ShowHideCategoriesPanels(bool skipGeneral = false)
        {
            // The three rows are updated on the calling thread; only the height recalculation is
            // sent to the UI thread.
            UpdateCategoriesSelectionPanel();
            UpdateCategoriesFiltersPanel();
            // skipGeneral leaves the general list as it was, which skips its database-backed
            // refresh.
            if (!skipGeneral)
                UpdateCategoriesGeneralPanel();

            // Off the UI thread, BeginInvoke queues the recalculation on the control's thread
            // without waiting for it.
            if (InvokeRequired)
                BeginInvoke(new Action(RecalculateCategoriesPanelHeight));
            else
                RecalculateCategoriesPanelHeight();
        }

        private void RecalculateCategoriesPanelHeight()
        {
            // Runs after the rows change, so the height reflects which rows are now visible.
            categoriesSectionPanel.RecalculateHeight();
        }
    }
}
