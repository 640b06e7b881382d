using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading;
using Prinotix.Proxy;
using Prinotix.Thumbnail.Upscale;

namespace Prinotix.Thumbnail.InteractiveRender
{
    /// <summary>
    /// Async bridge between material preview producers and the GPU upscaler. Producers hand over
    /// a copy of their preview; the upscaling itself runs on a dedicated background worker.
    /// </summary>
    internal sealed class MaterialPreviewUpscaleQueue : IDisposable
    {
        /// <summary>
        /// At the cap, EnqueueGallery refuses new work and returns false instead of growing the
        /// stack.
        /// </summary>
        private const int MaxGalleryQueueLength = 1500;
        private const int BatchDebounceMs = 150;        // let a render batch settle before building a batch

        // The large-preview request is single-slot: a newer request replaces (and disposes)
        // the previous one if the worker has not picked it up yet.
        private readonly ConcurrentStack<UpscaleRequest> _gallery = new ConcurrentStack<UpscaleRequest>();
        /// <summary>
        /// Auto-reset, so several Set calls before the worker waits collapse into a single wake-up.
        /// </summary>
        private readonly AutoResetEvent _wakeUp = new AutoResetEvent(false);
        private readonly object _startLock = new object();

        private volatile bool _enabled = true;
        /// <summary>
        /// Device id passed to EnsureInitialized; this starting value is replaced by the first
        /// Configure call.
        /// </summary>
        private int _deviceId = -2;
        private int _batchSize = 4;
        private int _antiRing = 6;

        private UpscaleRequest _pendingLarge;
        private Thread _worker;
        private volatile bool _stopping;
        private volatile bool _initialisationFailed;

        // Bumped whenever the whole upscale scope becomes stale.
        private long _generation;

        private bool _configured;
        private CancellationTokenSource _scope = new CancellationTokenSource();

        private MaterialPreviewUpscaleQueue() { }

        private static readonly Lazy<MaterialPreviewUpscaleQueue> LazyInstance =
            new Lazy<MaterialPreviewUpscaleQueue>(() => new MaterialPreviewUpscaleQueue(), LazyThreadSafetyMode.ExecutionAndPublication);

        public static MaterialPreviewUpscaleQueue Instance
        {
            get { return LazyInstance.Value; }
        }

        /// <summary>
        /// Apply UI settings: enabled / DirectML device / batch size / anti-ring tolerance.
        /// Disabling drops all queued work immediately.
        /// </summary>
        public void Configure(bool enabled, int deviceId, int batchSize, int antiRing)
        {
            if (batchSize < 1) batchSize = 1;
            // Skip when nothing changed after the first call, so repeated UI refreshes do not
            // reset the failed-initialisation state.
            if (_configured && _enabled == enabled && _deviceId == deviceId && _batchSize == batchSize && _antiRing == antiRing)
            {
                return;
            }

            bool wasEnabled = _enabled;
            bool becameEnabled = enabled && !wasEnabled;
            // Requires _configured, so the first Configure call with enabled false does not count
            // as a transition.
            bool becameDisabled = !enabled && wasEnabled && _configured;
            bool deviceChanged = _deviceId != deviceId;

            _enabled = enabled;
            _deviceId = deviceId;
            _batchSize = batchSize;
            _antiRing = antiRing;
            _configured = true;

            // Propagate the tolerance to the service so its next initialisation uses it.
            ImageUpscaleService.Instance.AntiRingTolerance = antiRing;

            // Clear the terminal failure flag so IsAvailable can become true again and the next
            // worker pass retries initialisation on the new device.
            if (enabled && (becameEnabled || deviceChanged))
            {
                _initialisationFailed = false;
                ImageUpscaleService.Instance.ResetUnavailable();
            }
            if (becameDisabled)
            {
                // Complete the waiting large request with a null result before draining, so its
                // caller is not left waiting.
                NotifyLargePreviewFailed();
                DrainGallery();
            }
            // Device / batch changes while enabled simply apply to the next EnsureInitialized.
        }

