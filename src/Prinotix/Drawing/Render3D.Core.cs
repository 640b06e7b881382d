using System;
using Assimp.Unmanaged;

namespace Prinotix.Drawing
{
    // The members of Render3D that the asset browser calls and its other files lack.
    public sealed partial class Render3D
    {
        /// <summary>Whether the importer reads the format (motion capture .csm files are not rendered).</summary>
        public static bool IsExtensionSupported(string extension) =>
            !string.IsNullOrEmpty(extension) && !".csm".Equals(extension, StringComparison.OrdinalIgnoreCase)
            && AssimpLibrary.Instance.IsExtensionSupported(extension);

        /// <summary>Whether the file failed the renderer before and is kept from it; none is recorded here.</summary>
        public static bool IsQuarantined(string fileName) => false;
    }
}
