namespace Prinotix.Manager.Forms
{
    /// <summary>The attribute slot a recognised word fills.</summary>
    public enum NameAttributeGroup
    {
        None,
        Style,
        Color,
        Material,
        Object
    }
}
