/*
 * Installs an ONNX model into a fixed folder under the given AI path. The archive comes either
 * from ModelCache or from an ExtWebClient download into the temp directory, and is then extracted.
 * DownloadIfNeeded requests the full archive when the visual model file is missing or too small,
 * or only the text-encoder archive when just that part fails its size checks. Control then passes
 * through StartDownload, OnDownloadCompleted and InstallFromArchive, and a full archive without
 * text encoder files chains into a text-encoder download. Rate-limited downloads get one delayed
 * retry, and deferred steps run on WinForms timers. The shared _isDownloading and _kind fields
 * keep the run busy until DownloadCompleted is raised.
 */
using Prinotix.Manager.Install.Helpers;
using Prinotix.Manager.Install.Localization;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Forms;

namespace Prinotix.Manager.Install
{
    using Prinotix.Manager.Install.Localization;
    /// <summary>
    /// Downloads an AI model archive and extracts it into the config folder. Validation after
    /// extraction rejects anything that does not look like the requested model variant.
    /// </summary>
    internal class AIModelDownloader
    {
        #region Constants

        internal static readonly string DownloadUrl = Settings.Address("https://downloads.example/content/product-info.php?onnx");
        internal static readonly string TextEncoderDownloadUrl = Settings.Address("https://downloads.example/content/product-info.php?onnx-text_encoder");

        /// <summary>
        /// Keys under which ModelCache holds each archive kind; CacheFileName maps a DownloadKind
        /// to one of these.
        /// </summary>
        internal const string CacheFileNameFull = "clip-vit-l14-full.zip";
        internal const string CacheFileNameTextEncoder = "clip-vit-l14-text_encoder.zip";
        internal const string OnnxFileName = "clip_visual_l14@226.onnx";
        internal const string TextEncoderSubDir = "text_encoder";
        internal const string TextEncoderOnnxFileName = "clip_text_l14.onnx";
        internal const string TextEncoderVocabFileName = "bpe_simple_vocab_16e6.txt.gz";

        private enum DownloadKind
        {
            /// <summary>
            /// None means no attempt is in progress; it is set after a successful install and after
            /// a cancel that was deferred through the cancel timer.
            /// </summary>
            None = 0,
            FullArchive = 1,
            TextEncoderOnly = 2
        }

        /// <summary>
        /// Relative to the AI path; the constructor appends it after trimming trailing separators,
        /// so "D:\AI\" and "D:\AI" give the same model folder.
        /// </summary>
        private const string ModelSubDir = @"config\ViT-L_14";
        /// <summary>
        /// These minimums are the only validity check: a 900 MB visual model file counts as not
        /// installed and triggers the full archive again.
        /// </summary>
        private const long MinModelBytes = 1073741824; // 1 GB
        private const long MinTextEncoderBytes = 419430400; // 400 MB
        private const long MinVocabBytes = 524288; // 512 KB

        #endregion Constants

        #region Members

        private readonly string _targetPath;
        private readonly string _textEncoderDir;
        private readonly string _textEncoderOnnxPath;
        private readonly string _textEncoderVocabPath;
        private readonly IWin32Window _owner;

        /// <summary>
        /// Non-null only while a web download is in flight; Cancel uses this to choose between
        /// CancelAsync and the deferred cancel path.
        /// </summary>
        private ExtWebClient _downloadClient;
        private bool _isDownloading;
        private DownloadKind _kind;
        /// <summary>
        /// Counts rate-limit retries for the current kind; TryScheduleRetry allows at most one, and
        /// StartDownload resets it when the kind changes.
        /// </summary>
        private int _retryNumber;
        private Timer _retryTimer;
        private Timer _cancelTimer;
        /// <summary>
        /// Set while a deferred cancel is queued so repeated Cancel calls do not queue a second
        /// completion.
        /// </summary>
        private bool _cancelPending;
        /// <summary>
        /// Once set, it is never cleared on this instance, so every later StartDownload of either
        /// kind skips the cache and downloads.
        /// </summary>
        private bool _cacheRejected;
        private Timer _cacheTimer;

        #endregion Members

        /// <summary>
        /// Becomes true in StartDownload and stays true through retries, cache extraction and a
        /// chained text-encoder download; each path that raises DownloadCompleted clears it first.
        /// </summary>
        public bool HasPendingDownloads => _isDownloading;

        /// <summary>
        /// Both parts must pass their size checks; DownloadIfNeeded uses the two halves separately
        /// to choose which archive to fetch.
        /// </summary>
        public bool IsModelInstalled {
            get { return IsVisualModelInstalled && IsTextEncoderInstalled; }
        }

