/*
 * Moves the focused tree node one place down among its siblings and records the new order in the
 * database. IsEnable caches the node, so Execute calls UpdateState first and then works on that
 * cached node.
 */
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    class MoveBelow : TreeViewCommand
    {
        /// <summary>
        /// Set by IsEnable during UpdateState and read by Execute right after.
        /// </summary>
        FolderBase _focusedNode;
        public MoveBelow(Plugin plugin, TreeviewAsset treeView)
            :
            base(plugin, treeView)
        {
            Name = CommandNames.MoveBelow;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            TreeView.BeginUpdate();
            TreeView.ListView.BeginUpdate();
            TreeView.ListView.SuspendLayout();
            var selectedNode = TreeView.SelectedNode;
            int index = _focusedNode.Index;
            var parentNode = _focusedNode.Parent == null ? TreeView.Nodes : _focusedNode.Parent.Nodes;
            // For example, with siblings A,B,C,D,E and C at index 2, removing C gives A,B,D,E, and
            // inserting at 3 gives A,B,D,C,E.
            _focusedNode.Remove();
            // After Remove the former next sibling sits at index, so index + 1 places the node
            // just after it.
            parentNode.Insert(index + 1, _focusedNode);
            // Removing the selected node can shift the tree's selection, so it is set back onto
            // the moved node.
            if (_focusedNode.Equals(selectedNode))
            {
                TreeView.SelectedNode = _focusedNode;
            }
            CommonProperties.DataBase.MoveNode(_focusedNode);
            TreeView.EndUpdate();
            TreeView.ListView.ResumeLayout();
            TreeView.ListView.EndUpdate();
        }

        protected override bool IsEnable()
        {
            if (!base.IsEnable()) return false;
            _focusedNode = GetFocusedNode();
            // A node with no next sibling is already last, so there is no place below it.
            if (_focusedNode == null || _focusedNode.NextNode == null) return false;
            if (_focusedNode.Parent is SystemFolder) return false;
            if (_focusedNode is SceneMaterialFolder) return false;
            if (_focusedNode is MaterialLibrary) return false;
            // Top-level Favorites never moves down, keeping it first.
            if (_focusedNode is Favorites && _focusedNode.Level == 0) return false;
            return true;
        }
    }
}
