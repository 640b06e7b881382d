using System;
using System.Collections.Generic;
using System.IO;
using Prinotix.IO.WinApi;

namespace Prinotix.IO
{
    /// <summary>What a check found of a file the catalogue lists.</summary>
    public enum FileCheckState
    {
        Unknown,
        /// <summary>The file is there; <see cref="FileCheckResult.Data"/> describes it.</summary>
        Found,
        /// <summary>The file's drive or share answers, but the file is gone.</summary>
        Removed,
        /// <summary>The file's drive or share does not answer, so nothing is known of the file.</summary>
        RootUnavailable,
    }

    public struct FileCheckResult
    {
        public FileCheckResult(FileCheckState state, FileFindData data = default)
        {
            State = state;
            Data = data;
        }

        public FileCheckState State { get; }

        public FileFindData Data { get; }
    }

    /// <summary>
    /// Checks a batch of paths on disk. A path whose file is missing counts as removed only when its root (drive
    /// or share) answers; each root is asked once per batch.
    /// </summary>
    public static class FileExistenceBatchChecker
    {
        /// <summary>The result per path; null once <paramref name="cancelled"/> says so.</summary>
        public static Dictionary<string, FileCheckResult> Check(IEnumerable<string> paths, Func<bool> cancelled,
            Func<string, bool> rootAvailable, Func<string, bool> exists, Action<Exception> onError)
        {
            rootAvailable ??= path => Directory.Exists(Path.GetPathRoot(path));
            exists ??= File.Exists;
            var roots = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            var results = new Dictionary<string, FileCheckResult>(StringComparer.OrdinalIgnoreCase);
            foreach (var path in paths)
            {
                if (cancelled?.Invoke() == true) return null;
                if (string.IsNullOrWhiteSpace(path) || results.ContainsKey(path)) continue;
                try
                {
                    if (exists(path))
                    {
                        var info = new FileInfo(path);
                        results[path] = new FileCheckResult(FileCheckState.Found,
                            new FileFindData(path, info.Exists ? info.Length : 0, info.CreationTime, info.LastWriteTime));
                        continue;
                    }
                    var root = Path.GetPathRoot(path) ?? string.Empty;
                    if (!roots.TryGetValue(root, out var available))
                        roots[root] = available = rootAvailable(path);
                    results[path] = new FileCheckResult(available ? FileCheckState.Removed : FileCheckState.RootUnavailable);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
                {
                    onError?.Invoke(ex);
                    results[path] = new FileCheckResult(FileCheckState.Unknown);
                }
            }
            return results;
        }
    }
}
