/*
 * Keeps back and forward lists of visited folder locations for a shell tree and list view, and
 * helpers that save and restore tree expansion and list selection. Entries are PathInfo values
 * with the newest at index 0, matched by shell path, then full path, then database id, then node.
 * Ordinary navigation goes through the four-argument HistoryNavigate, which pushes the node being
 * left onto Back. Back and forward steps use the three-argument overload, which moves the current
 * node to the opposite list, locates and selects the target tree node, and raises Navigate. The
 * shared _navigation flag makes the recording overload ignore calls made while a step runs or
 * Navigate is being raised.
 */
using Prinotix.Classes;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using VelroRen.Core.Types;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace Prinotix.Manager.Settings
{
    /// <summary>
    /// Provides tracking of Treeview Navigation History.
    /// </summary>
    public class History
    {
        /// <summary>
        /// Set while a back/forward step runs or while Navigate is raised. While it is true the
        /// recording HistoryNavigate overload returns at once, so node selections made during those
        /// calls are not pushed as new history.
        /// </summary>
        private bool _navigation;
        private List<PathInfo> _back;
        private List<PathInfo> _forward;
        /// <summary>
        /// Cap used by HistoryTrim, which removes indexes above this value, so each list keeps at
        /// most 21 entries (indexes 0 to 20).
        /// </summary>
        private const int MAX_HISTORY_PATHS = 20;
        /// <summary>
        /// Upper bound on the entries GetExpandedPaths returns; CollectExpanded stops adding once
        /// 300 paths are collected.
        /// </summary>
        public const int MAX_EXPANDED_PATHS = 300;
        /// <summary>
        /// Registered trees searched by the back/forward step when a location is not in the list
        /// view's own tree; only trees of the same category as that tree are tried.
        /// </summary>
        private readonly List<TreeviewAsset> _treeviewAssets = new List<TreeviewAsset>();

        /// <summary>
        /// Raised with the list view as sender after a recorded or back/forward navigation, and by
        /// Clear with a null sender, so handlers must accept a null sender.
        /// </summary>
        public event EventHandler<EventArgs> Navigate;

        public History()
        {
            Back = new List<PathInfo>();
            Forward = new List<PathInfo>();
            Navigate = null;
            _navigation = false;
        }

        /// <summary>
        /// Seeds LastPath. With the parameterless constructor LastPath stays default(PathInfo),
        /// which has no paths, id or node and so equals no entry; the first recorded navigation
        /// then replaces it.
        /// </summary>
        public History(PathInfo lastPath)
            : this()
        {
            LastPath = lastPath;
        }

        public List<PathInfo> Back
        {
            get => _back;
            private set => _back = value;
        }

        public List<PathInfo> Forward
        {
            get => _forward;
            private set => _forward = value;
        }

        public void AddTreeView(TreeviewAsset tree)
        {
            _treeviewAssets.AddUnique(tree);
        }

        private TreeviewAsset[] GetTreeByCategory(AssetCategory type)
        {
            return _treeviewAssets.Where(asset => asset.Type == type).ToArray();
        }

        /// <summary>
        /// Location most recently navigated to. The recording overload updates it only when a
        /// Navigate handler is attached, the back/forward step only when the target was found, and
        /// UpdateSelection refreshes its stored names.
        /// </summary>
        public PathInfo LastPath { get; private set; }

        #region History Methods

        /// <summary>
        /// Updates the back and forward histories.
        /// </summary>
        /// <param name="listView"> <see cref="ShellListView"/> that raised the event.</param>
        /// <param name="targetPath"> <see cref="PathInfo"/> object that was selected.</param>
        public void HistoryNavigate(ShellListView listView, ShellTreeNode currentNode, PathInfo targetPath, int[] selectedIndexes)
        {
            // Calls arriving while a back/forward step or a Navigate handler is running are
            // ignored, so the node selections they make are not recorded.
            if (_navigation)
            {
                return;
            }

            // Re-selecting the node already shown records nothing.
            if (targetPath.Equals(currentNode))
            {
                return;
            }

            // Names of the items selected in the location being left; they are stored on its Back
            // entry so that returning there can reselect them.
            var selectedItems = GetSelectedItems(listView, selectedIndexes);
            // currentNode goes to the front of Back. Forward is not cleared; the target is only
            // taken out of both lists below.
            UpdateHistory(ref _back, targetPath, currentNode, selectedItems);
            // Removing the target keeps the location being entered out of its own history, and the
            // trim caps each list.
            HistoryTrim(ref _back, targetPath);
            HistoryTrim(ref _forward, targetPath);

            // Reselects the names stored on targetPath, but only when the list has items and
            // nothing is selected yet.
            RestoreSelection(listView, targetPath);

            // Without subscribers LastPath is left unchanged as well.
            if (Navigate == null)
            {
                return;
            }

            if (!LastPath.Equals(targetPath))
            {
                LastPath = targetPath;
            }

            // The flag covers the handler call, so any navigation the handler triggers is not
            // recorded a second time.
            _navigation = true;
            Navigate(listView, EventArgs.Empty);
            _navigation = false;
        }

        /// <summary>
        /// Updates the selection.
        /// </summary>
        /// <param name="path">The <see cref="PathInfo"/></param>
        /// <param name="selectedNames">The selected names</param>
        public void UpdateSelection(PathInfo path, string[] selectedNames)
        {
            // PathInfo is a struct, so current is a copy. List<PathInfo> also holds copies, which
            // is why each matching slot is overwritten below instead of being edited in place.
            var current = path;

            // Applies the same 100-name limit as the PathInfo constructor: a larger selection is
            // dropped entirely rather than truncated.
            if (selectedNames != null && selectedNames.Length > 100)
            {
                selectedNames = Array.Empty<string>();
            }

            current.SelectedNames = selectedNames ?? Array.Empty<string>();

            if (LastPath.Equals(path))
            {
                LastPath = current;
            }

            // FindIndex updates only the first matching entry in each list. The caller's whole
            // value replaces it, including Node and TreeView, not just the names.
            var forwardIdx = Forward.FindIndex(p => p.Equals(path));
            if (forwardIdx >= 0)
            {
                Forward[forwardIdx] = current;
            }

            var backIdx = Back.FindIndex(p => p.Equals(path));
            if (backIdx >= 0)
            {
                Back[backIdx] = current;
            }
        }


        /// <summary>
        /// Clears the selection
        /// </summary>
        /// <param name="path">The <see cref="PathInfo"/></param>
        public void ClearSelection(PathInfo path)
        {
            UpdateSelection(path, Array.Empty<string>());
        }

        /// <summary>
        /// Updates the back and forward histories.
        /// </summary>
        /// <param name="listView"><see cref="ShellListView"/> that raised the event.</param>
        /// <param name="path"> <see cref="PathInfo"/> object that was selected.</param>
        public void HistoryNavigate(ShellListView listView, PathInfo path, bool navigateBack)
        {
            // Going back, the node being left becomes the newest Forward entry and the target
            // leaves Back; going forward the roles swap. Both lists are trimmed to the cap.
            if (navigateBack)
            {
                UpdateHistory(ref _forward, path, listView.CurrentNode, GetSelectedItems(listView));
                HistoryTrim(ref _back, path);
            }
            else
            {
                UpdateHistory(ref _back, path, listView.CurrentNode, GetSelectedItems(listView));
                HistoryTrim(ref _forward, path);
            }

            // Set for the whole step and reset in finally, even when the private locator rethrows,
            // so selecting the target node cannot push an entry through the recording overload.
            _navigation = true;
            try
            {
                // The private overload selects the target's tree node or navigates the list view
                // straight to it. False means nothing could be found, and every entry with that
                // FullPath is then dropped.
                if (HistoryNavigate(listView, path))
                {
                    LastPath = path;
                    RestoreSelection(listView, path);
                    var handler = Navigate;
                    handler?.Invoke(listView, EventArgs.Empty);
                }
                else
                {
                    // remove the broken history path entry
                    RemoveTreeNode(path.FullPath);
                }
            }
            finally
            {
                _navigation = false;
            }
        }

        /// <summary>
        /// Removes the specified node from the history.
        /// </summary>
        /// <param name="node">The tree node to remove from the navigation history.</param>
        public void RemoveTreeNode(ShellTreeNode node)
        {
            // Uses the ShellTreeNode overload of PathInfo.Equals. Entries therefore match by node,
            // by shell object, by name against ShellPath or by tree path against FullPath.
            Back.RemoveAll(p => p.Equals(node));
            Forward.RemoveAll(p => p.Equals(node));
        }

        /// <summary>
        /// Reselects the names saved on path. Unless ignoreSelection is set, an existing selection
        /// in the list wins and nothing is changed. The saved names come from ListViewItem.Name,
        /// which is the key Items.Find searches.
        /// </summary>
        public static void RestoreSelection(ShellListView listView, PathInfo path, bool ignoreSelection = false)
        {
            if (path.SelectedNames == null || listView?.Items == null || listView.Items.Count <= 0)
            {
                return;
            }

            if (!ignoreSelection && listView.SelectedIndices.Count > 0)
            {
                return;
            }

            foreach (var name in path.SelectedNames)
            {
                // Names that are already selected are skipped, so repeated restores do not add
                // duplicate indices.
                if (listView.SelectedShellItems.Any(itm => itm.Name == name))
                {
                    continue;
                }

                // Find with false searches item keys (Name) only, not subitem text, and only the
                // first match is used.
                var found = listView.Items.Find(name, false);
                if (found.Length == 0)
                {
                    continue;
                }

                // An item no longer attached to a list, or an index outside the current item
                // range, ends the whole restore instead of moving on to the next name.
                if (found[0].ListView == null)
                {
                    break;
                }
                var listIdx = found[0].Index;
                if (listIdx < 0 || listView.Items.Count <= listIdx)
                {
                    break;
                }

                listView.SelectedIndices.Add(listIdx);
                listView.Items[listIdx].Focused = true;
                listView.Items[listIdx].Selected = true;

                // Only the item for the last stored name is scrolled into view.
                if (name == path.SelectedNames.Last())
                {
                    listView.Items[listIdx].EnsureVisible();
                }
            }
        }

        /// <summary>
        /// Removes the tree node.
        /// </summary>
        /// <param name="path">The path.</param>
        private void RemoveTreeNode(string path)
        {
            // Compares FullPath with ordinal string equality rather than AssetPath.IsPathEquals,
            // so only entries whose FullPath text matches exactly are removed.
            Back.RemoveAll(p => p.FullPath.Equals(path));
            Forward.RemoveAll(p => p.FullPath.Equals(path));
        }

        /// <summary>
        /// Updates the backward and forward history.
        /// </summary>
        /// <param name="pathInfoList">The path info list to remove item from.</param>
        /// <param name="targetPath">The tagert info.</param>
        /// <param name="currentNode">The current node.</param>
        /// <param name="selectedItems">The selected items.</param>
        private void UpdateHistory(ref List<PathInfo> pathInfoList, PathInfo targetPath, ShellTreeNode currentNode, string[] selectedItems)
        {
            // Without a current node there is nothing to record, and the list is left untouched.
            if (currentNode is null)
            {
                return;
            }

            // Earlier entries for the node being left are removed first, so it is not listed twice
            // and its new entry moves to the front.
            pathInfoList.RemoveAll(p => p.Equals(currentNode));

            // Leaving a node for itself only removes its old entries and adds none.
            if (targetPath.Equals(currentNode))
            {
                return;
            }

            // Stores the node together with its own tree, cast to TreeViewBase, so the entry keeps
            // a live Node reference. Inserting at 0 keeps the newest entry first.
            var path = new PathInfo(currentNode, (TreeViewBase)currentNode.TreeView, selectedItems);
            pathInfoList.Insert(0, path);
        }

        private bool HistoryNavigate(ShellListView listView, PathInfo path)
        {
            // Entries without a FullPath cannot be located. Returning false makes the caller
            // delete them by that FullPath.
            if (string.IsNullOrWhiteSpace(path.FullPath))
            {
                return false;
            }

            ShellTreeNode node = null;
            try
            {
                // Favorites, recent, AI favorites and catalog entries are looked up by FullPath in
                // the tree they were recorded from. The result, even null, becomes that tree's
                // selection.
                if (path.NodeType.HasAnyEnum(DirectoryType.Favorites, DirectoryType.Recent,
                        DirectoryType.AiFavorites, DirectoryType.Catalog))
                {
                    if (path.TreeView != null)
                    {
                        node = path.TreeView.FindNodeByPath(path.TreeView.Nodes, path.FullPath);
                        path.TreeView.SelectedNode = node;
                    }
                }
                else if (path.Node != null && path.TreeView == path.Node.TreeView)
                {
                    // Other entries reuse the stored node while it still belongs to the stored
                    // tree. A node removed from its tree reports a different TreeView and falls
                    // through to the path search below.
                    node = path.Node;
                    if (path.TreeView != null)
                    {
                        path.TreeView.SelectedNode = path.Node;
                    }
                }

                // Fallback search, used when the stored node is unusable or the special-type
                // lookup found nothing.
                if (node == null && listView.TreeView != null)
                {
                    var pathToTry = path.FullPath;
                    if (AssetPath.IsPathRooted(path.ShellPath) && !AssetPath.IsPathEquals(path.FullPath, path.ShellPath))
                    {
                        // use shellPath. The catalog node may have been a rooted address, like when navigating to a catalog via @startup.scan
                        pathToTry = path.ShellPath;
                    }

                    var currTree = listView.TreeView;
                    // Drawing is suspended during the search. EndUpdate is called again after the
                    // branches for both currTree and the list view's tree.
                    currTree.BeginUpdate();

                    if (AssetPath.IsPathRooted(pathToTry))
                    {
                        // An existing location is matched through a ShellObject parsed from its
                        // full path. The list view's tree is searched first, then the other
                        // registered trees of the same category, and currTree switches to
                        // whichever tree holds the node.
                        if (AssetDirectory.Exists(pathToTry) || FileEx.Exists(pathToTry))
                        {
                            var gotoPath = AssetPath.GetFullPath(pathToTry);
                            var shellObject = ShellObject.FromParsingName(gotoPath);
                            var allTreeViews = GetTreeByCategory(listView.TreeView.Type);

                            node = listView.TreeView.FindNodeByName(listView.TreeView.Nodes, shellObject);
                            currTree.EndUpdate();

                            if (node == null)
                            {
                                // A tree where the node is found is left in update mode here; the
                                // EndUpdate calls after the branches release it.
                                foreach (var tree in allTreeViews)
                                {
                                    if (listView.TreeView == tree)
                                    {
                                        continue;
                                    }

                                    tree.BeginUpdate();
                                    node = tree.FindNodeByName(tree.Nodes, shellObject);
                                    if (node != null)
                                    {
                                        currTree = tree;
                                        break;
                                    }

                                    tree.EndUpdate();
                                }
                            }

                            // Found nowhere: the tree selection is cleared and the list view is
                            // navigated straight to a new SystemFolder for the location. This
                            // counts as success because node is then non-null.
                            if (node == null)
                            {
                                listView.TreeView.SelectedNode = null;
                                node = new SystemFolder(shellObject);
                                listView.Navigate((FolderBase)node, true, true);
                            }
                            else
                            {
                                currTree.SelectedNodes = new[] { node };
                                currTree.SelectedNode = node;
                            }
                        }
                        else
                        {
                            // Paths that no longer exist, and non-rooted paths in the branch
                            // below, fall back to a FullPath search in the list view's tree.
                            node = listView.TreeView.FindNodeByPath(listView.TreeView.Nodes, path.FullPath);
                            listView.TreeView.SelectedNode = node;
                        }
                    }
                    else
                    {
                        node = listView.TreeView.FindNodeByPath(listView.TreeView.Nodes, path.FullPath);
                        listView.TreeView.SelectedNode = node;
                    }

                    currTree?.EndUpdate();
                    listView.TreeView?.EndUpdate();
                }

                if (node != null)
                {
                    node.EnsureVisibleFixScrolling();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown; the caller's finally still resets _navigation.
                Logging.Instance.Error(ex.GetBaseException(), "Navigation Error");
                throw;
            }
            return node != null;
        }

        /// <summary>
        /// Collects all currently expanded tree nodes from the tree and returns their paths.
        /// </summary>
        /// <param name="tree">The tree to inspect.</param>
        /// <returns>An array of <see cref="PathInfo"/> objects describing expanded nodes.</returns>
        public static PathInfo[] GetExpandedPaths(TreeViewBase tree)
        {
            var result = new List<PathInfo>();
            try
            {
                // Any exception is logged and the paths gathered so far are returned, so the
                // caller may get a partial list.
                CollectExpanded(tree, tree?.Nodes, result);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Depth-first pre-order walk: a parent is added before its expanded children, giving the
        /// root-to-deep order RestoreExpandedPaths expects. Children of a collapsed node are not
        /// visited. Expanded nodes that are not ShellTreeNodes are not recorded, but their children
        /// are still walked.
        /// </summary>
        private static void CollectExpanded(TreeViewBase tree, TreeNodeCollection nodes, List<PathInfo> result)
        {
            if (tree == null || nodes == null) return;
            foreach (TreeNode node in nodes)
            {
                // Returning here ends only this level, but each caller's loop sees the same full
                // count on its next item and returns too, so no more than 300 entries are
                // collected.
                if (result.Count >= MAX_EXPANDED_PATHS) return;
                if (node.IsExpanded)
                {
                    if (node is ShellTreeNode shellNode)
                    {
                        result.Add(new PathInfo(shellNode, tree));
                    }
                    CollectExpanded(tree, node.Nodes, result);
                }
            }
        }

        /// <summary>
        /// Walks the supplied paths in order, finds the matching tree node
        /// for each, and calls Expand() on it. It does not call Navigate().
        /// </summary>
        /// <param name="tree">The tree to expand within.</param>
        /// <param name="paths">Paths to restore, in order from root to deepest expanded node.</param>
        public static void RestoreExpandedPaths(TreeViewBase tree, IList<PathInfo> paths)
        {
            if (tree == null || paths == null || paths.Count == 0) return;
            try
            {
                // A single BeginUpdate/EndUpdate pair wraps all expansions, and EndUpdate runs in
                // finally even when a lookup throws.
                tree.BeginUpdate();
                foreach (var path in paths)
                {
                    // Paths with no matching node are skipped. An exception is logged and abandons
                    // the remaining paths.
                    var node = TryFindNode(tree, path);
                    node?.Expand();
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
            }
            finally
            {
                tree.EndUpdate();
            }
        }

        /// <summary>
        /// Finds the matching tree node for a stored expansion path,
        /// without triggering navigation.
        /// </summary>
        public static ShellTreeNode TryFindNode(TreeViewBase tree, PathInfo path)
        {
            // Depth-first search of the whole subtree for a FolderBase whose DbIndex equals the
            // stored id. Ids of zero or less, which is what non-folder nodes store, never match.
            FolderBase FindFolderNodeById(TreeNodeCollection nodes, long nodeId)
            {
                if (nodeId <= 0L)
                {
                    return null;
                }

                foreach (TreeNode node in nodes)
                {
                    if (node is FolderBase folder && folder.DbIndex == nodeId)
                    {
                        return folder;
                    }

                    var child = FindFolderNodeById(node.Nodes, nodeId);
                    if (child != null)
                    {
                        return child;
                    }
                }

                return null;
            }

            if (tree == null || string.IsNullOrWhiteSpace(path.FullPath))
            {
                return null;
            }

            try
            {
                if (path.NodeType.HasAnyEnum(DirectoryType.Favorites, DirectoryType.Recent, DirectoryType.AiFavorites, DirectoryType.Catalog))
                {
                    // For special node types the tree path is tried first and the database id
                    // second, so such a node can still be found by id when its path lookup fails.
                    var node = tree.FindNodeByPath(tree.Nodes, path.FullPath);

                    if (node != null)
                    {
                        return node;
                    }

                    node = FindFolderNodeById(tree.Nodes, path.NodeID);
                    return node;
                }
                // Existing rooted directories are matched by shell object; anything else is
                // matched by FullPath.
                if (AssetPath.IsPathRooted(path.ShellPath) && AssetDirectory.Exists(path.ShellPath))
                {
                    var shellObject = ShellObject.FromParsingName(AssetPath.GetFullPath(path.ShellPath));
                    return tree.FindNodeByName(tree.Nodes, shellObject);
                }
                return tree.FindNodeByPath(tree.Nodes, path.FullPath);
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as not found.
                Logging.Instance.Error(ex.GetBaseException(), "TryFindNode");
                return null;
            }
        }

        /// <summary>
        /// Returns an empty array rather than null for a missing list or an empty selection.
        /// </summary>
        public static string[] GetSelectedItems(ListView sender)
        {
            if (sender == null || sender.SelectedIndices.Count == 0)
            {
                return Array.Empty<string>();
            }

            var indexes = sender.SelectedIndices.Cast<int>().ToArray();
            return GetSelectedItems(sender, indexes);
        }

        private static string[] GetSelectedItems(ListView sender, int[] selectedIndexes)
        {
            var selectedItems = new List<string>();
            foreach (var idx in selectedIndexes)
            {
                // Indexes beyond the current item count are skipped instead of throwing.
                if (idx >= 0 && idx < sender.Items.Count)
                {
                    selectedItems.Add(sender.Items[idx].Name);
                }
            }

            return selectedItems.ToArray();
        }

        private void HistoryTrim(ref List<PathInfo> history, PathInfo targetPath)
        {
            // Removes the target, then removes entries past index MAX_HISTORY_PATHS from the end.
            // Example: a list of 25 entries loses indexes 24 to 21, leaving 21.
            history.RemoveAll(p => p.Equals(targetPath));

            for (var i = history.Count - 1; i > MAX_HISTORY_PATHS; i--)
            {
                history.RemoveAt(i);
            }
        }

        /// <summary>
        /// Replaces targetPath with the equal entry from Back, which carries that entry's stored
        /// selection and node. Forward is not searched.
        /// </summary>
        private bool FindPath(ref PathInfo targetPath)
        {
            var found = false;
            for (var x = 0; x < Back.Count; x++) // search for match
            {
                if (Back[x].Equals(targetPath))
                {
                    targetPath = Back[x];
                    found = true;
                    break;
                }
            }
            return found;
        }

        public void Clear()
        {
            Back.Clear();
            Forward.Clear();
            // LastPath is left as it is, and handlers receive a null sender.
            Navigate?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Serialized field by field with XmlSerializer. Node and TreeView are excluded, so a
        /// deserialized entry has only paths, id, type, texts and selection, and equality then
        /// rests on those.
        /// </summary>
        [Serializable]
        public struct PathInfo : IEquatable<PathInfo>
        {
            [XmlElement] public string ToolTipText;
            [XmlElement] public string DisplayText;
            [XmlElement] public string FullPath;
            [XmlElement] public string ShellPath;
            [XmlElement] public DirectoryType NodeType;
            [XmlElement] public long NodeID;
            /// <summary>
            /// Set only in the constructor and only when a parent tree is given; without it,
            /// matching falls back to paths and id.
            /// </summary>
            [NonSerialized] [XmlIgnore] public readonly ShellTreeNode Node;
            [NonSerialized] [XmlIgnore] public TreeViewBase TreeView;
            [XmlElement] public string[] SelectedNames;

            public PathInfo(ShellTreeNode treeNode, TreeViewBase parentTree)
                : this(treeNode, parentTree, Array.Empty<string>())
            {
            }

            public PathInfo(ShellTreeNode treeNode, TreeViewBase parentTree, string[] selItems)
            {
                TreeView = parentTree;
                // NodeID is the database index for folder nodes and 0 otherwise; Equals and
                // TryFindNode treat 0 as no id.
                NodeType = GetType(treeNode);
                if (treeNode is FolderBase folderBase)
                {
                    NodeID = folderBase.DbIndex;
                }
                else
                {
                    NodeID = 0L;
                }

                // Precedence makes this (Catalog with a tree) or DemoCatalog. Those keep their
                // tree path; every other node stores its Name, the same value as ShellPath.
                if (treeNode is Catalog && parentTree != null || (treeNode is DemoCatalog))
                {
                    FullPath = treeNode.FullPath;
                }
                else
                {
                    FullPath = treeNode.Name;
                }

                ShellPath = treeNode.Name;
                Node = parentTree != null ? treeNode : null;
                DisplayText = GetDisplayText(treeNode);
                ToolTipText = treeNode.ToolTipText;
                // A null selection, or one with more than 100 names, is stored as empty.
                if (selItems == null || selItems.Length > 100)
                {
                    selItems = Array.Empty<string>();
                }

                SelectedNames = selItems;
            }

            public void SetTreeView(TreeViewBase tree)
            {
                TreeView = tree;
            }

            public override string ToString()
            {
                // ValueType.ToString returns the type name, so the result reads like [type
                // name:FullPath].
                return "[" + base.ToString() + ":" + FullPath + "]";
            }

            /// <summary>
            /// Fields are checked in order, and the first one present on both sides decides:
            /// ShellPath, then FullPath, then a non-zero NodeID, then the stored nodes. Example:
            /// two entries with different ShellPaths are unequal even when their FullPaths match.
            /// </summary>
            public bool Equals(PathInfo other)
            {
                if (!string.IsNullOrWhiteSpace(ShellPath) && !string.IsNullOrWhiteSpace(other.ShellPath))
                {
                    return AssetPath.IsPathEquals(other.ShellPath, ShellPath);
                }

                if (!string.IsNullOrWhiteSpace(FullPath) && !string.IsNullOrWhiteSpace(other.FullPath))
                {
                    return AssetPath.IsPathEquals(other.FullPath, FullPath);
                }

                if (NodeID != 0L && other.NodeID != 0L && NodeID == other.NodeID)
                {
                    return true;
                }

                return Node != null && other.Node != null && Node.Equals(other.Node);
            }

            /// <summary>
            /// Matches a live node. It is equal if it is the stored node itself. If both nodes have
            /// a NodeShell, that comparison alone decides. Otherwise the node's Name is compared
            /// with ShellPath, or its tree path with FullPath.
            /// </summary>
            public bool Equals(ShellTreeNode treeNode)
            {
                if (treeNode is null)
                {
                    return false;
                }

                if (Node != null)
                {
                    if (treeNode.Equals(Node))
                    {
                        return true;
                    }

                    if (Node.NodeShell != null && treeNode.NodeShell != null)
                    {
                        return Node.NodeShell.Equals(treeNode.NodeShell);
                    }
                }
                // TreeNode.FullPath throws when the node is not in a TreeView, so detached nodes
                // use Name.
                var fullPath = treeNode.TreeView == null ? treeNode.Name : treeNode.FullPath;
                return AssetPath.IsPathEquals(treeNode.Name, ShellPath) || AssetPath.IsPathEquals(fullPath, FullPath);
            }

            /// <summary>
            /// Applies the same rules as the two typed overloads, so a PathInfo can also equal a
            /// ShellTreeNode passed as object.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is PathInfo other)
                {
                    if (!string.IsNullOrWhiteSpace(ShellPath) && !string.IsNullOrWhiteSpace(other.ShellPath))
                    {
                        return AssetPath.IsPathEquals(other.ShellPath, ShellPath);
                    }

                    if (!string.IsNullOrWhiteSpace(FullPath) && !string.IsNullOrWhiteSpace(other.FullPath))
                    {
                        return AssetPath.IsPathEquals(other.FullPath, FullPath);
                    }

                    if (NodeID != 0L && other.NodeID != 0L && NodeID == other.NodeID)
                    {
                        return true;
                    }

                    return Node != null && other.Node != null && Node.Equals(other.Node);
                }

                if (obj is ShellTreeNode node)
                {
                    if (Node != null)
                    {
                        if (node.Equals(Node))
                        {
                            return true;
                        }

                        if (Node.NodeShell != null && node.NodeShell != null)
                        {
                            return Node.NodeShell.Equals(node.NodeShell);
                        }
                    }
                    var fullPath = node.TreeView == null ? node.Name : node.FullPath;
                    return AssetPath.IsPathEquals(node.Name, ShellPath) || AssetPath.IsPathEquals(fullPath, FullPath);
                }
                return false;
            }

            /// <summary>
            /// Hashes the first non-blank path, ignoring case, or else the id; an entry with none
            /// of these hashes to 0.
            /// </summary>
            public override int GetHashCode()
            {
                if (!string.IsNullOrWhiteSpace(ShellPath))
                {
                    return StringComparer.OrdinalIgnoreCase.GetHashCode(ShellPath);
                }

                if (!string.IsNullOrWhiteSpace(FullPath))
                {
                    return StringComparer.OrdinalIgnoreCase.GetHashCode(FullPath);
                }

                if (NodeID != 0L)
                {
                    return NodeID.GetHashCode();
                }
                return 0;
            }

            public static bool operator ==(PathInfo left, PathInfo right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(PathInfo left, PathInfo right)
            {
                return !left.Equals(right);
            }

            /// <summary>
            /// Shortens deep names. Example: C:\Art\Models\Chair splits into four segments and
            /// gives "..." followed by Models and Chair joined with AssetPath.Combine. Names with
            /// two or fewer segments use the node's Text.
            /// </summary>
            private static string GetDisplayText(ShellTreeNode treeNode)
            {
                if (treeNode is null)
                {
                    return null;
                }

                var pth = treeNode.Name.Split(System.IO.Path.DirectorySeparatorChar);
                if (pth.Length > 2)
                {
                    return "..." + AssetPath.Combine(pth[pth.Length - 2], pth.Last());
                }

                return treeNode.Text;
            }

            /// <summary>
            /// Checks run in this order and the first match wins; any other node is Default and is
            /// handled as an ordinary folder by the navigation code.
            /// </summary>
            private static DirectoryType GetType(ShellTreeNode node)
            {
                if (node is RecentAssets)
                {
                    return DirectoryType.Recent;
                }

                if (node is AiFavorites)
                {
                    return DirectoryType.AiFavorites;
                }

                if (node is Favorites)
                {
                    return DirectoryType.Favorites;
                }

                if (node is Catalog)
                {
                    return DirectoryType.Catalog;
                }

                return DirectoryType.Default;
            }
        }

        #endregion History Methods
    }
}
