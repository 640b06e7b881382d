/*
 * Retargets the shared root of several selected asset paths in the current scene. UpdateState
 * enables the command only when at least two relinkable rows share a non-blank common path prefix.
 * Execute then reloads those rows' file names through the ATS channel and runs its root-update
 * operation while drawing is suspended. When something changed, the list is refiltered and the
 * earlier rows are reselected by their text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Prinotix.MaxOps;
using Prinotix.MaxBindings;
using Prinotix.Forms.Extensions;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;


namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Replaces the shared ancestor found in the selected absolute asset paths.
    /// </summary>
    class RetargetCommonRoot : AssetListItemCommand
    {
        public RetargetCommonRoot( Product.Plugin plugin, ListViewBase listView ) : base( plugin, listView )
        {
            Name = CommandNames.SET_COMMON_ROOT;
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

            // Row texts are remembered so the same rows can be found and reselected after
            // FilterItems, with the last one found scrolled into view.
            List<string> lastFiles = items.Select( itm => itm.Text ).ToList();
            bool changed = RetargetRootPath( items );

            assetList.ResumeDrawing( true );
            assetList.EndUpdateRefresh( true );

            if ( changed )
            {
                assetList.FilterItems();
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
            // The common prefix only decides enabling; fewer than two allowed items yields an
            // empty string and so a disabled command.
            Enabled = IsEnable() && !string.IsNullOrWhiteSpace( GetCommonRootPath( GetAllowedItems() ) );
        }

        private static string GetCommonRootPath( List<AssetListItem> items )
        {
            if ( items == null || items.Count < 2 )
            {
                return string.Empty;
            }

            List<string> paths = new List<string>();
            foreach ( AssetListItem item in items )
            {
                // A missing asset file or a blank path contributes an empty string, which shrinks
                // the shared prefix to nothing.
                paths.Add( item.AssetFile == null || string.IsNullOrWhiteSpace( item.AssetFile.AssetFilePath ) ?
                    string.Empty :
                    item.AssetFile.AssetFilePath );
            }

            return GetLongestCommonPrefix( paths );
        }

        /// <summary>
        /// Compares each normalized path against the normalized first one, shrinking max to the
        /// first mismatch, then cuts that many characters from the unnormalized first path. Example
        /// on Windows: C:\Maps\Wood\a.png and c:/maps/Stone/b.png normalize to C:\MAPS\WOOD\A.PNG
        /// and C:\MAPS\STONE\B.PNG, which differ at index 8, so the result is C:\Maps\.
        /// </summary>
        private static string GetLongestCommonPrefix( IList<string> paths )
        {
            if ( paths.Count < 2 )
            {
                return string.Empty;
            }

            int max = paths[0].Length;
            string first = NormalizeDir( paths[0] );
            for ( int index = 1; index < paths.Count; index++ )
            {
                // max is capped by each path's length as well as by mismatches, so it only ever
                // decreases across the loop.
                max = Math.Min( max, paths[index].Length );
                string current = NormalizeDir( paths[index] );
                for ( int charIndex = 0; charIndex < max; charIndex++ )
                {
                    if ( current[charIndex] != first[charIndex] )
                    {
                        max = charIndex;

                        break;
                    }
                }
            }

            return paths[0].Substring( 0, max ).Trim();
        }

        private static string NormalizeDir( string path )
        {
            if ( string.IsNullOrWhiteSpace( path ) )
            {
                return path;
            }

            path = path.Replace( Path.DirectorySeparatorChar.ToString(), Path.DirectorySeparatorChar.ToString() );
            // Alternate separators become the primary one, and the result is trimmed and
            // upper-cased, so separator style and letter case do not break a match.
            path = path.Replace( Path.AltDirectorySeparatorChar.ToString(), Path.DirectorySeparatorChar.ToString() );

            return path.Trim().ToUpperInvariant();
        }

        private bool RetargetRootPath( ICollection<AssetListItem> items )
        {
            if ( items == null || items.Count < 2 )
            {
                return false;
            }

            bool changed = false;
            string[] updatedFileNames = items.Select( item => item.AssetFile.AssetFileName ).ToArray();

            // Only the current scene is handled; for any other scene type nothing is changed and
            // false is returned.
            if ( assetList.CurrentMaxFile.SceneType == SceneType.CurrentScene )
            {
                bool isActive = MaxNotifications.Instance.IsActive;
                MaxNotifications.Instance.Pause();

                MaxScript.OnAtsOpsCommand<bool>( assetList, AtsOpsCommands.LockAtsUI, null );
                bool reloaded = MaxScript.OnAtsOpsCommand<bool>( assetList, AtsOpsCommands.ReloadPaths, updatedFileNames );
                // The root update runs only after a successful reload, and changed is true only
                // when both succeed.
                changed = reloaded && MaxScript.OnAtsOpsCommand<bool>( assetList, AtsOpsCommands.UpdatePathsRoot, null );

                if ( changed && MainForm is MainFormBase form )
                {
                    form?.AssetUtility?.Refresh( true, NotificationCode.AssetsUpdated );
                }

                MaxScript.OnAtsOpsCommand<bool>( assetList, AtsOpsCommands.LockAtsUI, false );

                if ( isActive )
                {
                    MaxNotifications.Instance.Resume();
                }
            }

            return changed;
        }
    }
}
