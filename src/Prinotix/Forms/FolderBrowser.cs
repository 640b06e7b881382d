using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A folder picker that opens at a given folder: SelectedPath is the folder chosen, FileNames
    /// the folders chosen (the one folder; the system picker selects a single folder).
    /// </summary>
    public class FolderBrowser : CommonDialog
    {
        public FolderBrowser() : this(string.Empty, false)
        {
        }

        public FolderBrowser(string path, bool multiSelect)
        {
            SelectedPath = path ?? string.Empty;
            MultiSelect = multiSelect;
        }

        public string Title { get; set; } = string.Empty;

        public string SelectedPath { get; set; }

        public bool MultiSelect { get; }

        [Browsable(false)]
        public string[] FileNames { get; private set; } = Array.Empty<string>();

        /// <summary>Whether the dialog was disposed (the collect panel makes a new one then).</summary>
        public bool IsDisposed { get; private set; }

        protected override void Dispose(bool disposing)
        {
            IsDisposed = true;
            base.Dispose(disposing);
        }

        public override void Reset()
        {
            SelectedPath = string.Empty;
            FileNames = Array.Empty<string>();
        }

        protected override bool RunDialog(IntPtr hwndOwner)
        {
            using (var dialog = new FolderBrowserDialog
            {
                Description = Title,
                ShowNewFolderButton = true,
                SelectedPath = Directory.Exists(SelectedPath) ? SelectedPath : string.Empty
            })
            {
                if (dialog.ShowDialog(Control.FromHandle(hwndOwner)) != DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                FileNames = new[] { dialog.SelectedPath };
                return true;
            }
        }
    }
}
