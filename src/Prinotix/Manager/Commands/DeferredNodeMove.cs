using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    //Coalesces consecutive Move Up/Down steps into a single drop/persist operation, so a burst of
    //clicks triggers ONE database commit instead of one per press.
    //
    //Each press only adjusts the pending order in memory - no tree change, no database IO. After
    //DelayMs of quiet the accumulated result of ALL presses is applied to the tree and persisted
    //in ONE pass.
    //
    //A user click on the tree or a move of another selection commits the pending move first. The
    //commit is skipped when the sibling collection changed meanwhile, so a move computed against a
    //stale order is never applied.
    internal static class DeferredNodeMove
    {
        /// <summary>
        /// Quiet period after the last step before the burst is committed; each Step restarts the
        /// timer, so a press every 300 ms never commits until the pause.
        /// </summary>
        private const int DelayMs = 350;

        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so Flush always runs on the thread that
        /// owns the tree.
        /// </summary>
        private static Timer _timer;

        //The pending arrangement. It stays valid exactly as long as the tree contents and the owning
        //collection are unchanged, which is what the liveness checks below verify before committing.
        private static TreeviewAsset _tree;
        private static TreeDataBase _dataBase;
        private static TreeNode _parent;
        private static List<ShellTreeNode> _nodes;
        private static List<TreeNode> _order;
        private static List<TreeNode> _initialOrder;

        /// <summary>True when the selection has the given tree and exactly the nodes of the
        /// pending move, so the next step simply continues it.</summary>
        public static bool IsPendingFor(TreeviewAsset tree, IReadOnlyList<ShellTreeNode> nodes)
        {
            // _nodes is only non-null while _tree is set, so this guard keeps the Count access
            // below from failing.
            if (_tree == null || _tree != tree)
                return false;
            // Set comparison: the same nodes in another order still count as the pending
            // selection, but a duplicate entry can make the counts differ.
            return nodes != null
                && nodes.Count == _nodes.Count
                && nodes.All(_nodes.Contains);
        }

        /// <summary>Commits the pending move when the selection moved to another tree/nodes, so
        /// two moves never interleave or coalesce across different selections.</summary>
        public static void FlushIfOtherSelection(TreeviewAsset tree, IReadOnlyList<ShellTreeNode> nodes)
        {
            if (_tree != null && !IsPendingFor(tree, nodes))
                Flush();
        }

        //A user node click closes the coalescing window before that click's own selection
        //processing runs.
        private static void OnTreeBeforeUserClick(object sender, EventArgs e)
        {
            Flush();
        }

        /// <summary>
        /// Moves the selected nodes one position (<paramref name="direction"/> -1 = up, +1 = down).
        /// Each step only adjusts the pending order; the burst is committed once DelayMs after
        /// the last step.
        /// </summary>
        public static void Step(TreeviewAsset tree, TreeDataBase dataBase,
            IReadOnlyList<ShellTreeNode> nodes, int direction)
        {
            if (tree == null || nodes == null || nodes.Count == 0)
                return;

            //A burst must not intermix with a different node/container selection.
            if (_tree != null && !IsPendingFor(tree, nodes))
                Flush();

            if (_tree == null)
            {
                //--- First step of the burst: remember the tree, the selected nodes and the
                //current sibling order.
                TreeNode parent = nodes[0].Parent;
                // Top-level nodes have no parent, so the tree's own collection holds the siblings.
                TreeNodeCollection col = parent == null ? tree.Nodes : parent.Nodes;

                _tree = tree;
                _dataBase = dataBase;
                _parent = parent;
                // Sorted by tree index so StepAbove walks top to bottom and StepBelow bottom to
                // top, keeping moved nodes from overtaking each other.
                _nodes = nodes
                    .OrderBy(node => node.Index)
                    .ToList();
                _order = col.Cast<TreeNode>().ToList();
                // A snapshot kept apart from _order; Flush compares it to the live collection to
                // detect changes made during the burst.
                _initialOrder = new List<TreeNode>(_order);

                // Unsubscribed in Flush, so the handler is attached once per burst.
                tree.BeforeUserClick += OnTreeBeforeUserClick;
            }

            //Only adjust the pending order; it is applied and persisted by Flush.
            if (direction < 0) StepAbove();
            else               StepBelow();

            if (_timer == null)
            {
                _timer = new Timer { Interval = DelayMs };
                _timer.Tick += (s, e) => Flush();
            }

            // Stop then Start restarts the countdown, so only the last step of a burst decides
            // when the commit happens.
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>Commits the pending move (a pure no-op when nothing is pending). The ONLY
        /// commit path, so the arrangement can never be committed without this step.</summary>
        public static void Flush()
        {
            _timer?.Stop();

            // Nothing pending, so Flush can be called freely from Refresh and selection changes.
            if (_tree == null)
                return;

            TreeviewAsset tree = _tree;
            TreeDataBase dataBase = _dataBase;
            TreeNode parent = _parent;
            List<ShellTreeNode> nodes = _nodes;
            List<TreeNode> order = _order;
            List<TreeNode> initialOrder = _initialOrder;

            // State is cleared before any check below, so even a rejected or failing commit leaves
            // no pending move behind and a new burst starts fresh.
            _tree = null;
            _dataBase = null;
            _parent = null;
            _nodes = null;
            _order = null;
            _initialOrder = null;

            tree.BeforeUserClick -= OnTreeBeforeUserClick;

            // A tree torn down during the delay gets no changes; the pending move is dropped.
            if (tree.IsDisposed || tree.Disposing)
                return;

            //--- Liveness checks: never apply a stale arrangement.
            if (parent != null && !ReferenceEquals(parent.TreeView, tree))
                return;

            TreeNodeCollection col = parent == null ? tree.Nodes : parent.Nodes;

            // Any added, removed or reordered sibling since the first step drops the whole pending
            // move rather than applying it to a different order.
            if (col.Count != initialOrder.Count)
                return;

            for (int i = 0; i < initialOrder.Count; i++)
                if (!ReferenceEquals(col[i], initialOrder[i]))
                    return;

            // All selected nodes move together, so the first node's shift stands for all; e.g.
            // index 3 now at 1 in order gives offset -2, an upward move.
            int offset = order.IndexOf(nodes[0]) - nodes[0].Index;

            if (offset == 0)
                return; //The burst netted out to no movement.

            //Apply on the actual collection: remove and re-insert the moved nodes at their final
            //positions. Inserting from the outermost position inwards reproduces the final order exactly.
            var insertOrder = new List<ShellTreeNode>(nodes);
            // Moving down, the last node is inserted first so later inserts above it do not push
            // it off its target index.
            if (offset > 0)
                insertOrder.Reverse();

            ShellTreeNode[] savedSelection = tree.SelectedNodes;
            // Only a ShellTreeNode is kept as focus; any other node type restores as null.
            TreeNode savedFocus = tree.SelectedNode as ShellTreeNode;

            tree.BeginUpdateRefresh();
            tree.ListView?.BeginUpdateRefresh();
            try
            {
                foreach (ShellTreeNode node in insertOrder)
                {
                    node.Remove();
                    // Sibling indexes in the collection match order positions because every other
                    // sibling kept its relative place.
                    col.Insert(order.IndexOf(node), node);
                }

                //Removing and re-inserting a selected node changes the tree's selection; put the
                //original selection back.
                tree.SelectedNode = savedFocus;
                tree.SelectedNodes = savedSelection;
            }
            finally
            {
                tree.EndUpdateRefresh();
                // false is passed on purpose so the list view is released without its own refresh.
                tree.ListView?.EndUpdateRefresh(false);
            }

            //Persist the new index of every moved node once.
            foreach (ShellTreeNode node in nodes)
            {
                if (node is FolderBase folder)
                {
                    try
                    {
                        // Each save is caught on its own so one failing folder does not stop the
                        // others from saving; the tree keeps its new order either way.
                        dataBase?.UpdateNodeIndex(folder);
                    }
                    catch (Exception ex)
                    {
                        Proxy.Logging.Instance.Error(ex);
                    }
                }
            }
        }

        private static void StepAbove()
        {
            foreach (ShellTreeNode node in _nodes)
            {
                int index = _order.IndexOf(node);
                // A single blocked node cancels the step for the whole selection, so the selection
                // never splits apart.
                if (index <= 0)
                    return; //No move Above for the whole selection

                TreeNode prev = _order[index - 1];
                if (prev is RecentAssets)
                    return; //No move Above for the whole selection

                // A top-level node may not move above Favorites; the Catalog test lets a node that
                // is both still move.
                if (!(prev is Catalog) && prev is Favorites && node.Level == 0)
                    return; //No move Above for the whole selection
            }

            //Ascending order so moved nodes keep their relative selection order
            foreach (ShellTreeNode node in _nodes)
            {
                int index = _order.IndexOf(node);
                _order.RemoveAt(index);
                // Safe because the check above guaranteed index is at least 1.
                _order.Insert(index - 1, node);
            }
        }

        private static void StepBelow()
        {
            foreach (ShellTreeNode node in _nodes)
            {
                int index = _order.IndexOf(node);
                // The last position cannot move down; -1 means the node is no longer among the
                // siblings.
                if (index < 0 || index >= _order.Count - 1)
                    return; //No move Below for the whole selection

                // Top-level Favorites stay in place unless they are also a Catalog, mirroring the
                // rule in StepAbove.
                if (!(node is Catalog) && node is Favorites && node.Level == 0)
                    return; //No move Below for the whole selection
            }

            //Descending order so moved nodes keep their relative selection order
            for (int i = _nodes.Count - 1; i >= 0; i--)
            {
                ShellTreeNode node = _nodes[i];
                int index = _order.IndexOf(node);
                _order.RemoveAt(index);
                _order.Insert(index + 1, node);
            }
        }
    }
}
