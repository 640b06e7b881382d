/*
 * A gallery list view that keeps per-item thumbnail flags, draws an insertion line while items are
 * dragged to reorder them, and turns external file drops into a drag handler. OnItemDrag starts
 * row tracking. OnDragOver sets Insertion.Index from the hovered item and invalidates. WndProc
 * redraws the line after each paint pass, and subscribers to DrawInsertion may restrict or disable
 * it. A drop, cancel or leave clears the mark. A drop itself goes to ParentItem through the
 * handler, which is then reset.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Extensions;
using Prinotix.Forms;
using static Prinotix.Manager.PluginContext;
using Prinotix.Manager.ShellControls;
using Prinotix.Thumbnail;

namespace Prinotix.Manager.Forms;

public sealed class GalleryListView : ShellListView
{
	/// <summary>
	/// Index -1 means no mark. An empty Color disables both insertion tracking and drawing.
	/// </summary>
	public class ListInsertionMark
	{
		public int Index { get; set; } = -1;

		public bool AppearsAfterItem { get; set; }

		public Orientation Orientation { get; set; }

		public Color Color { get; set; } = Color.Empty;
	}

	private ListInsertionMark _insertion;

	/// <summary>
	/// Keyed by item name, ignoring case, and emptied by ClearItems so flags do not carry over to
	/// the next item set.
	/// </summary>
	private readonly ConcurrentDictionary<string, ThumbFlag> _requiredThumbFlags = new ConcurrentDictionary<string, ThumbFlag>(StringComparer.OrdinalIgnoreCase);

	private bool IsRowDragInProgress { get; set; }

	public ListItemBase ParentItem { get; set; }

	public void SetRequiredThumbFlags(string name, ThumbFlag flags)
	{
		// Blank names are ignored, and a repeated name overwrites the earlier flags.
		if (!string.IsNullOrWhiteSpace(name))
		{
			_requiredThumbFlags[name] = flags;
		}
	}

	public override ThumbFlag GetRequiredThumbFlags(ListItemBase item)
	{
		if (item != null && item.Name != null && _requiredThumbFlags.TryGetValue(item.Name, out var value))
		{
			return value;
		}
		// Items that are null, unnamed or unregistered get ThumbFlag.None.
		return ThumbFlag.None;
	}

	public override void ClearItems()
	{
		_requiredThumbFlags.Clear();
		base.ClearItems();
	}

	public ListInsertionMark Insertion
	{
		get
		{
			if (_insertion == null)
			{
				_insertion = new ListInsertionMark();
			}
			return _insertion;
		}
	}

	public event EventHandler<LibraryItemDragEventArgs> DrawInsertion;

	public GalleryListView(Prinotix.Product.Plugin plugin)
		: base(plugin)
	{
		Insertion.Index = -1;
		Insertion.Color = Color.Empty;
		// The base's own drag-over handler is detached, so drag feedback comes only from the
		// OnDragOver override below.
		base.DragOver -= base.ListDragOver;
		DragEnter += GalleryListView_DragEnter;
	}

	public override TreeviewAsset TreeView => _treeView;

	public override Prinotix.Forms.ShellControls.ShellTreeNode CurrentNode => (Prinotix.Forms.ShellControls.ShellTreeNode)((System.Windows.Forms.TreeView)TreeView)?.SelectedNode;

	/// <summary>
	/// Counts the items whose top edge lies within 5 pixels of the first item's top. Tops 0, 0, 2,
	/// 120 give 3 columns. Fewer than two items give 1.
	/// </summary>
	private int GetColumnsCount()
	{
		if (base.Items.Count < 2)
		{
			return 1;
		}
		int top = ((ListView.ListViewItemCollection)base.Items)[0].Bounds.Top;
		int count = 1;
		for (int i = 1; i < base.Items.Count; i++)
		{
			if (Math.Abs(((ListView.ListViewItemCollection)base.Items)[i].Bounds.Top - top) >= 5)
			{
				break;
			}
			count++;
		}
		return count;
	}

	private bool IsItemAtRowEdge(int itemIndex, bool checkLeft)
	{
		if (itemIndex < 0 || itemIndex >= base.Items.Count)
		{
			return false;
		}
		int columnsCount = GetColumnsCount();
		// With 3 columns, index 5 is column 2, which is the right edge; index 3 is column 0, the
		// left edge.
		int column = itemIndex % columnsCount;
		if (checkLeft)
		{
			return column == 0;
		}
		return column == columnsCount - 1;
	}

	private int GetInsertionTargetIndex(int hoveredIndex, bool insertAfter)
	{
		if (!insertAfter)
		{
			return hoveredIndex;
		}
		// Inserting after hovered index 4 of 5 items gives 5, and the clamp keeps the result at
		// most the item count.
		return Math.Min(hoveredIndex + 1, base.Items.Count);
	}

	private void DrawInsertionLine()
	{
		// Draws only with a valid mark, a colour and a selected item.
		if (Insertion.Index == -1 || Insertion.Color.IsEmpty || Insertion.Index < 0 || Insertion.Index >= base.Items.Count || this.GetSelectedItem() == null)
		{
			return;
		}
		InsertionMode insertionMode = InsertionMode.AnyPlace;
		// A subscriber can disable the line or force it before or after the hovered item.
		// Otherwise the side follows the mouse.
		if (this.DrawInsertion != null)
		{
			LibraryItemDragEventArgs libraryItemDragEventArgs = new LibraryItemDragEventArgs(Insertion.Index);
			this.DrawInsertion(this, libraryItemDragEventArgs);
			if (libraryItemDragEventArgs.InsertionMode == InsertionMode.Disable)
			{
				return;
			}
			insertionMode = libraryItemDragEventArgs.InsertionMode;
		}
		Rectangle bounds = ((ListView.ListViewItemCollection)base.Items)[Insertion.Index].Bounds;
		Point point = PointToClient(Control.MousePosition);
		int columnsCount = GetColumnsCount();
		float offset = 4f;
		// Bounds Left 100, Width 80 give centerX 140. A mouse X of 120 is left of centre, so the
		// line goes before the item at X 96.
		int centerX = bounds.Left + bounds.Width / 2;
		int centerY = bounds.Top + bounds.Height / 2;
		bool isLeftOfCenter = point.X < centerX;
		bool isAboveCenter = point.Y < centerY;
		float x;
		float y;
		int length;
		// Multi-column layouts get a vertical line beside the item. A single column gets a
		// horizontal line above or below it.
		if (columnsCount > 1)
		{
			bool before = isLeftOfCenter;
			if (insertionMode == InsertionMode.BeforeOnly)
			{
				before = true;
			}
			else if (insertionMode == InsertionMode.AfterOnly)
			{
				before = false;
			}
			float lineX;
			if (before)
			{
				Insertion.AppearsAfterItem = false;
				lineX = bounds.Left - offset;
			}
			else
			{
				Insertion.AppearsAfterItem = true;
				lineX = bounds.Right + offset;
			}
			// A line pushed outside the client area falls back onto the item's own edge.
			if (lineX < 0f)
			{
				lineX = bounds.Left;
			}
			else if (lineX > base.ClientRectangle.Right)
			{
				lineX = bounds.Right;
			}
			x = lineX;
			y = bounds.Top;
			length = bounds.Height;
			DrawInsertionLine(x, y, length, isVertical: true);
			return;
		}
		bool above = isAboveCenter;
		if (insertionMode == InsertionMode.BeforeOnly)
		{
			above = true;
		}
		else if (insertionMode == InsertionMode.AfterOnly)
		{
			above = false;
		}
		float lineY;
		if (above)
		{
			Insertion.AppearsAfterItem = false;
			lineY = bounds.Top - offset;
		}
		else
		{
			Insertion.AppearsAfterItem = true;
			lineY = bounds.Bottom + offset;
		}
		if (lineY < 0f)
		{
			lineY = bounds.Top;
		}
		else if (lineY > base.ClientRectangle.Bottom)
		{
			return;
		}
		x = bounds.Left;
		y = lineY;
		length = bounds.Width;
		DrawInsertionLine(x, y, length, isVertical: false);
	}

	/// <summary>
	/// Draws straight onto the control, outside OnPaint, so the next repaint erases the line. This
	/// is why the paint path redraws it. A vertical line is shortened by 20 at each end: height 100
	/// from y runs from y+20 to y+80.
	/// </summary>
	private void DrawInsertionLine(float x, float y, int length, bool isVertical)
	{
		int inset = 20;
		using Graphics graphics = CreateGraphics();
		using Pen pen = new Pen(Insertion.Color);
		if (isVertical)
		{
			graphics.DrawLine(pen, x, y + inset, x, y + length - inset);
		}
		else
		{
			graphics.DrawLine(pen, x, y, x + length, y);
		}
	}

	private void GalleryListView_DragEnter(object sender, DragEventArgs e)
	{
		// File drops are handled only while ParentItem belongs to a list view.
		if (((ListViewItem)ParentItem)?.ListView == null)
		{
			return;
		}
		// A handler is built for external files only when none exists yet. A drop that contains a
		// path already shown in the list is refused.
		if (base.DragDropHandler == null && e.Data.GetDataPresent(DataFormats.FileDrop) && e.Data is DataObject dataObject)
		{
			List<string> droppedPaths = new List<string>(new StringCollectionEnumerable(dataObject.GetFileDropList()));
			if (this.GetAllItems().Any((ListItemBase item) => droppedPaths.Contains(item.Name, true)))
			{
				e.Effect = DragDropEffects.None;
				return;
			}
			if (droppedPaths.Count > 0)
			{
				List<ListViewItem> items = new List<ListViewItem>();
				foreach (string path in droppedPaths)
				{
					// Paths whose list item gets no shell are skipped.
					ListItemBase listItemBase = this.CreateListItem(path);
					if (listItemBase.Shell != null)
					{
						items.Add(listItemBase);
					}
				}
				if (this.FindForm() is MainFormBase mainFormBase)
				{
					Prinotix.Forms.ShellControls.DragData dragData = new Prinotix.Forms.ShellControls.DragData((Prinotix.Forms.ShellControls.ShellTreeNode)null, items, true);
					// The built DragData is placed on the data object so the handler and the later
					// drop use the same item list.
					e.Data.SetData(dragData);
					base.DragDropHandler = ListViewDragDropHandler.GetDragDropHandler(mainFormBase, this, mainFormBase.CurrentCategory, dragData);
				}
			}
		}
		// Copy is shown only when a handler exists, whether it came from this drop or was set
		// earlier.
		if (base.DragDropHandler != null)
		{
			e.Effect = DragDropEffects.Copy;
		}
		else
		{
			e.Effect = DragDropEffects.None;
		}
	}

	protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
	{
		// A cancelled drag clears the row-drag state and the mark.
		if (ListViewDragDropHandler.IsDropCancel(e))
		{
			e.Action = DragAction.Cancel;
			ResetDragDrop();
		}
		base.OnQueryContinueDrag(e);
	}

	protected override void OnItemDrag(ItemDragEventArgs e)
	{
		// Row-reorder tracking starts only when there are at least two items to reorder.
		if (base.Items.Count > 1)
		{
			IsRowDragInProgress = true;
			Insertion.Index = -1;
		}
		base.OnItemDrag(e);
	}

	protected override void OnDragOver(DragEventArgs e)
	{
		// Hovering a selected item (one being dragged) or empty space clears the mark. Each change
		// invalidates so the line moves.
		if (IsRowDragInProgress && !Insertion.Color.IsEmpty)
		{
			Point pt = PointToClient(new Point(e.X, e.Y));
			ListViewItem itemAt = GetItemAt(pt.X, pt.Y);
			if (itemAt != null && !itemAt.Selected)
			{
				Insertion.Index = itemAt.Index;
				e.Effect = DragDropEffects.Move;
			}
			else
			{
				Insertion.Index = -1;
				e.Effect = DragDropEffects.None;
			}
			Invalidate();
		}
		// With no handler the effect becomes None, overriding the Move set above.
		if (base.DragDropHandler == null)
		{
			e.Effect = DragDropEffects.None;
			return;
		}
		base.OnDragOver(e);
	}

	protected override void OnDragLeave(EventArgs e)
	{
		Insertion.Index = -1;
		Invalidate();
		base.OnDragLeave(e);
	}

	protected override void OnDragDrop(DragEventArgs e)
	{
		base.OnDragDrop(e);
		ResetDragDrop();
	}

	private void ResetDragDrop()
	{
		IsRowDragInProgress = false;
		Insertion.Index = -1;
		Invalidate();
	}

	/// <summary>
	/// The drop targets ParentItem, not the hovered item, and the handler is cleared afterwards so
	/// the next drag builds its own.
	/// </summary>
	protected override void ListDragDrop(object sender, DragEventArgs e)
	{
		base.DragDropHandler?.DragToTargetItem(DragAction.Drop, ParentItem);
		ResetDragDropHandler();
	}

	protected override void WndProc(ref Message m)
	{
		switch (m.Msg)
		{
		// These messages go straight to the base handler.
		case 5:
		case 70:
		case 71:
		case 131:
		case 132:
			base.WndProc(ref m);
			break;
		case 15:
			// Base painting runs first so the insertion line is drawn on top of it.
			base.WndProc(ref m);
			DrawInsertionLine();
			break;
		case 513:
		{
			Point point = PointToClient(Control.MousePosition);
			ListItemBase listItemBase = HitTest(point).Item as ListItemBase;
			// A click on a selected item whose controls have an active control is consumed here
			// and raised directly as OnMouseClick, so the default list-view handling does not run.
			if (listItemBase is ListItemBase listItemWithControls && listItemWithControls.ItemControls.GetActiveControl(true) != null && listItemBase.Selected)
			{
				m.Result = IntPtr.Zero;
				MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0);
				OnMouseClick(e);
			}
			else
			{
				base.WndProc(ref m);
			}
			break;
		}
		default:
			base.WndProc(ref m);
			break;
		}
	}
}
