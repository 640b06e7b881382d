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

        /// <summary>
        /// The menu the entry opens. Null gives the entry an empty menu of its own: .NET's setter takes null so,
        /// Mono's throws.
        /// </summary>
        public new ToolStripDropDown DropDown
        {
            get => base.DropDown;
            set => base.DropDown = value ?? CreateDefaultDropDown();
        }
    }
}
