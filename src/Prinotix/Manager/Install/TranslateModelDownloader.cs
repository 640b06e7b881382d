using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Manager.Install.Helpers;
using Prinotix.Manager.Install.Localization;
using static Prinotix.Shared.AssetAI;

using LanguageInfo = Prinotix.Shared.AssetAI.TranslateModels.LanguageInfo;

namespace Prinotix.Manager.Install
{
    using Prinotix.Manager.Install.Localization;
    /// <summary>
    /// Downloads the optional Offline Translation model of one language into
    /// the folder AssetAI's offline translation scans
    /// (<c>&lt;AI root&gt;\config\translate\&lt;language folder&gt;</c>).
    ///
    /// Downloaded archives are kept in the model cache (<see cref="ModelCache"/>)
    /// and reused for later installs; if a cached archive turns out to be
    /// unusable, it is downloaded again.
    ///
    /// The whole zip is downloaded to a temporary location, every entry is
    /// extracted flat into TargetDirectory, and the zip is then moved to the
    /// cache.
    /// </summary>
    internal class TranslateModelDownloader
    {
        /// <summary>Per-language model archive URL; the short code is appended.</summary>
        private static readonly string DownloadUrlBase = Settings.Address("https://models.example/content/product-info.php?onnx-language=");

        /// <summary>
        /// The presence of this file alone marks a model folder as installed.
        /// </summary>
        private const string SignatureFile = "encoder_model.onnx";

        /// <summary>Sub-path under the AI root that holds the per-language
        /// model folders.</summary>
        internal const string TranslateSubDir = "config\\translate";

        /// <summary>Sanity floor — anything under 10MB is treated as an error
        /// document, not a model archive.</summary>
        private const long MinZipBytes = 10L * 1024 * 1024;

        private readonly LanguageInfo _language;
        private readonly string _targetDir;
        private readonly IWin32Window _owner;
        private ExtWebClient _downloadClient;
        private bool _isDownloading;
        private int _retryNumber;
        private System.Windows.Forms.Timer _retryTimer;
        private System.Windows.Forms.Timer _cancelTimer;
        private bool _cancelPending;

        /// <summary>Set once the cached archive proved unusable (corrupt,
        /// truncated), so the next attempt downloads instead of hitting the
        /// cache again.</summary>
        private bool _cacheRejected;
        private System.Windows.Forms.Timer _cacheTimer;

        /// <summary>File name of the per-language archive in the model cache.</summary>
        private string CacheFileName
        {
            // The cache key is the language folder name, not the short code.
            get { return _language.Folder + ".zip"; }
        }

        public string ShortCode
        {
            get { return _language.ShortCode; }
        }

        public string NativeName
        {
            get { return _language.NativeName; }
        }

        public string DownloadUrl
        {
            get { return DownloadUrlBase + _language.ShortCode; }
        }

        public bool HasPendingDownloads
        {
            get { return _isDownloading; }
        }

        /// <summary>True if the folder on disk already contains an encoder_model.onnx —
        /// a plain File.Exists check, no version comparison.</summary>
        public bool IsModelInstalled
        {
            get { return IsValidModelFolder(_targetDir); }
        }

        private static bool IsValidModelFolder(string dir)
        {
            try
            {
                return File.Exists(Path.Combine(dir, SignatureFile));
            }
            catch
            {
                return false;
            }
        }

        public string TargetDirectory
        {
            get { return _targetDir; }
        }

        /// <summary>Fires right before the download or cache install begins —
        /// lets the caller render its own progress UI.</summary>
        public event EventHandler DownloadStarted;
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;
        public event AsyncCompletedEventHandler DownloadCompleted;
        public event EventHandler<DownloadRetryEventArgs> RetryScheduled;

        /// <param name="aiPath">The installation's AI root; the model lands at
        /// "&lt;aiPath&gt;\config\translate\&lt;folder&gt;".</param>
        /// <param name="shortCode">The AssetAI interface-language short code, e.g. "de".</param>
        public TranslateModelDownloader(string aiPath, string shortCode, IWin32Window owner = null)
        {
            // An unknown short code fails here, so every other member can rely on _language being
            // set.
            _language = TranslateModels.ByShortCode(shortCode);
            if (_language == null)
            {
                throw new ArgumentException("Unknown translate model short code: " + shortCode, nameof(shortCode));
            }

            // Trailing separators are trimmed so both "C:\AI" and "C:\AI\" give the same target
            // path.
            _targetDir = Path.Combine(aiPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                                       TranslateSubDir, _language.Folder);
            _owner = owner;
        }

