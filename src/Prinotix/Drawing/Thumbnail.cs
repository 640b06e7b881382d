using System;
using System.Collections.Generic;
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
    public static partial class Thumbnail
    {
        /// <summary>EXIF ImageDescription, where <see cref="BitmapInfo.GetBitmapInfo(Image)"/> reads its record.</summary>
        private const int ImageDescriptionTag = 270;

        /// <summary>The Substance renderer the previews of .sbsar files are made with.</summary>
        public static string SbsRenderPath { get; set; } = string.Empty;

        /// <summary>Reads an image without keeping the file open; the formats only FreeImage reads through FreeImage.</summary>
        public static Image FromFile(string file)
        {
            if (Formats.IsFreeImageFormat(file))
            {
                using (var picture = new FreeImageAPI.FreeImageBitmap(file, true))
                    return picture.ToBitmap();
            }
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

        /// <summary>
        /// The preview a scene file keeps in its summary information (a DIB clipboard thumbnail),
        /// scaled to fit the size; null when the file has none.
        /// </summary>
        public static Bitmap GetMaxImage(string file, Size size)
        {
            try
            {
                using (var compoundFile = AssetData.MaxStreamData.GetCompoundFile(file))
                {
                    var stream = compoundFile == null ? null : AssetData.MaxStreamData.GetSummaryInformationStream(compoundFile.RootStorage, "\u0005SummaryInformation");
                    var data = stream?.GetData();
                    if (data == null || !NPOI.HPSF.PropertySet.IsPropertySetStream(data, 0, data.Length))
                        return null;

                    var thumbnail = new NPOI.HPSF.SummaryInformation(new NPOI.HPSF.PropertySet(data)).Thumbnail;
                    const int clipboardHeader = 8, dibFormat = 8;
                    if (thumbnail == null || thumbnail.Length <= clipboardHeader + 40 || BitConverter.ToInt32(thumbnail, 4) != dibFormat)
                        return null;

                    // A packed DIB: add the file header that a BMP stream starts with.
                    var headerSize = BitConverter.ToInt32(thumbnail, clipboardHeader);
                    var colors = BitConverter.ToInt16(thumbnail, clipboardHeader + 14) <= 8 ? (1 << BitConverter.ToInt16(thumbnail, clipboardHeader + 14)) * 4 : 0;
                    var dibLength = thumbnail.Length - clipboardHeader;
                    using (var bmp = new MemoryStream())
                    {
                        bmp.Write(new byte[] { (byte)'B', (byte)'M' }, 0, 2);
                        bmp.Write(BitConverter.GetBytes(14 + dibLength), 0, 4);
                        bmp.Write(new byte[4], 0, 4);
                        bmp.Write(BitConverter.GetBytes(14 + headerSize + colors), 0, 4);
                        bmp.Write(thumbnail, clipboardHeader, dibLength);
                        bmp.Position = 0;
                        using (var image = Image.FromStream(bmp))
                            return ImageUtils.ResizeImage(image, image.Size.GetSizedImageBounds(size).Width, image.Size.GetSizedImageBounds(size).Height);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Frames of an RPC (ArchVision) file. Its proprietary content has no reader here, so no
        /// frame is given.
        /// </summary>
        public static List<Image> GetRPCAnimation(string file, Size size, int quality, out int frameCount)
        {
            frameCount = 0;
            return new List<Image>();
        }

        /// <summary>
        /// Frames of a Biped motion file, which only the host's character animation plays; no frame
        /// is given here.
        /// </summary>
        public static List<Image> GetBipAnimation(string file, Size size)
        {
            return new List<Image>();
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
