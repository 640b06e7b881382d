/*
 * Helpers for the main asset-manager form. The search and filter wrappers unfreeze the file list
 * once a search or filter ends. The recent-items methods insert selected assets into the recent
 * folder through the database and renumber or prune its rows. IFL frame paths are resolved against
 * disk and a database search. Related-asset lists stored as comma-joined columns are reordered.
 * Library folders named in an ini file are registered by simulating file drops on the category
 * tree.
 */
using Autodesk.Max;
using Prinotix.Asset;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.WinApi;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Settings;
using VelroRen.Core;
using VelroRen.Core.Helpers;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Tables = VelroRen.Core.Types.Tables;
namespace Prinotix.Manager;

public sealed partial class MainForm : MainFormBase
{
	/// <summary>
	/// This wrapper and the three other ResumeList wrappers below only unfreeze the list; they
	/// differ only in name.
	/// </summary>
	private void ResumeListAfterSearch()
	{
		UnfreezeListForSearch();
	}

	private void ResumeListAfterSearchCancel()
	{
		UnfreezeListForSearch();
	}

	/// <summary>
	/// Checks a path match before the database id, so an item can count as updated even when its
	/// ItemData is not initialised. Null sets count as no match.
	/// </summary>
	internal static bool IsItemUpdated(ListItemBase item, HashSet<long> updatedIds, HashSet<string> updatedPaths = null)
	{
		if (item != null && updatedPaths?.Contains(item.Name) == true)
		{
			return true;
		}

		// Only initialised database-backed items are looked up by DbIndex; any other item returns
		// false here.
		if (item is IDataBaseItem dataBaseItem && item.ItemData.IsInit)
		{
			return updatedIds?.Contains(dataBaseItem.DbIndex) ?? false;
		}

		return false;
	}

	/// <summary>
	/// Walks the tree depth first and lazily, yielding AiFavorites nodes in tree order. It does not
	/// descend into an AiFavorites node, so nested ones under it are never returned.
	/// </summary>
	internal static IEnumerable<ShellTreeNode> GetAiFavoritesNodes(TreeNodeCollection nodes)
	{
		foreach (TreeNode node in nodes)
		{
			if (node is AiFavorites aiFavorites)
			{
				yield return aiFavorites;
			}
			else
			{
				foreach (ShellTreeNode childNode in GetAiFavoritesNodes(node.Nodes))
				{
					yield return childNode;
				}
			}
		}
	}

	private static readonly HashSet<string> _reportedMissingLanguages = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Keeps the frame order and count from the IFL file, replacing each path by a found copy
	/// matched on bare file name. For example, a missing a\f1.jpg that the search finds as b\f1.jpg
	/// resolves to b\f1.jpg.
	/// </summary>
	internal static List<string> ResolveIflFrameFiles(string iflFileName)
	{
		List<string> frameFiles = IflFileManager.GetFrameFiles(iflFileName);
		List<string> backupFiles = new List<string>();
		Dictionary<string, string> existAssets = new Dictionary<string, string>();

		foreach (string file in frameFiles)
		{
			if (System.IO.File.Exists(file))
			{
				existAssets[Path.GetFileName(file)] = file;
			}
			else
			{
				backupFiles.Add(file);
			}
		}

		// Only frames missing on disk are passed to the database search. A result sharing a file
		// name with an existing frame overwrites that entry, because both are keyed only by name.
		string[] frameAssets = MaxScript.OnSearchDataBaseAssets(backupFiles.ToArray());
		foreach (string asset in frameAssets)
		{
			string fileName = Path.GetFileName(asset);
			existAssets[fileName] = asset;
		}

		// Frames with no match anywhere keep their original, nonexistent path.
		return frameFiles.Select(file => existAssets.TryGetValue(Path.GetFileName(file), out string result) ? result : file).ToList();
	}

	/// <summary>
	/// Passing false to the UTF8Encoding constructor means no byte order mark is written.
	/// </summary>
	private static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(false);

	private static bool isCheckingSubscription = false;

