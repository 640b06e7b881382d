// The small controls (badges) drawn on a list item, as bits.

namespace Prinotix.Forms
{
    /// <summary>
    /// Flags lets members be combined with | and tested with &amp;; each member is a separate bit
    /// of a long.
    /// </summary>
    [System.Flags]
    public enum ItemControlType : long
    {
        /// <summary>
        /// None has no bits set, so combining it with other values changes nothing.
        /// </summary>
        None = 0,
        Unknown = 1L << 0,
        HasThumbnail = 1L << 1,
        HasCategory = 1L << 2,
        HasComment = 1L << 3,
        Description = 1L << 4,
        Coment = 1L << 5,
        Categories = 1L << 6,
        Favorite = 1L << 7,
        InFavorities = 1L << 8,
        Files = 1L << 9,
        Filter = 1L << 10,
        Delete = 1L << 11,
        Complete = 1L << 12,
        OverLay1 = 1L << 13,
        ATTACH_IMAGE_SEASONS = 1L << 14,
        AdditionInfo = 1L << 15,
        LinkedNote = 1L << 16,
        NetSync = 1L << 17,
        MatEditor = 1L << 18,
        FbxInspector = 1L << 19,
        FbxViewer = 1L << 20,
        RenderImages = 1L << 21,
        Resolution = 1L << 22,
        ResourceLoad = 1L << 23,
        SizeAnimation = 1L << 24,
        SizeImage = 1L << 25,
    }
}
