/*
 * Shared list-view constants: the allowed image size range and its default, a cache file size with
 * a variant five times larger, and a cap on item count.
 */
namespace Prinotix.Shared
{
    public struct ListViewConstants
    {
        public const int MAX_IMAGE_SIZE = 512;
        public const int MIN_IMAGE_SIZE = 128;
        public const int IMAGE_SIZE_DEFAULT = 256;

        public const long CACHE_FILE_SIZE = 1048576;
        public const long CACHE_FILE_SIZE_LARGE = CACHE_FILE_SIZE * 5;

        public const int MAX_ITEMS = 50000;
    }
}
