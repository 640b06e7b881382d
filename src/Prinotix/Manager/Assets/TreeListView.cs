using System.Windows.Forms;

namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// A tree view whose rows are drawn by the subclass (all of each row, across the full width), so that it can
    /// show columns beside the nodes as a list view does.
    /// </summary>
    public class TreeListView : TreeView
    {
        public TreeListView()
        {
            DrawMode = TreeViewDrawMode.OwnerDrawAll;
            FullRowSelect = true;
            ShowLines = false;
            HideSelection = false;
        }
    }
}
