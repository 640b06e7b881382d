using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;

namespace Prinotix.Forms.ShellControls
{
    /// <summary>
    /// The tree of shell nodes: several nodes can be selected (Ctrl and Shift clicks), nodes can be
    /// highlighted and coloured, a filter decides which folders stand in the tree, and nodes are found by
    /// their path.
    /// </summary>
    public class TreeViewBase : TreeView
    {
        private readonly List<ShellTreeNode> _selectedNodes = new List<ShellTreeNode>();
        private readonly Dictionary<TreeNode, Color> _highlights = new Dictionary<TreeNode, Color>();
        private int _drawingSuspended;

        /// <summary>Set while a Ctrl or Shift click changes the selection, so the single-node navigation waits.</summary>
        protected bool _afterMultiSelect;

        /// <summary>Set when a click goes back to one node after a multiple selection.</summary>
        protected bool _afterReselect;

        public TreeViewBase()
        {
            Initialize();
        }

        public event EventHandler<TreeViewNodesEventArgs> SelectedNodesChanged;

        /// <summary>Raised for each folder before it becomes a node; a handler can keep it out.</summary>
        public event EventHandler<FilterNodeEventArgs> NodesFilter;

        public event EventHandler<NodeMoveEventArgs> NodeMove;

        public event EventHandler<NodeCollectionChangedEventArgs> NodesChanged;

        /// <summary>Raised before <see cref="DisplayMenu"/> opens on a node; a handler can cancel it.</summary>
        public event CancelEventHandler OnBeforeDisplayNodeMenu;

        [DefaultValue(false)]
        public bool MultiplySelection { get; set; }

        /// <summary>Collapse the other branches when a node is expanded.</summary>
        [DefaultValue(false)]
        public bool AutoCollapse { get; set; }

        /// <summary>Expand a node with a single click on its text.</summary>
        [DefaultValue(false)]
        public bool ExpandSingleClick { get; set; }

        /// <summary>The menu shown on a right click on a node.</summary>
        public ContextMenuStrip DisplayMenu { get; set; }

