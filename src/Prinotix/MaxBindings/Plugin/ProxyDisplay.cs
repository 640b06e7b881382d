/*
 * Names the ways a proxy's face setting can be displayed, with Unknown as zero.
 */
namespace Prinotix.MaxBindings.Plugin;

public enum ProxyDisplay
{
    Unknown, List, Percent, NumFaces
}
