/*
 * Handles startup settings checks, the Help menu, temporary status-bar messages, cache and
 * database preparation, per-plugin UI tweaks and the event wiring done in Initialize, plus the
 * color and label actions raised by the status panel. PushStatusMessage and UpdateStatusLabel
 * share one timer whose Tag holds the text to restore: while the timer runs, new status text only
 * replaces that Tag, and the tick handler writes it back and ends the list's update refresh.
 * CheckSettings runs SettingsUpgrade as its last step. Initialize builds the comment editor only
 * after the category info and explorer list setup, and hooks the MaxScript, scene and command
 * events whose handlers live in other parts of the form.
 */
#region

using Autodesk.Max;
using Prinotix.Classes;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using static Prinotix.Configuration.FilterSettings;
using Prinotix.DataBase;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.ImageStorage;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Prinotix.Settings;
using Prinotix.Shared;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Controls.ManagerContextMenu;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using static Prinotix.Manager.Forms.ColorGridControl;
using Prinotix.Manager.Localization;
using Prinotix.Manager.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.ToolStripStatus;
using MaxCustomControls;
using Microsoft.VisualBasic;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.Manager.Commands;
using Prinotix.Thumbnail;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Policy;
using System.Threading;
using System.Windows.Forms;
using Category = Prinotix.Manager.AssetFilters.Category;


#endregion

