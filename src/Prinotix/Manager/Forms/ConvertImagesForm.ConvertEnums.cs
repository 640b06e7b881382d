/*
 * Holds the option lists of the image conversion dialog. ConvertImagesForm fills its drop-downs
 * from Enum.GetNames of these types. It stores the chosen name in settings and finds it again by a
 * case-insensitive name match. The compression lists carry flag values for the converter.
 */
using System.ComponentModel;

namespace Prinotix.Manager.Forms
{
    public partial class ConvertImagesForm
    {
        /// <summary>
        /// The choices of the image conversion (Convert_Images settings keep them by name). The
        /// compression and filter values are FreeImage's save flags and filters, which the
        /// converter passes on by cast.
        /// </summary>
        public static class ConvertEnums
        {
            /// <summary>
            /// Enum.GetNames lists members by value, so Same comes first. It is also what a stored
            /// name that matches no member falls back to.
            /// </summary>
            public enum OutputImageFormat
            {
                Same,
                JPG,
                PNG,
                BMP,
                TGA,
                TIF,
                EXR,
                HDR,
                /// <summary>
                /// Picking TX with conversion on requires the MakeTX path to name an existing file
                /// before a run can start.
                /// </summary>
                TX,
            }

            /// <summary>FreeImage formats it reads but cannot write, named as FREE_IMAGE_FORMAT names them.</summary>
            public enum NoWritingFormats
            {
                /// <summary>
                /// Placeholder member with no Description attribute.
                /// </summary>
                None,
                [Description("CUT")] FIF_CUT,
                [Description("DDS")] FIF_DDS,
                [Description("G3 fax")] FIF_FAXG3,
                [Description("IFF")] FIF_IFF,
                [Description("Koala")] FIF_KOALA,
                [Description("LBM")] FIF_LBM,
                [Description("MNG")] FIF_MNG,
                [Description("Photo CD")] FIF_PCD,
                [Description("PCX")] FIF_PCX,
                [Description("PICT")] FIF_PICT,
                [Description("Photoshop")] FIF_PSD,
                [Description("Sun raster")] FIF_RAS,
                [Description("Camera RAW")] FIF_RAW,
                [Description("SGI")] FIF_SGI,
                [Description("XBM")] FIF_XBM,
            }

            /// <summary>
            /// AutoRename is first, so it is the choice when the stored name matches no member.
            /// </summary>
            public enum NameCollision
            {
                AutoRename,
                Overwrite,
                Skip,
            }

            /// <summary>
            /// Each mode keeps its own size in the settings; only Pixels stores two values, a width
            /// and a height.
            /// </summary>
            public enum ResizeMode
            {
                Longest,
                Shortest,
                Width,
                Height,
                Percent,
                Pixels,
            }

            /// <summary>
            /// Names sort by value here, so PNG_Z_BEST_SPEED is listed first and is the fallback
            /// choice.
            /// </summary>
            public enum PngCompression
            {
                PNG_Z_BEST_SPEED = 0x0001,
                PNG_Z_DEFAULT_COMPRESSION = 0x0006,
                PNG_Z_BEST_COMPRESSION = 0x0009,
                PNG_Z_NO_COMPRESSION = 0x0100,
            }

            /// <summary>
            /// Settings hold the member's name, so renaming a member makes an old stored choice
            /// fall back to TIFF_DEFAULT, the lowest value.
            /// </summary>
            public enum TiffCompression
            {
                TIFF_DEFAULT = 0,
                TIFF_PACKBITS = 0x0100,
                TIFF_DEFLATE = 0x0200,
                TIFF_NONE = 0x0800,
                TIFF_LZW = 0x4000,
                TIFF_JPEG = 0x8000,
            }

            public enum ExrCompression
            {
                EXR_DEFAULT = 0,
                EXR_FLOAT = 0x0001,
                EXR_NONE = 0x0002,
                EXR_ZIP = 0x0004,
                EXR_PIZ = 0x0008,
                EXR_PXR24 = 0x0010,
                EXR_B44 = 0x0020,
            }
        }
    }
}