	/// <summary>
	/// Materials are added to the recent folder by simulated drag-and-drop and then renumbered with
	/// SQL. Other categories are added as shortcuts by item name.
	/// </summary>
	private void AddRecentItems(ref RecentItemsContext context)
	{
		if (CurrentCategoryInfo.CatTreeView.Type == AssetCategory.Materials)
		{
			List<MatItemData> recentItems = GetMaterialItems(context.recentNode);
			MaterialCategoriesDragDropHandler materialCategoriesDragDropHandler = new MaterialCategoriesDragDropHandler(CurrentCategoryInfo.CatTreeView, (FolderBase)context.recentNode);
			// Groups selected items by their parent library, because each DragData carries a
			// single source node.
			Dictionary<IMaterialLibrary, List<ListViewItem>> dictionary = new Dictionary<IMaterialLibrary, List<ListViewItem>>();
			foreach (ListItemBase selItem in context.selItems)
			{
				MaterialListItem materialListItem = (MaterialListItem)selItem;
				long? materialDataId = base.PluginContext.DataBase?.GetMaterialDataItemID(materialListItem);
				// MatItemData is a struct, so a miss returns default with MatDbIndex 0; that zero
				// is what the next check tests.
				MatItemData matItemData = recentItems.FirstOrDefault((MatItemData itm) => itm.MaterialDataId == materialDataId.GetValueOrDefault() && materialDataId.HasValue);
				// An item already in the recents is not dropped again. Removing it from the
				// pre-drop list makes the renumbering loop treat it as new, giving it a lower
				// ListIndex so it moves ahead.
				if (matItemData.MatDbIndex != 0L)
				{
					recentItems.Remove(matItemData);
					continue;
				}
				IMaterialLibrary parentNode = materialListItem.ParentNode;
				if (!dictionary.ContainsKey(parentNode))
				{
					dictionary.Add(parentNode, new List<ListViewItem> { materialListItem });
				}
				else
				{
					dictionary[parentNode].Add(materialListItem);
				}
			}
			foreach (KeyValuePair<IMaterialLibrary, List<ListViewItem>> libraryItems in dictionary)
			{
				ShellTreeNode source = (ShellTreeNode)libraryItems.Key;
				List<ListViewItem> items = libraryItems.Value;
				// A drop is performed only when the handler accepts that group as a valid target;
				// rejected groups are silently skipped.
				DragData data = new DragData(source, items, left: true);
				DataObject dataObject = new DataObject();
				dataObject.SetData(data);
				if (materialCategoriesDragDropHandler.IsValidDropTarget(dataObject))
				{
					materialCategoriesDragDropHandler.HandleDrop(dataObject);
				}
			}
			// listIndex starts at the list count and is lowered to the smallest ListIndex found among
			// the existing entries. With indexes {4,7}, for example, listIndex becomes 4.
			int listIndex = recentItems.Count;
			foreach (MatItemData recentItem in recentItems)
			{
				if (recentItem.ListIndex < listIndex)
				{
					listIndex = (int)recentItem.ListIndex;
				}
			}
			// When the smallest index is 0, listIndex starts at -1 instead, so the first decrement
			// yields -2.
			if (listIndex == 0)
			{
				listIndex = -1;
			}
			List<MatItemData> currentItems = GetMaterialItems(context.recentNode);
			StringBuilder stringBuilder = new StringBuilder();
			// Rows missing from the pre-drop list are the newly added ones. Each gets a ListIndex
			// one lower than the previous, so the newest items sort ahead of the older entries.
			// With listIndex=4 and two new rows, they receive 3 and 2.
			foreach (MatItemData currentItem in currentItems)
			{
				if (!recentItems.Any((MatItemData itm) => itm.MatDbIndex == currentItem.MatDbIndex))
				{
					listIndex--;
					stringBuilder.AppendLine($"UPDATE {Tables.material} SET {Column.ListIndex} = {listIndex} WHERE ({Column.ID}={currentItem.MatID} );");
				}
			}
			// Every renumbering statement is sent in one batch; the builder is empty when no rows
			// are new.
			base.PluginContext.DataBase.UpdateTable(stringBuilder.ToString());
		}
		else
		{
			// Non-material categories store recents as shortcuts identified by item name.
			List<string> names = (from item in context.selItems.ToList()
				select item.Name).ToList();
			base.PluginContext.DataBase.AddShortCuts((FolderBase)context.recentNode, names);
		}
	}