        /// <summary>Starts an asynchronous download (or cache install) unless the
        /// model is already installed. Returns false if nothing needed to be done.</summary>
        public bool DownloadIfNeeded()
        {
            // Nothing is started and no events fire when the model is already present.
            if (IsModelInstalled)
            {
                return false;
            }

            StartDownload();
            return true;
        }

        private void StartDownload()
        {
            // Failure to create the folder is ignored here; extraction creates it again and throws
            // if it still cannot.
            try
            {
                if (!Directory.Exists(_targetDir))
                {
                    Directory.CreateDirectory(_targetDir);
                }
            }
            catch
            {
                //  Any problem surfaces later as a download or install error.
            }

            _isDownloading = true;

            // Once the cache was rejected, later attempts skip it even if a new archive appears
            // there.
            if (!_cacheRejected)
            {
                string cached = ModelCache.TryGetArchive(CacheFileName);
                if (cached != null)
                {
                    // DownloadStarted fires synchronously, before DownloadIfNeeded returns, so
                    // only handlers attached beforehand see it.
                    if (DownloadStarted != null)
                    {
                        DownloadStarted(this, EventArgs.Empty);
                    }
                    //  Deferred to a timer tick so a caller attaching its event
                    //  handlers after DownloadIfNeeded returns still sees the
                    //  completion.
                    ScheduleCacheExtract(cached);
                    return;
                }
            }

            // The temp file name depends only on the short code, so concurrent downloads of one
            // language share a path.
            string tempPath = Path.Combine(Path.GetTempPath(), "translate-" + _language.ShortCode + ".zip");

            _downloadClient = new ExtWebClient();

            //  Some hosts reject requests that carry no User-Agent.
            _downloadClient.Headers[HttpRequestHeader.UserAgent] = "PrinotixInstaller/1";
            _downloadClient.DownloadProgressChanged += (s, e) =>
            {
                if (DownloadProgressChanged != null)
                {
                    DownloadProgressChanged(s, e);
                }
            };
            _downloadClient.DownloadFileCompleted += OnDownloadCompleted;

            // Raised before the request starts, so the caller's progress UI exists when the first
            // progress event arrives.
            if (DownloadStarted != null)
            {
                DownloadStarted(this, EventArgs.Empty);
            }

            _downloadClient.DownloadFileAsync(new Uri(DownloadUrl), tempPath, tempPath);
        }

        /// <summary>Cancels an in-flight download — also while it is still
        /// counting down to its one automatic retry (429 Too Many Requests,
        /// see TryScheduleRetry) — no-op otherwise.</summary>
        public void Cancel()
        {
            StopRetryTimer();
            StopCacheTimer();

            // A live WebClient reports cancellation through OnDownloadCompleted with e.Cancelled
            // set, so nothing more is done here.
            if (_downloadClient != null)
            {
                _downloadClient.CancelAsync();
                return;
            }

            //  A cached install has no WebClient to cancel — report the
            //  cancellation on a later timer tick instead.
            if (!_isDownloading || _cancelPending)
            {
                return;
            }

            _cancelPending = true;
            // Cancellation is reported on a later tick, so Cancel returns before the prompt and
            // DownloadCompleted run.
            _cancelTimer = new System.Windows.Forms.Timer { Interval = 1 };
            _cancelTimer.Tick += (s, e) =>
            {
                StopCancelTimer();
                FinishAsCancelled();
            };
            _cancelTimer.Start();
        }

        private void FinishAsCancelled()
        {
            _cancelPending = false;
            _isDownloading = false;
            _retryNumber = 0;

            UserPrompt.Show(_owner,
                             string.Format(Strings.AI_LanguageDownloadCancelled, _language.NativeName),
                             Strings.AI_Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                             DialogResult.OK, Logger.MessageType.Error);

            if (DownloadCompleted != null)
            {
                DownloadCompleted(this, new AsyncCompletedEventArgs(null, true, null));
            }
        }

