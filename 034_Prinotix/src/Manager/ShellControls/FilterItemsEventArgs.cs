using System;
using System.Collections.Generic;

namespace Prinotix.Manager.ShellControls
{
    public class FilterItemsEventArgs : EventArgs
    {
        public List<ListItemBase> Items { get; set; }
        public bool IsChanged { get; set; }

        public FilterItemsEventArgs(List<ListItemBase> items)
        {
            this.Items = items;
            // Starts as changed. A handler clears it when it leaves Items as they were.
            this.IsChanged = true;
        }
    }
}