	/// <summary>
	/// Returns false without touching the database when the recent folder holds at most MAX_RECENTS
	/// entries. Otherwise it returns true, even if no row qualified for deletion.
	/// </summary>
	private bool TrimRecentItems(ref RecentItemsContext context)
	{
		if (CurrentCategoryInfo.CatTreeView.Type == AssetCategory.Materials)
		{
			List<MatItemData> recentItems = GetMaterialItems(context.recentNode);
			if (recentItems.Count <= MAX_RECENTS)
			{
				return false;
			}
			IEnumerable<MaterialListItem> selItems = context.selItems.Cast<MaterialListItem>();
			List<long> materialDataIds = new List<long>();
			// Entries from position MAX_RECENTS onward, in the order GetMaterialItems returns
			// them, are deletion candidates.
			for (int i = MAX_RECENTS; i < recentItems.Count; i++)
			{
				MatItemData itemData = recentItems[i];
				// Rows with no positive parent index and rows for items in the current selection
				// are kept.
				if (itemData.ParentDbIndex <= 0 || selItems.Any((MaterialListItem item) => item.DbIndex == itemData.MatDbIndex))
				{
					continue;
				}
				materialDataIds.Add(base.PluginContext.DataBase.GetMaterialDataItemID(itemData.MatDbIndex).GetValueOrDefault());
			}
			string idList = string.Join(",", materialDataIds);
			// The DELETE runs only with a non-empty id list, since an empty IN() would be invalid
			// SQL.
			if (materialDataIds.Count > 0)
			{
				string newVal = $"DELETE FROM {Tables.material} WHERE {Column.ParentId}={((FolderBase)context.recentNode).DbIndex} " + $" AND {Column.MaterialDataId} IN({idList})";
				base.PluginContext.DataBase.UpdateTable(newVal);
			}
		}
		else
		{
			List<string> recentFiles = base.PluginContext.DataBase.GetDbService().GetItemsByCategories(new long[1] { ((FolderBase)context.recentNode).DbIndex }, Column.Index).ToList();
			if (recentFiles.Count <= MAX_RECENTS)
			{
				return false;
			}
			// Items come ordered by the Index column. After reversing, the first MAX_RECENTS are
			// kept and the rest removed; with MAX_RECENTS 10 and 13 items, three are removed.
			recentFiles.Reverse();
			List<string> range = recentFiles.GetRange(MAX_RECENTS, recentFiles.Count - MAX_RECENTS);
			base.PluginContext.DataBase.GetDbService().RemoveShortCuts(range, ((FolderBase)context.recentNode).DbIndex, false);
		}
		return true;
	}

