/*
 * Watches the folder that contains the list view's current folder and applies file-system changes
 * to the list view and its folder tree in timed batches. The watcher handlers run on the watcher's
 * threads. Each one filters a notice, drops duplicates, turns it into a Change, adds it to the
 * shared thread-safe queue and starts the timer. When the timer fires, ShellTimer_UpdateItems
 * takes a copy of the queue and, on the UI thread, does one of three things: a bulk refresh for
 * more than 100 changes, a material tree update, or per-item inserts, removals and renames
 * followed by a tree node pass. A temporary-save name pauses the watcher and swaps the timer's
 * handler to ShellTimer_Restart, which turns events back on later. Navigation points the watcher
 * at the new folder and empties the queue.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows.Forms;
using DataBaseItemData = Prinotix.DataBase.ItemData;
using ItemControlType = Prinotix.Forms.ItemControlType;

namespace Prinotix.Manager
{
    /// <summary>
    /// Owns one FileSystemWatcher and one timer per list view, and lives until the list view is
    /// disposed.
    /// </summary>
    internal class ShellWatcher
    {
        /// <summary>
        /// One queued file-system notice. For a rename, Path holds the old path and NewPath the new
        /// one; other kinds leave NewPath null. Because this is a struct, FirstOrDefault returns a
        /// value with a null Path when nothing matches, and Watcher_ItemDeleted relies on that.
        /// </summary>
        private struct Change
        {
            public System.IO.WatcherChangeTypes ChangeType;
            public string Path;
            public string NewPath;
            public bool Directory;

            /// <summary>
            /// Interpolating a null NewPath yields an empty string, so non-rename changes print
            /// only the type and the path.
            /// </summary>
            public override string ToString()
            {
                return $"{ChangeType} {Path} {NewPath}";
            }
        }

        private readonly ShellListView _listView;
        private readonly PluginContext _properties;
        private readonly MainFormBase _parentForm;

        /// <summary>
        /// Created lazily on the first navigation to a folder that can be watched, pointed at a new
        /// path on later navigations, and set back to null when setup fails or the list view is
        /// disposed.
        /// </summary>
        private System.IO.FileSystemWatcher watcher;
        /// <summary>
        /// A single timer serves two roles. While the watcher runs, its Elapsed event is handled by
        /// ShellTimer_UpdateItems. During a pause, ShellTimer_Restart handles it instead. Elapsed
        /// fires on a thread-pool thread, which is why list and tree work is marshalled with
        /// InvokeIfNeeded.
        /// </summary>
        private readonly System.Timers.Timer shellTimer;
        /// <summary>
        /// Filled from watcher threads and drained by the timer, so every access goes through the
        /// thread-safe list.
        /// </summary>
        private readonly ThreadSafeList<Change> changes;

        /// <summary>
        /// The list item whose label the user is editing, recorded in ListView_BeforeLabelEdit.
        /// UpdateItems uses it to skip, once, the create or rename notice that this edit produces,
        /// and clears it when it matches.
        /// </summary>
        ListViewItem renamedItem = null;
        /// <summary>
        /// The tree node being label-edited, recorded in TreeView_BeforeLabelEdit.
        /// UpdateMaterialTreeView skips create notices for its path and leaves it out of rename
        /// handling.
        /// </summary>
        TreeNode renamedNode = null;

        /// <summary>
        /// In milliseconds. Notices gather for this long before a batch is applied. A retry doubles
        /// it to 8000, and a bulk batch sets it to 20 ms per change.
        /// </summary>
        private const int DEFAULT_TIMER_INTERVAL = 4000;

        /// <summary>
        /// Only wires events here. No watcher exists until NavigationComplete fires for a folder
        /// that can be watched. Both the category change and the asset tab change use the same
        /// handler.
        /// </summary>
        public ShellWatcher(ShellListView listView, MainFormBase parentForm)
        {
            _listView = listView;
            _properties = parentForm.PluginContext;
            _parentForm = parentForm;
            shellTimer = new System.Timers.Timer()
            {
                Interval = DEFAULT_TIMER_INTERVAL
            };
            shellTimer.Elapsed += ShellTimer_UpdateItems;
            changes = new ThreadSafeList<Change>();
            _listView.NavigationComplete += ListView_NavigationComplete;
            _listView.Disposed += ListView_Disposed;
            _listView.BeforeLabelEdit += ListView_BeforeLabelEdit;
            _parentForm.CategoryChanged += ParentForm_CategoryChanged;
            _parentForm.AssetTabPageChanged += ParentForm_CategoryChanged;
        }

        /// <summary>
        /// Volatile because the UI thread writes it while watcher and timer threads read it.
        /// </summary>
        private volatile bool _isStopped;

        /// <summary>
        /// Only sets the flag; the watcher keeps raising events. New notices are dropped, and
        /// notices already queued are discarded at the next timer tick.
        /// </summary>
        public void Stop()
        {
            _isStopped = true;
        }

        public void Start()
        {
            _isStopped = false;
        }

        /// <summary>
        /// Ends a pause. It detaches the restart handler and re-enables watcher events, then
        /// attaches the update handler again. Removing it before adding keeps a single
        /// subscription. With no watcher, only the restart handler is removed. The timer is not
        /// started here; the next queued notice starts it.
        /// </summary>
        private void Restart()
        {
            shellTimer.Elapsed -= ShellTimer_Restart;
            if (watcher == null)
            {
                return;
            }
            watcher.EnableRaisingEvents = true;
            shellTimer.Elapsed -= ShellTimer_UpdateItems;
            shellTimer.Elapsed += ShellTimer_UpdateItems;
        }

        /// <summary>
        /// Timer callback that turns the queued notices into one batch of list and tree updates.
        /// </summary>
        private void ShellTimer_UpdateItems(object sender, EventArgs e)
        {
            // An empty queue leaves the timer running so it keeps polling.
            if (changes.Count == 0)
            {
                return;
            }
            // While stopped, the queue is dropped rather than kept for later.
            if (_isStopped)
            {
                changes.Clear();
                return;
            }
            // Stopped so ticks cannot overlap while the batch is processed. The next watcher
            // notice or the retry path starts it again.
            shellTimer.Stop();

            // Copying and then clearing lets notices that arrive during processing go into the
            // live queue for the next batch.
            List<Change> changesCopy = new List<Change>(changes);
            changes.Clear();
            // Large bursts skip per-item work. Directory changes rebuild tree nodes; otherwise
            // items are bulk-inserted, removed or refreshed.
            if (changesCopy.Count > 100)
            {
                // The next interval grows with the burst size. For example, 500 changes give 10000
                // ms, and 150 changes give 3000 ms.
                shellTimer.Interval = 20 * changesCopy.Count;
                bool updateDirectories = changesCopy.Any(change => change.Directory);
                _listView.InvokeIfNeeded(() =>
                {
                    _listView.BeginUpdate();
                    _listView.TreeView?.BeginUpdate();
                    try
                    {
                        if (updateDirectories)
                        {
                            // The selected node is saved because rebuilding the child nodes can
                            // replace it. It is selected again afterwards.
                            TreeNode nodeCopy = _listView.TreeView?.SelectedNode;
                            // Rebuilds from the current node's parent when that parent is a
                            // ShellTreeNode, otherwise from the current node itself.
                            if (_listView.CurrentNode?.Parent is ShellTreeNode shellTreeNode)
                            {
                                shellTreeNode?.UpdateNodes(true, true);
                            }
                            else
                            {
                                _listView.CurrentNode?.UpdateNodes(true, true);
                            }
                            if (nodeCopy != null)
                            {
                                _listView.TreeView.SelectedNode = nodeCopy;
                            }
                        }
                        else if (_listView.CurrentNode != null && !_listView.CurrentNode.Flags.HasFlag(NodeFlags.Special))
                        {
                            // Service files and paths the current category's filter rejects are
                            // dropped before any item work.
                            changesCopy.RemoveAll(item => ConvertServiceFiles.IsServiceFile(item.Path) || !ItemsFilter.FilterItem(_parentForm.CurrentCategory, item.Path));

                            // This return leaves only the lambda, and the finally block still ends
                            // both update scopes.
                            if (changesCopy.Count == 0)
                            {
                                return;
                            }
                            IEnumerable<ListItemBase> items = _listView.GetAllItems();
                            bool itemsDeleted = changesCopy.Any(change => change.ChangeType == System.IO.WatcherChangeTypes.Deleted);
                            bool itemsCreated = changesCopy.Any(change => change.ChangeType == System.IO.WatcherChangeTypes.Created);
                            bool itemsChanged = changesCopy.Any(change => change.ChangeType == System.IO.WatcherChangeTypes.Changed);
                            // Keyed by the new path for renames, case-insensitively, to match item
                            // names below.
                            HashSet<string> changedList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            foreach (Change change in changesCopy)
                            {
                                changedList.Add(change.NewPath ?? change.Path);
                            }
                            // When any creation is present, the deletion and change handling in
                            // the else branch is skipped for this batch.
                            if (itemsCreated)
                            {
                                HashSet<string> createdPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                                string currentPathName = _listView.CurrentNode.Name;
                                foreach (Change change in changesCopy)
                                {
                                    if (change.ChangeType == System.IO.WatcherChangeTypes.Created)
                                    {
                                        var createdPath = change.NewPath ?? change.Path;
                                        // A created path is kept only when
                                        // AssetPath.IsPathAncestorOf, given the path's folder and
                                        // the current folder name, returns true.
                                        if (AssetPath.IsPathAncestorOf(AssetPath.GetDirectoryName(createdPath), currentPathName))
                                        {
                                            createdPaths.Add(createdPath);
                                        }
                                    }
                                }
                                if (createdPaths.Count > 0)
                                {
                                    List<ListItemBase> itemsCreatedList = new List<ListItemBase>();
                                    foreach (string createdPath in createdPaths)
                                    {
                                        // Each kept path becomes a new list item. The items are
                                        // inserted together and their caching is started.
                                        ListItemBase createdItem = _listView.CreateListItem(createdPath);
                                        itemsCreatedList.Add(createdItem);
                                    }
                                    _listView.InsertItems(itemsCreatedList, false, true, false);
                                    _listView.StartCacheItems(itemsCreatedList);
                                }
                            }
                            else
                            {
                                if (itemsDeleted)
                                {
                                    _listView.BeginUpdateRefresh();
                                    _listView.SuspendDrawing();
                                    // Only items that have a shell and whose name is among the
                                    // changed paths are removed.
                                    var removedItems = items.Where(li => li.Shell != null && changedList.Contains(li.Name));
                                    // ToList takes a snapshot so that removing items does not
                                    // disturb the query being enumerated.
                                    foreach (ListItemBase removed in removedItems.ToList())
                                    {
                                        removed.Remove();
                                    }
                                    _listView.EndUpdateRefresh(false);
                                    _listView.ResumeDrawing(true);
                                }
                                if (itemsChanged)
                                {
                                    IEnumerable<string> items2 = changesCopy.Select(file => file.NewPath ?? file.Path);
                                    // Database data is fetched for every changed path at once.
                                    var data = _parentForm.PluginContext.DataBase.GetFilesItemData(items2.ToList());
                                    // Grouping by name and keeping the first entry prevents
                                    // ToDictionary from throwing on duplicate names. A null result
                                    // becomes an empty dictionary.
                                    var dictDataBase = data?.GroupBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
                                            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase)
                                            ?? new Dictionary<string, DataBaseItemData>(StringComparer.OrdinalIgnoreCase);
                                    _listView.BeginUpdateRefresh();
                                    foreach (ListItemBase li in items.Where(li => li.Shell != null && changedList.Contains(li.Name)).ToList())
                                    {
                                        // A path with no database row leaves itemDataPrev null,
                                        // and that null is what SetItemData receives.
                                        dictDataBase.TryGetValue(li.Name, out DataBaseItemData itemDataPrev);
                                        li.SetItemData(itemDataPrev, false);
                                        // The gallery count is cleared and ReAssign is set on the
                                        // filter control type, so the item's data is worked out
                                        // again.
                                        li.ItemData.GalleryCount = null;
                                        li.ItemData.UpdateFlag(ItemControlType.Filter, ItemFlag.ReAssign, true);
                                    }
                                    _listView.EndUpdateRefresh(true);
                                    // The repaint is delayed by 500 ms.
                                    _listView.InvalidateDelay(true, 500);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Both update scopes opened above are ended even when the lambda returns
                        // early or throws.
                        _listView.EndUpdate();
                        _listView.TreeView?.EndUpdate();
                    }
                });
                changesCopy.Clear();
                return;
            }

            // A normal-sized batch puts the interval back to the default, undoing any bulk
            // scaling.
            shellTimer.Interval = DEFAULT_TIMER_INTERVAL;
            _listView.InvokeIfNeeded(() =>
            {
                // In the materials category, only .mat notices are applied, and only to the
                // category's tree.
                if (_listView.AssetCategory == AssetCategory.Materials)
                {
                    UpdateMaterialTreeView(changesCopy);
                    changesCopy.Clear();
                }
                else if (UpdateItems(changesCopy))
                {
                    changesCopy.Clear();
                }
                else
                {
                    changes.AddRange(changesCopy);
                    shellTimer.Interval = DEFAULT_TIMER_INTERVAL * 2;
                    shellTimer.Elapsed -= ShellTimer_Restart;
                    Restart();
                    shellTimer.Elapsed -= ShellTimer_Restart;
                    shellTimer.Start();
                }
            });
        }

        /// <summary>
        /// Applies created, deleted and renamed .mat files to the current category's tree. Each
        /// change is handled on its own, and non-.mat paths are ignored.
        /// </summary>
        private void UpdateMaterialTreeView(IEnumerable<Change> changesCopy)
        {
            // Returns when the parent form is missing or disposed, since the tree belongs to it.
            if (_parentForm == null || _parentForm.IsDisposed)
            {
                return;
            }
            var treeview = _parentForm.CurrentCategoryInfo?.TreeView;
            // Returns when the category has no tree or when the tree's LabelEdit is set.
            if (treeview == null || treeview.LabelEdit)
            {
                return;
            }
            foreach (Change change in changesCopy)
            {
                if (!string.IsNullOrWhiteSpace(change.Path) && change.Path.EndsIgnoreCase(".mat"))
                {
                    switch (change.ChangeType)
                    {
                        case System.IO.WatcherChangeTypes.Created:
                            // Nodes are keyed by path, so Find with searchAllChildren true looks
                            // up the folder node of the new file anywhere in the tree.
                            string nodePath = AssetPath.GetDirectoryName(change.Path);
                            var nodes = treeview.Nodes.Find(nodePath, true).ToList();
                            // Skips the change if the folder has no node, or if the created path
                            // is the node the user is renaming. Because && binds tighter than ||,
                            // the second test only applies when renamedNode is set.
                            if (nodes.Count < 1 || renamedNode != null && renamedNode.Name.Equals(change.Path, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            // Skips if the list view has no tree, or if a node for this path
                            // already exists there.
                            List<TreeNode> existingNodes = _listView.TreeView?.Nodes.Find(change.Path, true).ToList();
                            if (existingNodes == null || existingNodes.Count > 0)
                            {
                                continue;
                            }

                            // The selection is remembered by full path because refreshing the
                            // parent can replace the node objects.
                            string nodeFullPath = treeview.SelectedNode?.FullPath;
                            // The node to refresh is the current node's parent, or the selected
                            // node's parent when there is no current node.
                            var parentNode = _listView.CurrentNode?.Parent ?? treeview.SelectedNode?.Parent;
                            FolderBase parentShellNode = parentNode as FolderBase;
                            treeview?.InvokeIfNeeded(() =>
                            {
                                treeview?.BeginUpdate();
                                treeview?.BeginUpdateRefresh();
                            });
                            parentShellNode?.UpdateNodes(true, false);
                            _parentForm.InvokeIfNeeded(() =>
                            {
                                treeview.EndUpdate();
                                // Selects the node again by its saved path and expands its parent
                                // so it is visible.
                                var selectedNode = treeview.FindNodeByPath(treeview.Nodes, nodeFullPath);
                                selectedNode?.Parent?.Expand();
                                treeview.SelectedNode = selectedNode;
                                treeview.EndUpdateRefresh();
                            });
                            break;

                        case System.IO.WatcherChangeTypes.Deleted:
                            {
                                // Looks up every node keyed by the deleted path, at any depth.
                                List<TreeNode> nodesDeleted = treeview.Nodes.Find(change.Path, true).ToList();
                                if (nodesDeleted.Count < 1)
                                {
                                    continue;
                                }

                                foreach (TreeNode treeNode in nodesDeleted)
                                {
                                    // A node is removed from the form's node data, deleted,
                                    // detached and removed from the database only if no file
                                    // exists at the path by now. A path that exists again keeps
                                    // its node.
                                    if (treeNode is FolderBase shellTreeNode && !FileEx.Exists(change.Path))
                                    {
                                        _parentForm.TreeNodesData.Remove(shellTreeNode);
                                        shellTreeNode.Delete();
                                        shellTreeNode.Remove();
                                        _properties.DataBase.DeleteNode(shellTreeNode);
                                    }
                                }
                                break;
                            }
                    }
                    // Renames are handled after the switch, since the switch only covers creation
                    // and deletion.
                    if (change.ChangeType == System.IO.WatcherChangeTypes.Renamed && !string.IsNullOrWhiteSpace(change.NewPath))
                    {
                        List<TreeNode> nodes = treeview.Nodes.Find(change.Path, true).ToList();
                        // The node the user edited is left out, because its label edit already
                        // renamed it.
                        nodes.RemoveAll(node => node == renamedNode);
                        if (nodes.Count < 1)
                        {
                            continue;
                        }
                        TreeNode selectedNode = treeview.SelectedNode;
                        // A selected node being renamed is unselected for the duration and
                        // selected again at the end.
                        if (nodes.Contains(selectedNode))
                        {
                            treeview.SelectedNode = null;
                        }
                        foreach (TreeNode node in nodes)
                        {
                            if (node is FolderBase shellNode)
                            {
                                string oldName = shellNode.Text;
                                string oldPath = shellNode.FullPath;
                                shellNode.Rename(change.NewPath, true);
                                // Read after Rename and before SetShell, then passed to
                                // UpdateNodeRename as the old name.
                                string oldNodeName = shellNode.Name;
                                shellNode.SetShell(ShellObject.FromParsingName(change.NewPath));
                                _properties.DataBase.UpdateNodeRename(shellNode, oldNodeName, null);
                                string newFullPath;
                                // A root-level node's full path is just its text.
                                if (shellNode.Level == 0)
                                {
                                    newFullPath = shellNode.Text;
                                }
                                else
                                {
                                    // Replaces the trailing separator plus old name with the
                                    // separator plus current text. Escape makes characters in the
                                    // name match literally, and $ anchors the match at the end.
                                    // For example, with separator \ and old name Old, the path
                                    // Root\Sub\Old becomes Root\Sub\ followed by the node's text.
                                    newFullPath = Regex.Replace(shellNode.FullPath, Regex.Escape(treeview.PathSeparator + oldName) + "$",
                                        treeview.PathSeparator + shellNode.Text);
                                }
                                // Climbs to the root node, because the rename in the form's node
                                // data needs the root's DbIndex.
                                FolderBase rootNode = shellNode;
                                while (rootNode.Parent != null)
                                {
                                    rootNode = rootNode.Parent;
                                }
                                _parentForm.TreeNodesData.Rename(shellNode, rootNode.DbIndex, newFullPath, oldPath);
                                // Keeps the address combo box in step when the renamed node is the
                                // selected one.
                                if (shellNode.Equals(treeview.SelectedNode))
                                {
                                    _parentForm.ExplorerNavigationPanel.AddressComboBox.UpdateNode(shellNode, true);
                                }
                            }
                        }
                        if (nodes.Contains(selectedNode))
                        {
                            treeview.SelectedNode = selectedNode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates given directory, subdirectories and all their nodes.
        /// </summary>
        private bool UpdateNodes(List<Change> changesCopy)
        {
            // Returns true without doing anything when there is no current node, no change, or the
            // current node is not the tree's selected node.
            if (_listView.CurrentNode == null || !changesCopy.Any() || !_listView.CurrentNode.Equals(_listView.TreeView.SelectedNode))
            {
                return true;
            }
            List<TreeNode> currentNodes = new List<TreeNode>();
            // The nodes searched are the root-level nodes for a root folder. Otherwise they are
            // the parent node followed by its children, which are the current node and its
            // siblings.
            if (_listView.CurrentNode.Parent == null)
            {
                currentNodes = _listView.TreeView.Nodes.Cast<TreeNode>().ToList();
            }
            else
            {
                currentNodes = _listView.CurrentNode.Parent.Nodes.Cast<TreeNode>().ToList();
                currentNodes.Insert(0, _listView.CurrentNode.Parent);
            }

            List<TreeNode> nodes = new List<TreeNode>();
            // Each Created or Renamed change overwrites this flag, so the last such change in the
            // batch decides which branch runs below.
            bool itemCreated = false;
            bool drawingSuspended = false;
            // Drawing is suspended at most once and only when a node is actually inserted or
            // removed. The finally block resumes it only in that case.
            void SuspendTree()
            {
                if (drawingSuspended)
                {
                    return;
                }
                drawingSuspended = true;
                _listView.BeginUpdate();
                _listView.Parent.SuspendDrawing();
                _listView.TreeView.SuspendDrawing();
            }
            // Adds each searched node whose name equals the path, ignoring case, without adding
            // duplicates.
            void GetTreeNodes(string path, List<TreeNode> foundNodes)
            {
                foreach (TreeNode node in currentNodes)
                {
                    if (node.Name.EqualsIgnoreCase(path))
                    {
                        foundNodes.AddUnique(node);
                    }
                }
            }
            foreach (Change change in changesCopy)
            {
                switch (change.ChangeType)
                {
                    case System.IO.WatcherChangeTypes.Created:
                        // For a creation, the candidate is the node of the containing folder,
                        // minus any node already named with the created path.
                        GetTreeNodes(System.IO.Path.GetDirectoryName(change.Path), nodes);
                        nodes.RemoveAll(node => node.Name.EqualsIgnoreCase(change.Path));
                        itemCreated = nodes.Count > 0;
                        break;

                    case System.IO.WatcherChangeTypes.Deleted:
                        // For a deletion, the candidate is the node named with the deleted path
                        // itself.
                        GetTreeNodes(change.Path, nodes);
                        break;

                    case System.IO.WatcherChangeTypes.Renamed:
                        // For a rename, the candidates are the nodes of the containing folder,
                        // excluding any node named with the old or the new path.
                        GetTreeNodes(System.IO.Path.GetDirectoryName(change.Path), nodes);
                        nodes.RemoveAll(node => node.Name.EqualsIgnoreCase(change.Path) || node.Name.EqualsIgnoreCase(change.NewPath));
                        itemCreated = nodes.Count > 0;
                        break;
                }
            }
            
            // Saved so the selection can be restored after child nodes are inserted or removed.
            TreeNode selectedNode = _listView.TreeView.SelectedNode;
            try
            {
               List<TreeNode> nodesUpdated = new List<TreeNode>();
                if (itemCreated)
                {
                    foreach (TreeNode treeNode in nodes)
                    {
                        if (treeNode is FolderBase shellTreeNode && !nodesUpdated.Contains(shellTreeNode))
                        {
                            // The clone is refreshed from disk and compared with the live node.
                            // Missing children are inserted at the clone's index; then extra
                            // children are removed, walking backwards so indices stay valid. For
                            // example, live children A, B, D against clone children A, B remove D.
                            FolderBase nodeCopy = (FolderBase)shellTreeNode.Clone();
                            nodeCopy.UpdateNodes(true, false);
                            for (int i = 0; i < nodeCopy.Nodes.Count; i++)
                            {
                                TreeNode node = nodeCopy.Nodes[i];
                                if (shellTreeNode.Nodes.Find(node.Name, false).Length == 0)
                                {
                                    SuspendTree();
                                    shellTreeNode.Nodes.Insert(i, node);
                                }
                            }
                            for (int i = shellTreeNode.Nodes.Count - 1; i >= 0; i--)
                            {
                                TreeNode node = shellTreeNode.Nodes[i];
                                if (nodeCopy.Nodes.Find(node.Name, false).Length == 0)
                                {
                                    SuspendTree();
                                    shellTreeNode.Nodes.RemoveAt(i);
                                }
                            }
                            nodesUpdated.Add(shellTreeNode);
                        }
                    }
                }
                else
                {
                    // Without a creation, candidate folder nodes whose DbIndex is below 1 are
                    // removed; others are kept.
                    foreach (TreeNode treeNode in nodes)
                    {
                        if (treeNode is FolderBase shellTreeNode)
                        {
                            if (shellTreeNode.DbIndex < 1)
                            {
                                SuspendTree();
                                treeNode.Remove();
                            }
                        }
                    }
                }
                // If the selection did not come back, the node is found again by name. A collapsed
                // parent with fewer than two children is refreshed first so the node can exist.
                if (drawingSuspended)
                {
                    _listView.TreeView.SelectedNode = selectedNode;
                    if (selectedNode != null && _listView.TreeView.SelectedNode != selectedNode)
                    {
                        if (selectedNode.Parent != null)
                        {
                            var pathes = _listView.TreeView.Nodes.Find(selectedNode.Parent.Name, true);
                            if (pathes.Length > 0 && pathes.First() is ShellTreeNode parentNode && !parentNode.IsExpanded && parentNode.Nodes.Count < 2)
                            {
                                parentNode.UpdateNodes(true, true);
                            }
                        }
                        var path = _listView.TreeView.Nodes.Find(selectedNode.Name, true);
                        if (path.Length > 0)
                        {
                            _listView.TreeView.SelectedNode = path.First();
                        }
                    }
                }
                // Every path through this method returns true.
                return true;
            }
            finally
            {
                // Resumed in the reverse order of SuspendTree.
                if (drawingSuspended)
                {
                    _listView.TreeView.ResumeDrawing(true);
                    _listView.Parent.ResumeDrawing(true);
                    
                    _listView.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Classifies file changes into list inserts, removals and renames, applies them on the UI
        /// thread, and then passes directory changes, plus changes the list could not resolve, to
        /// UpdateNodes, whose result it returns.
        /// </summary>
        private bool UpdateItems(IEnumerable<Change> changesCopy)
        {
            IEnumerable<ListItemBase> items = _listView.GetAllItems();
            Dictionary<string, ListItemBase> dictAllItems = new Dictionary<string, ListItemBase>(StringComparer.OrdinalIgnoreCase);
            foreach (ListItemBase li in items)
            {
                // Items without a name are skipped. For duplicate names, the first item wins.
                if (li.Name != null)
                {
                    if (!dictAllItems.ContainsKey(li.Name))
                    {
                        dictAllItems.Add(li.Name, li);
                    }
                }
            }
            List<ListItemBase> insertItems = new List<ListItemBase>();
            List<ListItemBase> removeItems = new List<ListItemBase>();
            var directories = new List<Change>();
            string currentNodeName = _listView.CurrentNode?.Name;
            foreach (Change change in changesCopy)
            {
                // Directory changes go straight to the node pass.
                if (change.Directory)
                {
                    directories.Add(change);
                    continue;
                }
                switch (change.ChangeType)
                {
                    case System.IO.WatcherChangeTypes.Created:
                        // Only files created directly in the current folder become list items.
                        if (!AssetPath.IsPathEquals(currentNodeName, System.IO.Path.GetDirectoryName(change.Path)))
                        {
                            continue;
                        }
                        // An existing item without a shell counts as absent. An existing item with
                        // a shell is skipped, and if it is the item the user just renamed, the
                        // marker is cleared.
                        dictAllItems.TryGetValue(change.Path, out ListItemBase dictItem);
                        if (dictItem?.Shell == null)
                        {
                            dictItem = null;
                        }
                        if (dictItem != null)
                        {
                            if (dictItem != renamedItem)
                            {
                                continue;
                            }
                            renamedItem = null;
                            continue;
                        }
                        // Also queued for the node pass, which refreshes the containing folder's
                        // node.
                        directories.Add(change);
                        dictItem = _listView.CreateListItem(change.Path);
                        // A path that yields no shell object is not inserted.
                        if (dictItem.Shell == null)
                        {
                            continue;
                        }
                        insertItems.Add(dictItem);
                        break;

                    case System.IO.WatcherChangeTypes.Deleted:
                        // An item is removed only if it is listed, its name is a valid path, and
                        // the file is gone. Anything else goes to the node pass, for example a
                        // deleted folder.
                        dictAllItems.TryGetValue(change.Path, out ListItemBase dictItemDeleted);
                        if (dictItemDeleted != null)
                        {
                            if (!AssetPath.IsValidPath(dictItemDeleted.Name) || FileEx.Exists(change.Path))
                            {
                                dictItemDeleted = null;
                            }
                        }
                        if (dictItemDeleted == null)
                        {
                            directories.Add(change);
                            break;
                        }
                        removeItems.Add(dictItemDeleted);
                        break;

                    case System.IO.WatcherChangeTypes.Renamed:
                        // A rename without a new path is ignored.
                        if (string.IsNullOrWhiteSpace(change.NewPath))
                        {
                            break;
                        }
                        dictAllItems.TryGetValue(change.Path, out ListItemBase dictItemRenamed);
                        // An old path with no listed shell item is treated as a folder rename and
                        // sent to the node pass.
                        if (dictItemRenamed?.Shell == null)
                        {
                            directories.Add(change);
                            continue;
                        }
                        // This rename came from the user's own label edit, which already updated
                        // the item, so only the marker is cleared.
                        if (dictItemRenamed == renamedItem)
                        {
                            renamedItem = null;
                            continue;
                        }
                        // The same single old-to-new mapping drives the item rename, the shortcut
                        // update in the database and the asset update.
                        List<NameMapping> nameMappings = new List<NameMapping>
                        {
                            new NameMapping(change.Path, change.NewPath)
                        };
                        MassItemsRename.RenameShellItem(_listView, dictItemRenamed, change.NewPath, nameMappings, true);
                        dictItemRenamed.SetShell(new ShellData(change.NewPath));
                        // The dictionary is re-keyed under the new name so later changes in the
                        // same batch find the item.
                        dictAllItems.Remove(change.Path);
                        if (dictItemRenamed.Name != null)
                        {
                            dictAllItems[dictItemRenamed.Name] = dictItemRenamed;
                        }
                        _properties.DataBase.RenameShortCuts(nameMappings);
                        MassItemsRename.UpdateAssets(_listView, nameMappings.ToArray());
                        break;
                }
            }
            _listView.InvokeIfNeeded(() =>
            {
                if (removeItems.Count > 0)
                {
                    _listView.BeginUpdateRefresh();
                    _listView.SelectedIndices.Clear();
                    // Walks backwards so removing from removeItems during the loop keeps the
                    // indices valid.
                    for (int i = removeItems.Count - 1; i >= 0; i--)
                    {
                        var removeItem = removeItems[i];
                        // For .lnk items, the existence check uses the shortcut's shell parsing
                        // name; otherwise it uses the item name. Items whose file still exists
                        // stay.
                        if (!FileEx.Exists(removeItem.Text.EndsIgnoreCase(".lnk") ? removeItem.Shell?.ParsingName : removeItem.Name))
                        {
                            removeItem.Remove();
                            removeItems.Remove(removeItem);
                        }
                    }
                    _listView.EndUpdateRefresh(true);
                }
                // Inserted after the removal: the list holds back one kind of notice at a time, so the new items' Add
                // notice comes last and the main window loads their pictures and data.
                if (insertItems.Count > 0)
                {
                    _listView.InsertItems(insertItems, false, true, true);
                }
                // The repaint is delayed by 100 ms.
                _listView.InvalidateDelay(false, 100);
            });

            return UpdateNodes(directories);
        }

        /// <summary>
        /// True when the path is the current node or one of its direct children, or, below the
        /// root, the parent node or one of the current node's siblings. The child tests compare
        /// node keys.
        /// </summary>
        private bool IsTreeNode(string path)
        {
            if (_listView.CurrentNode == null)
            {
                return false;
            }
            if (_listView.CurrentNode.Parent == null)
            {
                return _listView.CurrentNode.Name.EqualsIgnoreCase(path) || _listView.CurrentNode.Nodes.ContainsKey(path);
            }
            return _listView.CurrentNode.Parent.Name.EqualsIgnoreCase(path) || _listView.CurrentNode.Parent.Nodes.ContainsKey(path);
        }

        /// <summary>
        /// Runs on a watcher thread and only queues work. The list and tree are touched later by
        /// the timer.
        /// </summary>
        private void Watcher_ItemDeleted(object sender, System.IO.FileSystemEventArgs e)
        {
            if (_isStopped)
            {
                return;
            }
            if (ConvertServiceFiles.IsServiceFile(e.FullPath))
            {
                return;
            }
            // Outside materials, a path that fails the category filter is kept only if it names a
            // nearby tree node.
            if (_listView.AssetCategory != AssetCategory.Materials &&
                !ItemsFilter.FilterItem(_listView.AssetCategory, e.FullPath) &&
                !IsTreeNode(e.FullPath))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(e.FullPath))
            {
                return;
            }
            if (changes.Any(chng => chng.Path == e.FullPath && chng.ChangeType == e.ChangeType)) // 3dsmax is saving file twice occasionally
            {
                return;
            }
            Change change = new Change()
            {
                ChangeType = e.ChangeType,
                Path = e.FullPath
            };
            // A temporary-save name pauses watching instead of being queued.
            if (IsMaterialSaving(change))
            {
                Pause();
                return;
            }
            // A file created and deleted within the same batch window cancels out. The queued
            // creation is dropped and watching pauses. A null Path means no match was found.
            Change existingFile = changes.FirstOrDefault(chng => chng.Path == e.FullPath && chng.ChangeType == System.IO.WatcherChangeTypes.Created);
            if (existingFile.Path != null)
            {
                changes.Remove(existingFile);
                Pause();
                return;
            }
            changes.Add(change);
            shellTimer.Start();
        }

        /// <summary>
        /// Runs on a watcher thread and queues a creation unless it is filtered out or already
        /// queued.
        /// </summary>
        private void Watcher_ItemCreated(object sender, System.IO.FileSystemEventArgs e)
        {
            if (_isStopped)
            {
                return;
            }
            if (ConvertServiceFiles.IsServiceFile(e.FullPath))
            {
                return;
            }
            // Outside materials, folders are kept even when the filter rejects their path.
            if (_listView.AssetCategory != AssetCategory.Materials &&
                !ItemsFilter.FilterItem(_listView.AssetCategory, e.FullPath) &&
                !AssetDirectory.Exists(e.FullPath))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(e.FullPath))
            {
                return;
            }
            if (changes.Any(chng => chng.Path == e.FullPath && chng.ChangeType == e.ChangeType)) // 3dsmax is saving file twice occasionally
            {
                return;
            }
            Change change = new Change()
            {
                ChangeType = e.ChangeType,
                Path = e.FullPath,
                Directory = AssetDirectory.Exists(e.FullPath)
            };
            if (IsMaterialSaving(change))
            {
                Pause();
                return;
            }
            changes.Add(change);
            shellTimer.Start();
        }

        /// <summary>
        /// Handles content changes. It is subscribed only outside the materials category, and it is
        /// skipped while the list view is disposing.
        /// </summary>
        private void Watcher_Updated(object sender, System.IO.FileSystemEventArgs e)
        {
            if (_isStopped)
            {
                return;
            }
            if (ConvertServiceFiles.IsServiceFile(e.FullPath))
            {
                return;
            }
            if (_listView.Disposing || _listView.AssetCategory != AssetCategory.Materials &&
                !ItemsFilter.FilterItem(_listView.AssetCategory, e.FullPath))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(e.FullPath))
            {
                return;
            }
            if (changes.Any(chng => chng.Path == e.FullPath && chng.ChangeType == e.ChangeType))
            {
                return;
            }
            Change change = new Change()
            {
                ChangeType = e.ChangeType,
                Path = e.FullPath,
                Directory = false
            };
            if (IsMaterialSaving(change))
            {
                Pause();
                return;
            }
            changes.Add(change);
            shellTimer.Start();
        }

        /// <summary>
        /// Runs on a watcher thread and queues a rename under its old and new paths.
        /// </summary>
        private void Watcher_ItemRenamed(object sender, System.IO.RenamedEventArgs e)
        {
            if (_isStopped)
            {
                return;
            }
            if (ConvertServiceFiles.IsServiceFile(e.FullPath))
            {
                return;
            }
            // A service file renamed to a real name is queued as a creation of the new path.
            if (ConvertServiceFiles.IsServiceFile(e.OldFullPath))
            {
                Watcher_ItemCreated(sender, new System.IO.FileSystemEventArgs(System.IO.WatcherChangeTypes.Created, System.IO.Path.GetDirectoryName(e.FullPath), System.IO.Path.GetFileName(e.FullPath)));
                return;
            }
            // Outside materials, a path that fails the filter is kept only if its old path names a
            // nearby tree node.
            if (_listView.AssetCategory != AssetCategory.Materials &&
                !ItemsFilter.FilterItem(_listView.AssetCategory, e.FullPath) &&
                !IsTreeNode(e.OldFullPath))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(e.FullPath))
            {
                return;
            }
            // Duplicate check on the new path, since that is the path an event carries.
            if (changes.Any(chng => chng.Path == e.FullPath && chng.ChangeType == e.ChangeType))
            {
                return;
            }
            Change change = new Change()
            {
                ChangeType = e.ChangeType,
                Path = e.OldFullPath,
                NewPath = e.FullPath,
                Directory = AssetDirectory.Exists(e.FullPath)
            };
            if (IsMaterialSaving(change))
            {
                Pause();
                return;
            }
            changes.Add(change);
            shellTimer.Start();
        }

        /// <summary>
        /// Stops the timer, turns watcher events off, and swaps the timer's handler so the next
        /// tick runs ShellTimer_Restart. Queued changes stay in the queue until watching resumes.
        /// </summary>
        private void Pause()
        {
            shellTimer.Stop();
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
            }
            shellTimer.Elapsed -= ShellTimer_UpdateItems;
            shellTimer.Elapsed -= ShellTimer_Restart;
            shellTimer.Elapsed += ShellTimer_Restart;
            shellTimer.Start();
        }

        /// <summary>
        /// Fires once after a pause. It stops the timer and detaches itself, then calls Restart if
        /// a watcher exists.
        /// </summary>
        private void ShellTimer_Restart(object sender, EventArgs e)
        {
            shellTimer.Stop();
            shellTimer.Elapsed -= ShellTimer_Restart;
            if (watcher != null)
            {
                Restart();
            }
        }

        /// <summary>
        /// True when either path ends with .sv$ or .tmp, ignoring case, and is not a service file.
        /// </summary>
        private static bool IsMaterialSaving(Change change)
        {
            bool IsSaving(string path)
            {
                return !string.IsNullOrWhiteSpace(path) && !ConvertServiceFiles.IsServiceFile(path) &&
                       (path.EndsIgnoreCase(".sv$") || path.EndsIgnoreCase(".tmp"));
            }
            return IsSaving(change.NewPath) || IsSaving(change.Path);
        }

        /// <summary>
        /// In the Systems category, notices are ignored. Otherwise the label-edit hook moves from
        /// the previous category's tree to the current one, and watching is enabled.
        /// </summary>
        private void ParentForm_CategoryChanged(object sender, TabChangeEventArgs e)
        {
            if (e.NewCategory == AssetCategory.Systems)
            {
                Stop();
                return;
            }
            AssetCategory categoryPrev = e.PrevCategory;
            if (_parentForm.CategoryInfoDictionary.TryGetValue(categoryPrev, out var categoryPrevInfo))
            {
                categoryPrevInfo.TreeView.BeforeLabelEdit -= TreeView_BeforeLabelEdit;
            }
            if (_parentForm.CurrentCategoryInfo.TreeView != null)
            {
                _parentForm.CurrentCategoryInfo.TreeView.BeforeLabelEdit -= TreeView_BeforeLabelEdit;
                // Removing before adding keeps a single subscription when the same tree is shown
                // again.
                _parentForm.CurrentCategoryInfo.TreeView.BeforeLabelEdit += TreeView_BeforeLabelEdit;
            }
            Start();
        }

        private void TreeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            renamedNode = e.Node;
        }

        private void ListView_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            // The index is range-checked before the item is read.
            if (e.Item >= 0 && _listView.Items.Count > e.Item)
            {
                renamedItem = _listView.Items[e.Item];
            }
        }

        /// <summary>
        /// Stops and disposes the timer and watcher when the list view goes away.
        /// </summary>
        private void ListView_Disposed(object sender, EventArgs e)
        {
            shellTimer?.Stop();
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
                watcher?.Dispose();
                watcher = null;
            }
            shellTimer?.Dispose();
        }

        /// <summary>
        /// Stops the timer, turns events off and drops pending notices, so nothing from the
        /// previous folder is applied to the new one.
        /// </summary>
        private void ListView_NavigationComplete(object sender, NavigationCompleteEventArgs e)
        {
            shellTimer.Stop();
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
            }
            changes.Clear();

            // Disposed lists, missing nodes and nodes flagged Special get no watcher events.
            if (_listView.IsDisposed || e.CurrentNode == null || e.CurrentNode.Flags.HasFlag(NodeFlags.Special))
            {
                return;
            }
            // The watcher is placed on the parent of the current folder, and only when that parent
            // is a shell container with a legal path.
            var parent = _listView.CurrentFolder?.Parent;
            if (parent is ShellContainer && AssetPath.IsLegalPath(parent.ParsingName))
            {
                // Zip archives and drive roots are not watched.
                if (!parent.ParsingName.EndsIgnoreCase(".zip") && System.IO.Path.GetPathRoot(parent.ParsingName) != parent.ParsingName)
                {
                    try
                    {
                        if (watcher == null)
                        {
                            // The existing watcher is reused by changing its path.
                            watcher = new System.IO.FileSystemWatcher(parent.ParsingName);
                        }
                        else
                        {
                            watcher.Path = parent.ParsingName;
                        }
                        // Subfolders are included except in the materials category.
                        watcher.IncludeSubdirectories = _listView.AssetCategory != AssetCategory.Materials;
                        watcher.NotifyFilter = System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.DirectoryName | System.IO.NotifyFilters.LastWrite;
                        // Each handler is removed before it is added, so reusing the watcher never
                        // doubles a subscription.
                        watcher.Renamed -= Watcher_ItemRenamed;
                        watcher.Renamed += Watcher_ItemRenamed;
                        watcher.Changed -= Watcher_Updated;
                        // Content changes are handled only outside the materials category.
                        if (_listView.AssetCategory != AssetCategory.Materials)
                        {
                            watcher.Changed += Watcher_Updated;
                        }
                        watcher.Created -= Watcher_ItemCreated;
                        watcher.Created += Watcher_ItemCreated;
                        watcher.Deleted -= Watcher_ItemDeleted;
                        watcher.Deleted += Watcher_ItemDeleted;
                        watcher.EnableRaisingEvents = true;
                    }
                    catch (Exception)
                    {
                        // If setup throws, the watcher is disposed and cleared, and this folder is
                        // not watched.
                        if (watcher != null)
                        {
                            watcher.EnableRaisingEvents = false;
                            watcher.Dispose();
                            watcher = null;
                        }
                    }
                }
            }
        }
    }
}
