/*
 * Builds fresh Icon and Bitmap objects from byte arrays in the generated Resources class on every
 * property read, each through a new MemoryStream. Nothing is cached, so each caller owns the
 * returned object along with its stream.
 */
namespace Prinotix.Resources.Properties
{
    using System.Drawing;
    using System.IO;

    public static class ResourceImages
    {
        /// <summary>
        /// Two reads return two distinct Icon objects, so reading this in a paint loop allocates on
        /// every read.
        /// </summary>
        public static System.Drawing.Icon fpf_main
        {
            get
            {
                // The MemoryStream is not disposed here. The returned icon is the only object that
                // references it.
                return new Icon(new MemoryStream(Resources.fpf_main));
            }
        }

        public static System.Drawing.Icon prinotix_main
        {
            get
            {
                return new Icon(new MemoryStream(Resources.prinotix_main));
            }
        }

        /// <summary>
        /// The black and white logo variants are separate resources, and choosing between them is
        /// left to the caller.
        /// </summary>
        public static System.Drawing.Icon logo_20x20_black
        {
            get
            {
                return new Icon(new MemoryStream(Resources.logo_20x20_black));
            }
        }

        public static System.Drawing.Icon logo_20x20_white
        {
            get
            {
                return new Icon(new MemoryStream(Resources.logo_20x20_white));
            }
        }

        public static System.Drawing.Icon logo_24x24_black
        {
            get
            {
                return new Icon(new MemoryStream(Resources.logo_24x24_black));
            }
        }

        public static System.Drawing.Icon logo_24x24_blue
        {
            get
            {
                return new Icon(new MemoryStream(Resources.logo_24x24_blue));
            }
        }

        public static System.Drawing.Icon logo_24x24_white
        {
            get
            {
                return new Icon(new MemoryStream(Resources.logo_24x24_white));
            }
        }

        /// <summary>
        /// Unlike the other icons, this one checks for a null resource and returns null instead of
        /// building an Icon.
        /// </summary>
        public static System.Drawing.Icon main
        {
            get
            {
                if (Resources.main != null)
                {
                    return new Icon(new MemoryStream(Resources.main));
                }
                return null;
            }
        }

        /// <summary>
        /// GDI+ needs the source stream to stay open for a Bitmap's lifetime, which is why the
        /// stream is left open here and in the getters below.
        /// </summary>
        public static System.Drawing.Bitmap mapDefault
        {
            get
            {
                return new Bitmap(new MemoryStream(Resources.mapDefault));
            }
        }

        public static System.Drawing.Bitmap matDefault
        {
            get
            {
                return new Bitmap(new MemoryStream(Resources.matDefault));
            }
        }

        public static System.Drawing.Bitmap material
        {
            get
            {
                return new Bitmap(new MemoryStream(Resources.material));
            }
        }

        public static System.Drawing.Bitmap material_bitmap
        {
            get
            {
                return new Bitmap(new MemoryStream(Resources.material_bitmap));
            }
        }

        public static System.Drawing.Bitmap matIco
        {
            get
            {
                return new Bitmap(new MemoryStream(Resources.matIco));
            }
        }

        public static System.Drawing.Bitmap shortcut
        {
            get
            {
                return new Bitmap(new MemoryStream(Resources.shortcut));
            }
        }

        public static System.Drawing.Bitmap template_description
        {
            get
            {
                return new Bitmap(new MemoryStream(Resources.template_description));
            }
        }

        public static System.Drawing.Bitmap thread_status
        {
            get
            {
                return new Bitmap(new MemoryStream(Resources.thread_status));
            }
        }

        /// <summary>
        /// Follows the same pattern as the other bitmaps: every read creates a new Bitmap that the
        /// caller should dispose.
        /// </summary>
        public static System.Drawing.Bitmap vrMmatIco
        {
            get
            {
                return new Bitmap(new MemoryStream(Resources.vrMmatIco));
            }
        }
    }
}
