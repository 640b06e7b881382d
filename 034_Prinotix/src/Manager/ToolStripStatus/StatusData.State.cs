using System.Collections.Generic;
using System.Linq;
using Prinotix.DataBase;
using Prinotix.Manager.ShellControls;
using ItemData = Prinotix.Manager.AssetData.ItemData;

namespace Prinotix.Manager.ToolStripStatus
{
    // The state UpdateData keeps between calls: the categories worked out per item and view, those in flight, and
    // the last lists handed to the panels.
    public partial class StatusData
    {
        private readonly object _navLock = new object();
        private readonly Dictionary<(ItemData, NavCategory), List<CategoriesData>> _computedCategories = new Dictionary<(ItemData, NavCategory), List<CategoriesData>>();
        private readonly HashSet<(ItemData, NavCategory)> _inFlight = new HashSet<(ItemData, NavCategory)>();
        private List<CategoriesData> _currentCategories = new List<CategoriesData>();
        private List<CategoriesData> _selectedCategories = new List<CategoriesData>();
        private List<int> _colorLabels = new List<int>();
        private List<int> _colorLabelsSelected = new List<int>();
        private ListItemBase _focusedItem;
        private bool _canAssignCategory;

        private IEnumerable<ListItemBase> _selectedListItems =>
            _currentListView is null || _currentListView.IsDisposed ? Enumerable.Empty<ListItemBase>() : _currentListView.SelectedShellItems;

        /// <summary>The view the list shows: the recent files, an external drive, a local folder; null for a catalogue category.</summary>
        private NavCategory? SnapCurrentNav()
        {
            var node = (_currentListView as ShellListView)?.CurrentNode;
            switch (node)
            {
                case null:
                    return null;
                case RecentAssets _:
                    return NavCategory.RecentFiles;
                case FolderBase _:
                    return null;
            }
            var root = System.IO.Path.GetPathRoot(node.SystemPath ?? string.Empty);
            return !string.IsNullOrEmpty(root) && new System.IO.DriveInfo(root).DriveType == System.IO.DriveType.Removable
                ? NavCategory.ExternalDevices
                : NavCategory.Local;
        }

        /// <summary>The categories and color labels of the listed items, and those of the selected ones.</summary>
        private void RebuildCurrentCategories(List<ListItemBase> selectedItems, bool selectionChanged)
        {
            if (_currentListView is null || _currentListView.IsDisposed) return;
            GetCategoryAggregate(_currentListView.GetAllItems().ToArray(), out _currentCategories, out _colorLabels);

            _selectedCategories = selectedItems
                .Where(item => item.ItemData.IsInit && item.ItemData.Categories != null)
                .SelectMany(item => item.ItemData.Categories)
                .Where(cat => AssetFilters.IsStandartCategory(cat, false))
                .GroupBy(cat => new { cat.Type, Name = cat.GetName() })
                .Select(group => group.First())
                .ToList();
            _colorLabelsSelected = selectedItems
                .Where(item => item.ItemData.IsInit && item.ItemData.ColorLabel != 0)
                .Select(item => item.ItemData.ColorLabel)
                .ToList();
            _focusedItem = _currentListView.GetFocusedItem() as ListItemBase;
            _canAssignCategory = _focusedItem?.ItemData.Asset?.CanAssignCategory == true;
        }
    }
}