namespace Prinotix.Manager
{
    public sealed partial class MainForm : MainFormBase
    {
        /// <summary>
        /// Compares the stored settings version with "1.01"; on a mismatch it tries to migrate
        /// values, then stamps and saves the version, so a matching store skips this work on later
        /// calls.
        /// </summary>
        static void SettingsUpgrade()
        {
            if (Prinotix.Manager.Forms.Properties.Settings.Default.SettingsVersion != "1.01")
            {
                try
                {
                    // Upgrade migrates user settings from a previous application version's store;
                    // any exception is ignored, so the stamp below is written whether or not
                    // migration worked.
                    Prinotix.Manager.Forms.Properties.Settings.Default.Upgrade();
                }
                catch
                {
                }

                // Writing the version even after a failed Upgrade means the migration is attempted
                // only once for a given settings store.
                Prinotix.Manager.Forms.Properties.Settings.Default.SettingsVersion = "1.01";
                Prinotix.Manager.Forms.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Forces the user configuration to load inside a try block; a malformed file raises
        /// ConfigurationErrorsException, and the file named in it is deleted. SettingsUpgrade runs
        /// afterwards in every case.
        /// </summary>
        static void CheckSettings()
        {
            try
            {
                // Only the side effect counts here: opening the per-user configuration parses the
                // file, which throws on a broken one. The path itself is discarded.
                _ = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;

                // Reading a settings property loads the settings store, which can also throw on a
                // corrupt file; the empty trace write in the body produces no output.
                if (Prinotix.Manager.Forms.Properties.Settings.Default.AssetHistoryPaths != null)
                {
                    Trace.Write(string.Empty);
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                // The exception's Filename is checked for existence before deleting, because it
                // may point to a file that is not on disk.
                if (AssetFile.Exists(ex.Filename))
                {
                    AssetFile.Delete(ex.Filename);
                }
            }

            SettingsUpgrade();
        }

        /// <summary>
        /// Matches the clicked item against each Help menu entry in turn; every branch returns, so
        /// one click runs exactly one action, and an unmatched item does nothing.
        /// </summary>
        void Menu_Item_Help_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == this.HelpMenuItem)
            {
                try
                {
                    // The plugin enum is passed as an int to pick this plugin's manual page; a
                    // failure to open it is shown to the user rather than thrown.
                    Helpers.OpenUrl(WebInfo.GetManualLink((int)this.Plugin));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, Prinotix.Manager.Localization.Properties.Resources.MiskFormEvents_OpenHelpFileCaption);
                }

                return;
            }

            if (e.ClickedItem == this.WhatNewMenuItem)
            {
                try
                {
                    Helpers.OpenUrl(WebInfo.GetChangelogPage((int)this.Plugin));
                }
                catch (Exception ex2)
                {
                    MessageBox.Show(this, ex2.Message, e.ClickedItem.Text);
                }

                return;
            }

            if (e.ClickedItem == this.VideoTutorsMenuItem)
            {
                try
                {
                    Helpers.OpenUrl(WebInfo.GetVideo((int)this.Plugin));
                }
                catch (Exception ex3)
                {
                    MessageBox.Show(this, ex3.Message, Prinotix.Manager.Localization.Properties.Resources.BatchRelink_OpenTheLinkCaption);
                }

                return;
            }

            if (e.ClickedItem == this.HotKeysMenuItem)
            {
                // The hotkeys dialog is given the plugin's settings path and shown modally over
                // this form.
                HotkeysForm hotkeysForm = new HotkeysForm(PluginContext.Paths.Settings);
                hotkeysForm.ShowDialog(this);

                return;
            }

            if (e.ClickedItem == this.ActivateMenuItem)
            {
                // The flag is set before ActivateLicense, which may return early without running
                // the registration script, leaving the flag set anyway.
                enable_license_dialog = true;
                ActivateLicense();

                return;
            }

            if (e.ClickedItem == this.BackupSettings)
            {
                // Builds a MaxScript call to the macro named after the plugin. For Plugin =
                // TextureManager this gives: macros.run "Prinotix" "TextureManager_Backup".
                string executeCommand = $"macros.run \"Prinotix\" \"{ this.Plugin.ToString() }_Backup\"";
                MaxScript.OnExecuteMaxScript(executeCommand, this.Plugin, true);

                return;
            }

            if (e.ClickedItem == this.SupportRequestMenuItem)
            {
                // Same macro naming as the backup entry, with the _Support suffix, for example
                // "TextureManager_Support".
                string executeCommand = $"macros.run \"Prinotix\" \"{ this.Plugin.ToString() }_Support\"";
                MaxScript.OnExecuteMaxScript(executeCommand, this.Plugin, true);

                return;
            }

            if (e.ClickedItem == this.ChekUpdateMenuItem)
            {
                // Same pattern again; the macro name ends in _Check_Updates.
                string executeCommand = $"macros.run \"Prinotix\" \"{ this.Plugin.ToString() }_Check_Updates\"";
                MaxScript.OnExecuteMaxScript(executeCommand, this.Plugin, true);

                return;
            }

            if(e.ClickedItem == this.AboutMenuItem)
            {
                string version = this.GetVersion();
                // The About dialog shows the last write time of CheckUpdate.mse;
                // File.GetLastWriteTime returns a fixed placeholder time instead of throwing when
                // the file is missing.
                DateTime lastWrite = File.GetLastWriteTime(AssetPath.Combine(this.PluginContext.Paths.AssembliesRoot, @"Services\CheckUpdate.mse"));

                About about = new About((int)this.PluginContext.Paths.Plugin, version, this.PluginContext.Paths.AssembliesRoot, lastWrite);
                about.ShowDialog(this);

                return;
            }
        }

        /// <summary>
        /// Runs Registration.mse from the Services folder only while RegistrationForm.Plugin is 0;
        /// any non-zero value skips the script.
        /// </summary>
        void ActivateLicense()
        {
            if (RegistrationForm.Plugin != 0)
            {
                return;
            }

            MaxScript.OnStartScriptFile(AssetPath.Combine(this.PluginContext.Paths.AssembliesRoot, ("Services\\Registration.mse")), Plugin, true);
        }

        string GetVersion()
        {
            // Reads the Version key in the Main section of version.ini under the assemblies root,
            // passing an empty string as the default.
            return IniSettings.GetIniSetting(AssetPath.Combine(this.PluginContext.Paths.AssembliesRoot, "version.ini"), "Main", "Version", "");
        }