        /// <summary>True when polish results may be produced at all. Callers gate pixel work on this.</summary>
        public bool IsEnabled
        {
            get { return _enabled; }
        }

        /// <summary>Enabled, non-terminal. Gates *accepting* new work.</summary>
        public bool IsAvailable
        {
            get { return !_stopping && !_initialisationFailed && IsEnabled; }
        }

        /// <summary>
        /// The current scope. Requests carry the generation they were queued in; results from an
        /// older generation are stale.
        /// </summary>
        public long Generation
        {
            get { return Interlocked.Read(ref _generation); }
        }

        /// <summary>
        /// Post the current selection's large preview. Single-slot and replacing: a newer request
        /// supersedes, and the superseded request's copied bitmap is disposed.
        /// </summary>
        /// <returns>False if the request could not be accepted (disabled/unavailable); the caller disposes the preview.</returns>
        public bool RequestLargePreview(string key, Image source, Action<UpscaleRequest, Bitmap> onReady)
        {
            // On any false return the caller still owns and must dispose the source image.
            if (!IsAvailable || string.IsNullOrEmpty(key) || source == null || onReady == null)
            {
                return false;
            }

            Bitmap copy;
            try
            {
                // Copy so the caller can dispose or reuse its image while the worker reads this
                // bitmap on another thread.
                copy = new Bitmap(source);
            }
            catch (Exception)
            {
                return false;
            }

            var request = new UpscaleRequest { Key = key, Source = copy, OnReady = onReady, Generation = Generation };
            // Atomically take the slot; a request the worker has not yet taken is replaced and its
            // copy disposed.
            DisposeRequest(Interlocked.Exchange(ref _pendingLarge, request));

            EnsureWorkerStarted();
            _wakeUp.Set();
            // Recheck after publishing: initialisation may have failed or Dispose run between the
            // first check and the slot write.
            if (IsAvailable)
            {
                return true;
            }

            // The queue became unavailable meanwhile. If another owner already claimed the request,
            // it will handle the callback; otherwise take it back out of the slot and dispose it.
            if (!request.TryClaim())
            {
                return true;
            }
            // Clears the slot only if it still holds this request, so a newer request posted
            // meanwhile stays queued.
            Interlocked.CompareExchange(ref _pendingLarge, null, request);
            DisposeRequest(request);

            return false;
        }

        /// <summary>Post a browsing preview. Stale generations are dropped before upscaling.</summary>
        public bool EnqueueGallery(
            string key,
            Image source,
            Action<UpscaleRequest, Bitmap> onReady,
            Action<UpscaleRequest> onDropped = null)
        {
            if (!IsAvailable || string.IsNullOrEmpty(key) || source == null || onReady == null)
            {
                return false;
            }
            // Count on ConcurrentStack walks the list, and the check is not atomic with Push, so
            // the cap can be exceeded slightly under concurrency.
            if (_gallery.Count >= MaxGalleryQueueLength)
            {
                return false;
            }

            Bitmap copy;
            try
            {
                copy = new Bitmap(source);
            }
            catch (Exception)
            {
                return false;
            }

            // A stack, so the newest browsing previews are upscaled first.
            _gallery.Push(new UpscaleRequest
            {
                Key = key,
                Source = copy,
                OnReady = onReady,
                OnDropped = onDropped,
                Generation = Generation,
            });
            EnsureWorkerStarted();
            _wakeUp.Set();
            return true;
        }

