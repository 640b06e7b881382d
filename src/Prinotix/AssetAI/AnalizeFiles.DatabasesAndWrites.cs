using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Drawing;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.ColorProvider.Connectors;
using Prinotix.Proxy;
using VelroRen.Core;
using VelroRen.Core.Types;

namespace Prinotix.AssetAI
{  
    using MySqlConnector = Prinotix.Manager.ColorProvider.Connectors.MySqlConnector;

    public partial class AnalizeFiles
    {
        /// <summary>
        /// Hosts a dedicated STA thread with its own dispatcher so the WPF-based Render3D is
        /// created and used on one thread for the whole lifetime of this object. The caller blocks
        /// until that thread is ready.
        /// </summary>
        private void InitWpfThread()
        {
            _wpfThread = new Thread(() =>
            {
                try
                {
                    // Installing a DispatcherSynchronizationContext makes awaits started on this
                    // thread resume on it, which keeps WPF objects on their owning thread.
                    SynchronizationContext.SetSynchronizationContext(
                        new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
                
                    // The dispatcher and renderer must both be assigned before _wpfReady is set,
                    // because the caller reads them as soon as the wait returns.
                    _wpfDispatcher = Dispatcher.CurrentDispatcher;
                    _render3D = new Drawing.Render3D();
                    Prinotix.Drawing.Render3D.EnableLogging = false;
                    _wpfReady.Set();
                    // Dispatcher.Run blocks and pumps messages until shutdown, so any setup placed
                    // after this line would never run in time.
                    Dispatcher.Run();
                }
                catch (Exception ex)
                {
                    // Without a working WPF dispatcher (Mono's is incomplete) no renderer exists:
                    // models whose preview must be rendered get none, and the rest goes on.
                    _render3D = null;
                    Logging.Instance.Warn("3D preview renderer unavailable: " + ex.Message);
                    _wpfReady.Set();
                }
            });
            
            // WPF objects require a single-threaded apartment, and the apartment state can only be
            // set before Start.
            _wpfThread.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive after the foreground
            // threads end.
            _wpfThread.IsBackground = true;
            _wpfThread.Start();
            // Blocks the caller until the renderer exists on the STA thread, or could not be made.
            _wpfReady.Wait();
        }

        /// <summary>
        /// Rebuilds the database targets from discovery and hands them to _aiDatabase. It returns
        /// early with the old targets left in place when no database is found or none can be set
        /// up. It can be called again: discovery is refreshed, not recreated, so the event handler
        /// is subscribed only once.
        /// </summary>
        public void InitializeDatabases()
        {
            // Cleared at the start of each run so a value left from an earlier run is never
            // reused.
            _aiCategoriesJustEnsured = false;

            // Create (or reuse) the discovery object and subscribe to change notifications.
            if (_dbDiscovery == null)
            {
                // The handler is attached only here, on first creation, so repeated calls do not
                // add duplicate subscriptions.
                _dbDiscovery = new PluginDatabaseDiscovery(plugin);
                _dbDiscovery.DatabasesChanged += OnDatabasesChanged;
            }
            else
            {
                // Calling Refresh may raise DatabasesChanged, which in turn runs
                // OnDatabasesChanged and the category recovery check.
                _dbDiscovery.Refresh();
            }

            var databases = _dbDiscovery.Databases;

            if (databases.Count == 0)
            {
                Logging.Instance.Warn("[InitializeDatabases] No compatible databases found!");
                return;
            }

            var databaseTargets = new List<DatabaseTarget>();

            foreach (var db in databases)
            {
                try
                {
                    // Use already-initialized DbService from discovery
                    var dbService = db.Service ?? _dbDiscovery.CreateService(db);
                    // A database with no service is logged and skipped, and the remaining
                    // databases are still set up.
                    if (dbService == null)
                    {
                        Logging.Instance.Warn($"[InitializeDatabases] Failed to create service for {db}");
                        continue;
                    }

                    // Store reference for future use
                    db.Service = dbService;

                    var settings = db.PrimarySettings;

                    var connector = CreateColorProviderConnector(db, settings);
                    // Each database gets its own colour provider, backed by either a MySQL or a
                    // SQLite connector chosen from its settings.
                    var colorProvider = new Manager.ColorProvider.ColorProvider(connector, 2);

                    databaseTargets.Add(new DatabaseTarget
                    {
                        Discovery = db,
                        Service = dbService,
                        ColorProvider = colorProvider
                    });

                    Logging.Instance.Info($"[InitializeDatabases] Added database target: {db}");
                }
                catch (Exception ex)
                {
                    // An exception from one database is logged and does not stop the loop, so a
                    // single bad database cannot block the others.
                    Logging.Instance.Error(ex, $"[InitializeDatabases] Error setting up database: {db}");
                }
            }

            // If every database failed, the method returns before SetDatabases, so _aiDatabase
            // keeps its previous targets.
            if (databaseTargets.Count == 0)
            {
                Logging.Instance.Error("[InitializeDatabases] No database targets could be created!");
                return;
            }

            // Update the Database with new targets
            _aiDatabase.SetDatabases(databaseTargets);

            // Store all targets for DB config change detection
            _allDatabaseTargets = new List<DatabaseTarget>(databaseTargets);
            // The index is reset to 0 because the new target list can be shorter than the old one.
            _currentDatabaseIndex = 0; // Start with first database

            // databaseTargets[0] is safe to read here because the empty case returned earlier.
            Logging.Instance.Info($"[InitializeDatabases] Initialized {databaseTargets.Count} database target(s). Primary: {databaseTargets[0]}");

            // Simple post-check: if any DB is still missing AI categories, recover.
            CheckMissingAiCategoriesAndRecover();
        }

        /// <summary>
        /// Called when the set of databases that use the plugin changes.
        /// </summary>
        private void OnDatabasesChanged(object? sender, DatabasesChangedEventArgs e)
        {
            // This is an event handler, so exceptions are caught here and not passed back to the
            // discovery code that raised the event.
            try
            {
                Logging.Instance.Info(
                    $"[AnalizeFiles] Databases list changed → resetting scan cache. New count: {e.Databases.Count}");

                // Clear persistent scan cache — new DBs need fresh scan
                _aiDatabase?.ResetScanCache("DatabasesChanged");

                // Eager recovery: if any existing DB is missing AI categories,
                // recreate them immediately.
                CheckMissingAiCategoriesAndRecover();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "[AnalizeFiles] OnDatabasesChanged handler failed");
            }
        }

