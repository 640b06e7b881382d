/*
 * Flags enum naming the database tables. Members combine bitwise: 2, 4, 8 and 16, with All equal
 * to 30.
 */
using System;

namespace Prinotix.Manager.ColorProvider.Models.Enums;

[Flags]
public enum Tables
{
    None = 0,
    NodeColorData = 1 << 1,
    NodeIconData = 1 << 2,
    NodeIconFonts = 1 << 3,
    Options = 1 << 4,
    All = NodeColorData + NodeIconData + NodeIconFonts + Options
}
