/*
 * Exposes the installer's embedded images and its icon as typed properties. Each property fetches
 * the object with the same key through one lazily built ResourceManager, in the culture held by
 * Culture.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Prinotix.Manager.Install.Properties
{
    /// <summary>
    /// The installer's pictures and icon (Resources.resx beside this file). The license agreement
    /// (License.rtf) and the Visual C++ runtime list (VCRuntimeVersions.xml) are embedded beside them
    /// and read by name.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        /// <summary>
        /// The base name must match the manifest name of the embedded Resources; otherwise every
        /// property read throws MissingManifestResourceException.
        /// </summary>
        internal static ResourceManager ResourceManager
            => resourceMan ??= new ResourceManager("Prinotix.Manager.Install.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// LocalizationManager.Apply sets Strings.Culture but not this property. While it is null,
        /// lookups use the thread's CurrentUICulture, which Apply does set.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// GetObject returns null for a missing key, and the cast passes that null through. A
        /// resource of another type makes the cast throw InvalidCastException.
        /// </summary>
        internal static Bitmap SetupImage => (Bitmap)ResourceManager.GetObject("SetupImage", Culture);
        internal static Bitmap SetupImage_Demo => (Bitmap)ResourceManager.GetObject("SetupImage_Demo", Culture);
        internal static Bitmap image_1 => (Bitmap)ResourceManager.GetObject("image_1", Culture);
        internal static Bitmap image_2 => (Bitmap)ResourceManager.GetObject("image_2", Culture);
        internal static Bitmap image_3 => (Bitmap)ResourceManager.GetObject("image_3", Culture);
        internal static Bitmap image_4 => (Bitmap)ResourceManager.GetObject("image_4", Culture);
        internal static Bitmap image_6_2 => (Bitmap)ResourceManager.GetObject("image_6_2", Culture);
        internal static Bitmap image_7 => (Bitmap)ResourceManager.GetObject("image_7", Culture);
        internal static Bitmap checkbox => (Bitmap)ResourceManager.GetObject("checkbox", Culture);
        internal static Bitmap check_mark => (Bitmap)ResourceManager.GetObject("check_mark", Culture);
        internal static Bitmap check_mark_hightlight => (Bitmap)ResourceManager.GetObject("check_mark_hightlight", Culture);

        /// <summary>
        /// Read as an Icon rather than a Bitmap, so this resx entry must hold icon data.
        /// </summary>
        internal static Icon prinotix_main => (Icon)ResourceManager.GetObject("prinotix_main", Culture);
    }
}
