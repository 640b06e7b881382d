using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Thumbnail;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Saves the scene selection to a file through MaxScript, persists the dialog's options back to
    /// MergeOptions and refreshes the matching list items.
    /// </summary>
    class SaveSelectionToFile : ShellListItemCommand
    {
        public SaveSelectionToFile(Plugin plugin, ShellListView listView) : base(plugin, listView)
        {
            this.Name = CommandNames.SaveSelectionToFile;
        }

        public override void Execute()
        {
            if (ListView == null)
            {
                this.Enabled = false;
                return;
            }

            // Also refreshes Visible, Enabled and Info, so the command only proceeds for the Model
            // category with a non-empty scene selection.
            if (!IsEnableCommand())
            {
                return;
            }

            // Load the Options
            var defaultFilename = this.PluginContext.Config.MergeOptions.DefaultFilename;
            var screenshot = this.PluginContext.Config.MergeOptions.MakeScreenshot;
            var saveObjectMaterialMaps = this.PluginContext.Config.MergeOptions.SaveObjectMaterialMaps;
            var saveObjectTransformReset = this.PluginContext.Config.MergeOptions.SaveObjectTransformReset;
            var saveObjectMoveToDefaultLayer = this.PluginContext.Config.MergeOptions.MoveToDefaultLayer;
            var saveObjectRemoveUnusedLayers = this.PluginContext.Config.MergeOptions.RemoveUnusedLayers;
            var clearUnusedAssets = this.PluginContext.Config.MergeOptions.SaveObjectClearUnusedAssets;
            var assetDirectory = this.PluginContext.Config.MergeOptions.AssetDirectory;
            // Blank entries are removed from the stored list itself before it is handed to the
            // dialog, so they never reach the save options.
            this.PluginContext.Config.MergeOptions.AssetDirectories.RemoveAll(string.IsNullOrWhiteSpace);
            var assetDirectories = this.PluginContext.Config.MergeOptions.AssetDirectories;
            var overwriteFiles = (int)this.PluginContext.Config.MergeOptions.OverwriteFiles;

            // The panel is hidden while the save dialog runs and shown again afterwards; the
            // options below are read back only after the dialog returns.
            this.MainForm.Hide();

            var ctx = new SaveSelectionToFileEventArgs(MaxScriptCommands.FileSave, defaultFilename, screenshot,
                saveObjectMaterialMaps, saveObjectTransformReset, saveObjectMoveToDefaultLayer, saveObjectRemoveUnusedLayers,
                clearUnusedAssets, assetDirectory, assetDirectories, overwriteFiles);

            MaxScript.OnSaveSelectionToFile(ListView, ctx);

            this.MainForm.Show();

            // Update the Options
            this.PluginContext.Config.MergeOptions.DefaultFilename = ctx.DefaultFilename;
            this.PluginContext.Config.MergeOptions.MakeScreenshot = ctx.MakeScreenshot;
            this.PluginContext.Config.MergeOptions.SaveObjectMaterialMaps = ctx.SaveAssets;
            // The transform reset choice is stored only when the dialog had it enabled, so a
            // disabled checkbox never overwrites the saved preference.
            if (ctx.TransformResetEnabled)
            {
                this.PluginContext.Config.MergeOptions.SaveObjectTransformReset = ctx.TransformReset;
            }
            this.PluginContext.Config.MergeOptions.SaveObjectClearUnusedAssets = ctx.ClearUnusedAssets;
            this.PluginContext.Config.MergeOptions.MoveToDefaultLayer = ctx.MoveToDefaultLayer;
            this.PluginContext.Config.MergeOptions.RemoveUnusedLayers = ctx.RemoveUnusedLayers;
            this.PluginContext.Config.MergeOptions.AssetDirectory = ctx.AssetDirectory.Trim();
            this.PluginContext.Config.MergeOptions.OverwriteFiles = (Overwrite)ctx.OverwriteFiles;

            if (!string.IsNullOrWhiteSpace(ctx.AssetDirectory))
            {
                // The directory is compared case-insensitively (the true argument); the history
                // keeps the most recent entries, trimming oldest ones from the front. With 13
                // entries, 3 are removed before the new one is appended.
                if (!this.PluginContext.Config.MergeOptions.AssetDirectories.Contains(ctx.AssetDirectory, true))
                {
                    int assetDirectoriesCount = this.PluginContext.Config.MergeOptions.AssetDirectories.Count;
                    if (assetDirectoriesCount > 10)
                    {
                        this.PluginContext.Config.MergeOptions.AssetDirectories.RemoveRange(0, assetDirectoriesCount - 10);
                    }
                    // Appends the trimmed value stored above, not the raw ctx.AssetDirectory, so
                    // history entries carry no surrounding whitespace.
                    this.PluginContext.Config.MergeOptions.AssetDirectories.Add(this.PluginContext.Config.MergeOptions.AssetDirectory);
                }
            }

            // Insert default path at first
            const string defaultPath = @"<FilePath>\<FileName>";
            // The placeholder path is kept as the first history entry even after trimming removed
            // it.
            if (!this.PluginContext.Config.MergeOptions.AssetDirectories.Contains(defaultPath, true))
            {
                this.PluginContext.Config.MergeOptions.AssetDirectories.Insert(0, defaultPath);
            }

            // UpdateItems
            string[] outFileNames = ctx.OutFileNames ?? Array.Empty<string>();
            // Files are only reflected in the list when the panel is showing a folder; otherwise
            // there is nothing to refresh.
            if (outFileNames.Length == 0 || ListView.CurrentFolder == null)
            {
                return;
            }

            // Only saved files that landed directly in the current folder and actually exist are
            // shown, since other folders are not displayed.
            var filteredFiles = outFileNames
                .Where(file => AssetPath.IsPathEquals(ListView.CurrentFolder.ParsingName, AssetPath.GetDirectoryName(file)) && File.Exists(file))
                .ToList();

            if (filteredFiles.Count > 0)
            {
                ListView.BeginUpdate();
                ListView.SelectedIndices.Clear();

                ListItemBase item = null;

                foreach (string file in filteredFiles)
                {
                    // Update if exists
                    item = null;
                    // Matching is by file name only, from index 0, with no partial match (false).
                    if (ListView.Items.Count > 0)
                    {
                        item = ListView.FindItemWithText(AssetPath.GetFileName(file), false, 0) as ShellListItem;
                    }

                    // Insert item as new
                    if (item == null)
                    {
                        item = ListView.CreateListItem(file);
                        // A null Shell means the item could not resolve the file, so it is not
                        // inserted.
                        if (item.Shell != null) // exists
                        {
                            ListView.InsertItems(new List<ListItemBase> { item }, true, true, true);
                        }

                        if (ListView.Items.Contains(item))
                        {
                            item.EnsureVisible();
                        }
                    }
                    // Set item if exists
                    else
                    {
                        item.SetShell(file);
                        // Clearing the thumbnail and its flag forces the overwritten file's
                        // preview to be rebuilt.
                        item.Thumbnail = null;
                        item.HasThumbnail = ThumbFlag.TH_NONE;
                        item.Selected = true;
                    }
                }

                ListView.EndUpdate();

                // After EndUpdate, the last processed item is scrolled into view and redrawn.
                if (item != null)
                {
                    item.EnsureVisible();
                    item.Invalidate(false);
                }
            }
        }

        /// <summary>
        /// Sets Visible, Enabled and Info; returns false for no list view, a non-Model category or
        /// an empty scene selection.
        /// </summary>
        private bool IsEnableCommand()
        {
            if (ListView == null)
            {
                this.Enabled = false;
                return false;
            }

            this.Visible = ListView.TreeView != null && ListView.TreeView.Type == AssetCategory.Model;
            if (!Visible)
            {
                this.Enabled = false;
                return false;
            }

            // If there's no item in the current scene, return false
            bool enableCommand = AbstractCommand.GetNumSelectedNodesFromScene() > 0;
            if (!enableCommand)
            {
                string text = Resources.Commands_SelectionSetEmptyMessage;
                this.Info = new Message(Resources.Commands_SaveSelectionCaption, text);
            }

            this.Enabled = enableCommand;
            return enableCommand;
        }

        public override void UpdateState(bool fastLook = false)
        {
            IsEnableCommand();
        }
    }
}
