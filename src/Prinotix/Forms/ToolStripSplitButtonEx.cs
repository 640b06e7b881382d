using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A split button that can be checked (a filter that is on or off): with CheckOnClick its button
    /// part toggles Checked; a checked button shows CheckedImage and a pressed frame, a hovered one
    /// HoverImage. CloseByItemClick chooses whether its menu closes when an item is clicked, and
    /// AdditionalArrowMode draws the drop-down part as a narrow arrow beside the button.
    /// </summary>
    public class ToolStripSplitButtonEx : ToolStripSplitButton
    {
        private bool _checked;
        private bool _additionalArrowMode;
        private bool _painting;
        private bool _mouseOver;

        public event EventHandler CheckedChanged;

        public ToolStripSplitButtonEx()
        {
            DropDown.Closing += DropDown_Closing;
        }

        [DefaultValue(false)]
        public bool CheckOnClick { get; set; }

        [DefaultValue(false)]
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                Invalidate();
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Image CheckedImage { get; set; }

        public Image HoverImage { get; set; }

        [DefaultValue(true)]
        public bool CloseByItemClick { get; set; } = true;

        [DefaultValue(false)]
        public bool AdditionalArrowMode
        {
            get => _additionalArrowMode;
            set
            {
                _additionalArrowMode = value;
                DropDownButtonWidth = value ? 8 : 11;
            }
        }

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
                    if (_checked && CheckedImage != null)
                        return CheckedImage;
                }
                return base.Image;
            }
            set => base.Image = value;
        }

        protected override void OnButtonClick(EventArgs e)
        {
            if (CheckOnClick)
                Checked = !Checked;
            base.OnButtonClick(e);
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
            if (_checked)
            {
                var bounds = ButtonBounds;
                using (var pen = new Pen(ThemeColors.AccentColor))
                    e.Graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            }
        }

        private void DropDown_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (!CloseByItemClick && e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
                e.Cancel = true;
        }
    }
}
