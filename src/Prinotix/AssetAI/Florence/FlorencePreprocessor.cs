/*
 * Turns an image into the 3x768x768 float tensor Florence takes. A Bitmap is read as 32-bit ARGB,
 * flattened over white into packed RGB bytes and resized by two separable bicubic passes. The
 * result is then scaled to 0..1, normalized per channel and laid out plane by plane. Resize runs
 * the horizontal pass first and then the vertical pass on its output. Each pass gets fixed-point
 * weights and per-output-pixel source ranges from Coefficients, which evaluates Bicubic. The
 * byte-array overload skips the Bitmap step for callers that already hold packed RGB.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Prinotix.AssetAI.Florence
{
    // Preprocessing for Florence: resize to 768x768 (bicubic, Pillow-compatible
    // fixed point), 0..1, ImageNet mean/std, CHW.
    internal static class FlorencePreprocessor
    {
        /// <summary>
        /// Edge of the square output in pixels. The aspect ratio is not kept, so a 1024x512 source
        /// is stretched to 768x768.
        /// </summary>
        public const int Size = 768;
        private const int PrecisionBits = 22; // Pillow fixed-point coefficient precision
        /// <summary>
        /// Kernel radius in source pixels at scale 1. Coefficients multiplies it by the downscale
        /// factor.
        /// </summary>
        private const double BicubicSupport = 2.0;
        private const double BicubicA = -0.5;

        /// <summary>
        /// Per-channel constants in R, G, B order, matching the byte order ToRgb writes.
        /// </summary>
        private static readonly float[] Mean = { 0.485f, 0.456f, 0.406f };
        private static readonly float[] Std = { 0.229f, 0.224f, 0.225f };

        /// <summary>
        /// Returns 3*768*768 = 1,769,472 floats whatever the bitmap's size.
        /// </summary>
        public static float[] Process(Bitmap bitmap)
        {
            byte[] rgb = ToRgb(bitmap, out int width, out int height);
            return Normalize(Resize(rgb, width, height, Size, Size));
        }

        // Source may be larger than the output: the bicubic kernel is
        // widened by the scale factor when downsampling, like Pillow's Image.resize.
        internal static float[] Process(byte[] rgb, int width, int height)
        {
            return Normalize(Resize(rgb, width, height, Size, Size));
        }

        private static byte[] ToRgb(Bitmap bitmap, out int width, out int height)
        {
            width = bitmap.Width;
            height = bitmap.Height;
            // Format32bppArgb is stored little-endian, so each pixel's bytes are B, G, R, A.
            // LockBits converts other pixel formats into this layout.
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                int stride = data.Stride;
                byte[] row = new byte[width * 4];
                byte[] rgb = new byte[width * height * 3];
                for (int y = 0; y < height; y++)
                {
                    // Rows are copied one at a time from Scan0 + y*stride because the stride can
                    // include padding beyond width*4 bytes.
                    Marshal.Copy(IntPtr.Add(data.Scan0, y * stride), row, 0, row.Length);
                    for (int x = 0; x < width; x++)
                    {
                        byte alpha = row[x * 4 + 3];
                        int o = (y * width + x) * 3;
                        // Offsets 2, 1 and 0 pick R, G and B out of the BGRA layout.
                        rgb[o] = Over(row[x * 4 + 2], alpha);
                        rgb[o + 1] = Over(row[x * 4 + 1], alpha);
                        rgb[o + 2] = Over(row[x * 4], alpha);
                    }
                }
                return rgb;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        // Flatten alpha over white (round-half-up division).
        private static byte Over(byte color, byte alpha)
        {
            if (alpha == 255) return color;
            // Example: color 0 at alpha 128 gives (0 + 255*127 + 127)/255 = 127, while alpha 0
            // gives 255, pure white.
            return (byte)((color * alpha + 255 * (255 - alpha) + 127) / 255);
        }

        /// <summary>
        /// Expects exactly Size*Size packed RGB pixels, which Resize produces. A smaller array
        /// would index out of range.
        /// </summary>
        private static float[] Normalize(byte[] rgb)
        {
            int pixels = Size * Size;
            float[] tensor = new float[3 * pixels];
            for (int i = 0; i < pixels; i++)
            {
                for (int c = 0; c < 3; c++)
                    tensor[c * pixels + i] = (rgb[i * 3 + c] / 255f - Mean[c]) / Std[c];
            }
            return tensor;
        }

        private static byte[] Resize(byte[] source, int width, int height, int newWidth, int newHeight)
        {
            // A pass whose size already matches is skipped, so a 768x768 input comes back as the
            // same array without resampling.
            byte[] intermediate = width == newWidth ? source : ResampleHorizontal(source, width, height, newWidth);
            return height == newHeight ? intermediate : ResampleVertical(intermediate, newWidth, height, newHeight);
        }

        // Pillow ImagingResampleHorizontal_8bpc: fixed point 22 bits, rounding bias 0.5.
        private static byte[] ResampleHorizontal(byte[] source, int width, int height, int newWidth)
        {
            Coefficients(width, newWidth, out int[] bounds, out int[] coefficients, out int kernelSize);
            byte[] result = new byte[newWidth * height * 3];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < newWidth; x++)
                {
                    int xmin = bounds[x * 2];
                    int xmax = bounds[x * 2 + 1];
                    for (int c = 0; c < 3; c++)
                    {
                        // Starting at 2^21, half of one unit in 2^22 fixed point, rounds the sum
                        // instead of truncating it.
                        long sum = 1L << (PrecisionBits - 1);
                        // Here xmax is the number of taps, not an end index, because Coefficients
                        // stores it after subtracting xmin.
                        for (int i = 0; i < xmax; i++)
                            sum += (long)source[(y * width + xmin + i) * 3 + c] * coefficients[x * kernelSize + i];
                        result[(y * newWidth + x) * 3 + c] = Clip(sum);
                    }
                }
            }
            return result;
        }

        private static byte[] ResampleVertical(byte[] source, int width, int height, int newHeight)
        {
            // Same scheme as the horizontal pass, run down columns. Its source is the intermediate
            // image, which already has the new width.
            Coefficients(height, newHeight, out int[] bounds, out int[] coefficients, out int kernelSize);
            byte[] result = new byte[width * newHeight * 3];
            for (int y = 0; y < newHeight; y++)
            {
                int ymin = bounds[y * 2];
                int ymax = bounds[y * 2 + 1];
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        long sum = 1L << (PrecisionBits - 1);
                        for (int i = 0; i < ymax; i++)
                            sum += (long)source[((ymin + i) * width + x) * 3 + c] * coefficients[y * kernelSize + i];
                        result[(y * width + x) * 3 + c] = Clip(sum);
                    }
                }
            }
            return result;
        }

        // ">> 22" exactly like Pillow's clip8 — round-half-down, not toward zero.
        private static byte Clip(long fixedPoint)
        {
            long value = fixedPoint >> PrecisionBits;
            // The clamp is needed because bicubic weights have negative lobes and can push a sum
            // outside 0..255 near sharp edges.
            return (byte)(value < 0 ? 0 : value > 255 ? 255 : value);
        }

        // Pillow Resample.c precompute_coeffs.
        private static void Coefficients(int inSize, int outSize, out int[] bounds, out int[] coefficients, out int kernelSize)
        {
            double scale = (double)inSize / outSize;
            double filterScale = Math.Max(scale, 1.0);
            double supportSize = BicubicSupport * filterScale;
            // Example: going from 1536 to 768 gives scale 2, support 4 and kernelSize 9. Going
            // from 384 to 768 gives scale 0.5, support 2 (the kernel is never narrowed) and
            // kernelSize 5.
            kernelSize = (int)Math.Ceiling(supportSize) * 2 + 1;
            bounds = new int[outSize * 2];
            coefficients = new int[outSize * kernelSize];
            double[] ww = new double[kernelSize];
            for (int x = 0; x < outSize; x++)
            {
                double center = (x + 0.5) * scale;
                // The (int) cast truncates toward zero, so a negative start is clamped to 0 below.
                // For 1536 to 768 at x = 0: center is 1.0, xmin is (int)(-2.5) = -2, clamped to 0,
                // and xmax is (int)(5.5) = 5, giving 5 taps.
                int xmin = (int)(center - supportSize + 0.5);
                if (xmin < 0) xmin = 0;
                int xmax = (int)(center + supportSize + 0.5);
                if (xmax > inSize) xmax = inSize;
                xmax -= xmin;
                double sum = 0;
                for (int i = 0; i < xmax; i++)
                {
                    // Tap distance from the center is measured at pixel centers (+0.5) and divided
                    // by filterScale, which stretches the kernel when downsampling.
                    double w = Bicubic((i + xmin - center + 0.5) / filterScale);
                    ww[i] = w;
                    sum += w;
                }
                for (int i = 0; i < xmax; i++)
                {
                    // Dividing by the sum makes the taps add up to 1, so flat areas keep their
                    // value. A zero sum leaves the raw weights.
                    double v = sum != 0 ? ww[i] / sum : ww[i];
                    // Rounds half away from zero into 22-bit fixed point; for example, a weight of
                    // 0.25 becomes 1,048,576.
                    coefficients[x * kernelSize + i] = (int)(v < 0 ? -0.5 + v * (1 << PrecisionBits) : 0.5 + v * (1 << PrecisionBits));
                }
                bounds[x * 2] = xmin;
                bounds[x * 2 + 1] = xmax;
            }
        }

        private static double Bicubic(double x)
        {
            if (x < 0) x = -x;
            // Keys cubic convolution with a = -0.5. It is 1 at distance 0, 0 at distances 1 and 2,
            // and negative between 1 and 2 (-0.0625 at 1.5).
            if (x < 1) return ((BicubicA + 2.0) * x - (BicubicA + 3.0)) * x * x + 1.0;
            if (x < 2) return (((x - 5) * x + 8) * x - 4) * BicubicA;
            return 0;
        }
    }
}
