using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Prinotix.IO
{
    /// <summary>
    /// kernel32's file search, for listing large folders fast on Windows. These calls exist only
    /// on Windows; elsewhere they throw (DllNotFoundException or EntryPointNotFoundException).
    /// </summary>
    public static class NativeMethods
    {
        private static readonly IntPtr InvalidHandle = new IntPtr(-1);
        private const int FindExInfoBasic = 1;
        private const int FindExSearchNameMatch = 0;
        private const int FindFirstExLargeFetch = 2;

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

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindFirstFileExW(string lpFileName, int fInfoLevelId, out WIN32_FIND_DATA lpFindFileData,
            int fSearchOp, IntPtr lpSearchFilter, int dwAdditionalFlags);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "FindNextFileW")]
        public static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FindClose(IntPtr hFindFile);

        /// <summary>
        /// FindFirstFileEx without short names and with large fetches.
        /// </summary>
        public static IntPtr FindFirstFileFast(string fileName, out WIN32_FIND_DATA findData)
            => FindFirstFileExW(fileName, FindExInfoBasic, out findData, FindExSearchNameMatch, IntPtr.Zero, FindFirstExLargeFetch);

        public static bool IsValidHandle(IntPtr handle) => handle != IntPtr.Zero && handle != InvalidHandle;

        /// <summary>
        /// The path with the \\?\ (or \\?\UNC\) prefix that lifts Windows' MAX_PATH limit.
        /// </summary>
        public static string GetWin32LongPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\?\") || Path.DirectorySeparatorChar == '/')
                return path;

            return path.StartsWith(@"\\") ? @"\\?\UNC\" + path.Substring(2) : @"\\?\" + path;
        }
    }
}
