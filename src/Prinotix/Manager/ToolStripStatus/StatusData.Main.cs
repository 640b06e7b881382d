using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.ToolStripStatus
{
    /// <summary>The status panel's members that the main window's search and filter passes call.</summary>
    public partial class StatusData
    {
        /// <summary>The text of the panel's information line (the number of objects found).</summary>
        public string InfoPanelLabelText
        {
            get => StatusCommonInfo.Text;
            set => UpdateCommonInfo(value);
        }

        /// <summary>The item count of the list: the list becomes the panel's list when it is not yet.</summary>
        public void UpdateObjectCountGridStatus(ListViewBase listView)
        {
            if (listView != null && listView != _currentListView)
                _currentListView = listView;
            UpdateItemsCount();
        }
    }
}
