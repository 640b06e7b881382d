/*
 * Wraps a native image upscaler in a lazily created singleton with a small state machine:
 * NotInitialized moves to Ready on a successful EnsureInitialized, or to Unavailable through Fail,
 * and Disable sets Disabled. EnsureInitialized loads the engine, opens a native session, applies
 * the anti-ring and output-size settings and times a warm-up, refusing machines slower than one
 * second per image. Upscale splits images into fixed-size batches and runs each batch while
 * holding _initLock, so Unload, Disable, Fail and Dispose cannot shut the session down in
 * mid-batch. Fail records the reason, marks the service Unavailable and releases the session only
 * when this object opened it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Prinotix.Proxy;

namespace Prinotix.Thumbnail.Upscale
{
    /// <summary>
    /// Neural-network enlargement of small material thumbnails through a native upscaler.
    /// A single shared instance; whenever the upscaler is missing, fails or is too slow
    /// the caller keeps the original images.
    /// </summary>
    public sealed class ImageUpscaleService : IDisposable
    {
        public const int NativeInputSize = 88;
        public const int ModelScale = 4;
        /// <summary>
        /// 88 * 4 = 352 pixels per side before any stored-size override.
        /// </summary>
        public const int NativeOutputSize = NativeInputSize * ModelScale;
        public const int DefaultStoredSize = 176;       // = 88 * 2
        public const int DefaultBatchSize = 4;
        public const int DefaultAntiRingTolerance = 6;

        /// <summary>
        /// Example: if the timed warm-up of a batch of 4 takes 4400 ms, that is 1100 ms per image,
        /// which exceeds this limit and makes the service Unavailable.
        /// </summary>
        private const double UnusableMillisecondsPerImage = 1000.0;
        /// <summary>
        /// Prefixed to LastError so callers can tell the too-slow case apart from other failures.
        /// </summary>
        public const string TooSlowMarker = "[upscaler-too-slow]";

        private const int ResultOk = 0;
        /// <summary>
        /// Counted as success during initialization, and this object then treats the session as its
        /// own to shut down.
        /// </summary>
        private const int ResultAlreadyInitialized = 3;
        /// <summary>
        /// An aborted run is not an error; whatever outputs it returned are still copied.
        /// </summary>
        private const int ResultAborted = 4;
        /// <summary>
        /// A rejected run records LastError but keeps the session and the Ready state.
        /// </summary>
        private const int ResultRejected = 5;

        private static readonly Lazy<ImageUpscaleService> LazyInstance =
            new Lazy<ImageUpscaleService>(() => new ImageUpscaleService(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        private readonly object _initLock = new object();
        /// <summary>
        /// Read without the lock in the fast paths below and in Upscale, and written under
        /// _initLock.
        /// </summary>
        private UpscaleState _state = UpscaleState.NotInitialized;
        private bool _disposed;

        private bool _nativeSessionAlive;      // only true if THIS object's UpscaleInit returned OK/AlreadyInit
        private int _deviceId = -1;            // -1 = CPU, >= 0 = GPU device id
        private int _batchSize = DefaultBatchSize;
        private int _antiRingTolerance = DefaultAntiRingTolerance;
        private int _storedSize = DefaultStoredSize;

        private ImageUpscaleService()
        {
        }

        public static ImageUpscaleService Instance => LazyInstance.Value;

        public UpscaleState State => _state;
        public int DeviceId => _deviceId;
        public int BatchSize => _batchSize;
        public bool IsGpu => _deviceId >= 0;
        public int AntiRingTolerance
        {
            get => _antiRingTolerance;
            // The value is always stored, but it reaches the native side only while Ready;
            // otherwise EnsureInitialized applies it after opening the session. StoredSize below
            // works the same way.
            set
            {
                _antiRingTolerance = value;
                if (_state == UpscaleState.Ready)
                    UpscaleNative.UpscaleSetAntiRing(value);
            }
        }
        public int StoredSize
        {
            get => _storedSize;
            set
            {
                _storedSize = value;
                if (_state == UpscaleState.Ready)
                    UpscaleNative.UpscaleSetOutputSize(value);
            }
        }
        /// <summary>
        /// A stored size of 0 or less falls back to the native 352 pixels; the default gives 176.
        /// </summary>
        public int EffectiveOutputSize => _storedSize > 0 ? _storedSize : NativeOutputSize;

        /// <summary>Last failure reason (diagnostics; never shown as a dialog).</summary>
        public string LastError { get; private set; }

        /// <summary>
        /// Loads the model and runs the throughput probe on first use. Cheap and idempotent
        /// afterwards. Returns false (and records why) when the engine is absent, the session
        /// fails, or the probe shows the machine is too slow - the caller then keeps
        /// the original images.
        /// </summary>
        public bool EnsureInitialized(int deviceId = -2, int batchSize = DefaultBatchSize)
        {
            // Checks made before taking the lock settle the common cases cheaply; they are
            // repeated under the lock because another thread may have finished or failed
            // initialization in between.
            if (_disposed)
                return false;
            if (_state == UpscaleState.Ready)
                return true;
            if (_state == UpscaleState.Unavailable || _state == UpscaleState.Disabled)
                return false;

            lock (_initLock)
            {
                if (_state == UpscaleState.Ready)
                    return true;
                if (_state == UpscaleState.Unavailable || _state == UpscaleState.Disabled)
                    return false;

                try
                {
                    if (!UpscaleEngineLocator.EnsureLoaded())
                    {
                        Fail(UpscaleEngineLocator.LastError);
                        return false;
                    }

                    // May be null when the directory cannot be created, and an empty string is
                    // then passed instead.
                    string graphCache = GetOptimizedGraphCacheDirectory();
                    var parameters = new UpscaleNative.UpscaleLoadParams
                    {
                        DeviceId = deviceId,
                        ThreadPriority = 1,
                        ExecutionMode = UpscaleNative.UpscaleExecutionMode.Adaptive
                    };

                    // The session is opened with NativeInputSize and DefaultBatchSize, while the
                    // batch size used for runs comes from the batchSize argument below.
                    int result = UpscaleNative.UpscaleInit(
                        UpscaleEngineLocator.ModelPath, graphCache ?? string.Empty, parameters,
                        NativeInputSize, DefaultBatchSize);

                    if (result != ResultOk && result != ResultAlreadyInitialized)
                    {
                        Fail("UpscaleInit failed (" + result + "): " + UpscaleNative.GetLastError());
                        return false;
                    }

                    _nativeSessionAlive = true;
                    // The device actually chosen by the native side replaces the requested
                    // deviceId.
                    _deviceId = UpscaleNative.UpscaleGetDeviceId();
                    // A batch size of 0 or less is clamped to 1.
                    _batchSize = Math.Max(1, batchSize);
                    UpscaleNative.UpscaleSetAntiRing(_antiRingTolerance);
                    UpscaleNative.UpscaleSetOutputSize(_storedSize);

                    // WarmUpAndMeasure calls Fail itself, so the state is already Unavailable when
                    // it returns false.
                    if (!WarmUpAndMeasure(_batchSize))
                        return false;

                    _state = UpscaleState.Ready;
                    return true;
                }
                catch (Exception exception)
                {
                    // Fail takes _initLock again; Monitor locks are re-entrant, so this does not
                    // block the owning thread.
                    Fail("Upscaler initialization threw: " + exception.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Batch size for the available video memory: 4 from 6 GB (or when unknown),
        /// 2 from 4 GB, else 1.
        /// </summary>
        public static int GetRecommendedBatchSize(long availableVramMb)
        {
            // Examples: 0 (unknown) gives 4, 8192 MB gives 4, 5000 MB gives 2 and 3000 MB gives 1.
            if (availableVramMb <= 0)
                return 4;
            if (availableVramMb >= 6144)
                return 4;
            if (availableVramMb >= 4096)
                return 2;
            return 1;
        }

        /// <summary>
        /// Releases the native session; a later EnsureInitialized loads it again.
        /// </summary>
        public void Unload()
        {
            // Only Ready goes back to NotInitialized, so Unavailable and Disabled survive an
            // unload.
            lock (_initLock)
            {
                if (_disposed)
                    return;
                ShutdownNative();
                if (_state == UpscaleState.Ready)
                    _state = UpscaleState.NotInitialized;
            }
        }

        /// <summary>Allows another initialization attempt after the upscaler was found unavailable.</summary>
        public void ResetUnavailable()
        {
            lock (_initLock)
            {
                // Only Unavailable is reset; Disabled stays for the rest of the session.
                if (_disposed || _state != UpscaleState.Unavailable)
                    return;
                _state = UpscaleState.NotInitialized;
                LastError = null;
            }
        }

        /// <summary>Disables the feature for the rest of the session.</summary>
        public void Disable()
        {
            lock (_initLock)
            {
                // The state is set before the shutdown, so no other caller can find Ready once the
                // lock is released.
                _state = UpscaleState.Disabled;
                ShutdownNative();
            }
        }

        private bool WarmUpAndMeasure(int batchSize)
        {
            // The first warm-up is untimed, so one-time startup costs do not count against the
            // throughput probe.
            int result = UpscaleNative.UpscaleWarmUp(batchSize);
            if (result != ResultOk)
            {
                Fail("Warm-up failed (" + result + "): " + UpscaleNative.GetLastError());
                return false;
            }

            // Throughput probe: the second warm-up is timed.
            Stopwatch timer = Stopwatch.StartNew();
            result = UpscaleNative.UpscaleWarmUp(batchSize);
            timer.Stop();

            if (result != ResultOk)
            {
                Fail("Warm-up failed (" + result + "): " + UpscaleNative.GetLastError());
                return false;
            }

            double perImage = timer.Elapsed.TotalMilliseconds / Math.Max(1, batchSize);
            if (perImage > UnusableMillisecondsPerImage)
            {
                Fail(string.Format(
                    "{0} Upscaler too slow on this machine ({1:F0} ms per image, device {2}) - feature disabled",
                    TooSlowMarker, perImage, _deviceId));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Upscales the given bitmaps in fixed native batches and stops at the first failed
        /// batch. Returns a parallel array - an index is null when aborted or failed, and the
        /// caller keeps the original image for those indices.
        /// </summary>
        public Bitmap[] Upscale(IList<Bitmap> images, CancellationToken token)
        {
            // An empty or null input gives an empty array; when not Ready the result has the
            // input's length and every entry is null.
            if (images == null || images.Count == 0)
                return new Bitmap[0];

            var results = new Bitmap[images.Count];
            if (_state != UpscaleState.Ready)
                return results;

            int offset = 0;
            while (offset < images.Count)
            {
                if (token.IsCancellationRequested)
                    break;

                // Example: 10 images with a batch size of 4 run as batches of 4, 4 and 2, and the
                // last batch is padded to 4.
                int realCount = Math.Min(_batchSize, images.Count - offset);
                // Stops at the first failed batch; the rest of results stays null.
                // The lock keeps Unload, Disable and Dispose from shutting the session down mid-batch.
                lock (_initLock)
                {
                    // Checked for every batch, so an Unload or Disable between batches ends the
                    // loop with the remaining entries null.
                    if (_disposed || _state != UpscaleState.Ready)
                        break;
                    if (!UpscaleFixedBatch(images, offset, realCount, results, token))
                        break;
                }

                // offset always advances by the fixed batch size.
                offset += _batchSize;
            }

            return results;
        }

        /// <summary>
        /// Upscales one batch of the configured size starting at offset. A short batch is
        /// padded by repeating its last image; only the real results are copied out. Images
        /// the native call did not return stay null.
        /// </summary>
        private bool UpscaleFixedBatch(IList<Bitmap> images, int offset, int realCount, Bitmap[] results, CancellationToken token)
        {
            // Every native call uses the configured batch size, whatever realCount is.
            int callSize = _batchSize;
            var inputs = new UpscaleNative.UpscaleImageIn[callSize];
            var outputs = new UpscaleNative.UpscaleImageOut[callSize];
            // Only real images are locked; padding entries reuse the last real image's locked
            // pointer.
            BitmapData[] locks = new BitmapData[realCount];

            try
            {
                UpscaleNative.UpscaleResetCancel();

                for (int i = 0; i < realCount; i++)
                {
                    Bitmap bitmap = images[offset + i];
                    // A null image ends this batch and, through the false return, the whole
                    // Upscale call; the finally block unlocks the images already locked.
                    if (bitmap == null)
                        return false;

                    // Locking as Format32bppArgb hands over the pixels in B, G, R, A byte order,
                    // converting other pixel formats on the way.
                    locks[i] = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                        ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    inputs[i] = new UpscaleNative.UpscaleImageIn
                    {
                        BgraData = locks[i].Scan0,
                        Width = bitmap.Width,
                        Height = bitmap.Height,
                        Stride = locks[i].Stride
                    };
                }

                // Example: realCount 2 of 4 copies inputs[1] into inputs[2] and inputs[3], so one
                // locked image is read three times.
                for (int i = realCount; i < callSize; i++)
                    inputs[i] = inputs[realCount - 1];

                bool abandonThread = false;
                // While the run is in progress, cancelling the token calls UpscaleCancel;
                // disposing the registration after the run stops later cancellations from reaching
                // the native side.
                using (token.Register(UpscaleNative.UpscaleCancel))
                {
                    int result = UpscaleNative.UpscaleRun(inputs, callSize, outputs);

                    switch (result)
                    {
                        case ResultOk:
                        case ResultAborted:
                            break;
                        default:
                            LastError = "UpscaleRun failed (" + result + "): " + UpscaleNative.GetLastError();
                            // Rejected keeps the session and lets Upscale go on to the next batch;
                            // any other error code makes the service Unavailable below.
                            abandonThread = result != ResultRejected;
                            break;
                    }
                }

                // Outputs that carry data are copied even when the run failed or was aborted, so a
                // partial batch still yields its finished images.
                for (int i = 0; i < realCount; i++)
                {
                    if (outputs[i].BgraData != IntPtr.Zero)
                        results[offset + i] = CopyToBitmap(outputs[i]);
                }

                if (abandonThread)
                {
                    // Fail runs while Upscale still holds _initLock, which the same thread can
                    // take again.
                    Fail(LastError);
                    return false;
                }
            }
            catch (Exception exception)
            {
                LastError = "Upscale threw: " + exception.Message;
                return false;
            }
            finally
            {
                for (int i = 0; i < realCount; i++)
                {
                    if (locks[i] != null)
                    {
                        try { images[offset + i].UnlockBits(locks[i]); }
                        catch (Exception) { /* original bitmap still usable */ }
                    }
                }

                // Native result buffers are freed on every path, including early returns, and only
                // after they have been copied.
                UpscaleNative.FreeResults(outputs, callSize);
            }
            return true;
        }
        

        /// <summary>
        /// Each output row is copied through a managed buffer of Width * 4 bytes: a width of 352
        /// gives 1408 bytes per row, read at the source stride and written at the bitmap's stride.
        /// </summary>
        private static Bitmap CopyToBitmap(UpscaleNative.UpscaleImageOut source)
        {
            var copy = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
            BitmapData data = null;
            try
            {
                data = copy.LockBits(new Rectangle(0, 0, source.Width, source.Height),
                    ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

                // The managed Bitmap may have its own stride; copy row by row.
                int rowBytes = source.Width * 4;
                var rowBuffer = new byte[rowBytes];
                for (int y = 0; y < source.Height; y++)
                {
                    Marshal.Copy(IntPtr.Add(source.BgraData, y * source.Stride), rowBuffer, 0, rowBytes);
                    IntPtr destination = IntPtr.Add(data.Scan0, y * data.Stride);
                    Marshal.Copy(rowBuffer, 0, destination, rowBytes);
                }
            }
            finally
            {
                if (data != null)
                    copy.UnlockBits(data);
            }

            return copy;
        }

        private static string GetOptimizedGraphCacheDirectory()
        {
            try
            {
                const string graphCacheSubDirectory = @"Prinotix\data\cache\upscale";
                // The cache lives under the user's local application data folder and is created on
                // first use.
                string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string cache = Path.Combine(local, graphCacheSubDirectory);
                if (!Directory.Exists(cache))
                    Directory.CreateDirectory(cache);
                return cache;
            }
            catch (Exception)
            {
                // Any failure to build or create the directory becomes null, and initialization
                // goes on without a cache.
                return null;
            }
        }

        private void Fail(string message)
        {
            // Callers already holding _initLock re-enter it, so Fail can be called from inside
            // initialization or a batch.
            lock (_initLock)
            {
                LastError = message;
                _state = UpscaleState.Unavailable;
                ShutdownNative();
            }
        }

        /// <summary>Releases the native context, but ONLY when this object's own init succeeded.</summary>
        private void ShutdownNative()
        {
            // A session opened by another object is left alone, as is one this object already shut
            // down.
            if (!_nativeSessionAlive)
                return;

            _nativeSessionAlive = false;
            try
            {
                // Errors from the native shutdown are swallowed; the device id is reset in either
                // case.
                UpscaleNative.UpscaleShutdown();
            }
            catch (Exception)
            {
            }

            _deviceId = -1;
        }

        /// <summary>
        /// The singleton itself stays reachable through Instance, but after this EnsureInitialized
        /// returns false and Unload and ResetUnavailable do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            lock (_initLock)
            {
                if (_disposed)
                    return;

                _disposed = true;
                try
                {
                    ShutdownNative();
                }
                catch (Exception)
                {
                }

                // The state reads NotInitialized, but the _disposed flag keeps initialization from
                // running again.
                _state = UpscaleState.NotInitialized;
                _deviceId = -1;
            }
        }
    }
}
