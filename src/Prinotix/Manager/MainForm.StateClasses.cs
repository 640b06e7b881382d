/*
 * Nested holder classes keep the fields and callbacks that MainForm's background and UI work needs
 * once a call has returned. ItemSelectors gives stateless lambdas for LINQ queries, and
 * ItemsInitState loads database data and controls into list items. DbChangesState applies a batch
 * of database deletions and updates to the category trees and the current list, and hands tree
 * resets to ResetTreeState on the UI thread. The remaining holders apply AI category tables,
 * prompt for archive overwrites, throttle extraction progress, refresh a renamed category and
 * carry scan cancellation state. In each case the caller sets the public fields first and then
 * invokes a method.
 */
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using StatusData = Prinotix.Manager.ToolStripStatus.StatusData;

namespace Prinotix.Manager
{
	public sealed partial class MainForm : MainFormBase
	{
		[Serializable]
		private sealed class ItemSelectors
		{
			/// <summary>
			/// The class has no fields, so this one shared instance is enough to supply its methods
			/// as delegates.
			/// </summary>
			public static readonly MainForm.ItemSelectors Instance = new MainForm.ItemSelectors();

			internal bool IsMaterialItem(ListItemBase itm)
			{
				return itm is MaterialListItem;
			}

			internal string GetDataName(ItemData dt)
			{
				return dt.Name;
			}

			internal string GetGroupKey(IGrouping<string, ItemData> g)
			{
				return g.Key;
			}

			internal ItemData GetFirstOfGroup(IGrouping<string, ItemData> g)
			{
				return g.First<ItemData>();
			}

			internal string GetParsingName(ListItemBase itm)
			{
				// Returns null when the item has no Shell instead of throwing.
				return itm.Shell?.ParsingName;
			}

			internal bool IsNotArchive(ListItemBase item)
			{
				return !ArchiveHelper.IsArchive(item.Name);
			}

			internal string GetItemName(ListItemBase item)
			{
				return item.Name;
			}

			internal bool IsArchiveItem(ListItemBase item)
			{
				// Checks the shell parsing name, unlike IsNotArchive, which checks the display
				// Name.
				return ArchiveHelper.IsArchive(item.Shell?.ParsingName);
			}

			internal string GetItemParsingName(ListItemBase item)
			{
				// Dereferences Shell with no null check, so it must only be called for items that
				// have a shell.
				return item.Shell.ParsingName;
			}

			internal void LogDamagedArchiveEntry(string entryPath, Exception ex)
			{
				global::Prinotix.Proxy.Logging.Instance.Error(ex, "Damaged archive entry skipped", new object[] { entryPath });
			}

			internal bool IsPresetPath(string path)
			{
				return ItemsFilter.FilterItem(AssetCategory.Presets, path);
			}

			internal bool IsAtmosphericPath(string path)
			{
				return ItemsFilter.FilterItem(AssetCategory.Atmospherics, path);
			}

			internal bool IsScriptPath(string path)
			{
				return ItemsFilter.FilterItem(AssetCategory.Scripts, path);
			}

			internal bool IsAttachedItem(ListViewItem item)
			{
				// An item counts as attached only when it belongs to a ListView and has a
				// non-negative index.
				return item.ListView != null && item.Index >= 0;
			}
		}

		/// <summary>
		/// Carries the items, list, owner and repaint flag for one deferred initialization pass;
		/// the caller fills these fields before InitItems runs.
		/// </summary>
		private sealed class ItemsInitState
		{
			public ItemsInitState()
			{
			}

			/// <summary>
			/// Database data is filled first, because the description and comment updates read it.
			/// The form is checked for closing only after the data work, so a closing form skips
			/// just the repaint. The delayed 100 ms invalidate runs only when update is set.
			/// </summary>
			internal void InitItems(object o)
			{
				this.FillItemsData(this.itemsToInit);
				if (this.shellList.DisplayDescription)
				{
					this.owner.UpdateDescriptions(this.itemsToInit);
				}
				this.owner.UpdateComments(this.itemsToInit);
				if (this.owner.IsClosing)
				{
					return;
				}
				if (this.update)
				{
					this.shellList.InvalidateDelay(true, 100);
				}
			}

