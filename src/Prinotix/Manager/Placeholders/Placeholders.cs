using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Manager.Placeholders;

/// <summary>
/// The text that stands in the explorer panel's preview while it shows no picture.
/// </summary>
public class PreviewPlaceholder : Label
{
    public PreviewPlaceholder()
    {
        TextAlign = ContentAlignment.MiddleCenter;
        ForeColor = SystemColors.GrayText;
        BackColor = ThemeColors.DarkColorPanel;
        Visible = false;
    }

    public string PlaceholderText
    {
        get => Text;
        set => Text = value;
    }
}

/// <summary>
/// The text that stands in the explorer panel's gallery while its tab has nothing to show.
/// </summary>
public class GalleryPlaceholder : PreviewPlaceholder
{
    public GalleryPlaceholder()
    {
        PlaceholderText = Prinotix.Manager.Localization.Properties.Resources.ExplorerPanel_Gallery;
    }
}
