/*
 * Replaces the system track bar's drawing and mouse handling with its own flat look. The groove,
 * the filled part and an 8-pixel thumb are painted from Value, Minimum and Maximum. A left press
 * or drag maps the pointer's position to a value through SetValue and then raises Scroll.
 * Horizontal bars grow to the right; vertical bars grow upward from the bottom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A flat track bar: a thin groove in the theme's border colour, the covered part and the thumb
    /// in the accent colour.
    /// </summary>
    public class TrackBar : System.Windows.Forms.TrackBar
    {
        private const int ThumbWidth = 8;

        public TrackBar()
        {
            // UserPaint hands all drawing to OnPaint, and double buffering keeps the repaint on
            // every drag step from flickering.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Sets Value, brought within Minimum and Maximum.
        /// </summary>
        public void SetValue(int value)
        {
            // For example, with Minimum 0 and Maximum 10, SetValue(15) stores 10 and SetValue(-3)
            // stores 0.
            Value = Math.Max(Minimum, Math.Min(Maximum, value));
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            // The painted thumb depends only on Value, so each change needs a repaint.
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
                SetValueFromPoint(e.Location);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left)
                SetValueFromPoint(e.Location);
        }

        private void SetValueFromPoint(Point point)
        {
            // The thumb's centre travels over the bar's length less one thumb width. With no room
            // for it, clicks are ignored.
            int length = (Orientation == Orientation.Horizontal ? Width : Height) - ThumbWidth;
            if (length <= 0)
                return;
            // Vertical positions are measured up from the bottom edge, so the bottom maps to
            // Minimum.
            int position = Orientation == Orientation.Horizontal ? point.X : Height - point.Y;
            // For example, with Width 108 the length is 100. X = 54 gives (54 - 4) / 100 = 0.5,
            // which with Minimum 0 and Maximum 10 rounds to 5. Points beyond either end clamp to 0
            // or 1.
            double ratio = Math.Max(0, Math.Min(1, (position - ThumbWidth / 2.0) / length));
            SetValue(Minimum + (int)Math.Round(ratio * (Maximum - Minimum)));
            OnScroll(EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            // At least 1, so a bar whose Minimum equals its Maximum does not divide by zero.
            int range = Math.Max(1, Maximum - Minimum);
            bool horizontal = Orientation == Orientation.Horizontal;
            int length = (horizontal ? Width : Height) - ThumbWidth;
            // The multiplication is done in long so that large ranges cannot overflow. For
            // example, length 100 with Value 5 of 0..10 gives offset 50.
            int offset = (int)((long)length * (Value - Minimum) / range);
            var accent = Enabled ? ThemeColors.AccentColor : ColorTheme.GetDisabledColor(ThemeColors.AccentColor, BackColor);
            using (var groove = new SolidBrush(ColorTheme.GetBorderColor(BackColor)))
            using (var done = new SolidBrush(accent))
            {
                if (horizontal)
                {
                    int y = Height / 2 - 1;
                    // The 3-pixel groove starts half a thumb in, so a thumb drawn at offset is
                    // centred on the groove point offset + 4.
                    e.Graphics.FillRectangle(groove, ThumbWidth / 2, y, length, 3);
                    e.Graphics.FillRectangle(done, ThumbWidth / 2, y, offset, 3);
                    e.Graphics.FillRectangle(done, offset, 2, ThumbWidth, Height - 4);
                }
                else
                {
                    int x = Width / 2 - 1;
                    e.Graphics.FillRectangle(groove, x, ThumbWidth / 2, 3, length);
                    // The filled part grows up from the groove's lower end, half a thumb above the
                    // bottom.
                    e.Graphics.FillRectangle(done, x, Height - ThumbWidth / 2 - offset, 3, offset);
                    e.Graphics.FillRectangle(done, 2, Height - ThumbWidth - offset, Width - 4, ThumbWidth);
                }
            }
        }
    }
}
