using System.Linq;

using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Turn off the visibility in the viewport for the selected assets
    /// </summary>
    internal class DisableMapinViewport : ShowMapInViewport
    {

        /// <summary>
        /// This command inherits the 3ds Max-only filter and enable rule from ShowMapInViewport and
        /// only flips the command to ViewportOff.
        /// </summary>
        public DisableMapinViewport(Plugin plugin, ListViewBase listView) : base(plugin, listView)
        { 
            Name = CommandNames.DisableMapinViewport;
        }

        public override void Execute()
        {
            // Just to update if we can or not.
            this.UpdateState(false);
            // Not Enabled, no need to continue.
            if (!this.Enabled)
            {
                return;
            }
            var items = this.GetAllowedItems();

            var assetFile = items.Select(item => item.AssetFile.AssetFileName);

            // Turn off the viewport map node.
            MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.ViewportOff, assetFile.ToArray());
        }
    }
}
