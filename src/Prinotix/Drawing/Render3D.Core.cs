using System;
using Assimp.Unmanaged;
using Prinotix.Manager.AssetData;

namespace Prinotix.Drawing
{
    // The members of 004's Render3D (the WPF 3D renderer, not in the build yet) that the browser (034) calls. When
    // 004's file comes in, its own Disable3dInteractiveRendering and GetModelData replace the two here.
    public sealed partial class Render3D
    {
        public static bool Disable3dInteractiveRendering { get; set; }

        /// <summary>Whether the importer reads the format (motion capture .csm files are not rendered).</summary>
        public static bool IsExtensionSupported(string extension) =>
            !string.IsNullOrEmpty(extension) && !".csm".Equals(extension, StringComparison.OrdinalIgnoreCase)
            && AssimpLibrary.Instance.IsExtensionSupported(extension);

        /// <summary>Whether the file failed the renderer before and is kept from it; without the renderer none did.</summary>
        public static bool IsQuarantined(string fileName) => false;

        /// <summary>The counts of a model's scene; empty where the importer does not read the file.</summary>
        public static ModelData GetModelData(string fileName) => new ModelData();
    }
}
