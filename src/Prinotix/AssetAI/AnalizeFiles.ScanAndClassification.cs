using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using Prinotix.AssetAI.TextSearch;
using Prinotix.Categories.Parser;
using Prinotix.Shared;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using static Prinotix.Shared.AssetAI;

namespace Prinotix.AssetAI
{
    /// <summary>
    /// The analyzer's state, its pause, hold and device handling, the queues of the classification
    /// pass and the per-image analysis (colours, classes, embedding) through the native classifier.
    /// </summary>
    public partial class AnalizeFiles
    {
        /// <summary>Scores are stored as integers: a probability of 0.87 is kept as 87.</summary>
        internal const int MULTIPLIER = 100;

        /// <summary>Free VRAM kept in any case, whatever the model's size.</summary>
        private const long VRAM_MIN_FREE_FLOOR_MB = 1024;

        /// <summary>Directories collected per discovery round; larger libraries are read in rounds.</summary>
        private const int MaxUnprocessedDirectories = 2000;

        private static readonly TimeSpan SyncInterval = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan RescanDelay = TimeSpan.FromMinutes(30);

        private static readonly Lazy<bool> _win32LongPathsEnabled;
        private static readonly HashSet<string> SystemRootDirectoryNames;
        private static readonly string rootPath;
        private static int ProcessorCount;
        private static volatile bool _classifierReady;
        private static readonly object _classifierLock;
        private static float probThreshold;
        private static int imageSize;
        private static readonly EventWaitHandle _classifyingEvent;
        internal static readonly EventWaitHandle _pausedEvent;
        private static readonly HashSet<string> _skipDirectories;
        private static readonly string[] _defaultExcludePatterns;
        private static readonly List<string> _excludePatterns;

        private readonly string iniFile;
        private readonly string _pathToClipModel;
        private readonly string _pathToConfig;
        private readonly Database _aiDatabase;
        private PluginDatabaseDiscovery _dbDiscovery;
        private List<DatabaseTarget> _allDatabaseTargets;
        private int _currentDatabaseIndex;
        private bool _aiCategoriesJustEnsured;
        private List<DbService> _failedAiCategoryImports;
        private List<Database.CategoryInfo> _objectCategoriesTree = new List<Database.CategoryInfo>();
        private List<Database.CategoryInfo> _materialCategoriesTree = new List<Database.CategoryInfo>();
        private List<Database.CategoryInfo> _stylesCategoriesTree = new List<Database.CategoryInfo>();
        private Parser.Categories parsedData = new Parser.Categories();

        private volatile bool isProcessing;
        private volatile bool stopRequested;
        private volatile bool _paused;
        private bool _shutdownCompleted;
        private Thread _pendingScanWorker;
        private Thread _scanTransitionOwner;
        private int _interactiveActive;
        private long _interactiveUntilTicks;

        private Native.GpuLoadParams _startGpuParams;
        private volatile bool _vramFallback;
        private int _vramOkStreak;
        private int _vramTickBusy;
        private int _deviceConfigVersion;
        private Timer _vramTimer;
        private Timer _syncTimer;
        private Timer _rescanTimer;

        private Thread _wpfThread;
        private Dispatcher _wpfDispatcher;
        private Drawing.Render3D _render3D;

        private string[] _objectLabels;
        private string[] _styleLabels;

        public bool IsPaused => _paused;

        /// <summary>
        /// Holds indexing while an interactive request (text search, translation, captions) runs;
        /// disposing the hold releases it after the linger time.
        /// </summary>
        public IDisposable HoldForInteractiveWork(TimeSpan linger)
        {
            Interlocked.Increment(ref _interactiveActive);
            return new InteractiveHold(this, linger);
        }

        /// <summary>Blocks the scan while it is paused or an interactive hold is in force; a stop ends the wait.</summary>
        private void WaitWhilePaused()
        {
            while (!stopRequested &&
                   (_paused || Volatile.Read(ref _interactiveActive) > 0 || DateTime.UtcNow.Ticks < Interlocked.Read(ref _interactiveUntilTicks)))
            {
                Thread.Sleep(200);
            }
        }

