namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Command identifiers assigned to each command's Name. Values follow declaration order from 0,
    /// so inserting or reordering shifts every later value.
    /// </summary>
    public enum CommandNames
    {
         /// <summary>
         /// Default value 0.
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
         /// <summary>
         /// Casing differs from the class name RemoveFolderFromCategory; references must use this
         /// spelling.
         /// </summary>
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
         /// <summary>
         /// Spelled as the AddToFavorities class that uses it.
         /// </summary>
         AddToFavorities,
         SaveMatToLibrary,
         ManageAssetFiles,
    }
}
