/*
 * Jumps from a scene selected in the asset scenes tree to its file in the main explorer. The path
 * comes from the tree list's selected node, the category tab is fixed to the External filter, and
 * SwithTab receives no list item.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class XRefBrowseInPmExplorer : BrowseInPmExplorerFromAsset
    {
        /// <summary>
        /// Taken from assetList.ScenesListView on the first UpdateState that finds the command
        /// visible, and kept afterwards. Execute relies on UpdateState having set it.
        /// </summary>
        private MaxTreeListView _treeList;

        #region constructor

        public XRefBrowseInPmExplorer(Plugin plugin, ListView listView) : base(plugin, listView)
        {
        }

        #endregion

        #region public methods

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
                return;
            ShellListView shellList = MainForm.ExplorerFilesList;
            if (shellList == null)
                return;

            string itemPath = _treeList.SelectedNode.File.ResolvedFile;
            if (!SwithTab(MainForm, null, itemPath, shellList))
                return;
            if (shellList.CurrentFolder != null && shellList.Items.Count > 0 && itemPath != null)
            {
                ListViewItem I = shellList.FindItemWithText(AssetPath.GetFileName(itemPath), false, 0, false);
                if (I == null)
                    return;
                I.EnsureVisible();
                I.Selected = true;
            }

            ListView.EndUpdate();
        }

        public override void UpdateState()
        {
            // Shown only when the main form's plugin is the project manager.
            Visible = MainForm != null && Product.IsProjectManager(MainForm.Plugin);
            if (!Visible)
                return;
            _treeList = _treeList ?? assetList.ScenesListView;

            Caption = "在PM资源管理器中浏览";
            // Requires a selected scene with a non-empty resolved path that is not Unsaved; this
            // check does not test whether the file exists.
            Enabled = _treeList.SelectedNode != null &&
                      !string.IsNullOrEmpty(_treeList.SelectedNode.File.ResolvedFile) &&
                      _treeList.SelectedNode.File.FileStatus != Status.Unsaved;
        }

        #endregion

        /// <summary>
        /// Ignores item and returns the position of External in the FilterType order, so this
        /// command always opens that category tab.
        /// </summary>
        protected override int GetCategoryTabIndex(ListViewItem item)
        {
            var list = Enum.GetValues(typeof(FilterType)).Cast<FilterType>().ToList();
            return list.IndexOf(FilterType.External);
        }
    }
}
