using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinotix.Configuration;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace Prinotix.IO.Shell
{
    /// <summary>Asked for a file of the archive that already stands in the target folder while the policy is AskUser: it may set the policy for this and the next files; false cancels.</summary>
    public delegate bool ExistingFileHandler(string targetFile, ref ExtractPolicy policy);

    public static partial class ArchiveHelper
    {
        /// <summary>
        /// Extracts the archive (or, with <paramref name="innerPath"/>, the entries under that folder of
        /// it) into <paramref name="extractPath"/>, keeping its folders. A file that is there already is
        /// skipped, overwritten (always, or when the entry is newer) or asked about, as the policy says;
        /// a damaged entry is reported and skipped. False when the extraction was cancelled or the
        /// archive could not be read.
        /// </summary>
        public static bool ExtractArchive(string archivePath, string innerPath, string extractPath, ref int extractedCount,
            ref List<string> extractedFiles, ref ExtractPolicy policy, ExistingFileHandler onExisting,
            Action<string, Exception> onDamagedEntry = null, Action progress = null)
        {
            extractedFiles ??= new List<string>();
            if (!File.Exists(archivePath) || string.IsNullOrWhiteSpace(extractPath))
                return false;

            string prefix = string.IsNullOrWhiteSpace(innerPath) ? string.Empty : NormalizePath(innerPath).Trim(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using IArchive archive = ArchiveFactory.Open(archivePath);
            foreach (IArchiveEntry entry in archive.Entries.Where(entry => !entry.IsDirectory))
            {
                string key = NormalizePath(entry.Key).TrimStart(Path.DirectorySeparatorChar);
                if (prefix.Length > 0 && !key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    continue;

                string target = Path.GetFullPath(Path.Combine(extractPath, key.Substring(prefix.Length)));
                if (!target.StartsWith(Path.GetFullPath(extractPath), StringComparison.Ordinal))
                    continue;

                if (File.Exists(target))
                {
                    if (policy == ExtractPolicy.AskUser && onExisting != null && !onExisting(target, ref policy))
                        return false;
                    if (policy == ExtractPolicy.CancelOperation)
                        return false;
                    bool overwrite = policy == ExtractPolicy.AlwaysOverwrite
                                     || policy == ExtractPolicy.OverwriteIfNewer && entry.LastModifiedTime > File.GetLastWriteTime(target);
                    if (!overwrite)
                    {
                        extractedFiles.Add(target);
                        continue;
                    }
                }

                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.WriteToFile(target, new ExtractionOptions { Overwrite = true, PreserveFileTime = true });
                    extractedFiles.Add(target);
                    extractedCount++;
                }
                catch (Exception ex) when (onDamagedEntry != null)
                {
                    onDamagedEntry(entry.Key, ex);
                }
                progress?.Invoke();
            }
            return true;
        }
    }
}
