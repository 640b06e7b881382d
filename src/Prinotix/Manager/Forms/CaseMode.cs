namespace Prinotix.Manager.Forms
{
    /// <summary>Letter case of a new name, in the order of the renamer's case combo box.</summary>
    public enum CaseMode
    {
        NoChange,
        Lower,
        Upper,
        FirstLetter,
        FirstWord
    }
}