			/// <summary>
			/// There are two paths. If any item is a material item, every item is filled one by one
			/// through FillItemData. Otherwise the data for all items comes from a single bulk
			/// query and is matched to the items by name. Either way, controls are created only for
			/// items that have none yet.
			/// </summary>
			internal void FillItemsData(IReadOnlyCollection<ListItemBase> items)
			{
				if (items.Count == 0)
				{
					return;
				}
				if (items.Any(itm => itm is MaterialListItem))
				{
					foreach (ListItemBase item in items)
					{
						// With no database this call is skipped, but InitItemControls below still
						// runs with whatever ItemData the item has.
						this.owner.PluginContext.DataBase?.FillItemData(item);
						if (item.ItemControls.Count == 0)
						{
							this.owner.InitItemControls(item, item.ItemData);
						}
					}
					return;
				}
				// An existing List is passed as is and any other collection is copied. With no
				// database itemsData is null, the lookup stays empty, and every uninitialized item
				// gets null data.
				List<ItemData> itemsData = this.owner.PluginContext.DataBase?.GetFilesItemData(items as List<ListItemBase> ?? items.ToList<ListItemBase>(), true);
				Dictionary<string, ItemData> dictionary = new Dictionary<string, ItemData>(items.Count, StringComparer.OrdinalIgnoreCase);
				if (itemsData != null)
				{
					foreach (ItemData itemData in itemsData)
					{
						if (!string.IsNullOrEmpty(itemData.Name))
						{
							// Names are matched case-insensitively, so for duplicates the later
							// entry wins: "Oak.png" followed by "oak.png" keeps the second one.
							// Entries with an empty name are dropped.
							dictionary[itemData.Name] = itemData;
						}
					}
				}
				foreach (ListItemBase listItemBase in items)
				{
					ItemData itemData;
					// Leaves itemData null when no entry matches the item's name.
					dictionary.TryGetValue(listItemBase.Name, out itemData);
					// Items whose data is already initialized keep it, so a second pass does not
					// overwrite loaded data.
					if (!listItemBase.ItemData.IsInit)
					{
						listItemBase.SetItemData(itemData, false);
					}
				}
				// Controls are created in a separate loop, after the data for every item has been
				// set.
				foreach (ListItemBase listItemBase in items)
				{
					if (listItemBase.ItemControls.Count == 0)
					{
						this.owner.InitItemControls(listItemBase, listItemBase.ItemData);
					}
				}
			}

			public ListItemBase[] itemsToInit;

			public ListViewBase shellList;

			public MainForm owner;

			public bool update;
		}

		/// <summary>
		/// Holds the id and path sets from one database change notification; each Remove or Refresh
		/// method applies one kind of change to the UI.
		/// </summary>
		private sealed class DbChangesState
		{
			/// <summary>
			/// Only initialized categories that have a TreeView are touched. Each deleted directory
			/// id removes its node from both the tree and the category tree, with drawing suspended
			/// around the whole batch.
			/// </summary>
			internal void RemoveDeletedDirectories()
			{
				foreach (AssetCategory key in this.owner.CategoryInfoDictionary.Keys)
				{
					CategoryInfo categoryInfo = this.owner.CategoryInfoDictionary[key];
					if (categoryInfo != null && categoryInfo.IsInitialized && categoryInfo.TreeView != null)
					{
						categoryInfo.TreeView?.SuspendDrawing();
						categoryInfo.CatTreeView?.SuspendDrawing();
						foreach (long directoryId in this.deletedDirectories)
						{
							categoryInfo.TreeView?.FindNode(directoryId)?.Remove();
							categoryInfo.CatTreeView?.FindNode(directoryId)?.Remove();
						}
						categoryInfo.TreeView?.ResumeDrawing(true);
						categoryInfo.CatTreeView?.ResumeDrawing(true);
					}
				}
			}

