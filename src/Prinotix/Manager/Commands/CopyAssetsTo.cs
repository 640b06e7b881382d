using System.Collections.Generic;

using Prinotix.Forms.Extensions;
using Prinotix.Forms;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.IO;
using Prinotix.MaxOps;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Copy selected assets to a new location and asset will link to the new path
    /// </summary>
    internal class CopyAssetsTo : AssetListItemCommand
    {
        /// <summary>
        /// F5 opens a folder picker and relinks each copyable asset to the same file name inside
        /// the chosen folder.
        /// </summary>
        public CopyAssetsTo(Plugin plugin, ListViewBase listView) : base(plugin, listView)
        {
            Name = CommandNames.CopyAssetsTo;
            ShortcutKeys = Keys.F5;
        }

        public override void Execute()
        {
            // Just to update if we can or not.
            this.UpdateState(false);
            // Not Enabled, no need to continue.
            if (!this.Enabled)
            {
                return;
            }

            var items = this.GetAllowedItems();

            this.assetList.SuspendDrawing();
            this.assetList.BeginUpdateRefresh();


            // Show the wait/spin curser.
            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();

            // A copy that changes nothing skips the asset utility refresh but still resumes
            // drawing below.
            if (this.ProcessItems(items))
            {
                if (this.MainForm is MainFormBase mainForm)
                {
                    // Drawing is resumed here before the refresh so it sees the new links; the
                    // same calls run again after the if block.
                    assetList.ResumeDrawing();
                    this.assetList.EndUpdateRefresh(true);
                    mainForm.AssetUtility?.Refresh(true, Prinotix.MaxBindings.NotificationCode.ContainerFileNameChanged);
                }

            }

            assetList.ResumeDrawing();
            this.assetList.EndUpdateRefresh(true);

            // Show back the normal curser.
            Cursor.Current = Cursors.Default;
            Cursor.Show();
        }

        public override void UpdateState(bool fastLook = false)
        {
            // Update the parent if the short cut keys are different.
            this.UpdateParentShortcut();

            this.Enabled = this.IsEnable() && this.GetAllowedItems().Count > 0;
        }

        /// <summary>
        /// Get the allowed item we can work with.
        /// </summary>
        protected override List<AssetListItem> GetAllowedItems()
        {
            var items = base.GetAllowedItems();
            items.RemoveAll(item => !item.AssetFile.CanCopy);

            return items;
        }

        /// <summary>
        /// Use for move and copy assets to a new location and sets the new asset item name to the new link
        /// </summary>
        /// <param name="items">Selected asset items</param>
        /// <param name="flag">Flag for move or copy use 1 for copy and 2 for move</param>
        protected bool ProcessItems(List<AssetListItem> items, SetPath flag = SetPath.Copy)
        {
            // See if any changes were made.
            bool hasChanges = false;
            // The folder picker starts at whatever folder the MaxScript query returns; a
            // non-string result passes null.
            object maxExpression = MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.GetSelectedAssetFolder);
            FolderBrowser folder = new FolderBrowser(maxExpression as string, false);
            switch (flag)
            {
                case SetPath.Copy:
                    folder.Title = "Select path to Copy Asset files";
                    break;
                case SetPath.Move:
                    folder.Title = "Select path to Move Asset files";
                    break;
            }

            // Only Cancel aborts; the dialog is disposed on both paths.
            if (folder.ShowDialog(this.ListView) == DialogResult.Cancel)
            {
                folder.Dispose();
                return false;
            }

            string path = folder.SelectedPath;
            folder.Dispose();

            bool invalidName = false;
            bool multipleAssets = items.Count > 1;
            var prevQuiteState = MaxScript.SetQuietMode(true);

            try
            {
                foreach (AssetListItem item in items)
                {
                    // Only the file name is kept, so two items with the same name in different
                    // folders map to the same target.
                    string newpath = AssetPath.Combine(path, AssetPath.GetFileName(item.AssetFile.AssetFileName));
                    if (item.AssetFile.SetAssetFileName(newpath, ref invalidName, multipleAssets, 
                            true, flag))
                    {
                        hasChanges = true;
                    }
                    // An invalid name reported by any item stops the rest of the batch, and items
                    // already done stay changed.
                    if (invalidName)
                    {
                        break;
                    }
                }
                return hasChanges;
            }
            finally
            {
                // The finally block makes sure the maps reload and the quiet mode is restored even
                // if an item throws.
                MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.UpdateMaps);
                MaxScript.SetQuietMode(prevQuiteState);
            }

        }
    }
}
