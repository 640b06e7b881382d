// The state bits of a tree node (ShellTreeNode.Flags).

namespace Prinotix.Forms.ShellControls
{
    [System.Flags]
    public enum NodeFlags : long
    {
        None = 0,
        AllToolkitFile = 1L << 0,
        Asset = 1L << 1,
        AssetLibrary = 1L << 2,
        AutoAssign = 1L << 3,
        ContainsSubDirectories = 1L << 4,
        Directory = 1L << 5,
        ExportCatalog = 1L << 6,
        Find = 1L << 7,
        Group = 1L << 8,
        Importing = 1L << 10,
        InUseTreeNode = 1L << 11,
        IsCatalog = 1L << 12,
        IsGame = 1L << 13,
        IsLibrary = 1L << 14,
        IsLoaded = 1L << 15,
        IsMaterialRoot = 1L << 16,
        IsSystem = 1L << 17,
        Labeled = 1L << 18,
        MarkDestroyItems = 1L << 19,
        MaterialLibrary = 1L << 20,
        NoMetadata = 1L << 21,
        NoRecurse = 1L << 22,
        NoSubDirectories = 1L << 23,
        Parent = 1L << 24,
        Place = 1L << 25,
        Readonly = 1L << 26,
        Ready = 1L << 27,
        RecentAssets = 1L << 28,
        ReplicationCatalog = 1L << 29,
        RequestCancel = 1L << 30,
        Rescan = 1L << 31,
        Root = 1L << 32,
        Search = 1L << 33,
        SearchParents = 1L << 35,
        SearchResults = 1L << 36,
        Searching = 1L << 37,
        ShowLoadingInfo = 1L << 38,
        ShowSubDirs = 1L << 39,
        // The "show files in subfolders" switch: the command sets it, the list, the stored setting and the
        // button read it under these names.
        HasFileInSubDir = ShowSubDirs,
        SearchIndex = ShowSubDirs,
        ShowSubFiles = ShowSubDirs,
        ShowSubDirsExpanded = 1L << 40,
        Special = 1L << 42,
        SpecialTreeNode = 1L << 43,
    }
}
