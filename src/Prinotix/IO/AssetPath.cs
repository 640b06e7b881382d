/*
 * Compares file-system paths after turning each into a full path with a trailing separator, and
 * creates directories, returning false on failure and optionally showing the error in a message
 * box.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Prinotix.IO
{
    internal static partial class AssetPath
    {
        public static bool IsPathEquals(this string path1, string path2)
        {
            if (path1 == path2)
                return true;

            if (string.IsNullOrWhiteSpace(path1))
                path1 = string.Empty;

            if (string.IsNullOrWhiteSpace(path2))
                path2 = string.Empty;

            // Paths differing by more than a trailing separator or two cannot match.
            if (Math.Abs(path1.Length - path2.Length) > 2)
                return false;

            return string.Equals(NormalizePath(path1), NormalizePath(path2), StringComparison.OrdinalIgnoreCase);
        }

        public static bool CreateDirectory(string targetDir, bool silent = true)
        {
            try
            {
                if (Directory.Exists(targetDir))
                    return true;

                Directory.CreateDirectory(targetDir);
                return true;
            }
            catch (Exception ex)
            {
                // With silent left at true, a failure only yields false; the exception is never
                // rethrown.
                if (!silent)
                    MessageBox.Show(ex.Message, "Create Directory", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            return false;
        }

        private static string NormalizePath(string path)
        {
            // Appending a separator first makes "C:\a" and "C:\a\" resolve to the same full path,
            // so the two compare equal.
            return Path.GetFullPath(path + Path.DirectorySeparatorChar);
        }
    }
}
