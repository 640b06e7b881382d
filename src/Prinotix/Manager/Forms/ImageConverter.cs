/*
 * Converts image files one call at a time, either by running an external tool for TX output or by
 * loading, adjusting and saving each image through FreeImage. ConvertFile wraps ConvertFileCore.
 * That method checks the source, resolves the output name, takes a per-target lock and applies the
 * collision rule. It then writes the result (for Overwrite of an existing file, first under a
 * hidden temp name that is then swapped over the target) and ends in SaveResult or ErrorInFile,
 * which do the counting and reporting. Counters, the failed-file list, reserved names, cleaned
 * folders and output locks are shared across calls and guarded by Interlocked, Volatile or locks,
 * and Reset clears them between batches. Settings.Default supplies every conversion choice read
 * here.
 */
using static Prinotix.Manager.Forms.ConvertImagesForm;
using FreeImageAPI;
using Prinotix.Classes.Extensions;
using Prinotix.Drawing;
using Prinotix.IO;
using Prinotix.IO.Shell;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using Prinotix.Manager.Forms.Convert_Images.Properties;
using Microsoft.VisualBasic.FileIO;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Forms;

namespace Prinotix.Manager.Forms
{
    using LocalizationResources = Prinotix.Manager.Localization.Properties.Resources;
    using Settings = Prinotix.Manager.Forms.Convert_Images.Properties.Settings;

    /// <summary>
    /// Performs conversion.
    /// </summary>
    internal sealed class ImageConverter
    {
        /// <summary>
        /// Input-to-output mappings, added by SaveResult only when the output file exists; Items
        /// hands out a copied array taken under the same lock.
        /// </summary>
        private readonly List<NameMapping> _items = new();
        /// <summary>
        /// Used only when the output format is Same: a source whose loaded FreeImage format has the
        /// same member name as one of these entries is skipped. The match compares ToString
        /// results, so an entry counts only if its name equals the FREE_IMAGE_FORMAT member name
        /// exactly.
        /// </summary>
        private readonly List<ConvertEnums.NoWritingFormats> _noWritingFormats = EnumExtensions.GetWithOrder<ConvertEnums.NoWritingFormats>().ToList();
        private readonly ConvertLog _log;
        /// <summary>
        /// Receives a user message and a short label for each missing or failed file; ErrorInFile
        /// passes the specific message twice, or the generic message and the bare file name.
        /// </summary>
        private readonly Action<string, string> _problem;
        /// <summary>
        /// Gets a localized line only for skips the user should see (too-long path, unsavable ICC
        /// profile); ordinary skips such as an existing target go only to the log.
        /// </summary>
        private readonly Action<string> _skippedReport;
        /// <summary>
        /// Used as the whole save flag for TGA when TgaRle is set, replacing DEFAULT rather than
        /// being combined with it.
        /// </summary>
        private const FREE_IMAGE_SAVE_FLAGS TARGA_SAVE_RLE = (FREE_IMAGE_SAVE_FLAGS) 0x0002;

        /// <summary>Output names already taken by automatic renaming in the current run.</summary>
        private readonly HashSet<string> _reservedOutputs = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// One monitor object per normalized output path, created on demand and kept until Reset.
        /// The keys are already upper-cased, so the Ordinal comparer is enough to make different
        /// casings share one gate.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _outputLocks = new(StringComparer.Ordinal);
        /// <summary>
        /// Folders already passed to stale-temp cleanup in this run; PrepareTempFolder uses it so
        /// cleanup runs once per folder.
        /// </summary>
        private readonly HashSet<string> _cleanedFolders = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Age limit handed to CleanupStaleTempFiles when a folder is first prepared in a run.
        /// </summary>
        private static readonly TimeSpan StaleTempAge = TimeSpan.FromDays(7);

        /// <summary>Counts changes and reports unexpected errors in a batch run.</summary>
        internal ImageConverter(ConvertLog log, Action<string, string> problem, Action<string> skippedReport)
        {
            _log = log;
            _problem = problem;
            _skippedReport = skippedReport;
        }

        /// <summary>Files that were already up to date or intentionally left unchanged in the run.</summary>
        internal int Skipped => Volatile.Read(ref _skipped);

        /// <summary>Files that could not be processed because of an error or limit.</summary>
        internal int Failed => Volatile.Read(ref _failed);

        /// <summary>Files successfully saved in the run.</summary>
        internal int Converted => Volatile.Read(ref _converted);

        /// <summary>Files looked at in the run, including those skipped before work started.</summary>
        internal int Processed => Volatile.Read(ref _processed);

        /// <summary>
        /// Backing fields for the counters; they are changed only with Interlocked and read with
        /// Volatile, so the properties can be read while workers are still running.
        /// </summary>
        private int _skipped;
        private int _converted;
        private int _processed;
        private int _failed;
        private void CountSkipped() => Interlocked.Increment(ref _skipped);

        /// <summary>Counts a failed file and remembers its path once.</summary>
        private void CountFailed(string file)
        {
            // The counter grows on every call, but a path enters the list only once, so Failed can
            // be larger than FailedFiles.Count when the same path fails twice.
            Interlocked.Increment(ref _failed);
            // _failedFiles is the lock for both collections, the same object FailedFiles and Reset
            // lock on.
            lock (_failedFiles)
                if (_failedPaths.Add(file)) _failedFiles.Add(file);
        }
        private readonly List<string> _failedFiles = new();
        private readonly HashSet<string> _failedPaths = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Input paths that finished unchanged, in a thread-safe snapshot.</summary>
        internal IReadOnlyList<string> FailedFiles
        {
            // Returns a copy so a caller can enumerate it while workers keep adding.
            get { lock (_failedFiles) return _failedFiles.ToArray(); }
        }

        /// <summary>Old and new paths for files already saved in this run.</summary>
        internal IEnumerable<NameMapping> Items
        {
            get { lock (_items) return _items.ToArray(); }
        }

