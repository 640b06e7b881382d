using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ButtonRenderer = Prinotix.Forms.VisualStyles.ButtonRenderer;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A flat button painted by the theme's ButtonRenderer: hover shade, theme border and disabled
    /// look, with an optional text colour while the mouse is over it.
    /// </summary>
    public class Button : System.Windows.Forms.Button
    {
        private bool _mouseOver;

        public Button()
        {
            FlatStyle = FlatStyle.Flat;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Text colour while the mouse is over the button; Empty keeps ForeColor.
        /// </summary>
        [DefaultValue(typeof(Color), "")]
        public Color ForeHoverColor { get; set; } = Color.Empty;

        protected override void OnMouseEnter(EventArgs e)
        {
            _mouseOver = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _mouseOver = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            Invalidate();
        }

        /// <summary>
        /// .NET closes a modal form only after the click's handlers have run; Mono closes it as soon as the
        /// button hands its DialogResult to the form, before them (so a FormClosing handler would not see what
        /// the click set). Under Mono the handlers run first here, then the form takes the result unless a
        /// handler gave it one.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            var result = DialogResult;
            var form = FindForm();
            if (result == DialogResult.None || form == null || !form.Modal || Type.GetType("Mono.Runtime") == null)
            {
                base.OnClick(e);
                return;
            }
            DialogResult = DialogResult.None;
            try
            {
                base.OnClick(e);
            }
            finally
            {
                DialogResult = result;
            }
            if (form.DialogResult == DialogResult.None)
                form.DialogResult = result;
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            ButtonRenderer.ButtonPaint(this, _mouseOver, pevent);
        }
    }
}
