/*
 * A menu item that reserves room at its right end for up to two small buttons, drawn as a cross
 * and a pencil. Clicks are routed by where the mouse last was: the move and down handlers record
 * the position, and OnClick tests it against the same bounds used for painting.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A menu item with small edit and remove buttons at its right end: a click on one raises
    /// EditClick or RemoveClick instead of Click.
    /// </summary>
    public class ToolStripButtonsMenuItem : ToolStripMenuItem
    {
        private const int ButtonWidth = 16;
        private Point _mouse;

        public event EventHandler EditClick;

        public event EventHandler RemoveClick;

        public ToolStripButtonsMenuItem()
        {
        }

        public ToolStripButtonsMenuItem(string text, bool useEditButton, bool useRemoveButton) : base(text)
        {
            UseEditButton = useEditButton;
            UseRemoveButton = useRemoveButton;
        }

        [DefaultValue(false)]
        public bool UseEditButton { get; set; }

        [DefaultValue(false)]
        public bool UseRemoveButton { get; set; }

        /// <summary>The tooltip over the remove button.</summary>
        public string RemoveToolTipText { get; set; }

        /// <summary>
        /// The remove button takes the rightmost 16 pixels before a 4-pixel margin; with Width 200
        /// it spans x 180 to 196. When the button is unused, the bounds are empty, contain no
        /// point, and OnClick passes over them.
        /// </summary>
        private Rectangle RemoveBounds => UseRemoveButton ? new Rectangle(Width - ButtonWidth - 4, 0, ButtonWidth, Height) : Rectangle.Empty;

        /// <summary>
        /// The edit button sits just left of the remove button when both are used, so with Width
        /// 200 it spans x 164 to 180. Without the remove button it takes that button's place.
        /// </summary>
        private Rectangle EditBounds => UseEditButton
            ? new Rectangle(Width - ButtonWidth - 4 - (UseRemoveButton ? ButtonWidth : 0), 0, ButtonWidth, Height)
            : Rectangle.Empty;

        public override Size GetPreferredSize(Size constrainingSize)
        {
            var size = base.GetPreferredSize(constrainingSize);
            // Only the button widths are added here, 16 pixels for each button in use.
            size.Width += ((UseEditButton ? 1 : 0) + (UseRemoveButton ? 1 : 0)) * ButtonWidth;
            return size;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            _mouse = e.Location;
            // The tooltip is switched only when a remove tooltip is set: it shows over the remove
            // button and is cleared elsewhere on the item.
            if (RemoveToolTipText != null) ToolTipText = RemoveBounds.Contains(_mouse) ? RemoveToolTipText : null;
            base.OnMouseMove(e);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _mouse = e.Location;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Remove is tested before edit. A click on either button raises that button's event
        /// instead of Click.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (RemoveBounds.Contains(_mouse))
                RemoveClick?.Invoke(this, EventArgs.Empty);
            else if (EditBounds.Contains(_mouse))
                EditClick?.Invoke(this, EventArgs.Empty);
            else
                base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var color = Enabled ? ForeColor : SystemColors.GrayText;
            using (var pen = new Pen(color, 1.5f))
            {
                if (UseRemoveButton)
                {
                    // With Height 22 the inflate is -4 and -7, which turns the 16 by 22 bounds
                    // into an 8 by 8 box for the cross.
                    var r = Rectangle.Inflate(RemoveBounds, -4, -(Height - 8) / 2);
                    e.Graphics.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
                    e.Graphics.DrawLine(pen, r.Left, r.Bottom, r.Right, r.Top);
                }
                if (UseEditButton)
                {
                    // A pencil: a slanted stroke with its tip.
                    var r = Rectangle.Inflate(EditBounds, -4, -(Height - 8) / 2);
                    // The long stroke runs from near the bottom-left corner to the top-right, and
                    // the short stroke below it forms the tip.
                    e.Graphics.DrawLine(pen, r.Left + 2, r.Bottom - 2, r.Right, r.Top);
                    e.Graphics.DrawLine(pen, r.Left, r.Bottom, r.Left + 2, r.Bottom - 2);
                }
            }
        }
    }
}
