using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Remove links of selected items from the 3dsmax scene
    /// </summary>
    internal class RemoveLinksFromScene : AssetListItemCommand
    {

        /// <summary>
        /// This removes the selected links inside the 3ds Max scene through MaxScript rather than
        /// by rewriting each asset.
        /// </summary>
        public RemoveLinksFromScene(Plugin plugin, ListViewBase listView) : base(plugin, listView)
        {
            Caption = Localization.Properties.Resources.AssetCommands_RemoveLinkFromScene;
        }

        public override void Execute()
        {
            // Just to update if we can or not.
            this.UpdateState(false);
            // Not Enabled, no need to continue...
            if (!this.Enabled)
            {
                return;
            }

            var c = Resources.AssetCommands_RemoveLinkFromSceneQuestion;
            // OK and Cancel are offered with a warning icon; only Cancel aborts.
            var choice = MessageBox.Show(this.ListView, c, this.Caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (choice == DialogResult.Cancel)
            {
                return;
            }

            // The list is read after confirmation, so the removal uses the selection as it stands
            // after the prompt.
            var items = this.GetAllowedItems();

            var assetFile = items.Select(item => item.AssetFile.AssetFileName);

            // Remove the links of the selected files from the scene.
            MaxScript.OnMaxScriptCommand(this.assetList, MaxScriptCommands.RemoveFile, assetFile.ToArray());
        }


        public override void UpdateState(bool fastLook = false)
        {
            this.Enabled = this.IsEnable() && this.GetAllowedItems().Count > 0;
        }

        /// <summary>
        /// Contains to 3DMAX allowed files only.
        /// </summary>
        protected override List<AssetListItem> GetAllowedItems()
        {
            var items = base.GetAllowedItems();
            items.RemoveAll(item => item.AssetFile.Parent.SceneType != Prinotix.Manager.Assets.SceneType.Root);

            return items;
        }
    }
}
