/*
 * Filters a bound tree view by node text: on each text change it snapshots the tree's top-level
 * nodes, replaces them with a flat list of matching clones, and restores the snapshot with its
 * expansion and selection once the filter is cleared. SetTreeView must be called first, because
 * the change handler reads the bound tree. The _isUpdated flag marks that the tree holds filter
 * results rather than the original nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Drawing;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Controls
{
	public class TextBoxFilter : UserControl
	{
		/// <summary>
		/// Snapshot entry that pairs a cloned top-level node with whether the live node was
		/// expanded, so a restore can expand it again.
		/// </summary>
		private struct NodeData
		{
			public TreeNode Node;
			public bool IsExpanded;
		}

		private readonly List<NodeData> nodesCopy;
		private bool _isUpdated;
		private TreeviewAsset _treeView;

		public TextBoxFilter()
		{
			nodesCopy = new List<NodeData>();

			InitializeComponent();
			buttonClearFilter.VisibleChanged += ButtonClearFilter_ForeColorChanged;
		}

		public IReadOnlyCollection<TreeNode> GetOriginalNodes()
		{
			return IsFiltered
				? nodesCopy.Select(node => node.Node).ToList().AsReadOnly()
				: new List<TreeNode>().AsReadOnly();
		}

		/// <summary>
		/// Needs at least two non-space characters, so a single typed character never filters the
		/// tree.
		/// </summary>
		public bool IsFiltered => textBoxFilter.Text.Trim().Length > 1;
		public TreeviewAsset TreeView => _treeView;

		public void SetTreeView(TreeviewAsset treeView)
		{
			if (_treeView != null)
			{
				_treeView.VisibleChanged -= treeView_VisibleChanged;
				_treeView.EnabledChanged -= treeView_EnabledChanged;
			}

			_treeView = treeView;

			_treeView.VisibleChanged += treeView_VisibleChanged;
			_treeView.EnabledChanged += treeView_EnabledChanged;
		}

		void treeView_VisibleChanged(object sender, EventArgs e)
		{
			Visible = _treeView.Visible;
		}

		void treeView_EnabledChanged(object sender, EventArgs e)
		{
			Enabled = _treeView.Enabled;
		}

		public void Reset()
		{
			textBoxFilter.Text = string.Empty;
			nodesCopy.Clear();
		}

		public event EventHandler Filtered;

		void textBoxFilter_TextChanged(object sender, EventArgs e)
		{
			// Captured before the tree is rebuilt, so the same folder can be selected again
			// afterwards by its Name and DbIndex.
			var selectedNode = _treeView.ListView?.CurrentNode as FolderBase;

			// The snapshot is taken only when it is empty, which is the first change after a
			// restore or Reset. Later keystrokes therefore keep filtering against the original
			// tree.
			if (nodesCopy.Count == 0)
			{
				foreach (TreeNode node in _treeView.Nodes)
				{
					var n = new NodeData { Node = (TreeNode)node.Clone(), IsExpanded = node.IsExpanded };
					nodesCopy.Add(n);
				}
			}

			buttonClearFilter.Visible = !string.IsNullOrWhiteSpace(textBoxFilter.Text);

			if (!IsFiltered)
			{
				TreeView.IsFiltered = false;

				// Trace: typing "a" takes a snapshot, finds the counts equal and _isUpdated false,
				// skips the rebuild and drops the snapshot. "ab" then filters the live nodes and
				// sets _isUpdated. "abc" rebuilds from the snapshot because _isUpdated is set.
				if (_treeView.Nodes.Count != nodesCopy.Count || _isUpdated)
				{
					_isUpdated = false;
					_treeView.Nodes.Clear();

					foreach (var n in nodesCopy)
					{
						var node = (FolderBase)n.Node.Clone();
						_treeView.Nodes.Add(node);

						if (n.IsExpanded)
						{
							node.Expand();
						}

						if (selectedNode != null && selectedNode.DbIndex > 0)
						{
							var selected = selectedNode.DbIndex == node.DbIndex
								? node
								: node.Nodes.Find(selectedNode.Name, true).FirstOrDefault(child => ((FolderBase)child).DbIndex == selectedNode.DbIndex);

							if (selected != null)
							{
								_treeView.SelectedNode = selected;
							}
						}
					}
				}

				// Dropping the snapshot makes the next change capture the tree fresh, including
				// any edits made while unfiltered.
				nodesCopy.Clear();
			}
			else
			{
				// Once results are shown, each further change must search the originals, not the
				// already flattened list.
				if (_treeView.Nodes.Count != nodesCopy.Count || _isUpdated)
				{
					_isUpdated = true;
					_treeView.Nodes.Clear();
					var filterNodes = new List<TreeNode>();
					FindNodes(GetOriginalNodes(), filterNodes);
					foreach (var node in filterNodes)
					{
						_treeView.Nodes.Add(node);
					}
				}
				else
				{
					var filterNodes = new List<TreeNode>();
					FindNodes(_treeView.Nodes, filterNodes);
					_treeView.Nodes.Clear();
					foreach (var node in filterNodes)
					{
						_treeView.Nodes.Add(node);
					}

					_isUpdated = true;
				}

				if (selectedNode != null && selectedNode.DbIndex > 0)
				{
					var selected = _treeView.Nodes.Find(selectedNode.Name, true).FirstOrDefault(node => ((FolderBase)node).DbIndex == selectedNode.DbIndex);

					if (selected != null)
					{
						_treeView.SelectedNode = selected;
					}
				}

				TreeView.IsFiltered = true;
			}

			Filtered?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Depth-first walk that adds a childless clone of each node whose text contains the
		/// trimmed filter, so matches at any depth end up in one flat list. Children are searched
		/// whether or not their parent matched.
		/// </summary>
		private void FindNodes(IEnumerable nodes, ICollection<TreeNode> findNodes)
		{
			foreach (TreeNode node in nodes)
			{
				if (node == null) continue;
				if (node.Text.Contains(textBoxFilter.Text.Trim(), true))
				{
					TreeNode n = (TreeNode)node.Clone();
					n.Nodes.Clear();
					findNodes.Add(n);
				}

				FindNodes(node.Nodes, findNodes);
			}
		}

		void buttonClearFilter_Click(object sender, EventArgs e)
		{
			textBoxFilter.Text = string.Empty;
		}

		/// <summary>
		/// Wired to VisibleChanged in the constructor. It recomputes the clear button's color as a
		/// 0.7 mix of this control's ForeColor and BackColor.
		/// </summary>
		void ButtonClearFilter_ForeColorChanged(object sender, EventArgs e)
		{
			buttonClearFilter.ForeColor = Colors.Mix(ForeColor, BackColor, 0.7f);
		}

		protected override void OnParentBackColorChanged(EventArgs e)
		{
			base.OnParentBackColorChanged(e);
			BackColor = Parent.BackColor;
		}

		protected override void OnClientSizeChanged(EventArgs e)
		{
			base.OnClientSizeChanged(e);
			// Keeps the clear button square and right-aligned: for a client area 20 pixels high it
			// is 18×18 at x = width − 20, y = 1.
			int size = ClientSize.Height - 2;
			buttonClearFilter.Size = buttonClearFilter.MaximumSize = new Size(size, size);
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

		private System.ComponentModel.IContainer components;

		private Prinotix.Forms.Label buttonClearFilter;
		public Prinotix.Forms.TextBoxEx textBoxFilter;

		private void InitializeComponent()
		{
			buttonClearFilter = new Prinotix.Forms.Label();
			textBoxFilter = new Prinotix.Forms.TextBoxEx();
			SuspendLayout();
			// 
			// buttonClearFilter
			// 
			buttonClearFilter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			buttonClearFilter.Cursor = Cursors.Default;
			buttonClearFilter.Font = new Font("Webdings", 8F, FontStyle.Regular, GraphicsUnit.Point, 2);
			buttonClearFilter.Margin = new Padding(0);
			buttonClearFilter.Padding = new Padding(0, 0, 0, 5);
			buttonClearFilter.Name = "buttonClearFilter";
			buttonClearFilter.Size = new Size(18, 18);
			buttonClearFilter.TabIndex = 0;
			buttonClearFilter.Text = "r";
			buttonClearFilter.TextAlign = ContentAlignment.MiddleCenter;
			buttonClearFilter.Visible = false;
			buttonClearFilter.BorderStyle = BorderStyle.None;
			buttonClearFilter.Click += buttonClearFilter_Click;
			// 
			// textBoxFilter
			// 
			textBoxFilter.BorderStyle = BorderStyle.FixedSingle;
			textBoxFilter.Controls.Add(buttonClearFilter);
			textBoxFilter.Dock = DockStyle.Fill;
			textBoxFilter.Padding = new Padding(1);
			textBoxFilter.Location = new Point(0, 0);
			textBoxFilter.Name = "textBoxFilter";
			textBoxFilter.Placeholder = "Filter";
			textBoxFilter.Size = new Size(230, 20);
			textBoxFilter.TabIndex = 3;
			textBoxFilter.TextChanged += textBoxFilter_TextChanged;
			// 
			// TextBoxFilter
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(textBoxFilter);
			Name = "TextBoxFilter";
			Size = new Size(230, 20);
			textBoxFilter.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
