/*
 * Lists files or directories under a root folder through the NativeMethods find calls, appending
 * full paths to a caller-supplied list. GetFiles and GetDirectories choose which kind is
 * collected. The recursive overload passes one case-insensitive set of seen paths down the tree so
 * no path is added twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Prinotix.IO;

namespace Prinotix.Manager.Update.Finder
{
    internal static class SystemSearch
    {
        public static void GetFiles(string rootfolder, List<string> files, int level, string? extension = null, bool doEvents = false)
        {
            GetFileEntry(rootfolder, files, level, false, extension, doEvents);
        }

        public static void GetDirectories(string rootfolder, List<string> directories, int level, string? extension = null, bool doEvents = false)
        {
            GetFileEntry(rootfolder, directories, level, true, extension, doEvents);
        }

        /// <summary>
        /// The seen set starts from the list's current entries, so calling again with the same list
        /// adds no duplicates.
        /// </summary>
        private static void GetFileEntry(string directory, List<string> fileEntries, int level, bool searchDirs, string? extension = null, bool doEvents = false)
        {
            var seenPaths = new HashSet<string>(fileEntries, StringComparer.OrdinalIgnoreCase);
            GetFileEntry(directory, fileEntries, seenPaths, level, searchDirs, extension, doEvents);
        }

        /// <summary>
        /// level counts remaining recursion steps: 0 lists only this directory, 1 also its
        /// subdirectories, and a negative value never reaches 0, so the whole tree is walked.
        /// </summary>
        private static void GetFileEntry(string directory, List<string> fileEntries, HashSet<string> seenPaths, int level, bool searchDirs, string? extension, bool doEvents)
        {
            NativeMethods.WIN32_FIND_DATA findData = default;
            var handle = NativeMethods.FindFirstFileFast(directory.TrimEnd('\\') + @"\*", out findData);

            if (!NativeMethods.IsValidHandle(handle))
            {
                return;
            }

            try
            {
                do
                {
                    // continue in a do-while still runs the FindNextFile condition, so these
                    // entries are skipped without ending the loop.
                    if (findData.cFileName == "." || findData.cFileName == ".." || findData.cFileName == string.Empty)
                    {
                        continue;
                    }

                    bool isFile = (findData.dwFileAttributes & FileAttributes.Directory) != FileAttributes.Directory;
                    if (isFile && searchDirs)
                    {
                        continue;
                    }

                    var path = directory.TrimEnd('\\') + Path.DirectorySeparatorChar + findData.cFileName;

                    if (isFile || searchDirs)
                    {
                        // The extension test is a case-sensitive EndsWith on the name and applies
                        // to directory names when searchDirs is set.
                        if (extension == null || findData.cFileName.EndsWith(extension))
                        {
                            if (seenPaths.Add(path))
                            {
                                fileEntries.Add(path);
                            }
                        }
                    }

                    if (!isFile && level != 0)
                    {
                        if (doEvents)
                        {
                            Application.DoEvents();
                        }

                        GetFileEntry(path, fileEntries, seenPaths, level - 1, searchDirs, extension, doEvents);
                    }

                } while (NativeMethods.FindNextFile(handle, out findData));
            } 
            finally
            {
                // Closes the find handle even when an exception escapes the loop.
                NativeMethods.FindClose(handle);
            }
        }
    }
}
