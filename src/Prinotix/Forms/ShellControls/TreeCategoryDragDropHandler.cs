using System.Collections.Generic;
using System.Windows.Forms;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Forms.ShellControls
{
    /// <summary>
    /// Drop target for the empty area of a category tree: it does what the tree's categories handler does with no
    /// target category (categories dropped there become root categories). Dragging out of the tree's empty area is off.
    /// </summary>
    public class TreeCategoryDragDropHandler : DragDropHandler
    {
        private readonly DragDropHandler _root;

        public TreeCategoryDragDropHandler(TreeviewAsset tree) : base(tree, null)
        {
            _root = GetDragDropHandler(tree, null);
        }

        public override bool AllowDrag => false;

        public override bool IsValidDropTarget(IDataObject dragData) => _root.IsValidDropTarget(dragData);

        public override DragDropEffects GetDragDropEffect(IDataObject dragData) => _root.GetDragDropEffect(dragData);

        public override DragDropEffects HandleDrop(IDataObject dragData) => _root.HandleDrop(dragData);

        public override void DeleteItems(List<ListItemBase> items, ref bool isCancel, bool silent = false) => _root.DeleteItems(items, ref isCancel, silent);
    }
}
