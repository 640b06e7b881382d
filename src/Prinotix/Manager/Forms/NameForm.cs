using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// Asks for a name (a new catalogue, reference set or preset), starting from the one given.
    /// ReturnName holds the text once OK is pressed, already while the form closes.
    /// </summary>
    public class NameForm : MetroForm
    {
        private readonly TextBoxEx _textBox;

        public NameForm(string name)
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 76);
            _textBox = new TextBoxEx { Text = name ?? string.Empty, Location = new Point(12, 12), Width = 296 };
            var ok = new Prinotix.Forms.Button { Text = Localization.Properties.Resources.Common_OK, Location = new Point(132, 44), Size = new Size(84, 24) };
            var cancel = new Prinotix.Forms.Button { Text = Localization.Properties.Resources.Common_Cancel, Location = new Point(224, 44), Size = new Size(84, 24), DialogResult = DialogResult.Cancel };
            ok.Click += (sender, e) =>
            {
                ReturnName = _textBox.Text;
                DialogResult = DialogResult.OK;
            };
            Controls.AddRange(new Control[] { _textBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ColorTheme.SetColor(this, false);
        }

        public string ReturnName { get; private set; }
    }
}
