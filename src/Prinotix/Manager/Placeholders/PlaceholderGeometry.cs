/*
 * Enumerates the shapes a placeholder can take: cube, sphere, image icon or text.
 */
using System.Windows.Forms;
using Autodesk.Max;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Placeholders;

public enum PlaceholderGeometry
{
    Cube,
    Sphere,
    ImageIcon,
    Text
}
