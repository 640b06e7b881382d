/*
 * Modal message dialog whose text, buttons, optional checkbox, help tooltip and clickable text
 * ranges are configured before one of the Show overloads runs. Callers queue buttons with
 * AddButton or pass them to Show, and add links with AddLink. Show(Control) then rebases link
 * offsets for CRLF text, lays out the label, sizes and right-aligns the buttons, and opens the
 * form with ShowDialog. Each button, and Escape, writes the object-typed DialogResult before
 * closing, and OnClosing snapshots the checkbox so Checked can be read afterwards. OnShown pulls
 * the window to the foreground and focuses the first button.
 */
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Prinotix.Manager.Forms
{
    public sealed partial class CustomMessageForm : MetroForm
    {
        /// <summary>
        /// Checkbox state captured in OnClosing; part of Checked once the form has closed.
        /// </summary>
        private bool _isChecked;
        private string _helpTooltip;

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);
        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(UInt32 idAttach, UInt32 idAttachTo, bool fAttach);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool BringWindowToTop(IntPtr hWnd);
        [DllImport("kernel32.dll")]
        private static extern UInt32 GetCurrentThreadId();
        
        /// <summary>
        /// Button definitions in display order, left to right; AddButton appends, while the Show
        /// overloads taking an array replace the whole list.
        /// </summary>
        private List<Buttons> _buttons = new List<Buttons>();
        /// <summary>
        /// Clickable ranges, as offsets into Message before line-ending normalisation; Show
        /// rewrites them in place.
        /// </summary>
        private readonly List<MessageLink> _links = new List<MessageLink>();

        public CustomMessageForm()
        {
            InitializeComponent();
            UseDarkTheme = ColorTheme.UseDarkTheme;
            CheckBox.Visible = false;
            // Result left in place when the form closes by any path that does not set it.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            labelMessage.LinkClicked += labelMessage_LinkClicked;
        }

        /// <summary>
        /// True if the visible checkbox is ticked now or was ticked at closing time; a hidden
        /// checkbox never counts.
        /// </summary>
        public bool Checked => CheckBox.Visible && CheckBox.Checked || _isChecked;

        public string Caption { get; set; }
        
        public string Message { get; set; }

        /// <summary>
        /// This object-typed property hides the inherited Form.DialogResult, so writes inside this
        /// class land here; it holds whatever object a Buttons entry carries and is read after Show
        /// returns.
        /// </summary>
        public object DialogResult { get; set; }

        public string HelpTooltip
        {
            get => _helpTooltip;
            set
            {
                _helpTooltip = value;
                // An empty or whitespace value hides the ? label, and the tooltip is only set for
                // non-blank text.
                labelHelp.Visible = !string.IsNullOrWhiteSpace(_helpTooltip);
                if (!string.IsNullOrWhiteSpace(_helpTooltip))
                {
                    toolTipAdvanced1.SetToolTip(labelHelp, _helpTooltip);
                }
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // A handler in base.OnShown may already have closed and disposed the form, so the
            // foreground and focus steps are skipped.
            if (this.IsDisposed)
            {
                return;
            }
            
            BringToForeground();

            // Focuses the leftmost button, since Show adds them in list order, so Enter triggers
            // it.
            if (panelButtons.Controls.Count > 0)
            {
                panelButtons.Controls[0].Focus();
            }
        }

        /// <summary>
        /// Ściąga pasywne okno na wierzch. Zwykłe Activate() bywa ignorowane przez
        /// WinForms gdy proces PM nie ma foreground locka (okno nie dostaje fokusu i
        /// nie zamyka się za Esc/Enter bez kliknięcia) — więc jednorazowo
        /// doczepiamy się przez AttachThreadInput.
        /// </summary>
        private void BringToForeground()
        {
            IntPtr foreground = GetForegroundWindow();
            // Nothing to do if this window already has the foreground.
            if (foreground == Handle)
            {
                return;
            }

            uint ourThread = GetCurrentThreadId();
            // With no foreground window there is no thread to attach to, so 0 marks that case;
            // passing IntPtr.Zero for the process id asks only for the thread id.
            uint foregroundThread = foreground == IntPtr.Zero
                ? 0
                : GetWindowThreadProcessId(foreground, IntPtr.Zero);
            // Attaching is skipped for our own thread and when the attach call fails; attached
            // records whether a matching detach is owed.
            bool attached = foregroundThread != 0
                && foregroundThread != ourThread
                && AttachThreadInput(ourThread, foregroundThread, true);

            try
            {
                BringWindowToTop(Handle);
                SetForegroundWindow(Handle);
                Activate();
            }
            finally
            {
                // Detach only what was attached, even if activation threw, so the two threads'
                // input states are not left joined.
                if (attached)
                {
                    AttachThreadInput(ourThread, foregroundThread, false);
                }
            }
        }
        
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                // Buttons is a struct, so when no button carries Cancel, FirstOrDefault yields a
                // default value with null Text, which the next line uses to fall back to plain
                // Cancel.
                Buttons button = _buttons.FirstOrDefault(b => Equals(b.DialogResult, System.Windows.Forms.DialogResult.Cancel));
                DialogResult = button.Text != null ? button.DialogResult : System.Windows.Forms.DialogResult.Cancel;
                Close();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Snapshot the checkbox before the form is torn down so Checked still reports it.
            _isChecked = CheckBox.Visible && CheckBox.Checked;
            base.OnClosing(e);
        }

        /// <summary>
        /// Blank text leaves the checkbox hidden and ignores isChecked.
        /// </summary>
        public void SetCheckbox(string text, bool isChecked)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                CheckBox.Visible = true;
                CheckBox.Text = text;
                CheckBox.Checked = isChecked;
            }
        }
        
        /// <summary>
        /// Uses the buttons already queued with AddButton; the array copy goes back through the
        /// overload that replaces the list.
        /// </summary>
        public void Show(Control parent, string checkboxText, bool isChecked)
        {
            SetCheckbox(checkboxText, isChecked);
            Show(parent, checkboxText, isChecked, _buttons.ToArray());
        }

        public void Show(Control parent, string checkboxText, bool isChecked, params Buttons[] buttons)
        {
            SetCheckbox(checkboxText, isChecked);
            _buttons = buttons.ToList();
            Show(parent);
        }
        
        public void Show(Control parent, Buttons[] buttons)
        {
            _buttons = buttons.ToList();
            Show(parent);
        }

        public void Show(Control parent)
        {
            // Ensures the handle exists before the text, sizing and CreateGraphics steps below.
            if (!IsHandleCreated)
            {
                CreateControl();
            }

            Text = Caption;
            string message = Message ?? string.Empty;
            if (message.Contains("\r\n"))
            {
                // pozycje linków liczymy w oryginalnej stringu (z \r\n);
                // labelMessage dostaje ujednolicone \n, gdzie indeksy się skracają
                for (int i = 0; i < _links.Count; i++)
                {
                    MessageLink link = _links[i];
                    // Counts the CRLF pairs beginning before the link start; e.g. in "Ab\r\ncd" a
                    // link at 4 ('c') finds one pair at 2, so it moves to 3, which is 'c' in
                    // "Ab\ncd".
                    int crlfBefore = 0;
                    int limit = Math.Min(link.Start, message.Length);
                    int idx = message.IndexOf("\r\n", StringComparison.Ordinal);
                    while (idx >= 0 && idx < limit)
                    {
                        crlfBefore++;
                        idx = message.IndexOf("\r\n", idx + 2, StringComparison.Ordinal);
                    }
                    _links[i] = new MessageLink(link.Start - crlfBefore, link.Length, link.OnClick);
                }
                message = message.Replace("\r\n", "\n");
            }
            labelMessage.Text = message;
            ApplyLinks();

            this.SuspendLayout();
            int buttonWidth = 6;
            int buttonWidths = 0;
            var listButtonsWidth = new List<int>();
            int buttonHeight = 22;
            using (var graphics = CreateGraphics())
            {
                foreach (Buttons button in _buttons)
                {
                    Size size = TextRenderer.MeasureText(
                        graphics,
                        button.Text,
                        Font,
                        Size.Empty,
                        TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);

                    // Each button is at least 80 wide and gets 20 px beyond its text; height keeps
                    // the value from the last measured button, at least 22.
                    int desiredWidth = Math.Max(size.Width + 20, 80);
                    buttonHeight = Math.Max(size.Height + 10, 22);
                    listButtonsWidth.Add(desiredWidth);
                    buttonWidths += desiredWidth;
                }
            }

            if (_buttons.Count > 1)
            {
                // Adds the 6 px gap between neighbours; e.g. widths 80 and 110 give 196.
                buttonWidths += buttonWidth * (_buttons.Count - 1);
            }

            // With the panel's 6+6 padding, 196 becomes 208.
            int buttonsRequiredWidth = buttonWidths + panelButtons.Padding.Horizontal;

            labelMessage.AutoSize = true;

            // Width fits whichever is wider, the button row or the auto-sized message, each plus
            // 20, and is never below MinimumSize.Width (350).
            int clientWidth = Math.Max(buttonsRequiredWidth + 20, labelMessage.Width + 20);
            clientWidth = Math.Max(clientWidth, MinimumSize.Width);

            int labelTop = labelMessage.Top;
            int spacing = 12;
            int panelButtonsHeightWithPadding = panelButtons.Height;

            // Height stacks the label's top offset, its height and vertical padding, a 12 px gap,
            // the button panel and bottom paddings, plus 10.
            int clientHeight =
                labelTop
                + labelMessage.Height
                + labelMessage.Padding.Vertical
                + spacing
                + panelButtonsHeightWithPadding
                + Padding.Bottom
                + panelButtons.Padding.Bottom
                + 10;

            ClientSize = new Size(clientWidth, clientHeight);
            // Removes buttons from any earlier Show on this instance before rebuilding them.
            panelButtons.Controls.Clear();
            
            // Right-aligns the row: a 350-wide client, 6 px right padding and 196 px of buttons
            // start at 148; a row wider than the client is pinned to the left padding instead.
            int startX = ClientSize.Width - panelButtons.Padding.Right - buttonWidths;
            if (startX < panelButtons.Padding.Left)
            {
                startX = panelButtons.Padding.Left;
            }

            for (int index = 0; index < _buttons.Count; index++)
            {
                Buttons buttonData = _buttons[index];
                var button = new Prinotix.Forms.Button
                {
                    Text = buttonData.Text,
                    AutoSize = false,
                    Tag = buttonData.DialogResult,
                    Height = buttonHeight,
                    Width = listButtonsWidth[index]
                };
                
                // Captures this entry's own result; the click stores it and closes, which ends
                // ShowDialog.
                button.Click += (sender, e) =>
                {
                    DialogResult = buttonData.DialogResult;
                    Close();
                };

                panelButtons.Controls.Add(button);
                // Centers vertically in the panel: a 26-high panel and a 22-high button give top
                // 2.
                button.Location = new Point(
                    startX,
                    (panelButtons.Height - button.Height) / 2);
                startX += listButtonsWidth[index] + buttonWidth;
            }

            this.ResumeLayout(performLayout: false);
            this.PerformLayout();
            ColorTheme.SetColor(this, false);
            // Despite the method's name, this call blocks until the dialog closes.
            ShowDialog(parent);
        }
        
        /// <summary>
        /// Shows the dialog modally.
        /// </summary>
        /// <param name="parent">The owner control.</param>
        /// <param name="caption">Dialog caption.</param>
        /// <param name="message">Dialog message.</param>
        /// <param name="buttons">Buttons.</param>
        public void ShowDialog(Control parent, string caption, string message, params Buttons[] buttons)
        {
            Caption = caption;
            Message = message;
            Show(parent, buttons);
        }

        /// <summary>
        /// Appends to the list used by Show(Control, string, bool); the array-taking overloads
        /// discard it.
        /// </summary>
        public void AddButton(string text, DialogResult result)
        {
            _buttons.Add(new Buttons(text, result));
        }

        /// <summary>
        /// Empty ranges and null handlers are dropped; start is not range-checked until ApplyLinks.
        /// </summary>
        public void AddLink(int start, int length, Action onClick)
        {
            if (length > 0 && onClick != null)
            {
                _links.Add(new MessageLink(start, length, onClick));
            }
        }

        private void ApplyLinks()
        {
            labelMessage.Links.Clear();
            // With links present, mnemonics are turned off so '&' stays a visible character and
            // the link offsets line up with the text.
            labelMessage.UseMnemonic = _links.Count == 0;

            int textLength = labelMessage.Text?.Length ?? 0;
            foreach (MessageLink link in _links)
            {
                // Ranges falling outside the final text are skipped silently rather than added.
                if (link.Start >= 0 && link.Start + link.Length <= textLength)
                {
                    // The Action is stored as the link's data and invoked by
                    // labelMessage_LinkClicked.
                    labelMessage.Links.Add(link.Start, link.Length, link.OnClick);
                }
            }
        }

        private void labelMessage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            (e.Link.LinkData as Action)?.Invoke();
        }

        private readonly struct MessageLink
        {
            public readonly int Start;
            public readonly int Length;
            public readonly Action OnClick;

            public MessageLink(int start, int length, Action onClick)
            {
                Start = start;
                Length = length;
                OnClick = onClick;
            }
        }

        public struct Buttons
        {
            public readonly object DialogResult;
            public readonly string Text;

            public Buttons(string text, object dialogResult)
            {
                Text = text;
                DialogResult = dialogResult;
            }
        }
    }
}
