/*
 * Turns off drag-and-drop on smart category nodes. The drop-target check always rejects, the
 * effect is always Scroll (the rejection marker), a drop does nothing and returns None, and
 * deleting items does nothing.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Prinotix.IO;


namespace Prinotix.Forms.ShellControls
{
	using Prinotix.Manager.ShellControls;


	public class SmartCategoryDragDropHandler : CategoriesDragDropHandler
	{
		public SmartCategoryDragDropHandler(TreeviewAsset tree, FolderBase treeNode) : base(tree, treeNode) { }

		public override bool IsValidDropTarget(IDataObject dragData) { return false; }

		public override DragDropEffects GetDragDropEffect(IDataObject dragData) { return DragDropEffects.Scroll; }
		public override DragDropEffects HandleDrop(IDataObject dragData) { return DragDropEffects.None; }

		public override void DeleteItems(List<ListItemBase> items, ref bool isCancel, bool silent = false) { }
	}
}
