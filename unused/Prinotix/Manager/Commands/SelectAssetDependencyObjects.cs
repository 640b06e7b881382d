/*
 * Asks MaxScript to select the scene objects that depend on the chosen assets, using only assets
 * whose parent scene type is Scenes. It passes the allowed items' file paths and a flag that is
 * true when any of them has Status.Assert.
 */
using System.Linq;
using System.Windows.Forms;
using Prinotix.Manager.Assets;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class SelectAssetDependencyObjects : AssetListItemCommand
    {
        public SelectAssetDependencyObjects(Plugin plugin, ListView listView)
            : base(plugin, listView)
        {
            Name = CommandNames.SelectAssetDependencyObjects;
        }

        public override void Execute()
        {
            // State is evaluated again so a stale menu state cannot run the command with no
            // allowed items.
            UpdateState();
            if (!Enabled) return;

            var selectedAssetItems = GetAllowedItems();
            var paths = selectedAssetItems.Select(item => item.AssetFile.AssetFileName).ToArray();
            MaxScript.OnSelectDependencyObjects(ListView, paths, selectedAssetItems.Any(item => item.AssetFile.FileStatus == Status.Assert));
        }

        public override void UpdateState()
        {
            Visible = true;
            // Always visible, but enabled only when IsEnable holds and at least one selected asset
            // belongs to a scene.
            Enabled = IsEnable() && GetAllowedItems().Count > 0;
        }

        protected override System.Collections.Generic.List<AssetListItem> GetAllowedItems()
        {
            // Items whose parent scene type is not Scenes are removed from the list returned by
            // the base method.
            var selectedAssetItems = base.GetAllowedItems();
            //只有效于场景资源
            selectedAssetItems.RemoveAll(item => item.AssetFile.Parent.SceneType != AssetEnumeration.SceneType.Scenes);
            return selectedAssetItems;
        }
    }
}
