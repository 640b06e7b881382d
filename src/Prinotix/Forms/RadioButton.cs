/*
 * Hands all radio button drawing to the theme's ButtonRenderer and passes it whether the pointer
 * is over the control. Entering or leaving the control flips that flag and repaints, so the hover
 * look follows the mouse.
 */
using System;
using System.Windows.Forms;
using ButtonRenderer = Prinotix.Forms.VisualStyles.ButtonRenderer;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A radio button painted by the theme's ButtonRenderer.
    /// </summary>
    public class RadioButton : System.Windows.Forms.RadioButton
    {
        private bool _mouseOver;

        public RadioButton()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        }

        protected override void OnMouseEnter(EventArgs eventargs)
        {
            _mouseOver = true;
            // Without this repaint the hover state would only show at the next unrelated redraw.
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
            ButtonRenderer.RadioButtonPaint(this, _mouseOver, pevent);
        }
    }
}
