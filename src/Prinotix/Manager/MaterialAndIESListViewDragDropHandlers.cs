/*
 * Two list-view drag handlers: one for material and texture-map items, one for IES web-file items.
 * During a drag, HandleDrop runs with the current DragAction and first offers the drag to
 * DragToTargetItem for drops onto another library item. Otherwise it resolves the window under the
 * cursor, classifies it with GetDropTarget and checks it with CanDragTo. On Drop it stores
 * DropTarget (the material handler also stores modifier keys and the mouse point) and starts
 * dragDropTimer. DragDrop stops that timer and hands the stored state to MaxScript, so the real
 * work happens after the drag loop has ended.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.WinApi;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Shared;
using Prinotix.WinApi;
using Prinotix.WinApi.Window;
namespace Prinotix.Manager
{
    /// <summary>
    /// Drag source for material list items, whose items may be materials, texture maps or both.
    /// </summary>
    internal class MaterialListViewDragDropHandler : ListViewDragDropHandler
    {
        public MaterialListViewDragDropHandler(Form form, ShellControls.ListViewBase listView, DragData dragData)
            : base(form, listView, dragData)
        {
        }

        /// <summary>
        /// Returns true only when the dragged items contain the kind of asset the target accepts; a
        /// mixed selection passes if either kind matches.
        /// </summary>
        protected override bool CanDragTo(Target dropTarget)
        {
            if (dropTarget == Target.Unknown)
            {
                return false;
            }
            // Flags record which superclasses occur among the dragged items; items of any other
            // superclass set neither.
            bool hasMateriel = false;
            bool hasTexturemap = false;
            foreach (ListViewItem listItem in this.DragData.ListItems)
            {
                var materialListItem = (ShellControls.MaterialListItem)listItem;
                if (!hasMateriel && materialListItem.MaterialInfo.SuperClass == MaterialSuperClass.Material)
                    {
                        hasMateriel = true;
                    }
                if (!hasTexturemap && materialListItem.MaterialInfo.SuperClass == MaterialSuperClass.TextureMap)
                    {
                        hasTexturemap = true;
                    }
                // Once both kinds are found, scanning further items cannot change the result.
                if (hasMateriel && hasTexturemap)
                {
                    break;
                }
            }
            // No materials and no texture maps, including an empty ListItems, means nothing can be
            // dropped anywhere.
            if (!hasMateriel && !hasTexturemap)
            {
                return false;
            }
            switch (dropTarget)
            {
                // Unknown was already rejected above; it is listed again so every enum value has
                // an explicit case before default.
                case Target.Unknown:
                case Target.Explorer: //transfer to Windows Explorer folder   
                case Target.ViewPort:
                    return false; //do nothing
                case Target.CommandPanel:
                {
                    // Without receive information from the modify panel, nothing is known to be
                    // accepted there.
                    if (ModPanelObject.CanReceiveClass == null)
                    {
                        return false;
                    }
                    // Texture maps are tested first, but a mixed selection succeeds if the panel
                    // accepts either TextureMap or Material.
                    if (hasTexturemap)
                    {
                        if (ModPanelObject.CanReceiveClass.ContainsValue(DialogClassReceive.TextureMap))
                        {
                            return true;
                        }
                    }
                    if (hasMateriel)
                    {
                        if (ModPanelObject.CanReceiveClass.ContainsValue(DialogClassReceive.Material))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                // The environment and render dialogs accept only texture maps; a selection of
                // plain materials is refused.
                case Target.EnvironmentDialog:
                    return hasTexturemap;
                case Target.RenderDialog:
                    return hasTexturemap;
                case Target.ViewPortAssign:
                {
                    return true;
                }
                case Target.SlateMaterialEditorView: // Add to Slate Material Editor
                {
                    return true;
                }
                case Target.SlateMaterialParameterEditor: //Add to Map Parameter Editor   
                case Target.MaterialEditorCurrentMaterial:
                {
                    // These targets need a positive NumSubTexmaps for texture maps or a positive
                    // NumSubMtls for materials, both read from the base class.
                    if (hasTexturemap && this.NumSubTexmaps > 0)
                    {
                        return true;
                    }
                    if (hasMateriel && this.NumSubMtls > 0)
                    {
                        return true;
                    }
                    return false;
                }
                case Target.MaterialEditorDragDropWindow:
                {
                    return true;
                }
                case Target.BitmapTextureButton:
                {
                    return false;
                }
                case Target.MaterialQTeditor:
                {
                    return true;
                }
                default:
                    // Any Target value added later must get a case here, or CanDragTo throws.
                    throw new ArgumentOutOfRangeException(nameof(dropTarget));
            }
        }

        /// <summary>
        /// Called repeatedly during the drag: Continue updates the cursor, and Drop records the
        /// target and starts the deferred drop.
        /// </summary>
        public override void HandleDrop(QueryContinueDragEventArgs e)
        {
            // Nothing happens on a cancelled drag, without a form, or while the mouse is inside
            // this form but not over a library item.
            if (e.Action == DragAction.Cancel || this.Form == null ||
                (this.Form.RectangleToScreen(this.Form.ClientRectangle).Contains(Control.MousePosition) &&
                 this.GetTargetItemLibrary() == null))
            {
                return;
            }

            var targetItem = this.GetTargetItemLibrary() as ShellControls.ListItemBase;
            // A drop onto another material item in the library is handled entirely by
            // DragToTargetItem, which also swallows Continue and Cancel there.
            if (this.DragToTargetItem(e.Action, targetItem))
            {
                return;
            }

            SystemWindow targetWIndow = GetTargetWindow();
            SystemWindow rootWindow = this.GetRootWindow();
            if (!SystemWindow.IsValid(targetWIndow) || !SystemWindow.IsValid(rootWindow))
            {
                return;
            }

            // Only windows owned by a process whose name matches PROCESS_3DSMAX, ignoring case,
            // are considered; any other window is ignored.
            if (rootWindow.Process == null || !PROCESS_3DSMAX.Equals(rootWindow.Process.ProcessName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (e.Action == DragAction.Continue)
            {
                this.SetCursor(rootWindow, targetWIndow);
            }
            else if (e.Action == DragAction.Drop)
            {
                // Modifier keys are captured now because DragDrop runs later, when the user may
                // have released them.
                this.KeyPressed = Control.ModifierKeys;
                // Stopping before the later Start restarts the timer interval for this drop.
                this.dragDropTimer.Stop();
                Target target = this.GetDropTarget(rootWindow, targetWIndow);
                // The target is re-checked here because the cursor feedback from Continue may have
                // been based on a different window.
                if (target == Target.Unknown || !this.CanDragTo(target))
                {
                    e.Action = DragAction.Cancel;
                    return;
                }
                // handle stays 0 for every target except ViewPortAssign.
                ulong handle = 0;
                switch (target)
                {
                    // For a viewport assignment, the handle of the object under the cursor is sent
                    // so MaxScript knows which node gets the material.
                    case Target.ViewPortAssign:
                        e.Action = DragAction.Cancel;
                        handle = GetObjectAnimatableHandle(rootWindow);
                        break;
                    case Target.SlateMaterialEditorView:
                        e.Action = DragAction.Cancel;
                        break;
                    // These targets keep e.Action as Drop; the material work is still done later
                    // by DragDrop.
                    case Target.CommandPanel:
                        break;
                    case Target.Unknown:
                    case Target.Explorer:
                    case Target.EnvironmentDialog:
                    case Target.RenderDialog:
                    case Target.ViewPort:
                    case Target.SlateMaterialParameterEditor:
                    case Target.MaterialEditorCurrentMaterial:
                        break;
                    // The drag is cancelled, and MouseHook.DoMouseClick(true) then simulates a
                    // mouse click over the drag-drop window.
                    case Target.MaterialEditorDragDropWindow:
                        e.Action = DragAction.Cancel;
                        MouseHook.DoMouseClick(true);   
                        break;
                    case Target.BitmapTextureButton:
                        e.Action = DragAction.Cancel;
                        break;
                    case Target.MaterialQTeditor:
                        // The MaxScript hook may replace the target by reference; the drag is
                        // cancelled only if it still reads MaterialQTeditor.
                        MaxScript.OnBeforeDragDropListItems(this.ListView, ref target);
                        if (target == Target.MaterialQTeditor)
                        {
                            e.Action = DragAction.Cancel;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                this.DropTarget = new DropTargetInfo(target, handle);
                this.MousePoint = Control.MousePosition;
                // The material editor window is paused until DragDrop calls Resume, so the two
                // must stay paired.
                NativeWindowMatEditor.Pause();
                this.dragDropTimer.Start();
            }
        }

        /// <summary>
        /// Deferred half of the drop: it passes the state stored by HandleDrop to MaxScript, with
        /// the node handle wrapped in a one-element array (0 when none was found).
        /// </summary>
        protected override void DragDrop(object sender, EventArgs e)
        {
            this.dragDropTimer.Stop();
            MaxScript.OnDragDropMaterialsItems(this.ListView, this.DragData, this.Type, this.DropTarget.Target, new[] { this.DropTarget.TargetNodeHandle }, this.KeyPressed, this.MousePoint);
            NativeWindowMatEditor.Resume();
        }

        /// <summary>
        /// Handles dragging items onto a material item in the library by attaching them to it as
        /// shortcuts in the plugin database. It returns false when the target is not a material
        /// item or the drag is not a copy, so HandleDrop goes on to window targets.
        /// </summary>
        public override bool DragToTargetItem(DragAction action, ShellControls.ListItemBase targetItem)
        {
            if (targetItem is ShellControls.MaterialListItem materialListItem)
            {
                if (this.DragData.IsCopyListItems)
                {
                    switch (action)
                    {
                        case DragAction.Continue:
                        case DragAction.Cancel:
                            // Continue and Cancel over a material item are consumed, so no window
                            // lookup or cursor change happens there.
                            return true;
                        case DragAction.Drop:
                            // The plugin comes from the list view, or else from the tree view
                            // holding the dragged node; if neither gives one, the database step is
                            // skipped, but OnHandleDrop still runs.
                            Plugin dllPlugin = default(Plugin);
                            if (this.ListView != null)
                            {
                                dllPlugin = this.ListView.Plugin;
                            }
                            else if (this.DragData.Node is TreeNode treeNode && treeNode.TreeView is ShellControls.TreeviewAsset treeviewAsset)
                            {
                                dllPlugin = treeviewAsset.Plugin;
                            }
                            
                            if (dllPlugin != default(Plugin))
                            {
                                var dataBase = GetDatabase(dllPlugin);
                                var folderBase = this.DragData.Node as ShellControls.FolderBase;
                                // A DbIndex below 1 marks a folder not yet stored, so it is added
                                // before anything refers to it.
                                if (folderBase != null && folderBase.DbIndex < 1)
                                {
                                    dataBase.AddNode(folderBase, false);
                                }
                                // The target material needs a database id before shortcuts can be
                                // attached; if it has none, it is added under the folder and its
                                // id is looked up.
                                long parentDbIndex = 0;
                                if (materialListItem.DbIndex > 0)
                                {
                                    parentDbIndex = materialListItem.DbIndex;
                                }
                                else if (folderBase != null)
                                {
                                    //add the target material to the tree database
                                    dataBase.AddMaterials(new ShellControls.MaterialListItem[] { materialListItem }, folderBase, Scene.Renderers.MeditRend);
                                    var query = dataBase.GetDbService()?.GetMaterialItemID(materialListItem.MaterialInfo.CustAttrib, folderBase.DbIndex);
                                    // If the lookup yields nothing, DbIndex keeps its old value,
                                    // and a non-positive id skips the attach step below.
                                    if (query != null)
                                    {
                                        materialListItem.DbIndex = query.Value;
                                    }
                                    parentDbIndex = materialListItem.DbIndex;
                                }

                                if (parentDbIndex > 0)
                                {
                                    // Shortcuts are stored by the dragged items' Name values.
                                    var srcItemList = new System.Collections.Generic.List<string>(this.DragData.ListItems.Count);
                                    foreach (ListViewItem itemBase in this.DragData.ListItems)
                                    {
                                        srcItemList.Add(itemBase.Name);
                                    }

                                    if (srcItemList.Count == 0)
                                    {
                                        return true;
                                    }
                                    // CheckInsertAtFirst can let the user cancel; false is then
                                    // returned, so HandleDrop continues with its window checks.
                                    bool insertAtFirst = this.CheckInsertAtFirst(targetItem, srcItemList, out bool isCanceled);
                                    if (isCanceled)
                                    {
                                        return false;
                                    }
                                    long? ownerId = dataBase.GetMaterialDataItemID(materialListItem);
                                    var result = dataBase.AddAttachMaterialShortCuts(ownerId, srcItemList, insertAtFirst);
                                    if (result)
                                    {
                                        // When the new items go first, the target's thumbnail is
                                        // cleared and marked Expired so it is rebuilt from the new
                                        // first item.
                                        if (insertAtFirst)
                                        {
                                            // Option Changed: Use The First Material as Thumbnail
                                            // Reset the thumbnail.
                                            targetItem.ItemData.ThumbFile = string.Empty;
                                            targetItem.Thumbnail = null;
                                            targetItem.HasThumbnail = Prinotix.Thumbnail.ThumbFlag.Expired;
                                        }
                                        //The Gallery for materialListItem is changed, reset the Gallery.
                                        targetItem.ItemData.GalleryCount = null;
                                        targetItem.Invalidate(false);                                        
                                    }
                                }

                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // OnHandleDrop is reached after any Drop on a copy drag, whether or not the
                    // database changed.
                    this.OnHandleDrop(this, targetItem);
                    return true;
                }
            }
            return false;
        }

        public override AssetCategory Type => AssetCategory.Materials;

        public override bool AllowDrag => true;

        /// <summary>
        /// The order of these checks decides the target: windows that accept files are first
        /// classified by their root dialog. Other windows are tested as the QT editor and then as a
        /// viewport. For example, a CustButton inside the material editor gives
        /// MaterialEditorCurrentMaterial, while the same class in the environment dialog gives
        /// EnvironmentDialog.
        /// </summary>
        protected override Target GetDropTarget(SystemWindow rootWindow, SystemWindow targetWIndow)
        {
            if (IsAcceptFiles(targetWIndow))
            {
                if (IsNodeJoeMainWindow(rootWindow))
                {
                    if (IsMaterialParameterEditor(targetWIndow))
                    {
                        return Target.SlateMaterialParameterEditor; //Add to a Map Parameter Editor
                    }
                    if (IsSlateMaterialEditorView(targetWIndow))
                    {
                        return Target.SlateMaterialEditorView; //Add to Slate Material Editor
                    }
                    if (IsMaterialQTeditor(rootWindow, targetWIndow))
                    {
                        return Target.MaterialQTeditor;
                    }
                }
                else if (IsMaterialEditor(rootWindow)) //Material Editor
                {
                    if (targetWIndow.ClassName == "CustButton")
                    {
                        return Target.MaterialEditorCurrentMaterial;
                    }
                    if (targetWIndow.ClassName == "DragDropWindow")
                    {
                        return Target.MaterialEditorDragDropWindow;
                    }
                    if (IsMaterialQTeditor(rootWindow, targetWIndow))
                    {
                        return Target.MaterialQTeditor;
                    }
                }
                else if (IsEnvironmentDialog(rootWindow))
                {
                    if (targetWIndow.ClassName == "CustButton")
                    {
                        return Target.EnvironmentDialog;
                    }
                }
                else if (IsRenderDialog(rootWindow))
                {
                    // Inside the render dialog, any window that accepts files counts as the
                    // target, whatever its class.
                    return Target.RenderDialog;
                }
                else if (IsCommandPanel(targetWIndow))
                {
                    return Target.CommandPanel;
                }
            }
            else if (IsMaterialQTeditor(rootWindow, targetWIndow))
            {
                return Target.MaterialQTeditor;
            }
            else if (IsViewport(rootWindow))
            {
                // A viewport with an object under the cursor becomes an assignment target; an
                // empty spot gives plain ViewPort, which CanDragTo refuses.
                ulong nodeHandle = GetObjectAnimatableHandle(rootWindow);
                if (nodeHandle > 0)
                {
                    return Target.ViewPortAssign;
                }
                return Target.ViewPort;
            }
            return Target.Unknown;
        }
    }

    /// <summary>
    /// Drag source for IES web files, which can go to an Explorer folder, a viewport or a light in
    /// the command panel.
    /// </summary>
    internal class IESListViewDragDropHandler : ListViewDragDropHandler
    {
        public IESListViewDragDropHandler(Form form, ShellControls.ListViewBase listView, DragData dragData)
            : base(form, listView, dragData)
        {
        }

        /// <summary>
        /// Explorer and viewport are always allowed. The command panel also needs receive
        /// information, a nonzero AnimHandle and acceptance of DialogClassReceive.FileName.
        /// </summary>
        protected override bool CanDragTo(Target dropTarget)
        {
            if (dropTarget == Target.Explorer || dropTarget == Target.ViewPort)
            {
                return true;
            }
            if (dropTarget == Target.CommandPanel)
            {
                if (ModPanelObject.CanReceiveClass == null || ModPanelObject.AnimHandle == 0)
                {
                    return false;
                }

                return ModPanelObject.CanReceiveClass.ContainsValue(DialogClassReceive.FileName);
            }

            return false;
        }



        /// <summary>
        /// Unlike the material handler, this checks no process name and does not call CanDragTo on
        /// Drop; each accepted target is tested inline below.
        /// </summary>
        public override void HandleDrop(QueryContinueDragEventArgs e)
        {
            if (e.Action == DragAction.Cancel || this.Form == null ||
                (this.Form.RectangleToScreen(this.Form.ClientRectangle).Contains(Control.MousePosition) &&
                 this.GetTargetItemLibrary() == null))
            {
                return;
            }

            var targetItem = this.GetTargetItemLibrary() as ShellControls.ListItemBase;
            if (this.DragToTargetItem(e.Action, targetItem))
            {
                return;
            }

            SystemWindow targetWIndow = GetTargetWindow();
            SystemWindow rootWindow = this.GetRootWindow();
            if (!SystemWindow.IsValid(targetWIndow) || !SystemWindow.IsValid(rootWindow))
            {
                return;
            }
            // A root window without a process is ignored, so no target is resolved for it.
            if (rootWindow.Process == null)
            {
                return;
            }
            if (e.Action == DragAction.Continue)
            {
                this.SetCursor(rootWindow, targetWIndow);
            }
            else if (e.Action == DragAction.Drop)
            {
                Target target = this.GetDropTarget(rootWindow, targetWIndow);
                // Viewport drops are deferred to DragDrop through the timer, with no node handle.
                if (target == Target.ViewPort)
                {
                    e.Action = DragAction.Cancel;
                    this.DropTarget = new DropTargetInfo(target, 0);
                    this.dragDropTimer.Start();
                }
                else if (target == Target.Explorer)
                {
                    e.Action = DragAction.Cancel;
                    // Each dragged item's Name is passed as a file path, and the copy into the
                    // Explorer folder happens right away rather than through the timer.
                    string[] files = this.DragData.ListItems.Select(item => item.Name).ToArray();
                    Prinotix.IO.ShellDropHelper.CopyFilesToExplorerFolder(rootWindow.HWnd, files);
                }
                else if (target == Target.CommandPanel)
                {
                    // A command-panel drop is deferred only when an object is selected (AnimHandle
                    // above 0); otherwise e.Action is left unchanged and nothing is scheduled.
                    if (ModPanelObject.AnimHandle > 0)
                    {
                        e.Action = DragAction.Cancel;
                        this.DropTarget = new DropTargetInfo(target, 0);
                        this.dragDropTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the deferred IES drop for the two targets HandleDrop schedules; Explorer copies
        /// never reach here.
        /// </summary>
        protected override void DragDrop(object sender, EventArgs e)
        {
            this.dragDropTimer.Stop();
            Target target = this.DropTarget.Target;
            switch (target)
            {
                case Target.CommandPanel: //Light
                {
                    // Items are first filtered to the WebFile category, and only the first
                    // remaining item's Name is assigned to the light.
                    this.FilterItems(AssetCategory.WebFile);
                    MaxScript.OnAssignWebFile(this.ListView, this.DragData.ListItems[0].Name);
                    break;
                }
                case Target.ViewPort:
                    {
                        // After the same filtering, the whole drag data is handed to MaxScript for
                        // the viewport, with node handle 0.
                        this.FilterItems(AssetCategory.WebFile);
                        MaxScript.OnDragDropListItems(this.ListView, this.DragData, this.Type, DropTarget.Target, 0);
                    }
                    break;
            }
        }

        public override AssetCategory Type => AssetCategory.WebFile;

        public override bool AllowDrag => true;

        /// <summary>
        /// Checks are ordered Explorer, viewport, command panel; an invalid root window is
        /// classified as Explorer before any other test.
        /// </summary>
        protected override Target GetDropTarget(SystemWindow rootWindow, SystemWindow targetWIndow)
        {
            if (!SystemWindow.IsValid(rootWindow) || IsWinExplorerWindow(rootWindow))
            {
                return Target.Explorer; //transfer data to Windows Explorer folder
            }

            if (IsViewport(rootWindow))
            {
                return Target.ViewPort;
            }

            if (IsCommandPanel(targetWIndow))
            {
                return Target.CommandPanel;
            }

            return Target.Unknown;
        }
    }
}
