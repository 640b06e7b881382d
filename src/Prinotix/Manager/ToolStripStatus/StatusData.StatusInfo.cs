/*
 * Keeps a list view's status strip in step with its selection: the location text, the item name,
 * the item count, the selection size and a file-info panel. UpdateStatusDataPanel is the hub. It
 * fills location and name from the selection or the current folder, then refreshes the count, then
 * either starts a background size sum or shows the stored total. A timed link hint can take over
 * the location label; until it expires or something is selected, refreshes leave it in place. Size
 * sums run on a worker task behind a cancellation source that each new request replaces. The
 * location label opens a menu whose clicks are passed on through LocationMenuHandler.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Proxy;
using Prinotix.Manager.AssetData;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Prinotix.Manager.ToolStripStatus
{
    using Prinotix.Manager.Localization.Properties;
    public partial class StatusData : UserControl
    {
        #region Func

        /// <summary>
        /// Rebuilds the strip in a fixed order: link-hint check, location and name, item count,
        /// then size. UpdateTotalSize and the link-hint timer call it again.
        /// </summary>
        public void UpdateStatusDataPanel()
        {
            // With no list view, or a disposed one, there is nothing to read, so every label keeps
            // its current text.
            if (_currentListView is null || _currentListView.IsDisposed)
            {
                return;
            }

            // While a link hint is showing, an empty selection leaves it on screen. Only a
            // selection replaces it, and ResetLinkHint first detaches the hint's click handler.
            if (_linkHintClick is not null)
            {
                if (_currentListView.SelectedIndices.Count == 0)
                {
                    return;
                }

                ResetLinkHint();
            }

            // Clearing the link state and unsubscribing before any subscription below means
            // StatusLocation_Click is attached at most once, however often this runs.
            StatusLocation.IsLink = false;
            StatusLocation.Click -= StatusLocation_Click;
            if ((_currentListView.SelectedIndices.Count > 0))
            {
                StatusLocation.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                StatusLocation.IsLink = true;
                StatusLocation.Click += StatusLocation_Click;
            }
            // For a single item, location gets the item's identifying text and the name label gets
            // its shown text. A MaterialListItem uses Text for both, and demo items show
            // DisplayText.
            if ((_currentListView.SelectedIndices.Count == 1) && (_currentListView.GetSelectedItem(0) is not null))
            {
                (string info, string title) = _currentListView.GetSelectedItem(0) switch
                {
                    MaterialListItem item => (item.Text, item.Text),
                    ListItemBase item when item is IDemoItem => (item.Name, item.DisplayText),
                    ListItemBase item => (item.Name, item.Text),
                    _ => (string.Empty, string.Empty),
                };

                StatusLocation.Text = info;
                StatusName.Text = title;
            }
            else
            {
                if (_currentListView.SelectedIndices.Count > 1)
                {
                    // For several items the location shows the formatted count, for example 3
                    // selected, and the name falls back to "...".
                    StatusLocation.Text = string.Format(Resources.StatusData_ItemsSelectedFormat, _currentListView.SelectedIndices.Count);
                }
                else
                {
                    try
                    {
                        // With nothing selected, a ShellListView whose current folder exists on
                        // disk shows that folder as a clickable location. Any other case clears
                        // the text.
                        if (_currentListView is ShellListView shellListView
                            && shellListView.CurrentFolder != null
                            && Directory.Exists(shellListView.CurrentFolder.ParsingName))
                        {
                            string info = shellListView.CurrentFolder.ParsingName;
                            // A three-character parsing name such as "C:\" is a drive root, so the
                            // shell display name replaces the bare path.
                            if (info.Length == 3)
                            {
                                info = shellListView.CurrentFolder.GetDisplayName(DisplayNameType.Default);
                            }

                            StatusLocation.Text = info;
                            StatusLocation.Visible = true;
                            StatusLocation.Invalidate();
                            StatusLocation.IsLink = true;
                            // Removing the handler before adding it keeps exactly one subscription
                            // on this path as well.
                            StatusLocation.Click -= StatusLocation_Click;
                            StatusLocation.Click += StatusLocation_Click;
                        }
                        else
                        {
                            StatusLocation.Text = string.Empty;
                            StatusLocation.DisplayStyle = ToolStripItemDisplayStyle.Text;
                        }
                    }
                    catch
                    {
                        // Any failure while reading the folder clears the location instead of
                        // throwing out of a UI refresh.
                        StatusLocation.Text = string.Empty;
                        StatusLocation.DisplayStyle = ToolStripItemDisplayStyle.Text;
                    }
                }

                StatusName.Text = "...";
            }

            // The item count is refreshed on every pass, whatever the selection.
            UpdateItemsCount();

            // A selection starts the asynchronous size sum. Otherwise the stored total is shown,
            // and it is cleared first when the list is empty so a total from an earlier listing
            // does not linger.
            if (_currentListView.SelectedIndices.Count > 0)
            {
                StartUpdateSelectionSize();
            }
            else
            {
                if (_currentListView.Items.Count == 0)
                {
                    _totalSize = string.Empty;
                }

                UpdateStatusSize(string.Empty, _totalSize);
            }
        }

        /// <summary>
        /// Blank or whitespace text hides the label rather than showing it empty.
        /// </summary>
        public void UpdateCommonInfo(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                StatusCommonInfo.Visible = false;
                return;
            }
            StatusCommonInfo.Visible = true;
            StatusCommonInfo.Text = text;
        }

        /// <summary>
        /// An unchanged total needs only the count refreshed. A new total is stored and triggers a
        /// full refresh, which passes it to UpdateStatusSize.
        /// </summary>
        public void UpdateTotalSize(string text)
        {
            if (_totalSize == text)
            {
                UpdateItemsCount();
                return;
            }
            _totalSize = text;
            UpdateStatusDataPanel();
        }

        /// <summary>
        /// Задаёт текст верхней строки StatusLocation.
        /// </summary>
        public void SetStatusText(string statusText)
        {
            StatusLocation.Text = statusText;
            StatusLocation.Invalidate();
        }

        /// <summary>
        /// Возвращает текущий текст верхней строки StatusLocation.
        /// </summary>
        public string GetStatusText()
        {
            return StatusLocation.Text;
        }

        /// <summary>
        /// Кликабельная ссылка в верхней строке на определённое время: клик вызывает onClick, либо ссылка сбрасывается.
        /// </summary>
        public void ShowLinkHint(string text, Action onClick, int milliseconds)
        {
            // A blank text or a null callback makes the call a no-op, so any hint already showing
            // stays.
            if (string.IsNullOrWhiteSpace(text) || onClick is null)
            {
                return;
            }

            // Clearing any earlier hint and detaching the menu handler means a click runs only
            // onClick and does not also open locationMenu.
            ResetLinkHint();
            StatusLocation.Click -= StatusLocation_Click;

            // The callback is wrapped so an exception from it is logged as a warning instead of
            // escaping the click event.
            _linkHintClick = (s, e) =>
            {
                try { onClick(); }
                catch (Exception ex) { Logging.Instance.Warn($"[DemoOffer] LinkHint click: {ex.Message}"); }
            };

            StatusLocation.Text = text;
            StatusLocation.DisplayStyle = ToolStripItemDisplayStyle.Text;
            StatusLocation.IsLink = true;
            StatusLocation.Click += _linkHintClick;
            StatusLocation.Invalidate();

            // The timer is created once and added to components, so it is disposed with the
            // control. Tick is subscribed only at creation, so repeated hints never stack
            // handlers.
            if (_linkHintTimer is null)
            {
                _linkHintTimer = new System.Windows.Forms.Timer(components);
                _linkHintTimer.Tick += LinkHintTimer_Tick;
            }
            // The interval never drops below one second: 300 becomes 1000 and 5000 stays 5000.
            // Each call restarts the countdown.
            _linkHintTimer.Interval = Math.Max(milliseconds, 1000);
            _linkHintTimer.Start();
        }

        /// <summary>
        /// When the hint expires it is removed first, so _linkHintClick is null and
        /// UpdateStatusDataPanel rebuilds the normal view instead of returning early.
        /// </summary>
        private void LinkHintTimer_Tick(object sender, EventArgs e)
        {
            ResetLinkHint();
            UpdateStatusDataPanel();
        }

        /// <summary>
        /// Снимает ссылку, созданную через ShowLinkHint (если была).
        /// </summary>
        private void ResetLinkHint()
        {
            // A WinForms timer repeats until stopped, so it is stopped here. This is harmless when
            // no hint is active or the timer was never created.
            _linkHintTimer?.Stop();
            if (_linkHintClick is not null)
            {
                StatusLocation.Click -= _linkHintClick;
                _linkHintClick = null;
            }
        }

        /// <summary>
        /// Chooses the count text. It stays "..." for an empty list and shows "shown of total" when
        /// filters hide items.
        /// </summary>
        private void UpdateItemsCount()
        {
            string info = "...";
            if (_currentListView is not null)
            {
                int count = _currentListView.Items.Count;
                // With filters on, the visible count is compared with all items: 40 visible of 120
                // uses the of-total format, 40 of 40 the plain count, and 0 of 0 keeps "...".
                if (GetConfig().AssetFilters.IsAnyFilterEnabled())
                {
                    int total = _currentListView.GetAllItems(false).Count();
                    if (total > count)
                    {
                        info = string.Format(Resources.StatusData_ItemsOfTotalFormat, count.ToString("N0"), total.ToString("N0"));
                    }
                    else if (count > 0)
                    {
                        info = string.Format(Resources.StatusData_ItemsCountFormat, count.ToString("N0"));
                    }
                }
                else if (count > 0)
                {
                    info = string.Format(Resources.StatusData_ItemsCountFormat, count.ToString("N0"));
                }
            }

            // Width is the measured text plus horizontal padding plus 25, and the image width plus
            // 8 when an image is set. MinimumWidth is written only when it differs.
            int width = TextRenderer.MeasureText(info, StatusSelectedItems.Font, StatusSelectedItems.Size, TextFormatFlags.NoPadding).Width + StatusSelectedItems.Padding.Horizontal + 25;
            if (StatusSelectedItems.Image is not null)
            {
                width += StatusSelectedItems.Image.Width + 8;
            }
            if (StatusSelectedItems.MinimumWidth != width)
            {
                StatusSelectedItems.MinimumWidth = width;
            }

            StatusSelectedItems.Text = info;
        }

        private void UpdateStatusSize(string selection, string total)
        {
            // The Systems tree never shows a size. The disposed check matters because this is also
            // reached through InvokeIfNeeded after an asynchronous sum.
            if (_treeType == AssetCategory.Systems || IsDisposed)
            {
                return;
            }

            List<string> list = new List<string>
            {
                selection,
                total
            };
            // Blank parts are dropped before joining: ("1 MB", "10 MB") gives "1 MB/10 MB", ("",
            // "10 MB") gives "10 MB", and two blanks hide the label.
            list.RemoveAll(string.IsNullOrWhiteSpace);
            string tooltip = string.Join("/", list);
            if (string.IsNullOrWhiteSpace(tooltip))
            {
                StatusSize.Visible = false;
                return;
            }

            StatusSize.Visible = true;
            StatusSize.Text = tooltip;
        }

        private void StatusLocation_Click(object sender, EventArgs e)
        {
            if (_currentListView is null || _currentListView.IsDisposed)
            {
                return;
            }

            // The menu opens just below the label's text. X is the item's X plus the content
            // offset, Y is the content height plus 2, and both are converted from strip to screen
            // coordinates.
            Rectangle itemBounds = StatusLocation.Bounds;
            Rectangle contentBounds = this.StatusLocation.GetContentBounds();
            int x = itemBounds.X + contentBounds.X;
            int y = contentBounds.Height + 2;
            Point point = new Point(x, y);
            Point location = StatusStripExplorer.PointToScreen(point);
            locationMenu.Show(location);
        }

        private void StatusLocation_ForeColorChanged(object sender, EventArgs e)
        {
            // The link is drawn in the label's current fore color, so it looks like the rest of
            // the strip.
            StatusLocation.LinkColor = StatusLocation.ForeColor;
        }

        private void UpdateDefaultFileData()
        {
            // Passing no item fills the info panel from defaultMaxData with an empty name, which
            // FillEmptyData may turn into placeholders.
            UpdateFileData(defaultMaxData, null);
        }

        /// <summary>
        /// Builds two aligned columns: keys go to labelFileInfoNames and values to labelFileInfo.
        /// Insertion order keeps rows matched, and the initializer throws if two labels coincide.
        /// </summary>
        private void UpdateFileData(AssetDataFile itemData, ListItemBase item)
        {
            (string, string) filter = GetFileType(itemData);
            (string, string) date1 = GetDateModified(itemData);
            (string, string) date2 = GetDateCreated(itemData);
            (string, string) size = GetFileSize(itemData);
            string itemText = item switch
            {
                null => string.Empty,
                IDemoItem => item.DisplayText,
                _ => item.Text,
            };

            Dictionary<string, string> data;
            // Asset tabs show name, status, type, modified date and size. Other tabs show name,
            // type, created date, modified date and size. The status label comes from a custom
            // attribute on the data type.
            if (IsAssetTab)
            {
                Type type = itemData.GetType();
                string statusLabel = GetCustomAttribute(type, "Status");
                string statusValue = item is null ? string.Empty : itemData.Status;

                data = new Dictionary<string, string>
                {
                    { Resources.StatusData_NameLabel, itemText },
                    { statusLabel, statusValue },
                    { filter.Item1, filter.Item2 },
                    { date1.Item1, date1.Item2 },
                    { size.Item1, size.Item2 }
                };
            }
            else
            {
                data = new Dictionary<string, string>
                {
                    { Resources.StatusData_NameLabel, itemText },
                    { filter.Item1, filter.Item2 },
                    { date2.Item1, date2.Item2 },
                    { date1.Item1, date1.Item2 },
                    { size.Item1, size.Item2 }
                };
            }

            FillEmptyData(data);
            labelFileInfoNames.Text = string.Join(Environment.NewLine, data.Keys);
            labelFileInfo.Text = string.Join(Environment.NewLine, data.Values);
        }

        /// <summary>
        /// If every value is blank or "0", each row with a non-blank key becomes the indented
        /// ellipsis. A single real value leaves all rows as they are.
        /// </summary>
        private static void FillEmptyData(Dictionary<string, string> fileInfo)
        {
            if (fileInfo is null || fileInfo.Count == 0)
            {
                return;
            }
            if (!fileInfo.Values.All(data => string.IsNullOrWhiteSpace(data) || data == "0"))
            {
                return;
            }

            string ellipsis = "      ...";
            // The loop runs over a copy so values can be written back into the dictionary while
            // enumerating.
            foreach (KeyValuePair<string, string> pair in fileInfo.ToList())
            {
                if (!string.IsNullOrWhiteSpace(pair.Key))
                {
                    fileInfo[pair.Key] = ellipsis;
                }
            }
        }

        private void StartUpdateSelectionSize()
        {
            // The previous request is cancelled and disposed so an older sum cannot overwrite a
            // newer one. Each request gets a fresh source.
            _selectionSizeCts?.Cancel();
            _selectionSizeCts?.Dispose();

            if (_currentListView.SelectedIndices.Count > 0)
            {
                StatusSize.Text = "...";
                _selectionSizeCts = new CancellationTokenSource();
                // The indices are copied because the selection can change while the task runs;
                // they are compared again after the await.
                int[] indices = _currentListView.SelectedIndices.Cast<int>().ToArray();
                CancellationToken token = _selectionSizeCts.Token;
                // The task is not awaited; UpdateSelectionSizeAsync catches its own exceptions.
                _ = UpdateSelectionSizeAsync(indices, token);
            }
            else
            {
                if (_currentListView.Items.Count == 0)
                {
                    _totalSize = string.Empty;
                }

                this.InvokeIfNeeded(() => UpdateStatusSize(string.Empty, _totalSize));
            }
        }

        private async Task UpdateSelectionSizeAsync(int[] indices, CancellationToken token)
        {
            try
            {
                // List items are read here, before Task.Run, so the worker only walks a plain list
                // and never touches the ListView.
                List<ListItemBase> items = indices.Select(index => (ListItemBase)_currentListView.Items[index]).ToList();
                string selectionSize = await Task.Run(() => GetSelectionItemSize(items, token), token);

                // After the await, a result is dropped if the control was disposed or a newer
                // request cancelled this one.
                if (IsDisposed || token.IsCancellationRequested)
                {
                    return;
                }

                // The size is applied only if the same indices are selected in the same order. For
                // example, a sum for [2,5] is discarded once the selection is [2,5,7].
                if (_currentListView.SelectedIndices.Count == indices.Length
                    && _currentListView.SelectedIndices.Cast<int>().SequenceEqual(indices))
                {
                    this.InvokeIfNeeded(() => UpdateStatusSize(selectionSize, _totalSize));
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[DEBUG] StatusData: Failed to update size: {ex.Message}");
            }
        }

        /// <summary>
        /// Sums sizes, skipping null items, material assets and items without a shell object. Demo
        /// items use their asset file size, and the token is checked per item. A zero total returns
        /// empty, which UpdateStatusSize drops.
        /// </summary>
        private string GetSelectionItemSize(List<ListItemBase> items, CancellationToken token)
        {
            ulong selectionSize = 0;
            foreach (ListItemBase item in items)
            {
                token.ThrowIfCancellationRequested();

                if (item is not null && !item.DependentFiles.AssetType.HasFlag(AssetType.Material) && item.Shell is not null)
                {
                    if (item is IDemoItem demoItem)
                    {
                        selectionSize += (ulong)demoItem.AssetData.FileSize;
                        continue;
                    }

                    selectionSize += item.Shell.Size;
                }
            }

            return selectionSize > 0 ? Prinotix.Strings.FormatSize(selectionSize) : string.Empty;
        }

        /// <summary>
        /// The menu is configured on each opening. When the first selected item is a demo item,
        /// show-in-manager and show-in-explorer are disabled and nothing else is changed.
        /// </summary>
        private void LocationMenu_Opening(object sender, CancelEventArgs e)
        {
            itemCopyPath.Visible = true;
            itemShowInExplorer.Visible = true;
            ShellListView shellTree = _currentListView as ShellListView;
            ListItemBase[] selected = _currentListView.SelectedShellItems.ToArray();
            bool isExAsset = selected.FirstOrDefault() is IDemoItem;
            if (isExAsset)
            {
                itemShowInManager.Enabled = false;
                itemShowInExplorer.Enabled = false;
                return;
            }

            // In the Systems tree the copy item copies names rather than paths, and Favorites
            // hides show-in-explorer.
            if (shellTree?.TreeView?.Type == AssetCategory.Systems)
            {
                itemCopyPath.Text = Resources.LocationMenu_CopyNames;
                if (shellTree.CurrentNode is Favorites)
                {
                    itemShowInExplorer.Visible = false;
                }
            }
            else
            {
                itemCopyPath.Text = Resources.LocationMenu_CopyPaths;
            }


            // Show-in-explorer needs fewer than 50 selected items and at least one with an
            // existing shell item: 49 qualify, 50 do not.
            itemShowInExplorer.Enabled = _currentListView.SelectedIndices.Count < 50 && !isExAsset && selected.Any(item => (item.Shell is not null) && !item.Shell.IsMissing);
            // For a single item in a ShellListView, show-in-manager is allowed only on Favorites
            // or on root or group nodes. In other list views it is allowed unless the item is
            // restricted.
            if (_currentListView.SelectedIndices.Count == 1)
            {
                bool canEditCurrentNode = false;

                if (shellTree is not null)
                {
                    if (shellTree.CurrentNode is not null && (shellTree.CurrentNode is Favorites || shellTree.CurrentNode.Flags.HasAnyEnum(NodeFlags.Root, NodeFlags.Group)))
                    {
                        canEditCurrentNode = true;
                    }
                }
                else
                {
                    ListItemBase item = selected.FirstOrDefault();
                    canEditCurrentNode = item is null || item.ItemStatus != Status.Restricted;
                }

                itemShowInManager.Enabled = canEditCurrentNode;
                if (canEditCurrentNode)
                {
                    itemShowInManager.Visible = true;
                }
            }
            else
            {
                // Otherwise show-in-manager is hidden. Inside a shell folder, show-in-explorer is
                // re-enabled from the count alone, replacing the shell-item check above.
                itemShowInManager.Visible = false;
                if (shellTree?.CurrentFolder != null)
                {
                    itemShowInExplorer.Enabled = _currentListView.SelectedIndices.Count < 50;
                    itemShowInExplorer.Visible = true;
                }
            }

        }

        private void LocationMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Close before handling for better UI responsiveness
            locationMenu.Close();

            // Copy and explorer are mutually exclusive branches, while show-in-manager is checked
            // on its own. Each forwards the menu and the chosen action to subscribers.
            if (e.ClickedItem == itemCopyPath)
            {
                LocationMenuHandler?.Invoke(locationMenu, PathType.CopyClipBoard);
            }
            else if (e.ClickedItem == itemShowInExplorer)
            {
                LocationMenuHandler?.Invoke(locationMenu, PathType.ShowInExplorer);
            }

            if (e.ClickedItem == itemShowInManager)
            {
                LocationMenuHandler?.Invoke(locationMenu, PathType.ShowInManager);
            }
        }

        #endregion

        #region Handlers
        /// <summary>
        /// The events are raised with null-conditional invokes, so with no subscriber a click does
        /// nothing.
        /// </summary>
        public event Action<ContextMenuStrip, PathType> LocationMenuHandler;
        public event Action<Control, IEnumerable<AssetFilters.Category>, ManageType> ManageCategories;
        public event Action<object, IEnumerable<Color>, ManageType> FilterUpdate;
        public event Action<object, IEnumerable<FileColorInfo>, ManageType> FilterColors;
        public event Action<object, ListViewBase> ManageAssetsClick;
        #endregion
    }
}
