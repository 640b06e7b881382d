/*
 * Asset-list commands that act on the selected list items. Two rename commands start an in-place
 * label edit on a single item, tagged with whether only the link or the link and the file are to
 * change. A shared base filters the selection to relinkable assets and pushes path changes through
 * MaxScript asset-tracking calls, then finds the affected items again. Each rename re-checks its
 * own state in Execute before acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Max;

using Prinotix.Dialogs;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Controls.Renderer;
using Prinotix.Manager.Controls.Renderer.Renders;
using Prinotix.Manager.ExplorerBrowser;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Widgets;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Prinotix.MaxOps.MaterialXOps;
using Prinotix.RenderElements;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    internal class RenameAssetLink : AssetListItemCommand
    {
        public RenameAssetLink(Plugin plugin, ListView listView)
            : base(plugin, listView)
        {
            Name = CommandNames.RenameAssetLink;
            ShortcutKeys = Keys.F2;
        }

        public override void Execute()
        {
            UpdateState(); // Since ListView may have lost the focus, do the update here again for safety
            if (Enabled == false)
                return;

            // UpdateState has ensured exactly one selected item, so index 0 is that item; the
            // selection is cleared and set again so only it stays selected while editing.
            ListViewItem item = (ListViewItem)ListView.GetSelectedItem(0);
            ListView.SelectedIndices.Clear();
            // The tag marks this edit as a link-only rename, against SetPath.Both in
            // RenameLinkAndFile.
            item.Tag = SetPath.Link;
            item.Selected = true;
            ListView.LabelEdit = true;
            item.BeginEdit();
        }

        public override void UpdateState()
        {
            // Zero or several selected items, or IsEnable() being false, disable the command.
            if (ListView.SelectedIndices.Count != 1 || IsEnable() == false)
            {
                Enabled = false;
                return;
            }
            AssetListItem assetItem = ListView.GetSelectedItem(0) as AssetListItem;
            // A missing asset file or one that cannot be relinked disables renaming.
            Enabled = assetItem.AssetFile != null && assetItem.AssetFile.CanRelink;
        }
    }
    internal class RenameLinkAndFile : AssetListItemCommand
    {
        public RenameLinkAndFile(Plugin plugin, ListView listView)
            : base(plugin, listView)
        {
            Name = CommandNames.RenameAssetLinkAndFile;
            // Shift+F2 separates this command from the plain link rename on F2.
            ShortcutKeys = Keys.F2 | Keys.Shift;
        }

        public override void Execute()
        {
            UpdateState(); // Since ListView may have lost the focus, do the update here again for safety
            if (Enabled == false)
                return;
            ListViewItem item = (ListViewItem)ListView.GetSelectedItem(0);
            ListView.SelectedIndices.Clear();
            item.Selected = true;
            item.Tag = SetPath.Both;
            ListView.LabelEdit = true;
            item.BeginEdit();
        }

        public override void UpdateState()
        {
            if (ListView.SelectedIndices.Count != 1 || IsEnable() == false)
            {
                Enabled = false;
                return;
            }

            AssetListItem assetItem = ListView.GetSelectedItem(0) as AssetListItem;
            // Renaming the file as well needs the asset to be both relinkable and copyable.
            Enabled = assetItem.AssetFile != null && assetItem.AssetFile.CanRelink && assetItem.AssetFile.CanCopy;
        }
    }

    internal abstract class AssetListItemCommand : ListItemCommand
    {
        protected AssetListItemCommand(Plugin plugin, ListView listView)
            : base(plugin, listView)
        {
        }

        protected virtual List<AssetListItem> GetAllowedItems()
        {
            // The capacity is the selection size, the most items that can pass; non-asset items,
            // items without a file and non-relinkable files are dropped.
            List<AssetListItem> itms = new List<AssetListItem>(ListView.SelectedIndices.Count);
            foreach (int i in ListView.SelectedIndices)
            {
                AssetListItem itm = ListView.Items[i] as AssetListItem;
                if (itm != null && itm.AssetFile != null && itm.AssetFile.CanRelink)
                    itms.Add(itm);
            }

            return itms;
        }

        protected void UpdatePaths(ref List<AssetListItem> items, AtsOpsCommands atsOpsCommand, string newPath = null)
        {
            // Null or empty input leaves everything unchanged, including the caller's list.
            if (items == null || items.Count == 0)
                return;
            // Names are taken before the command runs, because they are the keys for finding the
            // items again afterwards.
            string[] updatedFileNames = items.Select(itm => itm.AssetFile.AssetFileName).ToArray();

            // Only the current scene is changed; for other scene types nothing runs and items
            // stays as passed.
            if (assetList.CurrentMaxFile.SceneType == SceneType.Current)
            {
                // The tracked set is cleared and only the chosen files are registered, so
                // atsOpsCommand with newPath applies to just these assets.
                MaxScript.OnAtsOpsCommand<bool>(assetList, AtsOpsCommands.Unregister);
                MaxScript.OnAtsOpsCommand<bool>(assetList, AtsOpsCommands.Register, updatedFileNames);
                MaxScript.OnAtsOpsCommand<bool>(assetList, atsOpsCommand, newPath);
                
                if (MainForm != null && MainForm.AssetUtility != null)
                {
                    MainForm.AssetUtility.Refresh(true, NotificationCode.FilePostOpen);
                }

                // After the refresh the items are found again in assetList by path comparison;
                // with updated files a.png and b.png, the entries whose file names equal either
                // come back, and ref hands them to the caller in place of the old list.
                IEnumerable<AssetListItem> allItems = assetList.Items.Cast<AssetListItem>();
                items = allItems.Where(itm => itm.AssetFile != null && updatedFileNames.Any(file => itm.AssetFile.AssetFileName.IsPathEquals(file))).ToList();
            }
        }
    }
}
