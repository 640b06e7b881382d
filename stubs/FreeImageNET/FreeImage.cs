// Stand-in for the FreeImage .NET wrapper (FreeImageAPI) and the native FreeImage library, which no
// registry serves. Pictures are held as FreeImage lays them out (bottom-up scan lines: 8, 24 or
// 32-bit BGR(A) bitmaps, or 16-bit and float channels) in unmanaged memory, read with
// System.Drawing (and Targa here), and written with System.Drawing or as Targa. HDR and EXR are
// neither read nor written, as no served package handles them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using FreeImageAPI.Metadata;

namespace FreeImageAPI
{
    internal sealed class Dib
    {
        public FREE_IMAGE_TYPE Type;
        public int Bpp, Width, Height, Pitch;
        public IntPtr Bits;
        public uint DpiX = 72, DpiY = 72;
        public readonly Dictionary<string, MetadataTag> Exif = new Dictionary<string, MetadataTag>();

        public Dib(FREE_IMAGE_TYPE type, int bpp, int width, int height)
        {
            Type = type;
            Bpp = type == FREE_IMAGE_TYPE.FIT_BITMAP ? bpp : Channels * (type.ToString().EndsWith("16") ? 16 : 32);
            Width = width;
            Height = height;
            Pitch = (width * bpp / 8 + 3) & ~3;
            Bits = Marshal.AllocHGlobal(Pitch * height);
            for (var i = 0; i < Pitch * height; i++)
                Marshal.WriteByte(Bits, i, 0);
        }

        public int Channels => Type == FREE_IMAGE_TYPE.FIT_BITMAP ? Bpp / 8 : Type switch
        {
            FREE_IMAGE_TYPE.FIT_RGB16 => 3, FREE_IMAGE_TYPE.FIT_RGBF => 3,
            FREE_IMAGE_TYPE.FIT_RGBA16 => 4, FREE_IMAGE_TYPE.FIT_RGBAF => 4,
            _ => 1,
        };

        public bool HasAlpha => Channels == 4;

        /// <summary>A pixel as red, green, blue and alpha; 0..1 for integer types.</summary>
        public float[] Get(int x, int y)
        {
            var c = new float[4];
            var p = Bits + y * Pitch;
            switch (Type)
            {
                case FREE_IMAGE_TYPE.FIT_BITMAP:
                    p += x * Channels;
                    if (Channels == 1)
                        c[0] = c[1] = c[2] = Marshal.ReadByte(p) / 255f;
                    else
                        for (var i = 0; i < 3; i++) c[2 - i] = Marshal.ReadByte(p, i) / 255f;
                    c[3] = Channels == 4 ? Marshal.ReadByte(p, 3) / 255f : 1f;
                    return c;
                case FREE_IMAGE_TYPE.FIT_UINT16:
                case FREE_IMAGE_TYPE.FIT_RGB16:
                case FREE_IMAGE_TYPE.FIT_RGBA16:
                    p += x * Channels * 2;
                    for (var i = 0; i < Channels; i++) c[i] = (ushort)Marshal.ReadInt16(p, i * 2) / 65535f;
                    break;
                default:
                    p += x * Channels * 4;
                    var f = new float[Channels];
                    Marshal.Copy(p, f, 0, Channels);
                    f.CopyTo(c, 0);
                    break;
            }

            if (Channels == 1) c[1] = c[2] = c[0];
            if (Channels < 4) c[3] = 1f;
            return c;
        }

        public void Set(int x, int y, float[] c)
        {
            var p = Bits + y * Pitch;
            byte B(float v) => (byte)Math.Round(Math.Max(0, Math.Min(1, v)) * 255);
            switch (Type)
            {
                case FREE_IMAGE_TYPE.FIT_BITMAP:
                    p += x * Channels;
                    if (Channels == 1)
                    {
                        Marshal.WriteByte(p, B(0.299f * c[0] + 0.587f * c[1] + 0.114f * c[2]));
                        return;
                    }
                    for (var i = 0; i < 3; i++) Marshal.WriteByte(p, i, B(c[2 - i]));
                    if (Channels == 4) Marshal.WriteByte(p, 3, B(c[3]));
                    return;
                case FREE_IMAGE_TYPE.FIT_UINT16:
                case FREE_IMAGE_TYPE.FIT_RGB16:
                case FREE_IMAGE_TYPE.FIT_RGBA16:
                    p += x * Channels * 2;
                    for (var i = 0; i < Channels; i++)
                        Marshal.WriteInt16(p, i * 2, (short)(ushort)Math.Round(Math.Max(0, Math.Min(1, c[i])) * 65535));
                    return;
                default:
                    p += x * Channels * 4;
                    Marshal.Copy(c, 0, p, Channels);
                    return;
            }
        }

