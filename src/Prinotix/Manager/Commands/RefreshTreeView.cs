using System;
using System.Threading;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Forms.ShellControls;
using Microsoft.WindowsAPICodePack.Shell;

namespace Prinotix.Manager.Commands
{
    internal class RefreshTreeView : TreeViewCommand
    {
        public RefreshTreeView(Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.TreeRefresh) : base(plugin, treeView, name)
        {
        }

        public override void UpdateState(bool fastLook = false)
        {
            Enabled = true;
        }

        protected virtual void FillTreeView(TreeviewAsset treeView)
        {
            PluginContext.DataBase.FillTreeView(treeView);
        }

        public override void Execute()
        {
            Refresh(true);
        }

        public void RefreshNodes()
        {
            Refresh(false);
        }

        private void Refresh(bool navigate)
        {
            //Commit a pending coalesced move (see DeferredNodeMove) before the tree is rebuilt.
            DeferredNodeMove.Flush();

            //Reset search TextBox
            if (this is RefreshCategoriesTreeView)
            {
                MainForm.CurrentCategoryInfo?.FilterPanelCategory?.TextBoxFilter?.Reset();
            }
            else
            {
                MainForm.CurrentCategoryInfo?.FilterPanel?.TextBoxFilter?.Reset();
            }

            //--- The command may have been invoked with a tree of the other kind (assets vs.
            //categories); the refresh then runs on the tree of the command's own kind, with the
            //command target pinned to that tree.
            TreeviewAsset subjectTree = TreeView;
            if (subjectTree == null)
                return;

            TreeviewAsset ownKindTree = GetTreeOfOwnKind(subjectTree);
            if (!ReferenceEquals(ownKindTree, subjectTree))
            {
                var defaultTree = DefaultTree;
                Proxy.Logging.Instance.TraceDebug(
                    GetType().Name + ": target tree '" + subjectTree.Name + "' (" + subjectTree.GetType().Name +
                    ") is of the wrong kind - redirected to '" + ownKindTree.Name +
                    "'. MenuTarget: " + (EditCommand.MenuTarget?.ToString() ?? "<null>") +
                    " DefaultTree: " + (defaultTree?.Name ?? "<null>") +
                    " Subject: " + (Subject?.Name ?? "<null>"));
                // The scope pins the command target to the redirected tree for the rebuild and is
                // ended on return, even after an exception.
                using (TreeCommandTargetState.Scope(TreeCommandTarget.Resolve(ownKindTree)))
                    RefreshCore(navigate);
                return;
            }

            RefreshCore(navigate);
        }

        /// <summary>
        /// Returns the tree of the kind this command belongs to (the categories tree for
        /// RefreshCategoriesTreeView, the assets tree otherwise) for the category of
        /// <paramref name="tree"/>; falls back to <paramref name="tree"/> when there is none.
        /// </summary>
        private TreeviewAsset GetTreeOfOwnKind(TreeviewAsset tree)
        {
            bool forCategories = this is RefreshCategoriesTreeView;
            if ((tree is TreeviewCategory) == forCategories)
                return tree; //Already a tree of the category this command type belongs to

            var infos = MainForm?.CategoryInfoDictionary;
            if (infos == null || !infos.TryGetValue(tree.Type, out CategoryInfo info) || info == null)
                return tree; //No registered info, let the command see the mismatch

            var own = forCategories ? info.CatTreeView : info.TreeView;
            if (own == null || own.IsDisposed)
                return tree; //Never populated or torn down
            return own;
        }

