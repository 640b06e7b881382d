/*
 * Handles the menus and settings of the batch render and relink form. Menu clicks open help links,
 * support and about dialogs, the log folder, the theme toggle and preferences, and the
 * models-extension drop-down writes each check change back into Settings. SaveSettings copies
 * control values into Settings.Relink before Settings.Save writes them. When batch settings finish
 * loading, a leftover backup config is merged and default model extensions are added; render
 * settings get a fallback output gamma from MaxScript. Closing preferences either reloads the
 * batch settings or, on a reset for this plugin, closes the form and deletes its config file once
 * the form is disposed.
 */
namespace Prinotix.Manager {
    using System;
    using System.IO;

    using System.Drawing.Drawing2D;

    using System.Diagnostics;
    using System.ComponentModel;

    using System.Windows.Forms;
    using Prinotix.Classes;
    using Prinotix.Classes.Extensions;
    using Prinotix.Configuration;
    using Prinotix.Drawing;
    using Prinotix.Extensions;
    using Prinotix.Forms;
    using Prinotix.Forms.VisualStyles;
    using Prinotix.IO;

    using Prinotix.MaxLayers;
    using Prinotix.Manager;
    using Prinotix.Manager.Controls;
    using Prinotix.Manager.Forms;
    using Prinotix.Manager.Settings;
    using Prinotix.MaxOps;
    using Prinotix.Resources;
    using Prinotix.Settings;
    using Prinotix.Manager.SettingsUpdate;
    using Prinotix.Manager.Localization.Properties;

    using System.IO.Compression;
    using VelroRen.Core.Services;

    public sealed partial class BatchRenderRelink : MetroForm {

        private void button3dExtension_Click(object sender, EventArgs e) {
            // The offset (0, Height) drops the menu from the button's bottom-left corner.
            contextMenuStrip3dExtension.Show(button3dExtension, 0, button3dExtension.Height);
        }

        private void contextMenuStrip3dExtension_Opening(object sender, CancelEventArgs e) {
            // GetModelsExtension(true) runs each time the menu is about to open, so the extension
            // list is refreshed before it is shown.
            GetModelsExtension(true);
        }

        private void ToolStripItem_CheckStateChanged(object sender, EventArgs e) {
            if (sender is ToolStripMenuItem toolStripMenu) {
                // The item text is the extension key; its new checked state is stored through
                // AddUnique, then the list is rebuilt from settings.
                this.Settings.ModelsExtensions.AddUnique(toolStripMenu.Text, toolStripMenu.Checked, true);
                GetModelsExtension(true);
            }
        }

        private void Menu_Item_Help_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            // Each branch returns, so a click is handled by at most one branch; the manual and
            // video links are both looked up with 74.
            if (e.ClickedItem == HelpMenuItem) {
                // A link that fails to open is shown in a message box instead of propagating.
                try { Helpers.OpenUrl(WebInfo.GetManualLink(74)); } catch (Exception ex) { MessageBox.Show(this, ex.Message, Localization.Properties.Resources.BatchRelink_ManualCaption); }
                return;
            }
            if (e.ClickedItem == VideoTutorsMenuItem) {
                try { Helpers.OpenUrl(WebInfo.GetVideo(74)); } catch (Exception ex) { MessageBox.Show(this, ex.Message, Localization.Properties.Resources.BatchRelink_OpenTheLinkCaption); }
                return;
            }
            if (e.ClickedItem == ActivateMenuItem) {
                MessageBox.Show(this, Localization.Properties.Resources.BatchRelink_DownloadFullVersionMessage, Localization.Properties.Resources.BatchRelink_ActivateCaption);
                // The message is shown first; any failure to open the product page is then
                // ignored.
                try { Helpers.OpenUrl(WebInfo.GetProductPage((int)GetParentPlugin())); } catch { }
                return;
            }
            if (e.ClickedItem == SupportRequestMenuItem) {
                var f = new SupportRequest((int)GetParentPlugin(), GetVersion(), pluginPaths.ConfigFile);
                f.ShowDialog(this);
                return;
            }
            if (e.ClickedItem == ChekUpdateMenuItem) {
                // The drop-down is hidden before the macro runs. With Plugin "X" the command
                // becomes macros.run "Prinotix" "X_Check_Updates".
                ChekUpdateMenuItem.Owner.Hide();
                MaxScript.OnExecuteMaxScript(string.Format("macros.run \"{0}\" \"{1}_Check_Updates\"", "Prinotix", Plugin), Plugin, true);
                return;
            }
            if (e.ClickedItem == AboutMenuItem) {
                var version = GetVersion();
                // The running assembly's last write time is passed to About along with the version
                // from version.ini.
                var lastModified = File.GetLastWriteTime(GetExecutingAssemblyPath());

                var f = new About((int)GetParentPlugin(), version, pluginPaths.AssembliesRoot, lastModified);
                f.ShowDialog(this);
            }
        }

