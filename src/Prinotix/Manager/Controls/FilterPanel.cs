/*
 * Filters a tree view by the text typed in the box. On the first text change it snapshots clones
 * of the tree's top-level nodes, then replaces the tree's nodes with a flat list of matching
 * clones. Once the trimmed text drops below two characters it restores the snapshot. SetTreeView
 * must be called before the text first changes, and Filtered fires after each change is handled.
 */
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.ShellControls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Label = Prinotix.Forms.Label;

namespace Prinotix.Manager.Controls
{
    public class FilterPanel : UserControl
    {
        /// <summary>
        /// Deep clones of the tree's top-level nodes for the current filter session; empty between
        /// sessions.
        /// </summary>
        private readonly List<TreeNode> nodesCopy;
        /// <summary>
        /// True once filtered results are shown, so later changes rebuild from the snapshot.
        /// </summary>
        private bool _isUpdated;
        private TreeviewAsset _treeView;
        private IContainer components;
        private Label buttonClearFilter;

        public FilterPanel()
        {
            nodesCopy = new List<TreeNode>();
            InitializeComponent();
            buttonClearFilter.VisibleChanged += ButtonClearFilter_ForeColorChanged;
        }

        /// <summary>
        /// True when the trimmed text is shorter than two characters, which makes the handler
        /// restore the unfiltered tree.
        /// </summary>
        public bool IsFiltered => textBoxFilter.Text.Trim().Length < 2;
        public TextBoxEx textBoxFilter;
        public TreeviewAsset TreeView => _treeView;

        public event EventHandler Filtered;

        public void SetTreeView(TreeviewAsset treeView)
        {
            _treeView = treeView;
        }

        public void Reset()
        {
            textBoxFilter.Text = string.Empty;
            nodesCopy.Clear();
        }

        private void textBoxFilter_TextChanged(object sender, EventArgs e)
        {
            // An empty snapshot marks a new session. Cloning keeps copies that survive the later
            // Nodes.Clear.
            if (nodesCopy.Count == 0)
                foreach (TreeNode node in _treeView.Nodes)
                    nodesCopy.Add((TreeNode)node.Clone());

            buttonClearFilter.Visible = !string.IsNullOrWhiteSpace(textBoxFilter.Text);

            if (IsFiltered)
            {
                TreeView.IsFiltered = false;

                // Restores only if the tree was changed, then drops the snapshot so the next edit
                // captures the tree anew.
                if (_treeView.Nodes.Count != nodesCopy.Count || _isUpdated)
                {
                    _isUpdated = false;
                    _treeView.Nodes.Clear();
                    foreach (TreeNode node in nodesCopy) _treeView.Nodes.Add((TreeNode)node.Clone());
                }

                nodesCopy.Clear();
            }
            else
            {
                // Filtered results come from the full snapshot, so going from "ab" back to "a"
                // widens the matches.
                if (_treeView.Nodes.Count != nodesCopy.Count || _isUpdated)
                {
                    _isUpdated = true;
                    _treeView.Nodes.Clear();
                    var findNodes = new List<TreeNode>();
                    FindNodes(nodesCopy, findNodes);
                    foreach (var node in findNodes) _treeView.Nodes.Add(node);
                }
                else
                {
                    // On the first filter of a session the live nodes are searched directly.
                    var findNodes = new List<TreeNode>();
                    FindNodes(_treeView.Nodes, findNodes);
                    _treeView.Nodes.Clear();
                    foreach (var node in findNodes) _treeView.Nodes.Add(node);

                    _isUpdated = true;
                }

                TreeView.IsFiltered = true;
            }

            Filtered?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Searches depth-first and case-insensitively, cloning each match without its children. A
        /// snapshot root "Assets" with child "Box" and filter "bo" yields one top-level "Box".
        /// </summary>
        private void FindNodes(IEnumerable nodes, List<TreeNode> findNodes)
        {
            foreach (TreeNode node in nodes)
                if (node != null)
                {
                    if (node.Text.ToLower().Contains(textBoxFilter.Text.Trim().ToLower()))
                    {
                        var newNode = (TreeNode)node.Clone();
                        newNode.Nodes.Clear();
                        findNodes.Add(newNode);
                    }

                    FindNodes(node.Nodes, findNodes);
                }
        }

        #region Designer

        private void buttonClearFilter_Click(object sender, EventArgs e)
        {
            textBoxFilter.Text = string.Empty;
        }

        /// <summary>
        /// Runs on VisibleChanged, recoloring the clear label from the panel's colors.
        /// </summary>
        private void ButtonClearFilter_ForeColorChanged(object sender, EventArgs e)
        {
            buttonClearFilter.ForeColor = ColorTheme.Mix(ForeColor, BackColor, 0.7f);
        }

        protected override void OnParentBackColorChanged(EventArgs e)
        {
            base.OnParentBackColorChanged(e);
            BackColor = Parent.BackColor;
        }

        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            // A 20-pixel-high client area gives an 18 by 18 label, 2 pixels from the right edge
            // and 1 from the top.
            var size = ClientSize.Height - 2;
            buttonClearFilter.MaximumSize = buttonClearFilter.Size = new Size(size, size);
            buttonClearFilter.Location = new Point(ClientSize.Width - size - 2, (ClientSize.Height - size) / 2);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                nodesCopy?.Clear();
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttonClearFilter = new Label();
            this.textBoxFilter = new TextBoxEx();
            this.SuspendLayout();
            // 
            // buttonClearFilter
            // 
            this.buttonClearFilter.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.buttonClearFilter.Cursor = Cursors.Default;
            this.buttonClearFilter.Font = new Font("Webdings", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(2)));
            this.buttonClearFilter.Margin = new Padding(0);
            this.buttonClearFilter.Name = "buttonClearFilter";
            this.buttonClearFilter.Size = new Size(16, 16);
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
            this.textBoxFilter.Location = new Point(0, 0);
            this.textBoxFilter.Name = "textBoxFilter";
            this.textBoxFilter.Placeholder = "Filter";
            this.textBoxFilter.Size = new Size(230, 20);
            this.textBoxFilter.TabIndex = 3;
            this.textBoxFilter.TextChanged += new EventHandler(this.textBoxFilter_TextChanged);
            // 
            // FilterPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.textBoxFilter);
            this.Name = "FilterPanel";
            this.Size = new Size(230, 20);
            this.textBoxFilter.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
