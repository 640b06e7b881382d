/*
 * Lists tree view kinds as single-bit values, from 2 up to 64.
 */
namespace Prinotix.Forms.ShellControls;

public enum TreeViewType
{
    Models = 2,
    Materials = 4,
    Textures = 8,
    IES = 16,
    Explorer = 32,
    Unknown = 64
}
