/*
 * A shell list item for a file whose MaxFileInfo is built on first use from Name. SetShell drops
 * that cache, so the next FileInfo read builds it again.
 */
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization;
using System.Windows.Forms;

namespace Prinotix.Manager.ShellControls
{
    public class MaxFileListItem : ShellListItem
    {
        /// <summary>
        /// Null means not yet loaded; SetShell sets it back to null.
        /// </summary>
        private volatile MaxFileInfo fileInfo;

        public MaxFileListItem(string text)
            : base(text)
        {
        }

        public MaxFileListItem(ShellData shell, string[] subItems)
            : base(shell, subItems)
        {
        }

        /// <summary>
        /// No shell is given, so Name carries the file path that FileInfo later reads.
        /// </summary>
        public MaxFileListItem(string file, string[] subItems)
            : base(null, subItems)
        {
            this.Name = file;
        }

        public override void SetShell(ShellData shell)
        {
            base.SetShell(shell);
            fileInfo = null;
        }

        public virtual MaxFileInfo FileInfo
        {
            get
            {
                // A blank Name returns null and builds nothing, so callers must handle null.
                if (fileInfo != null || string.IsNullOrWhiteSpace(this.Name)) return fileInfo;
                fileInfo = new MaxFileInfo(this.Name, true);
                return fileInfo;
            }
        }

        /// <summary>
        /// These two read the cache without building it.
        /// </summary>
        public bool IsFileInfoLoaded { get { return fileInfo != null; } }
        public MaxFileInfo FileInfoIfLoaded { get { return fileInfo; } }
    }
}