        /// <summary>Set when a file failed for lack of disk space; cleared by Reset.</summary>
        internal bool DiskFull => _diskFull;
        /// <summary>
        /// Volatile so a value set by one worker is seen by other threads reading DiskFull;
        /// ErrorInFile sets it and Reset clears it.
        /// </summary>
        private volatile bool _diskFull;

        /// <summary>Renames a finished temp result to a kept name in the same folder and makes it visible.</summary>
        private static string ProtectResult(string tempFile)
        {
            // Swaps the "kstmp." prefix for "kstkeep." and keeps the rest, e.g.
            // "kstmp.1a2b3c4d.tmp" becomes "kstkeep.1a2b3c4d.tmp". Substring drops the first six
            // characters without checking them, so the name must start with "kstmp.".
            var kept = Path.Combine(Path.GetDirectoryName(tempFile)!, "kstkeep." + Path.GetFileName(tempFile).Substring("kstmp.".Length));
            ConvertFileSystem.RetryOnSharingViolation(() => File.Move(tempFile, kept));
            // Setting Normal removes the Hidden flag that SaveImageOnce put on the temp file.
            File.SetAttributes(kept, FileAttributes.Normal);
            return kept;
        }

        /// <summary>
        /// Builds the output file path, turning a too-long path into a controlled skip instead of an error.
        /// </summary>
        private bool TryGetOutFileName(string file, ConvertEnums.OutputImageFormat outFormat, out string outFile)
        {
            try
            {
                // Building the name can itself throw PathTooLongException; that case is reported
                // as a skip with the source path.
                outFile = ConvertPaths.GetOutFileName(file, outFormat);
            }
            catch (PathTooLongException)
            {
                outFile = null;
                SkipPathTooLong(file, file);
                return false;
            }

            // A name that was built without error can still be over the limit, so it is checked
            // again and the target path is the one reported.
            if (ConvertFileSystem.IsPathTooLong(outFile))
            {
                SkipPathTooLong(file, outFile);
                return false;
            }

            return true;
        }

        /// <summary>Cleans the working folder once per run so a leftover is not mistaken for progress.</summary>
        private string PrepareTempFolder(string targetDirectory)
        {
            bool firstInRun;
            // Only the caller whose Add succeeds does the cleanup; the cleanup runs outside the
            // lock, so a second caller for the same folder goes on without waiting for it.
            lock (_cleanedFolders)
                firstInRun = _cleanedFolders.Add(targetDirectory);

            if (firstInRun)
                ConvertFileSystem.CleanupStaleTempFiles(targetDirectory, StaleTempAge);

            // The folder comes back unchanged: temp files are created next to the target, so the
            // later move or File.Replace stays within one folder.
            return targetDirectory;
        }

        /// <summary>Clears state shared by one batch so the object can be reused.</summary>
        internal void Reset()
        {
            // Meant for use between batches: if _outputLocks is cleared while a worker holds a
            // gate, a new caller gets a different gate for the same target.
            lock (_cleanedFolders) _cleanedFolders.Clear();
            lock (_reservedOutputs) _reservedOutputs.Clear();
            _outputLocks.Clear();
            _diskFull = false;
            Volatile.Write(ref _skipped, 0);
            Volatile.Write(ref _failed, 0);
            Volatile.Write(ref _converted, 0);
            Volatile.Write(ref _processed, 0);
            lock (_failedFiles)
            {
                _failedFiles.Clear();
                _failedPaths.Clear();
            }
        }

        /// <summary>
        /// Takes the final-output lock on every thread so no two workers write the same target.
        /// </summary>
        private object AcquireOutputLock(string outFile)
        {
            string key;
            // The full path is upper-cased so different spellings of one file share a gate, e.g.
            // "C:\a\..\Img.PNG" and "c:\img.png" both give "C:\IMG.PNG". If GetFullPath throws,
            // the raw string is used as the key.
            try { key = Path.GetFullPath(outFile).ToUpperInvariant(); }
            catch (Exception) { key = outFile; }

            var gate = _outputLocks.GetOrAdd(key, _ => new object());
            // The gate stays held until ReleaseOutputLock in the caller's finally; Monitor is
            // re-entrant for the same thread.
            Monitor.Enter(gate);
            return gate;
        }

        private static void ReleaseOutputLock(ref object gate)
        {
            if (gate is null) return;
            // Monitor.Exit must run on the thread that entered; nulling the reference makes a
            // second release a no-op.
            Monitor.Exit(gate);
            gate = null;
        }

        /// <summary>Converts one file; every call counts as processed, also when it fails.</summary>
        internal void ConvertFile(string file)
        {
            // Counting in finally includes early returns for skips as well as calls that end in an
            // exception.
            try { ConvertFileCore(file); }
            finally { Interlocked.Increment(ref _processed); }
        }

        /// <summary>A too-long path leaves the source untouched, so no neutral temp file is created.</summary>
        private void SkipPathTooLong(string file, string tooLongPath)
        {
            // Counts as skipped, not failed, and both logs the case and reports it to the user.
            CountSkipped();
            _log.Skip($"SKIP {file}: the path is too long ({tooLongPath?.Length} characters, the limit is 259): {tooLongPath}");
            _skippedReport(string.Format(LocalizationResources.ConvertImages_PathTooLong, Path.GetFileName(file)));
        }

