/*
 * Sets up the analyzer's shared static state, stops, pauses and reconfigures the classifier at run
 * time, writes classification results to SQLite, and holds the tables that map AI labels onto
 * catalogue categories. The static constructor fills the skip folders, named wait handles and
 * worker count before any instance exists. Shutdown, TogglePause and ReconfigureDevice act on that
 * state from outside the processing loop, and they take the text query pipeline's ORT interop lock
 * around native shutdown and device switching. AiComparison needs Initialize to set its config
 * directory first; GetLevelsToParents then loads levels-parents.json and rewrites the amplifier,
 * doubt and single-class lists in place with their level-expanded forms.
 */
using Prinotix.AssetAI.TextSearch;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Settings;
using static Prinotix.Shared.AssetAI;
using VelroRen.Core.Types;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;


namespace Prinotix.AssetAI
{
    using Prinotix.Manager.Localization.Properties;
    public partial class AnalizeFiles
    {
        /// <summary>
        /// Runs once, before the first use of any AnalizeFiles member, so every static set here is
        /// ready before an instance starts work.
        /// </summary>
        static AnalizeFiles()
        {
            // The registry read is put off until Value is first read and then cached, so it
            // happens at most once per process.
            _win32LongPathsEnabled = new Lazy<bool>(() =>
            {
                try
                {
                    // Opens the 64-bit view explicitly, whatever the bitness of the running
                    // process.
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (RegistryKey fileSystemKey = baseKey.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\FileSystem"))
                    {
                        // A missing key or value, or a value that is not a DWORD (a boxed int),
                        // gives false; any non-zero DWORD counts as enabled, so 1 gives true and 0
                        // gives false.
                        return fileSystemKey?.GetValue("LongPathsEnabled") is int enabled && enabled != 0;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as denied access, is logged at debug level and turned into
                    // false, so reading Value never throws.
                    Prinotix.Proxy.Logging.Instance.Debug("LongPathsEnabled read failed: " + ex.Message);
                    return false;
                }
            });

            // Folder names found at drive roots, matched without regard to case, so "$recycle.bin"
            // matches "$RECYCLE.BIN".
            SystemRootDirectoryNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "$RECYCLE.BIN", "RECYCLER", "System Volume Information", "Config.Msi", "Recovery",
                "$WinREAgent", "$SysReset", "$Windows.~BT", "$Windows.~WS", "$GetCurrent",
            };

            // Folder that contains the executing assembly's file.
            rootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // One eighth of the logical processors, rounded down, but never below one: 16 gives 2,
            // 8 gives 1, and 4 gives 0, which is raised to 1.
            ProcessorCount = Math.Max(1, Environment.ProcessorCount / 8);
            _classifierReady = false;
            _classifierLock = new object();
            probThreshold = 0f;
            imageSize = 224;
            // Named events are shared across processes under the same name. Both are manual-reset,
            // so each stays signalled until Reset. If an event with that name already exists, it
            // keeps its current state and the false initial state is ignored.
            _classifyingEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "PrinotixAssetAI_Classifying");
            _pausedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "PrinotixAssetAI_Paused");

            // Trims any trailing separators and appends exactly one, so "C:\Windows" and
            // "C:\Windows\" both become "C:\Windows\".
            string WithTrailingSeparator(string path) =>
                path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar.ToString();

