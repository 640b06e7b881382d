/*
 * Records start values in a lock-guarded set, so across threads each value can be claimed once
 * until Clear.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Prinotix.Manager.Finder
{
    public sealed class SearchRangeClaims
    {
        readonly HashSet<long> claimed = new HashSet<long>();

        /// <summary>
        /// Only the first claim of a given start returns true, because HashSet.Add returns false
        /// for duplicates.
        /// </summary>
        public bool TryClaim(long start)
        {
            lock (claimed)
            {
                return claimed.Add(start);
            }
        }

        public void Clear()
        {
            lock (claimed)
            {
                claimed.Clear();
            }
        }
    }
}
