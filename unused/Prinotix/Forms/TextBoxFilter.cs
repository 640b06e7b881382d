/*
 * A toolbar filter box that lays a grey hint label over itself while empty, shows a clear button
 * while it holds text, and draws a one-pixel border in a colour derived from its background. On
 * losing focus it clears input that is only wildcards. For new text longer than two characters it
 * adds the text to the autocomplete history and raises AfterLostFocus. Clicking the hint hides it,
 * and the clear button empties the box and brings the hint back.
 */
using System;
using System.Windows.Forms;

// Sys
using System.Drawing;
using Drawing = System.Drawing.Drawing2D;

using
Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    public class TextBoxFilter : ToolStripTextBox
    {

        private LabelFilter text_filter_back_inactive;
        private ClearTextButton filter_clear_button;
        private System.ComponentModel.IContainer components;

        public TextBoxFilter()
        {
            InitializeComponent();

            if (base.TextBox != null)
            {
                base.TextBox.BorderStyle = BorderStyle.None;
                // The hint label fills the inner text box, so it covers the box until it is
                // hidden.
                base.TextBox.Controls.Add(this.text_filter_back_inactive);
                filter_clear_button.Parent = base.TextBox;
                base.TextBox.Controls.Add(this.filter_clear_button);
                base.TextBox.Padding = new System.Windows.Forms.Padding(1);
                // Two pixels taller than the inner box, which leaves room for the one-pixel
                // padding on each side.
                base.Height = base.TextBox.Height + 2;
                filter_clear_button.Dock = DockStyle.Right;
                filter_clear_button.Visible = false;
                base.TextBox.AutoSize = false;
                base.TextBox.HideSelection = false;
                base.TextBox.MouseDoubleClick += new MouseEventHandler(TextBox_MouseDoubleClick);
            }

            filter_clear_button.MouseUp += new System.Windows.Forms.MouseEventHandler(this.filter_clear_button_Click);
            this.text_filter_back_inactive.MouseDown += new MouseEventHandler(this.text_filter_back_inactive_MouseDown);
            this.LostFocus += new EventHandler((o, e) => this.explorer_text_filter_LostFocus(o, e));
            this.TextChanged += new EventHandler(TextBoxFilter_TextChanged);

        }

        private void TextBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (base.TextBox != null)
            {
                base.TextBox.SelectAll();
                base.TextBox.Focus();
            }
        }

        void TextBoxFilter_TextChanged(object sender, EventArgs e)
        {
            this.filter_clear_button.Visible = (!string.IsNullOrEmpty(this.Text));
            if (!string.IsNullOrEmpty(this.Text))
                this.text_filter_back_inactive.Visible = false;
        }

        public event EventHandler AfterLostFocus;

        /// <summary>
        /// Ignores the event while the inner box still has focus or the mouse is over it.
        /// </summary>
        private void explorer_text_filter_LostFocus(object sender, EventArgs e)
        {
            if (base.TextBox != null)
            {
                if (base.TextBox.Focused || base.TextBox.ClientRectangle.Contains(base.TextBox.PointToClient(Control.MousePosition)))
                {
                    return;
                }
            }

            // Whitespace, "*" and "*.*" all count as no filter: the box is emptied and the hint
            // returns.
            if (string.IsNullOrEmpty(this.Text.Trim()) || (this.Text == "*") || (this.Text == "*.*"))
            {
                this.Text = String.Empty;
                this.text_filter_back_inactive.Visible = true;
            }
            else if ((this.Text.Length > 2) && (base.AutoCompleteCustomSource.IndexOf(this.Text) < 0))
            {
                // The history holds at most 51 entries. With 51 stored, the oldest at index 0 is
                // dropped before adding; with 50 stored, the new entry simply makes 51.
                if (base.AutoCompleteCustomSource.Count > 50)
                {
                    base.AutoCompleteCustomSource.RemoveAt(0);
                }
                base.AutoCompleteCustomSource.Add(this.Text);

                // AfterLostFocus fires only when a new entry has been added, never for short or
                // repeated text.
                if (AfterLostFocus != null)
                {
                    AfterLostFocus(sender, e);
                }
            }
        }

        private void text_filter_back_inactive_MouseDown(object sender, MouseEventArgs e)
        {
            this.HideTextFilterBack();
        }

        /// <summary>
        /// Hides the hint and focuses the inner box; does nothing if the hint is already hidden.
        /// </summary>
        internal void HideTextFilterBack()
        {
            if (this.text_filter_back_inactive.Visible)
            {
                this.text_filter_back_inactive.Visible = false;

                if (base.TextBox != null)
                    base.TextBox.Focus();
            }
        }

        /// <summary>
        /// Runs on mouse up over the clear button. Emptying non-empty text hides the button through
        /// TextBoxFilter_TextChanged, and the hint is shown again.
        /// </summary>
        private void filter_clear_button_Click(object sender, EventArgs e)
        {
            this.Text = String.Empty;
            this.filter_clear_button.Select();
            this.text_filter_back_inactive.Visible = true;
        }

        /// <summary>
        /// Draws only while the inner text box exists: it clears to that box's background colour
        /// and outlines the clip rectangle in a border colour derived from it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (base.TextBox != null)
            {
                base.OnPaint(e);

                if ((e != null) && (base.TextBox != null))
                {
                    e.Graphics.Clear(base.TextBox.BackColor);
                    ControlPaint.DrawBorder(e.Graphics, e.ClipRectangle, ColorTheme.GetBorderColor(base.TextBox.BackColor), ButtonBorderStyle.Solid);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TextBoxFilter));
            this.text_filter_back_inactive = new LabelFilter();
            this.filter_clear_button = new ClearTextButton();
            // 
            // explorer_text_filter
            // 
            this.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.AutoSize = false;
            this.AutoToolTip = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Margin = new System.Windows.Forms.Padding(4, 0, 1, 0);
            this.Name = "explorer_text_filter";
            this.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.Size = new System.Drawing.Size(148, 24);
            // 
            // text_filter_back_inactive
            // 
            this.text_filter_back_inactive.Dock = System.Windows.Forms.DockStyle.Fill;
            this.text_filter_back_inactive.Location = new System.Drawing.Point(0, 0);
            this.text_filter_back_inactive.Name = "text_filter_back_inactive";
            this.text_filter_back_inactive.Size = new System.Drawing.Size(124, 19);
            this.text_filter_back_inactive.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.text_filter_back_inactive.TabStop = false;
            this.text_filter_back_inactive.Text = "过滤";
            this.text_filter_back_inactive.ForeColor = System.Drawing.Color.Gray;
            // 
            // filter_clear_button
            // 
            this.filter_clear_button.Cursor = System.Windows.Forms.Cursors.Default;
            this.filter_clear_button.Dock = System.Windows.Forms.DockStyle.Right;
            this.filter_clear_button.Font = new System.Drawing.Font("Webdings", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
            this.filter_clear_button.ForeColor = System.Drawing.Color.Black;
            this.filter_clear_button.Location = new System.Drawing.Point(124, 0);
            this.filter_clear_button.Margin = new System.Windows.Forms.Padding(0);
            this.filter_clear_button.Name = "filter_clear_button";
            this.filter_clear_button.Size = new System.Drawing.Size(20, 20);
            this.filter_clear_button.TabIndex = 0;
            this.filter_clear_button.TabStop = false;
            this.filter_clear_button.Text = "r";
            this.Padding = new System.Windows.Forms.Padding(1);
        }

        /// <summary>
        /// Hint label whose text colour is offset by -100 from the value set and whose background
        /// follows its parent, so it blends into the text box.
        /// </summary>
        private class LabelFilter : Label
        {
            public override Color ForeColor { get { return ColorTheme.GetOffsetColor(base.ForeColor, -100); } set { base.ForeColor = value; } }

            public override Color BackColor
            {
                get
                {
                    if (this.Parent != null)
                        return this.Parent.BackColor;
                    else
                        return base.BackColor;
                }
                set { base.BackColor = value; }
            }
        }

        /// <summary>
        /// A borderless, fully user-painted clear button that keeps Text in its own property and
        /// draws it centred without clipping.
        /// </summary>
        private class ClearTextButton : UserControl
        {
            public ClearTextButton()
            {
                this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
                this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            }

            public override String Text { get; set; }

            public override Color ForeColor { get { return ColorTheme.GetOffsetColor(base.ForeColor, -100); } set { base.ForeColor = value; } }

            public override Color BackColor { get { if (this.Parent != null) return this.Parent.BackColor; else return base.BackColor; } set { base.BackColor = value; } }

            /// <summary>
            /// Without a parent, no background is painted.
            /// </summary>
            protected override void OnPaintBackground(PaintEventArgs pevent)
            {
                if (this.Parent != null)
                    pevent.Graphics.Clear(this.Parent.BackColor);
            }

            protected override void OnPaint(PaintEventArgs pevent)
            {
                TextRenderer.DrawText(pevent.Graphics, this.Text, this.Font, this.ClientRectangle, this.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoClipping | TextFormatFlags.VerticalCenter);
            }
        }
    }
}