        public Dib Convert(FREE_IMAGE_TYPE type, int bpp)
        {
            var to = new Dib(type, bpp, Width, Height) { DpiX = DpiX, DpiY = DpiY };
            for (var y = 0; y < Height; y++)
                for (var x = 0; x < Width; x++)
                    to.Set(x, y, Get(x, y));
            return to;
        }

        public static Dib FromBitmap(Bitmap source)
        {
            var alpha = Image.IsAlphaPixelFormat(source.PixelFormat);
            var dib = new Dib(FREE_IMAGE_TYPE.FIT_BITMAP, alpha ? 32 : 24, source.Width, source.Height);
            // A picture without a resolution (System.Drawing reads 0) keeps the 72 dpi of a new bitmap.
            if (Math.Round(source.HorizontalResolution) > 0 && Math.Round(source.VerticalResolution) > 0)
            {
                dib.DpiX = (uint)Math.Round(source.HorizontalResolution);
                dib.DpiY = (uint)Math.Round(source.VerticalResolution);
            }
            var data = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly,
                alpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
            var row = new byte[dib.Width * dib.Bpp / 8];
            for (var y = 0; y < dib.Height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                Marshal.Copy(row, 0, dib.Bits + (dib.Height - 1 - y) * dib.Pitch, row.Length);
            }
            source.UnlockBits(data);
            // Only the Orientation tag is kept from the picture's EXIF data; FreeImage reads the
            // whole EXIF set into its metadata models.
            if (source.PropertyIdList.Contains(0x0112))
                dib.Exif["Orientation"] = new MetadataTag("Orientation", new[] { BitConverter.ToUInt16(source.GetPropertyItem(0x0112).Value, 0) });
            return dib;
        }

