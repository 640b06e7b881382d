/*
 * Defines list-view column headers whose type fixes their width, header text and the way items are
 * sorted, together with the comparers that do that sorting. Setting ListViewColumn.ColumnType runs
 * Initialize, which sets the width and then the text. Once the column sits in a ListViewBase, it
 * also refreshes every item's cell for that column. ListViewComparer adapts WinForms item
 * comparisons to ListItemsComparer, which picks a strategy: typed item or shell data for data
 * columns, sub-item text for other columns, and name sort keys or logical name order as the
 * tie-breaker. Each strategy applies the sort direction itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using static Prinotix.Forms.WinApi.Shell32;
using static Prinotix.Forms.WinApi.User32;
using Prinotix.IO;
using GUID = System.Guid;

namespace Prinotix.Manager.ShellControls
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("46D8DD31-3972-4370-97DB-80C4D262CE66")]
	[DefaultEvent("ColumnAdded")]
	public sealed partial class ListViewColumn : ColumnHeader
	{
		/// <summary>
		/// Raised by ShowColumn only when it actually appends the column to its list's Columns, not
		/// when a column already there is refitted.
		/// </summary>
		public event EventHandler ColumnAdded;
		public event EventHandler ColumnRemoved;

		/// <summary>
		/// Starts true, so a new column counts as visible until Visible is set to false.
		/// </summary>
		private bool _visible = true;
		private ListColumnType _columnType;

		/// <summary>
		/// Designer constructor: with no parent, the ColumnType setter stops after Initialize, and
		/// UnDefined leaves width and text unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public ListViewColumn()
		{
			ColumnType = ListColumnType.UnDefined;
		}

		public ListViewColumn(ListViewBase parent) : this(parent, ListColumnType.UnDefined)
		{
		}

		/// <summary>
		/// Only stores the parent and does not add the column to its Columns, so for a new column
		/// Index is -1 and the ColumnType setter skips the item refresh.
		/// </summary>
		public ListViewColumn(ListViewBase parent, ListColumnType type)
		{
			ListView = parent;
			ColumnType = type;
		}

		public ListColumnType ColumnType
		{
			get { return _columnType; }
			// The new type is stored and applied first, even when the column has no list yet. A
			// missing typed parent is taken from the base header's ListView. Index < 0 means the
			// column is in no Columns collection yet. Otherwise every item's text for this column
			// is rebuilt, and in List view its image key is added again.
			set
			{
				_columnType = value;
				Initialize();

				if (ListView == null)
				{
					if (base.ListView == null)
						return;
					ListView = (ListViewBase)base.ListView;
				}

				if (Index < 0) return;

				for (int j = 0; j < ListView.Items.Count; j++)
				{
					ListItemBase listItem = (ListItemBase)ListView.Items[j];
					ListView.SetItemText(listItem, this);

					if (ListView.View == ListViewType.List)
					{
						ListView.AddImageKeyItem(listItem);
					}
				}
			}
		}


		[Category("Behavior")]
		[Description("Gets or sets whether the column is currently visible in the parent ExpList (all columns are always visible in design mode)")]
		[DefaultValue(true)]
		public bool Visible
		{
			get { return _visible; }
			set
			{
				// In design mode only the flag is stored. The column width and membership are
				// changed only at runtime.
				if (CustomControls.IsInDesignMode())
				{
					_visible = value;
					return;
				}

				_visible = value;
				// At runtime ShowColumn runs only when the width disagrees with the new flag.
				// Example: Visible = false on a 300-wide column sets Width to 0 and refits, and
				// setting false again only stores the flag.
				if (value)
				{
					if (Width == 0)
						ShowColumn(_visible);
				}
				else
				{
					if (Width != 0)
						ShowColumn(_visible);
				}
			}
		}

		/// <summary>
		/// Gets or sets an ExpListItemSorter to use as a sorter
		/// </summary>
		[DefaultValue(null), Browsable(false)]
		public IComparer<ListItemBase> ExpListItemSorter { get; set; }

		/// <summary>Whether the column is hidden: switched off, or shrunk to no width.</summary>
		[Browsable(false)]
		public bool Hidden => !Visible || Width == 0;

		/// <summary>
		/// Sets both the header Text and the column Name from the type as mapped by Known; Shell
		/// and Database share "Name". Types with no case here keep their current text and name.
		/// </summary>
		internal void SetText()
		{
			switch (Known(_columnType))
			{
				case ListColumnType.Shell:
					Text = Name = "Name";
					break;
				case ListColumnType.Database:
					Text = Name = "Name";
					break;
				case ListColumnType.Path:
					Text = Name = "Path";
					break;
				case ListColumnType.Folder:
					Text = Name = "Folder";
					break;
				case ListColumnType.FileType:
					Text = Name = "Type";
					break;
				case ListColumnType.FileSize:
					Text = Name = "Size";
					break;
				case ListColumnType.ModifiedDate:
					Text = Name = "Modified";
					break;
				case ListColumnType.CreatedDate:
					Text = Name = "Created";
					break;
			}
		}

		/// <summary>
		/// Typed parent list, kept apart from the base header's ListView; the ColumnType setter and
		/// ShowColumn fill it from base.ListView on first use.
		/// </summary>
		private ListViewBase ListView { get; set; }

		/// <summary>
		/// Sets the default width, plus alignment for some types, from the type as mapped by Known,
		/// then the header text through SetText.
		/// </summary>
		private void Initialize()
		{
			switch (Known(_columnType))
			{
				case ListColumnType.Database:
				case ListColumnType.Shell:
					Width = 300;
					break;
				case ListColumnType.Path:
				case ListColumnType.PATH:
					Width = 300;
					break;
				case ListColumnType.Folder:
					Width = 300;
					break;
				case ListColumnType.FileType:
					Width = 50;
					break;
				case ListColumnType.FileSize:
					Width = 50;
					TextAlign = HorizontalAlignment.Left;
					break;
				case ListColumnType.ModifiedDate:
					Width = 85;
					break;
				case ListColumnType.CreatedDate:
					Width = 85;
					break;
				case ListColumnType.MediaDuration:
				case ListColumnType.MediaHeight:
				case ListColumnType.MediaWidth:
					// The text is cleared here and SetText has no case for these types, so their
					// header stays blank.
					Text = "";
					Width = 60;
					break;
				case ListColumnType.NumVerts:
					Width = 50;
					TextAlign = HorizontalAlignment.Center;
					break;
				case ListColumnType.UnDefined:
				// The renamers' name, file and status columns, whose widths they set themselves.
				case ListColumnType.CONTROL:
				case ListColumnType.STATUS:
				case ListColumnType.File:
				case ListColumnType.Status:
					break;
				default:
					// A new ListColumnType value needs a case here, or setting it as ColumnType
					// throws.
					throw new ArgumentOutOfRangeException();
			}
			SetText();
		}

		private void OnColumnAdded(EventArgs e)
		{
			ColumnAdded?.Invoke(this, e);
		}

		private void OnColumnRemoved(EventArgs e)
		{
			ColumnRemoved?.Invoke(this, e);
		}

		/// <summary>
		/// Showing adds the column to Columns and raises ColumnAdded only if it is not there yet,
		/// then always refits with FitColumns(false). Hiding only sets the width to zero, leaving
		/// the column in Columns, and refits when the column is there.
		/// </summary>
		private void ShowColumn(bool show)
		{
			if (ListView == null)
			{
				if (base.ListView == null)
					return;
				// When no parent was stored, the base ListView must be a ShellListView, or this
				// cast throws InvalidCastException.
				ListView = (ShellListView)base.ListView;
			}

			if (show)
			{
				if (ListView.Columns.Contains(this))
				{
					ListView.FitColumns(false);
					return;
				}
				ListView.Columns.Add(this);
				OnColumnAdded(EventArgs.Empty);
				ListView.FitColumns(false);
			}
			else
			{
				Width = 0;
				if (ListView.Columns.Contains(this))
					ListView.FitColumns(false);
			}
		}
	}


#pragma warning disable CS0659
	/// <summary>
	/// Class is used for sorting of listview items.
	/// </summary>
	public class ListViewComparer : System.Collections.IComparer, IComparer<ListViewItem>
#pragma warning restore CS0659
	{
		private IComparer<ListItemBase> GenericComparer { get; set; }
		public ListViewComparer(ListViewColumn column, SortOrder sortOrder)
		{
			GenericComparer = new ListItemsComparer(column, sortOrder);
		}
		/// <summary>
		/// Both overloads cast to ListItemBase, so every sorted item must be one or the cast
		/// throws; a null passes the cast and ListItemsComparer orders it.
		/// </summary>
		public virtual int Compare(object x, object y)
		{
			ListItemBase listItemX = (ListItemBase)x;
			ListItemBase listItemY = (ListItemBase)y;

			return GenericComparer.Compare(listItemX, listItemY);
		}

		public int Compare(ListViewItem x, ListViewItem y)
		{
			ListItemBase listItemX = (ListItemBase)x;
			ListItemBase listItemY = (ListItemBase)y;

			return GenericComparer.Compare(listItemX, listItemY);
		}

		public override string ToString()
		{
			return GenericComparer?.ToString() ?? base.ToString();
		}
	}

	/// <summary>
	/// A class for comparing <see cref="ListItemBase"/>s, which orders items 
	/// for listing in a <see cref="ListViewComparer"/>
	/// </summary>
	public class ListItemsComparer : IComparer<ListItemBase>
	{
		private readonly ListViewColumn column;
		private readonly SortOrder sortOrder;

		public ListItemsComparer(ListViewColumn column, SortOrder sortOrder)
		{
			this.column = column;
			this.sortOrder = sortOrder;
		}

		/// <summary>
		/// A null column makes every pair equal. A null item sorts before any other in both
		/// directions, since these returns ignore sortOrder.
		/// </summary>
		public int Compare(ListItemBase listItemX, ListItemBase listItemY)
		{
			if (column == null)
				return 0;

			if (listItemX == listItemY)
				return 0;

			if (listItemX == null)
				return -1;

			if (listItemY == null)
				return 1;

			// Data columns, and any column not placed in a list (Index -1), are compared from item
			// data by Compare(ListColumnType, ...) instead of sub-item text.
			if (column.Index < 0 || IsDataColumn(column.ColumnType))
				return Compare(column.ColumnType, listItemX, listItemY);

			// When either item lacks a sub-item at this index, the one that has it goes first in
			// both directions. For example, X having it and Y not gives cntX 1, cntY 0 and a
			// result of -1. When both lack it, names decide.
			if (listItemX.SubItems.Count <= column.Index || listItemY.SubItems.Count <= column.Index)
			{
				// This handles cases where we can not compare by the subitem column being missing on the current item
				int cntX = listItemX.SubItems.Count > column.Index ? 1 : 0;
				int cntY = listItemY.SubItems.Count > column.Index ? 1 : 0;
				if (cntX != cntY)
					return cntY - cntX;

				return SortByFileName(listItemX, listItemY);
			}

			string strX = listItemX.SubItems[column.Index].Text;
			string strY = listItemY.SubItems[column.Index].Text;

			if (strX == strY)
				return SortByFileName(listItemX, listItemY);

			// We don't want to have cases where the same sub-item in an empty node
			// would have differing sort orders based on date, size, etc
			if (string.IsNullOrWhiteSpace(strX) && !string.IsNullOrWhiteSpace(strY))
			{
				// Blank text sorts after any non-blank text when ascending and before it when
				// descending, so blanks act as the largest value.
				if (sortOrder == SortOrder.Ascending) return 1;
				return -1;
			}

			if (string.IsNullOrWhiteSpace(strY) && !string.IsNullOrWhiteSpace(strX))
			{
				if (sortOrder == SortOrder.Ascending) return -1;
				return 1;
			}

			switch (column.ColumnType)
			{
				// Durations are parsed as DateTime in the current culture, and equal values fall
				// back to names. If either string fails to parse, the pair counts as equal.
				case ListColumnType.MediaDuration:
					DateTime dateX;
					DateTime dateY;
					if (DateTime.TryParse(strX, out dateX) && DateTime.TryParse(strY, out dateY))
					{
						if (dateX == dateY)
							return SortByFileName(listItemX, listItemY);

						if (sortOrder == SortOrder.Ascending)
							return DateTime.Compare(dateX, dateY);
						return DateTime.Compare(dateY, dateX);
					}
					return 0;
				case ListColumnType.MediaHeight:
					try
					{
						double sizeInBytesDiff = Convert.ToDouble(strX) - Convert.ToDouble(strY);
						if (sortOrder == SortOrder.Ascending)
						{
							if (sizeInBytesDiff >= 0)
								return 1;
							return -1;
						}

						if (sizeInBytesDiff >= 0)
							return -1;
						return 1;
					}
					catch
					{
						return 0;
					}
			}

			if (strX == strY)
			{
				strX = listItemX.Text;
				strY = listItemY.Text;
			}
			// Every other column type compares sub-item text through CompareByName: logical order,
			// with Index as the tie-breaker.
			return CompareByName(strX, strY, listItemX.Index, listItemY.Index);
		}

		private int SortByFileName(ListItemBase listItemX, ListItemBase listItemY)
		{
			return CompareItemNames(listItemX, listItemY);
		}

		/// <summary>
		/// GetNameSortKey also returns the name text. If either side has no key, that text is
		/// compared instead. Equal texts are equal before any key check. Otherwise keys are
		/// compared byte by byte, equal keys are ordered by Index, and the result is negated for
		/// Descending.
		/// </summary>
		private int CompareItemNames(ListItemBase listItemX, ListItemBase listItemY)
		{
			byte[] keyX = listItemX.GetNameSortKey(out string strX);
			byte[] keyY = listItemY.GetNameSortKey(out string strY);

			if (keyX == null || keyY == null)
			{
				// Fallback path (drives, control panel, stripped-down shells)
				return CompareByName(strX, strY, listItemX.Index, listItemY.Index);
			}

			if (strX == strY)
				return 0;

			int nativeCompare = NameSortKey.Compare(keyX, keyY);

			// Tie-breaker (same key, different case/punctuation)
			if (nativeCompare == 0)
				nativeCompare = listItemX.Index.CompareTo(listItemY.Index);

			return sortOrder == SortOrder.Descending ? -nativeCompare : nativeCompare;
		}

		public override string ToString()
		{
			return $"{column} {sortOrder}";
		}

		/// <summary>
		/// The eight types listed here are sorted from item data rather than sub-item text, and
		/// each has a case in Compare(ListColumnType, ...).
		/// </summary>
		internal static bool IsDataColumn(ListColumnType type)
		{
			switch (ListViewColumn.Known(type))
			{
				case ListColumnType.Shell:
				case ListColumnType.Database:
				case ListColumnType.FileSize:
				case ListColumnType.FileType:
				case ListColumnType.ModifiedDate:
				case ListColumnType.CreatedDate:
				case ListColumnType.Path:
				case ListColumnType.Folder:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Marks the three types whose values come from the item's loaded shell data, the ones
		/// Compare hands to CompareShellValue.
		/// </summary>
		internal static bool IsShellColumn(ListColumnType type)
		{
			switch (ListViewColumn.Known(type))
			{
				case ListColumnType.FileSize:
				case ListColumnType.ModifiedDate:
				case ListColumnType.CreatedDate:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Reads a nullable value from each item's LoadedShell. An item with no shell data or a
		/// null value goes after one that has a value, in both directions. If both values are
		/// missing or equal, names decide. Example: sizes 10 and 20 give -1 ascending and 1
		/// descending.
		/// </summary>
		private int CompareShellValue<T>(ListItemBase listItemX, ListItemBase listItemY, Func<IO.ShellData, T?> getValue)
			where T : struct, IComparable<T>
		{
			IO.ShellData shellX = listItemX.LoadedShell;
			IO.ShellData shellY = listItemY.LoadedShell;

			T? valueX = shellX == null ? null : getValue(shellX);
			T? valueY = shellY == null ? null : getValue(shellY);

			if (valueX == null || valueY == null)
			{
				// Fall back to names if unavailable and push anything with missing data to the end of the sort
				if (valueX.HasValue != valueY.HasValue)
				{
					return valueX == null ? 1 : -1;
				}

				return SortByFileName(listItemX, listItemY);
			}

			int result = valueX.Value.CompareTo(valueY.Value);
			if (result == 0)
				return SortByFileName(listItemX, listItemY);

			return sortOrder == SortOrder.Descending ? -result : result;
		}

		/// <summary>
		/// Maps DateTime.MinValue, the default of a DateTime, to null so CompareShellValue treats
		/// that date as missing.
		/// </summary>
		private static DateTime? ValidDate(DateTime date)
		{
			return date <= DateTime.MinValue ? (DateTime?)null : date;
		}

		/// <summary>
		/// Database and Path use logical order on the file-name part or the whole Name. FileType
		/// uses culture order on extensions, with names breaking ties. Folder compares directory
		/// names and falls back to item Text when both items share a directory.
		/// </summary>
		private int Compare(ListColumnType columnType, ListItemBase listItemX, ListItemBase listItemY)
		{
			switch (ListViewColumn.Known(columnType))
			{
				case ListColumnType.UnDefined:
					return 0;
				case ListColumnType.Shell:
					return CompareItemNames(listItemX, listItemY);
				case ListColumnType.Database:
					return CompareByName(AssetPath.GetFileName(listItemX.Name), AssetPath.GetFileName(listItemY.Name), listItemX.Index, listItemY.Index);
				case ListColumnType.FileType:
					var extX = AssetPath.GetExtension(listItemX.Name);
					var extY = AssetPath.GetExtension(listItemY.Name);
					if (extX == extY) return SortByFileName(listItemX, listItemY);
					return Compare(extX, extY);
				case ListColumnType.FileSize:
					return CompareShellValue(listItemX, listItemY, shell => (ulong?)shell.Size);
				case ListColumnType.ModifiedDate:
					return CompareShellValue(listItemX, listItemY, shell => ValidDate(shell.Modified));
				case ListColumnType.CreatedDate:
					return CompareShellValue(listItemX, listItemY, shell => ValidDate(shell.Created));
				case ListColumnType.Path:
					return CompareByName(listItemX.Name, listItemY.Name, listItemX.Index, listItemY.Index);
				case ListColumnType.Folder:
					var folderX = AssetPath.GetDirectoryName(listItemX.Name);
					var folderY = AssetPath.GetDirectoryName(listItemY.Name);
					if (folderX == folderY)
					{
						folderX = listItemX.Text;
						folderY = listItemY.Text;
					}
					return CompareByName(folderX, folderY, listItemX.Index, listItemY.Index);
				// An unknown type is logged and returns 1, which orders X after Y.
				default:
					string message = $"Invalid Column Type {columnType}";
					Proxy.Logging.Instance.Error(message);
					return 1;
			}
		}

		/// <summary>
		/// Culture-aware comparison used for extensions. Blank strings follow the same rule as
		/// blank sub-item text, and Descending swaps the arguments rather than negating.
		/// </summary>
		private int Compare(string stringX, string stringY)
		{
			if (stringX == stringY)
				return 0;

			// Keep the empty sub-items together in the same sort order so the user can't 
			// toggle directions per item
			if (string.IsNullOrWhiteSpace(stringX) & !string.IsNullOrWhiteSpace(stringY))
			{
				if (sortOrder == SortOrder.Ascending) return 1;
				return -1;
			}

			if (string.IsNullOrWhiteSpace(stringY) & !string.IsNullOrWhiteSpace(stringX))
			{
				if (sortOrder == SortOrder.Ascending) return -1;
				return 1;
			}

			if (sortOrder == SortOrder.Ascending)
				return string.Compare(stringX, stringY, StringComparison.CurrentCulture);
			return string.Compare(stringY, stringX, StringComparison.CurrentCulture);
		}

		/// <summary>
		/// Logical order as StrCmpLogicalW gives it, with digits compared as numbers, so "file2"
		/// sorts before "file10". Identical strings are equal; otherwise a tie goes to Index, and
		/// Descending negates the result.
		/// </summary>
		private int CompareByName(string stringX, string stringY, int idxA, int idxB)
		{
			if (stringX == stringY)
				return 0;

			int result = Prinotix.Forms.WinApi.User32.NativeMethods.StrCmpLogicalW(stringX, stringY);
			if (result == 0)
				result = idxA.CompareTo(idxB);
			if (sortOrder == SortOrder.Descending)
				return -result;
			return result;
		}
	}
}
