using System.Linq;
using Prinotix.Manager;
using Prinotix.Manager.ShellControls;
using Prinotix.Services.DataBase.Parameters;

namespace Prinotix.DataBase
{
    /// <summary>Fills the explorer's items with their catalogue data in the background.</summary>
    public static class ExplorerDataUpdate
    {
        /// <summary>The items still in a list whose data was not read yet get it (when tags are to be read).</summary>
        public static void UpdateItems(DbItems items)
        {
            if (!items.ReadTags)
                return;
            var list = items.Items.Where(item => item?.ListView != null).ToList();
            var dataBase = (list.FirstOrDefault()?.ListView as ListViewBase) is { } view ? PluginContext.Get(view.Plugin)?.DataBase : null;
            if (dataBase == null)
                return;
            var pending = ItemDataLoader.GetPrefillPending(list);
            if (pending.Count == 0)
                return;
            var fetched = ItemDataLoader.FetchItemDataParallel(pending, dataBase, () => false);
            ItemDataLoader.ApplyItemData(pending, fetched, () => false);
        }
    }
}
