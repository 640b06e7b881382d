/*
 * Serves the preview dialog's embedded folder icons as raw bytes. The ResourceManager is created
 * on first use, bound to this type's assembly and the fixed resource name. Each property looks up
 * the entry with its own name, under the settable Culture.
 */
using System.Globalization;
using System.Resources;

namespace Prinotix.Manager.Assets.AssignPreviews.Properties
{
    /// <summary>The preview assignment dialog's own pictures: the search-folder icons.</summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
            => resourceMan ??= new ResourceManager("Prinotix.Manager.Assets.AssignPreviews.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// With Culture left null, ResourceManager falls back to the current UI culture. The result
        /// is cast to byte[], so the entry must be stored as binary data.
        /// </summary>
        internal static byte[] CustomDirectories => (byte[])ResourceManager.GetObject(nameof(CustomDirectories), Culture);

        internal static byte[] NearestDirectories => (byte[])ResourceManager.GetObject(nameof(NearestDirectories), Culture);

        internal static byte[] ParentDirectory => (byte[])ResourceManager.GetObject(nameof(ParentDirectory), Culture);

        internal static byte[] SameDirectory => (byte[])ResourceManager.GetObject(nameof(SameDirectory), Culture);

        internal static byte[] Subdirectory => (byte[])ResourceManager.GetObject(nameof(Subdirectory), Culture);
    }
}
