namespace Prinotix.Manager.Forms
{
    /// <summary>Where AI name suggestions come from: CLIP tags or a Florence caption.</summary>
    public enum NameSourceKind
    {
        Clip,
        FlorenceFull,
        FlorenceShort
    }
}
