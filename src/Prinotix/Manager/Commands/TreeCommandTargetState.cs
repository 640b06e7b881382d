/*
 * Keeps a per-thread current tree command target, plus a pending target parked for one owner. Set,
 * Clear and Reset replace the current value and repaint the previously focused node's row; Set
 * skips that repaint when the focused node is unchanged. Clear with a non-null owner keeps the old
 * target for a single TakePending call by that same owner, and any later Set or Reset discards it.
 * Scope publishes a target and restores the earlier one on dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager.Commands
{
	public static class TreeCommandTargetState
	{
		/// <summary>
		/// Being thread-static, a target set on one thread is invisible to every other thread.
		/// </summary>
		[ThreadStatic] private static TreeCommandTarget _current;
		[ThreadStatic] private static TreeCommandTarget _pending;
		[ThreadStatic] private static object _pendingOwner;

		public static TreeCommandTarget Current
		{
			get { return _current; }
		}

		/// <summary>
		/// Takes the target parked by Clear for the given owner, preventing a
		/// stale value from applying to another owner.
		/// </summary>
		public static TreeCommandTarget TakePending(object owner)
		{
			// The owner check is by reference, so only the exact object passed to Clear matches; a
			// null owner never does.
			if (owner == null || owner != _pendingOwner)
				return null;

			TreeCommandTarget target = _pending;
			_pending = null;
			_pendingOwner = null;
			return target;
		}

		public static void Set(TreeViewBase tree, ShellTreeNode hitNode, CommandInvocation source)
		{
			Set(TreeCommandTarget.Resolve(tree, hitNode, source));
		}

		public static void Set(TreeCommandTarget target)
		{
			TreeCommandTarget previous = _current;

			_current = target;
			_pending = null;
			_pendingOwner = null;

			if (previous != null && ReferenceEquals(previous.FocusedNode, target == null ? null : target.FocusedNode))
				return;

			InvalidateFocusedRow(previous);
		}

		public static void Clear(object owner)
		{
			TreeCommandTarget previous = _current;
			_current = null;
			_pending = owner == null ? null : previous;
			_pendingOwner = owner;

			InvalidateFocusedRow(previous);
		}

		public static void Reset()
		{
			TreeCommandTarget previous = _current;
			_current = null;
			_pending = null;
			_pendingOwner = null;
			InvalidateFocusedRow(previous);
		}

		/// <summary>
		/// Publishes a target until the returned scope is disposed, then
		/// restores the previous one.
		/// </summary>
		public static IDisposable Scope(TreeCommandTarget target)
		{
			return new TargetScope(target);
		}

		private static void InvalidateFocusedRow(TreeCommandTarget target)
		{
			ShellTreeNode node = target == null ? null : target.FocusedNode;
			TreeView tree = node == null ? null : node.TreeView;

			if (tree == null || tree.IsDisposed)
				return;

			// Inflating by the tree's width stretches the node's bounds across the whole row.
			tree.Invalidate(Rectangle.Inflate(node.Bounds, tree.Width, 0));
		}

		private sealed class TargetScope : IDisposable
		{
			private readonly TreeCommandTarget _previous;
			private bool _disposed;

			public TargetScope(TreeCommandTarget target)
			{
				// Capturing the current target before Set lets nested scopes unwind in reverse
				// order.
				this._previous = _current;
				Set(target);
			}

			public void Dispose()
			{
				// A second Dispose does nothing rather than restoring again.
				if (this._disposed)
					return;

				this._disposed = true;
				Set(this._previous);
			}
		}
	}
}
