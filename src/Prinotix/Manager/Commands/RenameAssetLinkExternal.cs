using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;


namespace Prinotix.Manager.Commands
{
    class RenameAssetLinkExternal : RenameAssetLink
    {
        private readonly AbstractCommand command;

        public RenameAssetLinkExternal( Product.Plugin plugin, ListViewBase listView ) : base( plugin, listView )
        {
            // Several selected items are handed to this mass rename command instead of the inline
            // editor.
            command = new MassRename( plugin, listView );

            Name = CommandNames.RENAME_ASSET_LINK_EXTERNAL;
        }

        public override void Execute( ListViewBase listView )
        {
            if ( listView == null )
            {
                return;
            }

            // The list view is made the ambient target so the shared target logic resolves to it
            // during the run.
            using ( TreeCommandTargetState.Scope( TreeCommandTarget.ForControl( listView ) ) )
            {
                ExecuteCore();
            }
        }

        private void ExecuteCore()
        {
            UpdateState( false );
            if ( !Enabled )
            {
                return;
            }

            // Execute mass renamer on 2 or more items
            if ( Name == CommandNames.RENAME_ASSET_LINK || Name == CommandNames.RENAME_ASSET_LINK_EXTERNAL )
            {
                if ( ListView.SelectedIndices.Count > 1 && command != null )
                {
                    command.Execute();

                    return;
                }
            }

            AssetListItem focusedItem = (AssetListItem)ListView.GetSelectedItem();
            // The selection is cleared so only the focused item is edited; ClearSelection is used
            // here instead of clearing indices.
            ListView.ClearSelection();
            if ( focusedItem != null )
            {
                // The tag tells the label edit handler to change only the link, not the file on
                // disk.
                focusedItem.Tag = SetPath.External;
                focusedItem.Selected = true;
                ListView.LabelEdit = true;
                focusedItem.BeginEdit();
            }
        }

        public override void Execute()
        {
            ExecuteCore();
        }
    }
}
