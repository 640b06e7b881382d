/*
 * Draws and handles one clickable segment of a breadcrumb path: the segment text, followed by a
 * folder icon that acts as a drop-down arrow when the segment can be expanded. Mouse events set
 * hover, click and arrow-click flags and repaint, and a left click passes a CrumbClickEventArgs to
 * the parent Crumb's OnCrumbClick. A static field remembers the last clicked element across all
 * instances, so a click on another element unchecks it and a repeated click on the same one
 * unchecks itself. Painting and hit testing both place the arrow directly after the measured text.
 */
using Prinotix.Extensions;

using System;


using System.ComponentModel;

using System.Drawing;

using Prinotix.Forms.VisualStyles;

using System.Drawing.Drawing2D;

using System.Drawing.Text;


using System.IO;

using System.Linq;



using System.Windows.Forms;



using Prinotix.Drawing;

using Prinotix.Resources;

using Prinotix.Forms.ShellControls;

using Control = System.Windows.Forms.Control;



namespace Prinotix.Forms

{
    /// <summary>

    /// Crumb element of breadcrumb controls

    /// </summary>

    public sealed class CrumbElement : System.Windows.Forms.UserControl

    {

        /// <summary>

        /// The hidden label

        /// </summary>

        internal const string HIDDEN_LABEL = "...";

        /// <summary>

        /// The width of the arrow

        /// </summary>

        internal const int ARROW_WIDTH = 16;



        /// <summary>
        /// While true, OnMouseUp keeps the pressed flags, so the element stays drawn as pressed.
        /// </summary>
        private bool _checked = false;

        /// <summary>
        /// Shared by every CrumbElement in every Crumb. It holds the element that last raised a
        /// click, and only OnMouseDown changes it.
        /// </summary>
        private static CrumbElement _checkedBefore = null;

        private bool _hovered;

        private bool _clicked;

        /// <summary>
        /// OnMouseLeave does not clear this flag. Only mouse up on an unchecked element or
        /// unchecking clears it.
        /// </summary>
        private bool _clickedArrow;

        /// <summary>
        /// Cached answer for the final segment only. It stays null until that branch first runs.
        /// </summary>
        private bool? _displayArrow = null;



        /// <summary>
        /// Tells painting and hit testing whether the arrow exists. A tree node decides by its
        /// children. The final segment decides by the parent Crumb's directory. Any other segment
        /// always shows the arrow.
        /// </summary>
        private bool DisplayArrow

        {

            get

            {

                // Only calculated once because the crumb element should be removed if do any changes

                if (this.Parent == null)

                {

                    // Without a parent, the element's position in the crumb cannot be known.
                    return false;

                }



                // The ellipsis placeholder for hidden segments never expands.
                if (this.Text == HIDDEN_LABEL)

                {

                    return false;

                }



                // Read from the node on every call and never cached, so it follows the node's
                // current child count.
                if (TreeNode != null)

                {

                    return TreeNode?.Nodes.Count > 0;

                }



                if (_displayArrow != null)

                {

                    return _displayArrow.Value;

                }



                // Crumb brings each new element to the front, so the last one added sits at index
                // 0. After reversing, list.Last() is the final path segment.
                var list = this.Parent.Controls.Cast<Control>().ToList();

                list.Reverse();



                if (list.Last() == this)

                {

                    // This is the Crumb's Path, not this element's Path. A Crumb built from a tree
                    // node has a null Path, and Directory.Exists returns false for it.
                    string path = ((Crumb)this.Parent).Path;

                    try

                    {

                        // Listing the subdirectories touches the disk, which is why the result is
                        // cached.
                        _displayArrow = Directory.Exists(path) && Directory.GetDirectories(path, "*").Length != 0;

                    }

                    catch (UnauthorizedAccessException)

                    {

                        // A folder that cannot be listed gets no arrow.
                        _displayArrow = false;

                    }

                    return _displayArrow.Value;

                }

                else

                {

                    return true;

                }

            }

        }



        /// <summary>

        /// Create CrumbElement

        /// </summary>

        /// <param name="path">The path</param>

        /// <param name="node">A ShellTreeNode</param>

        public CrumbElement(string path, ShellTreeNode node = null)

        {

            this.Path = path;

            this.TreeNode = node;

            this.DoubleBuffered = true;

            // The text is dimmed by an offset of -85 from the theme color. DrawCrumb switches to
            // the plain theme color on hover or click.
            this.ForeColor = Colors.GetOffsetColor(ColorTheme.ForeColor, -85);

        }



        /// <summary>

        /// The associated tree node

        /// </summary>

        public ShellTreeNode TreeNode { get; }



        /// <summary>

        /// Indicates whether the crumb element is checked or not.