        void splitContainer_SplitterMoved(object sender, EventArgs e)
        {
            // Gives keyboard focus back to the current list after the splitter is dragged.
            this.CurrentList.Select();
        }

        /// <summary>
        /// Shows a status message for a limited time, then restores the text that was on screen
        /// before. A duration of -1 leaves the message up indefinitely: the timer stays stopped, so
        /// any restore still pending from an earlier call is cancelled. When drawListMessage is
        /// given, the text is also painted large over the current list until the tick handler
        /// refreshes it.
        /// </summary>
        public override void PushStatusMessage(string message, int milliseconds, string drawListMessage = null)
        {
            string displayedMessage = StatusDataPanel.GetStatusText();

            // The timer is created on first use and added to the form's components container, so
            // it is disposed along with the form.
            if (this._formStatusMessageTimer == null)
            {
                this._formStatusMessageTimer = new System.Windows.Forms.Timer(this.components);
                this._formStatusMessageTimer.Tick += new EventHandler(this.StatusMessageTimer_Tick);
            }

            // Stopping first cancels a restore still pending from an earlier call. It also makes
            // UpdateStatusLabel below write to the panel instead of the Tag.
            this._formStatusMessageTimer.Stop();

            // An empty status bar combined with a short duration, e.g. 500 ms, is stretched to
            // FINISH_PORTION_SIZE. Durations of 1000 ms or more are used as given.
            if (string.IsNullOrWhiteSpace(displayedMessage) && milliseconds < 1000 && milliseconds != -1)
            {
                milliseconds = FINISH_PORTION_SIZE;
            }

            if (milliseconds != -1)
            {
                this._formStatusMessageTimer.Interval = milliseconds;
                // The Tag keeps the text shown before this call. For example, with "Ready" on
                // screen, pushing "Copying" for 2000 ms shows Copying and puts Ready back after
                // two seconds.
                this._formStatusMessageTimer.Tag = displayedMessage;
            }

            // This must run before Start: once the timer is enabled, UpdateStatusLabel only stores
            // the text in the Tag and the new message would never appear.
            this.UpdateStatusLabel(message);

            if (milliseconds != -1)
            {
                this._formStatusMessageTimer.Start();
            }

            if (!string.IsNullOrWhiteSpace(drawListMessage))
            {
                // Starts the list's update refresh before painting over it; the tick handler calls
                // EndUpdateRefresh and Refresh to bring the items back.
                this.CurrentList.BeginUpdateRefresh();

                using (Graphics graphics = Graphics.FromHwnd(this.CurrentList.Handle))
                {
                    // A list with no visible area is left unpainted, and the method returns here.
                    if (graphics.VisibleClipBounds.Height < 1f || graphics.VisibleClipBounds.Width < 1f)
                    {
                        return;
                    }

                    graphics.CompositingQuality = CompositingQuality.HighQuality;
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.SmoothingMode = SmoothingMode.HighQuality;

                    // The text is drawn into an offscreen buffer the size of the list's bounds and
                    // then copied to the screen in one Render call.
                    BufferedGraphics bufferedGraphics = BufferedGraphicsManager.Current.Allocate(graphics, this.CurrentList.Bounds);

                    using (Graphics g = bufferedGraphics.Graphics)
                    {
                        g.Clear(this.CurrentList.BackColor);

                        using (StringFormat modeFormatter = new StringFormat(StringFormatFlags.FitBlackBox) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.None })
                        {
                            Rectangle gr = this.CurrentList.Bounds;
                            // Shrinks the text area by 15 pixels on each side, so a 400 x 300 list
                            // gives a 370 x 270 box in which the text is centred both ways in a 20
                            // pt font of the list's family.
                            gr.Inflate(-15, -15);

                            using (Font drawFont = new Font(this.CurrentList.Font.FontFamily, 20f))
                            {
                                using (SolidBrush drawBrush = new SolidBrush(this.CurrentList.ForeColor))
                                {
                                    g.DrawString(drawListMessage, drawFont, drawBrush, gr, modeFormatter);
                                }
                            }
                        }

                        bufferedGraphics.Render(graphics);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the timer one-shot by stopping it first, then restores the saved text. The stop
        /// must come before UpdateStatusLabel, which otherwise would write only to the Tag.
        /// </summary>
        void StatusMessageTimer_Tick(object sender, EventArgs e)
        {
            this._formStatusMessageTimer.Stop();

            if (this._formStatusMessageTimer.Tag is string)
            {
                this.UpdateStatusLabel((string)this._formStatusMessageTimer.Tag);
            }

            // Ends the list's update refresh and redraws it on the list's thread, clearing any
            // message painted over it. This runs on every tick, whether or not a list message was
            // drawn.
            this.CurrentList.InvokeIfNeeded(delegate
            {
                this.CurrentList.EndUpdateRefresh(false);
                this.CurrentList.Refresh();
            });
        }

        /// <summary>
        /// While a timed message is showing, new text only replaces the Tag, so the temporary
        /// message stays and the new text appears when the timer fires. Otherwise the panel is
        /// updated through InvokeIfNeeded, and text equal to what is already shown is skipped.
        /// </summary>
        public override void UpdateStatusLabel(string message)
        {
            if (this._formStatusMessageTimer != null && this._formStatusMessageTimer.Enabled)
            {
                this._formStatusMessageTimer.Tag = message;

                return;
            }

            if (StatusDataPanel.GetStatusText() == message)
            {
                return;
            }

            this.InvokeIfNeeded(delegate
            {
                StatusDataPanel.SetStatusText(message);
            });
        }

        /// <summary>
        /// Deletes the whole cache directory, with subfolders, once it holds more than 25000 files
        /// matching the pattern directly inside it (GetFiles does not search subfolders here). For
        /// example, 25001 .jpeg files trigger deletion and exactly 25000 do not. Errors are logged,
        /// not thrown.
        /// </summary>
        static void ClearChache(string cacheDir, string extension = "*.jpeg")
        {
            if (Directory.Exists(cacheDir))
            {
                try
                {
                    if (Directory.GetFiles(cacheDir, @extension).Length > 25000)
                    {
                        Directory.Delete(cacheDir, true);
                    }
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Error(ex);
                }
            }
        }

        /// <summary>
        /// Creates the database only for plugins that support one, only for SQLite, and only when
        /// the file does not exist yet. An existing file is never recreated.
        /// </summary>
        void CreateDataBase()
        {
            if (Product.SupportDataBase(this.Plugin))
            {
                if (this.PluginContext.SQLType == DataBase.SQLType.SQLite)
                {
                    if (!File.Exists(this.PluginContext.Paths.DataBasePath))
                    {
                        // When no database object exists, nothing is created and no error is
                        // reported.
                        if(this.PluginContext.DataBase != null)
                        {
                            this.PluginContext.DataBase.CreateDataBase();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Adjusts the toolbar and menu per plugin: TextureManager hides the backup entry, and
        /// VideoManager also hides the size slider and view-style button and forces the Details
        /// view. The material manager plugins and any plugin not listed keep the defaults.
        /// </summary>
        void CustomizePlugin()
        {
            switch (Plugin)
            {
                case Product.Plugin.TextureManager:
                    {
                        this.BackupSettings.Visible = false;
                        break;
                    }
                case Product.Plugin.VideoManager:
                    {
                        this.ImageSizeSlider.Visible = false;
                        this.ViewStyleButton.Visible = false;
                        this.BackupSettings.Visible = false;
                        this.CurrentList.View = ListViewType.Details;
                        break;
                    }

                case Product.Plugin.ClassicMaterialManager:
                case Product.Plugin.CoronaMaterialManager:
                case Product.Plugin.MentalRayMaterialManager:
                case Product.Plugin.VrayMaterialManager:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Connects the form to its panels, lists, commands and 3ds Max notifications. Category
        /// info and the explorer list are set up before UserComments is built from
        /// ExplorerFilesList, and ApplayIni runs after the list options are set.
        /// </summary>
        void Initialize()
        {
            SessionState.Begin(PluginContext.Paths.Settings);

            StatusDataPanel.ManageCategories += StatusDataPanel_ManageCategories;
            StatusDataPanel.ManageAssetsClick += StatusDataPanel_ManageAssetsClick;
            StatusDataPanel.FilterUpdate += StatusDataPanel_FilterUpdate;
            StatusDataPanel.FilterColors += StatusDataPanel_FilterColors;

            customizeContextMenu.AddMenuCommands(this);
            toolsContextMenu.AddMenuCommands(Plugin, this.AssetFilesList);

            AssetTabPage.SetMainForm(this);

            this.ExplorerUtilityToolStrip.SetMainForm(this);
            this.ExplorerNavigationPanel.SetMainForm(this);
            this.ExplorerPanel.SetParentForm(this);

            InitCategoryInfo();
            InitializeExplorerFilesList();
            // The status panel's comment box edits the descriptions of the list's selected files.
            _userComments = new UserComments(StatusDataPanel, ExplorerFilesList);

            SearchUiContext.UiControl = this;

            ExplorerNavigationPanel.AddressComboBox.Navigate += addressComboBox_Navigate;
            ExplorerNavigationPanel.AddressComboBox.ExplorerMenuShow += addressComboBox_ExplorerMenuShow;

            // UnlockSelected is hooked so the shell watcher is paused while the command runs and
            // restarted when it completes. Plugins without this command skip the hook.
            AbstractCommand unlockSelectedCommand = CommandManager.GetCommand(Plugin, CommandNames.UnlockSelected);
            if (unlockSelectedCommand != null)
            {
                unlockSelectedCommand.RunCommand += Command_RunCommand;
                unlockSelectedCommand.CompleteCommand += Command_CompleteCommand;
            }

            if (this.AssetFilesList != null)
            {
                this.AssetFilesList.ItemMouseHover += ListView_ItemMouseHover;
                // Removing the handler before adding it keeps it attached once, even if this code
                // runs more than once.
                this.AssetFilesList.ItemsSelectionCompleted -= ListView_SelectionComplete;
                this.AssetFilesList.ItemsSelectionCompleted += ListView_SelectionComplete;
                this.AssetFilesList.ItemsChanged += AssetFilesList_ItemsChanged;
                this.AssetFilesList.AfterLabelEdit += AssetFilesList_AfterLabelEdit;
                this.AssetFilesList.KeyUp += ControlKeyUp;
                this.AssetFilesList.MouseWheel += ListView_MouseWheel;
                this.AssetFilesList.ColumnClick += ListViewColumnClick;
                // ItemsChanged gets a second handler here; both run on every change.
                this.AssetFilesList.ItemsChanged += AssetListView_ItemsChanged;
                this.AssetFilesList.ItemChanged += ListView_ItemChanged;
                this.AssetFilesList.CacheStart += ListView_CacheStart;
                this.AssetFilesList.CacheComplete += ListView_CacheComplete;
                this.AssetFilesList.MouseDoubleClick += AssetFilesList_MouseDoubleClick;
                this.AssetFilesList.ItemSubcontrolClick += ListView_ItemSubcontrolClick;
                this.AssetFilesList.InitItemControls += ListView_InitItemControls;
                this.AssetFilesList.SelectByKeyBoard = true;
                this.AssetFilesList.ShowItemToolTips = PluginContext.Config.Interface.ShowListViewToolTips;

                MaxScript.SearchDataBaseAssets += MaxScript_SearchDataBaseAssets;

            }

            if (this.ExplorerFilesList != null)
            {
                this.ExplorerFilesList.SelectByKeyBoard = true;
                this.ExplorerFilesList.ShowItemToolTips = PluginContext.Config.Interface.ShowListViewToolTips;
            }

            ApplayIni();

            // Callbacks are started before the scene, file and shutdown events below are
            // subscribed.
            MaxNotifications.Instance.StartCallBacks();
            MaxNotifications.Instance.ShutDownCallback += MaxNotifications_ShutDownCallback;
            MaxNotifications.Instance.SceneMaterialsChanged += MaxNotifications_SceneMaterialsChanged;
            MaxNotifications.Instance.SelectionChanged += MaxNotifications_SelectionChanged;
            MaxNotifications.Instance.FilePreOpen += Instance_FilePreOpen;
            MaxNotifications.Instance.XrefPostMerge += Instance_XrefPostMerge;
            MaxNotifications.Instance.FilePostOpen += Instance_FilePostOpen;
            MaxNotifications.Instance.FilePostSave += Instance_FilePostSave;
            MaxNotifications.Instance.SceneNodeChanged += Instance_SceneNodeChanged;
            Configuration.PropertyChanged += IniSetting_PropertyChanged;

            this.Activated += MainForm_Activated;
            this.Deactivate += MainForm_Deactivate;
            this.ResizeEnd += MainForm_ResizeEnd;
            this.ExplorerNavigationPanel.SizeChanged += ExplorerNavigationPanel_SizeChanged;
            this.ExplorerNavigationPanel.SearchStripWidthChanged += ExplorerNavigationPanel_SizeChanged;
            // KeyPreview lets the form's KeyDown see keys before the focused child control handles
            // them.
            this.KeyPreview = true;

            this.KeyDown += delegate (object sender, KeyEventArgs args)
            {
                // Ctrl+Shift+F is tested first because the plain Ctrl+F test below also matches
                // when Shift is held.
                if (args.Control && args.Shift && args.KeyCode == Keys.F)
                {
                    this.ExplorerUtilityToolStrip.TextBoxFilter.Focus();
                    return;
                }

                if (args.Control && args.KeyCode == Keys.F)
                {
                    this.ExplorerNavigationPanel.TextBoxSearch.Focus();
                    return;
                }
            };
        }

        void Command_RunCommand(object sender, CommandEventArgs e)
        {
            // Pauses the shell watcher while a command runs; the null check covers a watcher that
            // was never created.
            shellWather?.Stop();
        }

        /// <summary>
        /// After a MassRename in the Materials tree, each name mapping whose OldPath equals a
        /// selected item's text renames that material item, using only the first match. The shell
        /// watcher is restarted after any command, renamed or not.
        /// </summary>
        void Command_CompleteCommand(object sender, CommandEventArgs e)
        {
            if (sender is MassRename massRename)
            {
                if (this.CurrentTreeView != null && this.CurrentTreeView.Type == AssetCategory.Materials)
                {
                    List<NameMapping> renameData = e.Data as List<NameMapping>;
                    if (renameData != null)
                    {
                        foreach (var name in renameData)
                        {
                            var item = this.ExplorerFilesList.SelectedShellItems.FirstOrDefault(itm => itm.Text == name.OldPath);
                            if (item != null)
                            {
                                RenameMaterialItem(this.ExplorerFilesList, item as MaterialListItem, name.NewPath);
                            }
                        }
                    }
                }
            }

            shellWather?.Start();
        }

        /// <summary>
        /// Applies color-data actions from the status panel. Filter updates the color filter and
        /// reapplies filters, and Search refreshes the folder when no colors are given and
        /// otherwise searches with them as a single group. Select picks list items that have color
        /// data close to the chosen colors, and Include runs the DuplicateRemove command if it
        /// exists.
        /// </summary>
        void StatusDataPanel_FilterColors(object sender, IEnumerable<FileColorInfo> colorsData, Prinotix.Manager.ToolStripStatus.StatusData.ManageType updateType)
        {
            switch (updateType)
            {
                case Prinotix.Manager.ToolStripStatus.StatusData.ManageType.Filter:
                    {
                        this.PluginContext.Config.AssetFilters.UpdateColorsFilter(colorsData);
                        this.ApplyFilters();

                        break;
                    }
                case Prinotix.Manager.ToolStripStatus.StatusData.ManageType.Search:
                    {
                        if (!colorsData.Any())
                        {
                            this.RefreshFolder(true, false);

                            break;
                        }

                        UpdateSearch(true, false, true);
                        this.StartSearchByColor(new IEnumerable<FileColorInfo>[] { colorsData }, PluginContext.Config.AssetFilters.ColorFilterParameters);

                        break;
                    }
                case Prinotix.Manager.ToolStripStatus.StatusData.ManageType.Select:
                    {
                        if (!colorsData.Any())
                        {
                            // An empty color set clears the selection instead of selecting
                            // nothing.
                            this.ExplorerFilesList.ClearSelection();
                            break;
                        }

                        // Drawing is suspended during selection so that many selected items are
                        // repainted once.
                        this.ExplorerFilesList.Parent.SuspendDrawing();

                        var items = this.ExplorerFilesList.GetAllItems(true).Where(item =>
                            item.ItemData.ColorsData?.Length > 0 && ColorSearcher.HasClosestColors(colorsData, item.ItemData.ColorsData, PluginContext.Config.AssetFilters.ColorFilterParameters));

                        this.ExplorerFilesList.SelectItems(items);

                        this.ExplorerFilesList.Parent.ResumeDrawing();

                        items.FirstOrDefault()?.EnsureVisible();
                        break;
                    }
                case Prinotix.Manager.ToolStripStatus.StatusData.ManageType.Include:
                    {
                        AbstractCommand command = CommandManager.GetCommand(Plugin, CommandNames.DuplicateRemove);
                        if (command == null)
                        {
                            break;
                        }

                        command.Execute();

                        break;
                    }
            }
        }

        /// <summary>
        /// Applies color-label actions from the status panel. Assign and Remove set or clear the
        /// toolbar color, Filter replaces the label filter set, and Dialog edits the custom label
        /// colors. Search refreshes the folder when empty and otherwise searches by label, and
        /// Select picks the items whose label matches.
        /// </summary>
        void StatusDataPanel_FilterUpdate(object sender, IEnumerable<Color> colors, Prinotix.Manager.ToolStripStatus.StatusData.ManageType updateType)
        {
            switch (updateType)
            {
                case Prinotix.Manager.ToolStripStatus.StatusData.ManageType.Assign:
                    {
                        // A null sequence gives Color.Empty, and an empty sequence gives
                        // default(Color), which is also Color.Empty.
                        var color = colors != null ? colors.FirstOrDefault() : Color.Empty;
                        this.ExplorerUtilityToolStrip.AssignColor(color);

                        break;
                    }

                case Prinotix.Manager.ToolStripStatus.StatusData.ManageType.Remove:
                    {
                        this.ExplorerUtilityToolStrip.AssignColor(Color.Empty);
                        this.ApplyFilters();

                        break;
                    }
                case Prinotix.Manager.ToolStripStatus.StatusData.ManageType.Filter:
                    {
                        // Clearing before adding replaces the label filter set rather than
                        // extending it; an empty color list leaves no label filter active.
                        this.PluginContext.Config.AssetFilters.ClearFilters(AssetFilter.ColorLabel);

                        foreach (var color in colors)
                        {
                            this.PluginContext.Config.AssetFilters.Update(AssetFilter.ColorLabel, color, true);
                        }

                        this.ApplyFilters();

                        break;
                    }
                case Prinotix.Manager.ToolStripStatus.StatusData.ManageType.Dialog:
                    {
                        CustomColorsForm colorsSetupForm = new CustomColorsForm();

                        var colorsData = this.ExplorerUtilityToolStrip.GetColorLabels(false);
                        // Entries named "Default" (any letter case) are dropped from both the
                        // current and the default color lists before they reach the dialog.
                        colorsData.RemoveAll(col => col.Name.EqualsIgnoreCase("Default"));
                        colorsSetupForm.SetColors(colorsData, 3);

                        colorsData = this.ExplorerUtilityToolStrip.GetColorLabels(true);
                        colorsData.RemoveAll(col => col.Name.EqualsIgnoreCase("Default"));
                        colorsSetupForm.SetDefaultColors(colorsData);

                        if (colorsSetupForm.ShowDialog(this.FindForm()) == DialogResult.OK)
                        {
                            colorsData = colorsSetupForm.GetColors();

                            // Colors are written back only when the dialog returns OK, and the
                            // status panel then rebuilds its labels from them.
                            this.ExplorerUtilityToolStrip.UpdateColors(colorsData);
                            StatusDataPanel.UpdateColorLabels();
                        }
                        break;
                    }

                case Prinotix.Manager.ToolStripStatus.StatusData.ManageType.Search:
                    {
                        if (!colors.Any())
                        {
                            this.RefreshFolder(true, false);

                            break;
                        }

                        UpdateSearch(true, false, true);
                        this.StartSearchByColorLabels(colors.Select(c => c.ToArgb()));

                        break;
                    }
                case Prinotix.Manager.ToolStripStatus.StatusData.ManageType.Select:
                    {

                        this.ExplorerFilesList.Parent.SuspendDrawing();

                        List<ListItemBase> selectedItems = new List<ListItemBase>();
                        var items = this.ExplorerFilesList.GetAllItems(true);
                        // Labels are compared as ARGB ints; for example, Color.Red gives -65536,
                        // the signed value of FFFF0000.
                        int[] colorLabels = colors.Select(col => col.ToArgb()).ToArray();
                        foreach (var item in items)
                        {
                            if (colorLabels.Contains(item.ItemData.ColorLabel))
                            {
                                selectedItems.Add(item);
                            }
                        }

                        this.ExplorerFilesList.SelectItems(selectedItems);

                        this.ExplorerFilesList.Parent.ResumeDrawing();

                        // If no item matched, the method returns here after drawing has already
                        // been resumed.
                        var firstItem = selectedItems.FirstOrDefault() as ListViewItem;
                        if (firstItem == null)
                        {
                            return;
                        }

                        firstItem.EnsureVisible();
                        break;
                    }

            }
        }

        /// <summary>
        /// Only project-manager plugins and the Corona and V-Ray project viewers act on this, and a
        /// disposed or disposing form ignores it. The explorer list adds its selection to a tag,
        /// and any other list opens the external asset dialog while this form is disabled.
        /// </summary>
        void StatusDataPanel_ManageAssetsClick(object sender, ListViewBase listview)
        {
            if (this.IsDisposed || this.Disposing)
            {
                return;
            }

            if (!Product.IsProjectManager(Plugin) && !Plugin.HasAnyEnum(Product.Plugin.ProjectViewerCorona, Product.Plugin.ProjectViewerVray))
            {
                return;
            }

            if (listview == this.ExplorerFilesList)
            {
                AbstractCommand cmd = CommandManager.GetCommand(Plugin, CommandNames.AddSelectedToTag);
                if (cmd != null)
                {
                    cmd.Execute();
                }

                return;
            }

            this.Enabled = false;
            Assets.Tracking.ExternalAssetManager extMng = new Assets.Tracking.ExternalAssetManager(listview);
            extMng.DisplayDialog();
            this.Enabled = true;
        }

        /// <summary>
        /// Assigned in Initialize, where it ties the status panel's comment box to the explorer
        /// list.
        /// </summary>
        private UserComments _userComments;

        /// <summary>
        /// Forwards category actions to the status panel handler with the explorer list as sender,
        /// so they act as if raised from that list.
        /// </summary>
        internal override void ManageCategories(System.Collections.Generic.IEnumerable<Category> categories, Prinotix.Manager.ToolStripStatus.StatusData.ManageType type)
        {
            this.StatusDataPanel_ManageCategories(this.ExplorerFilesList, categories, type);
        }
    }
}
