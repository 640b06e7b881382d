/*
 * Single-member enum naming a file name property; FileName is 0.
 */
namespace Prinotix.MaxBindings.Plugin
{
    public enum DefaultFileNameProperty
    {
        FileName,
    }
}
