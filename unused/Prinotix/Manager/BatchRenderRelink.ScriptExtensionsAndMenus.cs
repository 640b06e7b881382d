/*
 * Connects the batch window's controls to the persisted BatchSettings and to MaxScript calls. It
 * covers the post-open script group, the 3D model extension menu, the collect and archive pane,
 * the batch list context menu, and the help and customize menus. Most handlers write a control's
 * new value straight back into BatchSettings, and button handlers build MaxScript command strings
 * around a path passed through MaxScript.GetSafePath. The extension menu depends on a fixed
 * layout: one leading item, the default extensions at positions 1..N, custom extensions after
 * them, and two trailing items. FillExtensions must build that layout before
 * GetModelsExtension(true) trims and refills the custom part.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.Generic;
using Prinotix.IO;
using Prinotix.IO.Password;
using Prinotix.IO.Shell;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Settings;
using Prinotix.MaxLayer;
using Prinotix.MaxLayer.Renderer;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Settings;
using Prinotix.Classes.Extensions;
using Control = System.Windows.Forms.Control;
using DialogResult = System.Windows.Forms.DialogResult;
using TabPage = System.Windows.Forms.TabPage;

namespace Prinotix.Manager
{
    public sealed partial class BatchRenderRelink
    {
        private void PostScriptEnable()
        {
            // The script group is usable only when at least one of rendering, asset tracking or
            // find/replace is switched on for the batch.
            groupBoxUseScript.Enabled = RenderBatchCheckBox.Checked || CheckBoxEnableBatchAssetTracking.Checked ||
                                        CheckBoxBatchFindReplace.Checked;
        }

        private void InitPostScript()
        {
            // The box is set to true before the handler is attached. A stored false then causes a
            // real change that runs ScriptEvents and disables the group's controls, while a stored
            // true raises no event.
            UseScriptCheckBox.Checked = true;
            UseScriptCheckBox.CheckedChanged += ScriptEvents;
            ExecuteScriptButton.Click += ScriptEvents;
            EditScriptButton.Click += ScriptEvents;
            UseScriptCheckBox.Checked = BatchSettings.BatchMode.PostOpenScriptEnable;
            // The text is loaded before TextChanged is subscribed, so restoring the stored path
            // does not write it back into the settings.
            ScriptTextBox.Text = BatchSettings.BatchMode.PostOpenScript;
            ScriptTextBox.TextChanged += ScriptEvents;
            SetScriptFileButton.Click += ScriptEvents;
        }

        /// <summary>
        /// One handler serves all script controls. It picks the branch by type pattern plus
        /// reference equality with the specific field, so other controls of the same type fall
        /// through every case and do nothing.
        /// </summary>
        private void ScriptEvents(object sender, EventArgs e)
        {
            switch (sender)
            {
                case Prinotix.Forms.CheckBox _ when sender.Equals(UseScriptCheckBox):
                    {
                        BatchSettings.BatchMode.PostOpenScriptEnable = UseScriptCheckBox.Checked;
                        // Edit and run need both the enabled box and a legal path. The loop below
                        // then sets every other control in the group box to just the checkbox
                        // state.
                        bool enabled = UseScriptCheckBox.Checked && AssetPath.IsLegalPath(ScriptTextBox.Text);
                        EditScriptButton.Enabled = enabled;
                        ExecuteScriptButton.Enabled = enabled;
                        foreach (Control ctrl in groupBoxUseScript.Controls)
                            if (!ctrl.Equals(UseScriptCheckBox))
                                ctrl.Enabled = UseScriptCheckBox.Checked;
                        break;
                    }

                case Prinotix.Forms.TextBoxEx _ when sender.Equals(ScriptTextBox):
                    {
                        // Only legal paths are persisted. While the user types a partial path the
                        // box shows it, but the settings keep the last legal value.
                        if (AssetPath.IsLegalPath(ScriptTextBox.Text))
                            BatchSettings.BatchMode.PostOpenScript = ScriptTextBox.Text;
                        ExecuteScriptButton.Enabled = EditScriptButton.Enabled = AssetPath.IsLegalPath(ScriptTextBox.Text);
                        break;
                    }

                case Prinotix.Forms.Button _ when sender.Equals(ExecuteScriptButton):
                    {
                        // Existence is checked here because a legal path can still point to a
                        // missing file.
                        if (FileEx.Exists(ScriptTextBox.Text))
                        {
                            string maxscript = MaxScript.GetSafePath(ScriptTextBox.Text);
                            // Calls the MaxScript function PostScriptTest with the script path as
                            // a quoted string argument, in the BR plugin context.
                            MaxScript.OnExecuteMaxScript(string.Format("PostScriptTest \"{0}\";", maxscript), Product.Plugin.BR);
                        }
                        else
                        {
                            MessageBox.Show(this, "File doesn't exist", @"Maxscript", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }

                        break;
                    }

                case Prinotix.Forms.Button _ when sender.Equals(EditScriptButton):
                    {
                        if (FileEx.Exists(ScriptTextBox.Text))
                        {
                            // The MaxScript try/catch swallows any error raised by the editor call
                            // inside Max, so nothing is reported back here.
                            MaxScript.OnExecuteMaxScript(string.Format("try (edit (\"{0}\"))catch()", MaxScript.GetSafePath(ScriptTextBox.Text)), Product.Plugin.BR);
                        }
                        else
                        {
                            MessageBox.Show(this, "File doesn't exist", @"Maxscript", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }

                        break;
                    }

                case Prinotix.Forms.Button _ when sender.Equals(SetScriptFileButton):
                    {
                        var fd = new OpenFileDialog();
                        // The dialog opens in the current script's folder only when that file
                        // exists; otherwise RestoreDirectory and the default location apply.
                        if (FileEx.Exists(ScriptTextBox.Text))
                            fd.InitialDirectory = AssetPath.GetDirectoryName(ScriptTextBox.Text);
                        fd.Filter = @"Maxscript file (*.ms)|*.ms|Encrypted maxscript file (*.mse)|*.mse";
                        fd.RestoreDirectory = true;
                        fd.Multiselect = false;
                        DialogResult result = fd.ShowDialog();
                        // Cancelling returns without touching the text box.
                        if (result != DialogResult.OK) return;
                        if (System.IO.File.Exists(fd.FileName))
                            ScriptTextBox.Text = fd.FileName;
                        break;
                    }
            }
        }

        private List<string> DefaultModelsExtensions
        {
            get
            {
                // Queried from ExtensionsManager on every access. Each loop and Contains check
                // below therefore asks again, and the count must match the default items inserted
                // by FillExtensions.
                return ExtensionsManager.GetDefaultModelsExtensions(true);
            }
        }

        private void FillExtensions()
        {
            var defaultModelsExtensions = DefaultModelsExtensions;

            // Insertion starts at 1 so that the item at index 0 stays first. Defaults then occupy
            // 1..N, which the trimming loop in GetModelsExtension relies on.
            var order = 1;
            foreach (var defaultExtension in defaultModelsExtensions)
            {
                var menuItem = GetMenuItemByExtension(defaultExtension);

                if (menuItem == null) continue;

                contextMenuStrip3dExtension.Items.Insert(order, menuItem);
                order++;
            }
        }

        /// <summary>
        /// Builds one checkable item named after the extension, with Name and Text both equal to
        /// the extension. Its initial check comes from BatchSettings.ModelsExtensions and is false
        /// when the key is missing. Returns null for blank input so callers can skip it.
        /// </summary>
        private ToolStripMenuItem GetMenuItemByExtension(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension)) return null;

            BatchSettings.ModelsExtensions.TryGetValue(extension, out var check);

            var item = new ToolStripMenuItem(extension)
            {
                CheckOnClick = true,
                Name = extension,
                Checked = check,
                ShortcutKeyDisplayString = GetFileDescription(extension),
            };

            item.CheckStateChanged += ToolStripItem_CheckStateChanged;
            return item;

            // Description rules: ".max" gives "3ds Max file". A known proxy class gives the
            // renderer's DisplayName plus " Proxy", or an empty string if no renderer is found.
            // Anything else gives the bare extension plus " file", for example ".abc" becomes "abc
            // file".
            string GetFileDescription(string fileOrExtension)
            {
                if (string.IsNullOrWhiteSpace(fileOrExtension)) return string.Empty;


                // A value starting with '.' is already an extension; any other value is treated as
                // a path and its extension is taken.
                var fileExtension = fileOrExtension[0] == '.' ? fileOrExtension : AssetPath.GetExtension(fileOrExtension);

                if (fileExtension.EqualsIgnoreCase(".max")) return "3ds Max file";

                var proxyClass =  Prinotix.MaxBindings.Plugin.PluginManager.Proxy.GetProxyClass(fileOrExtension);
                if (proxyClass == null) return fileExtension.TrimStart('.') + " file";

                var renderer = Prinotix.MaxBindings.Plugin.PluginManager.Proxy.GetRenderer(proxyClass);
                if (renderer == null) return string.Empty;
                return renderer.DisplayName + " Proxy";
            }
        }

        /// <summary>
        /// With fromcontextMenuStrip set, rebuilds the custom part of the extension menu from the
        /// settings and returns the keys whose menu items are checked. Without it, returns the keys
        /// whose stored value is true and leaves the menu alone. The result is never empty: ".max"
        /// is used as a fallback.
        /// </summary>
        private List<string> GetModelsExtension(bool fromcontextMenuStrip)
        {
            var res = new List<string>();

            // Removes the custom items between the defaults and the two trailing items. For
            // example, with 3 defaults and 8 items, i runs 5 then 4, so indices 4 and 5 go; items
            // 0–3 and 6–7 stay.
            for (var i = contextMenuStrip3dExtension.Items.Count - 3; i > DefaultModelsExtensions.Count; i--)
            {
                contextMenuStrip3dExtension.Items.RemoveAt(i);
            }

            foreach (var filter in BatchSettings.ModelsExtensions)
            {
                if (string.IsNullOrWhiteSpace(filter.Key)) continue;
                try
                {
                    if (fromcontextMenuStrip)
                    {
                        // Default items are looked up by Name, which GetMenuItemByExtension set to
                        // the extension.
                        var foundItems = contextMenuStrip3dExtension.Items.Find(filter.Key, false);
                        ToolStripMenuItem item = null;
                        if (DefaultModelsExtensions.Contains(filter.Key, StringComparer.OrdinalIgnoreCase))
                        {
                            if (foundItems.Length > 0)
                            {
                                item = foundItems[0] as ToolStripMenuItem;
                                if (item != null)
                                {
                                    var check = filter.Value;
                                    // The handler is detached while the stored state is copied in.
                                    // Otherwise the change would run
                                    // ToolStripItem_CheckStateChanged, which calls this method
                                    // again during the sync.
                                    item.CheckStateChanged -= ToolStripItem_CheckStateChanged;
                                    item.Checked = check;
                                    item.CheckStateChanged += ToolStripItem_CheckStateChanged;
                                }
                            }
                        }
                        else
                        {
                            // Custom items were removed above, so they are normally rebuilt here
                            // with their stored check state. If an item of that name still exists,
                            // item stays null and the key is not counted.
                            if (foundItems.Length == 0)
                            {
                                item = GetMenuItemByExtension(filter.Key);
                                if (item == null)
                                    continue;
                                // Inserted at Count - 2 so it lands just before the two trailing
                                // items, whose positions the trimming loop expects.
                                contextMenuStrip3dExtension.Items.Insert(contextMenuStrip3dExtension.Items.Count - 2, item);
                                item.CheckStateChanged += ToolStripItem_CheckStateChanged;
                            }
                        }

                        if (item != null && item.Checked)
                            res.Add(filter.Key);
                    }
                    else
                    {
                        if (filter.Value)
                            res.Add(filter.Key);
                    }
                }
                catch (Exception exception) { MessageBox.Show(this, exception.Message, @"Error"); }
            }

            if (res.Count == 0)
            {
                // With nothing selected, ".max" is stored as checked. The menu path recurses so
                // the .max item is rebuilt or re-checked from the updated settings and counted by
                // the normal logic.
                BatchSettings.ModelsExtensions.AddUnique(".max", true);
                if (fromcontextMenuStrip)
                    return GetModelsExtension(true);
                res.Add(".max");
            }

            return res;
        }

        /// <summary>
        /// Removes every custom (non-default) extension from the settings and hands the list to
        /// ExtensionForm for editing. Each non-default line of its text box is then added back as
        /// checked, so custom extensions that were previously unchecked come back checked. The
        /// dialog's result is not examined, and the lines are read however it was closed.
        /// </summary>
        private void toolStripMenuItemEdit_Click(object sender, EventArgs e)
        {
            var customValues = new List<string>();
            foreach (var filter in BatchSettings.ModelsExtensions)
            {
                if (DefaultModelsExtensions.Contains(filter.Key, StringComparer.OrdinalIgnoreCase)) continue;
                customValues.Add(filter.Key);
            }

            foreach (var customValue in customValues)
            {
                BatchSettings.ModelsExtensions.Remove(customValue);
            }

            var form = new ExtensionForm(customValues);
            form.ShowDialog(this);
            var extensions = form.TextBoxExtension.Lines;
            foreach (var extension in extensions)
            {
                if (DefaultModelsExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase)) continue;
                BatchSettings.ModelsExtensions.AddUnique(extension, true);
            }
        }

        private void contextMenuStrip3dExtension_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            // Clicking an item keeps the menu open so several extensions can be toggled in one
            // visit. Other close reasons, such as clicking outside, still close it.
            e.Cancel = e.CloseReason == ToolStripDropDownCloseReason.ItemClicked;
        }

        private void item_RemoveClick(object sender, EventArgs e)
        {
            // Close() is a programmatic close, not ItemClicked, so the Closing handler lets it
            // through.
            contextMenuStrip3dExtension.Close();
        }

        #region Collect befor archive pane

        /// <summary>
        /// Sizes the search directory grid to the stored entries plus one spare row, with at least
        /// four rows. For example, 2 directories give 4 rows and 5 directories give 6. Every row is
        /// first reset to unchecked, an empty path and a "..." button, then filled in the
        /// dictionary's order.
        /// </summary>
        private void FillSearchGrid()
        {
            SerializableDictionary<string, bool> searchDirs = BatchSettings.SearchSettings.SearchDirs;

            int cnt = searchDirs.Count;

            if (cnt < 4)
                cnt = 4;
            else
                cnt++;

            collectPanel.gridView_search_dir.RowCount = cnt;

            for (int i = 0; i < collectPanel.gridView_search_dir.RowCount; i++)
            {
                // Column 0 is the enabled flag, column 1 the path and column 2 the browse button
                // cell.
                collectPanel.gridView_search_dir[1, i].OwningRow.Height = 19;
                collectPanel.gridView_search_dir[2, i].Value = "...";
                collectPanel.gridView_search_dir[2, i].ToolTipText = "Set Path";
                collectPanel.gridView_search_dir[1, i].Value = "";
                collectPanel.gridView_search_dir[0, i].Value = false;
            }

            int index = 0;
            foreach (var searchDir in searchDirs)
            {
                collectPanel.gridView_search_dir[1, index].Value = searchDir.Key;
                collectPanel.gridView_search_dir[0, index].Value = searchDir.Value;
                index++;
            }

            // The minimum of four rows guarantees Rows[0] exists even with no stored directories.
            collectPanel.gridView_search_dir.Rows[0].Selected = false;
        }

        private void btn_set_path_Click(object sender, EventArgs e)
        {
            // The dialog starts at the current collect path; a blank selection from the dialog is
            // ignored.
            collectPanel.FolderBrowserDialog.SelectedPath = collectPanel.textBoxCollectPath.Text;
            if (collectPanel.FolderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                if (!string.IsNullOrWhiteSpace(collectPanel.FolderBrowserDialog.SelectedPath))
                {
                    collectPanel.textBoxCollectPath.Text = collectPanel.FolderBrowserDialog.SelectedPath;
                }
            }
        }

        private void edt_tx_path_TextChanged(object sender, EventArgs e)
        {
            // Runs on every edit, so the settings follow each keystroke. The tooltip repeats the
            // full text for paths too long to read in the box.
            BatchSettings.MapCollector.CollectPath = collectPanel.textBoxCollectPath.Text;
            toolTip1.SetToolTip(collectPanel.textBoxCollectPath, collectPanel.textBoxCollectPath.Text);
        }

        private void edt_sub_folder_TextChanged(object sender, EventArgs e)
        {
            BatchSettings.MapCollector.SubFolder = collectPanel.textBoxCollectSubdirectory.Text;
            toolTip1.SetToolTip(collectPanel.textBoxCollectSubdirectory, collectPanel.textBoxCollectSubdirectory.Text);
        }

        private void SetRelativePath_Click(object sender, EventArgs e)
        {
            // Writes the literal tokens "<FilePath>" and "<FileName>" into the two boxes instead
            // of a concrete folder.
            collectPanel.textBoxCollectPath.Text = "<FilePath>";
            collectPanel.textBoxCollectSubdirectory.Text = "<FileName>";
        }

        private void TextBoxArchivePath_TextChanged(object sender, EventArgs e)
        {
            BatchSettings.BatchMode.BatchArchivePath = textBoxArchivePath.Text;
            toolTip1.SetToolTip(textBoxArchivePath, textBoxArchivePath.Text);
        }

        private void BtnSetArchivePath_Click(object sender, EventArgs e)
        {
            // The shared FolderBrowserDialog is preselected only with an existing directory.
            // Otherwise it keeps whatever SelectedPath it was last given, possibly the collect
            // path.
            if (AssetDirectory.Exists(textBoxArchivePath.Text))
                collectPanel.FolderBrowserDialog.SelectedPath = textBoxArchivePath.Text;

            var result = collectPanel.FolderBrowserDialog.ShowDialog(this);
            if (result != DialogResult.OK) return;
            
            if (!string.IsNullOrWhiteSpace(collectPanel.FolderBrowserDialog.SelectedPath))
                textBoxArchivePath.Text = collectPanel.FolderBrowserDialog.SelectedPath;
        }

        /// <summary>
        /// Short aliases for controls that live on collectPanel.
        /// </summary>
        private GridSearchDirs SearchDirsGrid => collectPanel.gridView_search_dir;
        private Label SearchDirLabel => collectPanel.search_dir_label;
        private Label LabelMapDir => collectPanel.label_map_dir;
        private Label CollectLabel => collectPanel.collect_label;
        private TextBoxEx CollectSubFolder => collectPanel.textBoxCollectSubdirectory;
        private System.Windows.Forms.Button SetPath => collectPanel.btnSetCollectPath;
        private TextBoxEx CollectPathTextBox => collectPanel.textBoxCollectPath;

        #endregion

        #region BatchContextMenu
        /// <summary>
        /// Finds which visible batch list the menu opened over and enables items from that list's
        /// selection. Expand needs at least one existing directory, Load exactly one existing file
        /// in a File-type list, Remove any selection, and Explore exactly one item. If no list
        /// matches, the items keep their previous states.
        /// </summary>
        private void BatchContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Point location = BatchContextMenu.Bounds.Location;

            var sourceList = GetSourceList(location);
            if (sourceList == null) return;
            bool anyDirectory = sourceList.List.SelectedItems.Cast<ListViewItem>().Any(item => AssetDirectory.Exists(item.Text));

            BatchMenuItemExpandFolder.Enabled = anyDirectory;
            BatchMenuItemExpandFiles.Enabled = anyDirectory;
            BatchMenuItemLoad.Enabled = sourceList.Type == TreeViewType.File &&
                                        sourceList.List.SelectedItems.Count == 1 &&
                                        FileEx.Exists(sourceList.List.SelectedItems[0].Text);
            BatchMenuItemRemove.Enabled = sourceList.List.SelectedItems.Count > 0;
            BatchMenuItemExplore.Enabled = sourceList.List.SelectedItems.Count == 1;
        }
        /// <summary>
        /// The menu's screen location is converted into each visible list's client coordinates, and
        /// the first list containing it is returned. It returns null when the point is over none of
        /// them.
        /// </summary>
        private BatchlistType GetSourceList(Point location)
        {
            foreach (BatchlistType item in _batchListTypes.Values)
            {
                if (!item.List.Visible) continue;
                if (item.List.ClientRectangle.Contains(item.List.PointToClient(location)))
                {
                    return item;
                }
            }

            return null;
        }

        private void BatchContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The menu's location is used again to find the list the command applies to, matching
            // the lookup done on opening.
            Point location = BatchContextMenu.Bounds.Location;
            var sourceList = GetSourceList(location);
            if (sourceList == null || sourceList.List.SelectedItems.Count == 0) return;
            if (e.ClickedItem == BatchMenuItemRemove)
            {
                // Delegates to the list's own Remove button so removal follows that button's
                // existing logic.
                sourceList.Remove.PerformClick();
            }
            else if (e.ClickedItem == BatchMenuItemExplore)
            {
                var paths = sourceList.List.SelectedItems.Cast<ListViewItem>().Select(itm => itm.Text);
                try { ShowSelectedInExplorer.FilesOrFolders(paths); }
                catch (Exception exception)
                {
                   MessageBox.Show(this, exception.Message, e.ClickedItem.Text);
                }
            }
            else if (e.ClickedItem == BatchMenuItemLoad)
            {
                // checkForSave lets the user save or cancel the current scene first. The file is
                // opened with its own units, and the whole call sits in a MaxScript try/catch.
                MaxScript.OnExecuteMaxScript(string.Format("try(if (checkForSave()) do loadMaxFile \"{0}\" useFileUnits:true)catch()", MaxScript.GetSafePath(sourceList.List.SelectedItems[0].Text)), Product.Plugin.BR);
            }
        }

        /// <summary>
        /// The clicked sub-item's Tag holds the expansion depth as an int; items without an int tag
        /// do nothing. Folders or files found under each selected directory are gathered into
        /// fullList, and all of them are added to the list at the end.
        /// </summary>
        private void BatchMenuItemExpand_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            Point location = BatchContextMenu.Bounds.Location;
            var sourceList = GetSourceList(location);
            if (sourceList == null || sourceList.List.SelectedItems.Count == 0 || !(e.ClickedItem.Tag is int))
                return;
            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();
            var expandDepth = (int)e.ClickedItem.Tag;
            var fullList = new List<string>();
            if (sender.Equals(BatchMenuItemExpandFolder))
            {
                foreach (ListViewItem item in sourceList.List.SelectedItems)
                {
                    int cnt = fullList.Count;
                    // For folder expansion, a source entry is removed from the list and from the
                    // batch ini file only when this call added something to fullList.
                    SystemSearch.GetDirectories(item.Text, ref fullList, expandDepth, includeInitial: true);
                    if (cnt != fullList.Count)
                    {
                        IniSettings.DelIniSetting(sourceList.BatchFilesList, sourceList.List.Name, item.Text);
                        item.Remove();
                    }
                }
            }
            else if (sender.Equals(BatchMenuItemExpandFiles))
            {
                // Reads the enabled extensions from the settings alone, so expanding does not
                // rebuild the extension menu.
                var filter = sourceList.GetFileMask(GetModelsExtension(false));
                foreach (ListViewItem item in sourceList.List.SelectedItems)
                {
                    int cnt = fullList.Count;
                    SystemSearch.GetFiles(item.Text, ref fullList, expandDepth, filter, includeInitial: true);
                    // Only full-depth expansion (-1) removes the source folder, and only when some
                    // files have been gathered for this folder.
                    if (expandDepth != -1) continue;
                    if (fullList.Count == cnt) continue;
                    item.Remove();
                    IniSettings.DelIniSetting(sourceList.BatchFilesList, sourceList.List.Name, item.Text);
                }
            }
            // addAlways is set so every gathered path is added to the list.
            sourceList.AddItems(fullList.ToArray(), addAlways: true);
        }
        private void ToolStripItem_CheckStateChanged(object sender, EventArgs e)
        {
            // The item's Text is the extension key, so its new check state is stored under that
            // key. The menu is then resynchronised from the settings.
            if (!(sender is ToolStripMenuItem toolStripMenuItem)) return;
            BatchSettings.ModelsExtensions.AddUnique(toolStripMenuItem.Text, toolStripMenuItem.Checked);
            GetModelsExtension(true);
        }
        private void contextMenuStrip3dExtension_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Resyncs the extension menu with the settings each time it opens.
            GetModelsExtension(true);
        }

        private void button3dExtension_Click(object sender, EventArgs e)
        {
            // Opens the extension menu directly under the button's bottom-left corner.
            contextMenuStrip3dExtension.Show(button3dExtension, 0, button3dExtension.Height);
        }
        #endregion

        #region Menu

        /// <summary>
        /// Builds Root\Help\{plugin}_en{extension}. When the .chm is missing, it falls back to the
        /// BR plugin's .pdf, which is returned whether or not it exists. The second call uses
        /// ".pdf", so the recursion stops after one step.
        /// </summary>
        private string GetHelpFile(string plugin, string extension = ".chm")
        {
            string fileName = AssetPath.Combine(_commonProperties.Paths.Root, $"Help\\{plugin}_{"en"}{extension}");
            if (!System.IO.File.Exists(fileName) && extension == ".chm")
            {
                return GetHelpFile(Product.Plugin.BR.GetName(), ".pdf");
            }
            return fileName;
        }

        private void Menu_Item_Help_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == HelpMenuItem)
            {
                var helpDocFile = GetHelpFile(Product.Plugin.BR.ToString());
                try
                {
                    // Opens the help file with the viewer Windows associates with its type; any
                    // failure is shown in a message box.
                    System.Diagnostics.Process.Start(helpDocFile);
                }
                catch (Exception exception)
                {
                    MessageBox.Show(this, exception.Message, @"Open Help File");
                }
            }
            else if (e.ClickedItem == VideoTutorsMenuItem)
            {
                try { System.Diagnostics.Process.Start(WebInfo.GetVideo(74)); }
                catch (Exception exception)
                {
                   MessageBox.Show(this, exception.Message, @"Open the link");
                }
            }
            else if (e.ClickedItem == ActivateMenuItem)
            {
                MaxScript.OnStartScriptFile(AssetPath.Combine(_commonProperties.Paths.Root, "Services\\Registration.mse"), Plugin);
            }
            else if (e.ClickedItem == SupportRequestMenuItem)
            {
                // Runs the "{Plugin}_Support" macro from the "Prinotix" macro category; the update
                // check below follows the same pattern.
                MaxScript.OnExecuteMaxScript(string.Format("macros.run \"{0}\" \"{1}_Support\"", "Prinotix", Plugin));
            }
            else if (e.ClickedItem == ChekUpdateMenuItem)
            {
                MaxScript.OnExecuteMaxScript(string.Format("macros.run \"{0}\" \"{1}_Check_Updates\"", "Prinotix", Plugin));
            }
            else if (e.ClickedItem == AboutMenuItem)
            {
                MaxScript.OnStartScriptFile(AssetPath.Combine(_commonProperties.Paths.Root, "Services\\AboutShow.mse"), Plugin);
            }
        }

        private string GetVersion(string settingsPath, string section)
        {
            // Reads the "Version" key of the given section from Version.ini in the given folder.
            return IniSettings.GetIniSetting(AssetPath.Combine(settingsPath, "Version.ini"), section, "Version");
        }
        #endregion

        #region Customize

        private void customizeToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // The log check mark defaults to on when no preference has been stored yet.
            keepALogFileMenuItem.Checked = BatchSettings.Preferences.GetSetting(PrefNames.BatchLogNeeded, true);
            useDarkThemeToolStripMenuItem.Checked = UseDarkTheme;
        }

        private void Log_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var menuItem = e.ClickedItem as ToolStripMenuItem;
            if (menuItem == null) return;
            if (e.ClickedItem == keepALogFileMenuItem)
            {
                // The check mark is flipped here and the new state stored as the BatchLogNeeded
                // preference.
                menuItem.Checked = !menuItem.Checked;

                BatchSettings.Preferences.AddSetting(PrefNames.BatchLogNeeded, menuItem.Checked);
            }
            else if (e.ClickedItem == openLogDirectoryMenuItem)
            {
                var logDirectory = AssetPath.Combine(_commonProperties.Paths.Root, "Temp\\Log");
                try
                {
                    // explorer.exe is taken from the parent of the system directory, for example
                    // C:\Windows\System32 gives C:\Windows\explorer.exe. The log folder is passed
                    // as its argument.
                    System.Diagnostics.Process.Start(AssetPath.Combine(
                            AssetPath.GetDirectoryName(Environment.SystemDirectory),
                            "explorer.exe"),
                        logDirectory);
                }
                catch (Exception exception)
                {
                    MessageBox.Show(this, exception.Message, @"Error");
                }
            }
        }

        private void customizeToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == useDarkThemeToolStripMenuItem)
            {
                // Flips the global theme flag, mirrors it into this form's UseDarkTheme, and
                // raises the theme-changed event so subscribers can repaint.
                ColorTheme.UseDarkTheme = !ColorTheme.UseDarkTheme;
                UseDarkTheme = ColorTheme.UseDarkTheme;
                ColorTheme.OnThemeChanged(this, EventArgs.Empty);
            }
            else if (e.ClickedItem == renderSettingsToolStripMenuItem)
            {
                RenderSettingsDialog();
            }
            else if (e.ClickedItem == preferencesToolStripMenuItem)
            {
                // Preferences are read from the folder that holds the batch configuration file.
                var settingPath = AssetPath.GetDirectoryName(_batchConfigFile);
                var preferences = new PreferencesForm(Product.Plugin.BR, settingPath, _commonProperties);
                preferences.ShowDialog(this);
            }
        }

        private void RenderSettingsDialog()
        {
            // The script file is started first so that StartBatchToolPreferences is defined before
            // the next line calls it.
            MaxScript.OnStartScriptFile(
                AssetPath.Combine(_commonProperties.Paths.Root, "BatchToolPreferences.mse"),
                Product.Plugin.BR);
            MaxScript.OnExecuteMaxScript("StartBatchToolPreferences fromBatch:true");
        }

        private void RenderSettings_Click(object sender, EventArgs e)
        {
            RenderSettingsDialog();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Releases the designer's component container when disposing managed resources, then
            // lets the base class dispose the form.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
