/*
 * Rebuilds the whole tree from the database and tries to restore the previous selection by its
 * full path. When the tree has a list view, that view is cleared and its updates are paused during
 * the rebuild. The refresh is always allowed.
 */
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.TreeViewData;
using Plugin = Prinotix.Product.Plugin;
using System;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    class RefreshTreeView : TreeViewCommand
    {
        public RefreshTreeView(Plugin plugin, TreeviewAsset treeView)
            :
            base(plugin, treeView)
        {
            Name = CommandNames.RefreshTreeView;
        }

        /// <summary>
        /// Overrides the usual state check, so the command is enabled in every tree and for every
        /// node.
        /// </summary>
        public override void UpdateState()
        {
            Enabled = true;
        }

        public override void Execute()
        {
            FolderBase node = TreeView.SelectedNode as FolderBase;
            // The path is saved because every node object is replaced by the rebuild. The old node
            // can only be found again by its path.
            string oldPath = null;
            if (node != null)
            {
                oldPath = node.FullPath;
            }
            TreeView.BeginUpdate();
            if (TreeView.ListView != null)
            {
                TreeView.ListView.BeginUpdate();
                TreeView.ListView.ClearItems();
            }
            TreeView.Nodes.Clear();
            CommonProperties.DataBase.FillTreeView(TreeView);
            // The per-node data store is refreshed against the new node collection.
            CommonProperties.TreeNodesData.Update(TreeView.Nodes);
            TreeNode n = null;
            if (!String.IsNullOrEmpty(oldPath))
            {
                n = TreeView.FindNodeByPath(TreeView.Nodes, oldPath);
            }
            if (n != null)
            {
                TreeView.SelectedNode = n;
            }
            else if (node != null && TreeView.ListView != null)
            {
                TreeView.ListView.Navigate(node, true);
            }
            TreeView.EndUpdate();
            if (TreeView.ListView != null)
            {
                TreeView.ListView.EndUpdate();
            }
            // Scrolling happens after EndUpdate, once the rebuilt tree can lay out and draw again.
            if (TreeView.SelectedNode != null)
            {
                TreeView.SelectedNode.EnsureVisibleFixScrolling();
            }
        }
    }
}
