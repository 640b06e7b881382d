namespace Prinotix.Forms.ShellControls;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager;
using static Prinotix.Manager.Assets.Dependents;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;

using Microsoft.WindowsAPICodePack.Shell;

using VelroRen.Core.Helpers;
using VelroRen.Core.Services;
using NameMapping = Prinotix.IO.Shell.NameMapping;

/// <summary> Handles drop data between treeviews. </summary>
public abstract class DragDropHandler
{
	/// <summary> Returns <b>true</b> if <paramref name="dragData"/> is valid for dropping; otherwise
	/// <b>false</b>. </summary>
	public abstract bool IsValidDropTarget(IDataObject dragData);

	/// <summary> Returns <see cref="DragDropEffects"/> according <paramref name="dragData"/>. </summary>
	public abstract DragDropEffects GetDragDropEffect(IDataObject dragData);

	/// <summary> Handles the dropping of <paramref name="dragData"/> on <see cref="TreeNode"/>. </summary>
	public abstract DragDropEffects HandleDrop(IDataObject dragData);

	/// <summary> Deletes the specified items (differing depending on concrete impl). </summary>
	/// <param name="items">The items to delete.</param>
	/// <param name="isCancel">If the operation was cancelled or not.</param>
	/// <param name="silent">Does not show a dialog box nor List-Item will be removed in tree view.</param>
	public abstract void DeleteItems(
		List<ListItemBase> items,
		ref bool isCancel,
		bool silent = false);

	protected DragDropHandler(TreeviewAsset tree, FolderBase node)
	{
		this.Tree = tree;
		this.TreeNode = node;
	}

	/// <summary> Gets the tree-view the node is part of. </summary>
	protected TreeviewAsset Tree { get; private set; }

	/// <summary> Gets the target node. </summary>
	protected FolderBase TreeNode { get; private set; }

	/// <summary> Gets whether or not this instance is dragging. </summary>
	public virtual bool AllowDrag => this.TreeNode is not null;

	/// <summary> Handles the <see cref="DragDropHandler"/>. </summary>
	protected void OnHandleDrop(DragDropHandler dropHandler)
	{
		if (HandleDropEvent is not null) {
			TreeViewEventArgs args = new(dropHandler.TreeNode);
			HandleDropEvent(dropHandler, args);
		}
	}

	/// <summary> Adds a material folder subfolders yes/no. </summary>
	protected bool OnAddMaterialSubFolders()
	{
		if (AddMaterialSubFolders is not null) {
			CancelEventArgs args = new();
			AddMaterialSubFolders(this, args);
			return args.Cancel;
		}
		return false;
	}

	public static event EventHandler<TreeViewEventArgs>? HandleDropEvent;

	public static event EventHandler<CancelEventArgs>? AddMaterialSubFolders;

	/// <summary> Creates a new instance of the <see cref="DragDropHandler"/> class and sets the
	/// target node. </summary>
	public static DragDropHandler GetDragDropHandler(TreeviewAsset tree, FolderBase? targetNode)
	{
		if (tree is null) {
			throw new NullReferenceException();
		}

		// Smart category
		if (targetNode is SmartCategory) {
			return new SmartCategoryDragDropHandler(tree, targetNode);
		}

		// Categories
		if ((targetNode is Favorites || (targetNode is null && tree is TreeviewCategory)) &&
			tree.Type == AssetCategory.Materials) {
			return new MaterialCategoriesDragDropHandler(tree, targetNode);
		}
		if (targetNode is Favorites || (targetNode is null && tree is TreeviewCategory)) {
			return new CategoriesDragDropHandler(tree, targetNode);
		}

		// Catalog
		if (targetNode is Catalog) {
			return new CatalogDragDropHandler(tree, targetNode);
		}

		// Material
		if (targetNode is MaterialFolder) {
			return new MaterialFolderDragDropHandler(tree, targetNode);
		}
		if (targetNode is MaterialLibrary) {
			return new MaterialLibraryDragDropHandler(tree, targetNode);
		}

		// System folders
		if (targetNode is SystemFolder or DemoCatalog) {
			return new SystemFolderDragDropHandler(tree, targetNode);
		}

		// Tree
		if (targetNode is null && tree is not null) {
			return new TreeDragDropHandler(tree);
		}

		// Not supported
		return new NullDragDropHandler();
	}

	/// <summary> Determines whether [is drag to same node] [the specified nodes]. </summary>
	/// <param name="nodes">The nodes.</param>
	/// <param name="targetNode">The target node.</param>
	protected static bool IsDragToSameNode(ShellTreeNode[] nodes, TreeNode targetNode)
		=> nodes.Contains(targetNode);

