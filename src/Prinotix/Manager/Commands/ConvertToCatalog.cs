/*
 * Replaces each selected folder node in the asset tree with a new Catalog node of the same name at
 * the same position, and moves the folder's children under it. Execute rechecks availability, then
 * for each processed node removes the folder's database record and tree node, inserts the catalog
 * in its place and registers the catalog with the database. Selection is then restored to the
 * catalog that replaced the focused node. IsEnable hides the command for material trees and
 * disables it when the database is read-only, when nothing is selected, when a catalog is already
 * selected, or for some folders under Favorites or system folders.
 */
#nullable disable
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using TreeView = System.Windows.Forms.TreeView;

namespace Prinotix.Manager.Commands;

internal class ConvertToCatalog : TreeViewCommand
{
    public ConvertToCatalog(Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.ConvertToCatalog)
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

        // Repainting is suspended while nodes are removed and inserted, and resumed by EndUpdate
        // after the loop.
        TreeView.BeginUpdate();
        ShellTreeNode focusedNode = TreeView.SelectedNode as ShellTreeNode;
        List<ShellTreeNode> processedTreeNodes = GetProcessedTreeNodes();
        List<ShellTreeNode> catalogs = new List<ShellTreeNode>(processedTreeNodes.Count);
        ShellTreeNode focusedCatalog = null;
        // Cast assumes every processed node is a FolderBase; any other node type throws
        // InvalidCastException here.
        foreach (FolderBase item in processedTreeNodes.Cast<FolderBase>())
        {
            // The catalog takes the last path segment of Name, so a folder named
            // "D:\Assets\Chairs" becomes catalog "Chairs". When Name yields no usable file name,
            // the display Text is used.
            string catalogName = AssetPath.GetFileName(item.Name);
            if (string.IsNullOrWhiteSpace(catalogName))
            {
                catalogName = item.Text;
            }

            Catalog catalog = new Catalog(catalogName);
            if (item.Nodes.Count > 0)
            {
                // Children are refreshed first so the catalog receives the current list. They are
                // cleared from the folder before AddRange because a TreeNode can belong to only
                // one collection at a time.
                item.UpdateNodes(refresh: true, invalidate: false);
                TreeNode[] nodes = item.Nodes.Cast<TreeNode>().ToArray();
                item.Nodes.Clear();
                catalog.Nodes.AddRange(nodes);
            }

            base.PluginContext.DataBase.RemoveNode(item);
            // Parent and Index are read before RemoveNode, because a detached node no longer
            // reports its old position.
            FolderBase parent = item.Parent;
            int index = item.Index;
            item.RemoveNode();
            // A null parent means the folder was a root node, so the catalog goes into the tree's
            // own collection.
            if (parent == null)
            {
                TreeView.Nodes.Insert(index, catalog);
            }
            else
            {
                parent.Nodes.Insert(index, catalog);
            }

            catalogs.Add(catalog);
            if (item == focusedNode)
            {
                focusedCatalog = catalog;
            }

            // Moved child folders with no children get a placeholder node so they keep an expand
            // glyph.
            foreach (FolderBase childFolder in catalog.Nodes.OfType<FolderBase>())
            {
                if (childFolder.Nodes.Count == 0)
                {
                    childFolder.Nodes.Add(new DefaultNode());
                }
            }

            // The catalog is added to the database only after its children are attached.
            base.PluginContext.DataBase.AddNode(catalog, true);
        }

        TreeView.EndUpdate();
        // focusedCatalog stays null when the selected node was not among the converted ones.
        RestoreSelection(focusedCatalog, catalogs);
    }

    protected override bool IsEnable()
    {
        if (!base.IsEnable())
        {
            return false;
        }

        // In a material tree the command is hidden as well as disabled.
        if (TreeView.Type == AssetCategory.Materials)
        {
            base.Visible = false;
            return false;
        }

        base.Visible = true;
        if (!base.IsEnable())
        {
            return false;
        }

        if (base.PluginContext.DataBase.ReadOnly)
        {
            return false;
        }

        List<ShellTreeNode> processedTreeNodes = GetProcessedTreeNodes();
        if (processedTreeNodes.Count < 1)
        {
            return false;
        }

        if (processedTreeNodes.Any((ShellTreeNode treeNode) => treeNode is Catalog || treeNode is DemoCatalog))
        {
            return false;
        }

        // A selection made up only of root nodes is always convertible.
        if (Enumerable.All(processedTreeNodes, (ShellTreeNode treeNode) => treeNode.Parent == null))
        {
            return true;
        }

        if (processedTreeNodes.Any((ShellTreeNode treeNode) => treeNode.Parent is Favorites))
        {
            return false;
        }

        // If no system folder is selected the command is enabled. Otherwise it is enabled only
        // when no selected node sits directly under a system folder.
        if (Enumerable.All(processedTreeNodes, (ShellTreeNode treeNode) => !(treeNode is SystemFolder)))
        {
            return true;
        }

        if (processedTreeNodes.Any((ShellTreeNode treeNode) => treeNode.Parent is SystemFolder))
        {
            return false;
        }

        return true;
    }
}
