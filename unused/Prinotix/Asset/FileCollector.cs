/*
 * Copies resolved asset files into subdirectories of a target directory and points each asset at
 * its new location. CollectFiles runs the stages in order: choose the collision option, then sort
 * each asset into a mass-copy list, an individual-copy list or an immediate path change. It then
 * copies the mass list in one file operation and copies the rest one by one with prompts. Finally
 * it can rewrite .ifl lists and save the chosen option. Cancel, Pause and Continue set flags that
 * the loops check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Prinotix.AssetData;
using Prinotix.Configuration;
using Prinotix.Manager.Assets.Tracking;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Relink;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Settings;
using Crypto = Prinotix.Manager.Crypto;


namespace Prinotix.Asset
{
    public class FileCollector
    {
        /// <summary>
        /// Set by Cancel or by a failed copy; ProcessFiles and ProcessIndividualCopy stop when they
        /// see it.
        /// </summary>
        private bool _isCancel;
        /// <summary>
        /// PauseProcess loops while this is true.
        /// </summary>
        private bool pauseWorker;

        /// <summary>
        /// The option kept for the session; it is exposed by CollectOption and overrides the saved
        /// setting in SetDuplicateOption.
        /// </summary>
        private DuplicateFileCollect? _duplicateOptionSession;
        /// <summary>
        /// The working option used for collisions; prompts in AssetCopy can change it.
        /// </summary>
        private DuplicateFileCollect duplicateOption;
        /// <summary>
        /// The option restored after a prompt returns ActionDefault.All.
        /// </summary>
        private DuplicateFileCollect duplicateOptionDefault;
        /// <summary>
        /// Holds file names shared by more than one asset; assets with these names always go
        /// through individual copy.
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

            var hash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // hash.Add fails on the second and later occurrences only. Three assets named "a.tga"
            // therefore put "a.tga" into the list twice, and a unique name never appears.
            notUniqueFileNames = assetFiles.Where(file => !hash.Add(AssetPath.GetFileName(file.ResolvedFileName)))
                                         .Select(file => AssetPath.GetFileName(file.ResolvedFileName))
                                         .ToList();
        }

        /// <summary>
        /// Used from Plugin
        /// </summary>
        /// <param name="assetFiles"></param>
        /// <param name="resolvedFiles"></param>
        /// <param name="targetDir"></param>
        public FileCollector(string[] assetFiles, string[] resolvedFiles, string targetDir)
        {
            // Pairs assetFiles[i] with resolvedFiles[i], so resolvedFiles must be at least as long
            // as assetFiles. With no relink settings, nothing is excluded by extension and the
            // session option is CheckBitmap.
            var files = new List<AssetData.AssetData>();
            for (var i = 0; i < assetFiles.Length; i++)
            {
                var asset = new AssetData.AssetData(assetFiles[i], resolvedFiles[i], "");
                files.Add(asset);
            }

            this.assetFiles = files;
            _assetType = AssetCategory.Other;
            this.targetDir = targetDir;
            _relinkSettings = null;
            isUpdated = false;
            numCopyFiles = 0;

            this.targetDir = targetDir;
            _isCancel = false;
            notUniqueFileNames = new List<string>();
            assetsToMassCopy = new List<AssetDataCopy>();
            assetsCopyIndividual = new List<AssetDataCopy>();
            _duplicateOptionSession = DuplicateFileCollect.CheckBitmap;

            var hash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            notUniqueFileNames = files.Where(file => !hash.Add(AssetPath.GetFileName(file.ResolvedFileName))).Select(file => AssetPath.GetFileName(file.ResolvedFileName)).ToList();
            // These defaults are static and shared by all instances; CollectFiles sets them again,
            // adding Cancel, when it ends.
            BitmapCompareForm.DefaultActions = ActionDefault.All | ActionDefault.Session;
        }

        /// <summary>
        /// Records a copy's source and target. OrigFileName is the key used to map file-operation
        /// results back to the asset.
        /// </summary>
        private readonly struct AssetDataCopy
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

        public DuplicateFileCollect? CollectOption => _duplicateOptionSession;

        /// <summary>
        /// Stored on the static BitmapCompareForm, so setting it affects every instance.
        /// </summary>
        public IWin32Window OwnerWindow { get => BitmapCompareForm.OwnerWindow; set => BitmapCompareForm.OwnerWindow = value; }

        public void CollectFiles(bool processIflFiles = false)
        {
            // Keys are indices into assetFiles. Only .ifl files that exist are kept, and old and
            // new paths both start as the pre-copy path.
            Dictionary<int, NameMapping> GetIflFiles()
            {
                var result = new Dictionary<int, NameMapping>();
                for (var i = 0; i < assetFiles.Count; i++)
                {
                    var data = assetFiles[i];
                    if (data.ResolvedFileName.EndsIgnoreCase(".ifl") && FileEx.Exists(data.ResolvedFileName))
                    {
                        result[i] = new NameMapping(data.ResolvedFileName, data.ResolvedFileName);
                    }
                }

                return result;
            }

            // Starts as All; individual-copy prompts may change it to Session or Cancel, and
            // UpdateSettings reads the final value.
            var updateCollectOption = ActionDefault.All;
            Dictionary<int, NameMapping> iflFiles = null;
            if (processIflFiles)
            {
                // Taken before copying, because the copy stages change each asset's
                // ResolvedFileName.
                iflFiles = GetIflFiles();
            }

            SetDuplicateOption();

            ProcessFiles();
            ProcessMassCopy();
            ProcessIndividualCopy(ref updateCollectOption);

            if (processIflFiles)
            {
                // Pairs each list's original path with the asset's current path. An .ifl that was
                // not moved gets NewPath equal to OldPath, so it is rewritten where it is.
                var iflTmp = new List<KeyValuePair<int, NameMapping>>();
                foreach (var kp in iflFiles)
                {
                    var data = assetFiles[kp.Key];
                    var mapping = new NameMapping(kp.Value.OldPath, data.ResolvedFileName);
                    iflTmp.Add(new KeyValuePair<int, NameMapping>(kp.Key, mapping));
                }

                // Results are applied after enumeration, because assigning into a Dictionary while
                // enumerating it throws InvalidOperationException.
                foreach (var kp in iflTmp)
                {
                    iflFiles[kp.Key] = kp.Value;
                }

                // Passing true copies found frames next to each new list and writes them as bare
                // names.
                IflFileManager.ProcessIflFiles(iflFiles, true);
            }

            UpdateSettings(updateCollectOption);
            BitmapCompareForm.DefaultActions = ActionDefault.All | ActionDefault.Session | ActionDefault.Cancel;
        }

        /// <summary>
        /// Check if file collecting was canceled
        /// </summary>
        public bool IsCanceled()
        {
            return _isCancel;
        }

        /// <summary>
        /// Check if bitmap resolved paths were changed.
        /// (when collecting was canceled but some files were copied, isUpdated will be true)
        /// </summary>
        public bool IsUpdated()
        {
            return isUpdated;
        }

        /// <summary>
        /// Counts files reported by the mass file operation plus each successful individual copy.
        /// </summary>
        public int GetNumFiles()
        {
            return numCopyFiles;
        }

        /// <summary>
        /// Returns the same list passed in, whose entries the copy stages update in place.
        /// </summary>
        public IReadOnlyList<AssetData.AssetData> GetAssets()
        {
            return assetFiles;
        }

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
        /// With no relink settings, the session option is used, defaulting to CheckBitmap. With
        /// settings, archive mode forces Rename; otherwise a session option wins over the saved
        /// one. The result is also kept as the default to restore.
        /// </summary>
        private void SetDuplicateOption()
        {
            if (_relinkSettings == null)
            {
                _duplicateOptionSession ??= DuplicateFileCollect.CheckBitmap;
                duplicateOption = _duplicateOptionSession.Value;
                duplicateOptionDefault = duplicateOption;

                return;
            }

            if (_relinkSettings.EnableArchive)
            {
                duplicateOption = DuplicateFileCollect.Rename;
            }
            else
            {
                duplicateOption = _duplicateOptionSession ?? _relinkSettings.DuplicateFileCollect;
            }
            
            duplicateOptionDefault = duplicateOption;
        }

        /// <summary>
        /// Sorts each asset into a path update, the mass list or the individual list. Assets with
        /// an excluded extension or a missing source are left untouched.
        /// </summary>
        private void ProcessFiles()
        {
            for (var i = 0; i < assetFiles.Count; i++)
            {
                if (IsCanceled()) break;
                PauseProcess();

                // Below 100 assets every step reports; from 100 up only every fifth does, e.g. 200
                // assets report 0% at i=0 and 3% at i=5.
                if (assetFiles.Count < 100 || i % 5 == 0)
                {
                    var isChanged = IsCanceled();
                    OnReportProgress(100 * (i + 1) / assetFiles.Count);
                    if (isChanged)
                    {
                        Cancel();
                        return;
                    }
                }

                var assetData = assetFiles[i];
                if (IsCollectExcludeAsset(assetData.FileName, _relinkSettings) || !FileEx.Exists(assetData.ResolvedFileName))
                {
                    continue;
                }

                var subDir = SortAssets.GetDirectoryNameByAsset(assetData, _assetType, _relinkSettings);
                // Target is targetDir, then the per-asset subdirectory, then the source file name.
                var newFileName = Path.Combine(targetDir, subDir, Path.GetFileName(assetData.ResolvedFileName));
              
                // The asset is already at its target, so only its path is updated and no copy is
                // made.
                if (AssetPath.IsPathEquals(assetData.ResolvedFileName, newFileName))
                {
                    assetData.UpdateFileName(newFileName);
                    isUpdated = true;
                }
                else if (notUniqueFileNames.Contains(AssetPath.GetFileName(assetData.ResolvedFileName), true))
                {
                    // A shared name always goes to individual copy, whatever the duplicate option,
                    // so each collision is settled one file at a time.
                    var asset = new AssetDataCopy(assetData, assetData.ResolvedFileName, newFileName);
                    assetsCopyIndividual.Add(asset);
                }
                else if (FileEx.Exists(newFileName))
                {
                    // An MD5 match means the target already holds the same content; the asset is
                    // pointed at it and not copied.
                    var inputHash = Crypto.GetMD5HashFromFile(assetData.ResolvedFileName);
                    if (Crypto.GetMD5HashFromFile(newFileName) == inputHash)
                    {
                        assetData.UpdateFileName(newFileName);
                        isUpdated = true;
                        continue;
                    }

                    // Skip leaves the asset at its source. OverWrite points the asset at the
                    // existing target file without copying anything.
                    switch (duplicateOption)
                    {
                        case DuplicateFileCollect.Skip:
                            break;
                        case DuplicateFileCollect.OverWrite:
                            assetData.UpdateFileName(newFileName);
                            isUpdated = true;
                            break;
                        case DuplicateFileCollect.CheckBitmap:
                        {
                            var asset = new AssetDataCopy(assetData, assetData.ResolvedFileName, newFileName);
                            assetsCopyIndividual.Add(asset);
                            break;
                        }
                        // The path is updated now; ProcessMassCopy updates it again from the
                        // operation result.
                        case DuplicateFileCollect.MassCopy:
                        {
                            var asset = new AssetDataCopy(assetData, assetData.ResolvedFileName, newFileName);
                            assetsToMassCopy.Add(asset);
                            assetData.UpdateFileName(newFileName);
                            isUpdated = true;
                            break;
                        }
                        case DuplicateFileCollect.Rename:
                        {
                            // Tries "tex (1).tga", "tex (2).tga" and so on in the same
                            // subdirectory until a name is free on disk.
                            var i2 = 1;
                            while (FileEx.Exists(newFileName))
                            {
                                var newFileName2 = string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(assetData.ResolvedFileName), i2, Path.GetExtension(assetData.ResolvedFileName));
                                newFileName = Path.Combine(targetDir, subDir, newFileName2);
                                i2++;
                            }
                            var asset = new AssetDataCopy(assetData, assetData.ResolvedFileName, newFileName);
                            assetsToMassCopy.Add(asset);
                            assetData.UpdateFileName(newFileName);
                            isUpdated = true;
                            break;
                        }
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    // No file is at the target yet, so the asset joins the mass copy.
                    var asset = new AssetDataCopy(assetData, assetData.ResolvedFileName, newFileName);
                    assetsToMassCopy.Add(asset);
                }
            }
        }

        /// <summary>
        /// Copies all queued files in one FileOperation and maps each reported result back to its
        /// asset. A failed operation cancels the whole collection.
        /// </summary>
        private void ProcessMassCopy()
        {
            if (assetsToMassCopy.Count <= 0)
            {
                return;
            }

            var dataList = new List<NameMapping>();
            foreach (var assetData in assetsToMassCopy)
            {
                var data = new NameMapping(assetData.OrigFileName, assetData.NewFileName);
                dataList.Add(data);
            }

            var fileOperation = new FileOperation(dataList.ToArray())
            {
                RenameOnCollision = false
            };

            FileOperation.OwnerWindow = OwnerWindow?.Handle ?? IntPtr.Zero;
            if (!fileOperation.Copy(true))
            {
                Cancel();
                return;
            }

            numCopyFiles += fileOperation.OperationResult.Length;
            foreach (var mapping in fileOperation.OperationResult)
            {
                // Results are matched by source path. FirstOrDefault on the struct yields a
                // default value with a null Asset when nothing matches, hence the null check.
                assetsToMassCopy.FirstOrDefault(assetData => AssetPath.IsPathEquals(assetData.OrigFileName, mapping.OldPath)).Asset?.UpdateFileName(mapping.NewPath);
            }

            isUpdated = true;
        }

        /// <summary>
        /// Copies each queued asset in turn, letting AssetCopy prompt on collisions. The prompt
        /// result decides whether the chosen option applies only now (All), for the session
        /// (Session), or is kept for saving (Cancel).
        /// </summary>
        private void ProcessIndividualCopy(ref ActionDefault updateCollectOption)
        {
            var cancel = false;
            foreach (var assetCopy in assetsCopyIndividual)
            {
                PauseProcess();
                var subDir = SortAssets.GetDirectoryNameByAsset(assetCopy.Asset, _assetType, _relinkSettings);
                // The target is rebuilt from the original name, so any name chosen in ProcessFiles
                // is not reused here.
                var newFileName = Path.Combine(targetDir, subDir, Path.GetFileName(assetCopy.OrigFileName));

                // AssetCopy may change the target path, the cancel flag, the working option and
                // the prompt result through its ref arguments.
                if (AssetCopy(assetCopy.OrigFileName, ref newFileName, ref cancel, ref duplicateOption, ref updateCollectOption))
                {
                    switch (updateCollectOption)
                    {
                        case ActionDefault.All:
                            duplicateOption = duplicateOptionDefault;
                            break;
                        case ActionDefault.Session:
                            _duplicateOptionSession = duplicateOption;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                        case ActionDefault.Cancel:
                            break;
                    }

                    if (cancel)
                    {
                        Cancel();
                        break;
                    }

                    assetCopy.Asset.UpdateFileName(newFileName);
                    isUpdated = true;
                    numCopyFiles++;
                }

                // Stops after a failed copy or a cancel requested from outside, even if this asset
                // was not updated.
                if (cancel || IsCanceled())
                {
                    Cancel();
                    break;
                }
            }
        }

        private void UpdateSettings(ActionDefault updateCollectOption)
        {
            // The working option is saved to settings only when the last prompt result was Cancel
            // and archive mode is off.
            if (updateCollectOption == ActionDefault.Cancel && _relinkSettings != null && !_relinkSettings.EnableArchive)
            {
                _relinkSettings.DuplicateFileCollect = duplicateOption;
            }
        }

        /// <summary>
        /// Returns true when the asset must be skipped. In Exclude mode listed extensions are
        /// skipped; in the other mode every unlisted extension is skipped. Null settings, archive
        /// mode or the disable flag skip nothing.
        /// </summary>
        internal static bool IsCollectExcludeAsset(string file, RelinkSettings relinkSettings)
        {
            if (relinkSettings == null || relinkSettings.EnableArchive || relinkSettings.DisableExcludeCollectExtensions)
            {
                return false;
            }

            var extension = AssetPath.GetExtension(file);
            if (relinkSettings.ExcludeCollectType == RelinkSettings.FilterType.Exclude)
            {
                return relinkSettings.ExcludeCollectExtensions.Contains(extension, true);
            }
            return !relinkSettings.ExcludeCollectExtensions.Contains(extension, true);
        }

        /// <summary>
        /// Returns true when the caller should point the asset at newAssetPath. Skip and OverWrite
        /// return true for an existing target without copying, so the asset takes the existing
        /// file. Other options hand the collision to the shell copy, which can change the path,
        /// option, prompt result or cancel flag.
        /// </summary>
        private static bool AssetCopy(
            string resolvedPath, 
            ref string newAssetPath, 
            ref bool cancel,
            ref DuplicateFileCollect duplicateOption,
            ref ActionDefault updateCollectOption)
        {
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
                    case DuplicateFileCollect.Skip:
                        return true;
                    case DuplicateFileCollect.OverWrite:
                        return true;
                    default:
                        var res = Utility.ShellFileProcessStart(new Manager.ShellControls.ShellListItem(resolvedPath), FileOperationType.Copy, ref newAssetPath, ref cancel, ref duplicateOption, ref updateCollectOption);
                        return res;
                }
            }

            if (!string.IsNullOrWhiteSpace(newAssetPath))
            {
                newAssetPath = AssetPath.GetFullPath(newAssetPath);
            }

            var filesProcess = new FileProcess(resolvedPath, newAssetPath, FileProcess.Options.NoOverwrite);

            // A failed copy sets cancel, so the caller stops the individual stage.
            if (!filesProcess.Copy())
            {
                cancel = true;
                return false;
            }

            // The path actually written is taken from the operation result.
            newAssetPath = filesProcess.OperationResult[0].NewPath;
            return true;
        }

        /// <summary>
        /// Waits while paused, pumping Windows messages every 50 ms so the UI keeps running and
        /// Continue can clear the flag.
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
                Thread.Sleep(50);
            }
        }

        private void OnReportProgress(int percentProgress)
        {
            // Raise the event by using the () operator.
            if (CollectItems == null) return;
            // Only the percentage is sent; UserState is null.
            var progressArgs = new ProgressChangedEventArgs(percentProgress, null);
            CollectItems(this, progressArgs);
        }
    }
}
