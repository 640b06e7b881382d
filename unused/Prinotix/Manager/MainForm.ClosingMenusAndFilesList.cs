/*
 * Part of the main manager window. It decides whether closing the window only hides it or really
 * shuts it down, and it pauses notifications and saves settings whenever the window is hidden. It
 * builds the context menus and turns the result of a shell context menu into a plugin command. It
 * also sets up the explorer file list: it wires its events, draws extra controls onto its items,
 * and makes preview thumbnails for material items and .sbsar items. The shared state is
 * CurrentList, CurrentTreeView, ExplorerFilesList, CategoryInfoDictionary and the _shelltMenu
 * shell menu.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.IO;
using Prinotix.MaxBindings;
using Prinotix.Proxy;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.MaxOps;
using ContextMenuResult = Shell.ContextMenuResult;
using Point = System.Drawing.Point;
using ShellControls_ContextMenuResult = Shell.ContextMenuResult;
using Prinotix.Drawing;
using System.Linq.Expressions;
using Prinotix.Classes.Extensions;
using File = System.IO.File;
using Directory = System.IO.Directory;
using System.IO;
using ImageAnimator = Prinotix.Forms.ImageAnimator;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Thumbnail;

namespace Prinotix.Manager
{
    public sealed partial class MainForm : MainFormBase
    {
        #region Event Methods

        /// <summary>
        /// Closing does one of two things. If FormHide is false, or Shift alone is held, the form
        /// really closes. Otherwise e.Cancel is set, so the form object stays alive and is only
        /// hidden. The form is hidden first in both cases, which raises VisibleChanged before any
        /// teardown runs.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            Visible = false;

            // ModifierKeys is compared for equality, so Shift must be the only modifier held.
            // Shift+Ctrl does not match and takes the hide path.
            if (!FormHide || ModifierKeys == Keys.Shift || ModifierKeys == Keys.ShiftKey)
            {
                // After this, FormHide reads false, so the rest of this close and any later close
                // take the full shutdown path.
                FormHide = false;

                // The cache handlers are detached before the lists are closed, so
                // ListView_CacheComplete is not called during teardown.
                if (AssetFilesList != null)
                {
                    AssetFilesList.CacheComplete -= ListView_CacheComplete;
                }

                if (ExplorerFilesList != null)
                {
                    ExplorerFilesList.CacheComplete -= ListView_CacheComplete;
                }

                // When no search object exists, the null-conditional together with ?? false treats
                // it as not busy.
                if (_explorerSearchClass?.IsBusy ?? false)
                {
                    _explorerSearchClass.Stop();
                }

                // Whether the form closes depends only on CurrentList.Close(). The steps before
                // and after this line run whichever way it returns.
                e.Cancel = !CurrentList.Close();

                if (animator != null)
                {
                    animator.Dispose();
                    animator = null;
                }

                // ClearChache receives the two preview cache folders with a *.jpeg pattern.
                ClearChache(PluginPaths.CacheIes, "*.jpeg");
                ClearChache(PluginPaths.CacheMaterials, "*.jpeg");
            }
            else
            {
                // Cancelling here keeps the form and its state for the next time it is shown.
                e.Cancel = true;
            }

            if (!e.Cancel)
            {
                // A failure while writing the close entry to the log goes to the console and does
                // not stop the close.
                try
                {
                    Logging.Instance.Info("关闭 " + Plugin + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            // The base call comes last, so the base class and any FormClosing subscribers see the
            // final e.Cancel value.
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Max notifications are paused and settings are saved each time the form becomes hidden,
        /// and notifications resume when it is shown. OnFormClosing hides the form first, so every
        /// close or hide goes through SaveSettings.
        /// </summary>
        private void MainForm_VisibleChanged(object sender, EventArgs e)
        {
            if (!Visible)
            {
                MaxNotifications.Instance.Pause();
                SaveSettings();
            }
            else
            {
                MaxNotifications.Instance.Resume();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Saves the history state of each category tree and then the ini settings. Entries with a
        /// null value or no TreeView are skipped. For the tree shown now, the live node comes from
        /// ExplorerFilesList.CurrentNode. Every other tree uses its stored NodeCurrent.
        /// </summary>
        private void SaveSettings()
        {
            foreach (var pair in CategoryInfoDictionary)
            {
                if (pair.Value != null && pair.Value.TreeView != null)
                {
                    History.Save(CommonProperties.Paths.Settings, pair.Value.TreeView,
                        pair.Value.TreeView == CurrentTreeView
                            ? ExplorerFilesList.CurrentNode
                            : pair.Value.NodeCurrent);
                }
            }
            SaveIni();
        }

        /// <summary>
        /// The interface object is created on first access from the settings path and the plugin,
        /// then cached in _userCustomizeInterface and reused.
        /// </summary>
        private Forms.UserCustomizeInterface UserCustomizeInterface => _userCustomizeInterface ??
                                                                       (_userCustomizeInterface =
                                                                           new Forms.UserCustomizeInterface(
                                                                               CommonProperties.Paths.Settings,
                                                                               CommonProperties.Plugin));
        #endregion

        /// <summary>
        /// Passes the flag to the static Materials.DisableRenderMaterial setting.
        /// </summary>
        public void DisableMaterialRender(bool disable)
        {
            Materials.DisableRenderMaterial = disable;
        }

        #region ContextMenus

        /// <summary>
        /// Builds up to three menus: the explorer menu for ExplorerFilesList, the asset menu for
        /// AssetFilesList, and the scenes menu for AssetFilesList.ScenesListView. The scenes menu
        /// is built only when the plugin is not ProjectManager and AssetFilesList exists. The
        /// explorer menu's Windows entry and the address bar icon both go to
        /// WinExplorerMenuOpening.
        /// </summary>
        private void InitContextMenus()
        {
            var menu = new Controls.ManagerContextMenu.ExplorerMenu(UserCustomizeInterface);
            InitMenu(menu, ExplorerFilesList);
            menu.WindowsExploreMenuOpening += WinExplorerMenuOpening;

            ExplorerNavigationPanel.AddressComboBox.PanelAddressIcon.MouseDown += PanelAddressIcon_MouseDown;

            var menu2 = new Controls.ManagerContextMenu.AssetListViewMenu();
            InitMenu(menu2, AssetFilesList);

            if (Plugin != Product.Plugin.ProjectManager && AssetFilesList != null)
            {
                var menu3 = new Controls.ManagerContextMenu.Asset3DsMaxMenu();
                InitMenu(menu3, AssetFilesList.ScenesListView);
            }
        }

        /// <summary>
        /// When parent is null, the menu gets no commands and is left unused. Dark theme styling is
        /// applied only after the commands are added, and only when UseDarkTheme is set.
        /// </summary>
        private void InitMenu(Controls.ManagerContextMenu.CommandsContextMenuBase menu, Control parent)
        {
            if (parent == null)
                return;

            menu.AddMenuCommands(Plugin, parent);
            if (!UseDarkTheme)
                return;

            menu.Menu.Renderer = VisualStyles.ColorTheme.GetToolStripRenderer();
            menu.Menu.BackColor = BackColor;
            menu.Menu.ForeColor = ForeColor;
        }

        /// <summary>
        /// Pressing on the address bar icon opens the shell menu as if it came from the current
        /// tree view.
        /// </summary>
        private void PanelAddressIcon_MouseDown(object sender, MouseEventArgs e)
        {
            WinExplorerMenuOpening(sender, new Controls.ManagerContextMenu.ExplorerMenu.MenuEventArgs(CurrentTreeView));
        }

        /// <summary>
        /// Shows the native shell context menu and then runs the command that matches the result.
        /// If the event comes from the current tree view, the menu is for the folder shown in
        /// ExplorerFilesList. Otherwise it is for the files selected in CurrentList. If neither
        /// branch calls Show, menuResult stays Cancel, and ExecuteShellCommand has no case for
        /// Cancel.
        /// </summary>
        private void WinExplorerMenuOpening(object sender, Controls.ManagerContextMenu.ExplorerMenu.MenuEventArgs e)
        {
            var menuResult = ShellControls_ContextMenuResult.Cancel;
            var ctMenu = e.Parent.ContextMenuStrip;
            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();
            ShellTreeNode treeNode = null;
            if (e.Parent.Equals(CurrentTreeView) && CurrentTreeView != null)
            {
                if (ExplorerFilesList != null && ExplorerFilesList.CurrentFolder != null)
                {
                    treeNode = CurrentTreeView.SelectedNode as ShellTreeNode;
                    if (treeNode == null)
                        return;

                    // Rename is offered only when the selected tree node is the same shell folder
                    // the file list is showing.
                    _shelltMenu.AllowRename = ExplorerFilesList.CurrentFolder.Equals(treeNode.NodeShell);
                    // Shares.Instance.ShareToPath turns the shell parsing name into the path that
                    // is passed to DirectoryInfo.
                    var path = Shares.Instance.ShareToPath(ExplorerFilesList.CurrentFolder.ParsingName);
                    menuResult = _shelltMenu.Show((Control) sender, new Point(0, 0), new DirectoryInfo(path));
                }
            }
            else
            {
                // Selected rows that are not ListItemBase, or that have no Shell, are skipped. If
                // no rows remain, no menu is shown.
                var items = new List<FileSystemInfo>(CurrentList.SelectedIndices.Count);
                foreach (var obj in CurrentList.SelectedIndices)
                {
                    var item = CurrentList.Items[(int) obj] as ListItemBase;
                    if (item == null || item.Shell == null)
                        continue;

                    var path = Shares.Instance.ShareToPath(item.Shell.ParsingName);
                    items.Add(new FileInfo(path));
                }

                if (items.Count > 0)
                    menuResult = _shelltMenu.Show((Control) sender, new Point(0, 0), items.ToArray());
            }

            ExecuteShellCommand(e, treeNode, menuResult);

            // After the command runs, the owning ContextMenuStrip is closed unless the mouse is
            // still over its bounds.
            if (ctMenu != null
                && !RectangleToScreen(RectangleToClient(ctMenu.Bounds)).Contains(Control.MousePosition))
            {
                ctMenu.Close();
            }
            Cursor.Current = Cursors.Arrow;
        }

        /// <summary>
        /// Maps a shell menu result to a command for the current plugin. The source control decides
        /// which kind is used: tree view results get category or ribbon commands, and anything else
        /// gets list view commands. Delete on the tree maps to ListViewDeleteFolder. Results with
        /// no case leave command null, so nothing runs.
        /// </summary>
        [SuppressMessage("ReSharper", "CyclomaticComplexity")]
        private void ExecuteShellCommand(Controls.ManagerContextMenu.ExplorerMenu.MenuEventArgs e, ShellTreeNode treeNode,
            ShellControls_ContextMenuResult menuResult)
        {
            AbstractCommand command = null;

            switch (menuResult)
            {
                case ContextMenuResult.Rename:
                    command =
                        CommandManager.GetCommand(Plugin,
                            e.Parent.Equals(CurrentTreeView)
                                ? CommandNames.CategoryRename
                                : CommandNames.ListViewRename);
                    break;
                case ContextMenuResult.Copy:
                    command =
                        CommandManager.GetCommand(Plugin,
                            e.Parent.Equals(CurrentTreeView) ? CommandNames.RibbonCopy : CommandNames.ListViewCopy);
                    break;
                case ContextMenuResult.Cut:
                    command =
                        CommandManager.GetCommand(Plugin,
                            e.Parent.Equals(CurrentTreeView) ? CommandNames.RibbonCut : CommandNames.ListViewCut);
                    break;
                case ContextMenuResult.Paste:
                    // Paste does nothing unless the clipboard holds a file drop list.
                    if (!Clipboard.ContainsFileDropList())
                        return;

                    var fileExpandedPaths = new List<string>(new CommonProperties.StringCollectionEnumerable(Clipboard.GetFileDropList()));
                    // Clipboard paths are checked against the disk. Existing files take priority,
                    // and directories are used only when no file exists.
                    var sourceArray = fileExpandedPaths.Where(FileEx.Exists).ToArray();
                    IDataObject data = null;
                    if (sourceArray.Length != 0)
                    {
                        // Only files in the same folder as the first file become DragData items.
                        // For example, with a\1.max, a\2.max and b\3.max, the items are 1 and 2
                        // with source folder a, while FileDrop still lists all three files.
                        var directory = Path.GetDirectoryName(sourceArray[0]);
                        var items = new List<ListViewItem>();
                        foreach (var index in sourceArray)
                        {
                            var directoryName2 = Path.GetDirectoryName(index);
                            if (directoryName2 != null && AssetPath.IsPathEquals(directoryName2, directory))
                                items.Add(new ShellListItem(index));
                        }

                        var dragData = new DragData(new SystemFolder(directory), items, true);
                        data = new DataObject();
                        data.SetData(dragData);
                        data.SetData(DataFormats.FileDrop, sourceArray);
                    }
                    else
                    {
                        // With no files, the first existing directory becomes the source folder
                        // and DragData gets no items. FileDrop then lists every existing directory
                        // from the clipboard.
                        var directoryPath = fileExpandedPaths.FirstOrDefault(Directory.Exists);
                        if (!string.IsNullOrEmpty(directoryPath))
                        {
                            var dragData2 = new DragData(new SystemFolder(directoryPath), null, true);
                            data = new DataObject();
                            data.SetData(dragData2);
                            sourceArray = fileExpandedPaths.Where(Directory.Exists).ToArray();
                            data.SetData(DataFormats.FileDrop, sourceArray);
                        }
                    }
                    // Without FileDrop data there is nothing to paste, so return here without
                    // running a command.
                    if (data == null || !data.GetDataPresent(DataFormats.FileDrop))
                        return;

                    // The built data object is stored in the shared CommonProperties.DataObject
                    // before the paste command is fetched and run.
                    CommonProperties.DataObject = data;
                    command =
                        CommandManager.GetCommand(Plugin,
                            e.Parent.Equals(CurrentTreeView)
                                ? CommandNames.RibbonPaste
                                : CommandNames.ListViewPaste);
                    break;
                case ContextMenuResult.Delete:
                    command =
                        CommandManager.GetCommand(Plugin,
                            e.Parent.Equals(CurrentTreeView)
                                ? CommandNames.ListViewDeleteFolder
                                : CommandNames.ListViewDelete);
                    break;
                case ContextMenuResult.Refresh:
                    // Waits 250 ms before the existence checks below run.
                    Thread.Sleep(250);
                    if (CurrentTreeView != null && e.Parent.Equals(CurrentTreeView))
                    {
                        // Tree nodes are pruned only when the node's folder no longer exists on
                        // disk. An existing folder, or a node with no shell, leaves the tree
                        // unchanged.
                        if (treeNode == null || treeNode.NodeShell == null ||
                            Directory.Exists(treeNode.NodeShell.ParsingName))
                            break;

                        // If the stale node is selected, selection moves to its previous sibling
                        // before removal. A first child stays selected.
                        if (treeNode.PrevNode != null && treeNode.Equals(CurrentTreeView.SelectedNode))
                            CurrentTreeView.SelectedNode = treeNode.PrevNode;
                        // TreeNodes.Find matches node keys, searching all levels. Every
                        // initialized category tree loses each node whose key equals the missing
                        // folder's parsing name.
                        foreach (var pair in CategoryInfoDictionary)
                        {
                            if (!pair.Value.IsInitialized)
                                continue;

                            var nodes = pair.Value.TreeView.Nodes.Find(treeNode.NodeShell.ParsingName, true);
                            foreach (var treeNode2 in nodes)
                                treeNode2.Remove();
                        }
                    }
                    else
                    {
                        // Picks the selected rows whose shell is missing, or whose path exists
                        // neither as a file nor as a directory.
                        var control = from index in CurrentList.SelectedIndices.Cast<int>()
                            select CurrentList.Items[index] as ListItemBase
                            into item
                            where item != null && (item.Shell == null || !(File.Exists(item.Shell.ParsingName) || Directory.Exists(item.Shell.ParsingName)))
                            select item;

                        // ToList copies the matches first, because removing rows changes
                        // SelectedIndices while the query is being enumerated.
                        foreach (var item in control.ToList())
                        {
                            CurrentList.SelectedIndices.Remove(item.Index);
                            item.Remove();
                        }
                    }

                    break;
            }

            if (command != null)
                command.Execute();
        }

        #endregion

        #region Menu Item

        /// <summary>
        /// Opens the current list's context menu just below the top menu strip, offset 5 pixels to
        /// the right. Tag is set to 1 only while Show runs, so Opening handlers raised during Show
        /// can tell this route from a right click. Tag is cleared right after Show returns. Nothing
        /// opens if the list has no context menu.
        /// </summary>
        private void Menu_Item_File_Click(object sender, EventArgs e)
        {
            var contextMenuStrip = ((Control) CurrentList).ContextMenuStrip;
            if (contextMenuStrip == null)
                return;

            var pt = PointToScreen(new Point(TopMenuStrip.Location.X + 5,
                TopMenuStrip.Location.Y + TopMenuStrip.Height));
            contextMenuStrip.Tag = 1;
            contextMenuStrip.Show(pt);
            contextMenuStrip.Tag = null;
        }

        #endregion

        #region ExplorerFilesList

        /// <summary>
        /// Subscribes the form's handlers to the explorer list and to the MaxScript preview events,
        /// and enables dropping. It then sorts by the first column in ascending order and switches
        /// the list to virtual mode with zero items. Nothing is wired when ExplorerFilesList is
        /// null.
        /// </summary>
        private void InitializeExplorerFilesList()
        {
            if (ExplorerFilesList == null)
                return;

            ExplorerFilesList.AfterLabelEdit += ExplorerFilesList_AfterLabelEdit;
            ExplorerFilesList.KeyUp += ControlKeyUp;
            ExplorerFilesList.ColumnClick += ListViewColumnClick;
            ExplorerFilesList.BeforeNavigate += ExplorerFilesListBeforeNavigate;
            ExplorerFilesList.NavigationComplete += OnNavigationComplete;
            ExplorerFilesList.MouseDoubleClick += ExplorerFilesList_MouseDoubleClick;
            ExplorerFilesList.ItemsSelectionCompleted += ListView_ItemsSelectionCompleted;
            ExplorerFilesList.ItemMouseHover += ListView_ItemMouseHover;
            ExplorerFilesList.SelectionComplete += ListView_SelectionComplete;
            ExplorerFilesList.ItemSubcontrolClick += ListView_ItemSubcontrolClick;
            ExplorerFilesList.BeforeSortItems += ExplorerFilesList_BeforeSortItems;
            ExplorerFilesList.ItemsChanged += ListView_ItemsChanged;
            ExplorerFilesList.CacheStart += ListView_CacheStart;
            ExplorerFilesList.CacheComplete += ListView_CacheComplete;
            ExplorerFilesList.AllowDrop = true;
            ExplorerFilesList.DragOver += ExplorerFilesList_DragOver;
            ExplorerFilesList.DragDrop += ExplorerFilesList_DragDrop;
            ExplorerFilesList.DragLeave += ExplorerFilesList_DragLeave;
            ExplorerFilesList.DrawItem += ExplorerFilesList_DrawItem;
            MaxScript.RenderMaterialPreview += MaxScript_RenderMaterialPreview;
            MaxScript.RenderSubstancePreview += MaxScript_RenderSubstancePreview;
            ExplorerFilesList.DisplayDescription = true;

            ExplorerFilesList.SortByColumn((ListViewColumn) ExplorerFilesList.Columns[0], SortOrder.Ascending);
            ExplorerFilesList.VirtualMode = true;
            ExplorerFilesList.VirtualListSize = 0;
        }

        /// <summary>
        /// Adds overlay controls to an item the first time it is drawn. Once ItemControls holds
        /// anything, later draws return before adding more. Small icon view and material items get
        /// no overlays.
        /// </summary>
        private void ExplorerFilesList_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            if (ExplorerFilesList.View == ListViewType.SmallIcon || e.Item is MaterialListItem)
                return;

            var listItem = e.Item as ListItemBase;
            if (listItem == null)
                return;

            // An asset item whose shell path ends with the default shell path is rebound to its
            // resolved file, unless the file status is Missing. This check runs on every draw,
            // before the early return below.
            if (listItem.Shell != null && listItem is AssetListItem &&
                listItem.Shell.ParsingName.EndsIgnoreCase(Resources.Properties.Resources.DefaultShellPath, true))
            {
                var assetListItem = listItem as AssetListItem;
                if (assetListItem.AssetFile.FileStatus != Status.Missing)
                {
                    listItem.SetShell(ShellObject.FromParsingName(assetListItem.AssetFile.ResolvedFile));
                }
            }

            // The order of additions sets the control order: icon, animation action, favourite
            // star, description, link arrow, IES button.
            if (listItem.ItemControls.Count > 0)
                return;



            var iconImage = listItem.GetIcon(DefaultIconSize.Small);
            if (iconImage != null)
            {
                var iconControl = new ListItemControl(iconImage, ItemControlType.Icon, false)
                {
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                    Width = 16
                };

                listItem.ItemControls.Add(iconControl);
            }

            // Asset items get only the small icon.
            if (listItem is AssetListItem)
            {
                return;
            }

            // In ProjectManager, .bip and .bvh items get an action button unless ErrorBitmap is
            // set. The match ignores case.
            if (Product.IsProjectManager(Plugin) && (listItem.Name.EndsIgnoreCase(".bip", true) ||
                                    listItem.Name.EndsIgnoreCase(".bvh", true)))
            {
                if (!listItem.ErrorBitmap)
                {
                    var buttonControl = new ListItemControl(Resources.Properties.Resources._32_x_folder_closed_highlight,
                        Resources.Properties.Resources.stop, ItemControlType.BvhAction, true)
                    {
                        Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                        Width = 16,
                        Background = Color.Black
                    };
                    listItem.ItemControls.Add(buttonControl);
                }
            }

            // The favourites star is always added but is visible and checked only when
            // InFavorities is True. This lets ListView_ItemSubcontrolClick toggle it later.
            var favoriteControl = new ListItemControl(Resources.Properties.Resources.star_active,
                Resources.Properties.Resources.star_white, ItemControlType.Favorities,
                false)
            {
                Checked = listItem.ItemData.InFavorities == ItemFlag.True,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                Visible = listItem.ItemData.InFavorities == ItemFlag.True
            };
            listItem.ItemControls.Add(favoriteControl);

            // The description control is added only for items with a shell, and it is shown only
            // when HasDescryption is True.
            if (listItem.Shell != null)
            {
                var descriptImage = Resources.Properties.Resources.descrypt;
                if (descriptImage != null)
                {
                    var descriptControl = new ListItemControl(descriptImage, ItemControlType.Descrypt, false)
                    {
                        Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                        Visible = listItem.ItemData.HasDescryption == ItemFlag.True
                    };
                    listItem.ItemControls.Add(descriptControl);
                }
            }

            // Shell links get the system link overlay taken from the stock icon.
            if (listItem.Shell != null && listItem.Shell.IsLink)
            {
                var bitmap = new StockIcon(StockIconIdentifier.Link).Bitmap;

                if (bitmap != null)
                {
                    var favoriteControl1 = new ListItemControl(bitmap, ItemControlType.Link, false)
                    { Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
                    listItem.ItemControls.Add(favoriteControl1);
                }
            }

            // The IES button is added when ItemsFilter classifies the item as IES.
            if (ItemsFilter.FilterItem(FilterType.Ies, listItem))
            {
                var favoriteControl1 = new ListItemControl(Resources.ImageResources.open_ies_window, ItemControlType.Ies, true)
                { Anchor = AnchorStyles.Top | AnchorStyles.Right };
                listItem.ItemControls.Add(favoriteControl1);
            }
        }

        /// <summary>
        /// Makes a thumbnail for a material item when its row asks for one. It returns early for
        /// Max 2012 or older, for a missing or disposed list, for a tree without material support,
        /// for items that are not materials or already have a Thumbnail, and for items without
        /// MaterialInfo.
        /// </summary>
        private void MaxScript_RenderMaterialPreview(object sender, RenderEventArgs e)
        {
            if (Prinotix.MaxOps.MaxScript.MaxVersion <= 2012 ||
                e.Item == null ||
                ExplorerFilesList == null ||
                ExplorerFilesList.IsDisposed)
                return;

            if (!ExplorerPanel.IsMaterialTreeSupport(ExplorerFilesList.TreeView))
                return;

            var materialListItem = e.Item as MaterialListItem;
            if (materialListItem == null ||
                materialListItem.Thumbnail != null ||
                materialListItem.MaterialInfo == null)
                return;

            // When any dependent file is missing, rendering is skipped and a stock image is used
            // instead.
            var hasMissing = materialListItem.DependentFiles.HasMissing;
            Bitmap bmp = null;
            if (!hasMissing)
            {
                if (materialListItem.HasThumbnail == ItemFlag.Ready && materialListItem.Thumbnail != null)
                {
                    materialListItem.HasThumbnail = ItemFlag.True;
                    materialListItem.ShowIcon = false;
                    return;
                }

                // A rendered thumbnail is also written to the cache file as a 160×160 copy when a
                // cache path is set. The item itself keeps the full e.OutputSize bitmap.
                bmp = Materials.GetMaterialThumbnail(materialListItem.MaterialInfo, e.OutputSize);
                if (!string.IsNullOrEmpty(materialListItem.DependentFiles.CacheFile) && bmp != null)
                {
                    using (var bitmapMin = new Bitmap(bmp, new Size(160, 160)))
                    {
                        bitmapMin.SaveThumbnail(materialListItem.DependentFiles.CacheFile);
                    }
                }
            }

            // The fallback image depends on the superclass. VrayMtl and VrayBlendMtl get
            // matDefault, and all others get mapDefault.
            if (bmp == null)
            {
                if (materialListItem.MaterialInfo.SuperClass.HasAnyEnum(
                    Assets.Properties.MaterialSuperClass.VrayMtl, Assets.Properties.MaterialSuperClass.VrayBlendMtl))
                    bmp = Resources.Properties.Resources.matDefault;
                else
                    bmp = Resources.Properties.Resources.mapDefault;
            }

            // Setting Thumbnail and turning ShowIcon off makes the row show the preview instead of
            // its shell icon.
            if (bmp != null)
            {
                materialListItem.Thumbnail = bmp;
                materialListItem.ShowIcon = false;
            }
        }

        /// <summary>
        /// Makes a preview for .sbsar items, matched without regard to case. It runs only when the
        /// Substance render path is set and the list is alive.
        /// </summary>
        private void MaxScript_RenderSubstancePreview(object sender, RenderEventArgs e)
        {
            if (Prinotix.Drawing.Thumbnail.SbsRenderPath == null || ExplorerFilesList == null ||
                ExplorerFilesList.IsDisposed ||
                !e.Item.Name.EndsIgnoreCase(".sbsar", true))
                return;

            var listItem = e.Item as ListItemBase;
            // Items that already have a thumbnail, or whose thumb file already exists on disk, are
            // skipped, so each .sbsar is rendered at most until its thumb file exists.
            if (listItem == null || listItem.Thumbnail != null || File.Exists(listItem.DependentFiles.ThumbFile))
                return;

            string statusMessage = null;
            // GetSbsarImage is given the item name, the thumb file path, the thumbnail output, and
            // a size of 512. It can fill statusMessage even when it returns no bitmap.
            var bitmap = Prinotix.Drawing.Thumbnail.GetSbsarImage(listItem.Name, listItem.DependentFiles.ThumbFile,
                ref statusMessage,
                Prinotix.Drawing.Thumbnail.InputGraphOutput.Thumbnail, 512);
            // A non-empty status message is pushed to the status bar with 750 as its second
            // argument, but only while CurrentList is not disposed.
            if (!string.IsNullOrEmpty(statusMessage) && !CurrentList.IsDisposed)
                PushStatusMessage(statusMessage, 750);
            if (bitmap != null)
            {
                listItem.Thumbnail = bitmap;
                listItem.ShowIcon = false;
            }
        }
        #endregion
    }
}