	/// <summary> Determines whether [is target node display search] [the specified target node].
	/// </summary>
	/// <param name="targetNode">The target node.</param>
	protected static bool IsTargetNodeDisplaySearch(ShellTreeNode? targetNode)
		=> targetNode is not null &&
			(targetNode.Flags.HasFlag(NodeFlags.IsCatalog) ||
			 targetNode.Flags.HasFlag(NodeFlags.IsSystem));

	/// <summary> Determines whether [is from smart category] [the specified drag data].
	/// </summary>
	/// <param name="dragData">The drag data.</param>
	protected static bool IsFromSmartCategory(IDataObject dragData)
	{
		if (dragData?.GetDataPresent(typeof(DragData)) != true) {
			return false;
		}

		if (dragData.GetData(typeof(DragData)) is DragData data) {
			if (data.IsCopyListItems) {
				return data.Node is SmartCategory;
			}
		}

		return false;
	}

	/// <summary>Determines whether [is allow drag to target node] [the specified nodes].</summary>
	/// <param name="nodes">The nodes.</param>
	/// <param name="targetNode">The target node.</param>
	protected static bool IsAllowDragToTargetNode(ShellTreeNode[] nodes, ShellTreeNode? targetNode)
	{
		// Demo catalog check.
		if (IsDemoManaged(targetNode) || nodes.Any(IsDemoManaged)) {
			return false;
		}

		// Drag from root to root.
		if (targetNode is null) {
			// Any node is a root node.
			if (nodes.Any(node => node.TreeView is not null && node.TreeView.Nodes.Contains(node))) {
				return false;
			}
			return true;
		}

		// Drag to AI or Recent Assets.
		if (targetNode is AiFavorites or RecentAssets) {
			return false;
		}

		// Drag from the same node.
		if (nodes.Any((node) => { return object.Equals(targetNode, node.Parent); })) {
			return false;
		}

		// Drag from ancestor.
		if (nodes.Any((node) => { return node.Nodes.ContainsRecursive(targetNode); })) {
			return false;
		}

		if (targetNode.NodeShell is not null) {
			// Drag from a same directory.
			string targetPath = targetNode.Name;
			// Shell-backed targets are compared by path, so a different node for the same
			// directory is refused too.
			if (nodes.Any((node) => {
					string sourcePath = node.Name;
					return AssetPath.IsPathEquals(sourcePath, targetPath);
				})) {
				return false;
			}
		}

		return true;
	}

	/// <summary> Gets whether the node is <see cref="DemoRootCatalog"/> or <see cref="DemoCatalog"/>.
	/// </summary>
	protected static bool IsDemoManaged(ShellTreeNode? node)
		=> node is DemoRootCatalog or DemoCatalog;

	/// <summary> Make a <see cref="FolderBase"/> from the specified
	/// <see cref="ShellObject"/>.</summary>
	/// <param name="shell">The shell to convert.</param>
	/// <param name="type">Determine the root type.</param>
	protected static FolderBase? MakeNode(ShellObject? shell, AssetCategory type)
	{
		if (shell is null) {
			return null;
		}
		Type parentType = typeof(SystemFolder);
		if (type == AssetCategory.Materials) {
			parentType = typeof(MaterialFolder);
		}
		FolderBase? node = MakeNode(shell, parentType);
		return node;
	}

	private static FolderBase? MakeNode(ShellObject? shell, Type parentType)
	{
		if (shell is null) {
			return null;
		}
		FolderBase node;
		if (parentType == typeof(MaterialFolder)) {
			if (".mat".Equals(AssetPath.GetExtension(shell.ParsingName),
				StringComparison.OrdinalIgnoreCase)) {
				node = new MaterialLibrary(shell);
			} else {
				node = new MaterialFolder(shell);
				// A placeholder child makes the folder show an expand arrow before its contents
				// are loaded. A system folder gets one only when the shell reports subfolders.
				node.Nodes.Add(new DefaultNode());
			}
		} else {
			node = new SystemFolder(shell);
			if (shell.IsShellAttributes(ShellFileGetAttributesOptions.HasSubFolder)) {
				node.Nodes.Add(new DefaultNode());
			}
		}
		return node;
	}

	/// <summary> Determines whether [is this node current]. </summary>
	protected bool IsThisNodeCurrent() => this.IsNodeCurrent(this.TreeNode);

