using System;

namespace Prinotix.ComponentModel
{
    /// <summary>
    /// Marks a MAXScript command as one the user may put on a shortcut, a toolbar or a menu, for
    /// the given products, under the given caption.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public sealed class CustomizeInterfaceAttribute : Attribute
    {
        public CustomizeInterfaceAttribute(bool shortcut, bool toolbar, bool menu, Product.Plugin[] supportedPlugins, string caption)
        {
            Shortcut = shortcut;
            Toolbar = toolbar;
            Menu = menu;
            SupportedPlugins = supportedPlugins ?? Array.Empty<Product.Plugin>();
            Caption = caption;
        }

        public bool Shortcut { get; }
        public bool Toolbar { get; }
        public bool Menu { get; }
        public Product.Plugin[] SupportedPlugins { get; }
        public string Caption { get; }
    }
}
