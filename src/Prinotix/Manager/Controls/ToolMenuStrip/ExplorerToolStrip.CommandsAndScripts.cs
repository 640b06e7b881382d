/*
 * Routes the explorer tool strip's buttons and menu items to actions: some fetch a command from
 * CommandManager by name and run it, others pass the files list and its selected items to
 * MaxScript entry points. Most handlers first check for a list or scene selection and show a
 * message box when there is none. MainForm_CategoryChanged sets which items are visible for the
 * active asset category and fills the filter box's autocomplete history. User-defined toolbar
 * items are rebuilt from InterfaceElement data, with the element stored in each item's Tag. Event
 * subscriptions are removed when the handle is destroyed and when the control is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.ImageStorage;
using Prinotix.Manager.Commands;
using static Prinotix.Manager.Extensions;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using MaxExplorerBindings;
using ExplorerUtilities = MaxExplorerBindings.ExplorerUtilities;
using FilterSettings = Prinotix.Configuration.FilterSettings;
using ListView = System.Windows.Forms.ListView;
using Shortcut = Prinotix.Configuration.Shortcut;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    using Localization = Prinotix.Manager.Localization.Properties.Resources;
    public partial class ExplorerToolStrip : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// When a command reports a change, a visible command shows its message on the main form
        /// and is re-enabled; an invisible command is left untouched.
        /// </summary>
        private void Command_Changed(object sender, EventArgs e)
        {
            var command = (AbstractCommand)sender;
            if (command == null || !command.Visible) return;
            command.DisplayMessage(MainForm);
            command.Enabled = true;
        }

        #region ExplorerMenuStrip

        /// <summary>
        /// Checks the scene selection before calling into MaxScript, so the replace action never
        /// starts with an empty selection set.
        /// </summary>
        private void replace_object_menuitem_Click(object sender, EventArgs e)
        {
            var selectedNodes = ExplorerUtilities.GetSelectedNodesFromScene();
            // If there are no nodes in the selection set the display message that notifies the user to make a selection
            if (selectedNodes.Length == 0)
            {
                var message = Localization.ExplorerToolStrip_SelectionSetEmptyMessage;
                MessageBox.Show(MainForm, message, Localization.ExplorerToolStrip_ReplaceSelectionCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            MaxScript.OnReplaceSelectionFromScene(MainForm, true);
        }

        /// <summary>
        /// Does nothing if the GUI replace command is not registered; otherwise DisplayMessage runs
        /// after Execute, the same order the other command buttons in this class use.
        /// </summary>
        private void replace_object_button_ButtonClick(object sender, EventArgs e)
        {
            var command = CommandManager.GetCommand(_plugin, CommandNames.ReplaceSelectionFromSceneGui);
            if (command == null) return;
            command.Execute();
            command.DisplayMessage(MainForm);
        }

        /// <summary>
        /// Merges the selected model files into the scene: the selection is filtered to the Models
        /// category, a large batch asks for confirmation, MaxScript filters the list further, and
        /// each remaining item is inserted.
        /// </summary>
        private void MergeObjectsToScene_ButtonClick(object sender, EventArgs e)
        {
            var listView = MainForm.ExplorerFilesList;
            if (listView == null || listView.IsDisposed) return;

            var explorerFilesSelectedItems = listView.SelectedShellItems
                .Where(item => ItemsFilter.FilterItem(AssetCategory.Models, item)).ToList();

            // The prompt appears only above ten items: 10 selected models merge without asking, 11
            // ask, and Cancel or closing the dialog stops the merge.
            if (explorerFilesSelectedItems.Count > 10)
            {
                var message = Localization.ExplorerToolStrip_TooManyFilesMessage;
                if (MessageBox.Show(MainForm, message, Localization.ExplorerToolStrip_TooManyFilesCaption,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.OK)
                    return;
            }
            // The items are cast to ListViewItem for OnFilterDragDropItems, and whatever that list
            // holds after the call replaces the selection, so the count check below sees the
            // filtered result.
            var list = explorerFilesSelectedItems.Cast<ListViewItem>().ToList();
            MaxScript.OnFilterDragDropItems(listView, list);
            explorerFilesSelectedItems.Clear();
            explorerFilesSelectedItems.AddRange(list.Cast<ListItemBase>());

            // This check runs after filtering, so "nothing selected" and "everything filtered out"
            // both end with the same message.
            if (explorerFilesSelectedItems.Count == 0)
            {
                var message = Localization.ExplorerToolStrip_SelectFilesToMergeMessage;
                MessageBox.Show(MainForm, message, Localization.ExplorerToolStrip_MergeCaption, 
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // Each item gets its own DragData, built against the list's current node, and a
            // separate OnInsertModel call.
            foreach (var listItem in explorerFilesSelectedItems)
            {
                var data = new DragData(listView.CurrentNode, listItem, true);
                MaxScript.OnInsertModel(listView, data);
            }
        }

        #endregion
        #region SaveExportSelectedItem

        private void SaveExportSelectedItem_ButtonClick(object sender, EventArgs e) {
            var command = GetSaveSelectionCommand();
            if (command == null) return;
            command.Execute();
            command.DisplayMessage(MainForm);
        }

        /// <summary>
        /// Returns the registered save-selection command, or creates one bound to the explorer
        /// files list and registers it, so later calls get that same instance back.
        /// </summary>
        private AbstractCommand GetSaveSelectionCommand() {
            var command = CommandManager.GetCommand(_plugin, CommandNames.SaveSelectionToFile);
            if (command != null) return command;
            command = new SaveSelectionToFile(_plugin, MainForm.ExplorerFilesList);
            CommandManager.Register(command, false);
            return command;
        }

        /// <summary>
        /// Only the first selected item is used, and its name must end in ".max" in any letter
        /// case. For example, "Chair.MAX" passes and "chair.fbx" shows the message.
        /// </summary>
        private void update_selected_file_menuitem_Click(object sender, EventArgs e) {
            var item = MainForm.ExplorerFilesList.GetSelectedItem(0);
            if (item == null || !item.Name.EndsIgnoreCase(".max")) {
                // If there previous selection was invalid notify the user
                var message = Localization.ExplorerToolStrip_SelectOneMaxFileMessage;
                MessageBox.Show(MainForm, message, Localization.ExplorerToolStrip_ReplaceSelectionCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // The default filename is set before the save button's click is raised, so the save
            // command runs with this file's name already in the merge options.
            MainForm.PluginContext.Config.MergeOptions.DefaultFilename = item.Name;
            SaveExportSelectedItem.PerformButtonClick();
        }

        private void assign_ButtonClick(object sender, EventArgs e)
        {
            var command = CommandManager.GetCommand(_plugin, CommandNames.AssignToSelection);
            if (command == null) return;
            command.Execute();
            command.DisplayMessage(MainForm);
        }

        #endregion
        #region explorerTexturesFilter

        /// <summary>
        /// Shared by several texture menu items: the clicked item is the sender, and its Tag names
        /// the MaxScript command to run on the selected file names.
        /// </summary>
        private void textures_Click(object sender, EventArgs e)
        {
            var listView = MainForm.ExplorerFilesList;
            if (listView == null || listView.IsDisposed) return;

            var button = (ToolStripMenuItem)sender;

            if (listView.SelectedIndices.Count < 1)
            {
                MessageBox.Show(this, Localization.ExplorerToolStrip_PleaseSelectFilesMessage, button.Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // Only the textures_to_selection item also needs objects selected in the scene; the
            // other texture items need just a list selection.
            if (button == textures_to_selection && ExplorerUtilities.GetSelectedNodesFromScene().Length < 1)
            {
                MessageBox.Show(this, Localization.ExplorerToolStrip_PleaseSelectObjectsMessage, button.Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            } 

            // An item whose Tag is not a MaxScriptCommands value passes the checks above but sends
            // nothing to MaxScript.
            if (button.Tag is MaxScriptCommands)
            {
                var command = (MaxScriptCommands)button.Tag;
                var filenames = listView.SelectedShellItems.Select(item => item.Name);
                MaxScript.OnMaxScriptCommand(listView, command, filenames.ToArray());
            }
        }

        private void textures_settings_Click(object sender, EventArgs e)
        {
            // Shows the PBR texture settings as a modal dialog owned by the main form, using the
            // plugin's settings path.
            var form = new PbrTexturesSettingsForm(MainForm.PluginContext.Paths.Settings, 0, MainForm.Plugin) { Owner = MainForm };
            form.ShowDialog(MainForm);
        }

        #endregion

        #region explorer_material_button

        /// <summary>
        /// Sends the selected materials to MaxScript with the FilterMaterialLibraries command. This
        /// item is visible only in the Materials category, and Cast expects every selected item to
        /// be a MaterialListItem.
        /// </summary>
        private void explorer_place_mat_to_medit_Click(object sender, EventArgs e)
        {
            var listView = MainForm.ExplorerFilesList;
            if (listView == null || listView.IsDisposed) return;

            if (listView.SelectedIndices.Count == 0)
            {
                MessageBox.Show(this, Localization.ExplorerToolStrip_PleaseSelectItemsInListMessage,
                    explorer_place_mat_to_medit.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            var materials = listView.SelectedShellItems.Cast<MaterialListItem>();
            MaxScript.OnMaxScriptCommand(listView, MaxScriptCommands.FilterMaterialLibraries, materials.ToArray());
        }

        #endregion

        #region Event for MainForm

        private void ExplorerFilesList_NavigationComplete(object sender, NavigationCompleteEventArgs e)
        {
            // The chained assignment gives both items one value: true only when the navigated node
            // is a MaterialLibrary of type Mat. A null node makes the pattern match false.
            fromStandartMatEditorToolStripMenuItem.Enabled = save_obj_mat_to_library.Enabled = e.CurrentNode is MaterialLibrary library && library.Type == MatLIbType.Mat;
            // A null node gives a null tree view, which differs from CurrentTreeView and so takes
            // the first branch.
            var treeView = e.CurrentNode?.TreeView;
            // When navigation happened outside the current tree view, that view's selection is
            // cleared. Otherwise the category tree's selection is cleared, unless the category
            // tree is the one navigated.
            if (treeView != CurrentTreeView)
            {
                CurrentTreeView.SelectedNode = null;
                CurrentTreeView.ClearSelectedNodes();
                return;
            }

            if (MainForm.CurrentCategoryInfo == null || treeView == MainForm.CurrentCategoryInfo.CatTreeView) return;
            MainForm.CurrentCategoryInfo.CatTreeView.SelectedNode = null;
            MainForm.CurrentCategoryInfo.CatTreeView.ClearSelectedNodes();
        }

        private void MainForm_CategoryChanged(object sender, TabChangeEventArgs e)
        {
            // Isolation is reset before any visibility changes for the new category.
            ResetIsolation();

            // Menu item for materials
            explorer_material_button.Visible = explorer_place_mat_to_medit.Visible = toolStripSeparator8.Visible = save_obj_mat_to_library.Visible = fromStandartMatEditorToolStripMenuItem.Visible = e.NewCategory == AssetCategory.Materials;
            // The save/export, merge and replace buttons appear together, only for the Models
            // category.
            SaveExportSelectedItem.Visible = MergeObjectsToScene.Visible = replace_object_button.Visible = e.NewCategory == AssetCategory.Models;

            //==================================
            // Filters
            //==================================
            // new filter button
            modelsByExtensionsFilter.Visible = e.NewCategory == AssetCategory.Models;
            explorerTexturesFilter.Visible = e.NewCategory == AssetCategory.Textures;
            // With the filter strip shown, the texture filter's check state follows the category's
            // AssetFilter flags and the buttons are refreshed. With it hidden, every AssetFilter
            // value except Extension is set to ignored.
            if (FilterModelsMenuStrip.Visible)
            {
                modelsByExtensionsFilter.Visible = e.NewCategory == AssetCategory.Models;
                explorerTexturesFilter.Visible = e.NewCategory == AssetCategory.Textures;
                var info = MainForm.CurrentCategoryInfo;
                // Checked mirrors whether the category's AssetFilter includes the Textures flag,
                // and is set only while the texture filter is visible.
                if (info != null && explorerTexturesFilter.Visible)
                    explorerTexturesFilter.Checked = info.AssetFilter.HasFlag(AssetCategory.Textures);
                UpdateButtonsState(MainForm.ExplorerFilesList.CurrentNode, e.NewCategory);
            }
            // disable filter
            else
            {
                // Walks every value of the AssetFilter enum, so a value added later is ignored
                // here as well, unless it is Extension.
                foreach (FilterSettings.AssetFilter filter in Enum.GetValues(typeof(FilterSettings.AssetFilter)))
                {
                    if (filter == FilterSettings.AssetFilter.Extension) continue;
                    _properties.Config.AssetFilters.IgnoreFilter(filter, true);
                }
            }
            //==================================

            textures_settings.Visible = e.NewCategory == AssetCategory.Textures;
            MassConvertImagesItem.Visible = e.NewCategory == AssetCategory.Textures;

            textures_to_selection.Visible = textures_as_material_to_medit.Visible = textures_as_textures_to_medit.Visible = e.NewCategory == AssetCategory.Textures;

            explorer_IES_button.Visible = e.NewCategory == AssetCategory.IES;

            // load filter history
            TextBoxFilter.AutoCompleteCustomSource.Clear();
            // The history is cleared first and then refilled, so switching categories many times
            // does not stack repeated entries.
            TextBoxFilter.AutoCompleteCustomSource.AddRange(GetRecentFilter().ToArray());

            // Update ToolBar User Item States
            foreach (ToolStripItem item in ExplorerMenuStrip.Items)
            {
                // User toolbar items stay visible only when their element lists the new category;
                // an element with a null Category is always hidden.
                if (!(item.Tag is InterfaceElement element)) continue;
                item.Visible = element.Category != null && element.Category.Contains(e.NewCategory);
            }
        }

        #endregion

        private void MassRenameItem_Click(object sender, EventArgs e)
        {
            if (NoSelectionMessage(MassRenameItem)) return;

            var command = CommandManager.GetCommand(MainForm.Plugin, CommandNames.MassRename);
            if (command == null) return;
            // The using block ends the target scope right after Execute returns, so the toolbar
            // target for the current list applies only to this rename run.
            using (TreeCommandTargetState.Scope(TreeCommandTarget.ForControl(MainForm.CurrentList, CommandInvocation.Toolbar)))
                command.Execute();
        }

        private void MassConvertImagesItem_Click(object sender, EventArgs e)
        {
            if (NoSelectionMessage(MassConvertImagesItem)) return;

            var convertimages = new ConvertImages(MainForm.CurrentList);
            convertimages?.Execute();
        }

        /// <summary>
        /// Returns true after showing the warning, so callers can write "if
        /// (NoSelectionMessage(item)) return;". The item's text is used as the caption.
        /// </summary>
        private bool NoSelectionMessage(ToolStripItem item)
        {
            // if nothing is selected give a warning message
            if (CurrentList.SelectedIndices.Count == 0)
            {
                MessageBox.Show(MainForm, Localization.ExplorerToolStrip_ToProceedSelectItemsMessage, item.Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Handles the customize dialog's static update event. An event for another plugin is
        /// ignored by the Equals check. MainForm is re-enabled here after Item_MouseDown disabled
        /// it for the dialog.
        /// </summary>
        private void UserCustomizeInterface_OnUpdateInterfaceElements(object sender, EventArgs e)
        {
            var userInterface = (UserCustomizeInterface)sender;
            if (!MainForm.Plugin.Equals(userInterface.Plugin)) return;

            MainForm.Enabled = true;
            // When the event comes from another UserCustomizeInterface instance, its elements are
            // copied into this tool strip's own instance before the toolbar is rebuilt.
            if (_customizeInterface != userInterface)
                _customizeInterface.Update(userInterface.InterfaceElements.ToArray(), true);

            UpdateToolBarUserScripts(userInterface.InterfaceElements);
        }
        /// <summary>
        /// Removes every item tagged with an InterfaceElement, then adds one item per element
        /// marked for the toolbar and syncs command shortcuts along the way.
        /// </summary>
        private void UpdateToolBarUserScripts(IEnumerable<InterfaceElement> elements)
        {
            // remove old items
            foreach (var item in ExplorerMenuStrip.Items.Cast<ToolStripItem>().ToList())
            {
                if (item.Tag is InterfaceElement)
                    ExplorerMenuStrip.Items.Remove(item);
            }

            // create items
            foreach (var element in elements)
            {
                // The pattern match also skips an element whose CommandName is null.
                if (element.CustomizeType.HasFlag(Customize.Command) && element.CommandName is CommandNames name)
                {
                    var currentCommand = CommandManager.GetCommand(_plugin, name);
                    if (currentCommand != null)
                    {
                        // The shortcut is written only when it differs from the element's shortcut
                        // key.
                        if (currentCommand.ShortcutKeys != element.Shortcut.Key)
                            currentCommand.ShortcutKeys = element.Shortcut.Key;
                    }
                }
                // Shortcut syncing happens before this check, so elements kept off the toolbar
                // still update their command's shortcut.
                if (!element.DisplayOnToolbar) continue;
                var item = new ToolStripMenuItem(element.DisplayText);
                item.ToolTipText = element.DisplayText; // for some reason the text is cut
                // With an icon, the item shows only the unscaled sized image and keeps its text as
                // a tooltip; without one, it shows the text.
                if (element.Icon != null)
                {
                    item.DisplayStyle = ToolStripItemDisplayStyle.Image;
                    item.Image = element.GetSized();
                    item.ImageScaling = ToolStripItemImageScaling.None;
                }
                toolTip1.SetToolTip(item);
                item.Tag = element;
                // Visibility uses the current tree view's type, matching the rule
                // MainForm_CategoryChanged applies on later category switches.
                item.Visible = element.Category != null && element.Category.Contains(CurrentTreeView.Type);
                item.Click += StartUserScript;
                item.MouseDown += Item_MouseDown;
                ExplorerMenuStrip.Items.Add(item);
            }

            // A final pass recomputes visibility for every tagged item, checking both
            // DisplayOnToolbar and the current tree type.
            foreach (ToolStripItem item in ExplorerMenuStrip.Items)
            {
                if (!(item.Tag is InterfaceElement element)) continue;
                item.Visible = element.DisplayOnToolbar && element.Category != null && element.Category.Contains(CurrentTreeView.Type);
            }
        }

        /// <summary>
        /// Right-clicking a user toolbar item opens a new context menu with Remove and Customize
        /// entries; other mouse buttons fall through to the normal click.
        /// </summary>
        private void Item_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            var itemParent = (ToolStripMenuItem)sender;

            var contextMenu = new ContextMenuStrip();
            var item = contextMenu.Items.Add(Localization.Common_Remove);
            // Customize opens a modal dialog over only the customizable shortcuts, with the main
            // form disabled while it is open. Afterwards each shortcut goes back to
            // CommandManager.
            contextMenu.Items.Add(Localization.BatchRelink_Customize).Click += (a, b) =>
            {

                var customizeInterface = new UserCustomizeInterface(MainForm.PluginContext.Paths.Settings, MainForm.Plugin);
                var shortcuts = new List<Shortcut>();
                foreach (var sct in CommandManager.Shortcuts)
                {
                    if (!sct.Customizable) continue;
                    shortcuts.Add(sct);
                }

                var saveSettings = new CustomizeInterfaceForm(customizeInterface, MainForm.CurrentTreeView.Type, shortcuts);
                MainForm.Enabled = false;
                saveSettings.ShowDialog(MainForm);
                foreach (var shrt in shortcuts)
                {
                    CommandManager.UpdateShortcut(shrt);
                    // update the delete
                    if (shrt.Key == System.Windows.Forms.Keys.Delete && shrt.Enabled)
                        MainForm.PluginContext.Config.FormSettings.DisableDeleteKey = false;
                }
            };

            // After confirmation, the element is marked off the toolbar, written back at its
            // index, saved, and its item removed. The command or script itself is left alone.
            item.Click += (a, b) =>
            {
                if (MessageBox.Show(Localization.ExplorerToolStrip_RemoveItemFromToolbarMessage,
                    Localization.CustomizeInterface_RemoveItem, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    var element = (InterfaceElement)itemParent.Tag;
                    var index = _customizeInterface.InterfaceElements.IndexOf(element);
                    element.DisplayOnToolbar = false;
                    _customizeInterface.Update(index, element);
                    _customizeInterface.SaveUserScripts();
                    ExplorerMenuStrip.Items.Remove(itemParent);
                }
            };
            // The theme colours are applied before the menu opens at the cursor.
            ColorTheme.UpdateContextMenuColor(contextMenu);
            contextMenu.Show(Control.MousePosition);
        }

        /// <summary>
        /// Runs a user toolbar item. An element with the Path flag starts its script file and
        /// returns, so it never reaches the command branch, even if it also has a command name.
        /// </summary>
        private void StartUserScript(object sender, EventArgs e)
        {
            if (!((sender as ToolStripMenuItem)?.Tag is InterfaceElement interfaceElement)) return;
            if (interfaceElement.CustomizeType.HasFlag(Customize.Path)) // Tool
            {
                MaxScript.OnStartScriptFile(interfaceElement.Path, _plugin, false);
                return;
            }
            // Action
            var command = CommandManager.GetCommand(_plugin, (CommandNames)(interfaceElement.CommandName));
            // The null-conditional call skips a command name that has no registered command.
            command?.Execute();
        }


        /// <summary>
        /// Detaches the category handler when the handle goes away, so MainForm no longer calls
        /// into this control.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Unsubscribe when control is destroyed
            if(MainForm != null)
                MainForm.CategoryChanged -= MainForm_CategoryChanged;
            base.OnHandleDestroyed(e);
        }

        internal void AddFileDropDown(ToolStripSplitButton openFileDropDown)
        {
            // The drop-down goes right after SeparatorTools. If the separator is not in the strip,
            // IndexOf gives -1 and the drop-down goes first.
            var index = ExplorerMenuStrip.Items.IndexOf(SeparatorTools) + 1;
            ExplorerMenuStrip.Items.Insert(index, openFileDropDown);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            // A closed window's tool strip takes no more of the customize dialog's changes.
            Forms.UserCustomizeInterface.OnUpdateInterfaceElements -= UserCustomizeInterface_OnUpdateInterfaceElements;
            base.Dispose(disposing);
        }
    }
}
