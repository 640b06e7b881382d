/*
 * Paints the group box itself instead of using the system look. It clears to BackColor, measures
 * the caption on one line, and draws a one-pixel frame whose top edge sits at half the caption
 * height. With a caption, the top edge is split to leave a gap where the text is drawn from x=7.
 * Without one, the frame is a plain rectangle. BorderColor replaces the theme colour when set, and
 * setting it repaints.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A group box with a flat one-pixel frame in the theme's group border colour, or in BorderColor
    /// when one is set.
    /// </summary>
    public class GroupBox : System.Windows.Forms.GroupBox
    {
        private Color _borderColor = Color.Empty;

        public GroupBox()
        {
            // UserPaint hands all drawing to OnPaint below, and ResizeRedraw repaints the frame
            // whenever the size changes.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        [DefaultValue(typeof(Color), "")]
        public Color BorderColor
        {
            get => _borderColor;
            set
            {
                _borderColor = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            var flags = TextFormatFlags.Left | TextFormatFlags.Top | TextFormatFlags.SingleLine;
            var textSize = string.IsNullOrEmpty(Text) ? Size.Empty : TextRenderer.MeasureText(e.Graphics, Text, Font, Size, flags);
            // The top edge runs through the middle of the caption; for a caption 16 px high, top
            // is 8.
            int top = textSize.Height / 2;

            var color = BorderColor.IsEmpty ? ThemeColors.GroupBorderColor : BorderColor;
            using (var pen = new Pen(color))
            {
                var frame = new Rectangle(0, top, Width - 1, Height - top - 1);
                if (textSize.Width > 0)
                {
                    // The frame's top line leaves a gap for the caption.
                    e.Graphics.DrawLine(pen, frame.Left, frame.Top, 6, frame.Top);
                    // The gap spans x=6 to 8+width while the caption is drawn from 7 to 7+width,
                    // leaving one pixel of space on each side of the text.
                    e.Graphics.DrawLine(pen, 8 + textSize.Width, frame.Top, frame.Right, frame.Top);
                    e.Graphics.DrawLine(pen, frame.Left, frame.Top, frame.Left, frame.Bottom);
                    e.Graphics.DrawLine(pen, frame.Left, frame.Bottom, frame.Right, frame.Bottom);
                    e.Graphics.DrawLine(pen, frame.Right, frame.Top, frame.Right, frame.Bottom);
                }
                else
                {
                    e.Graphics.DrawRectangle(pen, frame);
                }
            }

            if (textSize.Width > 0)
            {
                // A disabled box draws its caption in a colour derived from ForeColor and
                // BackColor.
                var foreColor = Enabled ? ForeColor : ColorTheme.GetDisabledColor(ForeColor, BackColor);
                TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(7, 0, textSize.Width, textSize.Height), foreColor, flags);
            }
        }
    }
}
