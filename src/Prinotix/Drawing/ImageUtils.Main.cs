using System.Drawing;

namespace Prinotix.Drawing
{
    public static partial class ImageUtils
    {
        /// <summary>
        /// Moves every pixel's colour towards <paramref name="color"/> by <paramref name="amount"/>
        /// (0 keeps it, 1 paints it), keeping its alpha; 0.2 with black darkens by a fifth. With
        /// <paramref name="copy"/> the source stays as it is and a mixed copy is returned.
        /// </summary>
        public static Image MixColor(this Image image, Color color, float amount, bool copy = false)
            => MapPixels(image, copy, (a, r, g, b) => Color.FromArgb(a, Mix(r, color.R, amount), Mix(g, color.G, amount), Mix(b, color.B, amount)));

        private static int Mix(int value, int target, float amount) => (int)(value + (target - value) * amount + 0.5f);
    }
}
