/*
 * Ways to handle a dropped model; None, value 0, is the default.
 */
namespace Prinotix.Manager
{
    public enum ModelDropAction
    {
        None,
        PlaceAndPaint,
        PlaceAndPaintOnObject,
        PlaceAtCursor,
        MergeOriginal,
        ReplaceUnderCursor,
        ReplaceSelection,
        MergeXRefScene,
        MergeDialogStep,
        ImportStep,
        ReleaseSession
    }
}
