/*
 * Removes rows that still point at deleted filedata and keeps folder paths and search indexes in
 * step after renames. RemoveFiledataOrphansCore first clears broken AI preview links. It then
 * scans each dependent table by id range: one thread finds orphan ids and a pool of worker threads
 * deletes them in chunks, and all of them share a bounded queue, a stop token and a failure flag.
 * The rename helpers read or match old paths before they overwrite them, because the later
 * statements depend on finding rows by their old values. Every method goes through the shared
 * DbConnector.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Prinotix.Proxy;
using VelroRen.Core.Contracts;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;

namespace VelroRen.Core.Services
{
    public abstract partial class DbService : IDisposable
    {
        /// <summary>
        /// Returns false only when a step fails; cancellation returns true. removed grows by the
        /// broken preview links that were cleared and by the embedding rows that were deleted.
        /// removedEmbeddingIds collects the filedata ids whose embedding rows were deleted.
        /// </summary>
        private bool RemoveFiledataOrphansCore(Func<bool> isCancelled, Action<int> reportPercent, List<long> removedEmbeddingIds, ref long removed)
        {
            // Preview links are cleared before the table steps, and a failure there stops the
            // whole cleanup.
            if (!ClearBrokenPreviewLinks(isCancelled, ref removed))
            {
                return false;
            }

            // stepTables and columns are parallel arrays with one entry per step. The file table
            // appears twice, once checked on FileDataId and once on ParentFileId.
            var stepTables = new[]
            {
                Tables.filedata_embedding,
                Tables.imageColors,
                Tables.file,
                Tables.file,
            };
            var columns = new[]
            {
                Column.FileDataId,
                Column.FileDataId,
                Column.FileDataId,
                Column.ParentFileId,
            };
            // Keeps the MySQL swap from running again at the second file step (ParentFileId) after
            // a swap result that fell through.
            var canSwapFiledataOrphans = false;

            for (var step = 0; step < stepTables.Length; step++)
            {
                // A cancelled run still counts as success, so the caller can tell cancellation
                // apart from a failure.
                if (isCancelled?.Invoke() == true)
                {
                    return true;
                }

                // Copies the loop variable so the progress lambda keeps this step's index. Overall
                // percent = 100 × (step + stepProgress) / 4. For example, step 1 at half done
                // gives 100 × 1.5 / 4 = 37.
                var currentStep = step;
                Action<double> reportStepProgress = stepProgress =>
                    reportPercent?.Invoke((int)(100.0 * (currentStep + stepProgress) / stepTables.Length));
                // The MySQL swap is tried once, at the first file step. If it reports
                // Completed or Stopped, it has already covered the remaining steps, so the method
                // returns. Any other result falls through to the per-table deletion below.
                if (stepTables[step] == Tables.file && !canSwapFiledataOrphans && DbConnector is Connectors.MySqlConnector mySqlConnector)
                {
                    canSwapFiledataOrphans = true;
                    var remainingSteps = stepTables.Length - step;
                    // The swap covers all remaining steps, so its 0..1 progress is stretched over
                    // them. At step 2, remainingSteps is 2, and swap progress 0.5 reports
                    // stepProgress 1.0, which is 100 × (2 + 1) / 4 = 75%.
                    Action<double> reportSwapProgress = progress => reportStepProgress(progress * remainingSteps);
                    var result = mySqlConnector.TryRemoveFileOrphansBySwap(isCancelled,
                        reportSwapProgress,
                        500000L,
                        2000000L,
                        2,
                        null);
                    if (result == Connectors.MySqlConnector.OrphanSwapResult.Completed || result == Connectors.MySqlConnector.OrphanSwapResult.Cancelled)
                    {
                        return true;
                    }
                }

                // Reached for non-file steps, for non-MySQL connectors, and when the swap ended
                // with neither Completed nor Cancelled.
                if (!RemoveOrphansFromTable(
                    stepTables[step],
                    columns[step],
                    isCancelled,
                    reportStepProgress,
                    removedEmbeddingIds,
                    ref removed))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets AIPreviewID to NULL on filedata rows whose preview row no longer exists. It returns
        /// false only when the lookup or an update fails. removed counts the links in each
        /// successful batch, not the rows the database reports.
        /// </summary>
        private bool ClearBrokenPreviewLinks(Func<bool> isCancelled, ref long removed)
        {
            if (isCancelled?.Invoke() == true)
            {
                return true;
            }

            // Owner and preview id pairs are all loaded into memory first, and then reset in
            // batches of filesSplitSize.
            var links = new List<KeyValuePair<long, long>>();
            // The self-join keeps owners whose AIPreviewID points at no existing filedata row.
            if (!TryGetTable($"SELECT owner.{Column.ID} AS OwnerId, owner.{Column.AIPreviewID} AS PreviewId " +
                             $"FROM {Tables.filedata} owner " +
                             $"LEFT JOIN {Tables.filedata} preview ON preview.{Column.ID} = owner.{Column.AIPreviewID} " +
                             $"WHERE owner.{Column.AIPreviewID} IS NOT NULL AND preview.{Column.ID} IS NULL;",
                    out var linkTable))
            {
                return false;
            }

            using (linkTable)
            {
                foreach (DataRow row in linkTable.Rows)
                {
                    // Skips rows with a NULL id so that Convert.ToInt64 never gets DBNull.
                    if (row["OwnerId"] != DBNull.Value && row["PreviewId"] != DBNull.Value)
                    {
                        links.Add(new KeyValuePair<long, long>(Convert.ToInt64(row["OwnerId"]), Convert.ToInt64(row["PreviewId"])));
                    }
                }
            }

            for (var offset = 0; offset < links.Count; offset += filesSplitSize)
            {
                if (isCancelled?.Invoke() == true)
                {
                    return true;
                }

                // Skip/Take walks the list again for each batch. Batches are consecutive, so with
                // filesSplitSize 500 and 1200 links they hold 500, 500 and 200 links.
                var linkBatch = links.Skip(offset).Take(filesSplitSize).ToList();
                var ownerIds = string.Join(",", linkBatch.Select(link => link.Key));
                // Owners are reset only while they still point at one of this batch's missing
                // previews. A link that was changed after the lookup is left alone. Distinct keeps
                // repeated preview ids out of the IN list.
                var previewIds = string.Join(",", linkBatch.Select(link => link.Value).Distinct());
                bool updateResult;
                using (DbConnector.BeginMaintenance())
                {
                    updateResult = DbConnector.UpdateTable($"UPDATE {Tables.filedata} SET {Column.AIPreviewID} = NULL " +
                                                           $"WHERE {Column.ID} IN ({ownerIds}) AND {Column.AIPreviewID} IN ({previewIds});",
                                                           null, true, 600);
                }

                // Batches that were already applied stay applied; the method stops at the first
                // failed batch.
                if (!updateResult)
                {
                    Logging.Instance.Warn("RemoveFiledataOrphans: AIPreviewID reset failed, cleanup stopped: " + DbConnector.LastError?.Message);
                    return false;
                }

                removed += linkBatch.Count;
            }

            return true;
        }

        /// <summary>
        /// Deletes the rows of table whose column value has no matching filedata row. It scans the
        /// column's id range in windows and passes chunks of ids through a bounded queue to worker
        /// threads. Returns false if the range lookup, any window query or any chunk delete fails.
        /// </summary>
        private bool RemoveOrphansFromTable(Tables table,
            Column column,
            Func<bool> isCancelled,
            Action<double> reportStepProgress,
            List<long> removedEmbeddingIds,
            ref long removed)
        {
            // With an empty table the range is 0..-1, so the scan loop below never runs and the
            // method succeeds.
            if (!TryGetIdRange(table, column, out var minId, out var maxId))
            {
                return false;
            }

            // Chunk size is the number of ids in one DELETE ... IN list. It is smaller for
            // imageColors and file.
            var chunkSize = table == Tables.imageColors ? 100
                : table == Tables.file ? 200
                : filesSplitSize;
            // Only the MySQL connector gets several workers. Other connectors use one worker, and
            // each delete runs inside a maintenance scope.
            var parallel = DbConnector is Connectors.MySqlConnector;
            var workerCount = parallel ? OrphanDeleteWorkers : 1;
            var stopwatch = Stopwatch.StartNew();
            var resultSync = new object();
            long deletedRows = 0L, deletedEmbeddings = 0L;
            var failed = 0;

            // Capacity workerCount × 2 holds the scanner back: Add blocks once that many chunks
            // are waiting, so ids are not loaded much faster than they are deleted.
            using (var queue = new BlockingCollection<List<long>>(workerCount * 2))
            using (var stop = new CancellationTokenSource())
            {
                // Lets the delete retry wait end on either the shared stop token or the caller's
                // cancel callback.
                Func<bool> shouldStop = () => stop.IsCancellationRequested || (isCancelled?.Invoke() ?? false);
                ThreadStart consume = () =>
                {
                    try
                    {
                        // When stop is cancelled, the enumeration throws
                        // OperationCanceledException, and the empty catch below turns that into a
                        // quiet exit. Chunks still queued are then dropped.
                        foreach (var ids in queue.GetConsumingEnumerable(stop.Token))
                        {
                            // Caller cancellation cancels stop for every thread. failed stays 0,
                            // so the method still returns true.
                            if (isCancelled?.Invoke() ?? false)
                            {
                                stop.Cancel();
                                return;
                            }

                            // In parallel mode no maintenance scope is opened per delete.
                            var deleteResult = DeleteOrphanChunk(table, column, ids,
                                                                 useMaintenanceScope: !parallel,
                                                                 shouldStop,
                                                                 stop.Token.WaitHandle,
                                                                 out var deleted);
                            // Stopped means cancellation happened during a retry wait. It is not a
                            // failure.
                            if (deleteResult == OrphanChunkResult.Stopped)
                            {
                                stop.Cancel();
                                return;
                            }
                            if (deleteResult == OrphanChunkResult.Failed)
                            {
                                Interlocked.Exchange(ref failed, 1);
                                stop.Cancel();
                                return;
                            }

                            // Totals and removedEmbeddingIds are written by several threads, so
                            // every update takes resultSync.
                            lock (resultSync)
                            {
                                deletedRows += deleted;
                                if (table == Tables.filedata_embedding)
                                {
                                    // Adds the ids sent in the DELETE, not a count of deleted
                                    // rows. An id with several embedding rows counts once toward
                                    // deletedEmbeddings.
                                    removedEmbeddingIds.AddRange(ids);
                                    deletedEmbeddings += ids.Count;
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception ex)
                    {
                        Logging.Instance.Error(ex, $"RemoveFiledataOrphans: {table}.{column} worker failed", null);
                        Interlocked.Exchange(ref failed, 1);
                        stop.Cancel();
                    }
                };
                // Threads start before the scan so that deletes overlap with the window queries.
                var consumers = new List<Thread>(workerCount);
                for (var worker = 0; worker < workerCount; worker++)
                {
                    var thread = new Thread(consume) { IsBackground = true, Name = $"OrphanCleanup-{worker}" };
                    thread.Start();
                    consumers.Add(thread);
                }

                try
                {
                    // Windows are inclusive. With minId 1, maxId 250000 and a range size of
                    // 100000, the windows are 1–100000, 100001–200000 and 200001–250000. The loop
                    // ends early once any thread cancels stop.
                    for (var start = minId; start <= maxId && !stop.IsCancellationRequested; start += OrphanCleanupRangeSize)
                    {
                        if (isCancelled?.Invoke() ?? false)
                        {
                            stop.Cancel();
                            break;
                        }

                        long end = Math.Min(maxId, start + OrphanCleanupRangeSize - 1);
                        // The LEFT JOIN with a null filedata id keeps only values whose filedata
                        // row is gone. DISTINCT lets each value appear once even when many rows
                        // share it.
                        if (!TrySelectIds(
                            $"SELECT DISTINCT {table}.{column} FROM {table} " +
                            $"LEFT JOIN {Tables.filedata} ON {Tables.filedata}.{Column.ID} = {table}.{column} " +
                            $"WHERE {table}.{column} BETWEEN {start} AND {end} AND {Tables.filedata}.{Column.ID} IS NULL;",
                            column,
                            out var ids))
                        {
                            Interlocked.Exchange(ref failed, 1);
                            stop.Cancel();
                            break;
                        }

                        // Splits the window's orphan ids into chunks. For example, 450 ids with
                        // chunkSize 200 give chunks of 200, 200 and 50. Add throws
                        // OperationCanceledException if stop is cancelled while it waits for
                        // space.
                        for (var i = 0; i < ids.Count; i += chunkSize)
                        {
                            queue.Add(ids.GetRange(i, Math.Min(chunkSize, ids.Count - i)), stop.Token);
                        }

                        // Progress is the share of the id range scanned so far, not of the rows
                        // deleted. In the example above, after the second window it is 200000 /
                        // 250000 = 0.8.
                        reportStepProgress((double)(end - minId + 1) / (maxId - minId + 1));
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, $"RemoveFiledataOrphans: {table}.{column} scan failed", null);
                    Interlocked.Exchange(ref failed, 1);
                    stop.Cancel();
                }
                finally
                {
                    // CompleteAdding lets the workers finish their loops once the queue is empty.
                    // Joining every worker before the using block disposes the queue and token
                    // keeps them from touching disposed objects.
                    queue.CompleteAdding();
                    foreach (var consumer in consumers)
                    {
                        consumer.Join();
                    }
                }
            }

            // Only embedding deletions are added to removed. Rows deleted from imageColors and
            // file are only logged.
            removed += deletedEmbeddings;
            // The 0.001-second floor keeps the rows-per-second figure from dividing by zero.
            var seconds = Math.Max(stopwatch.Elapsed.TotalSeconds, 0.001);
            Logging.Instance.Info($"RemoveFiledataOrphans: {table}.{column}: deleted={deletedRows} rows, " +
                                  $"{seconds:F1}s, {deletedRows / seconds:F0} rows/s, workers={workerCount}");
            // Volatile.Read sees the flag that the worker threads set through
            // Interlocked.Exchange.
            return Volatile.Read(ref failed) == 0;
        }

        /// <summary>
        /// Runs one DELETE for the chunk and retries it only on transient lock errors, up to
        /// OrphanDeleteRetries retries after the first attempt. A null maintenance scope is allowed
        /// by using and is simply not disposed.
        /// </summary>
        private OrphanChunkResult DeleteOrphanChunk(Tables table, Column column, List<long> chunk, bool useMaintenanceScope, Func<bool> shouldStop, WaitHandle stopSignal, out int affectedRows)
        {
            var query = $"DELETE FROM {table} WHERE {column} IN ({string.Join(",", chunk)});";
            for (var retry = 0;; retry++)
            {
                SQLAbsConnector.UpdateTableData result;
                using (useMaintenanceScope ? DbConnector.BeginMaintenance() : null)
                {
                    result = DbConnector.UpdateTable(new List<string> { query }, null, true, 600);
                }

                if (result.IsSuccess)
                {
                    affectedRows = result.AffectedRows;
                    return OrphanChunkResult.Deleted;
                }
                // Non-transient errors fail at once. Lock errors fail once the retry count is used
                // up.
                if (retry >= OrphanDeleteRetries || !DbConnector.IsTransientLockError(result.Error))
                {
                    Logging.Instance.Warn($"RemoveFiledataOrphans: {table}.{column} delete failed, cleanup stopped: {result.Error?.Message}");
                    affectedRows = 0;
                    return OrphanChunkResult.Failed;
                }

                // Backs off 200, 400, 600 ms and so on for retries 0, 1, 2. The wait ends early if
                // stopSignal is set. shouldStop is checked before and after the wait so that
                // caller cancellation is seen without a full delay.
                if (shouldStop() || stopSignal.WaitOne(200 * (retry + 1)) || shouldStop())
                {
                    affectedRows = 0;
                    return OrphanChunkResult.Stopped;
                }
            }
        }

        /// <summary>
        /// Returns false only if the query fails. A table with no non-NULL values keeps the
        /// defaults 0 and -1, which gives an empty range.
        /// </summary>
        private bool TryGetIdRange(Tables table, Column column, out long minId, out long maxId)
        {
            minId = 0L;
            maxId = -1L;
            if (!TryGetTable(
                $"SELECT MIN({column}) AS MinId, MAX({column}) AS MaxId FROM {table} WHERE {column} IS NOT NULL;",
                out var rangeTable))
            {
                return false;
            }

            using (rangeTable)
            {
                if (rangeTable.Rows.Count == 0)
                {
                    return true;
                }

                var row = rangeTable.Rows[0];
                if (row["MinId"] == DBNull.Value || row["MaxId"] == DBNull.Value)
                {
                    return true;
                }

                minId = Convert.ToInt64(row["MinId"]);
                maxId = Convert.ToInt64(row["MaxId"]);
                return true;
            }
        }

        /// <summary>
        /// Deletes file, matrenderimage and material rows that refer to the given materialdata ids.
        /// It sends them as one statement list and does not check the result. An empty input runs
        /// nothing.
        /// </summary>
        private void RemoveMaterialdataCascades(IEnumerable<long> materialdataIds)
        {
            var ids = materialdataIds.ToList();
            if (ids.Count == 0)
            {
                return;
            }

            var joinedIds = string.Join(",", ids);
            List<string> cascadeStatements = new List<string>
            {
                $"DELETE FROM {Tables.file} WHERE {Column.ParentMaterialId} IN ({joinedIds});",
                $"DELETE FROM {Tables.matrenderimage}           WHERE {Column.MaterialDataId} IN ({joinedIds});",
                $"DELETE FROM {Tables.material}       WHERE {Column.ParentMaterialId} IN ({joinedIds}) OR {Column.MaterialDataId} IN ({joinedIds});",

            };

            DbConnector.UpdateTable(cascadeStatements, null, false, -1);
        }

        /// <summary>
        /// Sets the path of the directorydata row linked to directory targetId, then rewrites the
        /// search index of that folder and everything below it. Ids of zero or less are ignored.
        /// </summary>
        private void RenameVirtualNode(long targetId, string newPath)
        {
            if (targetId <= 0)
            {
                return;
            }

            var oldPathLookupQuery = $"SELECT {Tables.directorydata}.{Column.Path} " +
                                     $"FROM {Tables.directory} " +
                                     $"JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID} = {Tables.directory}.{Column.DirectoryDataId} " +
                                     $"WHERE {Tables.directory}.{Column.ID} = {targetId} LIMIT 1";
            // The old path must be read before the UPDATE, because afterwards only the new path is
            // stored.
            string oldPath = null;
            using (var oldPathTable = DbConnector.GetTable(oldPathLookupQuery))
            {
                if (oldPathTable?.Rows.Count > 0)
                {
                    oldPath = oldPathTable.Rows[0].Field<string>(Column.Path);
                }
            }

            var updateQuery = $"UPDATE {Tables.directorydata} SET {Column.Path}=@{Column.Path}" +
                              $" WHERE {Tables.directorydata}.{Column.ID}=" +
                              $"(SELECT {Column.DirectoryDataId} FROM {Tables.directory} WHERE {Tables.directory}" +
                              $".{Column.ID}={targetId} LIMIT 1);";

            var parameters = new List<DbParameter>
            {
                DbConnector.GetDbParameter($"@{Column.Path}", newPath)
            };
            // The new path goes in as a parameter. targetId is a long and is put into the SQL text
            // directly.
            DbConnector.UpdateTable(updateQuery, parameters, true, -1);

            // If no old path was found (missing row or blank path), the search index is left as it
            // is.
            if (!string.IsNullOrWhiteSpace(oldPath))
            {
                UpdateBranchSearchIndex(targetId, oldPath, newPath);
            }
        }

        /// <summary>
        /// Replaces every occurrence of the old path's search token with the new one in SearchIndex
        /// for targetId and all of its descendants through ParentId. REPLACE changes only the
        /// matching substring and keeps the rest of each index.
        /// </summary>
        private void UpdateBranchSearchIndex(long targetId, string oldName, string newPath)
        {
            var oldToken = BuildSearchIndex(oldName, null);
            var newToken = BuildSearchIndex(newPath, null);
            var parameters = new List<DbParameter>
            {
                DbConnector.GetDbParameter("@oldToken", oldToken),
                DbConnector.GetDbParameter("@newToken", newToken)
            };

            if (DbConnector is Connectors.MySqlConnector)
            {
                // MySQL materializes the descendant set once into a temporary table.
                var tempTable = $"tmp_descendants_{targetId}";
                // The recursive set includes targetId itself and every folder under it through
                // ParentId.
                var materializeDescendants = $"CREATE TEMPORARY TABLE {tempTable} AS " +
                                             "WITH RECURSIVE descendants AS ( " +
                                             $"  SELECT {Tables.directory}.{Column.ID} " +
                                             $"  FROM {Tables.directory} " +
                                             $"  WHERE {Tables.directory}.{Column.ID} = {targetId} " +
                                             "  UNION ALL " +
                                             $"  SELECT {Tables.directory}.{Column.ID} " +
                                             $"  FROM {Tables.directory} " +
                                             $"  JOIN descendants ON {Tables.directory}.{Column.ParentId} = descendants.{Column.ID} " +
                                             ") " +
                                             $"SELECT {Column.ID} FROM descendants;";
                var query = $"UPDATE {Tables.directory} SET {Column.SearchIndex} = REPLACE({Column.SearchIndex}, @oldToken, @newToken) " +
                            $"WHERE {Tables.directory}.{Column.ID} IN (SELECT {Column.ID} FROM {tempTable});";
                var dropTemp = $"DROP TEMPORARY TABLE IF EXISTS {tempTable};";
                // The three statements share one parameter list; only the UPDATE uses the tokens.
                var commands = new List<string> { materializeDescendants, query, dropTemp };
                DbConnector.UpdateTable(commands, parameters, true, -1);
                return;
            }

            // Other connectors run the recursive CTE and the UPDATE as one statement.
            var directQuery = "WITH RECURSIVE descendants AS ( " +
                              $"  SELECT {Tables.directory}.{Column.ID} " +
                              $"  FROM {Tables.directory} " +
                              $"  WHERE {Tables.directory}.{Column.ID} = {targetId} " +
                              "  UNION ALL " +
                              $"  SELECT {Tables.directory}.{Column.ID} " +
                              $"  FROM {Tables.directory} " +
                              $"  JOIN descendants ON {Tables.directory}.{Column.ParentId} = descendants.{Column.ID} " +
                              ") " +
                              $"UPDATE {Tables.directory} SET {Column.SearchIndex} = REPLACE({Column.SearchIndex}, @oldToken, @newToken) " +
                              $"WHERE {Tables.directory}.{Column.ID} IN (SELECT {Column.ID} FROM descendants);";
            DbConnector.UpdateTable(directQuery, parameters, true, -1);
        }

        /// <summary>
        /// Moves stored paths from oldPath to newPath in directorydata and filedata, and changes
        /// the matching search tokens in directory. It matches paths that start with the normalized
        /// old prefix and paths equal to the old path without its trailing separator.
        /// </summary>
        private void RenameSystemFolder(string newPath, string oldPath)
        {
            var oldPathExtended = NormalizeDir(oldPath);
            var newPathNoSuffix = RemoveLastSeparator(newPath);
            // Caps each UPDATE in the first pass.
            const int BulkUpdateLimit = 100;

            var updateFolderHierarchyCommand = $"UPDATE {Tables.directorydata} SET {Column.Path}=REPLACE({Column.Path}, @fixOld{Column.Path}, @fixNew{Column.Path}) " +
                                               $"WHERE {Column.Path} LIKE @fixOldExtended{Column.Path} ESCAPE '|' OR {Column.Path} LIKE @fixOld{Column.Path} ESCAPE '|'" +
                                               $" LIMIT {BulkUpdateLimit};";

            var updateFilesCommand = $"UPDATE {Tables.filedata} SET {Column.Path}=REPLACE({Column.Path}, @fixOld{Column.Path}, @fixNew{Column.Path}) " +
                                     $"WHERE {Column.Path} LIKE @fixOldExtended{Column.Path} ESCAPE '|' OR {Column.Path} LIKE @fixOld{Column.Path} ESCAPE '|'" +
                                     $" LIMIT {BulkUpdateLimit};";

            // Tokens are built from the paths without a trailing separator, the same form as the
            // stored exact-match path.
            var oldToken = BuildSearchIndex(RemoveLastSeparator(oldPath), null);
            var newToken = BuildSearchIndex(newPathNoSuffix, null);
            var updateHierarchyIndexCommand = $"UPDATE {Tables.directory} SET {Column.SearchIndex} = REPLACE({Column.SearchIndex}, @fixOldToken, @fixNewToken) " +
                                              $"WHERE {Column.SearchIndex} LIKE @fixOldTokenPattern " +
                                              $"AND {Tables.directory}.{Column.DirectoryDataId} IN (" +
                                              $"  SELECT {Tables.directorydata}.{Column.ID} FROM {Tables.directorydata} " +
                                              $"  WHERE {Tables.directorydata}.{Column.Path} LIKE @fixOldExtended{Column.Path} ESCAPE '|' " +
                                              $"  OR {Tables.directorydata}.{Column.Path} LIKE @fixOld{Column.Path} ESCAPE '|'" +
                                              $") LIMIT {BulkUpdateLimit};";

            // The index update goes first: its subquery finds the folders by their old paths.
            List<string> commands = new List<string>
            {
                updateHierarchyIndexCommand,
                updateFolderHierarchyCommand,
                updateFilesCommand,
            };

            // Each UPDATE is limited; if the limit was reached, the statements run again without it.
            List<DbParameter> parameters = new List<DbParameter>
            {
                DbConnector.GetDbParameter($"@fixNew{Column.Path}", newPathNoSuffix),
                DbConnector.GetDbParameter($"@fixOldExtended{Column.Path}", $"{oldPathExtended}%"),
                DbConnector.GetDbParameter($"@fixOld{Column.Path}", RemoveLastSeparator(oldPath)),
                DbConnector.GetDbParameter("@fixOldToken", oldToken),
                DbConnector.GetDbParameter("@fixOldTokenPattern", $"%{oldToken}%"),
                DbConnector.GetDbParameter("@fixNewToken", newToken),
            };
            // AffectedRows is compared with the cap. A first pass that stays under 100 is taken as
            // complete, and the method returns without another call.
            var updateResult = DbConnector.UpdateTable(commands, parameters, true, -1);
            if (updateResult.IsSuccess && updateResult.AffectedRows >= BulkUpdateLimit)
            {
                for (var i = 0; i < commands.Count; i++)
                {
                    // Takes the LIMIT text out of each command so the second run updates every
                    // remaining matching row. The parameters stay the same.
                    commands[i] = commands[i].Replace($" LIMIT {BulkUpdateLimit}", string.Empty);
                }
                DbConnector.UpdateTable(commands, parameters, true, -1);
            }
        }

        /// <summary>
        /// Finds filedata paths under directory that are stored on more than one row and passes
        /// them to MakeFilesUnique. A failed query or no duplicates ends the method without any
        /// changes.
        /// </summary>
        private void MakeFilesUniqueUnder(string directory)
        {
            var dirExtended = NormalizeDir(directory);
            // Finds paths under the directory that are stored on more than one filedata row.
            var duplicatePathsQuery = $"SELECT {Tables.filedata}.{Column.Path} FROM {Tables.filedata} " +
                                      $"WHERE {Tables.filedata}.{Column.Path} LIKE @prefix{Column.Path} ESCAPE '|' " +
                                      $"GROUP BY {Tables.filedata}.{Column.Path} " +
                                      $"HAVING COUNT({Tables.filedata}.{Column.ID}) > 1";
            // The directory prefix is escaped for LIKE with '|' as the escape character, so %, _
            // and | in folder names match literally.
            var parameters = new List<DbParameter>
            {
                DbConnector.GetDbParameter($"@prefix{Column.Path}", $"{EscapeLike(dirExtended)}%")
            };

            var duplicatePaths = new List<string>();
            using (var duplicateTable = DbConnector.GetTable(duplicatePathsQuery, parameters))
            {
                if (duplicateTable == null)
                {
                    return;
                }

                foreach (DataRow row in duplicateTable.Rows)
                {
                    var path = row.Field<string>(Column.Path);
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        duplicatePaths.Add(path);
                    }
                }
            }

            if (duplicatePaths.Count == 0)
            {
                return;
            }

            Logging.Instance.Info($"[Rename] folder '{directory}': merging {duplicatePaths.Count} duplicate filedata paths");
            MakeFilesUnique(duplicatePaths);
        }

        /// <summary>
        /// Escapes the '|' character first, so the escapes added next are not doubled. For example,
        /// "a_b%|c" becomes "a_b%||c", then "a_b|%||c", then "a|_b|%||c". A null or empty value is
        /// returned as it is.
        /// </summary>
        private static string EscapeLike(string value)
        {
            return string.IsNullOrEmpty(value)
                ? value
                : value.Replace("|", "||").Replace("%", "|%").Replace("_", "|_");
        }
    }
}
