/*
 * Drives drag-and-drop of model list items out of a list view. HandleDrop runs on each drag query:
 * while the drag continues it updates the cursor, and on release it classifies the window under
 * the pointer with GetDropTarget. Explorer drops finish at once by copying the files. Viewport
 * drops cancel the OLE drop, store the target, modifiers and pointer position, and start
 * dragDropTimer, after which DragDrop either opens the drop menu or hands the items to MaxScript.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.ItemMeta;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.WinApi.Window;

namespace Prinotix.Manager
{
    internal class ModelListViewDragDropHandler : ListViewDragDropHandler
    {
        /// <summary>
        /// Set during a viewport drop and read later by DragDrop, carrying the menu decision across
        /// the timer delay.
        /// </summary>
        private bool _showDropMenu;

        public ModelListViewDragDropHandler(Form form, ListViewBase listView, DragData dragData)
            : base(form, listView, dragData) {}

        protected override bool CanDragTo(Target dropTarget)
        {
            if (dropTarget == Target.Explorer || dropTarget == Target.ViewPort) return true;

            return false;
        }

        public override void HandleDrop(QueryContinueDragEventArgs e)
        {
            // Since && binds tighter than ||, this returns when the drag is cancelled, the form is
            // gone, or the pointer is over the form's client area with no library item under it.
            if (e.Action == DragAction.Cancel
                || Form == null
                || (Form.RectangleToScreen(Form.ClientRectangle).Contains(Control.MousePosition)) && GetTargetItemLibrary() == null) return;
            var item = GetTargetItemLibrary() as ListItemBase;
            // When DragToTargetItem returns true, the event counts as handled and nothing below
            // runs.
            if (DragToTargetItem(e.Action, item)) return;
            if (e.Action == DragAction.Continue && (useDefaultCursors == true)) return;
            var tWindow = GetTargetWindow();
            var rootWindow = GetRootWindow();
            if (!SystemWindow.IsValid(tWindow) || !SystemWindow.IsValid(rootWindow)) return;
            if (rootWindow.Process == null) return;
            if (e.Action == DragAction.Continue)
            {
                if (item == null)
                {
                    SetCursor(rootWindow, tWindow);
                }
            }
            else if (e.Action == DragAction.Drop)
            {
                var dropTarget = GetDropTarget(rootWindow, tWindow);
                if (dropTarget == Target.Unknown)
                {
                    e.Action = DragAction.Cancel;
                    return;
                }

                if (dropTarget == Target.Explorer)
                {
                    e.Action = DragAction.Cancel;
                    var files = DragData.ListItems.Select(listItem => listItem.Name).ToArray();
                    Prinotix.IO.ShellDropHelper.CopyFilesToExplorerFolder(rootWindow.HWnd, files);
                    return;
                }

                // Proceeds unless Shift is held or a copy drag includes a .rpc file; e.g. copying
                // a.max and b.rpc skips this branch, so nothing is done here and e.Action stays
                // unchanged.
                if (dropTarget == Target.ViewPort
                    && Control.ModifierKeys != Keys.Shift
                    && (DragData.IsCopyListItems == false
                        || DragData.ListItems.Any(listItem => listItem.Name.EndsWith(".rpc", StringComparison.OrdinalIgnoreCase)) == false))
                {
                    // The OLE drop is cancelled and the work is deferred to DragDrop through
                    // dragDropTimer; hParent stays 0 unless the menu is shown.
                    e.Action = DragAction.Cancel;
                    _showDropMenu = IsDropMenuRequested();
                    var hParent = 0UL;
                    if (_showDropMenu)
                    {
                        KeyPressed = Control.ModifierKeys;
                        MousePoint = Control.MousePosition;
                        hParent = GetObjectAnimatableHandle(rootWindow);
                    }

                    DropTarget = new DropTargetInfo(dropTarget, hParent);
                    dragDropTimer.Start();
                    return;
                }
            }
        }

        protected override void DragDrop(object sender, EventArgs e)
        {
            // Stopping the timer first keeps it from calling DragDrop again for the same drop.
            dragDropTimer.Stop();
            if (DropTarget.Target == Target.ViewPort)
            {
                FilterItems(AssetCategory.Models);
                if (_showDropMenu)
                {
                    ModelDropMenu.Show(ListView, DragData, Type, MousePoint, DropTarget.TargetNodeHandle, KeyPressed, 0);
                    return;
                }

                MaxScript.OnDragDropListItems(ListView, DragData, Type, DropTarget.Target, 0UL);
            }
        }

        /// <summary>
        /// WithCtrl tests only the Control bit, so Ctrl+Alt also counts; Off and any unlisted mode
        /// give false.
        /// </summary>
        private bool IsDropMenuRequested()
        {
            var settings = PluginContext.Get(ListView.Plugin).Config;
            switch (settings.MergeOptions.DropMenu.Mode)
            {
                case DropMenuMode.WithCtrl:
                    return (Control.ModifierKeys & Keys.Control) == Keys.Control;
                case DropMenuMode.Always:
                    return true;
                case DropMenuMode.Off:
                default:
                    return false;
            }
        }

        public override AssetCategory Type => AssetCategory.Models;

        public override bool AllowDrag => true;

        /// <summary>
        /// An invalid root window is treated as Explorer, so the drop becomes a file copy; a window
        /// that is neither Explorer nor a viewport gives Unknown, which cancels the drop.
        /// </summary>
        protected override Target GetDropTarget(SystemWindow rootWindow, SystemWindow targetWIndow)
        {
            if (!SystemWindow.IsValid(rootWindow) || IsWinExplorerWindow(rootWindow) || IsWinExplorerWindow(targetWIndow)) return Target.Explorer;
            if (IsViewport(rootWindow)) return Target.ViewPort;
            return Target.Unknown;
        }
    }
}
