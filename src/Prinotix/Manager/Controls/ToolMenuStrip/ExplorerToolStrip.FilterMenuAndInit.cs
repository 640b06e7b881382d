/*
 * Drives the explorer toolbar's filter drop-down and wires the toolbar's controls and events at
 * startup. Each time the filter menu opens, Filtermenu_Opening copies the saved search flags into
 * the check marks and shows the AI items only for the directory category. It also creates the
 * similarity slider on first use, refreshes the command-backed items and rebuilds the trailing
 * list of recent filter strings. Clicks toggle bits in Preferences.FilterFlag, keep a single
 * text-search scope active, then reapply the filters. The material-editor submenus hold a
 * placeholder item and are rebuilt only when opened while that placeholder is present.
 */
using Autodesk.Max;

using ExplorerFramework;

using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxLayers;
using Prinotix.MaxOps;
using Prinotix.Resources.Properties;
using Prinotix.Thumbnail;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    public partial class ExplorerToolStrip : UserControl
    {
        #region filter menu

        private void InsertCustomFileCondition(Prinotix.Configuration.FilterQuery.ConditionKind kind, string op, string sample)
        {
            // SetCondition returns the whole new filter text with the operator and sample merged
            // in for the given kind, so the box is replaced rather than appended to.
            TextBoxFilter.Text =
                Prinotix.Configuration.FilterQuery.SetCondition(TextBoxFilter.Text, kind, op + sample);
            // Focusing and selecting are queued with BeginInvoke so they run after the current
            // message finishes, once the new text has been applied to the box. The handle may be
            // gone by then, hence the disposed check.
            BeginInvoke(new Action(() =>
            {
                var tb = TextBoxFilter.TextBox;
                if (tb == null || tb.IsDisposed) return;
                tb.Focus();
                // Selects the last sample.Length characters. For example, with a 20-character text
                // and a 4-character sample it selects 16..19, which is the sample only when
                // SetCondition puts the condition at the end. A negative index skips the
                // selection.
                var idx = tb.TextLength - sample.Length;
                if (idx >= 0) tb.Select(idx, sample.Length);
            }));
        }

        private void Filtermenu_Opening(object? sender, EventArgs e)
        {
            // Flags are read once and used for the check marks, the AI state and the enable pass
            // below.
            var flags = _properties.Config.Properties.Preferences.GetFilterFlag();

            // Sync checked state from current config
            foreach (var item in FilterMenu.Items)
            {
                if (item is ToolStripSeparator) continue;
                if (item is not ToolStripMenuItem menuItem) continue;
                if (menuItem.Tag is not SearchFlags sf) continue;

                if (flags.HasFlag(sf))
                    menuItem.Checked = true;
            }

            // The null-conditional chain makes a missing category or tree view count as not a
            // directory, which hides every AI control.
            var isDir = MainForm.CurrentCategoryInfo?.TreeView?.Type == AssetCategory.Directory;
            MenuItemFilter_AiFilter.Visible = isDir;
            MenuItemFilter_AiLanguage.Visible = isDir;
            toolStripSeparatorAiFilter.Visible = isDir;
            // The AI filter counts as on only in the directory category, so a stale AiSearch bit
            // saved from that category has no effect elsewhere.
            var aiFilterChecked = isDir && flags.HasFlag(SearchFlags.AiSearch);
            MenuItemFilter_AiFilter.Checked = aiFilterChecked;

            if (isDir)
            {
                AiSearchLanguageMenuBuilder.Populate(MenuItemFilter_AiLanguage, _properties);
            }
            // The slider and header are created before their Visible flags are set, so the
            // null-forgiving accesses below rely on this call.
            EnsureAiFilterSimilaritySlider();
            _aiFilterSimilarityHeader!.Visible = isDir;
            _aiFilterSimilaritySlider!.Visible = isDir;
            if (isDir)
            {
                // The stored fraction becomes a whole percent for the 10..75 slider. For example,
                // 0.35 * 100 rounds to 35.
                _aiFilterSimilaritySlider.SetValueSilently((int)Math.Round(Prinotix.Manager.Commands.FilterSimilarObjects.TextFilterMinSimilarity * 100f));
            }

            UpdateFilterPlaceholder();
            UpdateFileConditionMenu();

            // Disable the other search options while the AI filter is active.
            foreach (var item in FilterMenu.Items)
            {
                if (item is not ToolStripMenuItem menuItem) continue;
                if (menuItem.Tag is not SearchFlags sf) continue;
                // Exempt AiFilter from the restriction so the user can always uncheck it.
                if (sf == SearchFlags.AiSearch) continue;
                menuItem.Enabled = !aiFilterChecked;
            }

            // Runs before the recent-item cleanup so the command items and their separators are
            // already sorted out when the trailing items are removed.
            UpdateFilterMenuCommands(MainForm.Plugin);

            // remove previously added recent filter items
            for (int i = FilterMenu.Items.Count - 1; i >= 0; i--)
            {
                if (FilterMenu.Items[i] == filterSimilarObjectsMenuItem ||
                    FilterMenu.Items[i] == filterSimilarByColorMenuItem) break;
                if (FilterMenu.Items[i] is ToolStripSeparator) continue;
                if (FilterMenu.Items[i] is ToolStripMenuItem menuitem &&
                    !(menuitem.Tag is SearchFlags) &&
                    FilterMenu.Items[i] != MenuItemFilterRecent &&
                    FilterMenu.Items[i] != clearFilterByColor &&
                    FilterMenu.Items[i] != clearFilterByObjects &&
                    FilterMenu.Items[i] != toolStripSeparatorFilterSimilar
                    ) FilterMenu.Items.Remove(FilterMenu.Items[i]);
            }

            // The list depends on the current asset category, so the header and its separator hide
            // when that category has no history.
            var recentFilter = GetRecentFilter();
            toolStripSeparatorSearchOptionsRecent.Visible = recentFilter.Count > 0;
            MenuItemFilterRecent.Visible = recentFilter.Count > 0;

            var currentNode = MainForm.ExplorerFilesList.CurrentNode;
            // Favorites is allowed whatever its flags. Other nodes need the Directory or IsLibrary
            // flag, and a null node disables the item.
            MenuItemFilter_Directory.Enabled = currentNode is Favorites ||
                                               currentNode != null
                                               && (currentNode.Flags.HasFlag(NodeFlags.Directory) ||
                                               currentNode.Flags.HasFlag(NodeFlags.IsLibrary));

            MenuItemFilter_Directory.Visible = MainForm.CurrentCategoryInfo.TreeView.Type != AssetCategory.Materials;

            // Each recent string becomes a plain, non-checkable item. The items are collected
            // first and added in one AddRange.
            var items = new List<ToolStripItem>();
            foreach (var item in recentFilter)
            {
                var menuItem = new ToolStripMenuItem(item);
                menuItem.CheckOnClick = false;
                menuItem.Click += (object send, EventArgs arg) =>
                {
                    // Assigning the text raises TextChanged, which Initialize hooks to
                    // Explorer_TextFilter_TextChanged. Picking a recent entry therefore refilters
                    // the same way typing does.
                    TextBoxFilter.Text = menuItem.Text;
                };
                items.Add(menuItem);
            }
            FilterMenu.Items.AddRange(items.ToArray());
        }

        /// <summary>
        /// Creates the AI similarity slider and its header in the filter menu on first use.
        /// </summary>
        private void EnsureAiFilterSimilaritySlider()
        {
            // Runs its body only once per control. Later calls return at once, so the items are
            // inserted into the menu a single time.
            if (_aiFilterSimilaritySlider != null) return;


            _aiFilterSimilarityHeader = new ToolStripLabel(Prinotix.Manager.Localization.Properties.Resources.FindSimilar_SimilarityPercent);

            // The range is 10..75 percent. ValueCommitted divides by 100, so 40 becomes a 0.40
            // threshold.
            _aiFilterSimilaritySlider = new ToolStripTrackBar
            {
                AutoSize = false,
                Name = "AiFilterSimilarityThreshold",
                Size = new System.Drawing.Size(140, 18),
                Minimum = 10,
                Maximum = 75,
                SmallChange = 1,
                LargeChange = 5,
                TickStyle = TickStyle.None,
            };
            // The chosen percent is saved to preferences as an integer and the current results are
            // refiltered at once with the fractional threshold.
            _aiFilterSimilaritySlider.ValueCommitted += (_, _) =>
            {
                var v = _aiFilterSimilaritySlider.Value;
                _properties.Config.Preferences.AddSetting(PrefNames.TextFilterMinSimilarity, v);
                Prinotix.Manager.Commands.FilterSimilarObjects.RefilterByTextThreshold(MainForm, v / 100f);
            };
            // A right click resets the threshold in preferences, then reads the default back from
            // TextFilterMinSimilarity. It shows that value on the slider and refilters with it.
            _aiFilterSimilaritySlider.MouseUp += (_, e) =>
            {
                if (e.Button != MouseButtons.Right) return;

                Prinotix.Manager.Commands.FilterSimilarObjects.ResetTextSimilarity(_properties.Config.Preferences);
                var defaultValue = (int)Math.Round(Prinotix.Manager.Commands.FilterSimilarObjects.TextFilterMinSimilarity * 100f);
                _aiFilterSimilaritySlider.SetValueSilently(defaultValue);
                Prinotix.Manager.Commands.FilterSimilarObjects.RefilterByTextThreshold(MainForm, defaultValue / 100f);
            };

            // Both items are inserted at the same index. The header goes in second and pushes the
            // slider down, so the header ends up above the slider, just before the AI language
            // item. If that item is missing, both go to the top.
            var insertAt = FilterMenu.Items.IndexOf(MenuItemFilter_AiLanguage);
            if (insertAt < 0) insertAt = 0;
            FilterMenu.Items.Insert(insertAt, _aiFilterSimilaritySlider);
            FilterMenu.Items.Insert(insertAt, _aiFilterSimilarityHeader);

            toolTip1.SetToolTip(_aiFilterSimilaritySlider, Prinotix.Manager.Localization.Properties.Resources.ExplorerToolStrip_SimilarityThresholdTooltip);
        }

        /// <summary>
        /// Attaches commands to the command-backed menu items on first use, then syncs each item's
        /// enabled, visible and checked state and highlight color from its command.
        /// </summary>
        private void UpdateFilterMenuCommands(Product.Plugin plugin)
        {
            var toolStripSeparatorVisibility = false;
            // Records the index of the first command-backed item. The item just before it, a
            // separator or header, is hidden when none of the commands is visible.
            int toolStripSeparatorIndex = -1;

            bool visibleFilters = false;
            foreach (var item in FilterMenu.Items)
            {
                if (item is ToolStripMenuItemWithCommand miwc)
                {
                    var command = (CommandNames)miwc.Tag;
                    if(miwc.Command == null)
                    {
                        // The command is resolved from CommandManager first. The two similarity
                        // filters fall back to new instances bound to the explorer list; other
                        // unresolved commands leave the item without a command.
                        var filterCommand = CommandManager.GetCommand(plugin, command);
                        if (filterCommand == null)
                        {
                            switch (command)
                            {
                                case CommandNames.FilterBySimilarColor:
                                    filterCommand = new FilterBySimilarColor(plugin, MainForm.ExplorerFilesList);
                                    break;
                                case CommandNames.FilterSimilarObjects:
                                    filterCommand = new FilterSimilarObjects(plugin, MainForm.ExplorerFilesList);
                                    break;
                            }
                        }
                        if (filterCommand == null) continue;
                        miwc.AddCommand(filterCommand, true);
                    }
                    if (miwc.Command == null) return;

                    miwc.Command.UpdateState(true);
                    miwc.Enabled = miwc.Command.Enabled;
                    miwc.Visible = miwc.Command.Visible;

                    // The two similarity-filter items never show a check mark. Whether they are
                    // active is shown instead by the highlight color and by the matching clear
                    // item.
                    if (command == CommandNames.FilterBySimilarColor || command == CommandNames.FilterSimilarObjects)
                        miwc.Checked = false;
                    else
                        miwc.Checked = miwc.Command.Checked;

                    switch (command)
                    {
                        case CommandNames.FilterBySimilarColor:
                            // With color filtering active, the clear item is shown, the filter
                            // separator is turned on and the item is drawn in the theme highlight
                            // color. Otherwise it takes the menu's own text color.
                            var enableFilterByColor = _properties.Config.AssetFilters.EnableFilterColorsByImage;
                            clearFilterByColor.Visible = enableFilterByColor;

                            if (enableFilterByColor)
                            {
                                toolStripSeparatorVisibility = true;
                                miwc.ForeColor = ColorTheme.HighlightBack;
                            }
                            else
                                miwc.ForeColor = FilterMenu.ForeColor;
                            break;
                        case CommandNames.FilterSimilarObjects:
                            var enableFilterBySimilarObjects = _properties.Config.AssetFilters.FilterSimilarObjects;
                            clearFilterByObjects.Visible = enableFilterBySimilarObjects;

                            if (enableFilterBySimilarObjects)
                                toolStripSeparatorVisibility = true;

                            if (enableFilterBySimilarObjects)
                                miwc.ForeColor = ColorTheme.HighlightBack;
                            else
                                miwc.ForeColor = FilterMenu.ForeColor;
                            break;
                    }
                    // Written on every command item. The visibility accumulates over the loop, so
                    // after the last item it is true if either similarity filter is active.
                    toolStripSeparatorFilters.Visible = toolStripSeparatorVisibility;

                    if (miwc.Command.Visible)
                        visibleFilters = true;

                    if(toolStripSeparatorIndex == -1)
                        toolStripSeparatorIndex = FilterMenu.Items.IndexOf(miwc);
                }
            }

            // The index > 0 check guards the case where the first command item is also the first
            // menu entry and nothing precedes it.
            if (toolStripSeparatorIndex > 0) FilterMenu.Items[toolStripSeparatorIndex - 1].Visible = visibleFilters;
        }

        private void Filtermenu_ItemClicked(object? sender, ToolStripItemClickedEventArgs e)
        {
            // Clearing the object-similarity filter drops the image embedding filter, raises
            // FiltersChanged on the form's thread, then reapplies the filters and ends the click.
            if(e.ClickedItem == clearFilterByObjects)
            {
                FindSimilarObjects.ClearImageEmbeddingFilter(_properties.Config.AssetFilters, MainForm.ExplorerFilesList);

                MainForm.InvokeIfNeeded(() =>
                {
                    AssetFilters.RaiseFiltersChanged(this, Prinotix.Configuration.FilterSettings.AssetFilter.Embedding);
                });
                MainForm.ApplyFilters();
                return;
            }
            if (e.ClickedItem == clearFilterByColor)
            {
                // Clearing the color filter turns the color switch off and also empties the stored
                // colors before notifying and reapplying.
                _properties.Config.AssetFilters.EnableFilterColors = false;
                _properties.Config.AssetFilters.ClearFilters(Prinotix.Configuration.FilterSettings.AssetFilter.Color);
                MainForm.InvokeIfNeeded(() =>
                {
                    AssetFilters.RaiseFiltersChanged(this, Prinotix.Configuration.FilterSettings.AssetFilter.Color);
                });
                MainForm.ApplyFilters();
                return;
            }
            // Items without a SearchFlags tag, such as the recent entries, are ignored here
            // because their own Click handlers do the work.
            SearchFlags flag;
            if (e.ClickedItem?.Tag is SearchFlags tFlag)
                flag = tFlag;
            else return;

            // XOR toggles the clicked flag, checking it if it was clear and clearing it if it was
            // set.
            _properties.Config.Preferences.FilterFlag ^= flag;

            // Toggling the AI filter only refreshes the placeholder and reapplies the filters.
            if (flag == SearchFlags.AiSearch)
            {
                UpdateFilterPlaceholder();
                ApplyFilters();
                return;
            }

            // File type, subtype, asset type and extension flags combine freely. Any other flag
            // clears every other checked flag of the non-type kind, leaving AI search alone, so
            // only one such option stays on.
            if (!flag.HasAnyEnum(
                    SearchFlags.FileType,
                    SearchFlags.FileSubtype,
                    SearchFlags.AssetType,
                    SearchFlags.FileExtension))
            {
                foreach (var item in FilterMenu.Items)
                {
                    if (item is ToolStripSeparator) continue;

                    if (item as ToolStripMenuItem != e.ClickedItem)
                    {
                        if (item is ToolStripMenuItem menuItem)
                        {
                            if (menuItem.Tag is SearchFlags flagInside)
                            {
                                if (!flagInside.HasAnyEnum(
                                    SearchFlags.FileType,
                                    SearchFlags.FileSubtype,
                                    SearchFlags.AssetType,
                                    SearchFlags.FileExtension,
                                    SearchFlags.AiSearch))
                                {
                                    if (!flag.Equals(menuItem.Tag))
                                    {
                                        menuItem.Checked = false;
                                        _properties.Config.Preferences.FilterFlag &= ~flagInside;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Keeps at least one search scope active. For example, clicking a checked
            // DirectoryName toggles it off, leaving none of the four set, and the clicked flag is
            // set again. Unchecking a type flag with no scope set turns on AssetFileNames.
            if (!_properties.Config.Preferences.FilterFlag.HasAnyEnum(
                    SearchFlags.DirectoryName,
                    SearchFlags.AssetFileNames,
                    SearchFlags.UsedMaterials,
                    SearchFlags.UnusedMaterials
                    ))
            {
                if (flag.HasAnyEnum(
                    SearchFlags.DirectoryName,
                    SearchFlags.AssetFileNames,
                    SearchFlags.UsedMaterials,
                    SearchFlags.UnusedMaterials
                    ))
                {
                    _properties.Config.Preferences.FilterFlag |= flag;
                }
                else
                    _properties.Config.Preferences.FilterFlag |= SearchFlags.AssetFileNames;
            }

            ApplyFilters();
        }

        /// <summary>
        /// Static, so the settings upgrade runs once per process for all toolbar instances, not
        /// once per control.
        /// </summary>
        private static bool _recentFilterSettingsUpgraded;

        /// <summary>
        /// Returns a copy of the stored recent filters for the current category. A missing stored
        /// collection is replaced with an empty one first, and categories not listed below yield an
        /// empty list.
        /// </summary>
        private List<string> GetRecentFilter()
        {
            var category = MainForm.CurrentCategoryInfo.TreeView.Type;
            // Upgrade runs once, before the first read, so values saved under an earlier settings version
            // are carried over.
            if (!_recentFilterSettingsUpgraded)
            {
                Prinotix.Manager.Forms.Properties.Settings.Default.Upgrade();
                _recentFilterSettingsUpgraded = true;
            }
            var list = new List<string>();
            switch (category)
            {
                case AssetCategory.Directory:
                    if (Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterModels == null)
                        Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterModels = new StringCollection();
                    list.AddRange(GetStringCollection(Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterModels));
                    break;
                case AssetCategory.Materials:
                    if (Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterMaterials == null)
                        Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterMaterials = new StringCollection();
                    list.AddRange(GetStringCollection(Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterMaterials));
                    break;
                case AssetCategory.Textures:
                    if (Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterTextures == null)
                        Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterTextures = new StringCollection();
                    list.AddRange(GetStringCollection(Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterTextures));
                    break;
                case AssetCategory.IES:
                    if (Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterIES == null)
                        Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterIES = new StringCollection();
                    list.AddRange(GetStringCollection(Prinotix.Manager.Forms.Properties.Settings.Default.RecentFilterIES));
                    break;
            }
            return list;
        }
        #endregion

        /// <summary>
        /// Gives every non-separator item on the three strips a tooltip, and gives the options
        /// button a localized text. ShowAlways lets tips appear even when the form is not active.
        /// </summary>
        private void SetupToolTips()
        {
            toolTip1.ShowAlways = true;
            foreach (ToolStripItem menuItem in ExplorerMenuStrip.Items)
            {
                if (menuItem is ToolStripSeparator) continue;
                toolTip1.SetToolTip(menuItem);
            }
            foreach (ToolStripItem menuItem in FilterModelsMenuStrip.Items)
            {
                if (menuItem is ToolStripSeparator) continue;
                toolTip1.SetToolTip(menuItem);
            }
            foreach (ToolStripItem menuItem in FilterMenu.Items)
            {
                if (menuItem is ToolStripSeparator) continue;
                toolTip1.SetToolTip(menuItem);
            }

            toolTip1.SetToolTip(FilterOptionsButton, Prinotix.Manager.Localization.Properties.Resources.ExplorerToolStrip_FilterOptionsTooltip);
        }
        private void Initialize()
        {
            // In the designer there is no running host, so no handlers or commands are wired.
            if (CustomControls.IsInDesignMode())
                return;

            replace_object_button.ButtonClick += replace_object_button_ButtonClick;
            replace_object_menuitem.Click += replace_object_menuitem_Click;

            MergeObjectsToScene.ButtonClick += MergeObjectsToScene_ButtonClick;
            merge_objects_with_dialog.AddCommand(new Merge(_plugin, MainForm.ExplorerFilesList));

            // The IES replace item reuses the object-replace handler.
            replace_object_with_IES.Click += replace_object_button_ButtonClick;

            explorer_material_button.Click += assign_ButtonClick;

            // The Tag holds the MaxScript command to run, which lets several items share
            // textures_Click and the editor handler and still act differently.
            explorer_place_mat_to_medit.Tag = MaxScriptCommands.SendSelectedMaterialToEditor;
            explorer_place_mat_to_medit.Click += explorer_place_mat_to_medit_Click;

            textures_as_material_to_medit.Tag = MaxScriptCommands.TexturesApplyAsMaterial;
            textures_as_material_to_medit.Click += textures_Click;

            textures_as_textures_to_medit.Tag = MaxScriptCommands.TexturesApplyAsTextures;
            textures_as_textures_to_medit.Click += textures_Click;

            textures_to_selection.Tag = MaxScriptCommands.TexturesApplyToSelection;
            textures_to_selection.Click += textures_Click;

            textures_settings.Click += textures_settings_Click;

            explorer_IES_button.ButtonClick += assign_ButtonClick;

            SaveExportSelectedItem.ButtonClick += SaveExportSelectedItem_ButtonClick;

            update_selected_file_menuitem.Click += update_selected_file_menuitem_Click;

            // models filter
            modelsByExtensionsFilter.ButtonClick += modelsByExtensionsFilter_Click;

            // Must come before the Command.Changed subscription below, because AddCommand is what
            // gives save_obj_mat_to_library its Command.
            save_obj_mat_to_library.AddCommand(new SaveMatFromSelection(_plugin, MainForm.ExplorerFilesList));

            // from Material Editro
            saveMaterialsFromMaterialEditorToolStripMenuItem.DropDown.Opening += MaterialEditorDropDown_Opening;
            // Each submenu is filled on its own Opening. MaterialEditorDropDown_Opening resets the
            // standard submenu whenever the parent opens.
            fromStandartMatEditorToolStripMenuItem.DropDown.Opening += StandartMaterialEditorDropDown_Opening;
            fromSlateMatEditorToolStripMenuItem.DropDown.Opening += SlateMaterialEditorDropDown_Opening;
            // dummy text - for Explorer to apper in drop down menu
            fromStandartMatEditorToolStripMenuItem.DropDown.Items.Add("1");
            MassConvertImagesItem.Visible = _plugin != Product.Plugin.Fx;

            save_obj_mat_to_library.Command.Changed += Command_Changed;


            if(MainForm.ExplorerFilesList != null)
            {
                // Skipped while the form or list is disposed, or while the list is in update mode.
                // Otherwise isolation is reset and the buttons are updated for the node about to
                // be shown.
                MainForm.ExplorerFilesList.BeforeNavigate += (sender, e) =>
                {
                    if (MainForm.IsDisposed || MainForm.ExplorerFilesList.IsDisposed || MainForm.ExplorerFilesList.InUpdateMode) return;

                    ResetIsolation();
                    UpdateButtonsState(e.NextNode, MainForm.CurrentCategory);
                };
                // Clearing the list also drops the isolation state and the texture filter cache,
                // since both refer to items that are gone.
                MainForm.ExplorerFilesList.OnClearItems += (a, b) =>
                {
                    if (MainForm.IsDisposed) return;
                    ResetIsolation();
                    filteredTextures.Clear();
                };

                MainForm.CategoryChanged += MainForm_CategoryChanged;
                MainForm.ExplorerFilesList.NavigationComplete += ExplorerFilesList_NavigationComplete;
            }

            MainForm.Activated += MainForm_Activated;
            MainForm.Shown += MainForm_Shown;
            // texture
            explorerTexturesFilter.ButtonClick += explorerFilter_Click;
            explorerTexturesFilter.DropDownOpening += TexturesFilter_DropDownOpening;
            explorerTexturesFilter.DropDownItemClicked += TexturesFilter_DropDownItemClicked;
            // Unsubscribing first ensures the handler is attached only once, even if Initialize
            // runs again.
            ItemsFilter.ExcludeFilter -= ItemsFilter_ExcludeFilter;
            ItemsFilter.ExcludeFilter += ItemsFilter_ExcludeFilter;

            MassConvertImagesItem.Click += MassConvertImagesItem_Click;
            MassRenameItem.Click += MassRenameItem_Click;
            explorer_refresh.Click += (a, b) => 
            { 
                MainForm.RefreshFolder(true); 
            };

            // Builds the model filter menus and tooltips before the text box is wired, so no
            // filter runs while the toolbar is still being set up.
            UpdateModelsFilterDropDown();

            UpdateModelsFilterAdditionalDropDown();

            SetupToolTips();

            TextBoxFilter.TextChanged += Explorer_TextFilter_TextChanged;
            // The timer is owned by components, so it is disposed with the control. It starts
            // disabled, and TextUpdateTimer_Tick runs only after something enables it, firing 500
            // ms later.
            _textUpdateTimer = new System.Windows.Forms.Timer(components);
            _textUpdateTimer.Interval = 500;
            _textUpdateTimer.Enabled = false;
            _textUpdateTimer.Tick += TextUpdateTimer_Tick;
        }

        private void MainForm_Shown(object? sender, EventArgs e)
        {
            // The user-script buttons are built from the current customization once the form is
            // shown. Later changes arrive through the static event subscribed below.
            if (_customizeInterface != null)
            {
                // Update toolbar UserScripts immediately after form is shown
                UpdateToolBarUserScripts(_customizeInterface.InterfaceElements);
            }

            // The event is static, so this subscription lasts for the life of the process rather
            // than of this control.
            Forms.UserCustomizeInterface.OnUpdateInterfaceElements += UserCustomizeInterface_OnUpdateInterfaceElements;
        }

        private void MaterialEditorDropDown_Opening(object? sender, CancelEventArgs e)
        {
            // Ensure fromStandartMatEditorToolStripMenuItem.DropDown is only populate when requested
            fromStandartMatEditorToolStripMenuItem.DropDown.Items.Clear();
            // The placeholder "1" marks the submenu as not yet filled. IsDefaultItem checks for
            // it, so the next opening of that submenu rebuilds the material list.
            fromStandartMatEditorToolStripMenuItem.DropDown.Items.Add("1");

            // Slate-editor support depends on the host version. Below the threshold the item stays
            // disabled and no query is run.
            fromSlateMatEditorToolStripMenuItem.Enabled = MaxScript.MaxVersion >= 2011;
            if (!fromSlateMatEditorToolStripMenuItem.Enabled) return;

            // The MaxScript loop walks the Slate editor views and stops at the first view that has
            // nodes, returning that view's node count, or 0 when there are no views or nodes.
            int numMaterials = Maxscript.ExecuteIntMaxscriptQuery(@"(local numViews = SME.GetNumViews();local numMaterials = 0;if (numViews > 0) do for i in 1 to numViews where numMaterials == 0 do        numMaterials += (sme.GetView i).GetNumNodes();numMaterials)");
            fromSlateMatEditorToolStripMenuItem.Enabled = numMaterials > 0;

            // An empty placeholder item is added only when the submenu has none, so its arrow
            // appears without duplicating the entry.
            if (numMaterials > 0 && fromSlateMatEditorToolStripMenuItem.DropDown.Items.Count == 0)
                // dummy text - for Explorer to apper in drop down menu
                fromSlateMatEditorToolStripMenuItem.DropDown.Items.Add(string.Empty);
        }

        private void StandartMaterialEditorDropDown_Opening(object? sender, CancelEventArgs e)
        {
            // Rebuilds only when the placeholder is present, so an already filled list is kept
            // until Activated or the parent's opening resets it.
            if (!IsDefaultItem(fromStandartMatEditorToolStripMenuItem) || MainForm.ExplorerFilesList == null) return;

            fromStandartMatEditorToolStripMenuItem.DropDown.Items.Clear();

            // Materials come from the scene's material editor library node. Only the
            // MaterialListItem entries produce menu items.
            var materialEditorLibrary = MainForm.ExplorerFilesList.TreeView.GetSceneMaterialNode<MaterialEditorLibrary>();

            var matList = (from item in MaxScript.OnNavigateToMaterial(MainForm.ExplorerFilesList, materialEditorLibrary)
                           select item).OfType<MaterialListItem>();

            foreach (var mat in matList)
            {
                var button = new ToolStripMenuItemWithCommand() { Text = mat.DisplayText };
                // Icons are added only in the Materials category. Material and node superclasses
                // get the material icon, and everything else gets the map icon.
                if (MainForm.ExplorerFilesList.TreeView != null && MainForm.ExplorerFilesList.TreeView.Type == AssetCategory.Materials)
                {
                    Image thumbnail = null;
                    if (mat.MaterialInfo.SuperClass.HasAnyEnum(Assets.Properties.MaterialSuperClass.Material, Assets.Properties.MaterialSuperClass.Node))
                        thumbnail = ResourceImages.matDefault;
                    else
                        thumbnail = ResourceImages.mapDefault;

                    button.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                    button.ImageScaling = ToolStripItemImageScaling.SizeToFit;
                    button.Image = thumbnail;
                }

                // Each item carries its own save command bound to that material, so a click saves
                // exactly the entry shown.
                button.AddCommand(new SaveMatFromMatEditor(_plugin, MainForm.ExplorerFilesList, mat));

                fromStandartMatEditorToolStripMenuItem.DropDown.Items.Add(button);
            }
        }
        private void MainForm_Activated(object? sender, EventArgs e)
        {
            // Resetting to the placeholder on activation makes the next opening reread the
            // editor's materials, which may have changed while the form was inactive.
            fromStandartMatEditorToolStripMenuItem.DropDown.Items.Clear();
            fromStandartMatEditorToolStripMenuItem.DropDown.Items.Add("1");
        }

        /// <summary>
        /// True when the drop-down is empty or its first item is the "1" placeholder, which is the
        /// sign that the submenu still needs to be filled.
        /// </summary>
        private bool IsDefaultItem(ToolStripMenuItem parent)
        {
            return (parent.DropDown.Items.Count == 0 || parent.DropDown.Items[0].Text == "1");
        }
        private void SlateMaterialEditorDropDown_Opening(object? sender, CancelEventArgs e)
        {
        }
    }
}