        /// <summary>
        /// Invalidate the active upscale scope and drop every unfinished request, disposing
        /// their copied bitmaps.
        /// </summary>
        public void CancelScope()
        {
            // Bump the generation first so a batch already popped by the worker sees its requests
            // as stale.
            Interlocked.Increment(ref _generation);
            DisposeRequest(Interlocked.Exchange(ref _pendingLarge, null));
            DrainGallery();

            // Leave one fresh token in place and cancel the old one.
            CancellationTokenSource old = Interlocked.Exchange(ref _scope, new CancellationTokenSource());
            try
            {
                old.Cancel();
                old.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private void EnsureWorkerStarted()
        {
            // Unlocked fast path; the lock below repeats the check so only one thread is ever
            // created.
            if (_worker != null || _stopping)
            {
                return;
            }

            lock (_startLock)
            {
                if (_worker != null || _stopping)
                {
                    return;
                }

                _worker = new Thread(WorkerLoop)
                {
                    Name = "MaterialPreviewUpscale",
                    IsBackground = true,
                    Priority = ThreadPriority.BelowNormal,
                };
                _worker.SetApartmentState(ApartmentState.MTA);
                _worker.Start();
            }
        }

        private void WorkerLoop()
        {
            while (!_stopping)
            {
                try
                {
                    if (!HasWork())
                    {
                        // Timeout of one second also lets the loop notice _stopping if a wake-up
                        // is missed.
                        _wakeUp.WaitOne(1000);
                        continue;
                    }
                    if (!EnsureServiceReady())
                    {
                        // Initialisation failed: queued work was dropped; the worker stays alive
                        // and retries initialisation when new work arrives after Configure.
                        continue;
                    }
                    ProcessOnce();
                }
                catch (Exception ex)
                {
                    // Log and keep the worker alive.
                    Logging.Instance.TraceDebug(Logging.GetCurrentMethod() + " " + ex, 2);
                }
            }
        }

        private bool HasWork()
        {
            return Volatile.Read(ref _pendingLarge) != null || !_gallery.IsEmpty;
        }

        private bool EnsureServiceReady()
        {
            if (ImageUpscaleService.Instance.State == UpscaleState.Ready)
            {
                return true;
            }

            // Mirror the tolerance into the service before it initialises.
            ImageUpscaleService.Instance.AntiRingTolerance = _antiRing;

            if (ImageUpscaleService.Instance.EnsureInitialized(_deviceId, _batchSize))
            {
                return true;
            }

            _initialisationFailed = true;
            Logging.Instance.TraceDebug("Material preview upscaler unavailable: " + ImageUpscaleService.Instance.LastError, 2);

            // A Large request already queued must not hang its caller forever.
            NotifyLargePreviewFailed();
            DropEverything();
            return false;
        }

        private void ProcessOnce()
        {
            // Batch size comes from the initialised service, not _batchSize, since settings only
            // apply on the next initialisation.
            int size = Math.Max(1, ImageUpscaleService.Instance.BatchSize);
            var batch = new System.Collections.Generic.List<UpscaleRequest>(size);

            UpscaleRequest large = Interlocked.Exchange(ref _pendingLarge, null);
            if (large != null)
            {
                batch.Add(large);
            }

            // Idle start: when there is no large request, give the rest of a render batch a
            // moment to enqueue so the batch fills up.
            if (batch.Count < size && !_gallery.IsEmpty)
            {
                if (batch.Count == 0)
                {
                    // Sleep only when no large request is waiting, so the large preview is never
                    // delayed by the debounce.
                    Thread.Sleep(BatchDebounceMs);
                }
                var drained = new UpscaleRequest[size - batch.Count];
                // TryPopRange returns fewer than requested when the stack holds fewer; e.g. size 4
                // with a large request pops at most 3.
                int popped = _gallery.TryPopRange(drained);
                for (int i = 0; i < popped; i++)
                {
                    batch.Add(drained[i]);
                }
            }

            if (batch.Count == 0)
            {
                return;
            }

            // Drop requests from a stale generation before upscaling.
            long generation = Generation;
            // Capture the token once so every request in this batch is judged against the same
            // scope.
            CancellationToken token = Volatile.Read(ref _scope).Token;
            // Walk backwards so RemoveAt does not shift entries not yet checked.
            for (int index = batch.Count - 1; index >= 0; index--)
            {
                if (batch[index].Generation != generation)
                {
                    DropRequest(batch[index]);
                    batch.RemoveAt(index);
                }
            }
            if (batch.Count == 0)
            {
                return;
            }

            var sources = new System.Collections.Generic.List<Bitmap>(batch.Count);
            foreach (UpscaleRequest request in batch)
            {
                sources.Add(request.Source);
            }

            Bitmap[] results;
            try
            {
                results = ImageUpscaleService.Instance.Upscale(sources, token);
            }
            catch (Exception ex)
            {
                Logging.Instance.TraceDebug(Logging.GetCurrentMethod() + " " + ex, 2);
                // On failure every request gets a null result through OnReady rather than being
                // dropped.
                results = new Bitmap[batch.Count];
            }

            for (int index = 0; index < batch.Count; index++)
            {
                UpscaleRequest request = batch[index];
                // Tolerates a result array shorter than the batch; missing entries become null.
                Bitmap result = results.Length > index ? results[index] : null;

                // Another owner may already have claimed this request. Never invoke twice;
                // discard the result and still dispose the request.
                if (!request.TryClaim())
                {
                    if (result != null) result.Dispose();
                    DisposeRequest(request);
                    continue;
                }

                if (token.IsCancellationRequested)
                {
                    if (result != null) result.Dispose();
                    NotifyDropped(request);
                }
                else
                {
                    try
                    {
                        request.OnReady(request, result);
                    }
                    catch (Exception ex)
                    {
                        // After a throwing callback the result is disposed here; on success
                        // ownership of the result passes to OnReady.
                        if (result != null) result.Dispose();
                        Logging.Instance.TraceDebug(Logging.GetCurrentMethod() + " " + ex, 2);
                    }
                }

                // The source copy is disposed in every path once the request has been handled.
                DisposeRequest(request);
            }
        }

        private void NotifyLargePreviewFailed()
        {
            UpscaleRequest pending = Interlocked.Exchange(ref _pendingLarge, null);
            if (pending == null)
            {
                return;
            }

            // If someone else already claimed the request, do not produce a second result for it.
            if (!pending.TryClaim())
            {
                return;
            }

            try
            {
                // A null bitmap tells the caller no upscaled image will come.
                pending.OnReady(pending, null);
            }
            catch (Exception ex)
            {
                Logging.Instance.TraceDebug(Logging.GetCurrentMethod() + " " + ex, 2);
            }
            finally
            {
                DisposeRequest(pending);
            }
        }

        private void DropEverything()
        {
            // Bumping the generation makes any batch already popped by the worker stale as well.
            Interlocked.Increment(ref _generation);
            DisposeRequest(Interlocked.Exchange(ref _pendingLarge, null));
            DrainGallery();
        }

        private void DrainGallery()
        {
            UpscaleRequest request;
            while (_gallery.TryPop(out request))
            {
                DropRequest(request);
            }
        }

        // Claim first so OnDropped fires at most once for a request.
        private static void DropRequest(UpscaleRequest request)
        {
            if (request == null)
            {
                return;
            }

            // Requests without OnDropped are disposed without being claimed.
            if (request.OnDropped != null && request.TryClaim())
            {
                NotifyDropped(request);
            }

            DisposeRequest(request);
        }

        private static void NotifyDropped(UpscaleRequest request)
        {
            try
            {
                if (request.OnDropped != null) request.OnDropped(request);
            }
            catch (Exception ex)
            {
                Logging.Instance.TraceDebug(Logging.GetCurrentMethod() + " " + ex, 2);
            }
        }

        private static void DisposeRequest(UpscaleRequest request)
        {
            if (request == null)
            {
                return;
            }
            try
            {
                if (request.Source != null) request.Source.Dispose();
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            if (_stopping)
            {
                return;
            }

            _stopping = true;
            _wakeUp.Set();
            Thread worker = _worker;
            if (worker != null)
            {
                // Bounded wait; a worker stuck inside Upscale is abandoned, which is possible
                // because it is a background thread.
                worker.Join(TimeSpan.FromSeconds(2));
            }

            // Runs after the join so the worker cannot be holding requests that are disposed here,
            // unless the join timed out.
            DropEverything();
            try { _wakeUp.Dispose(); } catch (Exception) { }
            try { Volatile.Read(ref _scope).Dispose(); } catch (Exception) { }
        }
    }
}
