/*
 * Tree kinds, each a distinct single bit from 0x2 to 0x40.
 */
namespace Prinotix.Manager.ColorProvider.Models
{
    public enum TreeViewType
    {
        Models = 0x2,
        Materials = 0x4,
        Textures = 0x8,
        IES = 0x10,
        Explorer = 0x20,
        Unknown = 0x40
    }
}
