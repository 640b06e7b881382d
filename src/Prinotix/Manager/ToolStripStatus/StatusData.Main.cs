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

        /// <summary>Ends the progress of a search.</summary>
        public void StopProgress() => ResetProgress();

        /// <summary>The panel shows the list's data again once a search is over.</summary>
        public void RestoreInfoPanel() => UpdateStatusDataPanel();

        /// <summary>The AI search's message (how its results were ranked) on the information line.</summary>
        public void UpdateSearchBoost(string message) => UpdateCommonInfo(message);

        /// <summary>The item count of the list: the list becomes the panel's list when it is not yet.</summary>
        public void UpdateObjectCountGridStatus(ListViewBase listView)
        {
            if (listView != null && listView != _currentListView)
                _currentListView = listView;
            UpdateItemsCount();
        }

        /// <summary>The item count of the list (after a filter pass).</summary>
        public void Update(ListViewBase listView) => UpdateObjectCountGridStatus(listView);
    }
}
