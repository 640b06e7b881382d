namespace Prinotix.Manager.ShellControls
{
    public partial class ListItemBase
    {
        /// <summary>The file's size in bytes, once its shell data is read (0 before).</summary>
        public ulong Size => _shell?.Size ?? 0;

        /// <summary>The extra line the details view shows under the item's name (the tags a tag filter matched).</summary>
        public string DetailsInfo { get; set; }

        /// <summary>What <see cref="DetailsInfo"/> shows when nothing more specific is set.</summary>
        public string DetailsInfoSource { get; set; }
    }
}
