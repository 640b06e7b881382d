using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.IO;
using Prinotix.Manager.Localization.Properties;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Browse where an asset link is pointing to with a file explorer UI so the link can be changed to another file.
    /// </summary>
    internal class BrowseSetPath : AssetListItemCommand
    {
        /// <summary>
        /// One chosen file is applied to every allowed item, so a multi-selection ends up sharing a
        /// single link.
        /// </summary>
        public BrowseSetPath(Plugin plugin, ListViewBase listView) : base(plugin, listView) { }

        public override void Execute()
        {
            this.UpdateState(false);
            if (!this.Enabled)
            {
                return;
            }

            List<AssetListItem> items = this.GetAllowedItems();

            // With more than one item the user must confirm that different files will share one
            // link; a single item skips this prompt.
            if (items.Count != 1 &&
                MessageBox.Show(this.ListView, Resources.AssetCommands_OneLinkDifferentFilesQuestion,
                        Resources.AssetCommands_BrowseCaption, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }

            // Get Resulting file
            object maxExpression = MaxScript.OnExecuteMaxScript<object>(GetScriptQuery(items));
            // The link only changes when the dialog returns a string naming a file that exists; a
            // cancel or any non-string result does nothing.
            if (maxExpression is string fileName && FileEx.Exists(fileName)
                && this.Setpath(items, fileName))
            {
                if (this.MainForm is MainFormBase formBase)
                {
                    formBase.AssetUtility?.Refresh(true, Prinotix.MaxBindings.NotificationCode.ContainerFileNameChanged);
                }
            }

        }

        private static string GetScriptQuery(List<AssetListItem> items)
        {
            // Use a maxscript file dialog and get the result back from the dialog box.
            // The bitmap dialog is used when all the files are bitmaps 3dsmax can import.
            var maxScriptNative = true;
            foreach (AssetListItem item in items)
            {
                // A single file that 3ds Max cannot import as a bitmap sends the whole batch to
                // the generic file dialog.
                if (!MaxScript.OnCanImportBitmap(item.AssetFile.AssetFileName, false))
                {
                    maxScriptNative = false;
                    break;
                }
            }

            string selectedPath;
            // Use the first copyable item to choose where the browser opens.
            AssetListItem selectedItem = items.FirstOrDefault(itm => itm.AssetFile.CanCopy);
            if (selectedItem != null)
            {
                selectedPath = selectedItem.AssetFile.ResolvedFile;
            }
            else
            {
                selectedPath = AssetPath.GetFileNameWithoutExtension(items[0].AssetFile.AssetFileName);
            }

            string query;
            if (maxScriptNative)
            {
                query = String.Format(
                    @"(getBitmapOpenFileName caption:""Set new link"" filename:(""{0}""))",
                    MaxScript.GetSafePath(selectedPath)
                );
            }
            else
            {
                string typeExtension = string.Empty;

                // Extensions are deduplicated without regard to case, so ".JPG" and ".jpg" add one
                // filter; for ".jpg" and ".png" the types become
                // "(*.jpg)|*.jpg|(*.png)|*.png|All|*.*|".
                var extensionList = new List<String>();
                foreach (var item in items)
                {
                    String ext = AssetPath.GetExtension(item.AssetFile.AssetFileName);
                    if (extensionList.Contains(ext, StringComparer.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    extensionList.Add(ext);
                    typeExtension += "(*" + ext + ")|*" + ext + "|"; // (*.jpg)|*.jpg|
                }
                typeExtension += "All|*.*|"; // All|*.*|

                query = String.Format(
                    @"(getOpenFileName caption:""Set new link"" filename:(""{0}"") types:""{1}"" historyCategory:""assetBrowse"")",
                    MaxScript.GetSafePath(selectedPath),
                    typeExtension
                );
            }

            return query;
        }

        /// <summary>
        /// Setting the SetAssetFileName property to a new path value.
        /// </summary>
        /// <param name="items">The user selected AssetListItem</param>
        /// <param name="targetPath">Set the SetAssetFileName to this value...</param>
        /// <returns>Returns whether any of the SetAssetFileName has a change.</returns>
        private bool Setpath(List<AssetListItem> items, string targetPath)
        {
            bool updateUtility = false;
            bool multipleAssets = items.Count > 1;
            bool prevQuietState = MaxScript.SetQuietMode(true);

            foreach (AssetListItem item in items)
            {
                if (item.AssetFile.SetAssetFileName(targetPath, multipleAssets, true, SetPath.NoFlag))
                {
                    updateUtility = true;
                }

            }

            // Reload the maps.
            MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.UpdateMaps);
            MaxScript.SetQuietMode(prevQuietState);

            return updateUtility;
        }

        public override void UpdateState(bool fastLook = false)
        {
            this.Enabled = this.IsEnable() && this.GetAllowedItems().Count > 0;
        }
    }
}
