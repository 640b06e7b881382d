/*
 * Copy-handling choices with fixed values; KeepOldPath, 0, is the default.
 */
namespace Prinotix.Manager.Assets
{
    public enum FileCopyAction
    {
        KeepOldPath = 0,
        SetNewPath = 1,
        CopyRename = 2,
        AskUser = 3,
        CopyReplace = 4,
    }
}
