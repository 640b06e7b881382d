/*
 * Two small dialogs that ask where scene assets should point: one file's new path, or one folder
 * for several assets. Each can also offer to move the files on disk, but only when a shell
 * connection is available. Both forms build their controls in the constructor and hand them to the
 * shared AddFields. AddFields docks the controls top down above an OK/Cancel row and sizes the
 * form to fit. Callers read the trimmed path and the rename choice after the dialog closes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;

namespace Prinotix.Manager.Forms
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    /// <summary>
    /// Asks for the new path of one scene asset: the path, and whether the file on disk is renamed
    /// with its link (offered only where the file can be moved).
    /// </summary>
    public class RenameAssetFileForm : MetroForm
    {
        private readonly TextBox _path = new TextBox { Dock = DockStyle.Top };
        private readonly System.Windows.Forms.CheckBox _renameOnDrive = new System.Windows.Forms.CheckBox { Dock = DockStyle.Top, AutoSize = true };

        public RenameAssetFileForm(string assetFileName, string resolvedFile, string status, bool connectToShell)
        {
            Text = Resources.RenameAsset_Title;
            // The field starts with the resolved file when there is one; otherwise it starts with
            // the asset's own file name.
            _path.Text = string.IsNullOrWhiteSpace(resolvedFile) ? assetFileName : resolvedFile;
            _renameOnDrive.Text = Resources.RenameAsset_RenameOnDrive;
            // Without a shell connection the box is greyed out, and AllowShellRename then returns
            // false whatever its check state.
            _renameOnDrive.Enabled = connectToShell;
            var status_ = new System.Windows.Forms.Label { Dock = DockStyle.Top, AutoSize = true, Text = Resources.RenameAsset_FileStatusPrefix + " " + status };
            var file = new System.Windows.Forms.Label { Dock = DockStyle.Top, AutoSize = true, Text = Resources.RenameAsset_File + " " + assetFileName };
            AddFields(this, file, status_, _path, _renameOnDrive);
        }

        /// <summary>
        /// Leading and trailing spaces the user typed are dropped.
        /// </summary>
        public string FilePath => _path.Text.Trim();

        public bool AllowShellRename => _renameOnDrive.Enabled && _renameOnDrive.Checked;

        /// <summary>Lays the fields out top down above an OK/Cancel row.</summary>
        internal static void AddFields(Form form, params Control[] fields)
        {
            var ok = new System.Windows.Forms.Button { Text = Resources.Common_OK, DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var cancel = new System.Windows.Forms.Button { Text = Resources.Common_Cancel, DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            // Both buttons dock right, so Cancel (added second) takes the right edge and OK sits
            // to its left.
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            form.Controls.Add(buttons);
            // A docked control added later is laid out nearer the edge, so adding the fields in
            // reverse leaves fields[0] at the very top and the rest in their given order.
            foreach (Control field in fields.Reverse())
                form.Controls.Add(field);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            form.Width = 520;
            // The height allows 60 pixels for the frame, the button row and each field plus 6.
            // Four fields 20 pixels high would give 60 + 30 + 4 × 26 = 194.
            form.Height = 60 + buttons.Height + fields.Sum(field => field.Height + 6);
            form.StartPosition = FormStartPosition.CenterParent;
        }
    }

    /// <summary>
    /// Asks for the folder the selected scene assets are pointed at: one of the folders they are in,
    /// or another, and whether the files are moved there too.
    /// </summary>
    public class SetAssetsPathForm : MetroForm
    {
        private readonly System.Windows.Forms.ComboBox _folder = new System.Windows.Forms.ComboBox { Dock = DockStyle.Top };
        private readonly System.Windows.Forms.CheckBox _moveFiles = new System.Windows.Forms.CheckBox { Dock = DockStyle.Top, AutoSize = true };

        public SetAssetsPathForm(string initialDir, List<string> paths, bool connectToShell)
        {
            Text = Resources.Forms_SetPath;
            // A null list gives an empty drop-down. Repeated folders are listed once, in their
            // first order.
            _folder.Items.AddRange((paths ?? new List<string>()).Distinct().Cast<object>().ToArray());
            // The initial folder wins if it isn't blank; otherwise the first listed folder is
            // used, or empty text when there is none.
            _folder.Text = !string.IsNullOrWhiteSpace(initialDir) ? initialDir : paths?.FirstOrDefault() ?? string.Empty;
            _moveFiles.Text = Resources.RenameAsset_RenameOnDrive;
            _moveFiles.Enabled = connectToShell;
            var browse = new System.Windows.Forms.Button { Text = "…", Dock = DockStyle.Top };
            browse.Click += (sender, e) =>
            {
                // The browser starts at the typed folder only if that folder exists; otherwise it
                // gets an empty start path.
                using var browser = new FolderBrowser(Directory.Exists(_folder.Text) ? _folder.Text : string.Empty, false);
                if (browser.ShowDialog(this) == DialogResult.OK)
                    _folder.Text = browser.SelectedPath;
            };
            // The browse button sits between the folder box and the move check.
            RenameAssetFileForm.AddFields(this, _folder, browse, _moveFiles);
        }

        public string FilePath => _folder.Text.Trim();

        /// <summary>
        /// As in RenameAssetFileForm, a check on a disabled box does not count.
        /// </summary>
        public bool AllowShellRename => _moveFiles.Enabled && _moveFiles.Checked;
    }
}
