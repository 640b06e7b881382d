using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager.Commands
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Prinotix.Forms.Extensions;
   
    using Prinotix.Manager.Localization.Properties;
    using Prinotix.Manager.ShellControls;

    /// <summary>
    /// Represents a command that sorts nodes (recursively) of the specified <see cref="MaterialTreeView"/> by defalt name.
    /// </summary>
    class SortByName : TreeViewCommand
    {
        #region Constructors.

        /// <summary>
        /// Initializes a new instance of the <see cref="SortByName"/> class.
        /// </summary>
        /// <param name="plugin">The parent plugin instance.</param>
        /// <param name="treeView">A treeView that will be partitioned.</param>
        /// <param name="name">The unique command name.</param>
        public SortByName(Product.Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.SortByName)
            : base(plugin, treeView, name)
        {
        }

        #endregion

        #region Properties.

        /// <summary>
        /// Updates the status of the command according current context.
        /// </summary>
        /// <param name="fastLook"> true to perform a quick update. (see longer lookup in SeacrchCategoryMaxLibraries() )</param>
        public override void UpdateState(bool fastLook = false)
        {
            this.Enabled = true;
        }

        #endregion

        #region Public methods.

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            // Apply pending node moves before sorting.
            DeferredNodeMove.Flush();

            // Reset filter.
            if (this.Name == CommandNames.SortByNameForCustomControls)
            {
                this.MainForm.CurrentCategoryInfo.FilterPanelCategory?.TextBoxFilter?.Reset();
            }
            else
            {
                this.MainForm.CurrentCategoryInfo.FilterPanel?.TextBoxFilter?.Reset();
            }

            // Postpone painting while we are performs a long operation
            this.TreeView.SuspendDrawing();
            this.TreeView.Parent?.SuspendDrawing();
            // BeginUpdate comes after the two SuspendDrawing calls and EndUpdate comes before the
            // two ResumeDrawing calls, so the calls nest in reverse order and the finally block
            // unwinds them even when sorting throws.
            this.TreeView.BeginUpdate();
            try
            {
                // Sort nodes
                this.TreeView.TreeViewNodeSorter = new NodeSorter();
                this.TreeView.Sort();
                // The sorter is cleared and Sorted is turned off once Sort has run, so nodes added
                // later keep their insertion order and the saved indexes stay valid.
                this.TreeView.TreeViewNodeSorter = null;
                this.TreeView.Sorted = false;

                // Top-level nodes are all collected here, but below the top level GetSubnodes
                // collects only virtual folders.
                var virtualNodes = new List<FolderBase>();
                RecentAssets recentNode = null;
                // Update node indexes in DB.
                foreach (TreeNode node in this.TreeView.Nodes)
                {
                    // When a root node is not a FolderBase, "as" adds null to the list, and that
                    // null is still passed to UpdateNodeIndex.
                    virtualNodes.Add(node as FolderBase);
                    GetSubnodes(node.Nodes, virtualNodes);

                    // Remember the "Recent" node.
                    if (node is RecentAssets recent)
                    {
                        recentNode = recent;
                    }
                }

                // Update index for Virtual nodes.
                foreach (FolderBase node in virtualNodes)
                {
                    // Each index is saved only after the whole tree is sorted, so every stored
                    // index reflects the final order.
                    this.PluginContext.DataBase.UpdateNodeIndex(node);
                }

                // Move "Recent" node to the top.
                if (recentNode != null && recentNode.Index > 0)
                {
                    // Recent is moved after the other indexes are saved, so it is the only node
                    // whose index changes here, and it is saved again just below.
                    recentNode.Remove();
                    this.TreeView.Nodes.Insert(0, recentNode);

                    // Update index for Virtual node.
                    this.PluginContext.DataBase.UpdateNodeIndex(recentNode);
                }
            }
            finally
            {
                // Restore Drawing
                this.TreeView.EndUpdate();
                // The tree itself resumes without a repaint, and the parent repaint (true) redraws
                // it once.
                this.TreeView.ResumeDrawing(false);
                this.TreeView.Parent?.ResumeDrawing(true);
            }
        }
        /// <summary>
        /// Walks the tree depth first, adding only folders with a DbIndex above zero. A branch
        /// stops at the first node that fails this test, so nothing beneath that node is collected.
        /// </summary>
        private static void GetSubnodes(TreeNodeCollection nodes, List<FolderBase> virtualNodes)
        {
            foreach (TreeNode node in nodes)
            {
                // Skip disk assets.
                if (node is FolderBase fb && fb.DbIndex > 0)
                {
                    virtualNodes.Add(fb);
                    GetSubnodes(node.Nodes, virtualNodes);
                }
            }
        }

        #endregion
    }
}
