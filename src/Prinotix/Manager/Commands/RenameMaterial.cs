/*
 * Renames the selected material tree node in place. Execute re-checks the enabled state, then
 * turns on label editing and opens the editor on the selected node.
 */
using System.Windows.Forms;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class RenameMaterial : MaterialTreeViewCommand
    {
        #region constructor

        public RenameMaterial(Plugin plugin, MaterialTreeView treeView) : base(plugin, treeView)
        {
            Caption = "重命名";
        }

        #endregion

        #region public methods

        public override void Execute()
        {
            // Refreshing state first means a stale Enabled flag cannot start an edit on a node
            // that no longer qualifies.
            UpdateState();
            if (!this.Enabled)
                return;
            // Label editing is switched on here, before the edit starts.
            TreeView.LabelEdit = true;
            TreeView.SelectedNode.BeginEdit();
        }

        public override void UpdateState(bool fastLook = false)
        {
            // VRayVRmatMtl materials cannot be renamed.
            var node = TreeView.SelectedNode as MaterialNode;
            Enabled = node != null && node.MaterialInfo.Localizedname != VRAY_VRMAT_MTL;
        }

        #endregion
    }
}