	/// <summary> Determines whether [is drop node current] [the specified drag drop data].
	/// </summary>
	/// <param name="dragDropData">The drag drop data.</param>
	protected bool IsDropNodeCurrent(DragData dragDropData)
	{
		return dragDropData.Nodes.Any(node => this.IsNodeCurrent(node));
	}

	private bool IsNodeCurrent(TreeNode? node)
	{
		if (node is null) {
			return false;
		}
		return this.Tree is not null &&
			this.Tree.IsDisposed == false &&
			this.Tree.ListView is not null &&
			node.Equals(this.Tree.ListView.CurrentNode);
	}

	/// <summary> Gets the drop node parent. </summary>
	/// <param name="node">The node.</param>
	protected TreeviewAsset? GetDropNodeParent(TreeNode node)
	{
		if (node is null) {
			return null;
		}
		TreeviewAsset? parent = (TreeviewAsset?)node.TreeView;
		if (parent is null) {
			if (node.Equals(this.Tree.ListView.CurrentNode)) {
				parent = this.Tree;
			}
		}
		return parent;
	}

	/// <summary> Add material folder(s). </summary>
	/// <param name="fileDropData">The file drop data.</param>
	protected bool AddMaterialFolder(ref string[] fileDropData)
	{
		// Drag .mat file.
		List<string> dirs = fileDropData.Where((file)
			=> file.EndsIgnoreCase(".mat") && FileEx.Exists(file))
				.Select(System.IO.Path.GetDirectoryName)
				.ToList()!;

		if (dirs.Count > 0) {
			// Add dropped directories.
			var drop = fileDropData.Where((file) => !file.EndsIgnoreCase(".mat")
													&& Directory.Exists(file));
			dirs.AddRange(drop);
			// Duplicates are dropped case-insensitively, so a .mat file and its own folder dropped
			// together yield one entry. Example: "C:\Lib\a.mat" and "c:\lib" both become "C:\Lib".
			fileDropData = dirs.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
		}

		// Check option earlier.
		if (this.OnAddMaterialSubFolders()) {
			return false;
		}

		// Gets material library directories.
		FolderSorter sorter = new();
		// Material Directories containes sub MaterialLibrary directories
		List<KeyValuePair<string, List<string>>> subFolders = new();
		// MaterialLibrary directories
		List<string> materialLibraryFolders = new();
		foreach (string dir in fileDropData) {
			List<string> matFiles = new();
			SystemSearch.GetFiles(dir, matFiles, -1, @".*\.mat$", true);
			SystemSearch.GetFiles(dir, matFiles, -1, @".*\.vrmat$", true);
			List<string> subDirs = new();
			foreach (string file in matFiles) {
				subDirs.AddUnique(AssetPath.GetDirectoryName(file));
			}
			// Only a dropped folder whose .mat or .vrmat files lie in two or more directories
			// becomes a catalog. A folder with exactly one such directory is handed back to the
			// caller as a single library, and a folder with none is dropped.
			if (subDirs.Count > 1) {
				subDirs.Sort(sorter);
				subFolders.Add(new KeyValuePair<string, List<string>>(dir, subDirs));
			} else if (subDirs.Count == 1) {
				materialLibraryFolders.AddUnique(subDirs[0]);
			}
		}
		if (subFolders.Count == 0 && materialLibraryFolders.Count == 0) {
			return false;
		}
		materialLibraryFolders.Sort(sorter);
		// The ref array now holds only the single-library folders, so the caller gets those even
		// when this method returns false.
		fileDropData = materialLibraryFolders.ToArray()!;

		// Add directories including the sub directories have .mat
		if (subFolders.Count == 0) {
			// With no multi-directory folder there is nothing to catalog, so the caller handles
			// the single libraries.
			return false;
		}

		TreeDataBase treeDataBase = this.GetDatabase();
		// A read-only database cannot store new catalogs, so no tree node is created either.
		if (treeDataBase.ReadOnly) {
			return false;
		}

		TreeNodeCollection nodes = this.TreeNode is null ?
			this.Tree.Nodes : this.TreeNode.Nodes;
		Catalog? selectedNode = null;
		this.Tree.BeginUpdate();
		try {
			foreach (var item in subFolders) {
				// Catalog name is the name of the parnet directory.
				string catalogName = AssetPath.GetFileName(item.Key);
				// A catalog whose name matches an existing one, ignoring case, is skipped rather
				// than merged. Example: a drop of "D:\Mats" next to an existing "mats" catalog
				// adds nothing.
				if (nodes.OfType<Catalog>().Any(
					node => string.Equals(node.Text, catalogName, StringComparison.OrdinalIgnoreCase))) {
					continue;
				}

				var list = new List<FolderBase>();
				// Create directory node.
				Catalog catalog = new(catalogName);
				foreach (string childDir in item.Value) {
					var shell = ShellObject.FromParsingName(childDir);
					var node = MakeNode(shell, this.Tree.Type);
					if (node is not null) {
						catalog.Nodes.AddNode(node);
						list.Add(node);
					}
				}
				// A catalog with no child that could be built is neither added to the tree nor
				// written to the database.
				if (list.Count == 0) {
					continue;
				}

				// Add Category.
				nodes.AddNode(catalog);
				// Add node to DB.
				treeDataBase.AddNode(catalog, true);
				// Add .mat recursively.
				this.AddDuplicateMatNodes(list, treeDataBase);

				// Make visiable.
				selectedNode = catalog;
			}
		} finally {
			// EndUpdate sits in finally so that a failing shell or database call still leaves the
			// tree redrawing.
			this.Tree.EndUpdate();
		}

		// Single-library folders are still pending for the caller, so selection is left to it and
		// false is returned even when catalogs were added.
		if (fileDropData.Length > 0) {
			// Single .mat/directory.
			return false;
		}
		if (selectedNode is not null) {
			this.Tree.SelectedNode = selectedNode;
		}

		return true;
	}

