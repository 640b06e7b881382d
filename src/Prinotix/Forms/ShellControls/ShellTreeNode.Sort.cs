using System.Windows.Forms;

namespace Prinotix.Forms.ShellControls
{
    public partial class ShellTreeNode
    {
        /// <summary>The order the folder's items are listed in (the list sets it back after a filter pass).</summary>
        public SortOrder ListOrder { get; set; } = SortOrder.Ascending;

        /// <summary>The column the folder's items are sorted by.</summary>
        public ListColumnType SortColumn { get; set; } = ListColumnType.Name;
    }
}
