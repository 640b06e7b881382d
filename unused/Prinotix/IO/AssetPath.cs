/*
 * Compares and creates directory paths. IsPathEquals counts two paths as equal once each is
 * resolved to a full path ending in a separator and compared without regard to case.
 * CreateDirectory reports its outcome as a bool and shows an error dialog only on request.
 */
using Prinotix.Manager.Install;
using Prinotix.Manager.Install.Helpers;
using Prinotix.Manager.Install.Localization;
using System;
using System.IO;
using System.Windows.Forms;

namespace Prinotix.IO
{
    /// <summary>
    ///  Asset Path utility methods.
    /// </summary>
    static class AssetPath
    {
        /// <summary>
        /// Compare paths
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        public static bool IsPathEquals(string path1, string path2)
        {
            // Identical strings, including two nulls, return true here before normalisation, whose
            // GetFullPath call can throw for malformed paths.
            if (path1 == path2)
            {
                return true;
            }

            if (String.IsNullOrWhiteSpace(path1))
            {
                path1 = string.Empty;
            }

            if (String.IsNullOrWhiteSpace(path2))
            {
                path2 = string.Empty;
            }

            // Because a separator is appended first, "C:\a" and "C:\a\" normalise to the same
            // text, and relative paths resolve against the current directory.
            string normalized1 = NormalizePath(path1);
            string normalized2 = NormalizePath(path2);

            // if string lengths are too different, check not needed
            if (Math.Abs(normalized1.Length - normalized2.Length) > 2)
            {
                return false;
            }

            return string.Equals(normalized1, normalized2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true when the directory already exists or was created. With silent set to false,
        /// a failure is also shown to the user; either way a failure returns false.
        /// </summary>
        public static bool CreateDirectory(String targetDir, bool silent = true)
        {
            try
            {
                if (Directory.Exists(path: targetDir))
                {
                    return true;
                }

                Directory.CreateDirectory(path: targetDir);
                return true;
            }
            catch (System.Exception exc)
            {
                if (!silent)
                    UserPrompt.Show(parentForm: null, message: exc.Message, caption: Strings.Common_Error, buttons: MessageBoxButtons.OK, icon: MessageBoxIcon.Hand, defaultButton: DialogResult.OK, messageType: Logger.MessageType.Error);
            }

            return false;
        }

        private static string NormalizePath(string path)
        {
            return Path.GetFullPath(path + Path.DirectorySeparatorChar);
        }
    }
}