	/// <summary> Add duplicate mat nodes. </summary>
	/// <param name="matNodes">The mat nodes.</param>
	/// <param name="treeDataBase">The tree data base.</param>
	protected void AddDuplicateMatNodes(IEnumerable<FolderBase> matNodes, TreeDataBase treeDataBase)
	{
		// Find child directory recursively
		foreach (var item in matNodes) {
			DbParameter[] parameter = { treeDataBase.GetDbService().DbConnector.GetDbParameter(
				string.Format("@{0}", VelroRen.Core.Types.Column.Path), item.Name + "\\%")
			};
			string cmd = string.Format("SELECT * FROM {0} WHERE {1} LIKE @{2} ESCAPE '|'",
				VelroRen.Core.Types.Tables.directorydata,
				VelroRen.Core.Types.Column.Path,
				VelroRen.Core.Types.Column.Path);

			using var table = treeDataBase.GetDbService().DbConnector.GetTable(cmd, parameter);
			if (table is null || table.Rows.Count <= 0) {
				// No more mat file.
				continue;
			}

			foreach (DataRow row in table.Rows) {
				string file = row.Field<string>(VelroRen.Core.Types.Column.Path)!;
				if (File.Exists(file) == false) {
					continue;
				}
				ShellObject? shell = ShellObject.FromParsingName(file);
				if (shell is null) {
					// Means not a file
					continue;
				}
				// The tree is searched before matNode is built, so an existing node for the same
				// file gives the materials to copy.
				FolderBase? rootNode = this.Tree.FindNodeByName(this.Tree.Nodes, shell) as FolderBase;
				// Create node.
				FolderBase? matNode = MakeNode(shell, this.Tree.Type);
				if (matNode is null) {
					continue;
				}
				item.Nodes.Add(matNode);
				// Add node to DB.
				treeDataBase.AddNode(matNode, false);
				// Add materials
				if (rootNode is not null) {
					using (var matTable = treeDataBase.GetMaterials(rootNode, Prinotix.MaxOps.Scene.Renderers.MeditRend)) {
						var items = TreeDataBase.GetMaterialsFromDataBase(
							matTable, new List<ShellTreeNode>(), out int _, rootNode);
						treeDataBase.AddMaterials(items, matNode, Prinotix.MaxOps.Scene.Renderers.MeditRend);
					}
				}
				// matNode is attached only so the database calls can see its parent. It is
				// detached afterwards, which leaves the rows in the database and keeps the tree
				// unchanged.
				matNode?.Remove();
			}
		}
	}

	/// <summary> Gets the database. </summary>
	protected TreeDataBase GetDatabase()
	{
		PluginContext context = PluginContext.Get(this.Tree.Plugin);
		return context.DataBase;
	}

	/// <summary> Determines whether [is dragged selection] [the specified action]. </summary>
	/// <param name="action">The action.</param>
	/// <param name="dragNodes">The drag nodes.</param>
	protected bool IsDraggedSelection(
		DragDropEffects action,
		IEnumerable<ShellTreeNode> dragNodes)
	{
		// Only for Move event
		if (action != DragDropEffects.Move) {
			return false;
		}

		var selectedNodes = this.Tree.SelectedNodes;
		// No selections
		if (selectedNodes.Length == 0) {
			return false;
		}
		// Selectec nodes is included in dragNodes
		return selectedNodes.All(sel => dragNodes.Contains(sel));
	}