        /// </summary>

        [DefaultValue(false)]

        [Description("Indicates whether the control is checked or not.")]

        public bool Checked

        {

            get

            {

                return _checked;

            }

            set

            {

                _checked = value;

                // Unchecking clears both pressed flags, so the highlight goes away with the check.
                if (!_checked)

                {

                    _clicked = false;

                    _clickedArrow = false;

                }

                // Refresh repaints at once instead of waiting for a later paint message.
                this.Refresh();

            }

        }



        /// <summary>

        /// The text displayed on the control

        /// </summary>

        [DefaultValue("")]

        [Description("The text displayed on the control.")]

        public override string Text

        {

            get

            {

                return base.Text;

            }

            set

            {

                base.Text = value;

                 // Crumb changes the text of existing elements on resize, for example to the
                 // ellipsis, so the element repaints right away.
                 this.Refresh();

            }

        }



        /// <summary>

        /// The full DOS path

        /// </summary>

        public string Path { get; }



        /// <summary>

        /// Keeps the element docked to the right inside a crumb

        /// </summary>

        /// <param name="e"></param>

        protected override void OnDockChanged(EventArgs e)

        {

            if (this.Parent is Crumb)

            {

                // Setting Dock re-enters this method, finds Right and stops. While the parent is a
                // Crumb, base.OnDockChanged is never called, so DockChanged subscribers hear
                // nothing.
                if (this.Dock != DockStyle.Right)

                {

                    this.Dock = DockStyle.Right;

                }

            }

            else

            {

                base.OnDockChanged(e);

            }

        }



        /// <summary>

        /// overrides

        /// </summary>

        /// <param name="e"></param>

        protected override void OnMouseEnter(EventArgs e)

        {

            base.OnMouseEnter(e);

            _hovered = true;

            this.Refresh();

        }



        /// <summary>

        /// overrides

        /// </summary>

        /// <param name="e"></param>

        protected override void OnMouseLeave(EventArgs e)

        {

            base.OnMouseLeave(e);

            _hovered = false;

            // Leaving drops the text highlight but keeps the arrow state.
            _clicked = false;

            this.Refresh();

        }



        /// <summary>

        /// Handles clicks on the text or the arrow of the element

        /// </summary>

        /// <param name="e"></param>

        protected override void OnMouseDown(MouseEventArgs e)

        {

            if (e.Button == MouseButtons.Left)

            {

                // A click on a checked element unchecks it and returns before base.OnMouseDown, so
                // no MouseDown event is raised.
                if (this.Checked) // Double click

                {

                    this.Checked = false; // This triggers a Redraw

                    return;

                }



                // The element raised the last click but was left unchecked, for example because
                // the handler set CheckedAfter without Checked. This click clears it instead of
                // raising another event.
                if (_checkedBefore == this) // Double click

                {

                    // Case: Click Node1 / Click Crumb1

                    _checkedBefore = null;

                    this.Checked = false;

                    return;

                }



                // The ellipsis element raises no click.
                if (this.Text == HIDDEN_LABEL)

                {

                    return;

                }



                // Uses the current cursor position rather than e.Location.
                var point = PointToClient(MousePosition);

                // When there is no arrow the rectangle is empty, so every click counts as a text
                // click.
                if (GetArrowRectangle().Contains(point))

                {

                    _clickedArrow = true;

                }

                else

                {

                    _clicked = true;

                }

                // Repaints first so the pressed color shows before handlers run.
                this.Refresh();



                if (_clicked || _clickedArrow)

                {

                    // Create event after the color was changed

                    var clickedArgs = new CrumbClickEventArgs(this, _clicked, _clickedArrow);



                    if (_checkedBefore != null)

                    {

                        // Only one element across all crumbs stays checked.
                        _checkedBefore.Checked = false;

                    }

                    _checkedBefore = this;



                    // If parent is a crumb control

                    (this.Parent as Crumb)?.OnCrumbClick(clickedArgs);

                }

            }

            // Right and middle clicks, and the full click path, reach the base handler.
            base.OnMouseDown(e);

        }



        /// <summary>

        /// overrides

        /// </summary>

        /// <param name="e"></param>

        protected override void OnMouseUp(MouseEventArgs e)

        {

            base.OnMouseUp(e);



            if (this.Checked)

            {

                // A checked element keeps its pressed look after release.
                return;

            }



            _clicked = false;

            _clickedArrow = false;

            this.Refresh();

        }



        /// <summary>

        /// overrides

        /// </summary>

        /// <param name="e"></param>

        protected override void OnPaint(PaintEventArgs e)

        {

            DrawCrumb(e, this.ForeColor

                , _clicked

                , _hovered);



            base.OnPaint(e);

        }



