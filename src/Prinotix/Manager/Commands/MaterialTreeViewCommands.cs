/*
 * Context-menu commands for the material tree view, each checking its own `UpdateState` and
 * returning early from `Execute` when `Enabled` is false. Copy and cut do not use the system
 * clipboard for the material. They put a `DragData` and a "Preferred DropEffect" stream into
 * `PluginContext.DataObject`. The paste commands read that data back, choose a copy, move or
 * instance operation from it, and hand the pasted pair to `MaxScript.OnPasteMaterials`. After
 * pasting, they invalidate material previews and library hashes in the plugin database. The
 * remaining commands remove a sub-slot, reveal a bitmap in Explorer, show a map in the viewport,
 * and expand or collapse the tree, mostly by building MAXScript around anim handles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.ColorProvider;
using static Prinotix.Manager.Extensions;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Resources = Prinotix.Manager.Localization.Properties.Resources;

namespace Prinotix.Manager.Commands
{
    using static Prinotix.Manager.Assets.Properties;
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Copies the selected material by storing it in `PluginContext.DataObject`, marked with a copy
    /// drop effect; `CutMaterial` reuses the same path with a move effect.
    /// </summary>
    internal class CopyMaterial : MaterialTreeViewCommand
    {
        public CopyMaterial(Plugin plugin, MaterialTreeView treeView)
            : base(plugin, treeView) { Caption = Resources.Common_Copy; }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }

            Execute(true);
        }

        /// <summary>
        /// Always produces a non-null `DataObject`, which stays empty when the list view has no
        /// current folder. The `DragData` wraps the list item matching the selected tree node, and
        /// the method throws when no such item exists. The first selected list item's `CustAttrib`
        /// is also stored under `SourceMaterialDataFormat`, which
        /// `PasteMaterial.AfterPasteIntoSlot` reads back to find previews to invalidate.
        /// </summary>
        protected void GetDataObjects(out DataObject dataObject)
        {
            dataObject = new DataObject();
            if (TreeView.ListView?.CurrentNode is not null)
            {
                MaterialNode node = TreeView.SelectedNode as MaterialNode;
                MaterialListItem item = TreeView.GetMaterialItem(node);
                if (item is null)
                {
                    throw new NullReferenceException();
                }

                List<ListViewItem> items = new List<ListViewItem> { item };
                FolderBase currentFolder = (FolderBase)TreeView.ListView.CurrentNode;

                DragData data = new DragData(currentFolder, items, true);
                dataObject.SetData(data);

                if (TreeView.ListView.GetSelectedItem(0) is MaterialListItem materialListItem)
                {
                    if (materialListItem.MaterialInfo != null)
                    {
                        dataObject.SetData(SourceMaterialDataFormat, materialListItem.MaterialInfo.CustAttrib);
                    }
                }
            }
        }

        /// <summary>
        /// `copyEffect` only selects the drop-effect stream (true for copy, false for move). The
        /// system clipboard is cleared just when it holds a file drop list, and the material data
        /// itself goes to `PluginContext.DataObject`.
        /// </summary>
        protected void Execute(bool copyEffect)
        {
            GetDataObjects(out DataObject dataObject);
            MemoryStream dropEffect = DragDropData.GetDropEffectStream(copyEffect);

            if (dataObject is not null)
            {
                if (Clipboard.ContainsFileDropList())
                {
                    Clipboard.Clear();
                }

                // "Preferred DropEffect" is the shell clipboard format that
                // `PasteMaterial.GetDragOperation` reads through `DragDropData.GetPreferredEffect`
                // to decide between a move and a copy.
                dataObject.SetData("Preferred DropEffect", dropEffect);
                PluginContext.DataObject = dataObject;
                PluginContext.DataObject.SetData("Preferred DropEffect", dropEffect);
            }
        }
    }

    /// <summary>
    /// Same as copy but passes `false`, so a later paste sees a Move effect and performs a library
    /// move.
    /// </summary>
    internal class CutMaterial : CopyMaterial
    {
        public CutMaterial(Plugin plugin, MaterialTreeView treeView)
            : base(plugin, treeView) { Caption = Resources.MaterialTreeView_Cut; }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }

            Execute(false);
        }

        /// <summary>
        /// Outside the materials category the command is hidden as well as disabled. Nodes whose
        /// localized name equals `VRAY_VRMAT_MTL` can never be cut.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {
            if (TreeView?.ListView?.TreeView?.Type != AssetCategory.Materials)
            {
                Enabled = false;
                Visible = false;
                return;
            }

            // else
            Visible = true;

            var selectedNode = TreeView.SelectedNode as MaterialNode;

            if (selectedNode is null || selectedNode.MaterialInfo.Localizedname == VRAY_VRMAT_MTL)
            {
                Enabled = false;
                return;
            }

            // Any nested node (Level 1 or deeper) can be cut. The root material (Level 0) is
            // allowed only when the outer tree's selected folder is not a `SceneMaterialFolder`,
            // so a root scene material stays disabled.
            Enabled = selectedNode.Level > 0 ||
                (TreeView.ListView is not null &&
                    TreeView.ListView.TreeView is not null &&
                    TreeView.ListView.TreeView.SelectedNode is not SceneMaterialFolder);
        }
    }

    /// <summary>
    /// Opens Explorer with the selected node's bitmap file highlighted. `GetArguments` sets
    /// `Enabled` as a side effect, so `UpdateState` only calls it and `Execute` then computes the
    /// arguments again.
    /// </summary>
    internal class BrowseTextureInWindowsExplorer : MaterialTreeViewCommand
    {
        public BrowseTextureInWindowsExplorer(Plugin plugin, MaterialTreeView treeView)
            : base(plugin, treeView) { Caption = Resources.MaterialTreeView_RevealInExplorer; }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }

            var arguments = GetArguments();
            if (string.IsNullOrWhiteSpace(arguments))
            {
                return;
            }

            try
            {
                // Explorer is launched from the parent of `Environment.SystemDirectory`, normally
                // the Windows folder. Any failure to start it is swallowed, so nothing visible
                // happens.
                string explorer32Path = AssetPath.Combine(AssetPath.GetDirectoryName(Environment.SystemDirectory), "explorer.exe");
                var processInfo = new System.Diagnostics.ProcessStartInfo { FileName = explorer32Path, Arguments = arguments };
                System.Diagnostics.Process.Start(processInfo);
            }
            catch
            { }
        }

        public override void UpdateState(bool fastLook = false) { GetArguments(); }

        /// <summary>
        /// Returns null, and leaves the command disabled, unless an existing file is found. When
        /// `BitmapPath` does not exist but `FileEx.IsPathReady` accepts it, only its file name is
        /// sent to MAXScript's `mapPaths.getFullFilePath`, so a bare "wood.jpg" can resolve through
        /// the 3ds Max map paths. A resolved file then becomes `/e, /select, "&lt;path&gt;"`, which
        /// makes Explorer open the folder with the file selected.
        /// </summary>
        private string GetArguments()
        {
            string arguments = null;
            if (null != TreeView?.SelectedNode)
            {
                string filepath = (TreeView.SelectedNode as MaterialNode).MaterialInfo.BitmapPath;

                // If the path is relative, resolve the full path through MAXScript.
                if (!FileEx.Exists(filepath) && FileEx.IsPathReady(filepath))
                {
                    filepath = MaxScript.OnExecuteMaxScript<string>($"mapPaths.getFullFilePath \"{AssetPath.GetFileName(filepath)}\";");
                }

                if (FileEx.Exists(filepath))
                {
                    // Do it through the Explorer command line here.
                    arguments = $"/e, /select, \"{filepath}\"";
                }
            }

            Enabled = arguments != null;
            return arguments;
        }
    }

    /// <summary>
    /// Detaches the selected sub-material or map from its parent slot through MAXScript, then saves
    /// the library and refreshes the view.
    /// </summary>
    internal class RemoveMaterial : MaterialTreeViewCommand
    {
        public RemoveMaterial(Plugin plugin, MaterialTreeView treeView)
            : base(plugin, treeView) { Caption = Resources.Common_Remove; }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }

            var item = TreeView.SelectedNode as MaterialNode;
            if (item is null)
            {
                return;
            }

            // Both objects are looked up by anim handle, and nothing happens if either is gone.
            // Texture maps are cleared with `setSubTexmap` and materials with `setSubMtl`. For
            // example, `SlotIndex` 2 sets slot 2 of the parent to undefined.
            string script =
                $"(local matMap = GetAnimByHandle {item.MaterialInfo.AnimHandle};" +
                $"local parentMatMap = GetAnimByHandle {item.MaterialInfo.ParentAnimHandle};" +
                "if (matMap!=undefined and parentMatMap!=undefined ) do (" +
                "if (superClassOf matMap == textureMap ) then " +
                $" setSubTexmap parentMatMap {item.MaterialInfo.SlotIndex} undefined;" +
                $"else setSubMtl parentMatMap {item.MaterialInfo.SlotIndex} undefined" + "))";

            MaxScript.OnExecuteMaxScript(script, TreeView.ListView.Plugin);
            SaveMaterialLibrary();
            Refresh();
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (TreeView?.ListView?.TreeView?.Type != AssetCategory.Materials)
            {
                Enabled = false;
                Visible = false;
                return;
            }

            // else
            Visible = true;

            var selectedNode = TreeView.SelectedNode as MaterialNode;
            if (selectedNode is null || selectedNode.MaterialInfo.Localizedname == VRAY_VRMAT_MTL)
            {
                Enabled = false;
                return;
            }

            // Only nested nodes with a positive parent anim handle qualify, because the script
            // needs a parent object whose slot it can clear; the root material is never removable
            // here.
            Enabled = selectedNode.Level > 0 && selectedNode.MaterialInfo.ParentAnimHandle > 0;
        }
    }

    /// <summary>
    /// Pastes the material held in `PluginContext.DataObject` into the slot of the selected tree
    /// node, as a copy or move. `PasteMaterialInstance` changes this to an instance.
    /// </summary>
    internal class PasteMaterial : MaterialTreeViewCommand
    {
        public PasteMaterial(Plugin plugin, MaterialTreeView treeView)
            : base(plugin, treeView) { Caption = Resources.MaterialTreeView_PasteCopy; }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }

            IDataObject dragInfo = PluginContext.DataObject;
            DragData dragData = (DragData)dragInfo.GetData(typeof(DragData));

            // `RemoveAll` changes the list inside the stored `DragData`, so non-material items are
            // dropped from the shared data object itself, not just for this paste.
            dragData.ListItems.RemoveAll(item => item is not MaterialListItem);
            if (dragData.ListItems.Count < 1)
            {
                return;
            }

            // Index 0 holds the source and index 1 the target. Only the first material item is
            // pasted, and nothing happens when the selected node has no matching list item.
            List<MatDictionary> sourcedict = new List<MatDictionary>(2);
            MaterialListItem source = (MaterialListItem)dragData.ListItems[0];
            sourcedict.Add(new MatDictionary(source, source.Name));

            var node = TreeView.SelectedNode as MaterialNode;
            MaterialListItem target = TreeView.GetMaterialItem(node);
            if (target is not null)
            {
                sourcedict.Add(new MatDictionary(target, target.Name));

                Operation dragOperation = GetDragOperation(dragInfo);

                MaxScript.OnPasteMaterials(TreeView, ref sourcedict, dragData.Node, TreeView.ListView.CurrentNode, dragOperation);

                AfterPasteIntoSlot(dragInfo, dragData, dragOperation);
            }

            sourcedict.Clear();
        }

        /// <summary>
        /// Decides whether the preview cache and library hashes need updating after a paste into a
        /// library. It starts from whether the selected list item's preview was invalidated. For
        /// moves out of a `MaterialLibrary`, a missing source `CustAttrib` (0) within the same
        /// library resets `changed` to false. A set `CustAttrib` within the same library also
        /// requires the list item carrying that `CustAttrib` to be invalidated. From another
        /// library, preview `CustAttrib` is deleted from the database and that library's hash is
        /// updated. Example: moving `CustAttrib` 17 from "Wood" to "Metal" deletes preview 17,
        /// rehashes "Wood", and rehashes "Metal" only if `changed` is still true.
        /// </summary>
        private void AfterPasteIntoSlot(IDataObject dragData, DragData dragDropData, Operation dragOperation)
        {
            if (TreeView.ListView?.CurrentNode is not MaterialLibrary currentMatLib)
            {
                return;
            }

            TreeDataBase dataBase = base.PluginContext.DataBase;

            MaterialListItem currentTreeViewItem = TreeView.ListView.GetSelectedItem(0) as MaterialListItem;
            bool changed = InvalidateChangedMaterialPreview(currentTreeViewItem);

            // if the current drop effect is move, remove the material preview if applicable
            if (dragOperation is Operation.LibraryMove or Operation.LibraryMoveInstance)
            {
                // we can only delete material preview if the source material library is the same as the current
                if (dragDropData.Node is MaterialLibrary sourceMatLib)
                {
                    // `as int?` yields null when the format is absent or not an int, so both cases
                    // fall back to 0, meaning no source custom attribute.
                    int sourceCustAttrib = (dragData?.GetData(SourceMaterialDataFormat) as int? ?? 0);

                    // Library names are compared case-insensitively, so "wood" and "Wood" count as
                    // the same library.
                    bool sourceLibIsTarget = string.Equals(sourceMatLib.Name, currentMatLib.Name, StringComparison.OrdinalIgnoreCase);

                    if (sourceCustAttrib == 0)
                    {
                        if (sourceLibIsTarget)
                        {
                            changed = false;
                        }
                    }

                    if (sourceCustAttrib != 0)
                    {
                        if (sourceLibIsTarget)
                        {
                            if (currentTreeViewItem == null
                                || currentTreeViewItem.MaterialInfo?.CustAttrib != sourceCustAttrib)
                            {
                                var currentViewWithSameCAMAT = TreeView.ListView.GetAllItems(false)
                                    .OfType<MaterialListItem>()
                                    .FirstOrDefault(item =>
                                    {
                                        Material materialInfo = item.MaterialInfo;
                                        if (materialInfo is null)
                                        {
                                            return false;
                                        }

                                        return materialInfo.CustAttrib == sourceCustAttrib;
                                    });

                                // With `&=`, `changed` stays true only if both the selected item
                                // and the matching item were invalidated.
                                changed &= InvalidateChangedMaterialPreview(currentViewWithSameCAMAT);
                            }
                        }
                        else
                        {
                            if (dataBase?.DeleteMaterialPreview(sourceCustAttrib) is true)
                            {
                                TreeView.ListView?.CacheThread?.ForgetMaterialPreviews();
                                dataBase.UpdateMatLibHash(sourceMatLib);
                            }
                        }
                    }
                }
            }

            if (changed)
            {
                dataBase?.UpdateMatLibHash(currentMatLib);
            }
        }

        /// <summary>
        /// Paste requires the materials category and a selected node that is not `VRAY_VRMAT_MTL`.
        /// The data object must hold a `DragData` with items, and its first item must be a material
        /// list item. That item must not be the target itself, must share the target's superclass,
        /// and must not be an OutputMap, Color or XRef. Unlike `Execute`, this checks only item 0
        /// and does not filter out non-material items.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {
            if (TreeView?.ListView?.TreeView?.Type != AssetCategory.Materials)
            {
                Enabled = false;
                Visible = false;
                return;
            }

            // else
            Visible = true;

            var selectedNode = TreeView.SelectedNode as MaterialNode;
            if (selectedNode is null || selectedNode.MaterialInfo.Localizedname == VRAY_VRMAT_MTL)
            {
                Enabled = false;
                return;
            }

            IDataObject dataObject = PluginContext.DataObject;
            if (dataObject is null || !dataObject.GetDataPresent(typeof(DragData)))
            {
                Enabled = false;
                return;
            }

            DragData dragData = (DragData)dataObject.GetData(typeof(DragData));
            if (dragData.ListItems is null || dragData.ListItems.Count == 0)
            {
                Enabled = false;
                return;
            }

            var tempItem = dragData.ListItems[0] as MaterialListItem;
            if (tempItem is null
                || tempItem.MaterialInfo.AnimHandle == selectedNode.MaterialInfo.AnimHandle
                || tempItem.MaterialInfo.SuperClass != selectedNode.MaterialInfo.SuperClass
                || tempItem.MaterialInfo.SuperClass.HasAnyEnum(MaterialSuperClass.OutputMap, MaterialSuperClass.Color, MaterialSuperClass.XRef))
            {
                Enabled = false;
                return;
            }

            // use parent materialInfo, so node find reference is not necessary
            for (var findParent = selectedNode.Parent as MaterialNode;
                findParent is not null;
                findParent = findParent.Parent as MaterialNode)
            {
                // Pasting a node into one of its own descendants would nest it inside itself, so
                // any ancestor with the source's anim handle disables the command.
                if (findParent.MaterialInfo.AnimHandle == tempItem.MaterialInfo.AnimHandle)
                {
                    Enabled = false;
                    return;
                }
            }

            Enabled = true;
        }

        /// <summary>
        /// Sources from a VrMat library always paste as a copy, even after a cut. Otherwise the
        /// preferred effect defaults to Copy, and only an explicit Move becomes `LibraryMove`.
        /// </summary>
        protected virtual Operation GetDragOperation(IDataObject dragData)
        {
            DragData data = (DragData)dragData.GetData(typeof(DragData));
            if (data.Node is MaterialLibrary lib && lib.Type == MatLIbType.VrMat)
            {
                return Operation.LibraryCopy;
            }

            // else

            DragDropEffects effect = DragDropEffects.Copy;
            DragDropData.GetPreferredEffect(dragData, ref effect);

            Operation dragOperation;
            if (effect == DragDropEffects.Move)
            {
                dragOperation = Operation.LibraryMove;
            }
            else
            {
                dragOperation = Operation.LibraryCopy;
            }

            return dragOperation;
        }
    }

    /// <summary>
    /// Pastes as an instance instead of a copy, with stricter enabling rules on top of the base
    /// checks.
    /// </summary>
    internal class PasteMaterialInstance : PasteMaterial
    {
        public PasteMaterialInstance(Plugin plugin, MaterialTreeView treeView)
            : base(plugin, treeView) { Caption = Resources.MaterialTreeView_PasteInstance; }

        public override void UpdateState(bool fastLook = false)
        {
            base.UpdateState(fastLook);
            if (!Enabled)
            {
                return;
            }

            DragData data = (DragData)PluginContext.DataObject.GetData(typeof(DragData));

            if (data.Node is null)
            {
                Enabled = false;
                return;
            }

            // The outer tree's selected folder must have exactly the same runtime type as the
            // source folder; a derived type does not match.
            if (TreeView.ListView?.TreeView is null
                || TreeView.ListView?.TreeView.SelectedNode?.GetType() != data.Node.GetType())
            {
                Enabled = false;
                return;
            }

            var rootMaterialNode = TreeView.Nodes[0] as MaterialNode;
            var item = TreeView.ListView.GetSelectedItem(0) as MaterialListItem;

            // When a list item is selected, it must be the material shown at the root of this
            // tree. Otherwise the instance would target a tree that does not belong to the
            // selected item.
            if (item is not null && rootMaterialNode is not null
                && item.MaterialInfo.AnimHandle != rootMaterialNode.MaterialInfo.AnimHandle)
            {
                Enabled = false;
                return;
            }

            Enabled = true;
        }

        /// <summary>
        /// Same decision as the base class, except that the non-VrMat results are the instance
        /// variants of move and copy.
        /// </summary>
        protected override Operation GetDragOperation(IDataObject dragData)
        {
            DragData data = (DragData)dragData.GetData(typeof(DragData));
            if (data.Node is MaterialLibrary lib && lib.Type == MatLIbType.VrMat)
            {
                return Operation.LibraryCopy;
            }

            // else

            DragDropEffects effect = DragDropEffects.Copy;
            DragDropData.GetPreferredEffect(dragData, ref effect);

            Operation dragOperation;
            if (effect == DragDropEffects.Move)
            {
                dragOperation = Operation.LibraryMoveInstance;
            }
            else
            {
                dragOperation = Operation.LibraryCopyInstance;
            }

            return dragOperation;
        }
    }

    /// <summary>
    /// Shows the selected material or map in the viewport. It is visible only when the current list
    /// folder's parent is a `SceneMaterialFolder`.
    /// </summary>
    internal class ShowMatMapInViewport : MaterialTreeViewCommand
    {
        public ShowMatMapInViewport(Plugin plugin, MaterialTreeView treeView)
            : base(plugin, treeView) { }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }

            MaterialNode node = (MaterialNode)TreeView.SelectedNode;
            // A texture map acts only when its bitmap file exists and it has a Material ancestor;
            // in every other texture-map case nothing happens. Other superclasses go through the
            // `ViewTexmaps` command with the node's own anim handle.
            if (node.MaterialInfo.SuperClass == MaterialSuperClass.TextureMap)
            {
                if (FileEx.Exists(node.MaterialInfo.BitmapPath))
                {
                    MaterialNode parentNode = node.Parent as MaterialNode;
                    if (parentNode is not null)
                    {
                        MaterialNode root = null;
                        // The walk starts at the direct parent. The nearest Material ancestor
                        // becomes the target.
                        while (parentNode is not null)
                        {
                            if (parentNode.MaterialInfo.SuperClass == MaterialSuperClass.Material)
                            {
                                root = parentNode;
                                break;
                            }

                            parentNode = parentNode.Parent as MaterialNode;
                        }

                        if (root is not null)
                        {
                            string script =
                                $"(mat = getAnimByHandle {root.MaterialInfo.AnimHandle};" +
                                $"map = getAnimByHandle {node.MaterialInfo.AnimHandle};" +
                                "if mat != undefined and map != undefined do showTextureMap mat map true" +
                                ");";

                            MaxScript.OnExecuteMaxScript(script, Plugin.MAX, true);
                            return;
                        }
                    }
                }
            }
            else
            {
                MaxScript.OnMaxScriptCommand(TreeView.ListView, MaxScriptCommands.ViewTexmaps, new[] { node.MaterialInfo.AnimHandle });
            }
        }

        public override void UpdateState(bool fastLook = false)
        {
            Visible = TreeView.ListView.TreeView is not null &&
                TreeView.ListView.TreeView.Type == AssetCategory.Materials &&
                TreeView.ListView.CurrentNode?.Parent is SceneMaterialFolder;

            if (!Visible)
            {
                Enabled = false;
                return;
            }

            Enabled = TreeView.SelectedNode is MaterialNode;
        }
    }

    /// <summary>
    /// Expands the selected subtree, or the whole tree when nothing is selected. It is enabled
    /// whenever any expandable node anywhere is collapsed.
    /// </summary>
    internal class ExpandMaterials : MaterialTreeViewCommand
    {
        public ExpandMaterials(Plugin plugin, MaterialTreeView treeView)
            : base(plugin, treeView) { Caption = Resources.MaterialTreeView_Expand; }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }

            // The node on top before expanding is captured and passed to
            // `EnsureVisibleFixScrolling` afterwards, so the view stays anchored to it.
            TreeNode top = TreeView.TopNode;
            if (TreeView.SelectedNode is not null)
            {
                TreeView.SelectedNode.ExpandAll();
            }
            else
            {
                TreeView.ExpandAll();
            }

            TreeNodeExtension.EnsureVisibleFixScrolling(top);
        }

        /// <summary>
        /// Depth-first search that returns true at the first node with children that is not
        /// expanded. Children of a collapsed node are never visited, and an empty collection
        /// returns false. Example: an expanded root with a collapsed child that has 2 children
        /// returns true.
        /// </summary>
        protected bool HasCollapsed(TreeNodeCollection nodes)
        {
            if (nodes.Count < 1)
            {
                return false;
            }

            foreach (TreeNode node in nodes)
            {
                if (node.Nodes.Count > 0 && !node.IsExpanded)
                {
                    return true;
                }

                if (HasCollapsed(node.Nodes))
                {
                    return true;
                }
            }

            return false;
        }

        public override void UpdateState(bool fastLook = false) { Enabled = HasCollapsed(TreeView.Nodes); }
    }

    /// <summary>
    /// Collapses the selected subtree, or every top-level node when nothing is selected.
    /// </summary>
    internal class CollapseMaterials : ExpandMaterials
    {
        public CollapseMaterials(Plugin plugin, MaterialTreeView treeView)
            : base(plugin, treeView) { Caption = Resources.MaterialTreeView_Collapse; }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }

            if (TreeView.SelectedNode is not null)
            {
                // With `ignoreChildren` false, WinForms collapses the node together with all its
                // descendants.
                TreeView.SelectedNode.Collapse(false);
                return;
            }

            foreach (TreeNode node in TreeView.Nodes)
            {
                node.Collapse(false);
            }
        }

        /// <summary>
        /// Enabled only when some top-level node has children and no expandable node in the whole
        /// tree is collapsed. So a single collapsed branch disables the command, even if the
        /// selected subtree is fully expanded.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {
            foreach (TreeNode node in TreeView.Nodes)
            {
                if (node.Nodes.Count > 0)
                {
                    Enabled = !HasCollapsed(TreeView.Nodes);
                    return;
                }
            }

            Enabled = false;
        }
    }
}