        private void InstallProcess_Exited(object sender, EventArgs e) {
            // On exit, the whole folder holding the started file is deleted recursively, but only
            // if that file name is non-blank and the file still exists.
            var file = (sender as Process)?.StartInfo?.FileName;
            if (!string.IsNullOrWhiteSpace(file) && File.Exists(file)) {
                DirectoryEx.Delete(Path.GetDirectoryName(file), true);
            }
        }

        /// <summary>
        /// A null, empty or whitespace path falls back to the executing assembly's location.
        /// </summary>
        private static FileInfo GetFileInfo(string path = "") {
            if (string.IsNullOrWhiteSpace(path)) {
                path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            }
            return new FileInfo(path);
        }

        public string GetVersion() {
            // Reads key Version in section BatchRenderRelink of version.ini under the assemblies
            // root; an empty string is returned by default.
            return IniSettings.GetIniSetting(AssetPath.Combine(_commonProperties.Paths.AssembliesRoot, "version.ini"), "BatchRenderRelink", "Version", "");
        }

        public static string GetExecutingAssemblyPath() {
            UriBuilder uriBuilder = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            return Uri.UnescapeDataString(uriBuilder.Path);
        }

        private void customizeToolStripMenuItem_DropDownOpening(object sender, EventArgs e) {
            // Check marks are refreshed from preferences on every opening; with no stored value
            // the log option shows as checked.
            keepALogFileMenuItem.Checked = this.Settings.Preferences.GetSetting(PrefNames.LogKeepALogFile, true);
            useDarkThemeToolStripMenuItem.Checked = UseDarkTheme;
        }

