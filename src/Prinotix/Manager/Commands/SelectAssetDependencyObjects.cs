using System.Collections.Generic;
using System.Linq;

using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Manager.Localization.Properties;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// This command select the dependent objects of the asse item in 3dsmax scene
    /// </summary>
    internal class SelectAssetDependencyObjects : AssetListItemCommand
    {
        /// <summary>
        /// Dependent objects are selected in the 3ds Max scene, but only for assets whose parent is
        /// a 3ds Max scene.
        /// </summary>
        public SelectAssetDependencyObjects(Plugin plugin, ListViewBase listView) : base(plugin, listView)
        {
            Name = CommandNames.SelectAssetDependencyObjects;
        }

        public override void Execute()
        {
            this.UpdateState(false);
            if (!this.Enabled)
            {
                return;
            }

            // Collect File names, but we only deal with 3dsmax files, ignoring others.
            var items = this.GetAllowedItems();
            var itemPaths = items.Select(itm => itm.AssetFile.AssetFileName).ToArray();
            // The flag is true when any chosen asset has the Missing status, which lets the
            // selection account for missing files.
            MaxScript.OnSelectDependencyObjects(this.ListView, itemPaths, items.Any(item => item.AssetFile.FileStatus == Status.Missing));

        }

        public override void UpdateState(bool fastLook = false)
        {
            // The command stays visible and only becomes disabled when nothing qualifies.
            this.Visible = true;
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
