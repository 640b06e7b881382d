/*
 * Handles the batch render and relink window's database events, layout, settings and theme.
 * Library events add a file with its shortcut attachments, or materials by way of a simulated
 * drag-and-drop, only when no earlier handler marked the event handled. When the window is shown,
 * the saved BatchSettings are copied into the option controls before the change handlers are
 * attached. From then on SettingsChanged writes each toggle back to the settings and calls
 * UpdateCollectPanel to recompute which collect, archive and find/replace controls are visible and
 * enabled. Closing saves the window bounds and settings and disposes the per-list data built by
 * SetupListView.
 */
#region

using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.Forms.WinApi;
using Prinotix.IO;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Prinotix.Proxy.Extensions;
using Prinotix.Resources.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Drawing;
using Prinotix.Manager.Settings.Proxy;
using Prinotix.Values;
using TreeView = Prinotix.Forms.TreeView;
using Prinotix.Forms.Extensions;
using Prinotix.Configuration;


#endregion

// ReSharper disable ArrangeAccessorOwnerBody

namespace Prinotix.Manager
{
    public sealed partial class BatchRenderRelink : MetroForm
    {
        /// <summary>
        /// Adds one file to the library database and attaches the event's files as shortcuts to it.
        /// The Handled flag is set at once, so any later subscriber to the same event skips it.
        /// Nothing happens when no plugin database exists or the file list is empty.
        /// </summary>
        private void MaxScript_AddToDatabase(object sender, AddToDatabaseEventArgs e)
        {
            if (e.Handled) return;
            e.Handled = true;

            var db = CommonProperties.GetProperty(Plugin)?.DataBase; //Get Library Database
            var files = e.Files.ToList();
            if (db == null || files.Count == 0)
            {
                return;
            }

            var item = new ShellListItem(e.File);
            IDataBaseItem dbItem = item;

            // An item that already has a positive database index reuses it; otherwise the file
            // name is added and the new index is used. A result that is zero, negative or null
            // skips the attach step.
            var oIndex = dbItem.DbIndex > 0 ? dbItem.DbIndex : db.AddFile(item.Name);
            if (oIndex > 0)
            {
                dbItem.DbIndex = oIndex.Value;
                // The stored gallery is used when MaxScript.OnCanImportBitmap rejects the item's
                // first gallery entry, which may be null when the item has no gallery.
                var useStoredGallery = !MaxScript.OnCanImportBitmap(item.ItemData.GetGallery()
                    ?.FirstOrDefault());
                db.AddAttachShortCuts(dbItem, files, useStoredGallery);
            }
        }


        /// <summary>
        /// Adds material files to a material library by running the same code path as a drop onto a
        /// list item. Files whose ShellListItem cannot be built are logged and left out, and the
        /// rest are still processed.
        /// </summary>
        private void MaxScript_AddMaterialsToDatabase(object sender, AddMaterialsToDatabaseEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            e.Handled = true;
            if (CommonProperties.GetProperty(Plugin)?.DataBase == null) //Get Library Database
            {
                return;
            }

            var listSource = new List<ListViewItem>();
            foreach (var file in e.Files)
            {
                try
                {
                    var item = new ShellListItem(file);
                    listSource.Add(item);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex);
                }
            }

            // The material library and the parsed items are packed into DragData, so the Materials
            // drag-drop handler can treat them like dragged list items.
            var materialLibrary = (FolderBase) e.MaterialLibrary;
            var dd = new DragData(materialLibrary, listSource, true);

            var xFormHandler = ListViewDragDropHandler.GetDragDropHandler(this, null,
                TreeViewType.Materials, dd);

            if (xFormHandler == null) return;
            // The drop is carried out only when the parent item is a ListItemBase; with any other
            // parent the materials are not added.
            if (!(e.ParentItem is ListItemBase li)) return;

            xFormHandler.DragToTargetItem(DragAction.Drop, li);
        }

