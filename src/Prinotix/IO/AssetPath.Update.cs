using System.IO;

namespace Prinotix.IO
{
    internal static partial class AssetPath
    {
        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }
    }
}
