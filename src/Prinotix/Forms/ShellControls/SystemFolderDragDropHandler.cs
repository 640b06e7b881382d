/*
 * Checks whether dragged tree nodes or list items may be dropped onto a file-system folder node,
 * then copies or moves them on disk and brings the tree, the list views and the database back in
 * line. HandleDrop first calls GetDragDropEffect, which calls IsValidDropTarget; a Scroll effect
 * is the refusal value, and HandleDrop turns it into None. List-item drops go to CopyListItems and
 * tree-node drops go to CopyTreeNodes. After a list-item move or copy, the database work runs
 * through the database's own asynchronous calls, and RefreshListItems posts the view updates to
 * each list view's thread. DeleteItems deletes list items together with their dependent files and
 * shortcut records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Prinotix.Classes.Extensions;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.WinApi;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager;
using static Prinotix.Manager.Assets.Dependents;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Prinotix.Thumbnail;

using Microsoft.WindowsAPICodePack.Shell;

namespace Prinotix.Forms.ShellControls
{
    using SQLType = Prinotix.DataBase.SQLType;

    public class SystemFolderDragDropHandler : DragDropHandler
    {
        public SystemFolderDragDropHandler(TreeviewAsset tree, FolderBase treeNode) : base(tree, treeNode)
        {
        }

        /// <summary>
        /// A node can be dragged only when it has a shell object, because every file operation here
        /// starts from NodeShell.ParsingName.
        /// </summary>
        public override bool AllowDrag
        {
            get
            {
                return this.TreeNode != null && this.TreeNode.NodeShell != null;
            }
        }

        /// <summary>
        /// Accepts two kinds of drop. The first is a list-item copy whose source node is a system
        /// folder or a catalog. The second is a tree-node drag that includes a system folder and
        /// passes the ancestry checks below. A node that is demo-managed or has no shell, data that
        /// is not a DragData, and an empty node set are all refused.
        /// </summary>
        public override bool IsValidDropTarget(IDataObject dragData)
        {
            if (IsDemoManaged(TreeNode))
            {
                return false;
            }

            if (TreeNode == null || TreeNode.NodeShell == null)
            {
                return false;
            }

            if (dragData.GetDataPresent(typeof(DragData)))
            {
                var dragDropData = (DragData)dragData.GetData(typeof(DragData));

                if (!dragDropData.Nodes.Any())
                {
                    return false;
                }

                // A list-item drag skips this same-node test; only the type of its source node
                // decides it.
                if (IsDragToSameNode(dragDropData.Nodes, this.TreeNode) && !dragDropData.IsCopyListItems)
                {
                    return false;
                }

                if (dragDropData.IsCopyListItems)
                {
                    if (dragDropData.Node is ISystemFolder)
                    {
                        return true;
                    }

                    if (dragDropData.Node is Catalog)
                    {
                        return true;
                    }

                    return false;
                }

                // For tree-node drags, IsAllowDragToTargetNode must agree before the per-node
                // shell checks run.
                if (!IsAllowDragToTargetNode(dragDropData.Nodes, this.TreeNode))
                {
                    return false;
                }

                // Only a node set containing at least one system folder reaches these checks; any
                // other set falls through to false.
                if (dragDropData.Nodes.Any(node => node is ISystemFolder))
                {
                    foreach (ShellTreeNode node in dragDropData.Nodes)
                    {
                        if (node != null && node.NodeShell != null)
                        {
                            if (ShellObject.IsAncestorOf(this.TreeNode.NodeShell, node.NodeShell, true))
                            {
                                return false; // don't allow 'drop child node to parent node'.
                            }

                            if (!node.CanCopy)
                            {
                                return false;
                            }

                            if (ShellObject.IsAncestorOf(node.NodeShell, this.TreeNode.NodeShell, false))
                            {
                                return false; // don't allow 'drop papernet node  to child node of same node'.
                            }

                            // Compares parsing names as well as shell ancestry: if the target's
                            // path is an ancestor of the dragged node's path, the drop is refused.
                            if (this.TreeNode.NodeShell != null && node.NodeShell != null &&
                                AssetPath.IsPathAncestorOf(this.TreeNode.NodeShell.ParsingName, node.NodeShell.ParsingName))
                            {
                                return false; // don't allow 'drop papernet child node to child node of same node'.
                            }

                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns Scroll when the target is invalid, and HandleDrop reads that value as refusal.
        /// For a valid target, the result starts from the keyboard state and is then adjusted by
        /// the source type and the preferred effect in the data object.
        /// </summary>
        public override DragDropEffects GetDragDropEffect(IDataObject dragData)
        {
            if (!this.IsValidDropTarget(dragData))
            {
                return DragDropEffects.Scroll;
            }

            // The comparison is exact, so only Ctrl held alone selects Copy; Ctrl+Shift, for
            // example, yields Move.
            var dropEffect = (Control.ModifierKeys == Keys.Control) ? DragDropEffects.Copy : DragDropEffects.Move;

            // Items dragged from a smart category are set to Copy before the preferred effect is
            // applied.
            if (IsFromSmartCategory(dragData))
            {
                dropEffect = DragDropEffects.Copy;
            }

            // GetPreferredEffect takes the effect by ref, so a preferred effect carried in the
            // data object can override the choice made from the keys.
            DragDropData.GetPreferredEffect(dragData, ref dropEffect);

            return dropEffect;
        }

        public override DragDropEffects HandleDrop(IDataObject dragData)
        {
            var dropEffect = this.GetDragDropEffect(dragData);

            // Scroll means IsValidDropTarget refused, so the drop reports None and nothing on disk
            // or in the tree is touched.
            if (dropEffect == DragDropEffects.Scroll)
            {
                return DragDropEffects.None;
            }

            OnHandleDrop(this);

            DragDropData.GetPreferredEffect(dragData, ref dropEffect);
            // A non-Scroll effect means IsValidDropTarget found DragData present, so this cast has
            // data to read.
            var dragDropData = (DragData)dragData.GetData(typeof(DragData));
            // Any effect other than exactly Move, including Copy combined with other flags,
            // becomes a copy operation.
            var operationType = dropEffect == DragDropEffects.Move ? FileOperationType.Move : FileOperationType.Copy;

            if (dragDropData.IsCopyListItems)
            {
                this.CopyListItems(dragDropData, operationType);
            }
            else
            {
                this.CopyTreeNodes(dragDropData, operationType);
            }

            return dropEffect;
        }

        /// <summary>
        /// Used after items are moved out of the smart category shown in a list view. Each dragged
        /// item whose move produced an existing file is swapped for a fresh item at its new path.
        /// OldPath is matched to the item's Name by exact string equality, so a path that differs
        /// only in case is not matched and that item stays.
        /// </summary>
        private static void ReplaceMovedItems(ShellListView listView, DragData dragDropData, FileOperation fileOperation)
        {
            List<ListViewItem> oldItems = new List<ListViewItem>();
            List<ListItemBase> newItems = new List<ListItemBase>();

            foreach (var listItem in dragDropData.ListItems)
            {
                var res = fileOperation.OperationResult.FirstOrDefault(res => res.OldPath == listItem.Name);

                if (res != null && FileEx.Exists(res.NewPath))
                {
                    oldItems.Add(listItem);

                    var newItem = listView.CreateListItem(res.NewPath);

                    // An item whose new path yields no shell object is still removed but gets no
                    // replacement.
                    if (newItem.Shell != null)
                    {
                        newItems.Add(newItem);
                    }
                }
            }

            if (oldItems.Count == 0)
            {
                return;
            }

            listView.BeginUpdate();

            foreach (var oldItem in oldItems)
            {
                oldItem.Selected = false;
            }

            listView.Items.Remove(oldItems.ToArray(), true, false);
            listView.EndUpdate();

            if (newItems.Count == 0)
            {
                return;
            }

            listView.SuspendDrawing();
            listView.BeginUpdateRefresh();
            var insertedItems = listView.InsertItems(newItems, true, true);

            // A freshly inserted item has no cached thumbnail file and is marked missing, so the
            // view builds a thumbnail for the new path instead of showing the old one.
            foreach (var item in insertedItems)
            {
                item.ItemData.ThumbFile = null;
                item.HasThumbnail = ThumbFlag.Missing;
            }

            listView.EndUpdateRefresh();
            listView.ResumeDrawing();
            listView.InvalidateDelay();
        }

        /// <summary>
        /// First removes items whose files are already gone, along with their shortcut records.
        /// Then, unless silent, it collects the dependents of the rest and shows a confirmation
        /// dialog. It deletes the files, deletes the dependents, and removes the matching records
        /// and list items. isCancel is set only when the delete reports nothing deleted, and an
        /// empty list returns at once.
        /// </summary>
        public override void DeleteItems(List<ListItemBase> items, ref bool isCancel, bool silent = false)
        {
            if (items.Count < 1) return;

            var missingItems = new List<string>();
            var parentNodes = new Dictionary<string, FolderBase>();

            // Returns one SystemFolder per parent directory, created on first use and kept in
            // parentNodes. Keys are compared with IsPathEquals, so two spellings of the same
            // directory share one node.
            FolderBase GetParentNode(ListItemBase item)
            {
                string parentDirectory = Path.GetDirectoryName(item.Shell.ParsingName);

                var key = parentNodes.Keys.FirstOrDefault(nodeName => AssetPath.IsPathEquals(nodeName, parentDirectory));
                if (key != null)
                {
                    var parentNode = parentNodes[key];

                    if (parentNode != null)
                    {
                        return parentNode;
                    }
                }

                var shellObject = ShellObject.FromParsingName(parentDirectory);

                var result = new SystemFolder(shellObject);

                parentNodes.Add(parentDirectory, result);

                return result;
            }

            // The view comes from the first item attached to one. Drawing on it stays suspended
            // until the finally block, which also runs on the early returns.
            var listView = items.FirstOrDefault(item => item?.ListView != null)?.ListView;

            listView?.BeginUpdate();

            if (listView != null)
            {
                listView.SuspendDrawing();
            }

            try
            {
                //========================================================================
                // Missing all of items
                //========================================================================
                #region missing items
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    // The loop runs backwards because items found missing are removed from the
                    // list while it is being walked.
                    ListItemBase item = items[i];

                    // Link(.lnk) file is not managed in database
                    string parsingName = item.Text.EndsIgnoreCase(".lnk") ? item.Shell?.ParsingName : item.Name;

                    // A file that no longer exists leaves the view and the list at once, and its
                    // Name is kept so its shortcut records can be removed.
                    if (!FileEx.Exists(parsingName))
                    {
                        missingItems.Add(item.Name);

                        item.Remove();
                        items.Remove(item);
                    }
                }

                if (missingItems.Count > 0)
                {
                    var treeDataBase = GetDatabase();

                    // With SQLite the record cleanup is queued on a thread-pool thread and the
                    // method continues without waiting; with other databases it runs inline before
                    // the method goes on.
                    if (treeDataBase.SQLType == SQLType.SQLite)
                    {
                        ThreadPool.QueueUserWorkItem(o => treeDataBase.RemoveShortCuts(null, missingItems));
                    }
                    else
                    {
                        treeDataBase.RemoveShortCuts(null, missingItems);
                    }
                }
                #endregion missing items

                // If every item was missing, there is nothing left to confirm or delete.
                if (items.Count < 1)
                {
                    return;
                }

                //========================================================================
                // Find dependant files
                //========================================================================
                Dictionary<DependentsType, List<NameMapping>> dependentFiles = new Dictionary<DependentsType, List<NameMapping>>();
                ArrayList invalidDependentNames = new ArrayList(items.Count);
                if (TreeNode != null)
                {
                    // The current node is registered under its Name, so an item whose parent
                    // directory matches that Name by IsPathEquals reuses it instead of getting a
                    // new SystemFolder.
                    parentNodes.Add(TreeNode.Name, TreeNode);
                }

                // In silent mode no dependents are gathered, so dependentFiles stays empty and
                // only the listed files are deleted.
                if (!silent)
                {
                    foreach (ListItemBase item in items)
                    {
                        if (item.Shell != null)
                        {
                            FolderBase parentNode = GetParentNode(item);

                            // Link(.lnk) file is not managed in database
                            string parsingName = item.Text.EndsIgnoreCase(".lnk") ? item.Shell.ParsingName : item.Name;

                            item.DependentFiles.GetAllDependents(ref dependentFiles, ref invalidDependentNames, parsingName, parentNode, true);
                        }
                    }
                }

                //========================================================================
                // Show confirm dialog
                //========================================================================
                var owner = MaxScript.GetMaxHWND();
                using (var manager = GetShellSystemDialogManager(dependentFiles, owner))
                {
                    bool alwaysConfirmChk = true;
                    // Outside silent mode, the shell's recycle confirmation is switched on for
                    // this delete. If it was off before, it is switched back off both on the
                    // read-only return and on the normal path.
                    if (!silent)
                    {
                        alwaysConfirmChk = Shell32.GetRecycleConfirm();
                        if (!alwaysConfirmChk)
                        {
                            Shell32.SetRecycleConfirm(true);
                        }
                    }

                    FileOperation fileOperation = new FileOperation();
                    FileOperation.OwnerWindow = owner;

                    // A link with a shell object is deleted by its shell parsing name, and any
                    // other item by its Name. Distinct drops repeats, so a path selected twice is
                    // passed once.
                    List<string> deleteFileList = items.Select(item => item.Text.EndsIgnoreCase(".lnk") && item.Shell != null ? item.Shell.ParsingName : item.Name).Distinct().ToList();

                    if (!silent)
                    {
                        // The dialog manager, built from the collected dependents, is attached
                        // only outside silent mode.
                        fileOperation.SetDialogManager(manager);
                    }

                    //========================================================================
                    // Delete files
                    //========================================================================
                    var hasDeleted = fileOperation.Delete(deleteFileList, silent);

                    // A false result is reported through isCancel, and the database and the view
                    // are then left as they are.
                    if (hasDeleted)
                    {
                        // Dependents are deleted only after the main files succeed. mergeList
                        // returns further paths whose shortcut records are removed along with
                        // those of the deleted files.
                        DeleteDependFiles(out var mergeList, manager, dependentFiles);

                        var treeDataBase = GetDatabase();
                        // With a read-only database no records change and the list items are not
                        // removed, though the files are already deleted.
                        if (treeDataBase.ReadOnly)
                        {
                            if (!silent && !alwaysConfirmChk)
                            {
                                Shell32.SetRecycleConfirm(false);
                            }

                            return;
                        }

                        deleteFileList.AddRange(mergeList);

                        //========================================================================
                        // Remove database
                        //========================================================================
                        treeDataBase.RemoveShortCuts(null, deleteFileList);

                        //========================================================================
                        // Update listview
                        //========================================================================
                        foreach (var item in items)
                        {
                            item.Remove();
                        }
                    }
                    else
                    {
                        isCancel = true;
                    }

                    if (!silent && !alwaysConfirmChk)
                    {
                        Shell32.SetRecycleConfirm(false);
                    }
                }
            }
            finally
            {
                if (listView != null)
                {
                    listView.ResumeDrawing();
                }

                listView?.EndUpdate();
            }
        }

        /// <summary>
        /// Copies or moves dropped list items into this node's folder in two steps: the files
        /// themselves first, then the dependents of each file that arrived. A move renames database
        /// shortcut records and a copy duplicates gallery links. After that, whichever view shows
        /// the target or the source node is updated. Items whose files are missing are dropped from
        /// the drag data first, so later lookups only see entries that can appear in
        /// OperationResult.
        /// </summary>
        private void CopyListItems(DragData dragDropData, FileOperationType operationType)
        {
            List<string> fileList = new List<string>();

            // Remove require reload node item.
            dragDropData.ListItems.RemoveAll(item => !FileEx.Exists(item.Name));

            fileList.AddRange(dragDropData.ListItems.Select(item => item.Name));

            var mainFileOperation = new FileOperation(fileList.ToArray(), this.TreeNode.NodeShell.ParsingName);
            // If the main operation fails, the method stops there: no dependents, database changes
            // or view updates follow.
            bool succeeded = mainFileOperation.DoOperation(operationType, false);

            if (succeeded == false)
            {
                return;
            }

            Dictionary<DependentsType, List<NameMapping>> allDependents = new Dictionary<DependentsType, List<NameMapping>>();
            ArrayList invalidItems = new ArrayList(mainFileOperation.OperationResult.Length);

            foreach (var item in dragDropData.ListItems)
            {
                if (item is ListItemBase dragItem)
                {
                    var res = mainFileOperation.OperationResult.FirstOrDefault(res => res.OldPath == dragItem.Name);

                    if (res != null && FileEx.Exists(res.NewPath))
                    {
                        // Dependents are looked up from each item's new path, with this node as
                        // the target. They are gathered into one map across all items, keyed by
                        // DependentsType.
                        dragItem.DependentFiles.GetAllDependents(ref allDependents, ref invalidItems, res.NewPath, this.TreeNode, false);
                    }
                }
            }

            FileOperation allDependentsFileOperation = null;

            succeeded = false;

            // Mappings from every DependentsType are flattened into one operation of the same
            // type. When there are no dependents, allDependentsFileOperation stays null.
            if (allDependents.Count > 0)
            {
                var nameMappings = new List<NameMapping>();

                foreach (var l in allDependents.Values)
                {
                    nameMappings.AddRange(l);
                }

                allDependentsFileOperation = new FileOperation(nameMappings.ToArray());

                succeeded = allDependentsFileOperation.DoOperation(operationType, false);
            }

            if (operationType == FileOperationType.Move)
            {
                var treeDataBase = GetDatabase();
                if (treeDataBase.ReadOnly)
                {
                    return;
                }

                // The moves list holds the main results, plus the dependent results when that
                // operation succeeded with any. That way the shortcut records of both kinds of
                // file are renamed.
                List<NameMapping> moves = mainFileOperation.OperationResult.ToList();

                if (allDependentsFileOperation != null && allDependentsFileOperation.IsSucces && allDependentsFileOperation.OperationResult.Length != 0)
                {
                    moves.AddRange(allDependentsFileOperation.OperationResult);
                }

                // The views and new paths are captured before the asynchronous rename, and the
                // callback refreshes those paths once it completes.
                var listViewsToRefresh = this.GetListViewsToRefresh(dragDropData);
                var newPaths = moves.Select(mapping => mapping.NewPath).ToList();

                treeDataBase.RenameShortCutsAsync(moves, () =>
                {
                    RefreshListItems(listViewsToRefresh, newPaths);
                });
            }
            else if (operationType == FileOperationType.Copy)
            {
                this.CopyGalleryLinks(mainFileOperation.OperationResult, this.GetListViewsToRefresh(dragDropData));
            }

            // refresh listview if current node is this node
            if (this.IsThisNodeCurrent())
            {
                // When this node is the one shown, any item already keyed by a new path is removed
                // and a fresh item is inserted for each arrived file. The view then holds one item
                // per path, and thumbnails are rebuilt.
                List<ListItemBase> insertItems = new List<ListItemBase>(dragDropData.ListItems.Count);
                List<string> removeItems = new List<string>();

                foreach (var listItem in dragDropData.ListItems)
                {
                    var res = mainFileOperation.OperationResult.FirstOrDefault(res => res.OldPath == listItem.Name);

                    if (res != null && FileEx.Exists(res.NewPath))
                    {
                        if (this.Tree.ListView.Items.ContainsKey(res.NewPath))
                        {
                            removeItems.Add(res.NewPath);
                        }

                        var newItem = this.Tree.ListView.CreateListItem(res.NewPath);

                        if (newItem.Shell != null)
                        {
                            insertItems.Add(newItem);
                        }
                    }
                }

                this.Tree.ListView.Items.RemoveByKey(removeItems.ToArray());

                // Refresh current listview
                this.Tree.ListView.SuspendDrawing();
                this.Tree.ListView.BeginUpdateRefresh();
                var insertedItems = this.Tree.ListView.InsertItems(insertItems, true, true);

                foreach (var item in insertedItems)
                {
                    item.ItemData.ThumbFile = null;
                    item.HasThumbnail = ThumbFlag.Missing;
                }

                this.Tree.ListView.EndUpdateRefresh();
                this.Tree.ListView.ResumeDrawing();
                this.Tree.ListView.InvalidateDelay();

                // The first inserted item is scrolled into view, so the user sees where the drop
                // landed.
                if (insertedItems.Count > 0)
                {
                    insertedItems[0].EnsureVisible();
                }
            }
            else if (this.IsDropNodeCurrent(dragDropData))
            {
                // Drop from current node to other node
                if (operationType == FileOperationType.Move)
                {
                    // On a move out of the node currently shown, only the list view of the drop
                    // node's parent is updated, and only if it is showing that source node.
                    var dropNodeParent = this.GetDropNodeParent(dragDropData.Node);

                    if (dropNodeParent?.ListView != null)
                    {
                        // For a smart category, the moved items are replaced by entries at their
                        // new paths instead of being removed, and the method ends there.
                        if (dragDropData.Node is SmartCategory smartFolder)
                        {
                            if (smartFolder.Equals(dropNodeParent.ListView.CurrentNode))
                            {
                                ReplaceMovedItems(dropNodeParent.ListView, dragDropData, mainFileOperation);
                                return;
                            }
                        }
                    }

                    // Remove entry from listview.Items if entry in listview is moved to other node
                    if (dropNodeParent?.ListView != null && dragDropData.Node != null && dragDropData.Node.Equals(dropNodeParent.ListView.CurrentNode))
                    {
                        dropNodeParent.ListView.BeginUpdate();

                        foreach (ListViewItem item in dragDropData.ListItems)
                        {
                            item.Selected = false;
                        }

                        dropNodeParent.ListView.Items.Remove(dragDropData.ListItems.ToArray(), true, false);
                        dropNodeParent.ListView.EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Only files that are real duplicates get their gallery links copied. Both paths must be
        /// present and different, and IsCopyOfSource must hold for the pair. Nothing is queued when
        /// the database is missing or read-only, or when no mapping qualifies.
        /// </summary>
        private void CopyGalleryLinks(NameMapping[] copiedFiles, List<ShellListView> listViews)
        {
            if (copiedFiles == null || copiedFiles.Length == 0)
            {
                return;
            }

            var treeDataBase = this.GetDatabase();
            if (treeDataBase == null || treeDataBase.ReadOnly)
            {
                return;
            }

            var copies = copiedFiles.Where(mapping =>
                    mapping != null &&
                    !string.IsNullOrWhiteSpace(mapping.OldPath) &&
                    !string.IsNullOrWhiteSpace(mapping.NewPath) &&
                    !AssetPath.IsPathEquals(mapping.OldPath, mapping.NewPath) &&
                    IsCopyOfSource(mapping.OldPath, mapping.NewPath))
                .ToList();

            if (copies.Count == 0)
            {
                return;
            }

            // The database copy runs in the database's file-operation queue. The paths it returns
            // are then refreshed in the given views.
            treeDataBase.EnqueueFileOperation(() =>
            {
                var newPaths = treeDataBase.CopyGalleryLinks(copies);
                RefreshListItems(listViews, newPaths);
            });
        }

        /// <summary>
        /// The tree's own list view comes first. The view the dragged items belong to is added only
        /// when it is a different one, so each view is refreshed once.
        /// </summary>
        private List<ShellListView> GetListViewsToRefresh(DragData dragDropData)
        {
            var listViews = new List<ShellListView>();

            if (this.Tree?.ListView != null)
            {
                listViews.Add(this.Tree.ListView);
            }

            if (dragDropData.ListItems?.Select(item => item?.ListView as ShellListView).FirstOrDefault(listView => listView != null) is { } targetListView &&
                !listViews.Contains(targetListView))
            {
                listViews.Add(targetListView);
            }

            return listViews;
        }

        /// <summary>
        /// Each update is posted with BeginInvoke, so it runs on the list view's own thread
        /// whatever thread calls this. Views that are disposed or have no handle are skipped,
        /// because BeginInvoke needs a handle. Errors, both when posting and when running, are
        /// logged and do not stop the other views.
        /// </summary>
        private static void RefreshListItems(List<ShellListView> listViews, ICollection<string> paths)
        {
            if (listViews == null || paths == null || paths.Count == 0)
            {
                return;
            }

            // Names are compared ignoring case, so C:\A\b.max and c:\a\B.MAX refer to the same
            // item here.
            var names = new HashSet<string>(paths, StringComparer.OrdinalIgnoreCase);

            foreach (var listView in listViews)
            {
                try
                {
                    if (listView == null || listView.IsDisposed || !listView.IsHandleCreated)
                    {
                        continue;
                    }

                    var targetList = listView;
                    targetList.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // The view can be disposed between the post and the run, so it is
                            // checked again on its own thread.
                            if (targetList.IsDisposed)
                            {
                                return;
                            }

                            var allItems = targetList.GetAllItems(false);
                            if (allItems == null)
                            {
                                return;
                            }

                            bool hasRefresh = false;

                            // The items are copied to a list first, so the loop walks a fixed set
                            // while items are being updated.
                            foreach (var item in allItems.ToList())
                            {
                                if (item is ListItemBase listItem &&
                                    names.Contains(listItem.Name))
                                {
                                    // Resetting the shell and clearing the cached thumbnail and
                                    // gallery count removes values that described the file before
                                    // the operation.
                                    listItem.SetShell(listItem.Shell);
                                    listItem.ItemData.ThumbFile = null;
                                    listItem.HasThumbnail = ThumbFlag.Missing;
                                    listItem.ItemData.GalleryCount = null;
                                    hasRefresh = true;
                                }
                            }

                            if (hasRefresh)
                            {
                                targetList.InvalidateDelay();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.Instance.Error(ex);
                        }
                    }));
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex);
                }
            }
        }

        /// <summary>
        /// Two files count as copies when both exist, their lengths are equal and their write times
        /// are at most 2 seconds apart. For example, two 5000-byte files written 1.5 seconds apart
        /// match, while a 3-second gap fails. An exception is logged and counts as no match.
        /// </summary>
        private static bool IsCopyOfSource(string sourcePath, string targetPath)
        {
            try
            {
                FileInfo sourceFile = new FileInfo(sourcePath);
                FileInfo targetFile = new FileInfo(targetPath);

                if (!sourceFile.Exists || !targetFile.Exists)
                {
                    return false;
                }

                return sourceFile.Length == targetFile.Length &&
                    Math.Abs((sourceFile.LastWriteTimeUtc - targetFile.LastWriteTimeUtc).TotalSeconds) <= 2;
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Copies or moves dragged tree nodes into this node's folder silently, then updates the
        /// tree to match. A copy adds a cloned node for each result. A move re-points and relocates
        /// each existing node, renames it in the database and removes sibling duplicates. If the
        /// selection was inside the moved nodes, it is cleared before the move and restored
        /// afterwards.
        /// </summary>
        private void CopyTreeNodes(DragData dragDropData, FileOperationType operationType)
        {
            var isCopied = false;

            var srcNodes = dragDropData.Nodes.Cast<FolderBase>().ToList();

            var selectedNode = Tree.SelectedNode;

            // When a move takes the selected node, or an ancestor of it, the selection is cleared
            // first and isCopied marks that it must be restored afterwards.
            if (srcNodes.Any(node => node.IsSelected)
                || (Tree.SelectedNode != null && srcNodes.Any(node => ShellObject.IsAncestorOf(node.NodeShell, ((ShellTreeNode)Tree.SelectedNode).NodeShell, false))))
            {
                if (operationType == FileOperationType.Move)
                {
                    isCopied = true;
                    Tree.SelectedNode = null;
                }
            }

            var fileOperation = new FileOperation(srcNodes.Select(node => node.NodeShell.ParsingName).ToArray(), this.TreeNode.NodeShell.ParsingName);
            bool succeeded = fileOperation.DoOperationSilent(operationType, true);

            if (!succeeded)
            {
                return;
            }

            if (operationType == FileOperationType.Copy)
            {
                // For a copy, each result is matched to a source node by exact equality of Name
                // and OldPath. A matched result whose new path exists as a file or directory gets
                // a clone re-pointed at that path and added under this node. Other results add
                // nothing.
                foreach (var result in fileOperation.OperationResult)
                {
                    var dragNode = srcNodes.FirstOrDefault(node => node.Name.Equals(result.OldPath));

                    if (dragNode != null && (File.Exists(result.NewPath) || Directory.Exists(result.NewPath)))
                    {
                        var newNode = (FolderBase)dragNode.Clone();
                        newNode.SetShell(ShellObject.FromParsingName(result.NewPath));

                        this.TreeNode.Nodes.AddNode(newNode);
                    }
                }
            }
            else
            {
                // For a move, results are first matched to source nodes by Name. Each matched node
                // is moved to its new path, and results with no match are kept aside.
                this.Tree.BeginUpdateRefresh();

                var newNodes = new List<FolderBase>();
                var unmatchedResults = new List<NameMapping>();

                foreach (var result in fileOperation.OperationResult)
                {
                    var dragNode = srcNodes.FirstOrDefault(node => node.Name.Equals(result.OldPath));

                    if (dragNode != null)
                    {
                        this.HandleMoveNode(ref dragNode, result.NewPath);
                        newNodes.Add(dragNode);
                    }
                    else
                    {
                        unmatchedResults.Add(result);
                    }
                }

                // Results with no matching node are handed out in order to the nodes that got no
                // match. For example, with nodes A, B and C, where the results match A and C and
                // leave one unmatched result R, B is moved to R.NewPath.
                var idx = 0;
                foreach (var dragNode in srcNodes)
                {
                    FolderBase newNode = dragNode;

                    if (!newNodes.Contains(newNode))
                    {
                        this.HandleMoveNode(ref newNode, unmatchedResults[idx++].NewPath);
                    }

                    // MoveNode can return a different node object, so a selected node that was
                    // moved is swapped for the returned one.
                    if (selectedNode != null && selectedNode.Equals(dragNode))
                    {
                        selectedNode = newNode;
                    }

                    if (newNode.Parent != null && newNode.Parent.Nodes.Count > 1)
                    {
                        // The node is regenerated and added to the same folder.
                        var sameNodeList = newNode.Parent.Nodes
                                .Cast<TreeNode>()
                                .Where(n => !ReferenceEquals(n, newNode) &&
                                    n.FullPath.EqualsIgnoreCase(newNode.FullPath))
                                .ToArray();

                        // Every sibling with the same FullPath, ignoring case, is removed, so the
                        // moved node is the only entry for its path.
                        foreach (var n in sameNodeList)
                        {
                            n.Remove();
                        }
                    }
                }
            }

            // Clearing the selection before setting it makes the assignment a change even when the
            // remembered node is the same object.
            if (operationType == FileOperationType.Move && this.Tree.ListView != null && isCopied)
            {
                Tree.SelectedNode = null;

                Tree.SelectedNode = selectedNode;
            }

            this.Tree.EndUpdateRefresh();
            // The remembered selection is scrolled into view once the tree has finished updating.
            TreeNodeExtension.EnsureVisibleFixScrolling(selectedNode);
        }

        /// <summary>
        /// The old Name is read before the shell is reset, and MoveNode and UpdateNodeRename
        /// receive it as the previous name. Through ref, MoveNode's return value replaces the
        /// caller's node variable. The database rename is skipped when the database is read-only.
        /// </summary>
        private void HandleMoveNode(ref FolderBase newNode, string newPath)
        {
            string oldName = newNode.Name;

            // Reset tree node shell
            newNode.SetShell(ShellObject.FromParsingName(newPath));

            newNode = (FolderBase)this.TreeNode.Nodes.MoveNode(newNode, oldName);
            var treeDataBase = this.GetDatabase();

            if (!treeDataBase.ReadOnly)
            {
                treeDataBase.UpdateNodeRename(newNode, oldName);
            }
        }
    }
}
