using System;
using System.IO;
using Prinotix.Manager.Install.Helpers;

namespace Prinotix.Manager.Install
{
    /// <summary>
    /// One shared folder for the downloaded plugin archives, so a machine that already has them
    /// skips the download. If the cache is absent or a cache operation fails, the error is logged
    /// and the caller simply gets no cached copy: the cache never becomes a point of failure.
    /// </summary>
    internal static class ModelCache
    {
        /// <summary>
        /// Smallest plausible archive. Anything under 5 MB is a truncated download or a stray file
        /// that happens to share the name.
        /// </summary>
        public const long MinArchiveBytes = 5L * 1024 * 1024;

        /// <summary>
        /// Null when the wizard settings are not loaded yet, which makes IsEnabled false and turns
        /// every cache call into a no-op.
        /// </summary>
        private static string Root  => FormWizard.Settings?.AiCachePath;
        public  static bool   IsEnabled => Helpers.PathValidator.IsFullyQualified(Root);

        /// <summary>Returns the cached path, or null when there is nothing usable.</summary>
        public static string TryGetArchive(string fileName)
        {
            // A relative or missing cache path disables the cache instead of resolving against the
            // current directory.
            if (!IsEnabled) return null;

            try
            {
                string candidate = Path.Combine(Root, fileName);
                if (!File.Exists(candidate)) return null;

                long size = new FileInfo(candidate).Length;
                // With MinArchiveBytes at 5 MB, a 4,000,000-byte file is rejected and treated as a
                // cache miss rather than deleted.
                if (size < MinArchiveBytes)
                {
                    Logger.Write($"Model cache: '{candidate}' is too small to be an archive — ignored.", Logger.MessageType.Error);
                    return null;
                }

                Logger.Write($"Model cache hit: {candidate}", Logger.MessageType.Info);
                return candidate;
            }
            catch (Exception e)
            {
                Logger.Write($"Model cache read failed: {e.Message}", Logger.MessageType.Error);
                return null;
            }
        }

        /// <summary>
        /// Copies the just-downloaded archive into the cache so the next install need not hit the
        /// network. A temp file plus a move keeps another install from reading half a copy.
        /// </summary>
        public static void Store(string fileName, string sourceFile)
        {
            if (!IsEnabled || string.IsNullOrEmpty(sourceFile) || !File.Exists(sourceFile)) return;

            try
            {
                // Creating the folder here lets a configured but not yet existing cache path start
                // working on the first store.
                if (!Directory.Exists(Root)) Directory.CreateDirectory(Root);

                string dest = Path.Combine(Root, fileName);
                // The random suffix keeps two concurrent installs from writing the same temp file;
                // only the final move exposes the archive under its real name.
                string tmp  = dest + ".part" + Guid.NewGuid().ToString("N").Substring(0, 8);

                File.Copy(sourceFile, tmp, overwrite: true);

                // File.Move on .NET Framework fails when the destination exists, so the old copy
                // is deleted first; a reader may briefly see no file and simply miss the cache.
                if (File.Exists(dest)) File.Delete(dest);
                File.Move(tmp, dest);

                Logger.Write($"Model cached: {dest}", Logger.MessageType.Info);
            }
            catch (Exception e)
            {
                Logger.Write($"Model cache write failed: {e.Message}", Logger.MessageType.Error);
            }
        }

        /// <summary>
        /// Drops a cached archive that turned out to be no good — e.g. it would not extract — so the
        /// next install fetches it fresh instead of looping on a bad copy.
        /// </summary>
        public static void Remove(string fileName)
        {
            if (!IsEnabled) return;

            try
            {
                string path = Path.Combine(Root, fileName);
                if (File.Exists(path)) File.Delete(path);
            }
            catch (Exception e)
            {
                Logger.Write($"Model cache cleanup failed: {e.Message}", Logger.MessageType.Error);
            }
        }
    }
}