        public bool IsVisualModelInstalled {
            get { return IsValidFile(_targetPath, MinModelBytes); }
        }

        public bool IsTextEncoderInstalled {
            get {
                return IsValidFile(_textEncoderOnnxPath, MinTextEncoderBytes) &&
                       IsValidFile(_textEncoderVocabPath, MinVocabBytes);
            }
        }

        public string TargetDirectory {
            get { return Path.GetDirectoryName(_targetPath); }
        }

        public string TextEncoderDirectory {
            get { return _textEncoderDir; }
        }

        /// <summary>
        /// Any exception from the file system (access denied, bad path) is treated as a missing
        /// file rather than propagated, so the properties never throw.
        /// </summary>
        private static bool IsValidFile(string path, long minBytes)
        {
            try {
                return File.Exists(path) && new FileInfo(path).Length >= minBytes;
            } catch {
                return false;
            }
        }

        #region Events

        public event EventHandler DownloadStarted;
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;
        public event AsyncCompletedEventHandler DownloadCompleted;
        public event EventHandler<DownloadRetryEventArgs> RetryScheduled;

        /// <summary>True when DownloadCompleted belongs to a text-encoder-only download.</summary>
        public bool IsDownloadingTextEncoder {
            get { return _kind == DownloadKind.TextEncoderOnly; }
        }

        #endregion Events

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AIModelDownloader"/> class.
        /// </summary>
        /// <param name="aiPath">AI Path.</param>
        /// <param name="owner">Owner window for modal prompts. Null keeps them unowned (for example console mode).</param>
        public AIModelDownloader(string aiPath, IWin32Window owner = null)
        {
            // The text encoder folder is nested inside the model folder, which is why an archive
            // carrying a "text_encoder/" prefix can be extracted into the model folder directly.
            var modelDir = Path.Combine(aiPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), ModelSubDir);
            _targetPath = Path.Combine(modelDir, OnnxFileName);
            _textEncoderDir = Path.Combine(modelDir, TextEncoderSubDir);
            _textEncoderOnnxPath = Path.Combine(_textEncoderDir, TextEncoderOnnxFileName);
            _textEncoderVocabPath = Path.Combine(_textEncoderDir, TextEncoderVocabFileName);
            _owner = owner;
        }

        #endregion Constructor

        /// <summary>
        /// Downloads only the missing parts: the full archive when the visual model is absent, or just
        /// the text encoder archive when only that part is missing (or invalid).
        /// </summary>
        public bool DownloadIfNeeded()
        {
            // A missing visual model always selects the full archive, even if the text encoder is
            // already valid.
            if (!IsVisualModelInstalled) {
                return StartDownload(DownloadKind.FullArchive);
            }

            // Short-circuits to false with nothing started when both parts are already installed.
            return !IsTextEncoderInstalled && StartDownload(DownloadKind.TextEncoderOnly);
        }

        public void Cancel()
        {
            // Pending retry and cache-extract timers are stopped first, so a step that has only
            // been scheduled never runs after a cancel.
            StopRetryTimer();
            StopCacheTimer();
            // An active web download finishes through OnDownloadCompleted with Cancelled set,
            // which raises the completion event; nothing more is needed here.
            if (_downloadClient != null) {
                _downloadClient.CancelAsync();
                return;
            }

            // Nothing is running, or a cancel completion is already queued.
            if (!_isDownloading || _cancelPending) {
                return;
            }

            // A cache extraction is running: it is not interruptible, but the completion
            // event still has to fire so the installer leaves its busy state.
            _cancelPending = true;
            // The 1 ms WinForms timer runs FinishAsCancelled from the message loop after Cancel
            // has returned, so callers see the completion event asynchronously, as they would for
            // a web cancel.
            _cancelTimer = new Timer { Interval = 1 };
            _cancelTimer.Tick += (s, e) => { StopCancelTimer(); FinishAsCancelled(); };
            _cancelTimer.Start();
        }

