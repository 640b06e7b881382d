using Prinotix.MaxBindings;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    /// <summary>
    /// Define rebuild thumbnail command.
    /// </summary>
    internal class RebuildThumbnail : ShellListItemCommand
    {
        /// <summary>
        /// Initializes a new instance of the RebuildThumbnail class.
        /// </summary>
        /// <param name="plugin">Current plugin.</param>
        /// <param name="listView">List view to which the command target to.</param>
        public RebuildThumbnail(Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
            this.Name = CommandNames.RebuildThumbnail;
            this.Caption = Resources.Commands_RebuildThumbnails;
        }

        #region / / / / / / / / / / Executions / / / / / / / / /

        /// <summary>
        /// Uses the base state check, which needs a list and a non-empty selection.
        /// </summary>
        public override void Execute()
        {
            this.UpdateState(false);
            if (this.Enabled == false ||
                this.MainForm == null ||
                this.MainForm.IsDisposed ||
                this.ListView?.TreeView == null)
            {
                return;
            }
            
            // Thumbnails are rebuilt through the main form's image cache, so the main form must be
            // a MainForm.
            var selectedItems = this.ListView.SelectedShellItems;
            ((MainForm)this.MainForm).UpdateImageCache(selectedItems);
        }
        #endregion Executions
    }
}
