namespace Prinotix;

public static partial class MatLibStamp
{
    /// <summary>
    /// Whether the catalogue's stamp of the library is the older kind (the cache-name stamp of its size and
    /// time), which an older installation wrote for the same file.
    /// </summary>
    public static bool IsLegacyDatabaseStamp(string storedStamp, string path)
    {
        return !string.IsNullOrEmpty(storedStamp) && storedStamp == ForCacheName(path);
    }
}