        /// <summary>
        /// Called when another product sync wiped the scan cache.
        /// Re-imports AI categories into all DBs and reloads in-memory trees.
        /// </summary>
        private void OnScanCacheReset(object? sender, EventArgs e)
        {
            // Exceptions are caught so that a failed re-import does not propagate into the code
            // that raised the reset.
            try
            {
                Logging.Instance.Info("[AnalizeFiles] Scan cache was reset by sync → re-importing AI categories");
                EnsureAiCategoriesInAllDatabases();
                // The trees are reloaded after the import so that category IDs looked up in
                // WriteData match the rows that were just ensured.
                ReloadCategoryTrees();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "[AnalizeFiles] OnScanCacheReset handler failed");
            }
        }

        /// <summary>
        /// Reloads _objectCategoriesTree, _materialCategoriesTree, _stylesCategoriesTree
        /// from the categories stored in the AI database.
        /// </summary>
        private void ReloadCategoryTrees()
        {
            try
            {
                // Splits the single category list into three lists by directory type. WriteData
                // searches these lists by FullPath. If loading throws, the previous lists stay in
                // place.
                var aiTree = _aiDatabase.GetAllCategories();

                _objectCategoriesTree = aiTree
                    .Where(c => c.DirectoryType == DbItemType.AiFavorites)
                    .ToList();
                _materialCategoriesTree = aiTree
                    .Where(c => c.DirectoryType == DbItemType.AiMaterialFavorites)
                    .ToList();
                _stylesCategoriesTree = aiTree
                    .Where(c => c.DirectoryType == DbItemType.AiStyles)
                    .ToList();

                Logging.Instance.Info($"[AnalizeFiles] Category trees reloaded: objects={_objectCategoriesTree.Count}, " +
                                      $"materials={_materialCategoriesTree.Count}, styles={_stylesCategoriesTree.Count}");
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "[AnalizeFiles] ReloadCategoryTrees failed");
            }
        }

        /// <summary>
        /// Inspects each known database for missing AI categories. If any DB is missing
        /// them, re-imports the AI categories into all databases.
        /// </summary>
        private void CheckMissingAiCategoriesAndRecover()
        {
            // Before InitializeDatabases has built any targets, there is nothing to check.
            if (_allDatabaseTargets == null || _allDatabaseTargets.Count == 0)
                return;

            // A single database without AI categories triggers a re-import into all of them, not
            // only into the missing ones.
            var missing = _allDatabaseTargets
                .Where(t => !_aiDatabase.HasAiCategories(t))
                .ToList();

            if (missing.Count == 0)
                return;

            var missingList = string.Join(", ", missing.Select(t => t.ToString()));
            Logging.Instance.Warn($"[AnalizeFiles] AI categories missing in: {missingList} → reset cache + re-import categories");

            try
            {
                EnsureAiCategoriesInAllDatabases();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "[AnalizeFiles] Failed to recover AI categories");
            }
        }

        /// <summary>
        /// Uses MySQL only when shared colours and icons are enabled and the type is MySQL. Every
        /// other case, including an SQLType that cannot be parsed, falls back to a SQLite file
        /// named by type, for example "TreeNodesData-SQLite.db".
        /// </summary>
        private SQLAbsConnector? CreateColorProviderConnector(DiscoveredDatabase db, Prinotix.Configuration.Settings settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            // Try to get SQLType from settings, fallback to SQLite
            if (!Enum.TryParse(settings.DataBase.SQLType, true, out SQLType sqlType))
            {
                // TryParse ignores case, so "mysql" is accepted. An empty or unknown value also
                // ends up here.
                sqlType = SQLType.SQLite; // Default fallback
            }

            if (settings.Explorer.UseSharedColorsIcons && sqlType == SQLType.MySQL)
            {
                var dbName = Product.GetDatabaseName(db.Installations[0].Plugin, "prinotix_");
                var dbClass = settings.DataBase;
                return new MySqlConnector(dbClass.Host, dbClass.Port, dbClass.User, dbClass.Password, dbName, true);
            }
            else
            {
                // Fallback to SQLite - construct database path based on SQLType
                var settingsPath = db.Installations.FirstOrDefault()?.SettingsPath;

                // If no settings path found, use the database directory as fallback
                if (settingsPath == null)
                {
                    settingsPath = Path.GetDirectoryName(db.DatabasePath);
                }

                string databaseFileName = $"TreeNodesData-{sqlType}.db";
                string databasePath = Path.Combine(settingsPath, databaseFileName);

                return new SQLiteConnector(databasePath);
            }
        }

        public void UpdateSQLType()
        {
            // Re-initialize databases to refresh discovery and targets
            InitializeDatabases();
        }

        /// <summary>
        /// Turns candidate files into AnalyzeData entries that have a preview. The steps run in
        /// this order: filter, then optionally drop files that are already classified, then look up
        /// item IDs and previews in one batch. An empty list is returned when nothing passes, when
        /// the classified lookup fails, or when no plugin database is connected.
        /// </summary>
        private List<AnalyzeData> FillAnalyzeData(DbCategory assetType, IEnumerable<string> files, bool skipClassified = false)
        {
            var analyzeData = new List<AnalyzeData>();
            var fileList = files.ToList();

            var originalCount = fileList.Count;
            fileList.RemoveAll(@file => !FilterItem(assetType, @file)); // exclude files that don't pass the filter
            var filteredCount = fileList.Count;

            if (!fileList.Any()) {
                Logging.Instance.Debug($"FillAnalyzeData: all {originalCount} file(s) dropped by FilterItem (assetType={assetType})");
                return analyzeData;
            }

            // Pre-load preview results for model files in a single batch if possible
            Dictionary<string, string> previewsMap = null;
            // SkipClassified mode: skip files that were already classified.
            HashSet<string> classifiedFiles = null;
            if (skipClassified)
            {
                classifiedFiles = _aiDatabase?.GetClassifiedFilePaths(fileList, assetType);
                // Null from the lookup is treated as a failure and stops the whole call. An empty
                // set means nothing is classified yet and processing continues.
                if (classifiedFiles == null) // null means query failed (transient DB error)
                {
                    Logging.Instance.Error($"Failed to get classified file paths for asset type {assetType}");
                    return analyzeData;
                }
                if (classifiedFiles?.Count > 0)
                {
                    fileList.RemoveAll(@file => classifiedFiles.Contains(@file));
                }
            }

            // Guard: no plugin database connected yet — nothing to query, nothing to insert.
            if (_aiDatabase?.PluginDatabase == null) {
                return analyzeData;
            }

            // Counts only the files removed by skipClassified. For example, 10 files left after
            // the filter and 7 left to analyze gives 3.
            var skippedClassifiedInThisCall = filteredCount - fileList.Count;
            var summary = $"FillAnalyzeData: input={originalCount}, afterFilter={filteredCount}, " +
                          $"toAnalyze={fileList.Count}, skippedClassified={skippedClassifiedInThisCall} (skipClassified={skipClassified})";
            if (fileList.Count > 0)
                Logging.Instance.Info(summary);
            else
                Logging.Instance.Debug(summary);

            if (!fileList.Any()) {
                return analyzeData;
            }

            var id_data = _aiDatabase?.PluginDatabase?.GetDataItemIDs(fileList); // query the primary DB for item IDs
            
            // Only entries with a positive ID and a non-empty path go into the map. Keys ignore
            // case, so a later duplicate path overwrites an earlier one.
            if (id_data != null && id_data.Count > 0)
            {
                var idMap = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
                foreach (var item in id_data)
                {
                    if (item.Item1 > 0 && !string.IsNullOrEmpty(item.Item2))
                    {
                        idMap[item.Item2] = item.Item1;
                    }
                }
                
                // Previews are loaded in one batch only for models. If nothing is found,
                // previewsMap stays null and GetPreview falls back to checking the disk for each
                // file.
                if (assetType == DbCategory.Models && idMap.Count > 0)
                {
                    previewsMap = _aiDatabase.GetPreviewsBatch(idMap);
                }
            }

            var filesWithoutPreview = assetType == DbCategory.Models ? new List<string>() : null;

            foreach (var file in fileList)
            {
                var preview = string.Empty;

                switch (assetType)
                {
                case DbCategory.Models: //3D models - needs preview generation or reading
                    preview = GetPreview(file, previewsMap);
                    break;
                case DbCategory.Materials: //materials - no preview
                    // For materials, the file itself serves as the preview, so a material is never
                    // dropped at this point.
                    preview = file; 
                    break;
                case DbCategory.Textures: //textures - the picture is its own preview
                    preview = file;
                    break;
                // Styles leave the preview empty, so they fail the check below and are never added
                // to the result.
                case DbCategory.Styles: //UE styles - no preview 
                    break;
                }
                
                // Styles land here too, but filesWithoutPreview is null for them, so only models
                // are marked.
                if (string.IsNullOrWhiteSpace(preview))
                {
                    // Model files without preview: can't be classified now.
                    filesWithoutPreview?.Add(file);
                    continue;
                }

                analyzeData.Add(new AnalyzeData
                {
                    Path = file,
                    Preview = preview,
                });
            }

            // Mark model files without preview as Empty so they
            // won't be re-queued on subsequent analyze runs.
            if (filesWithoutPreview != null && filesWithoutPreview.Count > 0)
            {
                Logging.Instance.Info(
                    $"FillAnalyzeData: marking {filesWithoutPreview.Count} model(s) without preview as Empty (not classifiable)"
                );
                // Marking these files keeps them from coming back through skipClassified on later
                // runs.
                _aiDatabase?.MarkModelsWithoutPreview(filesWithoutPreview);
            }

            return analyzeData;
        }

        /// <summary>
        /// Gets the preview image path for a 3D model file.
        /// First checks if a cached preview exists, otherwise falls back to the file itself or nothing.
        /// </summary>
        /// <param name="file">Path to the 3D model file</param>
        /// <param name="previewsMap">Map of file paths to existing preview paths from database (may be null)</param>
        private static string GetPreview(string file, Dictionary<string, string> previewsMap)
        {
            // First check the pre-queried map from database (most efficient)
            if (previewsMap != null && previewsMap.TryGetValue(file, out var cachedPreview)
                                    && !string.IsNullOrEmpty(cachedPreview))
            {
                return cachedPreview;
            }

            // Check if a thumbnail was previously generated for this file
            var thumbPath = ImageStorage.ThumbHelper.GetThumbFilePath(file);
            if (System.IO.File.Exists(thumbPath))
            {
                return thumbPath;
            }

            // Embedded preview — the file itself is the source.
            if (Formats.IsEmbeddedPreview(file))
            {
                return file;
            }

            // Rendered preview — the file itself is the source.
            if (Formats.IsRenderPreview(file))
            {
                return file;
            }

            // No preview available.
            return string.Empty;
        }

        /// <summary>
        /// Writes one batch inside a single transaction under TempWriteLock. A failure on one file
        /// is counted and stored as Empty status while the rest of the batch continues. A commit
        /// that keeps failing rolls back the whole batch and counts every file in it as an error.
        /// </summary>
        private void WriteData(List<AnalyzeData> batch, ref int uncategorizedCount, ref int batchErrorCount)
        {        
            // Batch MaxFileMeta computation
            var filePaths = batch.ConvertAll(b => b.Path);
            // MaxFile metadata is computed before the lock is taken, so that work does not hold up
            // other writers.
            var maxMetaResults = _aiDatabase.ComputeMaxFileMetaBatch(filePaths);
            
            // Serialize all connection access to the same physical DB file.
            lock (_aiDatabase.TempWriteLock)
            using (var connection = _aiDatabase.GetConnection(false))
            {
                try
                {
                    connection.Open();

                    using var transaction = connection.BeginTransaction();
                    foreach (var data in batch)
                    {
                        // Always update the preview link and category regardless of classification results.
                        var (itemId, previewId) = Database.InsertOrGetFileData(connection, data.Path, data.Preview, data.AssetType);

                        // Write all MaxFile* fields computed from file properties
                        if (maxMetaResults.Count > 0 && maxMetaResults.TryGetValue(data.Path, out var meta))
                        {
                            _aiDatabase.WriteMaxFileMeta(connection, transaction, itemId, meta);
                        }

                        try
                        {
                            // Reset items that have updated preview but no classification
                            if (data.ColorData == null)
                            {
                                // With no colours and no categories, the file is still marked
                                // Complete so it is not requeued.
                                if (data.Result.Count == 0)
                                {
                                    // Always mark as Complete even if classification produced no results.
                                    // This prevents the file from being re-queued forever on every analyze.
                                    UpdateClassification(itemId, Classification.Complete, connection, null);
                                    uncategorizedCount++;
                                    continue;
                                }
                                // else: have classification but no colors — still save it below
                            }

                            // Classification types based on available data
                            var classType = Classification.Complete;

                            // Prepare and insert color data
                            var colorTuples = new List<(int l, int a, int b, int colorgrade)>();

                            // Status rules: no colour data gives OnlyCategory, and otherwise
                            // CategoryAndColor. A model without an embedding is later lowered to Complete
                            // so it is retried.
                            classType = Classification.CategoryAndColor; // default about completed with both colors + classification
                            if (data.ColorData == null)
                            {
                                classType = Classification.OnlyCategory; //no colors, but has classification saved
                            }
                            else if (data.ColorData.Length == 0)
                            {
                                // An empty colour array means the colours were analysed and none
                                // were found, so old rows are deleted and an empty list is
                                // written.
                                classType = Classification.CategoryAndColor;

                                // Clear stale FileColors from previous runs.
                                Database.DeleteColors(connection, itemId, transaction);
                            }
                            else
                            {
                                // Colors available - combine with classification
                                foreach (var color in data.ColorData)
                                    colorTuples.Add((l: (int)color.color.L, a: (int)color.color.a, b: (int)color.color.b, percentage: color.percentage));
                            }

                            Database.InsertOrUpdateColors(connection, itemId, colorTuples, transaction);

                            // Build combined map of best (score, keyword) per category.
                            // Each AiResult contributes both the score
                            // (best score wins) and the matching keyword from that result.
                            var categoryMap = new Dictionary<long, (int bestScore, string bestKeyword)>();
                            foreach (var category in data.Result)
                            {
                                // Level 1 results never create links. Only deeper levels are
                                // matched against the object tree by level and path, ignoring
                                // case.
                                if (category.Level == 1) {
                                    continue; // level 1 categories are skipped
                                }

                                var categoryPath = category.Category;

                                if (string.IsNullOrWhiteSpace(categoryPath)) {
                                    continue;
                                }

                                var cats = _objectCategoriesTree.FindAll(c => c.Level == category.Level &&
                                                                              c.FullPath.Equals(categoryPath, StringComparison.OrdinalIgnoreCase));

                                if (cats.Count == 0)
                                    continue;

                                var dbCategory = cats.First(); // for assets should be one category per level to make the whole path unique (but its still a list)

                                // Keyword is only kept on level 2.
                                var matchedKeyword = category.Level == 2 ? category.Keyword : string.Empty;

                                // Track the best (highest) score AND its keyword for this category.
                                if (!categoryMap.TryGetValue(dbCategory.ID, out var existing) || category.Score > existing.bestScore)
                                {
                                    categoryMap[dbCategory.ID] = (category.Score, matchedKeyword);
                                }
                            }

                            // Insert category links (using best score and keyword)
                            foreach (var kvp in categoryMap)
                            {
                                _aiDatabase.InsertFileAssignment(connection, itemId, kvp.Key, 0, kvp.Value.bestScore, kvp.Value.bestKeyword);
                            }

                            // Process material data (not used for filtering) - same pattern to deduplicate
                            var materialDataMap = new Dictionary<long, float>();
                            foreach (var material in data.AiMaterialData)
                            {
                                var materialPath = material.AiCategory;

                                if (!string.IsNullOrWhiteSpace(material.AiCategory)) {
                                    var dbCategory = _materialCategoriesTree.Find(c => c.FullPath.Equals(materialPath, StringComparison.OrdinalIgnoreCase));
                                    if (dbCategory == null) {
                                        Logging.Instance.Warn("Material category not found in tree: '" + materialPath + "'. Skipping.");
                                        continue;
                                    }

                                    // Track the highest score for this category
                                    if (!materialDataMap.TryGetValue(dbCategory.ID, out var existingScore) || material.Score > existingScore)
                                    {
                                        materialDataMap[dbCategory.ID] = material.Score;
                                    }                          
                                }
                            }

                            // Insert material assignments (using best score only)
                            foreach (var kvp in materialDataMap)
                            {
                                // Material and style scores are floats scaled by MULTIPLIER and
                                // then truncated toward zero when cast to int.
                                _aiDatabase.InsertFileAssignment(connection, itemId, kvp.Key, 0, (int)(kvp.Value * MULTIPLIER), string.Empty);
                            }

                            // Process styles data (not used for filtering) - same pattern to deduplicate
                            var stylesDataMap = new Dictionary<long, float>();
                            foreach (var style in data.AiStylesData)
                            {
                                var categoryPath = style.AiCategory;

                                if (!string.IsNullOrWhiteSpace(style.AiCategory)) {
                                    var dbCategory = _stylesCategoriesTree.Find(c => c.FullPath.Equals(categoryPath, StringComparison.OrdinalIgnoreCase));
                                    if (dbCategory == null) {
                                        Logging.Instance.Warn("Styles category not found in tree: '" + categoryPath + "'. Skipping.");
                                        continue;
                                    }

                                    // Track the highest score for this category
                                    if (!stylesDataMap.TryGetValue(dbCategory.ID, out var existingScore) || style.Score > existingScore)
                                    {
                                        stylesDataMap[dbCategory.ID] = style.Score;
                                    }                          
                                }
                            }
                                                
                            // Insert style assignments (using best score only)
                            foreach (var kvp in stylesDataMap)
                            {
                                _aiDatabase.InsertFileAssignment(connection, itemId, kvp.Key, 0, (int)(kvp.Value * MULTIPLIER), string.Empty);
                            }

                            // Embedding: for 3D models, check if we actually captured a valid one
                            if (data.AssetType == DbCategory.Models)
                            {
                                // Model mode: Embedding should have been captured during classification
                                if (data.Embedding == null || data.Embedding.Length == 0)
                                {
                                    // No embedding captured — mark as unanalyzed for retry
                                    if (classType == Classification.OnlyCategory || classType == Classification.CategoryAndColor)
                                        classType = Classification.Complete;
                                }
                            }

                            // Preview link and category already updated in InsertOrGetFileData above.
                            // Final UPDATE sets classification status + embedding.
                            UpdateClassification(itemId, classType, connection, data.Embedding);
                        }
                        catch (Exception inner) {
                            // The file still receives a status row, Empty, after the failure. Its
                            // writes stay in the same open transaction that is committed below.
                            var categories = data.Result.Select(cat => cat.Category);
                            var err = "ERROR inserting data for file '" + data.Path + "': " + inner.Message + " Categories: " + string.Join(", ", categories);
                            Console.WriteLine(err);
                            Logging.Instance.Error(inner, err);

                            // Make sure something is stored even on mid-file failure.
                            UpdateClassification(itemId, Classification.Empty, connection, null);
                            batchErrorCount++;
                        }
                    } // end foreach (var data in batch)
                    
                    try
                    {
                        const int maxCommitRetries = 6;
                        const int baseCommitDelayMs = 100;

                        var commitAttempt = 0;
                        var commitSucceeded = false;
                        SQLiteException lastCommitEx = null;

                        // The commit is tried up to seven times in total. Only SQLITE_BUSY is
                        // retried, with sleeps of 100, 200 and so on up to 600 ms, about 2.1 s in
                        // all. Any other error goes straight to the outer catch.
                        while (commitAttempt <= maxCommitRetries)
                        {
                            try
                            {
                                transaction.Commit();
                                commitSucceeded = true;
                                break;
                            }
                            catch (SQLiteException sqlEx) when (sqlEx.ResultCode == SQLiteErrorCode.Busy && commitAttempt < maxCommitRetries)
                            {
                                lastCommitEx = sqlEx;
                                commitAttempt++;
                                Thread.Sleep(baseCommitDelayMs * commitAttempt); // linear backoff (100, 200, ... up to 600ms)
                            }
                        }

                        if (!commitSucceeded)
                        {
                            // Only reached if the last permitted attempt failed with Busy. That
                            // exception is then rethrown, because the retry filter no longer
                            // matches it.
                            throw lastCommitEx ?? new SQLiteException("Commit failed after retries");
                        }
                    }
                    catch (Exception outer)
                    {
                        Console.WriteLine($"ERROR committing transaction for batch starting with '{batch.FirstOrDefault()?.Path}': {outer.Message}");
                        try
                        {
                            transaction.Rollback();
                        }
                        catch (Exception rollbackEx)
                        {
                            Console.WriteLine("ERROR rolling back transaction: " + rollbackEx.Message);
                        }
                        // Files that already failed inside the loop are counted again here, so
                        // batchErrorCount can be larger than batch.Count.
                        batchErrorCount += batch.Count; // count as errors
                    }
                }
                catch (Exception fatal)
                {
                    // Failures while opening the connection or starting the transaction land here,
                    // and every file in the batch is counted as an error.
                    Logging.Instance.Error(fatal, "FATAL DB error in worker (WriteData temp BeginTransaction/commit)");
                    Console.WriteLine($"FATAL DB error in worker: {fatal}");
                    batchErrorCount += batch.Count;
                }
            } // end lock (connection + transaction inside)
        }

    }
}
