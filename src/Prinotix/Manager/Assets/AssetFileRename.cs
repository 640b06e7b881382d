namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// An asset of the scene as the asset renamer lists it: its name is the path the scene
    /// gives it, which the renamer changes.
    /// </summary>
    public class AssetFileRename : AssetFileBase
    {
        public AssetFileRename(string fileName, string resolvedFile, Status fileStatus, MaxFile parent) : base(fileName, resolvedFile, fileStatus, parent)
        {
        }

        public string Name => AssetFileName;
    }
}
