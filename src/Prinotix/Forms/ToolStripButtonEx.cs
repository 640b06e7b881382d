using System;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A tool strip button that shows CheckedImage while checked and HoverImage while the mouse is
    /// over it.
    /// </summary>
    public class ToolStripButtonEx : ToolStripButton
    {
        private bool _painting;
        private bool _mouseOver;

        public Image CheckedImage { get; set; }

        public Image HoverImage { get; set; }

        /// <summary>
        /// While painting, the image for the button's state; otherwise the image that was set.
        /// </summary>
        public override Image Image
        {
            get
            {
                if (_painting)
                {
                    if (_mouseOver && HoverImage != null)
                        return HoverImage;
                    if (Checked && CheckedImage != null)
                        return CheckedImage;
                }
                return base.Image;
            }
            set => base.Image = value;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _mouseOver = true;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _mouseOver = false;
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            _painting = true;
            try
            {
                base.OnPaint(e);
            }
            finally
            {
                _painting = false;
            }
        }
    }
}
