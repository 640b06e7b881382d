/*
 * Collects file or folder paths under a root folder with LibWrap's FindFirstFile, FindNextFile and
 * FindClose calls. Every public overload funnels into GetFileEntry. GetFileEntry appends each full
 * path to the caller's list and then descends into that entry if it is a folder, so the list ends
 * up in depth-first, parent-before-children order. The list is shared across the recursion and
 * keeps whatever it held before the call. The optional mask is a case-insensitive regex tested
 * against the bare entry name only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Prinotix.IO.WinApi;

namespace Prinotix.Manager.Finder
{
    public static partial class SystemSearch
    {
        /// <summary>
        /// The level sets the depth. With 0 only the root's own entries are read, and with 1 one
        /// layer of subfolders is added. A negative level never reaches 0, so the recursion has no
        /// depth limit.
        /// </summary>
        public static void GetFiles(string rootfolder, ref List<string> files, int level, string regexMask = null)
        {
            Regex regexMask1 = null;
            if (regexMask != null)
            {
                // An invalid pattern throws here, before any folder is read.
                regexMask1 = new Regex(regexMask, RegexOptions.IgnoreCase);
            }

            GetFileEntry(rootfolder, ref files, level, false, regexMask1);
        }

        /// <summary>Adds the matching files to <paramref name="files"/>; the root folder's own files are always searched.</summary>
        public static void GetFiles(string rootfolder, List<string> files, int level, string regexMask, bool includeInitial)
        {
            GetFiles(rootfolder, ref files, level, regexMask);
        }

        public static void GetDirectories(string rootfolder, ref List<string> directories, int level)
        {
            GetFileEntry(rootfolder, ref directories, level, true);
        }

        public static void GetDirectories(string rootfolder, ref string[] directories, int level)
        {
            // The array is copied into a list, filled, and then replaced with a new array that
            // holds the old entries plus the new ones.
            var dirs = new List<string>(directories);
            GetFileEntry(rootfolder, ref dirs, level, true);
            directories = dirs.ToArray();
        }

        /// <summary>
        /// In file mode folders are not skipped, so a folder whose name passes the mask (or any
        /// folder when there is no mask) is added as well. It is also still recursed into.
        /// </summary>
        private static void GetFileEntry(string directory, ref List<string> fileEntries, int level, bool searchDirs,
            Regex regexMask = null)
        {
            // A trailing backslash is trimmed first, so "C:\" and "C:" both become the pattern
            // "C:\*".
            var hndFile = LibWrap.FindFirstFile(directory.TrimEnd('\\') + "\\*", out var ffd);
            // An inaccessible or missing folder just adds nothing. No handle is opened, so nothing
            // needs to be closed.
            if (!LibWrap.IsValidHandle(hndFile))
                return;
            do
            {
                // "." and ".." would make the recursion loop on the same folder or its parent.
                if (ffd.cFileName == "." || ffd.cFileName == "..") continue;

                var attr = ffd.dwFileAttributes;
                var isNoDir = !attr.HasFlag(FileAttributes.Directory);
                if (isNoDir && searchDirs)
                {
                    continue;
                }

                // HasFlag with the combined value needs both Hidden and System to be set. The
                // check applies only to drive roots, where the folder path is 2 or 3 characters
                // long with the volume separator second, for example "C:" or "C:\".
                if (attr.HasFlag(FileAttributes.Hidden | FileAttributes.System) && directory.Length > 1 && directory.Length < 4 &&
                    directory[1] == Path.VolumeSeparatorChar)
                    continue;

                var fullPath = directory.TrimEnd('\\') + "\\" + ffd.cFileName;
                // Duplicate paths are filtered out only when a mask is given, and the filter
                // ignores case. Without a mask, every entry is appended.
                if ((regexMask == null || (regexMask.IsMatch(ffd.cFileName) &&
                                           !fileEntries.Contains(fullPath, StringComparer.OrdinalIgnoreCase))))
                {
                    fileEntries.Add(fullPath);
                }

                // The recursion counts down, so a call made with level 2 lists its children with
                // level 1 and their children with level 0, and goes no deeper.
                if (level != 0 && !isNoDir)
                {
                    GetFileEntry(fullPath, ref fileEntries, level - 1, searchDirs, regexMask);
                }
            } while (LibWrap.FindNextFile(hndFile, out ffd));

            // Runs only after the loop ends, which is when FindNextFile returns false.
            LibWrap.FindClose(hndFile);
        }

    }
}
