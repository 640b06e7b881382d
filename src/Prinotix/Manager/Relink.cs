/*
 * Runs batch relinking over up to three scene or VrMat files in the host application. For each
 * file, TraceAssets loads the asset list, backs the scene up, applies find-and-replace, searches
 * disk for unresolved assets, collects files into a folder or into a temporary archive tree,
 * rewrites IFL lists, and then follows xrefs with the same routine. Each traced file adds a
 * RelinkData entry, and FormatLog later turns those entries into an XML report. The steps share
 * the Settings object, the IsCancel and pause flags they poll between steps, and the FileCollector
 * of the collect step in progress, which Cancel, Pause and Continue reach directly. Changed paths
 * are written back either through a VrMat's own data or through native arrays passed to
 * DragDropTarget.DataProcess, and progress goes to MaxScript's title bar, progress bar and
 * listener.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Prinotix.Asset;
using Prinotix.AssetData;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.MaxLayers;
using Prinotix.MaxOps;
using static Prinotix.MaxOps.MaxPaths;
using Prinotix.Classes.Extensions;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Settings;
using Prinotix.Proxy;
using Prinotix.WinApi.Window;

namespace Prinotix.Manager
{
    using Prinotix.Manager.Localization.Properties;
    using SearchFlags = Prinotix.Configuration.SearchFlags;
    using FilterItemsEventArgs = Prinotix.Manager.ShellControls.FilterItemsEventArgs;
    using WindowWrapper = Prinotix.Manager.Install.WindowWrapper;
    /// <summary>
    /// Drives one relink run at a time: BatchProcessFiles throws while IsRunning is set. Callers
    /// attach the events before starting, call SetAssetType, and after an archive run read
    /// ArchiveFile, IsArchiveCreated and ArchiveWarnings.
    /// </summary>
    public class Relink
    {
        /// <summary>
        /// Holds the collector of the collect step in progress, and is null between collects, so
        /// the null-conditional calls in Cancel, Pause and Continue do nothing then.
        /// </summary>
        private FileCollector fileCollector;
        /// <summary>
        /// Window handle taken in the constructor. Each FileCollector gets it wrapped as its owner
        /// window, so dialogs the collector shows have the caller's window as parent.
        /// </summary>
        private IntPtr _parentHandle;
        /// <summary>
        /// Category of the run, set through SetAssetType. TraceAssets skips non-xref files when it
        /// is Model, SortAssets uses it to choose sort rules, and the progress labels print it.
        /// </summary>
        private AssetCategory _assetType;
        /// <summary>
        /// Raised once per processed scene with the overall percent; the UserState it carries is
        /// always null.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Raises ProgressChanged on the calling thread and does nothing when nobody subscribes.
        /// </summary>
        private void OnReportProgress(int percentProgress)
        {
            if (ProgressChanged == null) return;
            var e = new ProgressChangedEventArgs(percentProgress, null);
            ProgressChanged(this, e);
        }
        /// <summary>
        /// Written by Pause and Continue, which may run on another thread while the loop runs;
        /// volatile makes the PauseProcess loop read the current value each time round.
        /// </summary>
        volatile bool pauseWorker;
        /// <summary>
        /// Starts empty and is replaced by the warnings of each BatchArchive call, so after several
        /// scenes it holds only the warnings of the last zip.
        /// </summary>
        public IReadOnlyList<string> ArchiveWarnings { get; private set; } = new List<string>();
        /// <summary>
        /// Null until a collect returns the user's choice for duplicate files; that null is passed
        /// to FileCollector as it stands.
        /// </summary>
        private static DuplicateFileCollect? _duplicateOption;
        /// <summary>
        /// Taken once in the constructor. Backup names incremental backup folders from it, so a
        /// Relink object used for later runs keeps the time of its creation.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// Caps how many xrefs per scene TraceAssets follows, counted by position in the scene's
        /// xref list, not by how many exist on disk.
        /// </summary>
        internal const int MAX_ITEMS_PROCESS = 3;
        internal const int MAX_ASSETS_PROCESS = 5;

        /// <summary>
        /// Reads parent.Handle at once, so parent must not be null. It also clears the static
        /// duplicate-file choice that earlier instances may have left.
        /// </summary>
        public Relink(IWin32Window parent, RelinkSettings relinkSettings, Product.Plugin plugin)
        {
            Settings = relinkSettings;
            Plugin = plugin;
            IsCancel = false;
            IsRunning = false;
            _duplicateOption = null;
            _parentHandle = parent.Handle;
            _startTime = DateTime.Now;
        }

        private Product.Plugin Plugin { get; }
        /// <summary>
        /// This object is changed during a run: Backup turns off Backup.Enable after a failure, and
        /// GetFullBackupPath rewrites Backup.Path when it falls back to the default.
        /// </summary>
        private RelinkSettings Settings { get; }

        /// <summary>
        /// Label of the current step: the asset type alone, or followed by [Search], [Collect] or
        /// [Archive]. Each step sets it as it starts, and nothing clears it.
        /// </summary>
        public string CurrentProcessName { get; private set; }

        public bool IsRunning { get; private set; }
        /// <summary>
        /// Set by Cancel, including when a progress callback gets a confirmed cancel. It is cleared
        /// only at the start of BatchProcessFiles, and the steps check it and return early.
        /// </summary>
        public bool IsCancel { get; private set; }
        /// <summary>
        /// Path of the last zip BatchArchive wrote, set even when zipping failed; IsArchiveCreated
        /// tells whether the file is usable.
        /// </summary>
        public string ArchiveFile { get; private set; }
        public bool IsArchiveCreated { get; private set; }
        /// <summary>
        /// When true, SearchRelink asks the MaxScript asset database for the missing names before
        /// it searches disk; cached hits then skip the disk search for those names.
        /// </summary>
        public bool AllowAssetCacheUseForRelink { get; set; }

        /// <summary>
        /// Raised for each candidate path from the cache or the disk search. A handler sets
        /// IsFilter to false to reject the path before the directory filters run.
        /// </summary>
        public event EventHandler<FilterItemsEventArgs> FilterFile;
        /// <summary>
        /// Forwarded from the disk search with the Search object as sender.
        /// </summary>
        public event EventHandler<AddItemsEventArgs> FoundItems;
        /// <summary>
        /// Forwarded from the file collector's progress reports.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> CollectItems;
        /// <summary>
        /// Forwarded when a disk search finishes, with the Search object as sender.
        /// </summary>
        public event EventHandler<AddItemsEventArgs> Completed;
        /// <summary>
        /// Raised once per traced file, right after its asset list is loaded and before backup or
        /// any path change.
        /// </summary>
        public event EventHandler<AssetProcessedEventArgs> AssetProcessed;
        /// <summary>
        /// Forwarded from the Zip helper while the archive is compressed.
        /// </summary>
        public event EventHandler<Zip.ProgressEventArgs> ZipReportProgress;

        /// <summary>
        ///  Call before BatchProcessFiles
        /// </summary>
        public void SetAssetType(AssetCategory type)
        {
            _assetType = type;
        }

        /// <summary>
        /// Sets the flag every step polls and stops an active collector at once. The scene loop
        /// itself ends at its next check, not immediately.
        /// </summary>
        public void Cancel()
        {
            IsCancel = true;
            fileCollector?.Cancel();
        }

        /// <summary>
        /// The scene loop pauses only at the start of the next scene, through PauseProcess; an
        /// active collector is paused directly.
        /// </summary>
        public void Pause()
        {
            pauseWorker = true;
            fileCollector?.Pause();
        }

        /// <summary>
        /// Releases the PauseProcess wait loop and resumes an active collector.
        /// </summary>
        public void Continue()
        {
            pauseWorker = false;
            fileCollector?.Continue();
        }

        /// <summary>
        /// Runs on the caller's thread and fills relinkDataList in trace order, with one entry per
        /// scene and per followed xref. With asset tracking off it returns before touching
        /// IsRunning or the list.
        /// </summary>
        public void BatchProcessFiles(List<string> maxFiles, ICollection<RelinkData> relinkDataList)
        {
            if (!Settings.EnableAssetTracking)
                return;

            // A second call during a run throws instead of waiting for the first to finish.
            if (IsRunning) throw new Exception("Relink is still running");

            IsCancel = false;
            IsRunning = true;

            const int maxScenesProcess = 3;
            // Only the first three scenes are processed, which makes the index check inside the
            // loop always false.
            maxFiles = maxFiles.Take(maxScenesProcess).ToList();
            var index = 0;

            // Clears the shared progress-bar flag so that the first UpdateProgress call of this
            // run opens a new progress bar.
            Progress3DsMax.IsProgressBarActive = false;

            foreach (var maxFile in maxFiles)
            {
                if (index >= maxScenesProcess) continue;

                // Cancel ends the whole scene loop, not just the current scene.
                if (IsCancel) return;
                // Blocks here while paused, so a pause takes effect between scenes.
                PauseProcess();

                MaxAssetData maxFileData;

                // A file whose name ends in VrMat is read by VrmatAssetData; any other file is
                // read as a scene.
                if (maxFile.EndsIgnoreCase("VrMat"))
                    maxFileData = new VrmatAssetData(maxFile);
                else
                    maxFileData = new MaxAssetData(maxFile);

                // The default ArchiveData has null directories. Only in archive mode is a real
                // temp tree built, and building it deletes and recreates that tree on disk.
                var archiveData = new ArchiveData();
                if (Settings.EnableArchive)
                {
                    archiveData = new ArchiveData(maxFileData.ResolvedFileName);
                    TraceAssets(maxFileData, archiveData);
                }
                else
                {
                    TraceAssets(maxFileData);
                }

                // Integer percent after the pre-increment. For example, with 3 files the values
                // are 33, 66 and 100.
                var percentProcessed = 100 * ++index / maxFiles.Count;

                // Zipping happens after the scene and all the xrefs it follows were traced into
                // the same temp tree, so one zip holds the whole hierarchy of a top-level scene.
                if (IsCancel == false && Settings.EnableArchive)
                {
                    BatchArchive(maxFileData, archiveData);
                }
                // Reports the same percent as percentProcessed to ProgressChanged listeners.
                OnReportProgress(100 * index / maxFiles.Count);
                // UpdateProgress can set the local copy to true when the user confirms cancel on
                // the progress bar. Cancel is then called so that any collector also stops.
                var isCancel = IsCancel;
                Progress3DsMax.UpdateProgress(percentProcessed, maxFile, Progress3DsMax.Process.Relink, true, ref isCancel);
                if (isCancel) Cancel();
            }

            IsRunning = false;

            // Recursive per-file worker. Xrefs found under a scene are traced through this same
            // function and add their own RelinkData entries.
            void TraceAssets(MaxAssetData maxFile, ArchiveData archiveData = default)
            {
                // In Model mode, files that are not xrefs are skipped entirely and never appear in
                // relinkDataList.
                if (_assetType == AssetCategory.Model && !MaxAssetData.IsXrefExtension(maxFile.FileName)) return;

                if (IsCancel) return;

                if (!maxFile.IsExist)
                {
                    // A missing scene is still recorded so the report can flag it with
                    // FileExist=false.
                    relinkDataList.Add(new RelinkData(maxFile));
                    return;
                }

                // Assets are read from file metadata or from a VrMat directly. Otherwise a
                // MaxScript query fills them, and only when the list is still empty.
                if (Settings.UseMetadata || maxFile is VrmatAssetData)
                {
                    if (maxFile.AssetFiles.Count == 0)
                    {
                        maxFile.GetAssetFiles();
                    }
                }
                else if (maxFile.AssetFiles.Count == 0)
                {
                    // Asks the host application for the scene's assets, then rebuilds them through
                    // SetAssetFiles so that xref files become MaxAssetData children of this file.
                    var assetItems = MaxScript.OnGetAssetItems<Prinotix.AssetData.AssetData>(Plugin, maxFile.ResolvedFileName);
                    SetAssetFiles(maxFile, assetItems);
                }

                if (IsCancel) return;

                AssetProcessed?.Invoke(this, new AssetProcessedEventArgs(maxFile, _assetType));

                // RelinkData takes its Before lists now, from disk existence, so it must be built
                // before any step below changes a path.
                var relinkData = new RelinkData(maxFile);
                relinkDataList.Add(relinkData);

                // With archiving on, a scene with no assets is still processed so that the scene
                // file itself is copied into the archive.
                if (maxFile.AssetFiles.Count == 0 && !Settings.EnableArchive) return;

                // index is advanced only after a top-level scene and its xrefs are traced. With 3
                // scenes, every file traced under the first scene reports 0, under the second 33,
                // and under the third 66.
                var updatePercent = 100 * index / maxFiles.Count;
                CurrentProcessName = $"{_assetType}";

                // Backup runs before any path change, so the copy holds the scene as it was.
                Backup(maxFile);

                // Find-and-replace runs before the search, so the search works on the replaced
                // paths.
                if (Settings.EnableFindReplace)
                {
                    FindReplace(maxFile, updatePercent);
                }

                if (Settings.EnableSearchRelink)
                {
                    BatchSearch(maxFile);
                }

                // IFL entries are keyed by asset index, so the paths after collecting can be
                // matched back to the same asset.
                var iflFiles = new Dictionary<int, NameMapping>();
                // In archive mode, IFL files are handled by CollectForArchive instead.
                if (!Settings.EnableArchive)
                {
                    for (var i = 0; i < maxFile.AssetFiles.Count; i++)
                    {
                        var asset = maxFile.AssetFiles[i];
                        // IFL paths are captured before collecting, while they still point at the
                        // source. The collect step can then rewrite the list files from the old
                        // path to the new one.
                        if (asset.ResolvedFileName.EndsIgnoreCase(".ifl") && FileEx.Exists(asset.ResolvedFileName))
                        {
                            iflFiles[i] = new NameMapping(asset.ResolvedFileName, asset.ResolvedFileName);
                        }
                    }
                }

                if (Settings.EnableCollect && !Settings.EnableArchive)
                {
                    BatchCollect(maxFile, updatePercent);

                    // This check is always true inside the enclosing condition.
                    if (Settings.EnableCollect)
                    {
                        var collectedIfl = new List<KeyValuePair<int, NameMapping>>();
                        foreach (var iflFile in iflFiles)
                        {
                            // Reads the asset's path after collecting, which BatchCollect may have
                            // moved to the collect folder. The new path becomes the target of the
                            // IFL mapping.
                            var asset = maxFile.AssetFiles[iflFile.Key];
                            var mapping = new NameMapping(iflFile.Value.OldPath, asset.ResolvedFileName);
                            collectedIfl.Add(new KeyValuePair<int, NameMapping>(iflFile.Key, mapping));
                        }

                        // Updates are gathered first and applied afterwards, because the
                        // dictionary cannot be changed while it is being enumerated.
                        foreach (var item in collectedIfl)
                        {
                            iflFiles[item.Key] = item.Value;
                        }
                    }
                }

                if (Settings.EnableArchive)
                {
                    if (maxFile.IsXref)
                    {
                        // In an archive, an xref is reported by its path relative to the temporary
                        // archive root.
                        var relativeFile = AssetPath.ConvertPathToRelativeTo(archiveData.Directories.Root, maxFile.ResolvedFileName);
                        relinkData.FileBefore = relativeFile;
                        relinkData.FileAfter = relativeFile;
                    }

                    CollectForArchive(maxFile, archiveData);
                }
                else
                {
                    // IFL list files are copied along only when collecting is on and .ifl is not
                    // excluded from collecting.
                    var collectIfl = Settings.EnableCollect && !FileCollector.IsCollectExcludeAsset(".ifl", Settings);
                    if (Settings.EnableSearchRelink)
                    {
                        var searchDirectories = GetSearchDirectories(maxFile);
                        IflFileManager.ProcessIflFiles(iflFiles, searchDirectories, Settings.SearchInSubDirs, collectIfl);
                    }
                    else
                    {
                        IflFileManager.ProcessIflFiles(iflFiles, collectIfl);
                    }
                }

                // Snapshots the statuses after relinking for the After_Relink part of the report.
                // The Before lists were captured when RelinkData was built.
                relinkData.UpdateAssets(maxFile.AssetFiles);

                if (IsCancel) return;

                // In archive mode, CollectForArchive has just made the asset paths relative to the
                // scene's place in the archive. For that reason parentDirectory is then taken from
                // archiveData and not from the source folder.
                if (Settings.ProcessXref)
                {
                    // Cast throws unless every asset with an xref extension is a MaxAssetData,
                    // which SetAssetFiles ensures for the lists it builds.
                    var xrefs = maxFile.AssetFiles.Where(asset => MaxAssetData.IsXrefExtension(asset.FileName))
                        .Cast<MaxAssetData>().ToList();

                    string parentDirectory;
                    if (Settings.EnableArchive)
                    {
                        var directoryName = SortAssets.GetDirectoryNameByAsset(maxFile, _assetType, Settings);
                        // Relative xref paths are resolved against where the parent will sit
                        // inside the archive, not against its source folder.
                        parentDirectory = Path.GetDirectoryName(archiveData.GetFilename(maxFile, directoryName));
                    }
                    else
                    {
                        parentDirectory = Path.GetDirectoryName(maxFile.ResolvedFileName);
                    }

                    for (var i = 0; i < xrefs.Count; i++)
                    {
                        var xref = xrefs[i];
                        var xrefFile = xref.ResolvedFileName;
                        if (Paths.IsRelativePath(xrefFile))
                        {
                            xrefFile = PathConversion.ConvertRelativeToAbsolute(parentDirectory, xrefFile);
                        }

                        // Only xrefs at index below three are followed. A missing xref is skipped
                        // without being traced.
                        if (File.Exists(xrefFile) && i < MAX_ITEMS_PROCESS)
                        {
                            if (IsCancel) return;
                            // The xref gets the absolute path before it is traced, so its backup,
                            // search and collect work on the real file.
                            xref.UpdateFileName(xrefFile);
                            // The recursive call shares relinkDataList, archiveData and the outer
                            // index, so xref entries follow their parent in the list and go into
                            // the same archive tree.
                            TraceAssets(xref, archiveData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the scene into a backup folder for that scene, next to a text file holding the
        /// source path. It does nothing in archive mode, when backups are off, or when the scene
        /// file is missing. Any error turns backups off for the rest of the run and is logged, so
        /// the run goes on.
        /// </summary>
        private void Backup(MaxAssetData maxFile)
        {
            if (Settings.EnableArchive || !Settings.Backup.Enable)
                return;
            var currentFile = maxFile.ResolvedFileName;
            if (!File.Exists(currentFile))
                return;

            try
            {
                // Resolves the backup root, in which a <token> may be replaced by a folder that
                // MaxScript returns.
                var fullPath = GetFullBackupPath(Settings.Backup);
                var fileName = Path.GetFileNameWithoutExtension(currentFile);
                // The folder name adds the hash of the upper-cased path so that scenes with the
                // same name in different folders stay apart. The hash value is stable only within
                // one .NET Framework process.
                var path = Path.Combine(fullPath, string.Format("{0}-{1}", fileName, currentFile.ToUpperInvariant().GetHashCode()));

                if (Settings.Backup.IncBackup)
                {
                    // All files in one run share the start time, so each run gets one backup
                    // folder per scene.
                    var backupTimeInc = _startTime.ToString("dddd.dd.M.yyyy.hh\\h.mm\\min",
                        CultureInfo.CreateSpecificCulture("en-US"));
                    path += '-' + backupTimeInc;
                }

                var directoryInfo = new DirectoryInfo(path);
                // Once the count reaches MaxBackups, the oldest half of the folders holding
                // OriginalLocation.txt are removed, judged by write time. Directory.Delete without
                // recursion fails on folders that are not empty, and that error is only logged.
                if (directoryInfo.Exists && directoryInfo.GetDirectories().Length >= Settings.Backup.MaxBackups)
                {
                    var sortedDirs = directoryInfo.GetFiles("OriginalLocation.txt", SearchOption.AllDirectories)
                        .OrderBy((f) => f.LastWriteTime).ToArray();
                    for (var i = 0; i < sortedDirs.Length / 2; i++)
                    {
                        try
                        {
                            sortedDirs[i].Directory?.Delete();
                        }
                        catch (Exception ex)
                        {
                            Logging.Instance.Error(ex);
                        }
                    }
                }

                if (!DirectoryEx.CreateDirectory(path, true))
                {
                    // If backup fails, backup is turned off for the rest of the run so the error
                    // is not repeated for every scene.
                    Settings.Backup.Enable = false;
                    return;
                }
                // Overwriting is allowed, so without IncBackup each run replaces the previous
                // backup of the same scene.
                var maxTargetFile = Path.Combine(path, Path.GetFileName(currentFile));
                File.Copy(currentFile, maxTargetFile, true);
                File.WriteAllText(Path.Combine(path, "OriginalLocation.txt"), currentFile);
            }
            catch (Exception e)
            {
                Settings.Backup.Enable = false;
                Logging.Instance.Error(e);
            }
        }

        /// <summary>
        /// Returns the backup root with any &lt;token&gt; replaced by the matching MaxScript getDir
        /// folder. When the path is blank, illegal or the query throws, it sets backup.Path to the
        /// default and resolves that instead.
        /// </summary>
        private static string GetFullBackupPath(RelinkSettings.BackupClass backup, bool repeat = false)
        {
            // Extracts the token inside angle brackets. For example, "<maps>\bak" gives "maps". A
            // path with no brackets is returned unchanged.
            var fullPath = Regex.Replace(backup.GetFullPath(), @".*?<([^>]*)>.*", "$1");
            try
            {
                // A blank token result comes from a blank configured path or an empty <> pair.
                // Together with an illegal path it means nothing usable is set.
                if (string.IsNullOrWhiteSpace(fullPath) && !backup.GetFullPath().IsLegalPath())
                {
                    backup.Path = RelinkSettings.BackupClass.GetDefaultPath();
                    // The repeat flag limits the fallback to the default path to one retry, which
                    // stops endless recursion. An empty result from the retry leads to a relative
                    // backup path.
                    return repeat ? string.Empty : GetFullBackupPath(backup, true);
                }
                // A legal path in backup.Path is returned as it stands, without any token
                // expansion.
                if (backup.Path.IsLegalPath())
                {
                    return backup.Path;
                }
                // Only a bare word token is passed to MaxScript getDir, so arbitrary text never
                // reaches the script string.
                var fullPathMax = Regex.IsMatch(fullPath, @"^\w+$")
                    ? Maxscript.ExecuteStringMaxscriptQuery("try (Getdir #" + fullPath + ")catch(\"\")")
                    : string.Empty;
                // Replaces the token with the query result. With an empty result the token is
                // simply removed, so <maps>\bak becomes \bak, which the legality check below then
                // judges.
                fullPath = Regex.Replace(backup.Path, "<" + fullPath + ">", fullPathMax);
            }
            catch (Exception)
            {
                backup.Path = RelinkSettings.BackupClass.GetDefaultPath();
                return repeat ? string.Empty : GetFullBackupPath(backup, true);
            }

            if (string.IsNullOrWhiteSpace(fullPath) || !fullPath.IsLegalPath())
            {
                backup.Path = RelinkSettings.BackupClass.GetDefaultPath();
                return repeat ? string.Empty : GetFullBackupPath(backup, true);
            }

            return fullPath;
        }

        private void PauseProcess()
        {
            // Busy-waits while paused. DoEvents keeps the UI responsive, but it is skipped in
            // network mode, where no application loop exists.
            while (pauseWorker)
            {
                if (!pauseWorker)
                    break;

                // If the application is closed, it will thrown error, so cannot use in Deadline
                if (Plugin != Product.Plugin.Network)
                    Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Finds new places for unresolved assets. It first makes relative paths absolute, then
        /// builds the list of file names to look for, takes hits from the asset cache, searches
        /// disk across searchDirectories, and repoints up to five matched assets. It sets isUpdated
        /// whenever a path changes, so that BatchSearch knows to write back.
        /// </summary>
        private void SearchRelink(MaxAssetData maxFile, string parentDirectory, List<string> searchDirectories,
            bool relocate, ref bool isUpdated)
        {
            CurrentProcessName = $"{_assetType} [{Progress3DsMax.Process.Search}]";

            var assets = maxFile.AssetFiles;
            // When relocate links is off, relative paths are first made absolute against the scene
            // folder, but only if that file exists.
            if (!relocate)
            {
                foreach (var asset in assets)
                {
                    // The two-argument IsRelativePath also requires that the resolved file exists,
                    // so only relative paths that resolve against the scene folder are rewritten.
                    if (!Paths.IsRelativePath(parentDirectory, asset.ResolvedFileName)) continue;
                    var newFile =
                        PathConversion.ConvertRelativeToAbsolute(parentDirectory, asset.ResolvedFileName);
                    asset.UpdateFileName(newFile);
                    isUpdated = true;
                }
            }

            // When relocating, every asset is searched by its original file name. Otherwise only
            // Missing assets are searched, plus any Found ones whose resolved file is gone.
            List<string> missingAssets = relocate ? assets.Select(asset => asset.FileName.GetFileName()).ToList() :
                assets.Where(asset => asset.MetaData.FileStatus == Status.Missing).Select(asset => asset.ResolvedFileName.GetFileName()).ToList();

            if (!relocate)
            {
                // A Found asset whose resolved file exists gets that path stored in its metadata,
                // so the write-back saves the resolved path into the scene.
                foreach (var asset in assets.Where(asset => asset.MetaData.FileStatus == Status.Found))
                {
                    if (FileEx.Exists(asset.ResolvedFileName))
                    {
                        asset.MetaData.UpdateFileName(asset.ResolvedFileName);
                        isUpdated = true;
                    }
                    else
                    {
                        // AddUnique keeps each name once, so several assets that share a file name
                        // lead to a single search for it.
                        missingAssets.AddUnique(asset.FileName.GetFileName());
                    }
                }
            }

            // With nothing left to look for, the step ends here. isUpdated may already be set by
            // the path fixes above.
            if (!missingAssets.Any()) return;
            var assetCachedFiles = new List<string>();
            if (AllowAssetCacheUseForRelink)
            {
                assetCachedFiles = MaxScript
                    .OnSearchDataBaseAssets(missingAssets.ToArray(), searchDirectories.ToArray(), true).ToList();
            }

            if (assetCachedFiles.Count > 0)
            {
                // ToList iterates over a copy, so entries can be removed from assetCachedFiles
                // inside the loop.
                foreach (var oldPath in assetCachedFiles.ToList())
                {
                    // Each cached path goes through the same filter chain the disk search uses,
                    // with the scene as parent so that <FileName> directory filters apply to it.
                    var arg = new FilterItemsEventArgs(maxFile.ResolvedFileName, oldPath);
                    SearchClass_IsFilterItem(this, arg);
                    if (!arg.IsFilter)
                    {
                        assetCachedFiles.Remove(oldPath);
                        continue;
                    }

                    var dbFilename = oldPath.GetFileName();
                    // A cache hit stops the disk search from looking for the same name again.
                    missingAssets.RemoveAll(assetFile => dbFilename.EqualsIgnoreCase(assetFile.GetFileName()));
                }
            }

            // A new Search is built for each call, and its events are forwarded to this class's
            // events.
            var search = new Search(AssetCategory.AssetTracking);
            search.FoundItems += searchClass_FoundItems;
            search.FilterFile += SearchClass_IsFilterItem;
            search.Completed += SearchClass_Completed;
            search.SetParentFile(maxFile.ResolvedFileName);
            var searchDepthValue = Settings.SearchInSubDirs ? -1 : 1;
            // The last argument is true only when relocating links is off.
            search.StartSearch(Plugin, searchDirectories.ToArray(), missingAssets.ToArray(),
                SearchFlags.DontPromptForCaching, searchDepthValue, true, !Settings.AllowRelocateLinks());

            // Pumps messages while the background search runs so its events and the UI can
            // proceed.
            while (search.IsBusy)
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }

            // On cancel the search is stopped and disposed, and no asset is changed.
            if (IsCancel)
            {
                search?.Stop();
                search?.Dispose();
                return;
            }

            // Cached hits come first, so FirstOrDefault below prefers a cached path over a disk
            // hit with the same name.
            var foundFiles = assetCachedFiles.ToList();
            foundFiles.AddRange(search.FoundFiles.Select(filedata => filedata.Path));

            if (search.Cancelled || IsCancel)
            {
                Cancel();
                return;
            }

            var index = 0;
            if (foundFiles.Any())
            {
                // At most five matched assets are relinked. Further matches are counted but
                // ignored.
                const int maxItemsProcess = 5;
                // In relocate mode even Ok assets are repointed to the found file; otherwise Ok
                // assets keep their paths.
                foreach (var asset in assets)
                {
                    if(asset.MetaData.IsRenderOutput) continue;
                    if (!relocate && asset.MetaData.FileStatus == Status.Ok) continue;
                    // The match is on the whole file name and ignores case, so "a_wood.jpg"
                    // does not match an asset named "wood.jpg".
                    var found = foundFiles.FirstOrDefault(foundFile =>
                        foundFile.GetFileName().EqualsIgnoreCase(asset.ResolvedFileName.GetFileName()));
                    if (!string.IsNullOrWhiteSpace(found))
                    {
                        index++;
                        if (index <= maxItemsProcess)
                        {
                            asset.UpdateFileName(found);
                            isUpdated = true;
                        }
                    }
                }
            }

            // Writes each asset that is still Missing and has no matching found file to the
            // MaxScript listener. The status is read as stored, not checked again on disk.
            foreach (var asset in assets)
            {
                if (asset.MetaData.FileStatus != Status.Missing) continue;
                var found = foundFiles.FirstOrDefault(foundFile =>
                    foundFile.GetFileName().EqualsIgnoreCase(asset.ResolvedFileName.GetFileName()));
                if (string.IsNullOrWhiteSpace(found))
                {
                    MaxscriptListenerFormat("\tNot Found: " + MaxScript.GetSafePath(asset.FileName));
                }
            }
        }

        /// <summary>
        /// Runs SearchRelink over the computed folders. Changed paths are written back to the scene
        /// only when neither collecting nor archiving will do it later, and nothing happens when no
        /// search folder is left.
        /// </summary>
        private void BatchSearch(MaxAssetData maxFile)
        {
            var searchDirectories = GetSearchDirectories(maxFile);

            bool isUpdated = false;
            if (searchDirectories.Any())
            {
                // SearchRelink makes relative asset paths absolute against this scene folder.
                var parentDirectory = Path.GetDirectoryName(maxFile.ResolvedFileName);

                // First try to relocate asset paths to the source file's path
                SearchRelink(maxFile, parentDirectory, searchDirectories, Settings.AllowRelocateLinks(), ref isUpdated);

                if (IsCancel) return;

                // Without metadata, a Found asset alone is enough to write its resolved path back
                // into the scene.
                if (!isUpdated && Settings.UseMetadata == false)
                {
                    // Check for missing assets
                    isUpdated = maxFile.AssetFiles.Where(asset => asset.MetaData.FileStatus == Status.Found)
                        .Select(asset => asset.ResolvedFileName.GetFileName()).ToList().Any();
                }
                // Writing back is deferred when collecting or archiving, because those steps
                // rewrite the paths again and save them themselves.
                if (isUpdated && !Settings.EnableCollect && !Settings.EnableArchive)
                {
                    UpdateAssetsInFile(maxFile, maxFile.ResolvedFileName, Settings.UseMetadata);
                }
            }
        }

        /// <summary>
        /// Builds the ordered list of folders to search from three sources: the checked user
        /// folders that exist, the application's map paths read through MaxScript, and the scene
        /// folder.
        /// </summary>
        private List<string> GetSearchDirectories(MaxAssetData maxFile)
        {
            // Only user folders that are checked and exist now are kept; the map paths added below
            // are not checked for existence.
            var sanitizeDriverName = Settings.SearchDirs.Where(dir => dir.Value && Directory.Exists(dir.Key))
                .Select(dir => dir.Key).ToList();

            var parentDirectory = Path.GetDirectoryName(maxFile.ResolvedFileName);
            var mapDirectories = MaxScript.OnExecuteMaxScript<string[]>(@"searchDirs = #();for index in 1 to (pathConfig.mapPaths.Count()) do append searchDirs (pathConfig.mapPaths.get index);searchDirs",
                Plugin);

            // Relocate mode appends the scene folder after the user folders. Otherwise the scene
            // folder, and for an xref its own folder, is put first so that it is searched first.
            if (Settings.AllowRelocateLinks())
            {
                if (maxFile.IsXref)
                {
                    var directory = Path.GetDirectoryName(maxFile.ResolvedFileName);

                    if (!sanitizeDriverName.Contains(directory, true))
                    {
                        sanitizeDriverName.Add(directory);
                    }
                }

                if (!sanitizeDriverName.Contains(parentDirectory, true))
                {
                    sanitizeDriverName.Add(parentDirectory);
                }
                sanitizeDriverName.AddUnique(mapDirectories);

            }
            else
            {
                sanitizeDriverName.AddUnique(mapDirectories);
                if (maxFile.IsXref)
                {
                    var parentDir = Path.GetDirectoryName(maxFile.ResolvedFileName);
                    sanitizeDriverName.RemoveAll(dir => string.Equals(dir, parentDir, StringComparison.OrdinalIgnoreCase));
                    sanitizeDriverName.Insert(0, parentDir);
                }

                // Removing before inserting leaves exactly one copy of the scene folder, at index
                // 0. For example, [D:\maps, C:\s] for a scene in C:\s becomes [C:\s, D:\maps].
                sanitizeDriverName.RemoveAll(dir => string.Equals(dir, parentDirectory, StringComparison.OrdinalIgnoreCase));
                sanitizeDriverName.Insert(0, parentDirectory);
            }

            // Unchecked MaxScript map paths may be invalid, so illegal paths are removed at the
            // end.
            sanitizeDriverName.RemoveAll(dir => !dir.IsLegalPath());

            return sanitizeDriverName;
        }

        /// <summary>
        /// Rewrites asset paths that match the find pattern, skipping render outputs and assets
        /// excluded by extension. It writes back only when a path changed and no collect or archive
        /// step follows.
        /// </summary>
        private void FindReplace(MaxAssetData maxFile, int updatePercent)
        {
            Regex GetFindReplaceRegex()
            {
                // Trim means that leading and trailing spaces in FindText are ignored.
                var _findText = Regex.Escape(Settings.FindText.Trim());
                // Only "*" acts as a wildcard; every other character is matched literally. For
                // example, "C:\old*" becomes the pattern C:\\old.*.
                _findText = _findText.Replace(@"\*", ".*");
                Regex findXReg;
                if (Settings.FindReplaceIgnoreCase)
                {
                    findXReg = new Regex(_findText, RegexOptions.IgnoreCase);
                }
                else
                {
                    findXReg = new Regex(_findText);
                }

                return findXReg;
            }

            bool results = false;

            if (IsCancel) return;

            // Blank find text turns this step off.
            if (string.IsNullOrWhiteSpace(Settings.FindText)) return;

            // Update attachments
            var regex = GetFindReplaceRegex();
            foreach (var asset in maxFile.AssetFiles)
            {
                if (asset.MetaData.IsRenderOutput) continue;
                if (IsRenameExcludeAsset(asset.FileName)) continue;

                var fileName = asset.ResolvedFileName;
                if (!regex.IsMatch(fileName)) continue;

                // Every match in the path is replaced, not only the first. ReplaceText is a regex
                // replacement string, so $ sequences in it act as substitutions.
                var newName = regex.Replace(fileName, Settings.ReplaceText);

                // Replacements that leave the path the same are not counted as changes, so no
                // needless scene update happens.
                if (newName.IsPathEquals(fileName)) continue;
                asset.UpdateFileName(newName);
                results = true;
            }

            if (!results) return;
            if (!Settings.EnableCollect && !Settings.EnableArchive)
            {
                UpdateAssetsInFile(maxFile, maxFile.ResolvedFileName, Settings.UseMetadata);
            }
        }

        /// <summary>
        /// Builds the collect folder from CollectPath and CollectSubFolder, expanding tokens
        /// against the top-level scene, so that xrefs collect into the same folder as their parent
        /// scene.
        /// </summary>
        private string GetCollectDirectory(MaxAssetData maxFile)
        {
            // Material libraries get a Maps subfolder added by ExpandFullPath.
            var compressed = Enum.GetNames(typeof(Extensions.MatLIbType)).Any(ext => maxFile.ResolvedFileName.EndsIgnoreCase("." + ext));
            var collectDir = Paths.ExpandFullPath(Settings.CollectPath + "\\" + Settings.CollectSubFolder + "\\", maxFile.GetTopParent().ResolvedFileName,
                compressed);
            return collectDir;
        }

        private void BatchCollect(MaxAssetData maxFile, int updatePercent)
        {
            if (IsCancel) return;

            CurrentProcessName = $"{_assetType} [{Progress3DsMax.Process.Collect}]";

            var collectDir = GetCollectDirectory(maxFile);

            // When the folder cannot be created, collecting is skipped, but progress is still
            // reported below.
            if (DirectoryEx.CreateDirectory(collectDir, true))
            {
                int copyFiles = 0;
                var results = false;
                CollectFiles(maxFile.AssetFiles, collectDir, ref results, ref copyFiles);

                if (IsCancel) return;
                // The scene is written back only when the collector reports that something
                // changed.
                if (results)
                {
                    UpdateAssetsInFile(maxFile, maxFile.ResolvedFileName, Settings.UseMetadata);
                }
            }

            var isCancel = IsCancel;

            Progress3DsMax.UpdateProgress(updatePercent, maxFile.ResolvedFileName, Progress3DsMax.Process.Collect, true, ref isCancel);
            if (isCancel) Cancel();
        }
        /// <summary>
        /// Runs a FileCollector over the first five assets into targetDir. isUpdated is replaced
        /// with the collector's result, not combined with the value passed in, and copyFiles grows
        /// by the number of files the collector reports.
        /// </summary>
        private void CollectFiles(IReadOnlyList<Prinotix.AssetData.AssetData> assetFiles, string targetDir, ref bool isUpdated, ref int copyFiles)
        {
            if (IsCancel || assetFiles.Count == 0) return;

            CurrentProcessName = $"{_assetType} [{Progress3DsMax.Process.Collect}]";

            var filesMax = assetFiles.ToList();
            if (assetFiles.Count > 5)
            {
                // Only the first five assets are handed to the collector, so any asset after the
                // fifth is never copied.
                filesMax.RemoveRange(5, assetFiles.Count - 5);
            }

            // The collector is kept in a field so that Cancel, Pause and Continue can reach it
            // while it runs. It is cleared again once collecting finishes.
            fileCollector = new FileCollector(filesMax, _assetType, targetDir, Settings, _duplicateOption)
            {
                OwnerWindow = new WindowWrapper(_parentHandle)
            };
            fileCollector.CollectItems += FileCollector_CollectItems;
            fileCollector.CollectFiles(false);
            // The duplicate-file choice is stored in a static field, so it carries over to later
            // collects and to other Relink instances until a constructor resets it.
            _duplicateOption = fileCollector.CollectOption;
            isUpdated = fileCollector.IsUpdated();
            copyFiles += fileCollector.GetNumFiles();

            if (fileCollector.IsCanceled())
                Cancel();

            fileCollector.CollectItems -= FileCollector_CollectItems;
            fileCollector = null;
        }

        /// <summary>
        /// Forwards collector progress and mirrors it on the progress bar without a file name, so
        /// the window title stays as the last named update set it.
        /// </summary>
        private void FileCollector_CollectItems(object sender, ProgressChangedEventArgs e)
        {
            CollectItems?.Invoke(this, e);
            var isCancel = IsCancel;
            Progress3DsMax.UpdateProgress(e.ProgressPercentage, "", Progress3DsMax.Process.Collect, true, ref isCancel);
            if (isCancel) Cancel();
        }

        /// <summary>
        /// Copies assets into the temporary archive tree, rewrites each asset path relative to the
        /// scene's new place, copies the scene there, writes the new paths into that copy, and then
        /// rewrites IFL lists. A cancel during collecting removes the temp root and stops.
        /// </summary>
        private void CollectForArchive(MaxAssetData maxFile, ArchiveData archiveData)
        {
            Dictionary<int, NameMapping> GetIflFiles(MaxAssetData maxAssetData)
            {
                var fileList = new Dictionary<int, NameMapping>();

                // All IFL files of one scene go into the sort folder chosen for the first IFL
                // found.
                string collectDir = null;
                for (var i = 0; i < maxAssetData.AssetFiles.Count; i++)
                {
                    var assetFile = maxAssetData.AssetFiles[i];
                    if (assetFile.ResolvedFileName.EndsIgnoreCase(".ifl") && FileEx.Exists(assetFile.ResolvedFileName))
                    {
                        if (collectDir == null)
                        {
                            var directory = SortAssets.GetDirectoryNameByAsset(assetFile, _assetType, Settings);
                            collectDir = Path.Combine(archiveData.Directories.Assets, directory);
                        }

                        // Each IFL maps from its source path to the same file name inside the
                        // chosen sort folder under Assets.
                        var newName = Path.Combine(collectDir, Path.GetFileName(assetFile.ResolvedFileName));
                        fileList[i] = new NameMapping(assetFile.ResolvedFileName, newName);
                    }
                }
                return fileList;
            }

            if (IsCancel) return;

            var maxFileName = maxFile.ResolvedFileName;
            var searchDirectories = GetSearchDirectories(maxFile);

            var iflFiles = GetIflFiles(maxFile);
            var results = true;

            int copyFiles = 0;
            CollectFiles(maxFile.AssetFiles, archiveData.Directories.Assets, ref results, ref copyFiles);

            if (IsCancel)
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                DirectoryEx.Delete(archiveData.Directories.Root, false);
                return;
            }

            // The scene's target is the archive root for a top-level scene or Assets for an xref,
            // plus any sort folder SortAssets picks.
            var directoryName = SortAssets.GetDirectoryNameByAsset(maxFile, _assetType, Settings);
            var newFileName = archiveData.GetFilename(maxFile, directoryName);
            // ReSharper disable once AssignNullToNotNullAttribute
            var newDirectory = Path.GetDirectoryName(newFileName);

            foreach (var asset in maxFile.AssetFiles)
            {
                if(asset.MetaData.IsRenderOutput) continue;
                var assetExists = FileEx.Exists(asset.ResolvedFileName);
                // Assets are rewritten as paths relative to the scene's new place in the archive.
                // Existence is checked first, because the relative path will not resolve from the
                // working folder.
                var relativeFile = AssetPath.ConvertPathToRelativeTo(newDirectory, asset.ResolvedFileName);
                asset.UpdateFileName(relativeFile);
                // Assets that exist are marked Found; the others keep their status.
                if (assetExists)
                {
                    asset.SetStatus(Status.Found);
                }
            }

            // A scene missing on disk keeps its relative paths in memory, but nothing is copied or
            // written.
            if (!FileEx.Exists(maxFileName)) return;

            // Copy max file to temp directory with the new relative path
            if (!newFileName.IsPathEquals(maxFileName))
            {
                // The scene is copied first, and its asset paths are then updated in the copy, not
                // in the source file.
                File.Copy(maxFileName, newFileName, true);
            }

            UpdateAssetsInFile(maxFile, newFileName, Settings.UseMetadata);

            // IFL lists are always collected into the archive here, whereas the collect path first
            // checks the exclude list.
            if (iflFiles.Count > 0)
            {
                if (Settings.EnableSearchRelink)
                {
                    IflFileManager.ProcessIflFiles(iflFiles, searchDirectories, Settings.SearchInSubDirs, true);
                }
                else
                {
                    IflFileManager.ProcessIflFiles(iflFiles, true);
                }
            }
        }

        /// <summary>
        /// Zips the whole temp root of one top-level scene into the expanded ArchivePath, named
        /// after the scene file, for example C:\arc\house.max.zip, and records the outcome.
        /// </summary>
        private void BatchArchive(MaxAssetData maxFile, ArchiveData archiveData)
        {
            var maxFileName = maxFile.ResolvedFileName;
            var archivePath = Paths.ExpandFullPath(Settings.ArchivePath + "\\", maxFile.GetTopParent().ResolvedFileName, false);
            // A failure to create the folder is not checked here; the zip result below decides
            // whether the archive counts as created.
            DirectoryEx.CreateDirectory(archivePath, false);

            CurrentProcessName = $"{_assetType} [Archive]";

            var zipFile = Path.Combine(archivePath, Path.GetFileName(maxFileName)) + ".zip";

            // Five is passed as the thread count of the Zip helper.
            var zipThreadCount = 5;

            var zip = new Zip(zipFile, zipThreadCount);
            zip.ReportProgress += Zip_ReportProgress;
            zip.CompressFolder(archiveData.Directories.Root, true);

            ArchiveFile = zipFile;
            // An archive counts as created only when the zip result is OK and the file exists on
            // disk.
            IsArchiveCreated = zip.Result == DialogResult.OK && FileEx.Exists(zipFile);
            ArchiveWarnings = zip.FileWarnings.ToList();

            if (IsCancel) Cancel();
        }

        /// <summary>
        /// The sender passed on is the Search object, not this Relink.
        /// </summary>
        private void SearchClass_Completed(object sender, AddItemsEventArgs e)
        {
            Completed?.Invoke(sender, e);
        }

        /// <summary>
        /// Decides whether a path from the cache or the disk search is kept (IsFilter true) or
        /// rejected. The directory filters run only when they are enabled and not empty, and
        /// FilterType chooses how a match is applied.
        /// </summary>
        private void SearchClass_IsFilterItem(object sender, FilterItemsEventArgs e)
        {
            if (FilterFile != null)
            {
                FilterFile(sender, e);
                // The external filter can veto first. The directory filters run only when the
                // external filter keeps the item.
                if (!e.IsFilter) return;
            }

            if (Settings.FilterDirectories.Disable || Settings.FilterDirectories.Filters.Count <= 0) return;

            // Working on an array copy keeps the <FileName> substitution out of the stored
            // filters.
            var filters = Settings.FilterDirectories.Filters.ToArray();
            for (var i = 0; i < filters.Length; i++)
            {
                // The <FileName> token is replaced by the parent scene name without extension, so
                // a folder can be matched per scene.
                if (filters[i].Contains("<FileName>", true))
                {
                    var parentName = Path.GetFileNameWithoutExtension(e.ParentFile).ToLowerInvariant();
                    // The whole filter is lower-cased, which leaves matching the same, since the
                    // regex below ignores case.
                    filters[i] = filters[i].ToLowerInvariant().Replace("<FileName>".ToLowerInvariant(), parentName).Trim();
                }
            }

            var filterPattern = ConvertFiltersToRegex(filters);
            var filterRegex = new Regex(filterPattern, RegexOptions.IgnoreCase);
            // The directory filters match each separate path segment, not the full path.
            var isMatch = Path.GetDirectoryName(e.Path).TrimEnd(Path.DirectorySeparatorChar)
                .Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries)
                .Any(path => filterRegex.IsMatch(path));

            // With Include, IsFilter becomes true when no folder segment matches; with Exclude, it
            // becomes true when one does. Any other FilterType leaves IsFilter as it was.
            switch (Settings.FilterDirectories.FilterType)
            {
                case RelinkSettings.FilterType.Include:
                    e.IsFilter = !isMatch;
                    return;
                case RelinkSettings.FilterType.Exclude:
                    e.IsFilter = isMatch;
                    return;
            }

            string ConvertFiltersToRegex(string[] filterItems)
            {
                var patterns = new List<string>();
                foreach (var filter in filterItems)
                {
                    // The pattern has no anchors and * is the only wildcard, so a filter tex
                    // matches any folder whose name contains tex, such as old_textures.
                    var pattern = Regex.Escape(filter).Replace(@"\*", ".*");
                    patterns.Add(pattern);
                }

                return string.Join("|", patterns);
            }
        }

        /// <summary>
        /// Stops the search from its own event once the run has been cancelled.
        /// </summary>
        private void searchClass_FoundItems(object sender, AddItemsEventArgs e)
        {
            FoundItems?.Invoke(sender, e);
            if (IsCancel)
            {
                ((Search)sender).Stop();
            }
        }

        /// <summary>
        /// Forwards zip progress and shows it on the progress bar as the Archive step.
        /// </summary>
        private void Zip_ReportProgress(object sender, Zip.ProgressEventArgs e)
        {
            ZipReportProgress?.Invoke(sender, e);
            var isCancel = IsCancel;
            Progress3DsMax.UpdateProgress(e.PercentComplete, string.Empty, Progress3DsMax.Process.Archive, true, ref isCancel);
            if (isCancel) Cancel();
        }

        /// <summary>
        /// Carries the traced file and the run's asset type to AssetProcessed listeners.
        /// </summary>
        public class AssetProcessedEventArgs : EventArgs
        {
            public MaxAssetData File { get; }
            public AssetCategory AssetType { get; }

            public AssetProcessedEventArgs(MaxAssetData file, AssetCategory assetType)
            {
                File = file;
                AssetType = assetType;
            }
        }

        /// <summary>
        /// Describes the temporary tree one top-level scene is archived into: Root is what gets
        /// zipped, and Assets receives collected files and xrefs. Building one from a file path
        /// wipes and recreates that tree on disk, while the default value has null paths.
        /// </summary>
        internal readonly struct ArchiveData
        {
            public Dirs Directories { get; }

            public ArchiveData(string maxFile)
            {
                Directories = GetDirectories(maxFile);
            }

            private static Dirs GetDirectories(string parentFile)
            {
                var root = Path.GetTempPath();
                var appDataAppName = "archive-tmp-";
                string tempDirectory,
                    tempDirectoryFullPath;

                // Each parent file gets its own temp root named after its path hash. An older root
                // with the same name is deleted first.
                tempDirectory = Path.Combine(root, appDataAppName + parentFile.ToUpperInvariant().GetHashCode() + ".tmp") + "\\";

                // material containes subdirectories
                var refTypes = Enum.GetNames(typeof(Extensions.MatLIbType));
                var isMaterial = refTypes.Any(ext => parentFile.EndsIgnoreCase("." + ext));
                // Root is fixed before the material name and Maps are added, so Assets sits below
                // it: hash.tmp\Maps\ for a scene, or hash.tmp\lib\Maps\ for a material library
                // named lib.
                tempDirectoryFullPath = Path.GetFullPath(tempDirectory);
                if (isMaterial)
                    tempDirectory += Path.GetFileNameWithoutExtension(parentFile);
                tempDirectory += "\\Maps\\";

                tempDirectory = Path.GetFullPath(tempDirectory);

                // Delete old tmp files
                DirectoryEx.Delete(tempDirectoryFullPath, true);
                DirectoryEx.CreateDirectory(tempDirectory, true);

                return new Dirs { Root = tempDirectoryFullPath, Assets = tempDirectory };
            }

            /// <summary>
            /// A top-level scene goes under Root and an xref under Assets, each inside subDirectory
            /// and keeping its file name. For example, an xref x.max with the sort folder scenes
            /// goes to Assets\scenes\x.max.
            /// </summary>
            public string GetFilename(MaxAssetData maxFile, string subDirectory)
            {
                return Path.Combine(maxFile.IsXref ? Directories.Assets : Directories.Root, subDirectory, Path.GetFileName(maxFile.ResolvedFileName));
            }

            public struct Dirs
            {
                public string Root;
                public string Assets;
            }
        }


        /// <summary>
        /// Returns a regex alternation that matches file names by extension for the given category,
        /// or null for any other category.
        /// </summary>
        internal static string GetFileMask(AssetCategory type, IEnumerable<string> extensions = null)
        {
            string fileMask = null;
            switch (type)
            {
                case AssetCategory.Model:
                    fileMask = string.Empty;

                    // Model masks need an extension list. For example, [".max", ".maxc"] gives
                    // \.max$|\.maxc$.
                    if (extensions == null) throw new NullReferenceException();

                    foreach (var extension in extensions)
                    {
                        // Each extension is escaped, so its dot is matched literally.
                        fileMask += Regex.Escape(extension) + @"$|";
                    }

                    // An empty extension list leaves an empty mask, and an empty regex matches any
                    // name.
                    fileMask = fileMask.TrimEnd('|');

                    break;
                case AssetCategory.Materials:
                    // The material mask is lower-cased, so the caller needs to match without
                    // regard to case.
                    fileMask = @"\.mat$|\." + Extensions.MatLIbType.VrMat + @"$";
                    fileMask = fileMask.ToLowerInvariant();
                    break;
            }

            return fileMask;
        }


        /// <summary>
        /// Chooses the sort subfolder inside the archive for an asset from the active sort
        /// settings.
        /// </summary>
        internal static class SortAssets
        {
            /// <summary>
            /// Built-in category names; as &lt;name&gt; tokens they are the keys of built-in sort
            /// rules.
            /// </summary>
            enum assetTypes
            {
                scenes,
                proxies,
                photometric,
                bitmaps,
                other
            }

            /// <summary>
            /// Proxy extensions, matched as endings of the file name, so .mod.thea needs both
            /// parts.
            /// </summary>
            private static readonly List<string> proxies = new List<string>(new[]
            {
                ".vrmesh",
                ".mib",
                ".octprx",
                ".cgeo",
                ".cproxy",
                ".cmesh",
                ".cbin",
                ".czmesh",
                ".mxs",
                ".mod.thea",
                ".igmesh",
                ".fpx",
                ".fstormmesh",
                ".rs",
                ".ass",
                ".ply",
                ".abc"
            });

            static bool _allowMessage = true;
            /// <summary>
            /// Returns a subfolder name or an empty string. It returns empty without settings, in
            /// asset tracking mode, when sorting is off for this type or has no active rules, for
            /// top-level scenes, after an error, and when no matching rule has a directory.
            /// </summary>
            public static string GetDirectoryNameByAsset(Prinotix.AssetData.AssetData asset, AssetCategory assetType, RelinkSettings settings)
            {
                if (settings == null || assetType == AssetCategory.AssetTracking) return string.Empty;
                if (settings.EnableSortModels == false && assetType == AssetCategory.Model ||
                    settings.EnableSortMaterials == false && assetType == AssetCategory.Materials ||
                    settings.GetActiveSortSettings().Count == 0) return string.Empty;

                // Only xref scenes are sorted. A top-level scene stays at the archive root.
                if (asset is MaxAssetData maxAsset && !maxAsset.IsXref) return string.Empty;

                try
                {
                    var types = new List<string>();

                    // The built-in <name> tokens are skipped in the name-rule pass below and are
                    // added instead by the extension and metadata rules that follow it.
                    var excludeTypes = Enum.GetNames(typeof(assetTypes)).ToList().Select(item =>
                        $"<{item}>").ToArray();

                    foreach (var sortGroup in settings.GetActiveSortSettings())
                    {
                        // A rule that starts with a dot matches by extension, so .png matches
                        // wood.PNG. Such a rule still goes on to the name checks below.
                        if (sortGroup.Key.AssetType.StartsWith("."))
                        {
                            if (asset.FileName.EndsIgnoreCase(sortGroup.Key.AssetType))
                            {
                                types.Add(sortGroup.Key.AssetType);
                            }
                        }

                        // Exclude from asset types
                        if (excludeTypes.Contains(sortGroup.Key.AssetType, StringComparer.OrdinalIgnoreCase)) continue;

                        // Wildcard rules match anywhere in the file name, so wood* matches
                        // oak_wood1.jpg.
                        if (sortGroup.Key.AssetType.Contains("*"))
                        {
                            if (GetFindReplaceRegex(sortGroup.Key.AssetType).IsMatch(Path.GetFileName(asset.FileName)))
                            {
                                types.Add(sortGroup.Key.AssetType);
                            }
                        }
                        else if (Path.GetFileName(asset.FileName).EqualsIgnoreCase(sortGroup.Key.AssetType) || Path.GetFileNameWithoutExtension(asset.FileName)
                                     .EqualsIgnoreCase(sortGroup.Key.AssetType))
                        {
                            types.Add(sortGroup.Key.AssetType);
                        }
                    }

                    // Sort photometric IES
                    if (asset.FileName.EndsIgnoreCase(".ies"))
                    {
                        types.Add($"<{assetTypes.photometric}>");
                    }

                    // Sort 3dsMax files 
                    if (asset.FileName.EndsIgnoreCase(".max") || asset.FileName.EndsIgnoreCase(".maxc"))
                    {
                        types.Add($"<{assetTypes.scenes}>");
                    }

                    // Sort proxies
                    if (proxies.Any(extension => asset.FileName.EndsIgnoreCase(extension)))
                    {
                        types.Add($"<{assetTypes.proxies}>");
                    }

                    // Metadata type is the fallback, used only when no extension or name rule
                    // matched.
                    if (!types.Any())
                    {
                        if (string.IsNullOrWhiteSpace(asset.MetaData.Type))
                        {
                            types.Add($"<{assetTypes.other}>");
                        }
                        else if (Regex.IsMatch(asset.MetaData.Type, "XRef|Container", RegexOptions.IgnoreCase)
                        )
                        {
                            types.Add($"<{assetTypes.scenes}>");
                        }
                        else if (Regex.IsMatch(asset.MetaData.Type, @"Bitmap", RegexOptions.IgnoreCase))
                        {
                            types.Add($"<{assetTypes.bitmaps}>");
                        }
                        else
                        {
                            types.Add($"<{assetTypes.other}>");
                        }
                    }

                    // The first category, in match order, that has a non-empty directory wins.
                    foreach (var type in types)
                    {
                        var setting = settings.GetActiveSortSettings().FirstOrDefault(sort => type.EqualsIgnoreCase(sort.Key.AssetType));
                        if (!string.IsNullOrWhiteSpace(setting.Key.Directory))
                            return setting.Key.Directory;
                    }
                }
                catch (Exception ex)
                {
                    // The error dialog appears only once per process. Later errors are only
                    // logged.
                    if (_allowMessage)
                    {
                        _allowMessage = false;
                        MessageBox.Show(ex.Message, Resources.Relink_SortCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    Logging.Instance.Error(ex);
                }

                // Same wildcard conversion as in FindReplace, except that case is always ignored.
                Regex GetFindReplaceRegex(string text)
                {
                    var _findText = Regex.Escape(text.Trim());
                    _findText = _findText.Replace(@"\*", ".*");
                    return new Regex(_findText, RegexOptions.IgnoreCase);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Tells FindReplace to skip an asset by its extension. It never excludes in archive mode,
        /// when the exclude list is turned off, or for a blank name. In Include mode an extension
        /// missing from the list is excluded, so the list [.jpg] makes .png files skipped.
        /// </summary>
        private bool IsRenameExcludeAsset(string file)
        {
            if (Settings.EnableArchive ||
                Settings.DisableExcludeReplacextensions ||
                string.IsNullOrWhiteSpace(file)) return false;

            var ext = AssetPath.GetExtension(file);
            // As in FileCollector.IsCollectExcludeAsset: in Exclude mode the listed extensions are skipped.
            if (Settings.ExcludeReplaceType == RelinkSettings.FilterType.Exclude)
            {
                return Settings.ExcludeReplaceExtensions.Contains(ext, true);
            }

            return !Settings.ExcludeReplaceExtensions.Contains(ext, true);
        }
        
        /// <summary>
        /// Flattens the xref tree below maxFile into one list, copying each child before recursing
        /// when copy is true.
        /// </summary>
        private static List<MaxAssetData> GetXrefFiles(MaxAssetData maxFile, bool copy)
        {
            var files = maxFile.AssetFiles.Where(asset => asset is MaxAssetData)
                .Cast<MaxAssetData>().Select(asset => asset).ToList();

            var xrefs = new List<MaxAssetData>();
            foreach (var xref in files)
            {
                // With copy set, the recursion walks the clones, so the originals' xref lists stay
                // untouched. The returned list holds the direct children followed by everything
                // beneath them.
                var copyXref = copy ? xref.Clone() : xref;
                xrefs.AddRange(GetXrefFiles(copyXref, copy));
            }
            files.AddRange(xrefs);
            return files;
        }

        /// <summary>
        /// Drives the application's title bar, progress bar and listener through MaxScript. The
        /// static flag is shared by all callers, so one progress bar stays open for a whole run.
        /// </summary>
        internal struct Progress3DsMax
        {
            public static bool IsProgressBarActive { get; set; }

            /// <summary>
            /// Sets the title when a file is given, then opens or updates the progress bar and asks
            /// for confirmation when the user pressed cancel there. isCancel turns true only on a
            /// confirmed Yes.
            /// </summary>
            public static void UpdateProgress(int updatePercent, string file, Process process, bool updateProgress, ref bool isCancel)
            {
                if (!string.IsNullOrWhiteSpace(file))
                {
                    // For example, house.max [Collect] 40%.
                    var title = $"{Path.GetFileName(file)} [{process}] {updatePercent}%";
                    // Paths are put inside MaxScript quotes without escaping.
                    Maxscript.ExecuteMaxscriptCommand("cui.setAppTitle \"" + title + "\"");
                }

                // When a cancel is already under way, the progress bar, the confirm dialog and the
                // listener line are all skipped.
                if (isCancel) return;

                if (updateProgress)
                {
                    // The first call only opens the progress bar and does not report a percent.
                    // Later calls update it only when the percent is above zero.
                    if (IsProgressBarActive == false)
                    {
                        IsProgressBarActive = true;
                        Maxscript.ExecuteMaxscriptCommand($"progressStart \"{process}\"");
                        MaxscriptListenerFormat(process.ToString());
                    }
                    else if (updatePercent > 0)
                    {
                        // For example, progressUpdate 40 stepName:"Collect house.max".
                        Maxscript.ExecuteMaxscriptCommand($"progressUpdate {updatePercent} stepName:\"{process} {Path.GetFileName(file)}\"");
                    }

                    // Declining the confirm dialog resets the MaxScript cancel flag so the run
                    // continues.
                    if (Maxscript.ExecuteBooleanMaxscriptQuery("getProgressCancel() "))
                    {
                        if (IsCancel())
                        {
                            isCancel = true;
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(file))
                {
                    // Each update with a file name writes a tab-indented line of the form path |
                    // process to the listener.
                    MaxscriptListenerFormat($"\t{MaxScript.GetSafePath(file)} | {process}");
                }


                bool IsCancel()
                {
                    var result =
                        MessageBox.Show(Resources.BatchRelink_ConfirmCancelQuestion, Resources.BatchRelink_ConfirmCancellationCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        return true;
                    }

                    Maxscript.ExecuteMaxscriptCommand($"setProgressCancel false");

                    return false;
                }
            }

            /// <summary>
            /// Step names that appear in titles, progress bars and listener lines through ToString.
            /// </summary>
            public enum Process
            {
                Relink,
                Archive,
                Rendering,
                Collect,
                Search
            }
        }

        /// <summary>
        /// Prints one line to the MaxScript listener by passing data as the quoted argument of
        /// format.
        /// </summary>
        private static void MaxscriptListenerFormat(string data)
        {
            Maxscript.ExecuteMaxscriptCommand("format \"%\n\" \"" + data + "\"");
        }

        /// <summary>
        /// Writes the current asset paths into a file. VrMat files save through their own data, and
        /// every other file goes through the native DataProcess call aimed at maxFileName, which
        /// may be the archive copy and not the source.
        /// </summary>
        private void UpdateAssetsInFile(MaxAssetData maxFile, string maxFileName, bool useMetaData)
        {
            if (maxFile is VrmatAssetData vrmatAssetData)
            {
                vrmatAssetData.UpdateAssets();
                return;
            }
            AssetMeta.CallProcessAssetMetaData(Plugin, maxFileName, maxFile, useMetaData);
        }

        /// <summary>
        /// Packs asset identities and paths into native arrays for DragDropTarget.DataProcess.
        /// </summary>
        private static class AssetMeta
        {
            /// <summary>
            /// Without metadata, the arrays are built from the in-memory assets, with FileName as
            /// the old path and ResolvedFileName as the new one. With metadata they come from
            /// maxFile.GetAssetMeta. An empty list sends nothing.
            /// </summary>
            public static void CallProcessAssetMetaData(Product.Plugin plugin, string maxFileName, MaxAssetData maxFile, bool useMetaData)
            {
                List<AssetMetaData> assets;
                if (useMetaData == false)
                {
                    assets = new List<AssetMetaData>();
                    foreach (var asset in maxFile.AssetFiles)
                    {
                        var assetMeta = new AssetMetaData(asset.MetaData.Guid, asset.MetaData.Type, asset.FileName,
                            asset.ResolvedFileName, false);
                        assets.Add(assetMeta);
                    }
                }
                else
                {
                    assets = maxFile.GetAssetMeta();
                }

                if (assets.Count == 0) return;

                var assetFiles = assets.ToList();
                // Only the first five entries are passed on; assetLength and arraySize describe
                // this trimmed list, not the full asset list.
                if (assets.Count > 5)
                {
                    assetFiles.RemoveRange(5, assetFiles.Count - 5);
                }

                // These arrays are parallel: index i in guids, types, oldPaths and newPaths all
                // describe the same asset.
                var guids = assetFiles.Select(asset => asset.Guid.ToByteArray()).ToArray();
                var assetLength = assetFiles.Count;
                var types = assetFiles.Select(asset => asset.Type).ToArray();
                var oldPaths = assetFiles.Select(asset => asset.FileName).ToArray();
                var newPaths = assetFiles.Select(asset => asset.ResolvedFileName).ToArray();

                // Every block allocated here and in the two converters below comes from
                // AllocHGlobal or StringToHGlobalUni, so it stays allocated until something calls
                // FreeHGlobal on it.
                var filename = Marshal.StringToHGlobalUni(maxFileName);

                var ArrayPtrGuid = ConvertGuidArrayToIntPtr(guids);
                var ArrayPtrTypes = ConvertStringArrayToIntPtr(types);
                var ArrayPtrOldPaths = ConvertStringArrayToIntPtr(oldPaths);
                var ArrayPtrNewPaths = ConvertStringArrayToIntPtr(newPaths);

                // type is 1 when any entry is an AssetMetaData3, including entries beyond the
                // first five. arraySize gives the number of elements in each array.
                var allArrays = new DragDropTarget.ArraysData
                {

                    filename = filename,
                    useMetaData = useMetaData ? 1 : 0,
                    guids = ArrayPtrGuid,
                    types = ArrayPtrTypes,
                    oldPathArray = ArrayPtrOldPaths,
                    newPathArray = ArrayPtrNewPaths,
                    type = assets.Any(item => item is AssetMetaData3) ? 1 : 0,
                    arraySize = assetLength
                };

                // Only the non-metadata path reloads the asset list after the update. The metadata
                // path keeps the in-memory list as it is.
                if (useMetaData == false)
                {
                    // This handler removes every AfterRelinkAssets subscriber on its first call.
                    // It applies the result only when the sender is this scene's path.
                    MaxScript.AfterRelinkAssets += (sender, e) =>
                    {
                        typeof(MaxScript).RemoveEvents(nameof(MaxScript.AfterRelinkAssets));
                        if (sender is string file && maxFile.FileName.IsPathEquals(file))
                        {
                            SetAssetFiles(maxFile, e.Result.ToList());
                        }
                    };
                }

                DragDropTarget.DataProcess(plugin, allArrays);
            }

            private static IntPtr ConvertStringArrayToIntPtr(string[] array)
            {
                IntPtr[] ptrArray = new IntPtr[array.Length];

                for (int i = 0; i < array.Length; i++)
                {
                    // Each string becomes its own null-terminated UTF-16 block.
                    ptrArray[i] = Marshal.StringToHGlobalUni(array[i]);
                }
                // Builds a native array of pointers with one UTF-16 string per element. For
                // example, 3 strings on x64 take 24 bytes here plus the three string blocks.
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)) * array.Length);
                Marshal.Copy(ptrArray, 0, ptr, array.Length);
                return ptr;
            }

            /// <summary>
            /// Same layout as the string converter, except that each element points to the block
            /// that holds one GUID.
            /// </summary>
            private static IntPtr ConvertGuidArrayToIntPtr(byte[][] array)
            {
                IntPtr[] ptrArray = new IntPtr[array.Length];

                for (int i = 0; i < array.Length; i++)
                {
                    // Each GUID is copied as its raw 16 bytes from Guid.ToByteArray, in .NET byte
                    // order.
                    var guidPtr = Marshal.AllocHGlobal(array[i].Length);
                    Marshal.Copy(array[i], 0, guidPtr, array[i].Length);
                    ptrArray[i] = guidPtr;
                }
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)) * array.Length);
                Marshal.Copy(ptrArray, 0, ptr, array.Length);
                return ptr;
            }

        }

        /// <summary>
        /// Replaces maxFile's assets with new entries built from assetItems. Files with an xref
        /// extension become MaxAssetData children of maxFile so that they can be traced later, the
        /// rest become plain AssetData, and each keeps its given status.
        /// </summary>
        private static void SetAssetFiles(MaxAssetData maxFile, List<Prinotix.AssetData.AssetData> assetItems)
        {
            var assets = new List<Prinotix.AssetData.AssetData>();
            foreach (var asset in assetItems)
            {
                Prinotix.AssetData.AssetData newAsset;
                if (MaxAssetData.IsXrefExtension(asset.FileName))
                {
                    newAsset = new MaxAssetData(asset.FileName, asset.ResolvedFileName, maxFile);
                }
                else
                {
                    newAsset = new Prinotix.AssetData.AssetData(asset.FileName, asset.ResolvedFileName, asset.MetaData.Type);
                }
                newAsset.SetStatus(asset.MetaData.FileStatus);
                assets.Add(newAsset);
            }
            maxFile.SetAssetFiles(assets);
        }


        internal static class Paths
        {

            public static bool IsRelativePath(string parentDirectory, string file)
            {
                // A path is counted as relative by its form, such as a leading dot, a single
                // backslash, or no drive colon, and only when it resolves to an existing file.
                return ((file.StartsWith(".") ||
                            (file.StartsWith(@"\") && !file.StartsWith(@"\\")) ||
                            (!file.StartsWith(@"\\") && file.Length > 2 && file[1] != ':')) &&
                        File.Exists(AssetPath.ConvertRelativeToAbsolute(parentDirectory, file)));
            }
            /// <summary>
            /// Checks only the form of the path, without touching disk, and a blank path gives
            /// false. maps\a.jpg and \a.jpg count as relative, while C:\a.jpg and paths that start
            /// with two backslashes do not.
            /// </summary>
            public static bool IsRelativePath(string file)
            {
                if (string.IsNullOrWhiteSpace(file)) return false;
                return file.StartsWith(".") ||
                       (file.StartsWith(@"\") && !file.StartsWith(@"\\")) ||
                       (!file.StartsWith(@"\\") && file.Length > 2 && file[1] != ':');
            }


            /// <summary>
            /// Replaces the &lt;FilePath&gt;, &lt;FileName&gt; and &lt;Type&gt; tokens, ignoring
            /// case, using the parent file. It can append Maps, and rooted results are normalised.
            /// &lt;Type&gt; becomes Materials for material libraries and Models otherwise.
            /// </summary>
            public static string ExpandFullPath(string pathMask, string parentFile, bool addMapsPath)
            {
                string path = string.Empty;
                // Each token replacement builds on the result of the previous one. For example,
                // "<FilePath>\<FileName>" with C:\a\s.max gives C:\a\s.
                if (pathMask.Contains("<FilePath>", true))
                {
                    var filePath = AssetPath.GetDirectoryName(parentFile);
                    path = Regex.Replace(pathMask, Regex.Escape("<FilePath>"), filePath,
                        RegexOptions.IgnoreCase);
                }

                if (pathMask.Contains("<FileName>", true))
                {
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        pathMask = path;
                    }
                    var fileName = Path.GetFileNameWithoutExtension(parentFile);

                    path = Regex.Replace(pathMask, Regex.Escape("<FileName>"), fileName,
                        RegexOptions.IgnoreCase);
                }

                if (pathMask.Contains("<Type>", true))
                {
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        pathMask = path;
                    }

                    var type = Enum.GetNames(typeof(Extensions.MatLIbType)).Any(ext => parentFile.EndsIgnoreCase("." + ext)) ? "Materials" : "Models";
                    path = Regex.Replace(pathMask, Regex.Escape("<Type>"), type,
                        RegexOptions.IgnoreCase);
                }

                if (string.IsNullOrWhiteSpace(path))
                    path = pathMask;

                if (addMapsPath)
                {
                    // Removes a trailing \maps before adding \Maps\, so the folder name is not
                    // doubled.
                    var mapsPattern = Regex.Escape(@"\maps") + @"($|\\$)";
                    path = Regex.Replace(path, mapsPattern, "", RegexOptions.IgnoreCase);
                    path += "\\Maps\\";
                }

                // Only rooted results are normalised; if normalising throws, the path is kept as
                // built.
                if (!string.IsNullOrWhiteSpace(path) && AssetPath.IsPathRooted(path))
                {
                    try
                    {
                        path = AssetPath.GetFullPath(path);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                return path;
            }
        }

        /// <summary>
        /// One report entry per traced scene or xref. It holds the file name before and after,
        /// status lists taken at construction, and a status snapshot taken after relinking.
        /// </summary>
        public class RelinkData
        {
            /// <summary>
            /// Both start as the resolved name; only archive mode changes them, and only for xrefs.
            /// </summary>
            public string FileBefore { get; set; }
            public string FileAfter { get; set; }
            public MaxAssetData MaxFile { get; }
            public List<Data> MissingList { get; }
            public List<Data> FoundList { get; }
            public List<Data> OkList { get; }
            public List<Data> UpdatedAssets { get; private set; } = new List<Data>();

            public RelinkData(MaxAssetData maxFile)
            {
                FileBefore = FileAfter = maxFile.ResolvedFileName;
                MaxFile = maxFile;

                // Version data is read from the compound file only when it is still unset, and
                // only for xref-type or .mat files.
                if (maxFile.FileData.Version == 0 &&
                    maxFile.FileData.SavedAsVersion == 0 && maxFile.IsExist)
                {
                    if (MaxAssetData.IsXrefExtension(maxFile.FileName) ||
                        Path.GetExtension(maxFile.FileName)?.ToUpperInvariant() == ".MAT".ToUpperInvariant())
                    {
                        // Opens the compound file read-only to copy its summary data into
                        // FileData.
                        using (var compoundFile =
                            MaxStreamData.GetCompoundFile(maxFile.ResolvedFileName, OpenMcdf.CFSUpdateMode.ReadOnly))
                        {
                            MaxStreamData.GetSummaryInformation(maxFile.FileData, compoundFile);
                        }
                    }
                }

                MissingList = new List<Data>();
                FoundList = new List<Data>();
                OkList = new List<Data>();

                // These statuses are worked out from disk existence at construction, so they show
                // the state before relinking.
                MissingList = GetAssetMetaDatByStatus(MaxFile?.AssetFiles, Status.Missing, false);
                FoundList = GetAssetMetaDatByStatus(MaxFile?.AssetFiles, Status.Found, false);
                OkList = GetAssetMetaDatByStatus(MaxFile?.AssetFiles, Status.Ok, false);
            }

            /// <summary>
            /// Replaces the After snapshot with each asset's stored status; nothing is checked
            /// again on disk.
            /// </summary>
            public void UpdateAssets(IEnumerable<Prinotix.AssetData.AssetData> assets)
            {
                UpdatedAssets.Clear();
                foreach (var asset in assets)
                {
                    UpdatedAssets.Add(new Data
                    {
                        FileName = asset.FileName,
                        ResolvedFileName = asset.ResolvedFileName,
                        Status = asset.MetaData.FileStatus,
                    });
                }
            }

            /// <summary>
            /// Holds copied values, so later changes to an asset leave the report as it was.
            /// </summary>
            public struct Data
            {
                public string FileName;
                public string ResolvedFileName;
                public Status Status;

                public Data(Prinotix.AssetData.AssetData asset, Status status)
                {
                    FileName = asset.FileName;
                    ResolvedFileName = asset.ResolvedFileName;
                    Status = status;
                }
            }

            /// <summary>
            /// Archive outcome passed to FormatLog; Warnings starts empty, so the skipped count is
            /// 0 when nothing is set.
            /// </summary>
            public class ArchiveLogInfo
            {
                public string Result { get; set; }
                public string File { get; set; }
                public IReadOnlyList<string> Warnings { get; set; } = new List<string>();
            }
            
            /// <summary>
            /// Writes the run report as XML to logFile. It holds comments for cancel, plugin,
            /// archive target and start time, a Scenes list, Before_Relink and After_Relink
            /// sections with lists per status, an optional Archive element, and an end-time
            /// comment. Errors are logged, not thrown.
            /// </summary>
            internal static void FormatLog(List<RelinkData> relinkDataList, DateTime startTime, string logFile, string plugin, RelinkSettings settings,
                bool isCancel, ArchiveLogInfo archive = null)
            {
                // ReSharper disable once AccessToModifiedClosure
                void FillXmlNodes(XmlDocument xmlDoc, RelinkData relinkData, bool beforeRelink, XmlElement relinkXmlNode)
                {
                    // Builds an element named after the status, with a count attribute and one
                    // file child per asset. It always returns true, so every status node is
                    // appended even when it is empty.
                    bool GetAssetMetaDatNodeByStatus(List<Data> assets, Status assetStatus, out XmlNode node)
                    {
                        node = xmlDoc.CreateNode(XmlNodeType.Element, assetStatus.ToString(), null);
                        var attribute = xmlDoc.CreateAttribute("count");
                        attribute.Value = $"{assets.Count}";
                        node.Attributes.Append(attribute);

                        foreach (var asset in assets)
                        {
                            var elemNode = xmlDoc.CreateNode(XmlNodeType.Element, "file", null);

                            attribute = xmlDoc.CreateAttribute("name");
                            // Before lists show the original name, with the resolved name added
                            // for Found; After lists show the resolved name.
                            if (beforeRelink)
                            {
                                attribute.Value = asset.FileName ?? "";
                            }
                            else
                            {
                                attribute.Value = asset.ResolvedFileName ?? "";
                            }

                            elemNode.Attributes.Append(attribute);

                            if (assetStatus == Status.Found && beforeRelink)
                            {
                                attribute = xmlDoc.CreateAttribute("resolved");
                                attribute.Value = asset.ResolvedFileName ?? "";
                                elemNode.Attributes.Append(attribute);
                            }

                            node.AppendChild(elemNode);
                        }

                        return true;
                    }

                    // type is the upper-case extension, such as MAX, with (xRef) added for xrefs.
                    var type = Path.GetExtension(relinkData.FileBefore).TrimStart('.').ToUpperInvariant();
                    var scenesNode = xmlDoc.CreateNode(XmlNodeType.Element, "File", null);
                    if (relinkData.MaxFile.IsXref)
                    {
                        type += " (xRef)";
                    }

                    var elemAttribute = xmlDoc.CreateAttribute("type");
                    elemAttribute.Value = type;
                    scenesNode.Attributes.Append(elemAttribute);

                    elemAttribute = xmlDoc.CreateAttribute("Name");
                    elemAttribute.Value = beforeRelink ? relinkData.FileBefore : relinkData.FileAfter;
                    scenesNode.Attributes.Append(elemAttribute);

                    {
                        elemAttribute = xmlDoc.CreateAttribute("Total");
                        elemAttribute.Value = $"{relinkData.MaxFile.AssetFiles.Count}";
                        scenesNode.Attributes.Append(elemAttribute);

                        var status = Status.Missing;
                        elemAttribute = xmlDoc.CreateAttribute(status.ToString());
                        // Before counts come from the lists taken at construction, and After
                        // counts filter the UpdatedAssets snapshot by status.
                        var removedAssets = beforeRelink
                            ? relinkData.MissingList
                            : relinkData.UpdatedAssets.Where(asset => asset.Status == status).ToList();
                        elemAttribute.Value = $"{removedAssets.Count}";
                        scenesNode.Attributes.Append(elemAttribute);

                        status = Status.Found;
                        elemAttribute = xmlDoc.CreateAttribute(status.ToString());
                        var foundAssets = beforeRelink ? relinkData.FoundList
                            : relinkData.UpdatedAssets.Where(asset => asset.Status == status).ToList();
                        elemAttribute.Value = $"{foundAssets.Count}";
                        scenesNode.Attributes.Append(elemAttribute);

                        status = Status.Ok;
                        var okAssets = beforeRelink ? relinkData.OkList
                            : relinkData.UpdatedAssets.Where(asset => asset.Status == status).ToList();
                        elemAttribute = xmlDoc.CreateAttribute(status.ToString());
                        elemAttribute.Value = $"{okAssets.Count}";
                        scenesNode.Attributes.Append(elemAttribute);

                        if (GetAssetMetaDatNodeByStatus(removedAssets, Status.Missing, out var missingNode))
                        {
                            scenesNode.AppendChild(missingNode);
                        }

                        if (GetAssetMetaDatNodeByStatus(foundAssets, Status.Found, out var foundNode))
                        {
                            scenesNode.AppendChild(foundNode);
                        }

                        if (GetAssetMetaDatNodeByStatus(okAssets, Status.Ok, out var okNode))
                        {
                            scenesNode.AppendChild(okNode);
                        }
                    }

                    // HasMetadata=false marks an empty asset list in a file that does not support
                    // metadata.
                    if (relinkData.MaxFile.AssetFiles.Count == 0 && !relinkData.MaxFile.IsMetaDataSupport)
                    {
                        elemAttribute = xmlDoc.CreateAttribute("HasMetadata");
                        elemAttribute.Value = "false";
                        scenesNode.Attributes.Append(elemAttribute);
                    }

                    var version = string.Empty;
                    // Version 26 with saved-as version 24 gives the text 26 (Saved As:24); when
                    // both are zero, no attribute is written.
                    if (relinkData.MaxFile.FileData.Version > 0)
                    {
                        version += relinkData.MaxFile.FileData.Version.ToString();
                    }

                    if (relinkData.MaxFile.FileData.SavedAsVersion > 0)
                    {
                        version += $" (Saved As:{relinkData.MaxFile.FileData.SavedAsVersion})";
                    }

                    if (!string.IsNullOrWhiteSpace(version))
                    {
                        elemAttribute = xmlDoc.CreateAttribute("Version");
                        elemAttribute.Value = version.Trim();
                        scenesNode.Attributes.Append(elemAttribute);
                    }

                    if (!string.IsNullOrWhiteSpace(relinkData.MaxFile.FileData.Renderer))
                    {
                        elemAttribute = xmlDoc.CreateAttribute("Renderer");
                        elemAttribute.Value = relinkData.MaxFile.FileData.Renderer;
                        scenesNode.Attributes.Append(elemAttribute);
                    }

                    relinkXmlNode.AppendChild(scenesNode);
                }

                try
                {
                    var files = System.IO.Directory.GetFiles(AssetPath.GetDirectoryName(logFile));
                    // Once the log folder holds more than 250 files, every file in it is deleted
                    // before the new log is written.
                    if (files.Length > 250)
                    {
                        foreach (var file in files)
                        {
                            File.Delete(file);
                        }
                    }
                    var xmlDoc = new XmlDocument();

                    var rootNode = xmlDoc.CreateElement("Relink");

                    xmlDoc.AppendChild(rootNode);

                    if (isCancel)
                    {
                        var xmlCCappedNode = xmlDoc.CreateComment("The operation has been canceled");
                        rootNode.AppendChild(xmlCCappedNode);
                    }

                    var xmlCommentNode = xmlDoc.CreateComment(plugin ?? "");
                    rootNode.AppendChild(xmlCommentNode);

                    if (settings.EnableArchive)
                    {
                        var archiveMessage = "Archive to " + settings.ArchivePath;
                        xmlCommentNode = xmlDoc.CreateComment(archiveMessage);
                        rootNode.AppendChild(xmlCommentNode);
                    }

                    xmlCommentNode = xmlDoc.CreateComment("Start: " + startTime.ToLongDateString() + " " + startTime.ToLongTimeString());
                    rootNode.AppendChild(xmlCommentNode);


                    var scenesNode = xmlDoc.CreateElement("Scenes");

                    rootNode.AppendChild(scenesNode);

                    foreach (var relinkData in relinkDataList)
                    {
                        var XMLFileNode = xmlDoc.CreateNode(XmlNodeType.Element, "File", null);
                        // An xref is listed by its path under an xRef attribute. A top-level scene
                        // is listed under File, with FileExist=false when its status is Missing.
                        if (relinkData.MaxFile.IsXref)
                        {
                            var elemAttribute1 = xmlDoc.CreateAttribute("xRef");
                            elemAttribute1.Value = relinkData.FileBefore;
                            XMLFileNode.Attributes.Append(elemAttribute1);
                        }
                        else
                        {
                            var attributeFileName = xmlDoc.CreateAttribute("File");
                            attributeFileName.Value = relinkData.FileBefore;
                            XMLFileNode.Attributes.Append(attributeFileName);

                            if (relinkData.MaxFile.MetaData.FileStatus == Status.Missing)
                            {
                                attributeFileName = xmlDoc.CreateAttribute("FileExist");
                                attributeFileName.Value = "false";
                                XMLFileNode.Attributes.Append(attributeFileName);
                            }
                        }

                        scenesNode.AppendChild(XMLFileNode);
                    }

                    var relinkNode = xmlDoc.CreateElement("Before_Relink");
                    rootNode.AppendChild(relinkNode);

                    foreach (var relinkData in relinkDataList)
                    {
                        // A missing scene with no assets is left out of the before and after
                        // sections and appears only in Scenes.
                        if (relinkData.MaxFile.MetaData.FileStatus != Status.Missing || relinkData.MaxFile.AssetFiles.Count != 0)
                        {
                            FillXmlNodes(xmlDoc, relinkData, true, relinkNode);
                        }
                    }

                    var beforeRelinkNode = xmlDoc.CreateElement("After_Relink");
                    rootNode.AppendChild(beforeRelinkNode);

                    foreach (var relinkData in relinkDataList)
                    {
                        if (relinkData.MaxFile.MetaData.FileStatus != Status.Missing || relinkData.MaxFile.AssetFiles.Count != 0)
                        {
                            FillXmlNodes(xmlDoc, relinkData, false, beforeRelinkNode);
                        }
                    }

                    // Archive status (result + where file was written)
                    if (archive != null)
                    {
                        var archiveNode = xmlDoc.CreateElement("Archive");
                        archiveNode.SetAttribute("result", archive.Result ?? string.Empty);
                        archiveNode.SetAttribute("file", archive.File ?? string.Empty);
                        archiveNode.SetAttribute("skipped", archive.Warnings.Count.ToString(CultureInfo.InvariantCulture));

                        // Store any archive warnings
                        foreach (var warning in archive.Warnings)
                        {
                            var warnNode = xmlDoc.CreateElement("Warning");
                            warnNode.SetAttribute("text", warning);
                            archiveNode.AppendChild(warnNode);
                        }

                        rootNode.AppendChild(archiveNode);
                    }

                    var xmlCommentNodeEnd = xmlDoc.CreateComment("End: " + DateTime.Now.ToLongDateString() + " " +
                                                                  DateTime.Now.ToLongTimeString());
                    rootNode.AppendChild(xmlCommentNodeEnd);

                    xmlDoc.Save(logFile);
                }
                catch (Exception e)
                {
                    Logging.Instance.Error(e);
                }
            }

            /// <summary>
            /// Collects the assets whose status equals status. With resolved false the status is
            /// worked out from disk by GetStatus; otherwise the stored status is used. A null input
            /// gives an empty list.
            /// </summary>
            private static List<Data> GetAssetMetaDatByStatus(IEnumerable<Prinotix.AssetData.AssetData> assets, Status status, bool resolved)
            {
                var assetItems = new List<Data>();
                bool IsValidAsset(Prinotix.AssetData.AssetData asset)
                {
                    return GetStatus(asset) == status;
                }

                Status GetStatus(Prinotix.AssetData.AssetData asset)
                {
                    if (resolved)
                    {
                        return asset.MetaData.FileStatus;
                    }

                    // The original path existing gives Ok. Only the resolved path existing gives
                    // Found. Neither existing gives Missing.
                    if (FileEx.Exists(asset.FileName))
                    {
                        return Status.Ok;
                    }

                    if (!FileEx.Exists(asset.ResolvedFileName) && !FileEx.Exists(asset.FileName))
                    {
                        return Status.Missing;
                    }

                    return Status.Found;
                }

                if (assets != null)
                    foreach (var asset in assets)
                    {
                        if (IsValidAsset(asset))
                        {
                            assetItems.Add(new Data(asset, status));
                        }
                    }

                return assetItems;
            }

            /// <summary>
            /// Shows the scene's original file name, for example in lists that display entries.
            /// </summary>
            public override string ToString()
            {
                return MaxFile.FileName;
            }
        }
    }


}
