using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager.ShellControls
{
    public static class TreeviewAssetExtensions
    {
        /// <summary>The tree's first node of the type (such as the scene's material editor library), or null.</summary>
        public static T GetSceneMaterialNode<T>(this TreeviewAsset tree) where T : TreeNode
        {
            return tree == null ? null : Find<T>(tree.Nodes);
        }

        private static T Find<T>(TreeNodeCollection nodes) where T : TreeNode
        {
            foreach (TreeNode node in nodes)
            {
                if (node is T found)
                    return found;
            }
            return nodes.Cast<TreeNode>().Select(node => Find<T>(node.Nodes)).FirstOrDefault(found => found != null);
        }
    }
}
