/*
 * Relinks selected catalogue items whose files no longer exist at their stored paths. The user
 * picks a folder, and each missing item is looked for there by its file name alone; only the
 * matches that exist become name mappings. The same mapping list then drives three updates in
 * order: the catalogue's filedata table, then each list item's rename, then the asset refresh.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.ShellControls;
using VelroRen.Core.Types;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    /// <summary>
    /// The selected catalogue files are missing where the catalogue has them: they are looked up by
    /// name in a folder the user picks, and the catalogue's paths (and the list's items) follow
    /// those found there.
    /// </summary>
    internal sealed class UpdateItemPath : ShellListItemCommand
    {
        public UpdateItemPath(Plugin plugin, ShellListView listView, CommandNames name = CommandNames.UpdateItemPath) : base(plugin, listView)
        {
            Name = name;
            Caption = Resources.EditCommand_UpdatePathsCaption;
        }

        /// <summary>
        /// An item counts only with a positive DbIndex, a non-empty name and no file at that name.
        /// The list is rebuilt on every read, so Execute reads it once into items.
        /// </summary>
        private List<ListItemBase> MissingItems => ListView?.SelectedShellItems
            .Where(item => item is IDataBaseItem { DbIndex: > 0 } && !string.IsNullOrEmpty(item.Name) && !AssetFile.Exists(item.Name))
            .ToList() ?? new List<ListItemBase>();

        protected override bool IsEnable()
        {
            // The command is hidden, not just disabled, while no selected item is missing.
            Visible = base.IsEnable() && MissingItems.Count > 0;
            return Visible;
        }

        public override void Execute()
        {
            UpdateState(fastLook: false);
            List<ListItemBase> items = MissingItems;
            if (!Enabled || items.Count == 0)
                return;

            using var folderBrowser = new FolderBrowser(string.Empty, multiSelect: false);
            if (folderBrowser.ShowDialog(ListView.FindForm()) != DialogResult.OK || !AssetDirectory.Exists(folderBrowser.SelectedPath))
                return;

            // Example: a missing D:\old\wood.jpg with E:\tex chosen maps to E:\tex\wood.jpg. It is
            // kept only if that file exists, so items not found keep their old paths.
            var mappings = items
                .Select(item => new NameMapping(item.Name, AssetPath.Combine(folderBrowser.SelectedPath, AssetPath.GetFileName(item.Name))))
                .Where(mapping => AssetFile.Exists(mapping.NewPath))
                .ToList();
            if (mappings.Count == 0)
                return;

            PluginContext.DataBase.UpdatePaths(mappings, Tables.filedata, false);
            foreach (NameMapping mapping in mappings)
            {
                // Each OldPath was copied from an item's Name, so this exact-name lookup finds
                // one.
                ListItemBase item = items.First(listItem => listItem.Name == mapping.OldPath);
                MassItemsRename.RenameShellItem(ListView, item, mapping.NewPath, mappings);
            }
            MassItemsRename.UpdateAssets(ListView, mappings.ToArray());
        }
    }
}
