using System;

namespace Prinotix.Manager.Forms
{
    /// <summary>What breaks the platform naming rules in a path.</summary>
    [Flags]
    public enum NameProblem
    {
        None = 0,
        Empty = 1,
        InvalidCharacters = 2,
        ReservedName = 4,
        TrailingDotOrSpace = 8,
        PathTooLong = 16,
        NameTooLong = 32
    }
}
