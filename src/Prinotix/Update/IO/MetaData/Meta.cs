/*
 * Metadata kinds UpdateMeta changes; ModelMeta uses the names as XML element names.
 */
namespace Prinotix.Update.IO.MetaData
{
    public enum Meta
    {
        Unknown = 0,
        Tags = 1,
        Comment = 2,
    }
}
