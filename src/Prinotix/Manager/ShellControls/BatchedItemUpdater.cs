/*
 * Fills in shell data for list items on background threads. Items from AddRange or QueueUpdate go
 * into a pending queue and a processing multiset, and a one-shot 150 ms timer debounces bursts. A
 * snapshot of the pending queue is then processed on a task in batches of 250, with limited
 * parallelism. Before that, folders holding many items without shell data are scanned once, so
 * their entries can be looked up instead of queried one by one. When a run finishes, its items
 * leave the processing set and a trailing 750 ms sort timer re-arms until nothing is pending or
 * processing, then redraws and sorts the control on the UI thread. Clear bumps a generation
 * counter so leftover work from the old population is dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prinotix.Classes.Extensions;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Proxy;

namespace Prinotix.Manager.ShellControls
{
    public class BatchedItemUpdater
    {
        private readonly ListViewBase _uiControl;

        /// <summary>
        /// One-shot debounce timer for the pending queue; it is null when not armed and is only
        /// created, changed or disposed under _lock.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Trailing sort timer, whose state object is the generation at creation; Clear nulls it,
        /// so a live timer always belongs to the current generation.
        /// </summary>
        private Timer _sortTimer;
        private const int delayTime = 150; // ms
        private const int batchSize = 250; // 배치 처리 크기
        private const int batchDelayMs = 50; // 배치 간 지연 시간(ms)
        private const int sortDebounceMs = 750; // trailing 정렬 지연(ms)
        private const int dirEnumerateThreshold = 50; // 이 개수 이상의 누락 항목이 같은 폴더를 가리키면 폴더를 한 번 스캔함
        private const int dirEnumerateMaxEntries = 50000; // 한 폴더 스캔으로 캐시할 최대 파일 수 (메모리 보호)
        /// <summary>
        /// Set by Clear and reset by AddRange and QueueUpdate; in-flight work reads it through
        /// IsStale.
        /// </summary>
        private bool _stopped;

        /// <summary>
        /// Items waiting for the next debounce tick; OnTimerElapsed takes them as a snapshot.
        /// </summary>
        private readonly ThreadSafeList<ListItemBase> _pendingItems = new ThreadSafeList<ListItemBase>();
        /// <summary>
        /// Multiset of items queued or still in progress; entries stay until their run completes,
        /// so QueueUpdate skips duplicates and the sort waits.
        /// </summary>
        private readonly ThreadSafeList<ListItemBase> _processingItems = new ThreadSafeList<ListItemBase>(); // 아이템 처리 상태 추적

        // Serializes timer callbacks and access to the pending/processing queues.
        private readonly object _lock = new object();

        // Bumped by Clear(). In-flight handlers capture the value before doing IO and
        // skip work when the live value has changed, so leftover batches from the previous population
        // don't touch _pendingItems / _processingItems or trigger sorts.
        private int _generation;

        public BatchedItemUpdater(ListViewBase uiControl)
        {
            _uiControl = uiControl;
        }

        /// <summary>
        /// NeedsUpdate is not checked here, so every item is queued and filtering happens per item
        /// during processing.
        /// </summary>
        public void AddRange(IEnumerable<ListItemBase> items)
        {
            lock (_lock)
            {
                _stopped = false;

                // 아이템 목록 처리 상태 추적
                var itemsList = items as IList<ListItemBase> ?? items.ToList();
                _processingItems.AddRange(itemsList);

                // The pending queue receives the items in reverse, so they are processed
                // last-first after anything already pending.
                _pendingItems.AddRange(itemsList.Reverse());
                // Empty input still clears _stopped but does not arm the timer.
                if (_pendingItems.Count > 0)
                {
                    ResetTimer();
                }
            }
        }

        public void QueueUpdate(ListItemBase item, bool refresh)
        {
            // An item that needs no update (refresh forces one) or is already queued or in
            // progress is ignored.
            if (NeedsUpdate(item, refresh) == false ||
                _processingItems.Contains(item))
            {
                return;
            }

            lock (_lock)
            {
                _stopped = false;
                _pendingItems.Add(item);
                _processingItems.Add(item);
                ResetTimer();
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _stopped = true;
                // The increment is interlocked because IsStale reads the value outside the lock
                // with Volatile.Read.
                Interlocked.Increment(ref _generation);
                _pendingItems.Clear();
                _processingItems.Clear();
                _timer?.Dispose();
                _timer = null;
                _sortTimer?.Dispose();
                _sortTimer = null;
            }
        }

        /// <summary>
        /// Callers hold _lock; each call restarts the 150 ms countdown, so calls at 0, 100 and 200
        /// ms produce one tick at about 350 ms.
        /// </summary>
        private void ResetTimer()
        {
            if (_timer == null)
            {
                _timer = new Timer(OnTimerElapsed, null, delayTime, System.Threading.Timeout.Infinite);
            }
            else
            {
                _timer.Change(delayTime, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread.
        /// </summary>
        private void OnTimerElapsed(object state)
        {
            List<ListItemBase> processSource;
            int generation;
            lock (_lock)
            {
                generation = _generation;
                if (_stopped || _pendingItems.Count == 0)
                {
                    if (_timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }

                    return;
                }

                // The snapshot is copied and the queue cleared, so items added during processing
                // wait for the next tick; _processingItems keeps them meanwhile.
                processSource = new List<ListItemBase>(_pendingItems);
                _pendingItems.Clear();

                // Disposing the one-shot timer makes the next ResetTimer create a fresh one.
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }

            // Called outside the lock, since it only starts a task.
            ProcessAllItems(processSource, generation);
        }

        // Checks both _stopped (set by Clear) and a generation mismatch. Either signal means an in-flight
        // async batch should bail rather than race with a fresh population that has started a new batch sequence.
        private bool IsStale(int generation)
        {
            return _stopped || generation != Volatile.Read(ref _generation);
        }

        private void ProcessAllItems(List<ListItemBase> allItems, int generation)
        {
            if (allItems.Count == 0)
            {
                return;
            }

            // 모든 아이템을 비동기로 처리
            Task.Run(() =>
            {
                // The finally block runs even when the batches bail out early as stale or throw.
                try
                {
                    ProcessBatchesAsync(allItems, generation);
                }
                finally
                {
                    lock (_lock)
                    {
                        // 같은 세대일 때만 처리 상태를 정리하고 정렬을 예약한다.
                        if (generation == _generation)
                        {
                            // The generation check matters because after Clear, _processingItems
                            // belongs to the new population and must not lose its entries.
                            CleanupProcessedItems(allItems);
                            ScheduleSort(generation);
                        }
                    }
                }
            });
        }

        // 처리가 끝난 뒤 trailing 정렬 하나만 예약한다.
        private void ScheduleSort(int generation)
        {
            // Re-entering _lock here is fine, because the caller's lock is the same monitor and
            // monitors are reentrant.
            lock (_lock)
            {
                if (_stopped || generation != _generation)
                {
                    return;
                }

                if (_sortTimer == null)
                {
                    _sortTimer = new Timer(OnSortTimerElapsed, generation, sortDebounceMs, System.Threading.Timeout.Infinite);
                }
                else
                {
                    _sortTimer.Change(sortDebounceMs, System.Threading.Timeout.Infinite);
                }
            }
        }

        private void OnSortTimerElapsed(object state)
        {
            var generation = (int)state;
            lock (_lock)
            {
                // 스킵된 타이머가 새 세대의 타이머를 치우지 않도록 generation을 검사
                if (generation != _generation)
                {
                    return;
                }

                // 다른 배치가 아직 처리 중이면 정렬을 미룬다
                if (_stopped || _pendingItems.Count > 0 || _processingItems.Count > 0)
                {
                    if (_stopped == false)
                    {
                        _sortTimer?.Change(sortDebounceMs, System.Threading.Timeout.Infinite);
                    }

                    return;
                }

                // The sort timer is disposed before the UI work, so a later ScheduleSort creates a
                // new one with the current generation.
                _sortTimer?.Dispose();
                _sortTimer = null;
            }

            // Staleness is checked again on the UI thread, because Clear can run between releasing
            // the lock and the delegate executing.
            _uiControl.InvokeIfNeeded(() =>
            {
                if (_uiControl.IsDisposed || IsStale(generation))
                {
                    return;
                }

                _uiControl.InvalidateDelay(false, batchSize);
                // Sorting is skipped for zero or one item.
                if (_uiControl.Items.Count > 1)
                {
                    _uiControl.Items.Sort(true);
                }
            });
        }

        /// <summary>
        /// Removes one occurrence per processed entry: if processing holds A, A, B and the run
        /// processed A, then A, B remain.
        /// </summary>
        private void CleanupProcessedItems(List<ListItemBase> processedItems)
        {
            // 처리 완료된 아이템 제거
            var processedItemsSet = new Dictionary<ListItemBase, int>(processedItems.Count);
            foreach (var item in processedItems)
            {
                if (item != null)
                {
                    processedItemsSet.TryGetValue(item, out var count);
                    processedItemsSet[item] = count + 1;
                }
            }

            var remainingItems = new List<ListItemBase>();
            foreach (var item in _processingItems.ToList())
            {
                if (processedItemsSet.TryGetValue(item, out var count) && count > 0)
                {
                    processedItemsSet[item] = count - 1;
                    continue;
                }

                remainingItems.Add(item);
            }

            _processingItems.Clear();
            _processingItems.AddRange(remainingItems);
        }

        // 모든 아이템을 순회하며 배치 단위로 처리
        // generation은 ProcessAllItems에서 캡처한 값으로, 배치 사이마다 stale 여부를 확인한다.
        private void ProcessBatchesAsync(List<ListItemBase> allItems, int generation)
        {
            // For example, 600 items give Ceiling(2.4) = 3 batches of 250, 250 and 100.
            var totalBatches = (int)Math.Ceiling(allItems.Count / (double)batchSize);
            var batchCount = 0;

            var dirCache = new Dictionary<string, Dictionary<string, Prinotix.IO.WinApi.FileFindData>>(StringComparer.OrdinalIgnoreCase);
            // The folder cache is built once per run and is only read afterwards by the parallel
            // workers.
            PrepareDirCache(allItems, dirCache, generation);

            for (var i = 0; i < allItems.Count; i += batchSize)
            {
                if (IsStale(generation))
                {
                    return;
                }

                batchCount++;
                var isLastBatch = batchCount == totalBatches;

                var count = Math.Min(batchSize, allItems.Count - i);
                var batch = allItems.GetRange(i, count);

                // Each batch completes before the stale check and delay for the next one.
                PreprocessBatchInParallel(batch, dirCache, generation);

                // 디스크를 덜컹거리지 않게 하기 위해 배치 사이에 약간의 지연
                if (isLastBatch == false && IsStale(generation) == false)
                {
                    // There is no delay after the last batch or once the run is stale.
                    Thread.Sleep(batchDelayMs);
                }
            }
        }

        // 배치 내 아이템들을 병렬로 처리
        private void PreprocessBatchInParallel(IEnumerable<ListItemBase> batch, Dictionary<string, Dictionary<string, Prinotix.IO.WinApi.FileFindData>> dirCache, int generation)
        {
            var batchList = batch as IList<ListItemBase> ?? batch.ToList();
            // 코어 수 기준으로 병렬도를 제한한다.
            var maxDegree = Math.Max(1, Math.Min(4, Environment.ProcessorCount / 2));
            try
            {
                Parallel.ForEach(batchList, new ParallelOptions { MaxDegreeOfParallelism = maxDegree }, item =>
                {
                    if (IsStale(generation))
                    {
                        return;
                    }

                    // 갱신이 필요 없으면 건너뛰기
                    if (NeedsUpdate(item) == false)
                    {
                        return;
                    }

                    // ShellData가 없으면 폴더 캐시를 먼저 시도하고, 실패하면 직접 설정한다
                    if (item.HasShell() == false && TrySetShellFromCache(item, dirCache) == false)
                    {
                        item.SetShell();
                    }
                });
            }
            catch (Exception ex)
            {
                // The exception is logged here, so the remaining batches of the run still proceed.
                Logging.Instance.Error(ex);
            }
        }

        // 셸이 없는 항목이 dirEnumerateThreshold개 이상 모인 폴더는 한 번 열거해 캐시한다.
        private void PrepareDirCache(IList<ListItemBase> allItems, Dictionary<string, Dictionary<string, Prinotix.IO.WinApi.FileFindData>> dirCache, int generation)
        {
            // The dictionary is allocated only when some item actually lacks shell data.
            Dictionary<string, int> missingCounts = null;
            foreach (var item in allItems)
            {
                if (IsStale(generation))
                {
                    return;
                }

                if (item.HasShell() || NeedsUpdate(item) == false)
                {
                    continue;
                }

                var src = GetShellSourcePath(item);
                if (src == null)
                {
                    continue;
                }

                var dir = AssetPath.GetDirectoryName(src);
                // Folders already in the cache are not counted again.
                if (string.IsNullOrEmpty(dir) ||
                    dirCache.ContainsKey(dir))
                {
                    continue;
                }

                missingCounts = missingCounts ?? new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                missingCounts.TryGetValue(dir, out var count);
                missingCounts[dir] = count + 1;
            }

            if (missingCounts == null)
            {
                return;
            }

            foreach (var pair in missingCounts)
            {
                if (IsStale(generation))
                {
                    return;
                }

                // For example, 120 missing items in one folder and 10 in another: only the first
                // is scanned, and the 10 fall back to per-item SetShell.
                if (pair.Value < dirEnumerateThreshold)
                {
                    continue;
                }

                dirCache[pair.Key] = EnumerateDir(pair.Key, generation);
            }
        }

        // 와일드카드 FindFirstFile/FindNextFile로 폴더 내 파일을 열거해 FileFindData 캐시를 만든다;
        // 반복 사이에 stale 상태를 확인하고, 항목 수가 dirEnumerateMaxEntries를 넘으면 빈 캐시를 반환한다.
        private Dictionary<string, Prinotix.IO.WinApi.FileFindData> EnumerateDir(string dir, int generation)
        {
            var result = new Dictionary<string, Prinotix.IO.WinApi.FileFindData>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // A trailing backslash is trimmed first, so "C:\x\" becomes the pattern "C:\x\*".
                var handle = NativeMethods.FindFirstFileFast(dir.TrimEnd('\\') + "\\*", out var ffd);
                if (NativeMethods.IsValidHandle(handle) == false)
                {
                    return result;
                }

                try
                {
                    var entries = 0;
                    do
                    {
                        if (IsStale(generation))
                        {
                            break;
                        }

                        var fullName = ffd.cFileName;
                        if (string.IsNullOrEmpty(fullName) ||
                            fullName == "." ||
                            fullName == "..")
                        {
                            // Inside do-while, continue jumps to the FindNextFile condition, so
                            // skipped entries still advance the enumeration.
                            continue;
                        }

                        if ((ffd.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            continue;
                        }

                        // Past the limit an empty dictionary is returned, which
                        // TrySetShellFromCache treats as a miss for the whole folder.
                        if (entries++ > dirEnumerateMaxEntries)
                        {
                            return new Dictionary<string, Prinotix.IO.WinApi.FileFindData>(StringComparer.OrdinalIgnoreCase);
                        }

                        result[fullName] = Prinotix.IO.WinApi.FileFindData.FromWin32FindData(dir, ffd);
                    }
                    while (NativeMethods.FindNextFile(handle, out ffd));
                }
                finally
                {
                    // The find handle is closed on a stale break, an early return or an exception.
                    NativeMethods.FindClose(handle);
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
            }
            return result;
        }

        private bool TrySetShellFromCache(ListItemBase item, Dictionary<string, Dictionary<string, Prinotix.IO.WinApi.FileFindData>> dirCache)
        {
            var src = GetShellSourcePath(item);
            if (src == null)
            {
                return false;
            }

            var dir = AssetPath.GetDirectoryName(src);
            if (string.IsNullOrEmpty(dir) ||
                dirCache.TryGetValue(dir, out var dirEntries) == false ||
                dirEntries.Count == 0)
            {
                return false;
            }

            var fileName = AssetPath.GetFileName(src);
            if (dirEntries.TryGetValue(fileName, out var d) == false)
            {
                return false;
            }

            item.SetShell(d);
            // The result is HasShell rather than true, so cached data that yields no shell still
            // lets the caller fall back to SetShell().
            return item.HasShell();
        }

        // Tag가 없고 루트 경로를 가진 항목에 대해 원본 파일의 전체 경로를 반환한다
        // 그 외에는 null을 반환한다
        public string GetShellSourcePath(ListItemBase item)
        {
            if (item.Tag != null)
            {
                // Tag가 있는 가상 항목은 폴더 캐시 경로를 사용하지 않는다
                return null;
            }

            if (string.IsNullOrWhiteSpace(item.Name) ||
                AssetPath.IsPathRooted(item.Name) == false)
            {
                return null;
            }

            return AssetPath.GetFullPath(item.Name);
        }

        /// <summary>
        /// Null is never queued; refresh or missing shell data force an update.
        /// </summary>
        private bool NeedsUpdate(ListItemBase item, bool refresh = false)
        {
            if (item == null)
            {
                return false;
            }

            // 갱신 요청이거나 셸이 없으면 갱신 필요
            if (refresh ||
                item.HasShell() == false)
            {
                return true;
            }

            // 컬럼에 해당하는 하위 항목 중 비어 있는 것이 있으면 갱신 필요
            for (var i = 0; i < this._uiControl.Columns.Count; i++)
            {
                if (i >= 0 &&
                    i < item.SubItems.Count &&
                    string.IsNullOrWhiteSpace(item.SubItems[i].Text))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
