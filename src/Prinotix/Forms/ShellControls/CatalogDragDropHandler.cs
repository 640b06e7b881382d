using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.IO;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Microsoft.WindowsAPICodePack.Shell;

namespace Prinotix.Forms.ShellControls
{
    /// <summary>
    /// Drop target for a catalog: a catalog lists folders, so folders dragged from the tree or from the disk
    /// become its folders, stored under it in the tree's database. Files, list items and categories are refused.
    /// </summary>
    public class CatalogDragDropHandler : DragDropHandler
    {
        public CatalogDragDropHandler(TreeviewAsset tree, FolderBase treeNode) : base(tree, treeNode)
        {
        }

        public override bool IsValidDropTarget(IDataObject dragData)
        {
            if (TreeNode == null || IsDemoManaged(TreeNode))
                return false;

            if (dragData.GetDataPresent(typeof(DragData)))
            {
                var data = (DragData)dragData.GetData(typeof(DragData));
                return !data.IsCopyListItems && data.Nodes.Any()
                    && data.Nodes.All(node => node is ISystemFolder && node.NodeShell != null && TreeNode.Nodes.Find(node.Name, false).Length == 0)
                    && IsAllowDragToTargetNode(data.Nodes, TreeNode);
            }

            var files = dragData.GetDataPresent(DataFormats.FileDrop) ? (string[])dragData.GetData(DataFormats.FileDrop) : null;
            return files != null && files.Length > 0
                && files.All(file => AssetDirectory.Exists(file) && TreeNode.Nodes.Find(file, false).Length == 0);
        }

        public override DragDropEffects GetDragDropEffect(IDataObject dragData)
        {
            // Scroll marks an invalid target; HandleDrop maps it to None.
            if (!IsValidDropTarget(dragData))
                return DragDropEffects.Scroll;
            return dragData.GetDataPresent(typeof(DragData)) && Control.ModifierKeys != Keys.Control ? DragDropEffects.Move : DragDropEffects.Copy;
        }

        public override DragDropEffects HandleDrop(IDataObject dragData)
        {
            var effect = GetDragDropEffect(dragData);
            if (effect == DragDropEffects.Scroll)
                return DragDropEffects.None;
            // The source's preferred effect (Include to Catalog's copy) overrides the computed one.
            DragDropData.GetPreferredEffect(dragData, ref effect);

            OnHandleDrop(this);
            TreeDataBase database = GetDatabase();
            if (database.ReadOnly)
                return DragDropEffects.None;

            var paths = dragData.GetDataPresent(typeof(DragData))
                ? ((DragData)dragData.GetData(typeof(DragData))).Nodes.Select(node => node.NodeShell.ParsingName).ToList()
                : ((string[])dragData.GetData(DataFormats.FileDrop)).ToList();
            var moved = effect == DragDropEffects.Move ? ((DragData)dragData.GetData(typeof(DragData))).Nodes.OfType<FolderBase>().ToList() : new List<FolderBase>();

            Tree.BeginUpdate();
            foreach (var path in paths)
            {
                var folder = MakeNode(ShellObject.FromParsingName(path), Tree.Type);
                if (folder == null)
                    continue;
                // The folder joins the catalog before the database insert and is taken back out if the insert
                // gives no index.
                TreeNode.Nodes.AddNode(folder);
                if (!database.AddNode(folder, false).HasValue)
                    folder.Remove();
            }
            // A moved folder leaves its old place in the tree and in the database; one under a system folder has no row
            // of its own and is copied, never moved (as TreeDragDropHandler does).
            foreach (var node in moved.Where(node => node.TreeView != null && !(node.Parent is ISystemFolder)))
            {
                database.RemoveNode(node);
                node.Remove();
            }
            Tree.EndUpdate();
            return effect;
        }

        /// <summary>A catalog holds folders, not files: deleting through it does nothing.</summary>
        public override void DeleteItems(List<ListItemBase> items, ref bool isCancel, bool silent = false)
        {
        }
    }
}
