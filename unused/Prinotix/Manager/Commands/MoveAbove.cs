/*
 * Moves the focused node one place up among its siblings, in the tree and in the database, while
 * keeping the selection on it if it was selected.
 */
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    class MoveAbove : TreeViewCommand
    {
        /// <summary>
        /// Assigned only in IsEnable. Execute uses it after UpdateState has run and Enabled is
        /// true.
        /// </summary>
        FolderBase _focusedNode;
        public MoveAbove(Plugin plugin, TreeviewAsset treeView)
            :
            base(plugin, treeView)
        {
            Name = CommandNames.MoveAbove;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            TreeView.BeginUpdate();
            TreeView.ListView.BeginUpdate();
            var selectedNode = TreeView.SelectedNode;
            int index = _focusedNode.Index;
            // A root node has no Parent, so the tree's root collection is used instead.
            var parentNode = _focusedNode.Parent == null ? TreeView.Nodes : _focusedNode.Parent.Nodes;
            _focusedNode.Remove();
            // Removing the node does not shift the nodes before it. A node at index 3 is put back
            // at index 2, just before its previous sibling.
            parentNode.Insert(index - 1, _focusedNode);
            // Remove clears the selection when the moved node was selected, so it is selected
            // again here.
            if (_focusedNode.Equals(selectedNode))
            {
                TreeView.SelectedNode = _focusedNode;
            }
            CommonProperties.DataBase.MoveNode(_focusedNode);
            TreeView.EndUpdate();
            TreeView.ListView.EndUpdate();
        }

        protected override bool IsEnable()
        {
            if (!base.IsEnable()) return false;
            _focusedNode = GetFocusedNode();
            // A node with no previous sibling or at index 0 is already first and cannot move up.
            if (_focusedNode == null || _focusedNode.PrevNode == null || _focusedNode.Index == 0) return false;
            if (_focusedNode.Parent is SystemFolder) return false;
            if (_focusedNode is SceneMaterialFolder) return false;
            if (_focusedNode is MaterialLibrary) return false;
            // A root node cannot move above a Favorites node just before it.
            if (_focusedNode.PrevNode is Favorites && _focusedNode.Level == 0) return false;
            return true;
        }
    }
}