        /// <summary>
        /// Loads the settings from _batchConfigFile on first access and returns that same instance
        /// afterwards, so every change made through this form lands in one object.
        /// </summary>
        public BatchSettings BatchSettings
        {
            get
            {
                if (_batchSettings == null) _batchSettings = BatchSettings.Load(_batchConfigFile);
                return _batchSettings;
            }
        }
        private void BatchRenderRelink_SizeChanged(object sender, EventArgs e)
        {
            // Skipped while hidden; RenderThumbnail_Shown calls BatchSplitSizeChanged itself once
            // the window is up.
            if (Visible) BatchSplitSizeChanged();
        }

        /// <summary>
        /// Splits the bottom pane at two thirds of its height and the top pane at one third. For
        /// example, a client height of 600 gives six = 200, so the bottom splitter goes to 400 and
        /// the top splitter to 200. A collapsed second panel leaves its splitter where it is.
        /// </summary>
        private void BatchSplitSizeChanged()
        {
            try
            {
                SuspendLayout();
                double six = splitContainerBottom.ClientSize.Height / (double) 3;
                if (!splitContainerBottom.Panel2Collapsed)
                {
                    if (!chkIncludeModels.Checked | !chkIncludeMaterials.Checked)
                        // only one like model or material = one 1
                        splitContainerBottom.SplitterDistance = (int) (six * 2);
                    else
                        splitContainerBottom.SplitterDistance = (int) (six * 2);
                }

                // Errors from setting a splitter distance, such as a value outside the range the
                // SplitContainer allows, are swallowed by the catch, and layout still resumes
                // below.
                if (!splitContainerTop.Panel2Collapsed) splitContainerTop.SplitterDistance = (int) six;
            }
            catch
            {
                // ignored
            }

            ResumeLayout(false);
            PerformLayout();
            // Each folder list grows by one pixel after every resize, so its width changes and it
            // gets a resize of its own.
            MaterialFolders.Width = MaterialFolders.Width + 1;
            ModelFolders.Width = ModelFolders.Width + 1;
            IesFolders.Width = IesFolders.Width + 1;
        }