        /// <summary>Converts one file without letting a single defective item return to MAXScript.</summary>
        private void ConvertFileCore(string file)
        {
            // ICC profile is opt-in so saving never fails on an unsupported profile.
            bool SaveImage(FIBITMAP bitmap, string path, FREE_IMAGE_FORMAT format, FREE_IMAGE_SAVE_FLAGS flags)
            {
                // Without the opt-in flag there is nothing to keep.
                if (!Settings.Default.KeepIccProfile)
                {
                    // Dropping the profile before the save means the written file carries none, so
                    // a profile cannot make this save fail.
                    FreeImage.DestroyICCProfile(bitmap);
                    return SaveImageOnce(bitmap, path, format, flags);
                }

                // With KeepIccProfile on, the first attempt includes the profile; the steps below
                // only work out whether the profile caused a failure.
                if (SaveImageOnce(bitmap, path, format, flags)) return true;

                // Without a profile, the profile is not what made the save fail.
                var profile = FreeImage.GetICCProfileEx(bitmap);
                // No profile means the failure has another cause, so it is returned as an ordinary
                // failed save.
                if (profile.Size == 0)
                {
                    return false;
                }

                // If the image saves with its profile in memory, the profile is not the cause either.
                using (var probe = new MemoryStream())
                {
                    // If the same image and flags save to memory with the profile, the failure
                    // came from writing the file, not from the profile.
                    if (FreeImage.SaveToStream(bitmap, probe, format, flags)) return false;
                }

                // The profile is dropped and the save is tried again in memory; success now shows
                // that the profile was the cause.
                FreeImage.DestroyICCProfile(bitmap);

                using var fallback = new MemoryStream();
                // Fails even without the profile, so this is returned as an ordinary failed save.
                if (!FreeImage.SaveToStream(bitmap, fallback, format, flags))
                {
                    return false;
                }

                try
                {
                    // The partly written target is removed before the skip is signalled; if that
                    // removal fails, the plain IOException makes the file count as failed instead.
                    if (File.Exists(path)) File.Delete(path);
                }
                catch (Exception ex)
                {
                    throw new IOException($"The ICC profile cannot be saved and the incomplete file could not be removed: {path}", ex);
                }

                // ErrorInFile turns this exception into a skip, not a failure; the image is not
                // written in this case.
                throw new IccProfileNotSavedException(path);
            }

            bool SaveImageOnce(FIBITMAP bitmap, string path, FREE_IMAGE_FORMAT format, FREE_IMAGE_SAVE_FLAGS flags)
            {
                try
                {
                    // Hidden + exclusive: no other writer can open the temp file.
                    if (path.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase))
                    {
                        // Temp names get an empty file that is marked Hidden, then reopened with
                        // FileShare.None, so the image data goes in through a stream no other
                        // handle can share. Other paths are saved directly by FreeImage.SaveEx.
                        File.WriteAllBytes(path, Array.Empty<byte>());
                        File.SetAttributes(path, FileAttributes.Hidden);
                        using var stream = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.None);
                        return FreeImage.SaveToStream(bitmap, stream, format, flags);
                    }
                    return FreeImage.SaveEx(bitmap, path, format, flags);
                }
                catch (IOException ex) when (ConvertFileSystem.IsDiskFull(ex))
                {
                    string drive;
                    // Only disk-full IO errors become NoFreeSpaceException with the volume root;
                    // if finding that root fails, the path root is used. Other exceptions pass up
                    // unchanged.
                    try { drive = ConvertFileSystem.GetVolumeRoot(Path.GetDirectoryName(Path.GetFullPath(path))); }
                    catch (Exception) { drive = Path.GetPathRoot(Path.GetFullPath(path)); }

                    throw new NoFreeSpaceException(drive);
                }
            }

            // Maps an exception to counting, logging and one user message. An ICC-profile
            // exception counts as skipped; every other exception counts as failed.
            void ErrorInFile(string inputFile, Exception ex)
            {
                if (ex is IccProfileNotSavedException)
                {
                    CountSkipped();
                    _log.Skip("SKIP " + inputFile + ": the ICC profile cannot be saved (\"Keep ICC profile\" is on)");
                    _skippedReport(string.Format(LocalizationResources.ConvertImages_IccNotSaved, Path.GetFileName(inputFile)));
                    return;
                }

                CountFailed(inputFile);
                var noSpaceDrive = (ex as NoFreeSpaceException)?.Drive;
                // Any NoFreeSpaceException sets DiskFull for the rest of the batch.
                if (noSpaceDrive != null) _diskFull = true;

                // The first matching case wins: disk full, unreadable image, original not deleted,
                // access denied. Any other exception gets null and falls back to the generic
                // message below.
                var message = noSpaceDrive != null
                    ? string.Format(LocalizationResources.ConvertImages_NoFreeSpace, Path.GetFileName(inputFile), noSpaceDrive)
                    : ex is UnreadableImageException
                        ? string.Format(LocalizationResources.ConvertImages_UnreadableFile, Path.GetFileName(inputFile))
                        : ex is OriginalNotDeletedException
                            ? string.Format(LocalizationResources.ConvertImages_OriginalNotDeleted, Path.GetFileName(inputFile))
                            : ex is UnauthorizedAccessException
                                ? string.Format(LocalizationResources.ConvertImages_AccessDenied, Path.GetFileName(inputFile))
                                : null;

                Trace.WriteLine("Convert error: " + inputFile + " | " + ex.Message);
                _log.Error("'" + inputFile + "'", ex);
                // The extra log call has its own try, so a logging error cannot stop _problem from
                // being called.
                try
                {
                    #pragma warning disable CS0618
                    Prinotix.Proxy.Logging.Instance.Error(ex, "[ConvertImages] error: '" + inputFile + "'", null);
                    #pragma warning restore CS0618
                }
                catch (Exception) { }

                // With a specific message, both arguments are that message; otherwise the generic
                // text and the bare file name are passed.
                _problem(message ?? string.Format(LocalizationResources.ConvertImages_ErrorFile, Path.GetFileName(inputFile)), message ?? Path.GetFileName(inputFile));
            }

