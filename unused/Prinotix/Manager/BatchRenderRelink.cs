/*
 * Implements the batch window that gathers IES, model and material files from checked list entries
 * and passes them to MaxScript events for relinking, archiving and rendering. The constructor
 * builds the header menus, moves controls into the collect panel, subscribes to settings,
 * preferences and script events, and restores theme, size and location from the batch settings.
 * ButtonStart_Click drives a run: it copies the UI into settings, raises a before-event, then
 * handles the three asset groups in a fixed order for as long as each stage returns false. It ends
 * by writing and echoing the logs through FormatLog, raising an after-event and dropping the
 * cached settings. A settings reset from the preferences form closes the window and deletes its
 * config file once the form is disposed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using Prinotix.Configuration;
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Proxy;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Settings;
using Prinotix.IO;
using Prinotix.MaxLayers;
using Prinotix.MaxOps;
using Prinotix.WinApi.Window;

namespace Prinotix.Manager
{
    public sealed partial class BatchRenderRelink : MetroForm
    {
        /// <summary>
        /// Looked up once per plugin in the constructor; supplies the config file path, the root
        /// folder used for text logs, and the environment paths refreshed at the end of
        /// construction.
        /// </summary>
        private readonly CommonProperties _commonProperties;
        #region GUI Fields
        /// <summary>
        /// Height of the collect panel captured at the end of the constructor, after the layout
        /// changes made there, so it records the adjusted layout rather than the designer height.
        /// </summary>
        private readonly int _collectPanelDefaultHeight;
        /// <summary>
        /// Maps each tree view type (Ies, Models, Materials) to its batch list; ButtonStart_Click
        /// and GetFiles index it directly, so every one of those three keys must be present before
        /// a run starts.
        /// </summary>
        private Dictionary<ShellControls.TreeViewType, BatchlistType> _batchListTypes;

        /// <summary>
        /// Deleted by Form_ResetSettingsAndDisposed when the preferences form reports a settings
        /// reset for this plugin.
        /// </summary>
        private readonly string _batchConfigFile;
        /// <summary>
        /// Cached settings object; ReloadBatchSettings sets it back to null after each run and
        /// after the preferences form closes without a reset.
        /// </summary>
        private BatchSettings _batchSettings;

        /// <summary>
        /// Set once in the constructor by casting the integer plugin id; a non-PST value hides the
        /// update, activation and about menu items and enables the gallery database handlers during
        /// a run.
        /// </summary>
        public readonly Product.Plugin Plugin; 

        private System.ComponentModel.IContainer components;
        private Prinotix.Manager.Controls.CollectPanel collectPanel;
        private System.Windows.Forms.Panel panelCollectRightParent;
        private System.Windows.Forms.SplitContainer splitContainerBottom;
        private System.Windows.Forms.SplitContainer splitContainerTop;
        private Prinotix.Forms.GroupBox groupBoxIES;
        private Prinotix.Forms.ListViewExtended IesFolders;
        private System.Windows.Forms.Panel panelParentIes;
        private System.Windows.Forms.Panel panelIesFolder;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private Prinotix.Forms.Button RemoveIesFolders;
        private Prinotix.Forms.GroupBox groupBoxModel;
        private Prinotix.Forms.ListViewExtended ModelFolders;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.Panel panelModels;
        private Prinotix.Forms.Button RemoveModelFolders;
        private Prinotix.Forms.ContextMenuStripEx customizeToolStripMenuItem;
        private Prinotix.Forms.ContextMenuStripEx ToolStripMenuItemHelp;
        private System.Windows.Forms.ToolStripMenuItem HelpMenuItem;
        private System.Windows.Forms.ToolStripMenuItem VideoTutorsMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorActivate;
        private System.Windows.Forms.ToolStripMenuItem ActivateMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem SupportRequestMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorUpdates;
        private System.Windows.Forms.ToolStripMenuItem ChekUpdateMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AboutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem logFileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem keepALogFileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openLogDirectoryMenuItem;
        private System.Windows.Forms.ToolStripMenuItem useDarkThemeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem renderSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem preferencesToolStripMenuItem;
        private Prinotix.Forms.GroupBox groupBoxMaterial;
        private Prinotix.Forms.ListViewExtended MaterialFolders;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Panel panelMaterials;
        private Prinotix.Forms.Button RemoveMaterialFolders;
        private Prinotix.Forms.Button AddIesFolder;
        private Prinotix.Forms.Button AddIesFiles;
        private Prinotix.Forms.CheckBox IncludeSubFolders;
        private Prinotix.Forms.ToolTipAdvanced toolTip1;
        private System.Windows.Forms.Panel panelIes;
        private Prinotix.Forms.GroupBox groupBoxBatchCollectSettings;
        private Prinotix.Forms.CheckBox CheckBoxEnableBatchAssetTracking;
        private Prinotix.Forms.CheckBox CheckBoxBatchCollectSearchInSubDirs;
        private System.Windows.Forms.Panel panelRelink;
        private Prinotix.Forms.CheckBox CheckBoxBatchSearchRelink;
        private Prinotix.Forms.CheckBox CheckBoxBatchFindReplace;
        private System.Windows.Forms.Panel panelFastRelink;
        private Prinotix.Forms.CheckBox BatchFastRelink;
        private System.Windows.Forms.Panel panelCollectArchive;
        private Prinotix.Forms.CheckBox BatchCollectFiles;
        private Prinotix.Forms.CheckBox BatchArchiveFiles;
        private Prinotix.Forms.GroupBox groupBoxBatchRendSettings;
        private Prinotix.Forms.GroupBox groupBoxUseScript;
        private Prinotix.Forms.GroupBox groupBoxIncludeAssetTypes;
        private Prinotix.Forms.CheckBox chkIncludeIES;
        private Prinotix.Forms.CheckBox chkIncludeMaterials;
        private Prinotix.Forms.CheckBox chkIncludeModels;
        private Prinotix.Forms.Button ButtonStart;
        private System.Windows.Forms.ContextMenuStrip BatchContextMenu;
        private System.Windows.Forms.ToolStripMenuItem BatchMenuItemExpandFolder;
        private System.Windows.Forms.ToolStripMenuItem BatchMenuItemExpandFiles;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem BatchMenuItemRemove;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem BatchMenuItemLoad;
        private System.Windows.Forms.ToolStripMenuItem BatchMenuItemExplore;
        private Prinotix.Forms.Button SetRelativePath;
        private Prinotix.Forms.ComboBoxEx textBoxArchivePath;
        private Prinotix.Forms.Button btnSetArchivePath;
        private Prinotix.Forms.CheckBox SkipExistingImages;
        private Prinotix.Forms.Button AddModelsFolder;
        private Prinotix.Forms.Button AddModelFiles;
        private Prinotix.Forms.Button AddMaterialsFolder;
        private Prinotix.Forms.Button AddMaterialFiles;
        private Prinotix.Forms.Button RenderSettingsButton;
        private Prinotix.Forms.CheckBox UseScriptCheckBox;
        private Prinotix.Forms.Button EditScriptButton;
        private Prinotix.Forms.Button SetScriptFileButton;
        private Prinotix.Forms.TextBoxEx ScriptTextBox;
        private Prinotix.Forms.Button ExecuteScriptButton;
        private Prinotix.Forms.CheckBox RenderBatchCheckBox;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip3dExtension;
        private Prinotix.Forms.Button button3dExtension;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemEdit;
        private System.Windows.Forms.ToolStripMenuItem allunlimitedDethToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem currentDirsOnlyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem levelsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem levelsToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem levelsToolStripMenuItem3;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripLevel;
        private System.Windows.Forms.FlowLayoutPanel panelMainTop;
        private System.Windows.Forms.Panel panelMainBottom;
        private System.Windows.Forms.Panel panelStart;
        private System.Windows.Forms.FlowLayoutPanel panelScript;
        private Prinotix.Forms.ToolStripButtonsMenuItem closeItem;
        private System.Windows.Forms.Panel panelPostOpenScript;
        private Prinotix.Forms.Label findLabel;
        private Prinotix.Forms.TextBoxEx edtFindText;
        private Prinotix.Forms.CheckBox chkIgnoreCase;
        private Prinotix.Forms.Button btnCopyText;
        private Prinotix.Forms.Label replaceLabel;
        private Prinotix.Forms.TextBoxEx edtReplace;
        private System.Windows.Forms.Panel findReplacePanel;
        private Prinotix.Forms.GroupBox findReplaceGroupBox;
        private System.Windows.Forms.Panel panelFindReplace;
        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="rootPath">File path argument.</param>
        /// <param name="pluginId">Plugin identifier.</param>
        public BatchRenderRelink(string rootPath, int pluginId)
        {
            InitializeComponent();

            // The header menu shows Customize and Help, backed by the two context menus created by
            // the designer.
            HeaderMenu = new HeaderMenu(this);
            var customize = new HeaderMenuItem("Customize", customizeToolStripMenuItem);
            var help = new HeaderMenuItem("Help", ToolStripMenuItemHelp);
            HeaderMenu.AddItems( new[] { customize, help }, false );

            if (string.IsNullOrWhiteSpace(rootPath))
            {
                // With no root path given, the folder two levels above the executing assembly is
                // used, e.g. an assembly at X:\Root\Bin\Tool.dll gives X:\Root; the version file
                // is then read from its Settings subfolder.
                rootPath = AssetPath.GetDirectoryName(AssetPath.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }

            Plugin = (Product.Plugin)pluginId;
            Icon = Properties.Resources.Batch_Relink_Icon;

            // Must come before the config file lookup and any use of paths, since both read from
            // these properties.
            _commonProperties = CommonProperties.GetProperty(Plugin);

            _batchConfigFile = _commonProperties.Paths.GetBatchConfigFile(Plugin);

            // The close item goes at index 0 so it sits at the top of the extension menu; its
            // remove click and the menu's Closing event are handled elsewhere in the class.
            closeItem.RemoveToolTipText = "Close";
            closeItem.RemoveClick += item_RemoveClick;
            contextMenuStrip3dExtension.Items.Insert(0, closeItem);
            contextMenuStrip3dExtension.Closing += contextMenuStrip3dExtension_Closing;

            FillExtensions();

            // Only the PST plugin keeps the update, activation and about entries in the Help menu.
            if (Plugin != Product.Plugin.PST)
            {
                toolStripSeparatorUpdates.Visible = false;
                ChekUpdateMenuItem.Visible = false;

                toolStripSeparatorActivate.Visible = false;
                ActivateMenuItem.Visible = false;

                AboutMenuItem.Visible = false;
            }

            //------------------Very wrong! But maybe need very easy step at any update Assets Collector util.------------------
            collectPanel.collect_group.Visible = false;
            // The collect panel is reused here without its own group and include controls; the
            // relative path button, archive path box and archive button are moved into its bottom
            // text box panel.
            collectPanel.panelInclude.Visible = false;

            // The Y of the collect path box is kept so every control placed in that row below
            // shares the same baseline.
            var temp = collectPanel.textBoxCollectPath.Location.Y;
            // The set-path button and subdirectory box shift left by the width of SetRelativePath,
            // leaving room for that button at the right of the row.
            collectPanel.btnSetCollectPath.Location = new Point(collectPanel.btnSetCollectPath.Location.X - SetRelativePath.Width, temp);
            collectPanel.textBoxCollectSubdirectory.Location = new Point(collectPanel.textBoxCollectSubdirectory.Location.X - SetRelativePath.Width, temp);
            collectPanel.panelTextBoxBottom.Controls.Add(SetRelativePath);
            collectPanel.panelTextBoxBottom.Controls.Add(textBoxArchivePath);
            collectPanel.panelTextBoxBottom.Controls.Add(btnSetArchivePath);
            // The path box is stretched to end one pixel before the moved set-path button.
            collectPanel.textBoxCollectPath.Width = (collectPanel.btnSetCollectPath.Location.X - 1);
            //------------------------------------------------------------------


            string version = GetVersion(rootPath + @"\Settings\", "BatchRenderRelink");

            // The title always uses the PST product name, whatever plugin opened the window,
            // together with the version read from the settings folder.
            Text = Product.GetFullName(Product.Plugin.PST, version, false);

            Logging.Instance.Info("Start " + Text);
			
			// Reading MainModule of the current process can throw, for example when access is
			// denied; any failure is ignored so logging the host module never stops the window
			// from opening.
			try
            {
                var processPath = Process.GetCurrentProcess().MainModule?.FileName;
                if (processPath != null)
                {
                    FileVersionInfo processFileVersionInfo = FileVersionInfo.GetVersionInfo(processPath);
                    Logging.Instance.Info($"MainModule: {processPath}");
                    Logging.Instance.Info($"Version: {processFileVersionInfo.ProductVersion}");
                }
            }
            catch
            {
                // ignored
            }

            Logging.Instance.Info($"OS: {Environment.OSVersion}");

            // Removing each handler before adding it keeps this form's handler from being attached
            // twice to the same static event; the one handler serves both newly created and newly
            // loaded settings.
            BatchSettings.AfterCreateSettings -= SettingsBase_AfterCreateSettings;
            BatchSettings.AfterCreateSettings += SettingsBase_AfterCreateSettings;
            BatchSettings.AfterLoadSettings -= SettingsBase_AfterCreateSettings;
            BatchSettings.AfterLoadSettings += SettingsBase_AfterCreateSettings;

            // Without a valid license for this plugin, batch relinking is turned off in the
            // settings before the UI reads them.
            if (!DragDropTarget.GetLicenseInfo(Plugin))
            {
                BatchSettings.BatchMode.EnableRelinkBatch = false;
            }

            toolTip1.SetToolTip(BatchFastRelink, "Process files without opening");

            FillSearchGrid();
            // The right collect panel gets the script group's width and a fixed height of 155
            // pixels.
            panelCollectRightParent.Size = new Size(groupBoxUseScript.Width, 155);

            //-------------------------------
            collectPanel.textBoxCollectSubdirectory.Location = new Point(collectPanel.textBoxCollectSubdirectory.Location.X, temp);
            // Re-applies the saved Y to the subdirectory box and set-path button while keeping
            // their current X, so both stay on the same row after the steps above.
            collectPanel.btnSetCollectPath.Location = new Point(collectPanel.btnSetCollectPath.Location.X, temp);
            var textBoxCollectSubdirectoryRightEdge = collectPanel.textBoxCollectSubdirectory.Location.X + collectPanel.textBoxCollectSubdirectory.Width;
            SetRelativePath.Height = collectPanel.textBoxCollectPath.Height;
            // SetRelativePath is placed flush with the right edge of the subdirectory box and
            // matched to the path box height.
            SetRelativePath.Location = new Point(textBoxCollectSubdirectoryRightEdge, temp);
            // The set-path button of the collect panel is routed to this form's own handler.
            collectPanel.btnSetCollectPath.Click += btn_set_path_Click;
            collectPanel.label_map_dir.Location = new Point(collectPanel.textBoxCollectSubdirectory.Location.X - 2, 2);
            
            // One time only color theme initialization
            if (!ColorTheme.IsInit)
            {
                // The first window to open sets the shared theme from its preferences; later
                // windows adopt the shared theme so all of them stay consistent.
                UseDarkTheme = BatchSettings.Preferences.UseDarkTheme;
                ColorTheme.UseDarkTheme = UseDarkTheme;
            }
            else
            {
                UseDarkTheme = ColorTheme.UseDarkTheme;
            }

            // Applied after UseDarkTheme is settled, so colors match the chosen theme.
            SetInterfaceColor();

            //-------------------------------
            var collectPath = BatchSettings.MapCollector.CollectPath;
            // A blank collect path is replaced by the "<FilePath>" placeholder and written back to
            // the settings, so the text box and the stored value agree.
            if (string.IsNullOrWhiteSpace(collectPath))
            {
                collectPath = "<FilePath>";
                BatchSettings.MapCollector.CollectPath = collectPath;
            }
            collectPanel.textBoxCollectPath.Text = collectPath;
            // TextChanged is attached only after the initial Text is set, so loading the value
            // does not trigger the edit handler; the same order is kept for the subfolder box.
            collectPanel.textBoxCollectPath.TextChanged += edt_tx_path_TextChanged;

            var collectFolder = BatchSettings.MapCollector.SubFolder;
            if (string.IsNullOrWhiteSpace(collectFolder))
            {
                collectFolder = "<FileName>";
                BatchSettings.MapCollector.SubFolder = collectFolder;
            }
            collectPanel.textBoxCollectSubdirectory.Text = collectFolder;
            collectPanel.textBoxCollectSubdirectory.TextChanged += edt_sub_folder_TextChanged;

            SetRelativePath.Click += SetRelativePath_Click;

            // Lets script code ask this window to refresh its batch lists; see
            // MaxScript_AddtoBatchRenderRelink.
            MaxScript.AddtoBatchRenderRelink += MaxScript_AddtoBatchRenderRelink;

            customizeToolStripMenuItem.Opening += customizeToolStripMenuItem_DropDownOpening;
            customizeToolStripMenuItem.ItemClicked += customizeToolStripMenuItem_DropDownItemClicked;
            BatchContextMenu.Opening += BatchContextMenu_Opening;
            BatchContextMenu.ItemClicked += BatchContextMenu_ItemClicked;
            BatchMenuItemExpandFolder.DropDownItemClicked += BatchMenuItemExpand_DropDownItemClicked;
            BatchMenuItemExpandFiles.DropDownItemClicked += BatchMenuItemExpand_DropDownItemClicked;
            toolStripMenuItemEdit.Click += toolStripMenuItemEdit_Click;
            RenderSettingsButton.Click += RenderSettings_Click;
            ToolStripMenuItemHelp.ItemClicked += Menu_Item_Help_DropDownItemClicked;
            ButtonStart.Click += ButtonStart_Click;
            logFileMenuItem.DropDownItemClicked += Log_ItemClicked;
            // Recorded here, after every layout change above, as the reference height of the
            // collect panel.
            _collectPanelDefaultHeight = collectPanel.Height;
            
            // A maximum width of 0 leaves width unconstrained while capping the panel's height at
            // the script text box height.
            panelPostOpenScript.MaximumSize = new Size(0, ScriptTextBox.Height);

            // The preferences form events are static, so the same remove-then-add pattern keeps
            // this form attached only once.
            PreferencesForm.BeforePreferencesOpen -= PreferencesForm_BeforePreferencesOpen;
            PreferencesForm.AfterPreferencesClose -= PreferencesForm_AfterPreferencesClose;
            PreferencesForm.BeforePreferencesOpen += PreferencesForm_BeforePreferencesOpen;
            PreferencesForm.AfterPreferencesClose += PreferencesForm_AfterPreferencesClose;

            // Size and location are restored last so earlier layout work does not override the
            // saved window bounds.
            Size = BatchSettings.FilePathFinder.FormSize;
            Location = BatchSettings.FilePathFinder.FormLocation;

            _commonProperties.UpdateEnvironmentPaths();
        }

        /// <summary>
        /// Copies the find/replace text, case option and relink, search and find/replace check
        /// boxes into the batch mode settings, pushes the collect panel's search folders into the
        /// search settings, then saves. Called first in ButtonStart_Click so the run sees the
        /// current UI state.
        /// </summary>
        private void SaveSettings()
        {
            BatchSettings.BatchMode.FindText = edtFindText.Text;
            BatchSettings.BatchMode.ReplaceText = edtReplace.Text;
            BatchSettings.BatchMode.FindReplaceIgnoreCase = chkIgnoreCase.Checked;
            BatchSettings.BatchMode.EnableRelinkBatch = CheckBoxEnableBatchAssetTracking.Checked;
            BatchSettings.BatchMode.BatchSearch = CheckBoxBatchSearchRelink.Checked;
            BatchSettings.BatchMode.FindReplace = CheckBoxBatchFindReplace.Checked;
            collectPanel.UpdateSearchDirs(BatchSettings.SearchSettings.SearchDirs);

            BatchSettings.Save();
        }

        /// <summary>
        /// Runs after batch settings are created or loaded. For BatchSettings it merges the default
        /// model extensions into ModelsExtensions without adding duplicates; for RenderSettings
        /// whose GammaOut is below 0.001, treated as unset, it fills the value by querying
        /// MAXScript's fileOutGamma.
        /// </summary>
        private void SettingsBase_AfterCreateSettings(object sender, EventArgs e)
        {
            if (sender is BatchSettings batchSettings)
            {
                var defaultExtensions = ExtensionsManager.GetDefaultModelsExtensions(true);
                foreach (var extension in defaultExtensions)
                {
                    batchSettings.ModelsExtensions.AddUnique(extension, true);
                }
            }
            else if (sender is RenderSettings settings && settings.GammaOut < 0.001)
            {
                settings.GammaOut = (float) Maxscript.ExecuteFloatMaxscriptQuery("fileOutGamma");
            }
        }

        private void PreferencesForm_BeforePreferencesOpen(object sender, EventArgs e)
        {
            // Settings are saved before the preferences form opens so it works on the values
            // currently shown in this window.
            BatchSettings.Save();
        }

        private void PreferencesForm_AfterPreferencesClose(object sender, EventArgs e)
        {
            // After a reset for this plugin the window closes itself, and the config file is
            // deleted once the form is disposed; a reset for another plugin does nothing here.
            // Without a reset, the cached settings are dropped so edits made in preferences are
            // picked up.
            var preferencesForm = (PreferencesForm)sender;
            if (preferencesForm.ResetSettings)
            {
                if (preferencesForm.ParentPlugin == Plugin)
                {
                    // close form and reload
                    Disposed += Form_ResetSettingsAndDisposed;
                    // The window is hidden before Close so it disappears at once, and the disposal
                    // handler is attached first so it runs when the form is disposed.
                    Visible = false;
                    Close();
                }
            }
            else
            {
                // Reload batch settings
                ReloadBatchSettings();
            }
        }

        private void Form_ResetSettingsAndDisposed(object sender, EventArgs e)
        {
            // Deletes the batch config file if it exists; a missing file is not an error.
            if (File.Exists(_batchConfigFile))
            {
                File.Delete(_batchConfigFile);
            }
        }

        /// <summary>
        /// Runs the batch job. dialogResult acts as a stop flag: the before-event sets it, and each
        /// stage runs only while it is still false, so a true result from any stage skips every
        /// later stage. Stage order is IES render, then models (relink or archive, then render),
        /// then materials (relink or archive, then render).
        /// </summary>
        private void ButtonStart_Click(object sender, EventArgs e)
        {
            SaveSettings();

            var dialogResult = MaxScript.OnBeforeBatchRenderRelink(this);

            // For plugins other than PST, script-driven gallery database requests are routed to
            // this form during the run.
            if (Plugin != Product.Plugin.PST)
            {
                MaxScript.AddToGalleryDatabase -= MaxScript_AddToDatabase;
                MaxScript.AddToGalleryDatabase += MaxScript_AddToDatabase;
                MaxScript.AddItemsToGalleryDatabase -= MaxScript_AddMaterialsToDatabase;
                MaxScript.AddItemsToGalleryDatabase += MaxScript_AddMaterialsToDatabase;
                MaxScript.SearchDataBaseAssets -= MaxScript_SearchDataBaseAssets;
                MaxScript.SearchDataBaseAssets += MaxScript_SearchDataBaseAssets;
            }

            // The Help item is shown only when the PST help file exists.
            var helpFileName = GetHelpFile(Product.Plugin.PST.ToString(), ".chm");

            HelpMenuItem.Visible = File.Exists(helpFileName);

            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();

            // -1 asks the folder search for every subfolder level and 0 for the listed folder
            // only.
            var searchLevel = IncludeSubFolders.Checked ? -1 : 0;

            var iesRenderLog = new StringBuilder();
            var modelRenderLog = new StringBuilder();
            var materialRenderLog = new StringBuilder();
            // The window is hidden during the run unless the before-event already stopped it; it
            // is shown again after the stages whatever their result.
            if (!dialogResult)
            {
                Visible = false;
            }

            // IES Lights Render
            if (!dialogResult && BatchSettings.BatchMode.EnableRenderBatch && chkIncludeIES.Checked)
            {
                // IES files are rendered only: no relink or archive step applies to them, and the
                // stage runs only when render batch is enabled and IES is included.
                var b = _batchListTypes[ShellControls.TreeViewType.Ies];
                var iesFiles = GetFiles(searchLevel, ShellControls.TreeViewType.Ies);
                dialogResult = MaxScript.OnStartBatchRender(this, b.List, ShellControls.TreeViewType.Ies, iesFiles, ref iesRenderLog, SkipExistingImages.Checked);
                iesFiles.Clear();
            }

            // Models Render
            if (!dialogResult && chkIncludeModels.Checked)
            {
                var b = _batchListTypes[ShellControls.TreeViewType.Models];
                var modelFiles = GetFiles(searchLevel, ShellControls.TreeViewType.Models);

                // Relinking or archiving runs before rendering, so the render stage sees the
                // relinked files; a true result from the relink stage also skips the render.
                if (BatchSettings.BatchMode.EnableRelinkBatch ||
                    BatchSettings.BatchMode.BatchArchive)
                {
                    dialogResult =
                        MaxScript.OnStartRelink(this, b.List, ShellControls.TreeViewType.Models, modelFiles);
                }

                if (!dialogResult && BatchSettings.BatchMode.EnableRenderBatch)
                {
                    dialogResult = MaxScript.OnStartBatchRender(
                        this, b.List, ShellControls.TreeViewType.Models, modelFiles, ref modelRenderLog, SkipExistingImages.Checked);
                    // The list is cleared after rendering; the render log is filled through the
                    // ref argument and written later by FormatLog.
                    modelFiles.Clear();
                }
            }

            // Material Samples Render
            if (!dialogResult && chkIncludeMaterials.Checked)
            {
                var b = _batchListTypes[ShellControls.TreeViewType.Materials];
                var materialFiles = GetFiles(searchLevel, ShellControls.TreeViewType.Materials);

                if (BatchSettings.BatchMode.EnableRelinkBatch ||
                    BatchSettings.BatchMode.BatchArchive)
                {
                    // Same relink-then-render sequence as for models, applied to the collected
                    // material files.
                    dialogResult = MaxScript.OnStartRelink(this, b.List, ShellControls.TreeViewType.Materials, materialFiles);
                }

                if (!dialogResult && BatchSettings.BatchMode.EnableRenderBatch)
                {
                    dialogResult = MaxScript.OnStartBatchRender(this, b.List, ShellControls.TreeViewType.Materials, materialFiles, ref materialRenderLog, SkipExistingImages.Checked);
                    materialFiles.Clear();
                }
            }

            // All three logs are written and echoed even when a stage stopped the run early; logs
            // that stayed empty are skipped inside FormatLog.
            FormatLog(iesRenderLog, modelRenderLog, materialRenderLog);

            // Restore form visibility
            Visible = true;

            // - AfterBatchRenderRelink -
            MaxScript.OnAfterBatchRenderRelink(this);

            // Reload Property Settings
            ReloadBatchSettings();

            // Detaches the gallery add handler attached at the start of the run.
            MaxScript.AddToGalleryDatabase -= MaxScript_AddToDatabase;

        }

        /// <summary>
        /// Resolves the requested assets through the plugin's database only when that database
        /// exists and reports itself available; otherwise e.ResolvedAssets is left as the caller
        /// set it.
        /// </summary>
        private void MaxScript_SearchDataBaseAssets(object sender, SearchDataBaseAssetsEventArgs e)
        {
            var dataBase = CommonProperties.GetProperty(Plugin)?.DataBase;
            if (dataBase != null && dataBase.IsDatabaseAvalible)
            {
                e.ResolvedAssets = dataBase.GetDataBaseAssets(e.SearchAssets);
            }
        }

        private void ReloadBatchSettings()
        {
            // Clears the cached settings field; nothing is read back from disk here.
            _batchSettings = null;
        }

        /// <summary>
        /// Writes the three render logs to a text file when the SaveTxtLog preference (default
        /// true) and render batch are both on, then prints each non-empty log in MAXScript through
        /// format calls. Any file error is appended to the IES log, so it still shows in the
        /// printed output. All three builders are cleared at the end.
        /// </summary>
        private void FormatLog(StringBuilder iesRenderLog, StringBuilder modelRenderLog, StringBuilder materialRenderLog)
        {
            if (BatchSettings.Preferences.GetSetting(PrefNames.SaveTxtLog, true) && BatchSettings.BatchMode.EnableRenderBatch)
            {
                try
                {
                    // Name part follows the en-US pattern <weekday>.<two-digit
                    // day>.<month>.<year>.<12-hour hour>h.<minutes>min., and the file becomes
                    // "Batch Render " plus that text plus "log", so two runs in the same minute
                    // write the same file.
                    var date = DateTime.Now.ToString("dddd.dd.M.yyyy.hh\\h.mm\\min.",
                        CultureInfo.CreateSpecificCulture("en-US"));
                    var path = AssetPath.Combine(_commonProperties.Paths.Root, @"Temp\Log");

                    // Creates the Temp\Log folder under the plugin root when it is missing, before
                    // the file count is read.
                    DirectoryEx.CreateDirectory(path, true);

                    var file = AssetPath.Combine(path, "Batch Render " + date + "log");

                    var fileNames = Directory.GetFiles(path);
                    // When more than 75 files are in the log folder, every file there is deleted,
                    // not only the oldest, before the new log is written.
                    if (fileNames.Length > 75)
                    {
                        // Clear old log files
                        foreach (var fileName in fileNames)
                        {
                            File.Delete(fileName);
                        }
                    }

                    // Opened with append set to false, so an existing file of the same name is
                    // overwritten; text is written as UTF-8.
                    var outputFile = new StreamWriter(file, false, System.Text.Encoding.UTF8);

                    if (iesRenderLog.Length > 0)
                    {
                        outputFile.WriteLine(iesRenderLog);
                    }

                    if (modelRenderLog.Length > 0)
                    {
                        outputFile.WriteLine(modelRenderLog);
                    }

                    if (materialRenderLog.Length > 0)
                    {
                        outputFile.WriteLine(materialRenderLog);
                    }

                    outputFile.Flush();
                    outputFile.Close();
                }
                catch (Exception outputFileException)
                {
                    iesRenderLog.AppendLine("Exception: " + outputFileException.Message);
                }
            }

            // Each non-empty log becomes one format call whose pattern is the log followed by two
            // newlines, all joined into one command string.
            var str = new StringBuilder();
            if (iesRenderLog.Length > 0)
            {
                // Each log is placed inside a MAXScript string literal with backslashes and double
                // quotes escaped.
                str.AppendFormat("(format \"%\n\n\" \"{0}\");", EscapeMaxscriptString(iesRenderLog));
            }

            if (modelRenderLog.Length > 0)
            {
                str.AppendFormat("(format \"%\n\n\" \"{0}\");", EscapeMaxscriptString(modelRenderLog));
            }

            if (materialRenderLog.Length > 0)
            {
                str.AppendFormat("(format \"%\n\n\" \"{0}\");", EscapeMaxscriptString(materialRenderLog));
            }

            // Runs even when every log is empty, in which case the command string is empty.
            Maxscript.ExecuteMaxscriptCommand(str.ToString());

            str.Clear();
            iesRenderLog.Clear();
            modelRenderLog.Clear();
            materialRenderLog.Clear();
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; in the other order the backslashes
        /// added for quotes would be doubled again. Example: C:\a "b" becomes C:\\a \"b\".
        /// </summary>
        private static string EscapeMaxscriptString(StringBuilder text)
        {
            return text.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Builds the file list for one asset type from the checked entries of its batch list. An
        /// entry that names an existing file is taken as is; any other entry is searched as a
        /// folder to the given depth with the list's file mask.
        /// </summary>
        private List<string> GetFiles(int searchLevel, ShellControls.TreeViewType type)
        {
            var fileNames = new List<string>();

            var batchList = _batchListTypes[type];

            List<string> extensions = null;
            // Only models pass an explicit extension list to GetFileMask; IES and material lists
            // get null.
            if (type == ShellControls.TreeViewType.Models)
            {
                extensions = GetModelsExtension(false);
            }

            var fileMask = batchList.GetFileMask(extensions);

            foreach (ListViewItem item in batchList.List.CheckedItems)
            {
                if (FileEx.Exists(item.Text))
                {
                    fileNames.Add(item.Text);
                }
                else
                {
                    SystemSearch.GetFiles(item.Text, ref fileNames, searchLevel, fileMask, true);
                }
            }

            // Distinct drops duplicates by exact, case-sensitive string match, so a file that is
            // both checked directly and found inside a checked folder appears once when both paths
            // are spelled the same.
            return fileNames.Distinct().ToList();
        }

        /// <summary>
        /// Refreshes every batch list when script code sends a non-empty path list; an empty list
        /// leaves the lists untouched.
        /// </summary>
        private void MaxScript_AddtoBatchRenderRelink(object sender, ListPathEventArgs e)
        {
            if (e.Files.Length == 0)
            {
                return;
            }

            foreach (BatchlistType batchListType in _batchListTypes.Values)
            {
                batchListType.UpdateList();
            }
        }
    }
}
