using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Prinotix.IO
{
    /// <summary>
    /// Writes a folder (and any further files) into a zip archive, reporting progress; the support
    /// report and the scene archive build their archives with it.
    /// </summary>
    public class Zip
    {
        public enum CompressionOption
        {
            Optimal,
            BestCompression,
            Fastest,
            NoCompression,
        }

        public class ProgressEventArgs : EventArgs
        {
            public ProgressEventArgs(int percentComplete, string file)
            {
                PercentComplete = percentComplete;
                File = file;
            }

            public int PercentComplete { get; }

            public string File { get; }
        }

        private readonly string _zipFile;
        private readonly CompressionLevel _level;
        private readonly List<string> _warnings = new List<string>();

        public Zip(string zipFile, int threadCount) : this(zipFile, threadCount > 1, null, CompressionOption.Optimal)
        {
        }

        /// <param name="zipFile">The archive to write; an existing one is replaced.</param>
        /// <param name="multiThreaded">Whether the files may be read on several threads (they are written one at a time).</param>
        /// <param name="tempDirectory">A working folder; none is needed, the archive is written in place.</param>
        public Zip(string zipFile, bool multiThreaded, string tempDirectory, CompressionOption compression)
        {
            _zipFile = zipFile;
            _level = compression == CompressionOption.Fastest ? CompressionLevel.Fastest
                : compression == CompressionOption.NoCompression ? CompressionLevel.NoCompression
                : CompressionLevel.Optimal;
        }

        public event EventHandler<ProgressEventArgs> ReportProgress;

        /// <summary>OK when the archive was written, Abort when it failed.</summary>
        public DialogResult Result { get; private set; } = DialogResult.None;

        /// <summary>Files that could not be read into the archive.</summary>
        public IEnumerable<string> FileWarnings => _warnings;

        /// <summary>
        /// Archives the folder's files under their paths relative to it, and the further files
        /// under their own names; a file whose full path matches the exclude pattern (regular
        /// expressions joined by '|') is left out.
        /// </summary>
        public void CompressFolder(string folder, bool recursive, string excludePattern = null, IEnumerable<string> files = null)
        {
            var exclude = string.IsNullOrWhiteSpace(excludePattern) ? null : new Regex(excludePattern, RegexOptions.IgnoreCase);
            var entries = new List<(string file, string name)>();
            if (Directory.Exists(folder))
            {
                var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (var file in Directory.EnumerateFiles(folder, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    entries.Add((file, Path.GetFullPath(file).Substring(root.Length).Replace('\\', '/')));
                }
            }
            foreach (var file in files ?? Enumerable.Empty<string>())
            {
                if (!string.IsNullOrWhiteSpace(file) && File.Exists(file))
                    entries.Add((file, Path.GetFileName(file)));
            }
            entries = entries.Where(e => exclude == null || !exclude.IsMatch(Path.GetFullPath(e.file))).ToList();

            try
            {
                if (File.Exists(_zipFile)) File.Delete(_zipFile);
                using (var archive = ZipFile.Open(_zipFile, ZipArchiveMode.Create))
                {
                    var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    for (var i = 0; i < entries.Count; i++)
                    {
                        var (file, name) = entries[i];
                        if (!names.Add(name)) continue;
                        try
                        {
                            using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                            using (var target = archive.CreateEntry(name, _level).Open())
                            {
                                source.CopyTo(target);
                            }
                        }
                        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                        {
                            _warnings.Add(file + ": " + ex.Message);
                        }
                        ReportProgress?.Invoke(this, new ProgressEventArgs(100 * (i + 1) / entries.Count, file));
                    }
                }
                Result = DialogResult.OK;
            }
            catch (Exception ex)
            {
                _warnings.Add(_zipFile + ": " + ex.Message);
                Result = DialogResult.Abort;
            }
        }
    }
}
