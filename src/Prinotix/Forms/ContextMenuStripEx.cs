using System.ComponentModel;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A context menu drawn by the theme's renderer; it takes the theme's colours each time it opens,
    /// so items added later and a switched theme are covered.
    /// </summary>
    public class ContextMenuStripEx : ContextMenuStrip
    {
        public ContextMenuStripEx()
        {
            Renderer = ColorTheme.GetToolStripRenderer();
        }

        public ContextMenuStripEx(IContainer container) : base(container)
        {
            Renderer = ColorTheme.GetToolStripRenderer();
        }

        protected override void OnOpening(CancelEventArgs e)
        {
            ColorTheme.UpdateContextMenuColor(this);
            base.OnOpening(e);
        }
    }
}
