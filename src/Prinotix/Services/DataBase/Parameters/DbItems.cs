using Prinotix.Manager.ShellControls;

namespace Prinotix.Services.DataBase.Parameters
{
    /// <summary>The items whose catalogue data a background read fills, and whether it reads their tags.</summary>
    public sealed class DbItems
    {
        public DbItems(ListItemBase[] items, bool readTags)
        {
            Items = items;
            ReadTags = readTags;
        }

        public ListItemBase[] Items { get; }

        public bool ReadTags { get; }
    }
}
