using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// One row of a rename: the list item it came from, its old and new name, and the file the old
    /// name resolved to.
    /// </summary>
    public sealed class ListItemRename
    {
        public ListItemRename(ListItemBase item, string oldFileName, string newFileName, string resolvedFileName)
        {
            Item = item;
            OldFileName = oldFileName;
            NewFileName = newFileName;
            ResolvedFileName = resolvedFileName;
        }

        public ListItemBase Item { get; }

        public string OldFileName { get; }

        public string NewFileName { get; }

        public string ResolvedFileName { get; }
    }
}
