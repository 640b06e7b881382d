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
    }
}
