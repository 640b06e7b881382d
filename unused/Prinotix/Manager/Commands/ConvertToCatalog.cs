/*
 * Replaces the focused folder node with a Catalog node of the same short name, at the same
 * position under the same parent. Its children move to the catalog, and the database record of the
 * old node is swapped for the new one. Tree drawing is suspended for the whole change.
 */
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    class ConvertToCatalog : TreeViewCommand
    {
        public ConvertToCatalog(Plugin plugin, TreeviewAsset treeView)
            : base(plugin, treeView)
        {
            Name = CommandNames.ConvertToCatalog;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            TreeView.BeginUpdate();
            var selectedNode = TreeView.SelectedNode;
            var node = GetFocusedNode();
            // Only the last path part of the node's Name becomes the catalog's name.
            var catalogNode = new Catalog(AssetPath.GetFileName(node.Name));
            if (node.Nodes.Count > 0)
            {
                // The child list is refreshed before the children are copied out, and it is
                // cleared before they are added to the catalog, because a TreeNode can belong to
                // only one collection at a time.
                node.UpdateNodes(true);
                var nodes = node.Nodes.Cast<TreeNode>().ToArray();
                node.Nodes.Clear();
                catalogNode.Nodes.AddRange(nodes);
            }
            // The old node leaves the database while it is still attached to the tree. The catalog
            // is added to the database only after EndUpdate.
            CommonProperties.DataBase.RemoveNode(node);
            var parentNode = node.Parent;
            // The index is read before Remove, so the catalog goes back into the same slot. For
            // example, a node at index 2 leaves and the catalog is inserted at index 2.
            var oldIndex = node.Index;
            node.Remove();
            if (parentNode == null)
            {
                TreeView.Nodes.Insert(oldIndex, catalogNode);
            }
            else
            {
                parentNode.Nodes.Insert(oldIndex, catalogNode);
            }
            // Removing a node can change the tree's selection. The catalog is selected if the old
            // node was selected, or if the selection moved during the swap.
            if (node.Equals(selectedNode) || TreeView.SelectedNode != selectedNode)
            {
                TreeView.SelectedNode = catalogNode;
            }
            foreach (FolderBase n in catalogNode.Nodes)
            {
                // A moved child with no children gets a placeholder child, so the tree still shows
                // it as expandable.
                if (n.Nodes.Count == 0) n.Nodes.Add(new ShellTreeNode(" : "));
            }
            TreeView.EndUpdate();
            CommonProperties.DataBase.AddNode(catalogNode, true);
        }

        protected override bool IsEnable()
        {
            // The command is hidden entirely in ColorIO trees.
            if (TreeView.Type == TreeViewType.ColorIO) { Visible = false; return false; }
            if (!base.IsEnable()) return false;
            var node = GetFocusedNode();
            if (node == null) return false;
            if (node is Catalog) return false;
            // Root nodes can always be converted. Under a parent, Favorites children are refused,
            // and a SystemFolder is refused only when its parent is also a SystemFolder.
            if (node.Parent == null) return true;
            if (node.Parent is Favorites) return false;
            if (!(node is SystemFolder)) return true;
            if (node.Parent is SystemFolder) return false;
            return true;
        }
    }
}