			/// <summary>
			/// Items are matched against the current list by deleted index id or deleted path, and
			/// removed inside one suspend/resume so the list repaints once.
			/// </summary>
			internal void RemoveDeletedFiles()
			{
				List<ListItemBase> deletedItems = this.FindAffectedItems(this.deletedIndexes, this.deletedFiles);
				if (deletedItems.Count > 0)
				{
					this.owner.CurrentList.SuspendDrawing();
					foreach (ListItemBase listItemBase in deletedItems)
					{
						listItemBase.Remove();
					}
					this.owner.CurrentList.ResumeDrawing(true);
				}
			}

			/// <summary>
			/// Materials are matched by id only, since no path set is passed.
			/// </summary>
			internal void RemoveDeletedMaterials()
			{
				List<ListItemBase> deletedItems = this.FindAffectedItems(this.deletedMaterials, null);
				if (deletedItems.Count > 0)
				{
					this.owner.CurrentList.SuspendDrawing();
					foreach (ListItemBase listItemBase in deletedItems)
					{
						listItemBase.Remove();
					}
					this.owner.CurrentList.ResumeDrawing(true);
				}
			}

			/// <summary>
			/// The cheap check looks only at updatedIndexes, so updates listed only in updatedFiles
			/// do nothing unless some id also matches. The database is queried only when at least
			/// one item is affected.
			/// </summary>
			internal void RefreshUpdatedFiles()
			{
				if (this.HasAffectedItems(this.updatedIndexes, null))
				{
					List<ItemData> itemsData = this.owner.PluginContext.DataBase.GetFilesItemData(this.updatedIndexes, false);
					if (itemsData != null && itemsData.Any<ItemData>())
					{
						// Grouping and then taking First keeps the first entry for duplicate
						// names, case-insensitively. This differs from FillItemsData, where the
						// last entry wins.
						Dictionary<string, ItemData> dictionary = itemsData?.GroupBy((ItemData dt) => dt.Name, StringComparer.OrdinalIgnoreCase).ToDictionary((IGrouping<string, ItemData> g) => g.Key, (IGrouping<string, ItemData> g) => g.First<ItemData>(), StringComparer.OrdinalIgnoreCase);
						this.shellListF.BeginUpdateRefresh();
						foreach (ListItemBase listItemBase in this.FindAffectedItems(this.updatedIndexes, this.updatedFiles))
						{
							ItemData itemData;
							dictionary.TryGetValue(listItemBase.Name, out itemData);
							// An item with no matching data gets null. Its gallery count is
							// cleared and its Files flag is reset to Unknown.
							listItemBase.SetItemData(itemData, false);
							listItemBase.ItemData.GalleryCount = default(int?);
							listItemBase.ItemData.UpdateFlag(ItemControlType.Files, ItemFlag.Unknown, true);
						}
						// ADD_FILES_PORTION is passed as the invalidate delay after the batched
						// refresh ends.
						this.shellListF.EndUpdateRefresh(true);
						this.shellListF.InvalidateDelay(true, MainForm.ADD_FILES_PORTION);
					}
				}
			}

			/// <summary>
			/// When both sets are null or empty, an empty list is returned without scanning.
			/// Otherwise the items are snapshotted with ToList before filtering, and an item
			/// matches by id or by path.
			/// </summary>
			internal List<ListItemBase> FindAffectedItems(HashSet<long> updatedIds, HashSet<string> updatedPaths = null)
			{
				if ((updatedIds == null || updatedIds.Count == 0) && (updatedPaths == null || updatedPaths.Count == 0))
				{
					return new List<ListItemBase>();
				}
				return (from item in this.owner.CurrentList.GetAllItems(false).ToList<ListItemBase>()
					where MainForm.IsItemAffected(item, updatedIds, updatedPaths)
					select item).ToList<ListItemBase>();
			}

			/// <summary>
			/// Uses the same empty-input guard as FindAffectedItems, but stops at the first
			/// affected item instead of collecting them all.
			/// </summary>
			internal bool HasAffectedItems(HashSet<long> updatedIds, HashSet<string> updatedPaths = null)
			{
				if ((updatedIds == null || updatedIds.Count == 0) && (updatedPaths == null || updatedPaths.Count == 0))
				{
					return false;
				}
				return this.owner.CurrentList.GetAllItems(false).FirstOrDefault((ListItemBase item) => MainForm.IsItemAffected(item, updatedIds, updatedPaths)) != null;
			}