        private void Log_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            if (!(e.ClickedItem is ToolStripMenuItem Menu_Item)) {
                return;
            }
            if (e.ClickedItem == keepALogFileMenuItem) {
                // The check state is flipped here and the new value saved at once.
                Menu_Item.Checked = !Menu_Item.Checked;
                this.Settings.Preferences.AddSetting(PrefNames.LogKeepALogFile, Menu_Item.Checked);
                return;
            }
            if (e.ClickedItem == openLogDirectoryMenuItem) {
                try {
                    // explorer.exe is taken from the parent of the system directory and opened on
                    // the logs folder.
                    Process.Start(AssetPath.Combine(AssetPath.GetDirectoryName(Environment.SystemDirectory), "explorer.exe"), pluginPaths.Logs);
                }
                catch (Exception ex) {
                    MessageBox.Show(
                        this,
                        Localization.Properties.Resources.Common_Error,
                        ex.Message);
                }
                return;
            }
        }

        private void customizeToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            if (e.ClickedItem == useDarkThemeToolStripMenuItem) {
                // The global theme flag is flipped, mirrored to this form's UseDarkTheme, then
                // OnThemeChanged is called with this form as sender.
                ColorTheme.UseDarkTheme = !ColorTheme.UseDarkTheme;
                UseDarkTheme = ColorTheme.UseDarkTheme;
                ColorTheme.OnThemeChanged(this, EventArgs.Empty);
                return;
            }
            if (e.ClickedItem == renderSettingsToolStripMenuItem) {
                RenderSettingsDialog();
                return;
            }
            if (e.ClickedItem == preferencesToolStripMenuItem) {
                var CurrentPath = AssetPath.GetDirectoryName(_batchConfigFile);
                var PrefForm = new PreferencesForm(Product.Plugin.BatchRenderRelink, CurrentPath, _commonProperties);
                // The preferences dialog is modal; batch settings are reloaded after it closes
                // whatever the user did.
                BlurHelper.ShowDialogWithBlur(this, PrefForm);
                ReloadBatchSettings();
                return;
            }
        }

        private void RenderSettingsDialog() {
            // The .mse file is started first, then StartBatchToolPreferences is executed with
            // fromBatch:true; both calls target the BatchRenderRelink plugin.
            MaxScript.OnStartScriptFile(AssetPath.Combine(pluginPaths.AssembliesRoot, "BatchToolPreferences.mse"), Prinotix.Product.Plugin.BatchRenderRelink, true);
            MaxScript.OnExecuteMaxScript("StartBatchToolPreferences fromBatch:true", Prinotix.Product.Plugin.BatchRenderRelink, true);
        }

        private void RenderSettings_Click(object sender, EventArgs e) {
            RenderSettingsDialog();
        }

        private void buttonCancel_Click(object sender, EventArgs e) {
            // The relink run is paused while the question is open. Continue is called after either
            // answer; on Yes, the stop flag and Cancel are set before it.
            _relink?.Pause();
            if (MessageBox.Show(this, Localization.Properties.Resources.BatchRelink_ConfirmCancelQuestion,
                                 Localization.Properties.Resources.BatchRelink_ConfirmCancellationCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                _stopProcess = true;
                _relink?.Cancel();
            }
            _relink?.Continue();
        }

        private void SaveSettings() {
            // Every relink option is read back from the form and its collect panel before the
            // single Save call at the end.
            Settings.Relink.FindText = this.edtFindText.Text;
            Settings.Relink.ReplaceText = this.edtReplace.Text;
            Settings.Relink.FindReplaceIgnoreCase = this.chkIgnoreCase.Checked;

            Settings.Relink.EnableAssetTracking = this.CheckBoxEnableBatchAssetTracking.Checked;
            Settings.Relink.UseMetadata = this.checkBoxFastMode.Checked;

            Settings.Relink.EnableSearchRelink = this.collectPanel.CheckBoxSearchRelink.Checked;
            Settings.Relink.EnableFindReplace = this.collectPanel.CheckBoxFindReplace.Checked;
            Settings.Relink.EnableCollect = this.collectPanel.CheckBoxCollectFiles.Checked;
            Settings.Relink.EnableArchive = this.collectPanel.CheckBoxArchiveFiles.Checked;
            Settings.Relink.ProcessXref = this.collectPanel.CheckboxProcessxRefs.Checked;
            Settings.Relink.EnableRelocateLinks = this.collectPanel.checkBoxRelocateLinks.Checked;
            Settings.Relink.SearchInSubDirs = this.collectPanel.CheckBoxSearchInSubDirs.Checked;
            Settings.Relink.CollectPath = this.collectPanel.TextBoxCollectPath.Text;
            Settings.Relink.CollectSubFolder = this.collectPanel.CollectSubFolder.Text;
            // The collect panel fills the existing SearchDirs collection instead of assigning a
            // new one.
            this.collectPanel.GetSearchDirs(Settings.Relink.SearchDirs);

            Settings.Save();
        }

        private void SettingsBase_AfterLoadSettings(object sender, DataEventArgs<string> e) {
            // The sender's type picks the work: batch settings get the backup merge and defaults,
            // render settings the gamma check.
            if (sender is BatchSettings batchSettings) {
                UpdateConfiguration(batchSettings, e.Data);
                // Default extensions are added after the merge, each with a checked state of true.
                foreach (var key in BatchRelink.ExtensionsManager.GetDefaultModelsExtensions(true)) {
                    batchSettings.ModelsExtensions.AddUnique(key, true, false);
                }
            }
            else {
                if (sender is RenderSettings renderSettings) {
                    // A GammaOut below 0.001 is treated as unset and replaced with the value of
                    // the MaxScript fileOutGamma query.
                    if (renderSettings.GammaOut < 0.001f) {
                        renderSettings.GammaOut = (float)Maxscript.ExecuteFloatMaxscriptQuery("fileOutGamma");
                    }
                }
            }
        }

        private void UpdateConfiguration(SettingsBase settings, string configFile) {
            // Every ".config" is removed before the suffix is added: "C:\cfg\Batch.config" gives
            // "C:\cfg\Batch-Backup.config".
            var backupConfigFile = configFile.Replace(".config", string.Empty) + "-Backup.config";
            if (File.Exists(backupConfigFile)) {
                try {
                    // The cast needs a BatchSettings. On success the backup is deleted; on any
                    // failure it is renamed to ".back", replacing an older one, so it no longer
                    // matches the backup name on the next load.
                    BatchSettings_3_New.UpdateConfig((BatchSettings)settings, backupConfigFile);
                    File.Delete(backupConfigFile);
                }
                catch {
                    if (File.Exists(backupConfigFile + ".back")) {
                        File.Delete(backupConfigFile + ".back");
                    }
                    File.Move(backupConfigFile, backupConfigFile + ".back");
                }
            }
        }

        private void PreferencesForm_BeforePreferencesOpen(object sender, EventArgs e) {
            // Current settings are written before preferences open, so the dialog starts from the
            // saved file.
            Settings.Save();
        }

        private void PreferencesForm_AfterPreferencesClose(object sender, EventArgs e) {
            var f = (PreferencesForm)sender;
            // A reset acts only when the dialog belongs to this plugin; the Disposed handler is
            // attached before Close so the config file is deleted after the form is gone. Without
            // a reset, settings are just reloaded.
            if (f.ResetSettings) {
                if (f.ParentPlugin == GetParentPlugin()) {
                    this.Disposed += Form_ResetSettingsAndDisposed;
                    this.Visible = false;
                    this.Close();
                }
            }
            else {
                ReloadBatchSettings();
            }
        }

        private void Form_ResetSettingsAndDisposed(object sender, EventArgs e) {
            // The existence check keeps a missing config file from throwing during disposal.
            if (File.Exists(_batchConfigFile)) {
                File.Delete(_batchConfigFile);
            }
        }

        protected override void Dispose(bool disposing) {
            // Designer components are released only on an explicit dispose, then the base form
            // cleans up.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
