/*
 * Describes a bitmap as an immutable value built from one of four sources: a host IBitmapInfo, a
 * System.Drawing image, a 13-slot object array or a 13-slot string list. The factories feed those
 * constructors in different ways. One reads the list from an image's EXIF description tag (270),
 * split into lines. Another opens a file through FreeImage, or through System.Drawing when
 * FreeImage cannot open it, and assembles the object array. Format writes the same 13 slots as
 * strings, in the order the list constructor reads them back. Only Name, Width and Height take
 * part in hashing, and the typed Equals compares a wider set of fields.
 */
using Prinotix.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace Prinotix.Drawing
{
    /// <summary>
    /// Positional record used by both array constructors and Format: 0 Name, 1 DeviceName, 2 Width,
    /// 3 Height, 4 BitsRGBNumber, 5 BitsAlphaNumber, 6 aspect, 7 gamma, 8 HasAlfa, 9 FirstFrame, 10
    /// LastFrame, 11 Type, 12 Flags; slots 6 and 7 are not read back, so AspectRatio and Gamma
    /// become 1.
    /// </summary>
    public readonly struct BitmapInfo : IEquatable<BitmapInfo>
    {
        #region Properties
        public readonly string Name;
        public readonly string DeviceName;
        public readonly int Width;
        public readonly int Height;
        /// <summary>
        /// Bits per colour channel when built by a file factory; for example, a 24 bpp RGB image
        /// gives 8.
        /// </summary>
        public readonly int BitsRGBNumber;
        public readonly int BitsAlphaNumber;
        /// <summary>
        /// Width divided by height; only the System.Drawing constructor keeps the real value.
        /// </summary>
        public readonly float AspectRatio;
        public readonly float Gamma;
        public readonly bool HasAlfa;
        public readonly int FirstFrame;
        public readonly int LastFrame;
        public readonly BitmapTypes Type;
        public readonly BitmapFlags Flags;


        private const int exifOrientationID = 0x0112;
        #endregion

        #region Constructors

        public BitmapInfo(global::Autodesk.Max.IBitmapInfo  bitmapInfo)
        {

            Name = bitmapInfo.Name;
            DeviceName = bitmapInfo.Device;
            Width = bitmapInfo.Width;
            Height = bitmapInfo.Height;
            BitsRGBNumber = default;
            BitsAlphaNumber = default;
            AspectRatio = bitmapInfo.Aspect;
            Gamma = bitmapInfo.Gamma;
            FirstFrame = bitmapInfo.FirstFrame;
            LastFrame = bitmapInfo.LastFrame;
            Type = (BitmapTypes)bitmapInfo.Type;
            Flags = (BitmapFlags)bitmapInfo.Flags;
            // A 32-bit type with no flags at all is treated as 24-bit, since nothing marks an
            // alpha channel.
            if (Type == BitmapTypes.BMM_TRUE_32 && Flags == BitmapFlags.MAP_NOFLAGS)
            { Type = BitmapTypes.BMM_TRUE_24; }
            // Either alpha flag counts as having alpha.
            HasAlfa = (Flags & BitmapFlags.MAP_HAS_ALPHA) == BitmapFlags.MAP_HAS_ALPHA || (Flags & BitmapFlags.MAP_ALPHA_PREMULTIPLIED) == BitmapFlags.MAP_ALPHA_PREMULTIPLIED;
        }

        public BitmapInfo(System.Drawing.Image bitmap)
        {
            Name = string.Empty;
            DeviceName = string.Empty;
            Width = bitmap.Width;
            Height = bitmap.Height;
            BitsRGBNumber = default;
            BitsAlphaNumber = default;
            // For example, 1920x1080 gives 1.777…; the float conversion keeps this from being
            // integer division.
            AspectRatio = (Convert.ToSingle(bitmap.Width) / bitmap.Height);
            Type = BitmapTypes.BMM_NO_TYPE;
            Flags = BitmapFlags.MAP_NOFLAGS;
            HasAlfa = false;
            Gamma = 1.0f;
            FirstFrame = 0;
            LastFrame = 0;

            // Counts frames along the last listed dimension; FirstFrame is 0, so a 3-frame GIF
            // gives LastFrame 3.
            if (bitmap.FrameDimensionsList.Length > 0)
            {
                var dimesnion = new System.Drawing.Imaging.FrameDimension(bitmap.FrameDimensionsList.Last());
                LastFrame = bitmap.GetFrameCount(dimesnion) - FirstFrame;
            }

            var flag = bitmap.Flags;
            var pixelFormat = bitmap.PixelFormat;
            // Image.Flags is a plain int, so each ImageFlags value is cast before masking.
            if ((flag & (int)ImageFlags.HasAlpha) == (int)ImageFlags.HasAlpha)
            {
                Flags |= BitmapFlags.MAP_HAS_ALPHA;
                HasAlfa = true;
            }
            if ((flag & (int)ImageFlags.HasTranslucent) == (int)ImageFlags.HasTranslucent)
            {
                Flags |= BitmapFlags.MAP_ALPHA_PREMULTIPLIED;
            }
            if ((flag & (int)ImageFlags.HasRealPixelSize) == (int)ImageFlags.HasRealPixelSize)
            {
                // The pixel-format switch below may overwrite this Type, so a matching format
                // wins.
                Type = BitmapTypes.BMM_REALPIX_32;
            }

            // Formats not listed keep the Type and Flags set above; several cases only add a flag
            // and leave Type unchanged.
            switch (pixelFormat)
            {
                case PixelFormat.Indexed: { Flags |= BitmapFlags.MAP_DITHERED; break; }
                case PixelFormat.Alpha: { HasAlfa = true; break; }
                case PixelFormat.PAlpha: { Flags |= BitmapFlags.MAP_ALPHA_PREMULTIPLIED; break; }
                case PixelFormat.Format1bppIndexed: { Flags |= BitmapFlags.MAP_PALETTED; Type = BitmapTypes.BMM_LINE_ART; break; }
                case PixelFormat.Format4bppIndexed: { Flags |= BitmapFlags.MAP_PALETTED; Type = BitmapTypes.BMM_PALETTED; break; }
                case PixelFormat.Format8bppIndexed: { Flags |= BitmapFlags.MAP_PALETTED; Type = BitmapTypes.BMM_PALETTED; break; }
                case PixelFormat.Format16bppArgb1555:
                case PixelFormat.Format16bppRgb555:
                case PixelFormat.Format16bppRgb565:
                    { Type = BitmapTypes.BMM_BMP_4; break; }
                case PixelFormat.Format24bppRgb: { Type = BitmapTypes.BMM_TRUE_24; break; }
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Canonical:
                    { Type = BitmapTypes.BMM_TRUE_32; break; }
                case PixelFormat.Format48bppRgb: { Type = BitmapTypes.BMM_TRUE_48; break; }
                case PixelFormat.Format64bppArgb:
                case PixelFormat.Format64bppPArgb:
                    {
                        Type = BitmapTypes.BMM_TRUE_64; break;
                    }
                case PixelFormat.Format16bppGrayScale: { Flags |= BitmapFlags.MAP_PALETTED; break; }
            }
        }

        public BitmapInfo(object[] bitmapInfo)
        {
            // Each slot must hold the exact boxed type, because unboxing a different numeric type
            // throws; Name and DeviceName become null if they are not strings.
            Name = bitmapInfo[0] as string;
            DeviceName = bitmapInfo[1] as string;
            Width = (int)bitmapInfo[2];
            Height = (int)bitmapInfo[3];
            BitsRGBNumber = (int)bitmapInfo[4];
            BitsAlphaNumber = (int)bitmapInfo[5];
            AspectRatio = 1;
            Gamma = 1.0f;
            HasAlfa = (bool)bitmapInfo[8];
            FirstFrame = (int)bitmapInfo[9];
            LastFrame = (int)bitmapInfo[10];
            Type = (BitmapTypes)bitmapInfo[11];
            Flags = (BitmapFlags)bitmapInfo[12];
            if (Type == BitmapTypes.BMM_TRUE_32 && Flags == BitmapFlags.MAP_NOFLAGS)
            { Type = BitmapTypes.BMM_TRUE_24; }
        }

        /// <summary>
        /// The list must have at least 13 entries or the indexer throws. A slot that fails to parse
        /// leaves its field at 0, or false for HasAlfa. Passing readonly fields as out arguments is
        /// allowed here because this is the constructor.
        /// </summary>
        public BitmapInfo(List<String> bitmapInfo)
        {
            Name = bitmapInfo[0];
            DeviceName = bitmapInfo[1];
            int.TryParse(bitmapInfo[2], out Width);
            int.TryParse(bitmapInfo[3], out Height);
            int.TryParse(bitmapInfo[4], out BitsRGBNumber);
            int.TryParse(bitmapInfo[5], out BitsAlphaNumber);
            AspectRatio = 1;
            Gamma = 1.0f;
            bool.TryParse(bitmapInfo[8], out HasAlfa);
            int.TryParse(bitmapInfo[9], out FirstFrame);
            int.TryParse(bitmapInfo[10], out LastFrame);
            int.TryParse(bitmapInfo[11], out var bmp);
            Type = (BitmapTypes)bmp;
            int.TryParse(bitmapInfo[12], out var bitmapFlag);
            Flags = (BitmapFlags)bitmapFlag;
            if (Type == BitmapTypes.BMM_TRUE_32 && Flags == BitmapFlags.MAP_NOFLAGS)
            { Type = BitmapTypes.BMM_TRUE_24; }
        }
        #endregion

        #region Factory
        /// <summary>
        /// Rebuilds the record written into EXIF tag 270. A null image, a missing or blank tag, or
        /// fewer than 13 lines gives the default value, with null names and zero sizes.
        /// </summary>
        public static BitmapInfo GetBitmapInfo(Image bitmap)
        {
            BitmapInfo bitmapInfo = new BitmapInfo();
            if (bitmap == null) return bitmapInfo;
            var propertyItem = ImageUtils.GetPropertyItem(bitmap, 270);
            if (propertyItem?.Value != null)
            {
                var value = Encoding.ASCII.GetString(propertyItem.Value, 0, propertyItem.Len);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Splitting on both "\n" and the platform newline accepts records written with
                    // either line ending.
                    var values = value.Split(new string[] { "\n", Environment.NewLine }, StringSplitOptions.None).ToList();
                    if (values.Count >= 13)
                    { bitmapInfo = new BitmapInfo(values); }
                }
            }
            return bitmapInfo;
        }
        /// <summary>
        /// A blank path, or any exception while reading, gives the default value. The finally block
        /// unloads the FreeImage handle on every exit, including the early return through the
        /// System.Drawing path.
        /// </summary>
        public static BitmapInfo GetBitmapInfo(string file)
        {
            if (string.IsNullOrWhiteSpace(file)) return new BitmapInfo();
            FreeImageAPI.FIBITMAP dib = FreeImageAPI.FIBITMAP.Zero;
            try
            {
                FreeImageAPI.FREE_IMAGE_FORMAT imageFormat = FreeImageAPI.FREE_IMAGE_FORMAT.FIF_UNKNOWN;
                // FIF_UNKNOWN lets FreeImage detect the format from the file.
                dib = FreeImageAPI.FreeImage.LoadEx(file, ref imageFormat);

                // Only when FreeImage gives no bitmap and the extension is one System.Drawing
                // handles is the image constructor used; that path fills Flags and Type from GDI+
                // data instead.
                if (dib.IsNull && Formats.IsDotnetImageFormat(file))
                {
                    using (var drawingImage = Thumbnail.FromFile(file))
                    { return new BitmapInfo(drawingImage); }
                }

                // Slot 0 is the path, so Name holds the full file name; slot 1, the description,
                // becomes DeviceName.
                var bitmapInfo = new List<object>() { file };
                var description = GetDescription(file);
                GetImageWidth(dib, out int width, out int height);
                int bitsRGBNumber = (Int32)FreeImageAPI.FreeImage.GetBPP(dib);
                // RGB bits are split over 3 channels and CMYK over 4, for example 48 → 16 and 32 →
                // 8; other colour types keep the full bits per pixel.
                switch (FreeImageAPI.FreeImage.GetColorType(dib))
                {
                    case FreeImageAPI.FREE_IMAGE_COLOR_TYPE.FIC_RGB: { bitsRGBNumber /= 3; break; }
                    case FreeImageAPI.FREE_IMAGE_COLOR_TYPE.FIC_CMYK: { bitsRGBNumber /= 4; break; }
                    case FreeImageAPI.FREE_IMAGE_COLOR_TYPE.FIC_MINISBLACK:
                    case FreeImageAPI.FREE_IMAGE_COLOR_TYPE.FIC_MINISWHITE:
                        break;
                }
                int bitsAlphaNumber = bitsRGBNumber;
                float aspectRatio = Convert.ToSingle(width) / height;
                // The return value of FreeImage's premultiply call is used as the alpha flag; the
                // call works on the loaded bitmap in place.
                bool alpha = FreeImageAPI.FreeImage.PreMultiplyWithAlpha(dib);
                // Frames are counted from 1 here, and slot 10 is also 1, so a file read this way
                // always reports a single frame.
                Int32 firstFrame = 1;
                BitmapTypes type = BitmapFreeImageWrapper.GetBitmapTypes(dib);
                BitmapFlags flags = alpha ? BitmapFlags.MAP_HAS_ALPHA : BitmapFlags.MAP_NOFLAGS;
                bitmapInfo.Add(description);
                bitmapInfo.Add(width);
                bitmapInfo.Add(height);
                bitmapInfo.Add(bitsRGBNumber);
                bitmapInfo.Add(bitsAlphaNumber);
                bitmapInfo.Add(aspectRatio);
                bitmapInfo.Add(1.0F);
                bitmapInfo.Add(alpha);
                bitmapInfo.Add(firstFrame);
                bitmapInfo.Add(1);
                bitmapInfo.Add(type);
                bitmapInfo.Add(flags);
                // The list holds exactly the 13 slots the array constructor reads.
                if (bitmapInfo.Count >= 13)
                { return new BitmapInfo(bitmapInfo.ToArray()); }
            }
            catch
            {
                return new BitmapInfo();
            }
            finally
            {
                if (!dib.IsNull) FreeImageAPI.FreeImage.UnloadEx(ref dib);
            }
            return new BitmapInfo();
        }

        /// <summary>
        /// Same slot layout as the file overload, but it takes width, depth, transparency and frame
        /// count from an already loaded FreeImageBitmap and never opens the file. A null source
        /// throws; a null or blank file only makes the description empty.
        /// </summary>
        public static BitmapInfo GetBitmapInfo(string file, FreeImageAPI.FreeImageBitmap source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            var bitmapInfo = new List<object>() { file };
            var description = GetDescription(file);
            int width = source.Width;
            int height = source.Height;
            int bitsRGBNumber = source.ColorDepth;
            switch (source.ColorType)
            {
                case FreeImageAPI.FREE_IMAGE_COLOR_TYPE.FIC_RGB: { bitsRGBNumber /= 3; break; }
                case FreeImageAPI.FREE_IMAGE_COLOR_TYPE.FIC_CMYK: { bitsRGBNumber /= 4; break; }
                case FreeImageAPI.FREE_IMAGE_COLOR_TYPE.FIC_MINISBLACK:
                case FreeImageAPI.FREE_IMAGE_COLOR_TYPE.FIC_MINISWHITE:
                    break;
            }

            int bitsAlphaNumber = bitsRGBNumber;
            float aspectRatio = Convert.ToSingle(source.Width) / source.Height;
            bool alpha = source.IsTransparent;
            // FrameCount fills slot 10, LastFrame, while slot 9 stays 1.
            int frameCount = source.FrameCount;
            BitmapTypes type = BitmapFreeImageWrapper.GetBitmapTypes(source);
            BitmapFlags flags = alpha ? BitmapFlags.MAP_HAS_ALPHA : BitmapFlags.MAP_NOFLAGS;

            bitmapInfo.Add(description);
            bitmapInfo.Add(width);
            bitmapInfo.Add(height);
            bitmapInfo.Add(bitsRGBNumber);
            bitmapInfo.Add(bitsAlphaNumber);
            bitmapInfo.Add(aspectRatio);
            bitmapInfo.Add(1.0F);
            bitmapInfo.Add(alpha);
            bitmapInfo.Add(1);
            bitmapInfo.Add(frameCount);
            bitmapInfo.Add(type);
            bitmapInfo.Add(flags);
            if (bitmapInfo.Count >= 13)
            { return new BitmapInfo(bitmapInfo.ToArray()); }
            return new BitmapInfo();
        }

        /// <summary>
        /// Builds text from the lower-cased extension; for example, "wood.TGA" gives "Targa Image
        /// File (TGA)", "a.png" gives "PNG Image File (PNG)", and a name with no extension gives "
        /// Image File ()".
        /// </summary>
        private static string GetDescription(string imageFile)
        {
            if (string.IsNullOrWhiteSpace(imageFile)) return string.Empty;

            string description;
            var imageType = Path.GetExtension(imageFile).ToLowerInvariant().TrimStart('.');
            switch (imageType)
            {
                case "tga": { description = $"Targa Image File ({imageType.ToUpperInvariant()})"; break; }
                case "psd": { description = $"Photoshop Image File ({imageType.ToUpperInvariant()})"; break; }
                case "exr": { description = $"OpenEXR Image File ({imageType.ToUpperInvariant()})"; break; }
                case "hdr": { description = $"Radiance Image File ({imageType.ToUpperInvariant()})"; break; }
                default: { description = $"{imageType.ToUpperInvariant()} Image File ({imageType.ToUpperInvariant()})"; break; }
            }
            return description;
        }

        /// <summary>
        /// Reports width and height as displayed. EXIF orientations 5 to 8 turn the image by 90
        /// degrees, so for example a 4000x3000 image with orientation 6 is returned as 3000x4000.
        /// </summary>
        private static void GetImageWidth(FreeImageAPI.FIBITMAP dib, out int width, out int height)
        {
            width = (int)FreeImageAPI.FreeImage.GetWidth(dib);
            height = (int)FreeImageAPI.FreeImage.GetHeight(dib);
            FreeImageAPI.FreeImage.GetMetadata(FreeImageAPI.FREE_IMAGE_MDMODEL.FIMD_EXIF_MAIN, dib, "Orientation", out FreeImageAPI.Metadata.MetadataTag orientation);
            if (orientation != null)
            {
                // The tag value is read only when FreeImage gives it as a ushort array with at
                // least one entry; any other shape leaves the stored size.
                ushort[] value = orientation.Value as ushort[];
                if (value != null && value.Length > 0)
                {
                    int exifOrientation = value[0];
                    if (exifOrientation == 5 || exifOrientation == 6 || exifOrientation == 7 || exifOrientation == 8)
                    {
                        int oldWidth = width;
                        int oldHeight = height;
                        height = oldWidth;
                        width = oldHeight;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// This uses ValueType's field-by-field comparison, so the gamma tolerance and the narrower
        /// field set of the typed overload do not apply to calls through object.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// Name comparison is ordinal. Bit depths, aspect, HasAlfa and frames are ignored. Gamma
        /// values within 0.1 match, so 1.0 and 1.05 are equal.
        /// </summary>
        public bool Equals(BitmapInfo other)
        {
            return string.Equals(Name, other.Name)
                && Width == other.Width
                && Height == other.Height
                && this.Type == other.Type
                && this.Flags == other.Flags
                && DeviceName == other.DeviceName
                && Math.Abs(this.Gamma - other.Gamma) < 0.1f;
        }

        /// <summary>
        /// It hashes only fields that the typed Equals compares, so values equal by that overload
        /// share a hash. The unchecked block lets the multiply by 397 wrap around.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Name != null ? Name.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ Width;
                hashCode = (hashCode * 397) ^ Height;
                return hashCode;
            }
        }

        /// <summary>
        /// Both operators go through the typed Equals, not Equals(object).
        /// </summary>
        public static bool operator ==(BitmapInfo left, BitmapInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BitmapInfo left, BitmapInfo right)
        {
            return !left.Equals(right);
        }
        /// <summary>
        /// Gives the 13 strings in the list constructor's slot order. Type and Flags are written as
        /// integers, and HasAlfa as lower-case "true" or "false", which bool.TryParse reads back.
        /// </summary>
        public string[] Format()
        {
            return new List<string>
            {
                this.Name,
                this.DeviceName,
                Width.ToString(),
                Height.ToString(),
                this.BitsRGBNumber.ToString(),
                this.BitsAlphaNumber.ToString(),
                this.AspectRatio.ToString(),
                this.Gamma.ToString(),
                this.HasAlfa.ToString().ToLowerInvariant(),
                this.FirstFrame.ToString(),
                this.LastFrame.ToString(),
                ((int)this.Type).ToString(),
                ((int)this.Flags).ToString()
            }.ToArray();

        }
        /// <summary>
        /// For example, "wood.png 512x256 (BMM_TRUE_32)".
        /// </summary>
        public override string ToString()
        {
            return $"{Name} {Width}x{Height} ({Type})";
        }
    }
    public static class BitmapFreeImageEx
    {
        /// <summary>
        /// Reads FreeImageBitmap's non-public "dib" field through reflection. If no field of that
        /// name exists, it returns FIBITMAP.Zero.
        /// </summary>
        public static FreeImageAPI.FIBITMAP GetDib(this FreeImageAPI.FreeImageBitmap bitmap)
        {
            FieldInfo field = typeof(FreeImageAPI.FreeImageBitmap).GetField(
                "dib",
                System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.Static
                | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Public);
            if (field != null)
            {
                return (FreeImageAPI.FIBITMAP)field.GetValue(bitmap);
            }
            return FreeImageAPI.FIBITMAP.Zero;
        }
    }
}
