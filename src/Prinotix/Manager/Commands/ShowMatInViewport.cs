/*
 * Sends the animation handles of the selected material items to MaxScript so they are shown in the
 * viewport. It is visible for lists whose current node sits under a SceneMaterialFolder. It is
 * enabled only when IsEnable holds, the current node is itself a SceneMaterialFolder, and at least
 * one selected item is a MaterialListItem.
 */
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using System.Linq;

namespace Prinotix.Manager.Commands
{
    internal class ShowMatInViewport : ShellListItemCommand
    {
        public ShowMatInViewport(Product.Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        { }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }
            // Sends the animation handles of the selected materials; only selected items that are
            // MaterialListItem are used.
            var selected = this.ListView.SelectedShellItems.OfType<MaterialListItem>().Select(item => item.MaterialInfo.AnimHandle);
            MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.ShowInViewport, selected.ToArray<long>());
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                Enabled = false;
                return;
            }

            Visible = ListView?.TreeView != null && ListView.TreeView.Type == Prinotix.Configuration.AssetCategory.Materials && ((ListView?.CurrentNode)?.Parent is SceneMaterialFolder);

            if (!Visible)
            {
                Enabled = false;
                return;
            }

            if (IsEnable() && ListView?.CurrentNode is SceneMaterialFolder)
            {
                // A selection of only non-material items leaves the command disabled, even inside
                // a scene folder.
                this.Enabled = this.ListView.SelectedShellItems.Any<ListItemBase>(item => item is MaterialListItem);
                return;
            }
            this.Enabled = false;
        }
    }
}
