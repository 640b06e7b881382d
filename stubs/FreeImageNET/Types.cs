// Stand-in for the FreeImage .NET wrapper (FreeImageAPI) and the native FreeImage library, which no
// registry serves: the handle, enums and small types the code names. The pictures themselves are
// read and written through System.Drawing (FreeImage.cs).
using System;

namespace FreeImageAPI
{
    /// <summary>A handle to a loaded picture; Zero is no picture.</summary>
    public struct FIBITMAP : IEquatable<FIBITMAP>
    {
        internal readonly int Id;

        internal FIBITMAP(int id)
        {
            Id = id;
        }

        public static readonly FIBITMAP Zero = default;

        public bool IsNull => Id == 0;

        public bool Equals(FIBITMAP other) => Id == other.Id;

        public override bool Equals(object obj) => obj is FIBITMAP other && Equals(other);

        public override int GetHashCode() => Id;

        public static bool operator ==(FIBITMAP left, FIBITMAP right) => left.Id == right.Id;

        public static bool operator !=(FIBITMAP left, FIBITMAP right) => left.Id != right.Id;
    }

    public enum FREE_IMAGE_FORMAT
    {
        FIF_UNKNOWN = -1,
        FIF_BMP,
        FIF_JPEG,
        FIF_PNG,
        FIF_TARGA,
        FIF_TIFF,
        FIF_GIF,
        FIF_HDR,
        FIF_EXR,
    }

    public enum FREE_IMAGE_TYPE
    {
        FIT_UNKNOWN,
        FIT_BITMAP,
        FIT_UINT16,
        FIT_INT16,
        FIT_UINT32,
        FIT_INT32,
        FIT_FLOAT,
        FIT_DOUBLE,
        FIT_COMPLEX,
        FIT_RGB16,
        FIT_RGBA16,
        FIT_RGBF,
        FIT_RGBAF,
    }

    public enum FREE_IMAGE_COLOR_TYPE
    {
        FIC_MINISWHITE,
        FIC_MINISBLACK,
        FIC_RGB,
        FIC_PALETTE,
        FIC_RGBALPHA,
        FIC_CMYK,
    }

    public enum FREE_IMAGE_COLOR_DEPTH
    {
        FICD_08_BPP = 8,
        FICD_24_BPP = 24,
        FICD_32_BPP = 32,
    }

    /// <summary>Save options; for JPEG the low bits carry the quality (1-100).</summary>
    [Flags]
    public enum FREE_IMAGE_SAVE_FLAGS
    {
        DEFAULT = 0,
        JPEG_OPTIMIZE = 0x20000,
    }

    public enum FREE_IMAGE_MDMODEL
    {
        FIMD_EXIF_MAIN,
    }

    /// <summary>The filter a picture is resized with.</summary>
    public enum ResampleFilter
    {
        FILTER_BOX,
        FILTER_BICUBIC,
        FILTER_BILINEAR,
        FILTER_BSPLINE,
        FILTER_CATMULLROM,
        FILTER_LANCZOS3,
    }

    /// <summary>An embedded colour profile; pictures read here carry none.</summary>
    public struct FIICCPROFILE
    {
        public uint Size;
    }
}

namespace FreeImageAPI.Metadata
{
    public class MetadataTag
    {
        public MetadataTag(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public object Value { get; }
    }
}
