using System;
using System.Collections.Generic;
using System.Linq;
using Prinotix.Thumbnail;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>The list's members that the main window's gallery and item loading use.</summary>
    public partial class ListViewBase
    {
        /// <summary>The preview kinds an item must have; the gallery list names them per item, other lists none.</summary>
        public virtual ThumbFlag GetRequiredThumbFlags(ListItemBase item) => ThumbFlag.None;

        /// <summary>The folder's items by path (the first of equal paths), those the filter hides included.</summary>
        public Dictionary<string, ListItemBase> ItemsDictionary =>
            currentItems.Where(item => item?.Name != null).GroupBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
    }
}
