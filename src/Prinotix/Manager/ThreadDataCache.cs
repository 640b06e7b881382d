/*
 * Queues list items and initialises each item's asset on a thread-pool worker, in the order the
 * items were added. A flag taken by compare-and-swap lets at most one worker drain the queue at a
 * time.
 */
using System.Collections.Concurrent;
using System.Threading;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;

namespace Prinotix.Manager
{
    /// <summary>Reads the asset data (scene, model, texture information) of selected items on a background thread, one after another.</summary>
    public static class ThreadDataCache
    {
        private static readonly ConcurrentQueue<ListItemBase> Pending = new ConcurrentQueue<ListItemBase>();
        /// <summary>
        /// 1 while a worker is queued or draining, 0 otherwise.
        /// </summary>
        private static int _running;

        public static void AddItem(ListItemBase item)
        {
            if (item == null)
                return;
            Pending.Enqueue(item);
            // Only the caller that turns 0 into 1 starts a worker; the others leave their item to
            // the running one.
            if (Interlocked.CompareExchange(ref _running, 1, 0) == 0)
                ThreadPool.QueueUserWorkItem(_ => Work());
        }

        private static void Work()
        {
            try
            {
                while (Pending.TryDequeue(out var item))
                {
                    try
                    {
                        var asset = item.ItemData?.Asset;
                        if (asset != null && !asset.IsInit)
                            asset.Init();
                    }
                    catch (System.Exception ex)
                    {
                        // A failing item is logged and the loop goes on with the next one.
                        Logging.Instance.Error(ex);
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref _running, 0);
                // An item enqueued after the loop found the queue empty, but before the flag was
                // cleared, started no worker; this check starts one for it.
                if (!Pending.IsEmpty && Interlocked.CompareExchange(ref _running, 1, 0) == 0)
                    ThreadPool.QueueUserWorkItem(_ => Work());
            }
        }
    }
}