			/// <summary>
			/// A separate state object binds this instance and the category, so ResetTree runs on
			/// the UI thread through InvokeIfNeeded.
			/// </summary>
			internal void ResetCategoryTree(AssetCategory treeViewType)
			{
				MainForm.ResetTreeState state = new MainForm.ResetTreeState();
				state.parent = this;
				state.treeViewType = treeViewType;
				this.owner.InvokeIfNeeded(new Action(state.ResetTree));
			}

			public MainForm owner;

			public HashSet<long> deletedDirectories;

			public HashSet<long> deletedIndexes;

			public HashSet<string> deletedFiles;

			public HashSet<long> deletedMaterials;

			public HashSet<long> updatedIndexes;

			public ShellListView shellListF;

			public HashSet<string> updatedFiles;
		}

		/// <summary>
		/// Wraps a FileProcess so that its MoveDirectory can be passed as a parameterless callback.
		/// </summary>
		private sealed class MoveDirectoryState
		{
			public MoveDirectoryState()
			{
			}

			internal void MoveDirectory()
			{
				this.processFiles.MoveDirectory();
			}

			public FileProcess processFiles;
		}

		private sealed class ResetTreeState
		{
			/// <summary>
			/// If the category is the one currently shown, the Maximum and then Medium commands are
			/// executed, each only if it is registered. Otherwise both trees of that category are
			/// cleared. A null entry is left alone.
			/// </summary>
			internal void ResetTree()
			{
				if (this.parent.owner.CategoryInfoDictionary[this.treeViewType] == this.parent.owner.CurrentCategoryInfo)
				{
					CommandManager.GetCommand(this.parent.owner.Plugin, CommandNames.Maximum)?.Execute();
					CommandManager.GetCommand(this.parent.owner.Plugin, CommandNames.Medium)?.Execute();
					return;
				}
				if (this.parent.owner.CategoryInfoDictionary[this.treeViewType] != null)
				{
					this.parent.owner.CategoryInfoDictionary[this.treeViewType].TreeView?.Nodes.Clear();
					this.parent.owner.CategoryInfoDictionary[this.treeViewType].CatTreeView?.Nodes.Clear();
				}
			}

			public AssetCategory treeViewType;

			public MainForm.DbChangesState parent;
		}

		private sealed class AiCategoriesState
		{
			public AiCategoriesState()
			{
			}

			/// <summary>
			/// Results are dropped when the form is closing or disposed, or when the sender is no
			/// longer the database's current listener. Applied starts true and ends false if any
			/// non-empty category tree is filtered or has no table in e.Categories. For example,
			/// with two populated trees where one has a text filter, e.Applied is false. Empty
			/// trees are skipped and do not affect the result.
			/// </summary>
			internal void ApplyAiCategories()
			{
				MainForm form = this.owner;
				if (form.IsClosing || form.IsDisposed)
				{
					return;
				}
				var dbListener = this.owner.PluginContext.DataBase?.DbListener;
				if (this.sender != dbListener)
				{
					return;
				}
				bool applied = true;
				bool nodesAddedRemoved = false;
				foreach (CategoryInfo categoryInfo in this.owner.CategoryInfoDictionary.Values)
				{
					TreeviewAsset treeviewAsset = ((categoryInfo != null) ? categoryInfo.CatTreeView : null);
					if (treeviewAsset != null && !treeviewAsset.IsDisposed)
					{
						bool isTextFiltered = categoryInfo.FilterPanelCategory?.TextBoxFilter?.IsFiltered ?? false;
						if (isTextFiltered || treeviewAsset.IsFiltered)
						{
							applied = false;
						}
						else if (treeviewAsset.Nodes.Count != 0)
						{
							DataTable categoryTable;
							if (!this.e.Categories.TryGetValue(TreeDataBase.ConvertToDbCategory(treeviewAsset.Type), out categoryTable))
							{
								applied = false;
							}
							else
							{
								// nodesAddedRemoved is overwritten by each call, so child node
								// data is updated only for trees whose structure actually changed.
								applied &= this.owner.PluginContext.DataBase.RefreshAiCategories(treeviewAsset, categoryTable, this.e.CategoriesWithFiles, out nodesAddedRemoved);
								if (nodesAddedRemoved)
								{
									this.owner.TreeNodesData.UpdateChildNodesOf(MainForm.GetAllNodes(treeviewAsset.Nodes));
								}
							}
						}
					}
				}
				this.e.Applied = applied;
			}

