/*
 * Identifies objects to select either by list items, whose Name values become Files, or by plain
 * names with a FindMissing flag.
 */
using System.Linq;

namespace Prinotix.MaxOps
{
    public class SelectObjectsEventArgs : System.EventArgs
    {
        public SelectObjectsEventArgs(System.Windows.Forms.ListViewItem[] listItems)
        {
            ListItems = listItems;
            Files = listItems.Select(item => item.Name).ToArray();
        }
        public SelectObjectsEventArgs(string[] listItems, bool findMissing)
        {
            // ListItems stays null on this path, so only Files holds the names here.
            ListItems = null;
            Files = listItems;
            FindMissing = findMissing;
        }
        public System.Windows.Forms.ListViewItem[] ListItems { get; }
        public string[] Files { get; }
        public bool FindMissing { get; }
    }
}
