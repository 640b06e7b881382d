/*
 * Holds asset strings to search for and a settable ResolvedAssets result that starts as an empty
 * array rather than null.
 */
using System;

namespace Prinotix.MaxOps
{
    public class SearchDataBaseAssetsEventArgs : EventArgs
    {
        public string[] ResolvedAssets { get; set; } = Array.Empty<string>();
        public SearchDataBaseAssetsEventArgs(string[] assets)
        {
            SearchAssets = assets;
        }
        public string[] SearchAssets { get; }
    }

}
