/*
 * Selects the metadata field to change; the description helpers pass Comment.
 */
namespace Prinotix.IO
{
    public enum Meta
    {
        Unknown,
        Tags,
        Comment
    }
}
