/*
 * Bit-flag asset kinds that can be combined; Unknown has no bits set.
 */
using System;

namespace Prinotix.Manager.Assets;

[Flags]
public enum AssetType
{
    Unknown = 0,
    Default = 1 << 0,
    Model = 1 << 1,
    Proxy = 1 << 2,
    MaterialLibrary = 1 << 3,
    Material = 1 << 4,
    IES = 1 << 5
}
