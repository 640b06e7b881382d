/*
 * Carries the ListItemBase that an event reports, set once in the constructor.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Prinotix.Manager.ShellControls
{
    public class LockedItemEventArgs : EventArgs
    {
        public ListItemBase Item { get; private set; }
        public LockedItemEventArgs(ListItemBase item)
        {
            Item = item;
        }
    }
}
