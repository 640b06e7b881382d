namespace Prinotix.ImageStorage
{
    /// <summary>
    /// How a meta value is written as text.
    /// </summary>
    public enum MetaType
    {
        String,
        Int,
        Long,
        Bool,
        DateTime
    }

    /// <summary>
    /// The names of the values stored beside a thumbnail, each with its storage type.
    /// </summary>
    public enum Meta
    {
        [MetaInfo(MetaType.String)]
        Comment,
        [MetaInfo(MetaType.String)]
        Tags,
        [MetaInfo(MetaType.Int)]
        Width,
        [MetaInfo(MetaType.Int)]
        Height,
        [MetaInfo(MetaType.DateTime)]
        Modified
    }
}