        private void FinishAsCancelled()
        {
            // Resets all run state before raising the event, so a handler may call
            // DownloadIfNeeded again and start fresh with a zeroed retry count.
            _cancelPending = false;
            _isDownloading = false;
            _kind = DownloadKind.None;
            _retryNumber = 0;
            UserPrompt.Show(_owner, Strings.AI_DownloadCancelled, Strings.AI_Caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, DialogResult.OK, Logger.MessageType.Error);
            DownloadCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, cancelled: true, userState: null));
        }

        private void StopCancelTimer()
        {
            if (_cancelTimer == null) {
                return;
            }

            _cancelTimer.Stop();
            _cancelTimer.Dispose();
            _cancelTimer = null;
        }

        private bool StartDownload(DownloadKind kind)
        {
            // A retry or a restart after a rejected cache keeps the same kind and so keeps the
            // retry count; switching from the full archive to the text encoder starts the count at
            // zero.
            var sameAttempt = _kind == kind;
            _kind = kind;
            if (!sameAttempt) {
                _retryNumber = 0;
            }

            var destDir = kind == DownloadKind.FullArchive
                              ? Path.GetDirectoryName(_targetPath)
                              : _textEncoderDir;
            // A failure here is swallowed; ExtractAll creates the folder again and reports the
            // real error if it still cannot.
            try {
                if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir)) {
                    Directory.CreateDirectory(destDir);
                }
            } catch {
                // Let extraction surface a proper error if the directory is really unusable.
            }

            // Set before either branch so HasPendingDownloads is already true when DownloadStarted
            // handlers run.
            _isDownloading = true;

            // Archives cached on a previous run are extracted instead of being downloaded again.
            if (!_cacheRejected) {
                // A non-null result is used as the archive path and extracted on the next timer
                // tick instead of downloading.
                var cached = ModelCache.TryGetArchive(CacheFileName(kind));
                if (cached != null) {
                    DownloadStarted?.Invoke(this, EventArgs.Empty);
                    ScheduleCacheExtract(cached, kind);
                    return true;
                }
            }

            var url = kind == DownloadKind.FullArchive ? DownloadUrl : TextEncoderDownloadUrl;
            var zipName = kind == DownloadKind.FullArchive
                              ? "clip_visual_l14@226.onnx.zip"
                              : "text_encoder.zip";
            // The temp file name depends only on the kind, so the full and text-encoder downloads
            // never share a file.
            var tempFile = Path.Combine(Path.GetTempPath(), zipName);
            _downloadClient = new ExtWebClient();
            _downloadClient.Headers[HttpRequestHeader.UserAgent] = "PrinotixInstaller/1";
            // Progress is forwarded with the web client as sender, not this downloader.
            _downloadClient.DownloadProgressChanged += (s, e) => DownloadProgressChanged?.Invoke(s, e);
            _downloadClient.DownloadFileCompleted += OnDownloadCompleted;

            DownloadStarted?.Invoke(this, EventArgs.Empty);
            // The temp path is also passed as the user state, which OnDownloadCompleted reads back
            // from e.UserState to find the archive.
            _downloadClient.DownloadFileAsync(new Uri(url), tempFile, tempFile);
            return true;
        }

        #region Event Handlers

        private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The client is released first so that a later Cancel no longer sees an active
            // download and takes the deferred-cancel path instead.
            _downloadClient?.Dispose();
            _downloadClient = null;

            if (e.Cancelled) {
                _isDownloading = false;
                UserPrompt.Show(_owner, Strings.AI_DownloadCancelled, Strings.AI_Caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, DialogResult.OK, Logger.MessageType.Error);
                DownloadCompleted?.Invoke(sender, e);
                return;
            }

            if (e.Error != null) {
                // A scheduled retry keeps _isDownloading true and raises no completion; the timer
                // restarts the same kind later.
                if (TryScheduleRetry(e.Error)) {
                    return;
                }

                // A rate-limit error reaches here only after its one retry has been used, so the
                // user sees the rate-limit message instead of the raw error.
                var reason = DownloadRetryPolicy.IsRateLimited(e.Error)
                                 ? Strings.AI_DownloadRateLimited
                                 : string.Format(Strings.AI_DownloadFailed, e.Error.Message);
                UserPrompt.Show(_owner, reason, Strings.AI_Caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, DialogResult.OK, Logger.MessageType.Error);
                _isDownloading = false;
                DownloadCompleted?.Invoke(sender, e);
                return;
            }

            // The kind comes from _kind, which still names the download that just finished.
            InstallFromArchive(sender, e.UserState as string, _kind, fromCache: false);
        }

        private static string CacheFileName(DownloadKind kind)
        {
            return kind == DownloadKind.FullArchive ? CacheFileNameFull : CacheFileNameTextEncoder;
        }

        /// <summary>
        /// Extraction is deferred by a 1 ms timer, so StartDownload returns and DownloadStarted
        /// handlers run before the blocking extraction on the UI thread.
        /// </summary>
        private void ScheduleCacheExtract(string archivePath, DownloadKind kind)
        {
            StopCacheTimer();
            _cacheTimer = new Timer { Interval = 1 };
            _cacheTimer.Tick += (s, e) => {
                StopCacheTimer();
                InstallFromArchive(this, archivePath, kind, fromCache: true);
            };
            _cacheTimer.Start();
        }

        private void StopCacheTimer()
        {
            if (_cacheTimer == null) {
                return;
            }

            _cacheTimer.Stop();
            _cacheTimer.Dispose();
            _cacheTimer = null;
        }

        /// <summary>
        /// Extracts an archive, validates the result and completes the download. A corrupt
        /// cached archive is discarded and replaced by a download; a corrupt download is
        /// reported to the user.
        /// </summary>
        private void InstallFromArchive(object sender, string archivePath, DownloadKind kind, bool fromCache)
        {
            try {
                // A missing archive skips extraction, but validation still runs, so files already
                // in place can complete the step.
                if (File.Exists(archivePath)) {
                    ExtractDownload(archivePath, kind);
                }
                ValidateExtracted(kind);

                // Only a fresh download is stored in the cache and then removed from temp; a
                // cached archive is left where it is. A failed temp delete is ignored.
                if (!fromCache && File.Exists(archivePath)) {
                    ModelCache.Store(CacheFileName(kind), archivePath);
                    try { File.Delete(archivePath); } catch { }
                }
            } catch (Exception ex) {
                // The first failed cache extraction on this instance drops that cache entry and
                // downloads instead; because _cacheRejected is now set, StartDownload goes
                // straight to the web.
                if (fromCache && !_cacheRejected) {
                    _cacheRejected = true;
                    Logger.Write("Cached archive '" + archivePath + "' is unusable (" + ex.Message + ") — downloading instead.", Logger.MessageType.Error);
                    ModelCache.Remove(CacheFileName(kind));
                    StartDownload(kind);
                    return;
                }

                // A failed fresh download is deleted so a corrupt temp file is not reused later.
                if (!fromCache) {
                    try {
                        if (File.Exists(archivePath)) {
                            File.Delete(archivePath);
                        }
                    } catch { }
                }

                UserPrompt.Show(_owner, string.Format(Strings.AI_InstallFailed, ex.Message), Strings.AI_Caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, DialogResult.OK, Logger.MessageType.Error);
                _isDownloading = false;
                DownloadCompleted?.Invoke(sender, new AsyncCompletedEventArgs(ex, false, null));
                return;
            }

            // Example: the visual model validated, but the full archive held no text_encoder
            // files, so the run continues as a text-encoder download and DownloadCompleted waits
            // for that second step.
            if (kind == DownloadKind.FullArchive && !IsTextEncoderInstalled) {
                // The archive itself ships without text_encoder/: fill that part in with the
                // separate text encoder archive.
                Logger.Write("AI model archive contains no text_encoder folder — downloading the text model separately.", Logger.MessageType.Info);
                StartDownload(DownloadKind.TextEncoderOnly);
                return;
            }

            // Clearing _kind here means the next DownloadIfNeeded starts with a retry count of
            // zero.
            _isDownloading = false;
            _kind = DownloadKind.None;
            DownloadCompleted?.Invoke(sender, new AsyncCompletedEventArgs(null, false, null));
        }

        /// <summary>
        /// Schedules one retry for a rate-limited download. Returns true when the retry was
        /// scheduled, keeping the installer busy until it runs.
        /// </summary>
        private bool TryScheduleRetry(Exception error)
        {
            // Example: the first 429 sets _retryNumber to 1 and schedules a retry; a second 429
            // for the same kind fails this check and is reported.
            if (!DownloadRetryPolicy.IsRateLimited(error) || _retryNumber >= 1) {
                return false;
            }

            _retryNumber++;
            var delay = DownloadRetryPolicy.GetDelay(error, _retryNumber);
            // Captured for the timer callback, so the retry restarts the kind that was
            // rate-limited.
            var retryKind = _kind;

            // Logs, for example, "retry 1/1 in 30s".
            Logger.Write(string.Format("AI model download rate-limited (429), retry {0}/", _retryNumber) +
                         string.Format("{0} in {1:F0}s", 1, delay.TotalSeconds),
                         Logger.MessageType.Info);
            RetryScheduled?.Invoke(this, new DownloadRetryEventArgs((int)delay.TotalSeconds));

            StopRetryTimer();
            // The wait is at least one second: a computed delay of 0.2 s becomes 1000 ms, and 30 s
            // stays 30000 ms.
            _retryTimer = new Timer { Interval = Math.Max(1000, (int)delay.TotalMilliseconds) };
            _retryTimer.Tick += (s, e) => {
                StopRetryTimer();
                StartDownload(retryKind);
            };
            _retryTimer.Start();
            return true;
        }

        private void StopRetryTimer()
        {
            if (_retryTimer == null) {
                return;
            }

            _retryTimer.Stop();
            _retryTimer.Dispose();
            _retryTimer = null;
        }

        /// <summary>
        /// Checks the extracted files of the requested model variant; an incomplete model file is
        /// deleted and an exception is thrown.
        /// </summary>
        private void ValidateExtracted(DownloadKind kind)
        {
            // The full archive is judged only by the visual model file; InstallFromArchive checks
            // the text encoder separately afterwards.
            if (kind == DownloadKind.FullArchive) {
                if (IsVisualModelInstalled) {
                    return;
                }

                try {
                    // The undersized file is removed so a later check does not find it, and the
                    // thrown exception leads InstallFromArchive into its cache-fallback or error
                    // path.
                    if (File.Exists(_targetPath)) {
                        File.Delete(_targetPath);
                    }
                } catch { }
                throw new Exception("Downloaded AI model is incomplete or invalid (expected > 1 GB).");
            }

            if (IsTextEncoderInstalled) {
                return;
            }

            try {
                if (File.Exists(_textEncoderOnnxPath)) {
                    File.Delete(_textEncoderOnnxPath);
                }
            } catch { }
            throw new Exception("Downloaded AI text model is incomplete or invalid (expected "
                                + TextEncoderOnnxFileName + " > 400 MB and " + TextEncoderVocabFileName + ").");
        }

        #endregion Event Handlers

        #region Helper Methods

        private void ExtractDownload(string zipPath, DownloadKind kind)
        {
            var modelDir = Path.GetDirectoryName(_targetPath);
            // A standalone text-encoder download ships its files directly (flat), while archives that
            // contain the full original path (text_encoder/clip_text_l14.onnx) extract into the model dir.
            var baseDir = kind == DownloadKind.TextEncoderOnly && !HasTextEncoderPrefix(zipPath)
                              ? _textEncoderDir
                              : modelDir;
            ExtractAll(zipPath, baseDir);
        }

        private static bool HasTextEncoderPrefix(string zipPath)
        {
            // Zip entry names use forward slashes, and the match ignores case, so one entry such
            // as "TEXT_ENCODER/x" is enough to select the nested layout.
            const string prefix = TextEncoderSubDir + "/";
            using (var archive = System.IO.Compression.ZipFile.OpenRead(zipPath)) {
                foreach (var entry in archive.Entries) {
                    if (entry.FullName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) {
                        return true;
                    }
                }
            }
            return false;
        }

        private static void ExtractAll(string zipPath, string baseDir)
        {
            if (!Directory.Exists(baseDir)) {
                Directory.CreateDirectory(baseDir);
            }

            // The trailing separator makes the prefix check exact: with base "C:\m", an entry
            // resolving to "C:\mx\f" does not match "C:\m\".
            var canonicalBase = Path.GetFullPath(baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)) + Path.DirectorySeparatorChar;
            var extracted = 0;

            using (var archive = System.IO.Compression.ZipFile.OpenRead(zipPath)) {
                foreach (var entry in archive.Entries) {
                    // Entries with an empty file name are folders and are only created implicitly
                    // by the files inside them.
                    if (string.IsNullOrEmpty(entry.Name)) {
                        continue; // directory entry
                    }

                    // Leading separators are trimmed so an entry such as "/f" is not treated as
                    // rooted, which would make Path.Combine drop baseDir.
                    var relativePath = entry.FullName.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
                    var destinationPath = Path.GetFullPath(Path.Combine(baseDir, relativePath));

                    // Guard against path traversal inside the archive.
                    if (!destinationPath.StartsWith(canonicalBase, StringComparison.OrdinalIgnoreCase)) {
                        // An entry such as "../f" resolves outside the base and is skipped
                        // silently rather than failing the whole archive.
                        continue;
                    }

                    var destinationDir = Path.GetDirectoryName(destinationPath);
                    if (!string.IsNullOrEmpty(destinationDir) && !Directory.Exists(destinationDir)) {
                        Directory.CreateDirectory(destinationDir);
                    }

                    // ExtractToFile without overwrite throws if the file exists, so the old copy
                    // is deleted first.
                    if (File.Exists(destinationPath)) {
                        File.Delete(destinationPath);
                    }

                    entry.ExtractToFile(destinationPath);
                    extracted++;
                }
            }

            // An archive with only folders or only skipped entries counts as broken, which sends a
            // cached archive to the download fallback.
            if (extracted == 0) {
                throw new Exception("No files found in the downloaded archive.");
            }
        }

        #endregion Helper Methods
    }
}
