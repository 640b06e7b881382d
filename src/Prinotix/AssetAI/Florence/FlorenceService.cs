/*
 * Keeps one shared Florence captioner for the process, loading it on first use and disposing it
 * after three minutes with no caption or preload call. Caption and Preload take _gate, load
 * through EnsureLoaded, stamp the last-use time and re-arm a one-shot timer. The timer callback
 * takes the same lock, so the model cannot be disposed while a batch is running. Loading and
 * disposal also hold TextQueryPipeline.OrtInteropLock, which is shared with other ONNX Runtime
 * users.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Prinotix.AssetAI.TextSearch;
using Prinotix.Proxy;
using Prinotix.Shared;
using Microsoft.ML.OnnxRuntime;

namespace Prinotix.AssetAI.Florence
{
    // Loads the captioner on demand and unloads it after a few idle minutes.
    internal sealed class FlorenceService
    {
        private static readonly TimeSpan IdleUnload = TimeSpan.FromMinutes(3);
        private const int ParallelImages = 2;

        private static readonly Lazy<FlorenceService> LazyInstance = new Lazy<FlorenceService>(() => new FlorenceService());

        public static FlorenceService Instance { get { return LazyInstance.Value; } }

        private readonly object _gate = new object();
        private readonly Timer _idleTimer;
        private FlorenceCaptioner _captioner;
        private DateTime _lastUsedUtc;

        private FlorenceService()
        {
            // Created disarmed; only Caption and Preload arm it.
            _idleTimer = new Timer(OnIdleTick, null, Timeout.Infinite, Timeout.Infinite);
        }

        public string[] Caption(IReadOnlyList<string> imagePaths)
        {
            // One slot per path, in input order. An image that fails with a caught error keeps an
            // empty string.
            string[] results = new string[imagePaths.Count];
            lock (_gate)
            {
                FlorenceCaptioner captioner = EnsureLoaded();
                // Images are independent: two are captioned at a time.
                Parallel.For(0, imagePaths.Count, new ParallelOptions { MaxDegreeOfParallelism = ParallelImages }, i => results[i] = CaptionOne(captioner, imagePaths[i]));
                _lastUsedUtc = DateTime.UtcNow;
                // Due in three minutes with no period, so each call pushes the unload back and the
                // timer fires at most once per arming.
                _idleTimer.Change(IdleUnload, TimeSpan.FromMilliseconds(-1));
                // Summed over images (images overlap, so this is not wall time).
                Logging.Instance.Debug(string.Format("[Florence] time by stage (sum over {0} image(s)): {1}", imagePaths.Count, captioner.TakeTimings()));
            }
            return results;
        }

        public void Preload()
        {
            lock (_gate)
            {
                EnsureLoaded();
                _lastUsedUtc = DateTime.UtcNow;
                _idleTimer.Change(IdleUnload, TimeSpan.FromMilliseconds(-1));
            }
        }

        private static string CaptionOne(FlorenceCaptioner captioner, string path)
        {
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                using (Bitmap bitmap = new Bitmap(path))
                {
                    string caption = captioner.Caption(bitmap);
                    Logging.Instance.Debug(string.Format("[Florence] {0}: \"{1}\" in {2} ms", Path.GetFileName(path), caption, sw.ElapsedMilliseconds));
                    return caption;
                }
            }
            // Single bad image (corrupt header, unsupported format) shouldn't lose the
            // whole batch.
            catch (Exception ex) when (ex is ArgumentException || ex is IOException || ex is OutOfMemoryException || ex is OnnxRuntimeException)
            {
                // Other exception types are not caught here. Parallel.For rethrows them wrapped in
                // an AggregateException out of Caption.
                Logging.Instance.Warn("[Florence] cannot caption " + path + ": " + ex.Message);
                return string.Empty;
            }
        }

        private FlorenceCaptioner EnsureLoaded()
        {
            if (_captioner != null) return _captioner;
            string dir = AssetAIQuery.FlorenceModel.Directory;
            // Throws before _captioner is set, so a later call tries again once the model is
            // installed.
            if (!AssetAIQuery.FlorenceModel.IsInstalled(dir)) throw new FileNotFoundException("Florence-2 model is not installed: " + dir);
            bool gpu = FlorenceGpu.TryGetAdapter(out int deviceId, out string gpuReason);
            Logging.Instance.Info(gpu ? "[Florence] GPU for the vision encoder: " + gpuReason : "[Florence] CPU only: " + gpuReason);
            Stopwatch sw = Stopwatch.StartNew();
            long waitedMs;
            lock (TextQueryPipeline.OrtInteropLock)
            {
                // This records only the time spent acquiring the shared lock; the rest of the
                // logged time is the constructor.
                waitedMs = sw.ElapsedMilliseconds;
                // -1 is passed when no GPU adapter was found.
                _captioner = new FlorenceCaptioner(dir, gpu ? deviceId : -1);
            }
            Logging.Instance.Info(string.Format("[Florence] model loaded in {0} ms (waited for the ORT lock {1} ms)", sw.ElapsedMilliseconds, waitedMs));
            return _captioner;
        }

        private void OnIdleTick(object state)
        {
            lock (_gate)
            {
                // A tick already queued before a later call re-armed the timer still runs. The
                // elapsed-time check keeps it from unloading a recently used model.
                if (_captioner == null || DateTime.UtcNow - _lastUsedUtc < IdleUnload) return;
                // Dispose under the same lock as the other ORT users.
                lock (TextQueryPipeline.OrtInteropLock)
                {
                    _captioner.Dispose();
                    _captioner = null;
                }
                Logging.Instance.Debug("[Florence] model unloaded after idle");
            }
        }
    }
}
