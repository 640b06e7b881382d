namespace Prinotix.Manager.Forms
{
    /// <summary>Predicates over <see cref="NameSourceKind"/>.</summary>
    public static class NameSourceKindExtensions
    {
        /// <summary>True for either of the Florence name sources.</summary>
        public static bool IsFlorence(this NameSourceKind kind) => kind == NameSourceKind.FlorenceFull || kind == NameSourceKind.FlorenceShort;
    }
}
