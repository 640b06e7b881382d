/*
 * Decides whether a thumbnail menu entry is enabled; Execute does nothing itself. In the Materials
 * category any selection enables it unless the focused node is a scene material folder. In other
 * categories at least one selected shell item must pass the Bitmap or Map filter.
 */
using System.Linq;
using System.Windows.Forms;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class ThumbnailMenuItem : ShellListItemCommand
    {
        #region [Public Method]
        public ThumbnailMenuItem(Plugin plugin, ShellListView listView)
            : base(plugin, listView)
        {
        }

        public override void Execute()
        {
        }

        public override void UpdateState(bool fastLook = false)
        {
            bool enableMaterials = ListView.TreeView != null &&
                ListView.TreeView.Type == Prinotix.Configuration.AssetCategory.Materials &&
                ListView.SelectedIndices.Count > 0 && !(GetFocusedNode() is SceneMaterialFolder);

            // One match is enough, e.g. a single bitmap among several selected models enables the
            // entry.
            bool enableOthers = ListView.TreeView != null &&
                ListView.TreeView.Type != Prinotix.Configuration.AssetCategory.Materials &&
                ListView.SelectedShellItems.Count(itm => (ItemsFilter.FilterItem(Prinotix.Configuration.AssetCategory.Bitmap, itm) || ItemsFilter.FilterItem(Prinotix.Configuration.AssetCategory.Map, itm))) > 0;

            Enabled = enableMaterials || enableOthers;
        }
        #endregion
    }
}
