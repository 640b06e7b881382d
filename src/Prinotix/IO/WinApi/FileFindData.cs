using System;

namespace Prinotix.IO.WinApi
{
    /// <summary>A file found by a search: its path, size and dates.</summary>
    public struct FileFindData
    {
        public FileFindData(string path, long size, DateTime created, DateTime modified)
        {
            Path = path;
            Size = size;
            Created = created;
            Modified = modified;
        }

        public string Path { get; }

        public long Size { get; }

        public DateTime Created { get; }

        public DateTime Modified { get; }

        /// <summary>The entry a directory listing gave for a file of <paramref name="directory"/>.</summary>
        public static FileFindData FromWin32FindData(string directory, NativeMethods.WIN32_FIND_DATA data)
        {
            return new FileFindData(System.IO.Path.Combine(directory, data.cFileName),
                ((long)data.nFileSizeHigh << 32) | data.nFileSizeLow,
                FromFileTime(data.ftCreationTime), FromFileTime(data.ftLastWriteTime));
        }

        private static DateTime FromFileTime(System.Runtime.InteropServices.ComTypes.FILETIME time) =>
            DateTime.FromFileTime(((long)time.dwHighDateTime << 32) | (uint)time.dwLowDateTime);
    }
}
