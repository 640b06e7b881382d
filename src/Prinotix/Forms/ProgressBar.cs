/*
 * Paints its own progress bar. It clears to the theme's text-box colour for BackColor, fills a
 * share of the inner area with the accent colour, and draws a one-pixel border on top.
 */
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A flat progress bar: the theme's accent colour over the text box colour, with a thin border.
    /// </summary>
    public class ProgressBar : System.Windows.Forms.ProgressBar
    {
        public ProgressBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var back = ColorTheme.GetTextBoxColor(BackColor);
            e.Graphics.Clear(back);
            int range = Maximum - Minimum;
            if (range > 0)
            {
                // The range check above avoids dividing by zero, and the long cast keeps width
                // times progress from overflowing int. For example, Width 102, Minimum 0, Maximum
                // 200 and Value 50 give 100*50/200 = 25 pixels.
                int width = (int)((long)(Width - 2) * (Value - Minimum) / range);
                using (var brush = new SolidBrush(ThemeColors.AccentColor))
                    e.Graphics.FillRectangle(brush, 1, 1, width, Height - 2);
            }
            using (var pen = new Pen(ColorTheme.GetBorderColor(BackColor)))
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }
    }
}
