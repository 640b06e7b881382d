/*
 * Paints a panel in one solid colour inside a dark one-pixel border; setting Color repaints it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls
{
    /// <summary>A framed box filled with a colour (the IES panel's light colour of the chosen temperature).</summary>
    public class PanelColorBox : Panel
    {
        private Color _color = Color.White;

        public PanelColorBox()
        {
            // Double buffering keeps the fill-then-border repaint from flickering.
            DoubleBuffered = true;
        }

        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                // Invalidate shows the new colour at once rather than at the next repaint.
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var brush = new SolidBrush(_color))
                e.Graphics.FillRectangle(brush, ClientRectangle);
            // The border is drawn after the fill so that it stays visible on top.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }
    }
}
