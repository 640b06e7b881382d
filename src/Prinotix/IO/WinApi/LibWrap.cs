using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Prinotix.IO.WinApi
{
    /// <summary>
    /// The FindFirstFile / FindNextFile / FindClose enumeration of kernel32. Where kernel32 is not there
    /// (Mono on Linux) the same calls list the folder through System.IO.
    /// </summary>
    public static class LibWrap
    {
        private static readonly IntPtr InvalidHandle = new IntPtr(-1);
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        private static readonly ConcurrentDictionary<IntPtr, IEnumerator<FileSystemInfo>> Managed = new ConcurrentDictionary<IntPtr, IEnumerator<FileSystemInfo>>();
        private static long _nextHandle;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATA
        {
            public FileAttributes dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        [DllImport("kernel32.dll", EntryPoint = "FindFirstFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr NativeFindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", EntryPoint = "FindNextFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool NativeFindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", EntryPoint = "FindClose", SetLastError = true)]
        private static extern bool NativeFindClose(IntPtr hFindFile);

        /// <summary>Starts listing the entries that match <paramref name="fileName"/> (a folder followed by "\*").</summary>
        public static IntPtr FindFirstFile(string fileName, out WIN32_FIND_DATA findData)
        {
            if (IsWindows)
            {
                return NativeFindFirstFile(fileName, out findData);
            }
            findData = default;
            var directory = Path.GetDirectoryName(fileName.Replace('\\', Path.DirectorySeparatorChar));
            IEnumerator<FileSystemInfo> entries;
            try
            {
                entries = new DirectoryInfo(string.IsNullOrEmpty(directory) ? "." : directory).EnumerateFileSystemInfos().GetEnumerator();
                if (!entries.MoveNext())
                {
                    return InvalidHandle;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return InvalidHandle;
            }
            var handle = new IntPtr(Interlocked.Increment(ref _nextHandle));
            Managed[handle] = entries;
            findData = ToFindData(entries.Current);
            return handle;
        }

        public static bool FindNextFile(IntPtr handle, out WIN32_FIND_DATA findData)
        {
            if (IsWindows)
            {
                return NativeFindNextFile(handle, out findData);
            }
            findData = default;
            if (!Managed.TryGetValue(handle, out var entries) || !entries.MoveNext())
            {
                return false;
            }
            findData = ToFindData(entries.Current);
            return true;
        }

        public static bool FindClose(IntPtr handle)
        {
            if (IsWindows)
            {
                return NativeFindClose(handle);
            }
            if (Managed.TryRemove(handle, out var entries))
            {
                entries.Dispose();
                return true;
            }
            return false;
        }

        public static bool IsValidHandle(IntPtr handle) => handle != IntPtr.Zero && handle != InvalidHandle;

        private static WIN32_FIND_DATA ToFindData(FileSystemInfo entry)
        {
            var size = entry is FileInfo file ? file.Length : 0;
            return new WIN32_FIND_DATA
            {
                dwFileAttributes = entry.Attributes,
                cFileName = entry.Name,
                nFileSizeHigh = (uint)(size >> 32),
                nFileSizeLow = (uint)(size & 0xFFFFFFFF),
            };
        }
    }
}
