using System;
using System.Linq;
using Prinotix.Manager.Assets;
using Prinotix.Thumbnail;

namespace Prinotix.Manager
{
    /// <summary>Flag tests of the browser's enums: whether a value holds any of the named flags given.</summary>
    public static class EnumHelpers
    {
        private static readonly ThumbFlag[] ThumbFlags = (ThumbFlag[])Enum.GetValues(typeof(ThumbFlag));

        /// <summary>
        /// Whether <paramref name="value"/> holds one of the flags combined in <paramref name="flags"/>. A flag that
        /// carries Yes (an image is there) counts only whole; Yes alone counts only when asked for alone.
        /// </summary>
        public static bool HasThumbFlag(this ThumbFlag value, ThumbFlag flags)
        {
            return ThumbFlags.Any(flag => flag != 0 && (flag != ThumbFlag.Yes || flags == ThumbFlag.Yes)
                                          && (flags & flag) == flag && (value & flag) == flag);
        }

        /// <summary>Whether <paramref name="value"/> holds one of the types combined in <paramref name="flags"/>.</summary>
        public static bool HasAssetTypeFlag(this AssetType value, AssetType flags)
        {
            return (value & flags) != 0;
        }

        /// <summary>The same test in the form of a plain call (a static import brings no extension methods).</summary>
        public static bool HasAssetTypeFlag(AssetType value, params AssetType[] flags)
        {
            return flags.Any(flag => (value & flag) != 0);
        }
    }
}
