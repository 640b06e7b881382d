// The batch render and relink window's settings (BatchSettings.Relink, ProcessCategory by AssetCategory),
// texts, load and close, run and log, batch lists, model extensions and their menus' handlers.
namespace Prinotix.Manager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Prinotix.Classes.Extensions;
    using Prinotix.Configuration;
    using Prinotix.Forms;
    using Prinotix.Forms.Extensions;
    using Prinotix.Forms.VisualStyles;
    using Prinotix.Forms.WinApi;
    using Prinotix.IO;
    using Prinotix.IO.Shell;
    using Prinotix.Manager.Finder;
    using Prinotix.Manager.Forms;
    using Prinotix.MaxLayers;
    using Prinotix.MaxOps;
    using Prinotix.Proxy;
    using Prinotix.Settings;
    using Prinotix.WinApi.Window;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    public sealed partial class BatchRenderRelink : MetroForm
    {
        /// <summary>
        /// The batch settings are read on first use from the batch config file and kept until
        /// ReloadBatchSettings drops them.
        /// </summary>
        private BatchSettings Settings => _batchSettings ??= BatchSettings.Load(_batchConfigFile);

        /// <summary>
        /// Asked of the extensions manager on every read. It is read inside loops below, so each
        /// read yields a fresh list.
        /// </summary>
        private List<string> DefaultModelsExtensions => BatchRelink.ExtensionsManager.GetDefaultModelsExtensions(true);

        /// <summary>
        /// The next read of Settings loads the batch config file again. Any change held only in the
        /// dropped object is lost unless it was saved first.
        /// </summary>
        private void ReloadBatchSettings()
        {
            _batchSettings = null;
        }

        /// <summary>
        /// Controls that show the same text are set in one statement. The menus and the tab strip
        /// therefore always agree.
        /// </summary>
        private void ApplyLocalization()
        {
            groupBoxModel.Text = Resources.BatchRelink_3DModelsColon;
            groupBoxMaterial.Text = Resources.BatchRelink_MaterialLibrariesColon;
            tabPage3DModels.Text = Resources.BatchRelink_3dModelsCheckbox;
            tabPageMaterialLibraries.Text = Resources.BatchRelink_MaterialLibrariesTab;
            AddModelsFolder.Text = AddMaterialsFolder.Text = Resources.BatchRelink_AddFolder;
            AddModelFiles.Text = AddMaterialFiles.Text = Resources.BatchRelink_AddFiles;
            BatchMenuItemExpandFolder.Text = Resources.BatchRelink_ExpandToFolders;
            BatchMenuItemExpandFiles.Text = Resources.BatchRelink_ExpandToFiles;
            allunlimitedDethToolStripMenuItem.Text = Resources.BatchRelink_AllUnlimitedDepth;
            currentDirsOnlyToolStripMenuItem.Text = Resources.BatchRelink_CurrentDirsOnly;
            // Each depth item shows the shared format string filled with its level number: 1, 2 or
            // 3.
            levelsToolStripMenuItem1.Text = string.Format(Resources.BatchRelink_LevelsCountFormat, 1);
            levelsToolStripMenuItem2.Text = string.Format(Resources.BatchRelink_LevelsCountFormat, 2);
            levelsToolStripMenuItem3.Text = string.Format(Resources.BatchRelink_LevelsCountFormat, 3);
            BatchMenuItemRemove.Text = Resources.BatchRelink_RemoveFromList;
            BatchMenuItemLoad.Text = Resources.BatchRelink_LoadFile;
            CheckBoxProcessSubFolders.Text = Resources.BatchRelink_ProcessSubfolders;
            logFileMenuItem.Text = Resources.BatchRelink_Logging;
            keepALogFileMenuItem.Text = Resources.BatchRelink_EnableLogging;
            openLogDirectoryMenuItem.Text = Resources.BatchRelink_ViewLogs;
            useDarkThemeToolStripMenuItem.Text = Resources.BatchRelink_UseDarkTheme;
            renderSettingsToolStripMenuItem.Text = RenderSettingsButton.Text = Resources.BatchRelink_RenderSettings;
            preferencesToolStripMenuItem.Text = Resources.BatchRelink_Preferences;
            VideoTutorsMenuItem.Text = Resources.BatchRelink_VideoTutorials;
            ActivateMenuItem.Text = Resources.BatchRelink_Activation;
            SupportRequestMenuItem.Text = Resources.BatchRelink_CreateSupportRequest;
            ChekUpdateMenuItem.Text = Resources.BatchRelink_CheckForUpdates;
            AboutMenuItem.Text = Resources.BatchRelink_About;
            checkBoxRenderOverwrite.Text = Resources.BatchRelink_OverwriteExistingThumbnails;
            checkBoxEnableBatchRender.Text = Resources.BatchRelink_BatchRenderCheckbox;
            ExecuteScriptButton.Text = Resources.BatchRelink_ExecuteNow;
            EditScriptButton.Text = Resources.BatchRelink_EditEllipsis;
            SetScriptFileButton.Text = Resources.BatchRelink_FileEllipsis;
            UseScriptCheckBox.Text = Resources.BatchRelink_ScriptColon;
            groupBoxIncludeAssetTypes.Text = Resources.BatchRelink_IncludeColon;
            chkIncludeModels.Text = Resources.BatchRelink_3dModelsCheckbox;
            chkIncludeMaterials.Text = Resources.BatchRelink_MaterialLibrariesTab;
            checkBoxFastMode.Text = Resources.BatchRelink_FastMode;
            CheckBoxEnableBatchAssetTracking.Text = Resources.BatchRelink_BatchAssetTracking;
            findReplaceGroupBox.Text = Resources.BatchRelink_FindReplaceGroup;
            findLabel.Text = Resources.BatchRelink_FindColon;
            replaceLabel.Text = Resources.BatchRelink_ReplaceColon;
            toolTip1.SetToolTip(button3dExtension, Resources.BatchRelink_3dModelExtensionsTooltip);
        }

        #region Form

        private void RenderThumbnail_Load(object sender, EventArgs e)
        {
            // Without a licence, asset tracking is switched off in the settings before the
            // checkbox below reads it. The tracking checkbox then opens unchecked.
            if (!DragDropTarget.GetLicenseInfo(Plugin))
            {
                Settings.Relink.EnableAssetTracking = false;
            }

            ModelFolders.SelectByKeyBoard = true;
            MaterialFolders.SelectByKeyBoard = true;
            // Building each list manager wires its buttons and reads its included state from
            // ProcessCategory. Until this runs, _batchListTypes is null, which the closing, tab
            // and script-event handlers allow for.
            _batchListTypes = new Dictionary<AssetCategory, BatchlistType>
            {
                { AssetCategory.Model, new BatchlistType(AssetCategory.Model, this) },
                { AssetCategory.Materials, new BatchlistType(AssetCategory.Materials, this) },
            };

            CheckBoxEnableBatchAssetTracking.Checked = Settings.Relink.EnableAssetTracking;
            checkBoxFastMode.Checked = Settings.Relink.UseMetadata;
            collectPanel.CheckBoxSearchRelink.Checked = Settings.Relink.EnableSearchRelink;
            // Search relink wins over find and replace: if both are stored as on, only search
            // relink opens checked.
            collectPanel.CheckBoxFindReplace.Checked = !collectPanel.CheckBoxSearchRelink.Checked && Settings.Relink.EnableFindReplace;
            collectPanel.CheckBoxCollectFiles.Checked = Settings.Relink.EnableCollect;
            collectPanel.CheckBoxArchiveFiles.Checked = Settings.Relink.EnableArchive;
            collectPanel.CheckboxProcessxRefs.Checked = Settings.Relink.ProcessXref;
            collectPanel.checkBoxRelocateLinks.Checked = Settings.Relink.EnableRelocateLinks;
            collectPanel.CheckBoxSearchInSubDirs.Checked = Settings.Relink.SearchInSubDirs;
            edtFindText.Text = Settings.Relink.FindText;
            edtReplace.Text = Settings.Relink.ReplaceText;
            chkIgnoreCase.Checked = Settings.Relink.FindReplaceIgnoreCase;
            CheckBoxProcessSubFolders.Checked = Settings.ProcessSubFolders;
            checkBoxEnableBatchRender.Checked = Settings.EnableRender;
            checkBoxRenderOverwrite.Checked = Settings.OverwriteExistingImages;
            UseScriptCheckBox.Checked = Settings.PostOpenScriptEnable;
            ScriptTextBox.Text = Settings.PostOpenScript;

            // These handlers are attached after the controls are filled, so loading the values
            // above does not write them straight back into Settings.
            btnCopyText.Click += BtnCopyText_Click;
            CheckBoxProcessSubFolders.CheckedChanged += (_, _) => Settings.ProcessSubFolders = CheckBoxProcessSubFolders.Checked;
            checkBoxEnableBatchRender.CheckedChanged += (_, _) => Settings.EnableRender = checkBoxEnableBatchRender.Checked;
            checkBoxRenderOverwrite.CheckedChanged += (_, _) => Settings.OverwriteExistingImages = checkBoxRenderOverwrite.Checked;
            UseScriptCheckBox.CheckedChanged += (_, _) => Settings.PostOpenScriptEnable = UseScriptCheckBox.Checked;
            ScriptTextBox.TextChanged += (_, _) => Settings.PostOpenScript = ScriptTextBox.Text;
            ExecuteScriptButton.Click += ScriptButton_Click;
            EditScriptButton.Click += ScriptButton_Click;
            SetScriptFileButton.Click += ScriptButton_Click;

            // Each list is filled from BatchFilesList.ini, and every entry takes its stored
            // checked state.
            foreach (var batchType in _batchListTypes.Values)
            {
                batchType.UpdateList();
            }

            _opened = true;
        }

        private void RenderThumbnail_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // When the window is maximized or minimized, RestoreBounds holds its normal size
                // and place. These are what get stored for the next opening.
                var bounds = WindowState != FormWindowState.Normal ? RestoreBounds : Bounds;
                Settings.FormSettings.FormSize = bounds.Size;
                Settings.FormSettings.FormLocation = bounds.Location;
                SaveSettings();

                // The lists may never have been built if Load did not run, so a null collection is
                // treated as empty.
                foreach (var batchType in _batchListTypes?.Values ?? Enumerable.Empty<BatchlistType>())
                {
                    batchType?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // A failure while saving or disposing is only logged. Closing goes on, and the
                // event handlers below are still detached.
                Logging.Instance.Error(ex);
            }

            // Detached here so the closed window no longer reacts to the host's events or to the
            // preferences dialog.
            MaxScript.AddtoBatchRenderRelink -= MaxScript_AddtoBatchRenderRelink;
            PreferencesForm.BeforePreferencesOpen -= PreferencesForm_BeforePreferencesOpen;
            PreferencesForm.AfterPreferencesClose -= PreferencesForm_AfterPreferencesClose;
            Logging.Instance.Info("Close " + Text + " " + e.CloseReason + Environment.NewLine);
        }

        private void FlatTabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A list fits its column only while it is visible, so the list of the tab just shown
            // is fitted now.
            foreach (var batchType in _batchListTypes?.Values ?? Enumerable.Empty<BatchlistType>())
            {
                // Every list is asked to fit. The hidden one returns at once because
                // List_SizeChanged skips invisible lists.
                batchType.FitColumn();
            }
        }

        /// <summary>
        /// Lets a custom caption area drag and maximize the borderless form; only the left button
        /// does anything.
        /// </summary>
        private void CaptionMessage(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // Capture is released first, so that the simulated caption click below starts the
            // system's own window move.
            User32.ReleaseCapture();
            if (e.Clicks == 2)
            {
                // A double click toggles between maximized and normal.
                WindowState = WindowState != FormWindowState.Maximized ? FormWindowState.Maximized : FormWindowState.Normal;
                return;
            }

            if (e.Clicks == 1 && WindowState != FormWindowState.Maximized)
            {
                // Posting WM_NCLBUTTONDOWN with HTCAPTION makes Windows move the form as if its
                // title bar were dragged. A maximized form is not moved.
                User32.SendMessage(Handle, (int)Wm.WmNclbuttondown, (int)Wm.HtCaption, 0);
            }
        }

        /// <summary>
        /// The post-open script's buttons: Execute runs it in the host (PostScriptTest), Edit opens it in the host's
        /// editor, File picks it. Execute and Edit need the file to exist.
        /// </summary>
        private void ScriptButton_Click(object sender, EventArgs e)
        {
            if (sender == SetScriptFileButton)
            {
                using var fd = new OpenFileDialog { Filter = @"Maxscript file (*.ms)|*.ms|Encrypted maxscript file (*.mse)|*.mse", RestoreDirectory = true };
                // The dialog opens in the folder of the script already named, when that file
                // exists.
                if (FileEx.Exists(ScriptTextBox.Text))
                    fd.InitialDirectory = AssetPath.GetDirectoryName(ScriptTextBox.Text);
                if (fd.ShowDialog(this) == DialogResult.OK && File.Exists(fd.FileName))
                    ScriptTextBox.Text = fd.FileName;
                return;
            }

            if (!FileEx.Exists(ScriptTextBox.Text))
            {
                MessageBox.Show(this, "File doesn't exist", @"Maxscript", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // The path goes through GetSafePath before it is placed inside a MAXScript string
            // literal.
            var script = MaxScript.GetSafePath(ScriptTextBox.Text);
            // Execute calls PostScriptTest with the path. Edit opens the file in the host's
            // editor, inside try/catch, so a MAXScript error there is swallowed.
            MaxScript.OnExecuteMaxScript(sender == ExecuteScriptButton ? $"PostScriptTest \"{script}\";" : $"try (edit (\"{script}\"))catch()", Plugin);
        }

        private void BtnCopyText_Click(object sender, EventArgs e)
        {
            // Copies the find text into the replace box, as a starting point for editing.
            edtReplace.Text = edtFindText.Text;
        }

        #endregion

        #region Batch

        /// <summary>
        /// Runs the batch over the checked lists: for each included type the files are relinked
        /// (asset tracking) and then rendered. A stop from the before-hook or from any step skips
        /// the later steps. The log, the after-hook and the settings reload run in every case.
        /// </summary>
        private void ButtonStart_Click(object sender, EventArgs e)
        {
            // Settings are saved before the run, and the before-hook sees them.
            SaveSettings();

            var cancel = new CancelEventArgs();
            MaxScript.OnBeforeRenderRelink(this, cancel);
            // A cancel from the before-hook sets the stop flag. Every list is then skipped, but
            // the finally block still runs.
            _stopProcess = cancel.Cancel;
            _startTime = DateTime.Now;

            Cursor.Current = Cursors.WaitCursor;
            // -1 searches at full depth, as in the expand menu; 0 is passed when processing
            // subfolders is off.
            var searchLevel = CheckBoxProcessSubFolders.Checked ? -1 : 0;
            var logs = new List<StringBuilder>();
            panelProgress.Visible = true;
            try
            {
                foreach (var batchType in _batchListTypes.Values)
                {
                    // Lists whose type is not included are skipped. Once a stop is set, every
                    // remaining list is skipped too.
                    if (_stopProcess || !batchType.DisplayListCheckBox.Checked)
                        continue;

                    var files = GetFiles(searchLevel, batchType.Type);
                    progressLabel.Text = batchType.ToString();

                    if (Settings.Relink.EnableAssetTracking)
                    {
                        // A new Relink is made for each asset type. Its progress handler is
                        // attached only for this call and detached again, so the bar follows this
                        // relink alone.
                        _relink = new Relink(this, Settings.Relink, Plugin);
                        _relink.SetAssetType(batchType.Type);
                        _relink.ProgressChanged += Relink_ProgressChanged;
                        _relink.BatchProcessFiles(files, new List<Relink.RelinkData>());
                        // Or-ed in, so that a cancel inside the relink also prevents the render
                        // below.
                        _stopProcess |= _relink.IsCancel;
                        _relink.ProgressChanged -= Relink_ProgressChanged;
                        _relink = null;
                    }

                    if (!_stopProcess && Settings.EnableRender)
                    {
                        var log = new StringBuilder();
                        // A plain assignment is enough here, because this line is reached only
                        // while _stopProcess is false. The render's answer becomes the stop flag
                        // for the next list.
                        _stopProcess = MaxScript.OnStartBatchRender(this, batchType.List, batchType.Type, files, ref log, Settings.OverwriteExistingImages);
                        // One log is kept per rendered type, and FormatLog merges them at the end.
                        logs.Add(log);
                    }
                }
            }
            finally
            {
                panelProgress.Visible = false;
                // The log, the after-hook and the settings reload run even if a step throws.
                FormatLog(logs);
                MaxScript.OnAfterRenderRelink(this);
                ReloadBatchSettings();
                Cursor.Current = Cursors.Default;
            }
        }

        private void Relink_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The percentage is clamped to the bar's range, because ProgressBar.Value throws
            // ArgumentOutOfRangeException outside Minimum..Maximum. For example, 130 on a 0..100
            // bar shows 100.
            progressBarProcess.Value = Math.Max(progressBarProcess.Minimum, Math.Min(progressBarProcess.Maximum, e.ProgressPercentage));
            // Repainted at once, because the UI thread is busy in the batch loop and would not
            // paint otherwise.
            progressBarProcess.Refresh();
        }

        /// <summary>
        /// Writes the render logs to a text file when logging is enabled and render batch is on,
        /// then echoes each non-empty log to the MAXScript listener. A failure while writing the
        /// file is added to the first log, so it still reaches the listener.
        /// </summary>
        private void FormatLog(List<StringBuilder> logs)
        {
            // Types that rendered nothing leave empty logs, which are dropped. With none left,
            // neither file nor listener output is made.
            logs.RemoveAll(log => log.Length == 0);
            if (logs.Count == 0)
            {
                return;
            }

            // Logging counts as on when the preference is missing, because true is the default
            // passed in.
            if (Settings.Preferences.GetSetting(PrefNames.LogKeepALogFile, true) && Settings.EnableRender)
            {
                try
                {
                    // A fixed en-US culture keeps day names in file names the same on every
                    // system, such as "Monday.03.6.2024.02h.15min.".
                    var date = DateTime.Now.ToString("dddd.dd.M.yyyy.hh\\h.mm\\min.", CultureInfo.CreateSpecificCulture("en-US"));
                    // The logs folder is created if needed before the file is opened.
                    var path = pluginPaths.Logs;
                    DirectoryEx.CreateDirectory(path, true);
                    // The file name is "Batch Render " plus the date text plus "log", so a run in
                    // the same minute overwrites it, as append is false.
                    using var outputFile = new StreamWriter(AssetPath.Combine(path, "Batch Render " + date + "log"), false, Encoding.UTF8);
                    foreach (var log in logs)
                    {
                        outputFile.WriteLine(log);
                    }
                }
                catch (Exception outputFileException)
                {
                    // logs[0] always exists here, because empty lists returned early above.
                    logs[0].AppendLine("Exception: " + outputFileException.Message);
                }
            }

            var str = new StringBuilder();
            foreach (var log in logs)
            {
                // Backslashes and quotes are escaped so that each log fits inside a MAXScript
                // string literal. Each log becomes its own format call, followed by two blank
                // lines.
                str.AppendFormat("(format \"%\n\n\" \"{0}\");", log.ToString().Replace("\\", "\\\\").Replace("\"", "\\\""));
            }

            // All the format calls are sent to the listener as a single command.
            Maxscript.ExecuteMaxscriptCommand(str.ToString());
        }

        /// <summary>
        /// Checked items that exist as files are taken as they are; any other item is searched as a
        /// folder, with the list's mask and the depth level. Duplicates from overlapping folders are
        /// removed, and the order of first appearance is kept.
        /// </summary>
        private List<string> GetFiles(int searchLevel, AssetCategory type)
        {
            var fileNames = new List<string>();
            var batchList = _batchListTypes[type];
            // Models get a mask from the checked extensions read from settings. Material lists
            // ignore the argument and always use the .mat mask.
            var fileMask = batchList.GetFileMask(type == AssetCategory.Model ? GetModelsExtension(false) : null);

            // Only checked entries are processed. Unchecked ones stay in the list but are left out
            // of the batch.
            foreach (ListViewItem item in batchList.List.CheckedItems)
            {
                if (FileEx.Exists(item.Text))
                {
                    fileNames.Add(item.Text);
                }
                else
                {
                    // A folder entry is searched with the list's mask at the given depth, and its
                    // files are appended to fileNames.
                    SystemSearch.GetFiles(item.Text, fileNames, searchLevel, fileMask, true);
                }
            }

            // Distinct uses the default, case-sensitive comparer, so only paths spelled the same
            // way are merged.
            return fileNames.Distinct().ToList();
        }

        /// <summary>
        /// Raised when the host adds paths to the batch. Both lists are reloaded from
        /// BatchFilesList.ini. An empty file list, or lists not yet built, leave them as they are.
        /// </summary>
        private void MaxScript_AddtoBatchRenderRelink(object sender, ListPathEventArgs e)
        {
            if (e.Files.Length == 0 || _batchListTypes == null)
            {
                return;
            }

            foreach (var batchListType in _batchListTypes.Values)
            {
                batchListType.UpdateList();
            }
        }

        #endregion

        #region Model extensions

        private void FillModelsExtensions()
        {
            // Default items go in from index 1, behind the menu's first item, in the manager's
            // order. order only moves on for inserted items, so a blank extension leaves no gap.
            var order = 1;
            foreach (var defaultExtension in DefaultModelsExtensions)
            {
                var menuItem = GetMenuItemByExtension(defaultExtension);
                if (menuItem == null) continue;
                contextMenuStrip3dExtension.Items.Insert(order, menuItem);
                order++;
            }
        }

        /// <summary>
        /// Builds a checkable item named after the extension, so Items.Find can look it up later. A
        /// blank extension gives null.
        /// </summary>
        private ToolStripMenuItem GetMenuItemByExtension(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension)) return null;

            // An extension missing from the settings starts unchecked, because TryGetValue leaves
            // check false.
            Settings.ModelsExtensions.TryGetValue(extension, out var check);
            var item = new ToolStripMenuItem(extension)
            {
                CheckOnClick = true,
                Name = extension,
                Checked = check,
            };
            item.CheckStateChanged += ToolStripItem_CheckStateChanged;
            return item;
        }

        /// <summary>
        /// With fromContextMenuStrip false, the checked extensions come straight from the settings.
        /// With true, the menu is rebuilt from the settings first and the checked menu items are
        /// returned.
        /// </summary>
        private List<string> GetModelsExtension(bool fromContextMenuStrip)
        {
            var res = new List<string>();

            // Trims the menu back before re-adding custom entries: it keeps item 0, the
            // default-extension items inserted from index 1 by FillModelsExtensions, and the last
            // two fixed items.
            for (var i = contextMenuStrip3dExtension.Items.Count - 3; i > DefaultModelsExtensions.Count; i--)
            {
                // Example: with 3 defaults, the menu holds item 0, three defaults, two custom
                // items and the two fixed items, 8 in all. i runs from 5 down to 4 and removes
                // both custom entries.
                contextMenuStrip3dExtension.Items.RemoveAt(i);
            }

            foreach (var filter in Settings.ModelsExtensions.ToList())
            {
                if (string.IsNullOrWhiteSpace(filter.Key)) continue;
                if (!fromContextMenuStrip)
                {
                    if (filter.Value)
                        res.Add(filter.Key);
                    continue;
                }

                // Items are looked up by Name, which GetMenuItemByExtension sets to the extension.
                // Dropdown children are not searched.
                var foundItems = contextMenuStrip3dExtension.Items.Find(filter.Key, false);
                ToolStripMenuItem item = null;
                // Defaults keep their menu items and only take the stored check. A default without
                // a menu item adds nothing to the result.
                if (DefaultModelsExtensions.Contains(filter.Key, StringComparer.OrdinalIgnoreCase))
                {
                    item = foundItems.Length > 0 ? foundItems[0] as ToolStripMenuItem : null;
                    if (item != null)
                    {
                        // Detached while syncing the check from settings; otherwise setting Checked
                        // would call back into this method.
                        item.CheckStateChanged -= ToolStripItem_CheckStateChanged;
                        item.Checked = filter.Value;
                        item.CheckStateChanged += ToolStripItem_CheckStateChanged;
                    }
                }
                else if (foundItems.Length == 0)
                {
                    // Custom extensions were trimmed away above, so they are built again from the
                    // settings on every call.
                    item = GetMenuItemByExtension(filter.Key);
                    if (item == null)
                        continue;
                    // Custom extensions go just above the two fixed trailing items, so the trim
                    // loop at the top finds and removes them on the next call.
                    contextMenuStrip3dExtension.Items.Insert(contextMenuStrip3dExtension.Items.Count - 2, item);
                }

                // The result holds the extensions whose menu item ends up checked, which is the
                // stored value.
                if (item != null && item.Checked)
                    res.Add(filter.Key);
            }

            // When nothing is selected, ".max" is stored as checked, so at least one extension is
            // always searched.
            if (res.Count == 0)
            {
                // ".max" is stored as checked. The menu path then runs once more, so its item
                // shows that state and it is returned from there.
                Settings.ModelsExtensions.AddUnique(".max", true, true);
                if (fromContextMenuStrip)
                    return GetModelsExtension(true);
                res.Add(".max");
            }

            return res;
        }

        private void toolStripMenuItemEdit_Click(object sender, EventArgs e)
        {
            // Every custom extension is taken out of the settings first. The dialog's lines then
            // become the new custom set, checked, whatever result the dialog closed with.
            var customValues = Settings.ModelsExtensions.Keys
                .Where(key => !DefaultModelsExtensions.Contains(key, StringComparer.OrdinalIgnoreCase)).ToList();
            foreach (var customValue in customValues)
            {
                Settings.ModelsExtensions.Remove(customValue);
            }

            using var form = new ExtensionForm(customValues);
            form.ShowDialog(this);
            foreach (var extension in form.TextBoxExtension.Lines)
            {
                // Blank lines and default extensions are skipped, so a default is never stored a
                // second time as custom.
                if (string.IsNullOrWhiteSpace(extension) || DefaultModelsExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase)) continue;
                Settings.ModelsExtensions.AddUnique(extension, true, true);
            }
        }

        private void contextMenuStrip3dExtension_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            // A click on an item does not close the menu, so that several extensions can be
            // toggled in one visit.
            e.Cancel = e.CloseReason == ToolStripDropDownCloseReason.ItemClicked;
        }

        private void item_RemoveClick(object sender, EventArgs e)
        {
            // The remove entry closes the menu itself, since clicks alone no longer close it.
            contextMenuStrip3dExtension.Close();
        }

        #endregion

        #region Collect paths

        private void edt_tx_path_TextChanged(object sender, EventArgs e)
        {
            // The collect path is stored on every change. The tooltip repeats the full text, which
            // may be wider than the box.
            Settings.Relink.CollectPath = collectPanel.TextBoxCollectPath.Text;
            toolTip1.SetToolTip(collectPanel.TextBoxCollectPath, collectPanel.TextBoxCollectPath.Text);
        }

        private void edt_sub_folder_TextChanged(object sender, EventArgs e)
        {
            // The collect subfolder is stored and shown as a tooltip in the same way as the path.
            Settings.Relink.CollectSubFolder = collectPanel.CollectSubFolder.Text;
            toolTip1.SetToolTip(collectPanel.CollectSubFolder, collectPanel.CollectSubFolder.Text);
        }

        private void SetRelativePath_Click(object sender, EventArgs e)
        {
            // Sets placeholder text in place of a fixed folder and subfolder name.
            collectPanel.TextBoxCollectPath.Text = "<FilePath>";
            collectPanel.CollectSubFolder.Text = "<FileName>";
        }

        #endregion

        #region Batch list menu

        private void BatchContextMenu_Opening(object sender, CancelEventArgs e)
        {
            // The list is found from where the menu opened. If the menu lies over no list, the
            // items keep their previous enabled state.
            var sourceList = GetSourceList(BatchContextMenu.Bounds.Location);
            if (sourceList == null) return;
            var anyDirectory = sourceList.List.SelectedItems.Cast<ListViewItem>().Any(item => AssetDirectory.Exists(item.Text));

            BatchMenuItemExpandFolder.Enabled = anyDirectory;
            BatchMenuItemExpandFiles.Enabled = anyDirectory;
            // Loading is offered only for the model list, with exactly one selected entry that
            // exists as a file.
            BatchMenuItemLoad.Enabled = sourceList.Type == AssetCategory.Model &&
                                        sourceList.List.SelectedItems.Count == 1 &&
                                        FileEx.Exists(sourceList.List.SelectedItems[0].Text);
            BatchMenuItemRemove.Enabled = sourceList.List.SelectedItems.Count > 0;
            // Opening in Explorer is enabled for exactly one selected entry.
            BatchMenuItemExplore.Enabled = sourceList.List.SelectedItems.Count == 1;
        }

        private BatchlistType GetSourceList(Point location)
        {
            // The first visible list that contains the point; null when the menu lies over no list.
            return _batchListTypes?.Values.FirstOrDefault(item => item.List.Visible && item.List.ClientRectangle.Contains(item.List.PointToClient(location)));
        }

        private void BatchContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var sourceList = GetSourceList(BatchContextMenu.Bounds.Location);
            if (sourceList == null || sourceList.List.SelectedItems.Count == 0) return;
            if (e.ClickedItem == BatchMenuItemRemove)
            {
                // Removal goes through the list's Remove button, so that the batch files list is
                // updated too.
                sourceList.Remove.PerformClick();
            }
            else if (e.ClickedItem == BatchMenuItemExplore)
            {
                var paths = sourceList.List.SelectedItems.Cast<ListViewItem>().Select(itm => itm.Text);
                // An error from opening Explorer is shown with the menu item's text as the
                // caption.
                try { ShowSelectedInExplorer.FilesOrFolders(paths); }
                catch (Exception exception)
                {
                    MessageBox.Show(this, exception.Message, e.ClickedItem.Text);
                }
            }
            else if (e.ClickedItem == BatchMenuItemLoad)
            {
                // The host's checkForSave lets the current scene be saved or kept before the
                // selected model is opened with its own units. Errors are caught in MAXScript.
                MaxScript.OnExecuteMaxScript(string.Format("try(if (checkForSave()) do loadMaxFile \"{0}\" useFileUnits:true)catch()", MaxScript.GetSafePath(sourceList.List.SelectedItems[0].Text)), Plugin);
            }
        }

        private void BatchMenuItemExpand_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var sourceList = GetSourceList(BatchContextMenu.Bounds.Location);
            // The submenu item's Tag carries the depth; an item without an int Tag does nothing.
            if (sourceList == null || sourceList.List.SelectedItems.Count == 0 || !(e.ClickedItem.Tag is int expandDepth))
                return;
            Cursor.Current = Cursors.WaitCursor;
            var fullList = new List<string>();
            if (sender.Equals(BatchMenuItemExpandFolder))
            {
                foreach (ListViewItem item in sourceList.List.SelectedItems)
                {
                    var count = fullList.Count;
                    // Subfolders of each selected folder are gathered down to the chosen depth.
                    SystemSearch.GetDirectories(item.Text, ref fullList, expandDepth);
                    // A folder that produced subfolders is replaced by them: its entry leaves both
                    // the list and the batch files list.
                    if (count != fullList.Count)
                    {
                        IniSettings.DelIniSetting(sourceList.BatchFilesList, sourceList.List.Name, item.Text);
                        item.Remove();
                    }
                }
            }
            else if (sender.Equals(BatchMenuItemExpandFiles))
            {
                var filter = sourceList.GetFileMask(GetModelsExtension(false));
                foreach (ListViewItem item in sourceList.List.SelectedItems)
                {
                    var count = fullList.Count;
                    // Files are gathered with the checked model extensions' mask, and
                    // includeInitial set.
                    SystemSearch.GetFiles(item.Text, fullList, expandDepth, filter, includeInitial: true);
                    // Only full-depth expansion (-1) removes the source folder, and only when some
                    // files have been gathered for this folder.
                    if (expandDepth != -1 || fullList.Count == count) continue;
                    item.Remove();
                    IniSettings.DelIniSetting(sourceList.BatchFilesList, sourceList.List.Name, item.Text);
                }
            }

            // The gathered paths are added checked and written to the batch files list. Paths
            // already listed are skipped.
            sourceList.AddItems(fullList.ToArray());
        }

        #endregion

        /// <summary>
        /// Manages one of the asset lists (models, material libraries): it wires the group box
        /// buttons to the list and keeps the checked state of each entry in sync with the batch
        /// files list.
        /// </summary>
        private sealed class BatchlistType : IDisposable
        {
            private readonly BatchRenderRelink _parentForm;
            /// <summary>
            /// Selected row indices saved while the list is disabled, so the selection can be
            /// restored later.
            /// </summary>
            private int[] _selectedIndices = Array.Empty<int>();

            public BatchlistType(AssetCategory type, BatchRenderRelink parentForm)
            {
                _parentForm = parentForm;
                Type = type;
                // The entries live in BatchFilesList.ini, next to the batch config file.
                BatchFilesList = Path.Combine(AssetPath.GetDirectoryName(parentForm._batchConfigFile), "BatchFilesList.ini");

                if (type == AssetCategory.Model)
                {
                    ParentGroupBox = parentForm.groupBoxModel;
                    AddFolder = parentForm.AddModelsFolder;
                    AddFiles = parentForm.AddModelFiles;
                    Remove = parentForm.RemoveModelFolders;
                    DisplayListCheckBox = parentForm.chkIncludeModels;
                    List = parentForm.ModelFolders;
                }
                else
                {
                    ParentGroupBox = parentForm.groupBoxMaterial;
                    AddFolder = parentForm.AddMaterialsFolder;
                    AddFiles = parentForm.AddMaterialFiles;
                    Remove = parentForm.RemoveMaterialFolders;
                    DisplayListCheckBox = parentForm.chkIncludeMaterials;
                    List = parentForm.MaterialFolders;
                }

                // A type missing from ProcessCategory starts unchecked, and its group box starts
                // disabled.
                parentForm.Settings.ProcessCategory.TryGetValue(Type, out var isChecked);
                DisplayListCheckBox.Checked = isChecked;
                // The list's group box is usable only while its type is included in the batch.
                ParentGroupBox.Enabled = isChecked;
                DisplayListCheckBox.CheckedChanged += DisplayListCheckBox_CheckedChanged;

                List.Tag = type;
                // For example, AssetCategory.Model gives "ModelFolders". This name is the list's
                // section in BatchFilesList.ini and the key that GetSourceList's callers write
                // under.
                List.Name = $"{type}Folders";
                AddFolder.Click += AddFolder_Click;
                AddFiles.Click += AddFiles_Click;
                Remove.Click += Remove_Click;
                List.ItemCheck += List_ItemCheck;
                List.KeyUp += List_KeyUp;
                List.Parent.EnabledChanged += Parent_EnabledChanged;

                // The column is fitted once now. The handler is removed before it is added, so it
                // is attached only once.
                List_SizeChanged(List, EventArgs.Empty);
                List.ClientSizeChanged -= List_SizeChanged;
                List.ClientSizeChanged += List_SizeChanged;
                // Applies the parent's current enabled state right away, including the grey text
                // of a disabled list.
                Parent_EnabledChanged(List.Parent, EventArgs.Empty);
            }

            private System.Windows.Forms.GroupBox ParentGroupBox { get; }
            private System.Windows.Forms.Button AddFolder { get; }
            private System.Windows.Forms.Button AddFiles { get; }
            public AssetCategory Type { get; }
            public System.Windows.Forms.Button Remove { get; }
            public ListView List { get; }
            public System.Windows.Forms.CheckBox DisplayListCheckBox { get; }
            public string BatchFilesList { get; }

            /// <summary>
            /// A ListView loses its selection while disabled, so it is saved then and restored
            /// when the list is enabled again.
            /// </summary>
            private void Parent_EnabledChanged(object sender, EventArgs e)
            {
                if (((Control)sender).Enabled)
                {
                    List.ForeColor = ColorTheme.ForeColor;
                    foreach (var i in _selectedIndices)
                    {
                        // Items may have been removed while the list was disabled.
                        if (i >= 0 && i < List.Items.Count)
                            List.Items[i].Selected = true;
                    }
                }
                else
                {
                    // The grey for a disabled list is worked out from the theme's fore colour and
                    // the list's back colour.
                    List.ForeColor = ColorTheme.GetDisabledColor(ColorTheme.ForeColor, ColorTheme.GetBackColor(List));
                    _selectedIndices = List.SelectedIndices.Cast<int>().ToArray();
                    List.SelectedItems.Clear();
                }
            }

            /// <summary>
            /// A regex of anchored extensions: for models the extensions must be passed in, for
            /// example ".obj" and ".fbx" give "\.obj$|\.fbx$"; material libraries are ".mat" files.
            /// </summary>
            public string GetFileMask(IEnumerable<string> modelsExtension = null)
            {
                if (Type == AssetCategory.Model)
                {
                    // Example: ".obj" and ".fbx" give "\.obj$|\.fbx$". Calling this for models
                    // without extensions throws ArgumentNullException.
                    return string.Join("|", (modelsExtension ?? throw new ArgumentNullException(nameof(modelsExtension))).Select(ext => $"{Regex.Escape(ext)}$"));
                }

                return "\\.mat$";
            }

            public override string ToString()
            {
                return Type == AssetCategory.Model ? Resources.BatchRelink_3DModelsColon : Resources.BatchRelink_MaterialLibrariesColon;
            }

            public void Dispose()
            {
                // Returns when List is null or already being disposed.
                if (List is not { Disposing: false })
                    return;

                List.ItemCheck -= List_ItemCheck;
                List.ClientSizeChanged -= List_SizeChanged;
                List.KeyUp -= List_KeyUp;
                AddFolder.Click -= AddFolder_Click;
                AddFiles.Click -= AddFiles_Click;
                Remove.Click -= Remove_Click;
                // Clearing the items also drops the entries' hold on the list.
                List.Items.Clear();
            }

            /// <summary>
            /// Adds paths that are not already in the list. With updateIni true, new entries start
            /// checked and are written to the batch files list; with false, each entry takes its
            /// checked state from that file.
            /// </summary>
            public void AddItems(string[] files, bool updateIni = true)
            {
                // ItemCheck is detached while items are built, so setting Checked here does not
                // write every entry back one by one.
                List.ItemCheck -= List_ItemCheck;
                // Resizing is not handled while rows are added, since a new scrollbar changes the
                // client size.
                List.ClientSizeChanged -= List_SizeChanged;

                var iniSection = default(IniSettings.IniSection);
                // Checked states come from the file only when nothing is being written. Without
                // the file, the section stays default and every entry starts unchecked.
                if (!updateIni && AssetFile.Exists(BatchFilesList))
                    iniSection = IniSettings.GetSection(BatchFilesList, List.Name);

                var newItems = new List<ListViewItem>(files.Length);
                foreach (var file in files)
                {
                    // Items are keyed by full path, so a listed path is not added twice.
                    if (List.Items.ContainsKey(file) || newItems.Any(item => item.Name == file))
                        continue;
                    newItems.Add(new ListViewItem(file)
                    {
                        Name = file,
                        Checked = updateIni || (iniSection.Section != null && iniSection.Section[file] == "true"),
                    });
                }

                // The given paths are written to the list's section in BatchFilesList.ini.
                if (updateIni)
                    IniSettings.SetIniSettings(BatchFilesList, List.Name, files, true);

                List.BeginUpdate();
                List.Items.AddRange(newItems.ToArray());
                // The handlers are attached again before EndUpdate, so later user checks are saved
                // once more.
                List.ItemCheck += List_ItemCheck;
                List.ClientSizeChanged += List_SizeChanged;
                List.EndUpdate();
                // Refreshes the count shown in the group box caption.
                UpdateText();
            }

            /// <summary>Reloads the list from the batch files list; without it the list stays empty.</summary>
            public void UpdateList()
            {
                // Cleared first, so entries removed from the file disappear from the list.
                List.Items.Clear();
                if (AssetFile.Exists(BatchFilesList))
                    AddItems(IniSettings.GetIniSetting(BatchFilesList, List.Name, true), false);
                UpdateText();
            }

            public void FitColumn()
            {
                List_SizeChanged(List, EventArgs.Empty);
            }

            private void DisplayListCheckBox_CheckedChanged(object sender, EventArgs e)
            {
                // The included state of each type is stored in ProcessCategory, and its group box
                // follows it.
                _parentForm.Settings.ProcessCategory.AddUnique(Type, DisplayListCheckBox.Checked);
                ParentGroupBox.Enabled = DisplayListCheckBox.Checked;
            }

            private void List_KeyUp(object sender, KeyEventArgs e)
            {
                switch (e.KeyData)
                {
                    case Keys.Delete:
                        // Delete runs the same path as the Remove button.
                        Remove.PerformClick();
                        e.Handled = true;
                        break;
                    case Keys.Control | Keys.A:
                        // Selecting all inside BeginUpdate and EndUpdate avoids a repaint for each
                        // row.
                        List.BeginUpdate();
                        foreach (ListViewItem item in List.Items)
                            item.Selected = true;
                        List.EndUpdate();
                        e.Handled = true;
                        break;
                }
            }

            /// <summary>
            /// Fits the single column to the client width so no horizontal scrollbar appears. The
            /// handler detaches itself while resizing, because that changes the client size again.
            /// </summary>
            private void List_SizeChanged(object sender, EventArgs e)
            {
                // A hidden list is not fitted, which is why FitColumn runs again when the tab is
                // switched.
                if (!List.Visible || List.Columns.Count == 0) return;

                List.ClientSizeChanged -= List_SizeChanged;
                // The column is 3 pixels narrower than the client area, and any leftover
                // horizontal scrollbar is hidden below.
                List.Columns[0].Width = List.ClientSize.Width - 3;
                ListViewApi.ShowScrollBar(List.Handle, false, ScrollOrientation.HorizontalScroll);
                List.ClientSizeChanged += List_SizeChanged;
            }

            /// <summary>
            /// Runs before the check state changes, so NewValue holds the value to save.
            /// </summary>
            private void List_ItemCheck(object sender, ItemCheckEventArgs e)
            {
                // The entry's full path is the key, and the value is stored as a bool under the
                // list's section.
                IniSettings.SetIniSetting(BatchFilesList, List.Name, List.Items[e.Index].Text, e.NewValue == CheckState.Checked);
            }

            /// <summary>Removes the selected entries from the list and from the batch files list.</summary>
            private void Remove_Click(object sender, EventArgs e)
            {
                if (List.SelectedItems.Count == 0)
                    return;

                // When the file is missing, the section stays default with an empty Name, and only
                // the list itself is changed.
                var iniSection = default(IniSettings.IniSection);
                if (AssetFile.Exists(BatchFilesList))
                    iniSection = IniSettings.GetSection(BatchFilesList, List.Name);

                List.BeginUpdate();
                // Copied first, because removing items changes the SelectedItems collection.
                foreach (var item in List.SelectedItems.Cast<ListViewItem>().ToList())
                {
                    if (!string.IsNullOrWhiteSpace(iniSection.Name))
                        iniSection.Remove(item.Text);
                    List.Items.Remove(item);
                }

                // The trimmed section is written back once, after all the removals.
                if (!string.IsNullOrWhiteSpace(iniSection.Name))
                    IniSettings.UpdateIniSetting(BatchFilesList, iniSection);
                List.EndUpdate();
                UpdateText();
            }

            private void AddFolder_Click(object sender, EventArgs e)
            {
                // The folder browser opens at the first selected entry, or at its folder when it is
                // a file.
                string path = null;
                if (List.SelectedItems.Count > 0)
                {
                    path = List.SelectedItems[0].Text;
                    if (!AssetDirectory.Exists(path))
                        path = AssetPath.GetDirectoryName(path);
                }

                using var folderBrowserDialog = new FolderBrowser(path, true);
                // Only once the chosen folder exists are the browser's FileNames added, checked,
                // to the list.
                if (folderBrowserDialog.ShowDialog(_parentForm) == DialogResult.OK && AssetDirectory.Exists(folderBrowserDialog.SelectedPath))
                    AddItems(folderBrowserDialog.FileNames.ToArray());
            }

            private void AddFiles_Click(object sender, EventArgs e)
            {
                // Several files can be picked at once.
                using var fileOpenDialog = new OpenFileDialog { RestoreDirectory = true, Multiselect = true };
                var modelsExtension = _parentForm.GetModelsExtension(false);
                // For example, ".max" and ".fbx" give "3d Models| *.max;*.fbx|All files
                // (*.*)|*.*".
                fileOpenDialog.Filter = Type == AssetCategory.Model
                    ? "3d Models| *" + string.Join(";*", modelsExtension) + "|All files (*.*)|*.*"
                    : "Material Library(*.mat)|*.mat";

                if (fileOpenDialog.ShowDialog(_parentForm) != DialogResult.OK || fileOpenDialog.FileNames.Length == 0)
                    return;

                var mask = GetFileMask(modelsExtension);
                // Files picked under "All files" are filtered again with the mask, ignoring case,
                // so only matching extensions are added.
                AddItems(fileOpenDialog.FileNames.Where(fileName => Regex.IsMatch(fileName, mask, RegexOptions.IgnoreCase)).ToArray());
            }

            private void UpdateText()
            {
                // For example "3D Models: (3)".
                ParentGroupBox.Text = $"{this} ({List.Items.Count})";
            }
        }
    }
}
