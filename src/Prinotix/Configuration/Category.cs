/*
 * Enumerates content categories, each assigned its own distinct single-bit value.
 */
namespace Prinotix.Configuration
{
    public enum Category
    {
        Models = 0x02,
        Materials = 0x04,
        Textures = 0x08,
        IES = 0x10,
        Explorer = 0x20,
        Unknown = 0x40
    }
}
