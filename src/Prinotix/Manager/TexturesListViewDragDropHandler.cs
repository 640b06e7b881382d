/*
 * Drives drag-and-drop of texture list items onto Explorer and onto the editor windows and
 * controls of the host application. GetDropTarget classifies the window under the pointer into a
 * Target, and CanDragTo vetoes targets that cannot take the dragged files. On release, HandleDrop
 * either copies files to Explorer, lets the native drop through, or cancels it, stores the target,
 * node handle, modifiers and pointer, and starts dragDropTimer. DragDrop later passes that stored
 * state to MaxScript.OnDragDropTextures and feeds the result to OnCreateTexture.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.WinApi;
using Prinotix.IO;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Prinotix.WinApi.Window;
using Keys = System.Windows.Forms.Keys;

namespace Prinotix.Manager
{
    internal class TexturesListViewDragDropHandler : ListViewDragDropHandler
    {
        public TexturesListViewDragDropHandler(Form form, ListViewBase listView, DragData dragData) 
            : base(form, listView, dragData) { }

        /// <summary>
        /// If any item is flagged by ExtensionsManager.IsAdditionalExtensions, the whole drag is
        /// refused by the viewport, command panel, environment, render and material parameter
        /// targets, while Explorer and the remaining editor targets still accept it. A Target value
        /// not listed here throws ArgumentOutOfRangeException.
        /// </summary>
        protected override bool CanDragTo(Target dropTarget)
        {
            var hasAdditionalExtensions = DragData.ListItems.Any(item => item != null && ExtensionsManager.IsAdditionalExtensions(item.Name));
            switch (dropTarget)
            {
                case Target.Unknown:
                    return false;
                case Target.ViewPort:
                    return !hasAdditionalExtensions;
                case Target.Explorer:
                    return true;
                case Target.CommandPanel:
                    if (hasAdditionalExtensions) return false;
                    // The command panel accepts the drop only when ModPanelObject lists TextureMap
                    // among the classes it can receive.
                    if (ModPanelObject.CanReceiveClass == null) return false;
                    return ModPanelObject.CanReceiveClass.ContainsValue(DialogClassReceive.TextureMap);
                case Target.EnvironmentDialog:
                case Target.RenderDialog:
                    return !hasAdditionalExtensions;
                case Target.SlateMaterialEditorView:
                case Target.ViewPortAssign:
                    return true;
                case Target.SlateMaterialParameterEditor:
                case Target.MaterialEditorCurrentMaterial:
                    if (hasAdditionalExtensions) return false;
                    // These targets need the current material to have at least one sub-texmap or
                    // sub-material slot.
                    if (NumSubTexmaps > 0 || NumSubMtls > 0) return true;
                    return false;
                case Target.MaterialEditorDragDropWindow:
                    return true;
                case Target.BitmapTextureButton:
                    return true;
                case Target.MaterialQTeditor:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dropTarget));
            }
        }

        public override void HandleDrop(QueryContinueDragEventArgs e)
        {
            // Because && binds tighter than ||, this returns on cancel, on a missing form, or when
            // the pointer is inside the form's client area with no library item under it.
            if (e.Action == DragAction.Cancel
                || Form == null
                || (Form.RectangleToScreen(Form.ClientRectangle).Contains(Control.MousePosition)) && GetTargetItemLibrary() == null) return;
            var item = GetTargetItemLibrary() as ListItemBase;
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
                    return;
                }
            }
            else if (e.Action == DragAction.Drop)
            {
                // Modifiers are captured at release for DragDrop, and the timer is stopped before
                // DropTarget is replaced below.
                KeyPressed = Control.ModifierKeys;
                dragDropTimer.Stop();
                var dropTarget = GetDropTarget(rootWindow, tWindow);
                // GetDropTarget can name a target that CanDragTo rejects, e.g. the viewport while
                // an additional-extension file is dragged, so both checks are needed.
                if (dropTarget == Target.Unknown || CanDragTo(dropTarget) == false)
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

                // Stays 0 except for ViewPortAssign, where it holds the handle read from the root
                // window.
                var hNode = 0UL;
                switch (dropTarget)
                {
                    // Cases that set e.Action to Cancel stop the native drop and leave the work to
                    // DragDrop; the others leave e.Action as Drop.
                    case Target.ViewPort:
                        e.Action = DragAction.Cancel;
                        break;
                    case Target.CommandPanel:
                    case Target.EnvironmentDialog:
                    case Target.RenderDialog:
                    case Target.SlateMaterialParameterEditor:
                    case Target.MaterialEditorCurrentMaterial:
                        // The hook may rewrite dropTarget by ref, and the rewritten value is the
                        // one stored for DragDrop.
                        MaxScript.OnBeforeDragDropListItems(ListView, ref dropTarget);
                        break;
                    case Target.SlateMaterialEditorView:
                        e.Action = DragAction.Cancel;
                        break;
                    case Target.ViewPortAssign:
                        e.Action = DragAction.Cancel;
                        hNode = GetObjectAnimatableHandle(rootWindow);
                        break;
                    case Target.MaterialEditorDragDropWindow:
                        e.Action = DragAction.Cancel;
                        MouseHook.DoMouseClick(true);
                        break;
                    case Target.BitmapTextureButton:
                        // Returns before the timer starts, so this drop is left to the target
                        // control; DragDrop also ignores this target.
                        return;
                    case Target.MaterialQTeditor:
                        MaxScript.OnBeforeDragDropListItems(ListView, ref dropTarget);
                        // The native drop is cancelled only when the hook left the target
                        // unchanged.
                        if (dropTarget == Target.MaterialQTeditor)
                        {
                            e.Action = DragAction.Cancel;
                        }
                        break;
                    // Both were handled by the returns above; they are listed so the default
                    // branch does not throw.
                    case Target.Unknown:
                    case Target.Explorer:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Matters only if the before-drop hook changed the target to Explorer, in which
                // case nothing is deferred.
                if (dropTarget != Target.Explorer)
                {
                    MousePoint = Control.MousePosition;
                    DropTarget = new DropTargetInfo(dropTarget, hNode);
                    dragDropTimer.Start();
                }
            }
        }

        protected override void DragDrop(object sender, EventArgs e)
        {
            // No deferred work is done for the bitmap button, which HandleDrop leaves to the
            // native drop.
            if (DropTarget.Target == Target.BitmapTextureButton) return;
            dragDropTimer.Stop();
            // Items are filtered to the texture category before the stored target, node handle,
            // modifiers and pointer go to MaxScript, and the returned bitmap info is passed to
            // OnCreateTexture.
            FilterItems(AssetCategory.Textures);
            var bitmapInfo = MaxScript.OnDragDropTextures(ListView, DragData, Type, DropTarget.Target, DropTarget.TargetNodeHandle, KeyPressed, MousePoint);
            MaxScript.OnCreateTexture(bitmapInfo);
        }

        public override AssetCategory Type => AssetCategory.Textures;

        public override bool AllowDrag => true;

        /// <summary>
        /// Checks run in order and the first match wins. For windows that accept files, a bitmap
        /// texture slot comes first when the current material editor class has the TextureMap flag.
        /// After that the root window picks the editor family, and exact, case-sensitive class
        /// names such as CustButton pick the target. Windows that do not accept files can only be
        /// MaterialQTeditor or a viewport.
        /// </summary>
        protected override Target GetDropTarget(SystemWindow rootWindow, SystemWindow targetWIndow)
        {
            if (!SystemWindow.IsValid(rootWindow) || IsWinExplorerWindow(rootWindow)) return Target.Explorer;
            if (IsAcceptFiles(targetWIndow))
            {
                if (IsBitmapTextureSlot(rootWindow, targetWIndow) && MeditCurrentSuperClass.HasFlag(MaterialSuperClass.TextureMap))
                {
                    return Target.BitmapTextureButton;
                }
                if (IsNodeJoeMainWindow(rootWindow))
                {
                    if (IsMaterialParameterEditor(targetWIndow)) return Target.SlateMaterialParameterEditor;
                    if (IsSlateMaterialEditorView(targetWIndow)) return Target.SlateMaterialEditorView;
                    if (IsMaterialQTeditor(rootWindow, targetWIndow)) return Target.MaterialQTeditor;
                }
                else if (IsMaterialEditor(rootWindow))
                {
                    if (targetWIndow.ClassName == "CustButton") return Target.MaterialEditorCurrentMaterial;
                    if (targetWIndow.ClassName == "DragDropWindow") return Target.MaterialEditorDragDropWindow;
                    if (IsMaterialQTeditor(rootWindow, targetWIndow)) return Target.MaterialQTeditor;
                }
                else if (IsEnvironmentDialog(rootWindow))
                {
                    if (targetWIndow.ClassName == "CustButton") return Target.EnvironmentDialog;
                }
                else if (IsRenderDialog(rootWindow))
                {
                    // Any file-accepting window in the render dialog qualifies, with no class name
                    // check.
                    return Target.RenderDialog;
                }
                else if (IsCommandPanel(targetWIndow))
                {
                    return Target.CommandPanel;
                }
            }
            else
            {
                if (IsMaterialQTeditor(rootWindow, targetWIndow)) return Target.MaterialQTeditor;
                // A viewport becomes ViewPortAssign when GetObjectAnimatableHandle returns a
                // positive handle, and a plain ViewPort drop otherwise.
                if (IsViewport(rootWindow))
                {
                    var modifierHandle = GetObjectAnimatableHandle(rootWindow);
                    if (modifierHandle > 0)
                    {
                        return Target.ViewPortAssign;
                    }
                    return Target.ViewPort;
                }
            }

            return Target.Unknown;
        }
    }
}
