/*
 * Builds a settings context menu whose check items mirror flags in
 * CommonProperties.IniSetting.Preferences, and whose other items open dialogs or run MaxScript
 * commands. The constructor builds the items and hooks the Opening, Opened and ItemClicked events.
 * AddMenuCommands must then be called once to bind the owning MainFormBase, because every handler
 * reads Form and CommonProperties. Each time the menu opens, items are shown or hidden depending
 * on the current list and tree view, and check marks are reloaded from the preferences. A click
 * flips a check mark, writes the value back to the preferences and pushes it into the live tree
 * views, list views or material renderer.
 */
namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    #region 参考
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.ComponentModel;
    using Prinotix.Forms.WinApi;
    using Prinotix.Manager.Commands;
    using Prinotix.Manager.Assets;
    using Prinotix.Manager.Thumbnail;
    using Prinotix.Manager.Forms;
    using Prinotix.MaxOps;
    using Prinotix.IO;
    using Prinotix.Forms.ShellControls;
    using Prinotix.Drawing;
    using System.Threading;
    using Prinotix.Forms.ScrollControls;
    using System.Diagnostics;
    using Prinotix.Settings;
    #endregion

    public sealed class CustomizeContextMenu : CommandsContextMenu
    {
        #region 参考
        private IContainer components;
        private ToolStripMenuItem autocollapseFolders;
        private ToolStripMenuItem refreshAtStart;
        private ToolStripMenuItem logFileMenuItem;
        private ToolStripMenuItem keepALogFileMenuItem;
        private ToolStripMenuItem openLogDirectoryMenuItem;
        private ToolStripMenuItem useDarkTheme;
        private ToolStripMenuItem customizeToolbarMenuItem;
        private ToolStripMenuItem editMatTemplateMenuItem;
        private ToolStripSeparator toolStripSeparator17;
        private ToolStripMenuItem configureExternalFilePaths;
        private ToolStripMenuItem preferences;
        public ContextMenuStrip contextMenu;
        private ToolStripMenuItem disableMaterialsInteractiveRendering;
        private ToolStripMenuItem disableIesInteractiveRendering;
        #endregion

        #region IToolMenu 成员
        /// <summary>
        /// ShowCheckMargin is set after InitializeComponent so the check marks of the toggle items
        /// are drawn even though the image margin is turned off there. Clicks on the log submenu
        /// entries are raised by that submenu's drop-down, not by this strip, so they are wired to
        /// their own handler through DropDownItemClicked.
        /// </summary>
        public CustomizeContextMenu()
        {
            this.InitializeComponent();
            this.contextMenu.ShowCheckMargin = true;
            this.Menu.Opening += new CancelEventHandler(ContextMenuOpening);
            this.Menu.Opened += new EventHandler(ContextMenuOpened);
            this.Menu.ItemClicked += new ToolStripItemClickedEventHandler(this.Menu_ItemClicked);
            logFileMenuItem.DropDownItemClicked += new ToolStripItemClickedEventHandler(Log_ItemClicked);
        } // Ctor
        public override ContextMenuStrip Menu { get { return this.contextMenu; } }
        /// <summary>
        /// May be called only once: a second call finds Form already set and throws
        /// FieldAccessException. The parent must be a MainFormBase; otherwise Form stays null and a
        /// NullReferenceException is thrown. CommonProperties is copied from that form.
        /// </summary>
        public override void AddMenuCommands(Form parent)
        {
            if (this.Form != null)
                throw new FieldAccessException(this + " 总是初始化!");
            this.Form = parent as MainFormBase;
            if (this.Form == null)
                throw new NullReferenceException("AddMenuCommands: " + parent);
            this.CommonProperties = this.Form.CommonProperties;
        }
        #endregion

        #region ContextMenu
        /// <summary>
        /// Example: with an AssetListView current, refreshAtStart and the log submenu show, while
        /// auto-collapse, toolbar customization and template editing hide. With another list and a
        /// tree view of type MaterialTemplate, the template item shows too. The theme, external
        /// paths and preferences items show in every case.
        /// </summary>
        protected override void ContextMenuOpening(object sender, CancelEventArgs e)
        {
            base.ContextMenuOpening(sender, e);
            bool assetList = this.Form.CurrentList is AssetListView;
            this.refreshAtStart.Visible = logFileMenuItem.Visible = assetList;
            this.autocollapseFolders.Visible = customizeToolbarMenuItem.Visible = !assetList;
            this.editMatTemplateMenuItem.Visible = !assetList &&
                this.Form.CurrentTreeView != null &&
                this.Form.CurrentTreeView.Type == TreeViewType.MaterialTemplate;
            this.useDarkTheme.Visible =
                this.configureExternalFilePaths.Visible =
                this.preferences.Visible = true;
            this.refreshAtStart.Checked = this.CommonProperties.IniSetting.Preferences.RefreshStart;
            keepALogFileMenuItem.Checked = this.CommonProperties.IniSetting.Preferences.MakeLog;
            this.autocollapseFolders.Checked = this.CommonProperties.IniSetting.Preferences.AutoCollapse;
            this.useDarkTheme.Checked = this.CommonProperties.IniSetting.Preferences.UseDarkTheme;
            disableMaterialsInteractiveRendering.Visible = false;
            // The material rendering toggle needs MaxScript.MaxVersion above 2012, a list that is
            // not an asset list, and a tree view that ExplorerPanel.IsMaterialTreeSupport accepts.
            // Its check mark is reloaded only when it is shown.
            bool materialTemplate = MaxScript.MaxVersion > 2012 && !assetList &&
                ExplorerPanel.IsMaterialTreeSupport(this.Form.CurrentTreeView);
            disableMaterialsInteractiveRendering.Visible = materialTemplate;
            if (materialTemplate)
                disableMaterialsInteractiveRendering.Checked = this.CommonProperties.IniSetting.Preferences.DisableMatInteractiveRendering;
        }
        /// <summary>
        /// Handles the two entries of the log submenu. Anything that is not a ToolStripMenuItem is
        /// ignored.
        /// </summary>
        private void Log_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (!(e.ClickedItem is ToolStripMenuItem menuItem))
            {
                return;
            }

            // Handle "Keep a Log" menu item click
            if (e.ClickedItem == keepALogFileMenuItem)
            {
                // The item does not toggle itself because CheckOnClick is never set, so the check
                // mark is flipped here and then stored as MakeLog.
                menuItem.Checked = !menuItem.Checked;
                CommonProperties.IniSetting.Preferences.MakeLog = menuItem.Checked;
            }

            // Handle "Open Log Directory" menu item click
            else if (e.ClickedItem == openLogDirectoryMenuItem)
            {
                // The log folder is Temp\Log under Paths.Root. explorer.exe is taken from the
                // parent of the system directory; for example, C:\Windows\System32 gives
                // C:\Windows\explorer.exe. A failure to start the process is shown in a message
                // box instead of propagating.
                string initialLog = AssetPath.Combine(CommonProperties.Paths.Root, @"Temp\Log");
                try
                {
                    System.Diagnostics.Process.Start(
                        AssetPath.Combine(System.IO.Path.GetDirectoryName(System.Environment.SystemDirectory), "explorer.exe"),
                        initialLog);
                }
                catch (Exception ex) { MessageBox.Show(this, ex.Message, "错误"); }
            }
        }
        /// <summary>
        /// Dispatches on the clicked item by reference. Separators return at once, and the log
        /// submenu parent falls through to the final return.
        /// </summary>
        private void Menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (!(e.ClickedItem is ToolStripMenuItem))
                return;
            ToolStripMenuItem menuItem = e.ClickedItem as ToolStripMenuItem;
            if (e.ClickedItem == this.autocollapseFolders)
            {
                menuItem.Checked = !menuItem.Checked;
                this.CommonProperties.IniSetting.Preferences.AutoCollapse = this.autocollapseFolders.Checked;
                // The new auto-collapse value is applied at once to every tree view in
                // CategoryInfoDictionary, skipping entries that have no CategoryInfo or no
                // TreeView.
                foreach (KeyValuePair<TreeViewType, CategoryInfo> pair in this.Form.CategoryInfoDictionary)
                {
                    if (pair.Value != null && pair.Value.TreeView != null)
                        pair.Value.TreeView.AutoCollapse = this.autocollapseFolders.Checked;
                }
            }

            else if (e.ClickedItem == this.refreshAtStart)
            {
                menuItem.Checked = !menuItem.Checked;
                this.CommonProperties.IniSetting.Preferences.RefreshStart = menuItem.Checked;
                return;
            }
            else if (e.ClickedItem == this.useDarkTheme)
            {
                menuItem.Checked = !menuItem.Checked;
                Form.UseDarkTheme = this.useDarkTheme.Checked;
                this.CommonProperties.IniSetting.Preferences.UseDarkTheme = menuItem.Checked;
                return;
            }
            else if (e.ClickedItem == this.customizeToolbarMenuItem)
            {
                // Nothing opens when no tree view is current, because the dialog is built for that
                // tree view's type. The main form is disabled while the modeless dialog is shown.
                if (this.Form.CurrentTreeView != null)
                {
                    CustomMenuForm f = new CustomMenuForm(
                        new UserCustomizeInterface(this.CommonProperties.Paths.Settings, CommonProperties.Plugin),
                        this.Form.CurrentTreeView.Type);
                    this.Form.Enabled = false;
                    f.Show(this.Form);
                }
                return;
            }
            else if (e.ClickedItem == this.editMatTemplateMenuItem)
            {
                MaxScript.OnCreateDialog("TemplateMaterialRoll", (int)this.Form.Handle);
                return;
            }
            else if (e.ClickedItem == disableMaterialsInteractiveRendering)
            {
                menuItem.Checked = !menuItem.Checked;
                this.CommonProperties.IniSetting.Preferences.DisableMatInteractiveRendering = menuItem.Checked;
                Materials.DisableRenderMaterial = menuItem.Checked;
                return;
            }
            else if (e.ClickedItem == this.configureExternalFilePaths)
            {
                MaxScript.OnUtilityCommand(UtilityCommands.ConfigureExternalPaths, null);
                return;
            }
            else if (e.ClickedItem == this.preferences)
            {
                // Any exception from the modal preferences dialog is swallowed, so the re-apply
                // steps below still run.
                var form = new PreferencesForm(Form.Plugin, this.CommonProperties.Paths.Settings, this.CommonProperties);
                
                try { form.ShowDialog(this.Form); }
                catch {}

                // After the dialog closes, the values it may have changed are pushed into live
                // objects. The Substance render path is read from the Preferences section of the
                // INI file, and it replaces Thumbnail.SbsRenderPath only when it differs ignoring
                // case and the file exists.
                Materials.DisableRenderMaterial = this.CommonProperties.IniSetting.Preferences.DisableMatInteractiveRendering;
                string newSpath = IniSettings.GetIniSetting(this.CommonProperties.Paths.IniFile,
                    "Preferences", "SubstanceRender", "");
                if (!newSpath.Equals(Thumbnail.SbsRenderPath, StringComparison.OrdinalIgnoreCase) &&
                    FileEx.Exists(newSpath))
                {
                    Thumbnail.SbsRenderPath = newSpath;
                }

                // The tooltip preference is applied to each file list that exists.
                if (this.Form.ExplorerFilesList != null)
                {
                    this.Form.ExplorerFilesList.ShowItemToolTips =
                        this.CommonProperties.IniSetting.Preferences.ShowListViewToolTips;
                    this.Form.ExplorerFilesList.ImageSize = this.Form.ExplorerFilesList.ImageSize; // 更新图片
                }

                if (this.Form.AssetFilesList != null)
                {
                    this.Form.AssetFilesList.ShowItemToolTips =
                        this.CommonProperties.IniSetting.Preferences.ShowListViewToolTips;
                    this.Form.AssetFilesList.ImageSize = this.Form.AssetFilesList.ImageSize; // 更新图片
                }

                
                // The wait cursor stays on through the rest of this branch and is reset to Default
                // at its end.
                Cursor.Current = Cursors.WaitCursor;
                Cursor.Show();

                // A reset hands everything to MaxScript.OnResetSettings and skips the per-setting
                // updates below.
                if (form.ResetSettings)
                {
                    MaxScript.OnResetSettings(Form.Plugin);
                }
                else
                {
                    // When the tree views must be rebuilt and the current list is not an asset
                    // list, its items are cleared first and a 100 ms pause follows before
                    // UpdateTreeView runs.
                    if (form.UpdateTreeView && this.Form.CurrentList != null &&
                        !(this.Form.CurrentList is AssetListView))
                    {
                        this.Form.CurrentList.ClearItems();
                        Thread.Sleep(100);
                    }
                    if (form.UpdateTreeView)
                        UpdateTreeView();

                    // Three preferences are read once, then copied onto every tree view in
                    // CategoryInfoDictionary that exists. The delete-key shortcut is updated after
                    // that.
                    bool folderSingleClick = this.CommonProperties.IniSetting.Preferences.FolderSingleClickOpen;
                    bool autocollapse = this.CommonProperties.IniSetting.Preferences.AutoCollapse;
                    bool useSystemIcon = this.CommonProperties.IniSetting.Preferences.UseSystemIcons;
                    foreach (KeyValuePair<TreeViewType, CategoryInfo> pair in this.Form.CategoryInfoDictionary)
                    {
                        if (pair.Value != null && pair.Value.TreeView != null)
                        {
                            pair.Value.TreeView.ExpandSingleClick = folderSingleClick;
                            pair.Value.TreeView.AutoCollapse = autocollapse;
                            pair.Value.TreeView.UseSystemIcons = useSystemIcon;
                        }
                    }

                    UpdateDeleteKey();
                }// if (form.ResetSettings)

                Cursor.Current = Cursors.Default;
                Cursor.Show();
            }// if preferences

            else return;
        }
        /// <summary>
        /// Clears the nodes of every tree view except the current one, then refreshes the current
        /// one by running the RefreshTreeView command if one is registered for the plugin. After
        /// that, each tree view's History is cleared and the folder view is refreshed.
        /// </summary>
        private void UpdateTreeView()
        {
            foreach (KeyValuePair<TreeViewType, CategoryInfo> pair in this.Form.CategoryInfoDictionary)
            {
                if (pair.Value != null && pair.Value.TreeView != null && pair.Value.TreeView != this.Form.CurrentTreeView)
                {
                    pair.Value.TreeView.Nodes.Clear();
                }
            }
            // Refresh current TreeView
            AbstractCommand command = CommandManager.GetCommand(CommonProperties.Plugin, CommandNames.RefreshTreeView);
            if (command != null)
                command.Execute();

            foreach (KeyValuePair<TreeViewType, CategoryInfo> pair in this.Form.CategoryInfoDictionary)
            {
                if (pair.Value != null && pair.Value.TreeView != null && pair.Value.TreeView.History != null)
                    pair.Value.TreeView.History.Clear();
            }
            this.Form.RefreshFolder(false);
        }
        /// <summary>
        /// The Delete and DeleteTreeNode commands both get the same shortcut: Keys.Delete normally,
        /// or Keys.None when DisableDeleteKey is set in the FilePathFinder settings. A command that
        /// is not registered is skipped.
        /// </summary>
        private void UpdateDeleteKey()
        {
            Keys key = Keys.Delete;
            if (this.CommonProperties.IniSetting.FilePathFinder.DisableDeleteKey)
                key = Keys.None;

            AbstractCommand deleteCommand = CommandManager.GetCommand(this.CommonProperties.Plugin,
                        CommandNames.Delete);
            if (deleteCommand != null)
                deleteCommand.ShortcutKeys = key;

            deleteCommand = CommandManager.GetCommand(this.CommonProperties.Plugin,
                        CommandNames.DeleteTreeNode);
            if (deleteCommand != null)
                deleteCommand.ShortcutKeys = key;
        }
        #endregion

        #region ContextMenu UI
        /// <summary>
        /// contextMenu was created with the components container, so disposing the container
        /// disposes the menu as well.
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
        /// The order given to Items.AddRange is the order shown on screen. The two log entries go
        /// into logFileMenuItem's drop-down rather than this strip. disableIesInteractiveRendering
        /// starts hidden, and no handler in this class changes that.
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
            this.preferences});
            this.contextMenu.Name = "CustomizeContextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu.ShowImageMargin = false;
            // 
            // autocollapseFolders
            // 
            this.autocollapseFolders.Name = "autocollapseFoldersToolStripMenuItem";
            this.autocollapseFolders.Size = new System.Drawing.Size(224, 22);
            this.autocollapseFolders.Text = "自动折叠文件夹";
            // 
            // refreshAtStart
            // 
            this.refreshAtStart.Name = "refreshAtStartToolStripMenuItem";
            this.refreshAtStart.Size = new System.Drawing.Size(224, 22);
            this.refreshAtStart.Text = "开始刷新";
            // 
            // logFileMenuItem
            // 
            this.logFileMenuItem.Name = "logFileMenuItem";
            this.logFileMenuItem.Size = new System.Drawing.Size(224, 22);
            this.logFileMenuItem.Text = "记录中";
            this.logFileMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.keepALogFileMenuItem,
                this.openLogDirectoryMenuItem
            });
            // 
            // keepALogFileMenuItem
            // 
            this.keepALogFileMenuItem.Name = "keepALogFileMenuItem";
            this.keepALogFileMenuItem.Size = new System.Drawing.Size(224, 22);
            this.keepALogFileMenuItem.Text = "启用日志记录";
            // 
            // openLogDirectoryMenuItem
            // 
            this.openLogDirectoryMenuItem.Name = "openLogDirectoryMenuItem";
            this.openLogDirectoryMenuItem.Size = new System.Drawing.Size(224, 22);
            this.openLogDirectoryMenuItem.Text = "查看日志";
            // 
            // useDarkTheme
            // 
            this.useDarkTheme.Name = "useDarkThemeToolStripMenuItem";
            this.useDarkTheme.Size = new System.Drawing.Size(224, 22);
            this.useDarkTheme.Text = "使用黑色主题";
            // 
            // customizeToolbarMenuItem
            // 
            this.customizeToolbarMenuItem.Name = "customizeToolbarMenuItem";
            this.customizeToolbarMenuItem.Size = new System.Drawing.Size(224, 22);
            this.customizeToolbarMenuItem.Text = "自定义菜单&&工具栏";
            // 
            // editMatTemplateMenuItem
            // 
            this.editMatTemplateMenuItem.Name = "editMatTemplateMenuItem";
            this.editMatTemplateMenuItem.Size = new System.Drawing.Size(224, 22);
            this.editMatTemplateMenuItem.Text = "添加/编辑模板";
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
            this.configureExternalFilePaths.Text = "配置外部文件路径";
            // 
            // preferences
            // 
            this.preferences.Name = "preferencesToolStripMenuItem";
            this.preferences.Size = new System.Drawing.Size(224, 22);
            this.preferences.Text = "偏好";
            // 
            // disableMaterialsInteractiveRendering
            // 
            this.disableMaterialsInteractiveRendering.Name = "disableMaterialsInteractiveRendering";
            this.disableMaterialsInteractiveRendering.Size = new System.Drawing.Size(268, 22);
            this.disableMaterialsInteractiveRendering.Text = "禁用交互式材质的渲染";
            // 
            // disableIesInteractiveRendering
            // 
            this.disableIesInteractiveRendering.Name = "disableIesInteractiveRendering";
            this.disableIesInteractiveRendering.Size = new System.Drawing.Size(268, 22);
            this.disableIesInteractiveRendering.Text = "禁用交互式IES的渲染";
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
        #endregion
    }
}
