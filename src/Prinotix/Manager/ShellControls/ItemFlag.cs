/*
 * A four-value item flag; Unknown comes first, so it is the default (zero) value.
 */
namespace Prinotix.Manager.ShellControls;

public enum ItemFlag
{
    Unknown,
    ReAssign,
    Yes,
    No,
}
