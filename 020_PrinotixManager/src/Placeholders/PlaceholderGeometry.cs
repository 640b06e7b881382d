using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Controls.Interface;
using Prinotix.Controls.Interface.Flyout;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Placeholders;

/// <summary>
/// Shape drawn in place of an unloaded asset.
/// </summary>
public enum PlaceholderGeometry
{
    Cube,
    Sphere,
    ImageIcon,
    Text
}
