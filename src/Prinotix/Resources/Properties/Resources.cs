namespace Prinotix.Resources.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The resources of Prinotix.Resources (Resources.resx beside this file): the SVG icons that
    /// Images renders, the window icons and pictures that ResourceImages decodes, and the name of the
    /// batch list file.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        /// <summary>
        /// The manager is built on first access. The ??= is not atomic, so two threads reading it
        /// first at the same time can each create a manager, and one of them is kept.
        /// </summary>
        internal static ResourceManager ResourceManager
            => resourceMan ??= new ResourceManager("Prinotix.Resources.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// While this is null, lookups use the current UI culture.
        /// </summary>
        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        /// <summary>
        /// A missing entry gives null, and an entry of another type throws InvalidCastException
        /// here.
        /// </summary>
        internal static Bitmap arrow => (Bitmap)ResourceManager.GetObject("arrow", resourceCulture);

        /// <summary>
        /// File name of the batch render list, kept beside the batch configuration.
        /// </summary>
        internal static string BatchFilesList => ResourceManager.GetString("BatchFilesList", resourceCulture);

        internal static byte[] fpf_main => (byte[])ResourceManager.GetObject("fpf_main", resourceCulture);

        internal static byte[] logo_20x20_black => (byte[])ResourceManager.GetObject("logo_20x20_black", resourceCulture);

        internal static byte[] logo_20x20_white => (byte[])ResourceManager.GetObject("logo_20x20_white", resourceCulture);

        internal static byte[] logo_24x24_black => (byte[])ResourceManager.GetObject("logo_24x24_black", resourceCulture);

        internal static byte[] logo_24x24_blue => (byte[])ResourceManager.GetObject("logo_24x24_blue", resourceCulture);

        internal static byte[] logo_24x24_white => (byte[])ResourceManager.GetObject("logo_24x24_white", resourceCulture);

        internal static byte[] main => (byte[])ResourceManager.GetObject("main", resourceCulture);

        internal static byte[] mapDefault => (byte[])ResourceManager.GetObject("mapDefault", resourceCulture);

        internal static byte[] matDefault => (byte[])ResourceManager.GetObject("matDefault", resourceCulture);

        internal static byte[] material => (byte[])ResourceManager.GetObject("material", resourceCulture);

        internal static byte[] material_bitmap => (byte[])ResourceManager.GetObject("material_bitmap", resourceCulture);

        internal static byte[] matIco => (byte[])ResourceManager.GetObject("matIco", resourceCulture);

        internal static byte[] prinotix_main => (byte[])ResourceManager.GetObject("prinotix_main", resourceCulture);

        internal static byte[] shortcut => (byte[])ResourceManager.GetObject("shortcut", resourceCulture);

        internal static byte[] template_description => (byte[])ResourceManager.GetObject("template_description", resourceCulture);

        internal static byte[] thread_status => (byte[])ResourceManager.GetObject("thread_status", resourceCulture);

        internal static byte[] vrMmatIco => (byte[])ResourceManager.GetObject("vrMmatIco", resourceCulture);
    }
}
