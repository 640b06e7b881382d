using System.Collections;
using System.Windows.Forms;

namespace Prinotix.Forms.ShellControls
{
    /// <summary>A tree's nodes by their text, digits compared as numbers, case ignored (TreeView.TreeViewNodeSorter).</summary>
    public class NodeSorter : IComparer
    {
        public int Compare(object x, object y) => NaturalCompare.Compare((x as TreeNode)?.Text, (y as TreeNode)?.Text);
    }
}