        /// <summary>Set while the tree is filled in code, so selection changes do not navigate.</summary>
        [Browsable(false)]
        public bool InUpdateMode { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ShellTreeNode[] SelectedNodes
        {
            get => _selectedNodes.Where(node => node.TreeView == this).ToArray();
            set => SelectNodes(value ?? Array.Empty<ShellTreeNode>(), false, TreeViewAction.Unknown);
        }

        protected void Initialize()
        {
            // The tree fills the panel it is put in (the main window's category tabs add it without a dock).
            Dock = DockStyle.Fill;
            HideSelection = false;
            DrawMode = TreeViewDrawMode.OwnerDrawText;
            if (ImageList == null)
            {
                ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            }
            CreateImagelist();
            // A node without an image of its own shows the list's first one, as Windows' tree does (Mono's shows none).
            ImageIndex = 0;
        }

        /// <summary>Puts the shell icons of a closed and an open folder and of a drive into the image list.</summary>
        protected virtual void CreateImagelist()
        {
            if (ImageList.Images.ContainsKey("CloseFolder"))
            {
                return;
            }
            var folder = SystemIcons.WinLogo.ToBitmap();
            ImageList.Images.Add("CloseFolder", folder);
            ImageList.Images.Add("OpenFolder", folder);
            ImageList.Images.Add("DriveFixed", folder);
        }

        /// <summary>Gives a node the image key of its shell item: a drive, a folder, or the item's own icon.</summary>
        public virtual void SetImageKey(ShellTreeNode node, ShellObject shell)
        {
            if (node == null)
            {
                return;
            }
            if (node.IsDisk)
            {
                node.ImageKey = node.SelectedImageKey = "DriveFixed";
            }
            else if (shell == null || shell is ShellFolder)
            {
                node.ImageKey = "CloseFolder";
                node.SelectedImageKey = "OpenFolder";
            }
            else
            {
                var key = shell.ParsingName;
                if (!ImageList.Images.ContainsKey(key))
                {
                    ImageList.Images.Add(key, shell.Thumbnail.GetIconBitmap(DefaultIconSize.Small));
                }
                node.ImageKey = node.SelectedImageKey = key;
            }
        }

        /// <summary>The picture drawn beside a node: its image from the image list, or the tree's when it has none.</summary>
        protected virtual Image GetNodeImage(TreeNode node)
        {
            if (ImageList == null || node == null)
            {
                return null;
            }
            var key = node.IsSelected && !string.IsNullOrEmpty(node.SelectedImageKey) ? node.SelectedImageKey : node.ImageKey;
            if (string.IsNullOrEmpty(key))
            {
                return ImageIndex >= 0 && ImageIndex < ImageList.Images.Count ? ImageList.Images[ImageIndex] : null;
            }
            return ImageList.Images.ContainsKey(key) ? ImageList.Images[key] : null;
        }

        /// <summary>Whether a hit test found a node's text or image (not the indent, glyph or empty row).</summary>
        public bool IsNodeHit(TreeViewHitTestInfo hitInfo) =>
            hitInfo?.Node != null && (hitInfo.Location & (TreeViewHitTestLocations.Label | TreeViewHitTestLocations.Image)) != 0;

        /// <summary>Whether a folder may stand in the tree: the <see cref="NodesFilter"/> handlers decide.</summary>
        public bool FilterNode(TreeNode node, string path)
        {
            var args = new FilterNodeEventArgs(node, path, node?.TreeView != null ? node.FullPath : null);
            NodesFilter?.Invoke(this, args);
            return args.Filter;
        }

        public void SelectNodes(IEnumerable<ShellTreeNode> nodes, bool ensureVisible, TreeViewAction action)
        {
            var list = nodes.Where(node => node != null).Distinct().ToList();
            if (!MultiplySelection && list.Count > 1)
            {
                list = list.Take(1).ToList();
            }
            _selectedNodes.Clear();
            _selectedNodes.AddRange(list);
            if (list.Count > 0 && SelectedNode != list[0])
            {
                _afterMultiSelect = list.Count > 1;
                SelectedNode = list[0];
            }
            if (ensureVisible && list.Count > 0)
            {
                list[0].EnsureVisible();
            }
            Invalidate();
            OnSelectedNodesChanged(new TreeViewNodesEventArgs(list.ToArray(), action));
        }

        public void ClearSelectedNodes()
        {
            _selectedNodes.Clear();
            Invalidate();
        }

        private ShellTreeNode[] _reportedNodes = Array.Empty<ShellTreeNode>();

        protected virtual void OnSelectedNodesChanged(TreeViewNodesEventArgs e)
        {
            e.RemovedNodes = _reportedNodes.Except(e.NewNodes).ToArray();
            _reportedNodes = e.NewNodes;
            SelectedNodesChanged?.Invoke(this, e);
        }

        protected virtual void OnNodeMove(NodeMoveEventArgs e) => NodeMove?.Invoke(this, e);

        protected virtual void OnNodesChanged(NodeCollectionChangedEventArgs e) => NodesChanged?.Invoke(this, e);

        internal void RaiseNodesChanged(NodeCollectionChangedEventArgs e) => OnNodesChanged(e);

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            if (e.Action == TreeViewAction.ByMouse && MultiplySelection && (ModifierKeys & (Keys.Control | Keys.Shift)) != 0)
            {
                // A Ctrl click adds the node to (or takes it from) the selection; a Shift click adds the
                // visible nodes between the last selected node and this one.
                _afterMultiSelect = true;
                if (e.Node is ShellTreeNode node)
                {
                    if ((ModifierKeys & Keys.Shift) != 0 && SelectedNode != null)
                    {
                        foreach (var between in VisibleNodesBetween(SelectedNode, node).OfType<ShellTreeNode>())
                        {
                            if (!_selectedNodes.Contains(between))
                            {
                                _selectedNodes.Add(between);
                            }
                        }
                    }
                    else if (!_selectedNodes.Remove(node))
                    {
                        _selectedNodes.Add(node);
                    }
                }
                e.Cancel = true;
                Invalidate();
                OnSelectedNodesChanged(new TreeViewNodesEventArgs(SelectedNodes, e.Action));
                return;
            }
            _afterReselect = _afterMultiSelect;
            _afterMultiSelect = false;
            base.OnBeforeSelect(e);
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            if (e.Node is ShellTreeNode node && !(_selectedNodes.Count == 1 && _selectedNodes[0] == node) && !_afterMultiSelect)
            {
                _selectedNodes.Clear();
                _selectedNodes.Add(node);
                base.OnAfterSelect(e);
                OnSelectedNodesChanged(new TreeViewNodesEventArgs(new[] { node }, e.Action));
                return;
            }
            base.OnAfterSelect(e);
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            if (e.Node is ShellTreeNode node && !(node is DefaultNode))
            {
                node.UpdateNodes();
            }
            base.OnBeforeExpand(e);
        }

        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            if (AutoCollapse && e.Action != TreeViewAction.Unknown)
            {
                var siblings = e.Node.Parent?.Nodes ?? Nodes;
                foreach (TreeNode sibling in siblings)
                {
                    if (sibling != e.Node && sibling.IsExpanded)
                    {
                        sibling.Collapse();
                    }
                }
            }
            base.OnAfterExpand(e);
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            var hit = HitTest(e.Location);
            if (e.Button == MouseButtons.Left && ExpandSingleClick && IsNodeHit(hit) && (ModifierKeys & (Keys.Control | Keys.Shift)) == 0)
            {
                e.Node.Expand();
            }
            else if (e.Button == MouseButtons.Right && DisplayMenu != null && IsNodeHit(hit))
            {
                var cancel = new CancelEventArgs();
                OnBeforeDisplayNodeMenu?.Invoke(this, cancel);
                if (!cancel.Cancel)
                {
                    DisplayMenu.Show(this, e.Location);
                }
            }
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            if (e.Node == null || e.Bounds.IsEmpty)
            {
                return;
            }
            var selected = _selectedNodes.Contains(e.Node as ShellTreeNode) || (e.State & TreeNodeStates.Selected) != 0;
            var back = selected ? SystemColors.Highlight
                : _highlights.TryGetValue(e.Node, out var highlight) ? highlight
                : e.Node.BackColor.IsEmpty ? BackColor : e.Node.BackColor;
            var fore = selected ? SystemColors.HighlightText : e.Node.ForeColor.IsEmpty ? ForeColor : e.Node.ForeColor;
            using (var brush = new SolidBrush(back))
            {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
            TextRenderer.DrawText(e.Graphics, e.Node.Text, e.Node.NodeFont ?? Font, e.Bounds, fore, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);

            // A recoloured image (a colour label) is drawn over the one the tree drew from the image list.
            var image = GetNodeImage(e.Node);
            var plain = ImageList != null && !string.IsNullOrEmpty(e.Node.ImageKey) && ImageList.Images.ContainsKey(e.Node.ImageKey)
                ? ImageList.Images[e.Node.ImageKey] : null;
            if (image != null && ImageList != null && !ReferenceEquals(image, plain) && e.Node is ShellTreeNode shellNode && shellNode.ColorIndex != 0)
            {
                var size = ImageList.ImageSize;
                var x = e.Bounds.X - size.Width - 3;
                var y = e.Bounds.Y + (e.Bounds.Height - size.Height) / 2;
                using (var brush = new SolidBrush(BackColor))
                {
                    e.Graphics.FillRectangle(brush, x, y, size.Width, size.Height);
                }
                e.Graphics.DrawImage(image, x, y, size.Width, size.Height);
            }
        }

