/*
 * Works out whether the asset relinking dialog can be offered for a list view, and runs that
 * dialog on request. Navigation and selection events from the list view call
 * UpdateAllowManageFiles. It sets AllowManageFiles to false, awaits the asynchronous
 * IsSupportRelink check and stores the result, raising UpdateSetting on each assignment.
 * DisplayDialog uses RelinkType to choose the Max-file path or the materials path and shows
 * ExternalAssetManagerForm. On OK it sends paired old and new path arrays through the AssetRelink
 * MaxScript command and then refreshes the view. Two cancellation sources let each new check
 * cancel the one still running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.AssetData;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Controls;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;

namespace Prinotix.Manager.Assets.Tracking;

internal class ExternalAssetManager
{
	private readonly ListViewBase listViewBase;

	private bool _allowManageFiles;

	/// <summary>
	/// Owned by IsSupportRelink: each call replaces this source and cancels the previous one, so
	/// only the newest check holds a live token.
	/// </summary>
	private CancellationTokenSource _statusUpdateCts;

	/// <summary>
	/// Owned by UpdateAllowManageFiles in the same way, and cancelled on dispose so a pending check
	/// no longer writes AllowManageFiles.
	/// </summary>
	private CancellationTokenSource _updateAllowManageFilesCts;

	public bool AllowManageFiles
	{
		get
		{
			return _allowManageFiles;
		}
		// Every assignment raises UpdateSetting, even when the value is unchanged, so each update
		// reaches subscribers as false followed by the result.
		private set
		{
			_allowManageFiles = value;
			OnUpdateSetting();
		}
	}

	public event EventHandler UpdateSetting;

	/// <summary>
	/// The list view must be a ScrollListView or the cast throws, and only a ShellListView also
	/// reports navigation. The last call computes the starting value of AllowManageFiles.
	/// </summary>
	public ExternalAssetManager(ListViewBase listView)
	{
		listViewBase = listView;
		if (listViewBase is ShellListView shellListView)
		{
			shellListView.NavigationComplete += ExplorerListView_NavigationComplete;
		}
		((ScrollListView)listViewBase).ItemsSelectionCompleted += ExplorerListView_ItemsSelectionCompleted;
		listViewBase.Disposed += ExplorerListView_Disposed;
		UpdateAllowManageFiles();
	}

	/// <summary>
	/// Detaches from the same events the constructor subscribed to and cancels any pending
	/// availability check.
	/// </summary>
	private void ExplorerListView_Disposed(object sender, EventArgs e)
	{
		if (listViewBase is ShellListView shellListView)
		{
			shellListView.NavigationComplete -= ExplorerListView_NavigationComplete;
		}
		((ScrollListView)listViewBase).ItemsSelectionCompleted -= ExplorerListView_ItemsSelectionCompleted;
		// The field is cleared before cancelling, so no reference to the source disposed below
		// remains.
		CancellationTokenSource cancellationTokenSource = _updateAllowManageFilesCts;
		_updateAllowManageFilesCts = null;
		if (cancellationTokenSource != null)
		{
			// Cancel is guarded so that an exception from it cannot skip the Dispose that follows.
			try
			{
				cancellationTokenSource.Cancel();
			}
			catch
			{
			}
			cancellationTokenSource.Dispose();
		}
	}

	/// <summary>
	/// Acts only when RelinkType is Max or Materials. It does not check AllowManageFiles itself.
	/// </summary>
	public void DisplayDialog()
	{
		switch (RelinkType)
		{
		default:
			return;
		case AssetCategory.Max:
			RelinkMaxFile();
			break;
		case AssetCategory.Materials:
			RelinkMaterials();
			break;
		}
	}

	private void RelinkMaxFile()
	{
		// Relinks the assets of the single selected Max file. Returns early when nothing is
		// selected or no asset list is found.
		ListItemBase listItemBase = listViewBase.GetSelectedItem();
		if (listItemBase == null)
		{
			return;
		}
		List<AssetItem> list = null;
		// A Max file item reads its assets from its file info. An asset item looks its metadata up
		// by name instead.
		if (listItemBase is MaxFileListItem maxFileListItem)
		{
			list = maxFileListItem.FileInfo.GetAssetFiles(true, true);
		}
		else if (listItemBase is AssetListItem)
		{
			bool fromCache = false;
			list = MaxFileInfo.GetAssetMetadata(listItemBase.Name, ref fromCache);
		}
		if (list == null || list.Count == 0)
		{
			return;
		}
		string name = listItemBase.Name;
		ExternalAssetManagerForm externalAssetManagerForm = new ExternalAssetManagerForm(listViewBase.Plugin, AssetCategory.Max, name, list);
		externalAssetManagerForm.Text = string.Format(Prinotix.Manager.Localization.Properties.Resources.ExternalAssetManager_ManageAssetsFor3dsMaxFileFormat, Path.GetFileName(name));
		DialogResult dialogResult = BlurHelper.ShowDialogWithBlur(listViewBase.FindForm(), externalAssetManagerForm);
		listViewBase.FindForm()?.Activate();
		if (dialogResult != DialogResult.OK)
		{
			return;
		}
		ReadOnlyCollection<NameMapping> assetFiles = externalAssetManagerForm.AssetFiles;
		// Both arrays come from the same collection in the same order, so old path i pairs with
		// new path i.
		string[] oldFileList = assetFiles.Select((NameMapping file) => file.OldPath).ToArray();
		string[] newFileList = assetFiles.Select((NameMapping file) => file.NewPath).ToArray();
		object[] args = new object[4]
		{
			AssetCategory.Max,
			name,
			oldFileList,
			newFileList
		};
		object result = MaxScript.OnMaxScriptCommand(listViewBase, MaxScriptCommands.AssetRelink, args);
		// Only an explicit false result stops here. Null or any non-bool result counts as success.
		if (result is bool && result.Equals(false))
		{
			return;
		}
		// Deselecting, re-applying the item's own shell and reselecting reloads the item while it
		// stays selected.
		listItemBase.Selected = false;
		listItemBase.SetShell(listItemBase.Shell);
		listItemBase.Selected = true;
	}

	private void RelinkMaterials()
	{
		// Starts as Materials and changes to Max when the current node is not a MaterialLibrary,
		// in which case the open scene file is the target.
		AssetCategory assetCategory = AssetCategory.Materials;
		if ((int)RelinkType == 128)
		{
			return;
		}
		if (!(listViewBase is ShellListView shellListView) || shellListView.CurrentNode == null)
		{
			return;
		}
		string parsingName;
		string caption;
		if (shellListView.CurrentNode is MaterialLibrary)
		{
			parsingName = shellListView.CurrentNode.NodeShell?.ParsingName;
			caption = string.Format(Prinotix.Manager.Localization.Properties.Resources.ExternalAssetManager_ManageAssetsMaterialLibraryFormat, Path.GetFileName(parsingName));
		}
		else
		{
			parsingName = Scene.MaxFileName;
			caption = string.Format(Prinotix.Manager.Localization.Properties.Resources.ExternalAssetManager_ManageAssetsBracketFormat, shellListView.CurrentNode.Text);
			assetCategory = AssetCategory.Max;
		}
		// UsedMaps from every listed item go into one list, so a map shared by three items appears
		// three times.
		List<AssetItem> usedMaps = new List<AssetItem>();
		foreach (ListItemBase item in listViewBase.GetAllItems().ToArray())
		{
			usedMaps.AddRange(item.DependentFiles.UsedMaps);
		}
		ExternalAssetManagerForm externalAssetManagerForm = new ExternalAssetManagerForm(listViewBase.Plugin, assetCategory, parsingName, usedMaps);
		externalAssetManagerForm.Text = caption;
		DialogResult dialogResult = BlurHelper.ShowDialogWithBlur(listViewBase.FindForm(), externalAssetManagerForm);
		listViewBase.FindForm()?.Activate();
		if (dialogResult != DialogResult.OK)
		{
			return;
		}
		ReadOnlyCollection<NameMapping> assetFiles = externalAssetManagerForm.AssetFiles;
		string[] oldFileList = assetFiles.Select((NameMapping file) => file.OldPath).ToArray();
		string[] newFileList = assetFiles.Select((NameMapping file) => file.NewPath).ToArray();
		ListItemBase[] items = listViewBase.GetAllItems().ToArray();
		// Unlike RelinkMaxFile, the second argument is the item array rather than a file name.
		object[] args = new object[4] { assetCategory, items, oldFileList, newFileList };
		object result = MaxScript.OnMaxScriptCommand(listViewBase, MaxScriptCommands.AssetRelink, args);
		if (result is bool && result.Equals(false))
		{
			return;
		}
		// The library is saved only when a MaterialLibrary itself was relinked, not when the scene
		// was.
		if (assetCategory == AssetCategory.Materials && shellListView.CurrentNode is MaterialLibrary materialLibrary)
		{
			MaxScript.OnSaveMaterialLibrary(materialLibrary.AnimHandle, materialLibrary.Name, false);
		}
		// The items are dropped from the cache before navigating again, so the re-navigation
		// builds them afresh.
		listViewBase.CacheThread?.RemoveFromCache(items.ToList(), true);
		// The old selection is kept by index. If navigation leaves nothing selected, indices still
		// in range are reselected: [2, 5] with 4 items left reselects only index 2.
		List<int> selectedIndices = listViewBase.SelectedIndices.Cast<int>().ToList();
		listViewBase.SelectedIndices.Clear();
		shellListView.Navigate((FolderBase)shellListView.CurrentNode, true, true);
		if (listViewBase.SelectedIndices.Count == 0)
		{
			foreach (int index in selectedIndices)
			{
				if (listViewBase.Items.Count > index)
				{
					((ListView.ListViewItemCollection)listViewBase.Items)[index].Selected = true;
				}
			}
		}
	}

	/// <summary>
	/// A materials tree takes priority, so a selected Max data file still yields Materials there.
	/// With neither case the result is the fallback value that DisplayDialog ignores.
	/// </summary>
	private AssetCategory RelinkType
	{
		get
		{
			if (listViewBase is ShellListView shellListView && shellListView.TreeView != null && shellListView.TreeView.Type == AssetCategory.Materials)
			{
				return AssetCategory.Materials;
			}
			if (listViewBase.GetSelectedItem()?.ItemData.Asset is MaxDataFile)
			{
				return AssetCategory.Max;
			}
			return (AssetCategory)128;
		}
	}

	private void OnUpdateSetting()
	{
		this.UpdateSetting?.Invoke(this, EventArgs.Empty);
	}

	private async Task<bool> IsSupportRelink()
	{
		// The previous check's source is swapped out before it is cancelled, so a call that starts
		// during the cancellation sees the new source.
		CancellationTokenSource cancellationTokenSource = _statusUpdateCts;
		_statusUpdateCts = new CancellationTokenSource();
		CancellationToken token = _statusUpdateCts.Token;
		if (cancellationTokenSource != null)
		{
			try
			{
				cancellationTokenSource.Cancel();
			}
			catch
			{
			}
			cancellationTokenSource.Dispose();
		}
		if (listViewBase.IsDisposed)
		{
			return false;
		}
		// Materials are supported when the node is a material library that has a file and the list
		// shows at least one item.
		if (RelinkType == AssetCategory.Materials)
		{
			if (!(listViewBase is ShellListView shellListView))
			{
				return false;
			}
			if (!(shellListView.CurrentNode is IMaterialLibrary))
			{
				return false;
			}
			bool hasFile = false;
			// A MaterialLibrary node counts as having a file. Any other material node depends on
			// the open scene file existing on disk.
			hasFile = ((shellListView.CurrentNode is MaterialLibrary) ? true : FileEx.Exists(Scene.MaxFileName));
			if (hasFile && shellListView.GetAllItems().Any())
			{
				return true;
			}
		}
		else if (listViewBase.SelectedIndices.Count == 1)
		{
			ListViewItem f = ((ListView)listViewBase).GetSelectedItem();
			if (f is MaxFileListItem maxItem)
			{
				if (maxItem.isDemo || string.IsNullOrWhiteSpace(maxItem.Name))
				{
					return false;
				}
				// Uses file info that is already loaded. Otherwise the info is loaded on a worker
				// thread, which keeps the UI thread free.
				MaxFileInfo maxFileInfo = maxItem.FileInfoIfLoaded ?? await Task.Run(() => maxItem.FileInfo, token);
				return await MaxFileInfo.IsMetadataSupportAsync(maxFileInfo, token);
			}
			if (f is AssetListItem)
			{
				// The name is read on the UI thread before the worker starts. The result is
				// whether the metadata came from the cache.
				string itemName = f.Name;
				return await Task.Run(delegate
				{
					bool fromCache = false;
					MaxFileInfo.GetAssetMetadata(itemName, ref fromCache);
					return fromCache;
				}, token);
			}
		}
		return false;
	}

	private void ExplorerListView_NavigationComplete(object sender, NavigationCompleteEventArgs e)
	{
		UpdateAllowManageFiles();
	}

	private void ExplorerListView_ItemsSelectionCompleted(object sender, EventArgs e)
	{
		UpdateAllowManageFiles();
	}

	/// <summary>
	/// Async void event-driven refresh. The newest call wins, because each call cancels its
	/// predecessor's token.
	/// </summary>
	private async void UpdateAllowManageFiles()
	{
		CancellationTokenSource cancellationTokenSource = _updateAllowManageFilesCts;
		_updateAllowManageFilesCts = new CancellationTokenSource();
		CancellationToken token = _updateAllowManageFilesCts.Token;
		if (cancellationTokenSource != null)
		{
			try
			{
				cancellationTokenSource.Cancel();
			}
			catch
			{
			}
			cancellationTokenSource.Dispose();
		}
		// Exceptions are swallowed, including OperationCanceledException from a Task.Run whose
		// token was cancelled, because this async void method has no caller to observe them.
		try
		{
			// Offering is disabled while the check runs, so a stale true cannot persist.
			AllowManageFiles = false;
			bool isSupported = await IsSupportRelink();
			// A superseded call or a disposed list view leaves AllowManageFiles at false.
			if (!token.IsCancellationRequested && listViewBase != null && !listViewBase.IsDisposed)
			{
				AllowManageFiles = isSupported;
			}
		}
		catch (Exception)
		{
		}
	}
}
