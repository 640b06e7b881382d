/*
 * Copies or moves (renames) files and folders from a list of old and new path pairs set once by a
 * constructor, running them through DoOperation one by one. Before each item the target is
 * checked: a taken target gets a free name from FreeName, or is deleted first when
 * RenameOnCollision is false. The pairs that went through, with the target actually used, end up
 * in OperationResult and IsSucces. FileProcess reuses CopyItem and FreeName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Prinotix.IO.Shell
{
    /// <summary>
    /// Copies, moves, renames and deletes files and folders: from a list of sources to a folder, or by pairs of
    /// old and new paths. A target that is already taken gets a free name (" (2)", " (3)" …) unless
    /// <see cref="RenameOnCollision"/> is cleared, when it is replaced. <see cref="OperationResult"/> holds the
    /// paths the items got.
    /// </summary>
    public class FileOperation
    {
        /// <summary>
        /// The old and new path pairs every operation walks, in order; set only by the
        /// constructors.
        /// </summary>
        private readonly List<NameMapping> _mappings;

        public FileOperation()
        {
            _mappings = new List<NameMapping>();
        }

        public FileOperation(NameMapping[] mappings)
        {
            _mappings = mappings.ToList();
        }

        /// <summary>Each source goes into <paramref name="targetFolder"/> under its own name.</summary>
        public FileOperation(string[] sources, string targetFolder)
        {
            // The separators are trimmed so that a folder given as "C:\data\maps\" still has a
            // name, "maps", and lands as targetFolder\maps.
            _mappings = sources.Select(source => new NameMapping(source, Path.Combine(targetFolder, Path.GetFileName(source.TrimEnd('\\', '/'))))).ToList();
        }

        public FileOperation(string[] sources, string[] targets)
        {
            // Zip pairs the arrays by position and stops at the shorter one, so extra sources or
            // targets are left out.
            _mappings = sources.Zip(targets, (source, target) => new NameMapping(source, target)).ToList();
        }

        private ShellSystemDialogManager _dialogManager;

        /// <summary>The check boxes the operation's confirmation offers; shown when an operation is not silent.</summary>
        public void SetDialogManager(ShellSystemDialogManager dialogManager) => _dialogManager = dialogManager;

        /// <summary>The window that owns the operation's dialogs.</summary>
        public static IntPtr OwnerWindow { get; set; }

        /// <summary>
        /// True sends a taken target through FreeName; false deletes whatever stands there (a
        /// folder with its contents) before the item is written.
        /// </summary>
        public bool RenameOnCollision { get; set; } = true;

        /// <summary>
        /// Replaced by each DoOperation with only the pairs that went through, their new path being
        /// the target actually used.
        /// </summary>
        public NameMapping[] OperationResult { get; private set; } = Array.Empty<NameMapping>();

        /// <summary>Whether the last operation went through for every item.</summary>
        public bool IsSucces { get; private set; }

        public bool Copy(bool disableUndo) => DoOperation(FileOperationType.Copy, true);

        public bool Rename(bool silent) => DoOperation(FileOperationType.Rename, silent);

        public bool DoOperationSilent(FileOperationType type, bool copyFileMove = false) => DoOperation(type, true);

        /// <summary>Runs the operation on every mapping; false when one of them failed.</summary>
        public bool DoOperation(FileOperationType type, bool silent)
        {
            // A non-silent operation only marks the dialog manager as started; the caller reads
            // its check boxes.
            if (!silent) _dialogManager?.Start();
            var results = new List<NameMapping>();
            var succeeded = true;
            foreach (var mapping in _mappings)
            {
                try
                {
                    // A missing source marks the run as failed but the remaining mappings still
                    // run.
                    if (!File.Exists(mapping.OldPath) && !Directory.Exists(mapping.OldPath))
                    {
                        succeeded = false;
                        continue;
                    }
                    var target = mapping.NewPath;
                    // Full paths are compared ignoring case, so a rename that only changes the
                    // case of a name is not taken as a collision.
                    var sameItem = string.Equals(Path.GetFullPath(mapping.OldPath), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase);
                    if (!sameItem && (File.Exists(target) || Directory.Exists(target)))
                    {
                        if (RenameOnCollision)
                        {
                            // With "report.txt" taken this gives "report (2).txt", or "report
                            // (3).txt" if that is taken too.
                            target = FreeName(target);
                        }
                        else
                        {
                            Delete(target);
                        }
                    }
                    var targetFolder = Path.GetDirectoryName(target);
                    if (!string.IsNullOrEmpty(targetFolder))
                    {
                        // Creates the whole chain of missing folders, so a target in a new
                        // subfolder works.
                        Directory.CreateDirectory(targetFolder);
                    }
                    // Only Copy copies; every other type, Rename included, moves the folder or
                    // file.
                    if (type == FileOperationType.Copy)
                    {
                        CopyItem(mapping.OldPath, target);
                    }
                    else if (Directory.Exists(mapping.OldPath))
                    {
                        Directory.Move(mapping.OldPath, target);
                    }
                    else
                    {
                        File.Move(mapping.OldPath, target);
                    }
                    results.Add(new NameMapping(mapping.OldPath, target));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // Only I/O and access errors are caught here; any other exception leaves the
                    // method and OperationResult keeps the last run's pairs.
                    succeeded = false;
                }
            }
            OperationResult = results.ToArray();
            // At least one item must have gone through, so an empty list of mappings gives false.
            IsSucces = succeeded && results.Count > 0;
            return IsSucces;
        }

        /// <summary>Deletes files and folders (with their contents).</summary>
        public bool Delete(IEnumerable<string> paths, bool silent = false)
        {
            if (!silent) _dialogManager?.Start();
            var deleted = false;
            foreach (var path in paths)
            {
                try
                {
                    // True when any path was there; paths that don't exist don't fail the call.
                    deleted |= Delete(path);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // The first I/O or access error stops the remaining paths and returns false
                    // without updating IsSucces.
                    return false;
                }
            }
            IsSucces = deleted;
            return deleted;
        }

        /// <summary>
        /// Returns whether there was a folder or file to delete.
        /// </summary>
        private static bool Delete(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
                return true;
            }
            if (File.Exists(path))
            {
                File.Delete(path);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Files overwrite an existing target; a folder is created (or reused, merging) and each
        /// entry is copied under its own name, recursing into subfolders.
        /// </summary>
        internal static void CopyItem(string source, string target)
        {
            if (File.Exists(source))
            {
                File.Copy(source, target, true);
                return;
            }
            Directory.CreateDirectory(target);
            foreach (var entry in Directory.EnumerateFileSystemEntries(source))
            {
                CopyItem(entry, Path.Combine(target, Path.GetFileName(entry)));
            }
        }

        internal static string FreeName(string path)
        {
            var folder = Path.GetDirectoryName(path) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(path);
            // A folder's whole name is kept, so "v1.2" gives "v1.2 (2)" and not "v1 (2).2".
            var extension = Directory.Exists(path) ? string.Empty : Path.GetExtension(path);
            if (Directory.Exists(path))
            {
                name = Path.GetFileName(path);
            }
            // Counts up from 2 with no upper limit until no file or folder has the candidate name.
            for (var i = 2; ; i++)
            {
                var candidate = Path.Combine(folder, $"{name} ({i}){extension}");
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
        }
    }
}
