/*
 * Bundles a tree folder node, a parent list item and file paths for a request to add materials;
 * every property is read-only except Handled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Prinotix.MaxOps
{
    public class AddMaterialsToDatabaseEventArgs : EventArgs
    {
        public AddMaterialsToDatabaseEventArgs(TreeNode matFolder, ListViewItem parentItem, IEnumerable<string> files, bool silentMode = false)
        {
            MaterialLibrary = matFolder;
            ParentItem = parentItem;
            Files = files;
            SilentMode = silentMode;
        }
        public TreeNode MaterialLibrary { get; }
        public ListViewItem ParentItem { get; }
        public IEnumerable<string> Files { get; }
        public bool SilentMode { get; }
        /// <summary>
        /// Starts false; a handler sets it to show the request was dealt with.
        /// </summary>
        public bool Handled { get; set; } = false;
    }
}
