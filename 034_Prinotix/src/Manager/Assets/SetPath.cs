namespace Prinotix.Manager.Assets;

public enum SetPath
{
    Default,
    Copy,
    Move
}
