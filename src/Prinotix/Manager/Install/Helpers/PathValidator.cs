using System;
using System.IO;

namespace Prinotix.Manager.Install.Helpers
{
    /// <summary>
    /// Checks the folders given on the command line or chosen in the wizard: only a full path
    /// (C:\Folder, \\server\share, or /folder off Windows) is taken.
    /// </summary>
    internal static class PathValidator
    {
        public static bool IsFullyQualified(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            if (Path.DirectorySeparatorChar == '/')
            {
                return path.StartsWith("/", StringComparison.Ordinal);
            }

            return path.StartsWith(@"\\", StringComparison.Ordinal)
                   || path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == '/');
        }

        /// <summary>
        /// The normalised full path, or null when the path is not fully qualified or not valid.
        /// </summary>
        public static string GetSafeFullPath(string path)
        {
            path = path?.Trim();
            if (!IsFullyQualified(path))
            {
                return null;
            }

            try
            {
                return Path.GetFullPath(path);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
