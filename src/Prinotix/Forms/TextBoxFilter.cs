/*
 * A ToolStrip text box meant for typing a filter. It strips the hosted TextBox's own border and
 * paints a rounded or plain border itself. A shrunk close image on a Label docked inside the text
 * box serves as a clear button. Once the text box handle exists, a NativeWindow subclass draws the
 * placeholder and the disabled text. ResizeTexBox keeps the inner text box placed inside the item
 * after bounds changes, owner layouts, handle creation and clicks. On losing focus, a new entry
 * longer than two characters goes into the autocomplete source and AfterLostFocus is raised.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Prinotix.Drawing;
using Prinotix.Forms.VisualStyles;
using Prinotix.Forms.WinApi;
using Prinotix.Resources;

namespace Prinotix.Forms
{
    public class TextBoxFilter : ToolStripTextBox
    {
        /// <summary>
        /// Stays null until the inner text box handle is created, so the Placeholder setter can
        /// only store its value before then.
        /// </summary>
        NativeWindowTextBox _texboxNative;
        string _placeholder;
        /// <summary>
        /// Set when KeyDown swallows Enter, so the matching KeyUp is swallowed too even if the
        /// autocomplete list has closed in between; every KeyUp clears it.
        /// </summary>
        bool _isEnterSkip;
        /// <summary>
        /// The ToolStrip whose LayoutCompleted is currently subscribed, kept so the handler can be
        /// removed when Owner changes.
        /// </summary>
        ToolStrip _layoutOwner;
        /// <summary>
        /// Guards ResizeTexBox against re-entry while its own SetBounds call raises further layout
        /// or bounds events.
        /// </summary>
        bool _resizingTextBox;
        private IContainer components;
        private Label buttonClearFilter;
        /// <summary>
        /// Get Set TextBoxBorderStyle
        /// </summary>
        public BorderStyle BorderStyle { get; set; } = BorderStyle.FixedSingle;

        public TextBoxFilter()
        {
            InitializeComponent();

            // Shrinks the close image to two thirds of its width as a square; a 24 pixel image
            // gives 16, and 20 gives 13 because the cast drops the fraction.
            int newX = (int)(ImageResources.close.Width / 1.5f);
            buttonClearFilter.Image = ImageUtils.ResizeImage(ImageResources.close, newX, newX);

            if (TextBox != null)
            {
                // No native border here, because OnPaint draws the border around the whole item
                // instead.
                TextBox.BorderStyle = BorderStyle.None;
                // Parenting and docking the label to the right places the clear button inside the
                // text area rather than beside the item.
                buttonClearFilter.Parent = TextBox;
                TextBox.Controls.Add   (buttonClearFilter);
                TextBox.Padding        = new Padding(4, 0, 0, 0);
                buttonClearFilter.Dock = DockStyle.Right;
                buttonClearFilter.Visible = false;
                // A click re-runs placement and repaints at once, so the placeholder and the
                // border match the current state.
                TextBox.MouseClick      += (s, e) => {
                    ResizeTexBox();
                    TextBox.Refresh();
                };

                TextBox.HideSelection         = false;
                // The placeholder hook needs a window handle, so it is attached only when the
                // handle is created.
                TextBox.HandleCreated        += TextBox_HandleCreated;
                TextBox.MouseDoubleClick     += TextBox_MouseDoubleClick;
                TextBox.EnabledChanged       += TextBox_EnabledChanged;
            }
            // This sets the inherited style of the hosted text box; the class's own BorderStyle
            // property only chooses how OnPaint draws.
            base.BorderStyle = BorderStyle.None;
            // Clearing runs on MouseUp of the label, and the TextChanged handler then hides the
            // label again.
            buttonClearFilter.MouseUp    += filter_clear_button_Click;
            ForeColorChanged             += ButtonClearFilter_ForeColorChanged;
            LostFocus                    += explorer_text_filter_LostFocus;
            TextChanged                  += TextBoxFilter_TextChanged;
        }

        public string Placeholder {
            get => _placeholder;
            set
            {
                // The value is always stored, so a handle created later passes it to
                // NativeWindowTextBox.
                _placeholder = value;
                if (_texboxNative != null)
                {
                    _texboxNative.Placeholder = value;
                    if (TextBox != null)
                    {
                        if (TextBox.IsHandleCreated)
                        {
                            // Invalidate followed by Update forces the repaint now, so the
                            // subclassed paint handling shows the new placeholder straight away.
                            TextBox.Invalidate();
                            TextBox.Update();
                        }
                    }
                }
            }
        }

        void TextBox_HandleCreated(object sender, EventArgs e)
        {
            if (TextBox == null)
                return;

            // Attaches the subclass to the current handle, then places the text box now that the
            // handle exists.
            _texboxNative = new NativeWindowTextBox(TextBox, Placeholder);
            ResizeTexBox();

            KeyDown += (s, ke) => {
                // While AutoCompleteWatcher reports the suggestion list open, Enter is taken as a
                // choice in that list and does not reach key handlers as a filter commit.
                if (ke.KeyCode == Keys.Enter && AutoCompleteWatcher.IsAutoCompleteOpen)
                {
                    ke.SuppressKeyPress = true;
                    ke.Handled = true;
                    _isEnterSkip = true;
                }
            };
            KeyUp += (s, ke) => {
                if (ke.KeyCode == Keys.Enter)
                {
                    if (_isEnterSkip || AutoCompleteWatcher.IsAutoCompleteOpen)
                    {
                        ke.SuppressKeyPress = true;
                        ke.Handled = true;
                    }
                }
                _isEnterSkip = false;
            };
        }
        void TextBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A double-click moves focus to the inner text box.
            TextBox?.Focus();
        }
        private void TextBox_EnabledChanged(object sender, EventArgs e)
        {
            if (TextBox == null)
                return;
            if (TextBox.IsHandleCreated == false)
                return;
            // Children are invalidated so the docked clear label repaints too. The owner is
            // invalidated over Bounds so OnPaint redraws the border in the enabled or disabled
            // state.
            TextBox.Invalidate(invalidateChildren: true);
            TextBox.Update();
            if (Owner != null && Owner.IsHandleCreated)
                Owner.Invalidate(Bounds);
        }
        void TextBoxFilter_TextChanged(object sender, EventArgs e)
        {
            // The clear button shows only when the text holds at least one non-whitespace
            // character.
            buttonClearFilter.Visible = string.IsNullOrWhiteSpace(Text) == false;
        }
        void explorer_text_filter_LostFocus(object sender, EventArgs e)
        {
            if (TextBox != null)
            {
                // Nothing happens while focus stays in the text box or the pointer is still over
                // it, for example when the clear label inside it is pressed.
                if (TextBox.Focused || TextBox.ClientRectangle.Contains(TextBox.PointToClient(Control.MousePosition)))
                    return;
            }

            if (Text != null)
            {
                // Blank text, "*" and "*.*" are treated as no filter and cleared.
                if (string.IsNullOrWhiteSpace(Text.Trim())
                    || Text == "*"
                    || Text == "*.*")

                    Text = string.Empty;

                else if (Text.Length > 2)
                {
                    // Only entries not already in the list are added. With more than 50 entries
                    // the oldest at index 0 is dropped first, so the list peaks at 51: at 51 it
                    // drops to 50, then the add brings it back to 51. AfterLostFocus is raised
                    // only when an entry is added.
                    if (AutoCompleteCustomSource.IndexOf(Text) < 0)
                    {
                        if (AutoCompleteCustomSource.Count > 50)
                            AutoCompleteCustomSource.RemoveAt(0);
                        AutoCompleteCustomSource.Add(Text);
                        AfterLostFocus?.Invoke(sender, e);
                    }
                }
            }
            TextBox?.Refresh();
        }
        void filter_clear_button_Click(object sender, EventArgs e)
        {
            Text = string.Empty;
            buttonClearFilter.Select();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // With no hosted text box nothing is painted, not even the base item.
            if (TextBox == null)
                return;

            base.OnPaint(e);
            Color borderColor;

            // The rounded outline is drawn only when the item is wider and taller than 8 pixels;
            // otherwise the flat fallback below runs.
            if (BorderStyle != BorderStyle.None && Width > 8 && Height > 8)
            {
                Graphics g = e.Graphics;
                // The clear uses the toolbar's colour, so the corners outside the rounded path
                // blend with the owner.
                g.Clear(Owner?.BackColor ?? TextBox.BackColor);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The half-pixel inset puts the one-pixel pen on pixel centres, so the antialiased
                // outline stays sharp inside Width and Height.
                var bounds = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
                using (var path = new GraphicsPath())
                {
                    // Four 6 pixel arcs, clockwise from top-left, are joined into a rectangle with
                    // 3 pixel corner radii.
                    path.AddArc(bounds.X, bounds.Y,          6, 6, 180, 90);
                    path.AddArc(bounds.Right - 6, bounds.Y,      6, 6, 270, 90);
                    path.AddArc(bounds.Right - 6, bounds.Bottom - 6, 6, 6, 0, 90);
                    path.AddArc(bounds.X, bounds.Bottom - 6, 6, 6, 90, 90);
                    path.CloseFigure();
                    using (SolidBrush backgroundBrush = new SolidBrush(TextBox.BackColor))
                    {
                        g.FillPath(backgroundBrush, path);
                    }
                    // The border uses the highlight colour while a filter is typed and a theme
                    // border colour when the box is empty.
                    borderColor = string.IsNullOrWhiteSpace(Text)
                        ? ColorTheme.GetBorderColor(TextBox.BackColor)
                        : ColorTheme.HighlightBack;
                    using (Pen borderPen = new Pen(borderColor))
                    {
                        g.DrawPath(borderPen, path);
                    }
                }
                return;
            }
            e.Graphics.Clear(TextBox.BackColor);
            if (BorderStyle == BorderStyle.None)
                return;
            if (string.IsNullOrWhiteSpace(Text))
                borderColor = ColorTheme.GetBorderColor(TextBox.BackColor);
            else
                borderColor = ColorTheme.HighlightBack;
            // The fallback draws a square border around the clip rectangle of this paint call.
            ControlPaint.DrawBorder(e.Graphics, e.ClipRectangle, borderColor, ButtonBorderStyle.Solid);
        }
        protected override void OnBoundsChanged()
        {
            base.OnBoundsChanged();
            // Every bounds change re-places the inner text box inside the item.
            ResizeTexBox();
        }
        protected override void OnOwnerChanged(EventArgs e)
        {
            base.OnOwnerChanged(e);
            // Subscribing only on a real owner change keeps LayoutCompleted from getting duplicate
            // handlers.
            if (ReferenceEquals(_layoutOwner, Owner))
                return;

            if (_layoutOwner != null)
                _layoutOwner.LayoutCompleted -= Owner_LayoutCompleted;

            _layoutOwner = Owner;

            if (_layoutOwner != null)
                _layoutOwner.LayoutCompleted += Owner_LayoutCompleted;
        }
        private void Owner_LayoutCompleted(object sender, EventArgs e)
        {
            ResizeTexBox();
        }
        private void ResizeTexBox()
        {
            if (_resizingTextBox)
                return;

            var textBox = Control as TextBox;
            if (textBox == null)
                return;
            if (Owner == null || Control.Parent == null)
                return;
            if (Owner.IsHandleCreated == false || Control.Parent.IsHandleCreated == false)
                return;
            if (Bounds.Width <= 0 || Control.Parent.Width <= 0)
                return;

            int padding = 4;
            // The text box is centred vertically in the owner: with Owner.Height 30 and text box
            // height 20 this gives 5, and the location below uses 4.
            int ownerCenterY = (int)((Owner.Height - textBox.Height) / 2.0);
            // The item's location in the owner is mapped to screen and back into the text box
            // parent's coordinates, then inset by 4. An item at owner X 100, with owner and parent
            // sharing an origin, puts the text box at X 104, and a width of 148 becomes 140.
            Point ownerPosition = Owner.PointToScreen(Bounds.Location);
            Point parentPosition = Control.Parent.PointToScreen(Point.Empty);

            int newX = ownerPosition.X - parentPosition.X + padding;
            Point newLocation = new Point(newX, ownerCenterY - 1);
            int newWidth = Width - (padding * 2);

            // An unchanged placement returns early, which avoids layout loops triggered by
            // SetBounds.
            if (textBox.Location == newLocation && textBox.Width == newWidth)
                return;

            _resizingTextBox = true;
            try
            {
                // Height is not in the specified bounds, so the text box keeps its own height.
                textBox.SetBounds(
                    newLocation.X,
                    newLocation.Y,
                    newWidth,
                    textBox.Height,
                    BoundsSpecified.X | BoundsSpecified.Y | BoundsSpecified.Width);
            }
            finally
            {
                _resizingTextBox = false;
            }
        }
        /// <summary>
        /// The empty body stops the base handling of a hosted text box resize, leaving ResizeTexBox
        /// to place the text box.
        /// </summary>
        protected override void OnHostedControlResize(EventArgs e) {}

        #region Extended TextBox
        /// <summary>
        /// Subclasses the inner text box window so painting can be extended after the default
        /// processing.
        /// </summary>
        sealed class NativeWindowTextBox : NativeWindow
        {
            readonly TextBox _textbox;
            readonly string _ownerName;
            public string Placeholder { get; set; }

            public NativeWindowTextBox(TextBox control, string placeHolder, string ownerName = null)
            {
                _textbox = control;
                Placeholder = placeHolder;
                _ownerName = ownerName;
                // Assigning the handle routes the text box's messages through WndProc below.
                this.AssignHandle(control.Handle);
            }

            void PaintBackground(Graphics graphics)
            {
                // The placeholder is drawn in the disabled colour, left-aligned and vertically
                // centred in the client area.
                StringFormat sf = new StringFormat(StringFormatFlags.FitBlackBox)
                {
                    Alignment     = StringAlignment.Near,
                    LineAlignment = StringAlignment.Center,
                    Trimming      = StringTrimming.Word,
                };

                using (sf)
                {
                    using (SolidBrush bg = new SolidBrush(ColorTheme.GetDisabledColor(_textbox.ForeColor, _textbox.BackColor)))
                        graphics.DrawString(Placeholder, _textbox.Font, bg, _textbox.ClientRectangle, sf);
                }
            }
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == 0x14) // Ignore background paint, otherwise cursor will flicker
                    return;

                base.WndProc(ref m);

                // After the default processing of this message, the client area may be overdrawn.
                if (m.Msg == 0x0F)
                {
                    // When the text box or its parent is disabled, the whole client area is filled
                    // with the back colour. The text is then redrawn on one line in the disabled
                    // colour.
                    if ((!_textbox.Enabled || _textbox.Parent == null || _textbox.Parent.Enabled == false) && _textbox.Text != null)
                    {
                        using (Graphics g = _textbox.CreateGraphics())
                        {
                            Color disabledColor = ColorTheme.GetDisabledColor(_textbox.ForeColor, _textbox.BackColor);
                            using (var backgroundBrush = new SolidBrush(_textbox.BackColor))
                            {
                                g.FillRectangle(backgroundBrush, _textbox.ClientRectangle);
                            }
                            using (SolidBrush fb = new SolidBrush(disabledColor))
                            using (StringFormat sf = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap))
                            {
                                sf.Alignment = StringAlignment.Near;
                                sf.LineAlignment = StringAlignment.Center;
                                g.DrawString(_textbox.Text, _textbox.Font, fb, _textbox.ClientRectangle, sf);
                            }
                        }
                    }
                    else if (!_textbox.Focused && string.IsNullOrWhiteSpace(_textbox.Text) && !string.IsNullOrWhiteSpace(Placeholder))
                    {
                        // The placeholder is painted only when the box is unfocused, its text is
                        // blank and a non-blank placeholder is set.
                        using (Graphics g = _textbox.CreateGraphics())
                        {
                            PaintBackground(g);
                        }
                    }
                }
            }
        }
        #endregion

        private void ButtonClearFilter_ForeColorChanged(object sender, EventArgs e)
        {
            // This runs only on ForeColorChanged, so a BackColor change alone leaves the clear
            // label's colour as it was.
            buttonClearFilter.ForeColor = Colors.Mix(ForeColor, BackColor, 0.7f);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Raised Event when lost focus
        /// </summary>
        public event EventHandler AfterLostFocus;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(TextBoxFilter));
            this.buttonClearFilter = new Label();
            this.Alignment = ToolStripItemAlignment.Right;
            this.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.AutoSize = false;
            this.AutoToolTip = true;
            this.BackColor = SystemColors.Control;
            this.ForeColor = SystemColors.ControlText;
            this.Margin = new Padding(4, 0, 1, 0);
            this.Name = "explorer_text_filter";
            this.Overflow = ToolStripItemOverflow.Never;
            this.Size = new Size(148, 24);
            buttonClearFilter.Cursor = Cursors.Default;
            buttonClearFilter.Dock = DockStyle.Right;
            buttonClearFilter.TextAlign = ContentAlignment.MiddleCenter;
            buttonClearFilter.ImageAlign = ContentAlignment.MiddleCenter;
            buttonClearFilter.Location = new Point(124, 0);
            buttonClearFilter.Padding = new Padding(4);
            buttonClearFilter.Name = "buttonClearFilter";
            buttonClearFilter.Size = new Size(16, 20);
            buttonClearFilter.TabIndex = 0;
            buttonClearFilter.TabStop = false;
            buttonClearFilter.Visible = false;
            this.Padding = new Padding(1);
        }
        #endregion
    }
}
