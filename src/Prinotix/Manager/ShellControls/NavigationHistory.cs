using Prinotix.Forms;
using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>The list's and the address box's navigation as the main window calls it.</summary>
    public static class NavigationExtensions
    {
        /// <summary>
        /// Shows the folder in the list; <paramref name="useTreeWalker"/> also selects it in its tree. The
        /// Back and Forward entries are the tab's History, which the window's BeforeNavigate handler
        /// records (a step replayed from the history is not recorded again).
        /// </summary>
        public static void Navigate(this ShellListView list, FolderBase folder, bool addToHistory, bool useTreeWalker)
        {
            if (list == null || folder == null)
                return;

            if (useTreeWalker && folder.TreeView != null && !ReferenceEquals(folder.TreeView.SelectedNode, folder))
                folder.TreeView.SelectedNode = folder;
            list.Navigate(folder, true, true);
        }

        /// <summary>The address box shows the node; Back and Forward are the tab's History, not the box's.</summary>
        public static void UpdateNode(this AddressComboBox box, ShellTreeNode node, bool modifyBackAndForward)
        {
            box.UpdateNode(node);
        }
    }
}