        /// <summary>Paints a node's row with <paramref name="color"/>; <see cref="Color.Empty"/> takes the highlight away.</summary>
        public void HighlightNode(TreeNode node, Color color)
        {
            if (node == null)
            {
                return;
            }
            if (color.IsEmpty)
            {
                _highlights.Remove(node);
            }
            else
            {
                _highlights[node] = color;
            }
            InvalidateNodeRow(node);
        }

        public void InvalidateNodeRow(TreeNode node)
        {
            if (node?.TreeView != this)
            {
                return;
            }
            var bounds = node.Bounds;
            Invalidate(new Rectangle(0, bounds.Y, ClientSize.Width, bounds.Height));
        }

        /// <summary>Stops drawing until <see cref="ResumeDrawing"/>; calls nest.</summary>
        public void SuspendDrawing()
        {
            if (_drawingSuspended++ == 0)
            {
                BeginUpdate();
            }
        }

        public void ResumeDrawing(bool refresh)
        {
            if (_drawingSuspended == 0 || --_drawingSuspended > 0)
            {
                return;
            }
            EndUpdate();
            if (_sortedWhileSuspended != null)
            {
                // Mono places sorted nodes only when it sorts outside BeginUpdate/EndUpdate: the sort runs again now.
                var (sorter, kept, sorted) = (_sortedWhileSuspended, TreeViewNodeSorter, Sorted);
                _sortedWhileSuspended = null;
                TreeViewNodeSorter = sorter;
                base.Sort();
                TreeViewNodeSorter = kept;
                Sorted = sorted;
            }
            if (refresh)
            {
                Refresh();
            }
        }

