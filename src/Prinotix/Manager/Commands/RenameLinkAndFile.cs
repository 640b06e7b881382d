using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;


namespace Prinotix.Manager.Commands
{
    class RenameLinkAndFile : AssetListItemCommand
    {
        public RenameLinkAndFile( Product.Plugin plugin, ListViewBase listView ) : base( plugin, listView )
        {
            Name = CommandNames.RENAME_ASSET_LINK_AND_FILE;
            ShortcutKeys = Keys.F2 | Keys.Shift;
        }

        public override void Execute()
        {
            UpdateState( false );
            if ( !Enabled )
            {
                return;
            }

            AssetListItem focusedItem = (AssetListItem)ListView.GetSelectedItem();
            ListView.SelectedIndices.Clear();

            if ( focusedItem != null )
            {
                focusedItem.Selected = true;
                // All marks a rename of both the link and the file on disk for the label edit that
                // follows.
                focusedItem.Tag = SetPath.All;
                ListView.LabelEdit = true;
                focusedItem.BeginEdit();
            }
        }

        public override void UpdateState( bool fastLook = false )
        {
            if ( ListView == null )
            {
                Enabled = false;

                return;
            }

            if ( ListView.SelectedIndices.Count != 1 || !IsEnable() )
            {
                Enabled = false;

                return;
            }

            AssetListItem item = (AssetListItem)ListView.GetSelectedItem();
            // Needs both relinking and copying, since the file itself is renamed as well.
            Enabled = item != null && item.AssetFile != null && item.AssetFile.CanRelink && item.AssetFile.CanCopy;
        }
    }
}
