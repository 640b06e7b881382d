using Prinotix.Logging;
using Prinotix.MaxBindings.Plugin;

namespace Prinotix.MaxOps
{
    /// <summary>
    /// Values are implicit, 0 to 5 in declaration order; inserting or reordering renumbers every
    /// later member.
    /// </summary>
    public enum AtsOpsCommands
    {
        Refresh,
        ClearSelection,
        SelectFiles,
        SetPathOnSelection,
        RetargetCommonRoot,
        ResolveSelectionToAbsolute
    }
}
