using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Forms.ShellControls
{
    /// <summary>
    /// What is dragged, copied or dropped: tree nodes, or list items together with the node they come from.
    /// </summary>
    public class DragData
    {
        /// <summary>List items of <paramref name="node"/>, or the node itself when <paramref name="listItems"/> is null.</summary>
        public DragData(ShellTreeNode node, List<ListViewItem> listItems, bool left)
            : this(node == null ? new List<ShellTreeNode>() : new List<ShellTreeNode> { node }, listItems, left)
        {
        }

        public DragData(IEnumerable<ShellTreeNode> nodes, List<ListViewItem> listItems = null, bool left = true)
        {
            Nodes = nodes?.ToArray() ?? new ShellTreeNode[0];
            ListItems = listItems ?? new List<ListViewItem>();
            Left = left;
        }

        /// <summary>
        /// One list item of <paramref name="node"/>. The last parameter only sets this form apart from the list
        /// form for callers that pass a null list.
        /// </summary>
        public DragData(ShellTreeNode node, ListViewItem listItem, bool fromFileExplorer, bool single = true)
            : this(node, listItem == null ? null : new List<ListViewItem> { listItem }, fromFileExplorer)
        {
        }

        /// <summary>The node the items come from, or the first dragged node.</summary>
        public ShellTreeNode Node => Nodes.FirstOrDefault();

        public ShellTreeNode[] Nodes { get; }

        public List<ListViewItem> ListItems { get; }

        /// <summary>Whether the drag was made with the left mouse button (or in code).</summary>
        public bool Left { get; }

        /// <summary>Whether list items (files) are carried rather than tree nodes.</summary>
        public bool IsCopyListItems => ListItems.Count > 0;

        /// <summary>Whether the items may be moved; a copy otherwise.</summary>
        public bool AllowMove { get; set; } = true;
    }
}
