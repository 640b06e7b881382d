using System;
using System.Runtime.InteropServices;
using WIN32_FIND_DATA = Prinotix.IO.NativeMethods.WIN32_FIND_DATA;

namespace Prinotix.IO.WinApi
{
    /// <summary>
    /// The FindFirstFile / FindNextFile / FindClose enumeration of kernel32. Where kernel32 is not there
    /// (Mono on Linux) the same calls list the folder through <see cref="NativeMethods"/>' managed search.
    /// </summary>
    public static class LibWrap
    {
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        [DllImport("kernel32.dll", EntryPoint = "FindFirstFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr NativeFindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", EntryPoint = "FindNextFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool NativeFindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", EntryPoint = "FindClose", SetLastError = true)]
        private static extern bool NativeFindClose(IntPtr hFindFile);

        /// <summary>Starts listing the entries that match <paramref name="fileName"/> (a folder followed by "\*").</summary>
        public static IntPtr FindFirstFile(string fileName, out WIN32_FIND_DATA findData) =>
            IsWindows ? NativeFindFirstFile(fileName, out findData) : NativeMethods.FindFirstFileFast(fileName, out findData);

        public static bool FindNextFile(IntPtr handle, out WIN32_FIND_DATA findData) =>
            IsWindows ? NativeFindNextFile(handle, out findData) : NativeMethods.FindNextFile(handle, out findData);

        public static bool FindClose(IntPtr handle) =>
            IsWindows ? NativeFindClose(handle) : NativeMethods.FindClose(handle);

        public static bool IsValidHandle(IntPtr handle) => NativeMethods.IsValidHandle(handle);
    }
}
