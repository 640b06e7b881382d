/*
 * Lists each shortcut known to CommandManager as a checkable row, sorted by description or name,
 * with its printed key. Rows of shortcuts that are not customizable cannot change their tick. OK
 * copies each customizable row's tick into its Shortcut, passes it to CommandManager, and hands
 * that set to the SystemShortcuts store built from the settings path.
 */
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
    /// The window's keyboard shortcuts: each command with its key. A customizable command's shortcut is allowed while
    /// ticked; OK applies the changes to the window's commands and keeps them in the settings folder.
    /// </summary>
    public sealed class HotkeysForm : MetroForm
    {
        private readonly SystemShortcuts _store;
        /// <summary>
        /// Each row's checkbox carries its shortcut's Enabled flag, and the ticks are read back
        /// only when OK is clicked.
        /// </summary>
        private readonly ListView _list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, CheckBoxes = true };

        public HotkeysForm(string settingsPath)
        {
            _store = new SystemShortcuts(settingsPath);
            Text = Resources.MainForm_HotKeys;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 420);
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;

            _list.Columns.Add(Resources.Common_Name, 300);
            _list.Columns.Add(Resources.MainForm_HotKeys, 140);
            foreach (var shortcut in CommandManager.Shortcuts.OrderBy(shortcut => shortcut.Description ?? shortcut.Name))
            {
                // The Tag keeps the Shortcut, which both the ItemCheck handler and the OK handler
                // read back.
                _list.Items.Add(new ListViewItem(new[] { shortcut.Description ?? shortcut.Name, Shortcut.PrintShortcut(shortcut.Key) })
                    { Tag = shortcut, Checked = shortcut.Enabled });
            }
            // Only the customizable shortcuts can be switched off.
            _list.ItemCheck += (sender, e) =>
            {
                // The handler is attached only after the rows are filled, so the initial ticks
                // taken from Enabled are not reverted; setting NewValue back to CurrentValue
                // cancels a click on a row that is not customizable.
                if (!((Shortcut)_list.Items[e.Index].Tag).Customizable)
                    e.NewValue = e.CurrentValue;
            };

            var ok = new Prinotix.Forms.Button { Text = Resources.Common_OK, DialogResult = DialogResult.OK, Dock = DockStyle.Right, Width = 90 };
            var cancel = new Prinotix.Forms.Button { Text = Resources.Common_Cancel, DialogResult = DialogResult.Cancel, Dock = DockStyle.Right, Width = 90 };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 32, Padding = new Padding(4) };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            // The list is added before the button panel so that, being docked last, it fills the
            // space the bottom panel leaves.
            Controls.Add(_list);
            Controls.Add(buttons);
            CancelButton = cancel;
            ok.Click += (sender, e) =>
            {
                // ToList forces the deferred Select to run; its lambda holds the side effects of
                // copying the tick and updating CommandManager, and none of them would happen
                // without it.
                var changed = _list.Items.Cast<ListViewItem>().Where(item => ((Shortcut)item.Tag).Customizable).Select(item =>
                {
                    var shortcut = (Shortcut)item.Tag;
                    shortcut.Enabled = item.Checked;
                    CommandManager.UpdateShortcut(shortcut);
                    return shortcut;
                }).ToList();
                _store.UpdateShortcuts(changed);
            };
        }
    }
}
