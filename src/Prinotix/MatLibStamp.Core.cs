using System.IO;

namespace Prinotix;

// The stamp the asset browser puts in the names of a material library's cached previews.
public static partial class MatLibStamp
{
    /// <summary>
    /// A short stamp of the library file's state (its size and last write time, in hex) for the name of its cache
    /// folder, so that a changed library gets new previews; empty when the file is not there.
    /// </summary>
    public static string ForCacheName(string path)
    {
        var info = new FileInfo(path);
        return info.Exists ? $"{info.Length:x}{info.LastWriteTimeUtc.Ticks:x}" : string.Empty;
    }
}
