/*
 * Keeps the main window in step with host scene events, the explorer file list and the toolbar's
 * view and sort controls. On file open, save, xref merge and scene selection changes, the handlers
 * set AssetUtility.RefreshState to All. They refresh the asset list at once only when it is the
 * visible list. Opening a file minimizes the form and pauses notifications until the post-open
 * handler restores both. Showing a folder starts a background SearchTree whose AddFiles batches
 * are marshalled onto the UI thread, inserted and capped. After each batch the previous selection
 * is restored until the user presses a key or clicks. The view-style button and image-size slider
 * are built lazily and follow CurrentList.View, and the sort drop-down shows, hides and marks its
 * items by list and tree type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml.Serialization;
using Autodesk.Max;
using Prinotix.Auth;
using Prinotix.Classes.Extensions;
using Prinotix.DataBase;
using Prinotix.Entities;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Handlers;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Assets.Tracking;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Controls.ManagerContextMenu;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Finder.SearchTemplates;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Forms.Dialog;
using Prinotix.Manager.Properties;
using Prinotix.Manager.Scripts;
using Prinotix.Manager.Scripts.MaxOps.Attributes;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Prinotix.Net;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Properties;
using Prinotix.Renderers;
using Prinotix.Resources;
using Prinotix.Thumbnail;
using ListViewItem = System.Windows.Forms.ListViewItem;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.Manager.Forms.ContentPopupers;
using Prinotix.Forms.Consts;
using ListView = System.Windows.Forms.ListView;
using Rectangle = System.Drawing.Rectangle;
using Prinotix.Maxscripts;
using AssetsRefresh = Prinotix.Manager.Assets.Tracking.Utility.AssetsRefresh;


namespace Prinotix.Manager
{
    /// <summary>
    ///     主界面
    /// </summary>
    public sealed partial class MainForm : MainFormBase
    {
        #region Flags

        /// <summary>
        /// Set to false when a folder search starts and to true by StopRestoreSelection on the
        /// user's first key or mouse press in the explorer list. While true,
        /// RestoreSelectionInThread does nothing, so arriving results never override the user's
        /// choice.
        /// </summary>
        private bool _isUserChangeSelection;

        #endregion

        #region ViewStyle

        /// <summary>
        /// Created on first read of ImageSizeSlider.
        /// </summary>
        private ToolStripTrackBar _imageSizeSlider;

        /// <summary>
        /// Built by MakeViewStyleButton. Its drop-down items come from _viewStyleButtons, in the
        /// order details, thumbnails with details, thumbnails, and each item carries a ListViewType
        /// Tag.
        /// </summary>
        private ToolStripSplitButtonEx _viewStyleButton;
        private ToolStripItem[] _viewStyleButtons;

        private Prinotix.Forms.ImageAnimator animator;

        private List<Control> _centerGrayPanels;

        // 命名规则
        private const string SCRIPT_PREFIX = "Track";

        private Timer _tempTimer;

        private const int MENU_ITEM_FILE_DISPLAY_EXIT_TAG = 1;

        private UserCustomizeInterface _userCustomizeInterface;

        #endregion

        #region 菜单>文件

        /// <summary>
        /// Cancelled or empty edits, and edits whose index is beyond the list, clear the item's
        /// Tag. This way a SetPath value stored there is not read by a later rename, which then
        /// falls back to SetPath.None.
        /// </summary>
        private void AssetFilesList_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (AssetFilesList == null || e.CancelEdit || String.IsNullOrEmpty(e.Label) ||
                AssetFilesList.Items.Count <= e.Item)
            {
                if (AssetFilesList != null && AssetFilesList.Items.Count > e.Item)
                {
                    AssetFilesList.Items[e.Item].Tag = null;
                }
                return;
            }
            var item = AssetFilesList.Items[e.Item] as AssetListItem;
            // Only items backed by an asset file that has a parent can be renamed; anything else
            // is ignored silently.
            if (item == null || item.AssetFile == null || item.AssetFile.Parent == null)
                return;

            // The label is joined to the file's AssetFilePath, so the user edits only the name
            // part and the rest of the path is kept.
            var newName = AssetPath.Combine(item.AssetFile.AssetFilePath, e.Label);

            // The Tag may hold a SetPath mode chosen before editing began; without one the rename
            // uses SetPath.None.
            var setPath = SetPath.None;
            if (item.Tag is SetPath)
            {
                setPath = (SetPath)item.Tag;
            }
            // The asset list is refreshed only when the rename succeeds, so a rejected name leaves
            // the view unchanged.
            if (item.AssetFile.SetAssetFileName(newName, false, setPath))
            {
                AssetUtility.Refresh(false, NotificationCode.FilePostSave);
            }
        }

        /// <summary>
        /// An xref merge always marks a full refresh. The list is rebuilt now only if the asset
        /// list is showing; otherwise the pending RefreshState is left for later.
        /// </summary>
        private void Instance_XrefPostMerge(object sender, EventArgs e)
        {
            AssetUtility.RefreshState = AssetsRefresh.All;

            if (CurrentList == AssetFilesList)
            {
                AssetUtility.Refresh(true, NotificationCode.XrefPostMerge);
            }
        }

        /// <summary>
        /// Pre-open and post-open work as a pair. Here the MaxScript global collectPath is reset,
        /// the window state is saved and the form is minimized, and notifications are paused with a
        /// callback armed for FilePostOpen. Instance_FilePostOpen restores _saveState and resumes
        /// notifications.
        /// </summary>
        private void Instance_FilePreOpen(object sender, EventArgs e)
        {
            MaxScript.OnExecuteMaxScript("(collectPath=undefined)");
            _saveState = WindowState;
            WindowState = FormWindowState.Minimized;

            MaxNotifications.Instance.Pause();
            MaxNotifications.Instance.StartCallBack(NotificationCode.FilePostOpen);
        }

        private void Instance_FilePostOpen(object sender, EventArgs e)
        {
            // The asset list is refreshed immediately if it is current. Otherwise, a selected
            // scene-material folder is reloaded, because its contents come from the scene that was
            // just opened.
            AssetUtility.RefreshState = AssetsRefresh.All;

            if (CurrentList == AssetFilesList)
            {
                AssetUtility.Refresh(true, NotificationCode.FilePostOpen);
            }
            else if (CurrentTreeView != null && CurrentTreeView.Type == TreeViewType.SceneMaterial &&
                     CurrentTreeView.SelectedNode is SceneMaterialFolder)
            {
                //Refresh SceneMaterial
                RefreshFolder(true);
            }

            // The window state and notifications are restored only after the refresh, so the
            // refresh does not run with events re-enabled.
            WindowState = _saveState;
            MaxNotifications.Instance.Resume();
        }

        private void Instance_FilePostSave(object sender, EventArgs e)
        {
            // The saved file name is compared, ignoring case, with the ResolvedFile of the first
            // scene entry. When they match, the main scene was saved and nothing is refreshed. An
            // empty scene list or a different file forces a full refresh.
            string filename = MaxOps.Scene.MaxFileName;
            if (filename == null || AssetFilesList == null)
                return;

            var nodes = AssetFilesList.ScenesListView.Items;
            if (nodes.Length == 0 || !nodes[0].File.ResolvedFile.Equals(filename, StringComparison.OrdinalIgnoreCase) )
            {
                //Issue At NetRender(NetRenderAutoSaveFile)
                //如果保存的文件不是主文件
                AssetUtility.RefreshState = AssetsRefresh.All;
                if (CurrentList == AssetFilesList)
                    AssetUtility.Refresh(true, NotificationCode.FilePostSave);
            }
        }

        private void AssetFilesList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Double-clicking an asset runs the SelectAssetDependencyObjects command when the
            // command manager has one for this plugin; otherwise nothing happens.
            AbstractCommand command = CommandManager.GetCommand(Plugin, CommandNames.SelectAssetDependencyObjects);
            if (command != null)
                command.Execute();
        }

        private void Instance_SceneNodeChanged(object sender, EventArgs e)
        {
            // The selection change is forwarded to MaxScript only while the asset list is visible.
            if (CurrentList == AssetFilesList)
            {
                MaxScript.OnMaxScriptCommand(AssetFilesList, MaxScriptCommands.SelectionChanged);
            }
        }


        [DllImport("User32.dll")]
        private static extern int SetClipboardViewer(int hWndNewViewer);

        /// <summary>
        /// Replaced on every DisplaySubdirectories call under _lockObject and read from search
        /// callbacks. Being volatile, every thread reads the latest assigned searcher.
        /// </summary>
        private volatile SearchTree _explorerSearchClass; // Searcher

        /// <summary>
        ///     搜索结果总数的阈值 （20000是一个经验数字）
        /// </summary>
        private const int MAX_SEARCH_RESULT = 20000;

        private readonly string _programmName;

        /// <summary>
        /// Written in Instance_FilePreOpen and read back in Instance_FilePostOpen.
        /// </summary>
        private FormWindowState _saveState;

        private readonly Shell.ShellContextMenu _shelltMenu;

        private Dictionary<TreeViewType, CategoryInfo> _categoryInfo;

        private bool _sceneMaterialsUpdated;

        private bool _inPaintMode;

        private const int WM_DRAWCLIPBOARD = 776;
        private const int WM_CHANGECBCHAIN = 781;

        /// <summary>
        /// If a search is still busy, this call only stops it and returns; the busy check is
        /// repeated under the lock in case it finished in between. A new listing therefore needs
        /// another call once the old search has stopped.
        /// </summary>
        private void DisplaySubdirectories()
        {
            if (_explorerSearchClass != null && _explorerSearchClass.IsBusy)
            {
                lock (_lockObject)
                {
                    if (_explorerSearchClass != null && _explorerSearchClass.IsBusy)
                    {
                        _explorerSearchClass.Stop();
                    }
                }
                return;
            }

            if (ExplorerFilesList == null || ExplorerFilesList.CurrentNode == null)
                return;

            UpdateSearch(true, false, false);

            // Detaches the completion handler from the previous searcher so it cannot fire for an
            // outdated listing.
            if (_explorerSearchClass != null)
            {
                _explorerSearchClass.Completed -= explorerSearchClass_CompletedBeforeNavigate;
            }

            // A node with no children yet passes true and gets populated, while an already
            // expanded node passes false.
            bool isPopulated = ExplorerFilesList.CurrentNode.Nodes.Count == 0;
            ExplorerFilesList.CurrentNode.UpdateNodes(isPopulated);

            // The child nodes are copied into a list, so the search works on a fixed set even if
            // the tree changes later.
            var shellNodes = ExplorerFilesList.CurrentNode.Nodes.Cast<ShellTreeNode>().ToList();

            lock (_lockObject)
            {
                _explorerSearchClass = new SearchTree(ExplorerFilesList.FilterType);
                // A fresh SearchTree is created for each call, and only its AddFiles event is
                // wired, to the batch handler below.
                _explorerSearchClass.AddFiles += DisplaySubdirectories_AddFilesHandler;
            }

            // Arms selection tracking before results arrive, so restoration applies until the user
            // first interacts.
            StartLookIfUserChangeSelection();

            var rootDirs = new List<string>() { String.Empty };

            // The depth of subfolders searched comes from the Explorer ShowSubDirectoriesLevel ini
            // setting.
            int level = CommonProperties.IniSetting.Explorer.ShowSubDirectoriesLevel;
            lock (_lockObject)
            {
                _explorerSearchClass.StartSearch(Plugin, shellNodes, rootDirs, SearchFlags.None, level,
                     SearchMeta.None, false, ".dsk");
            }
        }

        private void DisplaySubdirectories_AddFilesHandler(object sender, AddFilesEventArgs e)
        {
            // Runs on the search thread. If the form is closing or hidden, or the explorer list is
            // no longer current, the search is stopped and the batch is dropped.
            if (IsDisposed || Disposing || !Visible || ExplorerFilesList == null || ExplorerFilesList != CurrentList )
            {
                lock (_lockObject)
                    _explorerSearchClass.Stop();

                return;
            }

            if (e.FindFiles.Count == 0)
                return;

            // List items are built here, off the UI thread. A file that throws is logged and
            // skipped, and items without a Shell object are left out, so one bad entry does not
            // lose the batch.
            var items = new List<ListViewItem>(e.FindFiles.Count);
            foreach (var file in e.FindFiles)
            {
                try
                {
                    var item = ExplorerFilesList.CreateListItem(file);
                    if (item != null && item.Shell != null)
                        items.Add(item);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            //Invoke是在主线程上执行，必须将阻塞的部分放到不同线程上

            ExplorerFilesList.Invoke(new System.Action(() =>
            {
                // The count before insertion decides column fitting. Columns are fitted only while
                // the list held fewer than 5 items, so the first batches size them and later
                // batches do not reflow them. Thumbnails view is never fitted.
                int preCount = ExplorerFilesList.Items.Count;

                ExplorerFilesList.InsertItems(items);

                // Selection is restored after every batch, because a previously selected file may
                // only appear in a later batch.
                RestoreSelectionInThread();

                var itemCount = ExplorerFilesList.Items.Count;
                //不要让ExplorerFileList跑死，目前此值应该足够
                if (itemCount >= MAX_SEARCH_RESULT)
                {
                    lock (_lockObject)
                        _explorerSearchClass.Stop();
                }

                if (ExplorerFilesList.View != ListViewType.Thumbnails && preCount < 5)
                {
                    ExplorerFilesList.FitColumns();
                }
            }));
        }

        /// <summary>
        /// Removing each handler before adding it keeps exactly one subscription, even when
        /// searches start repeatedly.
        /// </summary>
        private void StartLookIfUserChangeSelection()
        {
            _isUserChangeSelection = false;

            if (ExplorerFilesList != null)
            {
                ExplorerFilesList.KeyDown -= ExplorerFilesList_KeyDown;
                ExplorerFilesList.KeyDown += ExplorerFilesList_KeyDown;
                ExplorerFilesList.MouseDown -= ExplorerFilesList_MouseDown;
                ExplorerFilesList.MouseDown += ExplorerFilesList_MouseDown;
            }
        }

        private void ExplorerFilesList_KeyDown(object sender, KeyEventArgs e)
        {
            StopRestoreSelection();
        }

        private void ExplorerFilesList_MouseDown(object sender, MouseEventArgs e)
        {
            StopRestoreSelection();
        }

        /// <summary>
        /// Unsubscribes both handlers, so only the first key or mouse press after a search counts.
        /// It then sets the flag that ends selection restoring.
        /// </summary>
        private void StopRestoreSelection()
        {
            if (ExplorerFilesList != null)
            {
                ExplorerFilesList.MouseDown -= ExplorerFilesList_MouseDown;
                ExplorerFilesList.KeyDown -= ExplorerFilesList_KeyDown;
            }

            _isUserChangeSelection = true;
        }

        /// <summary>
        ///     用于在子线程上操作ListView
        /// </summary>
        private void RestoreSelectionInThread()
        {
            if (_isUserChangeSelection || ExplorerFilesList == null || ExplorerFilesList.TreeView == null ||
                ExplorerFilesList.CurrentNode == null)
                return;

            if (ExplorerFilesList.LabelEdit)
                return;


            History history = ExplorerFilesList.TreeView.History;
            if (history == null)
                return;
            if (AssetPath.IsPathEquals(ExplorerFilesList.CurrentNode.Name, history.LastPath.ShellPath))
            {
                History.RestoreSelection(ExplorerFilesList, history.LastPath, true);
            }
        }

        private void ExplorerFilesList_BeforeSortItems(object sender, CancelEventArgs e)
        {
            // Sorting is refused while a search is busy, since new batches keep being inserted.
            e.Cancel = _explorerSearchClass != null && _explorerSearchClass.IsBusy;
        }

        #endregion

        #region Buttons

        internal override ToolStripTrackBar ImageSizeSlider
        {
            get
            {
                // Built on first access. The default width of 120 is scaled by the DPI factor; for
                // example, a factor of 1.5 gives 180 pixels. Values run from 128 to 512 in steps
                // of 16 or 32.
                if (_imageSizeSlider == null)
                {
                    var defSize = 120;
                    defSize = (int) (defSize * Images.GetDpiScaleFactor());
                    _imageSizeSlider = new ToolStripTrackBar
                                       {
                                           AutoSize = false,
                                           Name = "ImageSizeSlider",
                                           Overflow = ToolStripItemOverflow.Never,
                                           Size = new Size(defSize, 18),
                                           LargeChange = 32,
                                           Maximum = 512,
                                           Minimum = 128,
                                           SmallChange = 16,
                                           TickFrequency = 64,
                                           TickStyle = TickStyle.None,
                                           Alignment = ToolStripItemAlignment.Right
                                       };

                    // Changes apply to CurrentList.ImageSize only outside Details view, where
                    // image size has no use.
                    _imageSizeSlider.ValueChanged += ImageSizeSlider_ValueCompleteChanged;
                }
                return _imageSizeSlider;
            }
        }

        private void ImageSizeSlider_ValueCompleteChanged(object sender, EventArgs e)
        {
            if (CurrentList.View != ListViewType.Details)
            {
                CurrentList.ImageSize = ImageSizeSlider.Value;
            }
        }

        internal override ToolStripDropDownButton SortItemsButton
        {
            get { return sortToolStripItemsButton; }
        }

        internal override ToolStripSplitButton ViewStyleButton
        {
            get
            {
                if (_viewStyleButton == null)
                {
                    _viewStyleButton = MakeViewStyleButton();
                }
                return _viewStyleButton;
            }
        }

        private ToolStripItem[] ViewStyleButtons
        {
            get
            {
                if (_viewStyleButtons == null)
                {
                    _viewStyleButton = MakeViewStyleButton();
                }
                return _viewStyleButtons;
            }
        }

        /// <summary>
        /// Returns the existing button if one was built. Otherwise it creates the three view items
        /// with F10, F11 and F12 shortcuts. Each item's Tag holds its ListViewType, which
        /// ViewItemItemClicked casts and UpdateViewStyleButton matches, and thumbnails starts as
        /// the default item.
        /// </summary>
        private ToolStripSplitButtonEx MakeViewStyleButton()
        {
            if (_viewStyleButton != null)
                return _viewStyleButton;

            var thumbnailsButton = new ToolStripMenuItem();
            var detailsButton = new ToolStripMenuItem();
            var thumbnailsDetailsButton = new ToolStripMenuItem();

            _viewStyleButtons = new ToolStripItem[]
                                    {
                                        detailsButton, thumbnailsDetailsButton, thumbnailsButton
                                    };

            // 
            // thumbnailsButton
            // 
            thumbnailsButton.CheckOnClick = false;
            thumbnailsButton.Image = ImageResources.view_thumb;
            thumbnailsButton.ImageScaling = ToolStripItemImageScaling.None;
            thumbnailsButton.Name = "ThumbnailsButton";
            thumbnailsButton.ShortcutKeys = Keys.F12;
            thumbnailsButton.Size = new Size(212, 28);
            thumbnailsButton.Text = "缩略图";
            thumbnailsButton.Tag = ListViewType.Thumbnails;
            // 
            // detailsButton
            // 
            detailsButton.CheckOnClick = false;
            detailsButton.Image = ImageResources.view_details;
            detailsButton.ImageScaling = ToolStripItemImageScaling.None;
            detailsButton.Name = "DetailsButton";
            detailsButton.ShortcutKeys = Keys.F10;
            detailsButton.Size = new Size(212, 28);
            detailsButton.Text = "详情";
            detailsButton.Tag = ListViewType.Details;
            // 
            // thumbnailDetailsButton
            // 
            thumbnailsDetailsButton.CheckOnClick = false;
            thumbnailsDetailsButton.Image = ImageResources.view_details_thumb;
            thumbnailsDetailsButton.ImageScaling = ToolStripItemImageScaling.None;
            thumbnailsDetailsButton.Name = "ThumbnailsDetailsButton";
            thumbnailsDetailsButton.ShortcutKeys = Keys.F11;
            thumbnailsDetailsButton.Size = new Size(212, 28);
            // The doubled ampersand shows a literal & in the menu text, since a single & marks a
            // mnemonic key.
            thumbnailsDetailsButton.Text = "缩略图&&详细信息";
            thumbnailsDetailsButton.Tag = ListViewType.ThumbnailsDetails;
            // 
            // ViewStyle
            // 
            ToolStripSplitButtonEx viewStyleButton = new ToolStripSplitButtonEx
            {
                DefaultItem = thumbnailsButton,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = ImageResources.view_thumb,
                ImageScaling = ToolStripItemImageScaling.None,
                ImageTransparentColor = Color.Magenta,
                Name = "ViewStyle",
                Size = new Size(37, 28),
                Margin = new Padding(4, 2, 1, 2),
                Text = "改变视图",
                Alignment = ToolStripItemAlignment.Right
            };
            viewStyleButton.DropDownItems.AddRange(new ToolStripItem[]{
                    detailsButton, thumbnailsDetailsButton,thumbnailsButton
             });
            toolTip1.SetToolTip(viewStyleButton);
            viewStyleButton.ButtonClick += ViewStyle_Click;
            viewStyleButton.DropDownItemClicked += ViewItemItemClicked;
            viewStyleButton.DropDownOpening += ViewStyle_DropDownOpening;

            return viewStyleButton;
        }

        private void ViewItemItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The view change is wrapped in BeginUpdate and EndUpdate so the list redraws once.
            // Columns are then fitted and the list refreshed for the new layout.
            CurrentList.BeginUpdate();
            CurrentList.View = (ListViewType)e.ClickedItem.Tag;
            CurrentList.EndUpdate();
            CurrentList.FitColumns();
            CurrentList.Select();
            CurrentList.Refresh();

            // The slider is disabled in Details view and enabled in the two thumbnail views.
            ImageSizeSlider.Enabled = CurrentList.View != ListViewType.Details;

            // The chosen item becomes the default, so the next click on the button itself cycles
            // onward from this view.
            ViewStyleButton.DefaultItem = e.ClickedItem;
            ViewStyleButton.Image = e.ClickedItem.Image;
        }

        private void ViewStyle_Click(object sender, EventArgs e)
        {
            // For the TpZenv3 plugin, clicking the button does nothing.
            if (Plugin == Plugin.TpZenv3 )
                return;

            //加到这里加到这里，原本是Load阶段，但是Load阶段ViewStyleButton被Initializing了
            ViewStyleButton.DropDownItems.AddRange(ViewStyleButtons);

            // Cycles to the next view, wrapping at the end. With details at 0, thumbnails with
            // details at 1 and thumbnails at 2, a default at index 2 equals Count - 1, so index 0
            // (details) is clicked next.
            var lastIndex = ViewStyleButton.DropDownItems.IndexOf(ViewStyleButton.DefaultItem);
            var newIndex = lastIndex == ViewStyleButton.DropDownItems.Count - 1 ? 0 : lastIndex + 1;
            ViewStyleButton.DropDownItems[newIndex].PerformClick();
        }

        private void ViewStyle_DropDownOpening(object sender, EventArgs e)
        {
            // The view items are put into the drop-down just before it opens, except for the
            // TpZenv3 plugin.
            if (Plugin != Plugin.TpZenv3)
                ViewStyleButton.DropDownItems.AddRange(ViewStyleButtons);
        }

        private void SortItemsButton_DropDownOpening(object sender, EventArgs e)
        {
            // For the explorer list, sort choices depend on the tree. Scene materials hide size,
            // date and folder, show the material default order and label the type item as material
            // type. Folder sorting is shown only for Favorites nodes or nodes flagged as
            // collections.
            if (CurrentList == ExplorerFilesList)
            {
                if (CurrentTreeView == null || ExplorerFilesList == null)
                    return;

                sortBySizeToolStripMenuItem.Visible = CurrentTreeView.Type != TreeViewType.SceneMaterial;
                if (CurrentTreeView.Type == TreeViewType.SceneMaterial)
                {
                    sortByDateModifiedToolStripMenuItem.Visible =
                    sortByFolderToolStripMenuItem.Visible = false;
                }
                else
                {
                    if (ExplorerFilesList.CurrentNode != null && (ExplorerFilesList.CurrentNode is Favorites ||
                        ExplorerFilesList.CurrentNode.AdditionalFlags.HasAnyFlag(NodeFlags.Collections)))
                    {
                        sortByFolderToolStripMenuItem.Visible = true;
                    }
                    else
                        sortByFolderToolStripMenuItem.Visible = false;

                }


                if (CurrentTreeView.Type == TreeViewType.SceneMaterial)
                {
                    sortByTypeToolStripMenuItem.Text = "材质类型";
                    sortMaterialsByDefaultToolStripMenuItem.Visible = true;
                }
                else
                {
                    sortByDateModifiedToolStripMenuItem.Visible =
                    sortByTypeToolStripMenuItem.Visible =
                    sortByNameToolStripMenuItem.Visible = true;
                    sortMaterialsByDefaultToolStripMenuItem.Visible = false;

                    sortByTypeToolStripMenuItem.Text = "文件类型";

                }
               
            }
            else
            {
                // The other lists always offer name, type and size, and never offer date or the
                // material default order.
                sortBySizeToolStripMenuItem.Visible = sortByTypeToolStripMenuItem.Visible =
                                                      sortByNameToolStripMenuItem.Visible = true;
                sortByDateModifiedToolStripMenuItem.Visible =
                    sortMaterialsByDefaultToolStripMenuItem.Visible = false;
            }

            // Marks the active sort: the material default item gets a check mark, the active
            // column item gets an ascending or descending arrow, and every other tagged item loses
            // its image. Items without a ListColumnType Tag are left as they are.
            if (CurrentList.SortColumn != null)
            {
                ListColumnType columnType = CurrentList.SortColumn.ColumnType;
                foreach (object item in SortItemsButton.DropDownItems)
                {
                    var button = item as ToolStripMenuItem;
                    if (button != null && button.Tag is ListColumnType)
                    {
                        bool by = button.Tag.Equals(columnType);

                        if (button == sortMaterialsByDefaultToolStripMenuItem)
                        {
                            button.Checked = by;
                        }
                        else if (by)
                        {
                            if (CurrentList.Sorting == SortOrder.Ascending)
                            {
                                button.Image = ImageResources.sort_asc;
                            }
                            else
                            {
                                button.Image = ImageResources.sort_desc;
                            }
                        }
                        else
                        {
                            button.Image = null;
                        }
                    }
                }
            }
        }

        private void SortItemsButton_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Every sort item must carry a ListColumnType Tag; an untagged one throws here.
            if (e.ClickedItem.Tag == null)
                throw new NullReferenceException("工具条项未初始化: " + e.ClickedItem.Text);

            SortOrder newOrder;
            var newColumnType = (ListColumnType)e.ClickedItem.Tag;
            // Clicking the column already sorted flips the order, and a descending sort becomes
            // ascending. Any other state, including None, becomes descending. A new column keeps
            // the current order. For example, a list sorted by name ascending, clicked on size,
            // sorts by size ascending; a second click on size gives descending.
            if (CurrentList.SortColumn != null && CurrentList.SortColumn.ColumnType == newColumnType)
            {
                if (CurrentList.Sorting == SortOrder.Descending)
                {
                    newOrder = SortOrder.Ascending;
                }
                else
                {
                    newOrder = SortOrder.Descending;
                }
            }
            else
            {
                newOrder = CurrentList.Sorting;
            }
            // A list that had no order yet starts ascending when a new column is chosen.
            if (newOrder == SortOrder.None)
                newOrder = SortOrder.Ascending;

            // The None column type is never sorted.
            if (newColumnType != ListColumnType.None)
                CurrentList.SortByColumnType(newColumnType, newOrder);
        }

        /// <summary>
        ///     ViewStyleButton的相关操作
        /// </summary>
        private void UpdateViewStyleButton()
        {
            // The slider is updated first, before the button check, so it tracks the view even
            // without a button.
            ImageSizeSlider.Enabled = CurrentList.View != ListViewType.Details;

            if (ViewStyleButton == null)
                return;

            // Finds the item whose Tag equals the current view. First throws if no item matches,
            // so each ListViewType the list can show needs a tagged item.
            ToolStripItem defaultButton =
                ViewStyleButtons.First(item => (item.Tag as ListViewType?) == CurrentList.View);

            ViewStyleButton.DefaultItem = defaultButton;
            ViewStyleButton.Image = defaultButton.Image;
        }

        /// <summary>
        /// 选项发生变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_ItemsSelectionCompleted(object sender, EventArgs e)
        {
            // Selection updates are skipped while the list is in update mode, such as during bulk
            // inserts.
            if (CurrentList == null || CurrentList.InUpdateMode)
                return;

            var cur = (ListViewBase)sender;
            UpdateFormTitle();



            // The favorites button is enabled only for a ShellListView with at least one item
            // selected.
            btnFavorities.Enabled = cur.SelectedIndices.Count > 0 && sender is ShellListView;
        }

        #endregion

        #region Controls

        private IContainer components;
        private SplitContainerAdvanced Explorer3dSplit;
        private ExplorerPanel ExplorerPanel;
        private ToolStripButton maxScenesBtn;
        private ToolStripButton findReplaceBtn;
        private ToolStripButton searchCollectBtn;
        /// <summary>
        /// Enabled and disabled by ListView_ItemsSelectionCompleted according to the current
        /// selection.
        /// </summary>
        private FavorToolStripButton btnFavorities;
        private ToolStripElipsisLabel StatusLabel;
        private ToolStripStatusLabel StatusPanelSize;
        private ToolStripEx TopMenuStrip;
        private ToolStripMenuItem Menu_Item_File;
        private ToolStripMenuItem Menu_Item_Help;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripSeparator toolStripSeparator11;
        private AssetTabPage AssetTabPage;
        private ToolStripMenuItem HelpMenuItem;
        private ToolStripMenuItem WhatNewMenuItem;
        private ToolStripMenuItem VideoTutorsMenuItem;
        private ToolStripMenuItem HotKeysMenuItem;
        private ToolStripMenuItem ActivateMenuItem;
        private ToolStripMenuItem BackupSettings;
        private ToolStripMenuItem SupportRequestMenuItem;
        private ToolStripMenuItem ChekUpdateMenuItem;
        private ToolStripMenuItem AboutMenuItem;
        private ColumnHeader columnSceneType;
        private ColumnHeader columnSceneName;
        private ColumnHeader columnScenePath;
        private ColumnHeader columnSceneStatus;
        private FlatTabControl _PanelSwichTab;
        private TabPage _Tab3DExplorer;
        private TabPage _TabAssetFiles;
        private FlatTabControl _CategoryTabs;
        private TabPage _Models;
        private TabPage _Materials;
        private TabPage _Textures;
        private TabPage _HDRI;
        private TabPage _IES;
        private ToolTipAdvanced toolTip1;
        /// <summary>
        /// Returned by SortItemsButton. Its items carry the ListColumnType Tags read by both sort
        /// handlers.
        /// </summary>
        private ToolStripDropDownButton sortToolStripItemsButton;
        /// <summary>
        /// Shown only for scene materials, and marked with a check mark instead of an arrow image.
        /// </summary>
        private ToolStripMenuItem sortMaterialsByDefaultToolStripMenuItem;
        private ToolStripMenuItem sortByNameToolStripMenuItem;
        /// <summary>
        /// Visible only for Favorites or collection nodes in the explorer list.
        /// </summary>
        private ToolStripMenuItem sortByFolderToolStripMenuItem;
        private ToolStripMenuItem sortByDateModifiedToolStripMenuItem;
        private ToolStripMenuItem sortByTypeToolStripMenuItem;
        private ToolStripMenuItem sortBySizeToolStripMenuItem;
        private ToolStripMenuItem ToolsMenu;
        private ToolsContextMenu toolsContextMenu;
        private ToolStripMenuItem CustomizeMenu;
        private CustomizeContextMenu customizeContextMenu;

        #endregion
    }
}
