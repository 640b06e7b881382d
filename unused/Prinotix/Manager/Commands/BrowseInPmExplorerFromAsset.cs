/*
 * Variant of the explorer jump for asset lists, where the path comes from the selected
 * AssetListItem's resolved file instead of the item name. It reuses SwithTab and the inherited tab
 * choice, then selects the file by name in the main form's current list.
 */
using System;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class BrowseInPmExplorerFromAsset : BrowseInPmExplorer
    {
        #region constructor

        public BrowseInPmExplorerFromAsset(Plugin plugin, ListView listView) : base(plugin, listView)
        {
        }

        #endregion

        #region public methods

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
                return;

            if (MainForm == null)
                return;

            ShellListView shellList = MainForm.ExplorerFilesList;
            if (shellList == null)
                return;

            var item = ListView.GetSelectedItem(0) as AssetListItem;
            // An asset without a resolved file has no path to browse to, so the command stops.
            if (item == null || item.AssetFile == null || item.AssetFile.ResolvedFile == null)
                return;

            string itemPath = item.AssetFile.ResolvedFile;
            if (!SwithTab(MainForm, item, itemPath, shellList))
                return;

            if (shellList.CurrentFolder != null && shellList.Items.Count > 0)
            {
                if (MainForm.CurrentList == null)
                    throw new NullReferenceException("BrowseInPmExplorerFromAsset");
                // The search runs in MainForm.CurrentList, not in this command's own ListView.
                ListViewItem I = MainForm.CurrentList.FindItemWithText(AssetPath.GetFileName(itemPath), false, 0, false);
                if (I == null)
                    return;
                I.EnsureVisible();
                I.Selected = true;
            }
        }

        public override void UpdateState()
        {
            // Visible is not recomputed here, so it keeps its earlier value. While it is false,
            // Caption and Enabled are left unchanged.
            if (!this.Visible)
                return;
            Caption = "在PM资源管理器中浏览";
            if (ListView.SelectedIndices.Count == 1)
            {
                var item = ListView.GetSelectedItem(0) as AssetListItem;
                // Enabled only for a single selected asset that is not Unsaved and whose resolved
                // file exists.
                if (item != null && item.AssetFile.FileStatus != Status.Unsaved &&
                    FileEx.Exists(item.AssetFile.ResolvedFile))
                {
                    Enabled = true;
                    return;
                }
            }

            Enabled = false;
        }

        #endregion
    }
}
