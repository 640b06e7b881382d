/*
 * Runs one of the batch window's three file lists (models, materials or IES files), binding a
 * ListView, its add-folder, add-files and remove buttons, and an include checkbox to an INI file
 * kept beside the batch config file. The constructor picks the controls by TreeViewType, wires
 * their events, restores the include checkbox from the batch settings' ProcessCategory dictionary
 * and fits the single column. Paths enter through AddItems, either from the dialogs, which also
 * write them to the list's INI section, or from UpdateList, which reads the paths and their
 * checked states back. Check changes and removals write through to that same section, and the
 * group box caption tracks the item count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.Forms.WinApi;
using Prinotix.Manager.Settings.Extensions;
using Prinotix.Settings;
using MatLibType = Prinotix.Manager.Settings.Extensions.MatLIbType;

namespace Prinotix.Manager
{
    using Classes.Extensions;
    using IO;

    // Extended GroupBox Logic
    public sealed partial class BatchRenderRelink : MetroForm
    {
        /// <summary>
        /// One instance per category; the paths live in the ListView and the INI file, and this
        /// class only moves them between the two.
        /// </summary>
        private class BatchlistType : IDisposable
        {
            private readonly BatchRenderRelink _parentForm;
            /// <summary>
            /// Indices that were selected when the list's parent was last disabled, replayed when
            /// it is enabled again; it starts empty so the first enable restores nothing.
            /// </summary>
            private int[] _selectedIndices;

            public BatchlistType(TreeViewType type, BatchRenderRelink parentForm)
            {
                _parentForm = parentForm;
                Type = type;
                // All three instances share this file; each keeps its paths in its own section,
                // keyed by List.Name.
                BatchFilesList = Path.Combine(AssetPath.GetDirectoryName(parentForm._batchConfigFile), Resources.Properties.Resources.BatchFilesList);

                // Only these three categories are mapped; any other value leaves the control
                // properties null, and the subscription below would then throw.
                switch (Type)
                {
                    case TreeViewType.ModelsFolders:
                        ParentGroupBox = parentForm.groupBoxModel;
                        AddFolder = parentForm.AddModelsFolder;
                        AddFiles = parentForm.AddModelFiles;
                        Remove = parentForm.RemoveModelFolders;
                        DisplayListCheckBox = parentForm.chkIncludeModels;
                        List = parentForm.ModelFolders;
                        break;
                    case TreeViewType.MaterialsFolders:
                        ParentGroupBox = parentForm.groupBoxMaterial;
                        AddFolder = parentForm.AddMaterialsFolder;
                        AddFiles = parentForm.AddMaterialFiles;
                        Remove = parentForm.RemoveMaterialFolders;
                        DisplayListCheckBox = parentForm.chkIncludeMaterials;
                        List = parentForm.MaterialFolders;
                        break;
                    case TreeViewType.IESFolders:
                        ParentGroupBox = parentForm.groupBoxIES;
                        AddFolder = parentForm.AddIesFolder;
                        AddFiles = parentForm.AddIesFiles;
                        Remove = parentForm.RemoveIesFolders;
                        DisplayListCheckBox = parentForm.chkIncludeIES;
                        List = parentForm.IesFolders;
                        break;
                }

                DisplayListCheckBox.CheckedChanged += DisplayListCheckBox_CheckedChanged;

                // Look into dictionary for values
                parentForm.BatchSettings.BatchMode.ProcessCategory.TryGetValue(Type, out var isChecked);
                // TryGetValue yields false for a missing category, so the box starts unchecked;
                // the handler is already attached, so a change to true writes the value straight
                // back through AddUnique.
                DisplayListCheckBox.Checked = isChecked;

                List.Tag = type;
                // This name is the INI section key; for ModelsFolders it becomes
                // "ModelsFoldersFolders".
                List.Name = $"{type}Folders";
                AddFolder.Click += AddFolder_Click;
                AddFiles.Click += AddFiles_Click;
                Remove.Click += Remove_Click;
                List.ItemCheck += List_ItemCheck;
                List.KeyUp += List_KeyUp;

                _selectedIndices = Array.Empty<int>();
                List.Parent.EnabledChanged += Parent_EnabledChanged;

                // Runs the size handler once so the column fits now; the removal before adding
                // keeps the handler from being attached twice.
                List_SizeChanged(List, EventArgs.Empty);
                List.ClientSizeChanged -= List_SizeChanged;
                List.ClientSizeChanged += List_SizeChanged;
                // Applies the colour and selection rules for the parent's current enabled state.
                Parent_EnabledChanged(List.Parent, EventArgs.Empty);
            }


            /// <summary>
            /// For some reason ListView does not save the "Selected" item after losing focus. So I save those for later
            /// and restore them back
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void Parent_EnabledChanged(object sender, EventArgs e)
            {
                // When enabled, the normal colour comes back and the stored indices are
                // reselected, skipping any that fall outside the current item count because items
                // may have been removed meanwhile. When disabled, the text is dimmed against the
                // list's back colour, and the selection is saved and then cleared.
                if (((Control)sender).Enabled)
                {
                    List.ForeColor = ColorTheme.ForeColor;
                    if (_selectedIndices.Length != 0)
                    {
                        List.SuspendDrawing();
                        foreach (var i in _selectedIndices)
                        {
                            if (i >= 0 & i < List.Items.Count)
                                List.Items[i].Selected = true;
                        }
                        List.ResumeDrawing();
                    }
                }
                else
                {
                    List.ForeColor = ColorTheme.GetDisabledColor(ColorTheme.ForeColor, ColorTheme.GetBackColor(List));
                    _selectedIndices = List.SelectedIndices.Cast<int>().ToArray();
                    List.SelectedItems.Clear();
                }
            }
            
            private GroupBox ParentGroupBox { get; set; }
            private Button AddFolder { get; set; }
            private Button AddFiles { get; set; }
            public TreeViewType Type { get; private set; }

            /// <summary>
            /// Builds a regex alternation anchored at the end of the name; model extensions ".max"
            /// and ".fbx" give "\.max$|\.fbx$" after the trailing "|" is trimmed. The models case
            /// needs the extension list and throws on null, and an empty list yields an empty mask,
            /// which matches every name. The other categories ignore the argument.
            /// </summary>
            public string GetFileMask(IEnumerable<string> modelsExtension = null)
            {
                string mask = null;

                switch (Type)
                {
                    case TreeViewType.ModelsFolders:
                        mask = string.Empty;
                        foreach (var ext in modelsExtension ?? throw new NullReferenceException())
                        {
                            mask += $"{Regex.Escape(ext)}$|";
                        }

                        mask = mask.TrimEnd('|');
                        break;

                    case TreeViewType.MaterialsFolders:
                        // The whole pattern is lowercased, so the enum name must match in lower
                        // case; callers match with IgnoreCase.
                        mask = ("\\.mat$|\\." + MatLibType.mat + "$").ToLower();
                        break;

                    case TreeViewType.IESFolders:
                        mask = "\\.ies$";
                        break;
                }

                return mask;
            }
            public Button Remove { get; private set; }
            public ListView List { get; private set; }
            public CheckBox DisplayListCheckBox { get; private set; }
            public string BatchFilesList { get; private set; }

            public override string ToString()
            {
                return $"[{base.ToString()}] {Type}";
            }
            
            public void Dispose()
            {
                // Returns when List is null or already disposing; otherwise it detaches the
                // handlers and empties the list.
                if (List is not {Disposing: false}) 
                    return;

                List.ItemCheck -= List_ItemCheck;
                List.ClientSizeChanged -= List_SizeChanged;
                AddFolder.Click -= AddFolder_Click;
                AddFiles.Click -= AddFiles_Click;
                Remove.Click -= Remove_Click;
                List.ItemCheck -= List_ItemCheck;
                List.KeyUp -= List_KeyUp;

                List.Items.Clear();
            }

            /// <summary>
            /// With updateIni true the paths come from a dialog and are stored as checked; with
            /// false they come from the INI file and take their saved check state.
            /// </summary>
            public void AddItems(string[] files, bool updateIni = true)
            {
                // ItemCheck and ClientSizeChanged are detached during the bulk add so their
                // handlers do not run for the items being inserted, and they are reattached before
                // EndUpdate.
                List.ItemCheck -= List_ItemCheck;

                var newItems = new List<ListViewItem>(files.Length);

                List.ClientSizeChanged -= List_SizeChanged;

                var iniSection = default(IniSettings.IniSection);
                // The section is read once for the whole loop; if the file is missing, Section
                // stays null and every item comes in unchecked.
                if (!updateIni && AssetFile.Exists(BatchFilesList))
                    iniSection = IniSettings.GetSection(BatchFilesList, List.Name);

                foreach (var file in files)
                {
                    // A path already in the list, matched by item key, is skipped, so repeated
                    // adds do not duplicate rows.
                    if (List.Items.ContainsKey(file))
                        continue;
                    
                    var item = new ListViewItem(file) {Name = file};
                    if (updateIni)
                        item.Checked = true;
                    else
                        item.Checked = iniSection.Section != null && iniSection.Section[file] == "true";
                    newItems.Add(item);
                }

                // Writes every path in files as checked, including any skipped above as already
                // listed.
                if (updateIni)
                    IniSettings.SetIniSettings(BatchFilesList, List.Name, files, true);

                List.BeginUpdate();
                List.Items.AddRange(newItems.ToArray());
                List.ItemCheck += List_ItemCheck;
                List.ClientSizeChanged += List_SizeChanged;
                List.EndUpdate();

                UpdateText();
            }

            /// <summary>
            /// Reloads the list from the INI file; if the file is absent, the list is left empty
            /// and the caption is not refreshed.
            /// </summary>
            public void UpdateList()
            {
                List.Items.Clear();
                if (!AssetFile.Exists(BatchFilesList))
                    return;
                var files = IniSettings.GetIniSetting(BatchFilesList, List.Name, true);
                AddItems(files, false);
            }

            private void DisplayListCheckBox_CheckedChanged(object sender, EventArgs e)
            {
                // Stores the checkbox state for this category in ProcessCategory, the dictionary
                // the constructor reads.
                _parentForm.BatchSettings.BatchMode.ProcessCategory.AddUnique(Type, DisplayListCheckBox.Checked);
            }
            
            private void List_KeyUp(object sender, KeyEventArgs e)
            {
                // Delete goes through the Remove button so it shares the click handler's logic,
                // and Ctrl+A selects every item inside BeginUpdate so the list is not redrawn per
                // item.
                switch (e.KeyData)
                {
                    case Keys.Delete:
                        Remove.PerformClick();
                        e.Handled = true;
                        break;
                    case Keys.Control | Keys.A:
                        List.BeginUpdate();
                        foreach (ListViewItem item in List.Items)
                        {
                            item.Selected = true;
                        }
                        List.EndUpdate();
                        e.Handled = true;
                        break;
                }
            }

            /// <summary>
            /// Skipped while the list is hidden; the handler detaches itself because setting the
            /// column width and hiding the scrollbar can change the client size and re-enter it.
            /// </summary>
            private void List_SizeChanged(object sender, EventArgs e)
            {
                if (!List.Visible) return;

                List.ClientSizeChanged -= List_SizeChanged;
                List.SuspendDrawing();
                // The 3-pixel margin keeps the column inside the client area; a 300-pixel client
                // width gives a 297-pixel column.
                List.Columns[0].Width = List.ClientSize.Width - 3;
                ListViewApi.ShowScrollBar(List.Handle, false, ScrollOrientation.HorizontalScroll);
                List.ResumeDrawing();
                List.ClientSizeChanged += List_SizeChanged;
            }

            /// <summary>
            /// Save the checked item so that we can recall them.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void List_ItemCheck(object sender, ItemCheckEventArgs e)
            {
                // ItemCheck fires before the change is applied, so the new state is taken from
                // e.NewValue rather than from item.Checked.
                var item = List.Items[e.Index];
                IniSettings.SetIniSetting(BatchFilesList, List.Name, item.Text, e.NewValue == CheckState.Checked);
            }

            /// <summary>
            /// Remove the folders from both the Items and the ConfigFile
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void Remove_Click(object sender, EventArgs e)
            {
                // Nothing happens without a selection.
                if(List.SelectedItems.Count == 0)
                    return;

                List.Items[0].EnsureVisible();
                List.ClientSizeChanged -= List_SizeChanged;
                List.Update();
                List.Refresh();
                List.BeginUpdate();

                var iniSection = default(IniSettings.IniSection);
                if (AssetFile.Exists(BatchFilesList))
                    iniSection = IniSettings.GetSection(BatchFilesList, List.Name);

                // The selection is copied first because SelectedItems changes as items leave the
                // list.
                var itemsToRemove = List.SelectedItems.Cast<ListViewItem>().ToList();
                List.SelectedItems.Clear();

                foreach (var item in itemsToRemove)
                {
                    // A missing INI file leaves the section name empty, so only the ListView is
                    // changed.
                    if (!string.IsNullOrWhiteSpace(iniSection.Name))
                        iniSection.Remove(item.Text);
                    List.Items.Remove(item);
                }

                // The pruned section is written back once, after the loop.
                if (!string.IsNullOrWhiteSpace(iniSection.Name))
                    IniSettings.UpdateIniSetting(BatchFilesList, iniSection);
                List.ClientSizeChanged += List_SizeChanged;
                List.EndUpdate();
            }
            /// <summary>
            /// Open a filebrowser and add the directory to the listview
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void AddFolder_Click(object sender, EventArgs e)
            {
                // The browser opens at the first selected path, or at its directory when that path
                // is not an existing folder, such as a listed file.
                string path = null;
                if (List.SelectedItems.Count > 0)
                {
                    path = List.SelectedItems[0].Text;
                    if (!System.IO.Directory.Exists(path))
                        path = AssetPath.GetDirectoryName(path);
                }

                var folderBrowserDialog = new FolderBrowser(path, true);
                if (folderBrowserDialog.ShowDialog(_parentForm) == DialogResult.OK && AssetDirectory.Exists(folderBrowserDialog.SelectedPath))
                    if (List.Items.Count == 0 || List.FindItemWithText(folderBrowserDialog.SelectedPath, false, 0, false) == null)
                        AddItems(folderBrowserDialog.FileNames.ToArray());

                folderBrowserDialog.Dispose();
            }

            /// <summary>
            /// Open a filebrowser
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void AddFiles_Click(object sender, EventArgs e)
            {
                var fileOpenDialog = new OpenFileDialog
                {
                    RestoreDirectory = true,
                    Multiselect = true
                };

                // The host form is found by walking up from the list; it throws if the list is not
                // inside a BatchRenderRelink.
                if (!(List.FindForm() is BatchRenderRelink parent))
                    throw new NullReferenceException("Add Files");
                
                // The same extension list feeds both the dialog filter and the regex mask below.
                var singleZipModelExtension = parent.GetModelsExtension(false);

                switch (Type)
                {
                    case TreeViewType.ModelsFolders:
                        // Joining [".max", ".fbx"] gives ".max;*.fbx", so the filter pattern
                        // becomes " *.max;*.fbx".
                        var s = string.Join(";*", singleZipModelExtension.ToArray());
                        fileOpenDialog.Filter = "3d Models| *" + s + "|All files (*.*)|*.*";
                        break;
                    
                    case TreeViewType.MaterialsFolders:
                        var matlibtype = MatLibType.mat.ToString().ToLower();
                        fileOpenDialog.Filter = "Material Library(*.mat;*." + matlibtype + ")|*.mat;*." + matlibtype;
                        break;
                    
                    case TreeViewType.IESFolders:
                        fileOpenDialog.Filter = @"IES Files(*.ies)|*.ies";
                        break;
                }

                
                if (fileOpenDialog.ShowDialog(parent) == DialogResult.OK && fileOpenDialog.FileNames.Length != 0)
                {
                    // The "All files" option lets any file be picked, so names are checked again
                    // against the mask, ignoring case, and any that do not match are dropped
                    // without notice.
                    var mask = GetFileMask(singleZipModelExtension);

                    var files = new List<string>(fileOpenDialog.FileNames.Length);

                    foreach (var fileName in fileOpenDialog.FileNames)
                        if (Regex.IsMatch(fileName, mask, RegexOptions.IgnoreCase))
                            files.Add(fileName);

                    AddItems(files.ToArray());
                }
            }

            private void UpdateText()
            {
                // An IES list with four paths shows "IESFolders : 4 items".
                ParentGroupBox.Text = $"{Type} : {List.Items.Count} items";
            }
        }
    }
}
