/*
 * Base for asset-list commands that act on the selected rows. It narrows the selection to
 * relinkable asset items and, for the current scene, pushes path changes through the ATS operation
 * channel. Subclasses call GetAllowedItems first and then UpdatePaths. UpdatePaths pauses scene
 * notifications and locks the ATS UI around the reload-and-apply step, then hands back the rows
 * that match the original file names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinotix.IO;
using Prinotix.MaxOps;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Forms;
using Prinotix.MaxBindings;


namespace Prinotix.Manager.Commands
{
    abstract class AssetListItemCommand : ListItemCommand
    {
        protected AssetListItemCommand( Product.Plugin plugin, ListViewBase listView ) : base( plugin, listView )
        {

        }

        /// <summary>
        /// Keeps only selected rows that are AssetListItem with an asset file reporting CanRelink,
        /// in selection order, and returns an empty list when none qualify.
        /// </summary>
        protected virtual List<AssetListItem> GetAllowedItems()
        {
            List<AssetListItem> items = new List<AssetListItem>( ListView.SelectedIndices.Count );
            foreach ( int index in ListView.SelectedIndices )
            {
                if ( ListView.Items[index] is AssetListItem item && item.AssetFile != null && item.AssetFile.CanRelink )
                {
                    items.Add( item );
                }
            }

            return items;
        }

        protected void UpdatePaths( ref List<AssetListItem> items, AtsOpsCommands atsOpsCommand, string newPath = null )
        {
            if ( items == null || items.Count == 0 )
            {
                return;
            }

            // File names are captured before any change so the affected rows can be found again
            // afterwards.
            string[] updatedFileNames = items.Select( itm => itm.AssetFile.AssetFileName ).ToArray();

            if ( assetList.CurrentMaxFile.SceneType == SceneType.CurrentScene )
            {
                bool isActive = MaxNotifications.Instance.IsActive;
                MaxNotifications.Instance.Pause();

                MaxScript.OnAtsOpsCommand<bool>( assetList, AtsOpsCommands.LockAtsUI, null );
                bool reloaded = MaxScript.OnAtsOpsCommand<bool>( assetList, AtsOpsCommands.ReloadPaths, updatedFileNames );
                // The requested command, with newPath as its argument, runs only after the
                // selected paths were reloaded successfully.
                if ( reloaded )
                {
                    MaxScript.OnAtsOpsCommand<bool>( assetList, atsOpsCommand, newPath );
                }

                if ( reloaded && MainForm is MainFormBase form )
                {
                    form?.AssetUtility?.Refresh( false, NotificationCode.AssetsUpdated );
                }

                // Every row in assetList must be an AssetListItem or Cast throws; items becomes
                // the current rows whose file name matches a captured one under
                // AssetPath.IsPathEquals.
                IEnumerable<AssetListItem> assetItems = assetList.Items.Cast<AssetListItem>();
                items = assetItems
                    .Where( itm => updatedFileNames.Any( file => AssetPath.IsPathEquals( itm.AssetFile.AssetFileName, file ) ) )
                    .ToList();

                MaxScript.OnAtsOpsCommand<bool>( assetList, AtsOpsCommands.LockAtsUI, false );

                // Notifications resume only if they were active on entry, so an earlier pause
                // stays in effect.
                if ( isActive )
                {
                    MaxNotifications.Instance.Resume();
                }
            }
        }
    }
}
