namespace Prinotix.Manager
{
    /// <summary>
    /// What a row of the catalogue's customColors table (its Type column) holds: a colour label of the
    /// files' colour menu, or a colour of the folders' colour palette.
    /// </summary>
    public enum BookmarkType
    {
        ColorLabel = 1,
        NodeColor = 2
    }
}
