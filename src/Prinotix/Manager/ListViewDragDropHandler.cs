/*
 * Decides how items dragged out of an asset list view behave when dropped into 3ds Max, another
 * window or another list item. GetDragDropHandler looks at the dragged items and returns a
 * category-specific subclass. Subclasses supply target detection and drop logic through the
 * abstract members. This base class supplies window-classification helpers, cursor feedback and
 * lazily cached MaxScript queries about the material editor, modify panel, renderer and dialogs.
 * Each cache is filled on first read and then kept for the life of the handler, so it reflects the
 * 3ds Max state at that moment. Dropping onto another list item attaches the dragged files to that
 * item's database record and can ask the user which image should lead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.MaxLayers;
using Prinotix.MaxOps;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Shared;
using Prinotix.Thumbnail;
using Prinotix.WinApi.Window;
using ManagedServices;
using MaxExplorerBindings;

namespace Prinotix.Manager
{
    /// <summary>
    /// Holds per-drag state. SetDefaults sets the private query caches to their "not yet read"
    /// sentinels, and the matching properties fill them on demand.
    /// </summary>
    public abstract class ListViewDragDropHandler
    {
        /// <summary>
        /// GiveFeedback compares this with the process that owns the window under the cursor to
        /// decide between 3ds Max drop cursors and the system cursors.
        /// </summary>
        protected const string PROCESS_3DSMAX = "3dsmax";
        protected const string PROCESS3_EXPLORER = "explorer";
        /// <summary>
        /// "#32770" is the Windows class name used by standard dialog boxes.
        /// </summary>
        protected const string DRAGDROP_DIALOG = "#32770";
        /// <summary>
        /// These cursors are static, so all handlers share one pair, and SetDefaults replaces both
        /// whenever any handler is constructed.
        /// </summary>
        protected static Cursor mDragNoCursor;
        protected static Cursor mDragOkCursor;
        protected readonly Form Form;
        protected readonly ListViewBase ListView;
        /// <summary>
        /// Created stopped in SetDefaults. Once enabled, it raises the subclass's DragDrop every 40
        /// ms.
        /// </summary>
        protected Timer dragDropTimer;
        protected Keys KeyPressed;

        private MaterialSuperClass meditCurrentSuperClass;

        private MatEditorData matEditorData;

        /// <summary>
        /// Null means the dialog state has not been queried yet. IsEnvironmentDialogOpen fills it
        /// once and reuses it.
        /// </summary>
        private bool? isEnvironmentDialogOpen;

        private bool? isRenderSceneDialogOpen;

        /// <summary>
        /// A value of -1 means not queried yet; 0 means no editor material is available. Handles
        /// come from MaxScript getHandleByAnim.
        /// </summary>
        private long curMtlAnimatableHandle;

        /// <summary>
        /// A value of -1 means not counted yet. NumSubTexmaps and NumSubMtls each replace their -1
        /// with the first result.
        /// </summary>
        private int numSubTexmaps;

        private int numSubMtls;

        private ModPanelObject modPanelModifier;

        private RendererInfo rendererInfo;

        /// <summary>
        /// Set by GiveFeedback. True leaves cursors to Windows, false lets SetCursor show the 3ds
        /// Max drop cursors, and null means feedback has not run yet.
        /// </summary>
        protected bool? useDefaultCursors;

        /// <summary>
        /// Looked up by reflection and shared by all handlers. If GetMethod finds nothing, the
        /// field stays null and the lookup is repeated on the next IsViewport call.
        /// </summary>
        private static MethodInfo explorerUtilMethodInfo;

        public abstract AssetCategory Type { get; }

        public abstract bool AllowDrag { get; }

        /// <summary>
        /// SetCursor passes in the target from GetDropTarget, and the answer picks the OK cursor or
        /// the forbidden cursor.
        /// </summary>
        protected abstract bool CanDragTo(Target dropTarget);

        public abstract void HandleDrop(QueryContinueDragEventArgs e);

        /// <summary>
        /// Tick handler of dragDropTimer, attached in SetDefaults.
        /// </summary>
        protected abstract void DragDrop(object sender, EventArgs e);

        protected abstract Target GetDropTarget(SystemWindow rootWindow, SystemWindow targetWIndow);

        protected Point MousePoint = Point.Empty;

        protected ListViewDragDropHandler(Form form, ListViewBase listView, DragData dragData)
        {
            Form = form;
            DragData = dragData;
            ListView = listView;

            SetDefaults();
        }

        /// <summary>
        /// Runs once per construction. It resets every lazily cached value to its sentinel, loads
        /// the shared cursors and builds the timer without starting it.
        /// </summary>
        private void SetDefaults()
        {
            matEditorData = default;
            curMtlAnimatableHandle = -1;
            numSubTexmaps = -1;
            numSubMtls = -1;
            meditCurrentSuperClass = MaterialSuperClass.Unknown;
            // AppSDK.GetMaxCustomCursor supplies the cursors 3ds Max itself shows for a refused or
            // an accepted drop.
            mDragNoCursor = new Cursor(AppSDK.GetMaxCustomCursor(AppSDK.MaxCustomCursors.DropNot));
            mDragOkCursor = new Cursor(AppSDK.GetMaxCustomCursor(AppSDK.MaxCustomCursors.DropOk));
            dragDropTimer = new Timer(){ Interval = 40 };
            dragDropTimer.Tick += DragDrop;
        }

        /// <summary>
        /// Picks the handler subclass from the list's category and from what the dragged items
        /// actually are. A preferred category matching the list wins; otherwise the first category
        /// found among the items wins, and anything else gets the inert
        /// NullListViewDragDropHandler. Example: a Textures list dragging one model and one texture
        /// builds filter Models|Textures, and the Textures branch returns a
        /// TexturesListViewDragDropHandler.
        /// </summary>
        public static ListViewDragDropHandler GetDragDropHandler(Form form, ListViewBase listView, AssetCategory type, DragData dragData)
        {
            if (form == null)
            {
                throw new ArgumentNullException(nameof(form));
            }

            // Anything other than a copy of list items gets a handler that does nothing.
            if (!dragData.IsCopyListItems)
            {
                return new NullListViewDragDropHandler();
            }

            if (type == AssetCategory.Materials)
            {
                // The material handler is used only when every dragged item is a MaterialListItem
                // or no longer belongs to a list view. Mixed drags fall through to the generic
                // tests below.
                if (dragData.ListItems.All(item => item is MaterialListItem || item.ListView == null))
                {
                    return new MaterialListViewDragDropHandler(form, listView, dragData);
                }
            }

            // Collects a flag set of the categories present. Each item counts once, under the
            // first test it passes, in the order Models, IES, Textures.
            AssetCategory filter = AssetCategory.None;
            foreach (ListViewItem item in dragData.ListItems)
            {
                ListItemBase listItem = item as ListItemBase;

                if (ItemsFilter.FilterItem(AssetCategory.Models, listItem))
                {
                    filter |= AssetCategory.Models;
                    continue;
                }

                if (ItemsFilter.FilterItem(AssetCategory.IES, listItem))
                {
                    filter |= AssetCategory.IES;
                    continue;
                }

                if (ItemsFilter.FilterItem(AssetCategory.Textures, listItem))
                {
                    filter |= AssetCategory.Textures;
                }
            }

            if (type == AssetCategory.Models)
            {
                // A None filter means no item passed any test. For a Models or Textures list that
                // still picks the list's own handler, but an IES list needs at least one IES item.
                if (filter.HasFlag(AssetCategory.Models) || filter == AssetCategory.None)
                {
                    return new ModelListViewDragDropHandler(form, listView, dragData);
                }
            }

            if (type == AssetCategory.IES && filter.HasFlag(AssetCategory.IES))
            {
                return new IESListViewDragDropHandler(form, listView, dragData);
            }

            if (type == AssetCategory.Textures)
            {
                if (filter.HasFlag(AssetCategory.Textures) || filter == AssetCategory.None)
                {
                    return new TexturesListViewDragDropHandler(form, listView, dragData);
                }
            }

            // Fallbacks for a list whose own category is absent from the drag. Models beat IES,
            // and IES beats Textures. Example: an IES list dragging only models ends up here with
            // a model handler.
            if (filter.HasFlag(AssetCategory.Models))
            {
                return new ModelListViewDragDropHandler(form, listView, dragData);
            }

            if (filter.HasFlag(AssetCategory.IES))
            {
                return new IESListViewDragDropHandler(form, listView, dragData);
            }

            if (filter.HasFlag(AssetCategory.Textures))
            {
                return new TexturesListViewDragDropHandler(form, listView, dragData);
            }

            return new NullListViewDragDropHandler();
        }

        public bool SilentMode { get; set; }
        public DragData DragData { get; private set; }

        /// <summary>
        /// Reads the material editor's state once per handler through the core interface. Mode
        /// always gets Open or Unknown, plus Basic or Advanced depending on the dialog mode. Only
        /// the Advanced (Slate) mode also records the active view's name.
        /// </summary>
        protected MatEditorData MatEditor
        {
            get
            {
                // Any value other than the default struct counts as already read and is returned
                // without another query.
                if (!matEditorData.Equals(default(MatEditorData)))
                {
                    return matEditorData;
                }

                MatEditorMode mode;
                string viewName = string.Empty;

                using (var interface13 = GlobalInterface.Instance.UtilGetCOREInterface13())
                {
                    mode = interface13.IsMtlDlgShowing ? MatEditorMode.Open : MatEditorMode.Unknown;
                    switch (interface13.MtlDlgMode)
                    {
                        case 1:
                            mode |= MatEditorMode.Advanced;
                            // The Slate view name is needed later by IsSlateMaterialEditorView to
                            // recognise the active node view.
                            viewName = Maxscript.ExecuteStringMaxscriptQuery("(sme.GetView sme.activeView).Name");
                            break;
                        case 0:
                            mode |= MatEditorMode.Basic;
                            break;
                    }
                }

                matEditorData = new MatEditorData(mode, viewName);

                return matEditorData;
            }
        }

        /// <summary>
        /// True only when the environment/effects dialog is open and its current tab page's first
        /// id is one of the two constants. The result is cached after the first query.
        /// </summary>
        protected bool IsEnvironmentDialogOpen
        {
            get
            {
                if (!isEnvironmentDialogOpen.HasValue)
                {
                    const int environmentWindowCaptionHash = 517034860;
                    const int environmentTabHash = 596521522;
                    // The two numbers are formatted into the script unchanged and compared with
                    // the tabbed dialog's current page entry.
                    string script = string.Format("envEffectsDialog.isOpen() and findItem #({0},{1}) (tabbedDialogs.getCurrentPage #envEffects)[1] > 0", environmentWindowCaptionHash, environmentTabHash);

                    isEnvironmentDialogOpen = MaxScript.OnExecuteMaxScript<bool>(script);
                }

                return isEnvironmentDialogOpen.Value;
            }
        }

        /// <summary>
        /// Queried through MaxScript once, then reused for the life of the handler. IsRenderDialog
        /// depends on it.
        /// </summary>
        protected bool IsRenderSceneDialogOpen
        {
            get
            {
                if (!isRenderSceneDialogOpen.HasValue)
                {
                    isRenderSceneDialogOpen = MaxScript.OnExecuteMaxScript<bool>("renderSceneDialog.isOpen()");
                }

                return isRenderSceneDialogOpen.Value;
            }
        }

        protected DropTargetInfo DropTarget { get; set; }

        /// <summary>
        /// Reports what kind of item is active in the material editor, using a MaxScript code cast
        /// to MaterialSuperClass. While the editor is closed, the stored field is returned without
        /// scripting. Once a value other than Unknown is stored, it is reused.
        /// </summary>
        private protected MaterialSuperClass MeditCurrentSuperClass
        {
            get
            {
                if (!MatEditor.Mode.HasFlag(MatEditorMode.Open))
                {
                    return meditCurrentSuperClass;
                }

                if (meditCurrentSuperClass != MaterialSuperClass.Unknown)
                {
                    return meditCurrentSuperClass;
                }

                string animPath;
                if (MatEditor.Mode.HasFlag(MatEditorMode.Basic))
                {
                    // Compact (Basic) mode reads the current sample slot, and Slate (Advanced)
                    // mode reads whatever is in the parameter editor. The expression is spliced
                    // into the script below.
                    animPath = "(medit.GetCurMtl())";
                }
                else if (MatEditor.Mode.HasFlag(MatEditorMode.Advanced))
                {
                    animPath = "(sme.GetMtlInParamEditor())";
                }
                else
                {
                    return meditCurrentSuperClass;
                }

                // The script yields 10 or 2 for materials, 20 or 4 otherwise, and 0 when it
                // throws. The cast does not check that the code is a defined MaterialSuperClass
                // member.
                string script = string.Format("try(if (superClassOf {4}) == material then (if(classof mat == Missing_Mtl) then {0} else {1}) else if(classof mat == Missing_TextureMap) then {2} else {3})catch(0)",
                    10, 2, 20, 4, animPath);

                int superClass = MaxScript.OnExecuteMaxScript<int>(script);

                meditCurrentSuperClass = (MaterialSuperClass)superClass;

                return meditCurrentSuperClass;
            }
        }

        /// <summary>
        /// Counts texture map slots of the active editor material. The result is cached after the
        /// first read, and 0 is returned without scripting when there is no handle.
        /// </summary>
        protected int NumSubTexmaps
        {
            get
            {
                if (numSubTexmaps != -1)
                {
                    return numSubTexmaps;
                }

                if (CurMtlAnimatableHandle < 1)
                {
                    numSubTexmaps = 0;
                    return numSubTexmaps;
                }

                // getAnimByHandle reresolves the material from its handle. Both an undefined
                // result and a script error produce 0.
                string script = string.Format("try(local mat = getAnimByHandle {0};if mat != undefined then (getNumSubTexmaps mat) else 0)catch(0)", CurMtlAnimatableHandle);

                numSubTexmaps = MaxScript.OnExecuteMaxScript<int>(script);

                return numSubTexmaps;
            }
        }

        /// <summary>
        /// Same caching scheme as NumSubTexmaps. The script returns 0 unless the handle resolves to
        /// something whose superclass is material.
        /// </summary>
        protected int NumSubMtls
        {
            get
            {
                if (numSubMtls != -1)
                {
                    return numSubMtls;
                }

                if (CurMtlAnimatableHandle < 1)
                {
                    numSubMtls = 0;
                    return numSubMtls;
                }

                string script = string.Format("try(local mat = getAnimByHandle {0};if superClassOf mat == material then (getNumSubMtls mat) else 0)catch(0)", CurMtlAnimatableHandle);

                numSubMtls = MaxScript.OnExecuteMaxScript<int>(script);

                return numSubMtls;
            }
        }

        /// <summary>
        /// Returns the anim handle of the material currently shown in the editor. A closed editor
        /// caches 0. If the mode has neither Basic nor Advanced, the field stays -1 and the query
        /// logic runs again on every read.
        /// </summary>
        protected long CurMtlAnimatableHandle
        {
            get
            {
                if (curMtlAnimatableHandle != -1)
                {
                    return curMtlAnimatableHandle;
                }

                if (!MatEditor.Mode.HasFlag(MatEditorMode.Open))
                {
                    curMtlAnimatableHandle = 0;
                }
                else if (MatEditor.Mode.HasFlag(MatEditorMode.Basic))
                {
                    curMtlAnimatableHandle = MaxScript.OnExecuteMaxScript<long>("getHandleByAnim (medit.GetCurMtl())");
                }
                else if (MatEditor.Mode.HasFlag(MatEditorMode.Advanced))
                {
                    // For Slate, an empty parameter editor or any script error gives 0, which
                    // NumSubTexmaps and NumSubMtls treat as "no material".
                    curMtlAnimatableHandle = MaxScript.OnExecuteMaxScript<long>("try(local mat = sme.GetMtlInParamEditor();if (mat == undefined) then 0 else (getHandleByAnim mat))catch(0)");
                }

                return curMtlAnimatableHandle;
            }
        }

        /// <summary>
        /// Describes the object shown in the modify panel: its anim handle, its showProperties text
        /// and its superclass name. A stored value whose CanReceiveClass is not null is reused;
        /// otherwise the script runs again.
        /// </summary>
        protected ModPanelObject ModPanelObject
        {
            get
            {
                if (modPanelModifier.CanReceiveClass != null)
                {
                    return modPanelModifier;
                }

                // Outside the modify tab the script returns a two-element array. With the panel
                // open but no current object, it yields nothing usable.
                const string command = "(local properties = \"\";local animHandle=0; if( cui.commandPanelOpen and GetCommandPanelTaskMode()==#modify) then (local modPanelObject = modPanel.getCurrentObject();if modPanelObject != undefined then (animHandle = getHandleByAnim modPanelObject;str = stringStream \"\"; showProperties modPanelObject to:str; local properties = str as string;free str;close str; #(animHandle,properties,(superClassOf modPanelObject) as string)))else #(0,\"\"))";

                object[] objs = MaxScript.OnExecuteMaxScript<object[]>(command);
                // Only a three-element result (handle, properties, superclass) is turned into a
                // ModPanelObject; every other shape becomes the default value.
                if (objs is { Length : 3 })
                {
                    modPanelModifier = new(objs);
                }
                else
                {
                    modPanelModifier = default;
                }

                return modPanelModifier;
            }
        }

        /// <summary>
        /// Captures the current renderer's showProperties text, but only while the render setup
        /// dialog is open. The same CanReceiveClass check decides whether the stored value is
        /// reused.
        /// </summary>
        protected RendererInfo RendererInfo
        {
            get
            {
                if (rendererInfo.CanReceiveClass != null)
                {
                    return rendererInfo;
                }

                string command = "(local properties = \"\";if(renderSceneDialog.isOpen()) then (local rend = renderers.current;if rend != undefined then str = stringStream \"\"; showProperties rend to:str; local properties = str as string;free str;close str;properties)else \"\")";
                string props = MaxScript.OnExecuteMaxScript<string>(command);
                // A closed dialog, no current renderer or blank output all leave the default
                // value, so the query is retried on the next read.
                if (string.IsNullOrWhiteSpace(props))
                {
                    rendererInfo = default;
                }
                else
                {
                    rendererInfo = new RendererInfo(props);
                }

                return rendererInfo;
            }
        }

        /// <summary>
        /// Static, so subscribers receive completed drops from every handler. The sender is the
        /// handler that handled the drop.
        /// </summary>
        public static event EventHandler<ListItemEventArgs> HandleDropEvent;

        protected void OnHandleDrop(ListViewDragDropHandler dropHandler, ListItemBase targetItem)
        {
            if (HandleDropEvent != null)
            {
                ListItemEventArgs args = new(targetItem);
                HandleDropEvent.Invoke(dropHandler, args);
            }
        }

        /// <summary>
        /// Handles dragging list items onto another list item. Continue and Cancel only confirm
        /// that the target can accept the drop. Drop links the dragged file names to the target's
        /// database record and refreshes the target's thumbnail and gallery. It returns false when
        /// the target is not a database item, the drag is not a copy, or the user cancels the image
        /// prompt.
        /// </summary>
        public virtual bool DragToTargetItem(DragAction action, ListItemBase targetItem)
        {
            IDataBaseItem dataItem = targetItem as IDataBaseItem;
            if (dataItem == null || !DragData.IsCopyListItems)
            {
                return false;
            }

            switch (action)
            {
                case DragAction.Continue:
                case DragAction.Cancel:
                    return true;
                case DragAction.Drop:
                    Plugin plugin = Plugin.None;

                    // The plugin comes from the owning list view, or from the tree view of the
                    // dragged node when there is no list. With Plugin.None nothing is written, but
                    // the event is still raised.
                    if (ListView != null)
                    {
                        plugin = ListView.Plugin;
                    }
                    else
                    {
                        TreeviewAsset tree = DragData.Node?.TreeView as TreeviewAsset;
                        if (tree != null)
                        {
                            plugin = tree.Plugin;
                        }
                    }

                    if (plugin != Plugin.None)
                    {
                        // Add Target
                        TreeDataBase treeData = GetDatabase(plugin);
                        // An existing DbIndex is reused. Otherwise the target's name is added to
                        // the database, and a null result from AddFile becomes 0, which skips the
                        // attach step.
                        long fid = dataItem.DbIndex > 0 ? dataItem.DbIndex : treeData.AddFile(targetItem.Name) ?? 0;
                        if (fid > 0)
                        {
                            dataItem.DbIndex = fid;

                            // AddUnique drops repeated names, so a file dragged twice is attached
                            // once.
                            List<string> filesLists = new List<string>(DragData.ListItems.Count);
                            foreach (ListViewItem item in DragData.ListItems)
                            {
                                filesLists.AddUnique(item.Name);
                            }

                            if (filesLists.Count == 0)
                            {
                                // Returning here also skips HandleDropEvent.
                                return true;
                            }

                            // CheckInsertAtFirst may reorder filesList so that its first entry
                            // becomes the target's image. The returned flag tells
                            // AddAttachShortCuts to treat it that way.
                            bool imageMovedFirst = CheckInsertAtFirst(targetItem, filesLists, out bool cancel);

                            if (cancel)
                            {
                                return false;
                            }

                            bool changed = treeData.AddAttachShortCuts(dataItem, filesLists, imageMovedFirst);

                            if (changed)
                            {
                                if (imageMovedFirst)
                                {
                                    // Clearing the stored thumbnail and marking the item as a
                                    // thumbnail container makes it show the newly leading image
                                    // instead of the old cached one.
                                    targetItem.ItemData.ThumbFile = string.Empty;
                                    targetItem.Thumbnail = null;
                                    targetItem.HasThumbnail = ThumbFlag.ThumbContainer;
                                }

                                // A null count forces the gallery to be recounted. Only a selected
                                // item reloads its gallery immediately.
                                targetItem.ItemData.GalleryCount = null;

                                if (targetItem.Selected)
                                {
                                    targetItem.ItemData.GetGallery();
                                }

                                targetItem.Invalidate(false);
                            }
                        }
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            OnHandleDrop(this, targetItem);

            return true;
        }

        /// <summary>
        /// Decides whether the first entry of filesList should become the target's image,
        /// reordering the list in place when it does. It returns false to keep the target's current
        /// picture, and sets cancel when the user closes the prompt. With no importable bitmap
        /// among the dropped files, nothing changes.
        /// </summary>
        protected bool CheckInsertAtFirst(ListItemBase targetItem, List<string> filesList, out bool cancel)
        {
            cancel = false;

            string firstImage = filesList.FirstOrDefault(file => MaxScript.OnCanImportBitmap(file));
            if (firstImage == null)
            {
                return false;
            }

            string firstGalleryImage = null;
            // Only an importable first gallery image counts as the target's current picture. A
            // non-importable first gallery entry is ignored.
            if (targetItem.ItemData.GalleryCount is > 0)
            {
                string imagePath = targetItem.ItemData.GetGallery()?.FirstOrDefault();
                if (MaxScript.OnCanImportBitmap(imagePath))
                {
                    firstGalleryImage = imagePath;
                }
            }

            string thumbFile = null;
            if (firstGalleryImage == null)
            {
                string currentThumb = targetItem.DependentFiles.ThumbFile;
                // A thumbnail kept under the plugin cache folder is not treated as a real picture,
                // so it never competes with dropped images.
                if (FileEx.Exists(currentThumb) && !currentThumb.StartsWith(PluginPaths.Cache, StringComparison.OrdinalIgnoreCase))
                {
                    // if exists thumbnail choose from list
                    string thumbInList = filesList.FirstOrDefault(path => AssetPath.IsPathEquals(currentThumb, path));
                    // If the target's own thumbnail is among the dropped files, it is moved to the
                    // front and used without asking.
                    if (thumbInList != null)
                    {
                        filesList.Remove(thumbInList);
                        filesList.Insert(0, thumbInList);
                        return true;
                    }

                    thumbFile = currentThumb;
                }
            }

            if (firstGalleryImage == null && thumbFile == null)
            {
                // No current picture to protect, so the comparer pulls importable bitmaps toward
                // the front and the first of them leads.
                filesList.Sort(new CanImportBitmapComparer());
                return true;
            }

            // Silent mode never shows the prompt. An existing gallery image is kept, and a bitmap
            // thumbnail is put first so it remains the target's image.
            if (SilentMode)
            {
                if (firstGalleryImage != null)
                {
                    return false;
                }

                // if exists thumbnail choose bitmap
                if (MaxScript.OnCanImportBitmap(thumbFile))
                {
                    // Removes any case-insensitive copies first, so the thumbnail appears once, at
                    // index 0.
                    filesList.RemoveAll(file => file.Equals(thumbFile, StringComparison.OrdinalIgnoreCase));

                    filesList.Insert(0, thumbFile);
                }

                return true;
            }

            // Renders 256x256 previews of the current picture and of the first dropped image for
            // the comparison dialog. The dropped image is rendered only if the current one
            // succeeded.
            Size size = new Size(256, 256);
            using Image nodeImage = ThumbnailsRender.GetThumbnail(size, new ShellListItem(firstGalleryImage ?? thumbFile), null);
            using Image dropImage = nodeImage != null ? ThumbnailsRender.GetThumbnail(size, new ShellListItem(firstImage), null) : null;

            // Without both previews there is no prompt. An existing gallery image is kept;
            // otherwise the dropped images lead, as in the no-picture case.
            if (nodeImage == null || dropImage == null)
            {
                if (firstGalleryImage != null)
                {
                    return false;
                }

                filesList.Sort(new CanImportBitmapComparer());
                return true;
            }
            DialogResult dialogResult;
            using (ItemPreviewForm form = new(nodeImage, dropImage))
            {
                // The dialog is owned by the handler's form, or by the form containing the list
                // view when Form is null.
                dialogResult = form.ShowDialog(Form ?? ListView?.FindForm());
            }

            switch (dialogResult)
            {
                // Yes keeps the current picture. A thumbnail is inserted at index 0 so it stays
                // the image, while a gallery image needs no reordering, hence false.
                case DialogResult.Yes:
                    if (thumbFile != null)
                    {
                        // replace sel image with thumb
                        filesList.Insert(0, thumbFile);
                        return true;
                    }

                    return false;
                case DialogResult.No:
                    // No puts the dropped images first, led by firstImage.
                    MoveImagesFirst(filesList, firstImage);
                    return true;
                case DialogResult.Cancel:
                default:
                    cancel = true;
                    return false;
            }
        }

        /// <summary>
        /// Stable partition of the list into importable bitmaps followed by other files, with
        /// firstImage moved to the front of the bitmaps. Example: [a.max, b.jpg, c.png] with
        /// firstImage c.png becomes [c.png, b.jpg, a.max].
        /// </summary>
        private static void MoveImagesFirst(List<string> filesList, string firstImage)
        {
            List<string> images = filesList.Where(file => MaxScript.OnCanImportBitmap(file)).ToList();
            List<string> files = filesList.Where(file => !MaxScript.OnCanImportBitmap(file)).ToList();

            images.Remove(firstImage);
            images.Insert(0, firstImage);

            filesList.Clear();

            filesList.AddRange(images);
            filesList.AddRange(files);
        }

        /// <summary>
        /// Narrows the drag to items that pass the category filter. A new DragData is built,
        /// keeping the original node and the copy flag, only when some item was rejected.
        /// </summary>
        protected void FilterItems(AssetCategory filter)
        {
            List<ListViewItem> items = new List<ListViewItem>();
            foreach (ListViewItem item in DragData.ListItems)
            {
                if (ItemsFilter.FilterItem(filter, item as ListItemBase))
                {
                    items.Add(item);
                }
            }

            if (items.Count != DragData.ListItems.Count)
            {
                DragData = new DragData(DragData.Node, items, true);
            }
        }

        /// <summary>
        /// Cancel test for QueryContinueDrag. Escape, a right-button press, or key states 3, 7 and
        /// 11 (both mouse buttons held, alone or with Shift or Ctrl in WinForms KeyState bits) end
        /// the drop.
        /// </summary>
        public static bool IsDropCancel(QueryContinueDragEventArgs e)
        {
            bool continueDrop = e.EscapePressed || e.KeyState == 3 || e.KeyState == 11 || e.KeyState == 7 || Control.MouseButtons == MouseButtons.Right;
            return continueDrop;
        }

        /// <summary>
        /// Polling variant for use outside drag events. The high bit 0x8000 of GetAsyncKeyState
        /// means Escape is down now, and a released left button also counts as a cancel.
        /// </summary>
        public static bool IsDropCancel()
        {
            bool continueDrop = (GetAsyncKeyState((int)Keys.Escape) & 0x8000) != 0 || Control.MouseButtons.HasFlag(MouseButtons.Right) || !Control.MouseButtons.HasFlag(MouseButtons.Left);
            return continueDrop;
        }

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        protected SystemWindow GetRootWindow()
        {
            // FromPointEx is passed the list's plugin, which is used in resolving the top-level
            // window under the cursor. The GetDropTarget overrides receive it as the root window.
            return SystemWindow.FromPointEx(ListView.Plugin, Control.MousePosition);
        }

        protected static SystemWindow GetTargetWindow()
        {
            return SystemWindow.FromPoint(Control.MousePosition);
        }

        /// <summary>
        /// CabinetWClass and ExploreWClass are the window classes of Windows File Explorer folder
        /// windows. The comparison is ordinal and case-sensitive.
        /// </summary>
        protected static bool IsWinExplorerWindow(SystemWindow rootWindow)
        {
            string className = rootWindow.ClassName;
            if (string.Equals(className, "CabinetWClass", StringComparison.Ordinal) || string.Equals(className, "ExploreWClass", StringComparison.Ordinal))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checked only when the material editor is open and not in Basic (compact) mode, because
        /// this test concerns the Slate editor's main window.
        /// </summary>
        protected bool IsNodeJoeMainWindow(SystemWindow rootWindow)
        {
            if (SystemWindow.IsValid(rootWindow))
            {
                if (MatEditor.Mode.HasFlag(MatEditorMode.Open)
                    && !MatEditor.Mode.HasFlag(MatEditorMode.Basic))
                {
                    return DragDropTarget.IsNodeJoeMainWindow(ListView.Plugin, rootWindow.HWnd, ListView.Handle);
                }
            }

            return false;
        }

        protected bool IsMaterialParameterEditor(SystemWindow targetWIndow)
        {
            if (SystemWindow.IsValid(targetWIndow))
            {
                return DragDropTarget.IsMaterialParameterEditor(ListView.Plugin, targetWIndow.HWnd, ListView.Handle, MatEditor.Mode.HasFlag(MatEditorMode.Open), MatEditor.Mode.HasFlag(MatEditorMode.Basic));
            }

            return false;
        }

        /// <summary>
        /// A bitmap slot counts only while the material editor is open and the root window is not
        /// the environment dialog, whose map buttons are handled separately.
        /// </summary>
        protected bool IsBitmapTextureSlot(SystemWindow rootWindow, SystemWindow targetWIndow)
        {
            if (SystemWindow.IsValid(targetWIndow))
            {
                if (MatEditor.Mode.HasFlag(MatEditorMode.Open)
                    && !IsEnvironmentDialog(rootWindow))
                {
                    return DragDropTarget.IsBitmapTextureSlot(ListView.Plugin, rootWindow.HWnd, targetWIndow.HWnd, ListView.Handle);
                }
            }

            return false;
        }

        /// <summary>
        /// The Slate view name from MatEditor lets DragDropTarget compare the window with the
        /// active view. The Basic flag is passed as isDocked.
        /// </summary>
        protected bool IsSlateMaterialEditorView(SystemWindow targetWIndow)
        {
            bool isOpen = MatEditor.Mode.HasFlag(MatEditorMode.Open);
            bool isDocked = MatEditor.Mode.HasFlag(MatEditorMode.Basic);

            if (SystemWindow.IsValid(targetWIndow))
            {
                return DragDropTarget.IsSlateMaterialEditorView(ListView.Plugin, targetWIndow.HWnd, ListView.Handle, MatEditor.View, isOpen, isDocked);
            }

            return false;
        }

        protected bool IsMaterialQTeditor(SystemWindow rootWindow, SystemWindow targetWIndow)
        {
            if (SystemWindow.IsValid(targetWIndow))
            {
                return DragDropTarget.IsMaterialQTeditor(ListView.Plugin, rootWindow.HWnd, targetWIndow.HWnd, ListView.Handle, MatEditor.Mode.HasFlag(MatEditorMode.Open), MatEditor.Mode.HasFlag(MatEditorMode.Basic));
            }

            return false;
        }

        protected bool IsMaterialEditor(SystemWindow rootWindow)
        {
            if (SystemWindow.IsValid(rootWindow))
            {
                return DragDropTarget.IsMaterialEditor(ListView.Plugin, rootWindow.HWnd, ListView.Handle, MatEditor.Mode.HasFlag(MatEditorMode.Open), MatEditor.Mode.HasFlag(MatEditorMode.Advanced));
            }

            return false;
        }

        /// <summary>
        /// Answers false without any window check when the environment dialog is known to be
        /// closed, or when the root window is the material editor.
        /// </summary>
        protected bool IsEnvironmentDialog(SystemWindow rootWindow)
        {
            if (!IsEnvironmentDialogOpen || IsMaterialEditor(rootWindow))
            {
                return false;
            }

            return SystemWindow.IsValid(rootWindow) && DragDropTarget.IsEnvironmentDialog(ListView.Plugin, rootWindow.HWnd, ListView.Handle, 3);
        }

        /// <summary>
        /// Same gate as IsEnvironmentDialog, but using the cached render setup dialog state.
        /// </summary>
        protected bool IsRenderDialog(SystemWindow rootWindow)
        {
            if (!IsRenderSceneDialogOpen || IsMaterialEditor(rootWindow))
            {
                return false;
            }

            bool isRenderDialog = DragDropTarget.IsRenderDialog(ListView.Plugin, rootWindow.HWnd, ListView.Handle, 3);
            return isRenderDialog;
        }

        protected bool IsCommandPanel(SystemWindow targetWIndow)
        {
            return SystemWindow.IsValid(targetWIndow) && DragDropTarget.IsCommandPanel(ListView.Plugin, targetWIndow.HWnd, ListView.Handle);
        }

        protected bool IsAcceptFiles(SystemWindow targetWIndow)
        {
            return SystemWindow.IsValid(targetWIndow) && DragDropTarget.IsAcceptFiles(ListView.Plugin, targetWIndow.HWnd, ListView.Handle);
        }

        /// <summary>
        /// Reports whether the cursor is over a 3ds Max viewport. A viewport id of -1 means none is
        /// known; DragDropTarget makes the final call with the root window.
        /// </summary>
        protected bool IsViewport(SystemWindow rootWindow)
        {
            if (!SystemWindow.IsValid(rootWindow))
            {
                return false;
            }

            int viewport = -1;

            // For 3ds Max versions above 2019, GetCursorOverViewport is found by reflection
            // because its return type may be bool or int. A bool true maps to id 0, and a false or
            // missing method keeps -1.
            if (MaxScript.MaxVersion > 2019)
            {
                if (explorerUtilMethodInfo == null)
                {
                    explorerUtilMethodInfo = typeof(ExplorerUtilities).GetMethod("GetCursorOverViewport");
                }


                object result = explorerUtilMethodInfo?.Invoke(null, null);
                if (result is bool boolResult)
                {
                    if (boolResult)
                    {
                        viewport = 0;
                    }
                }
                else if (result != null)
                {
                    viewport = (int) result;
                }
            }
            else
            {
                // Older versions call the bindings directly. If the method is absent,
                // MissingMethodException leaves viewport at -1.
                try
                {
                    viewport = GetCursorOverViewport();
                }
                catch (MissingMethodException)
                {
                }
            }

            return DragDropTarget.IsViewport(ListView.Plugin, rootWindow.HWnd, ListView.Handle, viewport);
        }

        /// <summary>
        /// NoInlining keeps the call to Utilities in its own method, so a missing method is
        /// reported when this wrapper is compiled at call time. The exception is then thrown inside
        /// the caller's try block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetCursorOverViewport()
        {
            int viewportId = Utilities.GetCursorOverViewport();

            return viewportId;
        }

        /// <summary>
        /// Returns 0 whenever the cursor is not over a viewport. Otherwise it asks Utilities for
        /// the animatable handle of the object under the cursor.
        /// </summary>
        protected ulong GetObjectAnimatableHandle(SystemWindow rootWindow)
        {
            if (!IsViewport(rootWindow))
            {
                return 0;
            }

            return Utilities.GetObjectAnimatableHandle();
        }

        /// <summary>
        /// Shows the 3ds Max OK or forbidden cursor only when GiveFeedback has set
        /// useDefaultCursors to false. True returns at once, and null leaves the current cursor but
        /// still shows it.
        /// </summary>
        protected void SetCursor(SystemWindow rootWindow, SystemWindow targetWIndow)
        {
            if (useDefaultCursors.GetValueOrDefault())
            {
                return;
            }

            Target dropTarget = GetDropTarget(rootWindow, targetWIndow);

            // Explorer windows keep their own drop cursor.
            if (IsWinExplorerWindow(rootWindow))
            {
                return;
            }

            bool canDragTo = CanDragTo(dropTarget);
            if (useDefaultCursors == false)
            {
                if (canDragTo)
                {
                    if (Cursor.Current != mDragOkCursor)
                    {
                        Cursor.Current = mDragOkCursor;
                    }
                }
                else if (Cursor.Current != mDragNoCursor)
                {
                    Cursor.Current = mDragNoCursor;
                }
            }

            Cursor.Show();
        }

        /// <summary>
        /// Returns the item under the cursor in a ShellListView that allows file libraries,
        /// provided the item is not itself being dragged and the list view accepts the drop onto
        /// it. Otherwise it returns null.
        /// </summary>
        public virtual ListViewItem GetTargetItemLibrary()
        {
            if (DragData.IsCopyListItems)
            {
                var view = ListView as ShellListView;
                if (view != null && view.AllowFilesLibrary)
                {
                    Point pt = ListView.PointToClient(Control.MousePosition);
                    ListViewItem targetItem = ListView.GetItemAt(pt.X, pt.Y);
                    if (targetItem == null || DragData.ListItems.Contains(targetItem))
                    {
                        return null;
                    }

                    if (ListView.OnDragToTargetItem(targetItem, DragData.ListItems))
                    {
                        return targetItem;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses default cursors while the cursor is over this form's client area or outside 3ds
        /// Max windows, and custom cursors over 3ds Max. An invalid root window also falls back to
        /// the defaults.
        /// </summary>
        public virtual void GiveFeedback(GiveFeedbackEventArgs e)
        {
            if (Form.RectangleToScreen(Form.ClientRectangle).Contains(Control.MousePosition))
            {
                e.UseDefaultCursors = true;
            }
            else
            {
                SystemWindow rootWindow = GetRootWindow();
                if (SystemWindow.IsValid(rootWindow))
                {
                    if (rootWindow.Process != null && PROCESS_3DSMAX.Equals(rootWindow.Process.ProcessName, StringComparison.OrdinalIgnoreCase))
                    {
                        e.UseDefaultCursors = false;
                    }
                    else
                    {
                        e.UseDefaultCursors = true;
                    }
                }
                else
                {
                    e.UseDefaultCursors = true;
                }
            }

            // Stored so the next SetCursor call knows whether to override the cursor.
            useDefaultCursors = e.UseDefaultCursors;
        }

        /// <summary>
        /// Each plugin has its own PluginContext, and its database is where attachments are
        /// recorded.
        /// </summary>
        protected static TreeDataBase GetDatabase(Plugin plugin)
        {
            PluginContext context = PluginContext.Get(plugin);
            return context.DataBase;
        }

        /// <summary>
        /// Identifies a drop target by its kind and the scene node handle under the cursor. Two
        /// values are equal only when both fields match.
        /// </summary>
        protected readonly struct DropTargetInfo
        {
            public readonly Target Target;
            public readonly ulong TargetNodeHandle;

            public DropTargetInfo(Target dropTarget, ulong targetNodeHandle) : this()
            {
                Target = dropTarget;
                TargetNodeHandle = targetNodeHandle;
            }

            public override bool Equals(object obj)
            {
                if (obj is DropTargetInfo other && Target.Equals(other.Target))
                {
                    return TargetNodeHandle.Equals(other.TargetNodeHandle);
                }

                return false;
            }

            public override int GetHashCode()
            {
                // Combines the two field hashes as handleHash * 31 + targetHash; unchecked lets
                // the multiplication wrap instead of throwing on overflow.
                unchecked
                {
                    int hashCode = TargetNodeHandle.GetHashCode();
                    hashCode = hashCode * 31 + Target.GetHashCode();
                    return hashCode;
                }
            }

            public static bool operator ==(DropTargetInfo left, DropTargetInfo right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(DropTargetInfo left, DropTargetInfo right)
            {
                return !(left == right);
            }
        }

        /// <summary>
        /// Sorts importable bitmaps ahead of other files. Files sharing an extension compare equal,
        /// and a null x sorts last. Example: Compare("b.jpg", "a.max") gives -1 if 3ds Max can
        /// import b.jpg, so b.jpg moves forward.
        /// </summary>
        private class CanImportBitmapComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                if (x == null)
                {
                    return 1;
                }

                string xExt = AssetPath.GetExtension(x);
                if (xExt.Equals(AssetPath.GetExtension(y), StringComparison.OrdinalIgnoreCase))
                {
                    return 0;
                }

                // The false argument is passed to the import check for each file whose extension
                // differs from the other file's.
                if (MaxScript.OnCanImportBitmap(x, false))
                {
                    return -1;
                }

                return 1;
            }
        }
    }
}
