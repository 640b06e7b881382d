namespace Prinotix.Manager.Localization.Properties {
    public partial class Resources {

        public static string EditCommand_ExtractionFailedMessage {
            get {
                return ResourceManager.GetString("EditCommand_ExtractionFailedMessage", resourceCulture);
            }
        }
        
        public static string EditCommand_ExtractionSuccessfulCaption {
            get {
                return ResourceManager.GetString("EditCommand_ExtractionSuccessfulCaption", resourceCulture);
            }
        }
        
        public static string EditCommand_FailedToStartProcessFormat {
            get {
                return ResourceManager.GetString("EditCommand_FailedToStartProcessFormat", resourceCulture);
            }
        }
        
        public static string EditCommand_FileAlreadyExistsCaption {
            get {
                return ResourceManager.GetString("EditCommand_FileAlreadyExistsCaption", resourceCulture);
            }
        }
        
        public static string EditCommand_FileAlreadyExistsMessageFormat {
            get {
                return ResourceManager.GetString("EditCommand_FileAlreadyExistsMessageFormat", resourceCulture);
            }
        }
        
        public static string EditCommand_FilesExtractedToFormat {
            get {
                return ResourceManager.GetString("EditCommand_FilesExtractedToFormat", resourceCulture);
            }
        }
        
        public static string EditCommand_NoFilesExtractedMessage {
            get {
                return ResourceManager.GetString("EditCommand_NoFilesExtractedMessage", resourceCulture);
            }
        }
        
        public static string EditCommand_NothingExtractedCaption {
            get {
                return ResourceManager.GetString("EditCommand_NothingExtractedCaption", resourceCulture);
            }
        }
        
        public static string EditCommand_OpenPreview {
            get {
                return ResourceManager.GetString("EditCommand_OpenPreview", resourceCulture);
            }
        }
        
        public static string EditCommand_PleaseSelectItemsToConvertMessage {
            get {
                return ResourceManager.GetString("EditCommand_PleaseSelectItemsToConvertMessage", resourceCulture);
            }
        }
        
        public static string EditCommand_PleaseSelectItemsToRenameMessage {
            get {
                return ResourceManager.GetString("EditCommand_PleaseSelectItemsToRenameMessage", resourceCulture);
            }
        }
        
        public static string EditCommand_ReassignPreviewsQuestion {
            get {
                return ResourceManager.GetString("EditCommand_ReassignPreviewsQuestion", resourceCulture);
            }
        }
        
        public static string EditCommand_ReclassifyAiCaption {
            get {
                return ResourceManager.GetString("EditCommand_ReclassifyAiCaption", resourceCulture);
            }
        }
        
        public static string EditCommand_ReclassifyAiInProgressMessage {
            get {
                return ResourceManager.GetString("EditCommand_ReclassifyAiInProgressMessage", resourceCulture);
            }
        }
        
        public static string EditCommand_ReclassifyAllFilesMessage {
            get {
                return ResourceManager.GetString("EditCommand_ReclassifyAllFilesMessage", resourceCulture);
            }
        }
        
        public static string EditCommand_ReclassifyButton {
            get {
                return ResourceManager.GetString("EditCommand_ReclassifyButton", resourceCulture);
            }
        }
        
        public static string EditCommand_ReclassifySelectedFilesMessage {
            get {
                return ResourceManager.GetString("EditCommand_ReclassifySelectedFilesMessage", resourceCulture);
            }
        }
        
        public static string EditCommand_SkipManuallyModifiedFilesLabel {
            get {
                return ResourceManager.GetString("EditCommand_SkipManuallyModifiedFilesLabel", resourceCulture);
            }
        }
        
        public static string EditCommand_SkipManuallyModifiedTooltip {
            get {
                return ResourceManager.GetString("EditCommand_SkipManuallyModifiedTooltip", resourceCulture);
            }
        }
        
        public static string EditCommand_UpdatePathsCaption {
            get {
                return ResourceManager.GetString("EditCommand_UpdatePathsCaption", resourceCulture);
            }
        }
        
        public static string Enum_AssetCategory_AssetTracking {
            get {
                return ResourceManager.GetString("Enum_AssetCategory_AssetTracking", resourceCulture);
            }
        }
        
        public static string Enum_AssetCategory_Explorer {
            get {
                return ResourceManager.GetString("Enum_AssetCategory_Explorer", resourceCulture);
            }
        }
        
        public static string Enum_AssetCategory_IES {
            get {
                return ResourceManager.GetString("Enum_AssetCategory_IES", resourceCulture);
            }
        }
        
        public static string Enum_AssetCategory_Materials {
            get {
                return ResourceManager.GetString("Enum_AssetCategory_Materials", resourceCulture);
            }
        }
        
        public static string Enum_AssetCategory_Models {
            get {
                return ResourceManager.GetString("Enum_AssetCategory_Models", resourceCulture);
            }
        }
        
        public static string Enum_AssetCategory_Textures {
            get {
                return ResourceManager.GetString("Enum_AssetCategory_Textures", resourceCulture);
            }
        }
        
        public static string Enum_AssetCategory_Unknown {
            get {
                return ResourceManager.GetString("Enum_AssetCategory_Unknown", resourceCulture);
            }
        }
        
        public static string Enum_DependentsType_DescriptFile {
            get {
                return ResourceManager.GetString("Enum_DependentsType_DescriptFile", resourceCulture);
            }
        }
        
        public static string Enum_DependentsType_MapsFolder {
            get {
                return ResourceManager.GetString("Enum_DependentsType_MapsFolder", resourceCulture);
            }
        }
        
        public static string Enum_DependentsType_MatLibFile {
            get {
                return ResourceManager.GetString("Enum_DependentsType_MatLibFile", resourceCulture);
            }
        }
        
        public static string Enum_DependentsType_MatModifierFile {
            get {
                return ResourceManager.GetString("Enum_DependentsType_MatModifierFile", resourceCulture);
            }
        }
        
        public static string Enum_DependentsType_ThumbFile {
            get {
                return ResourceManager.GetString("Enum_DependentsType_ThumbFile", resourceCulture);
            }
        }
        
        public static string Enum_Display_BoundingBox {
            get {
                return ResourceManager.GetString("Enum_Display_BoundingBox", resourceCulture);
            }
        }
        
        public static string Enum_Display_FromFile {
            get {
                return ResourceManager.GetString("Enum_Display_FromFile", resourceCulture);
            }
        }
        
        public static string Enum_Display_FullMesh {
            get {
                return ResourceManager.GetString("Enum_Display_FullMesh", resourceCulture);
            }
        }
        
        public static string Enum_Display_High {
            get {
                return ResourceManager.GetString("Enum_Display_High", resourceCulture);
            }
        }
        
        public static string Enum_Display_Low {
            get {
                return ResourceManager.GetString("Enum_Display_Low", resourceCulture);
            }
        }
        
        public static string Enum_Display_Medium {
            get {
                return ResourceManager.GetString("Enum_Display_Medium", resourceCulture);
            }
        }
        
        public static string Enum_Display_PointCloud {
            get {
                return ResourceManager.GetString("Enum_Display_PointCloud", resourceCulture);
            }
        }
        
        public static string Enum_FuzzyDifference_Different {
            get {
                return ResourceManager.GetString("Enum_FuzzyDifference_Different", resourceCulture);
            }
        }
        
        public static string Enum_FuzzyDifference_Similar {
            get {
                return ResourceManager.GetString("Enum_FuzzyDifference_Similar", resourceCulture);
            }
        }
        
        public static string Enum_FuzzyDifference_VeryDifferent {
            get {
                return ResourceManager.GetString("Enum_FuzzyDifference_VeryDifferent", resourceCulture);
            }
        }
        
        public static string Enum_FuzzyDifference_VerySimilar {
            get {
                return ResourceManager.GetString("Enum_FuzzyDifference_VerySimilar", resourceCulture);
            }
        }
        
        public static string Enum_NameCollision_AutoRename {
            get {
                return ResourceManager.GetString("Enum_NameCollision_AutoRename", resourceCulture);
            }
        }
        
        public static string Enum_NameCollision_Overwrite {
            get {
                return ResourceManager.GetString("Enum_NameCollision_Overwrite", resourceCulture);
            }
        }
        
        public static string Enum_NameCollision_Skip {
            get {
                return ResourceManager.GetString("Enum_NameCollision_Skip", resourceCulture);
            }
        }
        
        public static string Enum_NodePlaceMode_Default {
            get {
                return ResourceManager.GetString("Enum_NodePlaceMode_Default", resourceCulture);
            }
        }
        
        public static string Enum_NodePlaceMode_MaxPaintSettings {
            get {
                return ResourceManager.GetString("Enum_NodePlaceMode_MaxPaintSettings", resourceCulture);
            }
        }
        
        public static string Enum_NodePlaceMode_MouseClick {
            get {
                return ResourceManager.GetString("Enum_NodePlaceMode_MouseClick", resourceCulture);
            }
        }
        
        public static string Enum_OptimizeDb_Optimize {
            get {
                return ResourceManager.GetString("Enum_OptimizeDb_Optimize", resourceCulture);
            }
        }
        
        public static string Enum_OptimizeDb_RemoveMissingDirs {
            get {
                return ResourceManager.GetString("Enum_OptimizeDb_RemoveMissingDirs", resourceCulture);
            }
        }
        
        public static string Enum_OptimizeDb_RemoveMissingDirsFiles {
            get {
                return ResourceManager.GetString("Enum_OptimizeDb_RemoveMissingDirsFiles", resourceCulture);
            }
        }
        
        public static string Enum_OptimizeDb_RemoveOrphanedRecords {
            get {
                return ResourceManager.GetString("Enum_OptimizeDb_RemoveOrphanedRecords", resourceCulture);
            }
        }
        
        public static string Enum_PngCompression_PNG_Z_BEST_COMPRESSION {
            get {
                return ResourceManager.GetString("Enum_PngCompression_PNG_Z_BEST_COMPRESSION", resourceCulture);
            }
        }
        
        public static string Enum_PngCompression_PNG_Z_BEST_SPEED {
            get {
                return ResourceManager.GetString("Enum_PngCompression_PNG_Z_BEST_SPEED", resourceCulture);
            }
        }
        
        public static string Enum_PngCompression_PNG_Z_DEFAULT_COMPRESSION {
            get {
                return ResourceManager.GetString("Enum_PngCompression_PNG_Z_DEFAULT_COMPRESSION", resourceCulture);
            }
        }
        
        public static string Enum_PngCompression_PNG_Z_NO_COMPRESSION {
            get {
                return ResourceManager.GetString("Enum_PngCompression_PNG_Z_NO_COMPRESSION", resourceCulture);
            }
        }
        
        public static string Enum_ResampleFilter_FILTER_BICUBIC {
            get {
                return ResourceManager.GetString("Enum_ResampleFilter_FILTER_BICUBIC", resourceCulture);
            }
        }
        
        public static string Enum_ResampleFilter_FILTER_BILINEAR {
            get {
                return ResourceManager.GetString("Enum_ResampleFilter_FILTER_BILINEAR", resourceCulture);
            }
        }
        
        public static string Enum_ResampleFilter_FILTER_BOX {
            get {
                return ResourceManager.GetString("Enum_ResampleFilter_FILTER_BOX", resourceCulture);
            }
        }
        
        public static string Enum_ResampleFilter_FILTER_BSPLINE {
            get {
                return ResourceManager.GetString("Enum_ResampleFilter_FILTER_BSPLINE", resourceCulture);
            }
        }
        
        public static string Enum_ResampleFilter_FILTER_CATMULLROM {
            get {
                return ResourceManager.GetString("Enum_ResampleFilter_FILTER_CATMULLROM", resourceCulture);
            }
        }
        
        public static string Enum_ResampleFilter_FILTER_LANCZOS3 {
            get {
                return ResourceManager.GetString("Enum_ResampleFilter_FILTER_LANCZOS3", resourceCulture);
            }
        }
        
        public static string Enum_ResizeMode_Height {
            get {
                return ResourceManager.GetString("Enum_ResizeMode_Height", resourceCulture);
            }
        }
        
        public static string Enum_ResizeMode_Longest {
            get {
                return ResourceManager.GetString("Enum_ResizeMode_Longest", resourceCulture);
            }
        }
        
        public static string Enum_ResizeMode_Percent {
            get {
                return ResourceManager.GetString("Enum_ResizeMode_Percent", resourceCulture);
            }
        }
        
        public static string Enum_ResizeMode_Pixels {
            get {
                return ResourceManager.GetString("Enum_ResizeMode_Pixels", resourceCulture);
            }
        }
        
        public static string Enum_ResizeMode_Shortest {
            get {
                return ResourceManager.GetString("Enum_ResizeMode_Shortest", resourceCulture);
            }
        }
        
        public static string Enum_ResizeMode_Width {
            get {
                return ResourceManager.GetString("Enum_ResizeMode_Width", resourceCulture);
            }
        }
        
        public static string Enum_ResizePresets_Default {
            get {
                return ResourceManager.GetString("Enum_ResizePresets_Default", resourceCulture);
            }
        }
        
        public static string Enum_SmartComparsion_Balanced {
            get {
                return ResourceManager.GetString("Enum_SmartComparsion_Balanced", resourceCulture);
            }
        }
        
        public static string Enum_SmartComparsion_BestMatches {
            get {
                return ResourceManager.GetString("Enum_SmartComparsion_BestMatches", resourceCulture);
            }
        }
        
        public static string Enum_SmartComparsion_BetterMatches {
            get {
                return ResourceManager.GetString("Enum_SmartComparsion_BetterMatches", resourceCulture);
            }
        }
        
        public static string Enum_SmartComparsion_Custom {
            get {
                return ResourceManager.GetString("Enum_SmartComparsion_Custom", resourceCulture);
            }
        }
        
        public static string Enum_SmartComparsion_MoreMatches {
            get {
                return ResourceManager.GetString("Enum_SmartComparsion_MoreMatches", resourceCulture);
            }
        }
        
        public static string Enum_Suffix_Default {
            get {
                return ResourceManager.GetString("Enum_Suffix_Default", resourceCulture);
            }
        }
        
        public static string Enum_Suffix_Exclude {
            get {
                return ResourceManager.GetString("Enum_Suffix_Exclude", resourceCulture);
            }
        }
        
        public static string Enum_Suffix_Fuzzy {
            get {
                return ResourceManager.GetString("Enum_Suffix_Fuzzy", resourceCulture);
            }
        }
        
        public static string Enum_Suffix_Include {
            get {
                return ResourceManager.GetString("Enum_Suffix_Include", resourceCulture);
            }
        }
        
        public static string Enum_Suffix_Smart {
            get {
                return ResourceManager.GetString("Enum_Suffix_Smart", resourceCulture);
            }
        }
        
        public static string Enum_TiffCompression_TIFF_DEFLATE {
            get {
                return ResourceManager.GetString("Enum_TiffCompression_TIFF_DEFLATE", resourceCulture);
            }
        }
        
        public static string Enum_TiffCompression_TIFF_JPEG {
            get {
                return ResourceManager.GetString("Enum_TiffCompression_TIFF_JPEG", resourceCulture);
            }
        }
        
        public static string Enum_TiffCompression_TIFF_LZW {
            get {
                return ResourceManager.GetString("Enum_TiffCompression_TIFF_LZW", resourceCulture);
            }
        }
        
        public static string Enum_TiffCompression_TIFF_NONE {
            get {
                return ResourceManager.GetString("Enum_TiffCompression_TIFF_NONE", resourceCulture);
            }
        }
        
        public static string Enum_TiffCompression_TIFF_PACKBITS {
            get {
                return ResourceManager.GetString("Enum_TiffCompression_TIFF_PACKBITS", resourceCulture);
            }
        }
        
        public static string ExcludeCollect_HelpExtensions {
            get {
                return ResourceManager.GetString("ExcludeCollect_HelpExtensions", resourceCulture);
            }
        }
        
        public static string ExcludeCollect_HelpMostUsed {
            get {
                return ResourceManager.GetString("ExcludeCollect_HelpMostUsed", resourceCulture);
            }
        }
        
        public static string ExcludeCollect_TitleCollection {
            get {
                return ResourceManager.GetString("ExcludeCollect_TitleCollection", resourceCulture);
            }
        }
        
        public static string ExcludeCollect_TitleFindReplace {
            get {
                return ResourceManager.GetString("ExcludeCollect_TitleFindReplace", resourceCulture);
            }
        }
        
        public static string ExplorerCommands_AiServiceNotRunningMessage {
            get {
                return ResourceManager.GetString("ExplorerCommands_AiServiceNotRunningMessage", resourceCulture);
            }
        }
        
        public static string ExplorerCommands_CouldNotAnalyzeImagesMessage {
            get {
                return ResourceManager.GetString("ExplorerCommands_CouldNotAnalyzeImagesMessage", resourceCulture);
            }
        }
        
        public static string ExplorerCommands_CouldNotComputeFeaturesMessage {
            get {
                return ResourceManager.GetString("ExplorerCommands_CouldNotComputeFeaturesMessage", resourceCulture);
            }
        }
        
        public static string ExplorerCommands_CouldNotGetImageFeaturesAiMessage {
            get {
                return ResourceManager.GetString("ExplorerCommands_CouldNotGetImageFeaturesAiMessage", resourceCulture);
            }
        }
        
        public static string ExplorerCommands_FindSimilarByImageCaption {
            get {
                return ResourceManager.GetString("ExplorerCommands_FindSimilarByImageCaption", resourceCulture);
            }
        }
        
        public static string ExplorerCommands_NoDominantColorsMessage {
            get {
                return ResourceManager.GetString("ExplorerCommands_NoDominantColorsMessage", resourceCulture);
            }
        }
        
        public static string ExplorerCommands_RevealFileLocationManager {
            get {
                return ResourceManager.GetString("ExplorerCommands_RevealFileLocationManager", resourceCulture);
            }
        }
        
        public static string ExplorerCommands_RevealMaterialLocation {
            get {
                return ResourceManager.GetString("ExplorerCommands_RevealMaterialLocation", resourceCulture);
            }
        }
        
        public static string ExplorerGallery_FileIsMissing {
            get {
                return ResourceManager.GetString("ExplorerGallery_FileIsMissing", resourceCulture);
            }
        }
        
        public static string ExplorerGallery_NoAssetsFoundMessage {
            get {
                return ResourceManager.GetString("ExplorerGallery_NoAssetsFoundMessage", resourceCulture);
            }
        }
        
        public static string ExplorerGallery_RemoveFromLibraryCaption {
            get {
                return ResourceManager.GetString("ExplorerGallery_RemoveFromLibraryCaption", resourceCulture);
            }
        }
        
        public static string ExplorerGallery_RemoveSelectedQuestion {
            get {
                return ResourceManager.GetString("ExplorerGallery_RemoveSelectedQuestion", resourceCulture);
            }
        }
        
        public static string ExplorerGallery_RequiresMaxFileMessage {
            get {
                return ResourceManager.GetString("ExplorerGallery_RequiresMaxFileMessage", resourceCulture);
            }
        }
        
        public static string ExplorerGallery_SelectItemToPreview {
            get {
                return ResourceManager.GetString("ExplorerGallery_SelectItemToPreview", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_AddToBatchRenderRelink {
            get {
                return ResourceManager.GetString("ExplorerMenu_AddToBatchRenderRelink", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_ByColor {
            get {
                return ResourceManager.GetString("ExplorerMenu_ByColor", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_ByImageEllipsis {
            get {
                return ResourceManager.GetString("ExplorerMenu_ByImageEllipsis", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_ClearColorFilter {
            get {
                return ResourceManager.GetString("ExplorerMenu_ClearColorFilter", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_CustomMenu {
            get {
                return ResourceManager.GetString("ExplorerMenu_CustomMenu", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_Exit {
            get {
                return ResourceManager.GetString("ExplorerMenu_Exit", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_FilterSimilar {
            get {
                return ResourceManager.GetString("ExplorerMenu_FilterSimilar", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_FindSimilar {
            get {
                return ResourceManager.GetString("ExplorerMenu_FindSimilar", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_Hide {
            get {
                return ResourceManager.GetString("ExplorerMenu_Hide", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_ManageAssetFiles {
            get {
                return ResourceManager.GetString("ExplorerMenu_ManageAssetFiles", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_MergeAsXRefScene {
            get {
                return ResourceManager.GetString("ExplorerMenu_MergeAsXRefScene", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_MergeWithDefault3dsMaxDialog {
            get {
                return ResourceManager.GetString("ExplorerMenu_MergeWithDefault3dsMaxDialog", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_OpenInMaterialMapBrowser {
            get {
                return ResourceManager.GetString("ExplorerMenu_OpenInMaterialMapBrowser", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_RemoveFromCategory {
            get {
                return ResourceManager.GetString("ExplorerMenu_RemoveFromCategory", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_ReplaceMaterial {
            get {
                return ResourceManager.GetString("ExplorerMenu_ReplaceMaterial", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_RevealFolderLocation {
            get {
                return ResourceManager.GetString("ExplorerMenu_RevealFolderLocation", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_SaveMaterialsFromSelection {
            get {
                return ResourceManager.GetString("ExplorerMenu_SaveMaterialsFromSelection", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_ShowInViewport {
            get {
                return ResourceManager.GetString("ExplorerMenu_ShowInViewport", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_Thumbnail {
            get {
                return ResourceManager.GetString("ExplorerMenu_Thumbnail", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_ViewImage {
            get {
                return ResourceManager.GetString("ExplorerMenu_ViewImage", resourceCulture);
            }
        }
        
        public static string ExplorerMenu_WindowsExplorerMenu {
            get {
                return ResourceManager.GetString("ExplorerMenu_WindowsExplorerMenu", resourceCulture);
            }
        }
        
        public static string ExplorerNavigation_Back {
            get {
                return ResourceManager.GetString("ExplorerNavigation_Back", resourceCulture);
            }
        }
        
        public static string ExplorerNavigation_BackToFormat {
            get {
                return ResourceManager.GetString("ExplorerNavigation_BackToFormat", resourceCulture);
            }
        }
        
        public static string ExplorerNavigation_Forward {
            get {
                return ResourceManager.GetString("ExplorerNavigation_Forward", resourceCulture);
            }
        }
        
        public static string ExplorerNavigation_ForwardToFormat {
            get {
                return ResourceManager.GetString("ExplorerNavigation_ForwardToFormat", resourceCulture);
            }
        }
        
        public static string ExplorerNavigation_MaterialClassesTooltip {
            get {
                return ResourceManager.GetString("ExplorerNavigation_MaterialClassesTooltip", resourceCulture);
            }
        }
        
        public static string ExplorerNavigation_OpenFileCaption {
            get {
                return ResourceManager.GetString("ExplorerNavigation_OpenFileCaption", resourceCulture);
            }
        }
        
        public static string ExplorerNavigation_SelectFilesCaption {
            get {
                return ResourceManager.GetString("ExplorerNavigation_SelectFilesCaption", resourceCulture);
            }
        }
        
        public static string ExplorerNavigation_SelectFilesToOpenMessage {
            get {
                return ResourceManager.GetString("ExplorerNavigation_SelectFilesToOpenMessage", resourceCulture);
            }
        }

        public static string ExplorerPanel_Assets {
            get {
                return ResourceManager.GetString("ExplorerPanel_Assets", resourceCulture);
            }
        }

        public static string ExplorerPanel_FourColumns {
            get {
                return ResourceManager.GetString("ExplorerPanel_FourColumns", resourceCulture);
            }
        }

        public static string ExplorerPanel_Gallery {
            get {
                return ResourceManager.GetString("ExplorerPanel_Gallery", resourceCulture);
            }
        }

        public static string ExplorerPanel_MaximumColumnsTooltip {
            get {
                return ResourceManager.GetString("ExplorerPanel_MaximumColumnsTooltip", resourceCulture);
            }
        }

        public static string ExplorerPanel_ObjectPaint {
            get {
                return ResourceManager.GetString("ExplorerPanel_ObjectPaint", resourceCulture);
            }
        }

        public static string ExplorerPanel_SetupPivotPointTitle {
            get {
                return ResourceManager.GetString("ExplorerPanel_SetupPivotPointTitle", resourceCulture);
            }
        }

        public static string ExplorerPanel_Show3DViewportTooltip {
            get {
                return ResourceManager.GetString("ExplorerPanel_Show3DViewportTooltip", resourceCulture);
            }
        }

        public static string ExplorerPanel_SingleColumn {
            get {
                return ResourceManager.GetString("ExplorerPanel_SingleColumn", resourceCulture);
            }
        }

        public static string ExplorerPanel_ThreeColumns {
            get {
                return ResourceManager.GetString("ExplorerPanel_ThreeColumns", resourceCulture);
            }
        }

        public static string ExplorerPanel_TwoColumns {
            get {
                return ResourceManager.GetString("ExplorerPanel_TwoColumns", resourceCulture);
            }
        }

        public static string ExplorerSearch_SelectAtLeastOneDirectoryMessage {
            get {
                return ResourceManager.GetString("ExplorerSearch_SelectAtLeastOneDirectoryMessage", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_Advanced {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_Advanced", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_AdvancedFiltersTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_AdvancedFiltersTooltip", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_AiFilter {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_AiFilter", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_And {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_And", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_AndOrExampleTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_AndOrExampleTooltip", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_AssignMaterialToSelectionTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_AssignMaterialToSelectionTooltip", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_AssignWebFileToSelectionLightsTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_AssignWebFileToSelectionLightsTooltip", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_ClearSimilarityFilter {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_ClearSimilarityFilter", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_CouldNotGetImageFeaturesMessage {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_CouldNotGetImageFeaturesMessage", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_CreateMaterialAssignToSelection {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_CreateMaterialAssignToSelection", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_CreateMaterialPlaceToMatEditor {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_CreateMaterialPlaceToMatEditor", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_CreateTextureMapPlaceToMatEditor {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_CreateTextureMapPlaceToMatEditor", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_EditMaterialTemplates {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_EditMaterialTemplates", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_FilterByCategoriesTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_FilterByCategoriesTooltip", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_FilterByDescriptionTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_FilterByDescriptionTooltip", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_FilterByFileTypeTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_FilterByFileTypeTooltip", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_FilterByFullPathTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_FilterByFullPathTooltip", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_FilterByNameTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_FilterByNameTooltip", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_FilterBySimilarColor {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_FilterBySimilarColor", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_FilterOptionsTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_FilterOptionsTooltip", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_FilterSimilarObjectsCaption {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_FilterSimilarObjectsCaption", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_FullPath {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_FullPath", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_MergeCaption {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_MergeCaption", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_MergeSelectedFilesToSceneTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_MergeSelectedFilesToSceneTooltip", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_Or {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_Or", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_PleaseSelectFilesMessage {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_PleaseSelectFilesMessage", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_PleaseSelectItemsInListMessage {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_PleaseSelectItemsInListMessage", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_PleaseSelectObjectsMessage {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_PleaseSelectObjectsMessage", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_PutMaterialsToMatEditor {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_PutMaterialsToMatEditor", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_RecentFilters {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_RecentFilters", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_RefreshTooltip {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_RefreshTooltip", resourceCulture);
            }
        }

        public static string ExplorerToolStrip_Regex {
            get {
                return ResourceManager.GetString("ExplorerToolStrip_Regex", resourceCulture);
            }
        }
    }
}
