using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A combo box whose text is edited in its own TextBox and whose drop-down shows a control given
    /// with AddControl (a tree, a list) instead of the item list.
    /// </summary>
    public class ComboBoxWithControl : System.Windows.Forms.ComboBox
    {
        private readonly ToolStripDropDown _popup;
        private Control _dropDownControl;

        public ComboBoxWithControl()
        {
            DropDownHeight = 1;
            IntegralHeight = false;
            TextBox = new TextBox
            {
                BorderStyle = BorderStyle.None,
                BackColor = ColorTheme.GetComboBoxColor(ColorTheme.BackColor),
                ForeColor = ColorTheme.ForeColor
            };
            Controls.Add(TextBox);
            TextBox.TextChanged += (s, e) => OnTextChanged(e);

            _popup = new ToolStripDropDown { AutoSize = false, Padding = Padding.Empty, Renderer = ColorTheme.GetToolStripRenderer() };
            _popup.Closed += (s, e) => OnDropDownClosed(EventArgs.Empty);
        }

        /// <summary>
        /// The box the text is typed in.
        /// </summary>
        [Browsable(false)]
        public TextBox TextBox { get; }

        /// <summary>
        /// Smallest size of the drop-down; it is never narrower than the combo box.
        /// </summary>
        public Size MinimumDropDownSize { get; set; } = new Size(0, 150);

        [Browsable(false)]
        public new bool DroppedDown
        {
            get => _popup.Visible;
            set
            {
                if (value)
                    ShowPopup();
                else
                    _popup.Close();
            }
        }

        public override string Text
        {
            get => TextBox?.Text ?? base.Text;
            set
            {
                if (TextBox != null)
                    TextBox.Text = value;
                else
                    base.Text = value;
            }
        }

        /// <summary>
        /// Puts the control in the drop-down; it is shown when the combo box drops down.
        /// </summary>
        public void AddControl(Control control)
        {
            _dropDownControl = control;
            _popup.Items.Clear();
            _popup.Items.Add(new ToolStripControlHost(control) { AutoSize = false, Margin = Padding.Empty, Padding = Padding.Empty });
        }

        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            // The item list stays closed: the control's drop-down opens in its place.
            BeginInvoke(new Action(() =>
            {
                base.DroppedDown = false;
                ShowPopup();
            }));
        }

        private void ShowPopup()
        {
            if (_dropDownControl == null || _popup.Visible)
                return;
            var size = new Size(Math.Max(Width, MinimumDropDownSize.Width), Math.Max(MinimumDropDownSize.Height, 20));
            _popup.Items[0].Size = size;
            _popup.Size = size;
            _popup.Show(this, new Point(0, Height));
            _dropDownControl.Focus();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            // The text box covers the edit part, left of the drop-down arrow.
            int arrow = SystemInformation.VerticalScrollBarWidth + 2;
            TextBox.SetBounds(3, (Height - TextBox.PreferredHeight) / 2, Math.Max(0, Width - arrow - 5), TextBox.PreferredHeight);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            TextBox.BackColor = BackColor;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _popup.Dispose();
            base.Dispose(disposing);
        }
    }
}
