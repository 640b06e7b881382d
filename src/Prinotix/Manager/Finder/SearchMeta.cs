/*
 * Bit flags for the metadata a search checks; Comment | Tags is 3.
 */
using System;

namespace Prinotix.Manager.Finder
{
    /// <summary>
    /// Enum SearchType
    /// </summary>
    [Flags]
    public enum SearchMeta
    {
        None = 0,
        Comment = 1 << 0,
        Tags = 1 << 1
    }
}