			public MainForm owner;

			public object sender;

			public DataBaseListener.AiCategoriesChangedEventArgs e;
		}

		private sealed class ArchiveExtractState
		{
			public ArchiveExtractState()
			{
			}

			/// <summary>
			/// Existing files and existing archive entries both go to the same prompt.
			/// </summary>
			internal void HandleExistingFile(ArchiveHelper.ExtractionDecision decision)
			{
				this.AskOverwrite(decision);
			}

			internal void HandleExistingEntry(ArchiveHelper.ExtractionDecision decision)
			{
				this.AskOverwrite(decision);
			}

			/// <summary>
			/// After Show returns, the chosen button and the apply-to-all checkbox are read. Yes
			/// means overwrite, OK means overwrite if newer and No means skip, each passing the
			/// checkbox value. Any other result cancels the extraction and sets userCancelled,
			/// ignoring the checkbox.
			/// </summary>
			internal void AskOverwrite(ArchiveHelper.ExtractionDecision decision)
			{
				global::Prinotix.Proxy.Logging.Instance.TraceDebug<string>("[ArchiveOverwrite] " + decision.Path + " " + decision.Details, 2, null);
				CustomMessageForm dialog = new CustomMessageForm
				{
					Caption = Prinotix.Manager.Localization.Properties.Resources.TreeViewMethods_FileAlreadyExistsCaption,
					Message = string.Format(Prinotix.Manager.Localization.Properties.Resources.TreeViewMethods_FileAlreadyExistsOverwriteFormat, Path.GetFileName(decision.Path))
				};
				List<CustomMessageForm.Buttons> customButtons = new List<CustomMessageForm.Buttons>
				{
					new CustomMessageForm.Buttons(Prinotix.Manager.Localization.Properties.Resources.TreeViewMethods_Overwrite, DialogResult.Yes),
					new CustomMessageForm.Buttons(Prinotix.Manager.Localization.Properties.Resources.TreeViewMethods_OverwriteIfNewer, DialogResult.OK),
					new CustomMessageForm.Buttons(Prinotix.Manager.Localization.Properties.Resources.TreeViewMethods_Skip, DialogResult.No),
					new CustomMessageForm.Buttons(Prinotix.Manager.Localization.Properties.Resources.Common_Cancel, DialogResult.Cancel)
				};
				dialog.Show(this.owner, Prinotix.Manager.Localization.Properties.Resources.Forms_ApplyToAll, false, customButtons.ToArray());
				DialogResult dialogResult = (DialogResult)dialog.DialogResult;
				bool applyToAll = dialog.Checked;
				switch (dialogResult)
				{
					case DialogResult.Yes:
						decision.Overwrite(applyToAll);
						break;
					case DialogResult.OK:
						decision.OverwriteIfNewer(applyToAll);
						break;
					case DialogResult.No:
						decision.Skip(applyToAll);
						break;
					case DialogResult.Cancel:
					case DialogResult.Retry:
					case DialogResult.Ignore:
					default:
						decision.Cancel();
						this.userCancelled = true;
						break;
				}
			}

			public MainForm owner;

			public bool userCancelled;

			public Action<ArchiveHelper.ExtractionDecision> askOverwrite;
		}

		private sealed class ExtractProgressState
		{
			public ExtractProgressState()
			{
			}

