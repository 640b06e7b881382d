using System.Windows.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Remove links without reload scene
    /// </summary>
    internal class RemoveLinksFromFile : AssetListItemCommand
    {
        /// <summary>
        /// This clears each link by setting its file name to an empty string, without reloading the
        /// scene.
        /// </summary>
        public RemoveLinksFromFile(Plugin plugin, ListViewBase listView) : base(plugin, listView)
        {
            Caption = Localization.Properties.Resources.AssetCommands_RemoveLinks;
        }


        public override void Execute()
        {
            // The link is cleared on every item from base.GetAllowedItems, with no extra filter.
            UpdateState(false);
            // Not Enabled, no need to continue...
            if (!this.Enabled)
            {
                return;
            }

            if (MessageBox.Show(this.ListView, Resources.AssetCommands_RemoveLinksQuestion, this.Caption,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
            {
                return;
            }

            var items = this.GetAllowedItems();

            var invalidName = false;
            var multipleAssets = items.Count > 1;
            bool prevQuiteState = MaxScript.SetQuietMode(true);
            var assetList = this.ListView;

            assetList.BeginUpdateRefresh();
            foreach (AssetListItem item in items)
            {
               // The result and invalidName are not checked, so every item is tried.
               item.AssetFile.SetAssetFileName(string.Empty, ref invalidName, multipleAssets, true, SetPath.NoFlag);
            }
            // Passing false to EndUpdateRefresh here differs from the other commands, which pass
            // true.
            assetList.EndUpdateRefresh(false);

            // Reload the maps.
            MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.UpdateMaps);
            // The quiet mode is put back only after the map reload, so the reload also runs
            // quietly.
            MaxScript.SetQuietMode(prevQuiteState);

        }

        public override void UpdateState(bool fastLook = false)
        {
            this.Enabled = this.IsEnable() && this.GetAllowedItems().Count > 0;
        }

    }
}
