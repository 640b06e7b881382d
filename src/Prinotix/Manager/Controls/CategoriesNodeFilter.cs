/*
 * Filters the nodes of a bound TreeviewAsset as the user types, matching each node's Text against
 * the trimmed filter text. On the first filtering pass, ApplyFilter stores clones of the tree's
 * root nodes in nodesCopy and remembers which copies stand for expanded originals. The tree's
 * roots are then replaced with clones of the topmost matching nodes, and their expansion is
 * restored through index paths. When the text is cleared, clones of the stored roots are put back
 * and the stored copy is dropped. Suspend and Resume let callers repopulate the tree unfiltered
 * and filter it again afterwards, reselecting the current folder by DbIndex and Name.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Drawing;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls
{
    using Prinotix.Manager.Localization.Properties;
    public class CategoriesNodeFilter : UserControl
    {
        /// <summary>
        /// Stored copy of the unfiltered root nodes with their expansion. An empty list means no
        /// copy has been taken yet. It is filled by the first ApplyFilter and cleared when the
        /// filter is removed or on Reset.
        /// </summary>
        private readonly List<NodeData> nodesCopy;
        /// <summary>
        /// Holds the nodes of the stored copy whose originals were expanded, keyed by the copy
        /// nodes themselves. Filled alongside nodesCopy and cleared with it.
        /// </summary>
        private readonly HashSet<TreeNode> expandedCopies = new HashSet<TreeNode>();
        /// <summary>
        /// True once the tree shows filtered results. It makes the next pass rebuild from the
        /// stored copy instead of the live tree, and forces a restore when the filter is removed.
        /// </summary>
        private bool _isUpdated = false;
        /// <summary>
        /// While set, IsFiltered reports false and text changes do not filter.
        /// </summary>
        private bool _isSuspended = false;
        private TreeviewAsset _treeView;

        public CategoriesNodeFilter()
        {
            this.nodesCopy = new List<NodeData>();
            this.InitializeComponent();
            // Recolors the clear button each time its visibility changes.
            this.buttonClearFilter.VisibleChanged += ButtonClearFilter_ForeColorChanged;
            this.ApplyLocalization();
            // Keeps the placeholder text in step with later locale changes.
            Resources.LocaleChanged += (s, e) => this.ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            this.textBoxFilter.Placeholder = Resources.StatusData_FilterEllipsis;
        }

        /// <remarks>If there is no filter, the original nodes are immediate treeView child nodes</remarks>        
        public IReadOnlyCollection<TreeNode> GetOriginalNodes()
        {
            // Only while a filter is active does this return the stored roots. When suspended or
            // below the length threshold it is empty, even if a copy exists.
            if (!this.IsFiltered)
            {
                return new List<TreeNode>().AsReadOnly();
            }

            // Returns the stored copies themselves, not fresh clones. FindNodes clones any match
            // before it is added to the tree.
            return this.nodesCopy.Select(node => node.Node).ToList().AsReadOnly();
        }

        /// <summary>
        /// Gets a value indicating whether the treeView is filtered.
        /// </summary>
        public bool IsFiltered
        {
            // Example: "  x  " trims to length 1, so there is no filter; "ab" filters. Suspension
            // overrides the text.
            get
            {
                //a filter won't be applied until the trimmed filter text has 2 or more characters
                return !this._isSuspended && this.textBoxFilter.Text.Trim().Length > 1;
            }
        }

        public TreeviewAsset TreeView
        {
            get
            {
                return this._treeView;
            }
        }

        /// <summary>
        /// Sets the treeView this is binded to.
        /// </summary>
        /// <param name="treeView"></param>
        public void SetTreeView(TreeviewAsset treeView)
        {
            // Detaches from the previous tree so it no longer drives this control's Visible and
            // Enabled. The argument must not be null, because it is subscribed to unconditionally
            // below.
            if (this._treeView != null)
            {
                this._treeView.VisibleChanged -= this.treeView_VisibleChanged;
                this._treeView.EnabledChanged -= this.treeView_EnabledChanged;
            }

            this._treeView = treeView;

            this._treeView.VisibleChanged += this.treeView_VisibleChanged;
            this._treeView.EnabledChanged += this.treeView_EnabledChanged;
        }

        private void treeView_VisibleChanged(object sender, System.EventArgs e)
        {
            // Hides the filter box together with the tree.
            this.Visible = this._treeView.Visible;
        }

        private void treeView_EnabledChanged(object sender, System.EventArgs e)
        {
            this.Enabled = this._treeView.Enabled;
        }

        /// <summary>
        /// Resets the filter by setting the text to String.Empty, which removes the filter and clears all the data.
        /// </summary>
        public void Reset()
        {
            // Setting Text raises TextChanged, which restores the stored nodes (unless suspended)
            // before the clears below. Clearing first would leave nothing to restore.
            this.textBoxFilter.Text = string.Empty;
            this.nodesCopy.Clear();
            this.expandedCopies.Clear();
        }

        /// <summary>
        /// Suspends the filter by removing any filtering. Call Resume() to add the filter.
        /// </summary>
        public void Suspend()
        {
            // Repeated calls are no-ops, so suspensions do not nest; a single Resume ends them.
            if (this._treeView == null || this._treeView.IsDisposed || this._isSuspended)
            {
                return;
            }

            // A filter is only in effect if a copy was taken or filtered results are showing.
            bool removeFilter = this.nodesCopy.Count > 0 || this._isUpdated;
            // Set before ApplyFilter so that IsFiltered reads false and ApplyFilter takes the
            // restore path.
            this._isSuspended = true;

            if (removeFilter)
            {
                // remove the filter - we don't want anything filtering down
                // into the nodes repopulating the tree.
                this.ApplyFilter(false);
            }
        }

        /// <summary>
        /// Resumes the treeView by re-applying the filter.
        /// </summary>
        public void Resume()
        {
            if (!this._isSuspended)
            {
                return;
            }

            // Cleared before the IsFiltered check so that the check reflects the text again.
            this._isSuspended = false;

            if (this._treeView == null || this._treeView.IsDisposed || !this.IsFiltered)
            {
                return;
            }

            // Reselection is off here. The folder is reselected below only if the rebuilt tree
            // left the current list-view node detached.
            this.ApplyFilter(false);

            // Continues only when the list view's current node is a FolderBase with a positive
            // DbIndex that no longer belongs to any tree.
            if (this._treeView.ListView?.CurrentNode is not FolderBase selectedFolder
                || selectedFolder.TreeView != null
                || selectedFolder.DbIndex <= 0)
            {
                return;
            }

            // Find searches by Name through all levels, and DbIndex picks the right node among
            // same-named folders.
            var rebuildNode = this._treeView.Nodes.Find(selectedFolder.Name, true)
                .OfType<FolderBase>()
                .FirstOrDefault(node => node.DbIndex == selectedFolder.DbIndex);

            if (rebuildNode != null)
            {
                this.SelectWithoutNavigation(rebuildNode);
            }
        }

        /// <summary>
        /// Raised at the end of every ApplyFilter, including when the filter is removed.
        /// </summary>
        public event EventHandler Filtered;

        /// <summary>
        /// Raised only when the unfiltered nodes were actually put back.
        /// </summary>
        public event EventHandler FilterCleared;

        /// <summary>
        /// Filters the nodes Text property by the text provided. string.contains and case-insensitivity are used when
        /// filtering.
        /// </summary>
        private void textBoxFilter_TextChanged(object sender, System.EventArgs e)
        {
            // show the clear button when there's something to clear
            this.buttonClearFilter.Visible = !string.IsNullOrWhiteSpace(this.textBoxFilter.Text);

            // The clear button above still tracks the text while suspended.
            if (this._isSuspended)
            {
                //the filter has been suspended, so don't try to show nodes
                return;
            }

            this.ApplyFilter(true);
        }

        private void ApplyFilter(bool reselect)
        {
            // Captured before the tree is cleared, because the rebuild detaches this node.
            var selectedNode = this._treeView.ListView?.CurrentNode as FolderBase;
            // Runs after the new nodes are added, looking the folder up by Name and then DbIndex
            // among them.
            void reselectNode()
            {
                if (reselect && selectedNode != null && selectedNode.DbIndex > 0)
                {
                    var matchingNodes = this._treeView.Nodes.Find(selectedNode.Name, true);

                    var nodeToSelect = matchingNodes.FirstOrDefault(node => ((FolderBase)node).DbIndex == selectedNode.DbIndex);

                    if (nodeToSelect != null)
                    {
                        this.SelectWithoutNavigation((FolderBase)nodeToSelect);
                    }
                }
            }

            // A copy is taken only when none exists. Later keystrokes reuse it, so each search
            // runs against the unfiltered tree.
            if (this.nodesCopy.Count == 0)
            {
                //save current node state            
                foreach (TreeNode root in this._treeView.Nodes)
                {
                    var rootCopy = (TreeNode)root.Clone();
                    if (rootCopy is FolderBase rootFolderCopy)
                        rootFolderCopy.CaptureRootDbIndex(root as FolderBase);
                    var copy = new NodeData()
                    {
                        Node = rootCopy,
                        IsExpanded = root.IsExpanded,
                    };

                    this.nodesCopy.Add(copy);
                    // Walks each original and its clone in parallel to record which copies were
                    // expanded.
                    CollectExpandedCopies(root, copy.Node);
                }
            }

            if (!this.IsFiltered)
            {
                //remove the filter
                this.TreeView.IsFiltered = false;

                // Restores only when the tree differs from the copy. Example: 3 stored roots with
                // 5 matches shown means the counts differ, so the tree is restored. If the text
                // drops below two characters before any results were shown, the tree is left as it
                // is.
                if (this._treeView.Nodes.Count != this.nodesCopy.Count || this._isUpdated)
                {
                    this._isUpdated = false;
                    this._treeView.Nodes.Clear();

                    foreach (var nodeData in this.nodesCopy)
                    {
                        // Each restored root is a fresh clone and is expanded if its original root
                        // was.
                        var copy = (FolderBase)nodeData.Node.Clone();
                        copy.CaptureRootDbIndex(nodeData.Node as FolderBase);
                        this._treeView.Nodes.Add(copy);

                        if (nodeData.IsExpanded)
                        {
                            copy.Expand();
                        }
                    }

                    reselectNode();
                    this.FilterCleared?.Invoke(this, EventArgs.Empty);
                }

                // The copy is discarded so that the next filter snapshots the tree as it is then.
                this.nodesCopy.Clear();
                this.expandedCopies.Clear();
            }
            else
            {
                // Example: typing "ab" searches the live roots, because counts match and nothing
                // has been filtered yet. Typing "abc" then searches the stored copy, because
                // _isUpdated is true, so widening back to "ab" finds nodes the previous pass
                // removed.
                if (this._treeView.Nodes.Count != this.nodesCopy.Count || this._isUpdated)
                {
                    this._isUpdated = true;
                    this._treeView.Nodes.Clear();
                    var findNodes = new List<FoundNode>();
                    this.FindNodes(this.GetOriginalNodes(), findNodes);
                    this.AddFoundNodes(findNodes);
                }
                else
                {
                    var findNodes = new List<FoundNode>();
                    // Matches are cloned inside FindNodes before Clear, so their subtrees survive.
                    this.FindNodes(this._treeView.Nodes, findNodes);
                    this._treeView.Nodes.Clear();
                    this.AddFoundNodes(findNodes);
                    this._isUpdated = true;
                }

                reselectNode();

                this.TreeView.IsFiltered = true;
            }

            this.Filtered?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// If the list view is showing a detached folder equal to the target by DbIndex and by Name
        /// (ignoring case), the list view is rebound to the new node before the tree selection
        /// changes.
        /// </summary>
        private void SelectWithoutNavigation(FolderBase node)
        {
            var currentNode = this._treeView.ListView?.CurrentNode as FolderBase;
            if (currentNode != null
                && currentNode.TreeView == null
                && currentNode.DbIndex > 0
                && currentNode.DbIndex == node.DbIndex
                && string.Equals(currentNode.Name, node.Name, StringComparison.OrdinalIgnoreCase))
            {
                this._treeView.RebindListViewNode(node);
            }

            this._treeView.SelectedNode = node;
        }

        /// <summary>
        /// A matching node becomes one result carrying its whole subtree, and its descendants are
        /// not reported separately. Non-matching nodes are searched deeper. Example: with filter
        /// "ab", root "Lab" is one result, and root "x" yields its child "tab".
        /// </summary>
        private void FindNodes(System.Collections.IEnumerable nodes, ICollection<FoundNode> findNodes)
        {
            //find all the nodes textboxFilter contains
            foreach (TreeNode node in nodes)
            {
                if (node != null)
                {
                    if (node.Text.Contains(this.textBoxFilter.Text.Trim(), true))
                    {
                        var clone = (TreeNode)node.Clone();
                        if (clone is FolderBase cloneFolder)
                            cloneFolder.CaptureCanonicalState(node as FolderBase);
                        var expandedPaths = new List<int[]>();
                        // Expansion below the match is recorded as index paths relative to it,
                        // because the clone's descendants are new objects not found in
                        // expandedCopies.
                        CollectExpandedPaths(node.Nodes, new List<int>(), expandedPaths);

                        findNodes.Add(new FoundNode
                        {
                            Clone = clone,
                            IsExpanded = this.WasExpanded(node),
                            ExpandedPaths = expandedPaths,
                        });
                    }
                    else
                    {
                        this.FindNodes(node.Nodes, findNodes);
                    }
                }
            }
        }

        private void AddFoundNodes(IEnumerable<FoundNode> findNodes)
        {
            foreach (var found in findNodes)
            {
                // The clone is added to the tree before it or its descendants are expanded.
                this._treeView.Nodes.Add(found.Clone);

                if (found.IsExpanded)
                {
                    found.Clone.Expand();
                }

                // Restore expansion for descendants that were expanded.
                foreach (var path in found.ExpandedPaths)
                {
                    // Paths that no longer resolve are skipped.
                    FindByIndexPath(found.Clone, path)?.Expand();
                }
            }
        }

        // Stored copies are never expanded themselves, so also consult the
        // expansion state captured from the original nodes.
        private bool WasExpanded(TreeNode node)
        {
            // A live tree node answers through IsExpanded, while a stored copy answers through the
            // set.
            return node.IsExpanded || this.expandedCopies.Contains(node);
        }

        // Depth-first walk recording an Index path to every node that was expanded.
        private void CollectExpandedPaths(TreeNodeCollection nodes, List<int> prefix, List<int[]> result)
        {
            // A collapsed node is skipped together with its subtree. Example: child 0 expanded and
            // its child 2 expanded gives the paths [0] and [0,2].
            for (int i = 0; i < nodes.Count; i++)
            {
                TreeNode node = nodes[i];
                if (!this.WasExpanded(node))
                    continue;

                // prefix is mutated across siblings, so snapshot the path
                prefix.Add(i);
                result.Add(prefix.ToArray());
                this.CollectExpandedPaths(node.Nodes, prefix, result);
                // Pops the index so that the prefix is right for the next sibling.
                prefix.RemoveAt(prefix.Count - 1);
            }
        }

        // Walks Index values from root; returns null if an index is out of range.
        private static TreeNode FindByIndexPath(TreeNode root, int[] indexPath)
        {
            // An empty path returns the root itself.
            TreeNode node = root;
            foreach (int index in indexPath)
            {
                // Only the upper bound is checked; the paths come from CollectExpandedPaths, so
                // they hold no negative indexes.
                if (index >= node.Nodes.Count)
                    return null;
                node = node.Nodes[index];
            }
            return node;
        }

        // Records the copy of every expanded original node; TreeNode.Clone
        // preserves the original tree shape.
        private void CollectExpandedCopies(TreeNode original, TreeNode copy)
        {
            if (original.IsExpanded)
            {
                this.expandedCopies.Add(copy);
            }

            // Pairs children only up to the shorter list, so differing child counts cannot index
            // out of range.
            int count = Math.Min(original.Nodes.Count, copy.Nodes.Count);
            for (int i = 0; i < count; i++)
            {
                this.CollectExpandedCopies(original.Nodes[i], copy.Nodes[i]);
            }
        }

        /// <summary>
        /// One search result: the clone to add, whether its original was expanded, and the expanded
        /// descendants as index paths.
        /// </summary>
        private sealed class FoundNode
        {
            public TreeNode Clone;
            public bool IsExpanded;
            public List<int[]> ExpandedPaths;
        }

        #region events

        /// <summary>
        /// Clears the textbox of any filter text.
        /// </summary>
        private void buttonClearFilter_Click(object sender, System.EventArgs e)
        {
            // Goes through TextChanged, which removes the filter unless suspended.
            this.textBoxFilter.Text = string.Empty;
        }

        private void ButtonClearFilter_ForeColorChanged(object sender, EventArgs e)
        {
            // Blends the control's ForeColor and BackColor through Colors.Mix with a factor of .7.
            this.buttonClearFilter.ForeColor = Colors.Mix(this.ForeColor, this.BackColor, .7f);
        }
        #endregion

        #region Layout

        protected override void OnParentBackColorChanged(EventArgs e)
        {
            base.OnParentBackColorChanged(e);
            // Follows the parent's background color.
            this.BackColor = this.Parent.BackColor;
        }


        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            // maximum size so it doesn't get too large when flow layout panel is large
            var newSize = this.buttonClearFilter.Size = this.buttonClearFilter.MaximumSize = new System.Drawing.Size(this.ClientSize.Height - 2, this.ClientSize.Height - 2);
            this.buttonClearFilter.Location = new System.Drawing.Point(this.ClientSize.Width - newSize.Width - 2, (this.ClientSize.Height - newSize.Height) / 2);
        }
        #endregion

        #region Dispose Override

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The stored copy is dropped along with the designer components.
            if (disposing && (this.components != null))
            {
                this.nodesCopy?.Clear();
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region InitializeComponent

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonClearFilter = new Prinotix.Forms.Label();
            this.textBoxFilter = new Prinotix.Forms.TextBoxEx();
            this.SuspendLayout();
            // 
            // buttonClearFilter
            // 
            this.buttonClearFilter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonClearFilter.Cursor = Cursors.Default;
            this.buttonClearFilter.Font = new Font("Webdings", 8f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(2)));
            this.buttonClearFilter.Margin = new Padding(0);
            this.buttonClearFilter.Padding = new Padding(0, 0, 0, 3);
            this.buttonClearFilter.BorderStyle = BorderStyle.None;
            this.buttonClearFilter.FormatFlags = TextFormatFlags.NoClipping | TextFormatFlags.SingleLine;
            this.buttonClearFilter.Name = "buttonClearFilter";
            this.buttonClearFilter.Size = new Size(18, 18);
            this.buttonClearFilter.TabIndex = 0;
            this.buttonClearFilter.Text = "r";
            this.buttonClearFilter.TextAlign = ContentAlignment.MiddleCenter;
            this.buttonClearFilter.Visible = false;
            this.buttonClearFilter.Click += new EventHandler(this.buttonClearFilter_Click);
            // 
            // textBoxFilter
            // 
            this.textBoxFilter.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxFilter.Controls.Add(this.buttonClearFilter);
            this.textBoxFilter.Dock = DockStyle.Fill;
            this.textBoxFilter.Padding = new Padding(1);
            this.textBoxFilter.Location = new System.Drawing.Point(0, 0);
            this.textBoxFilter.Name = "textBoxFilter";
            this.textBoxFilter.Placeholder = "Filter";
            this.textBoxFilter.Size = new System.Drawing.Size(230, 20);
            this.textBoxFilter.TabIndex = 3;
            this.textBoxFilter.TextChanged += new EventHandler(this.textBoxFilter_TextChanged);
            // 
            // CategoriesNodeFilter
            //   
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBoxFilter);
            this.Name = "CategoriesNodeFilter";
            this.Size = new System.Drawing.Size(230, 20);
            this.textBoxFilter.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Prinotix.Forms.Label buttonClearFilter;

        /// <summary>
        /// Gets the txtFilter control the user uses to enter their filter text.
        /// </summary>
        public Prinotix.Forms.TextBoxEx textBoxFilter;
        #endregion

        /// <summary>
        /// One stored root: a clone of the node and whether the original was expanded.
        /// </summary>
        private struct NodeData
        {
            public TreeNode Node;
            public bool IsExpanded;
        }
    }
}