        private void StopCancelTimer()
        {
            if (_cancelTimer == null)
            {
                return;
            }
            _cancelTimer.Stop();
            _cancelTimer.Dispose();
            _cancelTimer = null;
        }

        private bool TryScheduleRetry(Exception error)
        {
            // Only rate-limited errors are retried, and only once per attempt chain: _retryNumber
            // resets only in FinishAsCancelled.
            if (!DownloadRetryPolicy.IsRateLimited(error) || _retryNumber >= 1)
            {
                return false;
            }

            _retryNumber++;
            TimeSpan delay = DownloadRetryPolicy.GetDelay(error, _retryNumber);
            Logger.Write("Language '" + _language.ShortCode + "' download rate-limited (429), retry "
                          + string.Format("{0}/{1} in {2:F0}s", _retryNumber, 1, delay.TotalSeconds),
                          Logger.MessageType.Info);

            if (RetryScheduled != null)
            {
                // The event gets whole seconds, truncated, so 4.9 s is reported as 4.
                RetryScheduled(this, new DownloadRetryEventArgs((int)delay.TotalSeconds));
            }

            StopRetryTimer();
            // The delay is at least one second; a policy delay of 0.2 s still waits 1000 ms.
            _retryTimer = new System.Windows.Forms.Timer { Interval = Math.Max(1000, (int)delay.TotalMilliseconds) };
            _retryTimer.Tick += (s, e) =>
            {
                // The timer is stopped before restarting so the tick fires only once.
                StopRetryTimer();
                StartDownload();
            };
            _retryTimer.Start();
            return true;
        }

        private void StopRetryTimer()
        {
            if (_retryTimer == null)
            {
                return;
            }
            _retryTimer.Stop();
            _retryTimer.Dispose();
            _retryTimer = null;
        }

        private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The client is disposed and cleared first so Cancel no longer targets a finished
            // download.
            if (_downloadClient != null)
            {
                _downloadClient.Dispose();
                _downloadClient = null;
            }

            if (e.Cancelled)
            {
                _isDownloading = false;
                UserPrompt.Show(_owner,
                                 string.Format(Strings.AI_LanguageDownloadCancelled, _language.NativeName),
                                 Strings.AI_Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                                 DialogResult.OK, Logger.MessageType.Error);
                if (DownloadCompleted != null)
                {
                    DownloadCompleted(sender, e);
                }
                return;
            }

            if (e.Error != null)
            {
                if (TryScheduleRetry(e.Error))
                {
                    return;
                }

                string message = DownloadRetryPolicy.IsRateLimited(e.Error)
                                  ? string.Format(Strings.AI_LanguageDownloadRateLimited, _language.NativeName)
                                  : string.Format(Strings.AI_LanguageDownloadFailed, _language.NativeName, e.Error.Message);
                UserPrompt.Show(_owner, message,
                                 Strings.AI_Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                                 DialogResult.OK, Logger.MessageType.Error);
                _isDownloading = false;
                if (DownloadCompleted != null)
                {
                    DownloadCompleted(sender, e);
                }
                return;
            }

            // The temp path is passed as UserState to DownloadFileAsync and comes back here.
            InstallFromArchive(sender, e.UserState as string, false);
        }

        /// <summary>Defers the cache-based install to a later timer tick so the
        /// caller has time to attach its DownloadStarted/DownloadCompleted
        /// handlers.</summary>
        private void ScheduleCacheExtract(string archivePath)
        {
            StopCacheTimer();
            // A 1 ms WinForms timer runs the install on a later message-loop tick on the UI
            // thread.
            _cacheTimer = new System.Windows.Forms.Timer { Interval = 1 };
            _cacheTimer.Tick += (s, e) =>
            {
                StopCacheTimer();
                InstallFromArchive(this, archivePath, true);
            };
            _cacheTimer.Start();
        }

        private void StopCacheTimer()
        {
            if (_cacheTimer == null)
            {
                return;
            }
            _cacheTimer.Stop();
            _cacheTimer.Dispose();
            _cacheTimer = null;
        }

