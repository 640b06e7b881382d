using System;

namespace Prinotix.Forms.ShellControls
{
    /// <summary>
    /// The placeholder child of a folder node whose subfolders are not loaded yet: it gives the node its
    /// expand glyph and is replaced when the node is filled.
    /// </summary>
    [Serializable]
    public class DefaultNode : ShellTreeNode
    {
        public DefaultNode()
        {
            Text = string.Empty;
        }
    }
}
