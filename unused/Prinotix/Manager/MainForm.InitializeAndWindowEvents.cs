/*
 * Runs the main window's life cycle and chrome: Initialize wires list, Max notification and window
 * handlers and applies saved ini settings, Load and Shown finish setup with the tab and UI
 * handlers, and OnClosed plus OnHandleDestroyed stop work and undo the subscriptions. The Help
 * menu, caption dragging and resize handling sit alongside. Status text goes through
 * PushStatusMessage, UpdateStatusLabel and TempTimer_Tick, which share _tempTimer: while the timer
 * runs, the label shows a temporary message and its Tag holds the text to restore. The shared
 * MaxNotifications instance is started in Initialize, disposed when the handle is destroyed, and
 * restarted on activation if it was disposed.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Prinotix.Forms.Extensions;
using Prinotix.Forms.ListViewExtensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.Forms.WinApi;
using Prinotix.IO;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Extending;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Settings;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Prinotix.Settings;

namespace Prinotix.Manager
{
    public sealed partial class MainForm
    {
        /// <summary>
        /// 右侧菜单点击后响应
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">触发事件</param>
        private void Menu_Item_Help_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            //帮助
            if (e.ClickedItem == HelpMenuItem)
            {
                // The extension is passed to GetHelpFile. Process.Start hands the path to the
                // shell, so whichever program is associated with that file type opens it.
                string helpFile = GetHelpFile(".chm");
                try
                {
                    // Any failure, such as a missing file or no associated program, is caught
                    // below and shown in a message box, not raised.
                    Process.Start(helpFile);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "打开帮助文件");
                }
            }
            //更新日志
            else if (e.ClickedItem == WhatNewMenuItem)
            {
                try
                {
                    // The query value is the numeric value of the Plugin enum, not its name, so
                    // each product gets its own changelog page.
                    Process.Start(WebInfo.ProductInfo + "?changelog=" + (int)Plugin);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, e.ClickedItem.Text);
                }
            }
            //视频教程
            else if (e.ClickedItem == VideoTutorsMenuItem)
            {
                try
                {
                    Process.Start(WebInfo.ProductInfo + "?video=" + (int)Plugin);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "打开链接");
                }
            }
            //热键
            else if (e.ClickedItem == HotKeysMenuItem)
            {
                // The dialog is created with the settings folder, and the modal call blocks until
                // it closes.
                HotkeysForm hotkeysForm = new HotkeysForm(CommonProperties.Paths.Settings);
                hotkeysForm.ShowDialog(this);
            }
            //注册
            else if (e.ClickedItem == ActivateMenuItem)
            {
                // An empty string comes back when Version.ini has no Main/Version entry.
                string numbers = IniSettings.GetIniSetting(AssetPath.Combine(CommonProperties.Paths.Settings, "Version.ini"), "Main", "Version", "");
                // The greedy pattern removes the longest prefix that ends in a character other
                // than a digit or dot followed by a dot. For example "Name v.3.2.1" becomes
                // "3.2.1", while "1.2.3" has no such prefix and stays as it is.
                numbers = Regex.Replace(numbers, ".*[^0-9\\.]\\.", string.Empty);

                RegistrationForm registrationForm = new RegistrationForm((int)Plugin, numbers, CommonProperties.Paths.Root);
                // Unlike the other dialogs in this menu, this one is shown without an owner
                // window.
                registrationForm.ShowDialog();
            }
            //备份设置
            else if (e.ClickedItem == BackupSettings)
            {
                // The Plugin enum is formatted by name here. For example, with TextureExplorer the
                // script run is macros.run "<SCRIPT_PREFIX>" "TextureExplorer_Backup".
                MaxScript.OnExecuteMaxScript(string.Format("macros.run \"{0}\" \"{1}_Backup\"",
                                                           SCRIPT_PREFIX, Plugin));
            }
            //提交bug
            else if (e.ClickedItem == SupportRequestMenuItem)
            {
                // Same macro pattern as backup, with the _Support suffix.
                MaxScript.OnExecuteMaxScript(string.Format("macros.run \"{0}\" \"{1}_Support\"",
                                                           SCRIPT_PREFIX, Plugin));
            }
            //检查更新
            else if (e.ClickedItem == ChekUpdateMenuItem)
            {
                // Same macro pattern, with the _Check_Updates suffix.
                MaxScript.OnExecuteMaxScript(string.Format("macros.run \"{0}\" \"{1}_Check_Updates\"",
                                                           SCRIPT_PREFIX, Plugin));
            }
            //关于
            else if (e.ClickedItem == AboutMenuItem)
            {
                string versionString = IniSettings.GetIniSetting(AssetPath.Combine(CommonProperties.Paths.Settings, "Version.ini"), "Main", "Version", "");
                // The last write time of this service script is used as the build date. For a
                // missing file, File.GetLastWriteTime returns a fixed placeholder date instead of
                // throwing.
                DateTime appBuildDate = File.GetLastWriteTime(AssetPath.Combine(CommonProperties.Paths.Root, "Services\\CheckUpdate.mse"));

                // The plugin id passed here comes from CommonProperties.Paths.Plugin rather than
                // the form's Plugin property.
                About aboutBox = new About((int)CommonProperties.Paths.Plugin, versionString, appBuildDate);
                aboutBox.ShowDialog(this);
            }
            else
            {
                // Any drop-down item not matched above raises an exception, so a new Help item
                // needs its own branch here.
                throw new NotImplementedException("Unknown Menu_Item_Help Item: DropDownItemClicked " + e.ClickedItem.Name);
            }
        }

        /// <summary>
        /// 切换 splitContainer时把焦点转移到ListView上,这样就可以使用方向键了
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">触发事件</param>
        private void splitContainer_SplitterMoved(object sender, EventArgs e)
        {
            CurrentList.Select();
        }

        /// <summary>
        ///     鼠标双击触发改变窗口大小
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">触发事件</param>
        internal override void CaptionMessage(object sender, MouseEventArgs e)
        {
            // Only the left button is handled. Capture is released before the double-click check,
            // so both branches below run without mouse capture.
            if (e.Button == MouseButtons.Left)
            {
                User32.ReleaseCapture();
                // A double click toggles between maximized and normal.
                if (e.Clicks == 2)
                {
                    if (WindowState != FormWindowState.Maximized)
                    {
                        WindowState = FormWindowState.Maximized;
                    }
                    else
                    {
                        WindowState = FormWindowState.Normal;
                    }
                }
                else
                {
                    if (e.Clicks == 1 && WindowState != FormWindowState.Maximized)
                    {
                        // A single click sends a fixed message to the form's own handle, and only
                        // when the window is not maximized.
                        User32.SendMessage(Handle, 0xA1, 2, 0);
                    }
                }
            }
        }

        /// <summary>
        /// A page other than the asset page shows the size panel and hides the strip's buttons; the
        /// asset page does the reverse.
        /// </summary>
        private void UpdateBottomStatusStrip(bool isAssetPage)
        {
            StatusPanelSize.Visible = !isAssetPage;

            foreach (object item in BottomStatusStrip.Items)
            {
                ToolStripButton button = item as ToolStripButton;
                // The loop stops at the first item that is not a ToolStripButton, so buttons after
                // that item keep their current visibility.
                if (button == null)return;
                button.Visible = isAssetPage;
            }
        }

        /// <summary>
        /// 向StatusLabel中添加Text
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="milliseconds">停止时间</param>
        /// <param name="drawListMessage">ListView信息</param>
        public void PushStatusMessage(string message, int milliseconds, string drawListMessage = null)
        {
            // The text on the label now is what the timer restores later, so it is read before the
            // new message is written.
            string statusMessage = StatusLabel.Text;

            if (_tempTimer == null)
            {
                // The timer is created once and owned by the form's components container.
                _tempTimer = new Timer(components);
                _tempTimer.Tick += TempTimer_Tick;
            }

            // Stopping here matters for two reasons. UpdateStatusLabel only writes the label while
            // the timer is not enabled (otherwise it only updates Tag), and a pending restore is
            // replaced by this call.
            _tempTimer.Stop();

            // An empty label with a short delay gets a longer one. For example, 500 ms with an
            // empty label becomes 1500 ms, while 500 ms over existing text stays 500 ms.
            if (string.IsNullOrEmpty(statusMessage) && milliseconds < 1000)
                milliseconds = 1500;
            
            _tempTimer.Interval = milliseconds;
            _tempTimer.Tag = statusMessage;

            UpdateStatusLabel(message);
            // While the timer runs, any UpdateStatusLabel call only replaces Tag, so the tick
            // shows the latest of those messages instead of the text captured above.
            _tempTimer.Start();

            if (!string.IsNullOrEmpty(drawListMessage))
            {
                // Refresh is suspended so the list does not paint over the overlay. TempTimer_Tick
                // ends the suspension and repaints when the timer fires.
                CurrentList.BeginUpdateRefresh();

                using (Graphics graphics = Graphics.FromHwnd(CurrentList.Handle))
                {
                    // A zero-sized visible area returns before drawing, but refresh stays
                    // suspended until the timer tick.
                    if (graphics.VisibleClipBounds.Height < 1f || graphics.VisibleClipBounds.Width < 1f)return;

                    // The overlay is drawn into an off-screen buffer the size of the list bounds
                    // and then rendered in one step.
                    BufferedGraphics buffGraphics = BufferedGraphicsManager.Current.Allocate(graphics, CurrentList.Bounds);
                    using (Graphics canvas = buffGraphics.Graphics)
                    {
                        canvas.Clear(CurrentList.BackColor);
                        StringFormat stringFormat = new StringFormat(StringFormatFlags.NoWrap)
                        {
                           Alignment = StringAlignment.Center,
                           LineAlignment = StringAlignment.Center,
                           Trimming = StringTrimming.None
                        };

                        using (stringFormat)
                        {
                            using (Font font = new Font(CurrentList.Font.FontFamily, 32))
                            {
                                using (SolidBrush brush = new SolidBrush(CurrentList.ForeColor))
                                {
                                    // The message is drawn in a 32-point font of the list's font
                                    // family, centered both ways in the list bounds, with no
                                    // wrapping.
                                    canvas.DrawString(drawListMessage, font, brush, CurrentList.Bounds, stringFormat);
                                }
                            }
                        }
                        buffGraphics.Render(graphics);
                    }
                }
            }
        }

        /// <summary>
        /// 恢复StatusLabel
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">触发事件</param>
        private void TempTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so that UpdateStatusLabel below sees it disabled and
            // writes the label directly instead of only storing to Tag.
            _tempTimer.Stop();

            // Only a string Tag is restored; any other Tag leaves the label as it is.
            if (_tempTimer.Tag is string)
            {
                UpdateStatusLabel(_tempTimer.Tag.ToString());
            }

            // This runs on every tick, whether or not PushStatusMessage drew an overlay, and ends
            // the refresh suspension and repaints the list.
            CurrentList.InvokeIfNeeded(() =>
            {
                CurrentList.EndUpdateRefresh();
                CurrentList.Refresh();
            });
        }

        /// <summary>
        /// 改变StatusLabel
        /// </summary>
        /// <param name="message">信息</param>
        public override void UpdateStatusLabel(string message)
        {
            // While a temporary message is showing, the new text is only queued in Tag, and the
            // label gets it when the timer fires.
            if (_tempTimer != null&& _tempTimer.Enabled)
            {
                _tempTimer.Tag = message;
                return;
            }
            // Setting the same text again is skipped, so no invalidate or cross-thread call is
            // made.
            if (StatusLabel.Text == message) return;

            // The label is updated through InvokeIfNeeded, so this method can be called from
            // callbacks as well as UI code.
            this.InvokeIfNeeded(() =>
            {
                StatusLabel.Text = message;
                StatusLabel.Invalidate();
            });
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        /// <param name="cacheDir">目录</param>
        /// <param name="extension">扩展名</param>
        private static void ClearChache(string cacheDir, string extension = "*.jpeg")
        {
            // A missing directory is left alone, so calling this on a path that was never created
            // does nothing.
            if (Directory.Exists(cacheDir))
            {
                try
                {
                    // The whole directory is removed, not only the matching files, and only when
                    // the count of matches is above 10000. For example, 10000 files keep the cache
                    // and 10001 delete it.
                    if (Directory.GetFiles(cacheDir, extension).Length > 10000)
                    {
                        Directory.Delete(cacheDir, true);
                    }
                }
                catch (Exception ex)
                {
                    // Errors from listing or deleting are logged and not raised, so a locked file
                    // leaves the cache in place.
                    Proxy.Logging.Instance.Error(ex);
                }
            }
        }

        /// <summary>
        /// 创建数据库
        /// </summary>
        private void CreateDataBase()
        {
            // Products without database support return before the path is ever checked.
            if (!Product.SupportDataBase(Plugin))
            {
                return;
            }

            // An existing database file is never recreated; only a missing one triggers creation.
            if (!File.Exists(CommonProperties.Paths.DataBasePath))
            {
                CommonProperties.DataBase.CreateDataBase();
            }
        }

        /// <summary>
        /// 定制窗口
        /// </summary>
        private void CustomizePlugin()
        {
            // Products without a case here keep the designer defaults for these controls.
            switch (Plugin)
            {
                case Product.Plugin.MaterialBackup:
                    {
                        ImageSizeSlider.Visible = false;
                        ViewStyleButton.Visible = false;
                        BackupSettings.Visible = false;
                        // For MaterialBackup, the slider and view style button are hidden because
                        // the list is forced to the glass view type.
                        CurrentList.View = ShellControls.ListViewType.GlassListView;
                    }
                    break;
                case Product.Plugin.TextureExplorer:
                    {
                        BackupSettings.Visible = false;
                    }
                    break;
            }
        }

        /// <summary>
        ///     初始化
        /// </summary>
        private void Initialize()
        {
            customizeContextMenu.AddMenuCommands(this);
            // The tools menu gets the plugin and the asset list; AssetFilesList may still be null
            // at this point, because it is only checked after InitializeExplorerFilesList.
            toolsContextMenu.AddMenuCommands(Plugin, AssetFilesList);
            AssetTabPage.SetMainForm(this);

            ExplorerPanel.SetIniFile(CommonProperties.Paths.IniFile);
            ExplorerUtilityToolStrip.SetMainForm(this);
            ExplorerNavigationPanel.SetMainForm(this);

               InitCategoryInfo();//初始化所有的Tab得信息 在这之后才能初始化Tab控件
            ExplorerNavigationPanel.AddressComboBox.Navigate += addressComboBox_Navigate;
            btnFavorities.Click += btnFavorities_Click;

            // The list handlers below are attached only to a list that exists after this call;
            // either list may be null and is then skipped.
            InitializeExplorerFilesList();

            if (AssetFilesList != null)
            {
                AssetFilesList.ItemsSelectionCompleted += ListView_ItemsSelectionCompleted;
                AssetFilesList.ItemMouseHover += ListView_ItemMouseHover;
                AssetFilesList.SelectionComplete += ListView_SelectionComplete;
                AssetFilesList.AfterLabelEdit += AssetFilesList_AfterLabelEdit;
                AssetFilesList.KeyUp += ControlKeyUp;
                AssetFilesList.ColumnClick += ListViewColumnClick;
                AssetFilesList.ItemsChanged += ListView_ItemsChanged;
                AssetFilesList.CacheStart += ListView_CacheStart;
                AssetFilesList.CacheComplete += ListView_CacheComplete;
                AssetFilesList.MouseDoubleClick += AssetFilesList_MouseDoubleClick;
                AssetFilesList.ItemSubcontrolClick += ListView_ItemSubcontrolClick;
                AssetFilesList.DrawItem += ExplorerFilesList_DrawItem;

                AssetFilesList.SelectByKeyBoard = true;
                // Both lists take the tooltip setting from the same preference.
                AssetFilesList.ShowItemToolTips = CommonProperties.IniSetting.Preferences.ShowListViewToolTips;
            }

            if (ExplorerFilesList != null)
            {
                ExplorerFilesList.SelectByKeyBoard = true;
                ExplorerFilesList.ShowItemToolTips = CommonProperties.IniSetting.Preferences.ShowListViewToolTips;
            }

            // The saved settings are applied after the list handlers are attached and before the
            // Max callbacks start.
            ApplayIni();

            // Callbacks are started before subscribing. OnHandleDestroyed removes these same
            // handlers and then disposes the instance.
            MaxNotifications.Instance.StartCallBacks();
            MaxNotifications.Instance.ShutDownCallback += MaxNotifications_ShutDownCallback;
            MaxNotifications.Instance.SceneMaterialsChanged += MaxNotifications_SceneMaterialsChanged;
            MaxNotifications.Instance.SelectionChanged += MaxNotifications_SelectionChanged;
            MaxNotifications.Instance.FilePreOpen += Instance_FilePreOpen;
            MaxNotifications.Instance.XrefPostMerge += Instance_XrefPostMerge;
            MaxNotifications.Instance.FilePostOpen += Instance_FilePostOpen;
            MaxNotifications.Instance.FilePostSave += Instance_FilePostSave;
            MaxNotifications.Instance.SceneNodeChanged += Instance_SceneNodeChanged;

            Activated += MainForm_Activated;
            Deactivate += MainForm_Deactivate;
            // MainForm_ResizeBegin unsubscribes itself on each resize, and MainForm_ResizeEnd
            // subscribes it again.
            ResizeBegin += MainForm_ResizeBegin;
            ResizeEnd += MainForm_ResizeEnd;
        }

        /// <summary>
        /// Paints a snapshot of the control onto the window's device context, which includes the
        /// non-client area, at the control's place in the form.
        /// </summary>
        private void DrawControl(Control control)
        {
            IntPtr windDc = User32.GetWindowDC(Handle);

            // When no device context is returned, nothing is drawn and nothing needs to be
            // released.
            if (windDc != IntPtr.Zero)
            {
                using (Graphics graphics = Graphics.FromHdc(windDc))
                {
                    Bitmap bitmap = new Bitmap(control.Width, control.Height);

                    Rectangle rectangle = control.Bounds;
                    // The control is rendered at the bitmap's origin, so only its size is taken
                    // from its bounds.
                    rectangle.Location = new Point(0, 0);
                    control.DrawToBitmap(bitmap, rectangle);

                    Rectangle thisBounds = Bounds;
                    Point thisClient = PointToScreen(ClientRectangle.Location);
                    // This is the distance from the window's outer corner to the client area's
                    // corner. For example, a window at (100,100) whose client area starts on
                    // screen at (108,131) gives an offset of (8,31).
                    Point clientOffset = new Point(thisClient.X - thisBounds.X, thisClient.Y - thisBounds.Y);

                    Rectangle bounds = control.Bounds;
                    // The control's position is converted through screen coordinates into this
                    // form's client coordinates, so nested parents are handled.
                    Point location = PointToClient(control.Parent.PointToScreen(control.Location));
                    bounds.Location = location;
                    // The offset turns client coordinates into window-DC coordinates, because the
                    // DC starts at the outer corner.
                    bounds.Offset(clientOffset.X, clientOffset.Y);

                    using (bitmap)
                    {
                        graphics.DrawImage(bitmap, bounds);
                    }
                }

                // The DC is released only after the Graphics object built on it has been disposed.
                User32.ReleaseDC(Handle, windDc);
            }
        }

        /// <summary>
        /// 窗口大小改变,停用事件
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">触发事件</param>
        private void MainForm_ResizeBegin(object sender, EventArgs e)
        {
            // While a header is being dragged, the handler returns without unsubscribing, so it
            // stays attached.
            if (IsDragHeader)
                return;

            // The handler removes itself so the work below runs once per resize, not on every
            // ResizeBegin.
            ResizeBegin -= MainForm_ResizeBegin;

            // The composite flag is changed only when the 3D explorer page is selected.
            if (_PanelSwichTab.SelectedTab != _Tab3DExplorer) return;
            User32.UpdateCompositeFlag(_CategoryTabs, true);
            User32.UpdateCompositeFlag(ExplorerNavigationPanel, true);
        }

        private void MainForm_ResizeEnd(object sender, EventArgs e)
        {
            // If WPF reports a mouse capture, this returns early. The composite flag and the
            // ResizeBegin subscription are then left as they were.
            if (System.Windows.Input.Mouse.Captured != null)
                return;

            if (_PanelSwichTab.SelectedTab == _Tab3DExplorer)
            {
                User32.UpdateCompositeFlag(_CategoryTabs, false);
                User32.UpdateCompositeFlag(ExplorerNavigationPanel, false);
            }

            // Removing before adding keeps exactly one subscription, whether or not ResizeBegin
            // had already removed it.
            ResizeBegin -= MainForm_ResizeBegin;
            ResizeBegin += MainForm_ResizeBegin;

            // Columns are refitted once the resize ends.
            CurrentList.FitColumns(false);
        }

        /// <summary>
        /// 应用ini配置文件
        /// </summary>
        private void ApplayIni()
        {
            Size = CommonProperties.IniSetting.FilePathFinder.FormSize;
            Location = CommonProperties.IniSetting.FilePathFinder.FormLocation;
            _PanelSwichTab.SelectedIndex = CommonProperties.IniSetting.FilePathFinder.CurrentPage;
            _CategoryTabs.SelectedIndex = CommonProperties.IniSetting.Explorer.Explorer3DTab;
            // The material-rendering preference is copied into the static Thumbnail setting, which
            // makes it apply process-wide.
            Thumbnail.Materials.DisableRenderMaterial = CommonProperties.IniSetting.Preferences.DisableMatInteractiveRendering;

            if (CommonProperties.IniSetting.Preferences.RefreshStart)
                AssetUtility.RefreshState = Assets.Tracking.Utility.AssetsRefresh.FsEvent;

            UpdateToolStripItems();
            // CustomizePlugin runs after the toolbar items are updated, so its hide rules are the
            // ones that stay in effect.
            CustomizePlugin();

            if (ColorTheme.IsInit)
            {
                // An initialized ColorTheme takes precedence and is written back into the
                // preferences; otherwise the saved preference is used.
                UseDarkTheme = ColorTheme.UseDarkTheme;
                CommonProperties.IniSetting.Preferences.UseDarkTheme = UseDarkTheme;
            }
            else
            {
                UseDarkTheme = CommonProperties.IniSetting.Preferences.UseDarkTheme;
            }

            //读取关闭前特征材质树的宽度(单位为整型) 即 宽度+注释(Settings/Settings.ini)
            try
            {
                int distanceValue = CommonProperties.IniSetting.Explorer.ExplorerSplitterDistance;
                // The saved width is kept as the default distance even when the panel starts
                // closed, so it can be restored later.
                Explorer3dSplit.DefaultDistance = distanceValue;
                if (CommonProperties.IniSetting.Explorer.OpenExplorerPanel)
                {
                    Explorer3dSplit.SplitterDistance = distanceValue;
                }
                else
                {
                    // A closed explorer panel is shown as a zero splitter distance.
                    Explorer3dSplit.SplitterDistance = 0;
                }
            }
            catch (Exception)
            {
            }

            //读取关闭材质树的宽度(单位为整型) 即 宽度+注释(Settings/Settings.ini)
            try
            {
                int materialTreeViewValue = CommonProperties.IniSetting.Explorer.MaterialTreeViewWidth;
                ExplorerPanel.MaterialPanelSplit.DefaultDistance = materialTreeViewValue;
                if (CommonProperties.IniSetting.Explorer.OpenMaterialTree)
                {
                    // The distance is measured from the left, and the saved width belongs to the
                    // right-hand tree. For example, a split width of 800 and a tree width of 250
                    // give a distance of 550; Math.Abs keeps the result positive when the tree is
                    // wider than the split.
                    ExplorerPanel.MaterialPanelSplit.SplitterDistance = Math.Abs(ExplorerPanel.MaterialPanelSplit.Width - materialTreeViewValue); 
                }
                else
                {
                    // A closed tree is collapsed to the right panel's minimum size.
                    ExplorerPanel.MaterialPanelSplit.SplitterDistance = ExplorerPanel.MaterialPanelSplit.Width - ExplorerPanel.MaterialPanelSplit.Panel2MinSize;
                }
            }
            catch (Exception)
            {
            }
        }

        private void MainForm_Activated(object sender, EventArgs e)
        {
            // The notification instance is disposed when the handle is destroyed, so callbacks are
            // restarted here if it was disposed.
            if (MaxNotifications.IsDisposed)
            {
                MaxNotifications.Instance.StartCallBacks();
            }

            // A scene-material change flagged while the form was inactive is applied when it
            // becomes active again.
            if (_sceneMaterialsUpdated)
            {
                SceneMaterialsChanged();
            }

            // Focus goes back to the list so keyboard navigation works right after activation.
            CurrentList.Select();
        }

        private void MainForm_Deactivate(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// 与窗体关联
        /// </summary>
        /// <param name="e">事件</param>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            IntPtr maxHwnd = MaxScript.GetMaxHWND();
            // On each activation the window long at index -8 is set to the Max window handle
            // returned by MaxScript.
            User32.SetWindowLongPtr(Handle, -8, maxHwnd);
        }

        /// <summary>
        /// 窗体加载后触发
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">触发事件</param>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // The page-changed handler is only subscribed later in InitEvents, so it is called
            // here directly to set up the page selected at load time.
            PanelSwichTab_SelectedPageChanged(_PanelSwichTab, new TabControlEventArgs(_PanelSwichTab.SelectedTab, _PanelSwichTab.SelectedIndex, TabControlAction.Selected));
        }

        /// <summary>
        /// 窗体显示后触发
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">触发事件</param>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            // UI event handlers are attached only after the form is shown.
            InitEvents();
            InitContextMenus();

            if (CommonProperties.IniSetting.FilePathFinder.CheckMissingPaths)
            {
                MaxScript.OnUtilityCommand(UtilityCommands.RecheckMissingPaths);
                // The missing-path check runs once; the setting is cleared after the command is
                // sent.
                CommonProperties.IniSetting.FilePathFinder.CheckMissingPaths = false;
            }

            CurrentList.FitColumns(false);
            // Columns are fitted and the form is brought forward after the handlers are in place.
            Activate();
        }

        /// <summary>
        /// 初始化winform的事件
        /// </summary>
        private void InitEvents()
        {
            foreach (Control control in ExplorerPanel.OptionPanels)
            {
                // Mouse-downs on these panels and strips go to CaptionMessage, so they act like a
                // title bar for double-click maximize and dragging.
                control.MouseDown += CaptionMessage;
            }

            ExplorerUtilityToolStrip.MouseDown += CaptionMessage;
            TopMenuStrip.MouseDown += CaptionMessage;

            _PanelSwichTab.Selected += PanelSwichTab_SelectedPageChanged;
            _PanelSwichTab.Deselecting += PanelSwichTab_SelectedPageChanging;

            _CategoryTabs.Selected += _CategoryTabs_SelectedPageChanged;
            _CategoryTabs.Deselecting += _CategoryTabs_SelectedPageChanging;

            VisibleChanged += MainForm_VisibleChanged;
            SortItemsButton.DropDownOpening += SortItemsButton_DropDownOpening;
            SortItemsButton.DropDownItemClicked += SortItemsButton_DropDownItemClicked;
            Menu_Item_Help.DropDownItemClicked += Menu_Item_Help_DropDownItemClicked;
            Menu_Item_File.Click += Menu_Item_File_Click;

            // Both splitters move focus back to the list when they are dragged.
            Explorer3dSplit.SplitterMoved += splitContainer_SplitterMoved;
            ExplorerPanel.MaterialPanelSplit.SplitterMoved += splitContainer_SplitterMoved;

            DragDropHandler.HandleDropEvent += DragDropHandler_HandleDropEvent;
            toolsContextMenu.Menu.ItemClicked += Menu_ItemClicked;

            // Change the Path of Substance Rendering Output
            string substanceRender = IniSettings.GetIniSetting(CommonProperties.Paths.IniFile, "Preferences", "SubstanceRender", "");
            // A saved path is adopted only when it differs from the current one (ignoring case)
            // and the file exists. For example, a saved path equal to the current one changes
            // nothing.
            if (!substanceRender.Equals(Prinotix.Drawing.Thumbnail.SbsRenderPath, StringComparison.OrdinalIgnoreCase) && FileEx.Exists(substanceRender))
            {
                Prinotix.Drawing.Thumbnail.SbsRenderPath = substanceRender;
            }
            else if (!string.IsNullOrEmpty(Prinotix.Drawing.Thumbnail.SbsRenderPath) && !FileEx.Exists(substanceRender))
            {
                IniSettings.SetIniSetting(CommonProperties.Paths.IniFile, "Preferences", "SubstanceRender", Prinotix.Drawing.Thumbnail.SbsRenderPath, false);
            }
        }

        private void Menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripMenuItemWithCommand item = e.ClickedItem as ToolStripMenuItemWithCommand;
            // Only a command item whose command is the zip archive command triggers the save;
            // other items and items without a command are ignored.
            if (item != null && item.Command != null  && item.Command.Name == CommandNames.ZipArchive)
            {
                // The collect panel's search folders are written to the ini file.
                AssetTabPage.collectPanel.SaveSearchDirs(CommonProperties.Paths.IniFile);
            }
        }

        /// <summary>
        /// MaxDisConnect
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">触发事件</param>
        private void MaxNotifications_ShutDownCallback(object sender, EventArgs e)
        {
            // The form is hidden and FormHide cleared before closing, in response to the Max
            // shutdown notification.
            Visible = false;
            FormHide = false;
            Close();
        }

        /// <summary>
        /// 窗口关闭时触发
        /// </summary>
        /// <param name="e">事件</param>
        protected override void OnClosed(EventArgs e)
        {
            // CommandManager.Dispose(Plugin) is also called again in OnHandleDestroyed.
            CommandManager.Dispose(Plugin);

            if (_tempTimer != null)
                _tempTimer.Stop();

            Dispose(_imageSizeSlider);
            Dispose(_viewStyleButton);

            if (_viewStyleButtons != null)
            {
                foreach (var tsItem in _viewStyleButtons)
                {
                    Dispose(tsItem);
                }
            }

            if (_explorerSearchClass != null)
            {
                // A running search is stopped before the search object is disposed.
                if (_explorerSearchClass.IsBusy)
                {
                    _explorerSearchClass.Stop();
                }
                _explorerSearchClass.Dispose();
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// 窗体Handle销毁时执行
        /// </summary>
        /// <param name="e">触发事件</param>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Removes the handlers added in Initialize, plus theme and MaxScript preview handlers,
            // before the shared notification instance is disposed.
            _categoryInfo = null;

            ColorTheme.ThemeChanged -= ColorTheme_ThemeChanged;
            MaxScript.RenderMaterialPreview -= MaxScript_RenderMaterialPreview;
            MaxScript.RenderSubstancePreview -= MaxScript_RenderSubstancePreview;
            MaxNotifications.Instance.ShutDownCallback -= MaxNotifications_ShutDownCallback;
            MaxNotifications.Instance.SceneMaterialsChanged -= MaxNotifications_SceneMaterialsChanged;
            MaxNotifications.Instance.SelectionChanged -= MaxNotifications_SelectionChanged;
            MaxNotifications.Instance.FilePreOpen -= Instance_FilePreOpen;
            MaxNotifications.Instance.FilePostOpen -= Instance_FilePostOpen;
            MaxNotifications.Instance.XrefPostMerge -= Instance_XrefPostMerge;
            MaxNotifications.Instance.FilePostSave -= Instance_FilePostSave;
            MaxNotifications.Instance.SceneNodeChanged -= Instance_SceneNodeChanged;

            CommandManager.Dispose(Plugin);

            // The notification instance is disposed here; MainForm_Activated restarts callbacks
            // when it finds it disposed.
            MaxNotifications.Instance.Dispose();
            DragDropHandler.HandleDropEvent -= DragDropHandler_HandleDropEvent;

            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// 拖拽素材后响应
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">触发事件</param>
        private void DragDropHandler_HandleDropEvent(object sender, EventArgs e)
        {
            // The overlay text stays empty unless the current tree view is a file tree, and an
            // empty message draws no overlay over the list.
            string message = string.Empty;

            if (CurrentTreeView != null && CurrentTreeView.Type == TreeViewType.File)
            {
                message = "搜索材质库" + Environment.NewLine + "请稍候...";
            }
            // A 500 ms request becomes 1500 ms when the status label is empty, because of the
            // minimum in PushStatusMessage.
            PushStatusMessage("请稍候...", 500, message);
        }
    }
}
