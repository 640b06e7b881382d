using System;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager.Commands
{
    internal class MoveAbove : TreeViewCommand
    {
        public MoveAbove(Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.TreeMoveAbove) : base(plugin, treeView, name)
        {
        }

        public override void Execute()
        {
            UpdateState();
            // UpdateState re-runs IsEnable, which may first commit a pending move of a different
            // selection.
            if (!Enabled) return;

            //Burst steps are coalesced into one commit; see DeferredNodeMove
            DeferredNodeMove.Step(TreeView, PluginContext.DataBase, GetProcessedTreeNodes(), -1);
        }

        protected override bool IsEnable()
        {
            if (!base.IsEnable()) return false;

            if (PluginContext.DataBase.ReadOnly)
                return false;

            if (TreeView.IsFiltered)
            {
                Enabled = false;
                return false;
            }

            var tmpNode = GetProcessedTreeNodes();
            // Done here as well so that changing the selection while the menu state updates closes
            // the previous burst before it is compared.
            DeferredNodeMove.FlushIfOtherSelection(TreeView, tmpNode);

            //A pending coalesced move needs no further checks: the tree still shows the order from
            //before the burst, so the per-node neighbour checks would not reflect the pending order.
            if (DeferredNodeMove.IsPendingFor(TreeView, tmpNode))
                return true;

            var focusedNode = GetFocusedNode();
            foreach (var node in tmpNode)
            {
                // Index 0 is tested as well as PrevNode so the first sibling is refused either
                // way.
                if (node?.PrevNode == null || node.Index == 0)
                    return false; //No move Above for a node without PrevNode or the first node of Parent

                if (node?.PrevNode is RecentAssets)
                    return false; //No move Above for a node that PrevNode is RecentAssets

                if (node.Parent is SystemFolder)
                    return false; //No move for the nodes under a Parent is SystemFolder

                if (node is SceneMaterialFolder || node is RecentAssets)
                    return false; //No move Above for a node it is SceneMaterialFolder or RecentAssets

                if (node is MaterialLibrary)
                    return false; //No move Above for a node it is MaterialLibrary

                // Nodes with another parent than the focused node would need a move across
                // collections, which the coalesced move cannot do.
                if (focusedNode.Parent != node.Parent)
                    return false;

                if (node.PrevNode is Catalog)
                {
                    // A node right below a Catalog ends the scan as movable, so nodes later in the
                    // selection are not checked.
                    return true;
                }
                else if (node.PrevNode is Favorites && node.Level == 0)
                {
                    return false; //No move Above for Favorites
                }
            }

            return true;
        }
    }
}
