/*
 * Keeps per-category view state for a shell list view so that switching categories can bring back
 * the earlier look. The constructor takes a tree view and records the sort of that tree's list.
 * SaveSettings copies the current node, view mode, image size, selection and sort out of a list
 * view. RestoreSettings later pushes these back into a list view, adjusts its columns for the tree
 * type and navigates. UpdateCurrentNode replaces the stored node and drops the stored selection,
 * so the next restore lands on that node with nothing selected.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Forms.ShellControls;
using Prinotix.Classes;

namespace Prinotix.Manager
{
	internal class CategoryInfo
	{
		/// <summary>
		/// Item positions captured by SaveSettings and reselected by index, so they only line up if
		/// the restored list has the same item order as when it was saved.
		/// </summary>
		private int[] selectedIndexes;

		/// <summary>
		/// Sort state kept between save and restore; RestoreSettings overwrites it with slot order
		/// when a material editor library node is selected.
		/// </summary>
		private ListColumnType sortColumnType;
		private SortOrder sortOrder;

		#region Field
		public ListViewType ListViewType { get; set; }

		/// <summary>파일 리스트의 이미지 사이즈</summary>
		public int ImageSize;
		#endregion

		public CategoryInfo(TreeviewAsset treeView)
		{
			TreeView = treeView;
			NodeCurrent = null;
			ListViewType = ListViewType.Tile;
			ImageSize = 150;

			selectedIndexes = new int[0];

			SaveSorting(treeView.ListView);
		}

		#region Store settings
		public void SaveSettings(ShellListView listView)
		{
			// Nothing is saved when the list has no tree or an empty tree, so IsInitialized stays
			// false and RestoreSettings may fall back to history navigation.
			if (listView.TreeView == null || listView.TreeView.Nodes.Count < 1)
			{
				return;
			}

			NodeCurrent = listView.CurrentNode;
			ListViewType = listView.View;
			ImageSize = listView.ImageSize;

			if (listView.SelectedIndices.Count > 0)
			{
				selectedIndexes = listView.SelectedIndices.Cast<int>().ToArray();
			}
			else
			{
				selectedIndexes = new int[0];
			}

			IsInitialized = true;
			SaveSorting(listView);
		}

		public void UpdateCurrentNode(ShellTreeNode node)
		{
			// Clearing the tree selection and the stored indexes means the next RestoreSettings
			// navigates to this node with no items reselected.
			TreeView.SelectedNode = null;
			NodeCurrent = node;
			selectedIndexes = new int[0];
		}
		#endregion

		#region Restore settings
		public void RestoreSettings(ShellListView listView)
		{
			listView.TreeView = TreeView;

			listView.ClearItems();

			listView.View = ListViewType;
			listView.ImageSize = ImageSize;

			ListViewColumn column;
			// Material editor library trees get a hidden, zero-width slot column to sort by, and
			// other trees have that column removed again.
			if (TreeView.Type == TreeViewType.MaterialEditorLibrary)
			{
				if (!listView.Columns.ContainsKey(ListColumnType.MaterialEditorSlots.ToString()))
				{
					column = new ListViewColumn(listView)
					{
						ColumnType = ListColumnType.MaterialEditorSlots,
						Name = ListColumnType.MaterialEditorSlots.ToString(),
						Visible = false,
						Width = 0,
					};
					listView.Columns.Add(column);
				}
				else
				{
					column = (ListViewColumn)listView.Columns[ListColumnType.MaterialEditorSlots.ToString()];
				}
				// With a library node selected, ascending slot order replaces whatever sort was
				// saved.
				if (TreeView.SelectedNode is MaterialEditorLibrary)
				{
					sortColumnType = ListColumnType.MaterialEditorSlots;
					sortOrder = SortOrder.Ascending;
				}
			}
			else
			{
				if (listView.Columns.ContainsKey(ListColumnType.MaterialEditorSlots.ToString()))
				{
					listView.Columns.RemoveByKey(ListColumnType.MaterialEditorSlots.ToString());
				}
			}

			listView.SortByColumnType(sortColumnType, sortOrder);

			foreach (ListViewColumn listViewColumn in listView.Columns)
			{
				switch (listViewColumn.ColumnType)
				{
					case ListColumnType.Name:
						break;
					case ListColumnType.Size:
					case ListColumnType.TimeAccessed:
						// Size and access-time columns are hidden only for the material editor
						// library tree and shown for every other type.
						listViewColumn.Visible = TreeView.Type != TreeViewType.MaterialEditorLibrary;
						break;
					case ListColumnType.TypeName:
						break;
					case ListColumnType.DateCreated:
						break;
					case ListColumnType.DateModified:
						break;
					case ListColumnType.MaterialEditorSlots:
						break;
					default:
						break;
				}
			}

			listView.FilterType = TreeView.Type;

			// A stored node takes priority; the history's last path is used only if settings were
			// never saved and that path is not empty.
			if (NodeCurrent != null)
			{
				listView.Navigate(NodeCurrent, true);
			}
			else if (!IsInitialized && !string.IsNullOrEmpty(TreeView.History.LastPath.FullPath))
			{
				TreeView.History.HistoryNavigate(listView, TreeView.History.LastPath, false);
			}

			// Indexes beyond the rebuilt item count are skipped. Only the item whose index equals
			// the last saved index is scrolled into view, e.g. saved {2, 7, 4} scrolls to item 4.
			foreach (var index in selectedIndexes)
			{
				if (listView.Items.Count <= index)
					continue;
				listView.Items[index].Selected = true;
				if (index == selectedIndexes[selectedIndexes.Length - 1])
				{
					listView.Items[index].EnsureVisible();
				}
			}
		}
		#endregion

		#region Backup current sorting
		/// <summary>
		/// Backups the current sorting.
		/// </summary>
		/// <param name="listView">ListView to use.</param>
		private void SaveSorting(ShellListView listView)
		{
			if (listView == null) return;

			// With no sort column the default is Name ascending.
			if (listView.SortColumn != null)
			{
				sortColumnType = TreeView.ListView.SortColumn.ColumnType;
				sortOrder = listView.Sorting;
			}
			else
			{
				sortColumnType = ListColumnType.Name;
				sortOrder = SortOrder.Ascending;
			}
		}
		#endregion

		public readonly TreeviewAsset TreeView;

		public ShellTreeNode NodeCurrent { get; private set; }

		public bool IsInitialized { get; private set; }

		public override string ToString()
		{
			return string.Format("[{0}: {1}]", base.ToString(), TreeView.Type);
		}
	}
}