	/// <summary>
	/// Any failure reading the file size, such as a missing file or a bad path, is treated as not
	/// large.
	/// </summary>
	internal static bool IsLargeArchive(string archivePath)
	{
		try
		{
			return new FileInfo(archivePath).Length > LargeArchiveProgressThreshold;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// With navigate false and a RefreshTreeView command, only the tree nodes are refreshed.
	/// Otherwise the full refresh command runs, and nothing happens if the command is not
	/// registered.
	/// </summary>
	private void RefreshListAfterCommand(ref SelectedItemsContext context, bool navigate = true)
	{
		AbstractCommand command = CommandManager.GetCommand(Plugin, CommandNames.RefreshList);
		if (!navigate && command is RefreshTreeView refreshTreeView)
		{
			refreshTreeView.RefreshNodes();
		}
		else
		{
			command?.Execute();
		}
	}

	private void ReloadSelectedItemsData(ref SelectedItemsContext context)
	{
		// Every selected item is cast to IDataBaseItem, so the selection must contain only
		// database-backed items.
		List<ItemData> filesItemData = base.PluginContext.DataBase.GetFilesItemData(context.selItems.Select((ListItemBase itm) => ((IDataBaseItem)itm).DbIndex), true);
		if (filesItemData == null || !filesItemData.Any())
		{
			return;
		}
		// Duplicate names, compared ignoring case, keep the first row. Selected items whose name
		// has no row keep their current data.
		Dictionary<string, ItemData> dictionary = filesItemData
			.GroupBy((ItemData dt) => dt.Name, StringComparer.OrdinalIgnoreCase)
			.ToDictionary((IGrouping<string, ItemData> g) => g.Key, (IGrouping<string, ItemData> g) => g.First(), StringComparer.OrdinalIgnoreCase);
		foreach (ListItemBase selItem in context.selItems)
		{
			if (dictionary.TryGetValue(selItem.Name, out var value))
			{
				selItem.SetItemData(value);
			}
		}
	}

	internal static List<string> GetSortedRelatedAssets(DataRow rowData, out List<string> sortIdData)
	{
		// FileDataId, ID and ListIndex hold parallel comma-separated lists; element i of
		// each describes the same related asset, so all three must have the same count or the
		// indexing below throws.
		List<string> relatedAssets = rowData.Field<string>(Column.FileDataId).Split(',').ToList();
		sortIdData = rowData.Field<string>(Column.ID).Split(',').ToList();
		string listIndexText = rowData.Field<string>(Column.ListIndex);
		List<string> listIndexes = listIndexText.Split(',').ToList();
		// Descending order followed by Reverse gives ascending numeric order. The DataTable sort
		// runs only when the stored order differs from it.
		List<string> sortedIndexes = (from x in listIndexes.OrderByDescending((string color) => int.Parse(color))
			select x).ToList();
		sortedIndexes.Reverse();
		if (!listIndexes.SequenceEqual(sortedIndexes))
		{
			List<string> listIndexValues = listIndexText.Split(',').ToList();
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("ListIndex", typeof(int));
			dataTable.Columns.Add("ID");
			dataTable.Columns.Add("FileDataId");
			for (int i = 0; i < relatedAssets.Count; i++)
			{
				object[] values = new object[3] { int.Parse(listIndexValues[i]), sortIdData[i], relatedAssets[i] };
				dataTable.Rows.Add(values);
			}
			DataView defaultView = dataTable.DefaultView;
			dataTable.Dispose();
			// The ListIndex column is typed as int, so the values sort numerically and "9" orders
			// before "10".
			defaultView.Sort = $"{Column.ListIndex} ASC";
			dataTable = defaultView.ToTable();
			// The rows are read back by the column names added above.
			relatedAssets = dataTable.Rows.OfType<DataRow>().Select((DataRow dr) => dr.Field<string>(Column.FileDataId)).ToList();
			sortIdData = dataTable.Rows.OfType<DataRow>().Select((DataRow dr) => dr.Field<string>(Column.ID)).ToList();
			dataTable.Dispose();
			defaultView.Dispose();
		}
		return relatedAssets;
	}

	/// <summary>
	/// Equality and hashing use only MatID and MatDbIndex; MaterialDataId, ParentDbIndex and
	/// ListIndex are ignored.
	/// </summary>
	private struct MatItemData : IEquatable<MatItemData>
	{
		public long MatID;

		public long MaterialDataId;

		public long MatDbIndex;

		public long ParentDbIndex;

		public long ListIndex;

		public bool Equals(MatItemData other)
		{
			if (MatID == other.MatID)
			{
				return MatDbIndex == other.MatDbIndex;
			}
			return false;
		}

		public override bool Equals(object obj)
		{
			if (obj is MatItemData other)
			{
				return Equals(other);
			}
			return false;
		}

		/// <summary>
		/// Multiplying by the prime 397 before XOR makes swapped field values hash differently.
		/// </summary>
		public override int GetHashCode()
		{
			return MatID.GetHashCode() * 397 ^ MatDbIndex.GetHashCode();
		}
	}

	/// <summary>
	/// Unlike ResetSearchState, this also unfreezes the list.
	/// </summary>
	private void EndSearch()
	{
		ExplorerNavigationPanel.SearchButton.Checked = false;
		StatusDataPanel.ResetProgress();
		UnfreezeListForSearch();
	}

	private void ClearExplorerList()
	{
		ExplorerFilesList.ClearItems();
	}

	private void ResetSearchState()
	{
		ExplorerNavigationPanel.SearchButton.Checked = false;
		StatusDataPanel.ResetProgress();
	}

	private void ResumeListAfterFilter()
	{
		UnfreezeListForSearch();
	}

	private void ResumeListAfterFilterCancel()
	{
		UnfreezeListForSearch();
	}

	/// <summary>
	/// Detaches the handler so that reopening the menu does not attach it twice.
	/// </summary>
	private void ModelDropMenuClosed(object s, EventArgs e)
	{
		ModelDropMenu.Notification -= this.ModelDropMenu_Notification;
	}

	/// <summary>
	/// Keys are compared ignoring case, so ".JPG" and ".jpg" share one cached size.
	/// </summary>
	private static readonly ConcurrentDictionary<string, System.Drawing.Size> _extensionTextSizeCache = new ConcurrentDictionary<string, System.Drawing.Size>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// The plugin's enum value, as an integer, is sent as both the product and from_demo query
	/// values.
	/// </summary>
	private void OpenProductInfo(object s, EventArgs e)
	{
		Helpers.OpenUrl(WebInfo.ProductInfo + "?product=" + ((int)Plugin).ToString() + "&from_demo=" + ((int)Plugin).ToString());
	}

	private void OnLanguageChanged(object s, EventArgs e)
	{
		this.ApplyLocalization();
	}

	private sealed class GalleryUpscaleTarget
	{
		public MaterialListItem Item;
		public string OutputFile;
		public int CustAttrib;
		public string Renderer;
		public byte[] StoredOriginalJpeg;
		public bool DiskSource;
		public TreeDataBase.MaterialPreviewStamp PreviewStamp;
	}

	/// <summary>
	/// Compares FileFindData objects and strings by path, ignoring case, so a string can equal a
	/// FileFindData with the same path.
	/// </summary>
	private class FilePathEqualityComparer : IEqualityComparer<object>
	{
		public bool Equals(object x, object y)
		{
			// Two nulls are equal; a null and a non-null are not.
			if (x == null || y == null)
			{
				return x == y;
			}
			string path = GetPath(x);
			string path2 = GetPath(y);
			// Objects that are neither FileFindData nor string are unequal to everything,
			// including themselves.
			if (path == null || path2 == null)
			{
				return false;
			}
			return string.Equals(path, path2, StringComparison.OrdinalIgnoreCase);
		}

		public int GetHashCode(object obj)
		{
			if (obj == null)
			{
				return 0;
			}
			string path = GetPath(obj);
			if (path == null)
			{
				return 0;
			}
			// Upper-casing before hashing keeps case variants of one path in the same bucket,
			// matching the case-insensitive Equals.
			return path.ToUpperInvariant().GetHashCode();
		}

		private string GetPath(object obj)
		{
			string path;
			if (obj is FileFindData fileFindData)
			{
				path = fileFindData.Path;
			}
			else
			{
				if (!(obj is string path2))
				{
					return null;
				}
				path = path2;
			}
			return path;
		}
	}

	/// <summary>
	/// Adds library folders listed in an ini file to a category tree, but only when that tree's
	/// category matches and the ini file exists.
	/// </summary>
	private readonly struct AdvancedAssets
	{
		private readonly TreeviewAsset _treeview;

		private readonly string _iniFile;

		public AdvancedAssets(TreeviewAsset treeview, string iniFile)
		{
			_treeview = treeview;
			_iniFile = iniFile;
		}

		public void AddAdvancedModels()
		{
			if (_treeview.Type != AssetCategory.Model || !System.IO.File.Exists(_iniFile))
			{
				return;
			}
			// The section is checked before the catalog node is created, so no empty catalog is
			// added when the library is disabled.
			string section = "ChaosCosmos";
			if (IsAllowAddLibrary(section, out string _))
			{
				string catalogName = "Chaos Cosmos";
				FolderBase parentNode = ((NewCatalog)CommandManager.GetCommand(_treeview.Plugin, CommandNames.NewCatalog)).AddNode(_treeview, null, catalogName, false);
				ProcessAssetLibrary(section, parentNode);
			}
		}

		public void AddAdvancedMtlLibs()
		{
			if (_treeview.Type != AssetCategory.Materials || !System.IO.File.Exists(_iniFile))
			{
				return;
			}
			ProcessAssetLibrary("VrayMatlib");
			ProcessAssetLibrary("CoronaMatlib");
		}

		/// <summary>
		/// Adds the library folder as a drop under parentNode, or with a null parent when none is
		/// given.
		/// </summary>
		private void ProcessAssetLibrary(string section, FolderBase parentNode = null)
		{
			if (IsAllowAddLibrary(section, out string assetPath))
			{
				// Writes false back for this path before adding it, so IsAllowAddLibrary rejects
				// it on later calls and the library is offered only once.
				IniSettings.SetIniSetting(_iniFile, section, assetPath, false);
				assetPath = AssetPath.GetFullPath(assetPath);
				// Skips paths already present as a node key anywhere in the tree, and folders that
				// do not exist on disk.
				if (_treeview.Nodes.Find(assetPath, searchAllChildren: true).Length == 0 && Directory.Exists(assetPath))
				{
					void HandleAssetDrop(TreeviewAsset treeview)
					{
						IDataObject data = new DataObject();
						data.SetData(DataFormats.FileDrop, new string[1] { assetPath });
						// The drop goes through the tree's normal handler, exactly as if the
						// folder were dragged in from the shell.
						DragDropHandler dragDropHandler = DragDropHandler.GetDragDropHandler(treeview, parentNode);
						if (dragDropHandler != null && dragDropHandler.IsValidDropTarget(data))
						{
							dragDropHandler.HandleDrop(data);
						}
					}
					HandleAssetDrop(_treeview);
				}
			}
		}

		private bool IsAllowAddLibrary(string section, out string assetPath)
		{
			// The first key in the section is taken as the library path, and its boolean value
			// must be true for the library to be added.
			assetPath = IniSettings.GetIniSetting(_iniFile, section).FirstOrDefault();
			if (string.IsNullOrWhiteSpace(assetPath) || !IniSettings.GetIniSettingType<bool>(_iniFile, section, assetPath))
			{
				return false;
			}
			return true;
		}
	}
}