        private void DrawCrumb(PaintEventArgs e, Color foreColor, bool clicked = false, bool hovered = false)

        {

            // Highlight

            if (clicked | hovered)

            {

                foreColor = ColorTheme.ForeColor;

            }



            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

            e.Graphics.CompositingQuality = CompositingQuality.HighQuality;



            if (this.DisplayArrow)

            {

                // Example: when the arrow was clicked the down-arrow image wins. When only
                // hovered, the highlighted folder is used. Otherwise the plain folder is drawn.
                Image img = ImageResources.folder_closed;

                if (_clickedArrow)

                {

                    img = ImageResources.arrow_down_highlight;

                }

                else if (clicked | hovered)

                {

                    // Must be last in if-condition

                    img = ImageResources.folder_closed_highlight;

                }



                // Draw bitmap

                DrawImage(e, img);

            }



            // The text is drawn after the image, starting at the left of ClientRectangle.
            DrawString(e, foreColor);

        }



        private void DrawString(PaintEventArgs e, Color foreColor)

        {

            if (string.IsNullOrWhiteSpace(this.Text))

            {

                return;

            }



            using (var sf = new StringFormat(StringFormatFlags.NoWrap))

            {

                sf.Alignment = System.Drawing.StringAlignment.Near;

                sf.LineAlignment = System.Drawing.StringAlignment.Center;

                sf.Trimming = StringTrimming.None;

                sf.HotkeyPrefix = HotkeyPrefix.None;



                using (Brush brush = new SolidBrush(foreColor))

                {

                    e.Graphics.DrawString(this.Text, this.Font, brush, this.ClientRectangle, sf);

                }

            }

        }



        private void DrawImage(PaintEventArgs e, System.Drawing.Image img)

        {

            if (img == null)

            {

                // A missing image resource simply draws nothing.
                return;

            }



            var y = 0;



            var elementWidth = GetElementWidth(e.Graphics, this.Text);

            // With y at 0 this is Math.Min(Width - 16, textWidth). Example: Width 60 and text 40.3
            // give Min(44, 40.3) = 40.3.
            float xLoc = Math.Min(this.Width - (16 + y / 2f), elementWidth + y);

            // Math.Min never exceeds the text width, so the image always starts at the text's
            // right edge. Example: text 50 in Width 60 gives 44, which becomes 50.
            if (xLoc <= elementWidth)

            {

                xLoc = elementWidth + y / 2f;

            }

            // Centers the image vertically. Example: height 24 and a 16 px image give 4.5.
            var loc = new PointF(xLoc, (this.ClientSize.Height - img.Height) / 2f + 0.5f);



            var rect = new RectangleF(loc, img.Size);

            // Shrinks the image by 2 px on each side, for example 16x16 to 12x12 drawn 2 px
            // further in.
            rect.Inflate(-2, -2);



            e.Graphics.DrawImage(img, rect);

        }



        private float GetElementWidth(System.Drawing.Graphics gfs, string text, int offset = 0)

        {

            if (string.IsNullOrWhiteSpace(text))

            {

                return 0;

            }

            var sf = new StringFormat(StringFormatFlags.NoWrap);

            sf.Alignment = System.Drawing.StringAlignment.Near;

            sf.LineAlignment = System.Drawing.StringAlignment.Center;

            // One range covering the whole string gives the tight bounds of its glyphs. The
            // unbounded rectangle means nothing wraps or clips.
            sf.SetMeasurableCharacterRanges(new[] { new CharacterRange(0, text.Length) });



            RectangleF rect = new RectangleF(0, 0, float.MaxValue, float.MaxValue);

            Region[] regions = gfs.MeasureCharacterRanges(text, this.Font, rect, sf);

            // There is only one range, so exactly one region comes back.
            return regions[0].GetBounds(gfs).Width + offset;

        }



        private Rectangle GetArrowRectangle()

        {

            if (!this.DisplayArrow)

            {

                // An empty rectangle contains no point, so no click is ever taken as an arrow
                // click.
                return Rectangle.Empty;

            }



            using (var gfs = this.CreateGraphics())

            {

                float width = GetElementWidth(gfs, Text);

                // Example: text measuring 40.7 gives an arrow rectangle from x 40 to 56, covering
                // the full height, where DrawImage places the icon.
                var rect = new Rectangle((int)width, 0, CrumbElement.ARROW_WIDTH, this.Height);

                return rect;

            }

        }



        /// <summary>

        /// Overrides ToString()

        /// </summary>

        /// <returns>A string that represents the CrumbElement</returns>

        public override string ToString()

        {

            return string.Format("{0} Visible: {1} Bounds:{2}", Text, base.Visible, base.Bounds);

        }

    }

}
