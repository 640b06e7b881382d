using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prinotix.Categories.Parser;
using Prinotix.Extensions;
using Prinotix.Manager.Localization;
using static Prinotix.Shared.AssetAI;
using VelroRen.Core.Services;
using VelroRen.Core.Types;

namespace Prinotix.AssetAI
{
    public partial class AnalizeFiles
    {
        /// <summary>
        /// Runs one full classification pass on the calling thread. Only one Start may be active:
        /// the early returns under _classifierLock reject a second caller while a scan is
        /// scheduled, in handoff, or processing. A pass ends when every directory is done, when a
        /// stop is requested, or when a database classification request takes over, in which case
        /// the successor pass is started inline after the finally block.
        /// </summary>
        public void Start(
            DbCategory assetType = DbCategory.Models,
            AnalyzeMode analyzeMode = AnalyzeMode.AnalyzeOnlyTagless,
            int batchLimit = 32)
        {
            // Set only when a database classification request ends the pass. It makes the
            // directory reset and the unreachable-folder report be skipped, and decides whether
            // the successor pass is a requested-database scan or the normal completion handler.
            bool startedDatabaseClassification = false;
            lock (_classifierLock)
            {
                if (_pendingScanWorker != null)
                {
                    // The scheduled worker is allowed through only when it is this very thread.
                    // Any other thread returns here, so a scheduled successor cannot be overtaken
                    // by a second scan.
                    if (!ReferenceEquals(_pendingScanWorker, Thread.CurrentThread))
                    {
                        Logger.Print("Scan worker already scheduled", Logger.LogType.Warn, true, true);
                        return;
                    }

                    // The system-color queue may have run before this one. This request is now the
                    // ready baton for the next normal DB classification.
                    _pendingScanWorker = null;
                }

                // While a finishing pass still owns the handoff (see the finally blocks), a new
                // Start is refused, so at most one successor can ever be launched.
                if (_scanTransitionOwner != null)
                {
                    Logger.Print("Scan transition in progress", Logger.LogType.Warn, true, true);
                    return;
                }

                if (isProcessing)
                {
                    Logger.Print("Processing already in progress", Logger.LogType.Warn, true, true);
                    return;
                }

                if (stopRequested)
                {
                    Logger.Print("Start() skipped: stop was already requested", Logger.LogType.Warn, true, true);
                    return;
                }

                // Set inside the lock together with the checks above. Two threads passing the
                // checks at once would otherwise both start processing.
                isProcessing = true;
            }

            _classifyingEvent.Set();

            try
            {
                // The index is clamped to Count - 1, so a stale _currentDatabaseIndex past the end
                // of a shrunken target list still names a database in this log line instead of
                // throwing.
                string started = _allDatabaseTargets == null || _allDatabaseTargets.Count == 0
                    ? "not initialized"
                    : _allDatabaseTargets[Math.Min(_currentDatabaseIndex, _allDatabaseTargets.Count - 1)]?.ToString() ?? "null";
                Logger.Print($"Starting full directory scan for {assetType} {DbContext}, primary DB: {started}", Logger.LogType.Info, true, true);
                // Clears this asset type's processing cache before any queue or directory work, so
                // nothing cached from an earlier pass is carried into this one.
                _aiDatabase.ResetProcessingCache(assetType);

                while (!stopRequested)
                {
                    WaitWhilePaused();
                    if (stopRequested)
                        break;

                    // Same highest-priority rule in every nested queue/directory location: a
                    // queued color bootstrap must run before any deeper DB ownership is prepared.
                    if (!priorityQueue.IsEmpty || !regularQueue.IsEmpty)
                    {
                        Prinotix.Proxy.Logging.Instance.Info(
                            $"Processing queued files first (outer): priority={priorityQueue.Count}, background={regularQueue.Count}");
                        ProcessQueuesParallel(batchLimit);
                        // Before directory discovery/classification: exiting the scan at this
                        // safe boundary leaves its DB adapter with no unsaved private tags.
                        _aiDatabase.SyncToMainDatabase();
                    }
                    // Checked after each queue drain and before directory discovery, so a database
                    // switch never waits for a whole directory sweep.
                    if (ProcessDatabaseClassificationRequests(batchLimit))
                    {
                        startedDatabaseClassification = true;
                        break;
                    }
                    if (stopRequested)
                        break;

                    // New directories are collected only once the background queue has drained.
                    // Collecting earlier would enqueue files behind ones still in flight.
                    if (regularQueue.IsEmpty)
                    {
                        // Prepare the next independent batch depth-first.  A child folder MARKs its
                        // parent closed, but a nested unread directory may still exist below it.  A
                        // BFS/global-DISTINCT traversal would physically read the entire top level
                        // before descending; with network disks and long folder names that silently
                        // stops user-observable progress for minutes at each low-level branch.
                        var allUnprocessedDirs = GetUnprocessedDirectories(assetType);

                        // A database request may have arrived while the DB/file work above was
                        // running.  Stop before collecting more files; a worker that executed
                        // concurrently with that activation could otherwise process old rows using
                        // the newly installed model and corrupt its classification mode/result.
                        if (!databaseClassificationRequests.IsEmpty)
                        {
                            // Serviced here, before files are collected, because the discovery
                            // just above can run long enough for a request to arrive.
                            if (ProcessDatabaseClassificationRequests(batchLimit))
                            {
                                startedDatabaseClassification = true;
                                break;
                            }
                            // The request was not taken, so discovery restarts with a fresh
                            // directory snapshot.
                            continue;
                        }

                        // The pass ends only when there are no unread directories and nothing is
                        // in the priority queue.
                        if (allUnprocessedDirs.Count == 0 && priorityQueue.IsEmpty)
                        {
                            Logger.Print("All directories processed", Logger.LogType.Info, true, true);
                            break;
                        }

                        if (allUnprocessedDirs.Count > 0)
                        {
                            Logger.Print($"Found {allUnprocessedDirs.Count} unprocessed directories {DbContext}", Logger.LogType.Info, true, true);
                            Prinotix.Proxy.Logging.Instance.Info(
                                $"[ScanDiag] primary={started}, first {Math.Min(10, allUnprocessedDirs.Count)}/{allUnprocessedDirs.Count} dirs: " +
                                string.Join(" | ", allUnprocessedDirs.Take(10)));
                        }

                        // Each iteration prepares and drains one collected batch. The loop
                        // continues while unread directories remain or priority work appears.
                        while (!stopRequested && (allUnprocessedDirs.Count > 0 || !priorityQueue.IsEmpty))
                        {
                            WaitWhilePaused();
                            if (stopRequested)
                                break;

                            // Files queued while this batch is collected take priority. Once the
                            // current batch is ready, ProcessQueuesParallel honors
                            // databaseClassificationRequests at a safe boundary before another queued
                            // background file can start; it no longer waits for the queue to empty.
                            if (!priorityQueue.IsEmpty || !regularQueue.IsEmpty)
                            {
                                Prinotix.Proxy.Logging.Instance.Info(
                                    $"Processing queued files first: priority={priorityQueue.Count}, background={regularQueue.Count}");
                                ProcessQueuesParallel(batchLimit);
                                // Make the completed queued files durable before their unread
                                // directories stop being collectable.  The annotation worker may have
                                // switched to another client/database directly during this batch.
                                _aiDatabase.SyncToMainDatabase();
                            }
                            if (ProcessDatabaseClassificationRequests(batchLimit))
                            {
                                startedDatabaseClassification = true;
                                break;
                            }
                            if (stopRequested)
                                break;

                            if (regularQueue.IsEmpty)
                            {
                                // Item2 holds the directories actually read. They are marked
                                // Processed below even when they yielded no files, so a
                                // later discovery does not return them.
                                var collectRes = CollectFilesFromDirectories(allUnprocessedDirs, assetType);
                                var collectedFiles = collectRes.Item1;
                                var processedDirs = collectRes.Item2;

                                // A request that arrived during the file walk is serviced before
                                // the collected files are queued. Those files are dropped here,
                                // but their directories were not yet marked, so they are found
                                // again.
                                if (!databaseClassificationRequests.IsEmpty &&
                                    ProcessDatabaseClassificationRequests(batchLimit))
                                {
                                    startedDatabaseClassification = true;
                                    break;
                                }

                                foreach (var file in collectedFiles)
                                {
                                    file.Mode = analyzeMode;
                                    file.AssetType = assetType;
                                }

                                // Marked before the empty-batch check below, so a batch of
                                // directories with no data files still counts as completed.
                                _aiDatabase.AddCacheDirectories(processedDirs, assetType, CacheState.Processed);

                                if (collectedFiles.Count == 0)
                                {
                                    // No data files remain in this batch.  If priority reappeared
                                    // concurrently, service it before the "nothing left" return;
                                    // otherwise it remains queued until a later classifier restart.
                                    if (!priorityQueue.IsEmpty)
                                    {
                                        string pqMsg = $"No background files, but priority queue has {priorityQueue.Count} items. Processing...";
                                        Prinotix.Proxy.Logging.Instance.Info(pqMsg);
                                        Console.WriteLine(pqMsg);
                                        ProcessQueuesParallel(batchLimit);
                                        _aiDatabase.SyncToMainDatabase();
                                    }

                                    Logger.Print("No more files to process " + DbContext, Logger.LogType.Info, true, true);
                                    break;
                                }

                                string collectMsg = $"Collected {collectedFiles.Count} files from {processedDirs.Count} directories";
                                Prinotix.Proxy.Logging.Instance.Info(collectMsg);
                                Prinotix.Proxy.Logging.Instance.Info("First file: " + collectedFiles.FirstOrDefault()?.Path);
                                Console.WriteLine(collectMsg);

                                // Paths are compared ignoring case to match Windows. A file
                                // already in the priority queue is not queued again as background
                                // work, so it is not analysed twice.
                                var existingPaths = new HashSet<string>(
                                    priorityQueue.Select(x => x.Path),
                                    StringComparer.OrdinalIgnoreCase);
                                foreach (var file in collectedFiles)
                                {
                                    if (!existingPaths.Contains(file.Path))
                                        regularQueue.Enqueue(file);
                                }

                                // This count covers every collected file, including ones skipped
                                // as already queued for priority, so it can exceed what was
                                // actually added.
                                string queueMsg = $"Queued {collectedFiles.Count} files. Total in queues: priority={priorityQueue.Count}, regular={regularQueue.Count}";
                                Prinotix.Proxy.Logging.Instance.Info(queueMsg);
                                Console.WriteLine(queueMsg);

                                // Drains the queues batch by batch, with a DB sync and a
                                // directory-completion update after each one. It exits on empty
                                // queues, on stop, or on a database request.
                                while (!stopRequested)
                                {
                                    ProcessQueuesParallel(batchLimit);
                                    // Flush between collected batches. The main-DB slot may have been
                                    // retargeted during the batch; directory-state writes already carry
                                    // their adapter+CacheState and must not follow the new primary.
                                    _aiDatabase.SyncToMainDatabase();
                                    // Runs after the sync, so directories are marked complete only
                                    // once their files' results have been written.
                                    _aiDatabase.UpdateCompletedDirectories(assetType);
                                    if (ProcessDatabaseClassificationRequests(batchLimit))
                                    {
                                        startedDatabaseClassification = true;
                                        break;
                                    }

                                    if (priorityQueue.IsEmpty && regularQueue.IsEmpty)
                                        break;
                                }
                                if (startedDatabaseClassification)
                                    break;

                                string batchMsg = "Batch completed. Checking for more directories...";
                                Prinotix.Proxy.Logging.Instance.Info(batchMsg);
                                Console.WriteLine(batchMsg);

                                // Priority requests are excluded from this background-completion snapshot
                                // and are discovered again in the next preparation pass.
                                if (allUnprocessedDirs.Count == 0 && !priorityQueue.IsEmpty)
                                {
                                    break;
                                }
                            }
                        }

                        if (startedDatabaseClassification)
                            break;
                    }
                }

                // Only a genuine full pass after all requests are serviced retries unreadable rows.
                if (!stopRequested && !startedDatabaseClassification)
                {
                    // Release current and cached unreadable network paths together; otherwise a
                    // transient disconnect in one pass leaves stale unreadable cache for future StateOnly scans.
                    _aiDatabase.ResetCompletedDirectories(assetType, null);
                }

                // Surface folders that cannot be reached at all. Skipping them silently is the reason a
                // whole tree "disappears" from classification: such a folder still holds every one of
                // its files as an irreversible analysis placeholder that stops ANALYZE_ONLY_TAGLESS
                // from ever reaching them again. A path longer than MAX_PATH must be listed as-is,
                // because shortening it here would make the diagnostic lie about the real location.
                if (_unreachableDirectories.Count > 0 && !startedDatabaseClassification)
                {
                    // Sorted ignoring case so the report is stable. Only the first 20 are listed,
                    // and the rest are counted, to keep the console message bounded. For example,
                    // 25 folders list 20 followed by "... and 5 more".
                    var unreachable = _unreachableDirectories.Keys.OrderBy(p => p, StringComparer.OrdinalIgnoreCase).ToList();
                    string listed = string.Join(Environment.NewLine, unreachable.Take(20).Select(p => "  " + p));
                    if (unreachable.Count > 20)
                        listed += Environment.NewLine + $"  ... and {unreachable.Count - 20} more (see the log)";
                    string message = $"{unreachable.Count} directory(ies) were skipped as unreachable and NOT classified:"
                        + Environment.NewLine + listed
                        + Environment.NewLine + "Once a folder is renamed, the background scan picks it up automatically. "
                        + "A folder whose path stays the same (for example a reconnected drive) is retried after the classifier restarts.";
                    Prinotix.Proxy.Logging.Instance.Warn(message);
                    Console.WriteLine(message);
                }

                string modeDescription = startedDatabaseClassification
                    ? "Restarting scan on requested database "
                    : "Full processing completed ";
                string finalMsg = $"{modeDescription}{DbContext}\n";
                Prinotix.Proxy.Logging.Instance.Info(finalMsg);
                Console.WriteLine(finalMsg);
                Console.WriteLine();
            }
            catch (DatabaseNotFoundException ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex, ex.Message);
                // A missing database triggers a fresh discovery so the target list stops naming
                // it. The handoff below still runs.
                _dbDiscovery.Refresh();
            }
            catch (Exception ex)
            {
                Prinotix.Proxy.Logging.Instance.Error(ex, "Error during processing");
            }
            finally
            {
                lock (_classifierLock)
                {
                    // isProcessing is cleared and the handoff owner is taken in the same lock.
                    // This leaves no window in which a new Start could slip in before the
                    // successor decision is made.
                    isProcessing = false;
                    // This surrounding period owns handoff exclusively. A UI/dialog request can
                    // arrive before a successor scan re-enters Start; scheduling a third scan
                    // there would put two Start calls in flight after that successor was queued.
                    _scanTransitionOwner = Thread.CurrentThread;
                }
                // Reset after the flags are cleared, so anyone waiting on the event sees
                // processing as ended.
                _classifyingEvent.Reset();
            }

