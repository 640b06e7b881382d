using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Manager.ShellControls;
using System.Drawing;
using Prinotix.Proxy;
using static Prinotix.Forms.WinApi.User32;
using Prinotix.Forms.WinApi;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Classes.Extensions;
using ItemChangedEventArgs = Prinotix.Manager.ShellControls.ItemChangedEventArgs;

namespace Prinotix.Manager
{
    public sealed partial class MainForm
    {
        /// <summary>
        /// Prefers the dedicated asset viewer list and falls back to the browser's current list,
        /// returning IntPtr.Zero when neither exists. The list is checked for disposal and an
        /// existing handle first, because reading Control.Handle on a control without one makes
        /// WinForms create it.
        /// </summary>
        private IntPtr GetAssetViewerListHandle()
        {
            var list = _assetViewerList;
            if (list is not null && !list.IsDisposed && !list.Disposing && list.IsHandleCreated)
            {
                return list.Handle;
            }
            var browserList = CurrentList;
            return browserList?.Handle ?? IntPtr.Zero;
        }

        /// <summary>
        /// Only a single selection is forwarded. Passing true for onlyIfOpen means the gallery
        /// selection refreshes the 3D viewer's item but never launches the viewer by itself.
        /// </summary>
        private void GalleryListView_SelectionComplete(object sender, EventArgs e)
        {
            if (IsClosing) return;

            var listView = (ListViewBase)sender;
            if (listView.SelectedIndices.Count == 1)
            {
                var item = listView.GetSelectedItem(0);
                OpenViewport3DWindow(item, true);
            }
        }

        private void AssetFilesList_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            // Remove and Move changes are dropped. Add, Replace and Reset rerun the full selection
            // logic, so the viewer and status panel follow the list's new contents as if the user
            // had just finished selecting.
            if (e.Type == NotifyCollectionChangedAction.Remove || e.Type == NotifyCollectionChangedAction.Move)
                return;

            ListView_SelectionComplete(sender, e);
        }

        private void ListView_SelectionComplete(object sender, EventArgs e)
        {
            if (IsClosing) return;

            var listView = (ListViewBase)sender;

            // Events from a list whose tab is not the active one are ignored. This keeps a
            // background tab from changing the shared status panel or the viewer.
            if (listView == ExplorerFilesList && _PanelSwichTab.SelectedTab != _Tab3DExplorer)
            {
                return;
            }

            if (listView == AssetFilesList && _PanelSwichTab.SelectedTab != _TabAssetFiles)
            {
                return;
            }

            ListItemBase item = null;
            var selection = listView.SelectedShellItems.ToArray();
            // With exactly one selected item, an item without asset data ends the handler early,
            // before the status panel is touched. An asset that is not yet initialised is handed
            // to ThreadDataCache before the viewer is refreshed for it.
            if (listView.SelectedIndices.Count == 1)
            {
                item = listView.GetSelectedItem(0);

                if (item?.ItemData?.Asset == null)
                {
                    return;
                }

                if (!item.ItemData.Asset.IsInit)
                {
                    ThreadDataCache.AddItem(item);
                }

                OpenViewport3DWindow(item, true);
            }

            else if (listView == ExplorerFilesList && ExplorerFilesList.CurrentNode != null)
            {
                StatusDataPanel.ResetFileInfoData(null);
            }
            else if (_PanelSwichTab.SelectedTab == _TabAssetFiles)
            {
                StatusDataPanel.ResetFileInfoData(typeof(Assets.AssetListItem));
            }

            // Every path that gets past the single-item early return ends up refreshing the panel
            // here.
            StatusDataPanel.UpdateStatusDataPanel();

            // The status label shows a resolved path only for a single selection in the asset
            // list, and only when the item really is an AssetListItem.
            if (listView == AssetFilesList && listView.SelectedIndices.Count == 1)
            {
                var assetFile = item as Assets.AssetListItem;
                if (assetFile != null)
                {
                    UpdateStatusLabel(assetFile.AssetFile.ResolvedFile);
                }
            }
        }

