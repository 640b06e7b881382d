using System.Collections.Generic;
using System.Linq;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager
{
    /// <summary>Loads the previews of the explorer's items from the preview cache.</summary>
    public static class ThumbnailStorage
    {
        /// <summary>The items that are still items of their list's folder (by path) get their previews loaded.</summary>
        public static void LoadPreviews(ListItemBase[] items, Dictionary<string, ListItemBase> folderItems)
        {
            var live = items.Where(item => item?.Name != null && folderItems.TryGetValue(item.Name, out var known) && known == item
                                           && item.ListView is ListViewBase).ToList();
            if (live.Count > 0)
                ((ListViewBase)live[0].ListView).CacheThread.StartCacheItems(live, null);
        }
    }
}
