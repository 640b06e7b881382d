using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager.Commands
{
    internal class MoveBelow : TreeViewCommand
    {
        public MoveBelow(Plugin plugin, TreeviewAsset treeView, CommandNames name = CommandNames.TreeMoveBelow) : base(plugin, treeView, name)
        {
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;

            //Burst steps are coalesced into one commit; see DeferredNodeMove
            DeferredNodeMove.Step(TreeView, PluginContext.DataBase, GetProcessedTreeNodes(), 1);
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
            // The other selection's burst is committed before this one is judged.
            DeferredNodeMove.FlushIfOtherSelection(TreeView, tmpNode);

            //A pending coalesced move needs no further checks: the tree still shows the order from
            //before the burst, so the per-node neighbour checks would not reflect the pending order.
            if (DeferredNodeMove.IsPendingFor(TreeView, tmpNode))
                return true;

            var focusedNode = GetFocusedNode();
            foreach (var node in tmpNode)
            {
                // Also covers the last sibling, which has no NextNode.
                if (node?.NextNode == null)
                    return false; //No move Below for node's without NextNode

                if (node.Parent is SystemFolder)
                    return false; //No move for the nodes under a Parent is SystemFolder

                if (node is SceneMaterialFolder || node is RecentAssets)
                    return false; //No move Below for a node it is SceneMaterialFolder or RecentAssets

                if (node is MaterialLibrary)
                    return false; //No move Below for a node it is MaterialLibrary

                // Every selected node must share the focused node's parent, since one move only
                // reorders one sibling collection.
                if (focusedNode.Parent != node.Parent)
                    return false;

                if (node is Catalog)
                {
                    // A Catalog ends the scan as movable, so nodes after it in the selection are
                    // not checked.
                    return true;
                }
                else if (node is Favorites && node.Level == 0)
                {
                    return false; //No move Below for Favorites
                }
            }

            return true;
        }
    }
}
