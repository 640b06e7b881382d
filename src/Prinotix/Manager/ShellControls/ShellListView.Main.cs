using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>The item lists the main window's filter pass reads and the way it shows items again.</summary>
    public partial class ShellListView
    {
        /// <summary>Every item of the shown folder, those the filter hides included.</summary>
        public List<ListViewItem> ListItemsImages => currentItems.Cast<ListViewItem>().ToList();

        /// <summary>The items of the folder that the filter hides.</summary>
        public List<ListViewItem> ListItemsElements => GetFilteredItems().Cast<ListViewItem>().ToList();

        /// <summary>The items the list shows.</summary>
        public List<ListViewItem> ListItemsAll => Items.GetAllItems().ToList();

        /// <summary>
        /// Shows the items again (items of the folder that the filter hid); an item the folder did not hold
        /// yet joins its items. With <paramref name="filter"/> the filter's handlers see the new ones first.
        /// </summary>
        public void AddItems(List<ListViewItem> items, bool filter)
        {
            var known = new HashSet<ListItemBase>(currentItems);
            var newItems = items.OfType<ListItemBase>().Where(item => !known.Contains(item)).ToList();
            var shown = items.Where(item => item.ListView != this && known.Contains(item as ListItemBase)).ToArray();
            Items.AddRange(shown, false);
            if (newItems.Count > 0)
                AddItems(newItems, filter);
        }
    }
}
