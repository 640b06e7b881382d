/*
 * Records file metadata (version, renderer, modification time) that changes on database-backed
 * list items while they are filtered or explicitly collected, and batches those changes for a
 * database write. IsVisible and Collect snapshot the three values, let the filter or
 * EnsureFileMetaCached run, then pass the item to TryAddIfChanged, which queues at most one entry
 * per DbIndex under _sync. Flush drains the queue under the same lock and writes outside it; it
 * runs when 250 entries are queued, when the 30-second one-shot timer fires, or when called
 * directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using static Prinotix.Configuration.FilterSettings;
using Prinotix.Manager;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using Timer = System.Threading.Timer;

namespace Prinotix.Manager;

public sealed class FilterMetaCacheCollector : IDisposable
{
    private static readonly TimeSpan FLUSH_INTERVAL = TimeSpan.FromSeconds(30);

    private static readonly ConcurrentDictionary<PluginContext, FilterMetaCacheCollector> _defaults = new();

    /// <summary>
    /// Returns null for a null context; otherwise returns one shared auto-flushing collector per
    /// context, created on the first request.
    /// </summary>
    public static FilterMetaCacheCollector Default(PluginContext pluginContext)
    {
        if (pluginContext == null)
            return null;
        return _defaults.GetOrAdd(pluginContext, ctx => new FilterMetaCacheCollector(ctx, true));
    }

    private const int FLUSH_THRESHOLD = 250;

    private readonly PluginContext pluginContext;

    private readonly object _sync = new();

    private readonly List<(long dbIndex, int activeVersion, string renderer, long fileModified)> _pending =
        new(FLUSH_THRESHOLD);

    private readonly Timer _timer;

    /// <summary>
    /// The timer starts disarmed, and TryAddIfChanged arms it only when the queue goes from empty
    /// to one entry. Without autoFlush, entries are written only at the threshold or by an explicit
    /// Flush.
    /// </summary>
    public FilterMetaCacheCollector(PluginContext pluginContext, bool autoFlush)
    {
        this.pluginContext = pluginContext;

        // 只有启用了自动 flush 才创建 timer
        if (autoFlush)
            _timer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
    }

    private void TimerCallback(object state)
    {
        Flush();
    }

    public (bool visible, AssetFilter MatchedFilter) IsVisible(ListViewItem item)
    {
        var li = item as ListItemBase;

        // before: 若 ItemData 已 init, 记录评估前的版本/renderer
        var before = 0;
        // If ItemData is not initialized before evaluation, the snapshot stays 0/null/0. So if
        // evaluation initializes it with, say, version 3, then 0 != 3 and the item is queued.
        string beforeRenderer = null;
        var beforeModified = 0L;
        if (li?.ItemData != null && li.ItemData.IsInit)
        {
            before = li.ItemData.FileVersion;
            beforeRenderer = li.ItemData.FileRenderer;
            beforeModified = li.ItemData.FileModified;
        }

        // 用现成的评估函数;这里只旁路收集
        var result = pluginContext.Config.AssetFilters.IsVisible(item);
        TryAddIfChanged(li, before, beforeRenderer, beforeModified);
        return result;
    }

    public void Collect(ListItemBase listItem)
    {
        if (listItem?.ItemData == null) return;

        var before = listItem.ItemData.FileVersion; // EnsureFileMetaCached 会更新它
        var beforeRenderer = listItem.ItemData.FileRenderer;
        var beforeModified = listItem.ItemData.FileModified;

        // 副作用保证:取值前先确保元数据已加载
        listItem.ItemData.EnsureFileMetaCached();

        TryAddIfChanged(listItem, before, beforeRenderer, beforeModified);
    }

    private void TryAddIfChanged(ListItemBase listItem, int versionBefore, string rendererBefore, long modifiedBefore)
    {
        // Uninitialized data and items without a positive DbIndex are never queued.
        if (listItem?.ItemData == null || !listItem.ItemData.IsInit) return;

        // 仅数据库文件可回写
        if (listItem is not IDataBaseItem dbItem || dbItem.DbIndex <= 0) return;

        var changed = versionBefore != listItem.ItemData.FileVersion
                      || rendererBefore != listItem.ItemData.FileRenderer
                      || modifiedBefore != listItem.ItemData.FileModified;
        if (!changed) return;

        var shouldFlush = false;
        var startTimer = false;

        // 短临界区:只做入队与判定 — 不做 DB IO、不调 Flush 或 Timer.Change(避免锁内发生阻塞/死锁)
        lock (_sync)
        {
            // 同一 dbIndex 去重(避免回写库来回覆盖/产生冲突)
            for (var i = 0; i < _pending.Count; i++)
                if (_pending[i].dbIndex == dbItem.DbIndex)
                    return;

            // This is reached only when the DbIndex is not already queued, so the first queued
            // values for a row win until the next Flush.
            _pending.Add((dbItem.DbIndex, listItem.ItemData.FileVersion, listItem.ItemData.FileRenderer,
                listItem.ItemData.FileModified));

            // With 249 entries queued, the 250th add triggers an immediate Flush. The first add
            // into an empty queue starts the 30-second timer instead.
            if (_pending.Count >= FLUSH_THRESHOLD)
                shouldFlush = true;
            else if (_pending.Count == 1 && _timer != null)
                startTimer = true;
        }

        // 锁外执行:满阈值立即 flush,否则按需启动计时器
        if (shouldFlush)
            Flush();
        else if (startTimer)
            _timer?.Change(FLUSH_INTERVAL, Timeout.InfiniteTimeSpan);
    }

    public void Flush()
    {
        List<(long dbIndex, int activeVersion, string renderer, long fileModified)> toWrite;
        lock (_sync)
        {
            if (_pending.Count == 0) return;
            // Copying and then clearing under the lock lets new entries queue while the write
            // runs. Stopping the timer here means the next first entry re-arms it.
            toWrite = new List<(long dbIndex, int activeVersion, string renderer, long fileModified)>(_pending);
            _pending.Clear();
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        try
        {
            // A null DataBase or a thrown exception leaves the copied batch unwritten, and it is
            // not re-queued.
            pluginContext.DataBase?.UpdateFilesCachedMeta(toWrite);
        }
        catch (Exception e)
        {
            Logging.Instance.Error(e);
        }
    }

    // 实现 IDisposable
    public void Dispose()
    {
        // Only the timer is released; entries still queued stay in memory unless Flush is called.
        _timer?.Dispose();
    }
}
