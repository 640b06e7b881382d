using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Prinotix.Drawing
{
    // The previews of the other model formats the asset browser shows: those a file keeps as an embedded PNG.
    public static partial class Thumbnail
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        private static readonly byte[] PngEnd = { 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82 };

        /// <summary>
        /// The first PNG image the file holds (SketchUp, Revit and ArchiCAD files keep their preview so), scaled to fit
        /// the size; null when it holds none.
        /// </summary>
        public static Image ExtractPngImage(string file, Size size)
        {
            try
            {
                var data = File.ReadAllBytes(file);
                var start = IndexOf(data, PngSignature, 0);
                var end = start < 0 ? -1 : IndexOf(data, PngEnd, start);
                if (end < 0) return null;
                using (var stream = new MemoryStream(data, start, end + PngEnd.Length - start))
                using (var image = Image.FromStream(stream))
                {
                    var bounds = image.Size.GetSizedImageBounds(size);
                    return ImageUtils.ResizeImage(image, bounds.Width, bounds.Height);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>A drawing's preview: newer DWG files keep it as a PNG image.</summary>
        public static Image GetDwgImage(string file, Size size) => ExtractPngImage(file, size);

        /// <summary>A finalRender proxy's preview, where it keeps one as a PNG image.</summary>
        public static Image GetFrProxyImage(string file, Size size) => ExtractPngImage(file, size);

        /// <summary>A GrowFX plant's preview, where it keeps one as a PNG image.</summary>
        public static Image GetGfxImage(string file, Size size) => ExtractPngImage(file, size);

        /// <summary>The first frame of a Biped motion file; null where none is given (see <see cref="GetBipAnimation"/>).</summary>
        public static Image GetBipImage(string file, Size size) => GetBipAnimation(file, size).FirstOrDefault();

        /// <summary>The first frame of an RPC file; null where none is given (see <see cref="GetRPCAnimation"/>).</summary>
        public static Image GetRPCImage(string file, Size size, out int frameCount, int quality) =>
            GetRPCAnimation(file, size, quality, out frameCount).FirstOrDefault();

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (var i = from; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