        private void StartSyncTimer()
        {
            StopSyncTimer();
            _syncTimer = new Timer(_ => TrySyncToMainDatabase(), null, SyncInterval, SyncInterval);
        }

        private void StopSyncTimer()
        {
            _syncTimer?.Dispose();
            _syncTimer = null;
        }

        /// <summary>Copies the results of the temporary database into the plug-in databases; a failure is only logged.</summary>
        private void TrySyncToMainDatabase()
        {
            try
            {
                _aiDatabase.SyncToMainDatabase();
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex, "Sync to the plug-in databases failed");
            }
        }

        /// <summary>After the last database a new full pass starts once the rescan delay has passed.</summary>
        private void ScheduleRescan()
        {
            CancelRescan();
            _rescanTimer = new Timer(_ => StartOnBackgroundThread(), null, RescanDelay, Timeout.InfiniteTimeSpan);
        }

        private void CancelRescan()
        {
            _rescanTimer?.Dispose();
            _rescanTimer = null;
        }

        /// <summary>A machine that wakes up gets its device checked again, since VRAM may have changed.</summary>
        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode != PowerModes.Resume || stopRequested)
                return;
            Prinotix.Proxy.Logging.Instance.Info("Resumed from sleep: checking the device again");
            _vramOkStreak = 0;
        }

        /// <summary>The classifier's start parameters for a device and the priority setting.</summary>
        private static Native.GpuLoadParams GetGpuParameters(int deviceId, Priority priority)
        {
            // Lower priorities pause between batches so the machine stays responsive.
            int delayMs = priority == Priority.Lowest ? 50 : priority == Priority.BelowNormal ? 10 : 0;
            return new Native.GpuLoadParams(deviceId, 8, (Native.ThreadPriority)priority, delayMs,
                                            Native.ExecutionMode.Sequential,
                                            IsCpuDevice(deviceId) ? Native.GpuLoadMode.Cpu : Native.GpuLoadMode.Gpu);
        }

        private static string GetDeviceName(int deviceId)
        {
            if (IsCpuDevice(deviceId))
                return "CPU";
            try
            {
                foreach (GpuInfo gpu in Native.GetGpuList())
                {
                    if (gpu.id == deviceId)
                        return gpu.name;
                }
            }
            catch (EntryPointNotFoundException)
            {
            }
            return deviceId == (int)DeviceType.Default ? "default GPU" : "GPU " + deviceId;
        }

        /// <summary>
        /// Loads the CLIP image model once (again after it was unloaded to free memory). Without
        /// the model the images still get their colours, but no classes.
        /// </summary>
        private void EnsureClassifierInitialized(int size, Native.GpuLoadParams parameters)
        {
            lock (_classifierLock)
            {
                if (_classifierReady)
                    return;
                Native.GpuLoadParams sized = ResolveVramGuardParams(parameters, false, out bool fallback);
                int result;
                lock (TextQueryPipeline.OrtInteropLock)
                    result = Native.InitializeClassifier(_pathToClipModel, size, sized);
                if (result == Native.Ok)
                {
                    _classifierReady = true;
                    CommitDeviceState(fallback);
                    Prinotix.Proxy.Logging.Instance.Info($"Classifier loaded: {_pathToClipModel} ({size} px, {GetDeviceName(sized.DeviceId)})");
                }
                else
                {
                    Prinotix.Proxy.Logging.Instance.Warn($"Classifier model not loaded (code {result}): {_pathToClipModel}; images get colours only");
                }
            }
        }

        #region Scan starts

        public void Start(List<string> files, DbCategory assetType, AnalyzeMode analyzeMode, bool byCustomer = false)
        {
            List<AnalyzeData> data = FillAnalyzeData(assetType, files, skipClassified: !byCustomer && analyzeMode == AnalyzeMode.AnalyzeOnlyTagless);
            foreach (AnalyzeData item in data)
            {
                item.AssetType = assetType;
                item.Mode = analyzeMode;
                priorityQueue.Enqueue(item);
            }
            Prinotix.Proxy.Logging.Instance.Info($"Queued {data.Count} of {files.Count} listed file(s) with priority");
            if (!StartOnBackgroundThread(assetType, analyzeMode))
                Prinotix.Proxy.Logging.Instance.Info("A scan is running: it takes the listed files first");
        }

        public bool StartInBackground(DbCategory assetType, AnalyzeMode analyzeMode) => StartOnBackgroundThread(assetType, analyzeMode);

        private bool StartOnBackgroundThread() => StartOnBackgroundThread(DbCategory.Models, AnalyzeMode.Verify);

        private bool StartOnBackgroundThread(DbCategory assetType) => StartOnBackgroundThread(assetType, AnalyzeMode.Verify);

        /// <summary>
        /// Queues the listed files of one plug-in installation (its 3ds Max version): the next
        /// pass switches to that installation's database and classifies them first.
        /// </summary>
        public void QueueDatabaseClassification(List<string> files, DbCategory assetType, AnalyzeMode analyzeMode, bool byCustomer, int maxVersion)
        {
            databaseClassificationRequests.Enqueue(new DatabaseClassificationRequest
            {
                Files = files,
                AssetType = assetType,
                Mode = analyzeMode,
                ForceReclassify = byCustomer,
                MaxVersion = maxVersion
            });
            StartOnBackgroundThread(assetType, analyzeMode);
        }

        /// <summary>
        /// Serves the queued database requests: the database of the installation asked for becomes
        /// the primary one and the request's files are classified first. True when a request was
        /// taken, so the pass ends and a new one starts on that database.
        /// </summary>
        private bool ProcessDatabaseClassificationRequests(int batchLimit)
        {
            bool taken = false;
            while (!stopRequested && databaseClassificationRequests.TryDequeue(out DatabaseClassificationRequest request))
            {
                taken = true;
                int index = _allDatabaseTargets?.FindIndex(t => t?.Discovery != null && t.Discovery.Installations.Any(i => i.MaxVersion == request.MaxVersion)) ?? -1;
                if (index < 0)
                {
                    Prinotix.Proxy.Logging.Instance.Warn($"No database of 3ds Max {request.MaxVersion} found for {request.Files.Count} file(s)");
                    continue;
                }
                if (index != _currentDatabaseIndex)
                {
                    TrySyncToMainDatabase();
                    _currentDatabaseIndex = index;
                    _aiDatabase.SetPrimaryDatabase(_allDatabaseTargets[index]);
                }

                foreach (AnalyzeData item in FillAnalyzeData(request.AssetType, request.Files, skipClassified: !request.ForceReclassify))
                {
                    item.AssetType = request.AssetType;
                    item.Mode = request.Mode;
                    priorityQueue.Enqueue(item);
                }
                ProcessQueuesParallel(batchLimit, priorityOnly: true);
                TrySyncToMainDatabase();
            }
            return taken;
        }

        #endregion

        #region Configuration

        public void ReloadExcludedDirectories()
        {
            string file = Path.Combine(_pathToConfig, "ExcludedDirectories.ini");
            lock (_excludePatterns)
            {
                _excludePatterns.Clear();
                _excludePatterns.AddRange(_defaultExcludePatterns);
                if (File.Exists(file))
                {
                    _excludePatterns.AddRange(File.ReadAllLines(file)
                        .Select(l => l.Trim())
                        .Where(l => !string.IsNullOrEmpty(l) && !l.StartsWith("#")));
                }
            }
            Prinotix.Proxy.Logging.Instance.Info("Excluded directories reloaded: " + string.Join("; ", _excludePatterns));
        }

        public void ResetScanCache(string reason)
        {
            _aiDatabase.ResetScanCache(reason);
            StartOnBackgroundThread();
        }

        public void ClearScanCacheForDirectories(List<string> directories) => _aiDatabase.ClearScanCacheForDirectories(directories);

        /// <summary>
        /// A directory is skipped when it lies in a system or program folder, or its path contains
        /// an excluded pattern (compared with backslashes, as the patterns are written).
        /// </summary>
        private static bool IsDirectoryExcluded(string directory)
        {
            if (string.IsNullOrEmpty(directory))
                return false;
            string withSeparator = directory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (_skipDirectories.Any(skip => withSeparator.StartsWith(skip, StringComparison.OrdinalIgnoreCase)))
                return true;
            string windowsStyle = withSeparator.Replace('/', '\\');
            lock (_excludePatterns)
            {
                return _excludePatterns.Any(pattern =>
                    windowsStyle.IndexOf(pattern.Replace('/', '\\'), StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        /// <summary>Whether a file is analysed as this asset type: models and their previews, material libraries, texture pictures; files that exist.</summary>
        internal static bool FilterItem(DbCategory assetType, string file)
        {
            if (string.IsNullOrWhiteSpace(file) || !File.Exists(file) || IsDirectoryExcluded(Path.GetDirectoryName(file)))
                return false;
            string extension = Path.GetExtension(file);
            if (assetType.HasFlag(DbCategory.Materials) && extension.Equals(".mat", StringComparison.OrdinalIgnoreCase))
                return true;
            if (assetType.HasFlag(DbCategory.Textures) && Formats.IsEmbeddedPreview(file))
                return true;
            if (assetType.HasFlag(DbCategory.Models))
            {
                return Formats.UserModelExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase)
                       || Formats.GetKnownImageFormats().Contains(extension, StringComparer.OrdinalIgnoreCase);
            }
            return false;
        }

        #endregion

        #region Classification

        private List<AnalyzeData> DequeueItems(int batchLimit)
        {
            int limit = batchLimit * ProcessorCount;
            var items = new List<AnalyzeData>();
            while (items.Count < limit && priorityQueue.TryDequeue(out AnalyzeData item))
                items.Add(item);
            while (items.Count < limit && regularQueue.TryDequeue(out AnalyzeData item))
                items.Add(item);
            return items;
        }

        /// <summary>Groups of at most groupSize files that share asset type and mode, so one native call takes each group.</summary>
        private static List<List<AnalyzeData>> GroupSameSizeAssets(List<AnalyzeData> items, int groupSize)
        {
            return items.GroupBy(i => (i.AssetType, i.Mode))
                        .SelectMany(g => SplitIntoChunks(g.ToList(), Math.Max(1, groupSize)))
                        .ToList();
        }

        /// <summary>
        /// Loads the group's previews, analyses them in one native call and turns the results into
        /// each file's colours, embedding, AI classes and matched categories.
        /// </summary>
        private void ProcessSameSizeGroup(List<AnalyzeData> group, ref int errorCount, ref int processed,
                                          Dictionary<string, Parser.CategoryIndexEntry> simpleIndex,
                                          Dictionary<string, List<string>> compoundKeywords)
        {
            var loaded = new List<AnalyzeData>(group.Count);
            foreach (AnalyzeData file in group)
            {
                file.Texture = LoadPreview(file.Preview);
                if (file.Texture == null)
                {
                    Interlocked.Increment(ref errorCount);
                    continue;
                }
                loaded.Add(file);
            }
            if (loaded.Count == 0)
                return;

            Bitmap[] bitmaps = loaded.Select(f => f.Texture).ToArray();
            bool[] masks = bitmaps.Select(b => Image.IsAlphaPixelFormat(b.PixelFormat)).ToArray();
            ColorInfo[][] colors;
            Native.Top5Result[] classes;
            lock (TextQueryPipeline.OrtInteropLock)
                (colors, classes) = Native.AnalyzeBitmapsExt(bitmaps, masks, Native.AssetType.Objects, loaded[0].Mode);

            for (int i = 0; i < loaded.Count; i++)
            {
                AnalyzeData file = loaded[i];
                file.ClearCategories();
                file.ColorData = colors[i];
                file.Embedding = classes[i].Embedding.Length > 0 ? classes[i].Embedding : null;
                ApplyClasses(file, classes[i], simpleIndex, compoundKeywords);
                processed++;
            }
        }

        /// <summary>
        /// The classes above the probability threshold become AI categories (objects on level 2 and
        /// their level-1 parents, styles); the file name and path are then matched against the
        /// category keywords together with those classes.
        /// </summary>
        private void ApplyClasses(AnalyzeData file, Native.Top5Result result,
                                  Dictionary<string, Parser.CategoryIndexEntry> simpleIndex,
                                  Dictionary<string, List<string>> compoundKeywords)
        {
            var categories = new List<Database.CategoryData>();
            AddClasses(categories, result.ObjectsIdx, result.ObjectsProb, ObjectLabels, 2, Native.AssetType.Objects);
            AddClasses(categories, result.ObjectsL2Idx, result.ObjectsL2Prob, ObjectLabels, 2, Native.AssetType.Objects);
            AddClasses(categories, result.StylesIdx, result.StylesProb, StyleLabels, 2, Native.AssetType.Styles);

            if (categories.Count > 0)
            {
                AiComparison.RemoveDoubtCategories(ref categories, file);
                AiComparison.UpdateStyles(categories, file);
                foreach (Database.CategoryData category in categories.Where(c => c.AssetType == Native.AssetType.Objects))
                    file.AiObjectData.Add(new AiData(category.AiCategoryName, category.AiCategoryName, category.Score));
            }

            if (parsedData?.CategoryIndex == null)
                return;
            string fileName = Path.GetFileNameWithoutExtension(file.Path);
            string pathNoRoot = Path.GetDirectoryName(file.Path)?.Substring(Path.GetPathRoot(file.Path)?.Length ?? 0) ?? string.Empty;
            var aiCategories = categories.Where(c => c.AssetType == Native.AssetType.Objects)
                                         .Select(c => new Match.MatchCategory(c.AiCategoryName, (int)(c.Score * MULTIPLIER), c.AiCategoryName))
                                         .ToList();
            foreach (Match.Info info in Match.ProcessFile(fileName, pathNoRoot, parsedData, simpleIndex, compoundKeywords, aiCategories))
            {
                string[] levels = info.Category.Split(new[] { Match.SEPARATOR_CHAR }, StringSplitOptions.RemoveEmptyEntries);
                // Every level of the matched path is a category of the asset; the keyword is kept on level 2.
                for (int level = 1; level <= levels.Length; level++)
                {
                    string path = string.Join(Match.SEPARATOR, levels.Take(level));
                    file.Result.Add(new AiResult(path, info.Keywords.FirstOrDefault() ?? string.Empty, info.Priority, level));
                }
            }
        }

        private static void AddClasses(List<Database.CategoryData> categories, int[] indices, float[] probabilities, string[] labels, int level, Native.AssetType type)
        {
            for (int i = 0; i < indices.Length; i++)
            {
                if (probabilities[i] < probThreshold || indices[i] < 0 || indices[i] >= labels.Length)
                    continue;
                var category = new Database.CategoryData(labels[indices[i]], probabilities[i], level, type);
                if (!categories.Contains(category))
                    categories.Add(category);
            }
        }

        private string[] ObjectLabels => _objectLabels ?? (_objectLabels = ReadLabels("class_names_a.txt"));

        private string[] StyleLabels => _styleLabels ?? (_styleLabels = ReadLabels("class_names_styles.txt"));

        /// <summary>The class names of the model's label set, one per line, in the classifier's index order.</summary>
        private string[] ReadLabels(string fileName)
        {
            string path = Path.Combine(_pathToConfig, Defaults.Name, "text_features", fileName);
            return File.Exists(path) ? File.ReadAllLines(path).Where(l => !string.IsNullOrWhiteSpace(l)).ToArray() : Array.Empty<string>();
        }

        /// <summary>
        /// The preview as a bitmap: an image file is read directly; a model whose preview must be
        /// rendered goes through the 3D renderer. Null when it cannot be read.
        /// </summary>
        private Bitmap LoadPreview(string preview)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(preview) || !File.Exists(preview))
                    return null;
                if (Formats.IsRenderPreview(preview))
                {
                    if (_render3D == null)
                        return null;
                    Image rendered = null;
                    _wpfDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => rendered = _render3D.GetImage(preview, new Size(imageSize, imageSize))));
                    return rendered == null ? null : new Bitmap(rendered);
                }
                using (var stream = new MemoryStream(File.ReadAllBytes(preview)))
                using (Image image = Image.FromStream(stream))
                    return new Bitmap(image);
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Warn($"Cannot read preview '{preview}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Analyses images outside the catalogue for the plug-in (find similar, naming): colours,
        /// embedding and the catalogue's AI categories of each image; one result per path.
        /// </summary>
        public List<AssetAIQuery.ExternalImageAnalysis> AnalyzeExternalImages(List<string> paths)
        {
            EnsureClassifierInitialized(imageSize, _startGpuParams);
            var results = new List<AssetAIQuery.ExternalImageAnalysis>(paths.Count);
            foreach (string path in paths)
            {
                var analysis = new AssetAIQuery.ExternalImageAnalysis { Path = path };
                results.Add(analysis);
                using (Bitmap bitmap = LoadPreview(path))
                {
                    if (bitmap == null)
                        continue;
                    ColorInfo[][] colors;
                    Native.Top5Result[] classes;
                    lock (TextQueryPipeline.OrtInteropLock)
                        (colors, classes) = Native.AnalyzeBitmapsExt(new[] { bitmap }, new[] { Image.IsAlphaPixelFormat(bitmap.PixelFormat) }, Native.AssetType.Objects, AnalyzeMode.All);

                    analysis.Success = classes[0].Success;
                    analysis.Embedding = classes[0].Embedding.Length > 0 ? classes[0].Embedding : null;
                    analysis.Colors = colors[0].Select(c => new AssetAIQuery.ColorEntry
                    {
                        L = (int)c.color.L,
                        A = (int)c.color.a,
                        B = (int)c.color.b,
                        Percent = c.percentage
                    }).ToArray();

                    var file = new AnalyzeData { Path = path, Preview = path };
                    ApplyClasses(file, classes[0], new Dictionary<string, Parser.CategoryIndexEntry>(), new Dictionary<string, List<string>>());
                    analysis.Categories = ToCategoryEntries(file.AiObjectData.Select(d => (d.AiCategory, (int)(d.Score * MULTIPLIER))));
                }
            }
            return results;
        }

        /// <summary>
        /// The catalogue categories that a text query names: its words are matched against the
        /// category keywords, as file names are.
        /// </summary>
        public AssetAIQuery.CategoryEntry[] GetCategoriesForEmbedding(float[] embedding, string query)
        {
            if (parsedData?.CategoryIndex == null || string.IsNullOrWhiteSpace(query))
                return Array.Empty<AssetAIQuery.CategoryEntry>();
            var simpleIndex = parsedData.CategoryIndex.Where(kvp => !kvp.Key.Contains('-')).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            var compoundKeywords = parsedData.CategoryIndex.Where(kvp => kvp.Key.Contains('-'))
                                             .ToDictionary(kvp => kvp.Key, kvp => kvp.Key.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.ToLowerInvariant()).ToList());
            return ToCategoryEntries(Match.ProcessFile(query, string.Empty, parsedData, simpleIndex, compoundKeywords)
                                          .Select(info => (info.Category, info.Priority)));
        }

        private AssetAIQuery.CategoryEntry[] ToCategoryEntries(IEnumerable<(string Path, int Score)> matches)
        {
            var entries = new List<AssetAIQuery.CategoryEntry>();
            foreach (var (path, score) in matches)
            {
                Database.CategoryInfo category = _objectCategoriesTree.FirstOrDefault(c => c.FullPath.Equals(path, StringComparison.OrdinalIgnoreCase))
                                                 ?? _objectCategoriesTree.FirstOrDefault(c => c.FullPath.EndsWith(Match.SEPARATOR + path, StringComparison.OrdinalIgnoreCase));
                if (category != null && entries.All(e => e.ID != category.ID))
                    entries.Add(new AssetAIQuery.CategoryEntry { ID = category.ID, Name = category.FullPath, Score = score });
            }
            return entries.ToArray();
        }

        #endregion

        public partial class AnalyzeData
        {
            /// <summary>The loaded preview while the file is being analysed; released right after.</summary>
            public Bitmap Texture { get; set; }

            /// <summary>Set by Database.EvaluateHasTagsForItems once the file is analysed.</summary>
            public bool HasTags { get; set; }
        }

        public static partial class AiComparison
        {
            /// <summary>
            /// levels-parents.json: each AI class with its parent (level-1) categories, its minimum
            /// score and whether its score may be increased.
            /// </summary>
            private static Dictionary<string, string[]> JsonToDictionary(string path) =>
                CategoryLoader.JsonToDictionary(path).ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Categories ?? Array.Empty<string>());

            /// <summary>The AI classes with their category entries, read once from levels-parents.json.</summary>
            public static ConcurrentDictionary<string, CategoryLoader.CategoryEntry> GetExistingCategories()
            {
                if (_existingCategories.IsEmpty && _configDirectory != null)
                {
                    lock (_lock)
                    {
                        string path = Path.Combine(_configDirectory, "levels-parents.json");
                        if (_existingCategories.IsEmpty && File.Exists(path))
                        {
                            foreach (var entry in CategoryLoader.JsonToDictionary(path))
                                _existingCategories[entry.Key] = entry.Value;
                        }
                    }
                }
                return _existingCategories;
            }

            private static Dictionary<string, Amplifier> CreateAmplifiers(Dictionary<string, (string[] Amplified, string[] Higher, float? Multiplier, bool? Expand)> definitions)
            {
                var amplifiers = new Dictionary<string, Amplifier>(StringComparer.OrdinalIgnoreCase);
                foreach (var definition in definitions)
                {
                    amplifiers[definition.Key] = new Amplifier(definition.Key, definition.Value.Amplified, definition.Value.Higher,
                                                               definition.Value.Multiplier ?? .75f, definition.Value.Expand ?? true);
                }
                return amplifiers;
            }

            /// <summary>
            /// Level-2 names stay; a level-1 name is replaced by its level-2 children (those whose
            /// name holds one of the excluded words left out); names the level table lacks are dropped.
            /// </summary>
            private static List<string> ExpandLevel1(List<string> names, string[] excluded = null)
            {
                var result = new List<string>();
                foreach (string name in names)
                {
                    if (_levelToParents.ContainsKey(name))
                        result.Add(name);
                    else
                        result.AddRange(GetChildCategoriesL2(name, excluded));
                }
                return result.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }

            private static List<string> GetChildCategoriesL2(string level1, string[] excluded = null)
            {
                return _levelToParents
                    .Where(kvp => kvp.Value.Contains(level1, StringComparer.OrdinalIgnoreCase)
                                  && (excluded == null || !excluded.Any(word => kvp.Key.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)))
                    .Select(kvp => kvp.Key)
                    .ToList();
            }

            /// <summary>Level-1 categories must score above this before their materials are checked.</summary>
            private const float THRESHOLD_MATERIALS = 0.1f;

            /// <summary>Whether the material is ruled out for the category by the material blacklist.</summary>
            private static bool IsMaterialBlacklisted(string category, string material) =>
                MaterialBlacklist.TryGetValue(category, out List<string> materials) && materials.Contains(material, StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// The catch-all subcategories of a level-1 category ("Other seating furniture") give way
            /// to any other category under the same parent.
            /// </summary>
            private static void RemoveOtherCategories(List<Database.CategoryData> categories)
            {
                foreach (var other in _otherCategories)
                {
                    bool specificFound = categories.Any(c => !other.Value.Contains(c.AiCategoryName, StringComparer.OrdinalIgnoreCase)
                                                             && _levelToParents.TryGetValue(c.AiCategoryName, out string[] parents)
                                                             && parents.Contains(other.Key, StringComparer.OrdinalIgnoreCase));
                    if (specificFound)
                        categories.RemoveAll(c => other.Value.Contains(c.AiCategoryName, StringComparer.OrdinalIgnoreCase));
                }
            }

            /// <summary>Styles far below the best style (under half its score) are doubtful and dropped.</summary>
            private static void RemoveDoubtStyles(ref List<Database.CategoryData> categories)
            {
                var styles = categories.Where(c => c.AssetType == Native.AssetType.Styles).ToList();
                if (styles.Count < 2)
                    return;
                float best = styles.Max(s => s.Score);
                categories = categories.Where(c => c.AssetType != Native.AssetType.Styles || c.Score >= best / 2).ToList();
            }
        }
    }
}
