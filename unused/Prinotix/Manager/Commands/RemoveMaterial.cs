/*
 * Clears the selected material or map from its parent's slot in 3ds Max, then saves the library
 * and refreshes the selected list item.
 */
using System.Windows.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class RemoveMaterial : MaterialTreeViewCommand
    {
        #region constructor

        public RemoveMaterial(Plugin plugin, MaterialTreeView treeView) : base(plugin, treeView)
        {
            Caption = "删除";
        }

        #endregion

        #region public methods

        public override void Execute()
        {
            UpdateState();
            if (!this.Enabled)
                return;

            var node = TreeView.SelectedNode as MaterialNode;
            if (node == null)
                return;

            // The script looks up both objects by anim handle. When both exist, it clears slot
            // SlotIndex of the parent, using setSubTexmap for a textureMap and setSubMtl
            // otherwise. If either handle no longer resolves, the script does nothing.
            string script =
                "(" +
                string.Format("local matMap = GetAnimByHandle {0};", node.MaterialInfo.AnimHandle) +
                string.Format("local parentMatMap = GetAnimByHandle {0};", node.MaterialInfo.ParentAnimHandle) +
                "if (matMap!=undefined and parentMatMap!=undefined ) do (" +
                "if (superClassOf matMap == textureMap ) then " +
                string.Format(" setSubTexmap parentMatMap {0} undefined;", node.MaterialInfo.SlotIndex) +
                string.Format("else setSubMtl parentMatMap {0} undefined", node.MaterialInfo.SlotIndex) + "))";
            MaxScript.OnExecuteMaxScript(script, TreeView.ListView.Plugin, true);

            // Saving comes before Refresh, which throws when no list item is selected.
            SaveMaterialLibrary();
            Refresh();
        }

        public override void UpdateState()
        {
            var node = TreeView.SelectedNode as MaterialNode;
            if (node == null || node.MaterialInfo.Localizedname == VRAY_VRMAT_MTL)
            {
                Enabled = false;
                return;
            }
            // Only child nodes with a positive parent handle can be removed; top-level materials
            // and VRayVRmatMtl stay disabled.
            Enabled = node.Level > 0 && node.MaterialInfo.ParentAnimHandle > 0;
        }

        #endregion
    }
}
