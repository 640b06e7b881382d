/*
 * Copies or moves files and folders by pairs of old and new paths, each pair going through
 * Transfer, which settles a taken target and records failures instead of throwing. Run handles
 * plain copy and move; MoveDirectory moves each file of a folder on its own and removes the
 * emptied source. Both end in Finish, which stores the successful pairs and raises the static
 * error event. LastErrors is cleared at the start of each run, so it only holds that run's
 * failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Prinotix.IO.Shell
{
    /// <summary>
    /// Copies or moves files and folders by pairs of old and new paths, without dialogs. A target that is taken
    /// is replaced with <see cref="Options.Overwrite"/>, else (and always with <see cref="Options.NewName"/>) the
    /// item gets a free name. <see cref="OperationResult"/> holds the paths the items got, <see cref="LastErrors"/>
    /// what failed; <see cref="OnErrorHandler"/> hears of the failures.
    /// </summary>
    public class FileProcess
    {
        [Flags]
        public enum Options
        {
            None = 0,
            Overwrite = 1,
            NewName = 2,
            NoOverwrite = 4,
            Copy = 8,
        }

        /// <summary>
        /// Gets the process, its options and a copy of the run's errors.
        /// </summary>
        public delegate void ErrorHandler(FileProcess fileProcess, Options options, IEnumerable<Exception> exceptions);

        /// <summary>
        /// Static, so its handlers hear the failures of every FileProcess instance.
        /// </summary>
        public static event ErrorHandler OnErrorHandler;

        private readonly NameMapping[] _mappings;
        private readonly Options _options;

        public FileProcess(NameMapping[] mappings, Options options)
        {
            _mappings = mappings;
            _options = options;
        }

        public FileProcess(NameMapping mapping, Options options) : this(new[] { mapping }, options)
        {
        }

        public FileProcess(string source, string target, Options options) : this(new NameMapping(source, target), options)
        {
        }

        /// <summary>Each source goes into <paramref name="targetFolder"/> under its own name.</summary>
        public FileProcess(string[] sources, string targetFolder, Options options)
            : this(sources.Select(source => new NameMapping(source, Path.Combine(targetFolder, Path.GetFileName(source.TrimEnd('\\', '/'))))).ToArray(), options)
        {
        }

        public NameMapping[] OperationResult { get; private set; } = Array.Empty<NameMapping>();

        public List<Exception> LastErrors { get; } = new List<Exception>();

        /// <summary>
        /// NewName wins over Overwrite: with both set, a taken target still gets a free name.
        /// </summary>
        private bool Replace => _options.HasFlag(Options.Overwrite) && !_options.HasFlag(Options.NewName);

        public bool Copy() => Run(false);

        public bool Move() => Run(true);

        /// <summary>Moves the contents of each old folder into its new one (merging them), then removes the old folder.</summary>
        public bool MoveDirectory()
        {
            LastErrors.Clear();
            var results = new List<NameMapping>();
            foreach (var mapping in _mappings.Where(mapping => Directory.Exists(mapping.OldPath)))
            {
                // The trailing separator is trimmed so that source.Length + 1 below skips exactly
                // the separator after the folder.
                var source = Path.GetFullPath(mapping.OldPath).TrimEnd(Path.DirectorySeparatorChar);
                foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    // With source "C:\a" the file "C:\a\x\y.txt" goes to NewPath\x\y.txt, keeping
                    // its subfolders and merging into a folder that exists.
                    var result = Transfer(file, Path.Combine(mapping.NewPath, file.Substring(source.Length + 1)), true);
                    if (result != null) results.Add(result);
                }
                try
                {
                    // The source is removed only when no file is left in it; a file that failed to
                    // move keeps the folder and its tree.
                    if (!Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories).Any()) Directory.Delete(source, true);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    LastErrors.Add(ex);
                }
            }
            return Finish(results);
        }

        private bool Run(bool move)
        {
            LastErrors.Clear();
            var results = new List<NameMapping>();
            foreach (var mapping in _mappings)
            {
                var result = Transfer(mapping.OldPath, mapping.NewPath, move);
                if (result != null) results.Add(result);
            }
            return Finish(results);
        }

        private NameMapping Transfer(string source, string target, bool move)
        {
            try
            {
                // FileNotFoundException is an IOException, so a missing source is caught below and
                // recorded in LastErrors like any other failure.
                if (!File.Exists(source) && !Directory.Exists(source)) throw new FileNotFoundException(source, source);
                var sameItem = string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase);
                if (!sameItem && (File.Exists(target) || Directory.Exists(target)))
                {
                    // Without Replace the free name comes from FileOperation.FreeName, e.g.
                    // "a.txt" becoming "a (2).txt".
                    if (!Replace) target = FileOperation.FreeName(target);
                    else if (Directory.Exists(target)) Directory.Delete(target, true);
                    else File.Delete(target);
                }
                var targetFolder = Path.GetDirectoryName(target);
                if (!string.IsNullOrEmpty(targetFolder)) Directory.CreateDirectory(targetFolder);
                // When source and target are the same item nothing is copied or moved, yet the
                // pair is returned as a success.
                if (sameItem) { }
                else if (!move) FileOperation.CopyItem(source, target);
                else if (Directory.Exists(source)) Directory.Move(source, target);
                else File.Move(source, target);
                return new NameMapping(source, target);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LastErrors.Add(ex);
                // Null tells the callers to leave this item out of OperationResult.
                return null;
            }
        }

        private bool Finish(List<NameMapping> results)
        {
            OperationResult = results.ToArray();
            // The event is raised only when something failed; an empty list of mappings returns
            // true.
            if (LastErrors.Count > 0) OnErrorHandler?.Invoke(this, _options, LastErrors.ToArray());
            return LastErrors.Count == 0;
        }
    }
}
