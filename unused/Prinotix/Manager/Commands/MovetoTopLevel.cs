/*
 * Places the focused nested node at position 1 of the tree's root list. A node inside a Catalog is
 * moved there. Any other node is cloned, so the original stays in place. The database then adds or
 * moves the node to match.
 */
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    class MovetoTopLevel : TreeViewCommand
    {
        public MovetoTopLevel(Plugin plugin, TreeviewAsset treeView)
            : base(plugin, treeView)
        {
            Name = CommandNames.MovetoTopLevel;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            TreeView.BeginUpdate();
            var selectedNode = TreeView.SelectedNode;
            var node = GetFocusedNode();
            if (node.Parent is Catalog)
            {
                // Only nodes directly under a Catalog are taken out of their parent. Others are
                // copied.
                node.Remove();
            }
            else
            {
                node = (FolderBase)node.Clone();
            }
            TreeView.Nodes.Insert(1, node);
            if (node.Equals(selectedNode))
            {
                TreeView.SelectedNode = node;
            }
            // A node with DbIndex 0 is added to the database, and any other node is moved.
            if (node.DbIndex == 0)
                CommonProperties.DataBase.AddNode(node, true);
            else
            {
                CommonProperties.DataBase.MoveNode(node);
            }
            TreeView.EndUpdate();
        }

        protected override bool IsEnable()
        {
            if (!base.IsEnable()) return false;
            var node = GetFocusedNode();
            // Level 0 nodes are already at the top and are refused.
            if (node == null || node.Level == 0) return false;
            if (node is Favorites) return false;
            if (node is SceneMaterialFolder) return false;
            if (node is MaterialLibrary) return false;
            // The caption follows the same Catalog test as Execute, using move wording for catalog
            // children and copy wording for all others.
            if (node.Parent is Catalog) Caption = "移至顶级";
            else
                Caption = "复制到顶级";
            return true;
        }
    }
}
