using System;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Marks a command name whose shortcut the user may change: the text shown for it in the
    /// shortcut list (else the menu item's text or the name's description).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public sealed class CustomizeShortcutAttribute : Attribute
    {
        public CustomizeShortcutAttribute(string text = null, bool customizable = true)
        {
            Text = text;
            Customizable = customizable;
        }

        public string Text { get; }

        public bool Customizable { get; }
    }
}
