/*
 * Treats two asset list items as equal when their asset file names or their resolved files name
 * the same path, as judged by AssetPath.IsPathEquals.
 */
using System;
using System.Collections.Generic;
using Prinotix.IO;
using Prinotix.Manager.Assets;


namespace Prinotix.Manager.Controls;

public class AssetListItemResolvedEqualityComparer : IEqualityComparer<AssetListItem>
{
    public bool Equals(AssetListItem item1, AssetListItem item2)
    {
        // Two nulls are equal; exactly one null is unequal, so the member accesses below never
        // read a null item.
        if (item2 == null && item1 == null)
        {
            return true;
        }

        if (item1 == null || item2 == null)
        {
            return false;
        }

        if (AssetPath.IsPathEquals(item1.AssetFile.AssetFileName, item2.AssetFile.AssetFileName))
        {
            return true;
        }

        // Reached only when the names differ, so two items with different names but the same
        // resolved file still compare equal.
        if (AssetPath.IsPathEquals(item1.AssetFile.ResolvedFile, item2.AssetFile.ResolvedFile))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Hashes the resolved file, upper-cased invariantly so case-only differences hash alike.
    /// </summary>
    public int GetHashCode(AssetListItem item)
    {
        return item.AssetFile.ResolvedFile.ToUpperInvariant().GetHashCode();
    }
}
