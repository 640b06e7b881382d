/*
 * Builds a themed dialog with an optional icon, a message, an optional check box and a row of
 * buttons chosen by MessageBoxButtons. Message, the button texts, CheckBoxText, FitButtons and
 * DefaultButton are read only in OnLoad, so they must be set before the dialog is shown. OnLoad
 * creates every control at a fixed position, sizes the window around them and picks the accept and
 * cancel buttons. The pressed button's DialogResult closes the dialog, and Checked then reports
 * the check box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A themed message box whose button texts can be changed (Yes, No, OK, Cancel) and which can
    /// carry a check box ("do not ask again"); ShowDialog returns the DialogResult of the button
    /// pressed.
    /// </summary>
    public class MessageBoxEx : MetroForm
    {
        /// <summary>
        /// Pixel spacing used for the outer margin and for the space between controls and between
        /// buttons.
        /// </summary>
        private const int Gap = 10;

        private readonly MessageBoxButtons _buttons;
        private readonly MessageBoxIcon _icon;
        private CheckBox _checkBox;
        /// <summary>
        /// Holds Checked until OnLoad has made the check box; from then on the check box itself is
        /// read and written.
        /// </summary>
        private bool _checked;

        public MessageBoxEx() : this(MessageBoxButtons.YesNo, MessageBoxIcon.Question)
        {
        }

        public MessageBoxEx(MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            _buttons = buttons;
            _icon = icon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            // A zero-height header leaves the whole client area to OnLoad, which places controls
            // from y = Gap.
            HeaderPanel.Height = 0;
        }

        public string Caption
        {
            get => Text;
            set => Text = value;
        }

        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Text of a check box under the message; empty shows none.
        /// </summary>
        public string CheckBoxText { get; set; } = string.Empty;

        /// <summary>
        /// Whether the check box was ticked when the dialog closed.
        /// </summary>
        public bool Checked
        {
            get => _checkBox?.Checked ?? _checked;
            set
            {
                _checked = value;
                if (_checkBox != null)
                    _checkBox.Checked = value;
            }
        }

        /// <summary>
        /// Sizes each button to its text instead of one common width.
        /// </summary>
        public bool FitButtons { get; set; }

        public MessageBoxDefaultButton DefaultButton { get; set; } = MessageBoxDefaultButton.Button1;

        public string Yes { get; set; } = "Yes";
        public string No { get; set; } = "No";
        public string OK { get; set; } = "OK";
        public string Cancel { get; set; } = "Cancel";
        public string Abort { get; set; } = "Abort";
        public string Retry { get; set; } = "Retry";
        public string Ignore { get; set; } = "Ignore";

        /// <summary>
        /// Buttons are listed in on-screen order from left to right, and DefaultButton counts in
        /// this order. Any value not matched here shows a single OK button.
        /// </summary>
        private IEnumerable<(string Text, DialogResult Result)> GetButtons()
        {
            switch (_buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { (OK, DialogResult.OK), (Cancel, DialogResult.Cancel) };
                case MessageBoxButtons.YesNo: return new[] { (Yes, DialogResult.Yes), (No, DialogResult.No) };
                case MessageBoxButtons.YesNoCancel: return new[] { (Yes, DialogResult.Yes), (No, DialogResult.No), (Cancel, DialogResult.Cancel) };
                case MessageBoxButtons.RetryCancel: return new[] { (Retry, DialogResult.Retry), (Cancel, DialogResult.Cancel) };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { (Abort, DialogResult.Abort), (Retry, DialogResult.Retry), (Ignore, DialogResult.Ignore) };
                default: return new[] { (OK, DialogResult.OK) };
            }
        }

        /// <summary>
        /// Hand, Stop, Exclamation and Asterisk share their values with Error, Warning and
        /// Information and are matched by these cases. None gives null, so no picture box is made
        /// and no icon space is reserved.
        /// </summary>
        private static Icon GetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Question: return SystemIcons.Question;
                case MessageBoxIcon.Warning: return SystemIcons.Warning;
                case MessageBoxIcon.Error: return SystemIcons.Error;
                case MessageBoxIcon.Information: return SystemIcons.Information;
                default: return null;
            }
        }

        /// <summary>
        /// Lays out icon, message, check box and buttons from the properties set after construction.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            SuspendLayout();
            int left = Gap;
            var icon = GetIcon(_icon);
            if (icon != null)
            {
                Controls.Add(new PictureBox { Image = icon.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize, Location = new Point(Gap, Gap) });
                left += icon.Width + Gap;
            }

            // The 420-pixel width limit with word wrap makes long text grow downward instead of
            // sideways. UseMnemonic is off so an '&' in the message shows as written.
            var messageSize = TextRenderer.MeasureText(Message, Font, new Size(420, int.MaxValue), TextFormatFlags.WordBreak);
            var label = new Label { Text = Message, Location = new Point(left, Gap), Size = messageSize + new Size(4, 4), UseMnemonic = false };
            Controls.Add(label);
            // The next row starts below whichever is taller, the message or the icon.
            int bottom = Math.Max(label.Bottom, icon != null ? Gap + icon.Height : 0) + Gap;

            if (!string.IsNullOrEmpty(CheckBoxText))
            {
                _checkBox = new CheckBox { Text = CheckBoxText, AutoSize = true, Location = new Point(left, bottom), Checked = _checked };
                Controls.Add(_checkBox);
                bottom = _checkBox.Bottom + Gap;
            }

            var buttons = new List<Button>();
            int commonWidth = 75;
            foreach (var (text, result) in GetButtons())
            {
                var button = new Button { Text = text, DialogResult = result, Height = 25 };
                // A text measuring 90 pixels gives a 110-pixel button, and no button is narrower
                // than 75. Without FitButtons, commonWidth then widens every button to the widest
                // one, here 110.
                button.Width = Math.Max(75, TextRenderer.MeasureText(text, Font).Width + 20);
                commonWidth = Math.Max(commonWidth, button.Width);
                buttons.Add(button);
            }
            if (!FitButtons)
                buttons.ForEach(b => b.Width = commonWidth);

            int buttonsWidth = 0;
            // Each button adds its width plus one Gap, so two 75-pixel buttons give buttonsWidth
            // 170. Then x = width - 170 right-aligns the row and leaves one Gap after the last
            // button. The window is as wide as the message or check box plus a margin, or as the
            // buttons, whichever is more.
            buttons.ForEach(b => buttonsWidth += b.Width + Gap);
            int width = Math.Max(Math.Max(label.Right, _checkBox?.Right ?? 0) + Gap, buttonsWidth + Gap);
            int x = width - buttonsWidth;
            foreach (var button in buttons)
            {
                button.Location = new Point(x, bottom);
                x += button.Width + Gap;
                Controls.Add(button);
            }
            ClientSize = new Size(width, bottom + 25 + Gap);

            // The index is clamped to the buttons that exist, so YesNo with Button3 makes No the
            // default.
            int defaultIndex = DefaultButton == MessageBoxDefaultButton.Button3 ? 2 : DefaultButton == MessageBoxDefaultButton.Button2 ? 1 : 0;
            var defaultButton = buttons[Math.Min(defaultIndex, buttons.Count - 1)];
            AcceptButton = defaultButton;
            ActiveControl = defaultButton;
            // Escape presses Cancel when there is one, or the only button of a one-button box.
            // Yes/No and Abort/Retry/Ignore get no cancel button.
            CancelButton = buttons.Find(b => b.DialogResult == DialogResult.Cancel) ?? (buttons.Count == 1 ? buttons[0] : null);

            ColorTheme.SetColor(this, false);
            ResumeLayout(true);
            // base.OnLoad raises Load and clears BeforeLoad, and it is called last so both happen
            // only after the layout is complete.
            base.OnLoad(e);
        }
    }
}
