using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Copy all selected item path to ClipBoard.Shortcut to CTRL+C.
    /// </summary>
    internal class AssetCopy : AssetListItemCommand
    {
        /// <summary>
        /// Ctrl+C copies the resolved paths as text, and the files that exist as a file drop.
        /// </summary>
        public AssetCopy(Plugin plugin, ListViewBase listView) : base(plugin, listView)
        {
            Caption = Resources.Common_Copy;
            Name = CommandNames.CommandCopy;
            ShortcutKeys = Keys.Control | Keys.C;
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

            // The copy reads the raw selected indices, so the CanCopy filter only decides whether
            // the command is enabled.
            this.UpdateClipboard();

        }

        public override void UpdateState(bool fastLook = false)
        {
            this.Enabled = this.IsEnable();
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

        private void UpdateClipboard()
        {
            // Get the list item string indices so we can access them from the underlying source.
            var listForClip = new List<AssetListItem>();
            foreach (int i in this.ListView.SelectedIndices)
            {
                if (this.ListView.Items[i] is AssetListItem listItem && listItem.AssetFile != null)
                {
                    listForClip.Add(listItem);
                }
            }

            // The text keeps one line per selected item, including blank or unresolved paths.
            var item_paths = listForClip.Select(itm => itm.AssetFile.ResolvedFile).ToArray();

            // Get a list of files to drag and drop into windows Explorer(or other tools that accept this format).
            var desktop_files = item_paths.Where(file => !string.IsNullOrWhiteSpace(file) && System.IO.Path.IsPathRooted(file) && FileEx.Exists(file)).ToArray();

            // Construct the dataobject for windows clipboard.
            var data = new DataObject();

            // Text data contains absolute paths.
            var itemPathsText = String.Join(Environment.NewLine, item_paths);
            data.SetData(DataFormats.Text, itemPathsText);
            if (desktop_files.Length > 0)
            {
                // Desktop drop target compliant data to explorer.exe(and others will consume).
                data.SetData(DataFormats.FileDrop, desktop_files);
                // The drop effect stream is set alongside the file list to tell a paste target how
                // to handle the files.
                System.IO.MemoryStream ms = DragDropData.GetDropEffectStream(true);
                data.SetData("Preferred DropEffect", ms);
            }

            Clipboard.Clear();
            // Passing true keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(data, true);

        }
    }
}