            bool startedSuccessorScan = false;
            try
            {
                // A queue request can intentionally stop this pass at the current DB batch
                // boundary. Directly become the next Start() instead of finishing the abandoned
                // pass (directory reset + processed-event/self-test lifecycle events).
                if (!stopRequested)
                {
                    if (startedDatabaseClassification)
                    {
                        // Inline the single next pass. Re-entering the generic launch path could
                        // find an already-running user/annotation successor or create a second
                        // request loop; this wrapper's finally decides whether a successor exists.
                        startedSuccessorScan = StartOnBackgroundThread(DbCategory.Models);
                    }
                    else
                    {
                        startedSuccessorScan = OnProcessAllDirectoriesCompleted(assetType);
                    }
                }
            }
            finally
            {
                lock (_classifierLock)
                {
                    try
                    {
                        // A successor scan is required once a priority baton exists, regardless of
                        // why this pass stopped.  This preserves recolor work when a database
                        // request arrives exactly after the previous queue coincidentally became empty,
                        // while an ordinary cancellation (baton still null) remains a real stop.
                        // Priority switch requested mid-flight: keep the queue live
                        if (!stopRequested && !startedSuccessorScan && _pendingScanWorker == null &&
                            !databaseClassificationRequests.IsEmpty)
                        {
                            StartOnBackgroundThread(assetType, analyzeMode);
                        }
                    }
                    finally
                    {
                        // Cleared in a finally and pulsed, so threads waiting on _classifierLock
                        // are released even if starting the successor throws.
                        _scanTransitionOwner = null;
                        Monitor.PulseAll(_classifierLock);
                    }
                }
            }
        }

