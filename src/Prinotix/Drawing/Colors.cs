using System;
using System.Drawing;

namespace Prinotix.Drawing
{
    /// <summary>
    /// Colour arithmetic shared by the themed controls: lighten or darken by an offset, and mix two colours.
    /// </summary>
    public static class Colors
    {
        /// <summary>
        /// Adds offset to each of R, G and B, clamped to 0..255; alpha is kept.
        /// </summary>
        public static Color GetOffsetColor(this Color color, int offset)
        {
            return Color.FromArgb(color.A, Clamp(color.R + offset), Clamp(color.G + offset), Clamp(color.B + offset));
        }

        /// <summary>
        /// Blends color toward other: amount 0 gives color, 1 gives other.
        /// </summary>
        public static Color Mix(this Color color, Color other, float amount)
        {
            amount = Math.Max(0f, Math.Min(1f, amount));
            int Blend(int a, int b) => Clamp((int)Math.Round(a + (b - a) * amount));
            return Color.FromArgb(Blend(color.A, other.A), Blend(color.R, other.R), Blend(color.G, other.G), Blend(color.B, other.B));
        }

        private static int Clamp(int value) => value < 0 ? 0 : value > 255 ? 255 : value;
    }
}
