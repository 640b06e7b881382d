namespace Prinotix.Manager.Localization.Properties {
    public partial class Resources {
        
        public static string AiCategory_stools {
            get {
                return ResourceManager.GetString("AiCategory_stools", resourceCulture);
            }
        }
        
        public static string AiCategory_storage {
            get {
                return ResourceManager.GetString("AiCategory_storage", resourceCulture);
            }
        }
        
        public static string AiCategory_store_fixtures {
            get {
                return ResourceManager.GetString("AiCategory_store_fixtures", resourceCulture);
            }
        }
        
        public static string AiCategory_street_landscape {
            get {
                return ResourceManager.GetString("AiCategory_street_landscape", resourceCulture);
            }
        }
        
        public static string AiCategory_street_lighting {
            get {
                return ResourceManager.GetString("AiCategory_street_lighting", resourceCulture);
            }
        }
        
        public static string AiCategory_table {
            get {
                return ResourceManager.GetString("AiCategory_table", resourceCulture);
            }
        }
        
        public static string AiCategory_table_lamps {
            get {
                return ResourceManager.GetString("AiCategory_table_lamps", resourceCulture);
            }
        }
        
        public static string AiCategory_tables {
            get {
                return ResourceManager.GetString("AiCategory_tables", resourceCulture);
            }
        }
        
        public static string AiCategory_tables_and_chairs {
            get {
                return ResourceManager.GetString("AiCategory_tables_and_chairs", resourceCulture);
            }
        }
        
        public static string AiCategory_tableware {
            get {
                return ResourceManager.GetString("AiCategory_tableware", resourceCulture);
            }
        }
        
        public static string AiCategory_tableware_utensils {
            get {
                return ResourceManager.GetString("AiCategory_tableware_utensils", resourceCulture);
            }
        }
        
        public static string AiCategory_technical_lighting {
            get {
                return ResourceManager.GetString("AiCategory_technical_lighting", resourceCulture);
            }
        }
        
        public static string AiCategory_textiles {
            get {
                return ResourceManager.GetString("AiCategory_textiles", resourceCulture);
            }
        }
        
        public static string AiCategory_toilets_bidets {
            get {
                return ResourceManager.GetString("AiCategory_toilets_bidets", resourceCulture);
            }
        }
        
        public static string AiCategory_tools {
            get {
                return ResourceManager.GetString("AiCategory_tools", resourceCulture);
            }
        }
        
        public static string AiCategory_towel_rails {
            get {
                return ResourceManager.GetString("AiCategory_towel_rails", resourceCulture);
            }
        }
        
        public static string AiCategory_toys {
            get {
                return ResourceManager.GetString("AiCategory_toys", resourceCulture);
            }
        }
        
        public static string AiCategory_toys_games {
            get {
                return ResourceManager.GetString("AiCategory_toys_games", resourceCulture);
            }
        }
        
        public static string AiCategory_tractors {
            get {
                return ResourceManager.GetString("AiCategory_tractors", resourceCulture);
            }
        }
        
        public static string AiCategory_trains {
            get {
                return ResourceManager.GetString("AiCategory_trains", resourceCulture);
            }
        }
        
        public static string AiCategory_trams {
            get {
                return ResourceManager.GetString("AiCategory_trams", resourceCulture);
            }
        }
        
        public static string AiCategory_trees {
            get {
                return ResourceManager.GetString("AiCategory_trees", resourceCulture);
            }
        }
        
        public static string AiCategory_trucks {
            get {
                return ResourceManager.GetString("AiCategory_trucks", resourceCulture);
            }
        }
        
        public static string AiCategory_tv_stands {
            get {
                return ResourceManager.GetString("AiCategory_tv_stands", resourceCulture);
            }
        }
        
        public static string AiCategory_tv_wall_units {
            get {
                return ResourceManager.GetString("AiCategory_tv_wall_units", resourceCulture);
            }
        }
        
        public static string AiCategory_unknown {
            get {
                return ResourceManager.GetString("AiCategory_unknown", resourceCulture);
            }
        }
        
        public static string AiCategory_urban_elements {
            get {
                return ResourceManager.GetString("AiCategory_urban_elements", resourceCulture);
            }
        }
        
        public static string AiCategory_urban_landscape {
            get {
                return ResourceManager.GetString("AiCategory_urban_landscape", resourceCulture);
            }
        }
        
        public static string AiCategory_vases {
            get {
                return ResourceManager.GetString("AiCategory_vases", resourceCulture);
            }
        }
        
        public static string AiCategory_vehicles {
            get {
                return ResourceManager.GetString("AiCategory_vehicles", resourceCulture);
            }
        }
        
        public static string AiCategory_wall {
            get {
                return ResourceManager.GetString("AiCategory_wall", resourceCulture);
            }
        }
        
        public static string AiCategory_wall_art_frames {
            get {
                return ResourceManager.GetString("AiCategory_wall_art_frames", resourceCulture);
            }
        }
        
        public static string AiCategory_wall_lights {
            get {
                return ResourceManager.GetString("AiCategory_wall_lights", resourceCulture);
            }
        }
        
        public static string AiCategory_wardrobes {
            get {
                return ResourceManager.GetString("AiCategory_wardrobes", resourceCulture);
            }
        }
        
        public static string AiCategory_washbasins {
            get {
                return ResourceManager.GetString("AiCategory_washbasins", resourceCulture);
            }
        }
        
        public static string AiCategory_weapon {
            get {
                return ResourceManager.GetString("AiCategory_weapon", resourceCulture);
            }
        }
        
        public static string AiCategory_wheels {
            get {
                return ResourceManager.GetString("AiCategory_wheels", resourceCulture);
            }
        }
        
        public static string AiCategory_windows {
            get {
                return ResourceManager.GetString("AiCategory_windows", resourceCulture);
            }
        }
        
        public static string AiCategory_workshop_equipment {
            get {
                return ResourceManager.GetString("AiCategory_workshop_equipment", resourceCulture);
            }
        }
        
        public static string AiFavorites_TooltipFormat {
            get {
                return ResourceManager.GetString("AiFavorites_TooltipFormat", resourceCulture);
            }
        }
        
        public static string AiFilter_Tooltip {
            get {
                return ResourceManager.GetString("AiFilter_Tooltip", resourceCulture);
            }
        }
        
        public static string AiMaterial_brick {
            get {
                return ResourceManager.GetString("AiMaterial_brick", resourceCulture);
            }
        }
        
        public static string AiMaterial_ceramic {
            get {
                return ResourceManager.GetString("AiMaterial_ceramic", resourceCulture);
            }
        }
        
        public static string AiMaterial_glass {
            get {
                return ResourceManager.GetString("AiMaterial_glass", resourceCulture);
            }
        }
        
        public static string AiMaterial_leather {
            get {
                return ResourceManager.GetString("AiMaterial_leather", resourceCulture);
            }
        }
        
        public static string AiMaterial_metal {
            get {
                return ResourceManager.GetString("AiMaterial_metal", resourceCulture);
            }
        }
        
        public static string AiMaterial_other {
            get {
                return ResourceManager.GetString("AiMaterial_other", resourceCulture);
            }
        }
        
        public static string AiMaterial_paper {
            get {
                return ResourceManager.GetString("AiMaterial_paper", resourceCulture);
            }
        }
        
        public static string AiMaterial_plastic {
            get {
                return ResourceManager.GetString("AiMaterial_plastic", resourceCulture);
            }
        }
        
        public static string AiMaterial_rubber {
            get {
                return ResourceManager.GetString("AiMaterial_rubber", resourceCulture);
            }
        }
        
        public static string AiMaterial_stone {
            get {
                return ResourceManager.GetString("AiMaterial_stone", resourceCulture);
            }
        }
        
        public static string AiMaterial_textile {
            get {
                return ResourceManager.GetString("AiMaterial_textile", resourceCulture);
            }
        }
        
        public static string AiMaterial_vegetation {
            get {
                return ResourceManager.GetString("AiMaterial_vegetation", resourceCulture);
            }
        }
        
        public static string AiMaterial_wood {
            get {
                return ResourceManager.GetString("AiMaterial_wood", resourceCulture);
            }
        }
        
        public static string AiSearch_EngineOutdatedMessage {
            get {
                return ResourceManager.GetString("AiSearch_EngineOutdatedMessage", resourceCulture);
            }
        }
        
        public static string AiSearch_Language {
            get {
                return ResourceManager.GetString("AiSearch_Language", resourceCulture);
            }
        }
        
        public static string AiSearch_LanguageAuto {
            get {
                return ResourceManager.GetString("AiSearch_LanguageAuto", resourceCulture);
            }
        }
        
        public static string AiSearch_LanguageCurrentFormat {
            get {
                return ResourceManager.GetString("AiSearch_LanguageCurrentFormat", resourceCulture);
            }
        }
        
        public static string AiSearch_LanguageInlineHint {
            get {
                return ResourceManager.GetString("AiSearch_LanguageInlineHint", resourceCulture);
            }
        }
        
        public static string AiSearch_LanguageNotInstalledMessage {
            get {
                return ResourceManager.GetString("AiSearch_LanguageNotInstalledMessage", resourceCulture);
            }
        }
        
        public static string AiSearch_LanguageOther {
            get {
                return ResourceManager.GetString("AiSearch_LanguageOther", resourceCulture);
            }
        }
        
        public static string AiSearch_ModelsMissingMessage {
            get {
                return ResourceManager.GetString("AiSearch_ModelsMissingMessage", resourceCulture);
            }
        }
        
        public static string AiSearch_NoCategoriesMessage {
            get {
                return ResourceManager.GetString("AiSearch_NoCategoriesMessage", resourceCulture);
            }
        }
        
        public static string AiSearch_PlaceholderPromptFilter {
            get {
                return ResourceManager.GetString("AiSearch_PlaceholderPromptFilter", resourceCulture);
            }
        }
        
        public static string AiSearch_PlaceholderPromptSearch {
            get {
                return ResourceManager.GetString("AiSearch_PlaceholderPromptSearch", resourceCulture);
            }
        }
        
        public static string AiSearch_QueryFailedMessage {
            get {
                return ResourceManager.GetString("AiSearch_QueryFailedMessage", resourceCulture);
            }
        }
        
        public static string AiSearch_SearchingProgress {
            get {
                return ResourceManager.GetString("AiSearch_SearchingProgress", resourceCulture);
            }
        }
        
        public static string AiSearch_ServiceBusyMessage {
            get {
                return ResourceManager.GetString("AiSearch_ServiceBusyMessage", resourceCulture);
            }
        }
        
        public static string AiSearch_ServiceNotRunningMessage {
            get {
                return ResourceManager.GetString("AiSearch_ServiceNotRunningMessage", resourceCulture);
            }
        }
        
        public static string AiSearch_Tooltip {
            get {
                return ResourceManager.GetString("AiSearch_Tooltip", resourceCulture);
            }
        }
        
        public static string AnalizeFiles_InitClassifierFailedMsg {
            get {
                return ResourceManager.GetString("AnalizeFiles_InitClassifierFailedMsg", resourceCulture);
            }
        }
        
        public static string AnalizeFiles_ModelNotFoundMsg {
            get {
                return ResourceManager.GetString("AnalizeFiles_ModelNotFoundMsg", resourceCulture);
            }
        }
        
        public static string AnalizeFiles_ReconfigInvalidDeviceMsg {
            get {
                return ResourceManager.GetString("AnalizeFiles_ReconfigInvalidDeviceMsg", resourceCulture);
            }
        }
        
        public static string AnalizeFiles_ReconfigInvalidStateMsg {
            get {
                return ResourceManager.GetString("AnalizeFiles_ReconfigInvalidStateMsg", resourceCulture);
            }
        }
        
        public static string AnalizeFiles_ReconfigNotInitializedMsg {
            get {
                return ResourceManager.GetString("AnalizeFiles_ReconfigNotInitializedMsg", resourceCulture);
            }
        }
        
        public static string AnalizeFiles_ReconfigRolledBackMsg {
            get {
                return ResourceManager.GetString("AnalizeFiles_ReconfigRolledBackMsg", resourceCulture);
            }
        }
        
        public static string AnalizeFiles_ReconfigUnexpectedErrorFormat {
            get {
                return ResourceManager.GetString("AnalizeFiles_ReconfigUnexpectedErrorFormat", resourceCulture);
            }
        }
        
        public static string AnalizeFiles_ReconfigUnknownErrorMsg {
            get {
                return ResourceManager.GetString("AnalizeFiles_ReconfigUnknownErrorMsg", resourceCulture);
            }
        }
        
        public static string AnalizeFiles_UpdateStatusTitle {
            get {
                return ResourceManager.GetString("AnalizeFiles_UpdateStatusTitle", resourceCulture);
            }
        }
        
        public static string Asset3dsMaxMenu_Open {
            get {
                return ResourceManager.GetString("Asset3dsMaxMenu_Open", resourceCulture);
            }
        }
        
        public static string Asset3dsMaxMenu_ShowMaps {
            get {
                return ResourceManager.GetString("Asset3dsMaxMenu_ShowMaps", resourceCulture);
            }
        }
        
        public static string Asset3dsMaxMenu_XRefObjectsDialog {
            get {
                return ResourceManager.GetString("Asset3dsMaxMenu_XRefObjectsDialog", resourceCulture);
            }
        }
        
        public static string Asset3dsMaxMenu_XRefScenesDialog {
            get {
                return ResourceManager.GetString("Asset3dsMaxMenu_XRefScenesDialog", resourceCulture);
            }
        }
        
        public static string AssetCommands_BrowseCaption {
            get {
                return ResourceManager.GetString("AssetCommands_BrowseCaption", resourceCulture);
            }
        }
        
        public static string AssetCommands_OneLinkDifferentFilesQuestion {
            get {
                return ResourceManager.GetString("AssetCommands_OneLinkDifferentFilesQuestion", resourceCulture);
            }
        }
        
        public static string AssetCommands_RemoveLinkFromScene {
            get {
                return ResourceManager.GetString("AssetCommands_RemoveLinkFromScene", resourceCulture);
            }
        }
        
        public static string AssetCommands_RemoveLinkFromSceneQuestion {
            get {
                return ResourceManager.GetString("AssetCommands_RemoveLinkFromSceneQuestion", resourceCulture);
            }
        }
        
        public static string AssetCommands_RemoveLinks {
            get {
                return ResourceManager.GetString("AssetCommands_RemoveLinks", resourceCulture);
            }
        }
        
        public static string AssetCommands_RemoveLinksQuestion {
            get {
                return ResourceManager.GetString("AssetCommands_RemoveLinksQuestion", resourceCulture);
            }
        }
        
        public static string AssetCommands_StripAssetPathsCaption {
            get {
                return ResourceManager.GetString("AssetCommands_StripAssetPathsCaption", resourceCulture);
            }
        }
        
        public static string AssetCommands_StripPathsQuestion {
            get {
                return ResourceManager.GetString("AssetCommands_StripPathsQuestion", resourceCulture);
            }
        }
        
        public static string AssetControlsManage_ActiveColon {
            get {
                return ResourceManager.GetString("AssetControlsManage_ActiveColon", resourceCulture);
            }
        }
        
        public static string AssetControlsManage_ActiveForColon {
            get {
                return ResourceManager.GetString("AssetControlsManage_ActiveForColon", resourceCulture);
            }
        }
        
        public static string AssetControlsManage_AdjustDirectoriesFiltersTooltip {
            get {
                return ResourceManager.GetString("AssetControlsManage_AdjustDirectoriesFiltersTooltip", resourceCulture);
            }
        }
        
        public static string AssetControlsManage_AdjustSortingTooltip {
            get {
                return ResourceManager.GetString("AssetControlsManage_AdjustSortingTooltip", resourceCulture);
            }
        }
        
        public static string AssetControlsManage_ConfigureExclusionTooltip {
            get {
                return ResourceManager.GetString("AssetControlsManage_ConfigureExclusionTooltip", resourceCulture);
            }
        }
        
        public static string AssetControlsManage_ConfigureInclusionTooltip {
            get {
                return ResourceManager.GetString("AssetControlsManage_ConfigureInclusionTooltip", resourceCulture);
            }
        }
        
        public static string AssetControlsManage_ExcludeCountFormat {
            get {
                return ResourceManager.GetString("AssetControlsManage_ExcludeCountFormat", resourceCulture);
            }
        }
        
        public static string AssetControlsManage_IncludeCountFormat {
            get {
                return ResourceManager.GetString("AssetControlsManage_IncludeCountFormat", resourceCulture);
            }
        }
        
        public static string AssetControlsManage_SearchDirsFiltersFormat {
            get {
                return ResourceManager.GetString("AssetControlsManage_SearchDirsFiltersFormat", resourceCulture);
            }
        }
        
        public static string AssetControlsManage_SortSettingsFormat {
            get {
                return ResourceManager.GetString("AssetControlsManage_SortSettingsFormat", resourceCulture);
            }
        }
        
        public static string AssetListViewMenu_CopyTo {
            get {
                return ResourceManager.GetString("AssetListViewMenu_CopyTo", resourceCulture);
            }
        }
        
        public static string AssetListViewMenu_DisableMapInViewport {
            get {
                return ResourceManager.GetString("AssetListViewMenu_DisableMapInViewport", resourceCulture);
            }
        }
        
        public static string AssetListViewMenu_MoveTo {
            get {
                return ResourceManager.GetString("AssetListViewMenu_MoveTo", resourceCulture);
            }
        }
        
        public static string AssetListViewMenu_RenameLink {
            get {
                return ResourceManager.GetString("AssetListViewMenu_RenameLink", resourceCulture);
            }
        }
        
        public static string AssetListViewMenu_RenameLinkAndFile {
            get {
                return ResourceManager.GetString("AssetListViewMenu_RenameLinkAndFile", resourceCulture);
            }
        }
        
        public static string AssetListViewMenu_RetargetCommonRoot {
            get {
                return ResourceManager.GetString("AssetListViewMenu_RetargetCommonRoot", resourceCulture);
            }
        }
        
        public static string AssetListViewMenu_StripPaths {
            get {
                return ResourceManager.GetString("AssetListViewMenu_StripPaths", resourceCulture);
            }
        }
        
        public static string AssetTabPage_CollectFolderWarningCaption {
            get {
                return ResourceManager.GetString("AssetTabPage_CollectFolderWarningCaption", resourceCulture);
            }
        }
        
        public static string AssetTabPage_ColumnType {
            get {
                return ResourceManager.GetString("AssetTabPage_ColumnType", resourceCulture);
            }
        }
        
        public static string AssetTabPage_DemoVersionCaption {
            get {
                return ResourceManager.GetString("AssetTabPage_DemoVersionCaption", resourceCulture);
            }
        }
        
        public static string AssetTabPage_FileTypeCheckbox {
            get {
                return ResourceManager.GetString("AssetTabPage_FileTypeCheckbox", resourceCulture);
            }
        }
        
        public static string AssetTabPage_FilterByExtensionTooltip {
            get {
                return ResourceManager.GetString("AssetTabPage_FilterByExtensionTooltip", resourceCulture);
            }
        }
        
        public static string AssetTabPage_FilterBySelectionTooltip {
            get {
                return ResourceManager.GetString("AssetTabPage_FilterBySelectionTooltip", resourceCulture);
            }
        }
        
        public static string AssetTabPage_FilterColonLabel {
            get {
                return ResourceManager.GetString("AssetTabPage_FilterColonLabel", resourceCulture);
            }
        }
        
        public static string AssetTabPage_FilterFilesByExtensionTooltip {
            get {
                return ResourceManager.GetString("AssetTabPage_FilterFilesByExtensionTooltip", resourceCulture);
            }
        }
        
        public static string AssetTabPage_FindAndReplaceTooltip {
            get {
                return ResourceManager.GetString("AssetTabPage_FindAndReplaceTooltip", resourceCulture);
            }
        }
        
        public static string AssetTabPage_HideMapInViewportTooltip {
            get {
                return ResourceManager.GetString("AssetTabPage_HideMapInViewportTooltip", resourceCulture);
            }
        }
        
        public static string AssetTabPage_IncludeExcludeFolderTooltip {
            get {
                return ResourceManager.GetString("AssetTabPage_IncludeExcludeFolderTooltip", resourceCulture);
            }
        }
        
        public static string AssetTabPage_NoItemsForProcessingMessage {
            get {
                return ResourceManager.GetString("AssetTabPage_NoItemsForProcessingMessage", resourceCulture);
            }
        }
        
        public static string AssetTabPage_Objects {
            get {
                return ResourceManager.GetString("AssetTabPage_Objects", resourceCulture);
            }
        }
        
        public static string AssetTabPage_PlaceMaterialToMatEditor {
            get {
                return ResourceManager.GetString("AssetTabPage_PlaceMaterialToMatEditor", resourceCulture);
            }
        }
        
        public static string AssetTabPage_PlaceTextureMapToMatEditor {
            get {
                return ResourceManager.GetString("AssetTabPage_PlaceTextureMapToMatEditor", resourceCulture);
            }
        }
        
        public static string AssetTabPage_PleaseSave3DsMaxFileMessage {
            get {
                return ResourceManager.GetString("AssetTabPage_PleaseSave3DsMaxFileMessage", resourceCulture);
            }
        }
        
        public static string AssetTabPage_RenameRelinkMultipleFilesLinksTooltip {
            get {
                return ResourceManager.GetString("AssetTabPage_RenameRelinkMultipleFilesLinksTooltip", resourceCulture);
            }
        }
        
        public static string AssetTabPage_Save3DsMaxFileCaption {
            get {
                return ResourceManager.GetString("AssetTabPage_Save3DsMaxFileCaption", resourceCulture);
            }
        }
        
        public static string AssetTabPage_SearchAndCollect {
            get {
                return ResourceManager.GetString("AssetTabPage_SearchAndCollect", resourceCulture);
            }
        }
        
        public static string AssetTabPage_SelectionCheckbox {
            get {
                return ResourceManager.GetString("AssetTabPage_SelectionCheckbox", resourceCulture);
            }
        }
        
        public static string AssetTabPage_SetCollectFolderMessage {
            get {
                return ResourceManager.GetString("AssetTabPage_SetCollectFolderMessage", resourceCulture);
            }
        }
        
        public static string AssetTabPage_ShowMapInViewportTooltip {
            get {
                return ResourceManager.GetString("AssetTabPage_ShowMapInViewportTooltip", resourceCulture);
            }
        }
        
        public static string AssetTabPage_UpdatedStatusFormat {
            get {
                return ResourceManager.GetString("AssetTabPage_UpdatedStatusFormat", resourceCulture);
            }
        }
        
        public static string AssetViewer_Animations {
            get {
                return ResourceManager.GetString("AssetViewer_Animations", resourceCulture);
            }
        }
        
        public static string AssetViewer_Frame {
            get {
                return ResourceManager.GetString("AssetViewer_Frame", resourceCulture);
            }
        }
        
        public static string AssetViewer_Mesh {
            get {
                return ResourceManager.GetString("AssetViewer_Mesh", resourceCulture);
            }
        }
        
        public static string AssetViewer_OpenMediaCaption {
            get {
                return ResourceManager.GetString("AssetViewer_OpenMediaCaption", resourceCulture);
            }
        }
        
        public static string AssetViewer_OpenMediaError {
            get {
                return ResourceManager.GetString("AssetViewer_OpenMediaError", resourceCulture);
            }
        }
        
        public static string AssetViewer_Show {
            get {
                return ResourceManager.GetString("AssetViewer_Show", resourceCulture);
            }
        }
        
        public static string AssetViewer_SkeletonBones {
            get {
                return ResourceManager.GetString("AssetViewer_SkeletonBones", resourceCulture);
            }
        }
        
        public static string AssetViewer_SnapCamera {
            get {
                return ResourceManager.GetString("AssetViewer_SnapCamera", resourceCulture);
            }
        }
        
        public static string AssetViewer_Title {
            get {
                return ResourceManager.GetString("AssetViewer_Title", resourceCulture);
            }
        }
        
        public static string AssetViewer_ViewAssetTitle {
            get {
                return ResourceManager.GetString("AssetViewer_ViewAssetTitle", resourceCulture);
            }
        }
        
        public static string AssignPreviews_AddDirectories {
            get {
                return ResourceManager.GetString("AssignPreviews_AddDirectories", resourceCulture);
            }
        }
        
        public static string AssignPreviews_AssignedResult {
            get {
                return ResourceManager.GetString("AssignPreviews_AssignedResult", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ClearGallery {
            get {
                return ResourceManager.GetString("AssignPreviews_ClearGallery", resourceCulture);
            }
        }
        
        public static string AssignPreviews_CustomDirectories {
            get {
                return ResourceManager.GetString("AssignPreviews_CustomDirectories", resourceCulture);
            }
        }
        
        public static string AssignPreviews_Difference {
            get {
                return ResourceManager.GetString("AssignPreviews_Difference", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ExampleTooltip {
            get {
                return ResourceManager.GetString("AssignPreviews_ExampleTooltip", resourceCulture);
            }
        }
        
        public static string AssignPreviews_Exclude {
            get {
                return ResourceManager.GetString("AssignPreviews_Exclude", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ExtensionPlaceholder {
            get {
                return ResourceManager.GetString("AssignPreviews_ExtensionPlaceholder", resourceCulture);
            }
        }
        
        public static string AssignPreviews_Extensions {
            get {
                return ResourceManager.GetString("AssignPreviews_Extensions", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FallbackFolderMask {
            get {
                return ResourceManager.GetString("AssignPreviews_FallbackFolderMask", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FallbackFreeImages {
            get {
                return ResourceManager.GetString("AssignPreviews_FallbackFreeImages", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FallbackFreeImagesTooltip {
            get {
                return ResourceManager.GetString("AssignPreviews_FallbackFreeImagesTooltip", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FallbackNote {
            get {
                return ResourceManager.GetString("AssignPreviews_FallbackNote", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FallbackPdfCatalog {
            get {
                return ResourceManager.GetString("AssignPreviews_FallbackPdfCatalog", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FallbackPdfCatalogTooltip {
            get {
                return ResourceManager.GetString("AssignPreviews_FallbackPdfCatalogTooltip", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FallbackPreferMaskFolders {
            get {
                return ResourceManager.GetString("AssignPreviews_FallbackPreferMaskFolders", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FallbackPreferMaskFoldersTooltip {
            get {
                return ResourceManager.GetString("AssignPreviews_FallbackPreferMaskFoldersTooltip", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FallbackSharedProduct {
            get {
                return ResourceManager.GetString("AssignPreviews_FallbackSharedProduct", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FallbackSharedProductTooltip {
            get {
                return ResourceManager.GetString("AssignPreviews_FallbackSharedProductTooltip", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FallbackTitle {
            get {
                return ResourceManager.GetString("AssignPreviews_FallbackTitle", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FilenameMatch {
            get {
                return ResourceManager.GetString("AssignPreviews_FilenameMatch", resourceCulture);
            }
        }
        
        public static string AssignPreviews_FilterDirectories {
            get {
                return ResourceManager.GetString("AssignPreviews_FilterDirectories", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryApplySorting {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryApplySorting", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryClearButton {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryClearButton", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryClearConfirm {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryClearConfirm", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryClearHintAllIES {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryClearHintAllIES", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryClearHintAllMaterials {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryClearHintAllMaterials", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryClearHintAllModels {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryClearHintAllModels", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryClearHintAllTextures {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryClearHintAllTextures", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryClearHintFolderItems {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryClearHintFolderItems", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryClearHintSelectedFolders {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryClearHintSelectedFolders", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryClearHintSelectedItems {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryClearHintSelectedItems", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryMaskHint {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryMaskHint", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryNothingToProcess {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryNothingToProcess", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryPriorityExclusions {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryPriorityExclusions", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryRemoveMatching {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryRemoveMatching", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryScope {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryScope", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryScopeAllIES {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryScopeAllIES", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryScopeAllMaterials {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryScopeAllMaterials", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryScopeAllModels {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryScopeAllModels", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryScopeAllTextures {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryScopeAllTextures", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryScopeFolderItems {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryScopeFolderItems", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryScopeSelectedFolders {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryScopeSelectedFolders", resourceCulture);
            }
        }
        
        public static string AssignPreviews_GalleryScopeSelectedItems {
            get {
                return ResourceManager.GetString("AssignPreviews_GalleryScopeSelectedItems", resourceCulture);
            }
        }
        
        public static string AssignPreviews_HighPriority {
            get {
                return ResourceManager.GetString("AssignPreviews_HighPriority", resourceCulture);
            }
        }
        
        public static string AssignPreviews_Ignore {
            get {
                return ResourceManager.GetString("AssignPreviews_Ignore", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ImageTypes {
            get {
                return ResourceManager.GetString("AssignPreviews_ImageTypes", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ImageTypesTitle {
            get {
                return ResourceManager.GetString("AssignPreviews_ImageTypesTitle", resourceCulture);
            }
        }
    }
}
