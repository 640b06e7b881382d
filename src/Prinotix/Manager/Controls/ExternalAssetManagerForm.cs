/*
 * Lists the external assets of a parent file and lets the user filter them by Missing, Found or Ok
 * status, rename or repoint them, search and relink, or collect them into one folder, then apply
 * or discard. The constructor removes duplicate entries, quickly resolves missing files near the
 * parent file and loads per-category settings. Load then builds and fills the list, and Shown
 * connects the collect and search controls. Path changes from the list's file object arrive in
 * BeforePathChanged and AssetPathChanged. An Auto change is only recorded as a pending move on
 * disk until apply-close, while a copy-style change runs at once. On closing, pending moves are
 * committed when the result is OK, and a discard is refused while files stay renamed on disk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.IO.WinApi;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Assets.Tracking;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Prinotix.Resources;
using Prinotix.Settings;

namespace Prinotix.Manager.Controls;
using Prinotix.Manager.Localization.Properties;

using FilterItemsEventArgs = Prinotix.Manager.ShellControls.FilterItemsEventArgs;
using Resources = Prinotix.Manager.Localization.Properties.Resources;
using Settings = Prinotix.Manager.ExternalAsset.Configuration.Settings;
using SearchFlags = Prinotix.Configuration.SearchFlags;
using DuplicateFileCollect = Prinotix.Settings.DuplicateFileCollect;

public sealed partial class ExternalAssetManagerForm : MetroForm, IMainForm
{
	/// <summary>
	/// Links a list item to its position in usedFiles. AssetFiles reads usedFiles[Index] to recover
	/// the item's original name, so Index is taken as that position. Exclusion and duplicate
	/// handling replace or remove entries but keep each Index.
	/// </summary>
	private struct AssetItemsInfo
	{
		public string NewFileName { get; set; }

		public AssetListItem Item { get; private set; }

		public int Index { get; private set; }

		public AssetItemsInfo(ListViewItem item, string originalFileName, int index)
		{
			Item = item as AssetListItem;
			Index = index;
			NewFileName = originalFileName;
		}
	}

	private readonly AssetCategory _assetType;

	/// <summary>
	/// Passed by reference into the shell copy and move helpers, which may change it when a
	/// collision choice is made. StartSearchAndCollect resets it to auto-rename in its finally
	/// block.
	/// </summary>
	private DuplicateFileCollect duplicateOption;

	private Search searchClass;

	private readonly Settings Settings;

	/// <summary>
	/// Holds moves registered for Auto path changes until apply-close. Backups go through
	/// DiskMoveFileSystem, and the log delegates send messages to the shared logger.
	/// </summary>
	private readonly DeferredMoves<AssetListItem> _pendingMoves = new DeferredMoves<AssetListItem>(new DiskMoveFileSystem())
	{
		LogInfo = delegate(string message)
		{
			Logging.Instance.Info(message);
		},
		LogError = delegate(string message)
		{
			Logging.Instance.Error(message);
		}
	};
	/// <summary>
	/// Set by a label edit or a path change. When the form closes with Cancel, this or any changed
	/// mapping triggers the apply-or-discard question.
	/// </summary>
	private bool _isUpdated;

	private readonly List<AssetItem> usedFiles;

	private readonly List<AssetItemsInfo> assetItemsRelation;

	/// <summary>
	/// Cache behind AssetFiles. It is set to null wherever items are excluded or moves are
	/// committed, so the next read rebuilds it.
	/// </summary>
	private List<NameMapping> _assetFiles;

	private readonly string ParentFile;

	private PluginContext CommonProperties { get; set; }

	internal AssetListView assetListView;

	private DialogResult _dialogResult = DialogResult.Cancel;

	private ToolStripSplitButtonEx _viewStyleButton;

	private ToolStripItem[] _viewStyleButtons;

	public ExternalAssetManagerForm(Product.Plugin plugin, AssetCategory assetType, string parentFile, List<AssetItem> usedFiles)
	{
		InitializeComponent();
		// The designer only needs the built controls, so the remaining setup is skipped there and
		// the fields stay unset.
		if (base.DesignMode)
		{
			return;
		}
		ApplyLocalization();
		base.ShowIcon = false;
		using (Bitmap img = (Bitmap)ImageUtils.ChangeColor(ImageResources.check_mark, ThemeColors.CheckBoxMouseOverColor, true))
		{
			if (img != null)
			{
				// Finds the first and last columns that hold any non-transparent pixel. For a
				// 16-pixel-wide image inked only in columns 3 to 12, left is 3 and right is 12, so
				// the crop removes 3 columns on the left and 16-12-1=3 on the right. A fully
				// transparent image leaves right at -1, and no image is set.
				int left = img.Width;
				int right = -1;
				for (int i = 0; i < img.Width; i++)
				{
					for (int j = 0; j < img.Height; j++)
					{
						if (img.GetPixel(i, j).A != 0)
						{
							left = Math.Min(left, i);
							right = Math.Max(right, i);
							break;
						}
					}
				}
				if (right >= left)
				{
					buttonApply.Image = ImageUtils.CropEdges(img, left, 0, img.Width - right - 1, 0);
				}
			}
		}
		_assetType = assetType;
		CommonProperties = PluginContext.Get(plugin);
		ParentFile = parentFile;
		// The parameter is reassigned here, deduplicated and then partly resolved by
		// FastResolveAssets, before it is stored in the field. The field name shadows the
		// parameter.
		usedFiles = usedFiles.DistinctBy(new AssetItemEqualityComparer()).ToList();
		FastResolveAssets(parentFile, ref usedFiles);
		this.usedFiles = usedFiles;
		assetItemsRelation = new List<AssetItemsInfo>(usedFiles.Count);
		duplicateOption = DuplicateFileCollect.SetNewPathNotReplaceAutoRename;
		collectPanel.PanelRelinkSettings.Visible = false;
		collectPanel.PanelRelinkSubdirectories.Visible = false;
		int y = collectPanel.TextBoxCollectPath.Location.Y;
		// Moves the path button and subfolder box left by the width of the R button, to make room
		// for that button inside the collect panel's text box row.
		collectPanel.btnSetCollectPath.Location = new Point(collectPanel.btnSetCollectPath.Location.X - SetRelativePath.Width, y);
		collectPanel.CollectSubFolder.Location = new Point(collectPanel.CollectSubFolder.Location.X - SetRelativePath.Width, y);
		collectPanel.panelTextBoxBottom.Controls.Add(SetRelativePath);
		collectPanel.TextBoxCollectPath.Width = collectPanel.btnSetCollectPath.Location.X - 1;
		string filepath = AssetPath.Combine(CommonProperties.Paths.Settings, "ExplorerRelink.config");
		// Loads the settings for every category from ExplorerRelink.config under the plugin's
		// settings path. A category with no entry gets new relink settings with archiving turned
		// off.
		Settings = Settings.Load(filepath);
		if (!Settings.Relink.ContainsKey(_assetType))
		{
			Settings.Relink[_assetType] = new Settings.SearchSettingsClass
			{
				EnableArchive = false
			};
		}
		collectPanel.FillSearchGrid(Settings.Relink[_assetType].SearchDirs);
		collectPanel.CollectSubFolder.Location = new Point(collectPanel.CollectSubFolder.Location.X, y);
		collectPanel.btnSetCollectPath.Location = new Point(collectPanel.btnSetCollectPath.Location.X, y);
		// The R button is placed just to the right of the subfolder box, at the same row and
		// height as the path text box.
		int relativeX = collectPanel.CollectSubFolder.Location.X + collectPanel.CollectSubFolder.Width;
		SetRelativePath.Height = collectPanel.TextBoxCollectPath.Height;
		SetRelativePath.Location = new Point(relativeX, y);
		collectPanel.LabelMapDir.Location = new Point(collectPanel.CollectSubFolder.Location.X - 2, 2);
		collectPanel.BorderStyle = BorderStyle.None;
		linkLabelSort.Hide();
		AssetControlsManage assetControlsManage = new AssetControlsManage(Settings.Relink[assetType], assetType, this, toolTip1, linkLabelSort, labelSearchDirsFilter, collectPanel.linkLabelExcludeCollect, collectPanel.linkLabelExcludeReplace);
		// The helper is given this category's current relink settings whenever it asks for an
		// update.
		assetControlsManage.RequireUpdateSettings += delegate
		{
			assetControlsManage.UpdateSettings(Settings.Relink[assetType]);
		};
		base.Shown += AssignPathExplorer_Shown;
		base.FormClosing += AssignPathExplorer_FormClosing;
		base.Load += AssignPathExplorer_Load;
		// The progress bar and Cancel label show only while StartSearchAndCollect runs a search.
		foreach (ToolStripItem item in statusStripEx1.Items)
		{
			item.Visible = false;
		}
		SizeChanged += ExternalAssetManagerForm_SizeChanged;
		EventHandler localeChanged = delegate
		{
			ApplyLocalization();
		};
		// The handler is detached on dispose, so the static locale event does not keep calling a
		// disposed form.
		Localization.Properties.Resources.LocaleChanged += localeChanged;
		base.Disposed += delegate
		{
			Localization.Properties.Resources.LocaleChanged -= localeChanged;
		};
	}

	private void ApplyLocalization()
	{
		labelSearchDirsFilter.Text = Resources.Forms_Exclude;
		linkLabelSort.Text = Resources.CollectPanel_SortSettings;
		groupBoxSeacrhRelink.Text = Resources.ExternalAssetManagerForm_SearchAndRelinkColon;
		labelAdvancedAssetRenamer.Text = Resources.Renamer_TitleAsset;
		buttonStartSeacrhRelink.Text = Resources.Common_Start;
		SearchInSubdirs.Text = Resources.CollectPanel_RecursiveSubfolders;
		SearchRelink.Text = Resources.ExternalAssetManagerForm_SearchAndRelinkEllipsis;
		CollectFiles.Text = Resources.CollectPanel_CollectFiles;
		buttonCloseForm.Text = Resources.ExternalAssetManagerForm_DiscardChangesAndClose;
		buttonApply.Text = Resources.ExternalAssetManagerForm_ApplyChangesAndClose;
		toolSearchCancel.Text = Resources.Common_Cancel;
	}

	private void ExternalAssetManagerForm_SizeChanged(object sender, EventArgs e)
	{
		// The progress bar fills the status strip less the Cancel label and a 40-pixel margin. For
		// example, a 822-pixel strip with a 55-pixel label leaves 727 pixels.
		toolStripProgressBar.Width = statusStripEx1.Width - toolSearchCancel.Width - 40;
	}

	public ListViewBase CurrentList => assetListView;

	public Product.Plugin Plugin => CommonProperties.Plugin;

	public RelinkSettings GetRelinkSettings()
	{
		return Settings.Relink[_assetType];
	}

	/// <summary>
	/// Maps each relation entry's original name from usedFiles to the item's current name. Closing
	/// compares OldPath with NewPath to detect changes. The result is cached until _assetFiles is
	/// cleared.
	/// </summary>
	public ReadOnlyCollection<NameMapping> AssetFiles
	{
		get
		{
			if (_assetFiles != null)
			{
				return _assetFiles.AsReadOnly();
			}
			_assetFiles = new List<NameMapping>(usedFiles.Count);
			foreach (AssetItemsInfo item in assetItemsRelation)
			{
				_assetFiles.Add(new NameMapping(usedFiles[item.Index].AssetFileName, item.Item.AssetFile.AssetFileName));
			}
			return _assetFiles.AsReadOnly();
		}
	}

	private void AssetListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
	{
		// An empty or cancelled edit leaves the item unchanged.
		if (e.CancelEdit || string.IsNullOrWhiteSpace(e.Label))
		{
			return;
		}
		AssetListItem item = assetListView.Items[e.Item] as AssetListItem;
		if (item?.AssetFile?.Parent == null)
		{
			return;
		}
		// The edited label is a bare file name, joined to the folder where the file currently
		// resolves. If that file exists it is Ok; otherwise FindResolvedFile tries the previous
		// location, then a quick search.
		string newPath = AssetPath.Combine(item.AssetFile.ResolvedPath, e.Label);
		string resolvedFile = newPath;
		Status status = Status.Missing;
		if (FileEx.Exists(newPath))
		{
			status = Status.Ok;
		}
		else
		{
			FindResolvedFile(item.AssetFile, newPath, ref resolvedFile, ref status);
		}
		// A manual rename replaces any move queued for this item.
		_pendingMoves.Remove(item);
		item.AssetFile.Update(newPath, resolvedFile, status);
		CommonProperties.DataBase?.GetDbService()?.UpdateCache();
		assetListView.CacheThread?.ImageCache?.ClearCache();
		_isUpdated = true;
		UpdateCheckBoxes();
	}

	private void CurrentMaxFile_AssetPathChanged(object sender, AssetPathChangeEventArgs e)
	{
		if (e.Cancel)
		{
			return;
		}
		_isUpdated = true;
		// A pending move has not touched the disk yet, so the file is still at the pending source.
		// The item is recorded under its new name, resolved at that source, with Ok status.
		if (_pendingMoves.TryGetValue(e.ListItem, out var pending))
		{
			e.ListItem.AssetFile.Update(e.NewPath, pending.Source, Status.Ok);
			UpdateCheckBoxes();
			e.Cancel = true;
			return;
		}
		string resolvedFile = e.NewPath;
		Status status = Status.Missing;
		if (FileEx.Exists(e.NewPath))
		{
			status = Status.Ok;
		}
		else
		{
			FindResolvedFile(e.ListItem.AssetFile, e.NewPath, ref resolvedFile, ref status);
		}
		e.ListItem.AssetFile.Update(e.NewPath, resolvedFile, status);
		UpdateCheckBoxes();
		e.Cancel = true;
	}

	private void AssetListView_OnEndUpdateRefresh(object sender, EventArgs e)
	{
		UpdateCheckBoxes();
	}

	private void UpdateCheckBoxes(bool filter = true)
	{
		// Skipped while the list is in update mode. The end-of-refresh handler calls it again
		// afterwards.
		if (assetListView.InUpdateMode)
		{
			return;
		}
		if (filter)
		{
			assetListView.FilterItems();
		}
		// The Missing count leaves out blank names, matching the filter, which hides items with
		// blank names.
		checkBoxMissingStatus.Text = string.Format(Resources.ExternalAssetManager_MissingCountFormat, GetMissingMaps().Length);
		checkBoxFoundStatus.Text = string.Format(Resources.ExternalAssetManager_FoundCountFormat, assetListView.CurrentMaxFile.FoundFiles.Length);
		checkBoxOkStatus.Text = string.Format(Resources.ExternalAssetManager_OkCountFormat, assetListView.CurrentMaxFile.OkFiles.Length);
	}

	private string[] GetMissingMaps()
	{
		List<string> missingFiles = new List<string>(assetListView.CurrentMaxFile.MissingFiles);
		missingFiles.RemoveAll(string.IsNullOrWhiteSpace);
		return missingFiles.ToArray();
	}

	/// <summary>
	/// Handles a path change before it is applied, chosen by SetPathFlag. Auto only queues a disk
	/// move. Default re-resolves a relative path against the parent file. Any other flag copies the
	/// file now, and a failure sets Cancel.
	/// </summary>
	private void CurrentMaxFile_BeforePathChanged(object sender, AssetPathChangeEventArgs e)
	{
		if (e.Cancel)
		{
			return;
		}
		if (e.SetPathFlag == Assets.SetPath.Auto)
		{
			RegisterPendingMove(e);
			return;
		}
		_pendingMoves.Remove(e.ListItem);
		// Any non-Auto change replaces a move queued earlier for this item.
		if (e.SetPathFlag == Assets.SetPath.Default)
		{
			if (string.IsNullOrWhiteSpace(e.NewPath))
			{
				return;
			}
			string newPath = e.NewPath;
			// Rooted paths, and paths equal to the current resolved file, are left as given. The
			// item is updated only when the quick search resolves the path to some other location.
			if (!AssetPath.IsPathRooted(newPath) && !AssetPath.IsPathEquals(newPath, e.ListItem.AssetFile.ResolvedFile))
			{
				Status status = Status.Missing;
				List<AssetItem> assetFiles = new List<AssetItem>
				{
					new AssetItem(newPath, newPath, (int)status)
				};
				FastResolveAssets(ParentFile, ref assetFiles);
				string resolvedFile = assetFiles[0].ResolvedFile;
				status = assetFiles[0].FileStatus;
				if (!AssetPath.IsPathEquals(newPath, resolvedFile))
				{
					e.ListItem.AssetFile.Update(newPath, resolvedFile, status);
				}
			}
		}
		else
		{
			// There is nothing to copy when the source file is missing.
			if (e.ListItem.AssetFile.FileStatus == Status.Missing || !FileEx.Exists(e.ListItem.AssetFile.ResolvedFile))
			{
				return;
			}
			string newPath = e.NewPath;
			bool cancel = e.Cancel;
			// If a different file already occupies the target, the start helper handles the
			// collision and may rename the target or cancel. Otherwise the end helper copies
			// straight to it. The final path is written back into e.NewPath.
			if (!e.ListItem.AssetFile.AssetFileName.Equals(newPath, StringComparison.OrdinalIgnoreCase) && FileEx.Exists(newPath))
			{
				ActionDefault fileAction = ActionDefault.DoNotChange;
				if (!Utility.ShellFileProcessStart(e.ListItem, FileOperationType.Copy, ref newPath, ref cancel, ref duplicateOption, ref fileAction))
				{
					e.Cancel = true;
					return;
				}
			}
			else if (!Utility.ShellFileProcessEnd(e.ListItem, FileOperationType.Copy, ref newPath, renameOnCollision: false))
			{
				e.Cancel = true;
				return;
			}
			e.Cancel = cancel;
			e.NewPath = newPath;
		}
	}

	private void RegisterPendingMove(AssetPathChangeEventArgs e)
	{
		AssetFileBase file = e.ListItem.AssetFile;
		// Only files that are present on disk are queued; a missing file has nothing to move.
		if (file.FileStatus != Status.Missing && FileEx.Exists(file.ResolvedFile))
		{
			_pendingMoves.Register(e.ListItem, file.ResolvedFile, e.NewPath);
		}
	}

	/// <summary>
	/// Applies all queued moves through MoveHost. It returns true when there are none or all
	/// succeed. On failure it reports an incomplete rollback with its counts, and reports the
	/// failed move unless the user cancelled. FormClosing treats false as a reason to keep the form
	/// open with a Cancel result.
	/// </summary>
	private bool CommitPendingMoves()
	{
		if (_pendingMoves.Count == 0)
		{
			return true;
		}
		// Committing changes asset names, so the cached mappings are rebuilt on the next read.
		_assetFiles = null;
		DeferredMovesCommitResult result = _pendingMoves.Commit(new MoveHost(this));
		if (result.Succeeded)
		{
			return true;
		}
		if (result.RollbackIncomplete)
		{
			MessageBox.Show(this, string.Format(Resources.Renamer_RollbackIncomplete, result.RolledBack, result.RollbackSteps), Resources.Common_Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		if (!result.Cancelled)
		{
			MessageBox.Show(this, string.Format(Resources.ExternalAssetManagerForm_MoveFailed, result.Failed.Source, result.Failed.Target), Resources.InitExternalAssetManager_ApplyOrDiscardCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		return false;
	}

	private bool StartSearchAndCollect()
	{
		List<string> foundFiles;
		bool cancel = false;
		if (SearchRelink.Checked)
		{
			foreach (ToolStripItem item in statusStripEx1.Items)
			{
				item.Visible = true;
			}
			// Disables every top-level control except the status strip during the search and
			// restores each control's previous enabled state afterwards. This leaves only the
			// Cancel label usable.
			Dictionary<Control, bool> controlEnabled = new Dictionary<Control, bool>();
			foreach (Control control in Controls)
			{
				if (!control.Equals(statusStripEx1))
				{
					controlEnabled.Add(control, control.Enabled);
					control.Enabled = false;
				}
			}
			statusStripEx1.Refresh();
			SearchAssets(out foundFiles, out cancel);
			foreach (KeyValuePair<Control, bool> enabledState in controlEnabled)
			{
				enabledState.Key.Enabled = enabledState.Value;
			}
			foreach (ToolStripItem statusItem in statusStripEx1.Items)
			{
				statusItem.Visible = false;
			}
		}
		else
		{
			foundFiles = new List<string>();
		}
		// A cancelled search returns true before any list change.
		if (cancel)
		{
			return true;
		}
		Dictionary<AssetListItem, string> revealFoundAssets = GetRevealFoundAssets(foundFiles);
		// With searching on but no item matched, there is nothing to relink or collect.
		if (SearchRelink.Checked && revealFoundAssets.Count <= 0)
		{
			return true;
		}
		Cursor.Current = Cursors.WaitCursor;
		Cursor.Show();
		assetListView.BeginUpdateRefresh();
		Logging.Instance.Info($"{this}Start Search&Collect");
		try
		{
			if (CollectFiles.Checked)
			{
				string collectFullPath = GetCollectFullPath();
				if (!DirectoryEx.CreateDirectory(collectFullPath, throwIfFail: true))
				{
					return true;
				}
				SetPath setPath = Assets.SetPath.Copy;
				Logging.Instance.Info($"{this}Start Collect");
				string[] filesCollect = AssetDirectory.GetFiles(collectFullPath, "*", SearchOption.TopDirectoryOnly);
				Dictionary<AssetListItem, string> filesMap = new Dictionary<AssetListItem, string>();
				// Keeps one source per file name. It skips names already present at the top level
				// of the collect folder and extensions excluded by the collect settings.
				foreach (KeyValuePair<AssetListItem, string> file in revealFoundAssets)
				{
					if (!filesMap.Any((KeyValuePair<AssetListItem, string> sameFile) => AssetPath.IsFileNameEquals(file.Value, sameFile.Value)) && !filesCollect.Any((string sameFile) => AssetPath.IsFileNameEquals(file.Value, sameFile)) && !IsCollectExcludeAsset(file.Value))
					{
						filesMap[file.Key] = file.Value;
					}
				}
				List<NameMapping> mappings = new List<NameMapping>();
				foreach (KeyValuePair<AssetListItem, string> mapped in filesMap)
				{
					string newAssetPath = AssetPath.Combine(collectFullPath, AssetPath.GetFileName(mapped.Key.AssetFile.AssetFileName));
					// Copies each source to the collect folder under the item's own file name. A
					// copy is skipped when the target equals the source or another mapping already
					// uses that target.
					if (!AssetPath.IsPathEquals(newAssetPath, mapped.Value) && !mappings.Any((NameMapping name) => AssetPath.IsPathEquals(name.NewPath, newAssetPath)))
					{
						NameMapping mapping = new NameMapping(mapped.Value, newAssetPath);
						mappings.Add(mapping);
					}
				}
				if (mappings.Count > 0)
				{
					FileOperation fileOperation = new FileOperation(mappings.ToArray());
					if (!fileOperation.DoOperationSilent(FileOperationType.Copy, copyFileMove: true))
					{
						return false;
					}
					foreach (KeyValuePair<AssetListItem, string> collected in filesMap)
					{
						// Collected items whose name differs from their source, or whose status is
						// not Ok, are resolved at the source path with Ok status.
						if (!AssetPath.IsPathEquals(collected.Key.AssetFile.AssetFileName, collected.Value) || collected.Key.AssetFile.FileStatus != Status.Ok)
						{
							collected.Key.AssetFile.Update(collected.Key.AssetFile.AssetFileName, collected.Value, Status.Ok);
						}
					}
				}
				int collectedCount = 0;
				// Quiet mode applies only when more than one asset is handled. The previous quiet
				// state is restored in finally, and the collect cache is cleared only when quiet
				// mode was on.
				bool setQuietMode = revealFoundAssets.Count > 1;
				bool quietModeState = MaxScript.SetQuietMode(onOff: true);
				try
				{
					foreach (KeyValuePair<AssetListItem, string> found in revealFoundAssets)
					{
						AssetListItem listItem = found.Key;
						string foundFile = found.Value;
						string targetPath = AssetPath.Combine(collectFullPath, AssetPath.GetFileName(listItem.AssetFile.AssetFileName));
						Status fileStatus = listItem.AssetFile.FileStatus;
						// Every found asset is renamed to its path in the collect folder unless it
						// is already there and not Missing. A missing item first gets the found
						// file as its resolved path, still marked Missing.
						if (fileStatus == Status.Missing || !AssetPath.IsPathEquals(listItem.AssetFile.AssetFileName, targetPath))
						{
							if (fileStatus == Status.Missing)
							{
								listItem.AssetFile.Update(listItem.AssetFile.AssetFileName, foundFile, Status.Missing);
							}
							listItem.AssetFile.SetAssetFileName(targetPath, ref cancel, setQuietMode, retargetAssets: true, setPath);
							collectedCount++;
							if (cancel)
							{
								return true;
							}
						}
					}
				}
				finally
				{
					if (setQuietMode)
					{
						MaxScript.OnMaxScriptCommand(assetListView, MaxScriptCommands.ClearCacheForCollect);
					}
					MaxScript.SetQuietMode(quietModeState);
				}
				return false;
			}
			// Relink without collect: each item that is not Ok points its name and resolved path
			// at the found file, with Ok status.
			Logging.Instance.Info($"{this}Start Relink");
			foreach (KeyValuePair<AssetListItem, string> found in revealFoundAssets)
			{
				AssetListItem listItem = found.Key;
				string foundFile = found.Value;
				if (listItem.AssetFile.FileStatus != Status.Ok)
				{
					listItem.AssetFile.Update(foundFile, foundFile, Status.Ok);
				}
			}
			return false;
		}
		finally
		{
			// Resets the duplicate choice, so a choice made in one run does not carry into the
			// next. It also ends the list refresh, restores the cursor and filters the list again.
			duplicateOption = DuplicateFileCollect.SetNewPathNotReplaceAutoRename;
			assetListView.EndUpdateRefresh();
			Cursor.Current = Cursors.Default;
			Cursor.Show();
			assetListView.FilterItems();
		}
	}

	/// <summary>
	/// Archive mode, or a setting that turns off extension exclusion, excludes nothing. In Exclude
	/// mode a listed extension is excluded; otherwise an unlisted one is excluded. For example,
	/// with the list set to .psd, Exclude mode skips a.psd and the other mode skips a.jpg.
	/// </summary>
	private bool IsCollectExcludeAsset(string file)
	{
		if (GetRelinkSettings().EnableArchive || GetRelinkSettings().DisableExcludeCollectExtensions)
		{
			return false;
		}
		string extension = AssetPath.GetExtension(file);
		if (GetRelinkSettings().ExcludeCollectType == RelinkSettings.FilterType.Exclude)
		{
			return GetRelinkSettings().ExcludeCollectExtensions.Contains(extension, ignoreCase: true);
		}
		return !GetRelinkSettings().ExcludeCollectExtensions.Contains(extension, ignoreCase: true);
	}

	private void SearchAssets(out List<string> foundFiles, out bool cancel)
	{
		foundFiles = new List<string>();
		cancel = false;
		if (!SearchRelink.Checked)
		{
			return;
		}
		// Searches the parent file's folder, the collect folder and the user folders that are
		// turned on. Folder names are compared case-insensitively.
		collectPanel.GetSearchDirs(Settings.Relink[_assetType].SearchDirs);
		List<string> searchDirs = new List<string>
		{
			AssetPath.GetDirectoryName(ParentFile)
		};
		searchDirs.AddUnique(GetCollectFullPath());
		foreach (KeyValuePair<string, bool> item in Settings.Relink[_assetType].SearchDirs)
		{
			if (item.Value)
			{
				searchDirs.AddUnique(item.Key, ignoreCase: true);
			}
		}
		List<string> fileNames = new List<string>();
		foreach (ListItemBase listItem in assetListView.GetAllItems(onlyVisible: false).ToArray())
		{
			if (!(listItem is AssetListItem { AssetFile: { } assetFile }))
			{
				continue;
			}
			// Missing items always contribute their file name. A present item contributes its name
			// only when the directory filter does not flag its resolved file.
			bool passesFilter = false;
			if (assetFile.FileStatus != Status.Missing)
			{
				FilterItemsEventArgs filterItemsEventArgs = new FilterItemsEventArgs(ParentFile, assetFile.ResolvedFile);
				SearchClass_IsFilterItem(this, filterItemsEventArgs);
				passesFilter = !filterItemsEventArgs.IsFilter;
			}
			if (passesFilter || assetFile.FileStatus == Status.Missing)
			{
				string assetFileName = assetFile.AssetFileName;
				if (!string.IsNullOrWhiteSpace(assetFileName))
				{
					fileNames.AddUnique(AssetPath.GetFileName(assetFileName), ignoreCase: true);
				}
			}
		}
		if (fileNames.Count == 0)
		{
			return;
		}
		// The asset database is consulted first when allowed. Results flagged by the directory
		// filter are kept and their names are dropped from the disk search, while unflagged
		// results are discarded. If no names remain, the disk search is skipped.
		List<string> dbFiles = (CommonProperties.Config.DataBase.AllowAssetCacheUseForRelink ? MaxScript.OnSearchDataBaseAssets(fileNames.ToArray(), searchDirs.ToArray(), true).ToList() : new List<string>());
		if (dbFiles.Count > 0)
		{
			foreach (string dbFile in dbFiles.ToList())
			{
				FilterItemsEventArgs filterItemsEventArgs = new FilterItemsEventArgs(ParentFile, dbFile);
				SearchClass_IsFilterItem(this, filterItemsEventArgs);
				if (!filterItemsEventArgs.IsFilter)
				{
					dbFiles.Remove(dbFile);
				}
				else
				{
					fileNames.RemoveAll((string asset) => AssetPath.GetFileName(asset).EqualsIgnoreCase(AssetPath.GetFileName(dbFile)));
				}
			}
			foundFiles.AddRange(dbFiles);
			if (fileNames.Count == 0)
			{
				return;
			}
		}
		searchClass = new Search(AssetCategory.AssetTracking);
		searchClass.FoundItems += searchClass_FoundItems;
		searchClass.FilterFile += SearchClass_IsFilterItem;
		searchClass.SetParentFile(ParentFile);
		// -1 is passed when recursive search is on; otherwise 1.
		int searchSubDir = (Settings.Relink[_assetType].SearchInSubDirs ? (-1) : 1);
		searchClass.StartSearch(Plugin, searchDirs.ToArray(), fileNames.ToArray(), SearchFlags.FileAttributes, searchSubDir, firstFileOnly: true, !Settings.Relink[_assetType].AllowRelocateLinks());
		// Polls every 100 ms and pumps messages, so the Cancel label and a close request are
		// handled while the search runs.
		while (searchClass.IsBusy)
		{
			Thread.Sleep(100);
			Application.DoEvents();
		}
		if (searchClass.Cancelled)
		{
			cancel = true;
		}
		else
		{
			foundFiles.AddRange(searchClass.FoundFiles.Select((FileFindData filedata) => filedata.Path));
		}
	}

	private void searchClass_FoundItems(object sender, AddItemsEventArgs e)
	{
		Search search = (Search)sender;
		if (search.Cancelled)
		{
			search.Stop();
		}
		else
		{
			Application.DoEvents();
		}
	}

	/// <summary>
	/// Sets e.IsFilter from the directory filters for this category. It returns without change when
	/// filtering is off, there are no filters, or the path is empty. Each &lt;FileName&gt; token
	/// becomes the parent file's name without its extension, and that pattern is lowercased.
	/// Matching is case-insensitive either way.
	/// </summary>
	private void SearchClass_IsFilterItem(object sender, FilterItemsEventArgs e)
	{
		if (Settings.Relink[_assetType].FilterDirectories.Disable || Settings.Relink[_assetType].FilterDirectories.Filters.Count <= 0 || string.IsNullOrWhiteSpace(e.Path))
		{
			return;
		}
		string[] filterPatterns = Settings.Relink[_assetType].FilterDirectories.Filters.ToArray();
		for (int i = 0; i < filterPatterns.Length; i++)
		{
			if (filterPatterns[i].Contains("<FileName>", ignoreCase: true))
			{
				string fileName = Path.GetFileNameWithoutExtension(e.ParentFile).ToLowerInvariant();
				filterPatterns[i] = filterPatterns[i].ToLowerInvariant().Replace("<FileName>".ToLowerInvariant(), fileName).Trim();
			}
		}
		string pattern = ConvertFiltersToRegex(filterPatterns);
		Regex filterRegex = new Regex(pattern, RegexOptions.IgnoreCase);
		// Each folder segment of the path is tested separately. For the filter back* and the path
		// C:\proj\backup\a.jpg, the segments are C:, proj and backup, and backup matches.
		bool isFolderMatched = Path.GetDirectoryName(e.Path).TrimEnd(Path.DirectorySeparatorChar).Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries)
			.Any((string path) => filterRegex.IsMatch(path));
		string ConvertFiltersToRegex(string[] filters)
		{
			List<string> patterns = new List<string>();
			foreach (string filter in filters)
			{
				// Escapes the literal text and turns * into .*. The alternatives are not anchored,
				// so a filter matches anywhere inside a segment.
				string escapedFilter = Regex.Escape(filter).Replace("\\*", ".*");
				patterns.Add(escapedFilter);
			}
			return string.Join("|", patterns);
		}
		switch (Settings.Relink[_assetType].FilterDirectories.FilterType)
		{
		// Exclude flags paths where no segment matches; Include flags paths where any segment
		// matches.
		case RelinkSettings.FilterType.Exclude:
			e.IsFilter = !isFolderMatched;
			break;
		case RelinkSettings.FilterType.Include:
			e.IsFilter = isFolderMatched;
			break;
		}
	}

	/// <summary>
	/// Pairs items with the file to use. A present item takes a found file of the same name if the
	/// directory filter flags it; otherwise it keeps its own resolved file. A missing item takes
	/// the first found file of the same name, or is left out.
	/// </summary>
	private Dictionary<AssetListItem, string> GetRevealFoundAssets(List<string> filesForCollect)
	{
		List<AssetListItem> items = assetListView.GetAllItems(onlyVisible: false).Cast<AssetListItem>().ToList();
		Dictionary<AssetListItem, string> dictionary = new Dictionary<AssetListItem, string>();
		foreach (AssetListItem assetItem in items)
		{
			if (assetItem == null || dictionary.ContainsKey(assetItem))
			{
				continue;
			}
			if (assetItem.AssetFile.FileStatus != Status.Missing)
			{
				string foundFile = filesForCollect.FirstOrDefault((string file) => AssetPath.IsFileNameEquals(file, assetItem.AssetFile.AssetFileName));
				if (foundFile != null)
				{
					FilterItemsEventArgs e = new FilterItemsEventArgs(ParentFile, foundFile);
					SearchClass_IsFilterItem(this, e);
					if (e.IsFilter)
					{
						dictionary[assetItem] = foundFile;
						continue;
					}
				}
			}
			if (assetItem.AssetFile.FileStatus == Status.Missing)
			{
				string foundFile = filesForCollect.FirstOrDefault((string file) => AssetPath.IsFileNameEquals(file, assetItem.AssetFile.AssetFileName));
				if (foundFile != null)
				{
					dictionary[assetItem] = foundFile;
				}
			}
			else
			{
				dictionary[assetItem] = assetItem.AssetFile.ResolvedFile;
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Copies through the shell, owned by the 3ds Max window. After a successful copy, every item
	/// resolved at a copied source is repointed to the copy with Ok status.
	/// </summary>
	private void CopyUsingWinShell(List<NameMapping> nameMapping)
	{
		FileOperation fileOperation = new FileOperation(nameMapping.ToArray());
		FileOperation.OwnerWindow = MaxScript.GetMaxHWND();
		try
		{
			if (!fileOperation.Copy(disableUndo: false))
			{
				return;
			}
			List<AssetListItem> items = assetListView.GetAllItems(onlyVisible: false).Cast<AssetListItem>().ToList();
			foreach (NameMapping copied in fileOperation.OperationResult)
			{
				List<AssetListItem> matches = items.FindAll((AssetListItem item) => AssetPath.IsPathEquals(copied.OldPath, item.AssetFile.ResolvedFile));
				if (matches == null || matches.Count == 0)
				{
					continue;
				}
				foreach (AssetListItem assetListItem in matches)
				{
					assetListItem.AssetFile.Update(copied.NewPath, copied.NewPath, Status.Ok);
				}
			}
		}
		finally
		{
			nameMapping = null;
			fileOperation = null;
			GC.Collect();
			UpdateCheckBoxes();
		}
	}

	/// <summary>
	/// Resolves the collect path relative to the parent file. A subfolder containing
	/// &lt;FileName&gt; is replaced as a whole, not just the token. For a parent file car.max, a
	/// Project asset uses car, and any other category uses car\Maps.
	/// </summary>
	private string GetCollectFullPath()
	{
		string collectPath = collectPanel.TextBoxCollectPath.Text;
		string subFolder = collectPanel.CollectSubFolder.Text;
		string fullPath = Paths.GetFullPath(collectPath, ParentFile);
		if (subFolder.Contains("<FileName>", ignoreCase: true))
		{
			if (_assetType == AssetCategory.Project)
			{
				subFolder = Path.GetFileNameWithoutExtension(ParentFile);
			}
			else
			{
				subFolder = Path.GetFileNameWithoutExtension(ParentFile) + "\\Maps";
			}
		}
		return AssetPath.NormalizeDir(AssetPath.Combine(fullPath, subFolder));
	}

	/// <summary>
	/// Acts only when status is Missing. An empty new path stays Missing. If the previous resolved
	/// file has the candidate's file name and still exists, it is reused with Found status.
	/// Otherwise the quick search tries to resolve the path.
	/// </summary>
	private void FindResolvedFile(AssetItem prevItem, string newPath, ref string resolvedFile, ref Status status)
	{
		if (status != Status.Missing)
		{
			return;
		}
		if (string.IsNullOrWhiteSpace(newPath))
		{
			resolvedFile = newPath;
			status = Status.Missing;
		}
		else if (AssetPath.IsFileNameEquals(prevItem.ResolvedFile, resolvedFile) && FileEx.Exists(prevItem.ResolvedFile))
		{
			resolvedFile = prevItem.ResolvedFile;
			status = Status.Found;
		}
		else
		{
			List<AssetItem> assetFiles = new List<AssetItem>
			{
				new AssetItem(newPath, resolvedFile, (int)status)
			};
			FastResolveAssets(ParentFile, ref assetFiles);
			resolvedFile = assetFiles[0].ResolvedFile;
			status = assetFiles[0].FileStatus;
		}
	}

	/// <summary>
	/// Builds one alternation of escaped names from the missing items and searches the parent
	/// file's folder, then the collect folder if it is a legal path. Each missing item is replaced
	/// with an entry resolved at the first file whose name matches. When called from the
	/// constructor, this reads the collect text boxes before Shown fills them from settings.
	/// </summary>
	private void FastResolveAssets(string rootDirectory, ref List<AssetItem> assetFiles)
	{
		List<string> namePatterns = new List<string>();
		foreach (AssetItem assetFile in assetFiles)
		{
			if (assetFile.FileStatus == Status.Missing && !string.IsNullOrWhiteSpace(assetFile.AssetFileName))
			{
				string fileName = AssetPath.GetFileName(assetFile.AssetFileName);
				namePatterns.AddUnique(Regex.Escape(fileName), ignoreCase: true);
			}
		}
		if (namePatterns.Count <= 0)
		{
			return;
		}
		// A rooted path is taken as a file, so its folder is searched; any other path is searched
		// as given.
		string searchDirectory = (AssetPath.IsPathRooted(rootDirectory) ? AssetPath.GetDirectoryName(rootDirectory) : rootDirectory);
		List<string> foundFiles = new List<string>();
		string searchPattern = string.Join("|", namePatterns.ToArray());
		namePatterns.Clear();
		SystemSearch.GetFiles(searchDirectory, foundFiles, 2, searchPattern, true);
		string collectFullPath = GetCollectFullPath();
		if (AssetPath.IsLegalPath(collectFullPath))
		{
			SystemSearch.GetFiles(collectFullPath, foundFiles, 1, searchPattern, true);
		}
		if (foundFiles.Count <= 0)
		{
			return;
		}
		for (int i = 0; i < assetFiles.Count; i++)
		{
			AssetItem item = assetFiles[i];
			if (item.FileStatus == Status.Missing && !string.IsNullOrWhiteSpace(item.AssetFileName))
			{
				string foundFile = foundFiles.FirstOrDefault((string file) => AssetPath.IsFileNameEquals(file, item.AssetFileName));
				if (!string.IsNullOrWhiteSpace(foundFile))
				{
					assetFiles[i] = new AssetItem(item.AssetFileName, foundFile, 1);
				}
			}
		}
		foundFiles.Clear();
	}

	private ScrollDataGridView SearchDirsGrid => collectPanel.GridViewSearchDirs;

	private System.Windows.Forms.Label SearchDirLabel => collectPanel.search_dir_label;

	private System.Windows.Forms.Label LabelMapDir => collectPanel.LabelMapDir;

	private System.Windows.Forms.Label CollectLabel => collectPanel.CollectLabel;

	private TextBoxEx CollectSubFolder => collectPanel.CollectSubFolder;

	private System.Windows.Forms.Button SetPath => collectPanel.btnSetCollectPath;

	private TextBoxEx CollectPathTextBox => collectPanel.TextBoxCollectPath;

	private void labelAdvancedAssetRenamer_Click(object sender, EventArgs e)
	{
		// With fewer than two items selected, the renamer receives the whole list.
		if (assetListView.SelectedItems.Count < 2)
		{
			assetListView.SelectAllItems();
		}
		(Commands.CommandManager.GetCommand(Plugin, CommandNames.AssetRenamer) as ListItemCommand)?.Execute(assetListView);
		assetListView.Select();
	}

	private void toolStripStatusCancel_Click(object sender, EventArgs e)
	{
		// Pauses the search and stops the marquee while the user is asked. Yes stops the search;
		// No resumes it.
		if (searchClass != null && searchClass.IsBusy)
		{
			searchClass.Paused = true;
			toolStripProgressBar.MarqueeAnimationSpeed = 0;
			if (MessageBox.Show(this, Resources.SearchForm_CancelOperationQuestion, Resources.Common_Cancel, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				searchClass.Stop();
			}
			else
			{
				searchClass.Paused = false;
			}
			toolStripProgressBar.MarqueeAnimationSpeed = 30;
		}
	}
}