        private System.Collections.IComparer _sortedWhileSuspended;

        /// <summary>
        /// Sorts the nodes by <see cref="TreeView.TreeViewNodeSorter"/>; while drawing is suspended they are shown in
        /// that order when it resumes.
        /// </summary>
        public new void Sort()
        {
            base.Sort();
            if (_drawingSuspended > 0 && TreeViewNodeSorter != null)
            {
                _sortedWhileSuspended = TreeViewNodeSorter;
            }
        }

        /// <summary>Set while the tree's label-edit handlers run; <see cref="_renamedInEdit"/> tells that one renamed the node.</summary>
        private bool _inLabelEdit, _renamedInEdit;

        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            var outer = _inLabelEdit;
            _inLabelEdit = true;
            try
            {
                base.OnAfterLabelEdit(e);
            }
            finally
            {
                _inLabelEdit = outer;
            }
        }

        /// <summary>
        /// Renames the node's folder and the node; false when the node cannot be renamed. A rename made outside a
        /// label edit (the folders' mass rename) goes through the tree's label-edit handlers as an edit does, so what
        /// follows the node's name (its stored data, the history, the address bar) follows it; a node that no handler
        /// renames is renamed here.
        /// </summary>
        public bool RenameNode(ShellTreeNode node, string name)
        {
            if (node == null || !node.CanRename)
            {
                return false;
            }
            if (_inLabelEdit)
            {
                _renamedInEdit = true;
                // The node's folder records the rename itself; NodesChanged carries no rename (its handlers take none).
                return node.Rename(name);
            }
            var edit = new NodeLabelEditEventArgs(node, name);
            _renamedInEdit = false;
            OnAfterLabelEdit(edit);
            return !edit.CancelEdit && (_renamedInEdit || node.Rename(name));
        }