        /// <summary>
        /// Detaches this form from events on other objects before the handle is gone, so they no
        /// longer call into it. SettingsBase_AfterCreateSettings is removed from both
        /// AfterLoadSettings and AfterCreateSettings.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            MaxScript.AddtoBatchRenderRelink -= MaxScript_AddtoBatchRenderRelink;
            ColorTheme.ThemeChanged -= ColorTheme_ThemeChanged;
            SettingsBase.AfterLoadSettings -= SettingsBase_AfterCreateSettings;
            SettingsBase.AfterCreateSettings -= SettingsBase_AfterCreateSettings;
            PreferencesForm.BeforePreferencesOpen -= PreferencesForm_BeforePreferencesOpen;
            PreferencesForm.AfterPreferencesClose -= PreferencesForm_AfterPreferencesClose;
            MaxScript.AddToGalleryDatabase -= MaxScript_AddToDatabase;
            base.OnHandleDestroyed(e);
        }

        private void RenderThumbnail_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // When the window is maximized or minimized, RestoreBounds holds its normal-state
                // size and location, so the saved values are the ones for a normal window.
                var bounds = WindowState != FormWindowState.Normal
                    ? RestoreBounds
                    : Bounds;
                BatchSettings.FilePathFinder.FormSize = bounds.Size;
                BatchSettings.FilePathFinder.FormLocation = bounds.Location;
                SaveSettings();

                // The batch list types come from SetupListView. Any of them that is null is
                // skipped. An exception here is logged, and the close is still written to the log.
                foreach (var batchType in _batchListTypes.Values)
                {
                    if (batchType != null) batchType.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
            }

            Logging.Instance.Info("Close " + Text + " " + e.CloseReason + Environment.NewLine);
        }

        private void RenderThumbnail_Shown(object sender, EventArgs e)
        {
            chkIncludeModels.Checked = chkIncludeIES.Checked = chkIncludeMaterials.Checked = true;
            RenderBatchCheckBox.Checked = true;
            InitPostScript();
            CheckBoxEnableBatchAssetTracking.Checked = BatchSettings.BatchMode.EnableRelinkBatch;
            CheckBoxBatchSearchRelink.Checked = BatchSettings.BatchMode.BatchSearch;
            // Find/replace is loaded as on only when search-relink is off, which keeps the two
            // options apart.
            CheckBoxBatchFindReplace.Checked = !CheckBoxBatchSearchRelink.Checked && BatchSettings.BatchMode.FindReplace;
            edtFindText.Text = BatchSettings.BatchMode.FindText;
            edtReplace.Text = BatchSettings.BatchMode.ReplaceText;
            chkIgnoreCase.Checked = BatchSettings.BatchMode.FindReplaceIgnoreCase;
            BatchFastRelink.Checked = BatchSettings.BatchMode.BatchUseMetadata;
            BatchCollectFiles.Checked = BatchSettings.BatchMode.BatchCollect;
            CheckBoxBatchCollectSearchInSubDirs.Checked = BatchSettings.BatchMode.BathSearchInSubDirs;
            BatchArchiveFiles.Checked = BatchSettings.BatchMode.BatchArchive;
            var archivePathClean = string.Empty;
            // Builds a variant of the saved archive path that ends in exactly one "<FileName>"
            // part. For example, "C:\Archive\<filename>\" loses the token regardless of case,
            // becomes "C:\Archive\" after the trailing separator is trimmed, and then gets
            // "\<FileName>" appended.
            if (!string.IsNullOrWhiteSpace(BatchSettings.BatchMode.BatchArchivePath))
                archivePathClean = Regex.Replace(BatchSettings.BatchMode.BatchArchivePath,
                    Regex.Escape(@"<FileName>"), string.Empty,
                    RegexOptions.IgnoreCase).TrimEnd(Path.DirectorySeparatorChar) +
                                   $"\\{@"<FileName>"}";
            var textBoxSource = new List<string>
            {
                @"<FilePath>",
                @"<FileName>",
                $"{@"<FilePath>"}\\{@"<FileName>"}",
                BatchSettings.BatchMode.BatchArchivePath,
                archivePathClean
            };
            // Duplicates are removed ignoring case, and empty entries, such as a saved path that
            // is unset, are dropped before the combo box is filled.
            textBoxSource = textBoxSource.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            textBoxSource.RemoveAll(string.IsNullOrWhiteSpace);
            textBoxArchivePath.Items.AddRange(textBoxSource.ToArray());
            textBoxArchivePath.Text = BatchSettings.BatchMode.BatchArchivePath;
            chkIncludeMaterials.CheckedChanged += SettingsChanged;
            chkIncludeModels.CheckedChanged += SettingsChanged;
            chkIncludeIES.CheckedChanged += SettingsChanged;
            CheckBoxEnableBatchAssetTracking.CheckedChanged += SettingsChanged;
            BatchCollectFiles.CheckedChanged += SettingsChanged;
            BatchArchiveFiles.CheckedChanged += SettingsChanged;
            CheckBoxBatchSearchRelink.CheckedChanged += SettingsChanged;
            CheckBoxBatchFindReplace.CheckedChanged += SettingsChanged;
            CheckBoxBatchSearchRelink.Click += CheckBoxBatchSearchRelink_Click;
            CheckBoxBatchFindReplace.Click += CheckBoxBatchFindReplace_Click;
            btnCopyText.Click += BtnCopyText_Click;
            BatchFastRelink.CheckedChanged += SettingsChanged;
            CheckBoxBatchCollectSearchInSubDirs.CheckedChanged += SettingsChanged;
            RenderBatchCheckBox.CheckedChanged += SettingsChanged;
            SkipExistingImages.CheckedChanged += SettingsChanged;
            RenderBatchCheckBox.Checked = BatchSettings.BatchMode.EnableRenderBatch;
            SkipExistingImages.Checked = BatchSettings.BatchMode.SkipExistingImages;
            UpdateCollectPanel();
            IncludeSubFolders.Checked = BatchSettings.BatchMode.IncludeSubFolder;
            IncludeSubFolders.CheckedChanged += SettingsChanged;
            SetupListView();

            foreach (var batchType in _batchListTypes.Values)
            {
                batchType.UpdateList();
            }

            // Calling SettingsChanged directly for these three boxes applies their group-box
            // enabling once. They were set before their handlers existed, so no change event ran
            // for them.
            BatchSplitSizeChanged();
            SettingsChanged(IncludeSubFolders, EventArgs.Empty);
            SettingsChanged(chkIncludeModels, EventArgs.Empty);
            SettingsChanged(chkIncludeMaterials, EventArgs.Empty);
            // Attached last, so setting textBoxArchivePath.Text above does not run the
            // archive-path handler.
            btnSetArchivePath.Click += BtnSetArchivePath_Click;
            textBoxArchivePath.TextChanged += TextBoxArchivePath_TextChanged;
        }

        /// <summary>
        /// Recomputes the collect, archive and find/replace area from the current checkbox states.
        /// The asset-tracking checkbox is the master switch: while it is off, its sub-options are
        /// disabled and the collect panel is hidden.
        /// </summary>
        private void UpdateCollectPanel()
        {
            panelMainTop.SuspendDrawing();
            BatchCollectFiles.Enabled = CheckBoxBatchSearchRelink.Enabled = BatchFastRelink.Enabled =
               CheckBoxBatchFindReplace.Enabled = BatchArchiveFiles.Enabled =  CheckBoxEnableBatchAssetTracking.Checked;

            CheckBoxBatchCollectSearchInSubDirs.Enabled = CheckBoxBatchSearchRelink.Checked &&
                                                          CheckBoxEnableBatchAssetTracking.Checked;

            findReplacePanel.Visible = CheckBoxBatchFindReplace.Checked &&
                                       CheckBoxEnableBatchAssetTracking.Checked;
            if (findReplacePanel.Visible) MinimumSize = new Size(panelCollectRightParent.Width + 40, 710);

            collectPanel.SuspendLayout();
            // The collect-path controls appear only for collecting without archiving. CollectLabel
            // is reassigned just below so that it also shows in archive mode.
            CollectPathTextBox.Visible = CollectLabel.Visible = SetRelativePath.Visible = CollectSubFolder.Visible = LabelMapDir.Visible = SetPath.Visible =
           BatchArchiveFiles.Checked == false && BatchCollectFiles.Checked;
            btnSetArchivePath.Visible = textBoxArchivePath.Visible = BatchArchiveFiles.Checked;
            CollectLabel.Visible = BatchCollectFiles.Checked || BatchArchiveFiles.Checked;
            if (BatchArchiveFiles.Checked) CollectLabel.Text = @"Target path:";
            else CollectLabel.Text = @"Collect path:";
            // Archiving and collecting are exclusive: while archive is checked, the collect
            // checkbox cannot be changed.
            BatchCollectFiles.Enabled = !BatchArchiveFiles.Checked && CheckBoxEnableBatchAssetTracking.Checked;
            collectPanel.Visible = (CheckBoxEnableBatchAssetTracking.Checked) && (CheckBoxBatchSearchRelink.Checked
                                   || BatchCollectFiles.Checked || BatchArchiveFiles.Checked);
            if (collectPanel.Visible) MinimumSize = new Size(panelCollectRightParent.Width + 40, 710);
            else MinimumSize = new Size(panelCollectRightParent.Width + 40, 562);

            if (collectPanel.Visible)
            {
                SearchDirsGrid.Visible = SearchDirLabel.Visible = CheckBoxBatchSearchRelink.Checked;
               
                collectPanel.panelCollectTextBox.Visible = BatchCollectFiles.Checked || BatchArchiveFiles.Checked;
                collectPanel.textBoxCollectPath.Width = collectPanel.btnSetCollectPath.Location.X - 1;
                // The panel keeps its full default height when search-relink and a collect or
                // archive target are both on. Without search-relink it shrinks by the
                // search-directory label and grid. Without a target it shrinks by the path
                // text-box row.
                if ((CheckBoxBatchSearchRelink.Checked && (BatchCollectFiles.Checked || BatchArchiveFiles.Checked)))
                    collectPanel.Height = _collectPanelDefaultHeight;
                else if (!CheckBoxBatchSearchRelink.Checked)
                    collectPanel.Height = _collectPanelDefaultHeight - (SearchDirLabel.Height + SearchDirsGrid.Height);
                else if (!BatchCollectFiles.Checked && !BatchArchiveFiles.Checked)
                    collectPanel.Height = _collectPanelDefaultHeight - collectPanel.panelCollectTextBox.Height;
            }

            // Start needs at least one asset type and at least one action: asset tracking,
            // find/replace or batch rendering.
            ButtonStart.Enabled = (chkIncludeIES.Checked || chkIncludeModels.Checked || chkIncludeMaterials.Checked) &&
                                  (CheckBoxEnableBatchAssetTracking.Checked || CheckBoxBatchFindReplace.Checked ||
                                   RenderBatchCheckBox.Checked);
            panelMainTop.ResumeDrawing();

            collectPanel.ResumeLayout(false);
            collectPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Applies one checkbox change to BatchSettings and to the dependent controls. It compares
        /// the sender against each control, so it can also be called directly with a control and
        /// EventArgs.Empty. The first group also refreshes the collect panel first.
        /// </summary>
        private void SettingsChanged(object sender, EventArgs e)
        {
            this.SuspendDrawing();
            if (sender.Equals(CheckBoxEnableBatchAssetTracking) || sender.Equals(BatchCollectFiles)
                || sender.Equals(BatchArchiveFiles)
                || sender.Equals(CheckBoxBatchSearchRelink) || sender.Equals(CheckBoxBatchFindReplace))
            {
                UpdateCollectPanel();
                if (sender.Equals(CheckBoxEnableBatchAssetTracking))
                {
                    // Turning asset tracking on shows the demo message, and the box is then forced
                    // off. Going from checked to unchecked raises CheckedChanged, which runs this
                    // handler once more with the box off.
                    if (CheckBoxEnableBatchAssetTracking.Checked)
                        MessageBox.Show(this, "Not supported in Demo", "Demo");
                    CheckBoxEnableBatchAssetTracking.Checked = false;

                    PostScriptEnable();
                }
                else if (sender.Equals(BatchCollectFiles))
                {
                    BatchSettings.BatchMode.BatchCollect = BatchCollectFiles.Checked;
                }
                else if (sender.Equals(BatchArchiveFiles))
                {
                    BatchSettings.BatchMode.BatchArchive = BatchArchiveFiles.Checked;
                }
                else if (sender.Equals(CheckBoxBatchSearchRelink))
                {
                    BatchSettings.BatchMode.BatchSearch = CheckBoxBatchSearchRelink.Checked;
                }
                else if (sender.Equals(CheckBoxBatchFindReplace))
                {
                    BatchSettings.BatchMode.FindReplace = CheckBoxBatchFindReplace.Checked;
                }
            }

            if (sender.Equals(CheckBoxBatchCollectSearchInSubDirs))
            {
                BatchSettings.BatchMode.BathSearchInSubDirs = CheckBoxBatchCollectSearchInSubDirs.Checked;
            }
            else if (sender.Equals(SkipExistingImages))
            {
                BatchSettings.BatchMode.SkipExistingImages = SkipExistingImages.Checked;
            }
            else if (sender.Equals(RenderBatchCheckBox))
            {
                BatchSettings.BatchMode.EnableRenderBatch = RenderBatchCheckBox.Checked;
                // Rendering on or off also changes which IES and render controls are enabled, and
                // what PostScriptEnable sets.
                RenderBatchCheckChanged(BatchSettings.BatchMode.EnableRenderBatch);
                PostScriptEnable();
            }
            else if (sender.Equals(IncludeSubFolders))
            {
                BatchSettings.BatchMode.IncludeSubFolder = IncludeSubFolders.Checked;
            }
            else if (sender.Equals(BatchFastRelink))
            {
                BatchSettings.BatchMode.BatchUseMetadata = BatchFastRelink.Checked;
            }
            else if (sender.Equals(chkIncludeModels))
            {
                groupBoxModel.Enabled = chkIncludeModels.Checked;
            }
            else if (sender.Equals(chkIncludeMaterials))
            {
                groupBoxMaterial.Enabled = chkIncludeMaterials.Checked;
            }
            else if (sender.Equals(chkIncludeIES))
            {
                groupBoxIES.Enabled = chkIncludeIES.Checked;
            }

            this.ResumeDrawing();
        }


        private void BtnCopyText_Click(object sender, EventArgs e)
        {
            edtReplace.Text = edtFindText.Text;
        }

        /// <summary>
        /// Checking find/replace unchecks search-relink with both handlers detached, so clearing
        /// the other box does not run SettingsChanged for it. The clicked box is then processed
        /// once here.
        /// </summary>
        private void CheckBoxBatchFindReplace_Click(object sender, EventArgs e)
        {
            if (CheckBoxBatchFindReplace.Checked)
            {
                CheckBoxBatchSearchRelink.CheckedChanged -= SettingsChanged;
                CheckBoxBatchFindReplace.CheckedChanged -= SettingsChanged;
                CheckBoxBatchSearchRelink.Checked = false;
                CheckBoxBatchSearchRelink.CheckedChanged += SettingsChanged;
                CheckBoxBatchFindReplace.CheckedChanged += SettingsChanged;
            }

            SettingsChanged(sender, e);
        }

        /// <summary>
        /// Works like the find/replace click handler in reverse: checking search-relink clears
        /// find/replace with no change event, then processes the clicked box.
        /// </summary>
        private void CheckBoxBatchSearchRelink_Click(object sender, EventArgs e)
        {
            if (CheckBoxBatchSearchRelink.Checked)
            {
                CheckBoxBatchSearchRelink.CheckedChanged -= SettingsChanged;
                CheckBoxBatchFindReplace.CheckedChanged -= SettingsChanged;
                CheckBoxBatchFindReplace.Checked = false;
                CheckBoxBatchSearchRelink.CheckedChanged += SettingsChanged;
                CheckBoxBatchFindReplace.CheckedChanged += SettingsChanged;
            }

            SettingsChanged(sender, e);
        }

        /// <summary>
        /// Render-related controls follow the batch-render state. The IES group is first set to the
        /// state, and then enabled only when the IES checkbox is also checked. Start needs an asset
        /// type plus either asset tracking or rendering.
        /// </summary>
        private void RenderBatchCheckChanged(bool state)
        {
            SkipExistingImages.Enabled = RenderSettingsButton.Enabled =
                groupBoxIES.Enabled = chkIncludeIES.Enabled = state;
            ButtonStart.Enabled = (chkIncludeIES.Checked | chkIncludeModels.Checked | chkIncludeMaterials.Checked) &
                                  (CheckBoxEnableBatchAssetTracking.Checked | state);
            groupBoxIES.Enabled = state && chkIncludeIES.Checked;
        }


        #region Form Methods

        /// <summary>
        /// Lets the caption area behave like a title bar. A left double-click toggles between
        /// maximized and normal. A single click releases the mouse capture and sends
        /// WM_NCLBUTTONDOWN with HTCAPTION, so Windows starts a normal window drag. A maximized
        /// window is not dragged.
        /// </summary>
        private void CaptionMessage(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                User32.ReleaseCapture();
                if (e.Clicks == 2)
                {
                    WindowState = WindowState != FormWindowState.Maximized
                        ? FormWindowState.Maximized
                        : FormWindowState.Normal;
                    return;
                }

                if (e.Clicks == 1 && WindowState != FormWindowState.Maximized)
                {
                    User32.SendMessage(Handle, (int) Wm.WmNclbuttondown, (int) Wm.HtCaption, 0);
                }
            }
        }
        #endregion


        private void ColorTheme_ThemeChanged(object sender, EventArgs e)
        {
            SetInterfaceColor();
        }

        /// <summary>
        /// Applies the current color theme to the form, its menus and its arrow button. The
        /// ThemeChanged handler is removed first and added again at the end, which leaves exactly
        /// one subscription and keeps this method from re-entering through it while colors are
        /// applied.
        /// </summary>
        private void SetInterfaceColor()
        {
            ColorTheme.ThemeChanged -= ColorTheme_ThemeChanged;
            var arrowImage = Prinotix.Resources.Properties.Resources.arrow;
            ColorTheme.SetColor(this);
            // In the dark theme the arrow bitmap is inverted before it is used as the button
            // background.
            if (ColorTheme.UseDarkTheme) ImageUtils.Invert(arrowImage);
            BatchContextMenu.Renderer =
                contextMenuStrip3dExtension.Renderer = contextMenuStripLevel.Renderer = ColorTheme.GetToolStripRenderer();
            button3dExtension.BackColor = BackColor;
            customizeToolStripMenuItem.BackColor = BackColor;
            button3dExtension.BackgroundImage = arrowImage;
            ColorTheme.UpdateContextMenuColor(contextMenuStrip3dExtension);
            closeItem.BackColor = BackColor;
            closeItem.ForeColor = ForeColor;
            UseDarkTheme = ColorTheme.UseDarkTheme;


            ColorTheme.ThemeChanged += ColorTheme_ThemeChanged;
            // The theme in use is stored in the preferences, so it is saved together with the
            // other batch settings.
            BatchSettings.Preferences.UseDarkTheme = ColorTheme.UseDarkTheme;
        }


        /// <summary>
        /// Creates the BatchlistType objects for the System, Materials and Files views, keyed by
        /// TreeViewType. RenderThumbnail_Shown updates them, the close handler disposes them, and
        /// each call replaces the dictionary with a new one.
        /// </summary>
        private void SetupListView()
        {
            _batchListTypes = new Dictionary<TreeViewType, BatchlistType>(); //Holds the ListView type data of each ListView
            ModelFolders.SelectByKeyBoard = true;
            MaterialFolders.SelectByKeyBoard = true;
            IesFolders.SelectByKeyBoard = true;
            var folderList = new BatchlistType(TreeViewType.System, this);
            var materialList = new BatchlistType(TreeViewType.Materials, this);
            var otherList = new BatchlistType(TreeViewType.Files, this);

            _batchListTypes.Add(TreeViewType.System, folderList);
            _batchListTypes.Add(TreeViewType.Materials, materialList);
            _batchListTypes.Add(TreeViewType.Files, otherList);
            // The horizontal scrollbars of the three folder lists are hidden through the native
            // list-view API.
            ListViewApi.ShowScrollBar(ModelFolders.Handle, false,
                ScrollOrientation.HorizontalScroll);
            ListViewApi.ShowScrollBar(MaterialFolders.Handle, false,
                ScrollOrientation.HorizontalScroll);
            ListViewApi.ShowScrollBar(IesFolders.Handle, false,
                ScrollOrientation.HorizontalScroll);
        }
    }
}
