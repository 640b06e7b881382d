using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager.Commands
{
	/// <summary>
	/// A deliberately small description of a tree command's actual target. It
	/// does not own selection; Explorer does.
	/// </summary>
	public sealed class TreeCommandTarget
	{
		private static readonly ShellTreeNode[] EmptyNodes = Array.Empty<ShellTreeNode>();

		private TreeCommandTarget(
			Control sourceControl,
			TreeViewBase tree,
			ShellTreeNode focusedNode,
			IReadOnlyList<ShellTreeNode> nodes,
			CommandInvocation source)
		{
			// A null source control falls back to the tree, which may itself be null.
			this.SourceControl = sourceControl ?? tree;
			this.Tree = tree;
			this.FocusedNode = focusedNode;
			this.Nodes = nodes ?? EmptyNodes;
			this.Source = source;
		}

		/// <summary>
		/// Window/panel for tree commands, or the concrete source control for
		/// a non-tree button.
		/// </summary>
		public Control SourceControl { get; }

		/// <summary>The tree where the command was captured.</summary>
		public TreeViewBase Tree { get; }

		/// <summary>Node under the pointer. Null for a root/background click.</summary>
		public ShellTreeNode FocusedNode { get; }

		/// <summary>Nodes considered by the command. Empty when no real node is present.</summary>
		public IReadOnlyList<ShellTreeNode> Nodes { get; }

		public CommandInvocation Source { get; }

		public bool HasNode
		{
			get { return this.FocusedNode != null; }
		}

		public bool IsMultiple
		{
			get { return this.Nodes.Count > 1; }
		}

		public static TreeCommandTarget Resolve(TreeViewBase tree, ShellTreeNode hitNode = null, CommandInvocation source = CommandInvocation.Keyboard)
		{
			// The source control is taken before the hit node can swap the tree, so it stays the
			// tree the command was raised on, or null once disposed.
			TreeViewBase sourceControl = tree != null && tree.IsDisposed ? null : tree;

			// Explorer's placeholder is not a command target.
			if (hitNode is DefaultNode)
				hitNode = null;

			if (hitNode != null)
			{
				// A hit node anchors the command to its owning tree.
				TreeViewBase hitTree = hitNode.TreeView as TreeViewBase;
				if (hitTree != null)
					tree = hitTree;
			}

			if (tree != null && tree.IsDisposed)
				tree = null;

			if (hitNode != null)
			{
				IReadOnlyList<ShellTreeNode> selected = GetRealSelectedNodes(tree);
				// A hit node inside the selection acts on the whole selection; a hit outside it
				// acts on that node alone.
				IReadOnlyList<ShellTreeNode> nodes = selected.Contains(hitNode)
					? selected
					: new[] { hitNode };

				return new TreeCommandTarget(sourceControl, tree, hitNode, nodes, source);
			}

			bool menu = source == CommandInvocation.MenuMouse
				|| source == CommandInvocation.MenuKeyboard;

			// With no live tree only a menu still gets a target, carrying no nodes; other
			// invocations get null.
			if (tree == null)
				return menu ? new TreeCommandTarget(sourceControl, null, null, EmptyNodes, source) : null;

			// A mouse menu opened on Explorer's empty background is not the tree root.
			if (source == CommandInvocation.MenuMouse)
				return new TreeCommandTarget(sourceControl, tree, null, EmptyNodes, source);

			IReadOnlyList<ShellTreeNode> selectedNodes = GetRealSelectedNodes(tree);
			ShellTreeNode focusedNode = tree.SelectedNode as ShellTreeNode;

			if (focusedNode is DefaultNode)
				focusedNode = null;

			return new TreeCommandTarget(
				sourceControl,
				tree,
				focusedNode ?? selectedNodes.FirstOrDefault(),
				selectedNodes,
				source);
		}

		/// <summary>
		/// Captures the genuine tree background: no node and no selection,
		/// regardless of what the tree currently has selected.
		/// </summary>
		public static TreeCommandTarget ForTreeRoot(TreeViewBase tree, CommandInvocation source = CommandInvocation.Keyboard)
		{
			TreeViewBase sourceControl = tree != null && tree.IsDisposed ? null : tree;

			if (tree != null && tree.IsDisposed)
				tree = null;

			return new TreeCommandTarget(sourceControl, tree, null, EmptyNodes, source);
		}

		public static TreeCommandTarget ForControl(Control sourceControl, CommandInvocation source = CommandInvocation.Keyboard)
		{
			// A tree control goes through Resolve so its current selection is captured; any other
			// control gets an empty target.
			if (sourceControl is TreeViewBase tree)
				return Resolve(tree, null, source);

			if (sourceControl == null)
				return null;

			// A disposed control is kept out of the target, but a target is still returned.
			if (sourceControl.IsDisposed)
				sourceControl = null;

			return new TreeCommandTarget(sourceControl, null, null, EmptyNodes, source);
		}

		private static IReadOnlyList<ShellTreeNode> GetRealSelectedNodes(TreeViewBase tree)
		{
			if (tree == null)
				return EmptyNodes;

			ShellTreeNode[] selected = tree.SelectedNodes;
			// The tree's own array is returned as is when no placeholder is present, avoiding a
			// copy on the common path.
			if (!selected.Any(node => node is DefaultNode))
				return selected;

			return selected.Where(node => !(node is DefaultNode)).ToArray();
		}

		public override string ToString()
		{
			return $"{this.Source} from:{(this.SourceControl == null ? "<null>" : this.SourceControl.Name)} tree:{(this.Tree == null ? "<null>" : this.Tree.Name)} node:{(this.FocusedNode == null ? "<none>" : this.FocusedNode.Text)} nodes:{this.Nodes.Count}";
		}
	}
}
