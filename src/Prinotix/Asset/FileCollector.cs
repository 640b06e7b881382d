/*
 * Copies a list of asset files into subfolders of a target directory and points each asset at its
 * new path. CollectFiles runs the stages in order. SetDuplicateOption picks how name clashes are
 * handled. ProcessFiles then repoints each asset in place, queues it for one bulk copy, or queues
 * it for per-file copying. ProcessMassCopy and ProcessIndividualCopy do the copying, and a dialog
 * in the per-file stage can change the clash option. The cancel flag, isUpdated and numCopyFiles
 * are shared by all stages and read by callers afterwards, while Pause, Continue and Cancel are
 * polled inside the loops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.AssetData;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager;
using Prinotix.Manager.Forms;
using static Prinotix.Manager.Relink;
using Prinotix.Manager.ShellControls;
using Prinotix.Settings;
using VelroRen.Core.Helpers;
using Crypto = VelroRen.Core.Helpers.Crypto;
using NameMapping = Prinotix.IO.Shell.NameMapping;

namespace Prinotix.Asset
{
	public class FileCollector
	{
		private bool _isCancel;
		private bool pauseWorker;
		/// <summary>
		/// Clash option chosen for the session; null means none. It is set by the constructor, by
		/// SetDuplicateOption when there are no settings, and by ProcessIndividualCopy when the
		/// dialog answers ApplyToSession.
		/// </summary>
		private DuplicateFileCollect? _duplicateOptionSession;
		/// <summary>
		/// Option used for the current run. It is passed by ref into the dialog path, which may
		/// change it per file.
		/// </summary>
		private DuplicateFileCollect duplicateOption;
		/// <summary>
		/// Value that duplicateOption returns to after each per-file copy whose dialog answer is
		/// DoNotChange.
		/// </summary>
		private DuplicateFileCollect duplicateOptionDefault;

		/// <summary>
		/// File names used by more than one asset. Every occurrence after the first is added, so a
		/// name used three times appears twice.
		/// </summary>
		private readonly List<string> notUniqueFileNames;
		private readonly List<AssetDataCopy> assetsToMassCopy;
		private readonly List<AssetDataCopy> assetsCopyIndividual;
		private readonly IReadOnlyList<AssetData.AssetData> assetFiles;

		private readonly AssetCategory _assetType;
		private readonly string targetDir;
		private bool isUpdated;
		private int numCopyFiles;
		private readonly RelinkSettings _relinkSettings;
		
		public event EventHandler<ProgressChangedEventArgs> CollectItems;

		public FileCollector(IReadOnlyList<AssetData.AssetData> assetFiles, AssetCategory assetType, string targetDir, RelinkSettings relinkSettings, DuplicateFileCollect? defaultOption)
		{
			this.assetFiles = assetFiles;
			_assetType = assetType;
			this.targetDir = targetDir;
			_relinkSettings = relinkSettings;
			isUpdated = false;
			numCopyFiles = 0;

			_isCancel = false;
			notUniqueFileNames = new List<string>();
			assetsToMassCopy = new List<AssetDataCopy>();
			assetsCopyIndividual = new List<AssetDataCopy>();
			_duplicateOptionSession = defaultOption;

			// Collect assets where there is a duplicate file name used in different folders
			HashSet<string> hash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			// Example: a\tex.png, b\tex.png and c\tex.png fail hash.Add on the second and third,
			// giving ["tex.png", "tex.png"]. Lookup is by name alone, so the first asset with that
			// name also matches later.
			notUniqueFileNames = assetFiles
				.Where(file => !hash.Add(AssetPath.GetFileName(file.ResolvedFileName)))
				.Select(file => AssetPath.GetFileName(file.ResolvedFileName)).ToList();
		}

		/// <summary>
		/// assetFiles and resolvedFiles are parallel arrays, so resolvedFiles needs at least as
		/// many entries. With no relink settings, the extension filter is off and clashes go to the
		/// compare dialog.
		/// </summary>
		public FileCollector(string[] assetFiles, string[] resolvedFiles, string targetDir)
		{
			List<AssetData.AssetData> assetDataFiles = new List<AssetData.AssetData>();
			for (int i = 0; i < assetFiles.Length; i++)
			{
				AssetData.AssetData asset = new AssetData.AssetData(assetFiles[i], resolvedFiles[i], "");
				assetDataFiles.Add(asset);
			}

			this.assetFiles = assetDataFiles;
			_assetType = AssetCategory.Map;
			this.targetDir = targetDir;
			_relinkSettings = null;
			isUpdated = false;
			numCopyFiles = 0;

			this.targetDir = targetDir;
			_isCancel = false;
			notUniqueFileNames = new List<string>();
			assetsToMassCopy = new List<AssetDataCopy>();
			assetsCopyIndividual = new List<AssetDataCopy>();
			_duplicateOptionSession = DuplicateFileCollect.DisplayFileCompareDialog;
			
			// Collect assets where there is a duplicate file name used in different folders
			HashSet<string> hash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			notUniqueFileNames = assetDataFiles
				.Where(file => !hash.Add(AssetPath.GetFileName(file.ResolvedFileName)))
				.Select(file => AssetPath.GetFileName(file.ResolvedFileName)).ToList();

			// Static setting shared with BitmapCompareForm. CollectFiles sets it again when it
			// finishes.
			BitmapCompareForm.DefaultActions = ActionDefault.Ask;
		}
		
		/// <summary>
		/// Pairs an asset with its source path and planned destination. Because it is a struct, a
		/// failed FirstOrDefault gives a default value whose Asset is null.
		/// </summary>
		private struct AssetDataCopy
		{
			public readonly AssetData.AssetData Asset;
			public readonly string OrigFileName;
			public readonly string NewFileName;

			public AssetDataCopy(AssetData.AssetData asset, string origFileName, string newFileName)
			{
				Asset = asset;
				OrigFileName = origFileName;
				NewFileName = newFileName;
			}
		}
		
		public DuplicateFileCollect? CollectOption
		{
			get { return _duplicateOptionSession; }
		}
		
		/// <summary>
		/// Backed by a static on BitmapCompareForm, so every collector shares it.
		/// </summary>
		public IWin32Window OwnerWindow
		{
			get { return BitmapCompareForm.OwnerWindow; }
			set { BitmapCompareForm.OwnerWindow = value; }
		}

		/// <summary>
		/// Gets the files.
		/// </summary>
		/// <param name="processIflFiles">if set to <c>true</c> [process IFL files].</param>
		public void CollectFiles(bool processIflFiles = false)
		{
			// Keyed by asset index so the entries can be matched to the same asset after copying.
			// Old and new path are both the current path because nothing has been copied yet.
			Dictionary<int, NameMapping> GetIflFiles()
			{
				Dictionary<int, NameMapping> files = new Dictionary<int, NameMapping>();
				for (int index = 0; index < assetFiles.Count; index++)
				{
					AssetData.AssetData assetFile = assetFiles[index];
					if (StringExtensions.EndsIgnoreCase(assetFile.ResolvedFileName, ".ifl") && FileEx.Exists(assetFile.ResolvedFileName))
					{
						files[index] = new NameMapping(assetFile.ResolvedFileName, assetFile.ResolvedFileName);
					}
				}

				return files;
			}

			// Can be changed only by the dialog path in ProcessIndividualCopy. UpdateSettings acts
			// only on SetDefault.
			var updateCollectOption = ActionDefault.DoNotChange;
			Dictionary<int, NameMapping> iflFiles = null;
			if (processIflFiles)
			{
				iflFiles = GetIflFiles();
			}

			// SetDuplicateOption must run before ProcessFiles, which reads duplicateOption. The
			// stages run back to back, and a cancel stops only the loop that checks it, so queued
			// bulk copies still run after ProcessFiles returns early.
			SetDuplicateOption();
			ProcessFiles();
			ProcessMassCopy();
			ProcessIndividualCopy(ref updateCollectOption);

			if (processIflFiles)
			{
				// New mappings are gathered first and applied afterwards, because assigning into a
				// Dictionary while enumerating it throws.
				List<KeyValuePair<int, NameMapping>> iflNewPaths = new List<KeyValuePair<int, NameMapping>>();
				foreach (var iflFile in iflFiles)
				{
					var asset = assetFiles[iflFile.Key];
					// Pairs the path from before the copy with the asset's ResolvedFileName as
					// read after the copy stages.
					NameMapping newMapping = new NameMapping(iflFile.Value.OldPath, asset.ResolvedFileName);
					iflNewPaths.Add(new KeyValuePair<int, NameMapping>(iflFile.Key, newMapping));
				}

				foreach (var iflPaths in iflNewPaths)
				{
					iflFiles[iflPaths.Key] = iflPaths.Value;
				}
				
				IflFileManager.ProcessIflFiles(iflFiles, true);
			}
			
			UpdateSettings(updateCollectOption);

			BitmapCompareForm.DefaultActions = ActionDefault.DoNotChange | ActionDefault.ApplyToSession | ActionDefault.SetDefault;
		}

		/// <summary>
		/// Determines whether this instance is canceled.
		/// </summary>
		/// <returns>bool</returns>
		public bool IsCanceled()
		{
			return _isCancel;
		}

		/// <summary>
		/// Determines whether this instance is updated.
		/// </summary>
		/// <returns>bool</returns>
		public bool IsUpdated()
		{
			return isUpdated;
		}

		/// <summary>
		/// Gets the number of copy files.
		/// </summary>
		/// <returns>int</returns>
		public int GetNumFiles()
		{
			return numCopyFiles;
		}

		/// <summary>
		/// Returns collection of assets.
		/// </summary>
		/// <returns>IReadOnlyList</returns>
		public IReadOnlyList<AssetData.AssetData> GetAssets()
		{
			return assetFiles;
		}

		/// <summary>
		/// Cancels the process.
		/// </summary>
		public void Cancel()
		{
			_isCancel = true;
		}

		public void Pause()
		{
			pauseWorker = true;
		}

		public void Continue()
		{
			pauseWorker = false;
		}

		/// <summary>
		/// Sets the duplicate option.
		/// </summary>
		private void SetDuplicateOption()
		{
			// With no settings, the session choice is used, or the compare dialog when there is
			// none.
			if (_relinkSettings == null)
			{
				if (_duplicateOptionSession == null)
				{
					_duplicateOptionSession = DuplicateFileCollect.DisplayFileCompareDialog;
				}

				duplicateOption = _duplicateOptionSession.Value;
				duplicateOptionDefault = duplicateOption;
				return;
			}

			// Always rename file on copy when Archive is enabled
			if (_relinkSettings.EnableArchive)
			{
				duplicateOption = DuplicateFileCollect.SetNewPath;
			}
			else if (_duplicateOptionSession != null)
			{
				duplicateOption = _duplicateOptionSession.Value;
			}
			else
			{
				duplicateOption = _relinkSettings.DuplicateFileCollect;
			}

			duplicateOptionDefault = duplicateOption;
		}
		
		/// <summary>
		/// Processes the files.
		/// </summary>
		private void ProcessFiles()
		{
			for (int i = 0; i < assetFiles.Count; i++)
			{
				if (IsCanceled())
				{
					return;
				}

				PauseProcess();

				// Progress is reported for every asset when there are fewer than 100, otherwise on
				// every fifth. Example: with 250 assets and i = 4, the report is 100 * 5 / 250 =
				// 2.
				if (assetFiles.Count < 100 || i % 5 == 0)
				{
					// The flag is read before the event is raised, so a Cancel from a handler is
					// picked up by the check at the top of the next pass.
					var cancel = IsCanceled();
					OnReportProgress(100 * (i + 1) / assetFiles.Count);
					if (cancel)
					{
						Cancel();
						return;
					}
				}

				AssetData.AssetData assetFile = assetFiles[i];

				// Excluded or missing sources are skipped, and their asset paths stay unchanged.
				if (IsCollectExcludeAsset(assetFile.FileName, _relinkSettings) ||
				    !FileEx.Exists(assetFile.ResolvedFileName))
				{
					continue;
				}

				// Get target directory up to parent folder name before filename
				string folder = SortAssets.GetDirectoryNameByAsset(assetFile, _assetType, _relinkSettings);
				string targetFullName = Path.Combine(targetDir, folder, Path.GetFileName(assetFile.ResolvedFileName));

				// The source is already at its destination, so only the path is updated and
				// nothing is copied.
				if (AssetPath.IsPathEquals(assetFile.ResolvedFileName, targetFullName))
				{
					assetFile.UpdateFileName(targetFullName);
					isUpdated = true;
				}
				else if (notUniqueFileNames.Contains(AssetPath.GetFileName(assetFile.ResolvedFileName), true))
				{
					AssetDataCopy assetData = new AssetDataCopy(assetFile, assetFile.ResolvedFileName, targetFullName);
					assetsCopyIndividual.Add(assetData);
				}
				else
				{
					if (FileEx.Exists(targetFullName))
					{
						// If the existing target has the same MD5 as the source, the asset is
						// repointed without copying.
						string myHash = Crypto.GetMD5HashFromFile(assetFile.ResolvedFileName);
						if (Crypto.GetMD5HashFromFile(targetFullName) == myHash)
						{
							assetFile.UpdateFileName(targetFullName);
							isUpdated = true;
							continue;
						}

						switch (duplicateOption)
						{
							case DuplicateFileCollect.KeepOldPath:
								continue;
							// Repoints the asset at the existing target without copying.
							case DuplicateFileCollect.SetNewPathNotReplaceAutoRename:
								assetFile.UpdateFileName(targetFullName);
								isUpdated = true;
								continue;
							// Queues a bulk copy onto the existing target.
							case DuplicateFileCollect.SetNewPathReplace:
								AssetDataCopy dataAlpha = new AssetDataCopy(assetFile, assetFile.ResolvedFileName, targetFullName);
								assetsToMassCopy.Add(dataAlpha);
								assetFile.UpdateFileName(targetFullName);
								isUpdated = true;
								continue;
							case DuplicateFileCollect.SetNewPath:
								// Finds a free name. Example: if wood.jpg exists, it tries "wood
								// (1).jpg", then "wood (2).jpg", until a name is unused.
								int indexRename = 1;
								while (FileEx.Exists(targetFullName))
								{
									string uniqueFileName = $@"{Path.GetFileNameWithoutExtension(assetFile.ResolvedFileName)} ({indexRename}){Path.GetExtension(assetFile.ResolvedFileName)}";
									targetFullName = Path.Combine(targetDir, folder, uniqueFileName);
									indexRename++;
								}

								AssetDataCopy dataRename = new AssetDataCopy(assetFile, assetFile.ResolvedFileName, targetFullName);
								assetsToMassCopy.Add(dataRename);
								assetFile.UpdateFileName(targetFullName);
								isUpdated = true;
								continue;
							// Deferred to ProcessIndividualCopy, which may show the compare
							// dialog.
							case DuplicateFileCollect.DisplayFileCompareDialog:
								AssetDataCopy asset = new AssetDataCopy(assetFile, assetFile.ResolvedFileName, targetFullName);
								assetsCopyIndividual.Add(asset);
								continue;
							default:
								throw new ArgumentOutOfRangeException();
						}
					}

					// The target does not exist yet, so the plain bulk copy is used.
					AssetDataCopy data = new AssetDataCopy(assetFile, assetFile.ResolvedFileName, targetFullName);
					assetsToMassCopy.Add(data);
				}
			}
		}
		
		private void ProcessMassCopy()
		{
			if (assetsToMassCopy.Count <= 0)
			{
				return;
			}
			
			List<NameMapping> mapping = new List<NameMapping>();
			foreach (AssetDataCopy assetData in assetsToMassCopy)
			{
				NameMapping newMapping = new NameMapping(assetData.OrigFileName, assetData.NewFileName);
				mapping.Add(newMapping);
			}

			// One shell operation copies the whole batch. RenameOnCollision is off, so
			// destinations stay as planned.
			FileOperation fo = new FileOperation(mapping.ToArray()) { RenameOnCollision = false };
			FileOperation.OwnerWindow = OwnerWindow?.Handle ?? IntPtr.Zero;
			// A failed copy cancels the run and leaves asset paths as ProcessFiles set them.
			if (!fo.Copy(true))
			{
				Cancel();
				return;
			}

			numCopyFiles += fo.OperationResult.Length;

			foreach (NameMapping mapping1 in fo.OperationResult)
			{
				// Results are matched back by source path, and the first queued entry with that
				// path wins.
				AssetDataCopy dataMass = assetsToMassCopy.FirstOrDefault(assetData => AssetPath.IsPathEquals(assetData.OrigFileName, mapping1.OldPath));
				dataMass.Asset?.UpdateFileName(mapping1.NewPath);
			}

			isUpdated = true;
		}
		
		private void ProcessIndividualCopy(ref ActionDefault updateCollectOption)
		{
			bool cancel = false;
			foreach (AssetDataCopy assetData in assetsCopyIndividual)
			{
				PauseProcess();
				
				string folder = SortAssets.GetDirectoryNameByAsset(assetData.Asset, _assetType, _relinkSettings);
				// The destination is recomputed from the folder and source name; the stored
				// NewFileName is not used here.
				var newPath = Path.Combine(targetDir, folder, Path.GetFileName(assetData.OrigFileName));

				// AssetCopy may rewrite newPath, duplicateOption and updateCollectOption through
				// the dialog.
				if (AssetCopy(assetData.OrigFileName, ref newPath, ref cancel, ref duplicateOption, ref updateCollectOption))
				{
					switch (updateCollectOption)
					{
						// Limits the dialog's choice to this one file.
						case ActionDefault.DoNotChange:
							duplicateOption = duplicateOptionDefault;
							break;
						case ActionDefault.ApplyToSession:
							// Keeps the choice for the remaining files and exposes it through
							// CollectOption.
							_duplicateOptionSession = duplicateOption;
							break;
						// Keeps the choice; UpdateSettings saves it once the run ends.
						case ActionDefault.SetDefault:
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}

					if (cancel)
					{
						Cancel();
						return;
					}

					assetData.Asset.UpdateFileName(newPath);
					isUpdated = true;
					
					// Also counts the case where source and destination are equal and no copy
					// happened.
					numCopyFiles++;
				}

				if (cancel || IsCanceled())
				{
					Cancel();
					return;
				}
			}
		}
		
		/// <summary>
		/// Updates the settings.
		/// </summary>
		/// <param name="updateCollectOption"></param>
		private void UpdateSettings(ActionDefault updateCollectOption)
		{
			// Archive runs force SetNewPath, and this check keeps that forced value out of the
			// saved settings.
			if (updateCollectOption == ActionDefault.SetDefault && 
			    _relinkSettings != null &&
			    !_relinkSettings.EnableArchive)
			{
				_relinkSettings.DuplicateFileCollect = duplicateOption;
			}
		}
		
		/// <summary>
		/// Defines a predicate to exclude asset by extension type, when Collect Exclude is not disabled nor Archive is enabled.
		/// </summary>
		/// <param name="file">Filename.</param>
		/// <param name="relinkSettings">Our relink settings to test for.</param>
		/// <returns><c>true</c> if asset should be excluded, otherwise <c>false</c>.</returns>
		internal static bool IsCollectExcludeAsset(string file, RelinkSettings relinkSettings)
		{
			// The filter applies only when settings exist, archive is off and exclusion is
			// enabled.
			if (relinkSettings == null ||
			    relinkSettings.EnableArchive ||
			    relinkSettings.DisableExcludeCollectExtensions)
			{
				return false;
			}

			string ext = AssetPath.GetExtension(file);
			// In Exclude mode, listed extensions are skipped; in the other mode, unlisted ones
			// are. Example: in Exclude mode with ".psd" listed, a.psd returns true.
			return relinkSettings.ExcludeCollectType == RelinkSettings.FilterType.Exclude ?
				relinkSettings.ExcludeCollectExtensions.Contains(ext, true) :
				!relinkSettings.ExcludeCollectExtensions.Contains(ext, true);
		}
		
		/// <summary>
		/// Copies the assets.
		/// </summary>
		/// <param name="resolvedPath"></param>
		/// <param name="newAssetPath"></param>
		/// <param name="cancel"></param>
		/// <param name="duplicateOption"></param>
		/// <param name="updateCollectOption"></param>
		/// <returns></returns>
		private static bool AssetCopy(string resolvedPath, ref string newAssetPath, ref bool cancel, ref DuplicateFileCollect duplicateOption, ref ActionDefault updateCollectOption)
		{
			// Returns true when the caller should repoint the asset to newAssetPath. A missing
			// source returns false.
			if (!FileEx.Exists(resolvedPath))
			{
				return false;
			}

			if (AssetPath.IsPathEquals(newAssetPath, resolvedPath))
			{
				return true;
			}

			if (FileEx.Exists(newAssetPath))
			{
				switch (duplicateOption)
				{
					// Leaves the asset on its old path.
					case DuplicateFileCollect.KeepOldPath:
						return false;
					// Repoints the asset to the existing target without copying.
					case DuplicateFileCollect.SetNewPathNotReplaceAutoRename:
						return true;
					default:
						// The shell helper may show a dialog and return a new path and options by
						// ref.
						bool result = Manager.Assets.Tracking.Utility.ShellFileProcessStart(new ShellListItem(resolvedPath), FileOperationType.Copy, ref newAssetPath, ref cancel, ref duplicateOption, ref updateCollectOption);
						return result;
				}
			}

			if (!string.IsNullOrWhiteSpace(newAssetPath))
			{
				newAssetPath = AssetPath.GetFullPath(newAssetPath);
			}

			FileProcess fp = new FileProcess(resolvedPath, newAssetPath, FileProcess.Options.Copy);

			if (!fp.Copy())
			{
				// A failed copy sets cancel, which makes ProcessIndividualCopy stop the whole run.
				cancel = true;
				return false;
			}

			// Takes the path the copy actually wrote to.
			newAssetPath = fp.OperationResult[0].NewPath;

			return true;
		}
		
		/// <summary>
		/// Waits while paused, processing window messages every 50 ms so the message loop on this
		/// thread keeps running.
		/// </summary>
		private void PauseProcess()
		{
			while (pauseWorker)
			{
				if (!pauseWorker)
				{
					break;
				}

				Application.DoEvents();
				System.Threading.Thread.Sleep(50);
			}
		}
		
		/// <summary>
		/// Raises the event on the calling thread and does nothing when it has no handlers.
		/// </summary>
		private void OnReportProgress(int percentProgress)
		{
			if (CollectItems == null)
			{
				return;
			}
			
			ProgressChangedEventArgs e = new ProgressChangedEventArgs(percentProgress, null);
			CollectItems(this, e);
		}
	}
}
