using System.Collections.Generic;
using System.Windows.Forms;

using Prinotix.Forms.Extensions;
using Prinotix.Forms;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Drawing;
using Prinotix.IO;
using Prinotix.MaxOps;
using Prinotix.Manager.Properties;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Resolve the paths of the selected items. Shortcut to F3
    /// </summary>
    internal class ResolvePaths : AssetListItemCommand
    {
        /// <summary>
        /// The command runs on F3 and only targets items whose status is TemporaryFile.
        /// </summary>
        public ResolvePaths(Plugin plugin, ListViewBase listView) : base(plugin, listView)
        {
            Name = CommandNames.CommandResolvePaths;
            ShortcutKeys = Keys.F3;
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
            // Drawing and refresh are suspended around the whole batch so the list repaints once
            // rather than per item.
            var hasChanges = this.Setpath(items);
            this.assetList.ResumeDrawing();
            this.assetList.EndUpdateRefresh(true);
            this.assetList.FilterItems();

            if (hasChanges)
            {
                if (this.MainForm is MainFormBase mainForm)
                {
                    mainForm.AssetUtility?.Refresh(true, Prinotix.MaxBindings.NotificationCode.ContainerFileNameChanged);
                }

            }

        }

        /// <summary>
        /// Use the selected asset item list to set the full path.
        /// </summary>
        /// <param name="items">Selected assets</param>
        /// <returns>If paths were changed</returns>
        private bool Setpath(List<AssetListItem> items)
        {
            bool updateUtility = false;
            // Store Asset Paths
            if (this.MainForm is MainFormBase formBase)
            {
                // The paths are stored first, with null in place of the empty string that the
                // strip command passes.
                this.UpdatePaths(ref items, AtsOpsCommands.StorePaths, null);
            }

            bool multipleAssets = items.Count > 1;
            bool prevQuietState = MaxScript.SetQuietMode(true);
            foreach (AssetListItem item in items)
            {
                // Each item is pointed at its own ResolvedFile, so several items can resolve to
                // different targets.
                if (item.AssetFile.SetAssetFileName(item.AssetFile.ResolvedFile, multipleAssets, true, SetPath.NoFlag))
                {
                    updateUtility = true;
                }
            }

            // Reload the maps.
            MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.UpdateMaps);
            // The quiet state is restored to what it was before, not simply turned off.
            MaxScript.SetQuietMode(prevQuietState);

            return updateUtility;
        }


        /// <summary>
        /// Check whether this command is enable or not.
        /// </summary>
        /// <param name="fastLook">Checks whether the settings have changed</param>
        public override void UpdateState(bool fastLook = false)
        {
            // The shortcut is refreshed before the visibility test so F3 stays in step with the
            // parent.
            this.UpdateParentShortcut();
            this.Visible = this.assetList != null && this.assetList.Visible;
            if (!this.Visible)
            {
                this.Enabled = false;
                return;
            }

            this.Enabled = this.GetAllowedItems().Count > 0;
        }

        /// <summary>
        /// Get the allowed item we can work with.
        /// </summary>
        protected override List<AssetListItem> GetAllowedItems()
        {
            var items = base.GetAllowedItems();
            // Any item whose status is not TemporaryFile is left out.
            items.RemoveAll(item => item.AssetFile.FileStatus != Status.TemporaryFile);

            return items;
        }
    }
}
