/*
 * Handles drag-and-drop filtering, the AND/OR category toggle, the tree settings panel layout,
 * folder icon and colour assignment, and tree selection and expansion events for the main form.
 * When items are dragged out of the explorer list, any archive involved is extracted to disk. The
 * event's item list is then replaced with list items for the extracted asset files, or the drop is
 * cancelled. The settings panel handlers keep splitter distances in the panel's SplitterWidth and
 * SplitterHeight while it is shown and restore them when it hides. Icon, colour and selection
 * changes go through TreeNodesData, which refreshes child nodes from each affected root.
 */
using Autodesk.Max;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.WinApi;
using Prinotix.IO.Shell;
using Prinotix.MaxOps;
using static Prinotix.Product.Plugin;
using Prinotix.Resources;
using Prinotix.Thumbnail;
using Prinotix.Manager.Controls.ToolMenuStrip;
using Prinotix.Manager.Database;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.TreeViewData;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Security.Principal;
using System.Windows.Forms;

using TreeView = System.Windows.Forms.TreeView;
using FolderBase = Prinotix.Manager.ShellControls.FolderBase;


namespace Prinotix.Manager {
    public sealed partial class MainForm : MainFormBase {

        #region Methods (44) 

        /// <summary>
        /// Rewrites the dragged items of a merge drag so they point at real files. It only acts
        /// when the sender is ExplorerFilesList, there is at least one item and a current node
        /// exists. Otherwise e is left as it came in. Every failure path sets e.Cancel and returns,
        /// so a partly rewritten item list is never merged.
        /// </summary>
        private void MaxScript_FilterDragDropItems(object sender, ItemsMergeEventArgs e) {

            #region Local Functions (1)

            // Any exception, such as a missing file or a bad path, yields false, so that archive
            // is extracted without a progress bar instead of failing here.
            bool IsLargeArchive(string archivePath) {
                try {
                    return new System.IO.FileInfo(archivePath).Length > LargeArchiveProgressThreshold;
                } catch (Exception) {
                    return false;
                }
            }

            #endregion Local Functions (1) 

            // In the Textures category the drag items are passed through untouched.
            if (this.CurrentCategory == AssetCategory.Textures) return;

            var shellListView = ExplorerFilesList;

            #region Improve File.FileName when drag and drop files

            int extractedCount = default;
            List<string> files = default;
            Prinotix.Configuration.ExtractPolicy tempArchiveExtractPolicy = default;
            // A fresh state object is created for each drag, so a cancel flag from an earlier drag
            // cannot stop this one. Its userCancelled flag is read after each extraction below.
            _archiveExtractState = new ArchiveExtractState { owner = this };
            string[] output = default;

            if (sender == this.ExplorerFilesList && e.Items.Count > 0 && shellListView.CurrentNode != null) {
                var items = e.Items.Cast<ListItemBase>().ToList();

                #region Extract Archived Files    
                // When the current folder node is itself an archive, the dragged items are entries
                // inside it and must become files on disk before anything can be merged.
                if (shellListView.CurrentNode.IsArchive()) {
                    // If the configured extract path is a temp path, only the dragged entries are
                    // extracted through Helper.ExtractFiles. Otherwise the whole archive is
                    // extracted into a folder derived from that path.
                    if (Paths.IsTempPath(this.PluginContext.Config.MergeOptions.ExtractArchivePath)) {
                        var filesOriginals = items.Select(itm => itm.Shell?.ParsingName)?.ToList();

                        // ExtractFiles gets the entries' parsing names and returns the extracted
                        // paths in output. Blank entries in output are skipped, and a false result
                        // cancels the drop.
                        if (Helper.ExtractFiles(shellListView.CurrentNode.NodeShell, filesOriginals, out output, true))

        #endregion Extract Archived Files    

                        {
                            var newItems = new List<ListItemBase>();

                            foreach (var item in output) {
                                if (!string.IsNullOrWhiteSpace(item)) {
                                    var itm = shellListView.CreateListItem(item);
                                    newItems.Add(itm);
                                }
                            }

                            // The item list is replaced in place because e.Items is what the
                            // caller merges.
                            e.Items.Clear();
                            e.Items.AddRange(newItems);
                        } else {
                            e.Cancel = true;
                            return;
                        }
                    } else {
                        // Collects the parsing name of every folder and non-folder entry in the
                        // archive. An archive with no entries cancels the drop before any
                        // extraction.
                        var archivedFiles = new List<string>();
                        var directory = (ShellFolder)shellListView.CurrentNode.NodeShell;
                        var enumOptions = ShellFolderEnumerationOptions.Folders | ShellFolderEnumerationOptions.NonFolders | ShellFolderEnumerationOptions.Storage;
                        using (var items2 = directory.GetEnumerator(enumOptions)) {
                            while (items2.MoveNext()) {
                                var item = items2.Current;
                                if (item != null) {
                                    archivedFiles.Add(item.ParsingName);
                                }
                            }
                        }

                        if (archivedFiles.Count == 0) {
                            e.Cancel = true;
                            return;
                        }

                        // The target folder is built from the configured extract path and the
                        // archive's own parsing name.
                        string tempFolder = Paths.GetArchiveExtractPath(this.PluginContext.Config.MergeOptions.ExtractArchivePath, shellListView.CurrentNode.NodeShell?.ParsingName);

                        tempArchiveExtractPolicy = this.PluginContext.Config.MergeOptions.ExtractArchivePolicy;
                        // The policy is passed by ref, so the helper can change it during
                        // extraction. A false result or a user cancel raised through
                        // ProcessNextTempExtractFile both cancel the drop.
                        if (!Prinotix.IO.Shell.ArchiveHelper.ExtractFilesFromShell(shellListView.CurrentNode?.NodeShell, tempFolder, ref extractedCount, ref files, ref tempArchiveExtractPolicy, this.ProcessNextTempExtractFile) || _archiveExtractState.userCancelled) {
                            e.Cancel = true;
                            return;
                        }

                        // Extraction reported success but produced no files, so an error box is
                        // shown and the drop is cancelled.
                        if (files.Count == 0) {
                            MessageBox.Show(
                                Prinotix.Manager.Localization.Properties.Resources.TreeViewMethods_ExtractionErrorMessage,
                                Prinotix.Manager.Localization.Properties.Resources.TreeViewMethods_ExtractionFailedCaption,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            e.Cancel = true;
                            return;
                        }

                        var extractedItems = new List<ListItemBase>();
                        // Each dragged entry is mapped to its extracted file through
                        // FindExtractedFile. Entries without a parsing name or without a match are
                        // dropped silently. If none match, the list becomes empty and the count
                        // check further down cancels the drop.
                        foreach (var originalItem in items) {
                            if (originalItem == null || string.IsNullOrWhiteSpace(originalItem.Shell?.ParsingName)) {
                                continue;
                            }

                            string extractedPath = Prinotix.IO.Shell.ArchiveHelper.FindExtractedFile(originalItem.Shell.ParsingName, tempFolder, files);
                            if (string.IsNullOrWhiteSpace(extractedPath)) {
                                continue;
                            }

                            var item = shellListView.CreateListItem(extractedPath);
                            extractedItems.Add(item);
                        }

                        e.Items.Clear();
                        e.Items.AddRange(extractedItems);
                    }
                }
        #endregion Extract Archived Files

                #region Zip Search In
                if (shellListView.CurrentNode.IsArchive()) {
                    // Reloads items because e.Items may have just been replaced by extracted
                    // files. Without this, the later steps would still see the archive entries.
                    items = e.Items.Cast<ListItemBase>().ToList();
                }

                // Only filled and used when nested archives are found below.
                var filteredItems = new List<ListItemBase>();
        #endregion Zip Search In

                #region Change folders to files            
                var filesInFolders = new List<string>();
                // Inside an archive, the names of the items that are not archives themselves are
                // kept first. They only replace e.Items if at least one nested archive is also
                // present, because this list is applied only in that branch.
                if (shellListView.CurrentNode.IsArchive()) {
                    filesInFolders.AddRange(items.Where(item => !IO.Shell.ArchiveHelper.IsArchive(item.Name)).Select(item => item.Name));
                }

                // Catches an empty list, including the case where no dragged archive entry matched
                // an extracted file.
                if (items.Count == 0) {
                    e.Cancel = true;
                    return;
                }

                // Finds the dragged items that are archives, including archives just extracted
                // from the current archive. Each one is extracted in turn.
                var shellItems = items.Where(item => ArchiveHelper.IsArchive(item.Shell?.ParsingName)).Select(item => item.Shell.ParsingName);
                if (shellItems.Any()) {
                    // One policy copy is shared by every archive in the loop, so a policy change
                    // made while extracting one archive carries over to the next.
                    var tempArchiveExtractPolicy2 = PluginContext.Config.MergeOptions.ExtractArchivePolicy;
                    foreach (string item in shellItems) {
                        var extractPath = Paths.GetArchiveExtractPath(PluginContext.Config.MergeOptions.ExtractArchivePath, item);
                        bool archiveExtracted;
                        var archiveExtractedFileCount = 0;
                        var archiveFiles = new List<string>();
                        var progressText = System.IO.Path.GetFileName(item);
                        // Only archives larger than LargeArchiveProgressThreshold drive the status
                        // progress bar. Smaller ones pass a null callback.
                        var useProgressBar = IsLargeArchive(item);
                        var progressWatch = Stopwatch.StartNew();
                        if (useProgressBar) StatusDataPanel?.UpdateProgress(10, progressText);
                        // Throttles progress updates to one per 75 ms. For example, calls at 30 ms
                        // and 60 ms are skipped, while a call at 80 ms updates the panel and
                        // restarts the stopwatch.
                        Action progressCallback = useProgressBar ? () => {
                            if (!progressWatch.IsRunning || progressWatch.ElapsedMilliseconds < 75) return;
                            StatusDataPanel?.UpdateProgress(10, progressText);
                            progressWatch.Restart();
                        } : null;
                        // Damaged entries are logged and skipped through the error callback. An
                        // exception from the whole extraction is turned into a failed result with
                        // no files. The finally block clears the progress bar on both success and
                        // throw.
                        try {
                            archiveExtracted = Prinotix.IO.Shell.ArchiveHelper.ExtractArchive(item, null,
                                extractPath, ref archiveExtractedFileCount, ref archiveFiles,
                                ref tempArchiveExtractPolicy2,
                                ProcessNextTempExtractFile,
                                (entryPath, ex) => Prinotix.Proxy.Logging.Instance.Error(ex, "Damaged archive entry skipped", entryPath),
                                progressCallback);
                        } catch (Exception ex) {
                            Prinotix.Proxy.Logging.Instance.Error(ex, "Archive extraction failed", item);
                            archiveExtracted = false;
                            archiveExtractedFileCount = 0;
                            archiveFiles = new List<string>();
                        } finally {
                            if (useProgressBar) {
                                StatusDataPanel?.ResetProgress();
                            }
                        }
                        extractedCount += archiveExtractedFileCount;

                        // The cancel check comes before the failure check, so a user cancel never
                        // shows an extraction error box.
                        if (_archiveExtractState.userCancelled) {
                            e.Cancel = true;
                            return;
                        }

                        // A single failed archive aborts the whole drop, even if earlier archives
                        // in the loop were extracted.
                        if (!archiveExtracted) {
                            MessageBox.Show($"{Prinotix.Manager.Localization.Properties.Resources.TreeViewMethods_ExtractionErrorMessage}{Environment.NewLine}{Environment.NewLine}{Path.GetFileName(item)}",
                            Prinotix.Manager.Localization.Properties.Resources.TreeViewMethods_ExtractionFailedCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            e.Cancel = true;
                            return;
                        }

                        // The extracted files are ordered by their level under extractPath before
                        // any are picked, so the selection below follows that order.
                        var orderedArchiveFiles = Prinotix.IO.Shell.ArchiveHelper.OrderByArchiveLevel(archiveFiles, extractPath);

                        // Models keeps at most one file per archive, chosen by SelectModel with
                        // the models filter. Explorer and Audio keep every file that passes their
                        // filter. Any other category adds nothing from the archive.
                        switch (CurrentCategory) {
                            case AssetCategory.Models: {
                                    var model = Prinotix.IO.Shell.ArchiveHelper.SelectModel(orderedArchiveFiles, item, extractPath,
                                        (path) => ItemsFilter.FilterItem(AssetCategory.Models, path));
                                    if (model != null) {
                                        filesInFolders.Add(model);
                                    }
                                    break;
                                }
                            case AssetCategory.Explorer: {
                                    filesInFolders.AddRange(orderedArchiveFiles.Where((path) => ItemsFilter.FilterItem(AssetCategory.Explorer, path)));
                                    break;
                                }
                            case AssetCategory.Audio: {
                                    filesInFolders.AddRange(orderedArchiveFiles.Where((path) => ItemsFilter.FilterItem(AssetCategory.Audio, path)));
                                    break;
                                }
                        }
                    }

                    // Nothing usable was found in any archive or among the plain items, so the
                    // user is told the archive has no assets and the drop is cancelled.
                    if (filesInFolders.Count == 0) {
                        MessageBox.Show(
                            Prinotix.Manager.Localization.Properties.Resources.TreeViewMethods_ArchiveContainsNoAssetsMessage,
                            Prinotix.Manager.Localization.Properties.Resources.TreeViewMethods_ExtractionFailedCaption,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                            e.Cancel = true;
                            return;
                    }

                    // At most 20 paths are merged. For example, 35 collected paths give
                    // RemoveRange(20, 15), which keeps the first 20: plain items first, then
                    // archive files in the order they were added.
                    const int maxItems = 20;
                    if (filesInFolders.Count > maxItems) {
                        filesInFolders.RemoveRange(maxItems, filesInFolders.Count - maxItems);
                    }

                    foreach (string extractedFile in filesInFolders) {
                        if (string.IsNullOrWhiteSpace(extractedFile)) continue;
                        var item = shellListView.CreateListItem(extractedFile);
                        filteredItems.Add(item);
                    }

                    e.Items.Clear();
                    e.Items.AddRange(filteredItems);
                }
                #endregion Change folders to files
            }
        }

        /// <summary>
        /// Keeps the AND and OR checkboxes mutually exclusive. Both handlers are detached first,
        /// because setting the other box's Checked would re-enter this handler and bounce between
        /// the two boxes. Only the AND state is stored in the config, since OR is always its
        /// inverse.
        /// </summary>
        private void CheckBoxRelation_CheckedChanged(object sender, EventArgs e) {
            this.checkBoxRelationAnd.CheckedChanged -= new System.EventHandler(this.CheckBoxRelation_CheckedChanged);
            this.checkBoxRelationOR.CheckedChanged -= new System.EventHandler(this.CheckBoxRelation_CheckedChanged);

            if (sender.Equals(this.checkBoxRelationAnd)) {
                this.checkBoxRelationOR.Checked = !this.checkBoxRelationAnd.Checked;
            } else if (sender.Equals(this.checkBoxRelationOR)) {
                this.checkBoxRelationAnd.Checked = !this.checkBoxRelationOR.Checked;
            }

            this.PluginContext.Config.Explorer.CategoriesShowAnd = this.checkBoxRelationAnd.Checked;

            this.checkBoxRelationAnd.CheckedChanged += new System.EventHandler(this.CheckBoxRelation_CheckedChanged);
            this.checkBoxRelationOR.CheckedChanged += new System.EventHandler(this.CheckBoxRelation_CheckedChanged);

            UpdateImages();

            // A multi-selection in the category tree is cleared and reassigned, and the folder is
            // refreshed so the listing is rebuilt under the new AND/OR relation. Single selections
            // and other trees are not refreshed.
            if (this._CategoryTabs.SelectedTab != null) {
                if (this.ActiveTreeView != null) {
                    if (this.ActiveTreeView.SelectedNodes.Length > 1) {
                        if (this.ActiveTreeView == this.CurrentCategoryInfo.CatTreeView) {
                            List<ShellTreeNode> selectedNodes = this.ActiveTreeView.SelectedNodes.ToList();
                            this.ActiveTreeView.ClearSelectedNodes();
                            this.ActiveTreeView.SelectedNodes = selectedNodes.ToArray();
                            RefreshFolder(false, false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The checked button gets its active image and the other gets the plain one. This must run
        /// after the Checked values are final.
        /// </summary>
        private void UpdateImages() {
            if (this.checkBoxRelationOR.Checked) {
                this.checkBoxRelationOR.Image = categories_include_active;
                this.checkBoxRelationAnd.Image = ImageResources.categories_intersection;
            } else {
                this.checkBoxRelationAnd.Image = categories_intersection_active;
                this.checkBoxRelationOR.Image = ImageResources.categories_include;
            }
        }

        /// <summary>
        /// Showing the panel hooks tab deselection so that leaving a tab hides it, and widens the
        /// layout. Hiding it unhooks deselection and restores the saved splitter distances.
        /// </summary>
        private void TreeSettingsPanel_VisibleChanged(object sender, EventArgs e) {
            // Layout is not touched while the form is closing.
            if (this.IsClosing) return;

            var me = (TreeSettingsPanel)sender;
            // Ancestors whose drawing is suspended would keep the panel from painting, so they are
            // resumed before any layout change.
            ResumeFrozenSettingsAncestors(me);

            if (me.Visible) {
                // Detaching before attaching keeps exactly one subscription, even if the panel is
                // shown several times without being hidden in between.
                this._PanelSwichTab.Deselecting -= new TabControlCancelEventHandler(this.Tabpage_Deselecting);
                this._PanelSwichTab.Deselecting += new TabControlCancelEventHandler(this.Tabpage_Deselecting);

                this._CategoryTabs.Deselecting -= new TabControlCancelEventHandler(this.Tabpage_Deselecting);
                this._CategoryTabs.Deselecting += new TabControlCancelEventHandler(this.Tabpage_Deselecting);

                this.treeSettingsPanel.AutoSize = true;

                float scale = Prinotix.Drawing.ImageUtils.GetDpiScaleFactor();
                // The current splitter distance is saved on the panel so the hide branch can
                // restore it.
                me.SplitterWidth = this.Explorer3dSplit.SplitterDistance;
                int width = me.Width + this.Explorer3dSplit.SplitterWidth;

                // The width is at least 250 pixels scaled by DPI. For example, a scale of 1.5
                // gives at least 375.
                width = (int)Math.Max(width, 250 * scale);
                // The splitter only moves right. An already wider left pane is left alone.
                if (this.Explorer3dSplit.SplitterDistance < width) {
                    this.Explorer3dSplit.SplitterDistance = width;
                }

                // The tree view's grandparent split container has its distance saved. If that
                // distance is below the panel's parent height, the splitter is pushed to one pixel
                // short of that height.
                if ((this.CurrentTreeView?.Parent?.Parent) is Prinotix.Forms.SplitContainerAdvanced splitContainer) {
                    me.SplitterHeight = splitContainer.SplitterDistance;

                    if (splitContainer.SplitterDistance < me.Parent.Height) {
                        splitContainer.SplitterDistance = me.Parent.Height - 1;
                    }
                }

                me.Invalidate(true);
                me.Refresh();
            } else {
                this._PanelSwichTab.Deselecting -= new TabControlCancelEventHandler(this.Tabpage_Deselecting);
                this._CategoryTabs.Deselecting -= new TabControlCancelEventHandler(this.Tabpage_Deselecting);

                // A stored value of 0 means nothing was saved, so that splitter is left where it
                // is.
                if (me.SplitterWidth > 0) {
                    this.Explorer3dSplit.SplitterDistance = me.SplitterWidth;
                }

                if (me.SplitterHeight > 0) {
                    if ((this.CurrentTreeView?.Parent?.Parent) is Prinotix.Forms.SplitContainerAdvanced splitContainer) {
                        splitContainer.SplitterDistance = me.SplitterHeight;
                    }
                }

                // The saved values are cleared so that a later hide cannot restore stale
                // distances.
                me.SplitterHeight = 0;
                me.SplitterWidth = 0;

                this.treeSettingsPanel.AutoSize = false;

                FixUiElementsSize();
            }

            if (this.CurrentTreeView != null) {
                // The tree view and the settings panel are never visible together.
                this.CurrentTreeView.Visible = !(me.Visible);
            }

            if ((this.CurrentTreeView?.Parent?.Parent) is Prinotix.Forms.SplitContainerAdvanced splitContainer2) {
                splitContainer2.Panel2.Invalidate(true);

                // The upper pane is also repainted immediately on show, so the panel does not
                // appear over stale pixels.
                if (me.Visible) {
                    splitContainer2.Panel1.Invalidate(true);
                    splitContainer2.Panel1.Update();
                }
            }
        }

        /// <summary>
        /// Walks every ancestor of the settings panel and skips forms, controls without a handle,
        /// and controls that are not visible. It resumes drawing on any ancestor that reports
        /// suspended drawing or whose Win32 style lacks WS_VISIBLE while WinForms still reports it
        /// visible.
        /// </summary>
        private void ResumeFrozenSettingsAncestors(Control settingsPanel) {
            const int GWL_STYLE = -16;
            const int WS_VISIBLE = 0x10000000;

            for (Control current = settingsPanel.Parent; current != null; current = current.Parent) {
                if (current is Form || !current.IsHandleCreated || !current.Visible) {
                    continue;
                }

                int style = Prinotix.Forms.WinApi.User32.GetWindowLong(current.Handle, GWL_STYLE);
                if (current.IsDrawingSuspended() || (style & WS_VISIBLE) == 0) {
                    current.ResumeDrawing(false);
                }
            }
        }

        /// <summary>
        /// Hiding the panel raises VisibleChanged, whose hide branch unhooks this handler again.
        /// </summary>
        private void Tabpage_Deselecting(object sender, TabControlCancelEventArgs e) {
            this.treeSettingsPanel.HidePanel();
        }

        /// <summary>
        /// IconsByNode switches to bulk assignment of per-node icons. Otherwise the change applies
        /// to the active tree's selected nodes. An IconId of 0 resets each node to its
        /// DefaultImageKey. A positive IconId, such as 7, becomes the image key "7". An IconId of
        /// -1 or lower applies e.Color as ARGB instead, passing ColorToSubfolders on to the data
        /// store.
        /// </summary>
        private void TreeSettingsPanel_AssignColorClick(object sender, AssignColorEventArgs e) {
            if (e.IconsByNode != null) {
                AutoAssignIcons(e.IconsByNode);
                return;
            }

            var selectedNodes = this.ActiveTreeView.SelectedNodes;
            // Length != default means at least one node is selected. With no selection, nothing is
            // changed.
            if (selectedNodes.Length != default) {
                this.ActiveTreeView.BeginUpdate();
                var nodes = new List<FolderBase>();

                if (e.IconId > -1) {
                    if (e.IconId == 0) {
                        foreach (var node in selectedNodes) {
                            if (node is FolderBase item) {
                                item.ImageKey = item.SelectedImageKey = item.DefaultImageKey;
                                this.TreeNodesData.AddUpdate(item, e.IconId);
                            }
                        }
                    } else {
                        foreach (var node in selectedNodes) {
                            if (node is FolderBase item) {
                                item.ImageKey = item.SelectedImageKey = e.IconId.ToString();
                                this.TreeNodesData.AddUpdate(item, e.IconId);
                            }
                        }
                    }
                } else {
                    foreach (var node in selectedNodes) {
                        if (node is FolderBase item) {
                            item.ColorIndex = e.Color.ToArgb();
                            this.TreeNodesData.AddUpdate(item, e.ColorToSubfolders);
                        }
                    }
                }

                // Collects the root of each selected node so TreeNodesData can refresh whole
                // subtrees. Roots can repeat here when several selected nodes share one.
                foreach (var node in selectedNodes) {
                    if (node is FolderBase item) {
                        var parent = item;
                        while (parent.Parent != null) {
                            parent = parent.Parent;
                        }
                        nodes.Add(parent);
                    }
                }

                this.TreeNodesData.UpdateChildNodesOf(nodes);

                // EndUpdate pairs with the BeginUpdate above. An exception in between would leave
                // the tree in update mode, because there is no try/finally here.
                this.ActiveTreeView.EndUpdate();

                this.ActiveTreeView.Invalidate();
            }
        }

        /// <summary>
        /// Applies a precomputed icon id to each node, with the id's text as the image key. Every
        /// distinct tree view is put in update mode first, and the finally block ends update mode
        /// and repaints even if a step throws. Nodes no longer in a tree are skipped. Roots are
        /// collected without duplicates so each subtree is refreshed once.
        /// </summary>
        private void AutoAssignIcons(IReadOnlyDictionary<FolderBase, long> iconsByNode) {
            if (iconsByNode.Count == 0) {
                return;
            }

            var touchedTreeviews = iconsByNode.Keys
                .Select(node => node.TreeView)
                .Where(tree => tree != null)
                .Distinct()
                .ToList();

            foreach (var tree in touchedTreeviews) {
                tree.BeginUpdate();
            }

            try {
                var parents = new List<FolderBase>();
                foreach (var pair in iconsByNode) {
                    var node = pair.Key;
                    if (node.TreeView == null) {
                        continue;
                    }

                    var iconKey = pair.Value.ToString();
                    node.SelectedImageKey = iconKey;
                    node.ImageKey = iconKey;
                    this.TreeNodesData.AddUpdate(node, pair.Value);

                    var parent = node;
                    while (parent.Parent != null) {
                        parent = parent.Parent;
                    }
                    parents.AddUnique(parent);
                }

                this.TreeNodesData.UpdateChildNodesOf(parents);
            } finally {
                foreach (var tree in touchedTreeviews) {
                    tree.EndUpdate();
                    tree.Invalidate();
                }
            }
        }

        /// <summary>
        /// Selecting in a category tree makes it the active tree and refreshes the selected node's
        /// children. If the selection came from a different tree than the active one, the other
        /// tree's selection is cleared and the buttons are reset. Otherwise the settings buttons
        /// follow the new node.
        /// </summary>
        private void TreeViewCategories_AfterSelect(object sender, TreeViewEventArgs e) {
            // Must be computed before ActiveTreeView is reassigned below, or it would always be
            // false.
            bool updateNodes = !(object.Equals(this.CurrentCategoryInfo?.ActiveTreeView, sender));

            if (this.CurrentCategoryInfo != null)
                this.CurrentCategoryInfo.ActiveTreeView = (TreeviewAsset)sender;

            this.TreeNodesData.UpdateChildNodesOf(e.Node as FolderBase, false);

            if (updateNodes) {
                DeselectNodes(this.CurrentCategoryInfo?.TreeView);
            } else {
                this.treeSettingsPanel.UpdateButtons(e.Node);
            }
        }
        /// <summary>
        /// A selection in the main tree always clears the category tree's selection before the
        /// buttons are updated for the new node, so only one tree holds a selection.
        /// </summary>
        private void TreeViewMain_AfterSelect(object sender, TreeViewEventArgs e) {
            if (this.CurrentCategoryInfo != null)
                this.CurrentCategoryInfo.ActiveTreeView = (TreeviewAsset)sender;

            this.TreeNodesData.UpdateChildNodesOf(e.Node as FolderBase, false);

            DeselectNodes(this.CurrentCategoryInfo?.CatTreeView);

            this.treeSettingsPanel.UpdateButtons(e.Node);
        }

        /// <summary>
        /// Refreshes child data from the expanded node's root rather than the node itself, so the
        /// whole tree's data stays consistent. Drawing is suspended during the refresh, and the
        /// repaint is deferred through InvalidateDelay.
        /// </summary>
        private void TreeView_AfterExpand(object sender, TreeViewEventArgs e) {
            TreeNode root = e.Node;
            while (root.Parent != null) {
                root = root.Parent;
            }

            var treeView = (TreeView)sender;
            treeView.SuspendDrawing();

            this.TreeNodesData.UpdateChildNodesOf(root as FolderBase, false);

            treeView.ResumeDrawing(false);
            treeView.InvalidateDelay(true, 100);
        }

        /// <summary>
        /// A null tree is allowed. The settings buttons are reset either way.
        /// </summary>
        private void DeselectNodes(TreeviewAsset treeview) {
            if (treeview != null) {
                treeview.SelectedNode = null;
            }
            this.treeSettingsPanel.UpdateButtons(null);
        }
        private void TreeView_NodeMenuClick(object sender, MouseEventArgs e) {
        }

        /// <summary>
        /// The context menu is shown only for top-level nodes. A sender that is not a TreeNode, or
        /// any nested node, cancels it.
        /// </summary>
        private void TreeView_OnDisplayMenu(object sender, CancelEventArgs e) {
            e.Cancel = sender as TreeNode == null || (sender as TreeNode).Level > 0;
        }

        #endregion Methods 
    }
}
