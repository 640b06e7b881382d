namespace Prinotix.Update.Settings
{
    /// <summary>
    /// What the version 2 tool did with a file that already stood at the target.
    /// </summary>
    public enum OverwriteMode
    {
        Overwrite = 1,
        Rename = 2,
        Skip = 3
    }
}
