using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>The selection and badge helpers the main window calls on any list view.</summary>
    public static class ListViewExtensions
    {
        /// <summary>The selected item at the index of the selection, or null.</summary>
        public static ListViewItem GetSelectedItem(this ListView listView, int index = 0)
        {
            return listView == null || index < 0 || index >= listView.SelectedIndices.Count
                ? null
                : listView.Items[listView.SelectedIndices[index]];
        }

        /// <summary>
        /// The shown badge under the mouse pointer (with <paramref name="onlyButtons"/>, only a badge that acts as a
        /// button), or null.
        /// </summary>
        public static ListItemControl GetActiveControl(this List<ListItemControl> controls, bool onlyButtons)
        {
            ListViewItem item = controls?.FirstOrDefault(control => control?.Parent != null)?.Parent;
            if (item?.ListView == null)
                return null;
            Point mouse = item.ListView.PointToClient(Control.MousePosition);
            return controls.FirstOrDefault(control => control != null && control.Visible && (!onlyButtons || control.IsButton)
                                                      && control.GetBounds(item.Bounds).Contains(mouse));
        }
    }
}
