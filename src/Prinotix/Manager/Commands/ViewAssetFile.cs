/*
 * Opens the one selected asset of a list view in a 3D viewport window. The command enables itself
 * only when exactly one item with Ok status is selected, and its caption depends on whether that
 * item can be imported as a bitmap.
 */
using Prinotix.Forms;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Manager.ShellControls;
using System.Windows.Forms;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
    internal class ViewAssetFile : ListItemCommand
    {
        public ViewAssetFile(Plugin plugin, ListViewBase listView) : base(plugin, listView)
        {
            Caption = "View Image";
        }

        public override void Execute()
        {
            // Recomputes state first, so a stale Enabled flag cannot open a viewport after the
            // selection has changed.
            UpdateState();
            if (!Enabled)
            {
                return;
            }

            (MainForm as Prinotix.Manager.MainForm)?.OpenViewport3DWindow(ListView.GetSelectedItem(0), false);
        }

        public override void UpdateState(bool fastLook = false)
        {
            Enabled = ListView.SelectedIndices.Count == 1;

            if (!Enabled)
            {
                Caption = "View Asset";
                return;
            }

            ListItemBase item = ListView.GetSelectedItem(0);
            if (item == null || item.ItemStatus != Prinotix.Manager.Assets.Status.Ok)
            {
                // The caption keeps whatever value it had before this call.
                Enabled = false;
                return;
            }

            // Items that can be imported as bitmaps are always viewable; other assets are viewable
            // only if they have a thumbnail.
            if (MaxScript.OnCanImportBitmap(item.Name, false))
            {
                Caption = "View Image";
            }
            else
            {
                Caption = "View Asset";
                Enabled = item.Thumbnail != null;
            }
        }
    }
}
