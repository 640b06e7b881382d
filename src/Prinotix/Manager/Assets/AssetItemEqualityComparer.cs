/*
 * Treats two AssetItems as the same asset when both their original and found paths match by
 * AssetPath.IsPathEquals. The hash is built from both names upper-cased.
 */
using System.Collections.Generic;
using Prinotix.IO;
using Prinotix.Manager.Assets;

namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// IEqualityComparer
    /// </summary>
    public class AssetItemEqualityComparer : IEqualityComparer<AssetItem>
    {
        /// <summary>
        /// 判定
        /// </summary>
        /// <param name="item1"></param>
        /// <param name="item2"></param>
        /// <returns></returns>
        public bool Equals(AssetItem item1, AssetItem item2)
        {
            // Two nulls are equal and a single null is not. Both paths must match, so the same
            // found file reached from different original names counts as a different item.
            if (item2 == null && item1 == null) return true;
            if (item1 == null || item2 == null) return false;
            if (AssetPath.IsPathEquals(item1.ResolvedFile, item2.ResolvedFile) && AssetPath.IsPathEquals(item1.AssetFileName, item2.AssetFileName)) return true;
            return false;
        }

        /// <summary>
        /// Hash
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int GetHashCode(AssetItem item)
        {
            // Example: a.max and b.png hash as A.MAXB.PNG, so names that differ only in letter
            // case land in the same bucket.
            return (item.AssetFileName.ToUpperInvariant() + item.ResolvedFile.ToUpperInvariant()).GetHashCode();
        }
    }
}
