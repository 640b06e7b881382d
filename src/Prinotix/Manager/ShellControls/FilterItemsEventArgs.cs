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

        /// <summary>One found file of a search, with the scene it is searched for; handlers clear IsFilter to leave it out.</summary>
        public FilterItemsEventArgs(string parentFile, string path)
        {
            ParentFile = parentFile;
            Path = path;
            IsFilter = true;
        }

        public string ParentFile { get; }

        public string Path { get; }

        public bool IsFilter { get; set; }
    }
}
