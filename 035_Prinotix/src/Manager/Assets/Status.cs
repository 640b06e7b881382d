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
    }
}