        public Bitmap ToBitmap()
        {
            var source = Type == FREE_IMAGE_TYPE.FIT_BITMAP && Bpp != 8 ? this : Convert(FREE_IMAGE_TYPE.FIT_BITMAP, HasAlpha ? 32 : 24);
            var bitmap = new Bitmap(Width, Height, source.Bpp == 32 ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
            bitmap.SetResolution(DpiX, DpiY);
            var data = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            var row = new byte[Width * source.Bpp / 8];
            for (var y = 0; y < Height; y++)
            {
                Marshal.Copy(source.Bits + (Height - 1 - y) * source.Pitch, row, 0, row.Length);
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            bitmap.UnlockBits(data);
            if (source != this)
                source.Free();
            return bitmap;
        }

        /// <summary>Uncompressed or run-length Targa, 24 or 32 bits, as FreeImage reads it.</summary>
        public static Dib FromTarga(byte[] file)
        {
            int imageType = file[2], width = BitConverter.ToUInt16(file, 12), height = BitConverter.ToUInt16(file, 14), bpp = file[16];
            // Colour-mapped, greyscale and 16-bit Targa files give null here, though FreeImage
            // reads them.
            if ((imageType != 2 && imageType != 10) || (bpp != 24 && bpp != 32) || width == 0 || height == 0)
                return null;
            var dib = new Dib(FREE_IMAGE_TYPE.FIT_BITMAP, bpp, width, height);
            var pixel = bpp / 8;
            var pixels = new byte[width * height * pixel];
            int at = 18 + file[0], count = 0;
            while (count < pixels.Length)
            {
                var packet = imageType == 10 ? file[at++] : 0x7F;
                var run = Math.Min((packet & 0x7F) + 1, (pixels.Length - count) / pixel);
                if (imageType == 10 && (packet & 0x80) != 0)
                {
                    for (var i = 0; i < run; i++) Array.Copy(file, at, pixels, count + i * pixel, pixel);
                    at += pixel;
                }
                else
                {
                    Array.Copy(file, at, pixels, count, run * pixel);
                    at += run * pixel;
                }
                count += run * pixel;
            }
            var topDown = (file[17] & 0x20) != 0;
            for (var y = 0; y < height; y++)
                Marshal.Copy(pixels, (topDown ? height - 1 - y : y) * width * pixel, dib.Bits + y * dib.Pitch, width * pixel);
            return dib;
        }

        public void WriteTarga(Stream stream)
        {
            var header = new byte[18];
            header[2] = 2;
            BitConverter.GetBytes((ushort)Width).CopyTo(header, 12);
            BitConverter.GetBytes((ushort)Height).CopyTo(header, 14);
            header[16] = (byte)Bpp;
            // Always writes an uncompressed Targa, because the save flags are never looked at;
            // FreeImage's run-length Targa option has no effect here.
            header[17] = (byte)(Bpp == 32 ? 8 : 0);
            stream.Write(header, 0, header.Length);
            var row = new byte[Width * Bpp / 8];
            for (var y = 0; y < Height; y++)
            {
                Marshal.Copy(Bits + y * Pitch, row, 0, row.Length);
                stream.Write(row, 0, row.Length);
            }
        }

        public void Free()
        {
            if (Bits != IntPtr.Zero)
                Marshal.FreeHGlobal(Bits);
            Bits = IntPtr.Zero;
        }
    }

    public static class FreeImage
    {
        private static readonly Dictionary<int, Dib> Dibs = new Dictionary<int, Dib>();
        private static int _lastId;

        internal static FIBITMAP Add(Dib dib)
        {
            if (dib == null)
                return FIBITMAP.Zero;
            lock (Dibs)
            {
                Dibs[++_lastId] = dib;
                return new FIBITMAP(_lastId);
            }
        }

        internal static Dib Find(FIBITMAP dib)
        {
            lock (Dibs)
                return Dibs.TryGetValue(dib.Id, out var found) ? found : null;
        }

        /// <summary>Takes the picture out from under its handle without freeing it.</summary>
        internal static Dib Detach(FIBITMAP handle)
        {
            lock (Dibs)
            {
                var found = Find(handle);
                Dibs.Remove(handle.Id);
                return found;
            }
        }

        internal static void Replace(FIBITMAP handle, Dib dib)
        {
            lock (Dibs)
            {
                Dibs[handle.Id].Free();
                Dibs[handle.Id] = dib;
            }
        }

        /// <summary>Reads a picture; the format is found from the content when it is unknown.</summary>
        public static FIBITMAP LoadEx(string filename, ref FREE_IMAGE_FORMAT format)
        {
            if (!File.Exists(filename))
                return FIBITMAP.Zero;
            var bytes = File.ReadAllBytes(filename);
            if (format == FREE_IMAGE_FORMAT.FIF_TARGA || (format == FREE_IMAGE_FORMAT.FIF_UNKNOWN && filename.EndsWith(".tga", StringComparison.OrdinalIgnoreCase)))
            {
                var targa = bytes.Length > 18 ? Dib.FromTarga(bytes) : null;
                if (targa != null)
                    format = FREE_IMAGE_FORMAT.FIF_TARGA;
                return Add(targa);
            }

            try
            {
                using (var stream = new MemoryStream(bytes))
                using (var image = new Bitmap(stream))
                {
                    format = FormatOf(image.RawFormat);
                    return Add(Dib.FromBitmap(image));
                }
            }
            catch (ArgumentException)
            {
                return FIBITMAP.Zero;
            }
        }

        private static FREE_IMAGE_FORMAT FormatOf(ImageFormat format)
        {
            if (format.Equals(ImageFormat.Png)) return FREE_IMAGE_FORMAT.FIF_PNG;
            if (format.Equals(ImageFormat.Jpeg)) return FREE_IMAGE_FORMAT.FIF_JPEG;
            if (format.Equals(ImageFormat.Tiff)) return FREE_IMAGE_FORMAT.FIF_TIFF;
            if (format.Equals(ImageFormat.Gif)) return FREE_IMAGE_FORMAT.FIF_GIF;
            // Any other format System.Drawing reads, such as an icon, is reported as BMP here,
            // where FreeImage would name the format it found.
            return FREE_IMAGE_FORMAT.FIF_BMP;
        }

        public static void Unload(FIBITMAP dib)
        {
            lock (Dibs)
            {
                if (Dibs.TryGetValue(dib.Id, out var found))
                    found.Free();
                Dibs.Remove(dib.Id);
            }
        }

        public static void UnloadEx(ref FIBITMAP dib)
        {
            Unload(dib);
            dib = FIBITMAP.Zero;
        }

        public static uint GetBPP(FIBITMAP dib) => (uint)(Find(dib)?.Bpp ?? 0);

        public static uint GetWidth(FIBITMAP dib) => (uint)(Find(dib)?.Width ?? 0);

        public static uint GetHeight(FIBITMAP dib) => (uint)(Find(dib)?.Height ?? 0);

        public static FREE_IMAGE_TYPE GetImageType(FIBITMAP dib) => Find(dib)?.Type ?? FREE_IMAGE_TYPE.FIT_UNKNOWN;

        public static FREE_IMAGE_COLOR_TYPE GetColorType(FIBITMAP dib)
        {
            var found = Find(dib);
            if (found == null || found.Channels == 1)
                return FREE_IMAGE_COLOR_TYPE.FIC_MINISBLACK;
            return found.HasAlpha ? FREE_IMAGE_COLOR_TYPE.FIC_RGBALPHA : FREE_IMAGE_COLOR_TYPE.FIC_RGB;
        }

        /// <summary>Multiplies the colours of a 32-bit bitmap by its alpha; false for any other.</summary>
        public static bool PreMultiplyWithAlpha(FIBITMAP dib)
        {
            var found = Find(dib);
            if (found == null || found.Type != FREE_IMAGE_TYPE.FIT_BITMAP || found.Bpp != 32)
                return false;
            for (var y = 0; y < found.Height; y++)
                for (var x = 0; x < found.Width; x++)
                {
                    var c = found.Get(x, y);
                    found.Set(x, y, new[] { c[0] * c[3], c[1] * c[3], c[2] * c[3], c[3] });
                }
            return true;
        }

        public static IntPtr GetScanLine(FIBITMAP dib, int scanline)
        {
            var found = Find(dib);
            return found == null ? IntPtr.Zero : found.Bits + scanline * found.Pitch;
        }

        public static uint GetResolutionX(FIBITMAP dib) => Find(dib)?.DpiX ?? 0;

        public static uint GetResolutionY(FIBITMAP dib) => Find(dib)?.DpiY ?? 0;

        public static void SetResolutionX(FIBITMAP dib, uint res)
        {
            var found = Find(dib);
            if (found != null) found.DpiX = res;
        }

        public static void SetResolutionY(FIBITMAP dib, uint res)
        {
            var found = Find(dib);
            if (found != null) found.DpiY = res;
        }

        /// <summary>
        /// The metadata model is ignored, so only the Orientation tag kept by FromBitmap can be
        /// found; FreeImage searches the model it is given.
        /// </summary>
        public static bool GetMetadata(FREE_IMAGE_MDMODEL model, FIBITMAP dib, string key, out MetadataTag tag)
        {
            tag = null;
            return Find(dib)?.Exif.TryGetValue(key, out tag) ?? false;
        }

        /// <summary>
        /// No ICC profile is ever read, so an empty profile comes back and destroying it does
        /// nothing; FreeImage returns the picture's embedded profile.
        /// </summary>
        public static FIICCPROFILE GetICCProfileEx(FIBITMAP dib) => default;

        public static void DestroyICCProfile(FIBITMAP dib)
        {
        }

        public static FIBITMAP ConvertToType(FIBITMAP src, FREE_IMAGE_TYPE dstType, bool scaleLinear)
        {
            var found = Find(src);
            // Conversion to double, complex and the signed or 32-bit integer types fails here,
            // though FreeImage supports them; scaleLinear is ignored, so float values are clamped
            // to 0..1 when converted to a bitmap instead of being scaled.
            if (found == null || dstType == FREE_IMAGE_TYPE.FIT_UNKNOWN || dstType == FREE_IMAGE_TYPE.FIT_DOUBLE || dstType == FREE_IMAGE_TYPE.FIT_COMPLEX
                || dstType == FREE_IMAGE_TYPE.FIT_INT16 || dstType == FREE_IMAGE_TYPE.FIT_INT32 || dstType == FREE_IMAGE_TYPE.FIT_UINT32)
                return FIBITMAP.Zero;
            var bpp = dstType == FREE_IMAGE_TYPE.FIT_BITMAP ? (found.HasAlpha ? 32 : found.Channels == 1 ? 8 : 24) : 0;
            return Add(found.Convert(dstType, bpp));
        }

        public static FIBITMAP ConvertTo24Bits(FIBITMAP dib) => Add(Find(dib)?.Convert(FREE_IMAGE_TYPE.FIT_BITMAP, 24));

        public static FIBITMAP ConvertToGreyscale(FIBITMAP dib) => Add(Find(dib)?.Convert(FREE_IMAGE_TYPE.FIT_BITMAP, 8));

        public static bool SaveToStream(FIBITMAP dib, Stream stream, FREE_IMAGE_FORMAT format, FREE_IMAGE_SAVE_FLAGS flags = FREE_IMAGE_SAVE_FLAGS.DEFAULT)
        {
            var found = Find(dib);
            // Only standard bitmaps are saved, so 16-bit and float pictures give false here,
            // though FreeImage writes them to formats such as PNG and TIFF.
            if (found == null || found.Type != FREE_IMAGE_TYPE.FIT_BITMAP)
                return false;
            if (format == FREE_IMAGE_FORMAT.FIF_TARGA)
            {
                var targa = found.Bpp == 8 ? found.Convert(FREE_IMAGE_TYPE.FIT_BITMAP, 24) : found;
                targa.WriteTarga(stream);
                if (targa != found) targa.Free();
                return true;
            }

            var imageFormat = format switch
            {
                FREE_IMAGE_FORMAT.FIF_BMP => ImageFormat.Bmp,
                FREE_IMAGE_FORMAT.FIF_JPEG => ImageFormat.Jpeg,
                FREE_IMAGE_FORMAT.FIF_PNG => ImageFormat.Png,
                FREE_IMAGE_FORMAT.FIF_TIFF => ImageFormat.Tiff,
                FREE_IMAGE_FORMAT.FIF_GIF => ImageFormat.Gif,
                _ => null,
            };
            if (imageFormat == null)
                return false;

            using (var bitmap = found.ToBitmap())
            {
                // Only a plain quality of 1..100 in the low bits is honoured; FreeImage's named
                // JPEG quality flags and the other formats' save options fall back to the
                // encoder's defaults.
                var quality = (int)flags & 0x7F;
                if (imageFormat.Equals(ImageFormat.Jpeg) && quality > 0 && quality <= 100)
                {
                    var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    var parameters = new EncoderParameters(1) { Param = { [0] = new EncoderParameter(Encoder.Quality, (long)quality) } };
                    bitmap.Save(stream, codec, parameters);
                }
                else
                {
                    bitmap.Save(stream, imageFormat);
                }
            }

            return true;
        }

        public static bool SaveEx(FIBITMAP dib, string filename, FREE_IMAGE_FORMAT format, FREE_IMAGE_SAVE_FLAGS flags)
        {
            using (var stream = new MemoryStream())
            {
                if (!SaveToStream(dib, stream, format, flags))
                    return false;
                File.WriteAllBytes(filename, stream.ToArray());
                return true;
            }
        }
    }

    /// <summary>A picture with its handle; the handle lives in the field "dib", where callers read it.</summary>
    public class FreeImageBitmap : IDisposable
    {
        private FIBITMAP dib;

        public FreeImageBitmap(string filename, FREE_IMAGE_FORMAT format)
        {
            dib = FreeImage.LoadEx(filename, ref format);
            if (dib.IsNull)
                throw new BadImageFormatException("Cannot read " + filename);
            ImageFormat = format;
        }

        public FreeImageBitmap(string filename, bool anyFormat) : this(filename, FREE_IMAGE_FORMAT.FIF_UNKNOWN)
        {
        }

        public FreeImageBitmap(int width, int height, PixelFormat format)
        {
            // Any pixel format under 32 bits, including 8-bit indexed and 16-bit ones, gives a
            // 24-bit bitmap here; FreeImage allocates the depth asked for.
            dib = FreeImage.Add(new Dib(FREE_IMAGE_TYPE.FIT_BITMAP, Image.GetPixelFormatSize(format) >= 32 ? 32 : 24, width, height));
        }

        private Dib Data => FreeImage.Find(dib);

        /// <summary>The format the picture was read from; FIF_UNKNOWN for one made in memory.</summary>
        public FREE_IMAGE_FORMAT ImageFormat { get; } = FREE_IMAGE_FORMAT.FIF_UNKNOWN;
        public int Width => Data.Width;
        public int Height => Data.Height;
        public Size Size => new Size(Width, Height);
        public FREE_IMAGE_TYPE ImageType => Data.Type;
        public FREE_IMAGE_COLOR_TYPE ColorType => FreeImage.GetColorType(dib);
        public int ColorDepth => (int)FreeImage.GetBPP(dib);
        public bool IsTransparent => Data.HasAlpha;
        /// <summary>
        /// Always 1, so a multi-page GIF or TIFF is read only as its first frame here, where
        /// FreeImage counts its pages.
        /// </summary>
        public int FrameCount => 1;

        public bool ConvertType(FREE_IMAGE_TYPE type, bool scaleLinear)
        {
            if (type == ImageType)
                return true;
            var converted = FreeImage.ConvertToType(dib, type, scaleLinear);
            return Take(converted);
        }

        public bool ConvertColorDepth(FREE_IMAGE_COLOR_DEPTH depth)
        {
            if (ImageType == FREE_IMAGE_TYPE.FIT_BITMAP && ColorDepth == (int)depth)
                return true;
            return Take(FreeImage.Add(Data.Convert(FREE_IMAGE_TYPE.FIT_BITMAP, (int)depth)));
        }

        /// <summary>Resizes the picture (only 8, 24 and 32-bit bitmaps, as FreeImage does for these calls).</summary>
        public bool Rescale(Size newSize, ResampleFilter filter)
        {
            if (ImageType != FREE_IMAGE_TYPE.FIT_BITMAP || newSize.Width < 1 || newSize.Height < 1)
                return false;
            // An 8-bit picture comes back as 24 bits, where FreeImage keeps it greyscale, and
            // every filter other than box and bilinear is drawn bicubic.
            var depth = ColorDepth == 8 ? 24 : ColorDepth;
            using (var source = Data.ToBitmap())
            using (var scaled = new Bitmap(newSize.Width, newSize.Height, depth == 32 ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(scaled))
                {
                    g.InterpolationMode = filter == ResampleFilter.FILTER_BOX ? System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor
                        : filter == ResampleFilter.FILTER_BILINEAR ? System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear
                        : System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(source, new Rectangle(Point.Empty, newSize));
                }
                var resized = Dib.FromBitmap(scaled);
                resized.DpiX = Data.DpiX;
                resized.DpiY = Data.DpiY;
                FreeImage.Replace(dib, resized);
            }
            return true;
        }

        /// <summary>Raises the colours of an 8-bit bitmap to the power 1/gamma.</summary>
        public bool AdjustGamma(double gamma)
        {
            if (ImageType != FREE_IMAGE_TYPE.FIT_BITMAP || gamma <= 0)
                return false;
            var data = Data;
            for (var y = 0; y < data.Height; y++)
                for (var x = 0; x < data.Width; x++)
                {
                    var c = data.Get(x, y);
                    for (var i = 0; i < 3; i++) c[i] = (float)Math.Pow(c[i], 1 / gamma);
                    data.Set(x, y, c);
                }
            return true;
        }

        /// <summary>
        /// Maps a float picture to a 24-bit bitmap with a logarithmic curve: each channel becomes
        /// log(1 + v) / log(1 + max), raised to 1/gamma, after scaling by 2^exposure.
        /// </summary>
        public bool TmoDrago03(double gamma, double exposure)
        {
            var data = Data;
            // Each channel is mapped on its own against one shared maximum; FreeImage's Drago
            // operator maps luminance with an adaptive bias curve, so colours and brightness
            // differ from it.
            var scale = Math.Pow(2, exposure);
            double max = 0;
            for (var y = 0; y < data.Height; y++)
                for (var x = 0; x < data.Width; x++)
                    max = Math.Max(max, data.Get(x, y).Take(3).Max() * scale);
            var mapped = new Dib(FREE_IMAGE_TYPE.FIT_BITMAP, 24, data.Width, data.Height) { DpiX = data.DpiX, DpiY = data.DpiY };
            for (var y = 0; y < data.Height; y++)
                for (var x = 0; x < data.Width; x++)
                {
                    var c = data.Get(x, y);
                    for (var i = 0; i < 3; i++)
                        c[i] = max > 0 ? (float)Math.Pow(Math.Log(1 + Math.Max(0, c[i] * scale)) / Math.Log(1 + max), 1 / Math.Max(gamma, 0.01)) : 0;
                    mapped.Set(x, y, c);
                }
            FreeImage.Replace(dib, mapped);
            return true;
        }

        public Bitmap ToBitmap() => Data.ToBitmap();

        private bool Take(FIBITMAP converted)
        {
            var data = FreeImage.Detach(converted);
            if (data == null)
                return false;
            FreeImage.Replace(dib, data);
            return true;
        }

        public void Dispose()
        {
            FreeImage.UnloadEx(ref dib);
        }
    }
}
