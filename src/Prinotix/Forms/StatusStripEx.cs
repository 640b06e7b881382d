using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A status strip drawn by the theme's renderer, without the sizing grip.
    /// </summary>
    public class StatusStripEx : StatusStrip
    {
        public StatusStripEx()
        {
            Renderer = ColorTheme.GetToolStripRenderer();
            SizingGrip = false;
        }
    }
}
