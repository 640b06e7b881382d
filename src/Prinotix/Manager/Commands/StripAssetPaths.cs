using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Strip all the file paths and use the just the filenames in the assets.
    /// </summary>
    internal class StripAssetPaths : AssetListItemCommand
    {
        /// <summary>
        /// The command only acts on listed assets that still carry a directory, so a second run
        /// after stripping leaves it disabled.
        /// </summary>
        public StripAssetPaths(Plugin plugin, ListViewBase listView) : base(plugin, listView) { }

        /// <summary>
        /// Do Strip the path. This turns all the asset filenames to filenames without the path.
        /// IE: "H:\Project\Abc.jpg" to "Abc.jpg"
        /// </summary>
        public override void Execute()
        {
            // Just to update if we can or not.
            this.UpdateState(false);
            // Not Enabled, no need to continue.
            if (!this.Enabled)
            {
                return;
            }

            // Stripping drops the directory for every allowed asset at once, so the user confirms
            // before anything changes.
            var confirmChoice =
                MessageBox.Show(this.ListView, Resources.AssetCommands_StripPathsQuestion,
                    Resources.AssetCommands_StripAssetPathsCaption, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);
            if (confirmChoice == DialogResult.No)
            {
                return;
            }

            // The list is read once here so the confirmation and the strip work on the same set of
            // items.
            var sh = this.assetList;
            var items = this.GetAllowedItems();

            // Show the wait/spin curser.
            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();

            // Strip the file paths of the allowed items.
            bool hasChanges = this.StripPaths(items);
            // The filter runs even when nothing changed, since the strip may still have touched
            // how items display.
            sh.FilterItems();

            // now only refresh if we have done something.
            if (hasChanges == true)
            {
                // The asset utility is only refreshed when at least one link really changed, which
                // spares a full rescan on a no-op.
                if (this.MainForm is MainFormBase mainForm)
                {
                    mainForm.AssetUtility?.Refresh(true, Prinotix.MaxBindings.NotificationCode.ContainerFileNameChanged);
                }
            }

            // Show back the normal curser.
            Cursor.Current = Cursors.Default;
            Cursor.Show();
        }

        /// <summary>
        /// Use the selected asset item list to set the full path.
        /// </summary>
        /// <param name="items">Selected items from the assetList to Strip</param>
        /// <returns>If paths were changed, true, if not false.</returns>
        private bool StripPaths(List<AssetListItem> items)
        {
            // If an item has changed, return true so the asset list updates.
            bool updateUtility = false;

            this.assetList.SuspendDrawing();
            this.assetList.BeginUpdateRefresh();

            // Store Asset Paths
            if (this.MainForm is MainFormBase mainForm)
            {
                // The current paths are stored before the loop rewrites them.
                this.UpdatePaths(ref items, AtsOpsCommands.StripPaths, string.Empty);
            }

            var multipleAssets = items.Count > 1;
            // Quiet mode is turned on for the loop and the previous state is kept so it can be put
            // back afterwards rather than forced off.
            bool quite = MaxScript.SetQuietMode(true);

            foreach (var item in items)
            {
                // For example "H:\Project\Abc.jpg" becomes "Abc.jpg"; a name with no directory
                // stays the same.
                var fileName = AssetPath.GetFileName(item.AssetFile.AssetFileName);

                if (item.AssetFile.SetAssetFileName(fileName, multipleAssets, false, SetPath.NoFlag))
                {
                    updateUtility = true;
                }
            }

            // Drawing resumes before the map reload so the list shows the stripped names.
            assetList.ResumeDrawing();
            this.assetList.EndUpdateRefresh(true);

            MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.UpdateMaps);
            MaxScript.SetQuietMode(quite);

            return updateUtility;
        }

        /// <summary>
        /// Check whether this command is enable or not.
        /// </summary>
        /// <param name="fastLook">Checks whether the settings have changed</param>
        public override void UpdateState(bool fastLook = false)
        {
            if (this.ListView == null)
            {
                this.Enabled = false;
                return;
            }

            // Enabled only while some selected item still has a non-blank path.
            this.Enabled = this.GetAllowedItems().Count > 0;
        }

        /// <summary>
        /// Get the allowed item we can work with.
        /// </summary>
        /// <returns></returns>
        protected override List<AssetListItem> GetAllowedItems()
        {
            var items = base.GetAllowedItems();

            // Only items that still have a path can be stripped.
            items.RemoveAll(item => string.IsNullOrWhiteSpace(item.AssetFile.AssetFilePath));

            return items;
        }
    }
}
