/*
 * Moves thumbnails from an in-memory cache into SQLiteImageStore on one background thread. Enqueue
 * records a file path and its cache key in a bounded queue and skips a path that is already
 * waiting. WorkerLoop waits for a first item, drains more into a batch, reads each image from
 * ImageCache and writes the batch in one AddThumbs call. Dispose cancels the shared token and
 * stops the queue, then waits for the thread before releasing the queue and the token.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Prinotix.ImageStorage;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// Single background writer for SQLiteImageStore to avoid UI-thread IO.
    /// </summary>
    internal sealed class ImageDbWriteWorker : IDisposable
    {
        private readonly BlockingCollection<KeyValuePair<string, string>> _queue;
        /// <summary>
        /// Holds the paths currently waiting in the queue, compared without regard to case; an
        /// entry is removed when the worker takes its item.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _dedupe;
        private readonly Thread _thread;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly int _maxBatch;
        private readonly int _maxDelayMs;
        private ListThumbnailCache.Cache ImageCache { get; }

        public bool IsDisposed { get; private set; }

        public ImageDbWriteWorker(ListThumbnailCache.Cache imageCache, int maxBatch = 100, int maxDelaySeconds = 10, int boundedCapacity = 4000)
        {
            _queue = new BlockingCollection<KeyValuePair<string, string>>(boundedCapacity);
            _dedupe = new ConcurrentDictionary<string, byte>(StringComparer.OrdinalIgnoreCase);
            // Both limits have floors: a maxBatch of 10 becomes 25, a maxDelaySeconds of 0 becomes
            // 500 ms, and the default of 10 becomes 10000 ms.
            _maxBatch = Math.Max(25, maxBatch);
            _maxDelayMs = Math.Max(500, maxDelaySeconds * 1000);
            _thread = new Thread(WorkerLoop) { IsBackground = true, Name = "ImageDbWriteWorker" };
            _thread.Start();
            ImageCache = imageCache;
        }

        public bool Enqueue(string file, string key)
        {
            if (string.IsNullOrWhiteSpace(file) || string.IsNullOrWhiteSpace(key)) return false;
            if (!_dedupe.TryAdd(file, 1)) return false; // already queued
            try
            {
                // When the queue already holds boundedCapacity items, this blocks the caller until
                // the worker takes one or the token is cancelled, which ends in false.
                _queue.Add(new KeyValuePair<string, string>(file, key), _cts.Token);
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        private void WorkerLoop()
        {
            var token = _cts.Token;
            try
            {
                while (!token.IsCancellationRequested)
                {
                    // Waits at most _maxDelayMs for a first item and returns false on timeout, so
                    // the loop rechecks cancellation; cancellation during the wait throws and ends
                    // the loop.
                    if (_queue.TryTake(out var first, _maxDelayMs, token))
                    {
                        // The rest of the batch is taken without waiting, so a batch holds only
                        // what is queued right now, up to _maxBatch items.
                        var batch = new List<KeyValuePair<string, string>>(_maxBatch) { first };
                        while (batch.Count < _maxBatch && _queue.TryTake(out var next)) batch.Add(next);

                        var images = new List<ImageData>(batch.Count);
                        foreach (var kv in batch)
                        {
                            try
                            {
                                // Removing the path before the write lets the same file be queued
                                // again while this batch is still being stored.
                                _dedupe.TryRemove(kv.Key, out _);
                                if (ImageCache.GetFromCache(kv.Value, false, out Image img))
                                {
                                    images.Add(new ImageData { Path = kv.Key, Image = img });
                                }
                            }
                            catch (Exception)
                            {
                                /* ignore single bad item */
                            }
                        }

                        // A batch whose lookups all fail writes nothing, and if
                        // SQLiteImageStore.Instance is null the batch is dropped.
                        if (images.Count > 0)
                        {
                            try
                            {
                                SQLiteImageStore.Instance?.AddThumbs(images.ToArray(), autoResize: true, dispose: false, jpegQuality: 95);
                            }
                            catch (Exception)
                            {
                                // best-effort; dispose images to avoid leaks on failure
                                foreach (var item in images) item.Image?.Dispose();
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException) { /* normal shutdown */ }
            catch (Exception) { }
        }

        public void Dispose()
        {
            try
            {
                IsDisposed = true;
                try
                { _cts?.Cancel(); }
                catch { }
                _queue?.CompleteAdding();
            }
            catch { }

            try
            {
                // Waits up to three seconds for the loop to notice cancellation before
                // interrupting the thread, and only then disposes the token and queue the loop
                // uses.
                if (!_thread.Join(3000)) _thread.Interrupt();
            }
            catch { }

            _cts?.Dispose();
            _queue?.Dispose();
        }
    }
}
