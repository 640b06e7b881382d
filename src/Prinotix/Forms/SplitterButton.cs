/*
 * A check box restyled as a flat, borderless toggle bar that paints itself entirely. The mouse
 * enter and leave handlers keep the hover flag that picks the background colour, and Checked picks
 * which way the arrow points.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A toggle bar that opens and closes a panel: its text beside an arrow that points down while
    /// the panel is open (Checked) and right while it is closed.
    /// </summary>
    public class SplitterButton : CheckBox
    {
        private bool _mouseOver;

        public SplitterButton()
        {
            Appearance = Appearance.Button;
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            TextAlign = ContentAlignment.MiddleLeft;
        }

        protected override void OnMouseEnter(EventArgs eventargs)
        {
            _mouseOver = true;
            base.OnMouseEnter(eventargs);
        }

        protected override void OnMouseLeave(EventArgs eventargs)
        {
            _mouseOver = false;
            base.OnMouseLeave(eventargs);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            var g = pevent.Graphics;
            // The base paint is not called, so the background, arrow and text all come from here.
            // The hover colour is used only while the control is enabled.
            g.Clear(_mouseOver && Enabled ? ColorTheme.GetButtonMouseOverColor(BackColor) : BackColor);
            var color = Enabled ? ForeColor : ColorTheme.GetDisabledColor(ForeColor, BackColor);
            int size = 4, cx = 8, cy = Height / 2;
            // With size 4 and cx 8, a checked box gets (4, cy-2), (12, cy-2), (8, cy+3), a
            // triangle pointing down. An unchecked box gets (6, cy-4), (6, cy+4), (11, cy), a
            // triangle pointing right.
            var arrow = Checked
                ? new[] { new Point(cx - size, cy - size / 2), new Point(cx + size, cy - size / 2), new Point(cx, cy + size / 2 + 1) }
                : new[] { new Point(cx - size / 2, cy - size), new Point(cx - size / 2, cy + size), new Point(cx + size / 2 + 1, cy) };
            using (var brush = new SolidBrush(color))
                g.FillPolygon(brush, arrow);
            // The text starts at cx + size + 6 = 18 pixels, clear of the arrow. Its width shrinks
            // by the same 18, so EndEllipsis cuts it at the right edge.
            TextRenderer.DrawText(g, Text, Font, new Rectangle(cx + size + 6, 0, Width - cx - size - 6, Height), color,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }
}
