/*
 * Creates a new material library file in a folder by copying the item at
 * PluginContext.MaterialShell to a unique name built from Caption plus ".mat". It then reloads the
 * parent node, selects the new library node and starts a label edit so the user can rename it
 * right away. The parent is the focused folder, or the folder holding a focused library. When no
 * usable node is focused, the user picks a folder, which is added to the tree through the
 * drag-drop handler if it is not there yet. IsEnable also sets Visible and Enabled as side
 * effects, so the command only shows in the Materials tree.
 */
using System;
using System.Linq;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Microsoft.WindowsAPICodePack.Shell;
using XTreeView = Prinotix.Manager.ShellControls.TreeviewAsset;

namespace Prinotix.Manager.Commands
{
    internal class NewMaterialLibrary : TreeViewCommand
    {
        public NewMaterialLibrary(Plugin plugin, XTreeView treeView, CommandNames name = CommandNames.NewMaterialLibrary)
            : base(plugin, treeView, name)
        {
            // Caption is later used as the base file name in MakeNewMaterialLibrary, so new files
            // are named after this localized text.
            Caption = string.Format(Localization.Properties.Resources.TreeViewCommands_NewCaptionFormat,
                Localization.Properties.Resources.Enum_DependentsType_MatLibFile);
        }

        public override void Execute()
        {
            UpdateState(false);
            if (!Enabled)
            {
                return;
            }

            ShellTreeNode parentNode = GetFocusedNode();

            // With no focused node, or one without a shell item, the user is asked for a folder.
            // The ref parameter carries the result back, and the same null checks then decide
            // whether to go on.
            if (parentNode is null || parentNode.NodeShell is null)
            {
                GetMatlibraryParentDirectory(ref parentNode);
                if (parentNode is null || parentNode.NodeShell is null)
                {
                    return;
                }
            }

            // When a library is focused, the new file goes beside it, in the library's parent
            // folder.
            if (parentNode is MaterialLibrary)
            {
                parentNode = parentNode.Parent as ShellTreeNode;
            }

            if (parentNode is null || parentNode.NodeShell is null)
            {
                return;
            }

            // Every later return pairs this with EndUpdateRefresh.
            TreeView.BeginUpdateRefresh();

            // The shell item's parsing name serves as the file-system directory.
            var parentDirectory = parentNode.NodeShell.ParsingName;
            var newLibPath = MakeNewMaterialLibrary(parentDirectory);
            // MakeNewMaterialLibrary returns an empty string on every failure. Either check
            // failing ends the command before the tree is changed.
            if (!AssetPath.IsLegalPath(newLibPath) || !AssetFile.Exists(newLibPath))
            {
                TreeView.EndUpdateRefresh();
                return;
            }

            TreeView.LabelEdit = true;

            // Children are reloaded from disk so the new file shows up. The non-recursive Find
            // then matches the new file's full path against the node keys.
            parentNode.UpdateNodes(true);
            parentNode.Expand();

            var foundNodes = parentNode.Nodes.Find(newLibPath, false);
            if (foundNodes.Length == 0)
            {
                TreeView.LabelEdit = false;
                TreeView.EndUpdateRefresh();

                return;
            }

            var miv = (MaterialLibrary)foundNodes[0];
            // The refresh batch is closed before the node is selected, scrolled into view, focused
            // and put into label edit.
            TreeView.EndUpdateRefresh();
            TreeView.SelectedNode = miv;
            miv.EnsureVisibleFixScrolling();
            TreeView.Select();
            TreeView.LabelEdit = true;
            miv.BeginEdit();
        }

