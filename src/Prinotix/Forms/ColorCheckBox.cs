/*
 * A CheckBox that draws itself: a square filled with Color on the left, with an optional
 * CheckboxBackColor fill beneath it, a dark gray frame around the square when checked, and the
 * text to its right. Hover, check and Color changes each call Invalidate, so OnPaint is the single
 * place where state becomes pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;
using System.ComponentModel;

namespace Prinotix.Forms
{
    public class ColorCheckBox : CheckBox
    {
        /// <summary>
        /// Set by the mouse enter and leave handlers and read only by OnPaint, which turns the text
        /// white while it is true.
        /// </summary>
        bool _mouseOver = false;
        /// <summary>
        /// Pixels between the square's right edge plus 1.5 and the start of the text.
        /// </summary>
        private const int TextGap = 4;

        [Category("Appearance"), DefaultValue(typeof(Color), "Empty")]
        [Description("Колір квадрата.")]
        public Color Color
        {
            get => _color;
            set
            {
                // Skips the repaint when the same color is assigned again.
                if (_color == value)
                    return;

                _color = value;
                Invalidate();
            }
        }
        private Color _color = Color.Empty;

        public Color CheckboxBackColor { get; set; } = Color.Empty;
        public int SquareSize { get; set; } = CheckGlyphRenderer.CellSize.Width;
        public ColorCheckBox()
        {
            // UserPaint hands all drawing to OnPaint, and ResizeRedraw repaints the whole control
            // whenever its size changes.
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);

            // With AutoSize off, the height stays at the font height plus 2 and the width is
            // whatever the layout gives.
            AutoSize = false;
            Height = Font.Height + 2;
            Cursor = Cursors.Hand;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // Clearing first paints the whole area, so nothing from an earlier frame, such as an
            // old checked border, is left behind.
            g.Clear(BackColor);

            g.CompositingQuality = CompositingQuality.Default;
            g.PixelOffsetMode = PixelOffsetMode.None;
            // Centers the square vertically, rounding down; for example, Height 17 and SquareSize
            // 13 give y = 2.
            int y = (Height - SquareSize) / 2;

            RectangleF squareRect = new RectangleF(2, y, SquareSize, SquareSize);

            // задній фон
            if (!CheckboxBackColor.IsEmpty)
            {
                using (SolidBrush backBrush = new SolidBrush(CheckboxBackColor))
                {
                    g.FillRectangle(backBrush, squareRect);
                }
            }

            // сам колір
            using (SolidBrush brush = new SolidBrush(Color))
            {
                // This is drawn over the background fill, so an opaque Color hides that fill
                // entirely, while Color.Empty has zero alpha and leaves it visible.
                g.FillRectangle(brush, squareRect);
            }

            squareRect.Inflate(1.5f, 1.5f);

            if (Checked)
            {
                // Відступ від лівого краю CheckBox
                Rectangle checkBoxBorder = new Rectangle(0, y - 2, SquareSize + 3, SquareSize + 3);
                // The frame starts at x 0 and y - 2 with sides SquareSize + 3, so it encloses the
                // square drawn at x 2.
                using (Pen borderPen = new Pen(Color.DarkGray, 1))
                {
                    g.DrawRectangle(borderPen, checkBoxBorder);
                }
            }

            g.SmoothingMode = SmoothingMode.Default;

            // ---------- Text ----------
            if (!string.IsNullOrEmpty(Text))
            {
                // For SquareSize 13: 2 + 13 + 1.5 + 4 = 20.5, which truncates to 20.
                int textX = (int)(2 + SquareSize + (1.5f) + TextGap);

                // The text rectangle spans the full height, so VerticalCenter aligns the text with
                // the centered square.
                Rectangle textRect = new Rectangle(textX, 0, Width - textX, Height);

                // NoPrefix draws '&' literally instead of treating it as a mnemonic marker.
                TextFormatFlags flags =
                    TextFormatFlags.NoPrefix |
                    TextFormatFlags.VerticalCenter;

                Color color = _mouseOver ? Color.White : ForeColor;

                TextRenderer.DrawText(g, Text, Font, textRect, color, flags);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _mouseOver = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _mouseOver = false;
            Invalidate();
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            // The frame depends on Checked, so the control must repaint after base raises
            // CheckedChanged.
            base.OnCheckedChanged(e);
            Invalidate();
        }
    }
}
