using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Thumbnail;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// The base of the browser's file lists. It keeps every item of the shown folder in <see cref="currentItems"/>
    /// and shows those the filter lets through in <see cref="Items"/> (in virtual mode too), fills the columns of
    /// each item from its shell data, sorts by a column, loads thumbnails in the background
    /// (<see cref="CacheThread"/>) and reports changes of its items and its selection.
    /// </summary>
    public partial class ListViewBase : Prinotix.Forms.ListViewExtended
    {
        /// <summary>Every item of the shown folder, those the filter hides included.</summary>
        protected internal List<ListItemBase> currentItems = new List<ListItemBase>();

        /// <summary>Set while the items are being replaced, so that filtering waits.</summary>
        protected bool ItemsChanging;

        private readonly ListItemCollection _items;
        private readonly ListViewWithDelayedEvent _delayedEvent;
        private readonly VirtualGroupsController _groups;
        private ListViewType _view = ListViewType.Details;
        private int _imageSize = 96;
        private int _updateRefresh;
        private bool _emptyMessage;

        public ListViewBase() : this(Plugin.None)
        {
        }

        public ListViewBase(Plugin plugin)
        {
            Plugin = plugin;
            _items = new ListItemCollection(this);
            _delayedEvent = new ListViewWithDelayedEvent(this);
            _groups = new VirtualGroupsController(this);
            ItemUpdater = new BatchedItemUpdater(this);
            CacheThread = new ListThumbnailCache(this);
            base.View = System.Windows.Forms.View.Details;
            FullRowSelect = true;
            HideSelection = false;
            DoubleBuffered = true;
            SmallImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            LargeImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(_imageSize, _imageSize) };
        }

        #region Properties

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Plugin Plugin { get; protected set; }

        /// <summary>Which files the list shows (models, materials, textures, …).</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AssetCategory AssetCategory { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ListItemCollection Items => _items;

        /// <summary>How the items are shown; the thumbnail views show them as large icons.</summary>
        public new ListViewType View
        {
            get => _view;
            set
            {
                _view = value;
                base.View = value switch
                {
                    ListViewType.Details => System.Windows.Forms.View.Details,
                    ListViewType.SmallIcon => System.Windows.Forms.View.SmallIcon,
                    ListViewType.List => System.Windows.Forms.View.List,
                    ListViewType.Tiles => System.Windows.Forms.View.Tile,
                    _ => System.Windows.Forms.View.LargeIcon,
                };
            }
        }

        /// <summary>The side of a thumbnail, in pixels.</summary>
        public int ImageSize
        {
            get => _imageSize;
            set
            {
                _imageSize = Math.Max(16, Math.Min(256, value));
                LargeImageList.ImageSize = new Size(_imageSize, _imageSize);
            }
        }

        /// <summary>Fills the shell data of new items in the background, then sorts again.</summary>
        protected BatchedItemUpdater ItemUpdater { get; }

        /// <summary>Loads and keeps the items' thumbnails.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ListThumbnailCache CacheThread { get; }

        /// <summary>The column the items are sorted by.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ListViewColumn SortColumn { get; private set; }

        /// <summary>Whether the columns are fitted to the list's width.</summary>
        [DefaultValue(true)]
        public bool AutoFitColumns { get; set; } = true;

        /// <summary>Whether the arrow keys move the selection (and raise its events) the list's own way.</summary>
        [DefaultValue(false)]
        public bool SelectByKeyBoard { get; set; }

        /// <summary>Whether the caller writes the items' texts; the list then fills no columns.</summary>
        [DefaultValue(false)]
        public bool ManualItemText { get; set; }

        /// <summary>Whether the items' comments are shown.</summary>
        [DefaultValue(false)]
        public bool DisplayDescription { get; set; }

        /// <summary>Whether the list is between <see cref="BeginUpdateRefresh"/> and <see cref="EndUpdateRefresh"/>.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool InUpdateMode => _updateRefresh > 0;

        /// <summary>Whether the list takes new items (false once it closes).</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowUpdates { get; private set; } = true;

        /// <summary>The selected items.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<ListItemBase> SelectedShellItems => SelectedIndices.Cast<int>().Select(index => Items[index]).OfType<ListItemBase>().ToList();

        /// <summary>Whether the context menu was opened from the keyboard (the menu key or Shift+F10).</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsContextMenuFromKeyboard { get; private set; }

        public bool VirtualGroupsEnabled => _groups.Enabled;

        /// <summary>The key of an item's group, while the items are grouped.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<ListItemBase, string> GroupKeySelector { get; private set; }

        /// <summary>The header of an item's group.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<ListItemBase, string> GroupHeaderSelector { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color GroupHeaderColor { get; set; }

        /// <summary>Whether <see cref="SetCheckBoxesFast"/> is changing every check box.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsBulkChecking { get; private set; }

        /// <summary>Where the drawn check boxes read their state; null for the items' own.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<ListViewItem, bool> DrawnCheckSource { get; set; }

        /// <summary>How many items the list asked for in virtual mode.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int RetrieveVirtualItemCount { get; private set; }

        #endregion

        #region Events

        public event EventHandler<ItemsChangedEventArgs> ItemsChanged;

        public event EventHandler<ItemChangedEventArgs> ItemChanged;

        /// <summary>Raised once the selection stopped changing.</summary>
        public event EventHandler ItemsSelectionCompleted;

        public event EventHandler OnClearItems;

        public event EventHandler<FilterItemsEventArgs> OnFilterItems;

        public event EventHandler CacheStart;

        public event EventHandler CacheComplete;

        /// <summary>Raised when an item needs its badges.</summary>
        public event EventHandler<ItemControlEventArgs> InitItemControls;

        public event EventHandler<ItemControlDrawEventArgs> ItemControlDraw;

        public event EventHandler<ItemControlEventArgs> ItemSubcontrolClick;

        public event EventHandler<LockedItemEventArgs> LockedItemAccessed;

        public event EventHandler<DragToTargetItemEventArgs> DragToTargetItem;

        public event EventHandler<string> StatusMessageChanged;

        public event EventHandler<BeforeSortItemsEventArgs> BeforeSortItems;

        public event EventHandler OnEndUpdateRefresh;

        public event EventHandler BulkCheckCompleted;

        public event Action<ListViewItem, bool> DrawnCheckToggled;

        #endregion

        #region Items

        /// <summary>A list item of the kind the list shows, for a file.</summary>
        public virtual ListItemBase CreateListItem(string path)
        {
            return CreateListItem(new ShellData(path));
        }

        public virtual ListItemBase CreateListItem(ShellData shell)
        {
            ListItemBase item = shell.ParsingName.EndsWith(".max", StringComparison.OrdinalIgnoreCase)
                ? new MaxFileListItem(shell, new string[0])
                : new ShellListItem(shell, new string[0]);
            item.SetPlugin(Plugin);
            SetItemText(item);
            AddImageKeyItem(item);
            return item;
        }

        /// <summary>The shown items, or with <paramref name="onlyVisible"/> false every item of the folder.</summary>
        public IEnumerable<ListItemBase> GetAllItems(bool onlyVisible = true)
        {
            return onlyVisible ? Items.GetAllItems().OfType<ListItemBase>().ToList() : currentItems.ToList();
        }

        /// <summary>The items the filter hides.</summary>
        public List<ListItemBase> GetFilteredItems()
        {
            var shown = new HashSet<ListItemBase>(Items.GetAllItems().OfType<ListItemBase>());
            return currentItems.Where(item => !shown.Contains(item)).ToList();
        }

        /// <summary>The items inside the list's client area.</summary>
        public List<ListViewItem> GetVisibleItems()
        {
            var visible = new List<ListViewItem>();
            if (Items.Count == 0)
            {
                return visible;
            }
            var client = ClientRectangle;
            // A list view has a top item only in the Details and List views (reading it in the others throws).
            var view = ((ListView)this).View;
            var top = view == System.Windows.Forms.View.Details || view == System.Windows.Forms.View.List ? TopItem?.Index ?? 0 : 0;
            for (var i = Math.Max(0, top); i < Items.Count; i++)
            {
                var item = Items[i];
                var bounds = GetItemRect(i);
                if (bounds.Bottom < client.Top || bounds.Right < client.Left)
                {
                    continue;
                }
                if (bounds.Top > client.Bottom)
                {
                    break;
                }
                visible.Add(item);
            }
            return visible;
        }

        public ListItemBase GetSelectedItem(int index = 0)
        {
            if (index < 0 || index >= SelectedIndices.Count)
            {
                return null;
            }
            return Items[SelectedIndices[index]] as ListItemBase;
        }

        public void SelectItems(IEnumerable<ListViewItem> items, bool ensureVisible = false)
        {
            ListViewItem last = null;
            BeginUpdate();
            try
            {
                foreach (var item in items)
                {
                    if (item?.ListView != this)
                    {
                        continue;
                    }
                    item.Selected = true;
                    last = item;
                }
            }
            finally
            {
                EndUpdate();
            }
            if (ensureVisible && last != null)
            {
                last.Focused = true;
                last.EnsureVisible();
            }
            OnItemsSelectionCompleted();
        }

        public void SelectAllItems()
        {
            BeginUpdate();
            try
            {
                for (var i = 0; i < Items.Count; i++)
                {
                    Items[i].Selected = true;
                }
            }
            finally
            {
                EndUpdate();
            }
            OnItemsSelectionCompleted();
        }

        public void ClearSelection()
        {
            SelectedIndices.Clear();
            OnItemsSelectionCompleted();
        }

        /// <summary>Removes every item, shown or hidden.</summary>
        public virtual void ClearItems()
        {
            ItemUpdater.Clear();
            CacheThread.Stop();
            currentItems = new List<ListItemBase>();
            Items.Clear();
            ItemsGeneration++;
            OnClearItems?.Invoke(this, EventArgs.Empty);
        }

        public void Remove(ListItemBase item)
        {
            currentItems.Remove(item);
            if (item.ListView == this)
            {
                Items.Remove(item);
            }
        }

        /// <summary>Adds items to the folder's items and shows those the filter lets through.</summary>
        public void AddItems(IEnumerable<ListItemBase> items, bool filter)
        {
            var list = items.Where(item => item != null).ToList();
            foreach (var item in list)
            {
                item.SetPlugin(Plugin);
            }
            currentItems.AddRange(list);
            if (filter)
            {
                var args = new FilterItemsEventArgs(list);
                OnFilter(args);
                if (args.IsChanged)
                {
                    list = args.Items;
                }
            }
            Items.AddRange(list.ToArray<ListViewItem>(), false);
            QueueShellFillForSort(list);
        }

        /// <summary>Runs the filter's handlers over the items.</summary>
        protected void OnFilter(FilterItemsEventArgs args)
        {
            OnFilterItems?.Invoke(this, args);
        }

        /// <summary>The state to restore after the items were replaced: the selected and the focused item.</summary>
        protected (string[] Selected, string Focused) BeforeFilter(ListViewItem[] newItems)
        {
            return (SelectedShellItems.Select(item => item.Name).ToArray(), (FocusedItem as ListItemBase)?.Name);
        }

        protected void AfterFilter((string[] Selected, string Focused) state)
        {
            var selected = new HashSet<string>(state.Selected, StringComparer.OrdinalIgnoreCase);
            foreach (var item in Items.GetAllItems().OfType<ListItemBase>())
            {
                if (selected.Contains(item.Name))
                {
                    item.Selected = true;
                }
                if (state.Focused != null && string.Equals(item.Name, state.Focused, StringComparison.OrdinalIgnoreCase))
                {
                    item.Focused = true;
                }
            }
        }

        /// <summary>Drops the catalogue's data of the items, so that it is read again, and redraws them.</summary>
        public void ResetItemsData(List<ListItemBase> items)
        {
            foreach (var item in items)
            {
                item.ResetItemData();
                ItemChanged?.Invoke(this, new ItemChangedEventArgs(item, ItemControlType.None));
            }
            Invalidate();
        }

        /// <summary>Asks the handlers for the item's badges.</summary>
        public void OnInitItemControls(ListItemBase item, ItemControlType itemType)
        {
            InitItemControls?.Invoke(this, new ItemControlEventArgs(item, null));
            foreach (var control in item.ItemControls)
            {
                control.Parent ??= item;
            }
        }

        internal void OnAddedItemRange(ListViewItem[] items)
        {
            ItemsChanged?.Invoke(this, new ItemsChangedEventArgs(NotifyCollectionChangedAction.Add, items));
        }

        internal void OnRemovedItem(ListViewItem[] items)
        {
            ItemsChanged?.Invoke(this, new ItemsChangedEventArgs(NotifyCollectionChangedAction.Remove, items));
        }

        internal void OnUpdatedItems(ListViewItem[] items)
        {
            ItemsChanged?.Invoke(this, new ItemsChangedEventArgs(NotifyCollectionChangedAction.Replace, items));
        }

        /// <summary>Reports items added to or removed from the shown ones, a little later and at once.</summary>
        internal void OnItemsUpdate(NotifyCollectionChangedAction action, IEnumerable<ListViewItem> items)
        {
            _delayedEvent.ItemsUpdate(action, items);
        }

        /// <summary>Asks the handlers whether the dragged items may be dropped onto <paramref name="targetItem"/>.</summary>
        public bool OnDragToTargetItem(ListViewItem targetItem, List<ListViewItem> dragItems)
        {
            var args = new DragToTargetItemEventArgs(targetItem, dragItems);
            DragToTargetItem?.Invoke(this, args);
            return !args.Cancel;
        }

        /// <summary>Tells the handlers that a locked item was touched.</summary>
        protected void OnLockedItemAccessed(ListItemBase item)
        {
            LockedItemAccessed?.Invoke(this, new LockedItemEventArgs(item));
        }

        protected void OnStatusMessageChanged(string message)
        {
            StatusMessageChanged?.Invoke(this, message);
        }

        /// <summary>Reads the shell data of the items in the background, then sorts the list again.</summary>
        protected void QueueShellFillForSort(IEnumerable<ListItemBase> items)
        {
            ItemUpdater.AddRange(items.Where(item => item != null));
        }

        /// <summary>Loads the thumbnails of the items.</summary>
        public void StartCacheItems(IEnumerable<ListItemBase> items)
        {
            CacheThread.StartCacheItems(items, null);
        }

        /// <summary>Stops loading thumbnails and takes no more items.</summary>
        public bool Close()
        {
            AllowUpdates = false;
            ItemUpdater.Clear();
            CacheThread.Stop();
            return true;
        }

        /// <summary>Reads the items' data again and refills their columns.</summary>
        public void Reload(bool resetData)
        {
            BeginUpdate();
            try
            {
                foreach (var item in Items.GetAllItems().OfType<ListItemBase>())
                {
                    if (resetData)
                    {
                        item.ResetItemData();
                    }
                    item.SetShell();
                    SetItemText(item);
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>Whether the list draws its "no files" text.</summary>
        public void SetEmptyMessage(bool show)
        {
            if (_emptyMessage != show)
            {
                _emptyMessage = show;
                Invalidate();
            }
        }

        /// <summary>Shows the folder's items again after a search.</summary>
        public void ShowBrowseMode()
        {
            ClearGroups();
            SetEmptyMessage(Items.Count == 0);
        }

        #endregion

        #region Columns and texts

        /// <summary>Fills every column of the item.</summary>
        public void SetItemText(ListItemBase item)
        {
            if (ManualItemText)
            {
                return;
            }
            foreach (var column in Columns.OfType<ListViewColumn>())
            {
                SetItemText(item, column);
            }
        }

        /// <summary>Fills the item's column with the value its type names.</summary>
        public virtual void SetItemText(ListItemBase item, ListViewColumn column)
        {
            var index = column.Index;
            if (index < 0)
            {
                return;
            }
            SetItemText(item, GetItemText(item, column.ColumnType), column);
        }

        public void SetItemText(ListItemBase item, string text, ListViewColumn column)
        {
            var index = column.Index;
            if (index < 0)
            {
                return;
            }
            while (item.SubItems.Count <= index)
            {
                item.SubItems.Add(string.Empty);
            }
            if (index == 0)
            {
                item.Text = string.IsNullOrEmpty(text) ? item.Text : text;
                return;
            }
            item.SubItems[index].Text = text ?? string.Empty;
        }

        /// <summary>The text of a column of the item, from its path and its shell data.</summary>
        protected virtual string GetItemText(ListItemBase item, ListColumnType type)
        {
            var name = item.Name;
            var shell = item.LoadedShell;
            switch (type)
            {
                case ListColumnType.Shell:
                case ListColumnType.Database:
                case ListColumnType.Name:
                case ListColumnType.NameExtension:
                    return string.IsNullOrEmpty(name) ? item.Text : AssetPath.GetFileName(name);
                case ListColumnType.BaseName:
                    return AssetPath.GetFileNameWithoutExtension(name);
                case ListColumnType.FullName:
                case ListColumnType.FullPath:
                    return name;
                case ListColumnType.Path:
                case ListColumnType.Dir:
                case ListColumnType.Folder:
                    return AssetPath.GetDirectoryName(name);
                case ListColumnType.Extension:
                    return AssetPath.GetExtension(name);
                case ListColumnType.FileType:
                case ListColumnType.Type:
                    return shell?.FileType ?? string.Empty;
                case ListColumnType.FileSize:
                case ListColumnType.Size:
                case ListColumnType.SizeOnDisk:
                    return shell == null || shell.IsMissing ? string.Empty : Strings.FormatSize(shell.Size);
                case ListColumnType.SizeInt:
                    return shell == null || shell.IsMissing ? string.Empty : shell.Size.ToString();
                case ListColumnType.ModifiedDate:
                case ListColumnType.DateModified:
                case ListColumnType.GetLastWriteTime:
                    return shell == null || shell.IsMissing ? string.Empty : shell.Modified.ToString();
                case ListColumnType.CreatedDate:
                case ListColumnType.DateCreated:
                case ListColumnType.GetCreationTime:
                    return shell == null || shell.IsMissing ? string.Empty : shell.Created.ToString();
                case ListColumnType.Status:
                case ListColumnType.FileStatus:
                    return item.ItemStatus.ToString();
                default:
                    return string.Empty;
            }
        }

        /// <summary>Gives the item the icon of its file type in the small image list.</summary>
        public void AddImageKeyItem(ListItemBase item)
        {
            var key = AssetPath.GetExtension(item.Name)?.ToLowerInvariant();
            if (string.IsNullOrEmpty(key))
            {
                key = ".";
            }
            if (!SmallImageList.Images.ContainsKey(key))
            {
                var icon = item.LoadedShell?.GetIconBitmap(new System.Windows.Size(16, 16));
                if (icon == null)
                {
                    return;
                }
                SmallImageList.Images.Add(key, icon);
            }
            if (!LargeImageList.Images.ContainsKey(item.Name))
            {
                item.ImageKey = key;
            }
        }

        /// <summary>Spreads the columns over the list's width, the first one taking what is left.</summary>
        public virtual void FitColumns(bool delay = false)
        {
            if (!AutoFitColumns || Columns.Count == 0 || base.View != System.Windows.Forms.View.Details)
            {
                return;
            }
            if (delay)
            {
                BeginInvokeIfCreated(() => FitColumns(false));
                return;
            }
            var others = 0;
            for (var i = 1; i < Columns.Count; i++)
            {
                others += Columns[i].Width;
            }
            Columns[0].Width = Math.Max(100, ClientSize.Width - others);
        }

        public void SortByColumn(ListViewColumn column, SortOrder order)
        {
            if (column == null)
            {
                return;
            }
            SortColumn = column;
            Sorting = order;
            if (order == SortOrder.None)
            {
                return;
            }
            ListViewItemSorter = new ListViewComparer(column, order);
            Items.Sort(true);
        }

        public void SortByColumnType(ListColumnType type, SortOrder order)
        {
            SortByColumn(Columns.OfType<ListViewColumn>().FirstOrDefault(column => column.ColumnType == type), order);
        }

        /// <summary>Sorts by the column; <paramref name="ascending"/> false keeps the present order's direction.</summary>
        public void SetSortColumn(ListViewColumn column, bool ascending)
        {
            SortByColumn(column, ascending || Sorting == SortOrder.None ? SortOrder.Ascending : Sorting);
        }

        public void SetSortColumn(ListColumnType type, bool ascending)
        {
            SetSortColumn(Columns.OfType<ListViewColumn>().FirstOrDefault(column => column.ColumnType == type), ascending);
        }

        /// <summary>Sorts as a folder keeps its order: by the column of that type, in that direction.</summary>
        public void SetOrder(SortOrder order, ListColumnType columnType)
        {
            SortByColumnType(columnType, order);
        }

        /// <summary>Asks the handlers whether the items may be sorted now.</summary>
        internal bool OnBeforeSortItems(bool restoreSelection)
        {
            var args = new BeforeSortItemsEventArgs(restoreSelection);
            BeforeSortItems?.Invoke(this, args);
            return !args.Cancel;
        }

        #endregion

        #region Updates

        /// <summary>Holds back redrawing and the change events until <see cref="EndUpdateRefresh"/>.</summary>
        public void BeginUpdateRefresh()
        {
            if (_updateRefresh++ == 0)
            {
                BeginUpdate();
            }
        }

        public void EndUpdateRefresh(bool refresh = true)
        {
            if (_updateRefresh == 0)
            {
                return;
            }
            if (--_updateRefresh == 0)
            {
                EndUpdate();
                if (refresh)
                {
                    Invalidate();
                }
                OnEndUpdateRefresh?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Checks or clears every item's check box at once.</summary>
        public void SetCheckBoxesFast(bool isChecked)
        {
            IsBulkChecking = true;
            BeginUpdate();
            try
            {
                foreach (var item in Items.GetAllItems())
                {
                    item.Checked = isChecked;
                }
            }
            finally
            {
                EndUpdate();
                IsBulkChecking = false;
            }
            BulkCheckCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Shows the items in groups: the key selector names each item's group, the header selector its title.</summary>
        public void SetGroups(Func<ListItemBase, string> keySelector, Func<ListItemBase, string> headerSelector)
        {
            GroupKeySelector = keySelector;
            GroupHeaderSelector = headerSelector;
            _groups.Apply();
        }

        public void ClearGroups()
        {
            GroupKeySelector = null;
            GroupHeaderSelector = null;
            _groups.Disable();
        }

        public void RefreshGroups()
        {
            _groups.Reapply();
        }

        private void BeginInvokeIfCreated(Action action)
        {
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(action);
            }
        }

        internal void OnCacheStart()
        {
            // The previews' loading starts on a worker thread; the handlers update the window's status bar.
            if (InvokeRequired)
                BeginInvokeIfCreated(OnCacheStart);
            else
                CacheStart?.Invoke(this, EventArgs.Empty);
        }

        internal void OnCacheComplete()
        {
            CacheComplete?.Invoke(this, EventArgs.Empty);
        }

        protected void OnItemsSelectionCompleted()
        {
            ItemsSelectionCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The gap between an item's bounds and its picture.</summary>
        protected int GetOffSet() => View == ListViewType.Tiles ? 8 : 2;

        #endregion

        #region Overrides

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            OnItemsSelectionCompleted();
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            if (Columns[e.Column] is ListViewColumn column)
            {
                var order = SortColumn == column && Sorting == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
                SortByColumn(column, order);
            }
        }

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            RetrieveVirtualItemCount++;
            e.Item = Items.GetVirtualItem(e.ItemIndex);
            base.OnRetrieveVirtualItem(e);
        }

        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            base.OnItemChecked(e);
            if (!IsBulkChecking)
            {
                DrawnCheckToggled?.Invoke(e.Item, e.Item.Checked);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var item = GetItemAt(e.X, e.Y) as ListItemBase;
            var control = item?.ItemControls.FirstOrDefault(c => c.Visible && c.GetBounds(item.Bounds).Contains(e.Location));
            if (control != null)
            {
                ItemSubcontrolClick?.Invoke(this, new ItemControlEventArgs(item, control));
            }
        }

        /// <summary>
        /// The rename commands switch LabelEdit on for one edit, and the commands and keys wait while it is on: the
        /// edit's end, kept or cancelled, switches it off.
        /// </summary>
        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            // Mono edits the label under a picture in a box of many lines, where the Enter that ends the edit stays
            // as a line break; Windows' box takes one line. The handlers get the label without it.
            var label = e.Label?.Replace("\r", string.Empty).Replace("\n", string.Empty);
            if (label == e.Label)
            {
                base.OnAfterLabelEdit(e);
            }
            else
            {
                var item = Items[e.Item];
                var args = new LabelEditEventArgs(e.Item, label);
                base.OnAfterLabelEdit(args);
                e.CancelEdit = true;
                if (!args.CancelEdit)
                    item.Text = label;
            }
            LabelEdit = false;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            IsContextMenuFromKeyboard = e.KeyCode == Keys.Apps || (e.Shift && e.KeyCode == Keys.F10);
            base.OnKeyDown(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            IsContextMenuFromKeyboard = false;
            base.OnMouseDown(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (e.Item is ListItemBase item)
            {
                foreach (var control in item.ItemControls.Where(c => c.Visible))
                {
                    control.Draw(e.Graphics, e.Bounds);
                    ItemControlDraw?.Invoke(this, new ItemControlDrawEventArgs(e.Graphics, control));
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            FitColumns(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
                _groups.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
