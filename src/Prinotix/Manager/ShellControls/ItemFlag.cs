namespace Prinotix.Manager.ShellControls;

public enum ItemFlag
{
    Unknown,
    ReAssign,
    Yes,
    No,
    // The favourites command's names.
    True = Yes,
    False = No,
    Enabled = Yes
}
