/*
 * Handles drag-and-drop onto a category node of the asset tree. It decides whether a drop is
 * allowed, picks the effect to show, and then applies the drop to both the tree and the database.
 * A drop carries either the program's own DragData (tree nodes or list items) or a shell file
 * list. IsValidDropTarget feeds GetDragDropEffect, and HandleDrop routes the result to
 * DragDataDrop, CopyListItems or FilesDrop. Membership of a list item in a category is stored as
 * shortcuts keyed by category id, so copying, moving and deleting items become shortcut additions,
 * moves and removals followed by a list view refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.DataBase;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using VelroRen.Core.Types;
using Microsoft.WindowsAPICodePack.Shell;

// ReSharper disable PossibleMultipleEnumeration
namespace Prinotix.Forms.ShellControls
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// TreeNode, inherited from the base class, is the category this handler is attached to and is
    /// the drop target in every method below; when it is null, GetNodes falls back to the tree's
    /// root collection.
    /// </summary>
    public class CategoriesDragDropHandler : DragDropHandler
    {
        public CategoriesDragDropHandler(TreeviewAsset tree, FolderBase treeNode) : base(tree, treeNode) { }

        /// <summary>
        /// A read-only database rejects every drop. DragData is valid only for list items (when no
        /// dragged node is a MaterialLibrary) or for tree nodes that are all Favorites. A file list
        /// is valid whenever it is non-empty, except that RecentAssets refuses folders.
        /// </summary>
        public override bool IsValidDropTarget(IDataObject dragData)
        {
            TreeDataBase database = GetDatabase();
            if(database.ReadOnly)
                return false;
            // ReSharper disable once UseMethodIsInstanceOfType
            if (dragData.GetDataPresent(typeof(DragData)))
            {
                var data = (DragData)dragData.GetData(typeof(DragData));
                if (!data.Nodes.Any())
                    return false;
                // Dropping onto the dragged node itself is refused, unless list items are being
                // copied onto a node that is displaying a search.
                if (IsDragToSameNode(data.Nodes, TreeNode))
                    if (!data.IsCopyListItems || !IsTargetNodeDisplaySearch(TreeNode))
                        return false;
                // When this branch does not return true, control falls through to the final return
                // false.
                if (data.IsCopyListItems)
                {
                    if (data.Nodes.All(node =>!(node is MaterialLibrary)))
                        return true;
                }
                else
                {
                    if (!IsAllowDragToTargetNode(data.Nodes, TreeNode))
                        return false;
                    // Refuses the drop if a shell-backed dragged node has the same name as a
                    // direct child of the target (Find is not recursive), which keeps sibling
                    // names unique.
                    foreach (var node in data.Nodes)
                    {
                        if(node?.NodeShell != null)
                        {
                            TreeNode[] n = GetNodes()?.Find(node.Name, false);
                            if(n != null && n.Length > 0)
                                return false;
                        }
                    }
                    if (data.Nodes.All(node => node is Favorites))
                        return true;
                }
            }
            // ReSharper disable once UseMethodIsInstanceOfType
            else if (dragData.GetDataPresent(DataFormats.FileDrop))
            {
                var items = (string[])dragData.GetData(DataFormats.FileDrop);
                if (items.Length == 0)
                    return false;
                // RecentAssets only accepts plain files: a single existing directory in the list
                // rejects the whole drop.
                if (TreeNode is RecentAssets && items.Any(AssetDirectory.Exists))
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scroll is used as the "not allowed" marker, and HandleDrop turns it into None. File
        /// drops always show Link. For node drags, Catalog trees move by default and copy when only
        /// Ctrl is held; Ctrl combined with other modifiers does not count as Control.
        /// </summary>
        public override DragDropEffects GetDragDropEffect(IDataObject dragData)
        {
            if (!IsValidDropTarget(dragData))
                return DragDropEffects.Scroll;
            if (!dragData.GetDataPresent(typeof(DragData)))
            {
                return DragDropEffects.Link;
            }
            if (IsFromSmartCategory(dragData))
                return DragDropEffects.Copy;
            var data = (DragData)dragData.GetData(typeof(DragData));
            var nodes = data.Nodes;
            if (nodes.Any(node => node is RecentAssets))
                return DragDropEffects.Copy;
            // Matches when every node is a Catalog or a direct child of one.
            if (nodes.All(node => node is Catalog || (node.Parent as Catalog) != null))
            {
                if (Control.ModifierKeys == Keys.Control)
                    return DragDropEffects.Copy;
                return DragDropEffects.Move;
            }
            // Any node that is not Favorites, or whose parent exists and is not Favorites, gives
            // Link; only pure Favorites drags reach the Move/Copy choice below.
            if (nodes.Any(node => !(node is Favorites) || (node.Parent != null && !(node.Parent is Favorites))))
                return DragDropEffects.Link;
            if (Control.ModifierKeys != Keys.Control)
                return DragDropEffects.Move;
            return DragDropEffects.Copy;
        }

        /// <summary>
        /// The effect is computed first so an invalid drop returns None without side effects. The
        /// returned value is the effect that was actually applied, after the data object's
        /// preferred effect has been taken into account.
        /// </summary>
        public override DragDropEffects HandleDrop(IDataObject dragData)
        {
            DragDropEffects action = GetDragDropEffect(dragData);
            if (action == DragDropEffects.Scroll)
                return DragDropEffects.None;
            // The preferred effect stored in the data object may replace the computed one; the
            // smart-category check that follows then forces Copy again, so that source is never
            // moved.
            DragDropData.GetPreferredEffect(dragData, ref action);
            if (IsFromSmartCategory(dragData))
                action = DragDropEffects.Copy;
            // Listeners are notified before any tree or database change is made.
            OnHandleDrop(this);
            if (dragData.GetDataPresent(typeof(DragData)))
                DragDataDrop(dragData, action);
            else if (dragData.GetDataPresent(DataFormats.FileDrop))
            {
                FilesDrop(dragData);
            }
            return action;
        }

        /// <summary>
        /// List-item drags go to CopyListItems. Tree-node drags copy or move each node into the
        /// target, mirror the change in the database, and finally restore the selection through the
        /// list of nodes that were moved or added.
        /// </summary>
        private void DragDataDrop(IDataObject dragData, DragDropEffects action)
        {
            var ddData = (DragData)dragData.GetData(typeof(DragData));
            var nodes = ddData.Nodes;
            if (ddData.IsCopyListItems)
            {
                TreeviewAsset sourceTree = GetDropNodeParent(ddData.Node);
                var operation = action == DragDropEffects.Move ? Operation.Move : Operation.Copy;
                CopyListItems(ddData, sourceTree, operation);
                return;
            }
            // Captured before any node is moved, because moving nodes changes the tree's
            // selection.
            var isSelectedDragged = IsDraggedSelection(action, nodes);
            List<ShellTreeNode> addedNodes = new List<ShellTreeNode>();
            foreach (ShellTreeNode node in nodes)
            {
                FolderBase treeNode = (FolderBase)node;
                TreeDataBase database = GetDatabase();
                // A read-only database ends the drop here and skips RestoreSelection, unlike the
                // other exits.
                if (database.ReadOnly)
                    return;
                List<long> convertedNodes = new List<long>();
                switch (action)
                {
                    case DragDropEffects.Copy:
                    case DragDropEffects.Link:
                        treeNode = GetNode(treeNode);
                        // ConvertNode may return a Favorites copy of a Catalog subtree;
                        // convertedNodes collects the ids that were converted.
                        FolderBase copiedTreeNode = ConvertNode(treeNode, ref convertedNodes);
                        var isNew = false;
                        // isNew reports whether CopyNode produced a new child. If it did not, or
                        // there is nothing to copy into, the node is skipped without touching the
                        // database.
                        var copyNode = (FolderBase?)GetNodes()?.CopyNode(copiedTreeNode, ref isNew);
                        if (!isNew || copyNode == null)
                            continue;
                        // The copy keeps the source's database index so database.CopyNode can
                        // locate the original record.
                        copyNode.DbIndex = copiedTreeNode.DbIndex;
                        if (database.CopyNode(copyNode))
                        {
                            copyNode.RaiseNodeCopied(treeNode);
                        }
                        else
                        {
                            // When the database copy fails, the tree copy is removed so the tree
                            // and the database stay in step.
                            copyNode.Remove();
                        }
                        break;
                    case DragDropEffects.Move:
                        treeNode = GetNode(treeNode);
                        FolderBase convertedNode = ConvertNode(treeNode, ref convertedNodes);
                        var moveNode = (FolderBase?)GetNodes()?.MoveNode(convertedNode, convertedNode.Name); ;
                        if (moveNode == null)
                        {
                            // A failed tree move stops the whole drop; nodes already moved keep
                            // their new place and the selection is restored for them.
                            RestoreSelection(isSelectedDragged, addedNodes);
                            return;
                        }
                        // MoveNode may return a different instance (for example a converted copy);
                        // the original node is then removed so it does not stay in its old
                        // position.
                        if (!ReferenceEquals(moveNode, treeNode))
                        {
                            treeNode.Remove();
                        }
                        // A DbIndex below 1 means the node has no database record yet, so it is
                        // inserted rather than moved.
                        if (moveNode.DbIndex < 1)
                        {
                            database.AddNode(moveNode, true);
                            addedNodes.Add(moveNode);
                        }
                        else
                        {
                            var id = (string?)null;
                            database.MoveNode(moveNode, id);
                            addedNodes.Add(moveNode);
                            // A moved Catalog subtree is retyped in the directory table. Example:
                            // a catalog with id 5 and a sub-catalog with id 7 gives convertedNodes
                            // [5, 7] and the condition "IN(5,7)", setting both rows to the
                            // Favorites directory type.
                            if (!(treeNode is Favorites) && treeNode is Catalog)
                            {
                                string ids = string.Join(",", convertedNodes);
                                string query = string.Format("UPDATE {0} SET {1}={2} WHERE {3} IN({4});"
                                   , VelroRen.Core.Types.Tables.directory, Column.DirectoryType, (int)DirectoryType.Favorites, Column.ID, ids);
                                database.UpdateTable(query);
                            }
                        }
                        break;
                }
            }
            RestoreSelection(isSelectedDragged, addedNodes);
        }

        /// <summary>
        /// Children of the target node, or the tree's top-level nodes when there is no target node.
        /// This is null only when both are missing.
        /// </summary>
        protected TreeNodeCollection? GetNodes()
        {
            if (ReferenceEquals(TreeNode, null))
                return Tree?.Nodes;
            return TreeNode.Nodes;
        }

        /// <summary>
        /// Adds the dragged list items to the target category. A move whose source is a Favorites
        /// node instead moves each item's shortcut out of the source category (or its
        /// subcategories) into the target. Afterwards the list views showing the target or the
        /// source are refreshed.
        /// </summary>
        private void CopyListItems(DragData dragDropData, TreeviewAsset parentTree, Operation action)
        {
            List<string> itemNames = dragDropData.ListItems.Select(item => item.Name).ToList();
            List<ListItemBase> lItems = dragDropData.ListItems.OfType<ListItemBase>().ToList();
            TreeDataBase database = GetDatabase();
            if (database.ReadOnly)
                return;
            if (!(dragDropData.Node is Favorites fNode) || action != Operation.Move)
            {
                // Items already in the target category are filtered out so no duplicate shortcut
                // is created. When no item is a ListItemBase, the names of all dragged items are
                // used unchanged.
                if (lItems.Count > 0)
                {
                    lItems.RemoveAll(item => item.ItemData.Categories != null &&
                                        item.ItemData.Categories.Any(cat => cat.ID == TreeNode.DbIndex));
                    itemNames = lItems.Select(item => item.Name).ToList();
                    
                }
                database.AddShortCuts(TreeNode, itemNames);
            }
            else
            {
                // Source categories are the dragged-from node plus, when flagged, all its folder
                // subnodes, keyed by DbIndex so a category seen twice is stored once.
                Dictionary<long, FolderBase> sourceCategories = new Dictionary<long, FolderBase> { { fNode.DbIndex, fNode } };
                if (fNode.Flags.HasFlag(NodeFlags.ContainsSubDirectories))
                {
                    foreach (FolderBase categoryNode in fNode.GetAllSubNodes().OfType<FolderBase>())
                    {
                        sourceCategories[categoryNode.DbIndex] = categoryNode;
                    }
                }
                // The target itself may be a subcategory of the source, and it must not count as a
                // place to move items out of.
                sourceCategories.Remove(TreeNode.DbIndex);

                Dictionary<long, List<string>> short2Move = new Dictionary<long, List<string>>();
                Dictionary<long, List<string>> short2Move2Shortcuts = new Dictionary<long, List<string>>();
                List<string> newShort = new List<string>();
                foreach (ListItemBase item in lItems)
                {
                    CategoriesData[]? itemCategories = item.ItemData.Categories;
                    // Items without any category get a plain new shortcut in the target.
                    if (itemCategories == null || itemCategories.Length == 0)
                    {
                        newShort.Add(item.Name);
                        continue;
                    }
                    List<CategoriesData> intersect = itemCategories
                                                 .Where(cat => cat.ID != TreeNode.DbIndex &&
                                                               sourceCategories.ContainsKey(cat.ID))
                                                 .ToList();
                    // Items that belong to none of the source categories are left alone.
                    if (intersect.Count == 0)
                        continue;
                    // The first source category of an item not yet in the target goes into
                    // short2Move and is moved. Every later category, or every category when the
                    // item is already in the target, goes into short2Move2Shortcuts and is only
                    // removed. Example: an item in categories 3 and 4, dropped on 9, gives
                    // short2Move[3] and short2Move2Shortcuts[4].
                    bool isComeFromShortcuts = itemCategories.Any(cat => cat.ID == TreeNode.DbIndex);
                    foreach (CategoriesData category in intersect)
                    {
                        Dictionary<long, List<string>> collection = isComeFromShortcuts ? short2Move2Shortcuts : short2Move;
                        isComeFromShortcuts = true;
                        if (!collection.TryGetValue(category.ID, out var linkNames))
                        {
                            linkNames = new List<string>();
                            collection.Add(category.ID, linkNames);
                        }
                        linkNames.Add(item.Name);
                    }
                }
                if (newShort.Count > 0)
                    database.AddShortCuts(TreeNode, newShort);
                foreach (var pair in short2Move)
                {
                    // The AiFavorites flag of each source category is passed on so the service can
                    // treat those categories differently.
                    database.DbService.MoveShortCuts(TreeNode.DbIndex, pair.Key, pair.Value, sourceCategories[pair.Key] is AiFavorites);
                }
                foreach (var pair in short2Move2Shortcuts)
                {
                    database.DbService.RemoveShortCuts(pair.Value, pair.Key, sourceCategories[pair.Key] is AiFavorites);
                }
                // Resets the listener's time after the batch of direct service calls.
                database.DbListener?.ResetTime();

            }
            // When the target is showing in the list view, the dropped items are inserted there as
            // clones, and each clone is padded with empty subitems up to the view's column count.
            // The first inserted item is scrolled into view.
            if (IsThisNodeCurrent())
            {
                List<ListItemBase> items = new List<ListItemBase>(dragDropData.ListItems.Count);
                var columnCount = Tree.ListView.Columns.Count;
                foreach (ListViewItem item in dragDropData.ListItems)
                {
                    if (item == null)
                        continue;
                    var listViewItem = (ListItemBase)item.Clone();
                    while (columnCount > listViewItem.SubItems.Count)
                        listViewItem.SubItems.Add(string.Empty);
                    items.Add(listViewItem);
                }
                Tree.ListView.ResetItemsData(items.ToList());
                var insertedItems = Tree.ListView.InsertItems(items, true, true, true);
                if (insertedItems.Count > 0)
                    insertedItems[0].EnsureVisible();
            }
            else if (dragDropData.Node is Favorites && IsDropNodeCurrent(dragDropData) && action == Operation.Move)
            {
                // After a move out of a Favorites node that is showing, the dragged items are
                // deselected and removed from the source tree's list view, inside one
                // Begin/EndUpdate pair.
                if (parentTree != null)
                {
                    parentTree.ListView.BeginUpdate();
                    foreach (ListViewItem item in dragDropData.ListItems)
                    {
                        item.Selected = false;
                    }
                    parentTree.ListView.Items.Remove(dragDropData.ListItems.ToArray(), true, false);
                    parentTree.ListView.EndUpdate();
                }
            }
            else if (dragDropData.Node != null && dragDropData.Node.Equals(Tree.ListView.CurrentNode))
            {
                // When the source node is showing, only the item data is reset and the rows stay
                // in place.
                Tree.ListView.ResetItemsData(dragDropData.ListItems.Cast<ListItemBase>().ToList());
            }
            // Runs on the list view's thread, because the drop may be handled off that thread; it
            // refreshes each item's Categories flag from its current categories.
            Tree.ListView.InvokeIfNeeded(() =>
            {
                var items = dragDropData.ListItems.Cast<ListItemBase>().ToList();
                foreach (ListItemBase item in items)
                {
                    item.ItemData.UpdateFlag(ItemControlType.Categories, item.ItemData.HasCategories, true);
                }
            });
            // Finishes the update that ResetItemsData started for the source view and repaints its
            // whole client area.
            if (dragDropData.Node != null && dragDropData.Node.Equals(Tree.ListView.CurrentNode))
            {
                Tree.ListView.InvokeIfNeeded(() =>
                {
                    Tree.ListView.EndUpdateRefresh(true);
                    Tree.ListView.Invalidate(Tree.ListView.ClientRectangle);
                });
            }

        }

        /// <summary>
        /// Groups list items by their parent folder. Items whose parent index equals oldParent's,
        /// or is below 1 (not stored), go under oldParent. Other parents are matched by DbIndex
        /// among keys already found, and only then loaded from the database, so one parent id maps
        /// to one key. Items whose parent cannot be loaded, and items that are not IDataBaseItem,
        /// are dropped.
        /// </summary>
        protected Dictionary<FolderBase, List<ListViewItem>> GetParentNodes(FolderBase oldParent,
                                                                            IEnumerable<ListViewItem> items)
        {
            TreeDataBase database = GetDatabase();
            Dictionary<FolderBase, List<ListViewItem>> dict = new Dictionary<FolderBase, List<ListViewItem>>();
            foreach (ListViewItem listViewItem in items)
            {
                if (!(listViewItem is IDataBaseItem shellItem))
                    continue;
                if (oldParent.DbIndex == shellItem.ParentDbIndex)
                {
                    if (dict.ContainsKey(oldParent))
                    {
                        dict[oldParent].Add(listViewItem);
                    }
                    else
                    {
                        dict.Add(oldParent, new List<ListViewItem> { listViewItem });
                    }
                }
                else if (shellItem.ParentDbIndex < 1)
                {
                    if (dict.ContainsKey(oldParent))
                    {
                        dict[oldParent].Add(listViewItem);
                    }
                    else
                    {
                        dict.Add(oldParent, new List<ListViewItem> { listViewItem });
                    }
                }
                else
                {
                    // Searching the existing keys first avoids loading the same parent twice as
                    // different instances, which would create duplicate dictionary keys.
                    FolderBase? key = dict.Keys.FirstOrDefault(node => node.DbIndex == shellItem.ParentDbIndex);
                    if(key == null)
                        key = database.GetNode(shellItem.ParentDbIndex);
                    if (key != null)
                    {
                        if (dict.ContainsKey(key))
                        {
                            dict[key].Add(listViewItem);
                        }
                        else
                        {
                            dict.Add(key, new List<ListViewItem> { listViewItem });
                        }
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Existing directories become folder nodes under the target, both in the tree and in the
        /// database. All other paths become shortcuts of the target category and are shown in the
        /// list view if the target is currently displayed.
        /// </summary>
        private void FilesDrop(IDataObject dragData)
        {
            TreeDataBase database = GetDatabase();
            if (database.ReadOnly)
                return;
            var items = (string[])dragData.GetData(DataFormats.FileDrop)!;
            List<string> files = new List<string>();
            // Tree updates are batched so several folders are added with a single redraw.
            Tree.BeginUpdate();
            foreach (string item in items)
            {
                if (AssetDirectory.Exists(item))
                {
                    var node = MakeNode(ShellObject.FromParsingName(item), Tree.Type);
                    if (node != null)
                    {
                        GetNodes()?.AddNode(node);
                        database.AddNode(node, false);
                    }
                }
                else
                {
                    files.Add(item);
                }
            }
            Tree.EndUpdate();
            if (files.Count > 0)
            {
                // Shortcuts are stored even for paths that produce no list item below; only the
                // display is filtered.
                database.AddShortCuts(TreeNode, files);
                if (IsThisNodeCurrent())
                {
                    var addedInfo = new List<ListItemBase>(files.Count);
                    foreach (var file in files)
                    {
                        var listViewItem = Tree.ListView.CreateListItem((file));
                        // Paths that cannot be resolved to a shell object are not displayed.
                        if (listViewItem.Shell != null)
                            addedInfo.Add(listViewItem);
                    }
                    Tree.ListView.ResetItemsData(addedInfo.ToList());
                    var insertedItems = Tree.ListView.InsertItems(addedInfo, true, true, true);
                    if (insertedItems.Count > 0)
                        insertedItems[0].EnsureVisible();
                }
            }
        }

        /// <summary>
        /// Returns the node itself unless it is an AiFavorites, or a Catalog that is not Favorites.
        /// Such a node is rebuilt as a Favorites tree with the same Text and DbIndex, and the id of
        /// every converted node is recorded in convertNodes, depth first.
        /// </summary>
        protected static FolderBase ConvertNode(FolderBase node, ref List<long> convertNodes)
        {
            if (!(node is AiFavorites) && (node is Favorites || !(node is Catalog)))
                return node;
            var copy = new Favorites(node.Text) { DbIndex = node.DbIndex };
            convertNodes.Add(node.DbIndex);
            foreach (TreeNode n in node.Nodes)
            {
                if (!(n is FolderBase childNode))
                {
                    // Children are cloned rather than reused, because a WinForms TreeNode that
                    // already belongs to a collection cannot be added to another.
                    copy.Nodes.Add((TreeNode)n.Clone());
                    continue;
                }
                FolderBase newNode = ConvertNode(childNode, ref convertNodes);
                // An unconverted folder child is the original instance, so it is cloned for the
                // same reason.
                if (newNode == childNode)
                {
                    newNode = (FolderBase)childNode.Clone();
                }
                copy.Nodes.Add(newNode);
            }
            
            return copy;
        }

        /// <summary>
        /// Removes the items' links to this category and to all its subcategories, after asking the
        /// user unless silent is set. isCancel is set when the user declines or nothing matched; a
        /// read-only database returns without setting it.
        /// </summary>
        public override void DeleteItems(List<ListItemBase> items, ref bool isCancel, bool silent = false)
        {
            if (items.Count < 1)
                return;
            if (!silent)
            {
                // One item shows its tooltip text in the question; several items show only their
                // count.
                string message = items.Count == 1
                                     ? Resources.CategoriesDragDrop_RemoveLinkQuestion + "\n\n" +
                                       items.First().ToolTipText
                                     : string.Format(Resources.CategoriesDragDrop_RemoveLinksQuestionFormat,
                                                     items.Count);
                string nodeTypeName = TreeNode is Favorites ? Resources.DragDrop_CategoryFallback : TreeNode.GetType().Name;
                DialogResult result = MessageBox.Show(Tree.FindForm(), message,
                                                      string.Format(
                                                          Resources.CategoriesDragDrop_DeleteLinkCaptionFormat,
                                                          nodeTypeName),
                                                      MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.No)
                {
                    isCancel = true;
                    return;
                }
            }
            TreeDataBase database = GetDatabase();
            if (database.ReadOnly)
                return;

            // The ids of this category and, when flagged, every subfolder form the set of
            // categories whose links are removed.
            List<FolderBase> nodes = new List<FolderBase> { TreeNode };
            if (TreeNode.Flags.HasFlag(NodeFlags.ContainsSubDirectories))
                nodes.AddRange(TreeNode.GetAllSubNodes().OfType<FolderBase>());
            HashSet<long> ids = nodes.Select(node => node.DbIndex).ToHashSet();

            Dictionary<long, List<string>> toRemove = new Dictionary<long, List<string>>();
            HashSet<ListItemBase> lItems = new HashSet<ListItemBase>();
            foreach (ListItemBase item in items)
            {
                if (item.ItemData.Categories == null || item.ItemData.Categories.Length == 0)
                {
                    continue;
                }
                foreach (CategoriesData category in item.ItemData.Categories)
                {
                    if (!ids.Contains(category.ID))
                        continue;
                    // Item names are grouped per category id so each category needs one service
                    // call. An item linked to several categories in the set appears in each group,
                    // but the HashSet keeps it once for removal from the view.
                    if (!toRemove.ContainsKey(category.ID))
                    {
                        toRemove.Add(category.ID, new List<string> { item.Name });
                    }
                    else
                        toRemove[category.ID].Add(item.Name);

                    lItems.Add(item);
                }
            }
            // When none of the items is linked to these categories, nothing is changed and the
            // user is informed unless silent is set.
            if (toRemove.Count == 0)
            {
                if (!silent)
                {
                    MessageBox.Show(Tree.FindForm(), Resources.CategoriesDragDrop_NoLinksToRemove,
                                    string.Format(Resources.CategoriesDragDrop_DeleteLinkCaptionFormat,
                                                  TreeNode is Favorites
                                                      ? Resources.DragDrop_CategoryFallback
                                                      : TreeNode.GetType().Name),
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                isCancel = true;
                return;
            }
            foreach (var pair in toRemove)
            {
                // The matching node is looked up by id to pass its AiFavorites flag; every key
                // comes from ids, so the lookup always finds a node.
                database.DbService.RemoveShortCuts(pair.Value, pair.Key, nodes.First(node => node.DbIndex == pair.Key) is AiFavorites);
            }
            database.DbListener?.ResetTime();
            // The list view is taken from the first item attached to one. Drawing is suspended
            // during removal and resumed in finally, so an exception cannot leave the view frozen.
            var listView = items.FirstOrDefault(item => item?.ListView != null)?.ListView;
            listView?.BeginUpdate();
            if(listView != null)
                listView.SuspendDrawing();
            try
            {
                foreach (ListItemBase listBase in lItems)
                {
                    listBase?.Remove();
                }
            }
            finally
            {
                if(listView != null)
                    listView.ResumeDrawing(false);
                listView?.EndUpdate();
            }
        }
    }
}
