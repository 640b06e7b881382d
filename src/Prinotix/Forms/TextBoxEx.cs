/*
 * Draws a placeholder over the native text box after the box has painted itself. Each paint
 * message is handled by the base first, then the placeholder is drawn on top when there is no
 * text, no focus and a placeholder to show. Text, focus and placeholder changes each invalidate
 * the control, so the next paint adds or leaves out the placeholder.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A text box that shows a greyed placeholder while it is empty and not focused.
    /// </summary>
    public class TextBoxEx : TextBox
    {
        /// <summary>
        /// The Win32 paint message, checked in WndProc.
        /// </summary>
        private const int WM_PAINT = 0x000F;
        private string _placeholder = string.Empty;

        public TextBoxEx()
        {
            BorderStyle = BorderStyle.FixedSingle;
        }

        [DefaultValue("")]
        public string Placeholder
        {
            get => _placeholder;
            set
            {
                // Null is stored as empty, so the Length test in WndProc needs no null check.
                _placeholder = value ?? string.Empty;
                Invalidate();
            }
        }

        /// <summary>
        /// Sets the colour behind the text.
        /// </summary>
        public void SetTextBackColor(Color backColor)
        {
            BackColor = backColor;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Drawing after base.WndProc puts the placeholder over what the control painted.
            // Passing BackColor to DrawText fills the area behind the placeholder text.
            if (m.Msg == WM_PAINT && TextLength == 0 && !Focused && _placeholder.Length > 0)
            {
                using (var g = CreateGraphics())
                {
                    var color = ColorTheme.GetDisabledColor(ForeColor, BackColor);
                    TextRenderer.DrawText(g, _placeholder, Font, ClientRectangle, color, BackColor,
                        TextFormatFlags.Left | TextFormatFlags.Top | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
                }
            }
        }
    }
}
