using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Prinotix.Manager.Settings;
using DataBaseItemData = Prinotix.DataBase.ItemData;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// Fills list items that have no catalogue data yet: picks them, reads their rows by path in
    /// batches, and hands each item its row (an item without a row gets one that carries only its name).
    /// </summary>
    public static class ItemDataLoader
    {
        private const int BatchSize = 500;

        /// <summary>The items whose catalogue data is not read yet.</summary>
        public static List<ListItemBase> GetPrefillPending(IEnumerable<ListItemBase> items) =>
            items?.Where(item => item != null && !item.ItemData.IsInit).ToList() ?? new List<ListItemBase>();

        /// <summary>The items' rows by path; stops between batches once <paramref name="cancel"/> says so.</summary>
        public static ConcurrentDictionary<string, DataBaseItemData> FetchItemDataParallel(IReadOnlyCollection<ListItemBase> items,
            TreeDataBase dataBase, Func<bool> cancel)
        {
            var result = new ConcurrentDictionary<string, DataBaseItemData>(StringComparer.OrdinalIgnoreCase);
            var list = items.ToList();
            for (int i = 0; i < list.Count && !cancel(); i += BatchSize)
            {
                foreach (var data in dataBase.GetFilesItemData(list.Skip(i).Take(BatchSize).ToList()))
                {
                    if (!string.IsNullOrWhiteSpace(data.Name)) result[Key(data.Name)] = data;
                }
            }
            return result;
        }

        /// <summary>Hands each item its row; stops once <paramref name="cancel"/> says so.</summary>
        public static void ApplyItemData(IEnumerable<ListItemBase> items, ConcurrentDictionary<string, DataBaseItemData> data, Func<bool> cancel)
        {
            foreach (var item in items)
            {
                if (cancel()) return;
                item.SetItemData(data.TryGetValue(Key(item.Name), out var row) ? row : new DataBaseItemData(null, item.Name));
            }
        }

        // The catalogue may give a path with either slash.
        private static string Key(string path) => (path ?? string.Empty).Replace('/', '\\');
    }
}