        private void RefreshCore(bool navigate)
        {
            //--- Remember the current Node if the ListView belongs to this TreeView
            var listViewCurrentNode = TreeView.ListView?.CurrentNode as FolderBase;
            // The list view's node is restored only when it belongs to this tree; a node from
            // another tree would not be found after the rebuild.
            bool hasListViewState = listViewCurrentNode != null && ReferenceEquals(listViewCurrentNode.TreeView, TreeView);
            string listViewPath = null;
            string listViewName = null;
            long listViewDbIndex = 0L;
            if (hasListViewState)
            {
                listViewPath = listViewCurrentNode.FullPath;
                listViewName = listViewCurrentNode.Name;
                listViewDbIndex = listViewCurrentNode.DbIndex;
            }

            //--- Get Current Selected Node
            FolderBase selectedNode = TreeView.SelectedNode as FolderBase ?? GetFocusedNode();
            bool isNodeExpanded = false;
            int nodeIndex = -1;
            string nodeFullPath = null;
            string nodeName = null;
            long nodeDbIndex = 0L;

            //--- Remember TopNode
            if (TreeView.TopNode != null)
            {
                // Only an index among the top-level nodes is kept; after the rebuild the node at
                // that index is scrolled into view again.
                nodeIndex = TreeView.TopNode.Index;
            }

            // Taken before Clear, since clearing the nodes loses the expansion state.
            var expandedPaths = History.GetExpandedPaths(TreeView);

            if (selectedNode != null)
            {
                nodeFullPath = selectedNode.FullPath;
                nodeName = selectedNode.Name;
                isNodeExpanded = selectedNode.IsExpanded;
                nodeDbIndex = selectedNode.DbIndex;
            }

            //When the ListView follows the selected node, its updates are batched together with
            //the tree rebuild below.
            bool navigateListView = navigate && TreeView.ListView != null && ReferenceEquals(TreeView.SelectedNode, selectedNode);
            TreeNode foundNode = null;

            //--- Remove the buttons flashes AND repaints
            TreeView.SuspendDrawing();

            //--- Suspend the drawing of the container as well
            var container = TreeView.Parent;
            if (container != null)
                container.SuspendDrawing();

            //--- Update in single batch
            TreeView.BeginUpdate();
            if (navigateListView)
                TreeView.ListView.BeginUpdate();

            try
            {
                TreeView.Nodes.Clear();

                // Navigate mode clears the selection the normal way; otherwise it is set to empty,
                // keeping the list view where it is.
                if (navigate)
                    TreeView.ClearSelectedNodes();
                else
                    TreeView.SelectedNodes = Array.Empty<ShellTreeNode>();

                FillTreeView(TreeView);

                //--- Clear cached nodes
                MainForm.TreeNodesData.Clear();

                //--- Update all child nodes
                MainForm.TreeNodesData.UpdateChildNodesOf(TreeView.Nodes.Cast<ShellTreeNode>());

                //--- Find the previous Path
                if (!String.IsNullOrWhiteSpace(nodeFullPath))
                {
                    foundNode = TreeView.FindNode(nodeName, nodeFullPath, nodeDbIndex);
                }

                //--- Fall back to the database index
                if (foundNode == null && nodeDbIndex > 0L)
                {
                    // A folder renamed or moved on disk keeps its database index, so it can still
                    // be found after the path lookup fails.
                    foundNode = TreeView.FindNode(nodeDbIndex);
                }

                if (navigate)
                {
                    if (foundNode != null)
                    {
                        //--- Select the found node, navigate ListView
                        TreeView.SelectedNode = foundNode;
                    }
                    else if (selectedNode != null)
                    {
                        // With no match the list view is still shown the old node object, which is
                        // no longer in the tree.
                        TreeView.ListView?.Navigate(selectedNode, true, true);
                    }
                }
                else
                {
                    //--- Restore the node selection without navigating the ListView
                    if (foundNode is ShellTreeNode foundShellNode)
                        TreeView.SelectedNodes = new ShellTreeNode[] { foundShellNode };

                    //--- Rebind the ListView to the rebuilt node of the ListView's own current node,
                    //preserving the ListView's own selection state.
                    if (hasListViewState)
                    {
                        if (TreeView.FindNode(listViewName, listViewPath, listViewDbIndex) is FolderBase listViewNode)
                        {
                            TreeView.RebindListViewNode(listViewNode);
                        }
                        else if (foundNode is FolderBase selectedFolder)
                        {
                            TreeView.ListView?.Navigate(selectedFolder, true, true);
                        }
                        else if (TreeView.ListView != null)
                        {
                            //Detach the ListView from the node that is gone
                            TreeView.ListView.ResetTreeNode();
                            TreeView.ListView.ClearItems();
                        }
                    }
                }

                if (this is RefreshCategoriesTreeView)
                {
                    //--- Refresh recent node, to update recent list of favorite directories which exists.
                    MainForm.RefreshRecentNode(TreeView);
                }
            }
            finally
            {
                //--- Release the updates
                TreeView.EndUpdate();
                if (navigateListView)
                    TreeView.ListView.EndUpdate();
                // The tree is resumed without a repaint and the container with one, so the whole
                // area repaints once.
                TreeView.ResumeDrawing(false);
                if (container != null)
                    container.ResumeDrawing(true);
            }

            //--- Focus on
            var node = TreeView.SelectedNode ?? foundNode;
            if (node != null)
            {
                //--- Expand last selected node if it was expanded previous time.
                if (isNodeExpanded)
                {
                    node.Expand();
                }
                node.EnsureVisibleFixScrolling();
            }

            // Restored after the selected node is expanded and scrolled to, so the saved expansion
            // wins over those changes.
            History.RestoreExpandedPaths(TreeView, expandedPaths);

            //--- Make sure the First Visible node should stay on the screen on same position
            if (nodeIndex >= 0 && TreeView.Nodes.Count > nodeIndex)
            {
                TreeView.Nodes[nodeIndex].EnsureVisibleFixScrolling();
            }

            var nodesToCheck = TreeView.Nodes;
            // Missing folders are marked after the refresh returns, on the UI thread that owns
            // the nodes.
            if (TreeView.IsHandleCreated)
                TreeView.BeginInvoke((Action)(() => UpdateMissingNodes(nodesToCheck)));
            else
                UpdateMissingNodes(nodesToCheck);
        }

        public static void UpdateMissingNodes(TreeNodeCollection nodes)
        {
            if (nodes == null) return;

            var state = false;
            foreach (TreeNode node in nodes)
            {
                // Catalogs are not coloured themselves; only their children are checked, through
                // the recursion below.
                if (node is ShellTreeNode shellNode && !(node is Catalog))
                {
                    // A node with no shell object but a valid path is taken as a folder missing on
                    // disk.
                    if (shellNode.NodeShell == null && AssetPath.IsLegalPath(shellNode.Name))
                    {
                        shellNode.ForeColor = ColorTheme.UseDarkTheme ? Color.DarkOrange : Color.Brown;
                        state = true;
                    }
                }
            }

            foreach (TreeNode node in nodes)
            {
                if (node is Catalog)
                {
                    UpdateMissingNodes(node.Nodes);
                }
            }

            if (state)
            {
                // nodes[0] exists because state can only be set while iterating a non-empty
                // collection.
                nodes[0].TreeView?.Invalidate();
            }
        }
    }
}