	/// <summary> Restores the current selection. </summary>
	/// <param name="wasSelected">if set to <c>true</c>.</param>
	protected void RestoreSelection(
		bool wasSelected, IEnumerable<ShellTreeNode> movedNodes)
	{
		if (wasSelected == false) {
			return;
		}
		// TreeView may deleted.
		ShellTreeNode[] movedNodesInTree = movedNodes.Where(node
			=> node is not null && node.TreeView == this.Tree).ToArray();
		if (movedNodesInTree.Length == 0
			|| (movedNodesInTree.Length > 1 && !this.Tree.MultiplySelection)) {
			// No nodes selected.
			// Could not select multiplies.
			return;
		}
		this.Tree.SelectNodes(movedNodesInTree, false, TreeViewAction.Unknown);
	}

	/// <summary> Gets the node. </summary>
	/// <param name="node">The node.</param>
	protected virtual FolderBase GetNode(FolderBase node)
	{
		// A node that is outside a tree but has a database index is replaced by the matching node
		// in the tree, first under the target and then in the whole tree, so later work acts on
		// the displayed node.
		if (node.TreeView is null && node.DbIndex > 0) {
			var sameNode = FindSameNode(this.TreeNode?.Nodes, node);
			sameNode ??= FindSameNode(this.Tree?.Nodes, node);
			if (sameNode is not null) {
				return sameNode;
			}
		}
		return node;
	}

	private static FolderBase? FindSameNode(TreeNodeCollection? nodes, FolderBase node)
	{
		if (nodes is null) {
			return null;
		}
		var sameNodes = nodes.Find(node.Name, true);
		// The name alone is not enough. The database index must also match, so two nodes with the
		// same path in different places are kept apart.
		return sameNodes.FirstOrDefault(nd => (nd is FolderBase unode) && unode.DbIndex == node.DbIndex)
			as FolderBase;
	}

	/// <summary> Deletes the depend files. </summary>
	/// <param name="dependFiles">The depend files.</param>
	/// <param name="windowManager">The ShellWindow manager.</param>
	/// <param name="dependentFiles">The depend files.</param>
	protected static void DeleteDependFiles(out string[] dependFiles,
		ShellSystemDialogManager? windowManager,
		Dictionary<DependentsType, List<NameMapping>> dependentFiles)
	{
		if (dependentFiles.Count == 0) {
			dependFiles = Array.Empty<string>();
			return;
		}
		if (windowManager is not null) {
			// Remove unchecked commnands.
			var uncheckedChks = windowManager.GetCheckBoxes();
			// Each unchecked box's Tag is a DependentsType, and removing it drops that whole group
			// from the caller's dictionary before anything is deleted.
			uncheckedChks = uncheckedChks.Where(chk => !chk.Checked).ToList();
			if (uncheckedChks.Count > 0) {
				foreach (var chk in uncheckedChks) {
					var dependent = (DependentsType)chk.Tag;
					dependentFiles.Remove(dependent);
				}
			}
		}

		List<NameMapping> dependents = new();
		foreach (var item in dependentFiles.Values) {
			dependents.AddRange(item);
		}

		// The same file can appear under several groups, so paths are deduplicated before
		// deletion.
		dependFiles = dependents.Select(itm => itm.OldPath).Distinct().ToArray();
		if (dependentFiles.Count > 0) {
			// NOTE: Will not remove from tree items in DeleteItems
			//		 because material not registered in the tree.
			FileOperation fileOperation = new();
			fileOperation.Delete(dependFiles, true);
		}
	}

	/// <summary> Gets the ShellWindow manager. </summary>
	/// <param name="dependentFiles">The dependent files.</param>
	/// <param name="ownerWindow">The owner window.</param>
	protected static ShellSystemDialogManager? GetShellSystemDialogManager(
		Dictionary<DependentsType, List<NameMapping>> dependentFiles, IntPtr ownerWindow)
	{
		List<string> existsFiles = new();
		if (dependentFiles.Count > 0) {
			var controls = ShellSystemDialogManager.GetDependControls(dependentFiles, ref existsFiles);
			if (controls.Count > 0) {
				// With no owner handle given, the dialog is owned by the current foreground
				// window.
				if (ownerWindow == IntPtr.Zero) {
					ownerWindow = Prinotix.Forms.WinApi.User32.GetForegroundWindow();
				}
				ShellSystemDialogManager windowManager = new(ownerWindow, controls) {
					SectionTitle = "Delete Depend files:"
				};
				return windowManager;
			}
		}
		return null;
	}
}