        /// <param name="fromCache">True when the archive came out of the
        /// model cache (no download this time) — an unusable cache entry is
        /// then evicted and replaced by a fresh download instead of being
        /// reported as an error.</param>
        private void InstallFromArchive(object sender, string archivePath, bool fromCache)
        {
            try
            {
                // A missing archive is not an error by itself; the signature check below decides
                // whether the folder is usable.
                if (File.Exists(archivePath))
                {
                    FileInfo fi = new FileInfo(archivePath);
                    // A short body of, say, 50 KB is reported as "50 KB" (integer division by
                    // 1024) and rejected before any extraction touches the target folder.
                    if (fi.Length < MinZipBytes)
                    {
                        // A cached archive is left in place here; the catch block removes it
                        // through ModelCache.Remove instead.
                        if (!fromCache)
                        {
                            try { File.Delete(archivePath); } catch { }
                        }
                        throw new Exception("Downloaded file is too small (" + (fi.Length / 1024) + " KB) to be a valid model archive — "
                                             + "the server may not have this language available yet. Try again later or download manually.");
                    }

                    ExtractAllFromZip(archivePath, _targetDir);
                }

                // The folder counts as installed only when encoder_model.onnx exists after
                // extraction, matching IsModelInstalled.
                if (!IsValidModelFolder(_targetDir))
                {
                    throw new Exception("Downloaded translation model is incomplete (encoder_model.onnx missing).");
                }

                // Only a fresh download is moved into the cache; an archive that came from the
                // cache stays where it is and is never deleted here.
                if (!fromCache && File.Exists(archivePath))
                {
                    ModelCache.Store(CacheFileName, archivePath);
                    try { File.Delete(archivePath); } catch { }
                }
            }
            catch (Exception ex)
            {
                // The cache gets exactly one second chance: _cacheRejected stays set for the life
                // of this object, so a failing fresh download is reported instead of looping back
                // to the cache.
                if (fromCache && !_cacheRejected)
                {
                    //  The cached archive is unusable — evict it and try once
                    //  more with a fresh download instead of failing outright.
                    _cacheRejected = true;
                    Logger.Write("Cached archive '" + archivePath + "' is unusable ("
                                  + ex.Message + ") — downloading instead.", Logger.MessageType.Error);
                    ModelCache.Remove(CacheFileName);
                    // StartDownload sees _cacheRejected and goes straight to the network;
                    // _isDownloading stays true throughout, so HasPendingDownloads never drops in
                    // between.
                    StartDownload();
                    return;
                }

                if (!fromCache)
                {
                    try { if (File.Exists(archivePath)) { File.Delete(archivePath); } } catch { }
                }

                UserPrompt.Show(_owner,
                                 string.Format(Strings.AI_LanguageInstallFailed, _language.NativeName, ex.Message),
                                 Strings.AI_Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                                 DialogResult.OK, Logger.MessageType.Error);
                _isDownloading = false;
                if (DownloadCompleted != null)
                {
                    DownloadCompleted(sender, new AsyncCompletedEventArgs(ex, false, null));
                }
                return;
            }

            _isDownloading = false;
            if (DownloadCompleted != null)
            {
                DownloadCompleted(sender, new AsyncCompletedEventArgs(null, false, null));
            }
        }

        /// <summary>Extracts ALL file entries of the zip, flattened into
        /// <paramref name="targetDir"/>, overwriting existing files.</summary>
        private static void ExtractAllFromZip(string zipPath, string targetDir)
        {
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Directory entries have an empty Name and are skipped.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        continue;       // directory entry
                    }

                    // entry.Name drops the directory part, so entries are flattened; two entries
                    // with the same file name in different zip folders end in one file, and the
                    // later one wins.
                    string dest = Path.Combine(targetDir, entry.Name);
                    if (File.Exists(dest))
                    {
                        // ExtractToFile without the overwrite flag throws if the file exists, so
                        // the old file is deleted first; this lets a reinstall replace a partial
                        // or stale model.
                        File.Delete(dest);
                    }
                    entry.ExtractToFile(dest);
                }
            }
        }
    }
}
