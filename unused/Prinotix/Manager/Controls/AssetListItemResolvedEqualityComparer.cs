#region

using System.Collections.Generic;

using Prinotix.IO;
using Prinotix.Manager.Assets;

using ManagedServices;

#endregion

namespace Prinotix.Manager.Controls
{

	/// <summary>
	/// Two items are equal when either their file names or their resolved paths match, so this
	/// equality is not transitive.
	/// </summary>
	public class AssetListItemResolvedEqualityComparer : IEqualityComparer<AssetListItem>
	{

		public bool Equals(AssetListItem item1, AssetListItem item2)
		{
		    if (item2 == null && item1 == null)
		    { return true; }

		    if (item1 == null || item2 == null)
		    { return false; }

		    // A match on file name alone is enough, before resolved paths are compared.
		    if (
		        AssetPath.IsPathEquals(
		            item1.AssetFile.AssetFileName,
		            item2.AssetFile.AssetFileName))
		    {
		        return true;
		    }

            if (
                AssetPath.IsPathEquals(
                    item1.AssetFile.ResolvedFile,
                    item2.AssetFile.ResolvedFile))
			{
				return true;
			}
			return false;
		}


	    
	    
	    
		public int GetHashCode(AssetListItem item)
		{
		    // Equality matches on either file name or resolved path, so only a shared hash keeps
		    // equal items in the same bucket.
		    return 0;
		}
	}
}
