/*
 * Carries the target item and the dragged items to drag-to-target handlers, which may set Cancel.
 */
using Prinotix.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Prinotix.Manager.ShellControls
{
    public class DragToTargetItemEventArgs : CancelEventArgs
    {
        public ListViewItem TargetItem { get; private set; }
        public ListViewItem[] DragItems { get; private set; }

        public DragToTargetItemEventArgs(ListViewItem targetItem,
            List<ListViewItem> dragItems, bool cancel = false) : base(cancel)
        {
            this.TargetItem = targetItem;
            // The list is copied, so later changes to it don't reach this array; a null list
            // throws NullReferenceException.
            this.DragItems = dragItems.ToArray();
        }
    }
}
