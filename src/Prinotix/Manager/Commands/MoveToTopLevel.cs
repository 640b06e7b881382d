/*
 * Places the selected sibling folders at the top level of the tree, directly after the first root
 * node. A folder whose parent is a Catalog is detached and moved, keeping its database record. Any
 * other folder is cloned, so the original stays where it is and the copy gets its own record.
 * TreeNodesData is then updated to match: copied for clones, renamed for moved nodes. IsEnable
 * requires a non-root focused node, all selected nodes sharing its parent, no special folder
 * types, and a drop handler that accepts each node as a drop onto the tree; it also switches the
 * caption between move and copy.
 */
#nullable disable
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using ListView = Prinotix.Manager.ShellControls.ListViewBase;
using TreeView = System.Windows.Forms.TreeView;

namespace Prinotix.Manager.Commands;
using Prinotix.Manager.Localization.Properties;

internal class MoveToTopLevel : TreeViewCommand
{
    public MoveToTopLevel(Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.MoveToTopLevel)
        : base(plugin, treeView, name)
    {
    }

    public override void Execute()
    {
        UpdateState(fastLook: false);
        if (!base.Enabled)
        {
            return;
        }

        // Refreshing is suspended on both the tree and the list view, and resumed at the end of
        // the method.
        TreeView.BeginUpdateRefresh();
        ((ListView)TreeView.ListView)?.BeginUpdateRefresh();
        ShellTreeNode shellTreeNode = TreeView.SelectedNode as ShellTreeNode;
        FolderBase focusedNode = GetFocusedNode();
        List<FolderBase> folders = GetProcessedTreeNodes().Cast<FolderBase>().ToList();
        // Each folder is inserted at index 1, which pushes earlier inserts down. Reversing first
        // keeps the original order: A,B,C is processed as C,B,A and ends as A,B,C.
        folders.Reverse();
        List<ShellTreeNode> movedNodes = new List<ShellTreeNode>(folders.Count);
        ShellTreeNode newSelectedNode = null;
        foreach (FolderBase item in folders)
        {
            FolderBase folderBase = item;
            // The old full path and the old root's DbIndex are captured before detaching or
            // cloning. They serve as the old key in the Copy and Rename calls below.
            string fullPath = folderBase.FullPath;
            FolderBase root = folderBase;
            bool isCloned = false;
            // Climbs to the top-level ancestor, whose DbIndex identifies the tree the folder came
            // from.
            while (root.Parent != null)
            {
                root = root.Parent;
            }

            long dbIndex = root.DbIndex;
            if (folderBase.Parent is Catalog)
            {
                folderBase.Remove();
            }
            else
            {
                isCloned = true;
                folderBase = (FolderBase)folderBase.Clone();
            }

            // Index 1 keeps whatever node is at index 0 in first place.
            TreeView.Nodes.Insert(1, folderBase);
            movedNodes.Add(folderBase);
            if (item == shellTreeNode)
            {
                newSelectedNode = folderBase;
            }

            // A clone, or a folder with no database record, is added as new. Otherwise its record is
            // moved to the root (null parent).
            if (isCloned || item.DbIndex < 1)
            {
                base.PluginContext.DataBase.AddNode(folderBase, true);
            }
            else
            {
                base.PluginContext.DataBase.MoveNode(folderBase, null);
            }

            if (isCloned)
            {
                // A clone gets a copy of the stored data under its new path and index, and the
                // original's data stays in place.
                MainForm.TreeNodesData.Copy(fullPath, dbIndex, folderBase.FullPath, folderBase.DbIndex);
            }
            else
            {
                // A moved node's stored data is rekeyed from its old root and path to the new
                // ones.
                MainForm.TreeNodesData.Rename(folderBase, folderBase.DbIndex, dbIndex, folderBase.FullPath, fullPath);
            }
        }

        // The focused node's children are updated because moved folders may have been detached
        // from it.
        MainForm.TreeNodesData.UpdateChildNodesOf(focusedNode, update: true);
        // movedNodes is reversed back into the original selection order before the selection is
        // restored.
        movedNodes.Reverse();
        RestoreSelection(newSelectedNode ?? shellTreeNode, movedNodes);
        TreeView.EndUpdateRefresh();
        ((ListView)TreeView.ListView)?.EndUpdateRefresh(false);
    }

    protected override bool IsEnable()
    {
        if (!base.IsEnable())
        {
            return false;
        }

        if (base.PluginContext.DataBase.ReadOnly)
        {
            return false;
        }

        ShellTreeNode shellTreeNode = GetFocusedNode();
        if (shellTreeNode == null || shellTreeNode.Level == 0)
        {
            return false;
        }

        List<ShellTreeNode> processedTreeNodes = GetProcessedTreeNodes();
        // Every selected node must share the focused node's parent.
        if (processedTreeNodes.Any((ShellTreeNode node) => !(node.Parent == shellTreeNode.Parent)))
        {
            return false;
        }

        foreach (ShellTreeNode item in processedTreeNodes)
        {
            if (item is SceneMaterialFolder || item is RecentAssets)
            {
                return false;
            }

            if (item is MaterialLibrary)
            {
                return false;
            }

            if (item is AiFavorites)
            {
                return false;
            }

            // The caption is set on each pass. Because all nodes share one parent, every pass sets
            // the same caption.
            if (item.Parent is Catalog)
            {
                base.Caption = Resources.TreeViewCommands_MoveToTopLevel;
            }
            else
            {
                base.Caption = Resources.TreeViewCommands_CopyToTopLevel;
            }

            if (item.Parent is Favorites && !(item is Favorites))
            {
                return false;
            }

            // Simulates dragging this node onto the tree. The command is disabled when no drop
            // handler exists or when the handler refuses the drop.
            DataObject dataObject = new DataObject();
            DragData dragData = new DragData(item, null, true);
            dataObject.SetData(dragData);
            DragDropHandler dragDropHandler = DragDropHandler.GetDragDropHandler(TreeView, null);
            if (dragDropHandler == null || !dragDropHandler.IsValidDropTarget(dataObject))
            {
                return false;
            }
        }

        return true;
    }
}
