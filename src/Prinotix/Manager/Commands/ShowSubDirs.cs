/*
 * Toggles the ShowSubDirs flag on the processed tree nodes and keeps MainForm.TreeNodesData in
 * step: clearing the flag removes the node's entry, setting it adds or updates one. UpdateState
 * calls IsEnable, which stores the focused node that the Favorites rule and the Checked state then
 * read, so IsEnable must run first. Execute reassigns the saved multi-selection after the loop and
 * repaints each processed node's row.
 */
using System.Collections.Generic;
using Prinotix.Configuration;
using Prinotix.IO;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Forms.ShellControls;
using Microsoft.WindowsAPICodePack.Shell;

namespace Prinotix.Manager.Commands
{
    internal class ShowSubDirs : TreeViewCommand
    {
        /// <summary>
        /// Assigned by IsEnable; it keeps its previous value when IsEnable returns before reaching
        /// the assignment.
        /// </summary>
        private ShellTreeNode _focusedNode;

        public ShowSubDirs(Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.TreeShowSubDirs) : base(plugin, treeView, name)
        {
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;

            var tmpNode = GetProcessedTreeNodes();
            var selnodes = TreeView.SelectedNodes;

            foreach (var node in tmpNode)
            {
                if (TreeViewData.TreeNodesData.IsValidNode(node as FolderBase))
                {
                    // A set flag is cleared and the node's cached entry dropped; otherwise the
                    // flag is set, except on a demo catalog with no child nodes, which is left
                    // unchanged.
                    if (node.Flags.HasFlag(NodeFlags.ShowSubDirs))
                    {
                        node.Flags &= ~NodeFlags.ShowSubDirs;
                        MainForm.TreeNodesData.Remove(node as FolderBase);
                    }
                    else if (!(node is DemoCatalog) || node.Nodes.Count > 0)
                    {
                        //An empty demo catalog does not get its subfolders shown
                        node.Flags |= NodeFlags.ShowSubDirs;
                        MainForm.TreeNodesData.AddUpdate(node as FolderBase, node.Flags.HasFlag(NodeFlags.ShowSubDirs));
                    }

                    // Only the tree's selected node drives the list view, and only when the
                    // current list is a ShellListView.
                    if (node.Equals(TreeView.SelectedNode))
                    {
                        //Navigate ListView
                        if(MainForm.CurrentList is ShellListView shellListView)
                            shellListView.Navigate(node as FolderBase, true, true);
                    }
                }
            }
            TreeView.SelectedNodes = selnodes;

            //Invalidate the changed node rows
            foreach (var node in tmpNode)
            {
                ((node.TreeView as TreeViewBase))?.InvalidateNodeRow(node);
            }
        }

        public override void UpdateState(bool fastLook = false)
        {
            bool enabled = IsEnable();
            if (enabled && _focusedNode is Favorites)
            {
                //Favorites support this command only when they have child nodes
                enabled = _focusedNode.Nodes.Count > 0;
            }

            Enabled = enabled;
            Checked = Enabled && _focusedNode.Flags.HasFlag(NodeFlags.ShowSubDirs);
        }

        protected override bool IsEnable()
        {
            Visible = TreeView.Type != AssetCategory.Scene;
            if (!Visible) return false;

            if (!base.IsEnable()) return false;

            _focusedNode = GetFocusedNode();
            var tmpNode = GetProcessedTreeNodes();
            // For example, three processed nodes with two invalid still leave one, so the command
            // is enabled.
            tmpNode.RemoveAll(node => !TreeViewData.TreeNodesData.IsValidNode((FolderBase)node));
            return tmpNode.Count > 0;
        }
    }
}
