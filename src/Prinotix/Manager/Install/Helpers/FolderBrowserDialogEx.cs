using System.Windows.Forms;

namespace Prinotix.Manager.Install.Helpers
{
    /// <summary>
    /// The installer's folder chooser, on the system folder dialog: <see cref="Title"/> is its
    /// description; the dialog always shows the chosen path.
    /// </summary>
    internal sealed class FolderBrowserDialogEx
    {
        public string SelectedPath { get; set; }
        public bool ShowNewFolderButton { get; set; }
        public bool ShowCheckBox { get; set; }
        public bool ShowEditbox { get; set; }
        public string Title { get; set; }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            using (var dialog = new FolderBrowserDialog
            {
                SelectedPath = SelectedPath,
                ShowNewFolderButton = ShowNewFolderButton,
                Description = Title
            })
            {
                var result = dialog.ShowDialog(owner);
                SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
