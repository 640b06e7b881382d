/*
 * Shows the items of a selected tree node (shell folders, archives, favourites, catalogs or
 * material libraries) in a list and handles dragging items out of the list and onto it. Navigation
 * raises a cancelable BeforeNavigate event and collects items either from a GetItems subscriber or
 * from a source chosen by node type. The items then pass through OnFilter and are added to Items
 * with the sorter detached, and NavigateComplete finishes by raising NavigationComplete. Drag and
 * drop share the DragDropHandler property: ListItemDrag or ListDragOver creates it,
 * ListQueryContinueDrag and ListDragDrop pass the drop to it, and ResetDragDropHandler clears it.
 * While a drag hovers over an item, an ImageAnimator blends an overlay into that item's thumbnail,
 * with the target tracked in _hoveredItem.
 */
namespace Prinotix.Manager.ShellControls {
    using System;
    using System.Collections.Generic;
    using Microsoft.WindowsAPICodePack.Shell;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using System.IO;
    using System.Diagnostics;
    using Plugin = Prinotix.Product.Plugin;
    using Classes.Extensions;
    using Prinotix.Configuration;
    using Controls;
    using Prinotix.Forms;
    using Prinotix.Forms.Extensions;
    using Prinotix.Forms.ShellControls;
    using Prinotix.Thumbnail;
    using Assets;
    using IO;
    using IO.Shell;
    using MaxOps;
    using System.Drawing;
    using System.Collections.Specialized;
    using System.Windows.Forms.VisualStyles;
    using Drawing;
    using Prinotix.Shared;
    using Localization;
    using Classes;

    public partial class ShellListView : ListViewBase
    {
        /// <summary>
        /// Item that currently receives the drag-hover overlay, or null when none does. Animate
        /// compares against it so the animation does not restart for the same item, and
        /// StopDragOver and Animator_StopAnimate clear it.
        /// </summary>
        private ListItemBase _hoveredItem;

        /// <summary>
        /// Created lazily by the first Animate call, reused for every later hover, and disposed in
        /// Dispose.
        /// </summary>
        private Prinotix.Forms.ImageAnimator animator;

        /// <summary>
        /// Fallback tree view returned by the TreeView getter when CurrentNode has none. It is
        /// filled by SetTreeView or cached from CurrentNode.TreeView.
        /// </summary>
        protected TreeviewAsset _treeView;

        /// <summary>
        /// Removes the drag handlers before adding them again, so repeated calls never leave a
        /// handler subscribed twice. Called from the AllowDrop setter only when the value actually
        /// changes.
        /// </summary>
        private void ListViewDragEvents(bool allowDrop)
        {
            ItemMouseHover -= ShellListView_ItemMouseHover;
            ItemDrag -= ListItemDrag;
            MouseLeave += ListMouseLeave;
            DragOver -= ListDragOver;
            DragDrop -= ListDragDrop;
            QueryContinueDrag -= ListQueryContinueDrag;
            GiveFeedback -= ListGiveFeedback;
            // Handlers are re-attached only when drop is allowed. Otherwise they stay detached
            // after the removals above.
            if (allowDrop)
            {
                ItemMouseHover += ShellListView_ItemMouseHover;
                ItemDrag += ListItemDrag;
                DragOver += ListDragOver;
                DragDrop += ListDragDrop;
                QueryContinueDrag += ListQueryContinueDrag;
                GiveFeedback += ListGiveFeedback;
            }
        }
        
        /// <summary>
        /// Leaving the control ends any hover overlay.
        /// </summary>
        private void ListMouseLeave(object sender, EventArgs e)
        {
            StopDragOver();
        }

        /// <summary>
        /// If a drag is active or an item is highlighted and IsDropCancel reports a cancellation,
        /// the drag state is cleared and nothing is animated. Otherwise hovering an item during an
        /// active drag starts the overlay on that item.
        /// </summary>
        private void ShellListView_ItemMouseHover(object sender, ListViewItemMouseHoverEventArgs e)
        {
            if (this.DragDropHandler != null || _hoveredItem != null)
            {
                if (ListViewDragDropHandler.IsDropCancel())
                {
                    ResetDragDropHandler();
                    return;
                }
            }

            if (this.DragDropHandler != null)
            {
                Animate(e.Item);
            }
        }

