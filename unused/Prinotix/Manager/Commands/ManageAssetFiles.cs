/*
 * Opens the external asset manager dialog for material and material-library views. For the
 * Material tree, it first asks MaxScript for the maps each listed material uses and stores them on
 * each MaterialListItem. It then shows the dialog while the main form is disabled. The manager's
 * UpdateSetting event reruns UpdateState, so Enabled follows AllowManageFiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Assets.Tracking;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using ControlExtensions = Prinotix.Forms.Extensions.ControlExtensions;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class ManageAssetFiles : ShellListItemCommand
    {
        #region fields

        /// <summary>
        /// Created once per command on the same ListView and kept for the command's lifetime.
        /// </summary>
        private readonly ExternalAssetManager externalAssetManager;

        #endregion

        #region constructor

        public ManageAssetFiles(Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
            Name = CommandNames.ManageAssetFiles;
            // Starts hidden and disabled until UpdateState runs.
            Enabled = false;
            Visible = false;
            externalAssetManager = new ExternalAssetManager(ListView);
            externalAssetManager.UpdateSetting += ExternalAssetManager_UpdateSetting;
        }

        #endregion

        #region public methods

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
                return;

            if (
                MainForm == null ||
                ListView == null ||
                ListView.IsDisposed ||
                ListView.TreeView == null)
                return;

            if (ListView.TreeView.Type == TreeViewType.Material)
            {
                var node = ListView.CurrentNode;

                if (node == null)
                    return;

                List<ListViewItem>
                    list =
                        ListView.GetAllItems().Cast<ListViewItem>().ToList();

                // The result runs in step with list, one AssetItem array per item. The loop needs
                // at least list.Count entries, and every item must be a MaterialListItem.
                AssetItem[][] result = MaxScript.OnGetMaterialsUsedMaps(node, list);
                // An empty result, or a tree disposed during the script call, ends the command
                // without showing the dialog.
                if (result.Length == 0 ||
                    node.TreeView == null ||
                    node.TreeView.IsDisposed)
                    return;
                for (int i = 0; i < list.Count; i++)
                {
                    AssetItem[] assets = result[i];
                    ((MaterialListItem) list[i]).DependentFiles.SetUsedMaps(assets);
                }
            }

            MainForm.Enabled = false;
            ControlExtensions.InvokeIfNeeded(MainForm, () =>
            {
                externalAssetManager.DispalyDialog(false);
            });
            MainForm.Enabled = true;
        }

        public override void UpdateState()
        {
            // Visible only for the MaterialLibrary and Material tree types.
            Visible = ListView.TreeView != null && (ListView.TreeView.Type == TreeViewType.MaterialLibrary || ListView.TreeView.Type == TreeViewType.Material);
            if (!Visible)
                return;
            Enabled = this.externalAssetManager.AllowManageFiles;
        }

        void ExternalAssetManager_UpdateSetting(object sender, EventArgs e)
        {
            UpdateState();
        }

        #endregion
    }
}
