/*
 * Toggles whether the focused node shows its subfolders by adding the node to the shared tree-node
 * data store or removing it. It then repaints the node and, if it is selected, selects it again so
 * the views refresh. UpdateState sets both Enabled and the checked state from the node's
 * ShowSubDirs flag.
 */
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    class ShowSubDirs : TreeViewCommand
    {
        /// <summary>
        /// Set in IsEnable and read by UpdateState and Execute. It can be stale when IsEnable
        /// returns before assigning it.
        /// </summary>
        ShellTreeNode _focusedNode;
        public ShowSubDirs(Plugin plugin, TreeviewAsset treeView)
            :
            base(plugin, treeView)
        {
            Name = CommandNames.ShowSubDirs;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            // The current flag decides the direction. Adding to the store or removing from it
            // turns the option on or off.
            if (_focusedNode.AdditionalFlags.HasFlag(NodeFlags.ShowSubDirs))
            {
                CommonProperties.TreeNodesData.Remove(_focusedNode);
            }
            else
            {
                CommonProperties.TreeNodesData.Add(_focusedNode);
            }
            TreeView.Invalidate(_focusedNode.Bounds);
            if (_focusedNode.Equals(TreeView.SelectedNode))
            {
                // Setting the same node again would not change the selection, so it is cleared
                // first. This makes selection handlers run again for the new setting.
                TreeView.SelectedNode = null;
                TreeView.SelectedNode = _focusedNode;
            }
        }

        public override void UpdateState()
        {
            Enabled = IsEnable();
            // Checked reads the flag only when Enabled is true. A disabled state never touches a
            // node that may be null or stale.
            Checked = Enabled && _focusedNode.AdditionalFlags.HasFlag(NodeFlags.ShowSubDirs);
        }

        protected override bool IsEnable()
        {
            // Hidden and disabled in ColorIO trees, before the base check or node lookup runs.
            Visible = !(TreeView.Type == TreeViewType.ColorIO);
            if (!Visible) return false;
            if (!base.IsEnable()) return false;
            _focusedNode = GetFocusedNode();
            return Manager.TreeViewData.TreeNodesData.IsValidNode(_focusedNode);
        }
    }
}
