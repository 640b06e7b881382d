using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinotix.Configuration;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace Prinotix.IO.Shell
{
    public static partial class ArchiveHelper
    {
        /// <summary>
        /// The question about a file of the archive that stands in the target folder already (asked
        /// while the policy is AskUser): overwrite it, overwrite it if the archive's is newer, skip it
        /// (each for this file, or for all the next ones too) or cancel the extraction.
        /// </summary>
        public sealed class ExtractionDecision
        {
            internal ExtractionDecision(string path, string details)
            {
                Path = path;
                Details = details;
            }

            public string Path { get; }

            public string Details { get; }

            internal ExtractPolicy Choice { get; private set; } = ExtractPolicy.CancelOperation;

            internal bool ApplyToAll { get; private set; }

            public void Overwrite(bool applyToAll) => Decide(ExtractPolicy.AlwaysOverwrite, applyToAll);

            public void OverwriteIfNewer(bool applyToAll) => Decide(ExtractPolicy.OverwriteIfNewer, applyToAll);

            public void Skip(bool applyToAll) => Decide(ExtractPolicy.SkipIfExists, applyToAll);

            public void Cancel() => Decide(ExtractPolicy.CancelOperation, true);

            private void Decide(ExtractPolicy choice, bool applyToAll)
            {
                Choice = choice;
                ApplyToAll = applyToAll;
            }
        }

        /// <summary>
        /// Extracts the archive (or, with <paramref name="innerPath"/>, the entries under that folder of
        /// it) into <paramref name="extractPath"/>, keeping its folders. A file that is there already is
        /// skipped, overwritten (always, or when the entry is newer) or asked about, as the policy says;
        /// a damaged entry is reported and skipped. False when the extraction was cancelled or the
        /// archive could not be read.
        /// </summary>
        public static bool ExtractArchive(string archivePath, string innerPath, string extractPath, ref int extractedCount,
            ref List<string> extractedFiles, ref ExtractPolicy policy, Action<ExtractionDecision> onExisting,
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
                    ExtractPolicy choice = policy;
                    if (policy == ExtractPolicy.AskUser)
                    {
                        var decision = new ExtractionDecision(target, $"{entry.Size} bytes, {entry.LastModifiedTime}");
                        onExisting?.Invoke(decision);
                        choice = onExisting == null ? ExtractPolicy.SkipIfExists : decision.Choice;
                        if (decision.ApplyToAll)
                            policy = choice;
                    }
                    if (choice == ExtractPolicy.CancelOperation)
                        return false;
                    bool overwrite = choice == ExtractPolicy.AlwaysOverwrite
                                     || choice == ExtractPolicy.OverwriteIfNewer && entry.LastModifiedTime > File.GetLastWriteTime(target);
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

        /// <summary>
        /// Extracts what the shell item stands for: a whole archive, or a folder inside one (then only
        /// that folder's entries, relative to it).
        /// </summary>
        public static bool ExtractFilesFromShell(Microsoft.WindowsAPICodePack.Shell.ShellObject shell, string extractPath, ref int extractedCount,
            ref List<string> extractedFiles, ref ExtractPolicy policy, Action<ExtractionDecision> onExisting)
        {
            string path = NormalizePath(shell?.ParsingName);
            string archive = GetArchiveFilePath(path);
            if (archive == null)
                return false;

            string inner = path.Length > archive.Length ? path.Substring(archive.Length + 1) : null;
            return ExtractArchive(archive, inner, extractPath, ref extractedCount, ref extractedFiles, ref policy, onExisting);
        }

        /// <summary>The extracted file that stands for a path inside the archive, or null.</summary>
        public static string FindExtractedFile(string pathInArchive, string extractPath, List<string> extractedFiles)
        {
            string path = NormalizePath(pathInArchive);
            string archive = GetArchiveFilePath(path);
            string relative = archive != null && path.Length > archive.Length ? path.Substring(archive.Length + 1) : Path.GetFileName(path);
            string expected = Path.GetFullPath(Path.Combine(extractPath, relative));
            return extractedFiles?.FirstOrDefault(file => string.Equals(Path.GetFullPath(file), expected, StringComparison.OrdinalIgnoreCase))
                   ?? extractedFiles?.FirstOrDefault(file => string.Equals(Path.GetFileName(file), Path.GetFileName(relative), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The extracted files, those nearest the archive's top first, then by name.</summary>
        public static List<string> OrderByArchiveLevel(IEnumerable<string> files, string extractPath)
        {
            int rootDepth = Depth(Path.GetFullPath(extractPath));
            return (files ?? Enumerable.Empty<string>())
                .OrderBy(file => Depth(Path.GetFullPath(file)) - rootDepth)
                .ThenBy(file => file, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// The model to take from an archive: the one named as the archive if there is one, else the
        /// first (the files are ordered by level).
        /// </summary>
        public static string SelectModel(IEnumerable<string> orderedFiles, string archivePath, string extractPath, Func<string, bool> isModel)
        {
            List<string> models = (orderedFiles ?? Enumerable.Empty<string>()).Where(file => isModel == null || isModel(file)).ToList();
            string archiveName = Path.GetFileNameWithoutExtension(archivePath);
            return models.FirstOrDefault(file => string.Equals(Path.GetFileNameWithoutExtension(file), archiveName, StringComparison.OrdinalIgnoreCase))
                   ?? models.FirstOrDefault();
        }

        /// <summary>Counts the archive's files; a damaged or unreadable archive gives the exception.</summary>
        public static bool TryReadEntries(string archivePath, out int entries, out Exception exception)
        {
            entries = 0;
            exception = null;
            try
            {
                using IArchive archive = ArchiveFactory.Open(archivePath);
                entries = archive.Entries.Count(entry => !entry.IsDirectory);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        private static int Depth(string path) => path.Count(character => character == Path.DirectorySeparatorChar);
    }
}
