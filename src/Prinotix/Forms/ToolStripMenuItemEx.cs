using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A menu item whose image is drawn at its own size (a colour swatch, a tag mark) rather than
    /// scaled to the menu's image size.
    /// </summary>
    public class ToolStripMenuItemEx : ToolStripMenuItem
    {
        public ToolStripMenuItemEx()
        {
            ImageScaling = ToolStripItemImageScaling.None;
        }

        public ToolStripMenuItemEx(string text) : base(text)
        {
            ImageScaling = ToolStripItemImageScaling.None;
        }
    }
}