        /// <summary>
        /// Ignores items and types that are missing. IsSubclassOf matches only types derived from
        /// AssetData, not AssetData itself.
        /// </summary>
        private void ListView_ItemChanged(object sender, ItemChangedEventArgs e)
        {
            if (IsClosing || e.Item is null || e.Type is null) return;

            var listView = (ListViewBase)sender;

            if (e.Type.IsSubclassOf(typeof(AssetData.AssetData)))
            {
                // Notifications about an item that now belongs to another list are dropped, so one
                // list cannot change items owned by a different one.
                if (e.Item is null || e.Item.ListView != listView) return;
                if (e.Item is IDataBaseItem dbItm && !dbItm.IsInit)
                {
                    // An uninitialised database item gets a placeholder ItemData built from its
                    // name, so later code that reads ItemData finds an object instead of null.
                    var itmData = new DataBase.ItemData(null, e.Item.Name);
                    e.Item.SetItemData(itmData, false);
                }
            }
        }

        /// <summary>
        /// Handles the status bar's location menu. Each case acts on the current selection first
        /// and on the list's current folder when nothing is selected.
        /// </summary>
        private void StatusDataPanel_LocationMenuHandler(ContextMenuStrip sender, ToolStripStatus.StatusData.PathType pathType)
        {
            if (pathType == ToolStripStatus.StatusData.PathType.None) return;

            switch (pathType)
            {
                case ToolStripStatus.StatusData.PathType.CopyClipBoard:
                    {
                        // Selected item names are copied one per line. With no selection, a
                        // ShellListView copies its current folder's parsing name, and any other
                        // list copies nothing.
                        if (CurrentList.SelectedIndices.Count > 0)
                        {
                            var names = CurrentList.SelectedShellItems.Select(itm => itm.Name).ToArray();
                            Clipboard.SetText(string.Join(Environment.NewLine, names));
                        }
                        else if (CurrentList is ShellListView slv)
                        {
                            if (slv.CurrentFolder != null)
                            {
                                Clipboard.SetText(slv.CurrentFolder.ParsingName);
                            }
                        }

                        break;
                    }
                case ToolStripStatus.StatusData.PathType.ShowInExplorer:
                    {
                        // Selected items open in Windows Explorer unless the category is
                        // Materials. In that case, or with no selection, the current folder of a
                        // ShellListView is shown instead.
                        if (CurrentList.SelectedIndices.Count > 0 && CurrentCategory != Prinotix.Configuration.AssetCategory.Materials)
                        {
                            new Commands.BrowseInWindowsExplorer(Plugin, CurrentList)?.Execute();
                        }
                        else if (CurrentList is ShellListView slv)
                        {
                            if (slv.CurrentFolder != null)
                            {
                                IO.Shell.ShowSelectedInExplorer.FilesOrFolders(new[] { slv.CurrentFolder.ParsingName });
                            }
                        }

                        break;
                    }
                default:
                    {
                        // Prefers the in-app browse command that suits the list type.
                        // UpdateState(false) refreshes Enabled, and the property pattern matches
                        // only a non-null command that came out disabled, which switches to the
                        // Windows Explorer command.
                        Commands.AbstractCommand cmd = null;
                        if (CurrentList is Assets.AssetListView)
                        {
                            cmd = new Commands.BrowseInPmExplorerFromAsset(Plugin, CurrentList);
                            cmd?.UpdateState(false);
                            if (cmd is { Enabled: false })
                            {
                                cmd = new Commands.BrowseInWindowsExplorer(Plugin, CurrentList);
                            }
                        }
                        else
                        {
                            cmd = new Commands.BrowseInPmExplorer(Plugin, CurrentList);
                            cmd?.UpdateState(false);
                            if (cmd is { Enabled: false })
                            {
                                cmd = new Commands.BrowseInWindowsExplorer(Plugin, CurrentList);
                            }
                        }

                        cmd?.Execute();
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the tooltip lazily on the first hover. Items that already have text, or lists
        /// with item tooltips turned off, are left as they are, so each item's tooltip is computed
        /// at most once.
        /// </summary>
        private void ListView_ItemMouseHover(object sender, ListViewItemMouseHoverEventArgs e)
        {
            var lv = (ListView)sender;

            if (!string.IsNullOrWhiteSpace(e.Item.ToolTipText) || !lv.ShowItemToolTips)
            {
                return;
            }
            string text = Assets.ItemDescription.GetTooltip((ListItemBase)e.Item);

            var slv = sender as ShellListView;
            if (slv != null)
            {
                // With no current node, or with Favorites as the node, the directory part of the
                // item's name is put in front of the description on its own line.
                if (slv.CurrentNode == null || slv.CurrentNode is Favorites)
                {
                    text = Prinotix.IO.AssetPath.GetDirectoryName(e.Item.Name) + "\n" + text;
                }
            }

            e.Item.ToolTipText = text;
        }

        /// <summary>
        /// An empty batch only refreshes the status panel. Otherwise each item that has no item
        /// controls yet gets them through InitItemControls.
        /// </summary>
        private void AssetListView_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            if (e.Items == null || IsClosing) return;

            if (e.Items.Length == 0)
            {
                StatusDataPanel.UpdateStatusDataPanel();
                return;
            }

            foreach (ListItemBase item in e.Items)
            {
                if (item.ItemControls.Count == 0)
                {
                    InitItemControls(item, null);
                }
            }
        }

        private void ListView_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            if (e.Items == null || IsClosing) return;

            var shellList = (ListViewBase)sender;

            if (e.Items.Length == 0)
            {
                StatusDataPanel.UpdateStatusDataPanel();
                return;
            }

            // Only the explorer list does the extra work below. Removals regroup the list and
            // recompute the total size without loading any item data.
            if (sender.Equals(ExplorerFilesList) && !shellList.IsDisposed)
            {
                if (e.Type == NotifyCollectionChangedAction.Remove)
                {
                    ExplorerFilesList.RefreshGroups();
                    UpdateDataPanel();
                    return;
                }

                var visibleItems = shellList.GetVisibleItems()?.Cast<ListItemBase>().ToList() ?? new System.Collections.Generic.List<ListItemBase>();
                if (visibleItems.Count == 0)
                {
                    UpdateDataPanel();
                    return;
                }

                // processedlistItems remembers the last visible set that was filled. An Add or
                // Move that leaves the same items visible skips refilling, while Reset and Replace
                // always refill, because the items at those positions may be new objects.
                if (e.Type != NotifyCollectionChangedAction.Reset && e.Type != NotifyCollectionChangedAction.Replace &&
                    processedlistItems.SequenceEqual(visibleItems))
                {
                    UpdateDataPanel();
                    return;
                }

                processedlistItems.Clear();
                processedlistItems.AddRange(visibleItems);

                FillItemsData(shellList, visibleItems);
                UpdateDataPanel();
                return;
            }

            // The size is computed on a thread-pool thread and posted back to the UI thread.
            // isUpdateInProgress is checked before the work is queued and again on the worker, and
            // the UI callback clears it once the label has been written.
            void UpdateDataPanel()
            {
                if (IsClosing || isUpdateInProgress) return;

                System.Threading.ThreadPool.QueueUserWorkItem(o =>
                {
                    if (isUpdateInProgress) return;
                    // Runs off the UI thread, which is why FormatItemsSize marshals item
                    // enumeration onto the list's own thread.
                    var sizeText = FormatItemsSize(ExplorerFilesList);

                    this.InvokeIfNeeded(() =>
                    {
                        StatusDataPanel.UpdateTotalSize(sizeText);
                        isUpdateInProgress = false;
                    });
                });
            }
        }

        /// <summary>
        /// Throttles scroll handling: events that arrive sooner than ADD_FILES_PORTION milliseconds
        /// after the last handled one are dropped. Scrolls of type None and Other are ignored and
        /// do not restart the timer.
        /// </summary>
        private void ExplorerFilesList_ScrollEvent(object sender, Prinotix.Forms.ScrollControls.CustomScrollEventArgs e)
        {
            if (Environment.TickCount - lastScrollTicks < ADD_FILES_PORTION) return;
            if (e.ScrollBy == Prinotix.Forms.ScrollControls.ScrollBy.None || e.ScrollBy == Prinotix.Forms.ScrollControls.ScrollBy.Other)
                return;

            lastScrollTicks = Environment.TickCount;

            var shellList = (ListViewBase)sender;
            // A positive Delta is scrolling up, so items above the viewport are prefetched.
            // Anything else prefetches the items below it.
            var up = e.Delta > 0;
            var visibleItems = shellList.GetVisibleItems()?.Cast<ListItemBase>().ToList() ?? new System.Collections.Generic.List<ListItemBase>();

            // Appends the items with index from startIndex up to, but not including, lastIndex to
            // visibleItems. Indices outside the list are skipped.
            void FillStackItems(int startIndex, int lastIndex)
            {
                for (var i = startIndex; i < lastIndex; i++)
                {
                    if (i < 0 || i >= CurrentList.Items.Count) continue;
                    if (shellList.Items[i] is ListItemBase itm) visibleItems.Add(itm);
                }
            }

            // The count is captured before prefetching extends the list, so the size of the
            // prefetch window depends only on how many items are actually on screen.
            var origCount = visibleItems.Count;
            if (visibleItems.Count == 0 || IsClosing) return;

            if (processedlistItems.SequenceEqual(visibleItems)) return;
            processedlistItems.Clear();
            processedlistItems.AddRange(visibleItems);

            // Example: items 40 to 59 are visible, so origCount is 20. Scrolling down fills
            // indices 59 to 78, clamped to the item count. Scrolling up fills 20 to 39. With only
            // 5 visible items, the minimum window of 12 applies.
            var last = visibleItems.Last().Index;
            var lastIndex = last + Math.Max(origCount, 12);
            lastIndex = Math.Min(CurrentList.Items.Count, lastIndex);

            if (up)
            {
                var firstItem = visibleItems.First().Index;
                var startIndex = firstItem - Math.Max(origCount, 12);
                startIndex = Math.Max(0, startIndex);

                FillStackItems(startIndex, firstItem);
            }
            else
            {
                FillStackItems(last, lastIndex);
            }

            FillItemsData(shellList, visibleItems);
        }

        /// <summary>
        /// Selects database items that are not initialised or have no item controls, and returns
        /// without queuing anything if none qualify. The remaining work runs on the thread pool,
        /// and the InitSettings explorer flags decide which loads take part.
        /// </summary>
        private void FillItemsData(ListViewBase shellList, System.Collections.Generic.List<ListItemBase> listItems, bool update = true)
        {
            var itemsToInit = listItems.Where(itm => itm is IDataBaseItem dbItm && (!dbItm.IsInit || itm.ItemControls.Count == 0)).ToArray();
            if (itemsToInit.Length == 0) return;
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                if (IsClosing) return;
                if (update)
                {
                    // DB tag updates go through LogicQueue and are skipped when update is false.
                    // Previews are queued against the list's ItemsDictionary.
                    Restrictions.LogicQueue.AddQueue(DataBase.ExplorerDataUpdate.UpdateItems,
                        new Services.DataBase.Parameters.DbItems(itemsToInit,
                            Configuration.InitSettings.Instance.ExplorerReadDbTags));
                }

                if (Configuration.InitSettings.Instance.ExplorerReadPreviews)
                {
                    Restrictions.LogicQueue.AddQueue(ThumbnailStorage.LoadPreviews, itemsToInit,
                        shellList.ItemsDictionary);
                }

                if (Configuration.InitSettings.Instance.ExplorerReadDescriptions)
                {
                    if (IsClosing) return;
                    // Descriptions and comments run directly on this worker, one after the other.
                    // IsClosing is checked between them so that closing the form stops the chain.
                    UpdateDescriptions(itemsToInit);
                    if (IsClosing) return;

                    UpdateComments(itemsToInit);
                }
            });
        }

        /// <summary>
        /// Fills in descriptions only for items whose Description is still null, so repeated calls
        /// skip work that is already done. A detached or disposed list, or the form closing, ends
        /// the whole loop and not just the current item.
        /// </summary>
        private void UpdateDescriptions(System.Collections.Generic.IReadOnlyCollection<ListViewItem> visibleItems)
        {
            if (visibleItems.Count == 0 || IsClosing) return;

            foreach (ListItemBase item in visibleItems)
            {
                if (item.ListView == null || item.ListView.IsDisposed || IsClosing) return;
                var itemData = item.ItemData;

                if (itemData != null && itemData.Description == null && !IsClosing)
                {
                    var description = Assets.ItemDescription.GetFileLabels(item);
                    if (!IsClosing)
                    {
                        itemData.UpdateDescription(description, false);
                    }
                }
            }
        }

        private void UpdateComments(System.Collections.Generic.IReadOnlyCollection<ListViewItem> visibleItems)
        {
            if (visibleItems.Count == 0 || IsClosing) return;

            foreach (ListItemBase itm in visibleItems)
            {
                // Any sign that the list is gone or emptied, or that the form is closing, stops
                // the whole pass.
                if (itm.ListView == null || itm.ListView.Items.Count == 0 || itm.ListView.IsDisposed ||
                    itm.ListView.Disposing || IsClosing) return;

                // Gives uninitialised items a placeholder ItemData first, so the comment flag
                // below has an object to be stored on.
                if (itm is IDataBaseItem { IsInit: false } dbItm)
                {
                    var itmData = new DataBase.ItemData(null, itm.Name);
                    itm.SetItemData(itmData, false);
                }

                if (IsClosing) return;
                var itemData = itm.ItemData;
                // A HasUserComment value other than Yes or No means the comment state has not been
                // read yet. It is read once here and cached: Yes for a non-blank description, No
                // otherwise.
                if (itemData != null &&
                    itemData.HasUserComment != Prinotix.Manager.ShellControls.ItemFlag.Yes &&
                    itemData.HasUserComment != Prinotix.Manager.ShellControls.ItemFlag.No)
                {
                    var comment = ItemMeta.UserComment.GetItemMeta(itm);
                    if (IsClosing) return;
                    var flag = comment != null && !string.IsNullOrWhiteSpace(comment.Description)
                        ? Prinotix.Manager.ShellControls.ItemFlag.Yes
                        : Prinotix.Manager.ShellControls.ItemFlag.No;
                    itemData.UpdateFlag(Prinotix.Forms.ItemControlType.Coment, flag, false);
                }
            }
        }

        /// <summary>
        /// Returns an empty string for a missing, disposed or empty list. It also returns empty for
        /// scene material folders, Favorites, a busy search on Ready or Asset nodes, any demo item
        /// and a zero total. Material libraries report the size of the current folder. Other lists
        /// add up the shell sizes of their items, so items of 1024 and 2048 bytes give
        /// FormatSize(3072).
        /// </summary>
        private string FormatItemsSize(ListViewBase listView)
        {
            if (listView == null || listView.IsDisposed || listView.Items.Count == 0 || IsClosing)
            {
                return string.Empty;
            }
            ulong totalSize = 0;
            var slv = listView as ShellListView;

            if (slv?.CurrentNode is SceneMaterialFolder)
                return string.Empty;

            if (slv?.CurrentNode is Prinotix.Manager.ShellControls.Favorites)
                return string.Empty;

            if (slv?.CurrentNode != null && slv.CurrentNode.Flags.HasAnyEnum(Prinotix.Forms.ShellControls.NodeFlags.Ready, Prinotix.Forms.ShellControls.NodeFlags.Asset))
            {
                if (_explorerSearchClass != null && _explorerSearchClass.IsBusy)
                    return string.Empty;
            }

            if (slv?.CurrentNode is Prinotix.Manager.ShellControls.MaterialLibrary)
            {
                if (slv.CurrentFolder != null)
                    totalSize = slv.CurrentFolder.Properties.System.Size.Value ?? 0;
            }
            else
            {
                var listItems = Array.Empty<ListItemBase>();
                // When called off the UI thread, non-virtual lists are read through Invoke on the
                // list's own thread. Virtual lists are read on the calling thread.
                if (listView.InvokeRequired && !listView.VirtualMode)
                {
                    listView.Invoke((Action)(() =>
                    {
                        listItems = listView.GetAllItems(true).ToArray();
                    }));

                }
                else
                {
                    listItems = listView.GetAllItems(true).ToArray();
                }

                if (listItems.Length == 0)
                {
                    return string.Empty;
                }

                foreach (var itm in listItems)
                {
                    if (IsClosing || itm.isDemo) return string.Empty;
                    // Items without a shell object add nothing to the total.
                    if (!itm.HasShell()) continue;
                    var shell = itm.Shell;
                    totalSize += shell?.Size ?? 0;
                }
            }

            return totalSize != 0 ? Strings.FormatSize(totalSize) : string.Empty;
        }


        /// <summary>
        /// Hides the cache indicator once caching finishes. The delayed invalidate runs only while
        /// the list is visible, and it runs on the list's thread.
        /// </summary>
        private void ListView_CacheComplete(object sender, EventArgs e)
        {
            var list = sender as ListViewBase;
            if (list == null || list.IsDisposed || list.Disposing || !list.IsHandleCreated || IsClosing)
                return;

            StatusDataPanel.ShowCache = false;
            if (!list.Visible) return;

            list.InvokeIfNeeded(() =>
            {
                list.InvalidateDelay(true);
            });
        }


        private void ListView_ItemSubcontrolClick(object sender, ItemControlEventArgs e)
        {
            // Opens or widens the gallery pane. When Panel2 is closed, the splitter moves to
            // |Width - DefaultDistance|, so a width of 1000 with a distance of 300 gives 700.
            // Otherwise Panel2 is shrunk to its minimum size.
            void DisplayGallery()
            {
                if (ExplorerPanel.GalleryPanelSplit.Panel2Closed)
                {
                    ExplorerPanel.GalleryPanelSplit.SplitterDistance = Math.Abs(ExplorerPanel.GalleryPanelSplit.Width - ExplorerPanel.GalleryPanelSplit.DefaultDistance);
                }
                else
                {
                    ExplorerPanel.GalleryPanelSplit.SplitterDistance = ExplorerPanel.GalleryPanelSplit.Width - ExplorerPanel.GalleryPanelSplit.Panel2MinSize;
                }
            }

            if (e.Item == null) return;

            // Complete and Coment controls do nothing here. Resolution and ResourceLoad open the
            // viewer even when it is not running.
            if (e.ListItemControl.Type.HasAnyEnum(Prinotix.Forms.ItemControlType.Complete, Prinotix.Forms.ItemControlType.Coment))
            {
                return;
            }

            if (e.ListItemControl.Type.HasAnyEnum(Prinotix.Forms.ItemControlType.Resolution, Prinotix.Forms.ItemControlType.ResourceLoad))
            {
                OpenViewport3DWindow(e.Item as ListItemBase, false);
                return;
            }

            if (e.ListItemControl.Type.HasAnyEnum(Prinotix.Forms.ItemControlType.SizeImage, Prinotix.Forms.ItemControlType.SizeAnimation))
            {
                StartPlayAnimation(e);
                return;
            }

            if (e.ListItemControl.Type.HasAnyEnum(Prinotix.Forms.ItemControlType.RenderImages))
            {
                DisplayGallery();
                return;
            }

            // The FBX and material editor types fall through with no action. Any other control
            // type throws.
            if (!e.ListItemControl.Type.HasAnyEnum(Prinotix.Forms.ItemControlType.FbxInspector, Prinotix.Forms.ItemControlType.FbxViewer, Prinotix.Forms.ItemControlType.MatEditor))
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// With onlyIfOpen, the viewer process must already be running. The loop looks through its
        /// top-level windows, and finding a hidden one with the tool window style ends the call
        /// without reopening. In every other case OpenViewportApplication is called with false.
        /// </summary>
        internal override void OpenViewport3DWindow(ListItemBase item, bool onlyIfOpen)
        {
            if (item?.ListView == null) return;

            if (onlyIfOpen)
            {
                if (_assetViewerProcess == null || _assetViewerProcess.HasExited || _assetViewerProcess.MainModule == null) return;

                var windows = GetProcessWindows(_assetViewerProcess.Id, IntPtr.Zero);

                foreach (var it in windows)
                {
                    if (IsWindow(it))
                    {
                        var parent = GetParent(it);
                        // Windows whose parent belongs to the same process are skipped, which
                        // leaves only top-level windows.
                        if (windows.Contains(parent)) continue;

                        if (IsWindowVisible(it)) continue;
                        if (!IsWindowExStyle(it)) continue;

                        return;
                    }
                }
            }

            OpenViewportApplication(item, false);
        }

        /// <summary>
        /// Unlike OpenViewport3DWindow, this always passes true, so the viewer window is asked to
        /// be shown.
        /// </summary>
        internal override void ShowAssetViewerWindow(ListItemBase item)
        {
            if (item?.ListView == null) return;

            OpenViewportApplication(item, true);
        }


        /// <summary>
        /// Reports true only when the process has a top-level tool-style window and that window is
        /// visible.
        /// </summary>
        private static bool IsAssetViewerWindowVisible()
        {
            var handle = GetAssetViewerWindow();
            return handle != IntPtr.Zero && IsWindowVisible(handle);
        }

        /// <summary>
        /// Returns the first top-level window of the viewer process that has the tool window style.
        /// IntPtr.Zero stands for no process, an exited process, no match or an exception, which is
        /// logged.
        /// </summary>
        private static IntPtr GetAssetViewerWindow()
        {
            try
            {
                if (_assetViewerProcess == null || _assetViewerProcess.HasExited)
                    return IntPtr.Zero;

                var windows = GetProcessWindows(_assetViewerProcess.Id, IntPtr.Zero);

                foreach (var it in windows)
                {
                    if (!IsWindow(it)) continue;

                    // Skip modal/owned windows
                    var parent = GetParent(it);
                    if (windows.Contains(parent)) continue;

                    if (IsWindowExStyle(it))
                    {
                        return it;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e, Logging.GetCurrentMethod());
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Checks the window style for match the floating custom tool window style.
        /// </summary>
        /// <param name="handle">Handle to the window.</param>
        /// <returns>True for match the window style, otherwise False.</returns>
        private static bool IsWindowExStyle(IntPtr handle)
        {
            var getExStyle = GetWindowExStyleFlags(handle);
            // Both extended style flags must be present; a window with only one of them does not
            // count as the viewer.
            return getExStyle.HasFlag(WindowExStyleFlags.WS_EX_WINDOWEDGE) && getExStyle.HasFlag(WindowExStyleFlags.WS_EX_CONTROLPARENT);
        }

        /// <summary>
        /// Both outputs stay empty when the form is maximized or there is no room on either side.
        /// Otherwise the viewport is 512 pixels wide, as tall as the form and 6 pixels from it, and
        /// the right side is preferred. For example, with Right at 1200 and a working area ending
        /// at 1920, the location is (1206, Top).
        /// </summary>
        private void GetViewportBounds(out Size size, out Point location)
        {
            size = Size.Empty;
            location = Point.Empty;

            if (WindowState != FormWindowState.Maximized)
            {
                var screen = Screen.FromControl(this);

                if (Right + 512 < screen.WorkingArea.Right ||
                    Left - 512 > screen.WorkingArea.Left)
                {
                    size = new Size(512, Height);
                    if (Right + 512 < screen.WorkingArea.Right)
                    {
                        location = new Point(Right + 6, Top);
                    }
                    else
                    {
                        // The left placement subtracts 518, which is the 512-pixel width plus the
                        // same 6-pixel gap.
                        location = new Point(Left - 518, Top);
                    }
                }
            }
        }
    }
}
