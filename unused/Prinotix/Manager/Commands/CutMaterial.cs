/*
 * Cut variant of CopyMaterial: it publishes the same data object, but with the move drop effect.
 */
using System.Windows.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class CutMaterial : CopyMaterial
    {
        #region constructor

        public CutMaterial(Plugin plugin, MaterialTreeView treeView) : base(plugin, treeView)
        {
            Caption = "剪切";
        }

        #endregion

        #region public methods

        public override void Execute()
        {
            UpdateState();
            if (!this.Enabled)
                return;
            Execute(false);
        }

        /// <summary>
        /// Disabled when there is no MaterialNode or the node is a VRayVRmatMtl. Child nodes can
        /// always be cut. A top-level node can be cut only when the library tree's selection is not
        /// a SceneMaterialFolder.
        /// </summary>
        public override void UpdateState()
        {
            var node = TreeView.SelectedNode as MaterialNode;
            if (node == null || node.MaterialInfo.Localizedname == VRAY_VRMAT_MTL)
            {
                Enabled = false;
                return;
            }
            Enabled = node.Level > 0 ||
                      (TreeView.ListView != null && TreeView.ListView.TreeView != null &&
                       !(TreeView.ListView.TreeView.SelectedNode is SceneMaterialFolder));
        }

        #endregion
    }
}
