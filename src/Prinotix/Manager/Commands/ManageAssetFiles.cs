/*
 * List-view command that opens the external asset manager's dialog for the textures, materials or
 * models category. One ExternalAssetManager is created per command over the list view. Its
 * UpdateSetting event re-runs UpdateState, so Enabled follows AllowManageFiles. For materials,
 * Execute first asks MaxScript which maps each listed material uses and stores them on the items
 * before the dialog opens; the main form is disabled around the dialog call.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Assets.Tracking;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
    internal class ManageAssetFiles : ShellListItemCommand
    {
        private readonly ExternalAssetManager externalAssetManager;

        public ManageAssetFiles(Product.Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
            Name = CommandNames.Manage_Asset_Files;
            Enabled = false;
            Visible = false;
            externalAssetManager = new ExternalAssetManager(ListView);
            // Re-evaluating on each UpdateSetting keeps Enabled in step with AllowManageFiles
            // between menu refreshes.
            externalAssetManager.UpdateSetting += ExternalAssetManager_UpdateSetting;
        }

        public override void Execute()
        {
            // State is recomputed here, so a stale Enabled from an earlier menu update cannot let
            // the command run.
            UpdateState();

            if (!Enabled)
            {
                return;
            }

            if (MainForm == null || ListView == null || ListView.IsDisposed || ListView.TreeView == null)
            {
                return;
            }

            if (ListView.TreeView.Type == Prinotix.Configuration.AssetCategory.Materials)
            {
                var folder = ListView.CurrentNode;
                if (folder == null)
                {
                    return;
                }

                var materialItems = ListView.GetAllItems(false).Cast<ListViewItem>().ToList();
                var usedMaps = MaxScript.OnGetMaterialsUsedMaps(folder, materialItems);

                // Nothing is shown when MaxScript returns no maps or the folder's tree is gone or
                // disposed.
                if (usedMaps.Length == 0 || folder.TreeView == null || folder.TreeView.IsDisposed)
                {
                    return;
                }

                // usedMaps is read by the same index as materialItems, so entry x holds the maps
                // for item x; with 3 listed materials, entries 0 to 2 are read.
                for (int x = 0; x < materialItems.Count; x++)
                {
                    AssetItem[] value = usedMaps[x];
                    ((MaterialListItem)materialItems[x]).DependentFiles.SetUsedMaps(value);
                }
            }

            // The main form is disabled before DisplayDialog and re-enabled after it.
            MainForm.Enabled = false;
            MainForm.InvokeIfNeeded(() =>
            {
                externalAssetManager.DisplayDialog();
            });
            MainForm.Enabled = true;
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                Enabled = false;
                return;
            }

            // Only the three asset categories make the command visible; when it is not visible it
            // is also disabled.
            Visible = ListView.TreeView != null && (ListView.TreeView.Type == Prinotix.Configuration.AssetCategory.Textures || ListView.TreeView.Type == Prinotix.Configuration.AssetCategory.Materials
                || ListView.TreeView.Type == Prinotix.Configuration.AssetCategory.Models);

            if (!Visible)
            {
                Enabled = false;
                return;
            }

            Enabled = externalAssetManager.AllowManageFiles;
        }

        private void ExternalAssetManager_UpdateSetting(object sender, EventArgs e)
        {
            UpdateState();
        }
    }
}
