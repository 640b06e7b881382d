/*
 * Serves as a menu entry whose Execute does nothing, so only its state matters. It is hidden when
 * there is no tree view or the tree view shows Materials. Otherwise it is enabled when at least
 * one selected item is a .max file.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using System.Linq;

namespace Prinotix.Manager.Commands
{
    class MergeMenuItem : ShellListItemCommand
    {
        public MergeMenuItem(Plugin plugin, ShellListView listView) : base(plugin, listView)
        {
        }

        public override void Execute()
        {
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                this.Enabled = false;
                return;
            }

            this.Visible = ListView.TreeView != null && ListView.TreeView.Type != AssetCategory.Materials;

            if (!this.Visible)
            {
                this.Enabled = false;
                return;
            }

            this.Enabled = ListView.SelectedShellItems.Any(itm => itm.Name.EndsIgnoreCase(".max"));
        }
    }
}
