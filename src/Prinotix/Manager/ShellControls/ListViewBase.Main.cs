using System.Windows.Forms;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>The list's members that the main window's panels use.</summary>
    public partial class ListViewBase
    {
        /// <summary>Counts the list's refills: a job started for one filling can tell that the items it holds are gone.</summary>
        public int ItemsGeneration { get; private set; }

        /// <summary>The selected item at the index, as the item type asked for (null when it is another).</summary>
        public T GetSelectedItem<T>(int index) where T : ListViewItem
        {
            return GetSelectedItem(index) as T;
        }
    }
}
