using System.Windows.Forms;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// A panel painted through a back buffer, so drawing in its Paint handler does not flicker.
    /// </summary>
    public class DoubleBufferPanel : Panel
    {
        public DoubleBufferPanel()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            UpdateStyles();
        }
    }
}
