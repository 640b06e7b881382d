using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A table layout panel painted through a back buffer, so relayouts of many cells do not flicker.
    /// </summary>
    public class TableLayoutPanelEx : TableLayoutPanel
    {
        public TableLayoutPanelEx()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
        }
    }
}