            // Folders to skip, compared case-insensitively: the app's own local data folder, which
            // already gets its separator from the literal, then temp, Windows and both Program
            // Files trees.
            _skipDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Prinotix\\",
                WithTrailingSeparator(Path.GetTempPath()),
                WithTrailingSeparator(Environment.GetFolderPath(Environment.SpecialFolder.Windows)),
                WithTrailingSeparator(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)),
                WithTrailingSeparator(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)),
            };
            // A special folder the platform lacks (Windows' own off Windows) is empty, and its
            // entry, the bare separator, would skip every directory.
            _skipDirectories.Remove(Path.DirectorySeparatorChar.ToString());

            // _excludePatterns starts as a separate copy, so adding to it leaves the default array
            // unchanged.
            _defaultExcludePatterns = new string[] { "\\Prinotix\\cache\\", "\\Prinotix\\data\\cache\\" };
            _excludePatterns = new List<string>(_defaultExcludePatterns);
        }

        /// <summary>
        /// Stops processing and releases resources only once; any later call returns at once. With
        /// skipSync, no final sync is started and a sync already running is waited on for up to 25
        /// seconds; otherwise a final sync to the main database runs first.
        /// </summary>
        public void Shutdown(bool skipSync = false)
        {
            // The completed flag is tested and set under the lock, so only one of two concurrent
            // callers gets past; the rest of the work runs outside the lock.
            lock (_shutdownLock)
            {
                if (_shutdownCompleted) return;
                _shutdownCompleted = true;
            }

            Prinotix.Proxy.Logging.Instance.Info("Shutting down analyzer...");
            // SystemEvents is static and holds its subscribers, so unsubscribing stops the handler
            // from running after shutdown and stops the event from keeping this instance alive.
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;

            // The stop request and the cleared pause are set together, so both the paused flag and
            // the shared named event read as not paused once stop is requested.
            stopRequested = true;
            _paused = false;
            _pausedEvent.Reset();

            CancelRescan();
            StopSyncTimer();
            StopVramGuardTimer();

            // Polls every 100 ms for at most 100 tries, about 10 seconds; after that, shutdown
            // carries on even if isProcessing is still true.
            for (int i = 0; i < 100 && isProcessing; i++)
            {
                System.Threading.Thread.Sleep(100);
            }

            bool canCleanupDatabase = true;
            if (skipSync)
            {
                // False means a sync was still running after the 25000 ms wait; the database
                // objects are then left undisposed below.
                canCleanupDatabase = _aiDatabase.SkipSyncOrWaitIfInProgress(25000);
            }
            else
            {
                TrySyncToMainDatabase();
            }

            // Empties both queues and discards every pending item.
            AnalyzeData item;
            while (priorityQueue.TryDequeue(out item)) { }
            while (regularQueue.TryDequeue(out item)) { }

            // The WPF thread is joined after its dispatcher shuts down, so it has exited before
            // its ready handle is disposed.
            _render3D?.Stop();
            _wpfDispatcher?.InvokeShutdown();
            _wpfThread?.Join();
            _wpfReady?.Dispose();

            // Native shutdown takes the same lock the text query pipeline and ReconfigureDevice
            // use, so it does not overlap their native calls made under that lock.
            lock (TextQueryPipeline.OrtInteropLock)
            {
                Native.Shutdown();
            }

            // The renderer was only stopped before the native shutdown and is disposed after it.
            _render3D?.Dispose();
            if (canCleanupDatabase)
            {
                _dbDiscovery?.Dispose();
                _aiDatabase?.Dispose();
            }
            else
            {
                Prinotix.Proxy.Logging.Instance.Warn("Database cleanup skipped because an active sync is still running");
            }
            Prinotix.Proxy.Logging.Instance.Info("Analyzer shutdown completed");
        }

        /// <summary>
        /// Each call flips between paused and running. Pausing signals the named paused event,
        /// stops the sync timer and runs one sync. Resuming resets the event, restarts the timer
        /// and starts background processing again when the loop has ended and no stop was
        /// requested.
        /// </summary>
        public void TogglePause()
        {
            if (!_paused)
            {
                _paused = true;
                _pausedEvent.Set();
                StopSyncTimer();
                Prinotix.Proxy.Logging.Instance.Info("Performing final sync before pause");
                TrySyncToMainDatabase();
                Prinotix.Proxy.Logging.Instance.Info("Pause");
            }
            else
            {
                _paused = false;
                _pausedEvent.Reset();
                StartSyncTimer();
                Prinotix.Proxy.Logging.Instance.Info("Continue");

                // The isProcessing and stopRequested check and the start happen together under
                // _classifierLock.
                lock (_classifierLock)
                {
                    if (!isProcessing && !stopRequested)
                    {
                        this.StartOnBackgroundThread();
                    }
                }
            }
        }

        /// <summary>
        /// Reads device and priority from the ini file, with defaults -2 and 2, then asks the
        /// native layer to switch. Batch size, delay and execution mode are copied from the
        /// parameters used at start. Only result 0 replaces the start parameters and commits the
        /// device state; any other code is logged and shown in a message box.
        /// </summary>
        public void ReconfigureDevice()
        {
            int configuredDevice = IniSettings.GetIniSettingType<int>(iniFile,
                                                "Settings", "Device", -2);
            Priority configuredPriority = (Priority)IniSettings.GetIniSettingType<int>(iniFile,
                                                "Settings", "Priority", 2);

            var params_ = GetGpuParameters(configuredDevice, configuredPriority);
            params_.batch_size_ = _startGpuParams.batch_size_;
            params_.delay_ms_ = _startGpuParams.delay_ms_;
            params_.execution_mode_ = _startGpuParams.execution_mode_;

            // An upgrade is allowed only when the classifier is ready, no VRAM fallback is active,
            // neither the old device nor the new one is a CPU, and both resolve to the same
            // adapter.
            bool mayUpgrade = _classifierReady && !_vramFallback
                           && !IsCpuDevice(_startGpuParams.DeviceId) && !IsCpuDevice(params_.DeviceId)
                           && ResolveAdapterId(_startGpuParams.DeviceId) == ResolveAdapterId(params_.DeviceId);
            // The native call gets the guard's sizingParams, and the guard's sizedToStart flag is
            // passed on to CommitDeviceState if the call succeeds.
            Native.GpuLoadParams sizingParams = ResolveVramGuardParams(params_, mayUpgrade, out bool sizedToStart);

            int res;
            int ortLockTid = Thread.CurrentThread.ManagedThreadId;
            Prinotix.Proxy.Logging.Instance.Info($"[NativeOrt] OrtInteropLock: acquiring for ReconfigureDevice (tid={ortLockTid})");
            // The thread id in the acquire, acquired and released log lines lets matching entries
            // be paired when lock waits are traced.
            lock (TextQueryPipeline.OrtInteropLock)
            {
                Prinotix.Proxy.Logging.Instance.Info($"[NativeOrt] OrtInteropLock: acquired for ReconfigureDevice (tid={ortLockTid})");
                res = Native.ReconfigureDevice(sizingParams);
                if (res == 0)
                {
                    // _startGpuParams is given the ini-derived params_, not sizingParams, so the
                    // next reconfiguration compares adapters against the requested device.
                    _startGpuParams = params_;
                    CommitDeviceState(sizedToStart);
                }
            }
            Prinotix.Proxy.Logging.Instance.Info($"[NativeOrt] OrtInteropLock: released after ReconfigureDevice (tid={ortLockTid})");

            string message;
            // Codes 2 to 6 each have their own localized message, and any other non-zero code uses
            // the generic format; only success returns without a dialog.
            switch (res)
            {
                case 0:
                    message = "Successfully reconfigured";
                    Prinotix.Proxy.Logging.Instance.Info(message);
                    return;
                case 2:
                    message = string.Format(Resources.AnalizeFiles_ReconfigInvalidDeviceMsg, res);
                    break;
                case 3:
                    message = string.Format(Resources.AnalizeFiles_ReconfigRolledBackMsg, res);
                    break;
                case 4:
                    message = string.Format(Resources.AnalizeFiles_ReconfigInvalidStateMsg, res);
                    break;
                case 5:
                    message = string.Format(Resources.AnalizeFiles_ReconfigUnknownErrorMsg, res);
                    break;
                case 6:
                    message = string.Format(Resources.AnalizeFiles_ReconfigNotInitializedMsg, res);
                    break;
                default:
                    message = string.Format(Resources.AnalizeFiles_ReconfigUnexpectedErrorFormat, res);
                    break;
            }
            Prinotix.Proxy.Logging.Instance.Info(message);
            MessageBox.Show(message, Resources.AnalizeFiles_UpdateStatusTitle);
        }

        /// <summary>
        /// Cuts the list into consecutive slices of chunkSize, with a shorter last slice: 10 items
        /// with size 4 give slices of 4, 4 and 2. An empty source gives an empty list. Each slice
        /// is a new list from GetRange, so changing a slice leaves source unchanged.
        /// </summary>
        internal static List<List<T>> SplitIntoChunks<T>(List<T> source, int chunkSize)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (chunkSize <= 0)
                throw new ArgumentOutOfRangeException(nameof(chunkSize));

            
            List<List<T>> groups = new List<List<T>>();
            for (int i = 0; i < source.Count; i += chunkSize)
            {
                int count = Math.Min(chunkSize, source.Count - i);
                groups.Add(source.GetRange(i, count));
            }
            
            return groups;
        }

        /// <summary>
        /// Writes the classification value and the current clip version to one filedata row. It
        /// then stores the encoded embedding in filedata_embedding, with the id and enum value in
        /// the SQL text and the blob bound as a binary parameter.
        /// </summary>
        private static void UpdateClassification(long fileDataId, Classification classification,
                               SQLiteConnection connection, float[] embedding = null)
        {
            using (var cmd = new SQLiteCommand($"UPDATE {Tables.filedata} SET {Column.HasClassification} = {(int)classification}, {Column.ClipVersion} = {Defaults.Version}" +
                $" WHERE {Column.ID} = {fileDataId}", connection))
            {
                cmd.ExecuteNonQuery();
            }

            byte[] blob = Manager.Controls.ToolMenuStrip.IconEmbeddingCodec.Encode(embedding);
            // When Encode returns null, only the classification update happens.
            if (blob == null) return;
            // INSERT OR REPLACE replaces a row that conflicts with the new one on a unique or
            // primary key instead of failing.
            using (var cmd = new SQLiteCommand($"INSERT OR REPLACE INTO {Tables.filedata_embedding} ({Column.FileDataId}, {Column.Embedding}) " +
                $"VALUES ({fileDataId}, @emb)", connection))
            {
                cmd.Parameters.Add("@emb", System.Data.DbType.Binary).Value = blob;
                cmd.ExecuteNonQuery();
            }
        }

        public static partial class AiComparison
        {
            /// <summary>
            /// Set by Initialize; GetLevelsToParents combines it with "levels-parents.json", and
            /// Path.Combine throws if it is still null.
            /// </summary>
            private static string _configDirectory;
            private static bool UseIncreaseLogic; // 민감도 설정 상승 여부
            private static float SCORE_MULTIPLIER; // 증폭 값
            
            /// <summary>
            /// Also loads the level map and runs the list expansion right away, so later calls to
            /// GetLevelsToParents find the map filled.
            /// </summary>
            public static void Initialize(string directory)
            {
                _configDirectory = directory;
                GetLevelsToParents();
            }

            /// <summary>
            /// AI 카테고리에 대응하는 표준 카테고리 항목을 반환합니다.
            /// </summary>
            public static CategoryLoader.CategoryEntry GetParserCategory(string aiCategory, bool useCategories = true)
            {
                // With categories off, the raw label itself becomes the only name in an entry
                // whose first value is 0.
                if (!useCategories)
                {
                    return new CategoryLoader.CategoryEntry(0, new string[] { aiCategory });
                }

                // Lookup order: loaded categories, matched case-insensitively; then the built-in
                // _newCategories table, matched case-sensitively; then a log line and an empty
                // entry.
                if (GetExistingCategories().TryGetValue(aiCategory, out CategoryLoader.CategoryEntry entry))
                {
                    return entry;
                }
                else if (_newCategories.TryGetValue(aiCategory, out var newEntry))
                {
                    // The tuple's two strings go straight to the entry; for example, "Fountains"
                    // gives an entry built from "Outdoor" and "Fountains".
                    return new CategoryLoader.CategoryEntry(newEntry.Item1, newEntry.Item2);
                }
                // The log file path is relative to the current working directory, and every miss
                // is appended, including repeats of the same label.
                File.AppendAllText("Missing.Ai Category.log", "Unknown aiCategory: " + aiCategory + Environment.NewLine);
                return new CategoryLoader.CategoryEntry(0f, Array.Empty<string>());
            }

            private static readonly object _lock = new object();
            private static SpecialCategory _commercialCategoryData = null;
            /// <summary>
            /// Loads the level map while it is empty and, in the same pass, rewrites the amplifier,
            /// doubt and single-class tables with their expanded forms and builds the commercial
            /// category data; once the map has entries, calls only return it.
            /// </summary>
            public static SortedDictionary<string, string[]> GetLevelsToParents()
            {
                string[] otherAccessories = new string[] { "Other", "_accessories" };

                // An empty json file leaves the map empty, so the whole load and expansion are
                // tried again on the next call.
                if (!_levelToParents.Any())
                {
                    lock (_lock)
                    {
                        foreach (var kvp in JsonToDictionary(Path.Combine(_configDirectory, "levels-parents.json")))
                        {
                            _levelToParents.Add(kvp.Key, kvp.Value);
                        }

                        // Amplifier 레벨 확장: L1 카테고리를 L2로 치환
                        foreach (var amp in _amplifierList)
                        {
                            // Only amplifiers marked ExpandLevels have their categories expanded.
                            if (!amp.Value.ExpandLevels) continue;
                            var expanded = ExpandLevel1(amp.Value.AmplifiedCategories, otherAccessories);
                            // An empty expansion keeps the original list, so no table is emptied
                            // by this pass.
                            if (expanded.Count > 0)
                            {
                                // The list is cleared and refilled in place, so the same Amplifier
                                // object keeps pointing at the updated list.
                                amp.Value.AmplifiedCategories.Clear();
                                amp.Value.AmplifiedCategories.AddRange(expanded);
                            }
                        }

                        // _doubtList도 확장
                        for (int i = 0; i < _doubtList.Count; i++)
                        {
                            var expanded = ExpandLevel1(_doubtList[i], otherAccessories);
                            if (expanded.Count > 0)
                            {
                                _doubtList[i] = expanded;
                            }
                        }

                        // Doubt Cross-Check Pairs - L1을 대표 L2로 치환
                        for (int i = 0; i < _doubtPairs.Count; i++)
                        {
                            var pair = _doubtPairs[i];
                            var expandedGroup1 = ExpandLevel1(pair.Item1, otherAccessories);
                            var expandedGroup2 = ExpandLevel1(pair.Item2, otherAccessories);
                            // Each group of a pair falls back to its own original on its own, so
                            // one group can be expanded while the other is kept.
                            _doubtPairs[i] = (
                                expandedGroup1.Count > 0 ? expandedGroup1 : pair.Item1,
                                expandedGroup2.Count > 0 ? expandedGroup2 : pair.Item2
                            );
                        }

                        
                        // Uses the local function rather than ExpandLevel1, so each entry's
                        // UseBestScore setting carries over to its children.
                        var expandedSingle = ExpandCategoryLevel1(_singleClassList);
                        if (expandedSingle.Count > 0)
                        {
                            _singleClassList.Clear();
                            _singleClassList.AddRange(expandedSingle);
                        }
                        
                        // Level2 lists the commercial subcategories, and OtherList gets the three
                        // that are grouped apart from them.
                        string level1 = "Commercial Furniture";
                        _commercialCategoryData = new SpecialCategory()
                        {
                            Level1 = level1,
                            Level2 = new List<string>()
                        };
                        List<string> commercialCategories = new List<string> {
                            "Restaurant & Cafe", "Salon & Spa", "Retail", "Office Spaces"
                        };
                        List<string> commercialOtherList = new List<string> { "Medical Equipment", "Service Carts", "Commercial Other" };
                        _commercialCategoryData.Level2.AddRange(commercialCategories);
                        _commercialCategoryData.OtherList.AddRange(commercialOtherList);
                    }
                }


                // L1 카테고리명 → 자식 L2 리스트 확장
                List<Category> ExpandCategoryLevel1(List<Category> list)
                {
                    // A name that is already a key of the level map is kept as it is. Any other
                    // name is replaced by its level-two children, each carrying the parent's
                    // UseBestScore, or kept if it has none. Duplicates by name, ignoring case, are
                    // then dropped, and the first one is kept.
                    var toOtherAccessories = new[] { "Other", "_accessories" };
                    var resultEntry = new List<Category>();
                    foreach (var category in list)
                    {
                        var name = category.Class;
                        if (_levelToParents.ContainsKey(name))
                        {
                            resultEntry.Add(category);
                            continue;
                        }
                        var additional = GetChildCategoriesL2(name, toOtherAccessories);
                        if (additional.Count > 0)
                        {
                            
                            foreach (var add in additional)
                            {
                                resultEntry.Add(new Category(add, category.UseBestScore));
                            }
                        }
                        else
                        {
                            resultEntry.Add(category);
                        }
                    }
                    // GroupBy keeps groups in order of first appearance, so the expanded list
                    // keeps the order of the input.
                    return resultEntry
                     .GroupBy(c => c.Class, StringComparer.OrdinalIgnoreCase)
                     .Select(g => g.First())
                    .ToList();
                }

                return _levelToParents;
            }

            private static readonly ConcurrentDictionary<string, CategoryLoader.CategoryEntry> _existingCategories
                = new ConcurrentDictionary<string, CategoryLoader.CategoryEntry>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Uses the default string comparer, so unlike _existingCategories its key lookups are
            /// case-sensitive.
            /// </summary>
            private static readonly SortedDictionary<string, string[]> _levelToParents = new SortedDictionary<string, string[]>();
            /// <summary>
            /// Maps a broad label to narrower ones; "Lounge Chair" and "Side Chair" appear under
            /// both "Chair" and "Seating".
            /// </summary>
            private static readonly Dictionary<string, List<string>> _otherCategories = new Dictionary<string, List<string>>
        {
            {"Table", new List<string>{ "Coffee Table", "Console Table" } },
            {"Chair", new List<string>{ "Lounge Chair", "Side Chair" } },
            {"Plants", new List<string>{ "Planter" } },
            {"Tv & Media", new List<string>{ "Tv Stand" } },
            {"Seating", new List<string>{ "Sofa", "Sectional Sofa", "Armchair", "Accent Chair", "Lounge Chair", "Side Chair", "Bench" } },
        };

            /// <summary>
            /// Fallback entries for labels missing from the loaded categories, keyed
            /// case-sensitively. Some entries have an empty second part, such as "Commercial
            /// Furniture" and "Walk In Closet".
            /// </summary>
            private static readonly Dictionary<string, (string,string)> _newCategories = new Dictionary<string, (string,string)>
        {
            {"Bathroom Faucets", ("Bathroom & Plumbing", "Bathroom Faucets") },
            {"Bathroom Mirrors", ("Mirror", "Bathroom Mirrors") },
            {"Antiques & Decorative Objects", ("Decorative Objects", "Antiques & Decorative Objects") },
            {"Boats & Watercrafts", ("Outdoor", "Boats & Watercrafts") },
            {"Commercial Furniture", ("Commercial Furniture", "") },
            {"Column & Wainscot", ("Column & Pilaster", "Column & Wainscot") },
            {"Log Statues & Animals", ("Statues & Figurines", "Log Statues & Animals") },
            {"Blanket Ladder & Leaning", ("Ladder", "Blanket Ladder & Leaning") },
            {"Ceremonial Furniture", ("Ceremonial Furniture", "") },
            {"Decorative Panels & Wall Relief", ("Wall Decor", "Decorative Panels & Wall Relief") },
            {"Fountains", ("Outdoor", "Fountains") },
            {"Beekeeping Equipment", ("Outdoor", "Beekeeping Equipment") },
            {"Walk In Closet", ("Closet", "") },
            {"Bobble Heads", ("Toys", "Bobble Heads") },
            {"Belt Sanders", ("Power Tools", "Belt Sanders") },
            {"Industrial Shelving", ("Storage Cabinet", "Industrial Shelving") },
            {"3D Puzzles", ("Toys", "3D Puzzles") },
            {"Cargo Containers", ("Outdoor", "Cargo Containers") },
            {"Boxes & Crates", ("Industrial Decor & Tool", "Boxes & Crates") },
            {"Rat Traps", ("Tools", "Rat Traps") },
            {"Lancaster Gambon", ("Clothing ", "Lancaster Gambon" ) },
            {"Gate and Poles", ("Construction", "Gate and Poles" ) },
        };

            private static readonly List<string> _transport = new List<string>()
        {
            "Car","Motorcycle", "Golf Cart", "Truck", "Van", "Bus", "Bike", "Tank",
            "Bicycle","Train","Helicopter","Bus","Van","Taxi","Ambulance","Fire Truck","Police Car","Ship",
            "Boat","Speedboat","Fighter Jet", "Airplane", "Plane", "Scooter","E-Scooter","Skateboard","Roller Skates",
        };

            private static readonly List<string> _commercialCategories;

            /// <summary>
            /// Matched case-insensitively, like LightKeywords below.
            /// </summary>
            private static readonly HashSet<string> FurnitureKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                 "Chair", "Sofa", "Table", "Bench", "Desk", "Stool", "Cabinet",
                 "Futon", "Beanbag", "Swing", "Wardrobe", "Rocker", "Recliner",
                 "Settee", "Seat",
            };

            private static readonly HashSet<string> LightKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "Lamp", "Chandelier", "Ceiling Light", "Sconce", "Pendant",
                "Track Light", "Recessed Light", "Spotlight", "Flood Light",
                "Downlight", "Panel Light", "String Lights", "và LED Light",
            };

            /// <summary>
            /// Doubt Cross-Check Pairs: 대표 카테고리 간 불확실성 비교 그룹
            /// </summary>
            private static readonly List<(List<string> Group1, List<string> Group2)> _doubtPairs
                = new List<(List<string>, List<string>)>
            {
            };

            /// <summary>
            /// Each inner list is replaced by its expansion during GetLevelsToParents when that
            /// expansion is non-empty.
            /// </summary>
            private static readonly List<List<string>> _doubtList = new List<List<string>>
            {
            
            };

            /// <summary>
            /// Rewritten in place by GetLevelsToParents; entries built with false pass that value
            /// on to every child they expand into.
            /// </summary>
            private static readonly List<Category> _singleClassList = new()
            {
                new Category("Access Panel"),
                new Category("Console Table"),
                new Category("Coffee Table"),
                new Category("Bar Table", false),
                new Category("Counter Table", false),
                new Category("Counter Stool", false),
                new Category("Bed Frame"),
                new Category("Bathtubs"),
                new Category("Hanging Light"),
                new Category("Ceiling Light"),
                new Category("Outdoor Light Fixture"),
                new Category("Recessed Light"),
                new Category("Track Light"),
                new Category("Wall Light"),
                new Category("Standing Lamps"),
                new Category("Table Lamps"),
                new Category("Uplights"),
                new Category("Security Panel"),
                new Category("Security Desks"),
                new Category("Monitor Desks"),
                new Category("Tv Stands"),
                new Category("Switchpoint Panel"),
                new Category("Electronic Components", false),
                new Category("Ironing Boards"),
                new Category("Sewing Tables"),
                new Category("Work Tables"),
            };

            /// <summary>
            /// Keyed by a short name that need not match the amplifier's own name, for example
            /// "Light" for "Lighting"; each AmplifiedCategories list starts empty here.
            /// </summary>
            private static readonly Dictionary<string, Amplifier> _amplifierList = new Dictionary<string, Amplifier>
        {
            {"PanelSystem", new Amplifier("Panel System", 2.5f, "Panel System", new List<Category>(),
                true, true, 0.0f)},
            {"Light", new Amplifier("Lighting", 2.5f, "Lighting",
            new List<Category>(), false, true, 0.0f)},
            {"Desk", new Amplifier("Desk", 1.25f, "Desks",
            new List<Category>(), false, true, 0.2f )},
            {"Panel", new Amplifier("Panel", 2.5f, "Panels",
            new List<Category>(), false, true, 0.0f )},
            {"Wood", new Amplifier("Wood", 1.2f, "Woods",
            new List<Category>(), false, true, 0.0f )},
            {"Display", new Amplifier("Display Case", 2.5f, "Display Case",
            new List<Category>(), false, true, 0.0f )},
            {"Stair", new Amplifier("Stair", 2.5f, "Stairs",
            new List<Category>(), false, true, 0.0f )},
            {"Soap", new Amplifier("Soap", 1.8f, "Soaps",
            new List<Category>(), false, true, 0.0f )},
            {"Seating", new Amplifier("Seating", 1.3f, "Seating",
            new List<Category>(), false, true, 0.0f) },
            {"Chair", new Amplifier("Chair", 1.1f, "Chairs",
            new List<Category>(), false, true, 0.0f) },
            {"Medical", new Amplifier("Medical", 2.5f, "Medical",
            new List<Category>(), false, true, 0.0f) },
        };

            /// <summary>
            /// 해당 리스트 목록에 있는 재질, 소재 판정은 불허 됨 
            /// </summary>
            private static readonly Dictionary<string, List<string>> MaterialBlacklist = new Dictionary<string, List<string>>
            {
                {"Console", new List<string>{ "materialMe", "materialLe", "materialTe", "metalAu", "metalAl", "metalSt", "metalSa", "metalCu", "metalTi", "metalMs"}},
                {"Table", new List<string>{ "materialMe", "materialLe", "materialTe", "metalAu", "metalAl", "metalSt", "metalSa", "metalCu", "metalTi", "metalMs"}},
                {"Bench", new List<string>{ "materialMe", "materialLe", "materialTe", "metalAu", "metalAl", "metalSt", "metalSa", "metalCu", "metalTi", "metalMs"}},
                {"Trolleys", new List<string>{ "materialMe", "materialLe", "materialTe", "metalAu", "metalAl", "metalSt", "metalSa", "metalCu", "metalTi", "metalMs"}},
                {"Desk", new List<string>{ "materialMe", "materialLe", "materialTe", "metalAu", "metalAl", "metalSt", "metalSa", "metalCu", "metalTi", "metalMs"}},
                {"Stool", new List<string>{ "materialMe", "materialLe", "materialTe", "metalAu", "metalAl", "metalSt", "metalSa", "metalCu", "metalTi", "metalMs"}},
            };

        }
    }
}
