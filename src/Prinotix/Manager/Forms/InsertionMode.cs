/*
 * Lists the allowed insertion positions, numbered from zero, so AnyPlace is the enum's default
 * value.
 */
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Configuration;
using Prinotix.MaxBindings;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Forms;

public enum InsertionMode
{
    AnyPlace = 0,
    BeforeOnly,
    AfterOnly,
    Disable
}
