using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Prinotix.Drawing
{
    /// <summary>
    /// Thumbnails of image files: read, scaled to a size, tagged with a description and saved.
    /// </summary>
    public static class Thumbnail
    {
        /// <summary>EXIF ImageDescription, where <see cref="BitmapInfo.GetBitmapInfo(Image)"/> reads its record.</summary>
        private const int ImageDescriptionTag = 270;

        /// <summary>The Substance renderer the previews of .sbsar files are made with.</summary>
        public static string SbsRenderPath { get; set; } = string.Empty;

        /// <summary>The formats the previews can show; the same tests as <see cref="Prinotix.Formats"/>.</summary>
        public static class Formats
        {
            public static bool IsDotnetImageFormat(string file) => Prinotix.Formats.IsDotnetImageFormat(file);

            public static bool IsFreeImageFormat(string file) => Prinotix.Formats.IsFreeImageFormat(file);

            public static bool IsMediaFormat(string file) => Prinotix.Formats.IsMediaFormat(file);
        }

        /// <summary>Reads an image without keeping the file open.</summary>
        public static Image FromFile(string file)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(file)))
            using (var image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }

        /// <summary>
        /// The image of a file scaled to fit a square of <paramref name="size"/> pixels, drawn with
        /// the attributes when given; the fallback when the file cannot be read.
        /// </summary>
        public static Image ThumbnailFromFile(string file, Image fallback, ImageAttributes attributes, int size)
        {
            if (string.IsNullOrWhiteSpace(file) || !File.Exists(file) || size < 1)
                return fallback;

            Image image;
            try
            {
                image = FromFile(file);
            }
            catch (Exception)
            {
                return fallback;
            }

            using (image)
            {
                var bounds = image.Size.GetSizedImageBounds(new Size(size, size));
                var thumb = new Bitmap(Math.Max(1, bounds.Width), Math.Max(1, bounds.Height), PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(thumb))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(image, new Rectangle(Point.Empty, thumb.Size), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                }

                return thumb;
            }
        }

        /// <summary>Writes the text into the image's description tag.</summary>
        public static void SetPropertyItem(this Image image, string text)
        {
            if (image == null)
                return;

            var item = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
            var value = Encoding.ASCII.GetBytes((text ?? string.Empty) + "\0");
            item.Id = ImageDescriptionTag;
            item.Type = 2;
            item.Len = value.Length;
            item.Value = value;
            image.SetPropertyItem(item);
        }

        /// <summary>Saves the image in the format its extension names (PNG otherwise), making the folder.</summary>
        public static void SaveThumbnail(this Image image, string file)
        {
            if (image == null || string.IsNullOrWhiteSpace(file))
                return;

            var directory = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    image.Save(file, ImageFormat.Jpeg);
                    break;
                case ".bmp":
                    image.Save(file, ImageFormat.Bmp);
                    break;
                default:
                    image.Save(file, ImageFormat.Png);
                    break;
            }
        }
    }
}