        // Process queues in parallel batches
        /// <param name="priorityOnly">Run only until the priority queue is empty (do not start a
        /// new background file). Used for color bootstraps queued on a new database, which must
        /// jump ahead of the in-flight background pass without waiting for it to finish.</param>
        private void ProcessQueuesParallel(int batchLimit, bool priorityOnly = false)
        {
            EnsureClassifierInitialized(imageSize, _startGpuParams);

            // Keywords are split on '-'. Plain keys go to simpleIndex. Compound keys map to their
            // lowercase parts, for example "Wood-Dark" to ["wood","dark"]; empty parts are
            // dropped.
            var simpleIndex = parsedData.CategoryIndex
                .Where(kvp => !kvp.Key.Contains('-'))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            var compoundKeywords = parsedData.CategoryIndex
                .Where(kvp => kvp.Key.Contains('-'))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Key.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.ToLowerInvariant()).ToList());

            DateTime batchProcessingStart = DateTime.Now;
            int totalBatchProcessed = 0;

            while (!stopRequested)
            {
                WaitWhilePaused();
                // This check also runs before the first dequeue, so a pending database request
                // stops work before anything new is taken out of the queue.
                if (stopRequested || (!priorityOnly && priorityQueue.IsEmpty && !databaseClassificationRequests.IsEmpty))
                    break;

                var batchItems = DequeueItems(batchLimit);
                if (batchItems == null || batchItems.Count == 0)
                    break;

                int localErrorCount = 0;
                int batchErrorCount = 0;
                int processedCount = 0;
                int batchSetProcessedCount = 0;
                ParallelOptions parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = ProcessorCount };

                int batchDivisor = batchLimit;
                // When any item in the batch has an .hdr or .exr preview, the group size is capped
                // at 8. For example, with batchLimit 32 the divisor becomes 8, and with batchLimit
                // 4 it stays 4. The extension check is case-sensitive.
                if (batchItems.Any(f => f.Preview.EndsWith(".hdr") || f.Preview.EndsWith(".exr")))
                {
                    batchDivisor = Math.Min(8, batchLimit);
                }

                var sameSizeAssetGroups = GroupSameSizeAssets(batchItems, batchDivisor);

                Parallel.ForEach(sameSizeAssetGroups, parallelOptions, groupAssets =>
                {
                    int setProcessed = 0;
                    try
                    {
                        ProcessSameSizeGroup(groupAssets, ref localErrorCount, ref setProcessed, simpleIndex, compoundKeywords);

                        // Compute HasTags immediately after analysis, in the same
                        // Parallel.ForEach task.
                        _aiDatabase.EvaluateHasTagsForItems(groupAssets);

                        // Free the source texture as soon as it is not needed anymore, so it does
                        // not stay referenced by AnalyzeData until the whole batch finishes.
                        foreach (var file in groupAssets)
                        {
                            // Each call is wrapped on its own so that a failing Dispose, or a null
                            // Texture, still lets the reference be cleared and the loop go on to
                            // the next file.
                            try { file.Texture.Dispose(); } catch { }
                            try { file.Texture = null; } catch { }
                        }
                    }
                    catch (Exception ex)
                    {
                        Interlocked.Increment(ref batchErrorCount);
                        Logger.Print($"Error processing asset group: {ex}", Logger.LogType.Error);
                    }
                    finally
                    {
                        // Adds the group's count to the batch total even when the group threw
                        // partway through. Exchange resets the local so it cannot be counted
                        // twice.
                        int count = Interlocked.Exchange(ref setProcessed, 0);
                        Interlocked.Add(ref batchSetProcessedCount, count);
                    }
                });

                // WriteData and compound computation run on the caller thread with
                // the still-open DB connection. By the time we reach this point all
                // classification work is complete, so this call is purely a DB write.
                foreach (var chunk in sameSizeAssetGroups)
                {
                    WriteData(chunk, ref processedCount, ref batchErrorCount);
                }

                totalBatchProcessed += batchSetProcessedCount;

                // ETA based on average rate, not just last batch — batch sizes vary wildly
                // (HDR/EXR batches shrink to at most 8 files) and noisy Parallel.ForEach timings swing the estimate.
                TimeSpan batchDuration = DateTime.Now - batchProcessingStart;
                // The average covers every batch in this call. For example, 120 s over 60 files is
                // 2 s per file, and with 30 files still queued the estimate is 60 s. With nothing
                // processed the rate is 0, and progress shows 100% when no items are known.
                double avgSecondsPerItem = totalBatchProcessed > 0 ? batchDuration.TotalSeconds / totalBatchProcessed : 0;
                int remainingItems = priorityQueue.Count + regularQueue.Count;
                int totalKnownItems = totalBatchProcessed + remainingItems;
                TimeSpan estimatedRemaining = TimeSpan.FromSeconds(avgSecondsPerItem * remainingItems);
                double progressPercent = totalKnownItems > 0 ? (double)totalBatchProcessed / totalKnownItems * 100.0 : 100.0;

                // Type and mode are read from the first item of the first group only, so a batch
                // that mixes them reports just that item's values.
                var currentAssetType = sameSizeAssetGroups.FirstOrDefault()?.FirstOrDefault()?.AssetType;
                var currentMode = sameSizeAssetGroups.FirstOrDefault()?.FirstOrDefault()?.Mode;
                string currentDevice = _vramFallback ? "CPU (VRAM fallback)" : GetDeviceName(_startGpuParams.DeviceId);

                string report = $@"
                        ==== Progress: {progressPercent:F1}% ====
                        AssetType: {currentAssetType} | Mode: {currentMode} | Device: {currentDevice}
                        Current batch: {batchSetProcessedCount} files processed
                        Total: {totalBatchProcessed}/{totalKnownItems} files
                        Remaining in queues: {remainingItems} (priority: {priorityQueue.Count}, regular: {regularQueue.Count})
                        Elapsed: {batchDuration:hh\:mm\:ss} | Estimated remaining: {estimatedRemaining:hh\:mm\:ss}
                        Average: {avgSecondsPerItem:F2}s/file
                        ===============================";

                Console.WriteLine(report);
                Prinotix.Proxy.Logging.Instance.Info(report);

                // Database switches are serviced at the same batch/sync boundary as the closing
                // normal pass (not only when the byte queue is empty): otherwise a long HDR/MDL
                // streak can starve a priority model indefinitely even though the user requested it.
                if (!priorityOnly && priorityQueue.IsEmpty && !databaseClassificationRequests.IsEmpty)
                {
                    Prinotix.Proxy.Logging.Instance.Info("Pausing background queue after current batch for requested database");
                    break;
                }
            }

            Prinotix.Proxy.Logging.Instance.Info($"Processing completed. Total files processed: {totalBatchProcessed}");
        }

        private bool RegisterDirectoryProcessingFailure(string dir, DbCategory assetType, Exception ex)
        {
            string key = GetDirectoryFailureKey(dir, assetType);
            // Failures are counted per database, asset type and directory. The third failure
            // postpones the folder, and the count is not reset within this session.
            int failures = _directoryProcessingFailures.AddOrUpdate(key, 1, (_, count) => count + 1);
            const int MaxDirectoryFailures = 3;
            if (failures < MaxDirectoryFailures)
            {
                Prinotix.Proxy.Logging.Instance.Warn(
                    $"Directory processing failed ({ex.GetType().Name}), attempt {failures}/{MaxDirectoryFailures}: {dir}");
                return false;
            }

            string message = $"Directory postponed after {failures} failed attempts ({ex.GetType().Name}): {dir}"
                + Environment.NewLine
                + "  The folder is readable, but its files could not be prepared. It will be retried after the classifier restarts.";
            Prinotix.Proxy.Logging.Instance.Warn(message);
            Console.WriteLine(message);
            return true;
        }

        private bool IsDirectoryPostponed(string dir, DbCategory assetType)
        {
            // Uses the same threshold of 3 as MaxDirectoryFailures. Both values have to change
            // together.
            return _directoryProcessingFailures.TryGetValue(GetDirectoryFailureKey(dir, assetType), out int failures) && failures >= 3;
        }

        private string GetDirectoryFailureKey(string dir, DbCategory assetType)
        {
            return $"{GetCurrentDatabaseKey()}|{assetType}|{dir}";
        }

        private string GetCurrentDatabaseKey()
        {
            // Returns "unknown-db" when no target matches. All such databases then share one key,
            // and so share their failure counts.
            var current = _aiDatabase?.PluginDatabase;
            if (current == null || _allDatabaseTargets == null)
                return "unknown-db";
            foreach (var t in _allDatabaseTargets)
            {
                if (DbService.IsSameDatabase(t?.Service, current))
                    return t?.Discovery?.UniqueKey ?? "unknown-db";
            }
            return "unknown-db";
        }

        // Registers a folder that cannot be opened so it is skipped once per classifier session (it
        // is listed at the end of the pass instead of bailing on the whole tree). Returns true only
        // for the first registration, so a folder hit by both the sweep and the file walk is reported
        // once.
        private bool MarkDirectoryUnreachable(string dir, string reason)
        {
            // TryAdd makes the log entry happen once per path, even under concurrent callers.
            if (!_unreachableDirectories.TryAdd(dir, 0))
                return false;

            string diagnostic = DescribeUnreachableDirectory(dir);
            string message = $"Skipped unreachable directory ({reason}): {dir}";
            if (!string.IsNullOrEmpty(diagnostic))
                message += Environment.NewLine + "  " + diagnostic;
            Prinotix.Proxy.Logging.Instance.Warn(message);
            Console.WriteLine(message);
            return true;
        }

        // Names the reasons that are expected for an *existing* folder Windows refuses to open:
        // a trailing space/dot (equivalent to a stray character typed after the name) or a path
        // longer than MAX_PATH while long paths are disabled. Returns null when neither applies,
        // because the generic "path/folder name" text then stays the whole story.
        private static string DescribeUnreachableDirectory(string dir)
        {
            if (string.IsNullOrEmpty(dir))
                return null;

            // Separators are trimmed first so that "X\Name.\" is still seen as ending in a dot.
            string name = dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (name.Length > 0 && (name[name.Length - 1] == ' ' || name[name.Length - 1] == '.'))
                return "Folder name ends with a space or a dot. Windows cannot open such a folder - rename it (remove the trailing character).";

            // 248 is the length at which the .NET Framework directory APIs reject paths when long
            // paths are not enabled. The check uses the full path, not the trimmed one.
            if (dir.Length >= 248)
            {
                return _win32LongPathsEnabled.Value
                    ? $"Path is {dir.Length} characters long. Win32 long paths are already enabled in Windows, " +
                      "so shorten the path (move the library closer to the drive root or rename nested folders)."
                    : $"Path is {dir.Length} characters long. Shorten it, or enable Win32 long paths in Windows " +
                      "(Settings > System > For developers > Enable Win32 long paths), then restart the computer.";
            }

            return null;
        }

        private HashSet<string> GetUnprocessedDirectories(DbCategory assetType)
        {
            // Uses a set that ignores case, so a folder reached from two roots that overlap is
            // listed once.
            var unprocessedDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string[] dirs = _aiDatabase.GetDirectories(assetType);

            // One checkpoint query instead of a per-directory EXISTS and full recursive walk per
            // root. This collection path is hit after each completed item/batch when the queues
            // are empty; per-root GetUnprocessedAt/GetFirstInCache queries made the classifier look
            // stopped after a fast area finished.
            var completedDirectories = new HashSet<string>(
                _aiDatabase.GetCacheDirectories(new[] { CacheState.Processed, CacheState.Completed }, assetType, checkDate: false),
                StringComparer.OrdinalIgnoreCase);

            foreach (var dir in dirs)
            {
                // Finish already-discovered rows before examining the next path.  Previously a
                // user/object-color request changed any unfinished background directory back to an
                // analysis placeholder, causing the same folder assets to be prepared/classified
                // again on the following scan (most visible as duplicate object-color capture).
                if (!databaseClassificationRequests.IsEmpty || !priorityQueue.IsEmpty)
                    break;

                // A root that is missing, such as an offline drive, is skipped silently here and
                // does not count as unreachable.
                if (!Directory.Exists(dir))
                    continue;

                // In-walk exclusion: a network folder that has to be expanded just to be ignored
                // (for example "<TextureFolder>\Xnormal") is never opened, so its child folders do
                // not fire errors either.
                var subDirs = SafeEnumerateDirectoriesRecursive(
                    dir,
                    () => !databaseClassificationRequests.IsEmpty || !priorityQueue.IsEmpty,
                    d => _unreachableDirectories.ContainsKey(d) || IsDirectoryExcluded(d));
                // The root itself goes into the candidate list as well, since the enumeration
                // returns only its descendants.
                subDirs.Add(dir);

                // The same skip checks run again after enumeration, because shouldSkip never
                // filters the root and the exclusion list may change meanwhile.
                subDirs.RemoveAll(d =>
                    completedDirectories.Contains(d) ||
                    _unreachableDirectories.ContainsKey(d) ||
                    IsDirectoryPostponed(d, assetType) ||
                    IsDirectoryExcluded(d));

                unprocessedDirs.UnionWith(subDirs);
                // Huge libraries with thousands of unread subtrees are indexed incrementally.
                if (unprocessedDirs.Count >= MaxUnprocessedDirectories)
                    break;
            }

            return unprocessedDirs;
        }

        // Iterative subdirectory enumeration. Errors are scoped to the single folder that raised
        // them, and an explicit stack keeps deep trees from overflowing the call stack.
        private static List<string> SafeEnumerateDirectoriesRecursive(string root, Func<bool> shouldInterrupt = null, Func<string, bool> shouldSkip = null)
        {
            var result = new List<string>();
            var stack = new Stack<string>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                // Checked before the folder is opened so a request arrives between folders rather
                // than after every folder under this root has been read.
                if (shouldInterrupt != null && shouldInterrupt())
                    break;

                string current = stack.Pop();
                // The skip check runs again when a folder is popped, so a path marked unreachable
                // or excluded after it was pushed is not opened.
                if (shouldSkip != null && shouldSkip(current))
                    continue;

                string[] children;
                try
                {
                    children = Directory.GetDirectories(current);
                }
                // Access denial is the expected state for "System Volume Information" and "Recovery"
                // (admin only) and must not surface as a classifier error.
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                catch (PathTooLongException)
                {
                    continue;
                }
                // expected when a real directory raced a rename/delete between its parent's read and
                // this one
                catch (DirectoryNotFoundException)
                {
                    continue;
                }
                catch (IOException ex)
                {
                    Prinotix.Proxy.Logging.Instance.Warn($"Failed to enumerate '{current}': {ex.Message}");
                    continue;
                }

                foreach (string child in children)
                {
                    // Protected system folders are never descended into.
                    if (IsSystemProtectedDirectory(child))
                        continue;

                    if (shouldSkip != null && shouldSkip(child))
                        continue;

                    result.Add(child);
                    stack.Push(child);
                }
            }

            return result;
        }

        // OS-protected folders that every volume root already contains. They hold only such a
        // combination of attributes on pristine installs, so matching on attributes alone cannot
        // flag normal user content.
        private static bool IsSystemProtectedDirectory(string directory)
        {
            FileAttributes attributes;
            try
            {
                attributes = File.GetAttributes(directory);
            }
            catch (Exception)
            {
                // Vanished or unreadable: handled deterministically by the enumeration itself.
                return false;
            }

            // Folders under the temp directory are skipped as well.
            bool hiddenSystem = (attributes & (FileAttributes.Hidden | FileAttributes.System)) == (FileAttributes.Hidden | FileAttributes.System);
            // Only the prefix is compared, so any path under the temp path is treated as
            // protected, whatever its attributes.
            if (!hiddenSystem)
                hiddenSystem = directory.StartsWith(Path.GetTempPath(), StringComparison.OrdinalIgnoreCase);

            // When only one of Hidden or System is set, the folder counts only when it sits
            // directly under the volume root and its name is in SystemRootDirectoryNames.
            if (!hiddenSystem && (attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0)
            {
                // A drive-root folder with only one of the attributes counts when it is one of the
                // known system folder names.
                string trimmed = directory.TrimEnd(Path.DirectorySeparatorChar);
                string parent = Path.GetDirectoryName(trimmed);
                hiddenSystem = parent != null
                    && string.Equals(
                        parent.TrimEnd(Path.DirectorySeparatorChar),
                        Path.GetPathRoot(trimmed)?.TrimEnd(Path.DirectorySeparatorChar),
                        StringComparison.OrdinalIgnoreCase)
                    && SystemRootDirectoryNames.Contains(Path.GetFileName(trimmed));
            }

            if (hiddenSystem)
                Prinotix.Proxy.Logging.Instance.Debug($"Skipping system directory ({attributes}): {directory}");
            return hiddenSystem;
        }

        private static bool IsSkippableDirectoryError(Exception ex)
        {
            return ex is UnauthorizedAccessException || ex is IOException || ex is System.Security.SecurityException;
        }
    }
}
