using Prinotix;
using static Prinotix.Shared.AssetAI;
using VelroRen.Core.Types;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prinotix.AssetAI
{
    /// <summary>
    /// Controls the lifecycle and orchestration of AI file analysis.
    /// This class manages the startup, shutdown, and configuration of the AI model,
    /// along with queuing and processing of asset files for classification.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public partial class AnalizeFiles
    {
        #region VRAM guard
        // Watches free VRAM while the model lives and migrates the computation device
        // (GPU <-> CPU) through Native.ReconfigureDevice, without restarting the
        // container. SwitchDevice rechecks the device state under the same lock
        // used by Shutdown.

        private readonly object _lockObject = new object();

        #region Model instances and configuration
        // Methods and event related to multi‐database updates.
        public event EventHandler ProcessAllDirectoriesCompleted;

        /// <summary>
        /// Directories that failed to open (server unavailable, access denied,
        /// stale share, etc.). Once recorded a directory is skipped by both the
        /// directory preflight and the file-collection stage on subsequent
        /// passes of the same classifier session, so an unreachable UNC path no
        /// longer produces an endless stream of timeout warnings while it stays
        /// offline. The set clears with the classifier process: restarting the
        /// Asset AI plugin re-probes every directory exactly once.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _unreachableDirectories =
            new ConcurrentDictionary<string, byte>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Consecutive processing failures per directory and asset type. The
        /// failure quarantine is separate from unreachable-directory detection
        /// and is cleared again once the directory is enumerated successfully.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _directoryProcessingFailures =
            new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

#if KSDEVMODE
        private readonly Product.Plugin plugin = Product.Plugin.KsDev;
#else
        private readonly Product.Plugin plugin = Product.Plugin.Blender;
#endif

        #endregion

        #region Queue management and synchronization
        private readonly ManualResetEventSlim _wpfReady = new ManualResetEventSlim(false);

        // Thread-safe work queues
        private readonly ConcurrentQueue<AnalyzeData> priorityQueue = new ConcurrentQueue<AnalyzeData>();
        private readonly ConcurrentQueue<AnalyzeData> regularQueue = new ConcurrentQueue<AnalyzeData>();
        private readonly ConcurrentQueue<DatabaseClassificationRequest> databaseClassificationRequests = new ConcurrentQueue<DatabaseClassificationRequest>();

        private readonly object _shutdownLock = new object();
        #endregion

        #region Utility file collection
        /// <summary>
        /// Walks the given directories, skipping any that are already quarantined
        /// as unreachable, and converts every eligible file into an AnalyzeData
        /// record (plain file-index files go through a separate indexing path).
        ///
        /// A directory that throws while being listed is reported once, then
        /// recorded in _unreachableDirectories and removed from allDirectories
        /// before the loop continues. Without this quarantine the same dead UNC
        /// path would emit one timeout warning on every classifier pass for as
        /// long as the share stays offline; see _unreachableDirectories for the
        /// recovery semantics.
        /// </summary>
        private (List<AnalyzeData> Files, List<string> ProcessedDirs) CollectFilesFromDirectories(HashSet<string> allDirectories, DbCategory assetType)
        {
            List<AnalyzeData> newAnalyzeData = new List<AnalyzeData>();
            List<string> processedDirs = new List<string>();
            List<string> indexFiles = new List<string>();
            HashSet<string> remainingDirs = new HashSet<string>(allDirectories);
            int skipped = 0;
            Proxy.Logging.Instance.Info($"CollectFilesFromDirectories: start, {remainingDirs.Count} dir(s)");
            foreach (var dir in remainingDirs)
            {
                if (_unreachableDirectories.ContainsKey(dir))
                {
                    allDirectories.Remove(dir);
                    continue;
                }

                if (newAnalyzeData.Count >= 5000)
                {
                    break;
                }

                // Priority check before I/O: a user is waiting, hand the lock
                // straight back. Directory.GetFiles cannot be cancelled mid-flight
                // and can block on a UNC share for tens of seconds, so the call
                // runs on a background task and the processing thread re-checks
                // the priority queue while the enumeration is still in flight.
                if (!priorityQueue.IsEmpty)
                {
                    break;
                }
                // Database scopes are scheduled ahead of background top-up.
                if (!databaseClassificationRequests.IsEmpty)
                {
                    break;
                }

                Proxy.Logging.Instance.Debug("CollectFiles: scanning " + dir);
                string[] files;
                try
                {
                    Task<string[]> dirScan = Task.Run(() => Directory.GetFiles(dir));
                    Stopwatch dirScanWatch = Stopwatch.StartNew();
                    bool interruptedByPriority = false;
                    while (!dirScan.Wait(TimeSpan.FromMilliseconds(250)))
                    {
                        if (!priorityQueue.IsEmpty || !databaseClassificationRequests.IsEmpty)
                        {
                            interruptedByPriority = true;
                            break;
                        }

                        if (dirScanWatch.Elapsed >= TimeSpan.FromSeconds(30))
                        {
                            break;
                        }
                    }

                    if (!dirScan.IsCompleted)
                    {
                        // Retrieve a possible late outcome without waiting for it;
                        // a broken share can remain inside native blocking code
                        // and must not keep the classifier worker occupied.
                        if (interruptedByPriority)
                        {
                            Proxy.Logging.Instance.Debug("Directory scan interrupted for priority request: " + dir);
                        }

                        dirScan.ContinueWith(static t => { var _ = t.Exception; },
                            CancellationToken.None,
                            TaskContinuationOptions.NotOnRanToCompletion |
                            TaskContinuationOptions.NotOnCanceled |
                            TaskContinuationOptions.ExecuteSynchronously,
                            TaskScheduler.Default);

                        if (interruptedByPriority)
                        {
                            break;
                        }

                        if (MarkDirectoryUnreachable(dir, "Directory.GetFiles timeout 30s"))
                        {
                            skipped++;
                        }
                        allDirectories.Remove(dir);
                        continue;
                    }

                    files = dirScan.Result;
                }
                catch (AggregateException ex) when (IsSkippableDirectoryError(ex.GetBaseException()))
                {
                    var cause = ex.GetBaseException();
                    if (MarkDirectoryUnreachable(dir, cause.GetType().Name))
                    {
                        skipped++;
                    }
                    allDirectories.Remove(dir);
                    continue;
                }
                catch (Exception ex) when (IsSkippableDirectoryError(ex))
                {
                    if (MarkDirectoryUnreachable(dir, ex.GetType().Name))
                    {
                        skipped++;
                    }
                    allDirectories.Remove(dir);
                    continue;
                }
                catch (Exception ex)
                {
                    Proxy.Logging.Instance.Error(ex, "Error listing directory: " + dir);
                    if (MarkDirectoryUnreachable(dir, ex.GetType().Name))
                    {
                        skipped++;
                    }
                    allDirectories.Remove(dir);
                    continue;
                }

                // Re-check after I/O too.
                if (!priorityQueue.IsEmpty)
                {
                    break;
                }
                // A database scope preempts ordinary background work.
                if (!databaseClassificationRequests.IsEmpty)
                {
                    break;
                }

                try
                {
                    var filteredFiles = files.Where(f => FilterItem(assetType, f)).ToList();
                    if (filteredFiles.Count > 0)
                    {
                        newAnalyzeData.AddRange(FillAnalyzeData(assetType, filteredFiles, skipClassified: true));
                    }

                    // Plain file-index files are gathered in a single batch after the loop,
                    // so the index only opens/closes once per enumeration pass.
                    indexFiles.AddRange(files.Where(Formats.IsIndexOnlyFile));

                    // Successful enumeration clears only the failure quarantine
                    // for this directory and asset type. Unreachable-directory
                    // quarantine belongs to the process-lifetime I/O guard.
                    _directoryProcessingFailures.TryRemove(GetDirectoryFailureKey(dir, assetType), out _);
                    processedDirs.Add(dir);
                    allDirectories.Remove(dir);
                }
                catch (Exception ex)
                {
                    Proxy.Logging.Instance.Error(ex, "Error processing directory: " + dir);
                    RegisterDirectoryProcessingFailure(dir, assetType, ex);
                    allDirectories.Remove(dir);
                }
            }

            if (skipped > 0)
            {
                string message = $"Skipped {skipped} unreachable directory(ies) in this pass " +
                    $"({_unreachableDirectories.Count} total). They are excluded until the classifier restarts.";
                Proxy.Logging.Instance.Warn(message);
                Console.WriteLine(message);
            }

            IndexOtherFiles(indexFiles);
            return (newAnalyzeData, processedDirs);
        }

        /// <summary>
        /// Indexes plain (index-only) files into the database in a single batch - one
        /// TryOpen/Flush/Final cycle instead of one per file.
        /// </summary>
        private void IndexOtherFiles(IEnumerable<string> paths)
        {
            if (paths == null)
            {
                return;
            }

            List<string> batch = paths.Where(Formats.IsIndexOnlyFile).ToList();
            if (batch.Count > 0)
            {
                _aiDatabase.IndexPlainFiles(batch);
            }
        }
        #endregion

        /// <summary>
        /// Single commit point of a device state transition; called while
        /// holding OrtInteropLock after a successful reconfiguration.
        /// </summary>
        private void CommitDeviceState(bool vramFallback)
        {
            _vramFallback = vramFallback;
            _vramOkStreak = 0;
            Interlocked.Increment(ref _deviceConfigVersion);
        }

        private static bool IsCpuDevice(int deviceId) => deviceId == -1;

        /// <summary>
        /// Resolves a `deviceId` from INI to the adapterId reported by
        /// `Native.GetGpuMemoryInfo`. Non-negative ids and the CPU id are
        /// returned unchanged; other negative ids are resolved through the
        /// native query, falling back to the input when it is unavailable.
        /// </summary>
        private static int ResolveAdapterId(int deviceId)
        {
            if (deviceId >= 0 || IsCpuDevice(deviceId))
            {
                return deviceId;
            }
            try
            {
                if (Native.GetGpuMemoryInfo(deviceId, out GpuMemoryInfo info))
                {
                    return info.deviceId;
                }
            }
            catch (EntryPointNotFoundException)
            {
                return deviceId;
            }
            return deviceId;
        }

        private long GetMinFreeVramMB()
        {
            int configured = Settings.IniSettings.GetIniSettingType(iniFile, "Settings", "MinFreeVramMB", 0);
            if (configured > 0)
            {
                return configured;
            }
            long modelMB = 0;
            try { modelMB = new FileInfo(_pathToClipModel).Length / (1024L * 1024L); } catch { }
            return Math.Max(VRAM_MIN_FREE_FLOOR_MB, modelMB * 2);
        }

        /// <summary>
        /// Reads budget/ownUsage for the given device:
        ///   integrated GPU              - always true (shared memory, no VramGuard)
        ///   onGpu == false (now on CPU) - budgetMB - ownUsage >= threshold
        ///   onGpu == true  (now on GPU) - ownUsage <= budget AND budget >= threshold
        /// The over-budget flag is only reported in the details, not used for the decision.
        /// </summary>
        private bool HasEnoughVram(int deviceId, bool onGpu, out string details)
        {
            long minFreeMB = GetMinFreeVramMB();
            GpuMemoryInfo memoryInfo;
            bool queried;
            try
            {
                queried = Native.GetGpuMemoryInfo(deviceId, out memoryInfo);
            }
            catch (EntryPointNotFoundException)
            {
                // Old native DLL without GetGpuMemoryInfo export - no VramGuard.
                details = "GetGpuMemoryInfo export not found (outdated Prinotix.AssetAI.Native.dll)";
                return true;
            }
            if (!queried)
            {
                details = $"GPU memory query failed for device {deviceId}, threshold={minFreeMB} MB";
                return true;   // no data - do not migrate
            }
            long budgetMB = (long)memoryInfo.budgetMB;
            long usageMB = (long)memoryInfo.currentUsageMB;
            bool integrated = memoryInfo.isIntegrated != 0;
            details = $"GPU {memoryInfo.deviceId}{(integrated ? " (integrated)" : "")}: budget={budgetMB} MB, ownUsage={usageMB} MB, " +
                      $"dedicated={memoryInfo.dedicatedMB} MB, overBudget={usageMB > budgetMB}, threshold={minFreeMB} MB";
            // Integrated GPU has no private VRAM - model data resides in system memory
            // shared with Vulkan/D3D allocations. VramGuard applies only to discrete GPUs.
            if (integrated)
            {
                return true;
            }
            if (onGpu)
            {
                return usageMB <= budgetMB && budgetMB >= minFreeMB;
            }
            return budgetMB - usageMB >= minFreeMB;
        }

        /// <summary>
        /// GPU-start parameters adjusted for VramGuard: when sharing VRAM with another app,
        /// if there is not enough free VRAM, we start directly on CPU.
        /// </summary>
        private Native.GpuLoadParams ResolveVramGuardParams(Native.GpuLoadParams requested, bool onGpu, out bool fallback)
        {
            fallback = false;
            if (IsCpuDevice(requested.DeviceId))
            {
                return requested;
            }
            if (HasEnoughVram(requested.DeviceId, onGpu, out string details))
            {
                Proxy.Logging.Instance.Info("[VramGuard] enough VRAM → GPU (" + details + ")");
                return requested;
            }
            fallback = true;
            Proxy.Logging.Instance.Warn("[VramGuard] not enough VRAM → CPU (" + details + ")");
            return ToCpuParams(requested);
        }

        private static Native.GpuLoadParams ToCpuParams(Native.GpuLoadParams p) =>
            new Native.GpuLoadParams(-1, p.batch_size_, (Native.ThreadPriority)p.thread_priority_,
                                     p.delay_ms_, (Native.ExecutionMode)p.execution_mode_, (Native.GpuLoadMode)p.Mode);

        private void StartVramGuardTimer()
        {
            _vramTimer = new Timer(_ => VramGuardTick(), null, 60_000, 60_000);
        }

        private void StopVramGuardTimer()
        {
            _vramTimer?.Dispose();
            _vramTimer = null;
        }

        /// <summary>
        /// One check of free memory: CPU → GPU when there is enough free VRAM (required for promotion)
        /// for two consecutive samples, GPU → CPU on VRAM pressure. No failure fallback: the device is
        /// left as is (possibly on CPU).
        /// </summary>
        private void VramGuardTick()
        {
            if (Interlocked.CompareExchange(ref _vramTickBusy, 1, 0) != 0)
            {
                return;
            }
            try
            {
                int configVersion = Volatile.Read(ref _deviceConfigVersion);
                Native.GpuLoadParams startParams = _startGpuParams;
                bool onFallback = _vramFallback;
                if (stopRequested || IsCpuDevice(startParams.DeviceId) || !_classifierReady)
                {
                    _vramOkStreak = 0;
                    return;
                }
                bool enough = HasEnoughVram(startParams.DeviceId, onGpu: !onFallback, out string details);
                if (onFallback)
                {
                    if (!enough)
                    {
                        _vramOkStreak = 0;
                        Proxy.Logging.Instance.Debug("[VramGuard] still on CPU (" + details + ")");
                        return;
                    }
                    if (++_vramOkStreak < 2)
                    {
                        Proxy.Logging.Instance.Info($"[VramGuard] VRAM available, check {_vramOkStreak}/{2} ({details})");
                        return;
                    }
                    _vramOkStreak = 0;
                    SwitchDevice(startParams, newFallback: false, configVersion, "CPU → GPU");
                }
                else if (enough)
                {
                    Proxy.Logging.Instance.Debug("[VramGuard] GPU ok (" + details + ")");
                }
                else
                {
                    _vramOkStreak = 0;
                    Proxy.Logging.Instance.Warn("[VramGuard] VRAM pressure on GPU (" + details + ")");
                    SwitchDevice(ToCpuParams(startParams), newFallback: true, configVersion, "GPU → CPU");
                }
            }
            catch (Exception ex)
            {
                Proxy.Logging.Instance.Warn("[VramGuard] tick failed: " + ex.Message);
            }
            finally
            {
                Interlocked.Exchange(ref _vramTickBusy, 0);
            }
        }

        private bool SwitchDevice(Native.GpuLoadParams target, bool newFallback, int expectedVersion, string direction)
        {
            int rc;
            int tid = Thread.CurrentThread.ManagedThreadId;
            Proxy.Logging.Instance.Info($"[NativeOrt] OrtInteropLock: acquiring for VramGuard {direction} (tid={tid})");
            lock (TextSearch.TextQueryPipeline.OrtInteropLock)
            {
                if (!_classifierReady || _deviceConfigVersion != expectedVersion)
                {
                    Proxy.Logging.Instance.Info($"[NativeOrt] OrtInteropLock: released, VramGuard {direction} skipped — device state changed (tid={tid})");
                    return false;
                }
                Proxy.Logging.Instance.Info($"[NativeOrt] OrtInteropLock: acquired for VramGuard {direction} (tid={tid})");
                rc = Native.ReconfigureDevice(target);
                if (rc == 0) CommitDeviceState(newFallback);
            }
            Proxy.Logging.Instance.Info($"[NativeOrt] OrtInteropLock: released after VramGuard {direction} (tid={tid})");
            if (rc == 0) Proxy.Logging.Instance.Info("[VramGuard] switched " + direction);
            else Proxy.Logging.Instance.Warn($"[VramGuard] switch {direction} failed: ReconfigureDevice code={rc}");
            return rc == 0;
        }

        /// <summary>
        /// Called when a scan completes. Returns TRUE if a follow-up scan (materials or the next
        /// database) was started; FALSE after the last database, when a rescan is scheduled instead.
        /// </summary>
        private bool OnProcessAllDirectoriesCompleted(DbCategory assetType)
        {
            Proxy.Logging.Instance.Info($"[OnProcessAllDirectoriesCompleted] assetType={assetType}, " +
                        $"db={_currentDatabaseIndex + 1}/{(_allDatabaseTargets?.Count ?? 0)}");

            ProcessAllDirectoriesCompleted?.Invoke(this, EventArgs.Empty);

            if (assetType == DbCategory.Models && Product.IsMaterialSupport(plugin))
            {
                return StartOnBackgroundThread(DbCategory.Materials, AnalyzeMode.Auto);
            }

            return AdvanceToNextDatabase();
        }

        /// <summary>
        /// Maintains continuity across databases: scans each database in turn, then returns
        /// to the first database and schedules a rescan of the complete cycle.
        /// </summary>
        private bool AdvanceToNextDatabase()
        {
            if (_allDatabaseTargets == null || _allDatabaseTargets.Count == 0)
            {
                return false;
            }

            _currentDatabaseIndex++;

            if (_currentDatabaseIndex >= _allDatabaseTargets.Count)
            {
                // After the full cycle the classifier is unloaded after two minutes
                // to free RAM, unless processing has resumed in the meantime.
                Logger.Print($"[AdvanceToNextDatabase] All {_allDatabaseTargets.Count} database(s) fully processed.\n", Logger.LogType.Info, true, true);
                _currentDatabaseIndex = 0;

                Task.Delay(TimeSpan.FromMinutes(2)).ContinueWith(_ =>
                {
                    lock (_classifierLock)
                    {
                        if (isProcessing || !_classifierReady)
                        {
                            return;
                        }

                        Proxy.Logging.Instance.Info("[AdvanceToNextDatabase] Unloading classifier to free RAM");
                        int tid = Thread.CurrentThread.ManagedThreadId;
                        Proxy.Logging.Instance.Info($"[NativeOrt] OrtInteropLock: acquiring for Shutdown (tid={tid})");
                        lock (TextSearch.TextQueryPipeline.OrtInteropLock)
                        {
                            Proxy.Logging.Instance.Info($"[NativeOrt] OrtInteropLock: acquired for Shutdown (tid={tid})");
                            Native.Shutdown();
                        }
                        Proxy.Logging.Instance.Info($"[NativeOrt] OrtInteropLock: released after Shutdown (tid={tid})");
                        _classifierReady = false;
                    }
                });

                ScheduleRescan();
                return false;
            }

            DatabaseTarget nextTarget = _allDatabaseTargets[_currentDatabaseIndex];
            Logger.Print($"[Switching to DB {_currentDatabaseIndex + 1}/{_allDatabaseTargets.Count}] {nextTarget}", Logger.LogType.Info, true, true);
            _aiDatabase.SetPrimaryDatabase(nextTarget);
            return StartOnBackgroundThread(DbCategory.Models, AnalyzeMode.Default);
        }

        private bool StartOnBackgroundThread(
            DbCategory assetType,
            AnalyzeMode analyzeMode,
            int? requestedBatchLimit = null)
        {
            lock (_classifierLock)
            {
                if (isProcessing || _pendingScanWorker != null || stopRequested ||
                    (_scanTransitionOwner != null && !ReferenceEquals(_scanTransitionOwner, Thread.CurrentThread)))
                {
                    return false;
                }

                int batchLimit = requestedBatchLimit ?? (analyzeMode == AnalyzeMode.Auto ? 64 : 32);
                var worker = new Thread(() =>
                {
                    lock (_classifierLock)
                    {
                        // Wait until a scan transition in progress is released
                        // or shutdown is requested.
                        while (_scanTransitionOwner != null && !stopRequested)
                        {
                            Monitor.Wait(_classifierLock);
                        }
                    }
                    Start(assetType, analyzeMode, batchLimit);
                })
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Lowest
                };
                _pendingScanWorker = worker;
                try
                {
                    worker.Start();
                }
                catch
                {
                    // A thread that never started must not stay registered as pending.
                    _pendingScanWorker = null;
                    throw;
                }
                return true;
            }
        }
        #endregion

        private string DbContext
        {
            get
            {
                if (_allDatabaseTargets == null || _allDatabaseTargets.Count == 0)
                {
                    return string.Empty;
                }

                int index = Math.Min(_currentDatabaseIndex, _allDatabaseTargets.Count - 1);
                DiscoveredDatabase discovery = _allDatabaseTargets[index]?.Discovery;
                if (discovery == null)
                {
                    return string.Empty;
                }

                string sqlType = discovery.SqlType.ToString();
                string versions = discovery.Installations.Count > 0
                    ? "Max " + string.Join("/", discovery.Installations.Select(i => i.MaxVersion))
                    : "Max ?";
                return "[" + versions + ", " + sqlType + "]";
            }
        }

        public AnalizeFiles(string pathToConfig, DbCategory assetTypes)
        {
            InitWpfThread();
            AiComparison.Initialize(pathToConfig);
            iniFile = Path.Combine(pathToConfig, "Settings.ini");

            string excludedDirectoriesFile = Path.Combine(pathToConfig, "ExcludedDirectories.ini");
            if (File.Exists(excludedDirectoriesFile))
            {
                lock (_excludePatterns)
                {
                    _excludePatterns.AddRange(File.ReadAllLines(excludedDirectoriesFile)
                        .Select(l => l.Trim())
                        .Where(l => !string.IsNullOrEmpty(l) && !l.StartsWith("#")));
                }
            }

            int defaultProcessorCount = Math.Min(2, ProcessorCount);
            int configuredProcessorCount = Settings.IniSettings.GetIniSettingType(iniFile, "Settings", "ProcessorCount", defaultProcessorCount);
            if (configuredProcessorCount > 0 && configuredProcessorCount <= Environment.ProcessorCount)
            {
                ProcessorCount = configuredProcessorCount;
            }

            int classifierVersion = Settings.IniSettings.GetIniSettingType(iniFile, "Classifier", "Version", Defaults.Version);
            if (Defaults.Version <= classifierVersion)
            {
                Defaults.Version = classifierVersion;
                Defaults.Name = Settings.IniSettings.GetIniSetting(iniFile, "Classifier", "Name", Defaults.Name);
                Defaults.ClipModel = Settings.IniSettings.GetIniSetting(iniFile, "Settings", "ClipModel", Defaults.ClipModel);
            }

            _pathToClipModel = Path.Combine(pathToConfig, Defaults.ClipModel);
            _pathToConfig = pathToConfig;

            _aiDatabase = new Database(pathToConfig, assetTypes);
            _aiDatabase.ScanCacheReset += OnScanCacheReset;
            _aiDatabase.PrimaryDatabaseChanged += (s, e) => ReloadCategoryTrees();

            InitializeDatabases();
            if (_allDatabaseTargets != null && _allDatabaseTargets.Count > 0)
            {
                if (!_aiCategoriesJustEnsured)
                {
                    EnsureAiCategoriesInAllDatabases();
                }
                ReloadCategoryTrees();
            }
            else
            {
                _objectCategoriesTree = new List<Database.CategoryInfo>();
                _materialCategoriesTree = new List<Database.CategoryInfo>();
                _stylesCategoriesTree = new List<Database.CategoryInfo>();
            }

            Native.LoadImageAnalyzer(rootPath);
            if (Path.GetFileName(_pathToClipModel).Contains("@336"))
            {
                imageSize = 336;
            }

            int deviceId = Settings.IniSettings.GetIniSettingType(iniFile, "Settings", "Device", -2);
            Priority priority = (Priority)Settings.IniSettings.GetIniSettingType(iniFile, "Settings", "Priority", 2);
            _startGpuParams = GetGpuParameters(deviceId, priority);
            EnsureClassifierInitialized(imageSize, _startGpuParams);
            Native.TryLoadCategoryBoostsFromModelDir(pathToConfig);

            StartSyncTimer();
            StartVramGuardTimer();
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
        }

        /// <summary>
        /// Makes sure every attached database holds the AI categories. Databases that
        /// already have them get the default styles; the others get the categories
        /// imported and their items scheduled for a full reclassification. A failed
        /// import is not retried until the service restarts.
        /// </summary>
        public void EnsureAiCategoriesInAllDatabases()
        {
            string jsonPath = Path.Combine(_pathToConfig, "categories-data.json");
            try
            {
                parsedData = Prinotix.Categories.Parser.Parser.ParseCategoryJson(File.ReadAllText(jsonPath));
                Proxy.Logging.Instance.Info($"Successfully parsed JSON. Found {parsedData.CategoryKeywords.Count} categories with keywords, " +
                    $"{parsedData.TopLevelPriorities.Count} top-level priorities, {parsedData.Rules.Count} include lists, " +
                    $"{parsedData.ExclusionRules.Count} exclude lists.");
            }
            catch (Exception ex)
            {
                Proxy.Logging.Instance.Error(ex, "ERROR parsing JSON file: " + ex.Message);
            }

            if (_failedAiCategoryImports == null)
            {
                _failedAiCategoryImports = new List<VelroRen.Core.Services.DbService>();
            }

            bool allEnsured = true;
            bool categoriesCreated = false;
            foreach (DatabaseTarget target in _aiDatabase.AllDatabases.ToArray())
            {
                if (_failedAiCategoryImports.Any(service => VelroRen.Core.Services.DbService.IsSameDatabase(service, target.Service)))
                {
                    allEnsured = false;
                }
                else if (_aiDatabase.HasAiCategories(target))
                {
                    ApplyDefaultAiCategoryStyles(target, jsonPath);
                }
                else
                {
                    try
                    {
                        Database database = new Database(target, _aiDatabase.Categories);
                        ImportAiCategories(database, jsonPath);

                        target.Service.DbConnector.UpdateTable(
                            $"UPDATE {Tables.filedata} SET {Column.HasClassification} = 0, " +
                            $"{Column.ClipVersion} = 0 " +
                            $"WHERE {Column.HasClassification} <> 0 OR {Column.ClipVersion} > 0;",
                            null, false, -1);
                        if (target.Service.DbConnector.LastError != null)
                        {
                            throw new InvalidOperationException("Cannot schedule full reclassification.", target.Service.DbConnector.LastError);
                        }
                        categoriesCreated = true;
                    }
                    catch (Exception ex)
                    {
                        _failedAiCategoryImports.Add(target.Service);
                        Proxy.Logging.Instance.Error(ex, $"[Database] AI category import failed for {target}; no retry until service restart.");
                        allEnsured = false;
                        try
                        {
                            _aiDatabase.RemoveFailedAiCategories(target);
                        }
                        catch (Exception removeEx)
                        {
                            Proxy.Logging.Instance.Error(removeEx, $"[Database] Failed to remove partial AI categories for {target}; import remains blocked this session.");
                        }
                    }
                }
            }

            if (categoriesCreated)
            {
                _aiDatabase.ResetScanCache("AI categories created; full reclassification required");
                ReloadCategoryTrees();
            }

            try
            {
                _aiDatabase.GetKeywords(GetKeywordsInInsertOrder());
                _aiDatabase.SetClassifierVersion(Defaults.Name, Defaults.Version);
            }
            catch (Exception ex)
            {
                allEnsured = false;
                Proxy.Logging.Instance.Error(ex, "[AnalizeFiles] Cannot initialize classifier metadata; service will continue.");
            }

            _aiCategoriesJustEnsured = allEnsured;
        }

        private void ApplyDefaultAiCategoryStyles(DatabaseTarget target, string jsonPath)
        {
            if (target?.ColorProvider is null)
            {
                return;
            }

            try
            {
                int applied = Auto.Categories.CategoryImporter.ApplyDefaultStyles(new Database(target, _aiDatabase.Categories), DbCategory.Models, jsonPath);
                if (applied > 0)
                {
                    Proxy.Logging.Instance.Info($"[AnalizeFiles] Default AI category styles applied for {target}: {applied}");
                }
            }
            catch (Exception ex)
            {
                Proxy.Logging.Instance.Error(ex, $"[AnalizeFiles] Cannot apply default AI category styles for {target}");
            }
        }

        private static string[] GetKeywordsInInsertOrder()
        {
            return AiComparison.GetExistingCategories().Keys
                .OrderBy(keyword => keyword, StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        private void ImportAiCategories(Database database, string jsonPath)
        {
            database.GetKeywords(GetKeywordsInInsertOrder());
            int level = 2;

            List<string> styleNames = File.ReadAllLines(Path.Combine(_pathToConfig, Defaults.Name, "text_features", "class_names_styles.txt")).ToList();
            styleNames.RemoveAll(string.IsNullOrWhiteSpace);
            List<string> styleKeywords = styleNames.ToList();
            database.CreateCategories(styleNames.ToArray(), styleKeywords.ToArray(), new string[styleNames.Count], new long[styleNames.Count],
                null, null, level, DbCategory.Models, DataBase.DbItemType.AiStyles);

            List<string> objectNames = File.ReadAllLines(Path.Combine(_pathToConfig, Defaults.Name, "text_features", "class_names_a.txt")).ToList();
            objectNames.RemoveAll(string.IsNullOrWhiteSpace);
            List<string> objectKeywords = objectNames.ToList();
            database.CreateCategories(objectNames.ToArray(), objectKeywords.ToArray(), new string[objectNames.Count], new long[objectNames.Count],
                null, null, level, DbCategory.Models, DataBase.DbItemType.AiFavorites);

            database.SetClassifierVersion(Defaults.Name, Defaults.Version);
            Auto.Categories.CategoryImporter.ImportFromJson(database, DbCategory.Models, jsonPath);
        }
    }
}
