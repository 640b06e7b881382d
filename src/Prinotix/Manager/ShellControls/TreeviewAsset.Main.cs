namespace Prinotix.Manager.ShellControls
{
    public partial class TreeviewAsset
    {
        /// <summary>The tree's selected folder, or the folder its list shows.</summary>
        public FolderBase CurrentNodeFolderBase => SelectedNode as FolderBase ?? ListView?.CurrentNode as FolderBase;
    }
}
