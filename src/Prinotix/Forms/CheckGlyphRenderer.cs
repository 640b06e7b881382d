using System.Drawing;

namespace Prinotix.Forms
{
    /// <summary>The check box glyph the kit's check boxes draw: its cell, in pixels.</summary>
    public static class CheckGlyphRenderer
    {
        public static Size CellSize { get; } = new Size(13, 13);
    }
}
