/*
 * Identifies every tree-view command. Each command class sets its Name to one of these members in
 * its constructor.
 */
namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Members have no explicit values, so they are numbered by declaration order from 0. Inserting
    /// a member in the middle renumbers every member after it.
    /// </summary>
    public enum CommandNames
    {
        /// <summary>
        /// Unknown is first and so has value 0, the enum's default.
        /// </summary>
        Unknown,
        Delete,
        DeleteTreeNode,
        Rename,
        RenameAssetLink,
        RenameAssetLinkAndFile,
        SetAssetPath,
        RenameTreeNode,
        Copy,
        CopyTreeNode,
        Cut,
        CutTreeNode,
        Paste,
        PasteTreeNode,
        RefreshTreeView,
        RefreshCategoryTreeView,
        MoveAbove,
        MoveBelow,
        BrowseExplorer,
        OpeninMaterialMapBrowser,
        MovetoTopLevel,
        AddFolder,
        NewFolder,
        NewCatalog,
        NewMaterialLibrary,
        ConvertToCatalog,
        RemoveFolderfromCategory,
        AddtoBatchRenderRelink,
        CloseForm,
        HideForm,
        Search,
        OpenFile,
        WindowsExplorerMenu,
        AssignMatIES,
        ReplaceSelection,
        SaveMatFromSelection,
        SaveMatFromMatEditor,
        SaveSelectionToFile,
        CopyAssetsTo,
        SelectDependencyObjects,
        SelectAssetDependencyObjects,
        ResolvePaths,
        RefreshList,
        ShowSubDirs,
        ExportModels,
        ZipArchive,
        AddToFavorities,
        SaveMatToLibrary,
        ManageAssetFiles
    }
}