        /// <summary>
        /// Runs only when AllowFilesLibrary is set, the item differs from the current target, a
        /// drag handler exists and the view is not List. _hoveredItem is set before Start so the
        /// frame callbacks draw on the new item. The animator is configured once (ResizeFromZero,
        /// one loop, a single image), while FramesPerSecond and Start(0) are reapplied on every
        /// hover. Invalidate repaints the list, which erases any overlay left on the previous item.
        /// </summary>
        private void Animate(ListViewItem item)
        {
            if (AllowFilesLibrary)
            {
                if (_hoveredItem == null || item != _hoveredItem)
                {
                    if (item != null && this.DragDropHandler != null && this.View != ListViewType.List)
                    {
                        _hoveredItem = item as ListItemBase;

                        if (animator == null)
                        {
                            animator = new Prinotix.Forms.ImageAnimator();
                            animator.Type = Prinotix.Forms.ImageAnimator.AnimationType.ResizeFromZero;
                            animator.AddImage(Manager.Properties.ResourceImages.Add_File_to_Gallery, false, true);
                            animator.LoopTimes = 1;
                            animator.UpdateFrame += Animator_UpdateFrame;
                            animator.StopAnimate += Animator_StopAnimate;
                        }

                        animator.FramesPerSecond = 30;
                        animator.Start(0);

                        Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// After the single loop finishes, the target is cleared and the list repainted, which
        /// removes the overlay.
        /// </summary>
        private void Animator_StopAnimate(object sender, EventArgs e)
        {
            _hoveredItem = null;
            Invalidate();
        }

        /// <summary>
        /// Each frame paints directly through CreateGraphics instead of OnPaint, so any later
        /// Invalidate wipes it. When Percent is above 99 or the item has no thumbnail, only the
        /// frame image is drawn. Otherwise a copy of the thumbnail is blended with the frame by
        /// MatrixBlend. Exceptions during drawing are swallowed so a bad frame cannot break the
        /// drag. Afterwards, if the left button is up or the cursor is outside the client area, the
        /// hover state is ended.
        /// </summary>
        private void Animator_UpdateFrame(object sender, Prinotix.Forms.ImageAnimator.ImageAnimatorEventArgs e)
        {
            if (Disposing || IsDisposed || animator == null)
            {
                return;
            }
            if (_hoveredItem != null && this.DragDropHandler != null && this.View != ListViewType.List)
            {
                try
                {
                    var rectBounds = _hoveredItem.Bounds;
                    // The overlay area is the ImageSize square fitted into a box two pixels
                    // smaller, centred in the item's image cell and shifted by GetOffSet. For
                    // example, with ImageSize 96 and a fitted size of 94 by 94, x becomes Bounds.X
                    // + 1 + offset.
                    var maxSizeBounds = new Size(ImageSize, ImageSize);

                    int itemOffSet = GetOffSet();

                    var origSizeBounds = maxSizeBounds.GetSizedImageBounds(new Size(ImageSize - 2, ImageSize - 2));
                    var x = rectBounds.X + (ImageSize - origSizeBounds.Width) / 2.0f + itemOffSet;
                    var y = rectBounds.Y + (ImageSize - origSizeBounds.Height) / 2.0f + itemOffSet;
                    // The Tiles adjustment runs after x and y are computed, so it changes only the
                    // height. With an offset of 3, Tiles gives -2, and the rectangle becomes two
                    // pixels taller than the fitted height instead of three shorter.
                    if (View == ListViewType.Tiles)
                    {
                        itemOffSet -= 5;
                    }
                    var newBounds = new Rectangle((int)x, (int)y, origSizeBounds.Width, origSizeBounds.Height - itemOffSet);

                    using (Graphics g = CreateGraphics())
                    {
                        // At the end of the animation, or when there is no thumbnail to blend
                        // with, the plain frame image is drawn at full size.
                        if (e.Percent > 99 || _hoveredItem.Thumbnail == null)
                        {
                            g.DrawImage(e.Image, newBounds);
                        }
                        else
                        {
                            var p = e.Percent > 100 ? 100 : e.Percent;
                            // The percentage is capped at 100 and scaled to a 0–255 byte, which
                            // MatrixBlend uses as the blend strength.
                            byte percent = (byte)(255 * (p / 100));

                            using (var r = new Bitmap(_hoveredItem.Thumbnail))
                            {
                                var itemRect = r.Size.GetSizedImageBounds(maxSizeBounds);
                                // If the thumbnail, fitted into the ImageSize square, is narrower
                                // or shorter than the square, it is centred on a square bitmap
                                // cleared to BackColor before blending. For example, ImageSize 96
                                // and a fitted size of 96 by 64 give shiftLeft 0 and shiftTop 16.
                                if (itemRect.Width < ImageSize || itemRect.Height < ImageSize)
                                {
                                    int shiftLeft = 0;
                                    int shiftTop = 0;
                                    if (itemRect.Width < this.ImageSize)
                                    {
                                        shiftLeft += (int)((ImageSize - itemRect.Width) / 2f);
                                    }

                                    if (itemRect.Height < this.ImageSize)
                                    {
                                        shiftTop += (int)((ImageSize - itemRect.Height) / 2f);
                                    }

                                    using (var newBitmap = new Bitmap(ImageSize, ImageSize))
                                    {
                                        using (var graphics = Graphics.FromImage(newBitmap))
                                        {
                                            graphics.Clear(BackColor);
                                            graphics.DrawImage(r, new Rectangle(shiftLeft, shiftTop, itemRect.Width, itemRect.Height));
                                        }

                                        using (var newImage = new Bitmap(e.Image, newBounds.Size))
                                        {
                                            newBitmap.MatrixBlend(newImage, percent);
                                            g.DrawImage(newBitmap, newBounds);
                                        }

                                        // The padded bitmap has already been drawn, so this return
                                        // skips the unpadded blend below.
                                        return;
                                    }
                                }

                                // The thumbnail fills the whole square, so the frame is blended
                                // straight into the copy r. The item's own Thumbnail bitmap is
                                // left untouched.
                                using (var newImage = new Bitmap(e.Image, newBounds.Size))
                                {
                                    r.MatrixBlend(newImage, percent);
                                    g.DrawImage(r, newBounds);
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }

            // This check runs on every frame, including frames that skipped drawing. A released
            // button or a cursor outside the control stops the overlay even when no DragLeave
            // arrives.
            if (MouseButtons != MouseButtons.Left || !this.ClientRectangle.Contains(this.PointToClient(Control.MousePosition)))
            {
                StopDragOver();
            }
        }

        /// <summary>
        /// Non-null only while a drag is being handled. It is set by ListItemDrag for drags started
        /// here and by ListDragOver for external file drops. Animate and the frame callback draw
        /// nothing without it.
        /// </summary>
        protected ListViewDragDropHandler DragDropHandler { get; set; }

        /// <summary>
        /// Clearing the handler also stops the overlay, so no animation outlives the drag that
        /// started it.
        /// </summary>
        protected void ResetDragDropHandler()
        {
            this.DragDropHandler = null;
            StopDragOver();
        }

        /// <summary>
        /// The drag is cancelled when there is no handler, the handler forbids dragging, or
        /// IsDropCancel reports a cancel. The handler still receives HandleDrop with the possibly
        /// cancelled arguments. Any exception is rethrown wrapped, and the finally block clears the
        /// drag state whenever the action is no longer Continue, so both a cancel and a drop end
        /// with no handler.
        /// </summary>
        private void ListQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            bool cancel = this.DragDropHandler == null || !this.DragDropHandler.AllowDrag || ListViewDragDropHandler.IsDropCancel(e);
            if (cancel)
            {
                e.Action = DragAction.Cancel;
            }

            try
            {
                this.DragDropHandler?.HandleDrop(e);
                if (e.Action == DragAction.Drop)
                {
                    // After a drop these handlers are detached so they no longer run for this
                    // drag. ListItemDrag attaches them again before the next DoDragDrop.
                    QueryContinueDrag -= ListQueryContinueDrag;
					GiveFeedback -= ListGiveFeedback;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("QueryContinueDrag. ", ex);
            }
            finally
            {
                if (e.Action != DragAction.Continue)
                {
                    ResetDragDropHandler();
                }
            }
        }

        /// <summary>
        /// Starts an outgoing drag only when the left button is held and at least one item is
        /// selected. The DataObject carries a DragData with the source folder and the items, plus a
        /// FileDrop path list. The source folder is CurrentNode if it is a FolderBase, otherwise a
        /// SystemFolder around CurrentFolder, otherwise null. MaxScript.OnFilterDragDropItems may
        /// shrink the item list, and when it comes back empty no drag starts.
        /// </summary>
        private void ListItemDrag(object sender, EventArgs e)
        {
            if (MouseButtons != MouseButtons.Left || SelectedIndices.Count == 0)
            {
                return;
            }

            DataObject dataObj = new DataObject();

            var items = SelectedShellItems.Cast<ListViewItem>().ToList();

            FolderBase cur = CurrentNode as FolderBase;
            if (cur is null)
            {
                if (CurrentFolder != null)
                {
                    cur = new SystemFolder(CurrentFolder);
                }
            }
            
            MaxScript.OnFilterDragDropItems(this, items);

            if (items.Count == 0)
            {
                return;
            }


            DragData drgData = new DragData(cur, items, true);
            dataObj.SetData(drgData);


            // The FileDrop paths are the items' Name values.
            var itemNames = items.Select(item => item.Name);

            // A Select query is never a string[], so ToArray runs and yields a separate array. The
            // texture branch below can then overwrite its entries in place.
            string[] dropItems = itemNames as string[] ?? itemNames.ToArray();
            // The previous handler is dropped first, so without a tree view the drag runs with no
            // handler and ListQueryContinueDrag cancels it.
            DragDropHandler = null;

            var treeAsset = this.TreeView;
            if (treeAsset != null)
            {
                // The handler is chosen from the form, this list, the tree view's category and the
                // drag data.
                this.DragDropHandler = ListViewDragDropHandler.GetDragDropHandler(this.FindForm(), this, treeAsset.Type, drgData);
            }

            // For texture drags, every path that OnCanImportBitmap rejects is replaced by
            // xBitmap.bmp from the default icons folder. Accepted paths are kept unchanged.
            if (DragDropHandler is TexturesListViewDragDropHandler)
            {
                for (int i = 0; i < dropItems.Length; i++)
                {
                    if (!MaxScript.OnCanImportBitmap(dropItems[i], true))
                    {
                        dropItems[i] = AssetPath.Combine(PluginPaths.DefaultIconsPath, "xBitmap.bmp");
                    }
                }

                dataObj.SetData(DataFormats.FileDrop, dropItems);
            }
            else if (CurrentNode is MaterialLibrary || CurrentNode is SceneMaterialFolder)
            {
                // Material drags always publish the single placeholder path, whatever the number
                // of dragged items.
                dataObj.SetData(DataFormats.FileDrop, new[] { AssetPath.Combine(PluginPaths.DefaultIconsPath, "xBitmap.bmp") });
            }
            else
            {
                dataObj.SetData(DataFormats.FileDrop, dropItems);
            }

            // GetAllowedEffects can be overridden. Archive nodes and smart categories still narrow
            // the result to Copy, Link and Scroll, without Move.
            DragDropEffects allowedEffects = GetAllowedEffects();
            if ((CurrentNode?.IsArchive() ?? false) || CurrentNode is SmartCategory)
            {
                allowedEffects = DragDropEffects.Copy | DragDropEffects.Link | DragDropEffects.Scroll;
            }

            // Removing before adding leaves exactly one subscription, even if an earlier drag left
            // these handlers attached.
            QueryContinueDrag -= ListQueryContinueDrag;
            GiveFeedback -= ListGiveFeedback;
            QueryContinueDrag += ListQueryContinueDrag;
            GiveFeedback += ListGiveFeedback;

            // DoDragDrop does not return until the drag ends. During that time
            // ListQueryContinueDrag and ListGiveFeedback are called repeatedly.
            DoDragDrop(dataObj, allowedEffects);
        }

        /// <summary>
        /// Does nothing unless AllowFilesLibrary is set. When files come from outside and no
        /// handler exists yet, a handler is built for them; later DragOver calls skip this because
        /// the handler is no longer null. The handler then supplies the target item. With a target,
        /// the effect is Link and the overlay animates. Without one, the overlay stops and the
        /// effect is None.
        /// </summary>
        protected void ListDragOver(object sender, DragEventArgs e)
        {
            if (!AllowFilesLibrary)
            {
                return;
            }

            // Only FileDrop data is handled, and only through a DataObject. Other data formats
            // leave the handler null, and the method returns below.
            if (DragDropHandler == null && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var dObj = e.Data as DataObject;
                if (dObj != null)
                {
                    System.Collections.Specialized.StringCollection sItems = dObj.GetFileDropList();

                    var list = new List<string>(new PluginContext.StringCollectionEnumerable(sItems));
                    
		            // Extract tree node type
                    var treeAsset = this.TreeView;
                    // Each dropped path becomes a list item through CreateListItem, and only items
                    // with a Shell object are kept. The DragData uses CurrentNode as its folder
                    // and is stored back on the event data, then used to pick the handler.
                    if (treeAsset != null && list.Count > 0)
                    {
                        var listViewItems = new List<ListViewItem>();
                        // We have an external drag on our hands! Create the "DragData" .
                        foreach (var str in list)
                        {
                            ListItemBase newItem = CreateListItem(str);
                            if (newItem.Shell != null)
                            {
                                listViewItems.Add(newItem);
                            }
                        }

                        DragData dragData = new DragData(CurrentNode, listViewItems, true);
                        e.Data.SetData(dragData);
                        this.DragDropHandler = ListViewDragDropHandler.GetDragDropHandler(this.FindForm(), this, treeAsset.Type, dragData);
                    }
                }
            }

            if (DragDropHandler is null)
            {
                return;
            }

            // The cast assumes the handler returns a ListItemBase or null. A null target leads to
            // the else branch below.
            var item = (ListItemBase)DragDropHandler.GetTargetItemLibrary();

            if (this.DragDropHandler != null && item != null)
            {
                e.Effect = DragDropEffects.Link;
                // The check runs only when the target changes and the view is not List. If the
                // drag copies items and one of them has the target's name (compared
                // case-insensitively), the drag handler is dropped and the effect set to None.
                if (_hoveredItem != item && this.View != ListViewType.List)
                {
                    if (this.DragDropHandler.DragData.IsCopyListItems && this.DragDropHandler.DragData.ListItems.Any(itm => itm.Name.EqualsIgnoreCase(item.Name)))
                    {
                        ResetDragDropHandler();
                        e.Effect = DragDropEffects.None;
                        return;
                    }
                    Animate(item);
                }
            }
            else
            {
                StopDragOver();
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Shared exit for every hover state: stops the animator if one exists, clears the target
        /// and repaints to remove the overlay.
        /// </summary>
        private void StopDragOver()
        {
            animator?.Stop();

            _hoveredItem = null;
            Invalidate();
        }

        /// <summary>
        /// Cursor feedback is left entirely to the handler; with no handler the default feedback
        /// applies.
        /// </summary>
        private void ListGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            this.DragDropHandler?.GiveFeedback(e);
        }

        /// <summary>
        /// Builds QueryContinueDragEventArgs with the Drop action, so the handler goes through the
        /// same HandleDrop path as in ListQueryContinueDrag. The escape flag comes from
        /// ModifierKeys. The drag state is reset even when the drop was skipped.
        /// </summary>
        protected virtual void ListDragDrop(object sender, DragEventArgs e)
        {
            if (this.DragDropHandler != null && AllowFilesLibrary)
            {
                QueryContinueDragEventArgs args = new QueryContinueDragEventArgs(e.KeyState, ModifierKeys.HasFlag(Keys.Escape), DragAction.Drop);
                animator?.Stop();
                this.DragDropHandler.HandleDrop(args);
            }
            ResetDragDropHandler();
        }

        /// <summary>
        /// Default effects for drags started from this list. ListItemDrag narrows them further for
        /// archives and smart categories.
        /// </summary>
        protected virtual DragDropEffects GetAllowedEffects()
        {
            return DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll;
        }

        public ShellListView()
        {
        }

        public ShellListView(Product.Plugin plugin) : base(plugin)
        {
        }

        /// <summary>
        /// Prefers the tree view of CurrentNode and caches it in _treeView. When CurrentNode or its
        /// tree view is null, the last cached or SetTreeView value is returned instead.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual TreeviewAsset TreeView
        {
            get
            {
                if (CurrentNode?.TreeView == null)
                {
                    return _treeView;
                }

                _treeView = (TreeviewAsset)CurrentNode.TreeView;

                return _treeView;
            }
        }

        public void SetTreeView(TreeviewAsset treeView)
        {
            _treeView = treeView;
        }
        
        /// <summary>
        /// Changes CurrentNode without loading items, raising events or touching columns.
        /// </summary>
        internal void UpdateCurrentNode(FolderBase treeNode)
        {
            CurrentNode = treeNode;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual ShellTreeNode CurrentNode { get; private set; }

        /// <summary>
        /// Null when there is no node or the node has no shell object.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ShellObject CurrentFolder => CurrentNode == null || CurrentNode.NodeShell == null ? null : CurrentNode.NodeShell;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool AllowDrop
        {
            get => base.AllowDrop;
            set 
            {
                // Skipping an unchanged value avoids resubscribing the drag handlers for nothing.
                if (base.AllowDrop == value)
                {
                    return;
                }
                
                ListViewDragEvents(value);
                base.AllowDrop = value;
            }
        }

        /// <summary>
        /// Must be set for incoming drops and the hover overlay to do anything. Outgoing drags do
        /// not check it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowFilesLibrary { get; set; }

        /// <summary>
        /// Raised with the current node, the target node and the selected indices. Setting Cancel
        /// stops navigation before anything is changed.
        /// </summary>
        public event EventHandler<NavigateEventArgs> BeforeNavigate;

        public event EventHandler<NavigationCompleteEventArgs> NavigationComplete;

        /// <summary>
        /// A subscriber that sets Handled supplies the items for a node and overrides the built-in
        /// sources. In Materials mode, multi-node navigation throws when nothing is subscribed.
        /// </summary>
        public event EventHandler<GetItemsEventArgs> GetItems;

        /// <summary>
        /// Appends items to what is already shown and returns the items actually added. Items that
        /// fail ItemsFilter for the category are dropped, and the rest are recorded in
        /// currentItems. If filter is set, OnFilter may then replace the list to display. A name
        /// matching an existing item (compared case-insensitively) removes that item from
        /// currentItems. A single match makes the whole call add nothing and return an empty list.
        /// </summary>
        public List<ListItemBase> InsertItems(List<ListItemBase> items, bool selectNew = true, bool filter = true, bool suspend = true)
        {
            if (items == null || items.Count == 0)
            {
                return new List<ListItemBase>();
            }

            // A null entry in items would fail here, so the null check in the loop below only
            // affects the filter's results.
            var filteredItems = items.Where(item => ItemsFilter.FilterItem(this.AssetCategory, item)).ToList();

            foreach (var item in filteredItems)
            {
                item?.SetPlugin(this.Plugin);
            }

            // currentItems is updated before OnFilter, so it also keeps items the view filter
            // hides.
            currentItems.AddRange(filteredItems);

            var newItems = new List<ListItemBase>(filteredItems);
            if (filter)
            {
                var args = new FilterItemsEventArgs(filteredItems);
                this.OnFilter(args);
                if (args.IsChanged)
                {
                    newItems = args.Items;
                }
            }

            // check for exists
            var existingItems = Items.GetAllItems();
            // Names of the items already in the list are compared case-insensitively.
            var existingNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in existingItems)
            {
                if (item != null)
                {
                    existingNames.Add(item.Name);
                }
            }

            // When OnFilter hid everything, duplicates are still removed from currentItems and the
            // empty list is returned.
            if (newItems.Count == 0)
            {
                foreach (var item in filteredItems)
                {
                    if (existingNames.Contains(item.Name))
                    {
                        currentItems.Remove(item);
                    }
                }

                return newItems;
            }

            // Despite its name, this flag becomes true as soon as any single item already exists.
            bool allExist = false;
            foreach (var item in newItems)
            {
                if (existingNames.Contains(item.Name))
                {
                    currentItems.Remove(item);
                    allExist = true;
                }
            }

            // if list contains the same file - return
            if (allExist)
            {
                return new List<ListItemBase>();
            }

            // BeginUpdate and the optional drawing suspension are undone in the finally block,
            // even if adding or selecting throws.
            BeginUpdate();

            // suspend
            if (suspend)
            {
                this.SuspendDrawing();
            }
            try
            {
                // With selectNew, the old selection is cleared and only the inserted items end up
                // selected.
                if (selectNew)
                {
                    SelectedIndices.Clear();
                }

                ListItemBase[] itms = newItems.ToArray(newItems.Count);
                Items.AddRange(itms, false);
                QueueShellFillForSort(itms);
                if (selectNew)
                {
                    SelectItems(itms, true);
                }
            }
            finally
            {
                if (suspend)
                {
                    this.ResumeDrawing(false);
                }

                EndUpdate();
            }

            return newItems;
        }


        public void ResetTreeNode()
        {
            CurrentNode = null;
        }
   
        public void Navigate(List<Favorites> treeNodes)
        {
            if (treeNodes == null)
            {
                Navigate((FolderBase)null);
                return;
            }
            
            // A single node uses the normal single-node navigation instead of the intersection
            // logic below.
            if (treeNodes.Count == 1)
            {
                Navigate(treeNodes[0]);
                return;
            }
            
            // BeforeNavigate sees only the first node as the target.
            if (this.BeforeNavigate != null)
            {
				int[] selectedIndices = this.SelectedIndices.Cast<int>().ToArray<int>();
                NavigateEventArgs e = new NavigateEventArgs(this.CurrentNode, (treeNodes.Count > 0) ? treeNodes[0] : null, selectedIndices);
                this.BeforeNavigate(this, e);            
                
                if (e.Cancel)
                {
                    return;
                }
            }
            // The first node becomes CurrentNode, and an empty list completes with no node.
            CurrentNode = (treeNodes.Count > 0) ? treeNodes[0] : null;
            if (treeNodes.Count == 0)
            {
                this.NavigateComplete(false, true);
                return;
            }

            // -> Start tracing tasks from here.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            Cursor.Show();
            Stopwatch stopwatchNavigate = new Stopwatch();
            stopwatchNavigate.Start();
            this.currentItems.Clear();
            this.UpdateColumns();
            
            List<ListItemBase> allItems;
            // In Materials mode the items come from GetItems per node. Otherwise they come from
            // the database by category id.
            if (this.TreeView != null && this.TreeView.Type == AssetCategory.Materials)
            {
                if (this.GetItems != null)
                {
                    // all holds one set of CustAttrib values per handled node, and list holds one
                    // item per CustAttrib value. For example, node A with values {1,2,3} and node
                    // B with {2,3,4} leave only the items for 2 and 3.
                    var all = new List<List<int>>();
                    var list = new List<MaterialListItem>();

                    // Loop through treenodes, capture listitem by attributes.
                    foreach (var treeNode in treeNodes)
                    {
                        var args = new GetItemsEventArgs(treeNode);
                        GetItems?.Invoke(this, args);
                        if (args.Handled)
                        {
                            // Items whose CustAttrib is 0 are ignored, so a material without that
                            // value never appears in a multi-node view.
                            List<MaterialListItem> listItemsNew = args.ListItems.Cast<MaterialListItem>().Where(itm => itm.MaterialInfo.CustAttrib != 0).ToList();

                            var nodeAttributes = listItemsNew.Select(itm => itm.MaterialInfo.CustAttrib).ToList();
                            nodeAttributes = nodeAttributes.Distinct().ToList();
                            all.Add(nodeAttributes);

                            foreach (var item in listItemsNew)
                            {
                                // The first item seen for each CustAttrib value wins, and later
                                // nodes do not replace it.
                                if (list.All(itm => item.MaterialInfo.CustAttrib != itm.MaterialInfo.CustAttrib))
                                {
                                    list.Add(item);
                                }
                            }
                        }
                    }

                    // Cross examine between different nodes.
                    HashSet<int> uniqueAttributes = all.Skip(1).Aggregate(new HashSet<int>(all.First()), (hashSet, attributes) =>
                    {
                        // The intersection starts from the first handled node's set. Nodes whose
                        // GetItems was not handled add no set and do not narrow the result.
                        hashSet.IntersectWith(attributes);
                        return hashSet;
                    });

                    // Remove non matches.
                    list.RemoveAll(item => !uniqueAttributes.Contains(item.MaterialInfo.CustAttrib));

                    allItems = list.Cast<ListItemBase>().ToList();
                    SetupMatSubItems(allItems);
                }
                else
                {
                    throw new Exception("Initialize even GetItems");
                }
            }
            else
            {
                allItems = GetItemsByCategories(treeNodes);
            }

            // Every item gets the first node's DbIndex as its parent index, whichever node it came
            // from.
            foreach (var item in allItems)
            {
                if (item is IDataBaseItem dbItem)
                {
                    dbItem.SetParentDbIndex(treeNodes[0].DbIndex);
                }
                
                item?.SetPlugin(this.Plugin);
            }
        
            this.currentItems = allItems;
            
            this.SuspendDrawing();
            base.BeginUpdate();
            // In non-virtual mode the sorter is detached while items are added and restored
            // afterwards. Assigning ListViewItemSorter sorts the list again.
            System.Collections.IComparer sorter = base.ListViewItemSorter;
            if (!base.VirtualMode)
            {
                base.ListViewItemSorter = null;
            }
            
            List<ListItemBase> itemsNew = new List<ListItemBase>(allItems);
            var filterArgs = new FilterItemsEventArgs(itemsNew);
            this.OnFilter(filterArgs);
            if (filterArgs.IsChanged)
            {
                itemsNew = filterArgs.Items;
            }
            
            // The old items are cleared only after the new list is built, so an exception while
            // gathering items leaves the previous view in place.
            this.ClearItems();

            Items.AddRange(itemsNew.ToArray(itemsNew.Count), false);
            QueueShellFillForSort(itemsNew);
            if (!base.VirtualMode)
            {
                base.ListViewItemSorter = sorter;
            }
            
            this.ResumeDrawing(false);
            this.NavigateComplete(false, true);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            Cursor.Show();
            stopwatchNavigate.Stop();

            // Reads every category's items as (id, path) pairs with maxItems 0 and keeps only the
            // ids present in all of them. For example, ids {10,11,12} and {11,12,13} give 11 and
            // 12. Paths come from the first category's rows. An empty category list gives an empty
            // result.
            List<ListItemBase> GetItemsByCategories(IEnumerable<FolderBase> categories)
            {
                var categoryFiles = new List<List<(long, string)>>();
                var context = PluginContext.Get(this.Plugin);

                foreach (var category in categories)
                {
                    var files = context.DataBase.GetItemsByCategoryWithId(category, maxItems: 0).ToList();
                    categoryFiles.Add(files);
                }

                if (categoryFiles.Count == 0)
                {
                    return new List<ListItemBase>();
                }

                // A repeated id within the first category keeps its last path.
                var idToPath = new Dictionary<long, string>();
                foreach (var file in categoryFiles.First())
                {
                    idToPath[file.Item1] = file.Item2;
                }

                // keep only the items present in every category
                HashSet<long> commonIds = categoryFiles.Skip(1).Aggregate(new HashSet<long>(categoryFiles.First().Select(file => file.Item1)), (set, files) =>
                {
                    set.IntersectWith(files.Select(file => file.Item1));
                    return set;
                });

                // Every common id also occurs in the first category, so the lookup always
                // succeeds.
                var commonFiles = commonIds.Select(id => (id, idToPath[id]));

                return CreateListItems(commonFiles);
            }
        }

        /// <summary>
        /// Navigate to find a specific tree node and related items.
        /// </summary>
        public void Navigate(FolderBase treeNode, bool clear = true, bool refresh = true)
        {
            // With clear set, the list and currentItems are replaced and CurrentNode becomes
            // treeNode. Without clear, items from GetUniqueItems are appended. With refresh unset,
            // the cursor, BeginUpdate, the drawing suspension, the column sort and the final
            // refresh are all skipped. A null node only empties the list and completes. Flags
            // record each step that was started, so the finally block undoes only those.
            if (IsDisposed)
            {
                return;
            }

            if (this.BeforeNavigate != null)
            {
				int[] selectedIndices = this.SelectedIndices.Cast<int>().ToArray<int>();
                NavigateEventArgs e = new NavigateEventArgs(this.CurrentNode, treeNode, selectedIndices);
                this.BeforeNavigate(this, e);            
                
                if (e.Cancel)
                {
                    return;
                }
            }                

            // The list's drawing, and then its parent's, is suspended only for a clearing,
            // refreshing navigation to a real node. The parent is tried only when the list's
            // suspension succeeded.
            bool firstSuspend = (clear && refresh && treeNode is not null) && this.SuspendDrawing();
            bool secondSuspend = firstSuspend && this.Parent.SuspendDrawing();
            bool beginUpdate = false;
            bool suspendRefresh = false;
            bool listEnabled = false;
            // completed marks a normal end, including the null-node return. keepSuspended holds
            // the NavigationComplete subscriber's request to leave drawing suspended.
            bool completed = false;
            bool keepSuspended = false;
            Stopwatch stopwatchNavigate = new Stopwatch();

            try
            {
                // clear items 
                if (clear)
                {
                    this.ClearItems();
                    CurrentNode = treeNode;
                }

                // The null-node path returns inside try, so the finally block runs with completed
                // set. The ItemUpdater clearing and the queueing after the finally block are
                // skipped.
                if (treeNode is null)
                {
                    listEnabled = true;

                    NavigateComplete(false, refresh);
                    completed = true;
                    return;
                }

                // -> wait cursor
                // when "non-silient" version
                if (refresh)
                {
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    Cursor.Show();
                }
                
                stopwatchNavigate.Start();
                // list items cleared
                if (clear)
                {
                    this.currentItems.Clear();
                }

                this.UpdateColumns();

                // get item list in the category folder
                var itemsNew = this.GetListItems(treeNode);

                // list items cleared
                if (clear)
                {
                    // A clearing navigation makes the fetched items the whole of currentItems.
                    // Otherwise only names or material keys not already present are appended.
                    this.currentItems = itemsNew;
                }
                else
                {
                    // remove duplicates
                    if (this.currentItems.Count > 0)
                    {
                        itemsNew = this.GetUniqueItems(treeNode, itemsNew);
                    }

                    this.currentItems.AddRange(itemsNew);
                }

                // suspend (for flickering)
                if (refresh)
                {
                    // BeginUpdate here is ended by EndUpdate inside NavigateComplete, which also
                    // runs only when refresh is set.
                    base.BeginUpdate();
                    beginUpdate = true;
                    this.SuspendDrawing();
                }

                // store and set sorter
                System.Collections.IComparer sorter = base.ListViewItemSorter;
                // The sorter is detached in non-virtual mode during AddRange and restored
                // afterwards, which sorts the list once.
                if (!base.VirtualMode)
                {
                    base.ListViewItemSorter = null;
                }

                // The plugin is set on every fetched item before OnFilter, including items the
                // filter then hides.
                var itemsFiltered = new List<ListItemBase>(itemsNew);
                foreach (var item in itemsFiltered)
                {
                    item?.SetPlugin(this.Plugin);
                }

                var args = new FilterItemsEventArgs(itemsFiltered);
                this.OnFilter(args);
                if (args.IsChanged)
                {
                    itemsFiltered = args.Items;
                }

                // AddRange is skipped when the filter leaves nothing to show.
                if (itemsFiltered.Count > 0)
                {
                    // insert items in the category folder
                    Items.AddRange(itemsFiltered.ToArray(itemsFiltered.Count), false);
                }


                // resume sorter
                if (!base.VirtualMode)
                {
                    base.ListViewItemSorter = sorter;
                }

                if (refresh)
                {
                    // sort by Type column if this is the MaterialLibrary or RecentAssets tree node
                    if (treeNode is MaterialEditorLibrary || treeNode is RecentAssets)
                    {
                        // For material items, SetupMatSubItems fills CustomNumeric with each
                        // item's position, so this ascending sort restores the order in which the
                        // items were received.
                        if (this.Columns.ContainsKey("CustomNumeric"))
                        {
                            // get the sort column
                            var sortcolumn = this.Columns["CustomNumeric"] as ListViewColumn;

                            // sort it
                            SortByColumn(sortcolumn, SortOrder.Ascending);
                        }
                    }
                }

                // when "non-silient" version
                // finish EndUpdate with callbacks suppressed.
                if (refresh)
                {
                    BeginUpdateRefresh();
                    suspendRefresh = true;
                }

                // The return value says whether the subscriber wants drawing to stay suspended.
                listEnabled = true;

                // callback
                keepSuspended = this.NavigateComplete(false, refresh);
                completed = true;
            }
            finally
            {
                // If navigation completed and the subscriber asked to keep drawing suspended, only
                // EndUpdateRefresh runs; the list stays suspended and the parent is not resumed
                // here. Otherwise the parent is resumed when it was suspended.
                if (completed && keepSuspended)
                {
                    if (refresh && treeNode is not null)
                    {
                        EndUpdateRefresh(false);
                    }
                }
                else
                {
                    if (secondSuspend)
                    {
                        this.Parent.ResumeDrawing(false);
                    }
                }

                // A normal end without keepSuspended resumes the list's drawing and ends the
                // refresh. After an exception, the steps below undo whatever the flags show was
                // started and reset the cursor.
                if (completed)
                {
                    if (refresh && treeNode is not null && !keepSuspended)
                    {
                        this.ResumeDrawing(false);
                        EndUpdateRefresh(false);
                    }
                }
                else
                {
                    // Here EndUpdate is called only when BeginUpdate ran and NavigateComplete,
                    // which would have called EndUpdate, was never reached.
                    if (beginUpdate && !listEnabled)
                    {
                        base.EndUpdate();
                    }

                    if (firstSuspend || beginUpdate)
                    {
                        this.ResumeDrawing(false);
                    }

                    if (suspendRefresh)
                    {
                        EndUpdateRefresh(false);
                    }
                    else
                    {
                        this.Invalidate();
                    }

                    if (refresh)
                    {
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    }
                }
            }

            // After a clearing navigation the item updater is cleared, except in Tiles view.
            if (clear)
            {
                if (View != ListViewType.Tiles)
                {
                    ItemUpdater?.Clear();
                }
            }

            // queue
            QueueShellFillForSort(currentItems);

            // -> Cursor end.
            // when "non-silient" version last line.
            if (refresh)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                Cursor.Show();
            }

            stopwatchNavigate.Stop();
        }

        /// <summary>
        /// A Favorites node outside Materials gets a Folder column at index 1, added only once. Any
        /// other node removes that column. The new width is the client width divided by the column
        /// count before insertion, so 800 pixels with 4 columns gives 200.
        /// </summary>
        private void UpdateColumns()
        {
            if (this.CurrentNode is Favorites)
            {
                if (this.TreeView?.Type != AssetCategory.Materials)
                {
                    if (this.Columns.ContainsKey("Folder"))
                    {
                        return;
                    }

                    // add Folder column
                    var col = new ListViewColumn(this, ListColumnType.Folder);
                    col.Width = this.ClientSize.Width / this.Columns.Count;
                    this.Columns.Insert(1, col);
                    
                    return;
                }
            }
            
            if (this.Columns.ContainsKey("Folder"))
            {
                // remove Folder column
                this.Columns.RemoveByKey("Folder");
            }
        }

        /// <summary>
        /// A GetItems subscriber that sets Handled takes priority; its material items get
        /// sub-items, and each database item gets the node's DbIndex as parent. Otherwise the first
        /// matching type test picks the source. Demo catalogs, smart categories, catalogs and
        /// material folders yield nothing. Favourites are read from the database. Material
        /// libraries and scene material folders come from MaxScript. Everything else is enumerated
        /// from the shell.
        /// </summary>
        private List<ListItemBase> GetListItems(FolderBase treeNode)
        {
            List<ListItemBase> itemsNew;
            if (this.GetItems != null)
            {
                GetItemsEventArgs args = new GetItemsEventArgs(treeNode);
                this.GetItems?.Invoke(this, args);
                if (args.Handled)
                {
                    if (treeNode is MaterialLibrary || this.TreeView?.Type == AssetCategory.Materials)
                    {
                        SetupMatSubItems(args.ListItems);
                    }
                    
                    foreach (var item in args.ListItems)
                    {
                        if (item is IDataBaseItem dataBaseItem)
                        {
                            dataBaseItem.SetParentDbIndex(treeNode.DbIndex);
                        }
                    }
                    return args.ListItems;
                }
            }

            if (treeNode is DemoCatalog)
            {
                itemsNew = new List<ListItemBase>();
            }
            else if (treeNode is SmartCategory)
            {
                itemsNew = new List<ListItemBase>();
            }
            else if (treeNode is Favorites)
            {
                itemsNew = GetItemsByCategory(treeNode);
                foreach (var item in itemsNew)
                {
                    if (item is IDataBaseItem dataBaseItem)
                    {
                        dataBaseItem.SetParentDbIndex(treeNode.DbIndex);
                    }
                }
            }
            else if (treeNode is Catalog)
            {
                itemsNew = new List<ListItemBase>();
            }
            else if (treeNode is MaterialLibrary || treeNode is SceneMaterialFolder)
            {
                itemsNew = GetMaterialsItems(treeNode);
            }
            else if (treeNode is MaterialFolder)
            {
                itemsNew = new List<ListItemBase>();
            } 
            else
            {
                itemsNew = GetShellItems(treeNode);
            }

            return itemsNew;
        }

        /// <summary>
        /// Accepts only Favorites nodes and throws InvalidCastException for any other node. At most
        /// 50000 rows are requested from the database.
        /// </summary>
        private List<ListItemBase> GetItemsByCategory(FolderBase treeNode)
        {
            if (!(treeNode is Favorites categoryNode))
            {
                throw new InvalidCastException("Can't get Favorites from non Catalog!");
            }

            var context = PluginContext.Get(this.Plugin);

            var files = context.DataBase.GetItemsByCategoryWithId(treeNode, maxItems: 50000);

            return this.CreateListItems(files);
        }

        /// <summary>
        /// Paths without an id get 0, so CreateListItems leaves their DbIndex unset.
        /// </summary>
        private List<ListItemBase> CreateListItems(IEnumerable<string> files)
        {
            return this.CreateListItems(files.Select(f => (0L, f)));
        }

        /// <summary>
        /// Skips paths that fail ItemsFilter and stores ids above 0 as DbIndex. If CreateListItem
        /// throws, a placeholder item is built instead from an empty temp file in the PrinotixTmp
        /// folder, named after the path's extension. The placeholder is marked missing, its
        /// thumbnail is cancelled, and it carries the real path as name and tooltip and the file
        /// name as text. Paths without an extension, and placeholders that fail in turn, are
        /// dropped.
        /// </summary>
        private List<ListItemBase> CreateListItems(IEnumerable<(long Id, string Path)> files)
        {
            var newItems = new List<ListItemBase>();
            
            var tempPath = AssetPath.Combine(Path.GetTempPath(), "PrinotixTmp");
            DirectoryEx.CreateDirectory(tempPath, true);
            
            foreach (var file in files)
            {
                string filePath = file.Path;
                if (!ItemsFilter.FilterItem(this.AssetCategory, filePath))
                {
                    continue;
                }
               
                try
                {
                    ListItemBase itemNew = this.CreateListItem(filePath);
                    if (file.Id > 0 && itemNew is IDataBaseItem dbItem)
                    {
                        dbItem.DbIndex = file.Id;
                    }
                    newItems.Add(itemNew);
                }
                catch
                {
                    var ext = AssetPath.GetExtension(filePath);
                    if (string.IsNullOrWhiteSpace(ext))
                    {
                        continue;
                    }
                    
                    var fileTemp = AssetPath.Combine(tempPath, ext);
                    try
                    {
                        Directory.CreateDirectory(tempPath);

                        // StreamWriter with append set to false creates or truncates the file,
                        // leaving it empty.
                        StreamWriter sw = new StreamWriter(fileTemp, false);
                        sw.Close();

                        var data = new ShellData(fileTemp);
                        ListItemBase itemNew = this.CreateListItem(data);
                        itemNew.HasThumbnail = ThumbFlag.Cancel | ThumbFlag.Missing;
                        itemNew.ItemStatus = Status.Missing;
                        itemNew.Text = AssetPath.GetFileName(filePath);
                        itemNew.ToolTipText = filePath;
                        itemNew.SetName(filePath);
                        newItems.Add(itemNew);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }

            return newItems;
        }

        /// <summary>
        /// Returns an empty list when the node has no shell object or the category is Materials.
        /// The folder is enumerated with FastItems, Storage and NonFolders. Shell objects that pass
        /// the filter are disposed once their list item exists. Errors are written to the console
        /// and the items gathered so far are returned.
        /// </summary>
        private List<ListItemBase> GetShellItems(FolderBase treeNode)
        {
            var newItems = new List<ListItemBase>();

            if (treeNode.NodeShell == null)
            {
                return newItems;
            }

            if (this.AssetCategory == AssetCategory.Materials)
            {
                return newItems;
            }

            try
            {
                ShellFolder temp = (ShellFolder)treeNode.NodeShell;
                
                ShellFolderEnumerationOptions options = ShellFolderEnumerationOptions.FastItems | ShellFolderEnumerationOptions.Storage | ShellFolderEnumerationOptions.NonFolders;
                var sobjs = temp.GetEnumerator(options);
                // Inside an archive, folder entries are not listed. They only give the tree node a
                // single DefaultNode child when it has no children yet. Matching files get status
                // Ok and a cancelled thumbnail.
                if (treeNode.IsArchive())
                {
                    using (sobjs)
                    {
                        while (sobjs.MoveNext())
                        {
                            var item = sobjs.Current;
                            if (item == null)
                            {
                                continue;
                            }

                            var fn = item.ParsingName;
                            if ((item.Type & ShellObjectType.Folder) != 0)
                            {
                                if (treeNode.Nodes.Count == 0)
                                {
                                    treeNode.Nodes.Add(new Prinotix.Forms.ShellControls.DefaultNode());
                                }
                            }
                            else
                            {
                                if (ItemsFilter.FilterItem(this.AssetCategory, fn))
                                {
                                    using (item)
                                    {
                                        var newData = new ShellData(item);
                                        newData.IsMissing = false;
                                        var newItem = this.CreateListItem(newData);
                                        newItem.ItemStatus = Status.Ok;
                                        newItem.HasThumbnail = ThumbFlag.Cancel;
                                        newItems.Add(newItem);
                                    }
                                }
                            }
                        }

                        return newItems;
                    }
                }

                using (sobjs)
                {
                    while (sobjs.MoveNext())
                    {
                        ShellObject item = sobjs.Current;
                        if (item == null)
                        {
                            continue;
                        }

                        // Outside archives only ShellFile objects and archive items are listed.
                        if (!(item is ShellFile) && !item.IsArchive())
                        {
                            continue;
                        }

                        string fn;
                        // A .lnk file is filtered by its target path (case-insensitive suffix
                        // check), but the list item is built from the link itself.
                        if (item.ParsingName.EndsIgnoreCase(".lnk"))
                        {
                            fn = item.Properties.System.Link.TargetParsingPath.Value;
                        }
                        else
                        {
                            fn = item.ParsingName;
                        }

                        if (ItemsFilter.FilterItem(this.AssetCategory, fn))
                        {
                            using (item)
                            {
                                var newData = new ShellData(item);
                                var newItem = this.CreateListItem(newData);
                                newItem.ItemStatus = Status.Ok;
                                newItems.Add(newItem);
                            }
                        }
                    }
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                // remove from listing
                if (treeNode.DbIndex < 1)
                {
                    // A missing directory removes its node from the tree only when the node has no
                    // database index above 0. The shell object is disposed in either case.
                    treeNode.Remove();
                }
                treeNode.NodeShell?.Dispose();
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return newItems;
        }

        /// <summary>
        /// Retrieve items from Material Library or the Scene.
        /// </summary>
        private List<ListItemBase> GetMaterialsItems(FolderBase treeNode)
        {
            // A scene material folder at Level 0 shows no items. Other material nodes get their
            // items from MaxScript.OnNavigateToMaterial.
            if (treeNode is SceneMaterialFolder matFolder && matFolder.Level == 0)
			{
			    return new List<ListItemBase>();
			}
			
			var itemsnew = MaxScript.OnNavigateToMaterial(this, treeNode)
			    .Cast<ListItemBase>()
			    .ToList();

			SetupMatSubItems(itemsnew);
			
			return itemsnew;
        }

        /// <summary>
        /// Adds one sub-item per column: the first two blank, the Type column holding the localized
        /// material name and CustomNumeric holding the item's position as a string. For example,
        /// the third item gets "2". It needs columns keyed Type and CustomNumeric, and every item
        /// must be a MaterialListItem.
        /// </summary>
        private void SetupMatSubItems(IList<ListItemBase> items)
        {
            // setup subitem values
			for (int q = 0; q < items.Count; q++)
			{
			    var itm = items[q];
			    string[] subitemvalues = new string[this.Columns.Count];

			    subitemvalues[0] = string.Empty;
			    subitemvalues[1] = string.Empty;
			    subitemvalues[this.Columns["Type"].Index] = ((MaterialListItem)itm).MaterialInfo.Localizedname;
			    subitemvalues[this.Columns["CustomNumeric"].Index] = q.ToString();
			    itm.SubItems.AddRange(subitemvalues);
            }
        }

        /// <summary>
        /// When refresh is set, EndUpdate closes the BeginUpdate from Navigate, and afterwards the
        /// columns are fitted and the control repainted. Returns the KeepDrawingSuspended flag set
        /// by a NavigationComplete subscriber, or false when nobody subscribes.
        /// </summary>
        private bool NavigateComplete(bool afterFilter = false, bool refresh = true)
        {
            bool keepSupressed = false;
            if (refresh)
            {
                EndUpdate();
            }
            int count = Items.Count;
            for (int i = 0; i < count; i++)
            {
                var item = (ListItemBase)Items[i];
                // SubIndex takes the item's list index, or the loop position when the index is -1.
                item.SubIndex = item.Index > -1 ? item.Index : i;
            }

            if (NavigationComplete != null)
            {
                var args = new NavigationCompleteEventArgs(CurrentNode, afterFilter);
                NavigationComplete(this, args);
                keepSupressed = args.KeepDrawingSuspended;
            }

            if (refresh)
            {
                FitColumns(false);
                Refresh();
            }

            return keepSupressed;
        }

        /// <summary>
        /// The lazily created animator is disposed before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (animator != null)
            {
                animator.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the new items not already in currentItems. In Materials mode an item's key is
        /// its Name, DbIndex, CustAttrib and Localizedname joined, plus the parent AnimHandle when
        /// above 0. For example, "Brick", 5, 12 and "Standard" give "Brick512Standard". Both
        /// current and new items must then be MaterialListItem. Otherwise names are compared
        /// case-insensitively.
        /// </summary>
        private List<ListItemBase> GetUniqueItems(FolderBase treeNode, List<ListItemBase> newItems)
        {
            var items = new List<ListItemBase>();
            
            if (treeNode is MaterialLibrary || this.TreeView?.Type == AssetCategory.Materials)
            {
                var lookupItems = new Dictionary<string, MaterialListItem>();
                foreach (var item in this.currentItems)
                {
                    var mat = (MaterialListItem)item;
                    var key = mat.Name + mat.DbIndex + mat.MaterialInfo.CustAttrib + mat.MaterialInfo.Localizedname;

                    if (mat.ParentNode?.AnimHandle > 0)
                    {
                        key += mat.ParentNode.AnimHandle;
                    }
                    
                    lookupItems[key] = mat;
                }

                foreach (var item in newItems)
                {
                    var mat = (MaterialListItem)item;
                    var key = mat.Name + mat.DbIndex + mat.MaterialInfo.CustAttrib + mat.MaterialInfo.Localizedname;

                    if (mat.ParentNode?.AnimHandle > 0)
                    {
                        key += mat.ParentNode.AnimHandle;
                    }

                    if (!lookupItems.ContainsKey(key))
                    {
                        items.Add(mat);
                    }
                }
            }
            else
            {
                // Duplicates inside newItems itself are kept, because only currentItems is
                // checked.
                var existNames = new HashSet<string>(this.currentItems.Select(item => item.Name), StringComparer.OrdinalIgnoreCase);
                foreach (var item in newItems)
                {
                    if (!existNames.Contains(item.Name))
                    {
                        items.Add(item);
                    }
                }
            }

            return items;
        }
    }
}
