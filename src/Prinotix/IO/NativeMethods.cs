/*
 * Lists folder entries through kernel32's FindFirstFileExW, FindNextFileW and FindClose on
 * Windows, and elsewhere answers the same three calls from a managed enumerator kept in a
 * dictionary under a counter-made handle. Callers call FindFirstFileFast, then FindNextFile until
 * it returns false, then FindClose with the same handle; off Windows the enumerator stays
 * registered and open until FindClose removes and disposes it. GetWin32LongPath builds the \\?\
 * form that AssetFile.LongPath uses for paths of 260 characters or more.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Prinotix.IO
{
    /// <summary>
    /// kernel32's file search, for listing large folders fast on Windows. Off Windows, where
    /// kernel32 is missing, a managed listing of the folder answers the same calls.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Kernel32's INVALID_HANDLE_VALUE; the managed branch returns it too when nothing can be
        /// listed.
        /// </summary>
        private static readonly IntPtr InvalidHandle = new IntPtr(-1);
        /// <summary>
        /// Basic info level, which leaves cAlternateFileName empty.
        /// </summary>
        private const int FindExInfoBasic = 1;
        private const int FindExSearchNameMatch = 0;
        /// <summary>
        /// Asks kernel32 to fetch directory entries in larger batches.
        /// </summary>
        private const int FindFirstExLargeFetch = 2;

        /// <summary>
        /// Must match the native Unicode WIN32_FIND_DATAW field for field, including the fixed 260-
        /// and 14-character name buffers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATA
        {
            public FileAttributes dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            /// <summary>
            /// The size is split into two 32-bit halves: 5 GiB (5368709120) is high 1, low
            /// 1073741824.
            /// </summary>
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindFirstFileExW(string lpFileName, int fInfoLevelId, out WIN32_FIND_DATA lpFindFileData,
            int fSearchOp, IntPtr lpSearchFilter, int dwAdditionalFlags);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool FindNextFileW(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", EntryPoint = "FindClose", SetLastError = true)]
        private static extern bool FindCloseNative(IntPtr hFindFile);

        /// <summary>
        /// Chosen by the separator character; only Windows uses '\'.
        /// </summary>
        private static readonly bool OnWindows = Path.DirectorySeparatorChar == '\\';
        /// <summary>
        /// Open managed searches by handle; concurrent so searches on several threads can run at
        /// once.
        /// </summary>
        private static readonly ConcurrentDictionary<IntPtr, IEnumerator<FileSystemInfo>> ManagedSearches =
            new ConcurrentDictionary<IntPtr, IEnumerator<FileSystemInfo>>();
        /// <summary>
        /// Incremented before use, so the first handle is 1 and never IntPtr.Zero.
        /// </summary>
        private static long _lastManagedHandle;

        /// <summary>
        /// FindFirstFileEx without short names and with large fetches.
        /// </summary>
        public static IntPtr FindFirstFileFast(string fileName, out WIN32_FIND_DATA findData)
        {
            if (OnWindows)
                return FindFirstFileExW(fileName, FindExInfoBasic, out findData, FindExSearchNameMatch, IntPtr.Zero, FindFirstExLargeFetch);

            findData = default;
            var path = fileName.Replace('\\', '/');
            var directory = new DirectoryInfo(Path.GetDirectoryName(path) ?? path);
            if (!directory.Exists)
                return InvalidHandle;

            IEnumerator<FileSystemInfo> entries;
            try
            {
                entries = directory.EnumerateFileSystemInfos(Path.GetFileName(path)).GetEnumerator();
                // An empty listing is disposed and answered with the invalid handle, as kernel32
                // does when nothing matches.
                if (!entries.MoveNext())
                {
                    entries.Dispose();
                    return InvalidHandle;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                // As kernel32 does, a folder that cannot be listed gives no handle.
                return InvalidHandle;
            }

            // Interlocked so concurrent searches get distinct handles.
            var handle = new IntPtr(Interlocked.Increment(ref _lastManagedHandle));
            ManagedSearches[handle] = entries;
            findData = ToFindData(entries.Current);
            return handle;
        }

        public static bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData)
        {
            if (OnWindows)
                return FindNextFileW(hFindFile, out lpFindFileData);

            lpFindFileData = default;
            // An unknown handle or an exhausted enumerator gives false; the entry stays registered
            // until FindClose.
            if (!ManagedSearches.TryGetValue(hFindFile, out var entries) || !entries.MoveNext())
                return false;

            lpFindFileData = ToFindData(entries.Current);
            return true;
        }

        public static bool FindClose(IntPtr hFindFile)
        {
            if (OnWindows)
                return FindCloseNative(hFindFile);

            // An unknown or already closed handle returns false.
            if (!ManagedSearches.TryRemove(hFindFile, out var entries))
                return false;

            entries.Dispose();
            return true;
        }

        private static WIN32_FIND_DATA ToFindData(FileSystemInfo entry)
        {
            // Folders report size 0.
            long size = entry is FileInfo file ? file.Length : 0;
            return new WIN32_FIND_DATA
            {
                dwFileAttributes = entry.Attributes,
                ftCreationTime = ToFileTime(entry.CreationTimeUtc),
                ftLastAccessTime = ToFileTime(entry.LastAccessTimeUtc),
                ftLastWriteTime = ToFileTime(entry.LastWriteTimeUtc),
                nFileSizeHigh = (uint)(size >> 32),
                nFileSizeLow = (uint)size,
                cFileName = entry.Name
            };
        }

        private static System.Runtime.InteropServices.ComTypes.FILETIME ToFileTime(DateTime time)
        {
            // 100-nanosecond ticks since 1601 (UTC), split into high and low halves; the int casts
            // keep the bit patterns.
            long value = time.ToFileTimeUtc();
            return new System.Runtime.InteropServices.ComTypes.FILETIME { dwHighDateTime = (int)(value >> 32), dwLowDateTime = (int)value };
        }

        /// <summary>
        /// Both IntPtr.Zero and -1 count as no search.
        /// </summary>
        public static bool IsValidHandle(IntPtr handle) => handle != IntPtr.Zero && handle != InvalidHandle;

        /// <summary>
        /// The path with the \\?\ (or \\?\UNC\) prefix that lifts Windows' MAX_PATH limit.
        /// </summary>
        public static string GetWin32LongPath(string path)
        {
            // Empty, already prefixed, and non-Windows paths come back unchanged.
            if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\?\") || Path.DirectorySeparatorChar == '/')
                return path;

            // "\\server\share\x" becomes "\\?\UNC\server\share\x"; "C:\a" becomes "\\?\C:\a".
            return path.StartsWith(@"\\") ? @"\\?\UNC\" + path.Substring(2) : @"\\?\" + path;
        }
    }
}