            // Runs while the gate for the original target is held. Skip only flags an existing
            // file, Overwrite leaves outFile as it is, and any other value throws, which
            // ErrorInFile reports as a failure.
            void SetupNameCollision(ConvertEnums.NameCollision nameCollision, string directory, ref string outFile, out bool skipOnCollision)
            {
                skipOnCollision = false;
                switch (nameCollision)
                {
                    case ConvertEnums.NameCollision.Skip:
                        if (File.Exists(outFile)) skipOnCollision = true;
                        return;
                    case ConvertEnums.NameCollision.AutoRename:
                        // AutoRename appends a two-digit counter until the name is neither on disk
                        // nor reserved. E.g. with "tex.png" and "tex01.png" present, the loop
                        // tries "tex01.png" and ends on "tex02.png".
                        var index = 1;
                        var name = AssetPath.GetFileNameWithoutExtension(outFile);
                        var extension = AssetPath.GetExtension(outFile);
                        // The reservation under this lock keeps two workers from picking the same
                        // new name before either file exists; the renamed target is covered by
                        // this set, not by the gate, which was taken for the original name.
                        lock (_reservedOutputs)
                        {
                            while (File.Exists(outFile) || _reservedOutputs.Contains(outFile))
                            {
                                outFile = AssetPath.Combine(directory, name + $"{index:00}" + extension);
                                index++;
                            }
                            _reservedOutputs.Add(outFile);
                        }
                        return;
                    case ConvertEnums.NameCollision.Overwrite:
                        return;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            void SaveResult(string inputFile, string outFile, bool isSaved)
            {
                if (!isSaved)
                {
                    // Low space is checked before the partial output is deleted, so the failure is
                    // reported as disk full when that applies.
                    var noSpaceDrive = ConvertFileSystem.GetLowSpaceDrive(outFile);
                    if (File.Exists(outFile)) File.Delete(outFile);
                    ErrorInFile(inputFile, noSpaceDrive != null ? new NoFreeSpaceException(noSpaceDrive) : new IOException("Save failed: " + outFile));
                    return;
                }

                // Converted is counted only when the output file exists; a true save result alone
                // is not enough.
                if (File.Exists(outFile))
                {
                    lock (_items) _items.Add(new NameMapping(inputFile, outFile));
                    Interlocked.Increment(ref _converted);
                    _log.Info("OK " + inputFile + " -> " + outFile);
                }

                if (!Settings.Default.DeleteOriginal) return;
                // The original is deleted only when the output exists and its path differs from
                // the input path, compared as given and case-insensitively, without normalizing.
                if (!File.Exists(outFile) || outFile.Equals(inputFile, StringComparison.OrdinalIgnoreCase)) return;

                // Clears a read-only flag first, since that flag would block the delete.
                ConvertFileSystem.ClearReadOnly(inputFile);
                try
                {
                    if (Settings.Default.DeleteOriginalToRecycle)
                        FileSystem.DeleteFile(inputFile, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
                    else
                        File.Delete(inputFile);
                }
                catch (Exception e)
                {
                    // Any delete error becomes OriginalNotDeletedException. The file was already
                    // counted as converted, so it also ends up in Failed through ErrorInFile.
                    throw new OriginalNotDeletedException(inputFile, e);
                }

                _log.Info("DELETED original " + inputFile + " (" + (Settings.Default.DeleteOriginalToRecycle ? "recycle bin" : "permanently") + ")");
            }

            // Source checks come first: a too-long source path is a skip, and a missing file is a
            // failure with its own message.
            if (ConvertFileSystem.IsPathTooLong(file))
            {
                SkipPathTooLong(file, file);
                return;
            }

            if (!File.Exists(file))
            {
                CountFailed(file);
                _log.Error("missing file '" + file + "'", null);
                _problem(string.Format(LocalizationResources.ConvertImages_MissingFile, Path.GetFileName(file)), Path.GetFileName(file) + LocalizationResources.ConvertImages_MissingSuffix);
                return;
            }

            var outFormat = ConvertEnums.OutputImageFormat.Same;
            // Without AllowConvert the format stays Same; with it, OutFormat is parsed
            // case-insensitively and the parse result is used as it comes.
            if(Settings.Default.AllowConvert) Enum.TryParse(Settings.Default.OutFormat, true, out outFormat);

            Enum.TryParse(Settings.Default.Collision, true, out ConvertEnums.NameCollision nameCollision);


            // Holds the target gate once taken; each branch releases it in its own finally, so
            // every return after the lock is taken frees it.
            object outputGate = null;

            // TX output runs the tool set in MakeTX as a separate process; the source image is not
            // loaded in this branch.
            if (outFormat == ConvertEnums.OutputImageFormat.TX)
            {
                try
                {
                    // Lets the UI thread process pending messages before the external tool is
                    // started.
                    Application.DoEvents();
                    if (!TryGetOutFileName(file, outFormat, out var outFile)) return;
                    var directory = AssetPath.GetDirectoryName(outFile);
                    // The lock is taken before collision handling, so the existence check and the
                    // write for one target happen under one gate.
                    outputGate = AcquireOutputLock(outFile);
                    SetupNameCollision(nameCollision, directory, ref outFile, out var skipOnCollision);
                    if (skipOnCollision)
                    {
                        CountSkipped();
                        _log.Info($"SKIP {file}: target exists '{outFile}'");
                        return;
                    }
                    if (!AssetDirectory.Exists(directory)) AssetDirectory.CreateDirectory(directory);

                    // Checked after collision handling, so a renamed target is also compared with
                    // the source.
                    if (string.Equals(Path.GetFullPath(outFile), Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase))
                    {
                        CountSkipped();
                        _log.Skip($"SKIP {file}: the target is the source file itself");
                        return;
                    }

                    // With Overwrite, an existing target is removed before the tool runs, and
                    // DeleteOriginalToRecycle decides whether it goes to the recycle bin. There is
                    // no temp file in this branch, so if the tool fails the target stays missing.
                    if (nameCollision == ConvertEnums.NameCollision.Overwrite && File.Exists(outFile))
                    {
                        if (Settings.Default.DeleteOriginalToRecycle)
                            FileSystem.DeleteFile(outFile, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
                        else
                            File.Delete(outFile);
                    }

                    // Both paths are wrapped in quotes, so spaces stay inside one argument.
                    var arguments = "\"" + file + "\"" + " -o " + "\"" + outFile + "\"" + " --tile 64 64";
                    var processInfo = new ProcessStartInfo
                    {
                        Arguments = arguments,
                        CreateNoWindow = true,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        FileName = Settings.Default.MakeTX
                    };
                    // Process.Start can return null; exited then stays false, and the result is
                    // treated as a failed save.
                    var process = Process.Start(processInfo);
                    // Waits at most 120000 ms (two minutes); a tool still running then is stopped,
                    // and the result counts only with exit code 0 and an existing output file.
                    var exited = process?.WaitForExit(120000) ?? false;
                    if (process != null && !exited)
                    {
                        // Kill throws InvalidOperationException if the process ended in the
                        // meantime; the WaitForExit that follows waits for the end in either case.
                        try { process.Kill(); } catch (InvalidOperationException) { }
                        process.WaitForExit();
                    }

                    // A false result goes through SaveResult's failure branch, which deletes any
                    // output and reports a disk-full or save error.
                    SaveResult(file, outFile, exited && process.ExitCode == 0 && File.Exists(outFile));
                    return;

                }
                catch (Exception ex)
                {
                    ErrorInFile(file, ex);
                    return;
                }
                finally
                {
                    ReleaseOutputLock(ref outputGate);
                }
            }

            // Shared with the outer finally, which frees the bitmap, a separate dib if one exists,
            // and protectedTemp if the run did not finish.
            FreeImageBitmap sourceImage = null;
            var dib = new FIBITMAP();
            var isSaveSuccess = false;
            string protectedTemp = null;
            try
            {
                // The depth used when transparency is removed for PNG, TGA, TIF or Same output
                // without PreserveAlpha.
                const FREE_IMAGE_COLOR_DEPTH targetDepth = FREE_IMAGE_COLOR_DEPTH.FICD_24_BPP;

                // True only when a real format change was requested; it controls tone mapping and
                // float type conversion below.
                var allowConvert = Settings.Default.AllowConvert && outFormat != ConvertEnums.OutputImageFormat.Same;

                // TGA files are loaded as TARGA explicitly, the format is not always detected from their content.
                try
                {
                    // Only an exception of exactly type Exception becomes
                    // UnreadableImageException; subclasses such as IOException or
                    // UnauthorizedAccessException pass up and get their own message in
                    // ErrorInFile.
                    if (file.EndsWith(".tga", StringComparison.OrdinalIgnoreCase))
                    {
                        sourceImage = new FreeImageBitmap(file, FREE_IMAGE_FORMAT.FIF_TARGA);
                    }
                    else
                    {
                        sourceImage = new FreeImageBitmap(file, true);
                    }
                }
                catch (Exception ex) when (ex.GetType() == typeof(Exception))
                {
                    throw new UnreadableImageException(file, ex);
                }

                // Same keeps the existing format.
                if (outFormat == ConvertEnums.OutputImageFormat.Same)
                {
                    // Lowercased with the dot trimmed for parsing as the output format below, e.g.
                    // ".TGA" gives "tga", which parses to TGA and selects the TGA save branch.
                    var extension = AssetPath.GetExtension(file).ToLowerInvariant().TrimStart('.');
                    var unavailableFormat = _noWritingFormats.FirstOrDefault(format => format.ToString() == sourceImage.ImageFormat.ToString());
                    if (unavailableFormat != default)
                    {
                        Trace.WriteLine("Not supported format: " + unavailableFormat.GetDescription() + " File: " + file);
                        CountSkipped();
                        _log.Info($"SKIP {file}: format {unavailableFormat.GetDescription()} cannot be written");
                        return;
                    }

                    // Under Same, a .tx source is skipped, because this branch cannot write .tx.
                    if (file.EndsWith(".tx", StringComparison.OrdinalIgnoreCase))
                    {
                        Trace.WriteLine("Not supported format:TX File: " + file);
                        CountSkipped();
                        _log.Info($"SKIP {file}: .tx cannot be written");
                        return;
                    }

                    Enum.TryParse(extension, true, out outFormat);
                }

                // From here the FreeImage path follows the TX branch: name, gate, collision rule.
                if (!TryGetOutFileName(file, outFormat, out var outFile)) return;
                var directory = AssetPath.GetDirectoryName(outFile);
                outputGate = AcquireOutputLock(outFile);
                SetupNameCollision(nameCollision, directory, ref outFile, out var skipOnCollision);
                if (skipOnCollision)
                {
                    CountSkipped();
                    _log.Info($"SKIP {file}: target exists '{outFile}'");
                    return;
                }
                // Overwrite writes under a neutral .tmp name first so the AV scan sees no media extension.
                var finalFile = outFile;
                // Only Overwrite onto an existing file goes through a temp file; new and renamed
                // targets are written straight to their final name.
                if (nameCollision == ConvertEnums.NameCollision.Overwrite && File.Exists(outFile))
                {
                    // The name is eight hex digits taken from a new GUID between "kstmp." and
                    // ".tmp".
                    var tempName = "kstmp." + Guid.NewGuid().ToString("N").Substring(0, 8) + ".tmp";
                    outFile = AssetPath.Combine(PrepareTempFolder(directory), tempName);
                    // Every later backup name ("kstbak." + 8 characters + ".tmp") has the same
                    // length, so checking one zero-filled example shows whether the real backup
                    // path used by File.Replace will fit.
                    if (ConvertFileSystem.IsPathTooLong(outFile)
                        || ConvertFileSystem.IsPathTooLong(AssetPath.Combine(directory, "kstbak." + new string('0', 8) + ".tmp")))
                    {
                        SkipPathTooLong(file, outFile);
                        return;
                    }
                    // From here until the swap completes, the finally deletes this temp file
                    // unless protectedTemp is cleared first.
                    protectedTemp = outFile;
                }

                var resizeOk = true;
                // A false result from ResizeImage leads to the else branch below: counted as
                // failed, and nothing is written.
                if (Settings.Default.AllowResize) resizeOk = ImageProcessing.ResizeImage(sourceImage);

                if (resizeOk)
                {
                    if (!AssetDirectory.Exists(directory)) AssetDirectory.CreateDirectory(directory);

                    // TGA/PNG support transparency; JPG/TIFF need an opaque source for a clean result.
                    if (!Settings.Default.PreserveAlpha || outFormat == ConvertEnums.OutputImageFormat.JPG)
                    {
                        // Flattening runs when alpha is not preserved or the output is JPG; its
                        // errors go to the batch log through _log.Error.
                        if (sourceImage.IsTransparent)
                            ImageProcessing.FlattenAlpha(sourceImage, Settings.Default.AlphaBackColor, file, _log.Error);
                    }

                    // Captured before any conversion; the default save branch writes in this
                    // format.
                    var imgFormat = sourceImage.ImageFormat;

                    // Float conversion only helps types tone mapping actually covers (FIT/RGBF/RGBAF).
                    var imageType = sourceImage.ImageType;
                    // Float or HDR sources are tone mapped with Drago03 only when a conversion was
                    // requested and the target is neither EXR nor HDR, so those targets keep the
                    // float data.
                    if (allowConvert &&
                        (imgFormat == FREE_IMAGE_FORMAT.FIF_EXR ||
                         imgFormat == FREE_IMAGE_FORMAT.FIF_HDR ||
                         imageType == FREE_IMAGE_TYPE.FIT_FLOAT ||
                         imageType == FREE_IMAGE_TYPE.FIT_RGBF ||
                         imageType == FREE_IMAGE_TYPE.FIT_RGBAF))
                    {
                        if (outFormat != ConvertEnums.OutputImageFormat.EXR && outFormat != ConvertEnums.OutputImageFormat.HDR)
                            sourceImage.TmoDrago03(1, 0);
                    }

                    // Before bit-depth conversion, while gamma coding is still known.
                    if (Settings.Default.ChangeGamma)
                    {
                        // Applied before any depth or type change; a false result only logs, and
                        // the conversion goes on.
                        var gamma = (double)Settings.Default.Gamma;
                        if (!ImageProcessing.ApplyGamma(sourceImage, gamma))
                        {
                            _log.Error($"gamma {gamma} was not applied to '{file}': unsupported image type {sourceImage.ImageType}, {sourceImage.ColorDepth} bpp", null);
                        }
                    }

                    var currentFlag = FREE_IMAGE_SAVE_FLAGS.DEFAULT;

                    // This switch prepares pixel data; the second switch below picks save flags
                    // and writes the file.
                    switch (outFormat)
                    {
                        case ConvertEnums.OutputImageFormat.Same:
                        case ConvertEnums.OutputImageFormat.PNG:
                        case ConvertEnums.OutputImageFormat.TGA:
                        case ConvertEnums.OutputImageFormat.TIF:
                            // TGA/PNG support transparency, so 24-bit conversion would strip the alpha.
                            if (!Settings.Default.PreserveAlpha && sourceImage.IsTransparent) sourceImage.ConvertColorDepth(targetDepth);
                            break;
                        case ConvertEnums.OutputImageFormat.EXR:

                            // EXR gets RGBAF and HDR gets RGBF, but only for images that are not
                            // already FLOAT, RGBF or RGBAF.
                            if (allowConvert && sourceImage.ImageType != FREE_IMAGE_TYPE.FIT_FLOAT && sourceImage.ImageType != FREE_IMAGE_TYPE.FIT_RGBF && sourceImage.ImageType != FREE_IMAGE_TYPE.FIT_RGBAF)
                                sourceImage.ConvertType(FREE_IMAGE_TYPE.FIT_RGBAF, false);
                            break;
                        case ConvertEnums.OutputImageFormat.HDR:

                            if (allowConvert && sourceImage.ImageType != FREE_IMAGE_TYPE.FIT_FLOAT && sourceImage.ImageType != FREE_IMAGE_TYPE.FIT_RGBF && sourceImage.ImageType != FREE_IMAGE_TYPE.FIT_RGBAF)
                                sourceImage.ConvertType(FREE_IMAGE_TYPE.FIT_RGBF, false);
                            break;
                    }

                    if (Settings.Default.ConvertToGreyscale)
                    {
                        // When ToStandardBitmap returns a new bitmap it replaces sourceImage;
                        // ConvertToGreyscale then makes a separate dib that must be unloaded on
                        // its own.
                        var gray = ImageProcessing.ToStandardBitmap(sourceImage);
                        if (gray != null)
                        {
                            sourceImage.Dispose();
                            sourceImage = gray;
                        }
                        dib = FreeImage.ConvertToGreyscale(sourceImage.GetDib());
                    }
                    else
                    {
                        // Here dib is the bitmap's own handle, so it is released with sourceImage
                        // and not through Unload.
                        dib = sourceImage.GetDib();
                    }

                    switch (outFormat)
                    {
                        case ConvertEnums.OutputImageFormat.JPG:
                            currentFlag = FREE_IMAGE_SAVE_FLAGS.JPEG_OPTIMIZE;
                            // Quality is clamped to 1..100 and ORed into the flags, e.g. 150 gives
                            // 100 and 0 gives 1.
                            var jpegQuality = (int)Math.Max(1, Math.Min(100, Settings.Default.JpegQuality));
                            currentFlag |= (FREE_IMAGE_SAVE_FLAGS)jpegQuality;
                            // dib24 is a new copy, freed in the finally below; if both conversions
                            // fail, the unconverted dib is saved as JPEG.
                            var dib24 = FreeImage.ConvertTo24Bits(dib);
                            // Some HDR sources cannot drop straight to 24 bpp; map to standard BGR8 as the last resort.
                            if (dib24.IsNull)
                                dib24 = FreeImage.ConvertToType(dib, FREE_IMAGE_TYPE.FIT_BITMAP, true);
                            try
                            {
                                isSaveSuccess = dib24.IsNull
                                    ? SaveImage(dib, outFile, FREE_IMAGE_FORMAT.FIF_JPEG, currentFlag)
                                    : SaveImage(dib24, outFile, FREE_IMAGE_FORMAT.FIF_JPEG, currentFlag);
                            }
                            finally
                            {
                                if (!dib24.IsNull) FreeImage.Unload(dib24);
                            }
                            break;
                        case ConvertEnums.OutputImageFormat.PNG:
                            Enum.TryParse(Settings.Default.PngCompression, true, out ConvertEnums.PngCompression pngCompression);
                            // The compression value is cast straight to save flags, so the enum's
                            // numbers must equal the FreeImage flag values; the TIF and EXR
                            // branches follow the same rule.
                            currentFlag = (FREE_IMAGE_SAVE_FLAGS) pngCompression;
                            isSaveSuccess = SaveImage(dib, outFile, FREE_IMAGE_FORMAT.FIF_PNG, currentFlag);
                            break;
                        case ConvertEnums.OutputImageFormat.BMP:
                            isSaveSuccess = SaveImage(dib, outFile, FREE_IMAGE_FORMAT.FIF_BMP, currentFlag);
                            break;
                        case ConvertEnums.OutputImageFormat.TGA:
                            if (Settings.Default.TgaRle) currentFlag = TARGA_SAVE_RLE;
                            isSaveSuccess = SaveImage(dib, outFile, FREE_IMAGE_FORMAT.FIF_TARGA, currentFlag);
                            break;
                        case ConvertEnums.OutputImageFormat.TIF:
                            Enum.TryParse(Settings.Default.TiffCompression, true, out ConvertEnums.TiffCompression tiffCompression);
                            currentFlag = (FREE_IMAGE_SAVE_FLAGS)tiffCompression;
                            isSaveSuccess = SaveImage(dib, outFile, FREE_IMAGE_FORMAT.FIF_TIFF, currentFlag);
                            break;
                        case ConvertEnums.OutputImageFormat.EXR:
                            Enum.TryParse(Settings.Default.ExrCompression, true, out ConvertEnums.ExrCompression exrCompression);
                            currentFlag = (FREE_IMAGE_SAVE_FLAGS)exrCompression;
                            isSaveSuccess = SaveImage(dib, outFile, FREE_IMAGE_FORMAT.FIF_EXR, currentFlag);
                            break;
                        case ConvertEnums.OutputImageFormat.HDR:
                            isSaveSuccess = SaveImage(dib, outFile, FREE_IMAGE_FORMAT.FIF_HDR, currentFlag);
                            break;
                        default:
                            // Writes in the source format captured before conversion.
                            isSaveSuccess = SaveImage(dib, outFile, imgFormat, currentFlag);
                            break;
                    }

                    // Unloads only a dib that is not the bitmap's own handle, such as the
                    // greyscale copy.
                    if (!dib.IsNull && (sourceImage is null || sourceImage.GetDib() != dib))
                        FreeImage.Unload(dib);

                    // Freed and reset before the swap, so the outer finally has nothing left to
                    // release twice.
                    sourceImage?.Dispose();
                    sourceImage = null;
                    dib = new FIBITMAP();
                    // Overwrite kept the result only at the temp name: put the real file in its place now.
                    if (!outFile.Equals(finalFile, StringComparison.Ordinal))
                    {
                        var tempFile = outFile;
                        outFile = finalFile;

                        // A missing or empty temp file counts as a failed save even if SaveImage
                        // returned true; the temp file is removed, and the existing target is left
                        // untouched.
                        if (!isSaveSuccess || !File.Exists(tempFile) || new FileInfo(tempFile).Length == 0)
                        {
                            #pragma warning disable CS0618
                            Prinotix.Proxy.Logging.Instance.TraceDebug<string>(
                                $"[ConvertImages] temp save failed: '{tempFile}' isSaveSuccess={isSaveSuccess} exists={File.Exists(tempFile)} format={outFormat} imageType={imageType}",
                                2, null);
                            #pragma warning restore CS0618

                            // Low space is checked before the temp file is deleted, so the error
                            // names the full drive when that applies.
                            var noSpaceDrive = ConvertFileSystem.GetLowSpaceDrive(finalFile);
                            if (File.Exists(tempFile)) File.Delete(tempFile);
                            if (noSpaceDrive != null) throw new NoFreeSpaceException(noSpaceDrive);
                            throw new IOException($"Save failed, original kept: {finalFile} (format={outFormat}, type={imageType}, saved={isSaveSuccess}, temp exists={File.Exists(tempFile)})");
                        }

                        // The result stays protected until the rename succeeds: a blocked move keeps it under its kept name.
                        tempFile = ProtectResult(tempFile);
                        // Now points at the kstkeep name, so a failure before the swap still
                        // deletes that file in the finally.
                        protectedTemp = tempFile;

                        // A read-only original would block the swap, so the flag is cleared first.
                        if (ConvertFileSystem.ClearReadOnly(finalFile))
                        {
                            _log.Info($"read-only attribute cleared on '{finalFile}' before the replacement");
                        }

                        // Recycle move never overwrites, so the original goes to the recycle bin first.
                        if (Settings.Default.DeleteOriginalToRecycle)
                        {
                            // The moved result would keep the temp file's rules, so the original's are read first and put back.
                            FileSecurity originalRules = null;
                            // The rules are read before the original is recycled; if reading
                            // fails, the swap goes on and only a log entry is made.
                            try { originalRules = File.GetAccessControl(finalFile, AccessControlSections.Access); }
                            catch (Exception getAclError)
                            {
                                _log.Error($"cannot read the access rules of '{finalFile}', the result keeps the rules of the temp folder", getAclError);
                            }

                            // UICancelOption.ThrowException turns a cancelled recycle into an
                            // exception, which ErrorInFile reports.
                            ConvertFileSystem.RetryOnSharingViolation(() => FileSystem.DeleteFile(finalFile, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException));
                            try
                            {
                                ConvertFileSystem.RetryOnSharingViolation(() => File.Move(tempFile, finalFile));
                            }
                            catch (Exception)
                            {
                                // The result stays under its kept name, so it is not removed below.
                                protectedTemp = null;
                                #pragma warning disable CS0618
                                Prinotix.Proxy.Logging.Instance.Error($"[ConvertImages] move after recycle failed, result kept as '{tempFile}', target='{finalFile}'");
                                #pragma warning restore CS0618
                                _log.Error($"move after recycle failed, result kept as '{tempFile}', target='{finalFile}'", null);
                                // Rethrown so ErrorInFile counts the file as failed.
                                throw;
                            }

                            if (originalRules != null)
                            {
                                // A failure to apply the rules is only logged; the converted file
                                // stays in place.
                                try { File.SetAccessControl(finalFile, originalRules); }
                                catch (Exception setAclError) { _log.Error($"cannot apply the access rules of the original to '{finalFile}'", setAclError); }
                            }
                        }
                        else
                        {
                            // File.Replace swaps the files in one step, without the gap a separate delete and move would leave.
                            var backupFile = AssetPath.Combine(Path.GetDirectoryName(tempFile), "kstbak." + Guid.NewGuid().ToString("N").Substring(0, 8) + ".tmp");
                            try
                            {
                                // File.Replace puts the result in place and moves the previous
                                // target to backupFile.
                                ConvertFileSystem.RetryOnSharingViolation(() => File.Replace(tempFile, finalFile, backupFile));
                            }
                            catch (Exception)
                            {
                                // With the original gone, the result is kept under its kept name.
                                if (!File.Exists(finalFile))
                                {
                                    protectedTemp = null;
                                    #pragma warning disable CS0618
                                    Prinotix.Proxy.Logging.Instance.Error($"[ConvertImages] replace failed, original missing: result='{tempFile}' backup='{backupFile}' target='{finalFile}'");
                                    #pragma warning restore CS0618
                                    _log.Error($"replace failed, original missing: result='{tempFile}' backup='{backupFile}' target='{finalFile}'", null);
                                }
                                // If the target still exists, protectedTemp stays set, so the
                                // finally deletes the temp result and the original remains as it
                                // was.
                                throw;
                            }

                            // The backup may still be locked here; then it stays in the folder.
                            try { if (File.Exists(backupFile)) File.Delete(backupFile); }
                            catch (IOException) { }
                        }

                        // The temp name no longer exists after the swap, so clearing protectedTemp
                        // keeps the finally from touching it.
                        protectedTemp = null;
                    }

                    // outFile is the final name again here, so SaveResult counts the result and,
                    // if enabled, deletes the source.
                    SaveResult(file, outFile, isSaveSuccess);
                }
                else
                {
                    // With Overwrite, protectedTemp may be set, but no file was created; the
                    // File.Exists check in the finally covers that.
                    CountFailed(file);
                    _log.Error($"resize failed, file left as is: '{file}'", null);
                }
            }
            catch (Exception ex)
            {
                ErrorInFile(file, ex);
            }
            finally
            {
                // The nested finally releases the output gate even if the cleanup above throws.
                try
                {
                    // Releases the bitmap when an error left it loaded.
                    if (!dib.IsNull && (sourceImage is null || sourceImage.GetDib() != dib))
                        FreeImage.Unload(dib);
                    sourceImage?.Dispose();
                    if (protectedTemp != null && File.Exists(protectedTemp))
                    {
                        // A temp file still set here is left over from an unfinished save and is removed.
                        try
                        {
                            // A local copy gives the retried lambda a fixed path.
                            var garbage = protectedTemp;
                            ConvertFileSystem.RetryOnSharingViolation(() => File.Delete(garbage));
                        }
                        catch (Exception protectedDeleteError)
                        {
                            _log.Error($"temp file '{protectedTemp}' could not be removed", protectedDeleteError);
                        }
                    }
                }
                finally
                {
                    ReleaseOutputLock(ref outputGate);
                }
            }
        }

        /// <summary>
        /// Carries the volume root for the user message; ErrorInFile sets DiskFull when it sees
        /// this type.
        /// </summary>
        private sealed class NoFreeSpaceException : IOException
        {
            public NoFreeSpaceException(string drive) : base("Not enough free space on " + drive)
            {
                Drive = drive;
            }

            public string Drive { get; }
        }

        /// <summary>
        /// Marks a file left unconverted because of its ICC profile; ErrorInFile counts it as
        /// skipped.
        /// </summary>
        private sealed class IccProfileNotSavedException : Exception
        {
            public IccProfileNotSavedException(string path) : base("The ICC profile cannot be saved: " + path)
            {
            }
        }

        /// <summary>
        /// Thrown by SaveResult after the output was already counted as converted.
        /// </summary>
        private sealed class OriginalNotDeletedException : Exception
        {
            public OriginalNotDeletedException(string file, Exception inner) : base("Converted, but the original could not be deleted: " + file, inner)
            {
            }
        }

        /// <summary>
        /// Wraps only load errors of exactly type Exception from the FreeImageBitmap constructors.
        /// </summary>
        private sealed class UnreadableImageException : Exception
        {
            public UnreadableImageException(string file, Exception inner) : base("Cannot read the image, the file may be damaged: " + file, inner)
            {
            }
        }
    }
}
