/*
 * Adds folders the user picks in a folder browser to the tree under the focused node (or at top
 * level when nothing is focused). The picked paths are packed into a file-drop data object and
 * passed to the same DragDropHandler that a real drop would use. If that handler rejects the drop,
 * or HandleDrop returns a nonzero result, the existing node for the last picked path is selected
 * instead. After a drop under a focused node, the focused node's top-level ancestor has its child
 * node data rebuilt. IsEnable turns the command off while labels are being edited, for multi-node
 * selections, for a read-only database, for a filtered tree and for several special node types.
 */
using System;
using System.Linq;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using XTreeView = Prinotix.Manager.ShellControls.TreeviewAsset;

namespace Prinotix.Manager.Commands
{
    internal class AddFolder : TreeViewCommand
    {
        #region Constructors

        public AddFolder(Plugin plugin, XTreeView treeView, CommandNames name = CommandNames.AddFolder)
            : base(plugin, treeView, name)
        {
        }

        #endregion

        public override void Execute()
        {
            // Enabled is read right after this call, so the command stops here whenever the
            // refreshed state is disabled.
            UpdateState(false);

            if (!Enabled)
            {
                return;
            }

            var focusedNode = GetFocusedNode();

            // Find is called with searchAllChildren false, so only the direct children of the
            // focused node (or the top-level nodes) are searched, and it matches the node key
            // against the full path. When several nodes match, the last one wins, and any
            // multi-selection is cleared before it is selected.
            Action<string> selectExistNode = delegate(string directory)
            {
                var foundNodes = (focusedNode is null ? TreeView.Nodes : focusedNode.Nodes).Find(directory, false);

                if (foundNodes.Length == 0)
                {
                    return;
                }

                var lastFoundNode = foundNodes.Last();
                if (lastFoundNode is null)
                {
                    return;
                }

                TreeView.ClearSelectedNodes();
                TreeView.SelectedNode = lastFoundNode;
            };

            var directorySelector = new FolderBrowser(string.Empty, true);
            var result = directorySelector.ShowDialog(MainForm);
            // The command stops if the dialog is cancelled, if the chosen path is not an existing
            // directory, or if no names were returned, and the dialog is disposed on that path
            // too.
            if (result != System.Windows.Forms.DialogResult.OK || !AssetDirectory.Exists(directorySelector.SelectedPath) ||
                directorySelector.FileNames.Length < 1)
            {
                directorySelector.Dispose();
                return;
            }

            // FileDrop data holds a string array of paths, which is the same shape a shell drop
            // delivers, so the handler treats the picked folders as if they had been dragged in.
            var dragDropData = new System.Windows.Forms.DataObject();
            dragDropData.SetData(System.Windows.Forms.DataFormats.FileDrop, directorySelector.FileNames.ToArray());
            directorySelector.Dispose();

            // The handler is chosen for the focused node, and a null focused node means the top
            // level. With no handler there is nothing to drop onto.
            var dragDropHandler = DragDropHandler.GetDragDropHandler(TreeView, focusedNode);
            if (dragDropHandler is null)
            {
                return;
            }

            // Drawing on the tree and its parent is paused for the whole drop, and the finally
            // block resumes it even if the drop throws.
            TreeView.SuspendDrawing();
            TreeView.Parent?.SuspendDrawing();
            try
            {
                if (!dragDropHandler.IsValidDropTarget(dragDropData))
                {
                    // A rejected drop usually means the folder cannot go there. Selecting the
                    // matching existing node still points the user at it.
                    selectExistNode(directorySelector.FileNames.Last());
                    return;
                }

                var success = dragDropHandler.HandleDrop(dragDropData);
                // Any nonzero result leads to the existing-node selection, while a zero result
                // leaves the selection as HandleDrop set it.
                if (success != 0)
                {
                    selectExistNode(directorySelector.FileNames.Last());
                }

                if (focusedNode is not null)
                {
                    // The loop climbs Parent links to the top. For example, a node three levels
                    // deep takes three steps, and then the whole root's children are refreshed.
                    var root = focusedNode;
                    while (!(root.Parent is null))
                    {
                        root = root.Parent;
                    }

                    MainForm.TreeNodesData.UpdateChildNodesOf(root, true);
                }
            }
            finally
            {
                TreeView.ResumeDrawing(false);
                TreeView.Parent?.ResumeDrawing(true);
            }
        }

        /// <summary>
        /// The checks run in order, and the first one that applies disables the command. The
        /// node-type checks keep folders from being added under demo, scene-material, material
        /// folder, material library and system nodes.
        /// </summary>
        protected override bool IsEnable()
        {
            if (TreeView.LabelEdit)
            {
                return false;
            }

            if (IsSeveralTreeNodesProcessed())
            {
                return false;
            }

            if (PluginContext.DataBase.ReadOnly)
            {
                return false;
            }

            var focusedNode = GetFocusedNode();

            if (focusedNode is DemoCatalog || focusedNode is DemoRootCatalog)
            {
                return false;
            }

            if (focusedNode is SceneMaterialFolder)
            {
                return false;
            }

            if (focusedNode is MaterialFolder)
            {
                return false;
            }

            if (focusedNode is MaterialLibrary)
            {
                return false;
            }

            if (focusedNode is SystemFolder)
            {
                return false;
            }

            if (TreeView.IsFiltered)
            {
                return false;
            }

            return true;
        }
    }
}
