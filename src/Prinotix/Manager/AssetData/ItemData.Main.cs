namespace Prinotix.Manager.AssetData
{
    public partial class ItemData
    {
        /// <summary>The description is read again from the file's labels (after its picture information changed).</summary>
        public void UpdateDescription() => UpdateDescription(Assets.ItemDescription.GetFileLabels(_item), true);
    }
}
