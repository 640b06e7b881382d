/*
 * Handles MaxScript requests to reorder gallery previews in the database, attach preview files to
 * parent files, drop materials onto a list item, and queue small material previews for upscaling.
 * Sorting first removes excluded shortcuts on a background task while a simulated progress bar
 * runs, then pages through gallery groups with SetGalleryNewSorting, rewriting ListIndex values,
 * then updates the cache and refreshes the list. Attaching resolves parent and preview ids in
 * batches, adds missing files, writes the shortcut links, can remove links to replaced previews,
 * and then refreshes the affected list items. For upscaling, the hook copies the image and
 * marshals to the UI thread, and EnqueueGalleryUpscaleCore filters the item and queues it, with
 * the UpscaleRequested flag blocking a second request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.Manager.Assets.AssignPreviews;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using static Prinotix.MaxOps.Scene;
using Prinotix.Proxy;
using Prinotix.Thumbnail;
using Prinotix.Thumbnail.InteractiveRender;
using VelroRen.Core.Helpers;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using Column = VelroRen.Core.Types.Column;

namespace Prinotix.Manager;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Localization.Properties;
using ProgressBar = System.Windows.Forms.ProgressBar;
using Tables = VelroRen.Core.Types.Tables;

/// <summary>
/// Gallery sorting, preview attachment and material preview upscaling for the 3ds Max Explorer main form.
/// </summary>
public sealed partial class MainForm : MainFormBase
{
    /// <summary>
    /// Runs three stages in order: exclusion removal, re-sorting, then a cache update and list
    /// refresh. A request with no exclusions and no sorting patterns, or a selection-only request
    /// with no items, returns before any database work.
    /// </summary>
    private void MaxScript_SortGalleryDatabase(object sender, SortGalleryEventArgs e)
    {
        if (e.SelectionOnly)
        {
            if (e.ProcessItems == null || !e.ProcessItems.Any())
            {
                return;
            }
        }

        if (!e.Exclusions.Any() && !e.SortingHigh.Any() && !e.SortingLow.Any())
        {
            return;
        }

        var category = this.CurrentCategoryInfo.TreeView.Type;
        var dbService = this.PluginContext.DataBase.GetDbService();
        // Materials group their gallery rows by ParentMaterialId and every other category by
        // ParentFileId, and every query below uses this choice.
        var parentColumn = category == AssetCategory.Materials ? Column.ParentMaterialId : Column.ParentFileId;
        if (e.Exclusions.Any())
        {
            var exclusions = e.Exclusions.ToList();
            // Outside selection mode null is passed instead of the item list, so the mask is
            // applied with the category alone.
            var processIds = e.SelectionOnly ? e.ProcessItems : null;
            // The removal runs on a worker task while this thread waits and pumps messages, so the
            // bar keeps moving during a long delete.
            RunWithFakeProgress(e.ProgressBar, () =>
            {
                this.PluginContext.DataBase.RemoveGalleryShortCutsByMask(exclusions, processIds, category);
            });
        }

        if (e.SortingHigh.Any() || e.SortingLow.Any())
        {
            IEnumerable<long> parentIds = null;
            string condition = null;
            if (e.SelectionOnly)
            {
                // For materials, the selected ids are first translated with GetMaterialDataID
                // before they are used as parent ids. Items of other categories are already parent
                // ids.
                parentIds = category == AssetCategory.Materials
                    ? dbService.GetMaterialDataID(e.ProcessItems)
                    : e.ProcessItems;
            }
            else
            {
                // Without a selection, no id list is built, and a category condition limits the
                // groups instead.
                condition = dbService.GetGalleryParentCondition(parentColumn, TreeDataBase.ConvertToDbCategory(category));
            }

            // In selection mode parentIds has been assigned, so the Any() check only skips the
            // sort when the translation returned no ids.
            if (!e.SelectionOnly || parentIds.Any())
            {
                var sorting = new FilenameComparer(
                    e.SortingHigh.ToArray(),
                    e.SortingLow.ToArray());
                // limit is the row offset of the next page. Each call advances it by 1000 and
                // returns false once a page is empty. With 2500 groups the pages start at 0, 1000,
                // 2000 and 3000, and the empty fourth page ends the loop.
                var limit = 0;
                var hasMore = true;
                while (hasMore)
                {
                    hasMore = this.SetGalleryNewSorting(parentColumn, sorting, ref limit, e.ProgressBar, parentIds, condition);
                }
            }
        }

        // The cache is updated after all database writes and before the list items are refreshed.
        dbService.UpdateCache();

        // A null set means every list item is refreshed. Otherwise only database items whose
        // DbIndex was in the selection are refreshed.
        var processed = e.SelectionOnly ? new HashSet<long>(e.ProcessItems) : null;
        var refreshItems = this.CurrentList.GetAllItems(false)
            .Where(item => processed == null || (item is IDataBaseItem dataBaseItem && processed.Contains(dataBaseItem.DbIndex)))
            .ToList();
        foreach (var item in refreshItems)
        {
            // Clearing the cached count and invalidating the thumbnails of these items drops
            // values that were computed before the reorder.
            item.ItemData.GalleryCount = null;
        }

        this.CurrentList.CacheThread?.InvalidateThumbnails(refreshItems);
        // A list in update mode is refreshed by ending that mode. Otherwise it is only repainted.
        if (this.CurrentList.InUpdateMode)
        {
            this.CurrentList.EndUpdateRefresh(true);
        }
        else
        {
            this.CurrentList.Invalidate();
        }

        e.ProgressBar.Value = 0;
    }

    /// <summary>
    /// Starts the action on the thread pool and waits for it on the calling thread. Every 50 ms it
    /// moves the bar 3% of the remaining distance towards 95% of its range and calls
    /// Application.DoEvents so the form stays responsive. When the task finishes the bar is set to
    /// Maximum, and GetResult rethrows any exception from the action to the caller.
    /// </summary>
    private static void RunWithFakeProgress(ProgressBar progressBar, Action action)
    {
        var task = Task.Run(action);
        // With a null or disposed bar there is no polling loop, and GetResult blocks without
        // pumping messages until the action ends.
        if (progressBar != null && !progressBar.IsDisposed)
        {
            var min = progressBar.Minimum;
            var span = progressBar.Maximum - min;
            // Integer arithmetic truncates the target: a range of 0 to 100 gives 95, and a range
            // of 0 to 10 gives 9.
            var target = min + span * 95 / 100;

            var shown = (double)min;

            progressBar.Value = min;
            while (!((IAsyncResult)task).AsyncWaitHandle.WaitOne(50))
            {
                if (!progressBar.IsDisposed)
                {
                    // The eased value approaches the target but never reaches it. With target 95,
                    // the first tick gives 2.85 (shown as 2) and the second gives about 5.61
                    // (shown as 5).
                    shown += (target - shown) * 0.03;
                    var next = Math.Min(target, (int)shown);
                    // The bar is written and repainted only when the whole-number value changes.
                    if (progressBar.Value != next)
                    {
                        progressBar.Value = next;
                        progressBar.Refresh();
                    }
                }

                Application.DoEvents();
            }

            if (!progressBar.IsDisposed)
            {
                progressBar.Value = progressBar.Maximum;
                progressBar.Refresh();
            }
        }

        try
        {
            task.GetAwaiter().GetResult();
        }
        finally
        {
            // The task has completed by this point, so it can be disposed whether or not GetResult
            // threw.
            task.Dispose();
        }
    }

    /// <summary>
    /// Rewrites the ListIndex of every gallery group whose preview filenames sort differently under
    /// the given comparer. It returns whether more pages may follow.
    /// </summary>
    private bool SetGalleryNewSorting(Column parentColumn, FilenameComparer sorting, ref int limit,
        ProgressBar progressBar, IEnumerable<long> parentIds = null, string parentCondition = null)
    {
        // Each result row is one parent. GROUP_CONCAT joins the ListIndex, ID and FileDataId
        // values of all file rows under that parent.
        var query = $"SELECT {parentColumn}, GROUP_CONCAT({Column.ListIndex}) as {Column.ListIndex}, " +
                    $"GROUP_CONCAT({Column.ID}) as {Column.ID} , " +
                    $"GROUP_CONCAT({Column.FileDataId}) as {Column.FileDataId} ";
        query += $" FROM {Tables.file}";

        // A non-empty id list restricts the groups to those parents. Otherwise any positive parent
        // id qualifies, and the optional condition can narrow it further.
        if (parentIds != null && parentIds.Any())
        {
            query += $" WHERE {parentColumn} IN({string.Join(",", parentIds)})";
        }
        else
        {
            query += $" WHERE {parentColumn} > 0";
        }

        if (!string.IsNullOrEmpty(parentCondition))
        {
            query += " AND " + parentCondition;
        }

        query += $" GROUP BY {parentColumn}";
        // Only parents with at least two gallery rows are returned, because a single preview has
        // nothing to reorder.
        query += $" HAVING COUNT( {parentColumn}) > 1";
        // Ordering by parent keeps the LIMIT offset pages stable across calls, so each group is
        // visited on exactly one page.
        query += $" ORDER BY {parentColumn}";
        query += $"  LIMIT {limit}, {1000}";
        // The offset is advanced before the query runs, so the caller's next call reads the
        // following page of 1000 groups.
        limit = limit + 1000;
        Logging.Instance.Debug(query);
        using (var table = this.PluginContext.DataBase.GetDbService().DbConnector.GetTable(query))
        {
            foreach (DataRow dbRow in table.Rows)
            {
                // SplitIntList returns two id lists for the row. The first is used to look up
                // filedata names, and the second, previewIds, holds the file rows whose ListIndex
                // is written below.
                var galleryIds = SplitIntList(dbRow, out var previewIds);

                var findQuery =
                    $"SELECT {Column.FileName} FROM {Tables.filedata} WHERE {Column.ID} IN({string.Join(",", galleryIds)})";
                // The CASE expression returns the names in the same order as galleryIds. For ids 7
                // and 3 it reads "CASE ID WHEN 7 THEN 1 WHEN 3 THEN 2 END".
                findQuery += $" ORDER BY CASE {Column.ID} ";
                for (var i = 0; i < galleryIds.Count; i++)
                {
                    findQuery += $" WHEN {galleryIds[i]} THEN {i + 1} ";
                }

                findQuery += " END";
                using (var findTable = this.PluginContext.DataBase.GetDbService().DbConnector.GetTable(findQuery))
                {
                    var orderedIds = new List<string>();
                    foreach (DataRow previewRow in findTable.Rows)
                    {
                        orderedIds.Add(previewRow.Field<string>(Column.FileName));
                    }

                    // Groups that resolve to fewer than two names are skipped and do not advance
                    // the progress bar.
                    if (orderedIds.Count > 1)
                    {
                        // The unsorted copy is kept so the new order can be compared with the old
                        // one and mapped back to it.
                        var oldSequence = orderedIds.ToList();
                        orderedIds.Sort(sorting);
                        var sb = new StringBuilder();
                        var i = 0;
                        if (!oldSequence.SequenceEqual(orderedIds))
                        {
                            // Maps each old position to that name's index in the sorted list. An
                            // old order of [b, a, c] sorted to [a, b, c] gives {0:1, 1:0, 2:2}.
                            var arrangeMentMap = new Dictionary<int, int>();
                            for (var j = 0; j < orderedIds.Count; j++)
                            {
                                arrangeMentMap[j] = j;
                            }

                            var currentValue = 0;
                            foreach (var item in oldSequence)
                            {
                                var index = orderedIds.IndexOf(item);
                                arrangeMentMap[currentValue] = index;
                                currentValue++;
                            }

                            currentValue = 0;
                            // The file rows are walked in previewIds order. The n-th row gets
                            // ListIndex = map[n], so in the example above the first row's
                            // ListIndex becomes 1.
                            foreach (var gallery in previewIds)
                            {
                                sb.AppendLine(
                                    $"UPDATE {Tables.file} SET {Column.ListIndex}={arrangeMentMap[currentValue]} WHERE {Column.ID}={gallery};");
                                currentValue++;
                                i += 1;
                            }

                            // When more than 1000 UPDATE statements have been built, they are sent
                            // in one call and the buffer is cleared.
                            if (i > 1000)
                            {
                                this.PluginContext.DataBase.GetDbService().DbConnector.UpdateTable(sb.ToString(), null);
                                sb.Clear();
                            }
                        }

                        // Any statements still in the buffer are executed and logged.
                        if (sb.Length > 0)
                        {
                            this.PluginContext.DataBase.GetDbService().DbConnector.UpdateTable(sb.ToString(), null);
                            Logging.Instance.Debug(sb);
                            sb.Clear();
                        }

                        // The bar wraps to 0 when another step of 2 would pass Maximum. With
                        // Maximum 100 and Value 99, it goes to 0 and then to 2.
                        if (progressBar.Value + 2 > progressBar.Maximum)
                        {
                            progressBar.Value = 0;
                        }

                        progressBar.Value = progressBar.Value + 2;
                    }
                }
            }

            // Any rows on this page mean the caller asks for the next page. The loop stops only
            // after a page comes back empty.
            return table.Rows.Count > 0;
        }
    }

    /// <summary>
    /// BatchData maps each parent file path to its preview paths. The handler fills WrittenFiles,
    /// NewFirstPreviewFiles and Error on the event arguments to report back to the caller.
    /// </summary>
    private void MaxScript_AddToDatabase(object sender, AddToDatabaseEventArgs e)
    {
        if (e.Handled || this.ExplorerFilesList == null || this.ExplorerFilesList.IsDisposed || !e.BatchData.Any())
        {
            return;
        }

        // The event is marked handled before the DemoCatalog check, so a demo catalog node also
        // consumes the request without writing anything.
        e.Handled = true;
        
        var database = this.PluginContext.DataBase;
        var dbService = database.GetDbService();
        
        var parentFilePaths = e.BatchData.Keys.ToList();
        // A preview shared by several parents is added and looked up only once, and paths are
        // compared case-insensitively.
        var allPreviewPaths = e.BatchData.Values.SelectMany(list => list)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (this.ExplorerFilesList.CurrentNode is DemoCatalog)
        {
            return;
        }

        try
        {
            // batch fetch parent file data
            var parentFileData = database.GetFilesItemData(parentFilePaths);

            // Names are matched case-insensitively. Rows with a blank name or an id of 0 or below
            // are not treated as existing.
            var parentFileIdMap = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            var missingFiles = new List<string>();

            foreach (var itemData in parentFileData)
            {
                if (!string.IsNullOrWhiteSpace(itemData.Name) && itemData.Id > 0)
                {
                    parentFileIdMap[itemData.Name] = itemData.Id;
                }
            }

            foreach (var filePath in parentFilePaths)
            {
                if (!parentFileIdMap.ContainsKey(filePath))
                {
                    missingFiles.Add(filePath);
                }
            }

            // Add missing parent files in batch
            if (missingFiles.Count > 0)
            {
                // Only parents with no usable id are added. Their ids are then fetched again so
                // they can join the map.
                dbService.AddFiles(missingFiles);
                database.DbListener?.ResetTime();
                
                var newParentData = database.GetFilesItemData(missingFiles);
                foreach (var itemData in newParentData)
                {
                    if (!string.IsNullOrWhiteSpace(itemData.Name) && itemData.Id > 0)
                    {
                        parentFileIdMap[itemData.Name] = itemData.Id;
                    }
                }
            }
            
            if (allPreviewPaths.Count > 0)
            {
                // Every preview path is passed to AddFiles before the ids are read back in one
                // query.
                dbService.AddFiles(allPreviewPaths);
                database.DbListener?.ResetTime();
            }
            
            var previewFileData = database.GetFilesItemData(allPreviewPaths);

            // build preview file id map
            var previewFileIdMap = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            foreach (var itemData in previewFileData)
            {
                if (!string.IsNullOrWhiteSpace(itemData.Name) && itemData.Id > 0)
                {
                    previewFileIdMap[itemData.Name] = itemData.Id;
                }
            }

            // batch shortcut relationships
            var shortCutDictionary = new Dictionary<long, List<long>>();
            // writtenCounts holds the number of previews resolved for each parent. completeFiles
            // holds only the parents whose previews all resolved, so a parent with 3 paths and 2
            // ids gets a count of 2 and is not complete.
            var writtenCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var completeFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var kvp in e.BatchData)
            {
                var parentPath = kvp.Key;
                var previewPaths = kvp.Value;

                if (!parentFileIdMap.TryGetValue(parentPath, out var parentId))
                {
                    Logging.Instance.Warn("Parent file not found: " + parentPath);
                    continue;
                }

                var previewIds = new List<long>();
                foreach (var previewPath in previewPaths)
                {
                    if (previewFileIdMap.TryGetValue(previewPath, out var previewId))
                    {
                        previewIds.Add(previewId);
                    }
                    else
                    {
                        Logging.Instance.Warn("Preview not found: " + previewPath);
                    }
                }

                // A parent whose previews all failed to resolve gets no shortcut entry and no
                // count.
                if (previewIds.Count > 0)
                {
                    shortCutDictionary[parentId] = previewIds;
                    writtenCounts[parentPath] = previewIds.Count;
                    if (previewIds.Count == previewPaths.Count)
                    {
                        completeFiles.Add(parentPath);
                    }
                }
            }

            // batch add shortcuts
            if (shortCutDictionary.Count > 0)
            {
                var insertAtFirst = e.InsertAtFirst;
                var hitParents = new HashSet<long>();
                // hitParents is filled during the write. Its parents are reported in
                // NewFirstPreviewFiles even when the write then reports failure.
                var success = dbService.AddAttachShortCutsByIds(shortCutDictionary, insertAtFirst, hitParents);

                foreach (var kv in writtenCounts)
                {
                    if (parentFileIdMap.TryGetValue(kv.Key, out var parentId) && hitParents.Contains(parentId))
                    {
                        e.NewFirstPreviewFiles.Add(kv.Key);
                    }
                }

                // A failed write throws with the connector's last error. The catch below stores
                // that error, so WrittenFiles is not filled and no removal or UI refresh runs.
                if (!success)
                {
                    var dbError = dbService.DbConnector?.LastError;
                    throw new InvalidOperationException(
                        dbError?.Message ?? "Failed to write gallery links", dbError);
                }

                foreach (var kv in writtenCounts)
                {
                    e.WrittenFiles[kv.Key] = kv.Value;
                }

                // Links are removed only for complete parents, so a partly failed batch never
                // removes old previews.
                if (e.ReplaceGalleryFolders.Count > 0)
                {
                    foreach (var path in RemoveReplacedGalleryLinks(dbService, e, parentFileIdMap, completeFiles))
                    {
                        e.NewFirstPreviewFiles.Add(path);
                    }
                }

                // Every parent path in the batch is refreshed, including paths that were skipped
                // above.
                this.UpdateUIAfterBatchProcessing(parentFilePaths, insertAtFirst);
            }
        }
        catch (Exception ex)
        {
            // The exception is stored on the event for the caller and also shown to the user in a
            // message box.
            e.Error = ex;
            Logging.Instance.Error(ex, "Error in batch preview attachment");
            MessageBox.Show(string.Format(Resources.BatchRelink_ErrorAddingPreviewsFormat, ex.Message),
                Resources.Common_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// For each parent whose new previews were all written, it removes existing gallery links that
    /// are not among the new previews and whose folder, with trailing slashes trimmed, is listed in
    /// ReplaceGalleryFolders. For example, with "D:\prev" listed, an old link to "D:\prev\old.jpg"
    /// is removed when the new set holds only "D:\prev\new.jpg". It returns the parents that lost
    /// at least one link.
    /// </summary>
    private static List<string> RemoveReplacedGalleryLinks(DbService dbService, AddToDatabaseEventArgs e,
        Dictionary<string, long> parentFileIdMap, HashSet<string> completeFiles)
    {
        var removedFor = new List<string>();
        foreach (var kvp in e.BatchData)
        {
            var parentPath = kvp.Key;
            if (!completeFiles.Contains(parentPath) ||
                !parentFileIdMap.TryGetValue(parentPath, out var parentId))
            {
                continue;
            }

            var newPreviews = new HashSet<string>(kvp.Value, StringComparer.OrdinalIgnoreCase);
            var stale = dbService.GetGalleryShortCuts(parentId, Column.ParentFileId, false).Where(path =>
                !string.IsNullOrEmpty(path) &&
                !newPreviews.Contains(path) &&
                e.ReplaceGalleryFolders.Contains((AssetPath.GetDirectoryName(path) ?? string.Empty)
                    .TrimEnd('\\', '/'))).ToList();
            if (stale.Count == 0)
            {
                continue;
            }

            Logging.Instance.Info($"[AutoAssign] {parentPath}: {stale.Count} gallery links to regenerated previews removed");
            dbService.RemoveGalleryShortCuts(parentId, Column.ParentFileId, stale);
            removedFor.Add(parentPath);
        }

        return removedFor;
    }

    private void UpdateUIAfterBatchProcessing(List<string> files, bool insertAtFirst)
    {
        if (this.ExplorerFilesList == null || this.ExplorerFilesList.IsDisposed)
        {
            return;
        }

        // Cache list data
        var fileMap = new Dictionary<string, int>(StringComparer.Ordinal);
        // Names are upper-cased with the invariant culture and stored in an ordinal dictionary,
        // which makes the lookup case-insensitive. For duplicate names the first index is kept.
        var listItems = this.ExplorerFilesList.GetAllItems(false).Select(itm => itm.Name.ToUpperInvariant()).ToList();
        for (var i = 0; i < listItems.Count; i++)
        {
            if (!fileMap.ContainsKey(listItems[i]))
            {
                fileMap.Add(listItems[i], i);
            }
        }

        // The update-refresh and drawing suspension are paired with ResumeDrawing and
        // EndUpdateRefresh at the end, in reverse order.
        this.ExplorerFilesList.BeginUpdateRefresh();
        
        this.ExplorerFilesList.SuspendDrawing();

        foreach (var file in files)
        {
            // The index is checked against Items.Count and the item's type before it is used.
            if (fileMap.TryGetValue(file.ToUpperInvariant(), out var index) &&
                this.ExplorerFilesList.Items.Count > index &&
                this.ExplorerFilesList.Items[index] is ListItemBase listViewItem)
            {
                // Each matched item has its shell set again, its thumbnail marked for reassignment
                // and its gallery count cleared. Only selected items reload their gallery right
                // away.
                listViewItem.SetShell(listViewItem.Shell);
                listViewItem.HasThumbnail = ThumbFlag.ReAssign;
                listViewItem.ItemData.GalleryCount = null;
                if (listViewItem.Selected)
                {
                    listViewItem.ItemData.GetGallery();
                }
            }
        }

        this.ExplorerFilesList.Invalidate();
        
        this.ExplorerFilesList.ResumeDrawing(false);
        this.ExplorerFilesList.EndUpdateRefresh(false);
    }

    /// <summary>
    /// Builds list items from the material files and hands them to the material drag-drop handler
    /// as a drop onto the parent item. Files that fail to convert are logged and left out.
    /// </summary>
    private void MaxScript_AddMaterialsToDatabase(object sender, AddMaterialsToDatabaseEventArgs e)
    {
        if (e.Handled || this.ExplorerFilesList == null || this.ExplorerFilesList.IsDisposed)
        {
            return;
        }

        e.Handled = true;
        var files = new List<ListViewItem>();
        foreach (var file in e.Files)
        {
            try
            {
                var item = this.ExplorerFilesList.CreateListItem(file);
                files.Add(item);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
            }
        }

        // The library is cast directly, so an object that is not a FolderBase throws here.
        var node = (FolderBase)e.MaterialLibrary;
        var dragData = new DragData(node, files, true);
        var handler = ListViewDragDropHandler.GetDragDropHandler(this, this.ExplorerFilesList,
            AssetCategory.Materials, dragData);
        ListItemBase targetItem = null;
        // A selected item equal to ParentItem is preferred. If none is found, ParentItem itself is
        // used when it is a ListItemBase.
        for (var i = 0; i < this.ExplorerFilesList.SelectedIndices.Count; i++)
        {
            if (this.ExplorerFilesList.GetSelectedItem(i).Equals(e.ParentItem))
            {
                targetItem = this.ExplorerFilesList.GetSelectedItem(i);
                break;
            }
        }

        if (targetItem == null)
        {
            targetItem = e.ParentItem as ListItemBase;
        }

        // With no handler for this drag or no usable target, nothing is dropped.
        if (handler != null && targetItem != null)
        {
            handler.SilentMode = e.SilentMode;
            handler.DragToTargetItem(DragAction.Drop, targetItem);
        }
    }

    /// <summary>
    /// Only previews narrower than 176 pixels are queued. A 128-pixel-wide render is queued, but a
    /// 176-pixel-wide one is not.
    /// </summary>
    private void EnqueueGalleryUpscale(MaterialListItem matItem,
        IRenderData<object> renderData, Image source, byte[] storedOriginalJpeg = null)
    {
        if (source == null || source.Width >= 176)
        {
            return;
        }

        this.EnqueueGalleryUpscaleCore(matItem, renderData?.OutputFile, source, storedOriginalJpeg, false);
    }

    /// <summary>
    /// Skips items without material info, runs only when upscaling is enabled, and leaves out
    /// Composite and Corona materials as matched by HasAnyEnum. The animation handle is the queue
    /// key. The callbacks receive a target that holds the preview stamp, which is captured now
    /// unless the caller passes one.
    /// </summary>
    private void EnqueueGalleryUpscaleCore(MaterialListItem matItem, string outputFile, Image source,
        byte[] storedOriginalJpeg, bool diskSource,
        TreeDataBase.MaterialPreviewStamp? previewStamp = null)
    {
        try
        {
            if (matItem == null || matItem.MaterialInfo == null || source == null)
            {
                return;
            }

            if (!this.IsGalleryUpscaleEnabled())
            {
                return;
            }

            if (matItem.MaterialInfo.SuperClass.HasAnyEnum(MaterialSuperClass.Composite,
                    MaterialSuperClass.Corona))
            {
                return;
            }

            var target = new GalleryUpscaleTarget
            {
                Item = matItem, OutputFile = outputFile, CustAttrib = matItem.MaterialInfo.CustAttrib,
                Renderer = Renderers.MeditRend,
                StoredOriginalJpeg = storedOriginalJpeg, DiskSource = diskSource,
                PreviewStamp = previewStamp ?? TreeDataBase.CapturePreviewStamp(matItem.MaterialInfo.CustAttrib)
            };
            var key = matItem.MaterialInfo.AnimHandle.ToString();
            var queued = MaterialPreviewUpscaleQueue.Instance.EnqueueGallery(key, source,
                (request, upscaled) => this.OnGalleryPreviewUpscaled(target, request, upscaled),
                request => this.OnGalleryUpscaleDropped(matItem, request));
            // UpscaleRequested is set only when the queue accepts the request. The hook checks
            // this flag to avoid queuing the item again.
            if (queued)
            {
                matItem.UpscaleRequested = true;
            }
        }
        catch (Exception ex)
        {
            // Failures are logged at trace level and never reach the caller.
            Logging.Instance.TraceDebug($"{Logging.GetCurrentMethod()} {ex}");
        }
    }

    /// <summary>
    /// Copies the event image and captures the preview stamp on the calling thread, then queues the
    /// request through BeginInvoke on the UI thread. Each path disposes the copy exactly once: in
    /// the finally block after the queued work runs, or in the catch block when BeginInvoke fails.
    /// </summary>
    private void MaterialPreviewUpscaleHook_PreviewNeedsUpscale(object sender, MaterialPreviewUpscaleEventArgs e)
    {
        var matItem = e?.Item;
        if (matItem == null || e.Source == null || matItem.UpscaleRequested)
        {
            return;
        }

        if (this.IsDisposed || IsClosing || !this.IsHandleCreated)
        {
            return;
        }

        // Material info without a custom attribute, or missing material info, gives a stamp taken
        // from 0.
        var previewStamp =
            TreeDataBase.CapturePreviewStamp(matItem.MaterialInfo?.CustAttrib ?? 0);
        Bitmap copy;
        try
        {
            copy = new Bitmap(e.Source);
        }
        catch (Exception ex)
        {
            Logging.Instance.TraceDebug($"{Logging.GetCurrentMethod()} {ex}");
            return;
        }

        try
        {
            this.BeginInvoke((Action)(() =>
            {
                try
                {
                    // The checks are repeated because the form, the flag or the item's list can
                    // change before the queued delegate runs.
                    if (this.IsDisposed || IsClosing || matItem.UpscaleRequested ||
                        matItem.ListView == null)
                    {
                        return;
                    }

                    this.EnqueueGalleryUpscaleCore(matItem, matItem.DependentFiles?.CacheFile, copy, null,
                        diskSource: true, previewStamp: previewStamp);
                }
                catch (Exception ex)
                {
                    Logging.Instance.TraceDebug($"{Logging.GetCurrentMethod()} {ex}");
                }
                finally
                {
                    copy.Dispose();
                }
            }));
        }
        catch (Exception ex)
        {
            copy.Dispose();
            Logging.Instance.TraceDebug($"{Logging.GetCurrentMethod()} {ex}");
        }
    }

    /// <summary>
    /// Calls IsGalleryUpscaleEnabled only for its side effects and ignores the returned value.
    /// </summary>
    internal void RefreshMaterialPreviewUpscale()
    {
        this.IsGalleryUpscaleEnabled();
    }
}
