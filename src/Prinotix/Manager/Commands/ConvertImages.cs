/*
 * Lets the user convert selected image files through a dialog and then brings the UI in line with
 * the result. Execute calls UpdateState and then GetAllowedAssets, which collects the selected
 * image items from the main form's current list. Asset-list items pass their resolved asset file
 * paths to the dialog; other lists pass shell parsing names. After the dialog closes with anything
 * but Cancel, an asset list re-points each converted asset to its new file name under MaxScript
 * quiet mode, restores its selection and returns. Any other list instead drops items whose files
 * are gone and refreshes the selected tree nodes.
 */
using static Prinotix.Drawing.Thumbnail;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO.Shell;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    internal class ConvertImages : AbstractCommand
    {
        /// <summary>
        /// Cached owning main form, set in the constructor from the list view and otherwise filled
        /// lazily from Subject.
        /// </summary>
        private MainFormBase _form;
        protected MainFormBase MainForm
        {
            get
            {
                // The lookup runs only while nothing is cached. MainForm stays null while Subject
                // is null or its form is not a MainFormBase.
                if (_form == null && Subject != null)
                    _form = Subject.FindForm() as MainFormBase;
                return _form;
            }
        }

        public ConvertImages(ListViewBase listView) : base(listView.Plugin)
        {
            Name = CommandNames.ConvertImages;
            Caption = Resources.EditCommand_ConvertImagesCaption;
            // Resolved up front from the list view, so MainForm does not depend on Subject being
            // set.
            _form = listView.FindForm() as MainFormBase;
        }

        public override void Execute()
        {
            // Refreshes Enabled first, since the selection may have changed since the last state
            // update.
            UpdateState();
            if (!Enabled || MainForm == null)
                return;

            ConvertImagesForm convertForm;
            IEnumerable<ListItemBase> items = GetAllowedAssets();
            // Asset lists pass resolved asset file paths and the flag true to the dialog; other
            // lists pass shell parsing names and false.
            if (MainForm.CurrentList is AssetListView asList)
            {
                var allItems = items.Select(item => ((AssetListItem)item).AssetFile.ResolvedFile).ToArray();

                if (!allItems.Any())
                {
                    MessageBox.Show(asList, Resources.EditCommand_PleaseSelectItemsToConvertMessage, Caption,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                convertForm = new ConvertImagesForm(allItems, true);
            }
            else
            {
                // Items without a shell object are skipped, so a selection made only of such items
                // ends in the error message below.
                var allItems = items.Where(item => item.Shell != null).Select(item => item.Shell?.ParsingName).ToArray();
                if (!allItems.Any())
                {
                    MessageBox.Show(MainForm, Resources.EditCommand_PleaseSelectItemsToConvertMessage, Caption,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                convertForm = new ConvertImagesForm(allItems, false);
            }
            // Any result other than Cancel continues to the post-processing.
            if (MainForm.ShowDialogWithBlur(convertForm) == DialogResult.Cancel)
                return;

            var items2 = new List<NameMapping>();
            if (MainForm?.CurrentList is AssetListView aslistView)
            {
                // When the dialog says scene paths are not to be updated, asset lists get no
                // renames and none of the list cleanup below.
                if (!convertForm.UpdateScenePaths)
                    return;

                foreach (NameMapping mapping in convertForm.Items)
                {
                    items2.Add(mapping);
                }

                var renListItems = new List<ListItemRename>();
                foreach (NameMapping mapping in items2)
                {
                    // Find matches items by key against the old path without searching child
                    // items; only selected AssetListItem matches are kept.
                    var found = MainForm.CurrentList.Items.Find(mapping.OldPath, false).ToList();
                    found.RemoveAll((item) =>
                    {
                        return !item.Selected || item is not AssetListItem;
                    });
                    // A mapping with no selected matching asset item ends the whole command, so
                    // none of the renames collected so far are run.
                    if (found.Count == 0)
                        return;

                    // With several matches, only the first is renamed.
                    var item = (AssetListItem)found[0];

                    var ren = new ListItemRename(item, mapping.OldPath, mapping.NewPath, item.AssetFile.ResolvedFile);
                    renListItems.Add(ren);
                }

                // Paired with EndUpdateRefresh in the finally block, so the refresh bracket closes
                // even if a rename throws or exits early.
                aslistView.BeginUpdateRefresh();

                // Captured by item text before renaming, so the selection can be found again after
                // FilterItems rebuilds the view.
                var selectedItemNames = items.Select((itm) =>
                {
                    return itm.Text;
                }).ToList();

                SetPath setPathFlags = 0;


                bool exit = false;
                bool updateItems = false;

                // True only when more than one asset is renamed: 3 renames pass true, a single
                // rename passes false.
                bool runVis = renListItems.Count > 1;

                // The previous quiet-mode state is kept and restored in finally.
                bool quiet = MaxScript.SetQuietMode(true);
                try
                {
                    foreach (ListItemRename item in renListItems)
                    {
                        var listItem = (AssetListItem)item.Item;
                        var newFileName = item.NewFileName;
                        // exit is passed by reference so the callee can stop the loop; any true
                        // result marks that at least one asset changed.
                        var result = listItem.AssetFile.SetAssetFileName(newFileName, ref exit,
                            runVis, true, setPathFlags);

                        if (result)
                            updateItems = true;

                        if (exit)
                            return;
                    }
                    // The asset-list branch always ends here after the finally block, so the
                    // file-existence cleanup below runs only for other lists.
                    return;
                }
                finally
                {
                    // Runs whether the loop finished, exited early or threw.
                    MaxScript.OnMaxScriptCommand(aslistView, MaxScriptCommands.ReleaseMeScene);
                    MaxScript.SetQuietMode(quiet);

                    // The asset utility is refreshed with SetDirty only if at least one rename
                    // succeeded.
                    if (updateItems)
                        MainForm?.AssetUtility?.Refresh(true, NotificationCode.SetDirty);

                    aslistView.EndUpdateRefresh(true);

                    if (updateItems)
                    {
                        aslistView.FilterItems();
                        // Try to re-select old selection.
                        if (selectedItemNames.Count > 1)
                        {
                            // The selection is restored only when more than one item was selected.
                            // Each name is matched by text, and the last match found is scrolled
                            // into view.
                            ListViewItem lastSel = null;
                            foreach (string name in selectedItemNames)
                            {
                                lastSel = aslistView.FindItemWithText(name);
                                if (lastSel is not null)
                                    lastSel.Selected = true;
                            }
                            lastSel?.EnsureVisible();
                        }

                        // Workaround, otherwise the asset view won't scroll to the item.
                        aslistView.Select();
                    }

                }


            }

            // path + renaming
            foreach (NameMapping mapping in convertForm.Items)
            {
                if (Prinotix.IO.AssetFile.Exists(mapping.OldPath))
                    items2.Add(mapping);

            }

            // Drawing and updates are suspended around the removals and resumed in finally, so the
            // list is redrawn once even if a removal throws.
            MainForm?.CurrentList?.BeginUpdate();
            MainForm?.CurrentList?.SuspendDrawing();

            try
            {
                foreach (ListItemBase item in items)
                {
                    // Each selected item whose file no longer exists under its Name after
                    // conversion is taken out of the list.
                    if (!Prinotix.IO.AssetFile.Exists(item.Name))
                        item.Remove();
                }

            }
            finally
            {
                MainForm?.CurrentList?.ResumeDrawing(false);
                MainForm?.CurrentList?.EndUpdate();
            }
            // Selected tree nodes are refreshed so the tree reflects the files the conversion
            // changed on disk.
            if (MainForm?.CurrentTreeView != null)
            {
                foreach (var node in MainForm.CurrentTreeView.SelectedNodes)
                {
                    node.UpdateNodes(true, true);
                }
            }
        }

        /// <summary>
        /// Asset lists are shown and enabled when at least one selection passes GetAllowedAssets.
        /// Shell lists are hidden when there is no tree or it is in the Materials or AI category.
        /// With no selected image they are disabled, but stay visible only for Textures. Other list
        /// types keep their current Visible and Enabled.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {
            if (MainForm.CurrentList is AssetListView)
            {
                Visible = true;
                Enabled = GetAllowedAssets().Count > 0;
            }
            else if (MainForm.CurrentList is ShellListView shList)
            {
                if (shList.TreeView is null || shList.TreeView.Type == Prinotix.Configuration.AssetCategory.Materials ||
                    shList.TreeView.Type == Prinotix.Configuration.AssetCategory.AI)
                {
                    Enabled = false;
                    Visible = false;
                    return;
                }
                else if (shList.SelectedIndices.Count < 1 ||
                    !MainForm.CurrentList.SelectedShellItems.Any((item) =>
                    item.Name.IsFreeImageFormat() || item.Name.IsDotnetImageFormat()))
                {
                    Enabled = false;
                    Visible = shList.TreeView.Type == Prinotix.Configuration.AssetCategory.Textures;
                    return;
                }
                Visible = true;
                Enabled = true;
            }
        }

        private List<ListItemBase> GetAllowedAssets()
        {
            // Capacity is the selected count, which is an upper bound because items are only ever
            // filtered out.
            var files = new List<ListItemBase>(MainForm.CurrentList.SelectedIndices.Count);
            if (MainForm.CurrentList is AssetListView asList)
            {
                var items = asList.SelectedShellItems.OfType<AssetListItem>().ToList();
                items.RemoveAll((item) =>
                {
                    // Asset items need an asset file that CanCopy; the resolved path is tested for
                    // an image format, not the item name.
                    return item?.AssetFile is null || !item.AssetFile.CanCopy || !IsImageFormat(item.AssetFile.ResolvedFile);
                });
                files.AddRange(items);
            }
            else
            {
                var items = MainForm.CurrentList.SelectedShellItems.ToList();
                items.RemoveAll((item) =>
                {
                    // Other lists drop material items and anything whose Name is not an image
                    // format.
                    return item is MaterialListItem || !IsImageFormat(item.Name);
                });
                files.AddRange(items);
            }
            return files;
        }

        internal static bool IsImageFormat(string file)
        {
            // A file counts as an image if either of the two format checks accepts it.
            return file.IsFreeImageFormat() || file.IsDotnetImageFormat();
        }
    }
}
