using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prinotix.DataBase;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager
{
    /// <summary>
    /// Reads the catalogue's data of list items that have none yet (categories, colours, label,
    /// comment), several items at a time, and hands it to the items on the calling thread.
    /// </summary>
    public static class ItemDataLoader
    {
        /// <summary>The catalogue items whose data has not been read.</summary>
        public static List<ListItemBase> GetPrefillPending(IEnumerable<ListItemBase> items)
        {
            return items?.Where(item => item is IDataBaseItem && item.ItemDataIfCreated?.IsInit != true).ToList()
                   ?? new List<ListItemBase>();
        }

        /// <summary>Reads the items' rows, keyed by item name; stops early when <paramref name="cancel"/> says so.</summary>
        public static ConcurrentDictionary<string, ItemData> FetchItemDataParallel(List<ListItemBase> items, TreeDataBase dataBase, Func<bool> cancel)
        {
            var result = new ConcurrentDictionary<string, ItemData>(StringComparer.OrdinalIgnoreCase);
            var dbService = dataBase?.GetDbService();
            if (dbService == null || items == null || items.Count == 0)
                return result;

            var requests = items.Select(item => (Name: item.Name, Id: item is MaterialListItem ? -1 : ((IDataBaseItem)item).DbIndex, Material: item as MaterialListItem)).ToList();
            Parallel.ForEach(requests, new ParallelOptions { MaxDegreeOfParallelism = 4 }, (request, state) =>
            {
                if (cancel != null && cancel())
                {
                    state.Stop();
                    return;
                }

                ItemData data = request.Material != null ? dbService.GetMaterialItemData(request.Material.DbIndex)
                    : request.Id > 0 ? dbService.GetFileItemData(request.Id)
                    : dbService.GetFileItemData(request.Name);
                if (!string.IsNullOrEmpty(request.Name))
                    result[request.Name] = data;
            });
            return result;
        }

        /// <summary>Gives each item its row; an item without one gets name-only data, as the catalogue does.</summary>
        public static void ApplyItemData(List<ListItemBase> items, ConcurrentDictionary<string, ItemData> data, Func<bool> cancel)
        {
            foreach (ListItemBase item in items ?? new List<ListItemBase>())
            {
                if (cancel != null && cancel())
                    return;
                if (data != null && !string.IsNullOrEmpty(item.Name) && data.TryGetValue(item.Name, out ItemData itemData) && itemData.Id > 0)
                    item.SetItemData(itemData);
                else
                    item.SetItemData(new ItemData(null, item.Name));
            }
        }
    }
}
