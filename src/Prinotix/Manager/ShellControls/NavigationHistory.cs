using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// The folders a list showed, for the navigation bar's Back and Forward: a navigation that is
    /// added to the history drops the folders ahead of the current one.
    /// </summary>
    public sealed class NavigationHistory
    {
        private static readonly ConditionalWeakTable<ShellListView, NavigationHistory> Histories = new();
        private readonly List<FolderBase> _folders = new List<FolderBase>();
        private int _current = -1;

        public static NavigationHistory Of(ShellListView list) => Histories.GetValue(list, _ => new NavigationHistory());

        public bool CanGoBack => _current > 0;

        public bool CanGoForward => _current >= 0 && _current < _folders.Count - 1;

        public FolderBase Back => CanGoBack ? _folders[_current - 1] : null;

        public FolderBase Forward => CanGoForward ? _folders[_current + 1] : null;

        internal void Add(FolderBase folder)
        {
            if (folder == null || _current >= 0 && ReferenceEquals(_folders[_current], folder))
                return;

            _folders.RemoveRange(_current + 1, _folders.Count - _current - 1);
            _folders.Add(folder);
            _current = _folders.Count - 1;
        }

        /// <summary>Moves to the folder before (-1) or after (1) the current one.</summary>
        internal FolderBase Move(int step)
        {
            int index = _current + step;
            if (index < 0 || index >= _folders.Count)
                return null;
            _current = index;
            return _folders[_current];
        }
    }

    public static class NavigationExtensions
    {
        /// <summary>
        /// Shows the folder in the list; <paramref name="addToHistory"/> records it for Back and
        /// Forward, <paramref name="useTreeWalker"/> also selects it in its tree.
        /// </summary>
        public static void Navigate(this ShellListView list, FolderBase folder, bool addToHistory, bool useTreeWalker)
        {
            if (list == null || folder == null)
                return;

            if (addToHistory)
                NavigationHistory.Of(list).Add(folder);
            if (useTreeWalker && folder.TreeView != null && !ReferenceEquals(folder.TreeView.SelectedNode, folder))
                folder.TreeView.SelectedNode = folder;
            list.Navigate(folder, true, true);
        }

        /// <summary>Goes back (-1) or forward (1) in the list's history.</summary>
        public static void NavigateHistory(this ShellListView list, int step)
        {
            FolderBase folder = NavigationHistory.Of(list).Move(step);
            if (folder != null)
                list.Navigate(folder, addToHistory: false, useTreeWalker: true);
        }

        /// <summary>The address box shows the node; Back and Forward follow the list's NavigationHistory, not the box.</summary>
        public static void UpdateNode(this AddressComboBox box, ShellTreeNode node, bool modifyBackAndForward)
        {
            box.UpdateNode(node);
        }
    }
}
