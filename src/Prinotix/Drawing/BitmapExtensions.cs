using System.Drawing;
using System.Drawing.Imaging;

namespace Prinotix.Drawing
{
    /// <summary>Blending of one picture into another, for the lists' hover fade.</summary>
    public static class BitmapExtensions
    {
        /// <summary>Draws <paramref name="image"/> over the bitmap with the opacity <paramref name="alpha"/> (0 to 255).</summary>
        public static void MatrixBlend(this Bitmap bitmap, Image image, byte alpha)
        {
            var matrix = new ColorMatrix { Matrix33 = alpha / 255f };
            using (var attributes = new ImageAttributes())
            using (var graphics = Graphics.FromImage(bitmap))
            {
                attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                graphics.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
        }
    }
}
