/*
 * Turns on viewport map display for the selected assets whose parent is the root scene, sending
 * all their asset file names to 3ds Max as one ViewportOn command. UpdateState enables the command
 * only when the base check passes and at least one item survives the filter, and Execute reruns
 * that check before sending. DisableMapinViewport derives from this class and reuses the same
 * filter to send ViewportOff.
 */
using System.Collections.Generic;
using System.Linq;

using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Show the assets in the viewport as a map.
    /// </summary>
    internal class ShowMapInViewport : AssetListItemCommand
    {
        public ShowMapInViewport(Plugin plugin, ListViewBase listView) : base(plugin, listView)
        {
            Name = CommandNames.ShowMapInViewport;
        }

        public override void Execute()
        {
            this.UpdateState(false);
            if (!this.Enabled)
            {
                return;
            }
            var items = this.GetAllowedItems();

            var assetFile = items.Select(item => item.AssetFile.AssetFileName);

            // Turn on the viewport map node.
            MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.ViewportOn, assetFile.ToArray());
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
            // An item is dropped when its parent scene type is anything other than Root.
            items.RemoveAll(item => item.AssetFile.Parent.SceneType != Prinotix.Manager.Assets.SceneType.Root);

            return items;
        }
    }
}
