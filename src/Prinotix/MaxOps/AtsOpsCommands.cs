using Prinotix.MaxBindings.Plugin;

namespace Prinotix.MaxOps
{
    /// <summary>
    /// Values are implicit, in declaration order; inserting or reordering renumbers every
    /// later member.
    /// </summary>
    public enum AtsOpsCommands
    {
        Refresh,
        ClearSelection,
        SelectFiles,
        SetPathOnSelection,
        RetargetCommonRoot,
        ResolveSelectionToAbsolute,
        LockAtsUI,
        ReloadPaths,
        StorePaths,
        StripPaths,
        UpdatePaths,
        UpdatePathsRoot
    }
}
