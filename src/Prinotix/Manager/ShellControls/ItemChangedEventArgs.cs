/*
 * Reports a changed list item together with either its control type or a Type.
 */
using Prinotix.Forms;
using System;

namespace Prinotix.Manager.ShellControls
{
    public class ItemChangedEventArgs : EventArgs
    {
        public ItemControlType ItemType { get; }
        public ListItemBase Item { get; private set; }
        public Type Type { get; private set; }

        /// <summary>
        /// This chain passes a null Type, so Type is null here, while the other constructor leaves
        /// ItemType at its default.
        /// </summary>
        public ItemChangedEventArgs(ListItemBase item, ItemControlType itemType) : this (item, null)
        {
            this.ItemType = itemType;
        }

        public ItemChangedEventArgs(ListItemBase item, Type type)
        {
            this.Item = item;
            this.Type = type;
        }
    }
}
