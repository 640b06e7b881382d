/*
 * Carries a list view item and its ListItemControl to handlers of item-control events. Both
 * properties are set once in the constructor and are read-only afterwards, because their setters
 * are private.
 */
using System;
using System.CodeDom;
using System.Windows.Forms;
using Prinotix.Forms;
using static Prinotix.Manager.Configuration;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Assets;

// ReSharper disable once CheckNamespace
namespace Prinotix.Manager.ShellControls
{
    public class ItemControlEventArgs : EventArgs
    {
        public ListItemControl ListItemControl { get; private set; }
        public ListViewItem Item { get; private set; }
        public ItemControlEventArgs(ListViewItem item, ListItemControl itemControl)
        {
            Item = item;
            ListItemControl = itemControl;
        }
    }
}
