/*
 * Resizes FreeImage bitmaps according to the saved conversion settings, composites alpha onto a
 * solid colour, reduces 16-bit and float images to 8 bits per channel, and applies gamma. The
 * pixel routines all work the same way: each scanline of the underlying DIB is copied into a
 * managed buffer with Marshal.Copy, edited there, and copied back or into a second bitmap.
 * ResizeImage works out a target size from the settings, using GetSizedImageBounds for the
 * fit-to-side modes, and then rescales. FlattenAlpha picks an 8-bit, 16-bit or float path from the
 * image type, and failures go to an optional logger through Report. The only state shared between
 * calls is the cached 16-bit gamma table and the gamma it was built for, both guarded by one lock.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using FreeImageAPI;
using Prinotix.Drawing;
using static Prinotix.Manager.Forms.ConvertImagesForm.ConvertEnums;

namespace Prinotix.Manager.Forms {
    /// <summary>
    /// Every entry point except ToStandardBitmap changes the bitmap it is given. ToStandardBitmap
    /// also converts in place for types it has no explicit case for.
    /// </summary>
    internal static class ImageProcessing {
        //Lazily built 16-bit gamma table, keyed on the gamma it was built for.
        private static readonly object GammaTableLock = new object();
        /// <summary>
        /// NaN never compares within tolerance of any gamma, so a cached table can only be reused
        /// after one has been built and stored together with its gamma.
        /// </summary>
        private static double _gammaTableGamma = double.NaN;
        private static ushort[] _gammaTable;

        /// <summary>
        /// Returns true when no resize is needed, otherwise whatever Rescale returns; the passed
        /// bitmap itself is rescaled.
        /// </summary>
        internal static bool ResizeImage(FreeImageBitmap sourceImage)
        {
            Size outputSize;

            ResizeMode resizeMode;
            // A missing or unrecognised mode setting falls back to resizing by width.
            if (!Enum.TryParse(Convert_Images.Properties.Settings.Default.ModePrevSettings, true, out resizeMode))
                resizeMode = ResizeMode.Width;

            switch(resizeMode)
            {
                case ResizeMode.Pixels:
                    outputSize = new Size(
                                          Convert_Images.Properties.Settings.Default.ModeSizeWidth,
                                          Convert_Images.Properties.Settings.Default.ModeSizeHeight
                                         );

                    if(!Convert_Images.Properties.Settings.Default.AllowStretch)
                    {
                        // Without stretching, the whole request falls back to the source size if
                        // either axis would grow; the axes are not clamped separately. For
                        // example, a 1000x500 request on an 800x600 source leaves it at 800x600.
                        if(outputSize.Width  > sourceImage.Width ||
                           outputSize.Height > sourceImage.Height) outputSize = sourceImage.Size;
                    }

                    break;
                case ResizeMode.Percent:
                    // The float result is truncated by the int casts below. At 50 percent, a
                    // 1000x800 source becomes 500x400; at 150 percent it would be 1500x1200, which
                    // is refused unless stretching is allowed.
                    var width  = sourceImage.Width  * (Convert_Images.Properties.Settings.Default.ModePercent / 100.0f);
                    var height = sourceImage.Height * (Convert_Images.Properties.Settings.Default.ModePercent / 100.0f);
                    outputSize = new Size((int) width, (int) height);

                    if(!Convert_Images.Properties.Settings.Default.AllowStretch)
                    {
                        if(outputSize.Width  > sourceImage.Width ||
                           outputSize.Height > sourceImage.Height) outputSize = sourceImage.Size;
                    }

                    break;
                case ResizeMode.Longest:
                case ResizeMode.Shortest:
                case ResizeMode.Width:
                case ResizeMode.Height:
                    var targetSize = 0;
                    switch (resizeMode)
                    {
                        case ResizeMode.Longest:
                            targetSize = Convert_Images.Properties.Settings.Default.ModeLongest;
                            break;
                        case ResizeMode.Shortest:
                            targetSize = Convert_Images.Properties.Settings.Default.ModeShortest;
                            break;
                        case ResizeMode.Width:
                            targetSize = Convert_Images.Properties.Settings.Default.ModeWidth;
                            break;
                        case ResizeMode.Height:
                            targetSize = Convert_Images.Properties.Settings.Default.ModeHeight;
                            break;
                    }

                    // A square is passed because GetSizedImageBounds reads only the width for
                    // Width mode and only the height for Height mode, while Longest and Shortest
                    // compare both.
                    var TargetSize = new Size(targetSize, targetSize);
                    outputSize = GetSizedImageBounds(sourceImage.Size, TargetSize, resizeMode, Convert_Images.Properties.Settings.Default.AllowStretch);

                    if(!Convert_Images.Properties.Settings.Default.AllowStretch)
                    {
                        if(outputSize.Width  > sourceImage.Width ||
                           outputSize.Height > sourceImage.Height) outputSize = sourceImage.Size;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // No-op
            if (outputSize == sourceImage.Size) return true;

            // If the resample setting cannot be parsed, the out value is left at the enum's
            // default value and is still used.
            Enum.TryParse(Convert_Images.Properties.Settings.Default.Resample, true, out ResampleFilter resample);

            return sourceImage.Rescale(outputSize, resample);
        }

        /// <summary>
        /// Divides the source by a scale factor chosen per mode. For a 4000x3000 source with target
        /// 1000, Longest uses max(4, 3) = 4 to give 1000x750, and Shortest uses min(4, 3) = 3 to
        /// give 1333x1000. A zero-sized source yields Size.Empty.
        /// </summary>
        private static Size GetSizedImageBounds(Size source, Size fit, ResizeMode resizeMode, bool stretch = false)
        {
            if (source.Width == 0 || source.Height == 0) return Size.Empty;

            float scaleFactor;

            switch (resizeMode)
            {
                case ResizeMode.Longest:
                    scaleFactor = Math.Max(source.Width  / Convert.ToSingle(fit.Width),
                                           source.Height / Convert.ToSingle(fit.Height));
                    break;
                case ResizeMode.Shortest:
                    scaleFactor = Math.Min(source.Width  / Convert.ToSingle(fit.Width),
                                           source.Height / Convert.ToSingle(fit.Height));
                    break;
                case ResizeMode.Width:
                    scaleFactor = source.Width / Convert.ToSingle(fit.Width);
                    break;
                case ResizeMode.Height:
                    scaleFactor = source.Height / Convert.ToSingle(fit.Height);
                    break;
                case ResizeMode.Pixels:
                default:
                    throw new ArgumentOutOfRangeException(nameof(resizeMode), resizeMode, null);
            }

            // A factor below 1 would enlarge the image; without stretch it is pinned to 1, so a
            // 500x400 source fit to width 1000 keeps its own size.
            if (scaleFactor < 1.0f && !stretch) scaleFactor = 1.0f;

            // Math.Round rounds to nearest with midpoints going to even, so the truncation
            // afterwards has no fractional part left to remove.
            var width = Convert.ToInt32(Math.Truncate(Math
                                                          .Round(Convert.ToSingle(source.Width) / scaleFactor)));

            var height = Convert.ToInt32(Math.Truncate(Math
                                                           .Round(Convert.ToSingle(source.Height) /
                                                                  scaleFactor)));

            return new Size(width, height);
        }

        /// <summary>
        /// Composites an image's alpha channel onto a solid backdrop.
        /// </summary>
        internal static void FlattenAlpha(FreeImageBitmap image, Color backColor, string file, Action<string, Exception> logError)
        {
            try
            {
                // 16-bit and float RGBA images are blended in their own precision and never reach
                // the 8-bit conversion below.
                if (image.ImageType == FREE_IMAGE_TYPE.FIT_RGBA16)
                {
                    FlattenRgba16(image, backColor, file, logError);
                    return;
                }

                if (image.ImageType == FREE_IMAGE_TYPE.FIT_RGBAF)
                {
                    FlattenRgbaF(image, backColor, file, logError);
                    return;
                }

                // Only 8-bit-per-channel bitmaps are handled here; any that are not 32 bpp are
                // first converted to 32 bpp. If that conversion fails, the image is left untouched
                // and the failure is only logged.
                if (image.ImageType != FREE_IMAGE_TYPE.FIT_BITMAP
                    || (image.ColorDepth != 32 && !image.ConvertColorDepth(FREE_IMAGE_COLOR_DEPTH.FICD_32_BPP)))
                {
                    Report(logError, $"alpha of '{file}' was not flattened: unsupported image type {image.ImageType}, {image.ColorDepth} bpp");
                    return;
                }

                var dib = image.GetDib();
                var width  = image.Width;
                var height = image.Height;
                // The buffer covers exactly width*4 bytes, so scanline padding beyond the pixels
                // is neither read nor written.
                var row    = new byte[width *  4];

                for (var y = 0; y < height; y++)
                {
                    var scan = FreeImage.GetScanLine(dib, y);
                    Marshal.Copy(scan, row, 0, row.Length);

                    for (var x = 0; x < row.Length; x += 4)
                    {
                        var alpha = row[x + 3];
                        // Fully opaque pixels already equal their blend result and are skipped.
                        if (alpha == 255) continue;

                        //Bgra in, Bgra out
                        row[x]     = BlendChannel(row[x],     backColor.B, alpha);
                        // Byte order within the pixel is B, G, R, A, so each background component
                        // is paired with its matching slot.
                        row[x + 1] = BlendChannel(row[x + 1], backColor.G, alpha);
                        row[x + 2] = BlendChannel(row[x + 2], backColor.R, alpha);
                        row[x + 3] = 255;
                    }

                    // The blended row must be written back, because edits to the managed copy do
                    // not reach the DIB on their own.
                    Marshal.Copy(row, 0, scan, row.Length);
                }

                //Drop the alpha channel now that it's been applied
                image.ConvertColorDepth(FREE_IMAGE_COLOR_DEPTH.FICD_24_BPP);
            }
            catch (Exception ex)
            {
                // An exception raised partway through leaves the rows processed so far blended.
                Report(logError, $"alpha of '{file}' was not flattened", ex);
            }
        }

        /// <summary>
        /// Integer "over" blend, where the added 127 rounds to nearest instead of flooring. With
        /// foreground 200, background 0 and alpha 128, it computes (25600 + 127) / 255 = 100. Alpha
        /// 0 gives exactly the background value.
        /// </summary>
        private static byte BlendChannel(int foreground, int background, int alpha)
        {
            return (byte)((foreground * alpha + background * (255 - alpha) + 127) / 255);
        }

        /// <summary>
        /// Marshal.Copy has no ushort overload, so samples travel as short and are cast to ushort
        /// wherever their unsigned value matters.
        /// </summary>
        private static void FlattenRgba16(FreeImageBitmap image, Color backColor, string file, Action<string, Exception> logError)
        {
            var dib    = image.GetDib();
            var width  = image.Width;
            var height = image.Height;
            var wide   = width * 4;
            var row    = new short[wide];

            //8-bit scaled up so the 16-bit channels take it in full precision
            var backR = backColor.R * 257;
            // Multiplying by 257 maps 0..255 onto 0..65535 exactly (255 * 257 = 65535).
            var backG = backColor.G * 257;
            var backB = backColor.B * 257;

            for (var y = 0; y < height; y++)
            {
                var scan = FreeImage.GetScanLine(dib, y);
                Marshal.Copy(scan, row, 0, wide);

                for (var x = 0; x < wide; x += 4)
                {
                    // The sum is computed in long because 65535 * 65535 is about 4.29e9 and would
                    // overflow an int.
                    long alpha = (ushort)row[x + 3];
                    if (alpha == 65535) continue;

                    row[x]     = (short)Blend16((ushort)row[x],     backR, alpha);
                    row[x + 1] = (short)Blend16((ushort)row[x + 1], backG, alpha);
                    row[x + 2] = (short)Blend16((ushort)row[x + 2], backB, alpha);
                    // -1 as a short has the bit pattern 0xFFFF, which is full opacity.
                    row[x + 3] = -1;
                }

                Marshal.Copy(row, 0, scan, wide);
            }

            // If the type conversion fails, the pixels stay blended but keep an alpha channel that
            // is now fully opaque.
            if (!image.ConvertType(FREE_IMAGE_TYPE.FIT_RGB16, false))
                Report(logError, $"alpha of '{file}' was blended but the 16-bit alpha channel could not be dropped");
        }

        private static ushort Blend16(long foreground, long background, long alpha)
        {
            // This is the 16-bit counterpart of BlendChannel, rounding with half of 65535 and
            // returning the background when alpha is 0.
            return (ushort)((foreground * alpha + background * (65535 - alpha) + 32767) / 65535);
        }

        /// <summary>
        /// The colour channels are treated as already multiplied by alpha: only background * (1 -
        /// alpha) is added. Alpha is clamped to 0..1 first, so out-of-range alpha cannot subtract
        /// the background or add more than all of it.
        /// </summary>
        private static void FlattenRgbaF(FreeImageBitmap image, Color backColor, string file, Action<string, Exception> logError)
        {
            var dib    = image.GetDib();
            var width  = image.Width;
            var height = image.Height;
            var wide   = width * 4;
            var row    = new float[wide];

            var backR = backColor.R / 255.0f;
            var backG = backColor.G / 255.0f;
            var backB = backColor.B / 255.0f;

            for (var y = 0; y < height; y++)
            {
                var scan = FreeImage.GetScanLine(dib, y);
                Marshal.Copy(scan, row, 0, wide);

                for (var x = 0; x < wide; x += 4)
                {
                    // There is no opaque shortcut here; alpha 1 simply adds zero.
                    var alpha = Math.Max(0.0f, Math.Min(1.0f, row[x + 3]));
                    row[x]     = row[x]     + backR * (1 - alpha);
                    row[x + 1] = row[x + 1] + backG * (1 - alpha);
                    row[x + 2] = row[x + 2] + backB * (1 - alpha);
                    row[x + 3] = 1.0f;
                }

                Marshal.Copy(row, 0, scan, wide);
            }

            // Converting to RGBF drops the alpha channel, which by this point has been set to 1
            // for every pixel.
            if (!image.ConvertType(FREE_IMAGE_TYPE.FIT_RGBF, false))
                Report(logError, $"alpha of '{file}' was blended but the float alpha channel could not be dropped");
        }

        /// <summary>
        /// Converts a 1, 3 or 4 channel 16bit int or float image to a plain 8bit bitmap.
        /// Returns a new image, or null if the input image was already 8bit or was converted in place.
        /// </summary>
        internal static FreeImageBitmap ToStandardBitmap(FreeImageBitmap image)
        {
            int    channels;
            var    isFloat     = false;

            //Types with a direct 8bit form aren't touched. A 32bpp RGBA render passes through as-is.
            switch (image.ImageType)
            {
                // An 8-bit bitmap is returned as null and left unchanged, so callers keep the
                // original.
                case FREE_IMAGE_TYPE.FIT_BITMAP:
                    return null;
                case FREE_IMAGE_TYPE.FIT_UINT16:
                    channels = 1;
                    break;
                case FREE_IMAGE_TYPE.FIT_RGB16:
                    channels = 3;
                    break;
                case FREE_IMAGE_TYPE.FIT_RGBA16:
                    channels = 4;
                    break;
                case FREE_IMAGE_TYPE.FIT_FLOAT:
                    channels = 1;
                    isFloat  = true;
                    break;
                case FREE_IMAGE_TYPE.FIT_RGBF:
                    channels = 3;
                    isFloat  = true;
                    break;
                case FREE_IMAGE_TYPE.FIT_RGBAF:
                    channels = 4;
                    isFloat  = true;
                    break;
                default:
                    //Anything else: convert in place and let the FreeImage converter pick the result
                    image.ConvertType(FREE_IMAGE_TYPE.FIT_BITMAP, false);
                    // Null is also returned here after the in-place conversion, so a null result
                    // alone does not show whether a conversion happened.
                    return null;
            }

            var width  = image.Width;
            var height = image.Height;
            var hasAlpha = channels == 4;

            // Only four-channel sources get a 32bpp ARGB destination; gray and RGB sources become
            // 24bpp.
            var converted = new FreeImageBitmap(width, height, hasAlpha ? System.Drawing.Imaging.PixelFormat.Format32bppArgb : System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            var source      = image.GetDib();
            var destination = converted.GetDib();

            // This is the number of samples per source row, so each Marshal.Copy reads width
            // pixels and none of the row padding.
            var totalChannels = width * channels;
            var outChannels   = hasAlpha ? 4 : 3;

            var wideOut = new byte[width * outChannels];
            // Only the buffer that matches the sample type is allocated, and ToByte reads from
            // that one.
            var shorts  = isFloat ? null : new short[totalChannels];
            var floats  = isFloat ? new float[totalChannels] : null;

            for (var y = 0; y < height; y++)
            {
                var scanIn = FreeImage.GetScanLine(source, y);

                if (isFloat)
                    Marshal.Copy(scanIn, floats, 0, totalChannels);
                else
                    Marshal.Copy(scanIn, shorts, 0, totalChannels);

                for (var x = 0; x < width; x++)
                {
                    // We get the orientation right because BGR.
                    var o = x * outChannels;
                    byte b, g, r, a = 255;

                    if (channels == 1)
                    {
                        // A single-channel value is copied into all three output channels,
                        // producing a gray pixel.
                        var gray = ToByte(isFloat, shorts, floats, x);
                        r = g = b = gray;
                    }
                    else
                    {
                        var c = x * channels;
                        // The samples are read into b, g, r and then written as r, g, b, so sample
                        // c + 2 ends up at byte o and sample c at byte o + 2. This reverses the
                        // three colour samples, while alpha stays in the fourth position.
                        b = ToByte(isFloat, shorts, floats, c);
                        g = ToByte(isFloat, shorts, floats, c + 1);
                        r = ToByte(isFloat, shorts, floats, c + 2);
                        if (hasAlpha) a = ToByte(isFloat, shorts, floats, c + 3);
                    }

                    wideOut[o]     = r;
                    wideOut[o + 1] = g;
                    wideOut[o + 2] = b;
                    if (hasAlpha) wideOut[o + 3] = a;
                }

                // Each finished row is copied straight into the matching scanline of the new
                // bitmap.
                Marshal.Copy(wideOut, 0, FreeImage.GetScanLine(destination, y), wideOut.Length);
            }

            // The newly created bitmap does not carry the source's resolution, so it is copied
            // across.
            FreeImage.SetResolutionX(destination, FreeImage.GetResolutionX(source));
            FreeImage.SetResolutionY(destination, FreeImage.GetResolutionY(source));

            return converted;
        }

        /// <summary>
        /// For 16-bit samples, taking the high byte maps 65535 to 255 and 32768 to 128. Float
        /// samples are clamped to 0..1, with NaN treated as 0, then scaled and rounded, so 0.5
        /// gives 127.5, which rounds to even as 128.
        /// </summary>
        private static byte ToByte(bool isFloat, short[] shorts, float[] floats, int index)
        {
            if (!isFloat)
            {
                //Upper byte, not val/257
                return (byte)((ushort)shorts[index] >> 8);
            }

            var value = floats[index];
            if (float.IsNaN(value)) value = 0.0f;
            return (byte)Math.Round(255.0f * Math.Max(0.0f, Math.Min(1.0f, value)));
        }

        /// <summary>
        /// Builds a 16-bit lookup table applying the power 1/gamma, reusing the cached table
        /// when it was built for the same gamma.
        /// </summary>
        private static ushort[] GetGammaTable16(double gamma)
        {
            // The table and its gamma are replaced together under the lock, so no caller can pair
            // a table with the wrong gamma.
            lock (GammaTableLock)
            {
                // Gammas within 0.0001 of each other count as the same and reuse the cached table.
                if (_gammaTable != null && Math.Abs(_gammaTableGamma - gamma) < 0.0001) return _gammaTable;

                var power = 1.0 / gamma;
                var table = new ushort[65536];

                for (var i = 0; i < table.Length; i++)
                {
                    // The endpoints map to themselves (0 to 0, 65535 to 65535). With gamma 2.2 the
                    // power is about 0.4545, so 16384 (a quarter of the range) maps to roughly
                    // 34900, brightening mid-tones.
                    table[i] = (ushort)Math.Round(65535.0 * Math.Pow(i / 65535.0, power));
                }

                _gammaTableGamma = gamma;
                _gammaTable      = table;
                return table;
            }
        }

        internal static bool ApplyGamma(FreeImageBitmap image, double gamma)
        {
            // Zero or negative gamma would make 1/gamma meaningless, so the image is left alone
            // and false is returned.
            if (gamma <= 0.0) return false;

            //8bit is FreeImage's own curve
            if (image.ImageType == FREE_IMAGE_TYPE.FIT_BITMAP)
                return image.AdjustGamma(gamma);

            int  channels;
            bool isFloat;
            switch (image.ImageType)
            {
                case FREE_IMAGE_TYPE.FIT_UINT16:
                    channels = 1; isFloat = false;
                    break;
                case FREE_IMAGE_TYPE.FIT_RGB16:
                    channels = 3; isFloat = false;
                    break;
                case FREE_IMAGE_TYPE.FIT_RGBA16:
                    channels = 4; isFloat = false;
                    break;
                case FREE_IMAGE_TYPE.FIT_FLOAT:
                    channels = 1; isFloat = true;
                    break;
                case FREE_IMAGE_TYPE.FIT_RGBF:
                    channels = 3; isFloat = true;
                    break;
                case FREE_IMAGE_TYPE.FIT_RGBAF:
                    channels = 4; isFloat = true;
                    break;
                default:
                    //FIT_INT16, FIT_COMPLEX, anything equally unusual
                    return false;
            }

            var power = 1.0 / gamma;
            var dib   = image.GetDib();
            // This counts samples per row rather than pixels; alpha samples are included here and
            // skipped inside the loop.
            var count = image.Width * channels;
            var hasA  = channels == 4;

            if (isFloat)
            {
                var values = new float[count];

                for (var y = 0; y < image.Height; y++)
                {
                    var scan = FreeImage.GetScanLine(dib, y);
                    Marshal.Copy(scan, values, 0, count);

                    for (var x = 0; x < count; x++)
                    {
                        // In four-channel images every fourth sample is alpha and is never curved.
                        if (hasA && x % 4 == 3) continue;

                        //Premultiplied alpha: divide it out, apply the curve, multiply it back in.
                        //Fully transparent pixels are left as they are.
                        var alpha = hasA ? values[x - x % 4 + 3] : 1.0f;
                        // x - x % 4 + 3 is the alpha slot of the same pixel; for x = 5 it is 4 + 3
                        // = 7.
                        if (alpha <= 0.0f) continue;

                        var u = values[x] / alpha;
                        // Only positive unpremultiplied values are raised to the power; zero and
                        // negative values pass through unchanged. For example, 0.25 with alpha 0.5
                        // gives u = 0.5, which with gamma 2 becomes about 0.707 and is stored as
                        // about 0.354.
                        values[x] = (u > 0.0f ? (float)Math.Pow(u, power) : u) * alpha;
                    }

                    Marshal.Copy(values, 0, scan, count);
                }

                return true;
            }
            else
            {
                // All 16-bit integer types share the cached table, so repeated calls with the same
                // gamma build it only once.
                var table = GetGammaTable16(gamma);
                var row   = new short[count];

                for (var y = 0; y < image.Height; y++)
                {
                    var scan = FreeImage.GetScanLine(dib, y);
                    Marshal.Copy(scan, row, 0, count);

                    for (var x = 0; x < count; x++)
                    {
                        if (hasA && x % 4 == 3) continue;

                        //The table covers all 65536 values rather than just 8bit stepping into the range,
                        //which is what keeps gamma off the 16bit outputs from banding.
                        row[x] = (short)table[(ushort)row[x]];
                    }

                    // Integer samples are not divided by alpha, unlike the float path above.
                    Marshal.Copy(row, 0, scan, count);
                }

                return true;
            }
        }

        /// <summary>
        /// With no logger supplied, the message and exception are dropped silently.
        /// </summary>
        private static void Report(Action<string, Exception> logError, string message, Exception ex = null)
        {
            logError?.Invoke(message, ex);
        }
    }
}
