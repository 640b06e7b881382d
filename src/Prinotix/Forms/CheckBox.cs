using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ButtonRenderer = Prinotix.Forms.VisualStyles.ButtonRenderer;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A check box painted by the theme's ButtonRenderer: the theme's box and check mark, or a toggle
    /// button when Appearance is Button.
    /// </summary>
    public class CheckBox : System.Windows.Forms.CheckBox
    {
        private bool _mouseOver;

        public CheckBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            // Makes the box images at the screen's size before the first paint.
            ColorTheme.GetCheckBoxSize();
        }

        /// <summary>
        /// Border colour while the mouse is over a flat check box; Empty keeps the normal border.
        /// </summary>
        [DefaultValue(typeof(Color), "")]
        public Color BorderHoverColor { get; set; } = Color.Empty;

        protected override void OnMouseEnter(EventArgs eventargs)
        {
            _mouseOver = true;
            Invalidate();
            base.OnMouseEnter(eventargs);
        }

        protected override void OnMouseLeave(EventArgs eventargs)
        {
            _mouseOver = false;
            Invalidate();
            base.OnMouseLeave(eventargs);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            ButtonRenderer.CheckBoxButtonPaint(this, _mouseOver, pevent);
        }
    }
}
