/*
 * Sets up the explorer tool strip and runs its filter controls. The constructor fixes menu
 * padding, wires the filter options menu and keeps text in step with the current locale. A
 * per-folder texture extension filter is fed by paths that ItemsFilter reports as excluded. Typing
 * in the filter box restarts a timer, and the timer tick applies the filter and saves the text to
 * a per-category recent list. Date-modified and size submenus are built once and rewrite the query
 * text through FilterQuery. SetMainForm must run first, because most handlers dereference MainForm
 * and _properties without a null check.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using static Prinotix.Configuration.FilterSettings;
using Prinotix.Extensions;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Forms.Properties;
using Prinotix.Manager.ShellControls;
using static Prinotix.Manager.ShellControls.ItemsFilter;

namespace Prinotix.Manager.Controls.ToolMenuStrip;

public partial class ExplorerToolStrip : UserControl
{
    /// <summary>
    /// Holds the file paths ItemsFilter_ExcludeFilter reports for textures, each added once through
    /// AddUnique. TexturesFilter_DropDownItemClicked turns them into directories when it updates
    /// the extension excludes.
    /// </summary>
    private readonly Classes.Extensions.ThreadSafeList<string> filteredTextures = new();

    public ExplorerToolStrip(Product.Plugin plugin, UserCustomizeInterface customizeInterface)
    {
        _plugin = plugin;
        _customizeInterface = customizeInterface;
        // InitializeComponent must run before ApplyLocalization and the wiring below, because both
        // write to designer-created controls.
        InitializeComponent();
        ApplyLocalization();

        // Gives each top-level menu item a right padding of at least 14. For example, a right
        // padding of 4 becomes 14, while 20 is left alone; left, top and bottom padding are kept.
        const int extraWidth = 14;
        foreach (ToolStripItem item in ExplorerMenuStrip.Items)
        {
            if (item is ToolStripMenuItem)
            {
                if (item.Padding.Right < extraWidth)
                    item.Padding = new Padding(item.Padding.Left, item.Padding.Top, extraWidth, item.Padding.Bottom);
            }
        }

        // These two items carry their command name in Tag rather than an event handler here.
        filterSimilarByColorMenuItem.Tag = CommandNames.FilterByColor;
        filterSimilarObjectsMenuItem.Tag = CommandNames.FilterSimilarObject;

        ColorTheme.SetColor(FilterMenu);
        FilterMenu.Opening += Filtermenu_Opening;
        FilterMenu.ItemClicked += Filtermenu_ItemClicked;
        // The menu opens against the options button, offset down by the button's Bottom value.
        FilterOptionsButton.Click += (_, _) =>
            FilterMenu.Show(FilterOptionsButton, new Point(0, FilterOptionsButton.Bottom));

        // The subscription keeps every label current when the locale changes at run time.
        Manager.Localization.Properties.Resources.LocaleChanged += (_, _) => ApplyLocalization();
    }

    /// <summary>
    /// Clicking an extension entry toggles it, except Reset, which is never toggled. The
    /// directories to update are gathered from the selected tree nodes, the folders of the items in
    /// the current list and the folders of recorded excluded textures. Only directories that exist
    /// are kept. The change is then either followed by a full folder refresh or by pruning the
    /// visible list in place.
    /// </summary>
    private void TexturesFilter_DropDownItemClicked(object? sender, ToolStripItemClickedEventArgs e)
    {
        // Updates the excludes for one directory only if it exists, and reports whether it did.
        bool UpdateExcludes(string? path)
        {
            if (AssetDirectory.Exists(path))
            {
                _properties.Config.Extensions.TextureExcludes.UpdateExtensions(path);
                return true;
            }
            return false;
        }
        if (e.ClickedItem is not ToolStripMenuItem item) return;
        // Because Reset is not toggled, addFilter for Reset is whatever its Checked state already
        // is.
        if (item.Name != "Reset") item.Checked = !item.Checked;
        var addFilter = item.Checked;
        var updated = false;
        var node = MainForm.ExplorerFilesList.TreeView.SelectedNode;
        var nodes = MainForm.ExplorerFilesList.TreeView.SelectedNodes;
        var paths = new List<string>();
        // Selected node names are taken as directory paths. A path is added only once and only if
        // the directory exists.
        foreach (var n in nodes)
        {
            var path = n.Name;
            if (paths.Contains(path, true))
                continue;
            if (AssetDirectory.Exists(path))
                paths.AddUnique(path, true);
        }
        // ToArray takes a snapshot, so the loop does not enumerate the live item collection.
        foreach (var asset in CurrentList.GetAllItems().ToArray())
        {
            if (asset == null)
                continue;
            var path = Path.GetDirectoryName(asset.Name);
            if ((paths.Contains(path, true)))
                continue;
            if (AssetDirectory.Exists(path))
                paths.AddUnique(path, true);
        }

        // Folders of textures hidden by earlier filtering are included so they keep receiving
        // updates, even though no visible item points at them. These skip the existence check
        // here; the Where below applies it to every path.
        foreach (var asset in filteredTextures)
        {
            var path = Path.GetDirectoryName(asset);
            if ((paths.Contains(path, true)))
                continue;
            paths.AddUnique(path, true);
        }

        // If no gathered directory exists, the configuration is left unchanged.
        var include = paths.Where(AssetDirectory.Exists).ToList();
        if (include.Count > 0)
        {
            // Only the Reset branch sets updated, from ResetExtensions' result. For a toggle, the
            // refresh below depends on addFilter alone.
            if (item.Name == "Reset") //if reset clicked than reset filter any checked
                updated = _properties.Config.Extensions.TextureExcludes.ResetExtensions(include);
            else
                _properties.Config.Extensions.TextureExcludes.UpdateExtensions(
                    item.Name!,
                    addFilter,
                    include);
        }

        // The selected node's own path also goes through the single-path overload, even when
        // include was empty.
        if (node != null)
            UpdateExcludes(node.Name);

        // Adding a filter or a reset that changed something reloads the folder. Unchecking an
        // entry with no reset falls through to the in-place pruning below instead.
        if (addFilter | updated)
        {
            explorerTexturesFilter.DropDown?.Close();
            MainForm.RefreshFolder();
            return;
        }

        if (MainForm.ExplorerFilesList != null)
        {
            // Items are collected first and removed afterwards, so the collection being read is
            // not changed during the loop.
            var list = new List<ListViewItem>();
            foreach (var listItem in MainForm.ExplorerFilesList.GetAllItems().ToList())
            {
                if (listItem == null)
                    continue;
                // An item is removed when FilterItem returns false for it under the list's current
                // asset category.
                if (!FilterItem(MainForm.ExplorerFilesList.AssetCategory, listItem))
                    list.Add(listItem);
            }
            // BeginUpdate and EndUpdate wrap the removal so the list redraws once, not per item.
            MainForm.ExplorerFilesList.BeginUpdate();
            MainForm.ExplorerFilesList.Items.Remove(list.ToArray());
            MainForm.ExplorerFilesList.EndUpdate();
        }
    }

    /// <summary>
    /// Records textures the items filter excluded, ignoring every other category. The stored path
    /// is later reduced to its directory for the extension menu.
    /// </summary>
    private void ItemsFilter_ExcludeFilter(object? sender, ExcludeFilterEventArgs e)
    {
        if (e.Filter != AssetCategory.Textures)
            return;
        filteredTextures.AddUnique(e.FilePath, true);
    }

    /// <summary>
    /// Throws if the file list is not created yet. The bitwise updates switch only the Textures bit
    /// of the category's filter: for example, Models|Textures becomes Models when unchecked. The
    /// enabled state is also persisted. Materials and IES make no change, but every case still
    /// refreshes the folder.
    /// </summary>
    private void explorerFilter_Click(object? sender, EventArgs e)
    {
        if (MainForm.ExplorerFilesList == null)
            throw new NullReferenceException(nameof(MainForm.ExplorerFilesList));
        switch (CurrentTreeView.Type)
        {
            case AssetCategory.Textures:
                if (explorerTexturesFilter.Checked)
                {
                    MainForm.CurrentCategoryInfo.AssetFilter |= AssetCategory.Textures;
                    Settings.ExtensionsManager.TexturesFilerEnabled = true;
                }
                else
                {
                    MainForm.CurrentCategoryInfo.AssetFilter &= ~AssetCategory.Textures;
                    Settings.ExtensionsManager.TexturesFilerEnabled = false;
                }

                break;
            case AssetCategory.Materials:
                break;
            case AssetCategory.IES:
                break;
        }

        MainForm.RefreshFolder();
    }

    private void Explorer_TextFilter_TextChanged(object? sender, EventArgs e)
    {
        if (MainForm.ExplorerFilesList == null)
            throw new NullReferenceException(nameof(MainForm.ExplorerFilesList));
        // Stopping and restarting the timer debounces typing, so only the last change in a burst
        // reaches TextUpdateTimer_Tick. FilterSimilarObjects' text-apply generation is advanced on
        // every keystroke.
        _textUpdateTimer.Stop();
        FilterSimilarObjects.NextTextApplyGeneration();
        _textUpdateTimer.Start();
    }

    private void TextUpdateTimer_Tick(object? sender, EventArgs e)
    {
        // Stopping first makes each pause in typing fire the filter once, not repeatedly.
        _textUpdateTimer.Stop();

        // Focus state is read before filtering so it can be given back to the box afterwards.
        var textBoxFocused = TextBoxFilter.Focused;
        _properties.Config.AssetFilters.FilterText = TextBoxFilter.Text;
        // Isolation is reset before the new text filter is applied.
        MainForm.ExplorerUtilityToolStrip.ResetIsolation();
        MainForm.ApplyFilters();
        if (textBoxFocused)
            TextBoxFilter.Focus();

        // Save to Recent Filter
        if (string.IsNullOrWhiteSpace(TextBoxFilter.Text))
            return;

        // Only the four listed categories keep a recent-filter list; any other category returns
        // without saving.
        var category = MainForm.CurrentCategoryInfo.TreeView.Type;
        // The new text goes first, followed by the stored entries. For example, "chair" with
        // stored ["lamp","sofa"] gives ["chair","lamp","sofa"], which is passed on with a limit of
        // 20.
        var recentItems = new List<string> { TextBoxFilter.Text };
        StringCollection? collection = null;
        switch (category)
        {
            case AssetCategory.Models:
                collection = Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterModels;
                break;
            case AssetCategory.Materials:
                collection = Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterMaterials;
                break;
            case AssetCategory.Textures:
                collection = Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterTextures;
                break;
            case AssetCategory.IES:
                collection = Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterIES;
                break;
            default:
                return;
        }

        recentItems.AddRange(GetStringCollection(collection));
        ExplorerNavigation.UpdateStringCollection(collection, recentItems, 20);
    }

    /// <summary>
    /// Stays null until SetMainForm runs. CurrentList, CurrentTreeView and most handlers
    /// dereference it directly.
    /// </summary>
    private MainFormBase? MainForm { get; set; }

    internal void SetMainForm(MainFormBase value)
    {
        // Only the first call takes effect, so Initialize runs once. _properties is assigned
        // before Initialize is called.
        if (MainForm != null) return;
        MainForm = value;
        _properties = MainForm.PluginContext;
        Initialize();
    }

    /// <summary>
    /// Both properties forward to MainForm and throw a NullReferenceException if SetMainForm has
    /// not run.
    /// </summary>
    private ListViewBase CurrentList => MainForm.CurrentList;

    private TreeviewAsset CurrentTreeView => MainForm.CurrentTreeView;

    /// <summary>
    /// Mirrors the configuration into the check marks of the matching menu item when a filter
    /// changes. AssetFilter values not listed are ignored.
    /// </summary>
    private void AssetFilters_OnFiltersChanged(object? sender, AssetFilter filter)
    {
        switch (filter)
        {
            case AssetFilter.ColorLabel:
                colorLabelMenuItem.Checked = _properties.Config.AssetFilters.EnableFilterColorLabels;
                break;
            case AssetFilter.Categories:
                categoryMenuItem.Checked =
                    _properties.Config.AssetFilters.IsFilterEnabled(AssetFilter.Categories);
                break;
            case AssetFilter.Color:
                colorsMenuItem.Checked = _properties.Config.AssetFilters.EnableFilterColors;
                break;
            case AssetFilter.Embedding:
                similarObjectsMenuItem.Checked =
                    _properties.Config.AssetFilters.FilterSimilarObjects;
                break;
        }
    }

    /// <summary>
    /// A null collection gives an empty array, so callers can concatenate without checks.
    /// </summary>
    private static string[] GetStringCollection(StringCollection? source) => (source?.Cast<string>().ToArray()) ?? [];

    /// <summary>
    /// Reassigns every caption and tooltip from resources; it runs from the constructor and on each
    /// locale change. It always writes the plain filter placeholder, and UpdateFilterPlaceholder is
    /// what picks the AI-search one.
    /// </summary>
    private void ApplyLocalization()
    {
        TextBoxFilter.Placeholder = Manager.Localization.Properties.Resources.NodeColorsPanel_FilterPlaceholder;
        explorer_refresh.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_RefreshTooltip;
        MassRenameItem.Text = MassRenameItem.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_RenameMultipleFilesMaterials;
        MassConvertImagesItem.Text = MassConvertImagesItem.ToolTipText = Manager.Localization.Properties.Resources.ConvertImages_Title;
        toolStripMenuItemEdit.Text = Manager.Localization.Properties.Resources.Common_Edit;
        modelsByExtensionsFilter.ToolTipText = explorerTexturesFilter.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_FilterByFileTypeTooltip;
        replace_object_button.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_ReplaceSelectionCaption;
        replace_object_menuitem.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_ReplaceSelectionWithPickedObject;
        MergeObjectsToScene.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_MergeSelectedFilesToSceneTooltip;
        merge_objects_with_dialog.Text = Manager.Localization.Properties.Resources.ExplorerMenu_MergeWithDefault3dsMaxDialog;
        explorer_material_button.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_AssignMaterialToSelectionTooltip;
        explorer_place_mat_to_medit.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_PutMaterialsToMatEditor;
        save_obj_mat_to_library.ToolTipText = Manager.Localization.Properties.Resources.ExplorerMenu_SaveMaterialsFromSelection;
        textures_to_selection.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_CreateMaterialAssignToSelection;
        textures_as_material_to_medit.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_CreateMaterialPlaceToMatEditor;
        textures_as_textures_to_medit.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_CreateTextureMapPlaceToMatEditor;
        textures_settings.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_EditMaterialTemplates;
        saveMaterialsFromMaterialEditorToolStripMenuItem.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_SaveMaterialsFromMatEditor;
        fromStandartMatEditorToolStripMenuItem.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_SaveMaterialFromMatEditor;
        fromSlateMatEditorToolStripMenuItem.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_SlateMaterialEditor;
        explorer_IES_button.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_AssignWebFileToSelectionLightsTooltip;
        replace_object_with_IES.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_ReplaceSelectionWithPhotometricLight;
        SaveExportSelectedItem.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_SaveExportSelectedTooltip;
        update_selected_file_menuitem.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_ReplaceUpdateSelected3dsMaxFile;
        MenuItemFilter_And.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_And;
        MenuItemFilter_And.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_AndOrExampleTooltip;
        MenuItemFilter_Or.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_Or;
        MenuItemFilter_Or.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_AndOrExampleTooltip;
        MenuItemFilter_SimpleRegex.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_Advanced;
        MenuItemFilter_SimpleRegex.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_AdvancedFiltersTooltip;
        MenuItemFilter_Regex.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_Regex;
        filterSimilarByColorMenuItem.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_FilterBySimilarColor;
        filterSimilarObjectsMenuItem.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_FilterSimilarObjectsCaption;
        clearFilterByColor.Text = Manager.Localization.Properties.Resources.ExplorerMenu_ClearColorFilter;
        clearFilterByObjects.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_ClearSimilarityFilter;
        MenuItemFilterRecent.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_RecentFilters;
        MenuItemFilter_FileName.Text = Manager.Localization.Properties.Resources.Common_Name;
        MenuItemFilter_FileName.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_FilterByNameTooltip;
        MenuItemFilter_Directory.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_FullPath;
        MenuItemFilter_Directory.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_FilterByFullPathTooltip;
        MenuItemFilter_Comments.Text = Manager.Localization.Properties.Resources.Forms_ColumnDescription;
        MenuItemFilter_Comments.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_FilterByDescriptionTooltip;
        MenuItemFilter_Category.Text = Manager.Localization.Properties.Resources.TreeViewMethods_CategoriesSplitterTitle;
        MenuItemFilter_Category.ToolTipText = Manager.Localization.Properties.Resources.ExplorerToolStrip_FilterByCategoriesTooltip;
        MenuItemFilter_AiFilter.Text = Manager.Localization.Properties.Resources.ExplorerToolStrip_AiFilter;
        MenuItemFilter_AiFilter.ToolTipText = Manager.Localization.Properties.Resources.AiFilter_Tooltip;
        MenuItemFilter_AiLanguage.Text = Manager.Localization.Properties.Resources.AiSearch_Language;
    }

    // Swaps the search box hint when the AI Filter toggle changes, so the box
    // reads as a semantic-search field instead of a plain name filter.
    internal void UpdateFilterPlaceholder()
    {
        // Before SetMainForm there is no configuration to read, so the placeholder is left as it
        // is.
        if (_properties == null) return;
        var isModels = MainForm?.CurrentCategoryInfo?.TreeView?.Type == AssetCategory.Models;
        // The AI prompt text is used only in the Models view with the AiSearch flag set; in every
        // other case the tooltip is cleared.
        if (isModels && _properties.Config.Properties.Preferences.GetFilterFlag().HasFlag(SearchFlags.AiSearch))
        {
            TextBoxFilter.Placeholder = Manager.Localization.Properties.Resources.AiSearch_PlaceholderPromptFilter;
            toolTip1.SetToolTip(TextBoxFilter, Manager.Localization.Properties.Resources.AiSearch_Tooltip);
        }
        else
        {
            TextBoxFilter.Placeholder = Manager.Localization.Properties.Resources.NodeColorsPanel_FilterPlaceholder;
            toolTip1.SetToolTip(TextBoxFilter, string.Empty);
        }
    }

    // Date-modified and in-library-size preset menus, inserted next to the
    // Category checkbox.
    private void EnsureFileConditionMenu()
    {
        // Builds the menus once; _dateModifiedMenuItem being set marks them as already inserted.
        if (_dateModifiedMenuItem != null) return;

        _fileConditionSeparator = new ToolStripSeparator();
        _dateModifiedMenuItem = new ToolStripMenuItem(Manager.Localization.Properties.Resources.FilterMenu_DateModified);
        _sizeMenuItem = new ToolStripMenuItem(Manager.Localization.Properties.Resources.FilterMenu_Size);

        // The sample date uses a fixed year-month-day format independent of the UI culture. It is
        // the value inserted when a custom date operator is chosen.
        var sampleDate = DateTime.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

        // Each preset's key is the query token written into the filter text, and its value is the
        // displayed caption.
        BuildConditionMenu(_dateModifiedMenuItem, FilterQuery.ConditionKind.Modified,
            [
                new("today", Manager.Localization.Properties.Resources.FilterMenu_Today),
                new("yesterday", Manager.Localization.Properties.Resources.FilterMenu_Yesterday),
                new("this week", Manager.Localization.Properties.Resources.FilterMenu_ThisWeek),
                new("this month", Manager.Localization.Properties.Resources.FilterMenu_ThisMonth),
                new("this year", Manager.Localization.Properties.Resources.FilterMenu_ThisYear),
            ],
            [
                new(">", Manager.Localization.Properties.Resources.FilterMenu_LaterThan),
                new("<", Manager.Localization.Properties.Resources.FilterMenu_EarlierThan),
            ],
            sampleDate);

        // The size presets work the same way, with "10mb" as the sample value for the custom
        // operators.
        BuildConditionMenu(_sizeMenuItem, FilterQuery.ConditionKind.Size,
            [
                new("empty", Manager.Localization.Properties.Resources.FilterMenu_SizeEmpty),
                new("tiny", Manager.Localization.Properties.Resources.FilterMenu_SizeTiny),
                new("small", Manager.Localization.Properties.Resources.FilterMenu_SizeSmall),
                new("medium", Manager.Localization.Properties.Resources.FilterMenu_SizeMedium),
                new("large", Manager.Localization.Properties.Resources.FilterMenu_SizeLarge),
                new("huge", Manager.Localization.Properties.Resources.FilterMenu_SizeHuge),
                new("gigantic", Manager.Localization.Properties.Resources.FilterMenu_SizeGigantic),
            ],
            [
                new(">", Manager.Localization.Properties.Resources.FilterMenu_LargerThan),
                new("<", Manager.Localization.Properties.Resources.FilterMenu_SmallerThan),
            ],
            "10mb");

        // If Category is absent, IndexOf gives -1, so insertAt is 0 and the section is appended at
        // the end instead.
        var insertAt = FilterMenu.Items.IndexOf(MenuItemFilter_Category) + 1;
        if (insertAt <= 0) insertAt = FilterMenu.Items.Count;
        // The three inserts share one index, and each pushes the previous one down. With Category
        // at 5, the result is the separator at 6, Date modified at 7 and Size at 8.
        FilterMenu.Items.Insert(insertAt, _sizeMenuItem);
        FilterMenu.Items.Insert(insertAt, _dateModifiedMenuItem);
        FilterMenu.Items.Insert(insertAt, _fileConditionSeparator);
    }

    /// <summary>
    /// Fills a condition submenu with three groups: presets tagged with their token string, custom
    /// operators tagged with CustomConditionTag, and a Clear item. The distinct tag types and the
    /// "ClearCondition" name are what UpdateConditionChecks uses to tell the items apart.
    /// </summary>
    private void BuildConditionMenu(ToolStripMenuItem root, FilterQuery.ConditionKind kind,
        IEnumerable<KeyValuePair<string, string>> presets,
        IEnumerable<KeyValuePair<string, string>> custom,
        string sample)
    {
        foreach (var preset in presets)
        {
            // Copying the key into a local ties each click handler to its own preset value.
            var value = preset.Key;
            var item = new ToolStripMenuItem(preset.Value) { Tag = value };
            item.Click += (_, _) => ToggleFileCondition(kind, value);
            root.DropDownItems.Add(item);
        }

        root.DropDownItems.Add(new ToolStripSeparator());

        foreach (var option in custom)
        {
            var op = option.Key;
            var item = new ToolStripMenuItem(option.Value) { Tag = new CustomConditionTag(op) };
            item.Click += (_, _) => InsertCustomFileCondition(kind, op, sample);
            root.DropDownItems.Add(item);
        }

        root.DropDownItems.Add(new ToolStripSeparator());

        var clear = new ToolStripMenuItem(Manager.Localization.Properties.Resources.FilterMenu_ClearCondition) { Name = "ClearCondition" };
        // Passing null as the value is how the condition is taken out of the query text;
        // ToggleFileCondition uses null the same way.
        clear.Click += (_, _) =>
            TextBoxFilter.Text = FilterQuery.SetCondition(TextBoxFilter.Text, kind, null);
        root.DropDownItems.Add(clear);

        // The theme is applied after all items are added, so it reaches the new entries too.
        ColorTheme.UpdateContextMenuColor(root.DropDown);
    }

    // Checks whichever preset matches the active query and hides the whole
    // section in the materials view.
    private void UpdateFileConditionMenu()
    {
        EnsureFileConditionMenu();
        // The section is hidden only in the Materials view. A null category info still counts as
        // visible.
        var visible = MainForm.CurrentCategoryInfo?.TreeView?.Type != AssetCategory.Materials;
        _fileConditionSeparator!.Visible = visible;
        _dateModifiedMenuItem!.Visible = visible;
        _sizeMenuItem!.Visible = visible;
        if (!visible) return;

        // Check marks are derived from the current query text, so they follow both menu clicks and
        // manual typing.
        var query = TextBoxFilter.Text;
        UpdateConditionChecks(_dateModifiedMenuItem!, FilterQuery.GetConditionValue(query, FilterQuery.ConditionKind.Modified));
        UpdateConditionChecks(_sizeMenuItem!, FilterQuery.GetConditionValue(query, FilterQuery.ConditionKind.Size));
    }

    /// <summary>
    /// The root is checked whenever a condition is active. Presets match case-insensitively, so an
    /// active "Today" checks "today". A custom item is checked when the active value starts with
    /// its operator after leading spaces, so " &gt;10mb" checks "&gt;" but not "&lt;". Clear is
    /// enabled only while a condition is active.
    /// </summary>
    private static void UpdateConditionChecks(ToolStripMenuItem root, string? active)
    {
        root.Checked = active != null;
        foreach (ToolStripItem c in root.DropDownItems)
        {
            if (c is not ToolStripMenuItem m) continue;
            if (m.Tag is string value)
            {
                m.Checked = string.Equals(value, active, StringComparison.OrdinalIgnoreCase);
                continue;
            }
            if (m.Tag is CustomConditionTag custom)
            {
                m.Checked = active != null && active.TrimStart().StartsWith(custom.Operator, StringComparison.Ordinal);
                continue;
            }
            if (m.Name == "ClearCondition")
                m.Enabled = active != null;
        }
    }

    /// <summary>
    /// Clicking the active preset removes it; any other preset replaces the current value of that
    /// kind. For example, with today active, "today" clears the condition and "this week" swaps it
    /// in.
    /// </summary>
    private void ToggleFileCondition(FilterQuery.ConditionKind kind, string value)
    {
        var query = TextBoxFilter.Text;
        var current = FilterQuery.GetConditionValue(query, kind);
        TextBoxFilter.Text = FilterQuery.SetCondition(query, kind, string.Equals(current, value, StringComparison.OrdinalIgnoreCase) ? null : value);
    }
}
