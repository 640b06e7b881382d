/*
 * Builds and runs the customize drop-down of the manager window: a context menu of toggles,
 * dialogs and a language list that reads and writes the plugin configuration and INI settings. The
 * constructor builds the items, localizes them and hooks the menu events. AddMenuCommands must run
 * first to set Form and PluginContext, because every handler reads them. Each time the menu opens,
 * ContextMenuOpening shows or hides items by the current list and tree category and syncs check
 * marks from the stored settings. The click handlers flip those values, open dialogs, or rewrite
 * locale files and refresh the tree views.
 */
using Prinotix.Configuration;
using Prinotix.Drawing;
using System;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.MaxOps;
using Prinotix.Settings;
using static Prinotix.Shared.AssetAI;
using Prinotix.Thumbnail.InteractiveRender;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Shared;
using System.Globalization;
using System.IO;
using Shortcut = Prinotix.Configuration.Shortcut;
using Constants = Prinotix.Shared.AssetAI.Constants;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    /// <summary>
    /// Context menu whose items change user settings for the current manager form; all item state
    /// is kept in the designer fields at the end of the class.
    /// </summary>
    public sealed class CustomizeContextMenu : CommandsContextMenu
    {
        /// <summary>
        /// The items must exist before ApplyLocalization sets their texts, so InitializeComponent
        /// runs first. The check margins are turned on because the designer turns the image margin
        /// off, and the toggles and language entries show check marks.
        /// </summary>
        public CustomizeContextMenu()
        {
            this.InitializeComponent();
            this.ApplyLocalization();
            // The language submenu is a separate drop-down, so it needs its own check margin.
            this.contextMenu.ShowCheckMargin = true;
            ((ToolStripDropDownMenu)this.languageMenuItem.DropDown).ShowCheckMargin = true;
            this.Menu = this.contextMenu;
            this.Menu.Opening += new CancelEventHandler(this.ContextMenuOpening);
            this.Menu.Opened += new EventHandler(this.ContextMenuOpened);
            this.Menu.Closing += new ToolStripDropDownClosingEventHandler(this.MenuClosing);
            this.Menu.ItemClicked += new ToolStripItemClickedEventHandler(this.Menu_ItemClicked);
            // Items inside submenus raise DropDownItemClicked on their parent item, not
            // ItemClicked on the menu, so the log and language submenus get their own handlers.
            this.logFileMenuItem.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.Log_ItemClicked);
            this.languageMenuItem.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.Language_ItemClicked);
        }

        /// <summary>
        /// Replaces the designer's English texts with strings from the localized resources for the
        /// current culture.
        /// </summary>
        protected override void ApplyLocalization()
        {
            this.autocollapseFolders.Text = Localization.Properties.Resources.CustomizeMenu_AutoCollapseFolders;
            this.refreshAtStart.Text = Localization.Properties.Resources.Preferences_RefreshAtStart;
            this.logFileMenuItem.Text = Localization.Properties.Resources.BatchRelink_Logging;
            this.keepALogFileMenuItem.Text = Localization.Properties.Resources.BatchRelink_EnableLogging;
            this.openLogDirectoryMenuItem.Text = Localization.Properties.Resources.BatchRelink_ViewLogs;
            this.useDarkTheme.Text = Localization.Properties.Resources.BatchRelink_UseDarkTheme;
            this.customizeToolbarMenuItem.Text = Localization.Properties.Resources.CustomizeInterface_Title;
            this.configureExternalFilePaths.Text = Localization.Properties.Resources.CustomizeMenu_ConfigureExternalFilePaths;
            this.preferences.Text = Localization.Properties.Resources.BatchRelink_Preferences;
            this.disableMaterialsInteractiveRendering.Text = Localization.Properties.Resources.Preferences_DisableInteractiveRenderingMaterials;
            this.disableIesInteractiveRendering.Text = Localization.Properties.Resources.CustomizeMenu_DisableInteractiveRenderingIes;
            this.languageMenuItem.Text = Localization.Properties.Resources.CustomizeMenu_Language;
        }

        /// <summary>
        /// Binds the menu to its host form. If Form is already set, only PluginContext is taken
        /// from it again; otherwise parent must be a MainFormBase, or the call throws with the
        /// parent in the message.
        /// </summary>
        public override void AddMenuCommands(Form parent)
        {
            if (this.Form != null)
            {
                this.PluginContext = this.Form.PluginContext;
            }
            else
            {
                this.Form = parent as MainFormBase;
                // ReSharper disable once PossibleNullReferenceException
                if (this.Form == null)
                    throw new NullReferenceException("AddMenuCommands: " + parent);
                this.PluginContext = this.Form.PluginContext;
            }
        }

        protected override void ContextMenuOpening(object sender, CancelEventArgs e)
        {
            // Each visibility flag below is worked out again on every opening, so the menu follows
            // the list and tree that are current at that moment.
            base.ContextMenuOpening(sender, e);
            // An asset list shows only the asset-related items (refresh at start, logging); any
            // other list shows the folder and toolbar items instead.
            var isAssetsCategory = this.Form.CurrentList is AssetListView;
            this.refreshAtStart.Visible = 
                this.logFileMenuItem.Visible = isAssetsCategory;
            this.autocollapseFolders.Visible = this.customizeToolbarMenuItem.Visible = !isAssetsCategory;
            // Material templates are offered only outside the asset list and only when the current
            // tree holds textures.
            this.editMatTemplateMenuItem.Visible = !isAssetsCategory && this.Form.CurrentTreeView != null && this.Form.CurrentTreeView.Type == AssetCategory.Textures;
            
            this.useDarkTheme.Visible = this.configureExternalFilePaths.Visible = this.preferences.Visible = this.languageMenuItem.Visible = true;
            
            // The stored language falls back to en-US when the key is missing. For example, a
            // stored "de-de" checks the Deutsch entry because the comparison ignores case; a code
            // that matches no Tag leaves every entry unchecked.
            string languageCode = IniSettings.GetIniSetting(this.PluginContext.Paths.CommonSettingsIniFile,
                "Settings", "Language", "en-US");
            foreach (ToolStripMenuItem item in this.languageMenuItem.DropDownItems)
            {
                item.Checked = string.Equals(item.Tag as string, languageCode, StringComparison.OrdinalIgnoreCase);
            }

            // Check marks are copied from the configuration on each opening, so changes made
            // elsewhere, such as in the preferences dialog, show up here.
            this.refreshAtStart.Checked = this.PluginContext.Config.Properties.Preferences.RefreshStart;
            this.keepALogFileMenuItem.Checked = this.PluginContext.Config.Properties.Preferences.MakeLog;
            this.autocollapseFolders.Checked = this.PluginContext.Config.Explorer.AutoCollapse;
            this.useDarkTheme.Checked = this.PluginContext.Config.Preferences.UseDarkTheme;
            
            this.disableMaterialsInteractiveRendering.Visible = false;
            // The materials toggle needs MaxVersion above 2012, a non-asset list and a Materials
            // tree; its check state is loaded only when it is shown.
            var isValidMaterialsRender =  MaxScript.MaxVersion > 2012 &&
                                          !isAssetsCategory && this.Form.CurrentTreeView != null && this.Form.CurrentTreeView.Type == AssetCategory.Materials;
            
            this.disableMaterialsInteractiveRendering.Visible = isValidMaterialsRender;
            if (isValidMaterialsRender)
            {
                this.disableMaterialsInteractiveRendering.Checked = this.PluginContext.Config.Explorer.DisableMatInteractiveRendering;
            }
            this.useDarkTheme.Visible = false;
        }

        /// <summary>
        /// Handles the logging submenu. No item sets CheckOnClick, so the enable-logging toggle
        /// flips its own check mark and saves it to MakeLog.
        /// </summary>
        void Log_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (!(e.ClickedItem is ToolStripMenuItem menuItem)) return;
            if (e.ClickedItem == this.keepALogFileMenuItem)
            {
                menuItem.Checked = !menuItem.Checked;
                this.PluginContext.Config.Properties.Preferences.MakeLog = menuItem.Checked;
            }
            else if (e.ClickedItem == this.openLogDirectoryMenuItem)
            {
                try
                {
                    // explorer.exe is found in the parent of the system directory, for example
                    // C:\Windows\System32 gives C:\Windows\explorer.exe, and is started with the
                    // logs folder as its argument. Any failure is shown in a message box and is
                    // not rethrown.
                    Process.Start(
                        AssetPath.Combine(AssetPath.GetDirectoryName(Environment.SystemDirectory), "explorer.exe"),
                        this.PluginContext.Paths.Logs);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, Localization.Properties.Resources.Common_Error, ex.Message);
                }
            }
        }

        /// <summary>
        /// Switches the UI language: it saves the code, moves the check mark, copies locale files
        /// for the scripts, then changes the resource culture and tells the user how the change
        /// takes effect.
        /// </summary>
        private void Language_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Copies the locale files for languageCode from the locales folder under the
            // assemblies root over the en-US folders that the scripts load, so each script picks
            // up translated text without being told about a new culture.
            void UpdateScriptsLanguage(string languageCode)
            {
                var pluginPaths = new PluginPaths(this.PluginContext.Plugin, MaxScript.MaxVersion);

                string localesPath = Path.Combine(pluginPaths.AssembliesRoot, @"locales");
                string[] subfolders = new []{string.Empty, "services"};

                string defaultCode = "en-US";

                // This first copy takes the language folder at the locales root and puts its files
                // into services/en-US. The loop then copies the root language folder into en-US
                // under the assemblies root and services/<code> into services/en-US.
                CopyLocaleResFiles(Path.Combine(localesPath, string.Empty, languageCode), Path.Combine(pluginPaths.AssembliesRoot, "services", defaultCode), true);
                foreach (string subfolder in subfolders)
                {
                    CopyLocaleResFiles(Path.Combine(localesPath, subfolder, languageCode), Path.Combine(pluginPaths.AssembliesRoot, subfolder, defaultCode), true);
                }

                // The startup macros file is replaced only when the chosen language ships its own
                // macros.mcr; otherwise the copy already installed stays.
                string sourceFile = Path.Combine(localesPath, "startup", languageCode, "macros.mcr");
                string targetFile = Path.Combine(pluginPaths.AssembliesRoot, "startup", "macros.mcr");

                if (File.Exists(sourceFile))
                {
                    File.Copy(sourceFile, targetFile, true);
                }

                // Writes the language to a second Settings.ini under Constants.ConfigPath, and
                // only when that folder already exists; the folder is never created here.
                if (!Directory.Exists(Constants.ConfigPath))
                {
                    return;
                }

                string configPath = Path.Combine(Constants.ConfigPath, "Settings.ini");
                IniSettings.SetIniSetting(configPath, "Settings", "Language", languageCode);
                return;

                // Copies every file from sourceDir into targetDir and overwrites files already
                // there. A missing source folder does nothing, and a missing target folder is
                // created. With renameToMse, "ui.ms.res" becomes "ui.mse.res"; Replace changes
                // each occurrence in the name.
                void CopyLocaleResFiles(string sourceDir, string targetDir, bool renameToMse)
                {
                    if (!Directory.Exists(sourceDir))
                        return;
                    Directory.CreateDirectory(targetDir);
                    foreach (string file in Directory.GetFiles(sourceDir, "*.*"))
                    {
                        string fileName = Path.GetFileName(file);
                        if (renameToMse)
                            fileName = fileName.Replace(".ms.res", ".mse.res");
                        File.Copy(file, Path.Combine(targetDir, fileName), true);
                    }
                }
            }

            if (!(e.ClickedItem is ToolStripMenuItem selectedItem))
                return;

            // Every designer entry carries a culture code in Tag; an item without a string Tag
            // gives an empty code, which CultureInfo treats as the invariant culture.
            string languageCode = (selectedItem.Tag as string) ?? string.Empty;

            // The stored setting is written before any file copying, so ContextMenuOpening finds
            // the new code in the INI file even if a later step throws.
            IniSettings.SetIniSetting(this.PluginContext.Paths.CommonSettingsIniFile, "Settings", "Language", languageCode);

            // Radio-style selection: only the clicked entry stays checked, whatever the INI file
            // held before.
            foreach (ToolStripMenuItem item in this.languageMenuItem.DropDownItems)
            {
                item.Checked = (item == selectedItem);
            }

            UpdateScriptsLanguage(languageCode);

            // Only resources read after this point use the new culture; the views that subscribe to
            // LocaleChanged set their texts again now, other texts keep the old language until they are
            // set again, which is why the user is told how the change takes effect.
            Localization.Properties.Resources.Culture = new CultureInfo(languageCode);

            MessageBox.Show(this.Form, Localization.Properties.Resources.CustomizeMenu_LanguageAppliedMessage, Localization.Properties.Resources.CustomizeMenu_Language,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            this.Form.FormHide = false;
        }

        /// <summary>
        /// Handles the top-level items. None of them sets CheckOnClick, so each toggle flips its
        /// own check mark before saving the new value.
        /// </summary>
        void Menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (!(e.ClickedItem is ToolStripMenuItem menuItem)) return;
            if (e.ClickedItem == this.autocollapseFolders)
            {
                menuItem.Checked = !menuItem.Checked;
                // The new auto-collapse value is saved and also pushed to each category's existing
                // tree view, so trees already built change without a reload.
                this.PluginContext.Config.Explorer.AutoCollapse = this.autocollapseFolders.Checked;
                foreach (var cat in this.Form.CategoryInfoDictionary)
                {
                    if (cat.Value?.TreeView != null)
                        cat.Value.TreeView.AutoCollapse = this.autocollapseFolders.Checked;
                }
            }
            else if (e.ClickedItem == this.refreshAtStart)
            {
                menuItem.Checked = !menuItem.Checked;
                this.PluginContext.Config.Properties.Preferences.RefreshStart = menuItem.Checked;
            }
            else if (e.ClickedItem == this.useDarkTheme)
            {
                menuItem.Checked = !menuItem.Checked;
                // The theme is applied to the form at once and then saved, so it is kept for the
                // next session.
                this.Form.UseDarkTheme = this.useDarkTheme.Checked;

                this.PluginContext.Config.Preferences.UseDarkTheme = menuItem.Checked;
            }
            else if (e.ClickedItem == this.customizeToolbarMenuItem)
            {
                // Nothing opens while no tree view is current, because the dialog needs that
                // tree's category type.
                if (this.Form.CurrentTreeView != null)
                {
                    var userCustomizeInterface = new UserCustomizeInterface(this.PluginContext.Paths.Settings, this.PluginContext.Plugin);
                    var shortcuts = new List<Shortcut>();
                    // Only customizable shortcuts go to the dialog. It edits the objects in this
                    // list, which is why they are sent back to CommandManager once the modal
                    // dialog has closed.
                    foreach (Shortcut shortcut in CommandManager.Shortcuts)
                    {
                        if (shortcut.Customizable)
                            shortcuts.Add(shortcut);
                    }

                    var customizeInterfaceForm = new CustomizeInterfaceForm(userCustomizeInterface, this.Form.CurrentTreeView.Type, shortcuts);
                    this.Form.Enabled = false;
                    customizeInterfaceForm.ShowDialog(this.Form);

                    foreach (Shortcut shortcut in shortcuts)
                    {
                        CommandManager.UpdateShortcut(shortcut);
                        // An enabled shortcut bound to the Delete key turns DisableDeleteKey off,
                        // so that key is handled as a shortcut again.
                        if (shortcut.Key == Keys.Delete && shortcut.Enabled)
                        {
                            this.PluginContext.Config.FormSettings.DisableDeleteKey = false;
                        }
                    }
                }
            }
            else if(e.ClickedItem == this.editMatTemplateMenuItem)
            {
                // Opens the PBR template settings modal and owned by the form, so it stays above
                // it and blocks it until closed.
                var pbrForm = new PbrTexturesSettingsForm(this.PluginContext.Paths.Settings, 1, this.PluginContext.Plugin);
                pbrForm.Owner = this.Form;
                pbrForm.ShowDialog(this.Form);
            }
            else if (e.ClickedItem == this.disableMaterialsInteractiveRendering)
            { 
                // The setting is saved to the configuration and also set on RenderMaterial, so
                // material previews follow it during this session.
                menuItem.Checked = !menuItem.Checked;
                this.PluginContext.Config.Explorer.DisableMatInteractiveRendering = menuItem.Checked;
                RenderMaterial.DisableRenderMaterial = menuItem.Checked;
            }
            else if (e.ClickedItem == this.configureExternalFilePaths)
            {
                MaxScript.OnUtilityCommand(UtilityCommands.SetApplicationPaths, null);
            }
            else if (e.ClickedItem == this.preferences)
            {
                // Before the preferences dialog opens, pending node moves are flushed and the
                // database listener is stopped, so neither runs while settings may change under
                // them.
                DeferredNodeMove.Flush();

                this.PluginContext.DataBase?.DbListener?.Stop();
                var pf = new PreferencesForm(this.Form.Plugin, this.PluginContext.Paths.Settings, this.PluginContext);
                // ReSharper disable once PossibleNullReferenceException
                this.Form.CurrentList?.SuspendDrawing();
                try
                {
                    // A short pause before the blurred modal dialog opens. Any exception from the
                    // dialog is swallowed, and the settings are read back below as they are at
                    // that point.
                    Thread.Sleep(100);
                    BlurHelper.ShowDialogWithBlur(this.Form, pf);
                }
                catch (Exception e1)
                {
                }

                // When the dialog reports that settings were reset, the handler returns at once
                // and skips every refresh step below.
                if (pf.ResetSettings)
                {
                    return;
                }

                // The preview size falls back to 88 when Properties or Preferences is null. Render
                // state held in static members is updated from the settings the dialog may have
                // changed.
                int materialPreviewRenderSize = this.PluginContext.Config.Properties?.Preferences?.MaterialPreviewSize ?? 88;
                RenderMaterial.PreviewRenderSize = materialPreviewRenderSize;
                RenderMaterial.DisableRenderMaterial = this.PluginContext.Config.Explorer.DisableMatInteractiveRendering;
                (this.Form as MainForm)?.RefreshMaterialPreviewUpscale();

                string substanceRender = this.PluginContext.Config.Properties.Explorer.SubstanceRender;
                // The Substance render path is taken only if that file exists; otherwise the
                // previous path stays.
                if (FileEx.Exists(substanceRender))
                    Prinotix.Drawing.Thumbnail.SbsRenderPath = substanceRender;

                Render3D.Disable3dInteractiveRendering = this.PluginContext.Config.Explorer.Disable3dInteractiveRendering;

                if (this.Form.ExplorerFilesList != null)
                {
                    this.Form.ExplorerFilesList.ShowItemToolTips = this.PluginContext.Config.Interface.ShowListViewToolTips;
                    // The ImageSize property is assigned to itself, which runs its setter again
                    // with the same value after the tooltip setting changes.
                    this.Form.ExplorerFilesList.ImageSize = this.Form.ExplorerFilesList.ImageSize;
                }
                if (this.Form.AssetFilesList != null)
                {
                    this.Form.AssetFilesList.ShowItemToolTips = this.PluginContext.Config.Interface.ShowListViewToolTips;
                    this.Form.AssetFilesList.ImageSize = this.Form.AssetFilesList.ImageSize;
                }

                // The wait cursor covers the tree and list rebuild below and is reset to the
                // default cursor at the end.
                Cursor.Current = Cursors.WaitCursor;
                Cursor.Show();

                if (!pf.ResetSettings)
                {
                    //update treeview
                    if (pf.UpdateTreeView && this.Form.CurrentList != null && !(this.Form.CurrentList is AssetListView))
                    {
                        this.Form.CurrentList.ClearItems();
                        Thread.Sleep(100);
                    }

                    if (pf.UpdateTreeView)
                        this.UpdateTreeView();
                }

                //update ListView if needed
                if (pf.UpdateTreeView)
                {
                    // After the trees are rebuilt the current folder is reloaded; drawing is then
                    // resumed and the database listener restarted, in the reverse order of the
                    // setup above.
                    this.Form.RefreshFolder(false, false);
                }
                this.Form.CurrentList?.ResumeDrawing(true);


                this.PluginContext.DataBase?.DbListener?.Start();

                Cursor.Current = Cursors.Default;
                Cursor.Show();
            }
        }

        /// <summary>
        /// Refreshes all tree views
        /// </summary>
        private void UpdateTreeView()
        {
            // Collects every non-null TreeView and CatTreeView from all categories into one array
            // for the icon refresh below.
            var treeViews = 
                this.Form.CategoryInfoDictionary.Values
                    .SelectMany(ci => new System.Windows.Forms.TreeView[] { ci?.TreeView, ci?.CatTreeView })
                    .Where(tree => tree != null).ToArray();

            // The grandparent control of the active tree is suspended as a whole, so the visible
            // area does not redraw while the other trees are cleared.
            var parentView = this.Form.CurrentCategoryInfo?.ActiveTreeView?.Parent?.Parent;
            try
            {
                foreach (var ci in this.Form.CategoryInfoDictionary)
                {
                    // The current tree view is left out of suspend, clear and resume; only trees
                    // of other categories are emptied and rebuilt.
                    if (ci.Value?.TreeView != null && ci.Value.TreeView != this.Form.CurrentTreeView)
                    {
                        ci.Value.TreeView.SuspendDrawing();
                        ci.Value.CatTreeView?.SuspendDrawing();
                    }
                }

                parentView?.SuspendDrawing();

                // Colors are updated before icons are refreshed, so the icons are drawn with the
                // new color provider.
                this.Form.TreeNodesData?.UpdateColorProvider(this.PluginContext);
                this.Form.TreeNodesData?.RefreshIcons(treeViews);

                //refresh all TreeViews
                foreach (var ci in this.Form.CategoryInfoDictionary)
                {
                    if (ci.Value?.TreeView != null && ci.Value.TreeView != this.Form.CurrentTreeView)
                    {
                        (ci.Value.TreeView).Nodes.Clear();
                        (ci.Value.CatTreeView)?.Nodes.Clear();
                    }
                }

                //reconstruct bookmarks TreeView
                CommandManager.GetCommand(this.PluginContext.Plugin, CommandNames.ClearBookmarks)?.Execute();
                // Bookmarks are cleared and then built again; each command runs only if
                // CommandManager returns one.
                CommandManager.GetCommand(this.PluginContext.Plugin, CommandNames.ReconstructBookmarks)?.Execute();

                foreach (var ci in this.Form.CategoryInfoDictionary)
                {
                    // History is cleared for every category with a tree, the current one included,
                    // because it may point at nodes that were just removed.
                    if (ci.Value?.TreeView != null && ci.Value.History != null)
                        ci.Value.History.Clear();
                }
            }
            finally
            {
                // Drawing is resumed in finally, so a failure while rebuilding does not leave the
                // trees suspended.
                foreach (var ci in this.Form.CategoryInfoDictionary)
                {
                    if (ci.Value?.TreeView != null && ci.Value.TreeView != this.Form.CurrentTreeView)
                    {
                        ci.Value.TreeView.ResumeDrawing(false);
                        ci.Value.CatTreeView?.ResumeDrawing(false);
                    }
                }

                parentView?.ResumeDrawing(true);
            }

            // DataBase is null-checked here, as elsewhere in this class.
            this.PluginContext.DataBase?.DbListener?.ResetTime();
        }

        /// <summary>
        /// Disposes the designer container, which owns the context menu strip, and then the base
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. The order in which items are added is the order the menu shows them; the
        /// IES toggle starts hidden, and nothing in this class makes it visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.autocollapseFolders = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshAtStart = new System.Windows.Forms.ToolStripMenuItem();
            this.logFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.keepALogFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openLogDirectoryMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.customizeToolbarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editMatTemplateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.useDarkTheme = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator17 = new System.Windows.Forms.ToolStripSeparator();
            this.configureExternalFilePaths = new System.Windows.Forms.ToolStripMenuItem();
            this.preferences = new System.Windows.Forms.ToolStripMenuItem();
            this.languageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.languageEnUs = new System.Windows.Forms.ToolStripMenuItem();
            this.languageDaDk = new System.Windows.Forms.ToolStripMenuItem();
            this.languageDeDe = new System.Windows.Forms.ToolStripMenuItem();
            this.languageEsEs = new System.Windows.Forms.ToolStripMenuItem();
            this.languageFrFr = new System.Windows.Forms.ToolStripMenuItem();
            this.languageItIt = new System.Windows.Forms.ToolStripMenuItem();
            this.languagePlPl = new System.Windows.Forms.ToolStripMenuItem();
            this.languagePtBr = new System.Windows.Forms.ToolStripMenuItem();
            this.languageTrTr = new System.Windows.Forms.ToolStripMenuItem();
            this.languageUkUa = new System.Windows.Forms.ToolStripMenuItem();
            this.languageZhCn = new System.Windows.Forms.ToolStripMenuItem();
            this.languageJaJp = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.disableMaterialsInteractiveRendering = new System.Windows.Forms.ToolStripMenuItem();
            this.disableIesInteractiveRendering = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.autocollapseFolders,
            this.disableMaterialsInteractiveRendering,
            this.disableIesInteractiveRendering,
            this.refreshAtStart,
            this.logFileMenuItem,
            this.useDarkTheme,
            this.customizeToolbarMenuItem,
            this.editMatTemplateMenuItem,
            this.toolStripSeparator17,
            this.configureExternalFilePaths,
            this.preferences,
            new System.Windows.Forms.ToolStripSeparator(),
            this.languageMenuItem});
            this.contextMenu.Name = "CustomizeContextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu.ShowImageMargin = false;
            // 
            // autocollapseFolders
            // 
            this.autocollapseFolders.Name = "autocollapseFoldersToolStripMenuItem";
            this.autocollapseFolders.Size = new System.Drawing.Size(224, 22);
            this.autocollapseFolders.Text = "Auto-collapse folders";
            // 
            // refreshAtStart
            // 
            this.refreshAtStart.Name = "refreshAtStartToolStripMenuItem";
            this.refreshAtStart.Size = new System.Drawing.Size(224, 22);
            this.refreshAtStart.Text = "Refresh at Start";
            // 
            // logFileMenuItem
            // 
            this.logFileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.keepALogFileMenuItem,
            this.openLogDirectoryMenuItem});
            this.logFileMenuItem.Name = "logFileMenuItem";
            this.logFileMenuItem.Size = new System.Drawing.Size(224, 22);
            this.logFileMenuItem.Text = "Logging";
            // 
            // keepALogFileMenuItem
            // 
            this.keepALogFileMenuItem.Name = "keepALogFileMenuItem";
            this.keepALogFileMenuItem.Size = new System.Drawing.Size(224, 22);
            this.keepALogFileMenuItem.Text = "Enable Logging";
            // 
            // openLogDirectoryMenuItem
            // 
            this.openLogDirectoryMenuItem.Name = "openLogDirectoryMenuItem";
            this.openLogDirectoryMenuItem.Size = new System.Drawing.Size(224, 22);
            this.openLogDirectoryMenuItem.Text = "View Logs";
            // 
            // customizeToolbarMenuItem
            // 
            this.customizeToolbarMenuItem.Name = "customizeToolbarMenuItem";
            this.customizeToolbarMenuItem.Size = new System.Drawing.Size(224, 22);
            this.customizeToolbarMenuItem.Text = "Customize User Interface";
            // 
            // editMatTemplateMenuItem
            // 
            this.editMatTemplateMenuItem.Name = "editMatTemplateMenuItem";
            this.editMatTemplateMenuItem.Size = new System.Drawing.Size(224, 22);
            this.editMatTemplateMenuItem.Text = "Edit Material Templates";
            // 
            // useDarkTheme
            // 
            this.useDarkTheme.Name = "useDarkThemeToolStripMenuItem";
            this.useDarkTheme.Size = new System.Drawing.Size(224, 22);
            this.useDarkTheme.Text = "Use Dark Theme";
            // 
            // toolStripSeparator17
            // 
            this.toolStripSeparator17.Name = "toolStripSeparator17";
            this.toolStripSeparator17.Size = new System.Drawing.Size(221, 6);
            // 
            // configureExternalFilePaths
            // 
            this.configureExternalFilePaths.Name = "configureExternalFilePathsToolStripMenuItem";
            this.configureExternalFilePaths.Size = new System.Drawing.Size(224, 22);
            this.configureExternalFilePaths.Text = "Configure External File Paths";
            // 
            // preferences
            // 
            this.preferences.Name = "preferencesToolStripMenuItem";
            this.preferences.Size = new System.Drawing.Size(224, 22);
            this.preferences.Text = "Preferences";
            // 
            // languageMenuItem
            // 
            this.languageMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.languageEnUs,
            this.languageDaDk,
            this.languageDeDe,
            this.languageEsEs,
            this.languageFrFr,
            this.languageItIt,
            this.languagePlPl,
            this.languagePtBr,
            this.languageTrTr,
            this.languageUkUa,
            this.languageZhCn,
            this.languageJaJp});
            this.languageMenuItem.Name = "languageMenuItem";
            this.languageMenuItem.Size = new System.Drawing.Size(224, 22);
            this.languageMenuItem.Text = "Language";
            // 
            // languageEnUs
            // 
            this.languageEnUs.Name = "languageEnUs";
            this.languageEnUs.Tag = "en-US";
            this.languageEnUs.Text = "English";
            // 
            // languageDaDk
            // 
            this.languageDaDk.Name = "languageDaDk";
            this.languageDaDk.Tag = "da-DK";
            this.languageDaDk.Text = "Dansk";
            // 
            // languageDeDe
            // 
            this.languageDeDe.Name = "languageDeDe";
            this.languageDeDe.Tag = "de-DE";
            this.languageDeDe.Text = "Deutsch";
            // 
            // languageEsEs
            // 
            this.languageEsEs.Name = "languageEsEs";
            this.languageEsEs.Tag = "es-ES";
            this.languageEsEs.Text = "Español";
            // 
            // languageFrFr
            // 
            this.languageFrFr.Name = "languageFrFr";
            this.languageFrFr.Tag = "fr-FR";
            this.languageFrFr.Text = "Français";
            // 
            // languageItIt
            // 
            this.languageItIt.Name = "languageItIt";
            this.languageItIt.Tag = "it-IT";
            this.languageItIt.Text = "Italiano";
            // 
            // languagePlPl
            // 
            this.languagePlPl.Name = "languagePlPl";
            this.languagePlPl.Tag = "pl-PL";
            this.languagePlPl.Text = "Polski";
            // 
            // languagePtBr
            // 
            this.languagePtBr.Name = "languagePtBr";
            this.languagePtBr.Tag = "pt-BR";
            this.languagePtBr.Text = "Português (Brasil)";
            // 
            // languageTrTr
            // 
            this.languageTrTr.Name = "languageTrTr";
            this.languageTrTr.Tag = "tr-TR";
            this.languageTrTr.Text = "Türkçe";
            // 
            // languageUkUa
            // 
            this.languageUkUa.Name = "languageUkUa";
            this.languageUkUa.Tag = "uk-UA";
            this.languageUkUa.Text = "Українська";
            // 
            // languageZhCn
            // 
            this.languageZhCn.Name = "languageZhCn";
            this.languageZhCn.Tag = "zh-CN";
            this.languageZhCn.Text = "中文";
            // 
            // languageJaJp
            // 
            this.languageJaJp.Name = "languageJaJp";
            this.languageJaJp.Tag = "ja-JP";
            this.languageJaJp.Text = "日本語";
            // 
            // disableMaterialsInteractiveRendering
            // 
            this.disableMaterialsInteractiveRendering.Name = "disableMaterialsInteractiveRendering";
            this.disableMaterialsInteractiveRendering.Size = new System.Drawing.Size(268, 22);
            this.disableMaterialsInteractiveRendering.Text = "Disable Interactive Rendering for Materials";
            // 
            // disableIesInteractiveRendering
            // 
            this.disableIesInteractiveRendering.Name = "disableIesInteractiveRendering";
            this.disableIesInteractiveRendering.Size = new System.Drawing.Size(268, 22);
            this.disableIesInteractiveRendering.Text = "Disable Interactive Rendering for IES";
            this.disableIesInteractiveRendering.Visible = false;
            // 
            // CustomizeMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CustomizeMenu";
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Container that owns contextMenu, so both are disposed together in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripMenuItem autocollapseFolders;
        private System.Windows.Forms.ToolStripMenuItem refreshAtStart;
        private System.Windows.Forms.ToolStripMenuItem logFileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem keepALogFileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openLogDirectoryMenuItem;
        private System.Windows.Forms.ToolStripMenuItem useDarkTheme;
        private System.Windows.Forms.ToolStripMenuItem customizeToolbarMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editMatTemplateMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator17;
        private System.Windows.Forms.ToolStripMenuItem configureExternalFilePaths;
        private System.Windows.Forms.ToolStripMenuItem preferences;
        private System.Windows.Forms.ToolStripMenuItem languageMenuItem;
        /// <summary>
        /// Each language field holds its culture code in Tag; ContextMenuOpening and
        /// Language_ItemClicked go by that Tag, not by the display text.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem languageEnUs;
        private System.Windows.Forms.ToolStripMenuItem languageDaDk;
        private System.Windows.Forms.ToolStripMenuItem languageDeDe;
        private System.Windows.Forms.ToolStripMenuItem languageEsEs;
        private System.Windows.Forms.ToolStripMenuItem languageFrFr;
        private System.Windows.Forms.ToolStripMenuItem languageItIt;
        private System.Windows.Forms.ToolStripMenuItem languagePlPl;
        private System.Windows.Forms.ToolStripMenuItem languagePtBr;
        private System.Windows.Forms.ToolStripMenuItem languageTrTr;
        private System.Windows.Forms.ToolStripMenuItem languageUkUa;
        private System.Windows.Forms.ToolStripMenuItem languageZhCn;
        private System.Windows.Forms.ToolStripMenuItem languageJaJp;
        /// <summary>
        /// The menu strip given to the base class as Menu in the constructor; the open and click
        /// events are hooked on this object.
        /// </summary>
        public System.Windows.Forms.ContextMenuStrip contextMenu;
        /// <summary>
        /// Shown only for a Materials tree on MaxVersion above 2012, as decided in
        /// ContextMenuOpening.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem disableMaterialsInteractiveRendering;
        private System.Windows.Forms.ToolStripMenuItem disableIesInteractiveRendering;
    }
}