			/// <summary>
			/// The value advances by ArchiveProgressStep on every call, but the status bar updates
			/// at most once per 100 ms and shows the accumulated total. With a step of 1 and calls
			/// every 10 ms, the bar moves about 10 at a time. The stopwatch must already be
			/// running, since a stopped one never reaches 100 ms.
			/// </summary>
			internal void ReportProgress()
			{
				this.progressValue += ArchiveProgressStep;
				if (this.progressWatch.ElapsedMilliseconds < 100L)
				{
					return;
				}
				// The watch restarts even when no status panel exists, so throttling stays the
				// same either way.
				this.progressWatch.Restart();
				StatusData statusDataPanel = this.parent.owner.StatusDataPanel;
				if (statusDataPanel == null)
				{
					return;
				}
				statusDataPanel.UpdateProgress(this.progressValue, this.progressText);
			}

			public int progressValue;

			public Stopwatch progressWatch;

			public string progressText;

			public MainForm.ArchiveExtractState parent;
		}

		private sealed class NodeRenameState
		{
			public NodeRenameState()
			{
			}

			/// <summary>
			/// The current node counts as affected when the explorer has one and either the renamed
			/// path equals or is an ancestor of the current path, or the explorer's node is the new
			/// node. For example, renaming "Assets/Wood" affects a current node at
			/// "Assets/Wood/Oak".
			/// </summary>
			internal bool IsCurrentNodeAffected(ShellTreeNode current, ShellTreeNode renamed)
			{
				return this.owner.ExplorerFilesList.CurrentNode != null && ((current.NodeShell != null && (AssetPath.IsPathAncestorOf(renamed.Name, current.Name) || AssetPath.IsPathEquals(renamed.Name, current.Name))) || this.owner.ExplorerFilesList.CurrentNode.Equals(this.e.NewNode));
			}

			/// <summary>
			/// Runs only for category trees when the explorer lists items and is not showing the
			/// old node, and that node is a Catalog. The items-changed and init-controls handlers
			/// are detached during the scan and reattached before ResetItemsData, so the reset
			/// raises them.
			/// </summary>
			internal void RefreshCategoryItems()
			{
				if (this.treeview is TreeviewCategory && this.owner.ExplorerFilesList.CurrentNode != this.e.OldNode && this.e.OldNode is Catalog && this.owner.ExplorerFilesList.Items.Count > 0)
				{
					this.owner.ExplorerFilesList.ItemsChanged -= this.owner.ListView_ItemsChanged;
					this.owner.ExplorerFilesList.InitItemControls -= this.owner.ListView_InitItemControls;
					List<ListItemBase> categoryItems = new List<ListItemBase>();
					for (int i = 0; i < this.owner.ExplorerFilesList.Items.Count; i++)
					{
						ListItemBase listItemBase = (ListItemBase)this.owner.ExplorerFilesList.Items[i];
						// The category name is compared with ==, so the match is case-sensitive.
						if (listItemBase.ItemData.HasCategories == ItemFlag.Yes && listItemBase.ItemData.Categories.Any((CategoriesData fav) => fav.Name == this.e.OldNode.Name))
						{
							categoryItems.Add(listItemBase);
						}
					}
					this.owner.ExplorerFilesList.ItemsChanged += this.owner.ListView_ItemsChanged;
					this.owner.ExplorerFilesList.InitItemControls += this.owner.ListView_InitItemControls;
					this.owner.ExplorerFilesList.ResetItemsData(categoryItems);
					this.owner.ListView_SelectionComplete(this.owner.ExplorerFilesList, this.e);
				}
			}

			public MainForm owner;

			public NodeCollectionChangedEventArgs e;

			public System.Windows.Forms.TreeView treeview;
		}

		private sealed partial class ScanState
		{
			/// <summary>
			/// Keeps the owner, a cancellation token and its source, and four boolean checks, all
			/// supplied by the caller.
			/// </summary>
			public ScanState()
			{
			}

			public MainForm owner;

			public CancellationToken token;

			public CancellationTokenSource cts;

			public Func<bool> firstCheck;

			public Func<bool> secondCheck;

			public Func<bool> thirdCheck;

			public Func<bool> fourthCheck;
		}
	}
}
