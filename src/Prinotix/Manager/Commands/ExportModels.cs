/*
 * Exports selected list items to a folder the user picks and hands the file list to
 * MaxScript.OnExportModels. UpdateState shows the command only when the list's tree view is the
 * Model category, and enables it when at least one selected item passes Filter. The overload
 * taking an export identity calls UpdateState first, so a stale Enabled flag cannot start an
 * export. When the identity is the Materials category, every selected .max file is exported
 * instead. Afterwards, if .mat files appear in the target folder, the Materials tree view is
 * refilled and gains a root folder node when needed.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxLayers;
using static Prinotix.MaxLayers.Utilities;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    class ExportModels : ShellListItemCommand
    {
        public ExportModels(Plugin plugin, ShellListView listView) : base(plugin, listView)
        {
            this.Name = CommandNames.ExportModelsTo;
            this.Caption = Resources.Commands_ExportTo;
        }

        /// <summary>
        /// This only turns the command off when no list view is attached; the export itself runs
        /// through the overload below, which takes an export identity and label.
        /// </summary>
        public override void Execute()
        {
            if (ListView == null)
            {
                this.Enabled = false;
                return;
            }
        }

        public void Execute(object exportIdentity, string label)
        {
            UpdateState();

            if (!this.Enabled)
            {
                return;
            }

            var selection = new List<string>();
            foreach (int index in ListView.SelectedIndices)
            {
                var item = ListView.Items[index] as ListItemBase;
                // For the Materials identity the Filter rules are skipped: any selected item whose
                // name ends in .max is taken, whatever its status.
                if (object.Equals(exportIdentity, AssetCategory.Materials))
                {
                    if (item != null && item.Name.EndsIgnoreCase(".max"))
                    {
                        selection.Add(item.Name);
                    }
                }
                else if (item != null && Filter(item))
                {
                    selection.Add(item.Name);
                }
            }

            if (selection.Count == 0)
            {
                return;
            }

            // The folder dialog starts in the directory of the first selected file; on Cancel the
            // dialog is disposed and nothing is exported.
            var folderBrowser = new FolderBrowser(AssetPath.GetDirectoryName(selection[0]), false);
            if (folderBrowser.ShowDialog(ListView) == DialogResult.Cancel)
            {
                folderBrowser.Dispose();
                return;
            }

            string exportDir = folderBrowser.SelectedPath;
            folderBrowser.Dispose();

            // Updates Message
            Maxscript.ExecuteMaxscriptCommand($"format \"Start Export {label} {selection.Count} files\n\"");

            MaxScript.OnExportModels(ListView, exportDir, exportIdentity, selection);

            if (object.Equals(exportIdentity, AssetCategory.Materials) && this.MainForm != null)
            {
                // If no .mat file lies directly in the target folder after the export, the
                // Materials tree is left as it is.
                if (System.IO.Directory.GetFiles(exportDir, "*.mat").Length == 0)
                {
                    return;
                }

                TreeviewAsset mat = this.MainForm.CategoryInfoDictionary[AssetCategory.Materials]?.TreeView;

                // Update the Material Tree view
                if (mat == null)
                {
                    return;
                }
                this.MainForm.FillCategoryTreeView(AssetCategory.Materials);

                // Find with true searches every depth for a node keyed by the export path; if the
                // refilled tree already has one, no extra root node is added.
                if (mat.Nodes.Find(exportDir, true).Length > 0)
                {
                    return;
                }

                // Material Folder exists, but not shown in the TreeView, add at root.
                MaterialFolder materialFolder = new MaterialFolder(exportDir);
                mat.Nodes.Add(materialFolder);
                materialFolder.UpdateNodes(true, true);

                // The new root folder node is also added to the plugin's database.
                this.PluginContext.DataBase.AddNode(materialFolder, false);
            }
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (ListView == null)
            {
                this.Enabled = false;
                return;
            }

            this.Visible = ListView.TreeView != null && ListView.TreeView.Type == AssetCategory.Model;
            this.Enabled = this.Visible && ListView.SelectedShellItems.Any((ListItemBase item) => Filter(item));
        }

        /// <summary>
        /// An item passes when its status is Ok, it matches the Model category filter, and it is
        /// either not a proxy extension or one of the listed proxy formats. For example, a .vrmesh
        /// proxy passes, while any other proxy extension is rejected.
        /// </summary>
        protected static bool Filter(ListItemBase item)
        {
            return item != null
                && (item.ItemStatus == Prinotix.Manager.Assets.Status.Ok)
                && (ItemsFilter.FilterItem(AssetCategory.Model, item))
                && (!PluginManager.Proxy.IsProxyExtension(item.Name) || item.Name.EndsIgnoreCase(".vrmesh") || item.Name.EndsIgnoreCase(".fpx") || item.Name.EndsIgnoreCase(".fstormmesh") || item.Name.EndsIgnoreCase(".octprx") || item.Name.EndsIgnoreCase(".cgeo"));
        }
    }
}
