/*
 * Gives each script command a number taken from its position, so DisplayImageVfb is 27, and puts a
 * CustomizeInterface attribute with a menu caption on four of them.
 */
using Prinotix.Manager.Commands;
namespace Prinotix.MaxOps
{
    /// <summary>
    /// Values are implicit, so declaration order fixes the numbers: SaveSelectionToFile is 0 and
    /// SaveMaterialLibrary is 34. New members go at the end so that no earlier number moves.
    /// </summary>
    public enum MaxScriptCommands
    {
        SaveSelectionToFile,
        ClearMaterialEditor,
        ConfigureBitmapPaths,
        SceneNodeChanged,
        RelinkAssetsAfterMerge,
        GetCollectPath,
        RelinkAssetsAfterShellRename,
        ShowMapViewport,
        DisableMapinViewport,
        GetSelectionAssets,
        MapPlaceMeditItem,
        MatPlaceMeditItem,
        GetOutputPaths,
        RelinkPaths,
        RelinkCollectExplorer,
        RemoveLinksFromScene,
        UpdateDiffuseMaterialsList,
        StartRelinkCollect,
        /// <summary>
        /// XrefRemove is 18, while CommandXrefRemove further down is 38; these are separate values,
        /// so code that compares or switches must use the exact member it means.
        /// </summary>
        XrefRemove,
        XrefMerge,
        XrefEnable,

        /// <summary>
        /// All four attributed members pass the same three flags and the same three products; only
        /// the final string differs.
        /// </summary>
        [CustomizeInterface(true, false, false, new Product.Plugin[] { Product.Plugin.Arnold_for_Max, Product.Plugin.MaterialMigrator, Product.Plugin.VRay_for_Max_VRO_VRQ }, "Put Material(s) to Material Editor")]
        MaterialsPlaceToMedit,
        ZipArchive,
        AssignIesColor,
        AssignMatRenderer,
        DisableSceneRedraw,
        EnableSceneRedraw,
        DisplayImageVfb,

        /// <summary>
        /// An attribute does not affect numbering, so TexturesToMedit is 28, one after
        /// DisplayImageVfb.
        /// </summary>
        [CustomizeInterface(true, false, false, new Product.Plugin[] { Product.Plugin.Arnold_for_Max, Product.Plugin.MaterialMigrator, Product.Plugin.VRay_for_Max_VRO_VRQ }, "Create Material(s) From Bitmap(s)")]
        TexturesToMedit,

        [CustomizeInterface(true, false, false, new Product.Plugin[] { Product.Plugin.Arnold_for_Max, Product.Plugin.MaterialMigrator, Product.Plugin.VRay_for_Max_VRO_VRQ }, "Create TextureMap(s) From Bitmap(s)")]
        BitmapsAsMapsToMedit,

        /// <summary>
        /// TexturesToSelection is 30, and the similarly named TexturesApplyToSelection near the end
        /// is 62.
        /// </summary>
        [CustomizeInterface(true, false, false, new Product.Plugin[] { Product.Plugin.Arnold_for_Max, Product.Plugin.MaterialMigrator, Product.Plugin.VRay_for_Max_VRO_VRQ }, "Create Material And Assign")]
        TexturesToSelection,

        SaveToMaxVersion,
        EditPBRTemplate,
        UpdatePBRTextures,

        /// <summary>
        /// Blank lines do not affect numbering either, so AssetRelink below takes 35.
        /// </summary>
        SaveMaterialLibrary,

        /// <summary>
        /// From AssetRelink (35) to ViewportOn (67) the members are in alphabetical order, but a
        /// new name placed alphabetically inside this run would shift every member after it.
        /// </summary>
        AssetRelink,
        ClearCacheForCollect,
        CommandMergeXRef,
        CommandXrefRemove,
        CommandXrefToggle,
        EnableHSDSPaths,
        EnumerateMaterialNames,
        Export3DsMax,
        FileSave,
        FilterMaterialLibraries,
        FormBrowseCollectPath,
        GetAll,
        GetAtsFilesDir,
        GetMaxOutputPaths,
        GetSelectedAssetFolder,
        InvalidTextureCacheManager,
        PanelChanged,
        ReleaseMeScene,
        RemoveFile,
        RestoreAssetsPath,
        SendSelectedMaterialToEditor,
        SetLightColorTemperature,
        SetMaxOutputPaths,
        ShowInViewport,
        TextureEdit,
        TexturesApplyAsMaterial,
        TexturesApplyAsTextures,
        TexturesApplyToSelection,
        UpdateMaps,
        ViewImage,
        ViewTexmaps,
        ViewportOff,
        /// <summary>
        /// ViewportOn is 67, the highest value, so a member added after it gets 68.
        /// </summary>
        ViewportOn
    }
}