        /// <summary>
        /// Reuses a matching node if the chosen folder is already anywhere in the tree (recursive
        /// Find). Otherwise it drops the folder onto the focused node when that is a MaterialFolder
        /// or Catalog, or at top level when it is not, and then searches again. Several paths leave
        /// the ref parameter null or unchanged, and the caller checks for that.
        /// </summary>
        private void GetMatlibraryParentDirectory(ref ShellTreeNode focusedNode)
        {
            var directorySelector = new FolderBrowser(string.Empty, false)
            {
                Title = Localization.Properties.Resources.TreeViewCommands_SetFolderForNewMatLibTitle
            };

            var result = directorySelector.ShowDialog(MainForm);
            // On cancel or a missing directory, focusedNode stays as the caller passed it.
            if (result != System.Windows.Forms.DialogResult.OK || !AssetDirectory.Exists(directorySelector.SelectedPath))
            {
                directorySelector.Dispose();
                return;
            }

            var dragDropData = new System.Windows.Forms.DataObject();
            dragDropData.SetData(System.Windows.Forms.DataFormats.FileDrop, directorySelector.FileNames.ToArray());
            directorySelector.Dispose();

            var directory = TreeView.Nodes.Find(directorySelector.SelectedPath, true);
            if (directory.Length != 0)
            {
                focusedNode = directory[0] as ShellTreeNode;
                return;
            }

            if (!(focusedNode is MaterialFolder) && !(focusedNode is Catalog))
            {
                focusedNode = null;
            }

            var dragDropHandler = DragDropHandler.GetDragDropHandler(TreeView, (FolderBase)focusedNode);
            if (dragDropHandler is null || !dragDropHandler.IsValidDropTarget(dragDropData))
            {
                return;
            }

            // Removing the handler before adding it keeps it from being subscribed twice. It is
            // unsubscribed again after the drop, so the cancel only affects this one drop.
            DragDropHandler.AddMaterialSubFolders -= DragDropHandler_AddMaterialSubFolders;
            DragDropHandler.AddMaterialSubFolders += DragDropHandler_AddMaterialSubFolders;
            dragDropHandler.HandleDrop(dragDropData);
            DragDropHandler.AddMaterialSubFolders -= DragDropHandler_AddMaterialSubFolders;

            directory = TreeView.Nodes.Find(directorySelector.SelectedPath, true);
            if (directory.Length == 0)
            {
                return;
            }

            focusedNode = directory[0] as ShellTreeNode;
        }

        /// <summary>
        /// Setting Cancel stops the drop handler from also adding the folder's material subfolders.
        /// </summary>
        private void DragDropHandler_AddMaterialSubFolders(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// For example, parentDirectory "D:\Libs" with Caption "New Lib" requests "D:\Libs\New
        /// Lib.mat", which GetUniqueFileName may change if that name is taken. The returned path is
        /// the one the copy operation reports, not the requested one. Exceptions are logged as
        /// warnings and shown to the user, and the method then returns an empty string.
        /// </summary>
        private string MakeNewMaterialLibrary(string parentDirectory)
        {
            if (!AssetPath.IsLegalPath(parentDirectory))
            {
                return string.Empty;
            }

            var newLibPath = AssetPath.Combine(parentDirectory, Caption + ".mat");
            try
            {
                newLibPath = AssetPath.GetUniqueFileName(newLibPath);
                var operation = new FileOperation(
                    new[] { PluginContext.MaterialShell.ParsingName },
                    new[] { newLibPath });
                var success = operation.Copy(false);
                return success
                    ? operation.OperationResult[0].NewPath
                    : string.Empty;
            }
            catch (Exception e)
            {
                Proxy.Logging.Instance.Warn(e);
                System.Windows.Forms.MessageBox.Show(e.Message, "Error",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }

            return string.Empty;
        }

        protected override bool IsEnable()
        {
            // Enabled and Visible are assigned here as well as returned. Only the label-edit and
            // filtered cases set Enabled to false explicitly.
            Enabled = !TreeView.LabelEdit;
            if (!Enabled)
            {
                return false;
            }

            Visible = TreeView.Type == AssetCategory.Materials;
            if (TreeView.Type != AssetCategory.Materials)
            {
                return false;
            }

            if (PluginContext.DataBase.ReadOnly)
            {
                return false;
            }

            if (IsSeveralTreeNodesProcessed())
            {
                return false;
            }

            if (TreeView.IsFiltered)
            {
                Enabled = false;
                return false;
            }

            return true;
        }
    }
}
