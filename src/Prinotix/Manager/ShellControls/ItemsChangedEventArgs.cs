/*
 * Two argument types for list events: one lets handlers cancel a sort and ask to keep the
 * selection, the other names what collection change happened.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace Prinotix.Manager.ShellControls
{
    public class BeforeSortItemsEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public bool RestoreSelection { get; set; }

        public BeforeSortItemsEventArgs(bool cancel, bool restoreSelection = false)
        { this.Cancel = cancel; this.RestoreSelection = restoreSelection; }
        /// <summary>
        /// Because C# prefers the overload that needs no default filled in, new
        /// BeforeSortItemsEventArgs(true) binds here, which sets RestoreSelection true and Cancel
        /// false.
        /// </summary>
        public BeforeSortItemsEventArgs(bool restoreSelection = false)
            : this(false, restoreSelection)
        { }
    }

    public class ItemsChangedEventArgs : EventArgs
    {
        public ListViewItem[] Items { get; private set; }
        public NotifyCollectionChangedAction Type { get; private set; }

        /// <summary>
        /// The array is stored as given, not copied.
        /// </summary>
        public ItemsChangedEventArgs(NotifyCollectionChangedAction type, ListViewItem[] items)
        { this.Items = items; this.Type = type; }
    }
}
