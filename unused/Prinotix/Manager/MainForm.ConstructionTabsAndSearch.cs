/*
 * Builds the main window for a plugin and keeps two list views in step behind a top-level tab
 * control: a shell-backed explorer list and an asset list. Per-category settings, toolstrip items
 * and edit commands follow each tab switch. Searches run through a SearchTree whose batches become
 * list items, are added to the list through Invoke, and paint a progress bar straight onto the
 * status strip. _lockObject guards creating, starting and stopping that shared search object. The
 * form also joins the Win32 clipboard viewer chain when its handle is created, leaves it when the
 * handle is destroyed, and forwards the chain messages in WndProc.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Macros;
using Prinotix.Manager.Reports;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Toolbox;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Prinotix.MaxOps.Cameras;
using static Prinotix.Product;
using Prinotix.Properties;
using Prinotix.Proxy;
using Prinotix.Settings;
using Microsoft.WindowsAPICodePack.Shell;
using Point = System.Drawing.Point;

#endregion

namespace Prinotix.Manager
{
    public sealed partial class MainForm : MainFormBase
    {
        /// <summary>
        /// Guards creating, starting and stopping _explorerSearchClass, which both UI handlers and
        /// search callbacks touch; the callbacks marshal list work through Invoke, so they may
        /// arrive on other threads.
        /// </summary>
        private readonly object  _lockObject       = new object();

        /// <summary>
        /// The int is cast straight to the Plugin enum and handed to the base form; Plugin is read
        /// on the next line, so the base constructor must already have stored it.
        /// </summary>
        public MainForm(int plugin) : base((Plugin) plugin)
        {
            // FormHide is false for one plugin value only; every other plugin sets it true.
            if (Plugin == Plugin.DieselUp)
                FormHide = false;
            else
                FormHide = true;
            InitializeComponent();
            // Both lists sit inside panels created by InitializeComponent, so their Text can only
            // be set after that call; each receives the plugin name.
            if (ExplorerFilesList != null) ExplorerFilesList.Text = Plugin.ToString();
            if (AssetFilesList != null) AssetFilesList.Text       = Plugin.ToString();
            // In the designer the form stops here after selecting the explorer tab, so no asset
            // tracking, event wiring, logging, database or Initialize runs at design time.
            if (CustomControls.IsInDesignMode())
            {
                _PanelSwichTab.SelectedTab = _Tab3DExplorer;
                return;
            }

            // Asset tracking is bound to the asset list once; PanelSwichTab_SelectedPageChanged
            // later reads and moves its RefreshState.
            AssetUtility = new Assets.Tracking.Utility(AssetFilesList);
            _shelltMenu  = new Shell.ShellContextMenu {AllowRename = true};
            Load        += MainForm_Load;
            Shown       += MainForm_Shown;

            // The version comes from Version.ini in the settings folder (section Main, key
            // Version) and is joined with the plugin into _programmName, which UpdateFormTitle
            // later puts at the start of every title.
            var version = IniSettings.GetIniSetting(AssetPath.Combine(CommonProperties.Paths.Settings, "Version.ini"), "Main", "Version");
            _programmName        = Product.GetFullName(Plugin, version);
            DisplayTitle         = false;
            TitleFont            = new Font(Font.FontFamily, 9f);
            Text                 = _programmName;
            Logging.Instance.Info("开始 " + _programmName);
            // Any exception while reading the main module path or its file version is ignored;
            // only these two log lines are lost.
            try
            {
                var path       = Process.GetCurrentProcess().MainModule.FileName;
                var myFileInfo = FileVersionInfo.GetVersionInfo(path);
                Logging.Instance.Info($"MainModule: {path}");
                Logging.Instance.Info($"Version: {myFileInfo.ProductVersion}");
            }
            catch
            {
            }

            Logging.Instance.Info($"OS: {Environment.OSVersion}");
            // The database is created before Initialize is called.
            CreateDataBase();
            Initialize();
        }

        #region Properties

        /// <summary>
        /// Built lazily on the first read by InitCategoryInfo, which must fill _categoryInfo; later
        /// reads return that same dictionary.
        /// </summary>
        internal override Dictionary<TreeViewType, CategoryInfo> CategoryInfoDictionary
        {
            get
            {
                if (_categoryInfo == null)
                    InitCategoryInfo();
                return _categoryInfo;
            }
        }

        /// <summary>
        /// The selected category tab's Tag is cast to TreeViewType and used as the key, so every
        /// category tab must carry a TreeViewType present in the dictionary, or the cast or the
        /// lookup throws.
        /// </summary>
        internal override CategoryInfo CurrentCategoryInfo
        {
            get { return CategoryInfoDictionary[(TreeViewType) _CategoryTabs.SelectedTab.Tag]; }
        }

        /// <summary>
        /// Evaluated through InvokeIfNeeded so the selected tab is read on the control's thread
        /// even from search callbacks; any page other than _Tab3DExplorer yields the asset list.
        /// </summary>
        internal override ListViewBase CurrentList
        {
            get
            {
                return this.InvokeIfNeeded<ListViewBase>(() =>
                {
                    if (_PanelSwichTab.SelectedTab != _Tab3DExplorer)
                        return AssetFilesList;
                    return ExplorerFilesList;
                });
            }
        }

        internal override TreeviewAsset CurrentTreeView
        {
            get { return CurrentCategoryInfo.TreeView; }
        }

        /// <summary>
        /// Both lists are reached through their panels and can be null, which is why most code in
        /// this form checks them before use.
        /// </summary>
        public override ShellListView ExplorerFilesList
        {
            get { return ExplorerPanel.ListView; }
        }

        public override AssetListView AssetFilesList
        {
            get { return AssetTabPage.AssetFilesList; }
        }

        /// <summary>
        /// Turning paint mode on disables the place-objects panel, and turning it off enables it
        /// again.
        /// </summary>
        public bool InPaintMode
        {
            get { return _inPaintMode; }
            set
            {
                _inPaintMode                           = value;
                ExplorerPanel.PanelPlaceObjects.Enabled = !_inPaintMode;
            }
        }

        #endregion

        #region Scene changed events

        /// <summary>
        /// Acts only while the explorer list is current and shows a SelectedMaterialsLibrary node;
        /// the stale flag is cleared because the refresh below reloads that folder anyway.
        /// </summary>
        private void MaxNotifications_SelectionChanged(object sender, EventArgs e)
        {
            if (CurrentList == ExplorerFilesList && ExplorerFilesList != null && ExplorerFilesList.CurrentNode is SelectedMaterialsLibrary)
            {
                _sceneMaterialsUpdated = false;
                RefreshFolder();
            }
        }

        /// <summary>
        /// Only marks scene materials as stale; SceneMaterialsChanged clears the flag again when it
        /// reloads.
        /// </summary>
        private void MaxNotifications_SceneMaterialsChanged(object sender, EventArgs e)
        {
            _sceneMaterialsUpdated = true;
        }

        /// <summary>
        /// Reloads a scene material folder while keeping the user's place: it records the first
        /// visible item's index and the selected indices, refreshes, then reselects and scrolls
        /// back. Example: top item 12 and selection {3, 40}, refreshed to 30 items, reselects 3,
        /// skips 40 and scrolls item 12 into view.
        /// </summary>
        private void SceneMaterialsChanged()
        {
            _sceneMaterialsUpdated = false;
            if (CurrentList == ExplorerFilesList && ExplorerFilesList != null && ExplorerFilesList.CurrentNode?.Parent is SceneMaterialFolder)
            {
                var visibleitem   = ExplorerFilesList.GetVisibleItems();
                // Indices are copied into an array before the refresh so the old selection
                // survives the renavigation.
                var selectedItems = ExplorerFilesList.SelectedIndices.Cast<int>().ToArray();
                if (visibleitem.Count > 0)
                {
                    var index = visibleitem[0].Index;
                    RefreshFolder();
                    foreach (var itemIndex in selectedItems)
                    {
                        // The bounds checks cover a refreshed folder that holds fewer items than
                        // before.
                        if (ExplorerFilesList.Items.Count > itemIndex) ExplorerFilesList.Items[itemIndex].Selected = true;
                    }

                    if (ExplorerFilesList.Items.Count > index) ExplorerFilesList.Items[index].EnsureVisible();
                }
                else
                {
                    RefreshFolder();
                }
            }
        }

        /// <summary>
        /// With clearCahe set and a SceneMaterialFolder selected, cached JPEG previews tied to the
        /// scene file are deleted first; a scene named room.max gives the pattern *.room.max*.jpeg.
        /// A file that can't be deleted is skipped and stays cached. The current node is then
        /// navigated again with true as the second argument.
        /// </summary>
        internal override void RefreshFolder(bool clearCahe = false)
        {
            if (ExplorerFilesList != null && ExplorerFilesList.CurrentNode != null)
            {
                if (clearCahe && CurrentTreeView != null && CurrentTreeView.SelectedNode is SceneMaterialFolder)
                {
                    foreach (var file in Directory.GetFiles(PluginPaths.CacheMaterials, "*." + Path.GetFileName(Scene.MaxFileName) + "*.jpeg"))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                        }
                    }
                }

                // CurrentNode must be a FolderBase here, otherwise the cast throws.
                ExplorerFilesList.Navigate((FolderBase) ExplorerFilesList.CurrentNode, true);
            }
        }

        #endregion

        #region Save Settings

        private void SaveIni()
        {
            // When the window is minimized or maximized, RestoreBounds is stored, so the saved
            // size and location are those of the normal window.
            Rectangle rectangle;
            if (WindowState != FormWindowState.Normal)
                rectangle = RestoreBounds;
            else
                rectangle = Bounds;

            CommonProperties.IniSetting.FilePathFinder.FormSize     = rectangle.Size;
            CommonProperties.IniSetting.FilePathFinder.FormLocation = rectangle.Location;
            CommonProperties.IniSetting.Preferences.UseDarkTheme    = UseDarkTheme;

            CommonProperties.IniSetting.FilePathFinder.CurrentPage = _PanelSwichTab.SelectedIndex;
            CommonProperties.IniSetting.Explorer.Explorer3DTab     = _CategoryTabs.SelectedIndex;
            if (AssetFilesList != null)
            {
                CommonProperties.IniSetting.SaveSettings("AssetList", "ViewType", (int) AssetFilesList.View);
                CommonProperties.IniSetting.SaveSettings("AssetList", "ImageSize", AssetFilesList.ImageSize);
            }

            // The active category first saves from the live explorer list. Then each initialized
            // category writes its image size and view type under keys prefixed with its tree
            // view's name, so a tree named X yields XImageSize and XViewType in section
            // 3dExplorer.
            if (CurrentTreeView != null) CurrentCategoryInfo.SaveSettings(ExplorerFilesList);

            foreach (var keyValue in CategoryInfoDictionary)
                if (keyValue.Value.IsInitialized)
                {
                    CommonProperties.IniSetting.SaveSettings("3dExplorer", keyValue.Value.TreeView.Name + "ImageSize", keyValue.Value.ImageSize);
                    CommonProperties.IniSetting.SaveSettings("3dExplorer", keyValue.Value.TreeView.Name + "ViewType", (int) keyValue.Value.ListViewType);
                }

            // Panel-closed flags are inverted so the stored values mean open.
            CommonProperties.IniSetting.Explorer.OpenMaterialTree        = !ExplorerPanel.MaterialPanelSplit.Panel2Closed;
            CommonProperties.IniSetting.Explorer.MaterialTreeViewWidth   = ExplorerPanel.MaterialPanelSplit.DefaultDistance;
            CommonProperties.IniSetting.Explorer.OpenExplorerPanel       = !Explorer3dSplit.Panel1Closed;
            CommonProperties.IniSetting.Explorer.ExplorerSplitterDistance = Explorer3dSplit.DefaultDistance;
        }

        #endregion

        #region Tab Controls Events

        /// <summary>
        /// Hides the list on the page being left before the switch: going to the 3D explorer hides
        /// the asset list, and going anywhere else hides the explorer list.
        /// </summary>
        private void PanelSwichTab_SelectedPageChanging(object sender, TabControlCancelEventArgs e)
        {
            if (e.TabPage == _Tab3DExplorer)
            {
                if (AssetFilesList != null) AssetFilesList.Visible     = false;
            }
            else if (ExplorerFilesList != null)
                ExplorerFilesList.Visible = false;
        }

        /// <summary>
        /// Order matters here: hide the outgoing list, show CurrentList and move the toolstrip
        /// items, save explorer category state and stop scene callbacks when leaving the explorer,
        /// then run the category or asset page handler and a selection update so the status and
        /// title match the new list.
        /// </summary>
        private void PanelSwichTab_SelectedPageChanged(object sender, TabControlEventArgs e)
        {
            Logging.Instance.Info(string.Format("更改标签{0} {1}", e.TabPage, e.TabPage.Name));
            if (Visible && !BeforeLoad)
            {
                this.SuspendDrawing();
            }

            if (e.TabPage == _Tab3DExplorer)
            {
                if (AssetFilesList != null)
                {
                    AssetFilesList.Visible = false;
                }
            }
            else
            {
                if (ExplorerFilesList != null)
                {
                    ExplorerFilesList.Visible = false;
                }
            }

            if (CurrentList == null)
                return;
            CurrentList.Visible = true;
            UpdateToolStripItems();
            if (e.TabPage != _Tab3DExplorer)
            {
                // Calls the category changing handler directly so the active explorer category
                // saves its list settings before the explorer page is left.
                _CategoryTabs_SelectedPageChanging(_CategoryTabs, new TabControlCancelEventArgs(_CategoryTabs.SelectedTab, _CategoryTabs.SelectedIndex, false, TabControlAction.Selected));
                // Scene reset and selection-changed notifications are stopped while the asset page
                // is shown.
                MaxNotifications.Instance.StopCallBack(NotificationCode.SystemPostReset);
                MaxNotifications.Instance.StopCallBack(NotificationCode.SelectionChanged);
                UpdateViewStyleButton();
            }

            // The bottom status strip is set up for the asset layout only when _TabAssetFiles is
            // the page being shown.
            UpdateBottomStatusStrip(e.TabPage == _TabAssetFiles);
            if (Visible && !BeforeLoad)
            {
              this.ResumeDrawing();
            }

            // The favourites button is shown only on the 3D explorer page, and only for categories
            // other than AssetsTab.
            btnFavorities.Visible = e.TabPage == _Tab3DExplorer && CurrentTreeView != null && CurrentTreeView.Type != TreeViewType.AssetsTab;

            if (e.TabPage == _Tab3DExplorer)
            {
                _CategoryTabs_SelectedPageChanged(_CategoryTabs, new TabControlEventArgs(_CategoryTabs.SelectedTab, _CategoryTabs.SelectedIndex, TabControlAction.Selected));
            }
            else
            {
                // Tag marks the asset page's first visit: the first time, a tracking state of None
                // is moved to Wait; later visits skip this step.
                if (_TabAssetFiles.Tag == null)
                {
                    _TabAssetFiles.Tag = true;
                    if (AssetUtility.RefreshState == Assets.Tracking.Utility.AssetsRefresh.None) AssetUtility.RefreshState = Assets.Tracking.Utility.AssetsRefresh.Wait;
                }

                var category = FormCategory.AssetTab;
                OnAssetTabPageChanged(sender, category);
            }
            // Selection-completed is raised with empty args so the state that depends on the
            // selection is recomputed for the new list.
            CurrentList.FitColumns(true);
            ListView_ItemsSelectionCompleted(CurrentList, EventArgs.Empty);
        }

        /// <summary>
        /// A ToolStripItem belongs to one strip at a time, so these Insert and Add calls move the
        /// open-file drop-down and the sort, view style and image size controls out of the other
        /// page's strip rather than copying them.
        /// </summary>
        private void UpdateToolStripItems()
        {
            ToolStrip toolStrip;
            if (_PanelSwichTab.SelectedTab == _Tab3DExplorer)
            {
                ExplorerNavigationPanel.ExplorerMenuStrip.Items.Insert(0, ExplorerNavigationPanel.OpenFileDropDown);
                toolStrip = ExplorerUtilityToolStrip.ExplorerMenuStrip;
            }
            else
            {
                AssetTabPage.AssetToolsStrip.Items.Insert(0, ExplorerNavigationPanel.OpenFileDropDown);
                toolStrip = AssetTabPage.AssetToolsStrip;
            }

            toolStrip.Items.Add(SortItemsButton);
            toolStrip.Items.Add(ViewStyleButton);
            toolStrip.Items.Add(ImageSizeSlider);
            // Opening files is disabled only while the current category is AssetsTab.
            ExplorerNavigationPanel.OpenFileDropDown.Enabled = CurrentTreeView == null || CurrentTreeView.Type != TreeViewType.AssetsTab;
        }

        /// <summary>
        /// Saves the outgoing category's list state while CurrentCategoryInfo still resolves
        /// through the selected tab.
        /// </summary>
        private void _CategoryTabs_SelectedPageChanging(object sender, TabControlCancelEventArgs e)
        {
            CurrentCategoryInfo.SaveSettings(ExplorerFilesList);
        }

        /// <summary>
        /// Tree views are filled lazily: on the first visit the database fills an empty tree and
        /// its node data is updated, and navigation history is loaded once from the settings
        /// folder.
        /// </summary>
        private void _CategoryTabs_SelectedPageChanged(object sender, TabControlEventArgs e)
        {
            var treeView = CurrentTreeView;
            Logging.Instance.Info(string.Format("更改类别标签{0} {1}", e.TabPage, e.TabPage==null ? "": e.TabPage.Name));
            if (treeView == null || ExplorerFilesList == null) return;

            if (treeView.Nodes.Count == 0)
            {
                CommonProperties.DataBase.FillTreeView(treeView);
                CommonProperties.TreeNodesData.Update(treeView.Nodes);
            }

            if (treeView.History == null)
                History.Load(CommonProperties.Paths.Settings, treeView);

            if (treeView.ContextMenuStrip != null)
                UpdateControlCommands(treeView);

            // The list is reset, and updates are batched between BeginUpdateRefresh and
            // EndUpdateRefresh while the slider, address box and saved settings of the new
            // category are applied.
            ExplorerFilesList.ResetTreeNode();
            ExplorerFilesList.BeginUpdateRefresh();
            ImageSizeSlider.Value                       = CurrentCategoryInfo.ImageSize;
            ExplorerNavigationPanel.AddressComboBox.Visible = treeView.Type != TreeViewType.AssetsTab;
            CurrentCategoryInfo.RestoreSettings(ExplorerFilesList);

            // The form category ORs the Explorer flag with the tree view type cast to
            // FormCategory, so TreeViewType values must line up with FormCategory bits.
            var category = FormCategory.Explorer | (FormCategory) treeView.Type;
            OnCategoryChanged(treeView, category);
            UpdateViewStyleButton();

            StatusPanelSize.Text = FormatItemsSize(ExplorerFilesList);

            btnFavorities.Visible = treeView.Type != TreeViewType.AssetsTab;

            // For AssetsTab categories, opening stays enabled only while the asset list is the
            // current list.
            ExplorerNavigationPanel.OpenFileDropDown.Enabled = CurrentTreeView == null || CurrentTreeView.Type != TreeViewType.AssetsTab || (CurrentList == AssetFilesList && AssetFilesList != null);

            ExplorerFilesList.EndUpdateRefresh();
        }

        #endregion

        #region Set Commands

        /// <summary>
        /// Binds one edit command to a control; a null subject disables the command, and names that
        /// don't resolve to an EditCommand are ignored.
        /// </summary>
        public void UpdateCommands(Control subject, CommandNames name)
        {
            var command = CommandManager.GetCommand(Plugin, name) as EditCommand;
            if (command != null)
            {
                command.Subject = subject;
                command.Enabled = subject != null;
            }
        }

        /// <summary>
        /// Rebinds every edit command whose subject has exactly the same runtime type as subject,
        /// so commands bound to one tree view follow the newly shown one; subclasses and base types
        /// don't match.
        /// </summary>
        public void UpdateControlCommands(Control subject)
        {
            var type = subject.GetType();
            foreach (CommandNames name in Enum.GetValues(typeof(CommandNames)))
            {
                var command = CommandManager.GetCommand(Plugin, name) as EditCommand;
                if (command != null && command.Subject != null && command.Subject.GetType() == type)
                    command.Subject = subject;
            }
        }



        /// <summary>
        /// The title carries the program name, a team-mode suffix on the 3D explorer page when the
        /// database runs in Team mode, then the item and selection counts of the current list.
        /// </summary>
        private void UpdateFormTitle()
        {
            if (CurrentList != null)
            {
                var supplement = string.Empty;
                if (_PanelSwichTab.SelectedTab == _Tab3DExplorer && CommonProperties.SQLType == SQLType.Team)
                {
                    supplement = " (团队合作模式)";
                }

                Text = string.Format("{0}{1}  :: 项目: {2}  :: 选择: {3}", _programmName, supplement, CurrentList.Items.Count, CurrentList.SelectedIndices.Count);
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Moves the explorer list into or out of search layout. The previous search's parent node
        /// always loses the Search flag first. Starting a search can clear the items and adds a
        /// Folder column at index 1. Kept items each get a folder subitem at that same index so the
        /// cells stay aligned. Example: 4 columns on an 800-pixel-wide list give the new column 200
        /// pixels. Otherwise, removeColumn drops that column from the current list.
        /// </summary>
        private void UpdateSearch(bool startSearch, bool removeColumn = false, bool clearItems = true)
        {
            if (_explorerSearchClass != null && _explorerSearchClass.SearchParentNode != null)
                _explorerSearchClass.SearchParentNode.AdditionalFlags &= ~NodeFlags.Search;

            if (startSearch && ExplorerFilesList != null)
            {
                if (clearItems)
                    ExplorerFilesList.ClearItems();

                if (!ExplorerFilesList.Columns.ContainsKey(Prinotix.Properties.Resources.Folder))
                {
                    var folderColumn = new ListViewColumn(ExplorerFilesList, ListColumnType.Folder);
                    folderColumn.Width = ExplorerFilesList.ClientSize.Width / ExplorerFilesList.Columns.Count;
                    if (!clearItems && ExplorerFilesList.Items.Count > 0)
                    {
                        for (var i = 0; i < ExplorerFilesList.Items.Count; i++)
                        {
                            var item = ExplorerFilesList.Items[i] as ListItemBase;
                            if (item != null && item.Shell != null)
                                item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, Path.GetDirectoryName(item.Shell.ParsingName)));
                        }
                    }

                    ExplorerFilesList.Columns.Insert(1, folderColumn);
                    ExplorerFilesList.FitColumns(false);
                }
            }
            else if (removeColumn && CurrentList.Columns.ContainsKey(Prinotix.Properties.Resources.Folder))
            {
                CurrentList.Columns.RemoveByKey(Prinotix.Properties.Resources.Folder);
            }
        }

        /// <summary>
        ///     在当前目录中开始或停止搜索
        /// </summary>
        internal override void StartSearch(string text)
        {
            // The search button toggles: a click that unchecks it, or any click while a search is
            // still busy, stops the running search and returns without starting a new one.
            ExplorerNavigationPanel.SearchButton.Checked = !ExplorerNavigationPanel.SearchButton.Checked;
            if (!ExplorerNavigationPanel.SearchButton.Checked || _explorerSearchClass != null && _explorerSearchClass.IsBusy)
            {
                lock (_lockObject)
                {
                    _explorerSearchClass.Stop();
                }

                return;
            }

            if (ExplorerFilesList == null) return;
            // Without a current folder the button is unchecked again and the user is asked to
            // choose a folder.
            if (ExplorerFilesList.CurrentNode == null)
            {
                MessageBox.Show(this, @"请选择要搜索的文件夹或目录", @"搜索");
                ExplorerNavigationPanel.SearchButton.Checked = false;
                return;
            }

            // Search layout (items cleared, Folder column added) is set up before the new
            // SearchTree is created with the list's filter type.
            UpdateSearch(true, false);
            var startFolder = new List<ShellTreeNode> {ExplorerFilesList.CurrentNode};
            lock (_lockObject)
            {
                _explorerSearchClass = new SearchTree(ExplorerFilesList.FilterType);
            }

            // Only explorerSearchClass_Completed is left to report this search; removing the
            // before-navigate handler does nothing if it was never attached.
            _explorerSearchClass.AddFiles           += explorerSearchClass_AddFilesHandler;
            _explorerSearchClass.Completed          += explorerSearchClass_Completed;
            _explorerSearchClass.Completed          -= explorerSearchClass_CompletedBeforeNavigate;
            var condition = new List<string>(1) {text.Trim()};
            // Options come from the ini: the flags are cast to SearchFlags, and the comments and
            // tags settings each add a SearchMeta bit, so with both off searchMeta stays 0.
            var flags     = (SearchFlags) CommonProperties.IniSetting.Search.SearchFlag;
            var search    = CommonProperties.IniSetting.Search.SearchComments;
            var tags      = CommonProperties.IniSetting.Search.SearchTags;
            SearchMeta searchMeta = 0;
            if (search) searchMeta = SearchMeta.Comments;
            if (tags) searchMeta |= SearchMeta.Tags;
            lock (_lockObject)
            {
                // The search starts from the current folder, with the trimmed text as its single
                // condition, onlyMax off, and .dsk passed as the allowed extension.
                _explorerSearchClass.StartSearch(Plugin, startFolder, condition, flags, -1, searchMeta, onlyMax: false, allowedExtensions: ".dsk");
            }
        }

        /// <summary>
        /// Invalidating the label clears the progress that ShowProgress drew over it. If folders
        /// were scanned and the explorer list is visible, a summary of folders, found files and
        /// elapsed time replaces it, so 95 seconds shows as [01:35].
        /// </summary>
        private void explorerSearchClass_Completed(object sender, AddFilesEventArgs e)
        {
            ExplorerNavigationPanel.SearchButton.Checked = false;
            StatusLabel.Invalidate();
            if (e.FoldersCount > 0 && ExplorerFilesList != null && ExplorerFilesList.Visible)
                StatusLabel.Text = $@"在{e.FoldersCount}目录中查找{_explorerSearchClass.FoundFiles.Count}文件 [{e.ElapsedTime.Minutes:00}:{e.ElapsedTime.Seconds:00}]";
        }

        /// <summary>
        ///     Adds the files event from explorer search class.
        /// </summary>
        /// <param name="sender">The search class.</param>
        /// <param name="e">The files added event args.</param>
        private void explorerSearchClass_AddFilesHandler(object sender, AddFilesEventArgs e)
        {
            // A batch that arrives while the form is disposing, hidden or switched away from the
            // explorer list stops the search instead of adding items.
            if (IsDisposed || Disposing || !Visible || ExplorerFilesList == null || ExplorerFilesList != CurrentList)
            {
                lock (_lockObject)
                {
                    _explorerSearchClass.Stop();
                }

                return;
            }

            // Progress is derived from the folder count and painted synchronously on the UI
            // thread; a batch with no files only moves the bar.
            var progress = GetProgress(e.FoldersCount);
            Invoke(new MethodInvoker(() => { ShowProgress(progress, e.Directory); }));
            if (e.FindFiles.Count == 0)
                return;

            // Items are built before marshalling; a path that throws is written to the console and
            // skipped so the rest of the batch still lands.
            var items = new List<ListItemBase>(e.FindFiles.Count);
            foreach (var path in e.FindFiles)
            {
                try
                {
                    var item = ExplorerFilesList.CreateListItem(path);
                    if (item != null)
                        items.Add(item);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            // Items are added on the list's thread. The search stops once the list reaches
            // MAX_SEARCH_RESULT, but the current batch stays added, so the count can pass the
            // limit by up to one batch.
            ExplorerFilesList.Invoke(new Action(() =>
            {
                var count = ExplorerFilesList.Items.Count;
                ExplorerFilesList.AddItems(items);
                if (ExplorerFilesList.Items.Count >= MAX_SEARCH_RESULT)
                {
                    lock (_lockObject)
                    {
                        _explorerSearchClass.Stop();
                    }
                }

                // Columns are refitted only outside large-icon view and only while the list held
                // fewer than 5 items before this batch, so widths are set by the first results and
                // not recomputed for every batch.
                if (ExplorerFilesList.View != ListViewType.LargeIcon && count < 5)
                    ExplorerFilesList.FitColumns(false);
            }));
        }

        /// <summary>
        /// Paints straight onto the status strip's window handle: the label area is cleared, a bar
        /// progress pixels wide is filled from its left edge, and the directory is drawn over it
        /// with the middle of the path elided. Values below 1 and a collapsed strip draw nothing. A
        /// BufferedGraphics buffer is rendered in one step so the label area is updated at once.
        /// </summary>
        private void ShowProgress(double progress, string directory)
        {
            if (progress < 1)
                return;
            using (var grph = Graphics.FromHwnd(BottomStatusStrip.Handle))
            {
                if (grph.VisibleClipBounds.Height < 1)
                    return;
                var buffer = BufferedGraphicsManager.Current.Allocate(grph, StatusLabel.Bounds);
                using (var g = buffer.Graphics)
                {
                    var progressBar = new RectangleF(StatusLabel.Bounds.X, StatusLabel.Bounds.Y, (float) progress, StatusLabel.Height);
                    g.Clear(StatusLabel.BackColor);
                    using (var brush = new SolidBrush(Color.DeepSkyBlue))
                    {
                        g.FillRectangle(brush, progressBar);
                    }

                    var stringFormat = new StringFormat(StringFormatFlags.NoWrap)
                    {
                        Alignment     = StringAlignment.Near,
                        LineAlignment = StringAlignment.Center,
                        Trimming      = StringTrimming.EllipsisPath
                    };

                    using (stringFormat)
                    {
                        using (var textBrush = new SolidBrush(ForeColor))
                        {
                            g.DrawString(directory, Font, textBrush, StatusLabel.Bounds, stringFormat);
                        }
                    }

                    buffer.Render(grph);
                }
            }
        }

        /// <summary>
        /// Maps a folder count to a bar width kept below StatusLabel.Width - 15. Counts under that
        /// limit are doubled, others divided by 1.51, and while the result is still too wide it is
        /// divided by 2.5, then 3, 3.5 and so on. Example with a 215-pixel label (limit 200): 40
        /// folders give 80; 400 give 264.9, then 264.9 / 2.5 = 106.0.
        /// </summary>
        private double GetProgress(double progress)
        {
            var pow = 2.5;
            if (StatusLabel.Width - 15 > progress)
                progress = progress * 2;
            else
                progress /= 1.51;
            while (progress >= StatusLabel.Width - 15)
            {
                progress /= pow;
                pow      += 0.5;
            }

            return progress;
        }

        #endregion

        #region Image Search

        /// <summary>
        /// Skips null and already disposed items, so calling it twice on the same item does nothing
        /// the second time.
        /// </summary>
        private static void Dispose(ToolStripItem control)
        {
            if (control != null && !control.IsDisposed) control.Dispose();
        }

        #endregion

        #region Move Place dialog

        /// <summary>
        /// Passes the changed setting on to the explorer panel's place-objects panel.
        /// </summary>
        public void UpdateSettings(PlaceObjectsPanel.Settings changedType)
        {
            ExplorerPanel.PanelPlaceObjects.UpdateSettings(changedType);
        }

        #endregion

        #region Clipboard

        /// <summary>
        ///     监视剪切板发生变化事件
        /// </summary>
        private void ClipboardChanged()
        {
            try
            {
                // When this form is not the active form and the clipboard holds a nonempty file
                // list, CommonProperties.DataObject is cleared. Clipboard access can throw while
                // another process holds the clipboard open, and any exception here is ignored.
                if (ActiveForm != this && Clipboard.ContainsFileDropList() && Clipboard.GetFileDropList().Count > 0) CommonProperties.DataObject = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The handle exists only after base.OnHandleCreated; the window returned by registration
        /// is the next viewer and is kept so clipboard messages can be passed along.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            //当自己的窗口成功的注册成为查看器，Windows 将会给它发送一个 WM_DRAWCLIPBOARD 消息
            _nextClipboardViewer = NativeSetClipboardViewer(Handle);
        }

        /// <summary>
        /// Next window in the clipboard viewer chain; IntPtr.Zero means there is none, and WndProc
        /// then forwards nothing.
        /// </summary>
        private IntPtr _nextClipboardViewer;

        [DllImport("user32.dll", EntryPoint = "SetClipboardViewer")]
        private static extern IntPtr NativeSetClipboardViewer(IntPtr hWndNewViewer);

        [DllImport("user32.dll", EntryPoint = "ChangeClipboardChain")]
        private static extern bool NativeChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr NativeSendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Leaves the chain while Handle is still valid, linking the saved next viewer in this
        /// window's place so later viewers keep getting messages.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            NativeChangeClipboardChain(Handle, _nextClipboardViewer);
            _nextClipboardViewer = IntPtr.Zero;
            base.OnHandleDestroyed(e);
        }

        //WM_CHANGECBCHAIN消息是在有窗口从clipboard查看器链中被移除时发送的
        //WM_DRAWCLIPBOARD消息表示在剪贴板中的有效数据发生了改变需要自己的窗口进行重画
        //这两个相关的消息是剪贴板查看器链所要求的
        protected override void WndProc(ref Message m)
        {
            // WM_DRAWCLIPBOARD is handled and then passed to the next viewer. On WM_CHANGECBCHAIN,
            // if the window being removed is our next viewer, its successor from LParam takes its
            // place; otherwise the message is forwarded. Both messages stop here and never reach
            // base.WndProc.
            switch (m.Msg)
            {
                case WM_DRAWCLIPBOARD:
                    ClipboardChanged();
                    if (_nextClipboardViewer != IntPtr.Zero)
                        NativeSendMessage(_nextClipboardViewer, m.Msg, m.WParam, m.LParam);

                    break;
                case WM_CHANGECBCHAIN:
                    if (m.WParam == _nextClipboardViewer)
                        _nextClipboardViewer = m.LParam;
                    else if (_nextClipboardViewer != IntPtr.Zero)
                        NativeSendMessage(_nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        #endregion
    }
}
