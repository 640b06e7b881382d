using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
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

        /// <summary>Whether the catalogue data of every selected item is loaded.</summary>
        private bool SelectedItemsIsInit() => _selectedListItems.All(item => item.ItemData.IsInit);

        /// <summary>Whether the list is still being filled: its cache thread loads the items' data and previews.</summary>
        private bool IsFastLoadActive() => _currentListView?.CacheThread?.IsRunning == true;

        private bool ColorLabelClearCheck(string caption) => HasCheckedColors(colorLabelsSectionPanel.GetCheckboxes(CheckState.Checked), caption);

        private bool ColorsClearCheck(string caption) => HasCheckedColors(colorsSectionPanel.GetCheckboxes(CheckState.Checked), caption);

        /// <summary>Whether a color is checked; else tells the user so.</summary>
        private bool HasCheckedColors(IEnumerable<VirtualCheckItem> checkedItems, string caption)
        {
            if (checkedItems.Any()) return true;
            ReleaseMenuDrawingFreeze();
            MessageBox.Show(this, Prinotix.Manager.Localization.Properties.Resources.StatusData_NoItemsSelectedCheckColor, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>Shows the color labels again after their filter changed.</summary>
        private void OnResetColorLabelsFilter(object sender) => UpdateColorLabels();

        /// <summary>Shows the colors again after their filter changed.</summary>
        private void OnResetColorsFilter(object sender) => UpdateColors();

        /// <summary>Reads a scene's filter statistics (and its asset files) for the filters' cache.</summary>
        private static void CollectFilterMeta(FilterMetaCacheCollector collector, ListItemBase item, Prinotix.Manager.AssetData.AssetData asset)
        {
            if (item is MaxFileListItem maxItem)
                CollectCategoryFilterStatistics(collector, maxItem);
            else
                collector.Collect(item);
        }

        /// <summary>Shows the scene's details again once its statistics are read, while it is still the focused item.</summary>
        private void OnFilterMetaCollected(System.Threading.Tasks.Task task, FilterMetaCacheCollector collector, ListItemBase item,
            Prinotix.Manager.AssetData.AssetData asset, Prinotix.Manager.AssetData.MaxDataFile maxData)
        {
            if (task.IsFaulted || IsDisposed || !IsHandleCreated) return;
            this.BeginInvoke(new System.Action(() =>
            {
                if (!IsDisposed && _currentListView?.GetFocusedItem() == item)
                    UpdateMaxData(asset);
            }));
        }

        /// <summary>A scene's count or size, empty while the scene's data is not read (its version is then unknown).</summary>
        private static string FormatMaxValue(Prinotix.Manager.AssetData.MaxDataFile maxData, string value) =>
            maxData.MaxVersion == 0 ? string.Empty : value;

        private void InvokeIfNeeded(System.Action action) => Prinotix.Forms.Extensions.ControlExtensions.InvokeIfNeeded(this, action);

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
