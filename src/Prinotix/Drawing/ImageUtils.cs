using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Drawing
{
    /// <summary>
    /// Image tinting, cropping and sizing for icons and previews, and the screen's DPI.
    /// </summary>
    public static partial class ImageUtils
    {
        /// <summary>
        /// Paints every pixel in <paramref name="color"/>, keeping its alpha. With
        /// <paramref name="copy"/> the source stays as it is and a tinted copy is returned.
        /// </summary>
        public static Image ChangeColor(Image image, Color color, bool copy = false)
            => MapPixels(image, copy, (a, r, g, b) => Color.FromArgb(a, color.R, color.G, color.B));

        /// <summary>
        /// Tints toward <paramref name="color"/> while keeping each pixel's lightness, so shading
        /// stays visible.
        /// </summary>
        public static Image ChangeColorPreserveTone(Image image, Color color, bool copy = false)
            => MapPixels(image, copy, (a, r, g, b) =>
            {
                float tone = (0.299f * r + 0.587f * g + 0.114f * b) / 255f;
                return Color.FromArgb(a, (int)(color.R * tone), (int)(color.G * tone), (int)(color.B * tone));
            });

        /// <summary>
        /// Scales saturation and brightness of the image in place.
        /// </summary>
        public static void ChangeSaturationBrightness(Image image, float saturation, float brightness)
            => MapPixels(image, false, (a, r, g, b) =>
            {
                float gray = 0.299f * r + 0.587f * g + 0.114f * b;
                Func<int, int> adjust = c => Clamp((gray + (c - gray) * saturation) * brightness);
                return Color.FromArgb(a, adjust(r), adjust(g), adjust(b));
            });

        /// <summary>
        /// Inverts the colours of the image in place, keeping alpha.
        /// </summary>
        public static void Invert(Image image)
            => MapPixels(image, false, (a, r, g, b) => Color.FromArgb(a, 255 - r, 255 - g, 255 - b));

        public static Bitmap CropEdges(Image image, int edge) => CropEdges(image, edge, edge, edge, edge);

        /// <summary>
        /// A copy without the given number of pixels on each side.
        /// </summary>
        public static Bitmap CropEdges(Image image, int left, int top, int right, int bottom)
        {
            int width = Math.Max(image.Width - left - right, 1);
            int height = Math.Max(image.Height - top - bottom, 1);
            var result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(result))
                graphics.DrawImage(image, new Rectangle(0, 0, width, height), new Rectangle(left, top, width, height), GraphicsUnit.Pixel);
            return result;
        }

        public static Bitmap ResizeImage(Image image, int width, int height)
        {
            var result = new Bitmap(Math.Max(width, 1), Math.Max(height, 1), PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.DrawImage(image, 0, 0, result.Width, result.Height);
            }

            return result;
        }

        public static Icon BitmapToIcon(Image image)
        {
            if (image == null)
                return null;

            using (var bitmap = new Bitmap(image))
                return Icon.FromHandle(bitmap.GetHicon());
        }

        /// <summary>
        /// The image's property (EXIF tag) of that id, or null when it has none.
        /// </summary>
        public static PropertyItem GetPropertyItem(Image image, int id)
            => image != null && image.PropertyIdList.Contains(id) ? image.GetPropertyItem(id) : null;

        /// <summary>
        /// The size that fits <paramref name="bounds"/> with the original's proportions; a smaller
        /// original keeps its size unless <paramref name="enlarge"/> is set.
        /// </summary>
        public static Size GetSizedImageBounds(this Size original, Size bounds, bool enlarge = false)
        {
            if (original.Width <= 0 || original.Height <= 0)
                return Size.Empty;

            if (!enlarge && original.Width <= bounds.Width && original.Height <= bounds.Height)
                return original;

            double scale = Math.Min((double)bounds.Width / original.Width, (double)bounds.Height / original.Height);
            return new Size(Math.Max((int)Math.Round(original.Width * scale), 1), Math.Max((int)Math.Round(original.Height * scale), 1));
        }

        public static float GetCurrentDpiX()
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                return graphics.DpiX;
        }

        /// <summary>
        /// The screen's DPI against the 96 of 100 % scaling.
        /// </summary>
        public static float GetDpiScaleFactor() => GetCurrentDpiX() / 96f;

        private static int Clamp(float value) => (int)Math.Max(0, Math.Min(255, value));

        private static Image MapPixels(Image image, bool copy, Func<int, int, int, int, Color> map)
        {
            if (image == null)
                return null;

            Bitmap target = copy || !(image is Bitmap) ? new Bitmap(image) : (Bitmap)image;
            var rect = new Rectangle(0, 0, target.Width, target.Height);
            if (target.PixelFormat != PixelFormat.Format32bppArgb)
            {
                var converted = target.Clone(rect, PixelFormat.Format32bppArgb);
                if (!ReferenceEquals(target, image)) target.Dispose();
                target = converted;
            }

            var data = target.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                var pixels = new int[data.Stride / 4 * data.Height];
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                for (int i = 0; i < pixels.Length; i++)
                {
                    var pixel = Color.FromArgb(pixels[i]);
                    if (pixel.A != 0)
                        pixels[i] = map(pixel.A, pixel.R, pixel.G, pixel.B).ToArgb();
                }

                System.Runtime.InteropServices.Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            }
            finally
            {
                target.UnlockBits(data);
            }

            // An in-place change of a non-32-bit bitmap is drawn back onto the caller's image.
            if (!copy && !ReferenceEquals(target, image))
            {
                using (var graphics = Graphics.FromImage(image))
                {
                    graphics.CompositingMode = CompositingMode.SourceCopy;
                    graphics.DrawImage(target, 0, 0, image.Width, image.Height);
                }

                target.Dispose();
                return image;
            }

            return target;
        }
    }
}
