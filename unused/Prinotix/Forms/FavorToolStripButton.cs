/*
 * A toolbar button that paints itself: it shows OverImage while the mouse is over it, Image at
 * other times, and a disabled rendering of Image when it is disabled.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Prinotix.Forms.VisualStyles;
using Prinotix.Resources.Properties;

namespace Prinotix.Forms
{
    public sealed class FavorToolStripButton : ToolStripButton
    {
        public FavorToolStripButton()
        {
            this.Text = "添加\\删除收藏夹";
            this.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.Name = "btnFavorities";
            this.Overflow = ToolStripItemOverflow.Never;
            this.Size = new System.Drawing.Size(23, 23);
            this.ImageScaling = ToolStripItemImageScaling.None;
            this.Image = Resources.Properties.Resources.star_white;
            // The hover image is an inverted copy of the active star.
            this.OverImage = ColorTheme.InvertBitmap(Resources.Properties.Resources.star_active, true);

            // Both entering and leaving repaint the button, so OnPaint picks the image for the new
            // hover state.
            this.MouseEnter += new EventHandler(StatusBarInfoPanel_MouseEnter);
            this.MouseLeave += new EventHandler(StatusBarInfoPanel_MouseEnter);
        }
        void StatusBarInfoPanel_MouseEnter(object sender, EventArgs e)
        {
            if (this.Enabled)
                this.Invalidate();
        }
        public Image OverImage { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.Image == null) return;

            // Centres the image and shifts it 2 pixels down: a 16x16 image in a 23x23 button lands
            // at (3, 5).
            Rectangle r = new Rectangle((this.Width - this.Image.Width) / 2, (this.Height - this.Image.Height) / 2 + 2, this.Image.Width, this.Image.Height);
            // The mouse is taken in the parent's coordinates because Bounds is measured there.
            Point p = this.Parent.PointToClient(MousePosition);
            if (this.Enabled && this.Bounds.Contains(p))
            {
                e.Graphics.DrawImage(this.OverImage, r);
            }
            else if (this.Enabled)
            {
                e.Graphics.DrawImage(this.Image, r);
            }
            else
            {
                VisualStyles.ButtonRenderer.DrawImageDisabled(e.Graphics, this.Image, r.X, r.Y);
            }
        }
    }
}
