/*
 * Commands that reveal a selected file or material in the manager's explorer view. They switch the
 * main and category tabs, move the explorer tree to the item's folder or material library, and
 * then select the item in the file list once navigation ends. BrowseInPmExplorer holds the shared
 * flow: UpdateState sets Visible, Enabled and Caption, SwithTab picks the tab and navigates, and
 * SelectItemWhenReady selects the item. Subclasses take the item path from an asset list, a
 * reference tree or a gallery, and replace UpdateState and sometimes GetCategoryTabIndex. SwithTab
 * stores the target in _revealTarget, which SelectItemWhenReady reads, so SwithTab must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Prinotix.Classes;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    using Prinotix.Manager.Localization.Properties;
	#region BrowseInPmExplorer

	internal class BrowseInPmExplorer : ListItemCommand
	{
		/// <summary>
		/// Navigation target built by SwithTab: a MaterialLibrary for material items, otherwise the
		/// item's parent folder. It stays null until SwithTab has run once.
		/// </summary>
		FolderBase _revealTarget;

		public BrowseInPmExplorer(Plugin plugin, ListViewBase listView)
			: base(plugin, listView)
		{
		}

		public override void Execute()
		{
			// State is recomputed here, so Execute never acts on a stale Enabled flag.
			UpdateState();

			if (!Enabled)
				return;

			var parentForm = MainForm as MainFormBase;
			if (parentForm == null)
				return;

			var explorerList = shellList;
			if (explorerList == null)
				return;

			var item = ListView.GetSelectedItem();

			if (explorerList.TreeView?.SelectedNodes.Length > 1)
				explorerList.TreeView.ClearSelectedNodes();

			// switch category tab and category page
			if (item == null || !SwithTab(parentForm, item, item.Name, explorerList)) return;

			SelectItemWhenReady(explorerList, () => ListView, item.Name);

			ListView.EndUpdate();
		}

		public override void UpdateState(bool fastLook = false)
		{
			var explorerList = shellList;

			// Because && binds tighter than ||, the command hides when there is no list, or when
			// there is no current node and the list is empty.
			if (explorerList == null || explorerList.CurrentNode == null && explorerList.Items.Count == 0)
			{
				Visible = false;
				Enabled = false;
				return;
			}
			// A null current node means a search result. Favorites and directory or special nodes
			// also show the command.
			Visible =
				explorerList.CurrentNode is Favorites ||
				explorerList.CurrentNode == null || // Search Result.
				explorerList.CurrentNode.Flags.HasAnyEnum(NodeFlags.Directory | NodeFlags.Special);

			if (!Visible)
			{
				// imitation
				if (explorerList.TreeView?.SelectedNodes.Length > 1)
				{
					Visible = true;
				}
				else
				{
					Enabled = false;
					return;
				}
			}

			var selectedItem = ListView.GetSelectedItem();
			var shellItem = selectedItem as ShellListItem;
			// In the Materials tree only one selected MaterialListItem counts, and its library
			// file must be a legal path that exists on disk.
			if (explorerList.TreeView?.Type == AssetCategory.Materials)
			{
				Enabled = ListView.SelectedIndices.Count == 1;
				if (Enabled)
				{
					var materialItem = selectedItem as MaterialListItem;

					Enabled = materialItem != null
							  && AssetPath.IsLegalPath(materialItem.DependentFiles.MatLibFile)
							  && File.Exists(materialItem.DependentFiles.MatLibFile)
							  ;
				}
				Caption = Resources.ExplorerCommands_RevealMaterialLocation;
			}
			else
			{
				// Demo items are never revealed. Elsewhere one selected item with a shell is
				// enough.
				var isDemo = selectedItem is IDemoItem;

				Enabled = !isDemo && explorerList.SelectedShellItems.Any(itm => itm.HasShell());
				Caption = Resources.ExplorerCommands_RevealFileLocationManager;
			}

			if (!Enabled) return;

			// Recent / Favorite / Search Result
			if (explorerList.CurrentNode != null && explorerList.CurrentNode.Flags.HasAnyEnum(NodeFlags.Directory | NodeFlags.Special) && Enabled)
			{
				// An item that already sits where the current node points is disabled. For
				// example, listing folder C:\A with item C:\A\b.max gives equal paths, so nothing
				// is left to reveal.
				if (explorerList.CurrentNode.NodeShell != null)
				{
					if (explorerList.CurrentNode.Flags.HasFlag(NodeFlags.Directory))
					{
						// Must be searching, compare to folder path.
						Enabled = shellItem?.Shell != null &&
								!AssetPath.IsPathEquals(explorerList.CurrentNode.NodeShell.ParsingName, Path.GetDirectoryName(shellItem.Shell.ParsingName));
					}
					else
					{
						Enabled = shellItem?.Shell != null &&
								!AssetPath.IsPathEquals(explorerList.CurrentNode.NodeShell.ParsingName, shellItem.Shell.ParsingName);
					}
				}
			}
		}

		/// <summary>
		/// Returns false only for a blank path and true otherwise. It computes the target, resets
		/// the category's stored node when needed, switches to the first main tab and the category
		/// tab, then selects the target in the tree.
		/// </summary>
		protected bool SwithTab(MainFormBase parentForm, ListViewItem item, string itemPath, ShellListView listView)
		{
			if (string.IsNullOrWhiteSpace(itemPath))
				return false;

			int categoryIndex = GetCategoryTabIndex(item);

			var mainTabControl = parentForm._PanelSwichTab;
			var cateTabControl = parentForm._CategoryTabs;

			var matItem = item as MaterialListItem;

			_revealTarget = matItem != null ?
				(FolderBase)new MaterialLibrary(matItem.DependentFiles.MatLibFile) :
				(FolderBase)new SystemFolder(AssetPath.GetDirectoryName(AssetPath.GetFullPath(itemPath)))
				;

			var activeNode = listView.CurrentNode;

			// Must update Navigate even if it is equal with their assets/materials folder items.
			if (!_revealTarget.Equals(listView.CurrentNode) || listView.CurrentNode != null && listView.CurrentNode.Flags.HasAnyEnum(NodeFlags.Directory, NodeFlags.Special))
			{
				// The tab page's Tag holds its AssetCategory. Clearing that category's current
				// node forces a new navigation after the tab switch.
				parentForm.CategoryInfoDictionary[(AssetCategory)cateTabControl.TabPages[categoryIndex].Tag].UpdateCurrentNode(null);
			}

			mainTabControl.SelectedTab = mainTabControl.TabPages[0];
			cateTabControl.SelectedTab = cateTabControl.TabPages[categoryIndex];

			if (!_revealTarget.Equals(listView.CurrentNode) || listView.CurrentNode != null && listView.CurrentNode.Flags.HasAnyEnum(NodeFlags.Directory, NodeFlags.Special))
			{
				var shellTree = listView.TreeView;
				var newNode = SelectTree(shellTree);
				// When the target isn't in this tree, the other tree of the current category is
				// tried: the asset tree if this was the category tree, the category tree
				// otherwise.
				if (newNode == null)
				{
					if (shellTree is TreeviewCategory)
					{
						shellTree = parentForm.CurrentCategoryInfo.TreeView;
					}
					else
					{
						shellTree = parentForm.CurrentCategoryInfo.CatTreeView;
					}
					SelectTree(shellTree);
				}
			}

			// Select Tree
			ShellTreeNode SelectTree(TreeviewAsset tree)
			{
				if (tree == null)
					throw new NullReferenceException(nameof(SwithTab));

				if (listView.CurrentNode != null && listView.CurrentNode.Flags.HasAnyEnum(NodeFlags.Directory, NodeFlags.Special))
				{
					// Search result and favorite update.
					listView.CurrentNode.UpdateNodes(true, true);
				}
				ShellTreeNode node = null;
				if (activeNode != null && activeNode.TreeView == tree)
				{
					activeNode.UpdateNodes(false, false);
					if (activeNode.Nodes.Count > 0)
						node = tree.FindNodeByName(activeNode.Nodes, _revealTarget);
				}
				if (node == null)
					node = tree.FindNodeByName(tree.Nodes, _revealTarget);

				node?.Parent?.Expand();
				tree.SelectedNode = node;

				// With no tree node selected, the list is navigated straight to the target. A null
				// return therefore only makes the caller retry with the other tree.
				if (tree.SelectedNode == null)
					listView.Navigate(_revealTarget, true, true);

				return node;
			}

			return true;
		}

		/// <summary>
		/// Selects at once when there is no target or the list is already there. Otherwise it waits
		/// for a NavigationComplete that reaches the target, and gives up after 10 seconds. The
		/// list is fetched now, not when the selection happens.
		/// </summary>
		protected void SelectItemWhenReady(ShellListView explorerList, Func<ListViewBase> getList, string itemPath)
		{
			if (string.IsNullOrEmpty(itemPath)) return;

			var list = getList();

			var target = _revealTarget;
			if (target == null || target.Equals(explorerList.CurrentNode))
			{
				SelectItem(explorerList, list, itemPath);
				return;
			}

			var timer = new Timer
			{
				Interval = 10000 // 10 sec, so〜slow file.
			};

			EventHandler<NavigationCompleteEventArgs> handler = null;

			handler = (s, e) =>
			{
				// Completions for other folders are ignored, so intermediate navigations keep the
				// handler subscribed.
				if (!target.Equals(e.CurrentNode)) return;

				timer.Stop();
				timer.Dispose();
				explorerList.NavigationComplete -= handler;

				if (explorerList.IsDisposed || !explorerList.IsHandleCreated) return;

				// BeginInvoke runs the selection after the list has finished handling this event.
				// The check is repeated because another navigation may have started meanwhile.
				explorerList.BeginInvoke((Action)(() =>
				{
					if (target.Equals(explorerList.CurrentNode))
					{
						SelectItem(explorerList, list, itemPath);
					}
				}));
			};

			// Timeout path: it only unsubscribes, and no selection happens.
			timer.Tick += (s, e) =>
			{
				timer.Stop();
				timer.Dispose();
				explorerList.NavigationComplete -= handler;
			};

			explorerList.NavigationComplete += handler;
			timer.Start();
		}

		/// <summary>
		/// Matching uses the file name alone. With isPrefixSearch false and includeSubItems false,
		/// only whole item texts are compared, starting at index 0.
		/// </summary>
		static void SelectItem(ShellListView explorerList, ListViewBase list, string itemPath)
		{
			if (explorerList.IsDisposed || explorerList.CurrentFolder == null)
			{
				return;
			}
			if (list == null || list.IsDisposed || list.Items.Count == 0)
			{
				return;
			}

			var item = list.FindItemWithText(
				AssetPath.GetFileName(itemPath),
				false,
				0,
				false
					);

			if (item == null)
			{
				return;
			}

			item.EnsureVisible();
			item.Selected = true;
		}

		/// <summary>
		/// Project manager plugins always use tab 0. Asset Manager narrows the categories to
		/// Materials and Textures, and the other plugins keep every category.
		/// </summary>
		protected virtual int GetCategoryTabIndex(ListViewItem item)
		{
			int result;

			var enums = Enum
		   .GetValues(typeof(AssetCategory))
		   .Cast<AssetCategory>()
		   .ToList();

			switch (PluginContext.Plugin)
			{
				case Plugin.ProjectManager:
				case Plugin.ProjectManager_3:
				case Plugin.ProjectManager_4:
					return 0;
				case Plugin.AssetManager:
					// Asset Manager
					enums = new List<AssetCategory> { AssetCategory.Materials, AssetCategory.Textures };
					break;
				case Plugin.ProjectAttach:
				case Plugin.ProjectPlacementSubMenu:
					break;
			}

			// For Asset Manager with a non-material item, File is absent, so the scan starts at
			// index 1 (Textures) and then tests Materials. If neither matches, the result is 0.
			if (item is MaterialListItem)
			{
				return enums.IndexOf(AssetCategory.Materials);
			}

			result = -1;
			// Scans backwards from FileType (the last category where the list has no FileType), so
			// the highest matching category wins; items matching none fall back to tab 0.
			for (int i = enums.Contains(AssetCategory.File) ? enums.IndexOf(AssetCategory.File) : enums.Count - 1; i >= 0; i--)
			{
				if (ItemsFilter.FilterItem(enums[i], item as ListItemBase))
				{
					result = i;
					break;
				}
			}
			if (result == -1)
				result = 0;
			return result;
		}
	}

	#endregion

	#region XRefBrowseInPmExplorer

	/// <summary>
	/// Reveals the resolved file of the node selected in a reference tree. It passes no list item
	/// to SwithTab, because its tab index doesn't depend on one.
	/// </summary>
	sealed class XRefBrowseInPmExplorer : BrowseInPmExplorerFromAsset
	{
		readonly Assets.MaxTreeListView _treeList;

		public XRefBrowseInPmExplorer(Plugin plugin, Assets.MaxTreeListView treeList)
			: base(plugin, treeList?.ListView)
		{
			_treeList = treeList;
		}

		public override void Execute()
		{
			UpdateState();

			if (!Enabled)
				return;

			var parentForm = (MainFormBase)MainForm;
			var explorerList = parentForm.ExplorerFilesList;
			if (explorerList == null)
				return;

			// UpdateState has already checked that this path is non-blank and not Missing.
			var itemPath = _treeList.SelectedNode.File.ResolvedFile;

			// switch category tab and category page
			if (!SwithTab(parentForm, null, itemPath, explorerList)) return;

			// The item is selected in the explorer list itself, not in MainForm.CurrentList.
			SelectItemWhenReady(explorerList, () => explorerList, itemPath);

			ListView.EndUpdate();
		}

		public override void UpdateState(bool fastLook = false)
		{
			if (ListView == null)
			{
				Enabled = false;
				return;
			}

			// only visible in xref
			Visible = MainForm != null
				&& Prinotix.Product.IsProjectManager(MainForm.Plugin);

			if (!Visible)
			{
				Enabled = false;
				return;
			}

			Caption = Resources.ExplorerCommands_RevealFileLocationManager;
			var asset = _treeList.SelectedNode?.File;
			Enabled = asset != null
					  && !string.IsNullOrWhiteSpace(asset.ResolvedFile)
					  && asset.FileStatus != Status.Missing;
		}

		/// <summary>
		/// Referenced files are always revealed in the Texture tab, so the selected item isn't
		/// needed. The tabs follow the categories' order, which None and the Model alias don't
		/// take part in.
		/// </summary>
		protected override int GetCategoryTabIndex(ListViewItem item)
		{
			var enums = Enum
		   .GetValues(typeof(AssetCategory))
		   .Cast<AssetCategory>()
		   .Where(category => category != AssetCategory.None)
		   .Distinct()
		   .ToList();

			return enums.IndexOf(AssetCategory.Textures);
		}

		/// <summary>
		/// Follows the tree list, so the inherited members use the tree's own list view.
		/// </summary>
		protected override ListViewBase ListView => _treeList?.ListView;
	}

	#endregion

	#region BrowseInPmExplorerFromAsset

	/// <summary>
	/// Reveals the resolved file of a single selected AssetListItem and selects it in the main
	/// form's current list.
	/// </summary>
	class BrowseInPmExplorerFromAsset : BrowseInPmExplorer
	{
		public BrowseInPmExplorerFromAsset(Plugin plugin, ListViewBase listView) : base(plugin, listView)
		{
		}

		public override void Execute()
		{
			UpdateState();

			if (!Enabled)
				return;

			var parentForm = MainForm as MainFormBase;
			if (parentForm == null)
				return;

			var explorerList = parentForm.ExplorerFilesList;
			if (explorerList == null)
				return;

			var item = ListView.GetSelectedItem() as AssetListItem;
			if (item == null || item.AssetFile?.ResolvedFile == null)
				return;

			var itemPath = item.AssetFile.ResolvedFile;

			// switch category tab and category page
			if (!SwithTab(parentForm, item, itemPath, explorerList)) return;

			// A missing current list throws instead of silently skipping the selection.
			if (MainForm.CurrentList == null)
				throw new NullReferenceException("BrowseInPmExplorerFromAsset");
			SelectItemWhenReady(explorerList, () => MainForm.CurrentList, itemPath);
		}

		public override void UpdateState(bool fastLook = false)
		{
			if (ListView == null)
			{
				Enabled = false;
				return;
			}

			// Visible isn't set here, so it keeps whatever value it already has.
			if (!Visible)
			{
				Enabled = false;
				return;
			}

			Caption = Resources.ExplorerCommands_RevealFileLocationManager;

			// Enabled only for exactly one selected asset that isn't Missing and whose file
			// exists.
			if (ListView.SelectedIndices.Count == 1)
			{
				if (ListView.GetSelectedItem() is AssetListItem mitem &&
					mitem.AssetFile.FileStatus != Status.Missing &&
					FileEx.Exists(mitem.AssetFile.ResolvedFile))
				{
					Enabled = true;
					return;
				}
			}

			Enabled = false;
		}
	}

	#endregion

	#region BrowseInPmExplorerFromGallery

	/// <summary>
	/// Treats the selected gallery item's Name as a file path. The gallery may be a separate window
	/// owned by the main form.
	/// </summary>
	class BrowseInPmExplorerFromGallery : BrowseInPmExplorer
	{
		public BrowseInPmExplorerFromGallery(Plugin plugin, ListViewBase listView) : base(plugin, listView)
		{
			Caption = Resources.ExplorerCommands_RevealFileLocationManager;
		}

		public override void Execute()
		{
			UpdateState();

			if (!Enabled)
				return;

		 	// The main form is either the list's own form or that form's owner.
		 	var parentForm = ListView.FindForm() is MainFormBase form
					? form
					: ListView.FindForm()?.Owner as MainFormBase;

			if (parentForm == null)
				return;
			var explorerList = parentForm.ExplorerFilesList;
			if (explorerList == null)
				return;

			var selected = ListView.GetSelectedItem();
			if (selected == null)
				return;
			var itemPath = selected.Name;

			// switch category tab and category page
			if (!SwithTab(parentForm, selected, itemPath, explorerList)) return;

			if (parentForm.CurrentList == null)
				throw new NullReferenceException("BrowseInPmExplorerFromAsset");
			SelectItemWhenReady(explorerList, () => parentForm.CurrentList, itemPath);

			// A separate gallery window closes once the reveal has started.
			if (!(ListView.FindForm() is MainFormBase))
				ListView.FindForm()?.Close();
		}

		public override void UpdateState(bool fastLook = false)
		{
			if (ListView == null)
			{
				Enabled = false;
				return;
			}

			Visible = true;

			string itemPath = null;
			if (ListView.SelectedIndices.Count == 1)
			{
				itemPath = ListView.GetSelectedItem()?.Name;
			}

			// Enabled only when exactly one item is selected and its Name is an existing file.
			Enabled = !string.IsNullOrWhiteSpace(itemPath) && FileEx.Exists(itemPath);
		}
	}

	#endregion
}
