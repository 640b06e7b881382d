namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// Kind of scene an asset belongs to.
    /// </summary>
    public enum SceneType
    {
        Root,
        xRefScene,
        xRefFile,
        Unknown,
        Backup,
    }
}
