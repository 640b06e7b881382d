using Prinotix.Configuration;
using Prinotix.IO;
using Plugin = Prinotix.Product.Plugin;
using Resources = Prinotix.Manager.Localization.Properties.Resources;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Define gallery menu item command.
    /// </summary>
    class GalleryMenuItem : ShellListItemCommand
    {
        /// <summary>
        /// Initializes a new instance of the GalleryMenuItem class.
        /// </summary>
        /// <param name="plugin">Current plugin.</param>
        /// <param name="listView">List view to which the command target to.</param>
        public GalleryMenuItem(Plugin plugin, ShellControls.ShellListView listView) :
            base(plugin, listView)
        {
        }
        #region / / / / / / / / / / Interface implementations / / / / / / / / /
        /// <summary>
        /// Execution is empty; this entry only hosts a submenu whose state mirrors the AddToGallery
        /// command.
        /// </summary>
        public override void Execute()
        {
        }
        public override void UpdateState(bool fastLook = false)
        {
            if (this.ListView == null)
            {
                this.Enabled = false;
                return;
            }

            // The AddToGallery state is refreshed here so its Visible is current before it is
            // copied; a missing command hides and disables this item.
            var command = CommandManager.GetCommand(this.PluginContext.Plugin, CommandNames.AddToGallery);
            if (command != null)
            {
                command.UpdateState();
            }

            this.Enabled = this.Visible = (command != null && command.Visible);
        }
        #endregion Interface implementations
    }
}
