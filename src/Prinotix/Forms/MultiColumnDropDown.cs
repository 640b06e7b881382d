using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A drop-down menu whose items flow into further columns when they do not fit its height.
    /// </summary>
    public class MultiColumnDropDown : ToolStripDropDownMenu
    {
        public MultiColumnDropDown()
        {
            LayoutStyle = ToolStripLayoutStyle.Flow;
            if (LayoutSettings is FlowLayoutSettings flow)
                flow.FlowDirection = FlowDirection.TopDown;
            MaximumSize = new System.Drawing.Size(0, Screen.PrimaryScreen.WorkingArea.Height / 2);
        }

        /// <summary>
        /// The column (0 the first) the item stands in.
        /// </summary>
        public int GetItemColumnIndex(ToolStripItem item)
        {
            var columns = Items.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Bounds.X).Distinct().OrderBy(x => x).ToList();
            return columns.IndexOf(item.Bounds.X);
        }

        public IEnumerable<ToolStripItem> GetItemsByColumn(int column)
        {
            return Items.Cast<ToolStripItem>().Where(i => i.Available && GetItemColumnIndex(i) == column).ToList();
        }
    }
}
