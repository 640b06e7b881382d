namespace Prinotix.Manager.Assets;

public enum SetPath
{
    Default,
    Copy,
    Move,
    // The main window's names: the link alone, a copy, a move (also a rename of the file with its
    // link), and the asset manager's queued change, applied when its dialog is.
    NoFlag = Default,
    None = Default,
    External = Default,
    CopyPath = Copy,
    Collect = Copy,
    MovePath = Move,
    RenameFile = Move,
    All = Move,
    Free = Move,
    Auto
}
