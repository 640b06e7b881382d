using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// An entry of a HeaderMenu that opens the given drop-down menu.
    /// </summary>
    public class HeaderMenuItem : ToolStripMenuItem
    {
        public HeaderMenuItem()
        {
        }

        public HeaderMenuItem(string text, ToolStripDropDown dropDown) : base(text)
        {
            DropDown = dropDown;
        }
    }
}
