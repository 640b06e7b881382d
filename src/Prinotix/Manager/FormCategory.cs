/*
 * Bit flags so categories combine with OR; members start at 2, leaving bit 0 and zero without a
 * name.
 */
using System;

namespace Prinotix.Manager
{
    [Flags]
    public enum FormCategory
    {
        Models = 1 << 1,
        Materials = 1 << 2,
        Textures = 1 << 3,
        HDRI = 1 << 4,
        IES = 1 << 5,
        Explorer = 1 << 6,
        Unknown = 1 << 7,
        AssetTab = 1 << 8,
        ExplorerTab = 1 << 9
    }
}
