/*
 * A handler with no tree or node that refuses everything: nothing can be dragged, every target
 * shows Scroll (not droppable), a drop yields None, and deleting does nothing, not even set
 * isCancel.
 */
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;

using System.Collections.Generic;
using System.Windows.Forms;

namespace Prinotix.Forms.ShellControls
{
    /// <summary>
    /// 空拖拽处理器（用于未初始化或无拖拽能力的情况）
    /// </summary>
    public class NullDragDropHandler : DragDropHandler
    {
        public NullDragDropHandler() : base(null, null) { }
        public override bool AllowDrag => false;
        public override bool IsValidDropTarget(IDataObject dragData) => false;
        public override DragDropEffects GetDragDropEffect(IDataObject dragData) => DragDropEffects.Scroll;
        public override DragDropEffects HandleDrop(IDataObject dragData) => DragDropEffects.None;
        public override void DeleteItems(List<ListItemBase> items, ref bool isCancel, bool silent = false) { }
    }
}
