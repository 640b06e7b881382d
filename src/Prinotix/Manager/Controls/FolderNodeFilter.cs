/*
 * Filters a folder tree view as the user types. The first filtering pass snapshots the tree's root
 * nodes and the index paths of its expanded nodes, then replaces the roots with clones or new
 * folder nodes that match a parsed query. If an unanchored query can match subfolders, folders
 * that didn't match are handed to a background disk walk, which posts batches of matches back to
 * the UI thread. Keystrokes are debounced by a timer, and a generation counter bumped on every
 * cancel makes late batches from an older search be dropped. Clearing the text, or Suspend, puts
 * the snapshot back, re-expands it and tries to keep the list view's current folder selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using Microsoft.WindowsAPICodePack.Shell;
using NativeMethods = Prinotix.IO.NativeMethods;

namespace Prinotix.Manager.Controls
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// SetTreeView must be called before typing has any effect, because ApplyFilter returns at once
    /// while no tree view is set.
    /// </summary>
    public class FolderNodeFilter : UserControl
    {
        /// <summary>
        /// Timer interval in milliseconds; each keystroke restarts the timer, so a filtering query
        /// is applied 300 ms after the last change.
        /// </summary>
        private const int DEBOUNCE_INTERVAL = 300;
        /// <summary>
        /// Cap on root nodes in the filtered tree. The disk search starts only while the
        /// synchronous pass found fewer, and it stops once tree matches plus disk matches reach it.
        /// </summary>
        private const int MAX_RESULTS = 500;
        /// <summary>
        /// A pending disk batch is posted when it holds this many matches or when the time below
        /// has passed since the last post, whichever comes first.
        /// </summary>
        private const int BATCH_SIZE = 50;
        private const int BATCH_INTERVAL_MS = 250;
        private readonly System.Windows.Forms.Timer debounceTimer;
        /// <summary>
        /// Source for the running disk search. StartDiskSearch replaces it, and CancelSearch
        /// cancels and disposes it, then sets it to null.
        /// </summary>
        private CancellationTokenSource _searchCancellation;
        /// <summary>
        /// Incremented by CancelSearch and again by StartDiskSearch. Each search captures its
        /// value, and AddFoundFolders drops any batch whose captured value no longer equals this
        /// one.
        /// </summary>
        private int _generation;
        /// <summary>
        /// True while the tree shows filtered nodes in place of the snapshot in nodesCopy.
        /// </summary>
        private bool _isFilterShown;
        private bool _isSuspended;
        /// <summary>
        /// Selection taken by Suspend, kept so a later filter pass or disk batch can select the
        /// equivalent new node while the list view still shows the old, detached one.
        /// </summary>
        private SelectionState _pendingSelection;
        private TreeviewAsset _treeView;
        private IContainer components;
        private Prinotix.Forms.Label buttonClearFilter;
        public TextBoxEx textBoxFilter;
        private ToolTipAdvanced toolTip;
        /// <summary>
        /// Original root nodes. An empty list means no snapshot, and ApplyFilter only takes one
        /// then, so successive queries filter the original roots rather than the previous results.
        /// </summary>
        private readonly List<TreeNode> nodesCopy = new List<TreeNode>();
        /// <summary>
        /// Paths of child indexes from the roots to each expanded node, e.g. {2, 0} is the first
        /// child of the third root. A parent's path is always recorded before its children's.
        /// </summary>
        private readonly List<int[]> expandedCopy = new List<int[]>();
        /// <summary>
        /// Per-type cache of whether a node type is concrete and has a parameterless constructor,
        /// so the reflection in CanClone runs once per type. It is static and shared by every
        /// instance.
        /// </summary>
        private static readonly Dictionary<Type, bool> cloneableTypes = new Dictionary<Type, bool>();

        public FolderNodeFilter()
        {
            InitializeComponent();
            debounceTimer = new System.Windows.Forms.Timer { Interval = DEBOUNCE_INTERVAL };
            debounceTimer.Tick += DebounceTimer_Tick;
            // Recomputes the clear button's colour each time its visibility toggles.
            this.buttonClearFilter.VisibleChanged += ButtonClearFilter_ForeColorChanged;
            ApplyLocalization();
            // Resources.LocaleChanged is static, so Dispose must unsubscribe or the event would
            // keep this control reachable.
            Resources.LocaleChanged += Loc_LocaleChanged;
        }

        /// <summary>
        /// Invoked on the UI thread once per disk search. The predicate it returns then runs on the
        /// background task. A null factory or a null predicate excludes nothing, and a predicate
        /// that throws counts as not excluded.
        /// </summary>
        public Func<Func<string, bool>> CreatePathExcludedPredicate { get; set; }

        /// <summary>
        /// False while suspended, and whenever the text parses to an empty query: empty text, a
        /// single character, or tokens made only of '*'.
        /// </summary>
        public bool IsFiltered => !_isSuspended && !FolderQuery.Parse(this.textBoxFilter.Text).IsEmpty;

        /// <summary>
        /// Gets the tree view affected by this filter.
        /// </summary>
        public TreeviewAsset TreeView => _treeView;

        private bool IsMaterialsTree => _treeView?.Type == AssetCategory.Materials;

        /// <summary>
        /// Gets the original nodes while filtering.
        /// If this filter isn't applied, it returns an empty collection.
        /// So you can check whether this filter is applied by checking the returned collection is empty or not.
        /// But this object will be changed when the filter is cleared.
        /// </summary>
        public IReadOnlyCollection<TreeNode> GetOriginalNodes()
        {
            // During the debounce delay IsFiltered can already be true before any snapshot exists,
            // and nodesCopy is then still empty.
            if (!IsFiltered)
            {
                return new List<TreeNode>().AsReadOnly();
            }

            return nodesCopy.AsReadOnly();
        }

        /// <summary>
        /// Set a new tree view to be filtered.
        /// </summary>
        public void SetTreeView(TreeviewAsset treeView)
        {
            // Detaches the previous tree so its Visible and Enabled changes stop driving this
            // control. Neither the snapshot nor that tree's nodes are restored here.
            if (_treeView != null)
            {
                _treeView.VisibleChanged -= treeView_VisibleChanged;
                _treeView.EnabledChanged -= treeView_EnabledChanged;
            }

            // The argument must not be null, because it is dereferenced right after.
            _treeView = treeView;
            _treeView.VisibleChanged += treeView_VisibleChanged;
            _treeView.EnabledChanged += treeView_EnabledChanged;

            // The tooltip text depends on the tree's category, so it is refreshed for the new
            // tree.
            ApplyLocalization();
        }

        /// <summary>
        /// Clear the filter text and all internal states.
        /// </summary>
        public void Reset()
        {
            // When the text actually changes, assigning it runs textBoxFilter_TextChanged, which
            // restores the snapshot unless suspended. The lists and flags are cleared after that.
            CancelSearch();
            this.textBoxFilter.Text = string.Empty;
            nodesCopy.Clear();
            expandedCopy.Clear();
            _isFilterShown = false;
            _pendingSelection = null;
        }

        /// <summary>
        /// Pauses filtering while preserving the filter text and restores the unfiltered tree.
        /// </summary>
        public void Suspend()
        {
            // Stops the timer so that a pending keystroke can't apply the filter while suspended.
            debounceTimer.Stop();
            CancelSearch();

            if (_treeView == null || _treeView.IsDisposed)
            {
                return;
            }

            _isSuspended = true;
            // Takes the current filtered selection. If none is available, it keeps the earlier
            // pending selection as long as the list view still shows that detached node.
            _pendingSelection = _isFilterShown
                ? CaptureSelection() ?? (IsPendingSelectionShown() ? _pendingSelection : null)
                : null;

            if (_isFilterShown)
            {
                // Passing false leaves the selection as it is. RestoreNodes also raises
                // FilterCleared and Filtered and empties the snapshot, so Resume takes a fresh
                // one.
                RestoreNodes(false);
            }
            else
            {
                nodesCopy.Clear();
                expandedCopy.Clear();
            }
        }

        /// <summary>
        /// Resumes filtering with the preserved filter text, applying it if the text itself is filtering.
        /// </summary>
        public void Resume()
        {
            if (!_isSuspended)
            {
                return;
            }

            _isSuspended = false;
            // Evaluated after clearing _isSuspended, so the preserved text decides. ApplyFilter
            // then snapshots the restored tree and tries to bind _pendingSelection.
            if (IsFiltered)
            {
                ApplyFilter();
            }
        }

        /// <summary>
        /// The event handler raised when the state of this object is affected.
        /// For example, when the filter is applied or cleared, this handler will be called.
        /// </summary>
        public event EventHandler Filtered;

        /// <summary>
        /// Raised with the FolderBase roots added: once after the synchronous pass, when it added
        /// any, and once per disk batch.
        /// </summary>
        public event EventHandler<FolderNodesAddedEventArgs> NodesAdded;

        /// <summary>
        /// Raised only when filtered nodes were shown and the snapshot is put back. It comes before
        /// the final Filtered and before the snapshot is released.
        /// </summary>
        public event EventHandler FilterCleared;

        private void ApplyLocalization()
        {
            this.textBoxFilter.Placeholder = Resources.StatusData_FilterEllipsis;
            // Materials trees get their own tooltip text. It is chosen again whenever the locale
            // or the tree changes.
            this.toolTip.SetToolTip(this.textBoxFilter, IsMaterialsTree
                ? Resources.FolderNodeFilter_MaterialsFilterTooltip
                : Resources.FolderNodeFilter_FilterTooltip);
        }

        private void Loc_LocaleChanged(object sender, EventArgs e) => ApplyLocalization();

        private void treeView_VisibleChanged(object sender, EventArgs e) => Visible = _treeView.Visible;

        private void treeView_EnabledChanged(object sender, EventArgs e) => Enabled = _treeView.Enabled;

        private void textBoxFilter_TextChanged(object sender, EventArgs e)
        {
            // The button shows for any non-whitespace text, including a single character that
            // doesn't yet filter.
            this.buttonClearFilter.Visible = !string.IsNullOrWhiteSpace(this.textBoxFilter.Text);

            // Stops the running search at once, so results for the previous text stop arriving
            // while the user is still typing.
            CancelSearch();
            debounceTimer.Stop();

            if (_isSuspended)
            {
                return;
            }

            // Text that doesn't filter is applied immediately, which restores the tree without
            // waiting for the debounce.
            if (!IsFiltered)
            {
                ApplyFilter();
                return;
            }

            // Stop followed by Start restarts the countdown, so only a pause in typing triggers
            // ApplyFilter.
            debounceTimer.Start();
        }

        private void DebounceTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the filter runs once per pause instead of every interval.
            debounceTimer.Stop();
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            if (_treeView == null || _treeView.IsDisposed || _isSuspended)
            {
                return;
            }

            // Bumps the generation, so batches still queued from the previous query are ignored
            // when they reach the UI thread.
            CancelSearch();
            FolderQuery query = FolderQuery.Parse(this.textBoxFilter.Text);
            if (query.IsEmpty)
            {
                // Also runs when no filter is shown, to clear the tree's IsFiltered flag and any
                // snapshot and to raise Filtered.
                RestoreNodes(true);
                return;
            }

            if (nodesCopy.Count == 0)
            {
                TakeSnapshot();
            }

            var roots = new List<SearchRoot>();
            // Case-insensitive set shared by the synchronous pass and the disk walk, so a
            // directory already added, or already queued as a search root, isn't added again. A
            // new set is built on each call, so after the start the background task is its only
            // user.
            var seenPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            _treeView.BeginUpdate();
            try
            {
                // Detaches the snapshot nodes, which stay referenced by nodesCopy. Everything
                // inserted below is a clone or a new node, so the originals are left unchanged for
                // RestoreNodes.
                _treeView.Nodes.Clear();
                CollectNodes(nodesCopy, query, roots, seenPaths);
            }
            finally
            {
                _treeView.EndUpdate();
            }

            _isFilterShown = true;
            _treeView.IsFiltered = true;

            Filtered?.Invoke(this, EventArgs.Empty);

            List<FolderBase> added = _treeView.Nodes.OfType<FolderBase>().ToList();
            if (added.Count > 0)
            {
                NodesAdded?.Invoke(this, new FolderNodesAddedEventArgs(added));
            }

            TryBindPendingSelection(added);

            // Passes the current root count, so the MAX_RESULTS cap covers tree matches and disk
            // matches together.
            if (roots.Count > 0 && _treeView.Nodes.Count < MAX_RESULTS)
            {
                StartDiskSearch(query, roots, seenPaths, _treeView.Nodes.Count);
            }
        }

        /// <summary>
        /// Records the expanded positions so that RestoreNodes can expand the same index paths
        /// after adding the roots back.
        /// </summary>
        private void TakeSnapshot()
        {
            nodesCopy.Clear();
            expandedCopy.Clear();

            CollectExpanded(_treeView.Nodes, new List<int>());
            nodesCopy.AddRange(_treeView.Nodes.Cast<TreeNode>());
        }

        /// <summary>
        /// prefix works as a stack: push the index, store a copy, recurse, then pop. A collapsed
        /// node is skipped along with its whole subtree. Example: root 0 expanded with its first
        /// child expanded, and root 1 collapsed, gives {0} and {0, 0}.
        /// </summary>
        private void CollectExpanded(TreeNodeCollection nodes, List<int> prefix)
        {
            for (int index = 0; index < nodes.Count; index++)
            {
                TreeNode node = nodes[index];
                if (!node.IsExpanded)
                {
                    continue;
                }

                prefix.Add(index);
                expandedCopy.Add(prefix.ToArray());
                CollectExpanded(node.Nodes, prefix);
                prefix.RemoveAt(prefix.Count - 1);
            }
        }

        private void RestoreNodes(bool reselect)
        {
            // When filtered nodes aren't shown, only the flag and snapshot are cleared and
            // Filtered is raised.
            if (_isFilterShown)
            {
                _isFilterShown = false;

                SelectionState selection = null;
                if (reselect)
                {
                    // Captured from the filtered tree before it is cleared. If no usable node is
                    // found, it falls back to the pending selection while the list view still
                    // shows it.
                    selection = CaptureSelection() ?? (IsPendingSelectionShown() ? _pendingSelection : null);
                    _pendingSelection = null;
                }

                // Read before the roots are replaced, because the branch below needs to know
                // whether this node belongs to the restored tree.
                FolderBase currentNode = _treeView.ListView?.CurrentNode as FolderBase;

                _treeView.BeginUpdate();
                try
                {
                    _treeView.Nodes.Clear();
                    foreach (TreeNode node in nodesCopy)
                    {
                        _treeView.Nodes.Add(node);
                    }

                    // Index paths are expanded in recorded order, so each parent is reached before
                    // its children. Paths that no longer fit the tree are skipped.
                    foreach (int[] indexPath in expandedCopy)
                    {
                        FindByIndexPath(indexPath)?.Expand();
                    }
                }
                finally
                {
                    _treeView.EndUpdate();
                }

                // With no captured filtered selection, a current node that belongs to this tree
                // again after the restore is selected directly. Every other case goes through
                // ReselectNode, which does nothing for null.
                if (reselect && selection == null && currentNode != null && currentNode.TreeView == _treeView)
                {
                    _treeView.SelectedNode = currentNode;
                }
                else
                {
                    ReselectNode(selection);
                }

                // Handlers run while the tree's IsFiltered flag is still set and the snapshot is
                // still held.
                FilterCleared?.Invoke(this, EventArgs.Empty);
            }

            _treeView.IsFiltered = false;
            nodesCopy.Clear();
            expandedCopy.Clear();

            Filtered?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null for an empty path or for any index beyond its level's node count.
        /// </summary>
        private TreeNode FindByIndexPath(int[] indexPath)
        {
            TreeNodeCollection nodes = _treeView.Nodes;
            TreeNode node = null;
            foreach (int index in indexPath)
            {
                if (index >= nodes.Count)
                {
                    return null;
                }

                node = nodes[index];
                nodes = node.Nodes;
            }

            return node;
        }

        private SelectionState CaptureSelection()
        {
            FolderBase node = _treeView.ListView?.CurrentNode as FolderBase;
            // Only a node that belongs to this tree and has a Name qualifies, because ReselectNode
            // looks nodes up by their Name key.
            if (node == null || node.TreeView != _treeView || string.IsNullOrEmpty(node.Name))
            {
                return null;
            }

            return new SelectionState
            {
                Node = node,
                Name = node.Name,
                DbIndex = node.DbIndex,
                CanonicalPath = node.CanonicalPath,
                RootDbIndex = node.RootDbIndex,
            };
        }

        private void ReselectNode(SelectionState selection)
        {
            if (selection == null)
            {
                return;
            }

            // Searches every level by Name key. When a DbIndex is set, that alone decides;
            // otherwise the same root and canonical path must match.
            IEnumerable<FolderBase> candidates = _treeView.Nodes.Find(selection.Name, true).OfType<FolderBase>();
            FolderBase target = selection.DbIndex > 0
                ? candidates.FirstOrDefault(node => node.DbIndex == selection.DbIndex)
                : candidates.FirstOrDefault(node => IsSameFolder(node, selection));

            // Fallback lookup by canonical path, accepted only when both the name and the root
            // index agree with the captured state.
            if (target == null && !string.IsNullOrEmpty(selection.CanonicalPath)
                && _treeView.FindNodeByPath(_treeView.Nodes, selection.CanonicalPath) is FolderBase byPath
                && string.Equals(byPath.Name, selection.Name, StringComparison.OrdinalIgnoreCase)
                && byPath.RootDbIndex == selection.RootDbIndex)
            {
                target = byPath;
            }

            if (target != null)
            {
                SelectWithoutNavigation(target);
            }
        }

        private bool IsPendingSelectionShown()
        {
            FolderBase node = _treeView.ListView?.CurrentNode as FolderBase;
            // True when the list view still shows exactly the captured node object and that node
            // has been detached from any tree.
            return _pendingSelection != null && node != null && node.TreeView == null && node == _pendingSelection.Node;
        }

        private void TryBindPendingSelection(IEnumerable<FolderBase> nodes)
        {
            if (_pendingSelection == null)
            {
                return;
            }

            // The list view has moved to another node, so the pending selection no longer applies.
            if (!IsPendingSelectionShown())
            {
                _pendingSelection = null;
                return;
            }

            FolderBase target = FindSelected(nodes, _pendingSelection);
            if (target == null)
            {
                // Kept when there is no match yet, so a later disk batch can still bind it.
                return;
            }

            _pendingSelection = null;
            SelectWithoutNavigation(target);
        }

        /// <summary>
        /// Depth-first search through nodes and their descendants. The name must match without
        /// regard to case, plus the DbIndex when it is set, or otherwise the root and canonical
        /// path.
        /// </summary>
        private static FolderBase FindSelected(IEnumerable<FolderBase> nodes, SelectionState selection)
        {
            foreach (FolderBase node in nodes)
            {
                if (string.Equals(node.Name, selection.Name, StringComparison.OrdinalIgnoreCase)
                    && (selection.DbIndex > 0 ? node.DbIndex == selection.DbIndex : IsSameFolder(node, selection)))
                {
                    return node;
                }

                FolderBase match = FindSelected(node.Nodes.OfType<FolderBase>(), selection);
                if (match != null)
                {
                    return match;
                }
            }

            return null;
        }

        private void SelectWithoutNavigation(FolderBase node)
        {
            FolderBase current = _treeView.ListView?.CurrentNode as FolderBase;
            // When the list view still shows a detached node with the same DbIndex and name, it is
            // rebound to the new node before the tree selection changes.
            if (current != null && current.TreeView == null && current.DbIndex == node.DbIndex
                && string.Equals(current.Name, node.Name, StringComparison.OrdinalIgnoreCase))
            {
                _treeView.RebindListViewNode(node);
            }

            _treeView.SelectedNode = node;
        }

        private static bool IsSameFolder(FolderBase node, SelectionState selection)
        {
            return node.RootDbIndex == selection.RootDbIndex
                && string.Equals(node.CanonicalPath, selection.CanonicalPath, StringComparison.OrdinalIgnoreCase);
        }

        private void CollectNodes(IEnumerable<TreeNode> nodes, FolderQuery query, List<SearchRoot> roots, HashSet<string> seenPaths)
        {
            foreach (TreeNode treeNode in nodes)
            {
                // Placeholder DefaultNode entries and nodes that aren't folders add nothing to the
                // filtered tree.
                if (treeNode is DefaultNode || !(treeNode is FolderBase folder))
                {
                    continue;
                }

                // Libraries are matched as a whole and cloned with their subtree. They are never
                // descended into or searched on disk.
                if (folder is MaterialLibrary library)
                {
                    if (MatchLibrary(library, query) && CanClone(library))
                    {
                        AddVirtualNode(library);
                    }

                    continue;
                }

                string directory = GetDirectoryPath(folder);
                if (directory == null)
                {
                    // A node without a directory is cloned when its text matches a non-path query.
                    // Otherwise its children are examined instead.
                    if (query.MatchVirtual(folder.Text) && CanClone(folder))
                    {
                        AddVirtualNode(folder);
                        continue;
                    }

                    CollectNodes(folder.Nodes.Cast<TreeNode>(), query, roots, seenPaths);
                    continue;
                }

                // A directory already seen is skipped entirely, including its children.
                if (!seenPaths.Add(directory))
                {
                    continue;
                }

                // Anchored queries only look at nodes on their drive or server, and never search
                // the disk. A root-only query such as "C:\" adds every node on that drive.
                if (query.IsAnchored)
                {
                    if (!query.IsOnRoot(directory))
                    {
                        continue;
                    }

                    if (query.IsRootOnly || query.MatchFolder(folder.Text, directory))
                    {
                        AddFolderNode(folder, directory);
                    }
                    else
                    {
                        CollectNodes(folder.Nodes.Cast<TreeNode>(), query, roots, seenPaths);
                    }

                    continue;
                }

                // Unanchored: a match is added, a materials tree is searched through its child
                // nodes, and other trees hand the folder to the disk walk when the query allows
                // it. When it doesn't, the folder and its children are dropped.
                if (query.MatchFolder(folder.Text, directory))
                {
                    AddFolderNode(folder, directory);
                }
                else if (IsMaterialsTree)
                {
                    CollectNodes(folder.Nodes.Cast<TreeNode>(), query, roots, seenPaths);
                }
                else if (query.CanSearchDisk)
                {
                    roots.Add(new SearchRoot
                    {
                        Path = directory,
                        CanonicalPath = folder.CanonicalPath,
                        RootDbIndex = folder.RootDbIndex,
                    });
                }
            }
        }

        private static bool MatchLibrary(MaterialLibrary library, FolderQuery query)
        {
            // A library whose Name is a drive or UNC path is backed by the filesystem; for any
            // other library systemPath stays null.
            string systemPath = IsSystemPath(library.Name) ? library.Name : null;
            if (query.IsPath)
            {
                // Filesystem-backed libraries are matched by their parsing name only,
                // since their display text can be localized.
                return systemPath != null && query.MatchFolder(Path.GetFileName(systemPath), systemPath);
            }

            // Non-path queries may match either the display text or the folder's file name, e.g.
            // "tex" matches a library shown as "Textures".
            return query.MatchFolder(library.Text, systemPath ?? library.Text)
                || (systemPath != null && query.MatchFolder(Path.GetFileName(systemPath), systemPath));
        }

        /// <summary>
        /// Returns the path without a trailing backslash, e.g. "C:\" becomes "C:". Null marks a
        /// catalog, a library, or a node without a usable filesystem path.
        /// </summary>
        private static string GetDirectoryPath(FolderBase folder)
        {
            if (folder is Catalog || folder is MaterialLibrary)
            {
                return null;
            }

            if (IsSystemPath(folder.Name))
            {
                return folder.Name.TrimEnd('\\');
            }

            try
            {
                ShellObject shell = folder.NodeShell;
                // The shell parsing name is only tried for nodes that report IsFolder.
                if (shell != null && folder.IsFolder && IsSystemPath(shell.ParsingName))
                {
                    return shell.ParsingName.TrimEnd('\\');
                }
            }
            catch (Exception)
            {
                // The shell object isn't available; treat the folder as a virtual node.
            }

            return null;
        }

        /// <summary>
        /// Accepts "D:\Assets" and "\\server\share". Rejects "D:", "D:Assets" and anything shorter
        /// than three characters.
        /// </summary>
        private static bool IsSystemPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.Length < 3)
            {
                return false;
            }

            return (path[1] == ':' && path[2] == '\\') || path.StartsWith(@"\\", StringComparison.Ordinal);
        }

        private void AddVirtualNode(FolderBase folder)
        {
            // Callers check CanClone first, because Clone builds the subtree from the node types
            // themselves.
            var clone = (FolderBase)folder.Clone();
            clone.CaptureCanonicalState(folder);
            _treeView.Nodes.Add(clone);
        }

        private void AddFolderNode(FolderBase folder, string directory)
        {
            FolderBase node;
            // A clone keeps the original node's type but drops its children. A single placeholder
            // is added when the original had any, so the node can still be expanded without
            // copying the subtree.
            if (folder is ISystemFolder && CanClone(folder))
            {
                node = (FolderBase)folder.Clone();
                node.Nodes.Clear();

                if (folder.Nodes.Count > 0)
                {
                    node.Nodes.Add(new DefaultNode());
                }
            }
            else
            {
                // Other folders are rebuilt from the directory, always marked as having
                // subfolders.
                node = CreateFolderNode(directory, true);
            }

            node.CaptureCanonicalState(folder);
            _treeView.Nodes.Add(node);
        }

        /// <summary>
        /// Checks the node's type and then every descendant recursively. Only the per-type result
        /// is cached, so the walk over children repeats on each call.
        /// </summary>
        private static bool CanClone(TreeNode node)
        {
            Type type = node.GetType();
            if (!cloneableTypes.TryGetValue(type, out bool cloneable))
            {
                cloneable = !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null;
                cloneableTypes[type] = cloneable;
            }

            if (!cloneable)
            {
                return false;
            }

            foreach (TreeNode child in node.Nodes)
            {
                if (!CanClone(child))
                {
                    return false;
                }
            }

            return true;
        }

        private FolderBase CreateFolderNode(string directory, bool hasSubfolders)
        {
            FolderBase node;
            // Material folders always get a placeholder child. System folders get one only when
            // subfolders were detected.
            if (_treeView.Type == AssetCategory.Materials)
            {
                node = new MaterialFolder(directory);
                node.Nodes.Add(new DefaultNode());
            }
            else
            {
                node = new SystemFolder(directory);
                if (hasSubfolders)
                {
                    node.Nodes.Add(new DefaultNode());
                }
            }

            return node;
        }

        private void StartDiskSearch(FolderQuery query, List<SearchRoot> roots, HashSet<string> seenPaths, int foundCount)
        {
            var cancellation = new CancellationTokenSource();
            _searchCancellation = cancellation;
            // Runs after ApplyFilter's CancelSearch, so this search gets a generation no earlier
            // batch can carry.
            int generation = ++_generation;
            Func<string, bool> isPathExcluded = CreatePathExcludedPredicate?.Invoke();
            CancellationToken token = cancellation.Token;

            // The predicate, generation and token are captured on the UI thread before the walk
            // moves to the thread pool.
            Task.Run(() =>
            {
                try
                {
                    SearchDisk(query, roots, seenPaths, foundCount, isPathExcluded, generation, token);
                }
                catch (OperationCanceledException)
                {
                    // Canceled by the next keystroke or by restoring the filter. Nothing to clean up.
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex);
                }
            }, token);
        }

        /// <summary>
        /// Breadth-first walk over a queue of directory and originating root pairs. A matched
        /// folder isn't descended into. Entries flagged true by EnumerateSubfolders are archives
        /// and are never queued.
        /// </summary>
        private void SearchDisk(FolderQuery query, List<SearchRoot> roots, HashSet<string> seenPaths, int foundCount, Func<string, bool> isPathExcluded, int generation, CancellationToken token)
        {
            var queue = new Queue<KeyValuePair<string, SearchRoot>>();
            foreach (SearchRoot root in roots)
            {
                queue.Enqueue(new KeyValuePair<string, SearchRoot>(root.Path, root));
            }

            var batch = new List<FoundFolder>();
            var stopwatch = Stopwatch.StartNew();
            while (queue.Count > 0)
            {
                token.ThrowIfCancellationRequested();
                KeyValuePair<string, SearchRoot> entry = queue.Dequeue();

                foreach ((string name, bool hasSubfolders) in EnumerateSubfolders(entry.Key, token))
                {
                    // Roots have no trailing backslash, so "D:" plus "Lib" gives "D:\Lib".
                    string path = entry.Key + "\\" + name;
                    // Skips any path with a "cache" component, excluded paths, and paths seen in
                    // the tree or earlier in the walk.
                    if (IsCachePath(path) || IsExcluded(isPathExcluded, path)
                        || !seenPaths.Add(path))
                    {
                        continue;
                    }

                    if (query.MatchFolder(name, path))
                    {
                        batch.Add(new FoundFolder
                        {
                            Path = path,
                            HasSubfolders = hasSubfolders || HasSubfolders(path),
                            Root = entry.Value,
                        });

                        // foundCount starts at the number of tree roots, e.g. 480 roots leave room
                        // for 20 disk matches.
                        if (++foundCount >= MAX_RESULTS)
                        {
                            PostResults(batch, generation);
                            return;
                        }

                        if (batch.Count >= BATCH_SIZE || stopwatch.ElapsedMilliseconds > BATCH_INTERVAL_MS)
                        {
                            PostResults(batch, generation);
                            // A new list is allocated because the posted one now belongs to the UI
                            // thread.
                            batch = new List<FoundFolder>();
                            stopwatch.Restart();
                        }
                    }
                    else if (!hasSubfolders)
                    {
                        // A non-matching plain directory is searched deeper. A non-matching
                        // archive isn't.
                        queue.Enqueue(new KeyValuePair<string, SearchRoot>(path, entry.Value));
                    }
                }

                // Checked after each directory, so a partial batch still appears once the interval
                // passes, even when single directories take long.
                if (batch.Count > 0 && stopwatch.ElapsedMilliseconds > BATCH_INTERVAL_MS)
                {
                    PostResults(batch, generation);
                    batch = new List<FoundFolder>();
                    stopwatch.Restart();
                }
            }

            // Posts whatever remains; PostResults ignores an empty batch.
            PostResults(batch, generation);
        }

        /// <summary>
        /// Lazy iterator. The finally block closes the find handle whether enumeration ends, is
        /// abandoned early or throws. A directory that can't be opened yields nothing.
        /// </summary>
        private static IEnumerable<(string Name, bool HasSubfolders)> EnumerateSubfolders(string directory, CancellationToken token)
        {
            NativeMethods.WIN32_FIND_DATA findData = default;
            IntPtr handle = NativeMethods.FindFirstFileFast(directory + @"\*", out findData);
            if (!NativeMethods.IsValidHandle(handle))
            {
                yield break;
            }

            try
            {
                do
                {
                    token.ThrowIfCancellationRequested();
                    if (IsVisibleSubfolder(findData))
                    {
                        // Directories come with false and archives with true.
                        yield return (findData.cFileName, false);
                    }
                    else if (IsVisibleArchive(findData))
                    {
                        yield return (findData.cFileName, true);
                    }
                }
                while (NativeMethods.FindNextFile(handle, out findData));
            }
            finally
            {
                NativeMethods.FindClose(handle);
            }
        }

        /// <summary>
        /// Stops at the first visible subfolder. Archives don't count here.
        /// </summary>
        private static bool HasSubfolders(string directory)
        {
            NativeMethods.WIN32_FIND_DATA findData = default;
            IntPtr handle = NativeMethods.FindFirstFileFast(directory + @"\*", out findData);
            if (!NativeMethods.IsValidHandle(handle))
            {
                return false;
            }

            try
            {
                do
                {
                    if (IsVisibleSubfolder(findData))
                    {
                        return true;
                    }
                }
                while (NativeMethods.FindNextFile(handle, out findData));
            }
            finally
            {
                NativeMethods.FindClose(handle);
            }

            return false;
        }

        private static bool IsVisibleSubfolder(NativeMethods.WIN32_FIND_DATA findData)
        {
            string name = findData.cFileName;
            if (string.IsNullOrWhiteSpace(name) || name == "." || name == "..")
            {
                return false;
            }

            FileAttributes attributes = findData.dwFileAttributes;
            // Hidden and temporary entries are excluded, as are reparse points, so junctions and
            // symbolic links are not followed.
            return (attributes & FileAttributes.Directory) == FileAttributes.Directory
                && (attributes & FileAttributes.Hidden) != FileAttributes.Hidden
                && (attributes & FileAttributes.Temporary) != FileAttributes.Temporary
                && (attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint;
        }

        private static bool IsVisibleArchive(NativeMethods.WIN32_FIND_DATA findData)
        {
            FileAttributes attributes = findData.dwFileAttributes;
            return (attributes & FileAttributes.Directory) != FileAttributes.Directory
                && (attributes & FileAttributes.Hidden) != FileAttributes.Hidden
                && (attributes & FileAttributes.Temporary) != FileAttributes.Temporary
                && ArchiveHelper.IsArchive(findData.cFileName);
        }

        /// <summary>
        /// The added backslash makes a final "cache" component count: "D:\Proj\Cache" matches,
        /// "D:\Cached" doesn't.
        /// </summary>
        private static bool IsCachePath(string path) => (path + "\\").IndexOf("\\cache\\", StringComparison.OrdinalIgnoreCase) >= 0;

        private static bool IsExcluded(Func<string, bool> isPathExcluded, string path)
        {
            if (isPathExcluded == null)
            {
                return false;
            }

            try
            {
                return isPathExcluded(path);
            }
            catch (Exception)
            {
                // The exclusion check may be unavailable in some environments.
                // Treat the path as not excluded for those environments.
                return false;
            }
        }

        /// <summary>
        /// Called on the background task. BeginInvoke queues AddFoundFolders on the UI thread
        /// without waiting for it.
        /// </summary>
        private void PostResults(List<FoundFolder> batch, int generation)
        {
            if (batch.Count == 0 || this.IsDisposed || !this.IsHandleCreated)
            {
                return;
            }

            try
            {
                this.BeginInvoke((Action)(() => AddFoundFolders(batch, generation)));
            }
            catch (InvalidOperationException)
            {
                // The handle was destroyed between the check and the invoke.
            }
        }

        private void AddFoundFolders(List<FoundFolder> batch, int generation)
        {
            // Drops batches from a cancelled or replaced search, and any that arrive after the
            // filtered view was closed.
            if (generation != _generation || !_isFilterShown || _treeView == null || _treeView.IsDisposed)
            {
                return;
            }

            string separator = _treeView.PathSeparator;
            var addedNodes = new List<FolderBase>(batch.Count);

            _treeView.BeginUpdate();
            try
            {
                foreach (FoundFolder folder in batch)
                {
                    FolderBase node = CreateFolderNode(folder.Path, folder.HasSubfolders);

                    // Example: root "D:\Assets" with CanonicalPath "R", and found
                    // "D:\Assets\Wood\Oak" with separator "/", gives "R/Wood/Oak".
                    string relativePath = folder.Path.Substring(folder.Root.Path.Length).TrimStart('\\');
                    string canonicalPath = folder.Root.CanonicalPath + separator + relativePath.Replace("\\", separator);
                    node.CaptureCanonicalState(canonicalPath, folder.Root.RootDbIndex);

                    _treeView.Nodes.Add(node);
                    addedNodes.Add(node);
                }
            }
            finally
            {
                _treeView.EndUpdate();
            }

            // Raised once per batch, so listeners see results grow while the walk continues.
            Filtered?.Invoke(this, EventArgs.Empty);
            NodesAdded?.Invoke(this, new FolderNodesAddedEventArgs(addedNodes));
            TryBindPendingSelection(addedNodes);
        }

        private void CancelSearch()
        {
            // Bumped even when no search is running, so batches already queued on the UI thread
            // are ignored.
            _generation++;

            CancellationTokenSource cancellation = _searchCancellation;
            _searchCancellation = null;
            if (cancellation == null)
            {
                return;
            }

            cancellation.Cancel();
            cancellation.Dispose();
        }

        private void buttonClearFilter_Click(object sender, EventArgs e)
        {
            // Assigning the text raises TextChanged, which restores the tree at once.
            this.textBoxFilter.Text = string.Empty;
        }

        private void ButtonClearFilter_ForeColorChanged(object sender, EventArgs e)
        {
            // Recomputed from the control's current ForeColor and BackColor.
            this.buttonClearFilter.ForeColor = Colors.Mix(this.ForeColor, this.BackColor, 0.7f);
        }

        protected override void OnParentBackColorChanged(EventArgs e)
        {
            base.OnParentBackColorChanged(e);
            this.BackColor = this.Parent.BackColor;
        }

        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);

            // Keeps the clear button square and inside the box. For a 230×20 client area it
            // becomes 18×18 at (210, 1).
            int buttonSize = ClientSize.Height - 2;
            this.buttonClearFilter.MaximumSize = this.buttonClearFilter.Size = new Size(buttonSize, buttonSize);
            this.buttonClearFilter.Location = new Point(ClientSize.Width - buttonSize - 2, (ClientSize.Height - buttonSize) / 2);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancels the walk and bumps the generation, so batches already posted do nothing.
                CancelSearch();
                Resources.LocaleChanged -= Loc_LocaleChanged;

                debounceTimer?.Dispose();
                nodesCopy?.Clear();
                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.buttonClearFilter = new Prinotix.Forms.Label();
            this.textBoxFilter = new TextBoxEx();
            this.toolTip = new ToolTipAdvanced(this.components);
            this.SuspendLayout();
            //
            // buttonClearFilter
            //
            this.buttonClearFilter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonClearFilter.Cursor = Cursors.Default;
            this.buttonClearFilter.Font = new Font("Webdings", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(2)));
            this.buttonClearFilter.Margin = new Padding(0);
            this.buttonClearFilter.Padding = new Padding(0, 0, 0, 3);
            this.buttonClearFilter.Name = "buttonClearFilter";
            this.buttonClearFilter.Size = new Size(18, 18);
            this.buttonClearFilter.TabIndex = 0;
            this.buttonClearFilter.Text = "r";
            this.buttonClearFilter.TextAlign = ContentAlignment.MiddleCenter;
            this.buttonClearFilter.Visible = false;
            this.buttonClearFilter.BorderStyle = BorderStyle.None;
            this.buttonClearFilter.FormatFlags = TextFormatFlags.NoClipping | TextFormatFlags.SingleLine;
            this.buttonClearFilter.Click += this.buttonClearFilter_Click;
            //
            // textBoxFilter
            //
            this.textBoxFilter.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxFilter.Controls.Add(this.buttonClearFilter);
            this.textBoxFilter.Dock = DockStyle.Fill;
            this.textBoxFilter.Padding = new Padding(1);
            this.textBoxFilter.Location = new Point(0, 0);
            this.textBoxFilter.Name = "textBoxFilter";
            this.textBoxFilter.Placeholder = "Filter";
            this.textBoxFilter.Size = new Size(230, 20);
            this.textBoxFilter.TabIndex = 3;
            this.textBoxFilter.TextChanged += this.textBoxFilter_TextChanged;
            //
            // toolTip
            //
            this.toolTip.AutoPopDelay = 15000;
            //
            // FolderNodeFilter
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.textBoxFilter);
            this.Name = "FolderNodeFilter";
            this.Size = new Size(230, 20);
            this.textBoxFilter.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// What a filter will match.
        /// </summary>
        private sealed class FolderQuery
        {
            private static readonly char[] PathSeparators = { '\\', '/' };
            private static readonly char[] WildcardChars = { '*', '?' };
            private static readonly char[] InvalidNameChars = { ':', '<', '>', '"', '|' };
            /// <summary>
            /// One entry per token: whether that token holds '*' or '?'. IsMatch uses it to pick
            /// wildcard matching over substring matching.
            /// </summary>
            private readonly bool[] _isWildcard;

            private FolderQuery(string[] tokens, bool isPath, bool isUnc = false)
            {
                Tokens = tokens;
                IsPath = isPath;
                IsUnc = isUnc;
                _isWildcard = tokens.Select(token => token.IndexOfAny(WildcardChars) >= 0).ToArray();

                // A drive anchor comes from a first token of a letter and a colon, so both "c:"
                // alone and "c:\tex" anchor to "C:".
                if (!isUnc && tokens.Length > 0 && tokens[0].Length == 2 && char.IsLetter(tokens[0][0]) && tokens[0][1] == ':')
                {
                    DriveRoot = tokens[0].ToUpperInvariant();
                }
            }

            /// <summary>
            /// Gets the tokens to match, a part of the query after a '\' or '/' separates each token.
            /// Original case and wildcard characters ('*' and '?') are preserved.
            /// </summary>
            public string[] Tokens { get; }

            /// <summary>
            /// Gets the drive the query is anchored to by starting with it. eg. "C:".
            /// It is null when the query doesn't start with a drive.
            /// </summary>
            public string DriveRoot { get; }

            /// <summary>
            /// Gets a value indicating whether the query starts with a UNC prefix ("\\" or "//").
            /// </summary>
            public bool IsUnc { get; }

            /// <summary>
            /// Gets a value indicating whether the query is anchored.
            /// </summary>
            public bool IsAnchored => DriveRoot != null || IsUnc;

            /// <summary>
            /// Gets a value indicating whether the anchored query consists of its root only. eg. "C:\" or "\\server".
            /// </summary>
            public bool IsRootOnly => IsAnchored && Tokens.Length == 1;

            /// <summary>
            /// Gets a value indicating whether the specified path is on the drive or the UNC server the query is anchored to.
            /// </summary>
            public bool IsOnRoot(string path)
            {
                if (DriveRoot != null)
                {
                    return IsOnDrive(path);
                }

                // For UNC queries the path's first component is the server, compared with the
                // first token.
                if (!IsUnc || !path.StartsWith(@"\\", StringComparison.Ordinal))
                {
                    return false;
                }

                string server = path.Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                return IsMatch(server, 0);
            }

            /// <summary>
            /// Gets a value indicating whether the query can match subfolders.
            /// Names can't contain special characters, except the drive of an anchored query.
            /// </summary>
            public bool CanMatchSubfolders
            {
                get
                {
                    // The drive token of an anchored query is skipped, since its ':' belongs to
                    // the drive.
                    for (int i = 0; i < Tokens.Length; i++)
                    {
                        if (i == 0 && DriveRoot != null)
                        {
                            continue;
                        }

                        if (Tokens[i].IndexOfAny(InvalidNameChars) >= 0)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            public bool IsOnDrive(string path)
            {
                // "C:" accepts "C:" and "C:\x", but not "C:x".
                return DriveRoot != null
                    && path.StartsWith(DriveRoot, StringComparison.OrdinalIgnoreCase)
                    && (path.Length == DriveRoot.Length || path[DriveRoot.Length] == '\\' || path[DriveRoot.Length] == '/');
            }

            public bool CanSearchDisk => !IsAnchored && CanMatchSubfolders;

            /// <summary>
            /// Gets a value indicating whether the query is a path, containing a '\' or a '/'.
            /// </summary>
            public bool IsPath { get; }

            /// <summary>
            /// Gets a value indicating whether the query has no tokens at all.
            /// </summary>
            public bool IsEmpty => Tokens.Length == 0;

            /// <summary>
            /// Parses the query from the specified text.
            /// </summary>
            public static FolderQuery Parse(string text)
            {
                // Fewer than two characters after trimming gives an empty query, e.g. "a".
                text = text?.Trim() ?? string.Empty;
                if (text.Length < 2)
                {
                    return new FolderQuery(Array.Empty<string>(), isPath: false, isUnc: false);
                }

                if (text.IndexOfAny(PathSeparators) < 0)
                {
                    return Create(new[] { text }, isPath: false, isUnc: false);
                }

                // "wood\ oak/" gives ["wood", "oak"]. A bare "\\" gives no tokens and therefore an
                // empty query.
                string[] tokens = text.Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries)
                    .Select(token => token.Trim())
                    .Where(token => token.Length > 0)
                    .ToArray();

                bool isUnc = text.StartsWith(@"\\", StringComparison.Ordinal) || text.StartsWith("//", StringComparison.Ordinal);

                return Create(tokens, isPath: true, isUnc: isUnc);
            }

            private static FolderQuery Create(string[] tokens, bool isPath, bool isUnc = false)
            {
                if (tokens.All(token => token.Trim(new[] { '*' }).Length == 0))
                {
                    return new FolderQuery(Array.Empty<string>(), isPath: false, isUnc: false);
                }

                return new FolderQuery(tokens, isPath, isUnc);
            }

            /// <summary>
            /// Gets a value indicating whether the pattern matches the specified text.
            /// Wildcard-aware matching: '*' matches any sequence (including empty), '?' matches a single character.
            /// Case-insensitive, anchored at both ends. eg. "*Liv?" is matched to "Live" and "Olive" but not "Liv".
            /// </summary>
            private static bool WildcardMatch(string text, string pattern)
            {
                // Trace of "*Liv?" against "Olive": the '*' first takes nothing, 'L' fails against
                // 'O', and the '*' takes "O". "Liv" then matches, '?' takes 'e', and the pattern
                // ends with the text.
                int textIndex = 0, patternIndex = 0;
                int star = -1, starMatch = 0;
                while (textIndex < text.Length)
                {
                    if (patternIndex < pattern.Length && pattern[patternIndex] == '*')
                    {
                        // The last '*' so far matches an empty sequence, it is expanded when a mismatch occurs.
                        star = patternIndex++;
                        starMatch = textIndex;
                    }
                    else if (patternIndex < pattern.Length
                        && (pattern[patternIndex] == '?' || char.ToUpperInvariant(pattern[patternIndex]) == char.ToUpperInvariant(text[textIndex])))
                    {
                        patternIndex++;
                        textIndex++;
                    }
                    else if (star >= 0)
                    {
                        // Expand the last '*' by one more character and retry.
                        patternIndex = star + 1;
                        // Only the most recent '*' is retried: it takes one more character, and
                        // matching resumes just after it.
                        textIndex = ++starMatch;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Any trailing '*'s match an empty sequence.
                while (patternIndex < pattern.Length && pattern[patternIndex] == '*')
                {
                    patternIndex++;
                }

                // Any pattern character left unconsumed, apart from trailing '*'s, means no match.
                return patternIndex == pattern.Length;
            }

            /// <summary>
            /// Gets a value indicating whether the query matches a virtual node with no filesystem path. (eg. "My Library", "Quick Access")
            /// </summary>
            public bool MatchVirtual(string name) => !IsPath && !IsEmpty && IsMatch(name, 0);

            /// <summary>
            /// Gets a value indicating whether the query matches a folder with the specified name and path.
            /// </summary>
            public bool MatchFolder(string name, string path)
            {
                // Non-path queries check the name only, and the path is ignored.
                if (IsEmpty)
                {
                    return false;
                }

                if (!IsPath)
                {
                    return IsMatch(name, 0);
                }

                // Tokens line up with the end of the path. "assets\wood" against
                // "D:\Lib\Assets\Wood" compares "Assets" and "Wood", so it matches.
                string[] components = path.Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries);
                int offset = components.Length - Tokens.Length;

                // A UNC path is matched from its server, not relative to the end of the path.
                if (offset < 0 || (IsUnc && offset != 0))
                {
                    return false;
                }

                for (int i = 0; i < Tokens.Length; i++)
                {
                    if (!IsMatch(components[offset + i], i))
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Null or empty text never matches. Non-wildcard tokens match as case-insensitive
            /// substrings, except a UNC server.
            /// </summary>
            private bool IsMatch(string text, int index)
            {
                if (string.IsNullOrEmpty(text))
                {
                    return false;
                }

                if (_isWildcard[index])
                {
                    return WildcardMatch(text, Tokens[index]);
                }

                // A UNC path's server is a complete name, not a part of it. eg. "\\te" is not matched to "\\test".
                if (IsUnc && index == 0)
                {
                    return string.Equals(text, Tokens[0], StringComparison.OrdinalIgnoreCase);
                }

                return text.IndexOf(Tokens[index], StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// Path carries no trailing backslash. CanonicalPath and RootDbIndex come from the tree
        /// node and seed the canonical state of folders found below it.
        /// </summary>
        private sealed class SearchRoot
        {
            public string Path;

            public string CanonicalPath;

            public long RootDbIndex;
        }

        /// <summary>
        /// HasSubfolders decides whether CreateFolderNode gives a system folder a placeholder
        /// child.
        /// </summary>
        private sealed class FoundFolder
        {
            public string Path;

            public bool HasSubfolders;

            public SearchRoot Root;
        }

        /// <summary>
        /// Node is kept as a reference, because IsPendingSelectionShown compares object identity
        /// with the list view's current node.
        /// </summary>
        private sealed class SelectionState
        {
            public FolderBase Node;

            public string Name;

            public long DbIndex;

            public string CanonicalPath;

            public long RootDbIndex;
        }
    }
}
