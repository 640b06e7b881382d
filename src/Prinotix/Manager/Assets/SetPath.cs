namespace Prinotix.Manager.Assets;

public enum SetPath
{
    Default,
    Copy,
    Move,
    // The asset manager's queued change, applied when its dialog is.
    Auto
}
