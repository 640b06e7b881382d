using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Prinotix.AssetAI.Tray.Properties
{
    /// <summary>
    /// The tray's own resources: the frames of its animated icon (blank placeholders).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Prinotix.AssetAI.Tray.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static Icon logo_back_dark_animated_frame_1 => (Icon)ResourceManager.GetObject("logo_back_dark_animated_frame_1", Culture);

        internal static Icon logo_back_dark_animated_frame_2 => (Icon)ResourceManager.GetObject("logo_back_dark_animated_frame_2", Culture);

        internal static Icon logo_back_dark_animated_frame_3 => (Icon)ResourceManager.GetObject("logo_back_dark_animated_frame_3", Culture);
    }
}
