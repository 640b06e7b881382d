namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// Ok is the default value.
    /// </summary>
    public enum Status
    {
        Ok,
        Found,
        Missing,
        Invalid,
        Error,
        AutodeskReference,
        Restricted,
        // An asset in the temporary folder (the path resolver keeps only these).
        TemporaryFile,
        // The main window's states of a list item: still loading, not yet checked, a demo asset.
        Load,
        Unchecked,
        Released,
    }
}
