/*
 * Pastes a material as an instance rather than a copy. It adds two conditions on top of
 * PasteMaterial's checks and maps the preferred drop effect to the instance operations.
 */
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
	internal class PasteMaterialInstance : PasteMaterial
	{
		public PasteMaterialInstance(Product.Plugin plugin, MaterialTreeView treeView) : base(plugin, treeView)
		{
			Caption = "粘贴(实例)";
		}

		public override void UpdateState()
		{
			base.UpdateState();
			if (!Enabled) return;

			var dragData = (DragData) CommonProperties.DataObject.GetData(typeof(DragData));
			// The node selected in the list view's own tree must have the same runtime type as the
			// node the drag data came from.
			if (TreeView.ListView == null || TreeView.ListView.TreeView == null ||
				TreeView.ListView.TreeView.SelectedNode.GetType() != dragData.Node.GetType())
			{
				Enabled = false;
				return;
			}
			var sceneMatFolder = TreeView.Nodes[0] as MaterialNode;
			var listItem = ListViewExtensions.GetSelectedItem(TreeView.ListView, 0) as MaterialListItem;
			// When a material is selected in the list view, it must be the same material as the
			// tree's first root node, or instancing is refused.
			if (listItem != null && sceneMatFolder != null &&
				listItem.MaterialInfo.AnimHandle != sceneMatFolder.MaterialInfo.AnimHandle)
			{
				Enabled = false;
				return;
			}

			Enabled = true;
		}

		protected override Operation GetDragOperation(System.Windows.Forms.IDataObject dragData)
		{
			var action = System.Windows.Forms.DragDropEffects.Copy;
			GetPreferredEffect(dragData, ref action);
			return action == System.Windows.Forms.DragDropEffects.Move
				? Operation.PasteInstance
				: Operation.DuplicateInstance;
		}
	}
}
