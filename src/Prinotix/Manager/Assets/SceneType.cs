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
        // The main window's names for the current scene, an xref scene and a referenced scene file.
        CurrentScene = Root,
        Max = Root,
        XRefScene = xRefScene,
        MaxFile = xRefFile,
    }
}
