using System;
using System.IO;
using VelroRen.Core.Helpers;

namespace Prinotix;

/// <summary>
/// The stamp that the catalogue keeps for a material library file, to tell whether the library
/// changed since its previews were stored.
/// </summary>
public static partial class MatLibStamp
{
    /// <summary>
    /// The MD5 digest of the library file; null when the file cannot be read.
    /// </summary>
    public static string ForDatabase(string path)
    {
        try
        {
            return Crypto.GetMD5HashFromFile(path);
        }
        catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
        {
            return null;
        }
    }
}
