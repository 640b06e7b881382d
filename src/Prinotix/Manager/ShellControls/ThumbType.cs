/*
 * Thumbnail kinds; Unknown is listed first, so it is the default value 0.
 */
namespace Prinotix.Manager.ShellControls;

public enum ThumbType
{
    Unknown,
    Default,
    FromNearImage,
    FromDataBase,
    FromCache,
    FromEmbded,
    InteractiveRender
}
