/*
 * Handles drops onto an asset tree that accepts items but never starts a drag itself.
 * IsValidDropTarget screens either internal DragData nodes or a shell file drop; GetDragDropEffect
 * turns that verdict and the Ctrl key into an effect, and HandleDrop runs that check again before
 * changing anything. Internal nodes are copied or moved in the tree and mirrored in the
 * TreeDataBase, and a copy the database rejects is removed again. Dropped folders become new
 * nodes, and in the Materials tree dropped .mat files are first reduced to their folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Finder;

using Microsoft.WindowsAPICodePack.Shell;

namespace Prinotix.Forms.ShellControls;

public class TreeDragDropHandler : DragDropHandler
{
    public TreeDragDropHandler(TreeviewAsset tree)
        : base(tree, null)
    {
    }
    
    /// <summary>
    /// The tree is only a drop target; dragging out of it is switched off.
    /// </summary>
    public override bool AllowDrag => false;

    public override bool IsValidDropTarget(IDataObject dragData)
    {
        if (dragData.GetDataPresent(typeof(DragData)))
        {
            DragData data = (DragData)dragData.GetData(typeof(DragData));

            if (data.IsCopyListItems)
                return false;                

            if (!data.Nodes.Any())
                return false;

            if (data.Nodes.Any(IsDemoManaged))
                return false;

            // Nodes already at this tree's top level, and Favorites nodes, are refused.
            if (data.Nodes.Any(node => Tree.Nodes.Contains(node) || node is Favorites))
                return false;

            var firstNodeType = data.Nodes.First().GetType();

            // IsInstanceOfType also accepts subclasses of the first node's type, but any node
            // outside that type refuses the whole drop.
            if (data.Nodes.Any(node => !firstNodeType.IsInstanceOfType(node)))
                return false;

            // Find with false searches only top-level nodes by key, so one name clash refuses the
            // entire drop.
            foreach (var node in data.Nodes)
            {
                TreeNode[] result = Tree.Nodes.Find(node.Name, false);

                if (result.Length != 0)
                    return false;
            }

            return true;
        }
        else
        {
            if (dragData.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])dragData.GetData(DataFormats.FileDrop);

                if ((files == null) || (files.Length == 0))
                    return false;

                // True when any entry has an extension and exists as a file; for example
                // ["C:\a\b.mat", "C:\x"] gives true, while a drop of extensionless folders alone
                // gives false.
                bool includeFiles = files.FirstOrDefault(file => !string.IsNullOrWhiteSpace(file.GetExtension()) && FileEx.Exists(file)) != null;

                if (includeFiles)
                {
                    // A drop that contains files is accepted only in the Materials tree, where the
                    // .mat files are replaced by their distinct folders; two .mat files in one
                    // folder yield a single path.
                    if (Tree.Type == AssetCategory.Materials)
                    {
                        var folders = files
                            .Where(file => file.EndsIgnoreCase(".mat") && FileEx.Exists(file))
                            .Select(Path.GetDirectoryName)
                            .ToList();

                        // Files with no existing .mat among them leave nothing to add.
                        if (folders.Count == 0)
                            return false;

                        files = folders.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
                    }
                    else
                    {
                        return false;
                    }
                }

                // Each remaining path is compared with the top-level node keys, so an already
                // listed folder blocks the drop.
                foreach (var file in files)
                {
                    TreeNode[] result = Tree.Nodes.Find(file, false);

                    if (result.Length != 0)
                        return false;
                }

                return true;
            }

            return false;
        }
    }

    public override DragDropEffects GetDragDropEffect(IDataObject dragData)
    {
        // Scroll marks a refused drop; HandleDrop turns it into None.
        if (!IsValidDropTarget(dragData))
            return DragDropEffects.Scroll;

        // File drops are only ever linked, never moved or copied.
        if (!dragData.GetDataPresent(typeof(DragData)))
            return DragDropEffects.Link; // can't move files

        // Only Ctrl on its own chooses Copy; Ctrl+Shift falls through to Move.
        if (Control.ModifierKeys == Keys.Control)
            return DragDropEffects.Copy;

        return DragDropEffects.Move;
    }

    public override DragDropEffects HandleDrop(IDataObject dragData)
    {
        var effect = GetDragDropEffect(dragData);

        if (effect == DragDropEffects.Scroll)
            return DragDropEffects.None;

        OnHandleDrop(this);

        // The data object's preferred effect may overwrite the computed one through ref.
        dragData.GetPreferredEffect(ref effect);

        TreeDataBase database = GetDatabase();

        if (dragData.GetDataPresent(typeof(DragData)))
        {
            // A read-only database refuses internal drops; the file-drop branch does not check
            // this flag.
            if (database.ReadOnly)
                return DragDropEffects.None;

            var data = (DragData)dragData.GetData(typeof(DragData));
            var nodes = data.Nodes;

            if (nodes.Any(node => node == null))
                return DragDropEffects.None;

            // Taken before the loop, because the nodes are rearranged inside it.
            bool isDraggedSelection = IsDraggedSelection(effect, nodes);
            var movedNodes = new List<ShellTreeNode>();

            Tree.InvokeIfNeeded(() => Tree.BeginUpdate());

            foreach (var node in nodes)
            {
                var item = (FolderBase)node;

                // Moving out of an ISystemFolder parent turns into a copy, and because effect
                // lives outside the loop, every later node and the returned effect stay Copy too.
                if ((effect == DragDropEffects.Move) && (item.Parent is ISystemFolder))
                    effect = DragDropEffects.Copy;

                switch (effect)
                {
                    case DragDropEffects.Copy:
                        item = GetNode(item);

                        bool added = false;
                        // added reports whether CopyNode created a node; if not, nothing is
                        // written to the database.
                        var copiedItem = Tree.Nodes.CopyNode(item, ref added);

                        if (added)
                        {
                            if (copiedItem is FolderBase folder)
                            {
                                // The copy takes the source DbIndex before database.CopyNode; if
                                // that call returns false, the copy is taken out of the tree
                                // again.
                                folder.DbIndex = item.DbIndex;

                                if (database.CopyNode(folder))
                                {
                                    folder.RaiseNodeCopied(item);
                                }
                                else
                                {
                                    folder.Remove();
                                }
                            }
                        }
                        break;

                    case DragDropEffects.Move:
                        item = GetNode(item);

                        var movedItem = (FolderBase)Tree.Nodes.MoveNode(item, item.Name);

                        // A DbIndex below 1 means the node is inserted into the database;
                        // otherwise it is moved there with a null parent index.
                        if (movedItem.DbIndex < 1)
                            database.AddNode(movedItem, true);
                        else
                        {
                            string parentIndex = null;

                            database.MoveNode(movedItem, parentIndex);
                        }

                        movedNodes.Add(movedItem);
                        break;
                }

                // A dropped item with no children has UpdateNodes(true, false) called on it.
                if (item.Nodes.Count == 0)
                    item.UpdateNodes(true, false);
            }

            Tree?.InvokeIfNeeded(() => Tree?.EndUpdate());

            // Only moved nodes are passed on here; copies are not.
            RestoreSelection(isDraggedSelection, movedNodes);
        }
        else if (dragData.GetDataPresent(DataFormats.FileDrop))
        {
            var nodes = (string[])dragData.GetData(DataFormats.FileDrop);

            // AddMaterialFolder gets the path list by ref; when it returns true the drop is
            // finished with the current effect.
            if ((Tree.Type == AssetCategory.Materials) && AddMaterialFolder(ref nodes))
            {
                return effect;
            }

            Tree.BeginUpdate();

            var addedFolders = new List<FolderBase>();

            foreach (var node in nodes)
            {
                // Only paths that exist as directories become nodes; plain files are skipped.
                if (AssetDirectory.Exists(node))
                {
                    var shellNode = ShellObject.FromParsingName(node);
                    var folder = MakeNode(shellNode, Tree.Type);

                    if (folder != null)
                    {
                        Tree.Nodes.AddNode(folder);
                        addedFolders.Add(folder);

                        // The node is put in the tree first and removed again when AddNode returns
                        // no value.
                        if (!database.AddNode(folder, false).HasValue)
                            Tree.Nodes.Remove(folder);
                    }
                }
            }

            if (Tree.Type == AssetCategory.Materials)
                AddDuplicateMatNodes(addedFolders, database);

            // Unlike the internal-node branch, these updates are not wrapped in InvokeIfNeeded.
            Tree.EndUpdate();
        }

        return effect;
    }

    public override void DeleteItems(List<ListItemBase> items, ref bool isCancel, bool silent = false)
    {
    }
}
