using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A status label that never grows below MinimumWidth and, when its text does not fit, shortens
    /// it with an ellipsis where AutoEllipsis says: at the start, in the middle, at the end, or in
    /// the folders of a path.
    /// </summary>
    public class ToolStripStatusLabelEx : ToolStripStatusLabel
    {
        public enum Ellipsis
        {
            None,
            Left,
            Center,
            Right,
            Path
        }

        private const string Dots = "...";
        private Ellipsis _autoEllipsis;
        private int _minimumWidth;

        [DefaultValue(Ellipsis.None)]
        public Ellipsis AutoEllipsis
        {
            get => _autoEllipsis;
            set
            {
                _autoEllipsis = value;
                Invalidate();
            }
        }

        [DefaultValue(0)]
        public int MinimumWidth
        {
            get => _minimumWidth;
            set
            {
                _minimumWidth = value;
                Owner?.PerformLayout();
            }
        }

        public override Size GetPreferredSize(Size constrainingSize)
        {
            var size = base.GetPreferredSize(constrainingSize);
            // A label that may shorten its text asks for no more than its minimum width.
            if (AutoEllipsis != Ellipsis.None && !Spring)
                size.Width = Math.Min(size.Width, Math.Max(MinimumWidth, Width));
            size.Width = Math.Max(size.Width, MinimumWidth);
            return size;
        }

        /// <summary>
        /// The bounds, inside the label, of the text as it is drawn.
        /// </summary>
        public Rectangle GetContentBounds()
        {
            var content = ContentRectangle;
            int imageWidth = Image != null && DisplayStyle != ToolStripItemDisplayStyle.Text ? Image.Width + 2 : 0;
            var text = GetShownText(content.Width - imageWidth);
            int width = Math.Min(content.Width - imageWidth, TextRenderer.MeasureText(text, Font).Width);
            int x = content.X + imageWidth;
            if (TextAlign == ContentAlignment.MiddleCenter || TextAlign == ContentAlignment.TopCenter || TextAlign == ContentAlignment.BottomCenter)
                x += (content.Width - imageWidth - width) / 2;
            else if (TextAlign == ContentAlignment.MiddleRight || TextAlign == ContentAlignment.TopRight || TextAlign == ContentAlignment.BottomRight)
                x = content.Right - width;
            return new Rectangle(x, content.Y, width, content.Height);
        }

        /// <summary>
        /// The text shortened as AutoEllipsis says so that it fits in width pixels.
        /// </summary>
        private string GetShownText(int width)
        {
            var text = Text ?? string.Empty;
            if (AutoEllipsis == Ellipsis.None || width <= 0 || TextRenderer.MeasureText(text, Font).Width <= width)
                return text;

            if (AutoEllipsis == Ellipsis.Path || AutoEllipsis == Ellipsis.Right)
            {
                var copy = string.Copy(text);
                var flags = AutoEllipsis == Ellipsis.Path ? TextFormatFlags.PathEllipsis : TextFormatFlags.EndEllipsis;
                TextRenderer.MeasureText(copy, Font, new Size(width, Height), flags | TextFormatFlags.ModifyString);
                int end = copy.IndexOf('\0');
                return end >= 0 ? copy.Substring(0, end) : copy;
            }

            // Left and Center: drop characters until the rest fits.
            for (int keep = text.Length - 1; keep > 0; keep--)
            {
                string candidate = AutoEllipsis == Ellipsis.Left
                    ? Dots + text.Substring(text.Length - keep)
                    : text.Substring(0, (keep + 1) / 2) + Dots + text.Substring(text.Length - keep / 2);
                if (TextRenderer.MeasureText(candidate, Font).Width <= width)
                    return candidate;
            }
            return Dots;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (AutoEllipsis == Ellipsis.None || Owner == null)
            {
                base.OnPaint(e);
                return;
            }
            Owner.Renderer.DrawLabelBackground(new ToolStripItemRenderEventArgs(e.Graphics, this));
            var content = ContentRectangle;
            int imageWidth = 0;
            if (Image != null && DisplayStyle != ToolStripItemDisplayStyle.Text)
            {
                e.Graphics.DrawImage(Image, content.X, content.Y + (content.Height - Image.Height) / 2, Image.Width, Image.Height);
                imageWidth = Image.Width + 2;
            }
            var bounds = GetContentBounds();
            var color = Enabled ? (IsLink ? LinkColor : ForeColor) : SystemColors.GrayText;
            TextRenderer.DrawText(e.Graphics, GetShownText(content.Width - imageWidth), Font, bounds, color,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        }
    }
}
