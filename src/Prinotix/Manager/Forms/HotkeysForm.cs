using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Manager.Commands;

namespace Prinotix.Manager.Forms
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    using Shortcut = Prinotix.Configuration.Shortcut;
    /// <summary>
    /// The window's keyboard shortcuts: each command with its key. A customizable command takes the key combination
    /// pressed while it is selected (Delete clears it); OK keeps the changes in the settings folder.
    /// </summary>
    public sealed class HotkeysForm : MetroForm
    {
        private readonly SystemShortcuts _store;
        private readonly ListView _list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        public HotkeysForm(string settingsPath)
        {
            _store = new SystemShortcuts(settingsPath);
            Text = Resources.MainForm_HotKeys;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 420);
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            KeyPreview = true;

            _list.Columns.Add(Resources.Common_Name, 300);
            _list.Columns.Add(Resources.MainForm_HotKeys, 140);
            var stored = _store.GetShortcuts();
            foreach (var shortcut in CommandManager.Shortcuts.OrderBy(shortcut => shortcut.Description ?? shortcut.Name))
            {
                var current = stored.FirstOrDefault(saved => saved.Name == shortcut.Name && shortcut.Customizable);
                var shown = current.Name != null ? current : shortcut;
                _list.Items.Add(new ListViewItem(new[] { shortcut.Description ?? shortcut.Name, Shortcut.PrintShortcut(shown.Key) }) { Tag = shown });
            }
            _list.KeyDown += List_KeyDown;

            var ok = new Prinotix.Forms.Button { Text = Resources.Common_OK, DialogResult = DialogResult.OK, Dock = DockStyle.Right, Width = 90 };
            var cancel = new Prinotix.Forms.Button { Text = Resources.Common_Cancel, DialogResult = DialogResult.Cancel, Dock = DockStyle.Right, Width = 90 };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 32, Padding = new Padding(4) };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Controls.Add(_list);
            Controls.Add(buttons);
            CancelButton = cancel;
            ok.Click += (sender, e) => _store.UpdateShortcuts(_list.Items.Cast<ListViewItem>().Select(item => (Shortcut)item.Tag).Where(shortcut => shortcut.Customizable));
        }

        private void List_KeyDown(object sender, KeyEventArgs e)
        {
            if (_list.SelectedItems.Count != 1 || !(_list.SelectedItems[0].Tag is Shortcut shortcut) || !shortcut.Customizable)
                return;
            Keys key = e.KeyCode == Keys.Delete ? Keys.None : e.KeyData;
            if (key != Keys.None && (e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.Menu))
                return;
            shortcut.Key = key;
            _list.SelectedItems[0].Tag = shortcut;
            _list.SelectedItems[0].SubItems[1].Text = Shortcut.PrintShortcut(key);
            e.Handled = e.SuppressKeyPress = true;
        }
    }
}