        /// <summary>The node whose tree path (<see cref="TreeNode.FullPath"/>) is <paramref name="fullPath"/>, among the loaded nodes.</summary>
        public ShellTreeNode FindNodeByPath(TreeNodeCollection nodes, string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return null;
            }
            foreach (TreeNode node in nodes)
            {
                if (string.Equals(node.FullPath, fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    return node as ShellTreeNode;
                }
                if (fullPath.StartsWith(node.FullPath + PathSeparator, StringComparison.OrdinalIgnoreCase))
                {
                    var found = FindNodeByPath(node.Nodes, fullPath);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>The node of a shell item, loading the folders on the way to it.</summary>
        public ShellTreeNode FindNodeByName(TreeNodeCollection nodes, ShellObject shell) => shell == null ? null : FindNodeByName(nodes, shell.ParsingName);

        /// <summary>The node that stands for the same path as <paramref name="node"/>.</summary>
        public ShellTreeNode FindNodeByName(TreeNodeCollection nodes, TreeNode node) => node == null ? null : FindNodeByName(nodes, node.Name);

        /// <summary>The node whose Name is the path <paramref name="name"/>, loading the folders on the way to it.</summary>
        public ShellTreeNode FindNodeByName(TreeNodeCollection nodes, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            var target = Trim(name);
            foreach (TreeNode node in nodes)
            {
                if (node is DefaultNode || string.IsNullOrEmpty(node.Name))
                {
                    continue;
                }
                var path = Trim(node.Name);
                if (string.Equals(path, target, StringComparison.OrdinalIgnoreCase))
                {
                    return node as ShellTreeNode;
                }
            }
            foreach (TreeNode node in nodes)
            {
                if (node is DefaultNode || string.IsNullOrEmpty(node.Name) || !IsAncestorPath(Trim(node.Name), target))
                {
                    continue;
                }
                (node as ShellTreeNode)?.UpdateNodes();
                var found = FindNodeByName(node.Nodes, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The node of a shell item, searched from <paramref name="start"/> (the roots when null): the item's own
        /// node, or else the nearest of its folders that stands in the tree.
        /// </summary>
        public ShellTreeNode FindAncestorNode(ShellObject shell, ShellTreeNode start)
        {
            if (shell == null)
            {
                return null;
            }
            var target = Trim(shell.ParsingName);
            ShellTreeNode best = start;
            var nodes = start?.Nodes ?? Nodes;
            while (true)
            {
                ShellTreeNode next = null;
                foreach (TreeNode node in nodes)
                {
                    if (!(node is ShellTreeNode shellNode) || node is DefaultNode)
                    {
                        continue;
                    }
                    var path = shellNode.NodeShell?.ParsingName ?? shellNode.Name;
                    if (string.IsNullOrEmpty(path))
                    {
                        continue;
                    }
                    path = Trim(path);
                    if (string.Equals(path, target, StringComparison.OrdinalIgnoreCase))
                    {
                        return shellNode;
                    }
                    if (IsAncestorPath(path, target))
                    {
                        next = shellNode;
                        break;
                    }
                }
                if (next == null)
                {
                    // Virtual folders (Desktop, Computer) hold the drives: look one level below them.
                    foreach (TreeNode node in nodes)
                    {
                        if (node is ShellTreeNode shellNode && !(node is DefaultNode) && shellNode.NodeShell != null && !shellNode.NodeShell.IsFileSystemObject
                            || node is ShellTreeNode desktop && desktop.Level == 0 && !(node is DefaultNode) && node.Nodes.Count > 0)
                        {
                            var below = FindAncestorNode(shell, (ShellTreeNode)node);
                            if (below != null && below != node)
                            {
                                return below;
                            }
                        }
                    }
                    return best;
                }
                best = next;
                next.UpdateNodes();
                nodes = next.Nodes;
            }
        }

        private static string Trim(string path)
        {
            var trimmed = path.TrimEnd('\\', '/');
            return trimmed.Length == 0 ? path : trimmed;
        }

        private static bool IsAncestorPath(string ancestor, string path) =>
            path.Length > ancestor.Length
            && path.StartsWith(ancestor, StringComparison.OrdinalIgnoreCase)
            && (path[ancestor.Length] == '\\' || path[ancestor.Length] == '/' || ancestor.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) || ancestor == "/");

        private IEnumerable<TreeNode> VisibleNodesBetween(TreeNode from, TreeNode to)
        {
            var visible = new List<TreeNode>();
            void Walk(TreeNodeCollection nodes)
            {
                foreach (TreeNode node in nodes)
                {
                    visible.Add(node);
                    if (node.IsExpanded)
                    {
                        Walk(node.Nodes);
                    }
                }
            }
            Walk(Nodes);
            var a = visible.IndexOf(from);
            var b = visible.IndexOf(to);
            if (a < 0 || b < 0)
            {
                return new[] { to };
            }
            return visible.Skip(Math.Min(a, b)).Take(Math.Abs(a - b) + 1);
        }
    }
}
