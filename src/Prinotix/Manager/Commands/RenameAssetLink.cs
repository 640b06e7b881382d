using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;


namespace Prinotix.Manager.Commands
{
    class RenameAssetLink : AssetListItemCommand
    {
        public RenameAssetLink( Product.Plugin plugin, ListViewBase listView ) : base( plugin, listView )
        {
            Name = CommandNames.RENAME_ASSET_LINK;
            ShortcutKeys = Keys.F2;
        }

        public override void Execute( ListViewBase listView )
        {
            if ( listView == null )
            {
                return;
            }

            using ( TreeCommandTargetState.Scope( TreeCommandTarget.ForControl( listView ) ) )
            {
                Execute();
            }
        }

        public override void Execute()
        {
            UpdateState( false );
            if ( !Enabled )
            {
                return;
            }

            // Execute mass renamer on 2 or more items
            if ( Name == CommandNames.RENAME_ASSET_LINK && ListView.SelectedIndices.Count > 1 && MainForm is MainFormBase )
            {
                AbstractCommand command = CommandManager.GetCommand( PluginContext.Plugin, CommandNames.MASS_RENAME_OF_ASSET_PATHS );
                if ( command != null )
                {
                    using ( TreeCommandTargetState.Scope( TreeCommandTarget.ForControl( ListView ) ) )
                    {
                        command.Execute();
                    }

                    return;
                }
            }

            AssetListItem focusedItem = (AssetListItem)ListView.GetSelectedItem();
            ListView.SelectedIndices.Clear();
            if ( focusedItem != null )
            {
                // External marks a link-only rename for the label edit that follows.
                focusedItem.Tag = SetPath.External;
                focusedItem.Selected = true;
                ListView.LabelEdit = true;
                focusedItem.BeginEdit();
            }
        }

        public override void UpdateState( bool fastLook = false )
        {
            ListViewBase listView = ListView;
            if ( listView == null )
            {
                Enabled = false;

                return;
            }

            // A single relinkable selection enables inline rename; with several items, the mass
            // rename command's state decides.
            if ( listView.SelectedIndices.Count != 1 || !IsEnable() )
            {
                if ( listView.SelectedIndices.Count > 1 )
                {
                    AbstractCommand command = CommandManager.GetCommand( PluginContext.Plugin, CommandNames.MASS_RENAME_OF_ASSET_PATHS );
                    if ( command != null )
                    {
                        using ( TreeCommandTargetState.Scope( TreeCommandTarget.ForControl( listView ) ) )
                        {
                            command.UpdateState( fastLook );
                        }
                        Enabled = command.Enabled;

                        return;
                    }
                }
                Enabled = false;

                return;
            }

            System.Windows.Forms.ListViewItem item = listView.GetSelectedItem();
            Enabled = item is AssetListItem assetListItem && assetListItem.AssetFile != null && assetListItem.AssetFile.CanRelink;
        }
    }
}
