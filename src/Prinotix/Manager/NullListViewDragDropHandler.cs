/*
 * A do-nothing drag-drop handler: it reports no asset category, refuses every drag, classifies
 * every window as an unknown target, and ignores both drops and deferred drops.
 */
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.WinApi.Window;

namespace Prinotix.Manager
{
    /// <summary>
    /// Handler for disabled lists: it allows no dragging, finds no targets and ignores every drop.
    /// </summary>
    internal class NullListViewDragDropHandler : ListViewDragDropHandler
    {
        /// <summary>
        /// The base receives a null form, a null list view and an empty node list, so overrides
        /// here must not touch Form or ListView.
        /// </summary>
        public NullListViewDragDropHandler() 
            : base(null, null, new DragData(new System.Collections.Generic.List<ShellTreeNode>(), null, true)) { }

        public override AssetCategory Type => AssetCategory.None;

        public override bool AllowDrag => false;

        protected override Target GetDropTarget(SystemWindow rootWindow, SystemWindow targetWIndow)
        {
            return Target.Unknown;
        }

        protected override bool CanDragTo(Target dropTarget)
        {
            return false;
        }

        public override void HandleDrop(QueryContinueDragEventArgs e) { }

        protected override void DragDrop(object sender, System.EventArgs e) { }
    }
}
