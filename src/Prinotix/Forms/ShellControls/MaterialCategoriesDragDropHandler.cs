/*
 * Handles drag and drop onto one material categories node, and deletion of materials from it,
 * keeping the tree view, the list view and the tree database in step. HandleDrop calls
 * GetDragDropEffect, which calls IsValidDropTarget; a Scroll effect from that chain means the drop
 * is refused and becomes None. Dragged folders go through DragDataDrop, which moves or copies
 * nodes in the tree and the database. Dragged list items go through CopyListItems, which links
 * materials to this category, registers material library contents first and writes one cache
 * library file per material through the Autodesk.Max API. DeleteItems asks for confirmation unless
 * silent, deletes material rows grouped by owning folder, then removes the items from their list
 * view.
 */
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Max;

namespace Prinotix.Forms.ShellControls
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Drop handler bound to one target node (TreeNode) in one asset tree; base-class helpers such
    /// as GetNodes, GetDatabase, GetNode and GetParentNodes are used throughout.
    /// </summary>
    public sealed class MaterialCategoriesDragDropHandler : CategoriesDragDropHandler
    {
        public MaterialCategoriesDragDropHandler(TreeviewAsset tree, FolderBase treeNode) : base(tree, treeNode)
        {
        }

        /// <summary>
        /// Returns true in only two cases: a list-item copy carrying at least one MaterialListItem,
        /// or a folder drag allowed by IsAllowDragToTargetNode in which every dragged node is
        /// Favorites and no dragged MaterialFolder name already exists in the target's nodes.
        /// </summary>
        public override bool IsValidDropTarget(IDataObject dragData)
        {
            // Do not allow drop data was not from the asset's treeview or not a list item.
            if (dragData.GetDataPresent(typeof(ShellControls.DragData)))
            {
                // GetDataPresent above guarantees data of this type is present, so the cast
                // matches it.
                DragData ddData = (ShellControls.DragData)dragData.GetData(typeof(ShellControls.DragData));

                // Do not allow empty nodes.
                if (!ddData.Nodes.Any())
                    return false;

                // Do not allow drop to same node.
                if (IsDragToSameNode(ddData.Nodes, TreeNode))
                    return false;

                // Do not allow drop scene materials.
                if (ddData.Nodes.Any(node => node is SceneMaterialFolder))
                    return false;

                // List-item drags skip IsAllowDragToTargetNode and the name check; only item types
                // decide.
                if (ddData.IsCopyListItems)
                {
                    // One material is enough; other item types may ride along in the same drag.
                    if (ddData.ListItems.Any(item => item is MaterialListItem))
                        return true;
                }
                else
                {
                    if (!IsAllowDragToTargetNode(ddData.Nodes, TreeNode))
                        return false;

                    foreach (ShellTreeNode node in ddData.Nodes)
                    {
                        if (node is MaterialFolder)
                        {
                            // A name match found by Find rejects the drop, so a folder name cannot
                            // appear twice at that level; a null collection gives no match and no
                            // rejection.
                            var nodes = GetNodes();
                            TreeNode[] found = nodes?.Find(node.Name, false);
                            if (found != null && found.Length > 0)
                                return false;
                        }
                    }

                    // Favorite node only allow material node.
                    if (ddData.Nodes.All(node => node is Favorites))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks run in a fixed order, so the first rule that matches wins: refused drops give
        /// Scroll, recent assets Copy, catalogs Copy or Move, non-favorite nodes Link, and
        /// favorites Copy or Move.
        /// </summary>
        public override DragDropEffects GetDragDropEffect(IDataObject dragData)
        {
            if (!IsValidDropTarget(dragData))
                return DragDropEffects.Scroll;

            if (!dragData.GetDataPresent(typeof(DragData)))
                return DragDropEffects.Link;

            DragData ddData = (DragData)dragData.GetData(typeof(DragData));
            ShellTreeNode[] nodes = ddData.Nodes;

            // Recent Asset only copy are support.
            if (nodes.Any(node => node is RecentAssets))
                return DragDropEffects.Copy;

            // Example: a catalog node dragged together with a node whose Parent is a catalog both
            // match here.
            if (nodes.All(node => node is Catalog || node.Parent is Catalog))
            {
                // Copy catalog to categories to generate preview materials thumbnail.
                // Do not copy catalog when in not in copy mode.
                if (Control.ModifierKeys == Keys.Control)
                    return DragDropEffects.Copy;

                // Control must be the only modifier held, because the check is an equality;
                // Ctrl+Shift therefore gives Move.
                return DragDropEffects.Move;
            }

            // A Favorites root with a null Parent passes, but a Favorites node nested under a
            // non-favorite parent still gets Link.
            if (nodes.Any(node => !(node is Favorites) || (node.Parent != null && !(node.Parent is Favorites))))
            {
                // Do not allow move node from info
                return DragDropEffects.Link;
            }

            if (Control.ModifierKeys == Keys.Control)
                return DragDropEffects.Copy;

            return DragDropEffects.Move;
        }

        public override DragDropEffects HandleDrop(IDataObject dragData)
        {
            DragDropEffects action = GetDragDropEffect(dragData);
            // Scroll is only the internal refusal signal; callers receive None and nothing is
            // changed.
            if (action == DragDropEffects.Scroll)
                return DragDropEffects.None;

            // Do not know why but we have to do this check
            DragDropData.GetPreferredEffect(dragData, ref action);

            // Listeners are notified before any tree or database change is made.
            OnHandleDrop(this);

            // Without DragData the chosen effect is still returned although nothing is changed.
            if (dragData.GetDataPresent(typeof(DragData)))
            {
                DragDataDrop(dragData, action);
            }
            return action;
        }

        /// <summary>
        /// Applies the final effect to every dragged node; moved nodes are collected so the
        /// selection can be restored once the loop ends.
        /// </summary>
        private void DragDataDrop(IDataObject dragData, DragDropEffects action)
        {
            DragData ddData = (DragData)dragData.GetData(typeof(DragData));
            ShellTreeNode[] nodes = ddData.Nodes;

            // Computed before any node is moved or removed, while the dragged nodes are still in
            // place.
            bool restoreSelection = IsDraggedSelection(action, nodes);

            List<ShellTreeNode> moveNodes = new List<ShellTreeNode>();
            foreach (ShellTreeNode shellTreeNode in nodes)
            {
                TreeviewAsset parentTree = GetDropNodeParent(shellTreeNode);

                // Link drops are treated as copies here, since anything but Move maps to
                // CopyMaterial.
                Operation operationType = action == DragDropEffects.Move
                                ? Operation.MoveMaterial
                                : Operation.CopyMaterial;
                // For list-item drags each pass hands the whole DragData to CopyListItems and
                // skips the folder logic.
                if (ddData.IsCopyListItems)
                {
                    CopyListItems(ddData, parentTree, operationType);
                    continue;
                }

                // Every dragged node is assumed to be a FolderBase; any other node type throws
                // InvalidCastException.
                FolderBase shellTreeFolder = (FolderBase)shellTreeNode;
                TreeDataBase dataBase = GetDatabase();
                // Filled by ConvertNode through ref with the material IDs that belong to the
                // converted node.
                List<long> ids = new List<long>();

                switch (action)
                {
                    case DragDropEffects.Move:
                        {
                            shellTreeFolder = GetNode(shellTreeFolder);
                            FolderBase newNode = ConvertNode(shellTreeFolder, ref ids);

                            // Add new node to tree view.
                            newNode = (FolderBase)GetNodes().MoveNode(newNode, newNode.Name);
                            // MoveNode may hand back the same instance; removing it then would
                            // detach the moved node, so only a different instance leads to removal
                            // of the old one.
                            if (!ReferenceEquals(newNode, shellTreeFolder))
                            {
                                // Remove old node in tree view
                                shellTreeFolder.Remove();
                            }

                            moveNodes.Add(newNode);
                            // A node with no database row (DbIndex below 1) is inserted instead of
                            // moved, and the catalog reset below is skipped.
                            if (newNode.DbIndex < 1)
                            {
                                // Add new node database.
                                dataBase.AddNode(newNode, true);
                                continue;
                            }

                            // Move node in database.
                            string insertSql = null;
                            dataBase.MoveNode(newNode, insertSql);
                            if (!(shellTreeFolder is Favorites) && shellTreeFolder is Catalog)
                            {
                                // Update material seen to default.
                                string idIn = string.Join(",", ids);
                                // For a catalog source, the materials collected into ids by
                                // ConvertNode are reset with DirectoryType set to 3. Example: ids 4
                                // and 9 give "IN(4,9)". An empty ids list would give "IN()".
                                string seenSql = $"UPDATE {VelroRen.Core.Types.Tables.directory} SET {Column.DirectoryType}={3} WHERE {Column.ID} IN({idIn});";
                                dataBase.UpdateTable(seenSql);
                            }
                        }
                        break;

                    case DragDropEffects.Copy:
                    // Link drops take the copy path.
                    case DragDropEffects.Link:
                        {
                            // Convert to node
                            shellTreeFolder = GetNode(shellTreeFolder);
                            FolderBase newNode = ConvertNode(shellTreeFolder, ref ids);

                            // Add new node to tree view.
                            bool added = false;
                            var nodeColle = GetNodes();
                            // CopyNode reports through added whether it inserted anything; a null
                            // collection leaves copiedNode null.
                            var copiedNode = nodeColle?.CopyNode(newNode, ref added);

                            // Nothing is written to the database unless a FolderBase copy was
                            // really added to the tree.
                            if (!(copiedNode is FolderBase newCopyNode) || !added)
                                continue;

                            // Update materials front new folder node index.
                            newCopyNode.DbIndex = newNode.DbIndex;
                            // If the database copy fails the new tree node is removed, so tree and
                            // database do not diverge.
                            if (dataBase.CopyNode(newCopyNode))
                            {
                                newCopyNode.RaiseNodeCopied(shellTreeFolder);
                            }
                            else
                            {
                                // Remove added node to tree view when not support copy.
                                newCopyNode.Remove();
                            }
                        }
                        break;
                }
            }
            // Runs once after all nodes are handled, using only the moved nodes; copies never take
            // part.
            RestoreSelection(restoreSelection, moveNodes);
        }

        /// <summary>
        /// Groups the dragged list items by owning folder and links them to TreeNode in the
        /// database, then updates whichever list view shows the source or the target.
        /// </summary>
        private void CopyListItems(DragData dragDropData,
            TreeviewAsset parentTree,
            Operation action)
        {
            TreeDataBase treeDataBase = GetDatabase();
            bool addedToDb = false;
            // The drag source node must be a FolderBase; the map key is the folder that owns each
            // group of items.
            Dictionary<FolderBase, List<ListViewItem>> treeItemMap = GetParentNodes((FolderBase)dragDropData.Node, dragDropData.ListItems);
            if (dragDropData.Node is Favorites)
            {
                // Dragged from favorite.
                foreach (KeyValuePair<FolderBase, List<ListViewItem>> keyValuePair in treeItemMap)
                {
                    if (action == Operation.MoveMaterial)
                    {
                        // Move favorite datas.
                        treeDataBase.MoveMaterialShortCuts(TreeNode, keyValuePair.Key, keyValuePair.Value.Cast<MaterialListItem>().ToList());
                    }
                    else
                    {
                        // Add new dataset.
                        treeDataBase.AddMaterialsToCategories(TreeNode, keyValuePair.Value.Cast<MaterialListItem>().ToList());
                        // Records that new rows now exist, so their IDs are looked up again when
                        // the list view is filled below.
                        addedToDb = true;
                    }
                }
            }
            else
            {
                // Dragged from another node.
                List<FolderBase> removeNodes = new List<FolderBase>();
                foreach (KeyValuePair<FolderBase, List<ListViewItem>> keyValuePair in treeItemMap)
                {
                    List<MaterialListItem> matItems = keyValuePair.Value.Cast<MaterialListItem>().ToList();

                    // When drag a material library folder, add it's material to database first.
                    if (keyValuePair.Key is MaterialLibrary materialNode)
                    {
                        // Runs before AddMaterialsToCategories so the library node and its
                        // materials have database rows before they are linked to this category.
                        AddMaterialsToDatabase(materialNode, matItems, treeDataBase);
                    }
                    else
                        removeNodes.Add(keyValuePair.Key);

                    treeDataBase.AddMaterialsToCategories(TreeNode, matItems);
                }
                // Removed after the loop, because a Dictionary cannot be changed while it is being
                // enumerated.
                foreach (FolderBase removeNode in removeNodes)
                {
                    treeItemMap.Remove(removeNode);
                }

                // Only material library groups are left, so cache files are written only for
                // materials from libraries.
                if (treeItemMap.Count > 0)
                {
                    // Save material library
                    using (IMtlBaseLib materialLibrary = GlobalInterface.Instance.MtlBaseLib.Create())
                    using (IInterface9 coreInterface = GlobalInterface.Instance.UtilGetCOREInterface9())
                    {
                        foreach (KeyValuePair<FolderBase, List<ListViewItem>> keyValuePair in treeItemMap)
                        {
                            List<MaterialListItem> matItems = keyValuePair.Value.Cast<MaterialListItem>().ToList();
                            foreach (MaterialListItem item in matItems)
                            {
                                // A blank cache path skips the item without saving anything.
                                string libFile = MaterialDependents.GetCacheMatLibFile(item, keyValuePair.Key.DbIndex);
                                if (string.IsNullOrWhiteSpace(libFile))
                                    continue;

                                // The stored handle is widened through ulong to UIntPtr; handles
                                // that do not resolve to an IMtlBase are skipped.
                                using (IAnimatable animatable = GlobalInterface.Instance.Animatable.GetAnimByHandle((UIntPtr)(ulong)item.MaterialInfo.AnimHandle))
                                {
                                    if (animatable is IMtlBase materialBase)
                                    {
                                        // Each material is added alone to an empty library, saved,
                                        // and removed again, so every cache file holds exactly one
                                        // material and the host's current library is left unchanged.
                                        materialLibrary.Add(materialBase);
                                        coreInterface.SaveMaterialLib(libFile, materialLibrary);
                                        materialLibrary.Remove(materialBase);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Exactly one view update runs: insert clones when the target is shown, remove moved
            // favorites from the source view, or refresh when the source itself is shown.
            if (IsThisNodeCurrent())
            {
                List<ListItemBase> items = new List<ListItemBase>(dragDropData.ListItems.Count);

                foreach (ListViewItem item in dragDropData.ListItems)
                {
                    if (item is MaterialListItem matItem)
                    {
                        // A clone is inserted, so the source item stays in its own view.
                        MaterialListItem listItem = (MaterialListItem)matItem.Clone();
                        if (addedToDb)
                        {
                            // Get added item index.
                            long? newMatID = treeDataBase.GetDbService().GetMaterialItemID(matItem.MaterialInfo.CustAttrib, TreeNode.DbIndex);
                                if (newMatID != null)
                            {
                                listItem.DbIndex = newMatID.Value;
                            }
                        }
                        else
                        {
                            listItem.DbIndex = matItem.DbIndex;
                        }

                        if (matItem.Thumbnail != null)
                        {
                            // HasFlag with the combined value needs both flags set; otherwise a
                            // cache preview also lets the clone share the source thumbnail.
                            if (matItem.HasThumbnail.HasFlag(Prinotix.Thumbnail.ThumbFlag.ShrinkToFit | Prinotix.Thumbnail.ThumbFlag.KeepAspectRatio) ||
                                matItem.ItemData.GetPreviewType(System.Drawing.Size.Empty) == ThumbType.FromCache)
                            {
                                // Use thumbnail of original node as preview.
                                listItem.Thumbnail = matItem.Thumbnail;
                            }
                        }
                        items.Add(listItem);
                    }
                }

                // UpdateCategory below runs on every clone, inserted or not, while only the first
                // inserted item is scrolled into view.
                List<ListItemBase> insertedItems = Tree.ListView.InsertItems(items, true, true, true);
                foreach (ListItemBase item in items)
                {
                    UpdateCategory(item);
                }
                if (insertedItems.Count > 0)
                {
                    // Update item in listview.
                    insertedItems[0].EnsureVisible();
                }
            }
            else if (dragDropData.Node is Favorites && IsDropNodeCurrent(dragDropData) && action == Operation.MoveMaterial)
            {
                // Drap material from base node, remove it from view in cut mode.
                if (parentTree != null)
                {
                    // Updates are batched, and items are deselected before removal from the source
                    // view.
                    parentTree.ListView.BeginUpdate();
                    foreach (ListViewItem item in dragDropData.ListItems)
                    {
                        item.Selected = false;
                    }
                    parentTree.ListView.Items.Remove(dragDropData.ListItems.ToArray(), true);

                    parentTree.ListView.EndUpdate();
                }
            }
            else if (dragDropData.Node.Equals(Tree.ListView.CurrentNode))
            {
                // Same node. Refresh thumbnail in preview mode.
                foreach (ListViewItem lv in dragDropData.ListItems)
                {
                    // A non-ListItemBase gives null here, which UpdateCategory ignores.
                    var mi = lv as ListItemBase;
                    UpdateCategory(mi);
                }
                // The refresh is marshalled to the list view's thread when needed.
                Tree.ListView.InvokeIfNeeded(() =>
                {
                    Tree.ListView.EndUpdateRefresh(true);
                    Tree.ListView.Invalidate(Tree.ListView.ClientRectangle);
                });
            }
        }

        /// <summary>
        /// Gives custom attributes to materials that lack a row or an attribute, saves the library
        /// if any changed, ensures the library node has a row, then adds only those materials.
        /// </summary>
        private void AddMaterialsToDatabase(MaterialLibrary materialNode, List<MaterialListItem> matItems, TreeDataBase treeDataBase)
        {
            //Check material has custom attribute.
            IEnumerable<MaterialListItem> items = matItems.Select(matItem => matItem).Where(matItem => matItem.DbIndex < 1 || matItem.MaterialInfo.CustAttrib == 0);
            // The Where query is materialized once, so it is not evaluated again for the loop, the
            // Length check and AddMaterials.
            MaterialListItem[] matListItems = items as MaterialListItem[] ?? items.ToArray();
            foreach (MaterialListItem item in matListItems)
            {
                // Add custom attribute to material.
                int materialID = MaxScript.OnMaterialAttribute(Tree.ListView, item.MaterialInfo.AnimHandle, AttributeEventArgs.Action.GetDbIndex, materialNode.Name, -1);
                // Only a positive ID from MaxScript is stored; other results leave CustAttrib
                // unchanged.
                if (materialID > 0)
                {
                    item.MaterialInfo.CustAttrib = materialID;
                }
            }
            // Save material library if newly added custom attribute.
            if (matListItems.Length > 0)
            {
                // Save material libraly to set custom attribute.
                MaxScript.OnSaveMaterialLibrary(materialNode.AnimHandle, materialNode.Name, true);
            }

            // A DbIndex still below 1 after AddNode is treated as failure and throws, after any
            // library save above has already happened.
            treeDataBase.AddNode(materialNode, false);
            if (materialNode.DbIndex < 1)
                throw new InvalidDataException($"{Logging.GetCurrentMethod()} can't add material node {materialNode} to database");

            // Example: of three items where only one has DbIndex 0, just that one item is passed
            // here.
            treeDataBase.AddMaterials(matListItems, materialNode, Prinotix.MaxOps.Scene.Renderers.MeditRend);
        }
        /// <summary>
        /// Does nothing for a null item or a target without a database row; only Favorites targets
        /// get the flag change.
        /// </summary>
        private void UpdateCategory(ListItemBase item)
        {
            if (item == null)
                return;

            if (TreeNode == null || TreeNode.DbIndex < 1)
                return;

            // Copy catalog items default is not seen. Change to seen when dragged in categories.
            if (TreeNode is Favorites)
            {
                item.ItemData.UpdateFlag(ItemControlType.ATTACH_IMAGE_SEASONS, ItemFlag.Yes, true);
            }
        }

        /// <summary>
        /// An empty list returns at once without touching isCancel; otherwise rows are deleted
        /// first and list items removed afterwards.
        /// </summary>
        public override void DeleteItems(List<ListItemBase> items, ref bool isCancel, bool silent = false)
        {
            if (items.Count < 1)
                return;

            if (!silent)
            {
                // The check is for the exact type, so a subclass of Favorites shows its own type
                // name.
                string treeNodeName = (TreeNode).GetType() == typeof(Favorites)
                    ? Resources.DragDrop_CategoryFallback
                    : (TreeNode).GetType().Name;
                string deleteMessage;
                // One item names its ToolTipText; more than one shows the count instead.
                if (items.Count == 1)
                {
                    deleteMessage = string.Format(
                                Resources.MaterialCategoriesDragDrop_DeleteMaterialQuestionFormat,
                                treeNodeName,
                                items.First().ToolTipText);
                }
                else
                {
                    deleteMessage = string.Format(
                                Resources.MaterialCategoriesDragDrop_DeleteMaterialsQuestionFormat,
                                items.Count,
                                treeNodeName);
                }

                string caption = string.Format(
                    Resources.MaterialCategoriesDragDrop_DeleteMaterialCaptionFormat,
                    treeNodeName);

                DialogResult result = MessageBox.Show(Tree.FindForm(), deleteMessage,
                    caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                // Answering No marks the operation cancelled and deletes nothing.
                if (result == DialogResult.No)
                {
                    isCancel = true;
                    return;
                }
            }

            TreeDataBase treeDataBase = GetDatabase();
            Dictionary<FolderBase, List<ListViewItem>> parentMap = GetParentNodes(TreeNode, items);
            foreach (KeyValuePair<FolderBase, List<ListViewItem>> keyValue in parentMap)
            {
                // Rows are deleted per owning folder, so each ParentId is matched only with its own
                // item IDs.
                IEnumerable<long> ids = keyValue.Value.Cast<MaterialListItem>().Select(item => item.DbIndex);

                // Delete query
                string cmd = $"DELETE FROM {VelroRen.Core.Types.Tables.material}" +
                    $" WHERE {VelroRen.Core.Types.Tables.material}.{Column.ParentId}={keyValue.Key.DbIndex}" +
                    $" AND {VelroRen.Core.Types.Tables.material}.{Column.ID} IN ({string.Join(",", ids)})";
                // Example: items 5 and 7 owned by folder 2 give WHERE ParentId=2 AND ID IN (5,7),
                // and the lazy ids sequence is read only by string.Join.
                treeDataBase.UpdateTable(cmd);
            }

            // The view is taken from the first item still attached to a list view; if there is
            // none, items are removed without suspending drawing.
            ListView view = items.FirstOrDefault(item => item?.ListView != null)?.ListView;
            view?.BeginUpdate();
            view?.SuspendDrawing();
            // Drawing and updating resume even if a removal throws.
            try
            {
                foreach (ListItemBase item in items)
                {
                    item?.Remove();
                }
            }
            finally
            {
                view?.ResumeDrawing(false);
                view?.EndUpdate();
            }
        }
    }
}
