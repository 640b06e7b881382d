namespace Prinotix.Manager.Forms
{
    /// <summary>Why a planned rename stays in place.</summary>
    public enum PlanSkipReason
    {
        None,
        Unchanged,
        SourceMissing,
        DuplicateSource,
        InvalidName,
        NoFreeName,
        NoTempName
    }
}
