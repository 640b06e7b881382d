using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.IO;
using Prinotix.Forms.Extensions;
using Prinotix.MaxOps;
using Prinotix.MaxBindings;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;


namespace Prinotix.Manager.Commands
{
    class SetAssetPath : AssetListItemCommand
    {
        public SetAssetPath( Product.Plugin plugin, ListViewBase listView ) : base( plugin, listView )
        {
            Name = CommandNames.SET_ASSET_LINK;
            ShortcutKeys = Keys.F4;
        }

        public override void Execute()
        {
            UpdateState( false );
            if ( !Enabled )
            {
                return;
            }

            List<AssetListItem> items = GetAllowedItems();

            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();

            assetList.SuspendDrawing();
            assetList.BeginUpdateRefresh();

            // Item texts are kept so the same items can be selected again after the list is
            // rebuilt.
            List<string> lastFiles = items.Select( itm => itm.Text ).ToList();

            bool done;
            if ( items.Count == 1 )
            {
                done = SetSingleItemPath( items[0] );
            }
            else
            {
                done = SetMultiplyItemsPath( items );
            }

            // Refreshes only when a path actually changed.
            if ( done && MainForm is MainFormBase form )
            {
                form?.AssetUtility?.Refresh( true, NotificationCode.AssetsUpdated );
            }

            assetList.ResumeDrawing( true );
            assetList.EndUpdateRefresh( true );

            if ( done )
            {
                assetList.FilterItems();
                // Selection is restored only for multiple items; the last one found is scrolled
                // into view.
                if ( lastFiles.Count > 1 )
                {
                    ListViewItem lastItem = null;
                    foreach ( string file in lastFiles )
                    {
                        lastItem = assetList.FindItemWithText( file );
                        if ( lastItem != null )
                        {
                            lastItem.Selected = true;
                        }
                    }

                    lastItem?.EnsureVisible();
                }
                assetList.Select();
            }

            Cursor.Current = Cursors.Default;
            Cursor.Show();
        }

        public override void UpdateState( bool fastLook = false )
        {
            UpdateParentShortcut();
            Enabled = IsEnable() && GetAllowedItems().Count > 0;
        }

        private bool SetSingleItemPath( AssetListItem item )
        {
            if ( item == null || item.AssetFile == null || !item.AssetFile.CanRelink )
            {
                return false;
            }

            AssetFileBase file = item.AssetFile;
            string assetStatus = file.FileStatus.ToString();
            // Offering a rename of the file on disk only makes sense when the file can be both
            // relinked and copied.
            bool connectToShell = file.CanRelink && file.CanCopy;

            RenameAssetFileForm form = new RenameAssetFileForm( file.AssetFileName, file.ResolvedFile, assetStatus, connectToShell );
            if ( form.ShowDialog( ListView.FindForm() ) == DialogResult.Cancel )
            {
                return false;
            }

            string fileName = form.FilePath;
            // With a shell rename the file moves as well; otherwise only the link changes.
            SetPath setPath = form.AllowShellRename ? SetPath.All : SetPath.External;

            return item.AssetFile.SetAssetFileName( fileName, false, true, setPath );
        }

        private bool SetMultiplyItemsPath( List<AssetListItem> items )
        {
            // The disk option is offered if at least one item could be moved on disk.
            bool connectToShell = items.Any( item => item.AssetFile != null && item.AssetFile.CanRelink && item.AssetFile.CanCopy );

            List<string> paths = new List<string>();
            // Shares are refreshed before mapping, so local and share forms of each path reflect
            // the current state.
            Shares.Update();

            foreach ( AssetListItem assetListItem in items )
            {
                // Failed files and folders already listed are skipped, so each folder appears
                // once.
                if ( assetListItem.AssetFile.FileStatus == Assets.Status.Error || paths.Contains( assetListItem.AssetFile.ResolvedPath ) )
                {
                    continue;
                }

                paths.Add( assetListItem.AssetFile.ResolvedPath );

                string other;
                // Each folder is also offered in its other form, local path to share or share to
                // local path, when that form differs.
                if ( Shares.IsLocalPath( assetListItem.AssetFile.ResolvedPath ) )
                {
                    other = Shares.Instance.PathToShare( assetListItem.AssetFile.ResolvedPath );
                }
                else
                {
                    other = Shares.Instance.ShareToPath( assetListItem.AssetFile.ResolvedPath );
                }

                if ( other != assetListItem.AssetFile.ResolvedPath )
                {
                    paths.Add( other );
                }
            }

            string initialDir = MaxScript.OnMaxScriptCommand( ListView, MaxScriptCommands.GetAtsFilesDir ) as string;
            SetAssetsPathForm form = new SetAssetsPathForm( initialDir, paths, connectToShell );
            if ( form.ShowDialog( ListView.FindForm() ) == DialogResult.Cancel )
            {
                return false;
            }

            string folder = form.FilePath;
            SetPath setPath = form.AllowShellRename ? SetPath.Free : SetPath.External;

            bool IsTruePath = true;
            // A link-only change first goes through the scene update, and the paths are then set
            // without the true-path flag.
            if ( setPath == SetPath.External )
            {
                if ( MainForm is MainFormBase )
                {
                    UpdatePaths( ref items, AtsOpsCommands.UpdatePaths, folder );
                }

                IsTruePath = false;
            }

            bool cancelled = false;
            bool changed = false;
            // Script output is written only when more than one item is renamed.
            bool writeScript = items.Count > 1;

            bool quietMode = MaxScript.SetQuietMode( true );

            try
            {
                foreach ( AssetListItem assetListItem in items )
                {
                    string file = AssetPath.Combine( folder, AssetPath.GetFileName( assetListItem.AssetFile.AssetFileName ) );
                    if ( assetListItem.AssetFile.SetAssetFileName( file, ref cancelled, writeScript, IsTruePath, setPath ) )
                    {
                        changed = true;
                    }

                    // A cancel stops the loop but still reports any changes made before it.
                    if ( cancelled )
                    {
                        return changed;
                    }
                }

                return changed;
            }
            finally
            {
                // These run even on an early return, so the scene is always put back into its
                // previous quiet mode.
                MaxScript.OnMaxScriptCommand( ListView, MaxScriptCommands.EnableHSDSPaths );
                MaxScript.SetQuietMode( quietMode );
            }
        }
    }
}
