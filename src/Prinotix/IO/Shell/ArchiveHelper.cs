using System;
using System.IO;
using System.Linq;

namespace Prinotix.IO.Shell
{
    /// <summary>
    /// Paths in and of archives the browser opens like folders (zip, rar, 7z): a path inside one names the
    /// archive file, then the entry.
    /// </summary>
    public static partial class ArchiveHelper
    {
        private static readonly string[] ArchiveExtensions = { ".zip", ".rar", ".7z" };

        public static bool IsArchive(string path)
        {
            return !string.IsNullOrWhiteSpace(path)
                   && ArchiveExtensions.Any(extension => path.EndsWith(extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The archive file that holds the path (or is it); null when no part of the path is one.</summary>
        public static string GetArchiveFilePath(string archiveOrInnerPath)
        {
            var path = NormalizePath(archiveOrInnerPath);
            while (!string.IsNullOrEmpty(path))
            {
                if (IsArchive(path) && File.Exists(path))
                {
                    return path;
                }
                path = Path.GetDirectoryName(path);
            }
            return null;
        }

        /// <summary>The path with the system's separators and no separator at its end.</summary>
        public static string NormalizePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }
            var normalized = path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            return normalized.Length > 1 ? normalized.TrimEnd(Path.DirectorySeparatorChar) : normalized;
        }
    }
}
