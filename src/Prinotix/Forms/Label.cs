/*
 * Draws the whole label itself with TextRenderer. The fill, image, text, optional underline,
 * drop-down arrow and border are painted in that order, so later parts draw over earlier ones.
 * Mouse enter and leave set a flag that OnPaint reads to choose the hover text and border colours.
 * The text is drawn with FormatFlags plus flags derived from TextAlign, UseMnemonic and
 * AutoEllipsis, and those same flags position the underline.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A label drawn with TextRenderer and FormatFlags, with optional border and hover colours, a
    /// drop-down arrow, and an underline under a part of its text (used for link-like labels).
    /// </summary>
    public class Label : System.Windows.Forms.Label
    {
        private const int ArrowWidth = 9;

        private bool _mouseOver;
        private bool _underline;
        private bool _drawDropDownArrow;
        /// <summary>
        /// WordBreak by default, so long text wraps onto several lines.
        /// </summary>
        private TextFormatFlags _formatFlags = TextFormatFlags.WordBreak;

        public Label()
        {
            // With UserPaint, OnPaint below draws everything and the base label paints no text.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        [DefaultValue(typeof(Color), "")]
        public Color BorderColor { get; set; } = Color.Empty;

        [DefaultValue(typeof(Color), "")]
        public Color BorderHoverColor { get; set; } = Color.Empty;

        /// <summary>
        /// Text colour while the mouse is over the label; Empty keeps ForeColor.
        /// </summary>
        [DefaultValue(typeof(Color), "")]
        public Color ForeHoverColor { get; set; } = Color.Empty;

        /// <summary>
        /// Draws a small down arrow at the right, as on a drop-down button.
        /// </summary>
        [DefaultValue(false)]
        public bool DrawDropDownArrow
        {
            get => _drawDropDownArrow;
            set
            {
                _drawDropDownArrow = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Flags the text is drawn with; the vertical and horizontal alignment come from TextAlign.
        /// </summary>
        public TextFormatFlags FormatFlags
        {
            get => _formatFlags;
            set
            {
                _formatFlags = value;
                Invalidate();
            }
        }

        [DefaultValue(false)]
        public bool Underline
        {
            get => _underline;
            set
            {
                _underline = value;
                Invalidate();
            }
        }

        /// <summary>
        /// First character of the underlined part.
        /// </summary>
        [DefaultValue(0)]
        public int UnderlineStartIndex { get; set; }

        /// <summary>
        /// Number of underlined characters; 0 or less underlines the text to its end.
        /// </summary>
        [DefaultValue(0)]
        public int UnderlineLength { get; set; }

        /// <summary>
        /// Distance in pixels of the underline from the bottom of the text line.
        /// </summary>
        [DefaultValue(0f)]
        public float UnderlineOffset { get; set; }

        protected override void OnMouseEnter(EventArgs e)
        {
            // The flag is read by OnPaint to pick the hover colours, and Invalidate repaints with
            // them.
            _mouseOver = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _mouseOver = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            var size = base.GetPreferredSize(proposedSize);
            if (DrawDropDownArrow)
                size.Width += ArrowWidth + 4;
            return size;
        }

        private TextFormatFlags GetTextFlags()
        {
            var flags = FormatFlags;
            // TopLeft needs no case because Left and Top are the zero values of TextFormatFlags.
            switch (TextAlign)
            {
                case ContentAlignment.TopCenter: flags |= TextFormatFlags.HorizontalCenter; break;
                case ContentAlignment.TopRight: flags |= TextFormatFlags.Right; break;
                case ContentAlignment.MiddleLeft: flags |= TextFormatFlags.VerticalCenter; break;
                case ContentAlignment.MiddleCenter: flags |= TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter; break;
                case ContentAlignment.MiddleRight: flags |= TextFormatFlags.Right | TextFormatFlags.VerticalCenter; break;
                case ContentAlignment.BottomLeft: flags |= TextFormatFlags.Bottom; break;
                case ContentAlignment.BottomCenter: flags |= TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter; break;
                case ContentAlignment.BottomRight: flags |= TextFormatFlags.Bottom | TextFormatFlags.Right; break;
            }
            // Without NoPrefix an ampersand would be hidden and underline the next character.
            if (!UseMnemonic)
                flags |= TextFormatFlags.NoPrefix;
            if (AutoEllipsis)
                flags |= TextFormatFlags.EndEllipsis;
            return flags;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            // An opaque colour is cleared directly; a partly transparent one is left to the base
            // background painting.
            if (BackColor.A == 255)
                g.Clear(BackColor);
            else
                base.OnPaintBackground(e);

            if (Image != null)
                g.DrawImage(Image, GetImageBounds());

            Color color;
            if (!Enabled)
                color = ColorTheme.GetDisabledColor(ForeColor, BackColor);
            else if (_mouseOver && !ForeHoverColor.IsEmpty)
                color = ForeHoverColor;
            else
                color = ForeColor;

            // The text area is the client area minus Padding, narrowed further when the arrow is
            // shown.
            var bounds = new Rectangle(Padding.Left, Padding.Top, Width - Padding.Horizontal, Height - Padding.Vertical);
            if (DrawDropDownArrow)
                bounds.Width -= ArrowWidth + 4;

            var flags = GetTextFlags();
            TextRenderer.DrawText(g, Text, Font, bounds, color, flags);

            if (Underline && !string.IsNullOrEmpty(Text))
                DrawUnderline(g, bounds, flags, color);

            if (DrawDropDownArrow)
            {
                // The arrow is a triangle 9 px wide ending 2 px inside the right padding. With
                // Width 100 and Padding.Right 0, x is 89 and the points are (89,y), (98,y) and
                // (93,y+5).
                int x = Width - Padding.Right - ArrowWidth - 2;
                int y = Height / 2 - 2;
                using (var brush = new SolidBrush(color))
                    g.FillPolygon(brush, new[] { new Point(x, y), new Point(x + ArrowWidth, y), new Point(x + ArrowWidth / 2, y + ArrowWidth / 2 + 1) });
            }

            // The hover border is used only when one is set; an empty result draws no border.
            var border = _mouseOver && !BorderHoverColor.IsEmpty ? BorderHoverColor : BorderColor;
            if (!border.IsEmpty)
            {
                using (var pen = new Pen(border))
                    g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }

        private Rectangle GetImageBounds()
        {
            var size = Image.Size;
            // Starts centred in both directions, then the two switches move the image to an edge
            // for left, right, top or bottom alignments.
            int x = (Width - size.Width) / 2, y = (Height - size.Height) / 2;
            switch (ImageAlign)
            {
                case ContentAlignment.TopLeft: case ContentAlignment.MiddleLeft: case ContentAlignment.BottomLeft: x = 0; break;
                case ContentAlignment.TopRight: case ContentAlignment.MiddleRight: case ContentAlignment.BottomRight: x = Width - size.Width; break;
            }
            switch (ImageAlign)
            {
                case ContentAlignment.TopLeft: case ContentAlignment.TopCenter: case ContentAlignment.TopRight: y = 0; break;
                case ContentAlignment.BottomLeft: case ContentAlignment.BottomCenter: case ContentAlignment.BottomRight: y = Height - size.Height; break;
            }
            return new Rectangle(new Point(x, y), size);
        }

        /// <summary>
        /// Underlines the chosen part of the text line that holds the start, measured in the label's font.
        /// </summary>
        private void DrawUnderline(Graphics g, Rectangle bounds, TextFormatFlags flags, Color color)
        {
            var text = Text;
            // The start is clamped into the text. Length 0 or less runs to the end, so for "Open
            // file" with start 5 the underline covers "file".
            int start = Math.Max(0, Math.Min(UnderlineStartIndex, text.Length));
            int length = UnderlineLength > 0 ? Math.Min(UnderlineLength, text.Length - start) : text.Length - start;
            if (length <= 0)
                return;

            // Measuring on a single line without padding gives the width of each bare substring.
            var measureFlags = (flags | TextFormatFlags.NoPadding | TextFormatFlags.SingleLine) & ~TextFormatFlags.WordBreak;
            var full = TextRenderer.MeasureText(g, text, Font, bounds.Size, flags);
            // Finds the start of the line holding the underline and its index. For "ab\ncd" with
            // start 4, lineStart is 3, line is 1, and the prefix measures "c".
            int lineStart = start == 0 ? 0 : text.LastIndexOf('\n', start - 1) + 1;
            int line = text.Substring(0, lineStart).Split('\n').Length - 1;
            int prefix = start == lineStart ? 0 : TextRenderer.MeasureText(g, text.Substring(lineStart, start - lineStart), Font, Size.Empty, measureFlags).Width;
            int width = TextRenderer.MeasureText(g, text.Substring(start, length), Font, Size.Empty, measureFlags).Width;

            // The horizontal shift for centred or right-aligned text uses the width of the whole
            // measured text block.
            int left = bounds.Left;
            if ((flags & TextFormatFlags.HorizontalCenter) != 0)
                left += (bounds.Width - Math.Min(full.Width, bounds.Width)) / 2;
            else if ((flags & TextFormatFlags.Right) != 0)
                left += bounds.Width - Math.Min(full.Width, bounds.Width);

            // A two-letter sample gives the height of one text line.
            int lineHeight = TextRenderer.MeasureText(g, "Ag", Font, Size.Empty, measureFlags).Height;
            int top = bounds.Top;
            if ((flags & TextFormatFlags.VerticalCenter) != 0)
                top += (bounds.Height - Math.Min(full.Height, bounds.Height)) / 2;
            else if ((flags & TextFormatFlags.Bottom) != 0)
                top += bounds.Height - Math.Min(full.Height, bounds.Height);

            // The underline sits at the bottom of its line, 2 px up, moved by UnderlineOffset. It
            // begins 2 px after the prefix.
            float y = top + lineHeight * (line + 1) - 2 + UnderlineOffset;
            using (var pen = new Pen(color))
                g.DrawLine(pen, left + prefix + 2, y, left + prefix + width, y);
        }
    }
}
