namespace Prinotix.Manager.Settings;
/// <summary>
/// If the system finds any duplicate files, these are the possible ways that those files can be collected.
/// </summary>
public enum DuplicateFileCollect
{
    /// <summary>
    /// Numbers are set explicitly and not in declaration order, so each option is identified by its
    /// number.
    /// </summary>
    KeepOldPath = 1,
    SetNewPath = 2,
    SetNewPathReplace = 6,
    SetNewPathNotReplaceAutoRename = 3,
    DisplayFileCompareDialog = 4, //show dialog
    StopRelink = 5
}
