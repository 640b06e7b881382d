/*
 * Context-menu commands for the asset tree views: creating folders on disk, creating catalogs or
 * favorites, and adding selected folders to a catalog. The abstract base picks the tree to act on,
 * from the current menu target or else the tree given at construction. It derives enablement from
 * that tree and the focused node, and offers helpers that reduce a multi-selection to its
 * outermost folders. IncludeToCatalog builds a catalog submenu and routes a click through the
 * drag-and-drop handler of the chosen catalog. NewCatalog can create that catalog on demand. Nodes
 * made by NewFolder and NewCatalog are registered in PluginContext.DataBase before an inline
 * rename starts, and a cancelled catalog rename removes the entry again.
 */
using Autodesk.Max;
using Prinotix.Configuration;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using Prinotix.Thumbnail;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static Prinotix.Manager.Commands.TreeViewCommand;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    public abstract class TreeViewCommand : EditCommand
    {
        /// <summary>
        /// Tree passed to the constructor or later assigned through Subject; used whenever no menu
        /// target is active.
        /// </summary>
        TreeviewAsset _defaultTree;
        /// <summary>
        /// The tree of the active menu target wins, so a command raised from a context menu acts on
        /// that menu's tree. The as-cast gives null for trees of another type, and IsEnable then
        /// reports false.
        /// </summary>
        protected TreeviewAsset TreeView
        {
            get
            {
                TreeCommandTarget target = EditCommand.MenuTarget;
                if (target != null)
                    return target.Tree as TreeviewAsset;

                return DefaultTree as TreeviewAsset;
            }
        }

        /// <summary>
        /// The setter casts to TreeviewAsset, so assigning any other control throws
        /// InvalidCastException; it updates both the base subject and the local field, while the
        /// getter reads only the field.
        /// </summary>
        public override System.Windows.Forms.Control Subject
        {
            get => _defaultTree;
            set => base.Subject = _defaultTree = (TreeviewAsset)value;
        }

        protected TreeViewCommand(Product.Plugin plugin, TreeviewAsset treeView, CommandNames name = default) : base(plugin, treeView, name)
        {
            _defaultTree = treeView;
        }

        /// <summary>
        /// The fastLook flag is ignored here; enablement is always fully recomputed.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {
            Enabled = IsEnable();
        }

        protected virtual bool IsEnable()
        {
            // Disabled while a node label is being edited, so no command can change the tree under
            // an open rename.
            return TreeView != null && !TreeView.LabelEdit && GetFocusedNode() != null;
        }

        /// <summary>
        /// Null nodes, and nodes whose parent is not a DemoRootCatalog, are skipped; Distinct keeps
        /// a root shared by several nodes only once; null input gives an empty list.
        /// </summary>
        protected static List<DemoRootCatalog> GetDemoRootParents(IEnumerable<ShellTreeNode> nodes)
        {
            if (nodes == null)
                return new List<DemoRootCatalog>();

            return nodes
                .Select(node => node?.Parent as DemoRootCatalog)
                .Where(demoRoot => demoRoot != null)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// A demo root is deleted only if it is still in a tree, has no child tree nodes, and the
        /// database lists no child directories for its index. The database entry goes first, then
        /// the tree node.
        /// </summary>
        protected void RemoveEmptyDemoRoots(IReadOnlyList<DemoRootCatalog> demoRoots)
        {
            if (demoRoots == null)
                return;

            foreach (DemoRootCatalog demoRoot in demoRoots)
            {
                if (demoRoot.TreeView != null &&
                    demoRoot.Nodes.Count <= 0 &&
                    !PluginContext.DataBase.HasChildDirectories(demoRoot.DbIndex))
                {
                    PluginContext.DataBase.RemoveNode(demoRoot);
                    demoRoot.RemoveNode();
                    Logging.Instance.Info("Demo catalog removed: no brand catalogs left");
                }
            }
        }

        /// <summary>
        /// Null nodes clears both selections. Otherwise the previous selection is kept if it is
        /// still among nodes, else a lone node is chosen. Example: nodes {A, B}, selectedNode C
        /// gives SelectedNode null and SelectedNodes [A, B].
        /// </summary>
        protected void RestoreSelection(ShellTreeNode selectedNode, IReadOnlyList<ShellTreeNode> nodes)
        {
            TreeviewAsset treeView = TreeView;
            if (treeView == null)
                return;

            if (nodes == null)
            {
                treeView.SelectedNode = null;
                treeView.SelectedNodes = Array.Empty<ShellTreeNode>();
                return;
            }

            ShellTreeNode nodeToSelect = selectedNode != null && nodes.Contains(selectedNode)
                ? selectedNode
                : (nodes.Count == 1 ? nodes[0] : null);

            treeView.SelectedNode = nodeToSelect;
            treeView.SelectedNodes = nodes.ToArray();
        }

        /// <summary>
        /// Demo catalogs show their DisplayName. Rooted names are returned whole, relative ones are
        /// cut to their last path part, and a blank result falls back to the full name.
        /// </summary>
        protected static string GetNodeName(ShellTreeNode treeNode)
        {
            string name = treeNode.Name;
            if(treeNode is DemoCatalog)
            {
                return treeNode.DisplayName;
            }

            string directoryName;
            if (AssetPath.IsPathRooted(name))
                directoryName = name;
            else
                directoryName = AssetPath.GetFileName(name);

            if (string.IsNullOrWhiteSpace(directoryName))
                return name;

            return directoryName;
        }
        /// <summary>
        /// Sorts the caller's list in place and returns the same instance for one element. Sorting
        /// by Level, then by name, places ancestors before descendants, so one pass finds the
        /// outermost nodes. Example: [C:\A\B at level 2, C:\A at level 1] sorts to [C:\A, C:\A\B];
        /// B lies under A, so the result is [C:\A] and isSubnodesSelected is true.
        /// </summary>
        protected static List<ShellTreeNode> GetOptimizedDirs(List<ShellTreeNode> directories, ref bool isSubnodesSelected)
        {
            // The flag is reset first, so empty or single-item input always reports false.
            isSubnodesSelected = false;

            if (directories == null || directories.Count == 0)
                return new List<ShellTreeNode>();

            if (directories.Count == 1)
                return directories;

            directories.Sort((a, b) =>
            {
                int levelCompare = a.Level.CompareTo(b.Level);
                return levelCompare == 0 ? string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase) : levelCompare;
            });

            List<ShellTreeNode> topLevelNodes = FindTopLevelNodes(directories, ref isSubnodesSelected);

            if (topLevelNodes.Count <= 1)
                return topLevelNodes;

            return RemoveRedundantSystemNodes(topLevelNodes);
        }

        /// <summary>
        /// Each node is tested only against nodes already kept; because of the sort order, a kept
        /// node can never later turn out to lie under a node that comes after it.
        /// </summary>
        private static List<ShellTreeNode> FindTopLevelNodes(List<ShellTreeNode> sortedDirectories, ref bool isSubnodesSelected)
        {
            List<ShellTreeNode> topLevelNodes = new List<ShellTreeNode>();
            HashSet<ShellTreeNode> nodesToRemove = new HashSet<ShellTreeNode>();

            foreach (ShellTreeNode currentNode in sortedDirectories)
            {
                if (currentNode == null || nodesToRemove.Contains(currentNode))
                    continue;
                bool isUnique = true;
                foreach (ShellTreeNode existingNode in topLevelNodes)
                {
                    if (IsChildOf(currentNode, existingNode))
                    {
                        isUnique = false;
                        nodesToRemove.Add(currentNode);
                        break;
                    }
                }

                if (isUnique)
                {
                    topLevelNodes.Add(currentNode);
                }
            }

            // The flag is true when at least one node was dropped for lying under a kept node.
            isSubnodesSelected = nodesToRemove.Count > 0;
            return topLevelNodes;
        }

        /// <summary>
        /// A potential child must sit deeper in the tree. Tree containment is checked first. The
        /// path check then catches nodes from separate branches that point into the same directory.
        /// </summary>
        private static bool IsChildOf(ShellTreeNode child, ShellTreeNode potentialParent)
        {
            if (child.Level <= potentialParent.Level)
                return false;

            if (potentialParent.Nodes?.ContainsRecursive(child) == true)
                return true;

            return AssetPath.IsPathAncestorOf(child.Name, potentialParent.Name);
        }

        /// <summary>
        /// Only shell-backed nodes, those with a NodeShell, are compared against each other. Nodes
        /// without one pass through unchanged and are placed first, so the order of the result can
        /// differ from its input.
        /// </summary>
        private static List<ShellTreeNode> RemoveRedundantSystemNodes(List<ShellTreeNode> topLevelNodes)
        {
            List<ShellTreeNode> systemNodes = topLevelNodes.Where(n => n.NodeShell != null).ToList();
            List<ShellTreeNode> otherNodes = topLevelNodes.Where(n => n.NodeShell == null).ToList();

            // With at most one shell-backed node there is nothing to merge, and the list is
            // returned as given.
            if (systemNodes.Count <= 1)
                return topLevelNodes;

            List<ShellTreeNode> result = new List<ShellTreeNode>();
            HashSet<ShellTreeNode> toRemove = new HashSet<ShellTreeNode>();

            for (int i = 0; i < systemNodes.Count; i++)
            {
                ShellTreeNode node1 = systemNodes[i];
                if (toRemove.Contains(node1))
                    continue;

                for (int j = i + 1; j < systemNodes.Count; j++)
                {
                    ShellTreeNode node2 = systemNodes[j];
                    if (toRemove.Contains(node2))
                        continue;

                    // Siblings under a shell-backed parent are never merged. A pair is compared
                    // only if the nodes have different parents or their shared parent has no
                    // shell.
                    if (node1.Parent != node2.Parent || (node1.Parent as ShellTreeNode)?.NodeShell == null)
                    {
                        if (AreSystemNodesRelated(node1, node2))
                        {
                            // The shallower node of a related pair survives. At equal level, such
                            // as the same path reached through two branches, the earlier node in
                            // sorted order is kept.
                            if (node1.Level < node2.Level)
                            {
                                toRemove.Add(node2);
                            }
                            else if (node1.Level > node2.Level)
                            {
                                toRemove.Add(node1);
                                // Once node1 is removed it is no longer compared, so the inner
                                // loop stops.
                                break;
                            }
                            else
                            {
                                toRemove.Add(node2);
                            }
                        }
                    }
                }
            }

            result.AddRange(otherNodes);
            result.AddRange(systemNodes.Where(n => !toRemove.Contains(n)));

            return result;
        }

        /// <summary>
        /// Nodes are related if either contains the other in the tree, or if their paths are equal
        /// or nested; a node with an empty name can only be related through containment.
        /// </summary>
        private static bool AreSystemNodesRelated(ShellTreeNode node1, ShellTreeNode node2)
        {
            if (node1.Nodes?.ContainsRecursive(node2) == true ||
                node2.Nodes?.ContainsRecursive(node1) == true)
            {
                return true;
            }

            return !string.IsNullOrEmpty(node1.Name) &&
                   !string.IsNullOrEmpty(node2.Name) &&
                   (AssetPath.IsPathEquals(node1.Name, node2.Name) ||
                    AssetPath.IsPathAncestorOf(node1.Name, node2.Name) ||
                    AssetPath.IsPathAncestorOf(node2.Name, node1.Name));
        }
    }

    /// <summary>
    /// Creates a real directory under the focused shell folder, shows it in the tree and opens an
    /// inline rename on it.
    /// </summary>
    class NewFolder : TreeViewCommand
    {
        public NewFolder(Product.Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.NewFolder) : base(plugin, treeView, name)
        {
        }

        public override void Execute()
        {
            // Enablement is rechecked, so Execute does nothing if conditions changed after the
            // menu was built.
            UpdateState();
            if (!Enabled)
                return;

            ShellTreeNode selectedNode = GetFocusedNode();
            if (selectedNode == null)
                return;

            if (selectedNode.NodeShell == null)
                return;

            // The directory is made on disk first; the tree is touched only if the returned path
            // is legal and exists.
            string newName = DirectoryEx.MakeNewFolder(selectedNode.NodeShell.ParsingName);

            if (!AssetPath.IsLegalPath(newName) || !AssetDirectory.Exists(newName))
                return;

            // LabelEdit stays on for the following BeginEdit and is switched off again only when
            // the new node cannot be found.
            TreeView.LabelEdit = true;
            FolderBase node = null;
            // Drawing is suspended on the tree and its parent while children reload and expand;
            // the finally block resumes both even if the refresh throws.
            TreeView.SuspendDrawing();
            var viewParent = TreeView.Parent;
            viewParent?.SuspendDrawing();

            try
            {
                // Child nodes are reloaded from disk so the new directory appears. The
                // non-recursive Find then looks it up by its full path as the node key.
                selectedNode.UpdateNodes(true, true);

                selectedNode.Expand();

                TreeNode[] nodeList = selectedNode.Nodes.Find(newName, false);
                if (nodeList.Length > 0)
                {
                    node = (FolderBase)nodeList[0];
                    TreeView.SelectedNode = node;
                    node.EnsureVisibleFixScrolling();
                }
            }
            finally
            {
                TreeView.ResumeDrawing(false);
                TreeView.Parent?.ResumeDrawing(true);
            }

            if (node == null)
            {
                TreeView.LabelEdit = false;
                return;
            }
            // The database entry is added only once the node is present in the tree.
            PluginContext.DataBase.AddNode(node, false);


            if (node.NodeShell != null)
                node.BeginEdit();
        }

        protected override bool IsEnable()
        {
            if (!base.IsEnable())
                return false;

            if (PluginContext.DataBase.ReadOnly)
                return false;

            if (IsSeveralTreeNodesProcessed())
                return false;


            if (TreeView.IsFiltered)
                return false;

            FolderBase node = GetFocusedNode();

            // Catalog-type trees hold no disk folders, and the special folder kinds below cannot
            // take a new subfolder either.
            if (TreeView.Type == AssetCategory.Catalog || node == null || node is DemoCatalog)
                return false;

            if (node is Favorites)
                return false;

            if (node is SceneMaterialFolder)
                return false;

            if (node is MaterialFolder)
                return false;

            if (node is MaterialLibrary)
                return false;

            // A folder without shell backing has no path to create a directory in.
            if (node.NodeShell == null)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Adds the selected folders to a catalog chosen from a submenu, or to a new catalog named in a
    /// dialog.
    /// </summary>
    class IncludeToCatalog : TreeViewCommand
    {
        public IncludeToCatalog(Product.Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.IncludeToCatalog) : base(plugin, treeView, name)
        {
            Caption = string.Format(Resources.TreeViewCommands_IncludeToFormat, Resources.Common_Catalog);
        }

        public override void Execute()
        {

        }
        /// <summary>
        /// A Tag of CommandNames.NewCatalog creates a catalog first, while a Catalog Tag is used
        /// directly. The nodes are then wrapped as drag data and handed to the destination's drop
        /// handler, so inclusion follows the same validation and handling as a real drop.
        /// </summary>
        private void Execute(ToolStripItem item)
        {
            TreeNode destinationNode = null;

            if (item.Tag.Equals(CommandNames.NewCatalog))
                destinationNode = AddNode(TreeView, item.Text);

            if (item.Tag is Catalog destNode)
                destinationNode = destNode;

            if (destinationNode == null)
                return;

            List<ShellTreeNode> processedNodes = GetProcessedNodes();
            if (processedNodes.Count == 0)
                return;

            DragData dragData = new DragData(processedNodes, null, true);
            DataObject dataObject = new DataObject();
            dataObject.SetData(dragData);
            MemoryStream dropEffect = DragDropData.GetDropEffectStream(true);
            dataObject.SetData("Preferred DropEffect", dropEffect);

            DragDropHandler dragDropHandler = DragDropHandler.GetDragDropHandler(TreeView, (FolderBase)destinationNode);
            if (dragDropHandler == null || !dragDropHandler.IsValidDropTarget(dataObject))
                return;

            dragDropHandler.HandleDrop(dataObject);
        }



        /// <summary>
        /// Returns null if the name dialog is not confirmed, which makes Execute stop.
        /// </summary>
        private TreeNode AddNode(TreeView treeView, string catalogName)
        {
            NameForm selectNameFrom = new NameForm(catalogName);

            if (selectNameFrom.ShowDialog(treeView) != DialogResult.OK)
                return null;
            return ((NewCatalog)CommandManager.GetCommand(PluginContext.Plugin, CommandNames.NewCategory)).AddNode(treeView, null, selectNameFrom.ReturnName, false);
        }

        /// <summary>
        /// In category trees the command is both disabled and hidden, not just greyed out; demo
        /// catalogs and demo roots cannot be included.
        /// </summary>
        protected override bool IsEnable()
        {
            if (TreeView.LabelEdit)
                return false;

            if(TreeView is TreeviewCategory)
            {
                Enabled = false;
                Visible = false;
                return false;
            }
            Visible = true;
            FolderBase selected = GetFocusedNode();
            if (selected == null || selected is DemoCatalog || selected is DemoRootCatalog)
                return false;

            return true;


        }

        /// <summary>
        /// If the focused node is part of the selection, the whole selection is reduced to its
        /// outermost folders. Otherwise only the focused node is used, for example after
        /// right-clicking an unselected node.
        /// </summary>
        List<ShellTreeNode> GetProcessedNodes()
        {
            List<ShellTreeNode> processedNodes = GetProcessedTreeNodes();

            FolderBase selectedNode = GetFocusedNode();

            bool isSubnodesSelected = false;
            if (processedNodes.Contains(selectedNode))
                processedNodes = GetOptimizedDirs(processedNodes, ref isSubnodesSelected);
            else
                processedNodes = new List<ShellTreeNode> { selectedNode };

            return processedNodes;
        }
        /// <summary>
        /// The dropdown is rebuilt each time this runs. Removing the handler before adding it keeps
        /// a single subscription however often the method is called.
        /// </summary>
        public void AddSubItems(ToolStripMenuItemWithCommand item)
        {
            if (!IsEnable())
                return;

            item.DropDownItemClicked -= new ToolStripItemClickedEventHandler(IncludeToCatalog_DropDownItemClicked);
            item.DropDownItemClicked += new ToolStripItemClickedEventHandler(IncludeToCatalog_DropDownItemClicked);


            // At least one existing entry is required: the last one is kept and put back at the
            // end, after a separator if any catalogs were listed.
            if (item.DropDownItems.Count < 1)
                return;

            FolderBase selected = GetFocusedNode();

            ToolStripItem last = item.DropDownItems[item.DropDownItems.Count - 1];
            item.DropDownItems.Clear();

            List<ShellTreeNode> selectedNodes = GetProcessedNodes();


            // Only the collection passed in is scanned, without recursion, so only root-level
            // catalogs are offered. Demo roots, catalogs already holding a child keyed by the
            // focused node's name, selected nodes and the focused node are left out.
            void AddCatalogItems(TreeNodeCollection nodes, ToolStripMenuItem parentItem)
            {
                foreach (TreeNode treeNode in nodes)
                {
                    if (treeNode is Catalog && !(treeNode is DemoRootCatalog) && !treeNode.Nodes.ContainsKey(selected.Name) && !selectedNodes.Contains<TreeNode>(treeNode) && treeNode != selected)
                    {
                        ToolStripMenuItem subItem = new ToolStripMenuItem(treeNode.Text);
                        subItem.Tag = treeNode;
                        subItem.Image = TreeView.ImageList.Images[treeNode.ImageKey];
                        parentItem.DropDownItems.Add(subItem);
                    }
                }
            }

            AddCatalogItems(TreeView.Nodes, item);
            if (item.DropDownItems.Count > 0)
                item.DropDownItems.Add(new ToolStripSeparator());
            item.DropDownItems.Add(last);
        }

        /// <summary>
        /// The current target is preferred, else the pending target for the dropdown's owner. It is
        /// set for the duration of Execute and reset in finally, even if Execute throws.
        /// </summary>
        void IncludeToCatalog_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            TreeCommandTarget target = TreeCommandTargetState.Current;
            if (target == null)
                target = TreeCommandTargetState.TakePending((sender as ToolStripItem)?.Owner);
            try
            {
                TreeCommandTargetState.Set(target);
                Execute(e.ClickedItem);
            }
            finally
            {
                TreeCommandTargetState.Reset();
            }
        }
    }

    /// <summary>
    /// Creates a catalog or a favorites node, registers it in the database and can start an inline
    /// rename.
    /// </summary>
    class NewCatalog : TreeViewCommand
    {
        public NewCatalog(Product.Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.NewCatalog) : base(plugin, treeView, name)
        {
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
                return;
            FolderBase node = GetFocusedNode();
            AddNode(TreeView, node, Caption, true);
        }

        /// <summary>
        /// A SmartCategory parent is replaced by its own parent. Favorites are created at the root
        /// of a category tree or under a Favorites parent, and Catalog everywhere else. Example:
        /// parent null in a TreeviewCategory gives Favorites, while parent null in another tree
        /// gives Catalog.
        /// </summary>
        public FolderBase AddNode(TreeView parentTree, FolderBase parent, string text, bool renameOnCreate)
        {
            if (parent is SmartCategory)
                parent = parent.Parent;

            FolderBase node;
            if (parentTree is TreeviewCategory &&
                (parent == null || parent is Favorites))
                node = new Favorites(text);
            else if (parent is Favorites)
                node = new Favorites(text);
            else
                node = new Catalog(text);


            if (parent == null)
                parentTree.Nodes.Add(node);
            else
            {
                // Children are reloaded before the new node is inserted at index 0, so a later
                // reload does not push it out of that position.
                parent.UpdateNodes(true, true);
                parent.Nodes.Insert(0, node);
            }
            // Registering before the rename lets a cancelled edit remove the same database entry
            // again.
            PluginContext.DataBase.AddNode(node, false);
            if (renameOnCreate)
            {
                parent?.Expand();
                // Unsubscribing first keeps one handler attached however often AddNode runs.
                parentTree.AfterLabelEdit -= new NodeLabelEditEventHandler(TreeView_AfterLabelEdit);
                parentTree.AfterLabelEdit += new NodeLabelEditEventHandler(TreeView_AfterLabelEdit);
                parentTree.LabelEdit = true;
                node.BeginEdit();
            }
            // The walk goes up to the root node, whose whole branch is then refreshed in the
            // shared tree data.
            FolderBase root = node;
            while (root.Parent != null)
                root = root.Parent;

            MainForm.TreeNodesData.UpdateChildNodesOf(root, true);
            return node;
        }

        protected void TreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Falls back to the command's tree if the sender is not a TreeView.
            System.Windows.Forms.TreeView tree = sender as System.Windows.Forms.TreeView ?? TreeView;
            if (e.CancelEdit)
            {
                // A cancelled rename deletes the freshly created node from the tree, and its database
                // entry added in AddNode. The handler unsubscribes itself after every edit.
                PluginContext.DataBase.RemoveNode(e.Node as FolderBase);
                e.Node.Remove();
                tree.LabelEdit = false;
            }
            tree.AfterLabelEdit -= new NodeLabelEditEventHandler(TreeView_AfterLabelEdit);
        }

        /// <summary>
        /// The caption is updated as a side effect, even on paths that return false, so the menu
        /// text can match the focused node before any other check.
        /// </summary>
        protected override bool IsEnable()
        {
            if (TreeView.LabelEdit)
                return false;

            // A filtered tree cannot take new catalogs, since the new node would appear among
            // filtered results.
            if (TreeView.IsFiltered)
            {
                Enabled = false;
                return false;
            }

            Visible = true;
            TreeNode node = GetFocusedNode();

            if (node is RecentAssets || node is AiFavorites )
            {
                Caption = string.Format(Resources.TreeViewCommands_NewCaptionFormat,Resources.DragDrop_CategoryFallback);
                return false;
            }

            if (node is SmartCategory)
            {
                Caption = string.Format(Resources.TreeViewCommands_NewCaptionFormat, Resources.DragDrop_CategoryFallback);
                return false;
            }

            if (TreeView is TreeviewCategory && node == null)
                Caption = string.Format(Resources.TreeViewCommands_NewCaptionFormat, Resources.DragDrop_CategoryFallback);
            else if (node == null)
                Caption = string.Format(Resources.TreeViewCommands_NewCaptionFormat, Resources.Common_Catalog);
            else
            {
                // Favorites nodes use the category wording; other types use their class name.
                // Example: a focused Catalog node puts "Catalog" into the caption format.
                string typeName = node.GetType() == typeof(Favorites)
                    ? Resources.DragDrop_CategoryFallback
                    : node.GetType().Name;
                Caption = string.Format(Resources.TreeViewCommands_NewCaptionFormat, typeName);
            }

            if (node != null)
            {
                // A focused node that is not a Catalog, or that is a demo root, hides the command
                // rather than merely disabling it.
                if ((!(node is Catalog)) || node is DemoRootCatalog)
                {
                    Visible = false;
                    return false;
                }
            }

            // The remaining checks only disable the command, leaving it visible with the caption
            // computed above.
            if (PluginContext.DataBase.ReadOnly)
                return false;

            if (IsSeveralTreeNodesProcessed())
                return false;

            if (node is SceneMaterialFolder)
                return false;

            if (node is MaterialFolder)
                return false;

            if (node is MaterialLibrary)
                return false;

            if (node is SystemFolder)
                return false;

            return true;
        }
    }
}
