// How a ListViewBase shows its items: the ListView views, thumbnails and galleries.

namespace Prinotix.Forms
{
    public enum ListViewType
    {
        Details = 0,
        LargeIcon = 1,
        SmallIcon = 2,
        List = 3,
        Tiles = 4,
        Thumbnails = 5,
        ThumbnailsDetails = 6,
        Gallery = 7,
        HeaderGallery = 8,
        TileAutoFit = 9,
    }
}
