namespace Prinotix.Manager.Localization.Properties {
    public partial class Resources {
        
        public static string AssignPreviews_ImageTypesTooltip {
            get {
                return ResourceManager.GetString("AssignPreviews_ImageTypesTooltip", resourceCulture);
            }
        }
        
        public static string AssignPreviews_Insert {
            get {
                return ResourceManager.GetString("AssignPreviews_Insert", resourceCulture);
            }
        }
        
        public static string AssignPreviews_LowPriority {
            get {
                return ResourceManager.GetString("AssignPreviews_LowPriority", resourceCulture);
            }
        }
        
        public static string AssignPreviews_MatchQualityThreshold {
            get {
                return ResourceManager.GetString("AssignPreviews_MatchQualityThreshold", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ModeCustom {
            get {
                return ResourceManager.GetString("AssignPreviews_ModeCustom", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ModeNearest {
            get {
                return ResourceManager.GetString("AssignPreviews_ModeNearest", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ModeParent {
            get {
                return ResourceManager.GetString("AssignPreviews_ModeParent", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ModeSame {
            get {
                return ResourceManager.GetString("AssignPreviews_ModeSame", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ModeSub {
            get {
                return ResourceManager.GetString("AssignPreviews_ModeSub", resourceCulture);
            }
        }
        
        public static string AssignPreviews_NearestDirectories {
            get {
                return ResourceManager.GetString("AssignPreviews_NearestDirectories", resourceCulture);
            }
        }
        
        public static string AssignPreviews_NoMatchesFound {
            get {
                return ResourceManager.GetString("AssignPreviews_NoMatchesFound", resourceCulture);
            }
        }
        
        public static string AssignPreviews_OptionsTitle {
            get {
                return ResourceManager.GetString("AssignPreviews_OptionsTitle", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ParentDirectory {
            get {
                return ResourceManager.GetString("AssignPreviews_ParentDirectory", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ParentDirectoryLevel {
            get {
                return ResourceManager.GetString("AssignPreviews_ParentDirectoryLevel", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ProcessedSummary {
            get {
                return ResourceManager.GetString("AssignPreviews_ProcessedSummary", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ProcessExtensions {
            get {
                return ResourceManager.GetString("AssignPreviews_ProcessExtensions", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ProcessSelection {
            get {
                return ResourceManager.GetString("AssignPreviews_ProcessSelection", resourceCulture);
            }
        }
        
        public static string AssignPreviews_ProcessSubdirectories {
            get {
                return ResourceManager.GetString("AssignPreviews_ProcessSubdirectories", resourceCulture);
            }
        }
        
        public static string AssignPreviews_QualityBalanced {
            get {
                return ResourceManager.GetString("AssignPreviews_QualityBalanced", resourceCulture);
            }
        }
        
        public static string AssignPreviews_QualityBestMatches {
            get {
                return ResourceManager.GetString("AssignPreviews_QualityBestMatches", resourceCulture);
            }
        }
        
        public static string AssignPreviews_QualityBetterMatches {
            get {
                return ResourceManager.GetString("AssignPreviews_QualityBetterMatches", resourceCulture);
            }
        }
        
        public static string AssignPreviews_QualityMoreMatches {
            get {
                return ResourceManager.GetString("AssignPreviews_QualityMoreMatches", resourceCulture);
            }
        }
        
        public static string AssignPreviews_Reassign {
            get {
                return ResourceManager.GetString("AssignPreviews_Reassign", resourceCulture);
            }
        }
        
        public static string AssignPreviews_RemoveConfirm {
            get {
                return ResourceManager.GetString("AssignPreviews_RemoveConfirm", resourceCulture);
            }
        }
        
        public static string AssignPreviews_SameDirectory {
            get {
                return ResourceManager.GetString("AssignPreviews_SameDirectory", resourceCulture);
            }
        }
        
        public static string AssignPreviews_SearchInDirectories {
            get {
                return ResourceManager.GetString("AssignPreviews_SearchInDirectories", resourceCulture);
            }
        }
        
        public static string AssignPreviews_Separators {
            get {
                return ResourceManager.GetString("AssignPreviews_Separators", resourceCulture);
            }
        }
        
        public static string AssignPreviews_StopConfirm {
            get {
                return ResourceManager.GetString("AssignPreviews_StopConfirm", resourceCulture);
            }
        }
        
        public static string AssignPreviews_SubDirectories {
            get {
                return ResourceManager.GetString("AssignPreviews_SubDirectories", resourceCulture);
            }
        }
        
        public static string AssignPreviews_SubDirectoriesLevel {
            get {
                return ResourceManager.GetString("AssignPreviews_SubDirectoriesLevel", resourceCulture);
            }
        }
        
        public static string AssignPreviews_Suffix {
            get {
                return ResourceManager.GetString("AssignPreviews_Suffix", resourceCulture);
            }
        }
        
        public static string AssignPreviews_TabAssign {
            get {
                return ResourceManager.GetString("AssignPreviews_TabAssign", resourceCulture);
            }
        }
        
        public static string AssignPreviews_TabSorting {
            get {
                return ResourceManager.GetString("AssignPreviews_TabSorting", resourceCulture);
            }
        }
        
        public static string AssignPreviews_Title {
            get {
                return ResourceManager.GetString("AssignPreviews_Title", resourceCulture);
            }
        }
        
        public static string BatchRelink_3dModelExtensionsTooltip {
            get {
                return ResourceManager.GetString("BatchRelink_3dModelExtensionsTooltip", resourceCulture);
            }
        }
        
        public static string BatchRelink_3dModelsCheckbox {
            get {
                return ResourceManager.GetString("BatchRelink_3dModelsCheckbox", resourceCulture);
            }
        }
        
        public static string BatchRelink_3DModelsColon {
            get {
                return ResourceManager.GetString("BatchRelink_3DModelsColon", resourceCulture);
            }
        }
        
        public static string BatchRelink_About {
            get {
                return ResourceManager.GetString("BatchRelink_About", resourceCulture);
            }
        }
        
        public static string BatchRelink_ActivateCaption {
            get {
                return ResourceManager.GetString("BatchRelink_ActivateCaption", resourceCulture);
            }
        }
        
        public static string BatchRelink_Activation {
            get {
                return ResourceManager.GetString("BatchRelink_Activation", resourceCulture);
            }
        }
        
        public static string BatchRelink_AddFiles {
            get {
                return ResourceManager.GetString("BatchRelink_AddFiles", resourceCulture);
            }
        }
        
        public static string BatchRelink_AddFolder {
            get {
                return ResourceManager.GetString("BatchRelink_AddFolder", resourceCulture);
            }
        }
        
        public static string BatchRelink_AllUnlimitedDepth {
            get {
                return ResourceManager.GetString("BatchRelink_AllUnlimitedDepth", resourceCulture);
            }
        }
        
        public static string BatchRelink_BatchAssetTracking {
            get {
                return ResourceManager.GetString("BatchRelink_BatchAssetTracking", resourceCulture);
            }
        }
        
        public static string BatchRelink_BatchProcessingCaption {
            get {
                return ResourceManager.GetString("BatchRelink_BatchProcessingCaption", resourceCulture);
            }
        }
        
        public static string BatchRelink_BatchProcessingComplete {
            get {
                return ResourceManager.GetString("BatchRelink_BatchProcessingComplete", resourceCulture);
            }
        }
        
        public static string BatchRelink_BatchRenderCheckbox {
            get {
                return ResourceManager.GetString("BatchRelink_BatchRenderCheckbox", resourceCulture);
            }
        }
        
        public static string BatchRelink_CheckForUpdates {
            get {
                return ResourceManager.GetString("BatchRelink_CheckForUpdates", resourceCulture);
            }
        }
        
        public static string BatchRelink_ConfirmCancellationCaption {
            get {
                return ResourceManager.GetString("BatchRelink_ConfirmCancellationCaption", resourceCulture);
            }
        }
        
        public static string BatchRelink_ConfirmCancelQuestion {
            get {
                return ResourceManager.GetString("BatchRelink_ConfirmCancelQuestion", resourceCulture);
            }
        }
        
        public static string BatchRelink_CreateSupportRequest {
            get {
                return ResourceManager.GetString("BatchRelink_CreateSupportRequest", resourceCulture);
            }
        }
        
        public static string BatchRelink_CurrentDirsOnly {
            get {
                return ResourceManager.GetString("BatchRelink_CurrentDirsOnly", resourceCulture);
            }
        }
        
        public static string BatchRelink_Customize {
            get {
                return ResourceManager.GetString("BatchRelink_Customize", resourceCulture);
            }
        }
        
        public static string BatchRelink_DemoLimitFormat {
            get {
                return ResourceManager.GetString("BatchRelink_DemoLimitFormat", resourceCulture);
            }
        }
        
        public static string BatchRelink_DemoVersionCaption {
            get {
                return ResourceManager.GetString("BatchRelink_DemoVersionCaption", resourceCulture);
            }
        }
        
        public static string BatchRelink_DownloadFullVersionMessage {
            get {
                return ResourceManager.GetString("BatchRelink_DownloadFullVersionMessage", resourceCulture);
            }
        }
        
        public static string BatchRelink_EditEllipsis {
            get {
                return ResourceManager.GetString("BatchRelink_EditEllipsis", resourceCulture);
            }
        }
        
        public static string BatchRelink_EnableLogging {
            get {
                return ResourceManager.GetString("BatchRelink_EnableLogging", resourceCulture);
            }
        }
        
        public static string BatchRelink_ErrorAddingPreviewsFormat {
            get {
                return ResourceManager.GetString("BatchRelink_ErrorAddingPreviewsFormat", resourceCulture);
            }
        }
        
        public static string BatchRelink_ExecuteNow {
            get {
                return ResourceManager.GetString("BatchRelink_ExecuteNow", resourceCulture);
            }
        }
        
        public static string BatchRelink_ExpandToFiles {
            get {
                return ResourceManager.GetString("BatchRelink_ExpandToFiles", resourceCulture);
            }
        }
        
        public static string BatchRelink_ExpandToFolders {
            get {
                return ResourceManager.GetString("BatchRelink_ExpandToFolders", resourceCulture);
            }
        }
        
        public static string BatchRelink_FastMode {
            get {
                return ResourceManager.GetString("BatchRelink_FastMode", resourceCulture);
            }
        }
        
        public static string BatchRelink_FileDoesntExist {
            get {
                return ResourceManager.GetString("BatchRelink_FileDoesntExist", resourceCulture);
            }
        }
        
        public static string BatchRelink_FileEllipsis {
            get {
                return ResourceManager.GetString("BatchRelink_FileEllipsis", resourceCulture);
            }
        }
        
        public static string BatchRelink_FindColon {
            get {
                return ResourceManager.GetString("BatchRelink_FindColon", resourceCulture);
            }
        }
        
        public static string BatchRelink_FindReplaceGroup {
            get {
                return ResourceManager.GetString("BatchRelink_FindReplaceGroup", resourceCulture);
            }
        }
        
        public static string BatchRelink_IncludeAtLeastOneType {
            get {
                return ResourceManager.GetString("BatchRelink_IncludeAtLeastOneType", resourceCulture);
            }
        }
        
        public static string BatchRelink_IncludeColon {
            get {
                return ResourceManager.GetString("BatchRelink_IncludeColon", resourceCulture);
            }
        }
        
        public static string BatchRelink_LevelsCountFormat {
            get {
                return ResourceManager.GetString("BatchRelink_LevelsCountFormat", resourceCulture);
            }
        }
        
        public static string BatchRelink_LicenseInvalidMessage {
            get {
                return ResourceManager.GetString("BatchRelink_LicenseInvalidMessage", resourceCulture);
            }
        }
        
        public static string BatchRelink_LicenseRequiredCaption {
            get {
                return ResourceManager.GetString("BatchRelink_LicenseRequiredCaption", resourceCulture);
            }
        }
        
        public static string BatchRelink_LoadFile {
            get {
                return ResourceManager.GetString("BatchRelink_LoadFile", resourceCulture);
            }
        }
        
        public static string BatchRelink_Logging {
            get {
                return ResourceManager.GetString("BatchRelink_Logging", resourceCulture);
            }
        }
        
        public static string BatchRelink_ManualCaption {
            get {
                return ResourceManager.GetString("BatchRelink_ManualCaption", resourceCulture);
            }
        }
        
        public static string BatchRelink_MaterialLibrariesColon {
            get {
                return ResourceManager.GetString("BatchRelink_MaterialLibrariesColon", resourceCulture);
            }
        }
        
        public static string BatchRelink_MaterialLibrariesTab {
            get {
                return ResourceManager.GetString("BatchRelink_MaterialLibrariesTab", resourceCulture);
            }
        }
        
        public static string BatchRelink_MaxscriptCaption {
            get {
                return ResourceManager.GetString("BatchRelink_MaxscriptCaption", resourceCulture);
            }
        }
        
        public static string BatchRelink_NoItemsToProcess {
            get {
                return ResourceManager.GetString("BatchRelink_NoItemsToProcess", resourceCulture);
            }
        }
        
        public static string BatchRelink_NotRegisteredSuffix {
            get {
                return ResourceManager.GetString("BatchRelink_NotRegisteredSuffix", resourceCulture);
            }
        }
        
        public static string BatchRelink_OpenTheLinkCaption {
            get {
                return ResourceManager.GetString("BatchRelink_OpenTheLinkCaption", resourceCulture);
            }
        }
        
        public static string BatchRelink_OverwriteExistingThumbnails {
            get {
                return ResourceManager.GetString("BatchRelink_OverwriteExistingThumbnails", resourceCulture);
            }
        }
        
        public static string BatchRelink_Preferences {
            get {
                return ResourceManager.GetString("BatchRelink_Preferences", resourceCulture);
            }
        }
        
        public static string BatchRelink_ProcessFilesCaption {
            get {
                return ResourceManager.GetString("BatchRelink_ProcessFilesCaption", resourceCulture);
            }
        }
        
        public static string BatchRelink_ProcessingCompleteSummaryFormat {
            get {
                return ResourceManager.GetString("BatchRelink_ProcessingCompleteSummaryFormat", resourceCulture);
            }
        }
        
        public static string BatchRelink_ProcessSubfolders {
            get {
                return ResourceManager.GetString("BatchRelink_ProcessSubfolders", resourceCulture);
            }
        }
        
        public static string BatchRelink_RemoveFromList {
            get {
                return ResourceManager.GetString("BatchRelink_RemoveFromList", resourceCulture);
            }
        }
        
        public static string BatchRelink_RenderSettings {
            get {
                return ResourceManager.GetString("BatchRelink_RenderSettings", resourceCulture);
            }
        }
        
        public static string BatchRelink_ReplaceColon {
            get {
                return ResourceManager.GetString("BatchRelink_ReplaceColon", resourceCulture);
            }
        }
        
        public static string BatchRelink_ScriptColon {
            get {
                return ResourceManager.GetString("BatchRelink_ScriptColon", resourceCulture);
            }
        }
        
        public static string BatchRelink_UseDarkTheme {
            get {
                return ResourceManager.GetString("BatchRelink_UseDarkTheme", resourceCulture);
            }
        }
        
        public static string BatchRelink_VideoTutorials {
            get {
                return ResourceManager.GetString("BatchRelink_VideoTutorials", resourceCulture);
            }
        }
        
        public static string BatchRelink_ViewLogs {
            get {
                return ResourceManager.GetString("BatchRelink_ViewLogs", resourceCulture);
            }
        }
        
        public static string BitmapCompare_ApplyToAll {
            get {
                return ResourceManager.GetString("BitmapCompare_ApplyToAll", resourceCulture);
            }
        }
        
        public static string BitmapCompare_CopyAndAutoRename {
            get {
                return ResourceManager.GetString("BitmapCompare_CopyAndAutoRename", resourceCulture);
            }
        }
        
        public static string BitmapCompare_CopyAndRename {
            get {
                return ResourceManager.GetString("BitmapCompare_CopyAndRename", resourceCulture);
            }
        }
        
        public static string BitmapCompare_CopyReplaceRelink {
            get {
                return ResourceManager.GetString("BitmapCompare_CopyReplaceRelink", resourceCulture);
            }
        }
        
        public static string BitmapCompare_DestFileExistsFormat {
            get {
                return ResourceManager.GetString("BitmapCompare_DestFileExistsFormat", resourceCulture);
            }
        }
        
        public static string BitmapCompare_DestinationLabelFormat {
            get {
                return ResourceManager.GetString("BitmapCompare_DestinationLabelFormat", resourceCulture);
            }
        }
        
        public static string BitmapCompare_ErrorCaption {
            get {
                return ResourceManager.GetString("BitmapCompare_ErrorCaption", resourceCulture);
            }
        }
        
        public static string BitmapCompare_FileAlreadyExists {
            get {
                return ResourceManager.GetString("BitmapCompare_FileAlreadyExists", resourceCulture);
            }
        }
        
        public static string BitmapCompare_FileInfoGroup {
            get {
                return ResourceManager.GetString("BitmapCompare_FileInfoGroup", resourceCulture);
            }
        }
        
        public static string BitmapCompare_FilenameNotValid {
            get {
                return ResourceManager.GetString("BitmapCompare_FilenameNotValid", resourceCulture);
            }
        }
        
        public static string BitmapCompare_Info1Tooltip {
            get {
                return ResourceManager.GetString("BitmapCompare_Info1Tooltip", resourceCulture);
            }
        }
        
        public static string BitmapCompare_Info2Tooltip {
            get {
                return ResourceManager.GetString("BitmapCompare_Info2Tooltip", resourceCulture);
            }
        }
        
        public static string BitmapCompare_Info3Tooltip {
            get {
                return ResourceManager.GetString("BitmapCompare_Info3Tooltip", resourceCulture);
            }
        }
        
        public static string BitmapCompare_Info4Tooltip {
            get {
                return ResourceManager.GetString("BitmapCompare_Info4Tooltip", resourceCulture);
            }
        }
        
        public static string BitmapCompare_MaintainCurrentLinks {
            get {
                return ResourceManager.GetString("BitmapCompare_MaintainCurrentLinks", resourceCulture);
            }
        }
        
        public static string BitmapCompare_ModifiedFormat {
            get {
                return ResourceManager.GetString("BitmapCompare_ModifiedFormat", resourceCulture);
            }
        }
        
        public static string BitmapCompare_SetAsDefaultAction {
            get {
                return ResourceManager.GetString("BitmapCompare_SetAsDefaultAction", resourceCulture);
            }
        }
        
        public static string BitmapCompare_ShowDialog {
            get {
                return ResourceManager.GetString("BitmapCompare_ShowDialog", resourceCulture);
            }
        }
        
        public static string BitmapCompare_SizeFormat {
            get {
                return ResourceManager.GetString("BitmapCompare_SizeFormat", resourceCulture);
            }
        }
        
        public static string BitmapCompare_StopRelinkingCaption {
            get {
                return ResourceManager.GetString("BitmapCompare_StopRelinkingCaption", resourceCulture);
            }
        }
        
        public static string BitmapCompare_StopRelinkingQuestion {
            get {
                return ResourceManager.GetString("BitmapCompare_StopRelinkingQuestion", resourceCulture);
            }
        }
        
        public static string BitmapCompare_Title {
            get {
                return ResourceManager.GetString("BitmapCompare_Title", resourceCulture);
            }
        }
        
        public static string BitmapCompare_UpdateAssetLink {
            get {
                return ResourceManager.GetString("BitmapCompare_UpdateAssetLink", resourceCulture);
            }
        }
        
        public static string BitmapCompare_UseThisFileCopyRename {
            get {
                return ResourceManager.GetString("BitmapCompare_UseThisFileCopyRename", resourceCulture);
            }
        }
        
        public static string BitmapCompare_UseThisFileCopyReplace {
            get {
                return ResourceManager.GetString("BitmapCompare_UseThisFileCopyReplace", resourceCulture);
            }
        }
        
        public static string BitmapCompare_UseThisFileDoNotCopy {
            get {
                return ResourceManager.GetString("BitmapCompare_UseThisFileDoNotCopy", resourceCulture);
            }
        }
        
        public static string CacheDirectories_AlreadyIncludedMessage {
            get {
                return ResourceManager.GetString("CacheDirectories_AlreadyIncludedMessage", resourceCulture);
            }
        }
        
        public static string CacheDirectories_CacheCaption {
            get {
                return ResourceManager.GetString("CacheDirectories_CacheCaption", resourceCulture);
            }
        }
        
        public static string CacheDirectories_CustomDirectories {
            get {
                return ResourceManager.GetString("CacheDirectories_CustomDirectories", resourceCulture);
            }
        }
        
        public static string CacheDirectories_DefaultDirectories {
            get {
                return ResourceManager.GetString("CacheDirectories_DefaultDirectories", resourceCulture);
            }
        }
        
        public static string CacheDirectories_Explore {
            get {
                return ResourceManager.GetString("CacheDirectories_Explore", resourceCulture);
            }
        }
        
        public static string CacheDirectories_SelectToRemoveMessage {
            get {
                return ResourceManager.GetString("CacheDirectories_SelectToRemoveMessage", resourceCulture);
            }
        }
        
        public static string CacheDirectories_Title {
            get {
                return ResourceManager.GetString("CacheDirectories_Title", resourceCulture);
            }
        }
        
        public static string Catalog_TooltipFormat {
            get {
                return ResourceManager.GetString("Catalog_TooltipFormat", resourceCulture);
            }
        }
        
        public static string CategoriesDragDrop_DeleteLinkCaptionFormat {
            get {
                return ResourceManager.GetString("CategoriesDragDrop_DeleteLinkCaptionFormat", resourceCulture);
            }
        }
        
        public static string CategoriesDragDrop_NoLinksToRemove {
            get {
                return ResourceManager.GetString("CategoriesDragDrop_NoLinksToRemove", resourceCulture);
            }
        }
        
        public static string CategoriesDragDrop_RemoveLinkQuestion {
            get {
                return ResourceManager.GetString("CategoriesDragDrop_RemoveLinkQuestion", resourceCulture);
            }
        }
        
        public static string CategoriesDragDrop_RemoveLinksQuestionFormat {
            get {
                return ResourceManager.GetString("CategoriesDragDrop_RemoveLinksQuestionFormat", resourceCulture);
            }
        }
        
        public static string CategorySectionPanel_SelectionColon {
            get {
                return ResourceManager.GetString("CategorySectionPanel_SelectionColon", resourceCulture);
            }
        }
        
        public static string CategoryTreeViewMenu_ShowFilesInSubfolders {
            get {
                return ResourceManager.GetString("CategoryTreeViewMenu_ShowFilesInSubfolders", resourceCulture);
            }
        }
        
        public static string ClearDbCache_Days {
            get {
                return ResourceManager.GetString("ClearDbCache_Days", resourceCulture);
            }
        }
        
        public static string ClearDbCache_OlderThanLabel {
            get {
                return ResourceManager.GetString("ClearDbCache_OlderThanLabel", resourceCulture);
            }
        }
        
        public static string ClearDbCache_RemoveMissing {
            get {
                return ResourceManager.GetString("ClearDbCache_RemoveMissing", resourceCulture);
            }
        }
        
        public static string ClearDbCache_Title {
            get {
                return ResourceManager.GetString("ClearDbCache_Title", resourceCulture);
            }
        }
        
        public static string CollectPanel_ArchiveFiles {
            get {
                return ResourceManager.GetString("CollectPanel_ArchiveFiles", resourceCulture);
            }
        }
        
        public static string CollectPanel_CollectFiles {
            get {
                return ResourceManager.GetString("CollectPanel_CollectFiles", resourceCulture);
            }
        }
        
        public static string CollectPanel_ExcludeFromCollectingTooltip {
            get {
                return ResourceManager.GetString("CollectPanel_ExcludeFromCollectingTooltip", resourceCulture);
            }
        }
        
        public static string CollectPanel_ExcludeFromFindReplaceTooltip {
            get {
                return ResourceManager.GetString("CollectPanel_ExcludeFromFindReplaceTooltip", resourceCulture);
            }
        }
        
        public static string CollectPanel_IncludeExcludeDirectoryTooltip {
            get {
                return ResourceManager.GetString("CollectPanel_IncludeExcludeDirectoryTooltip", resourceCulture);
            }
        }
        
        public static string CollectPanel_MapFolderLabel {
            get {
                return ResourceManager.GetString("CollectPanel_MapFolderLabel", resourceCulture);
            }
        }
        
        public static string CollectPanel_ProcessXRefs {
            get {
                return ResourceManager.GetString("CollectPanel_ProcessXRefs", resourceCulture);
            }
        }
        
        public static string CollectPanel_RecursiveSubfolders {
            get {
                return ResourceManager.GetString("CollectPanel_RecursiveSubfolders", resourceCulture);
            }
        }
        
        public static string CollectPanel_RelocateLinks {
            get {
                return ResourceManager.GetString("CollectPanel_RelocateLinks", resourceCulture);
            }
        }
        
        public static string CollectPanel_RelocateLinksHelpTooltip {
            get {
                return ResourceManager.GetString("CollectPanel_RelocateLinksHelpTooltip", resourceCulture);
            }
        }
        
        public static string CollectPanel_SearchAndRelink {
            get {
                return ResourceManager.GetString("CollectPanel_SearchAndRelink", resourceCulture);
            }
        }
        
        public static string CollectPanel_SearchDirectoriesLabel {
            get {
                return ResourceManager.GetString("CollectPanel_SearchDirectoriesLabel", resourceCulture);
            }
        }
        
        public static string CollectPanel_SetRelativePathsTooltip {
            get {
                return ResourceManager.GetString("CollectPanel_SetRelativePathsTooltip", resourceCulture);
            }
        }
        
        public static string CollectPanel_SortSettings {
            get {
                return ResourceManager.GetString("CollectPanel_SortSettings", resourceCulture);
            }
        }
        
        public static string CollectPanel_StartButton {
            get {
                return ResourceManager.GetString("CollectPanel_StartButton", resourceCulture);
            }
        }
        
        public static string ColorProvider_CopyDatabaseConfirmFormat {
            get {
                return ResourceManager.GetString("ColorProvider_CopyDatabaseConfirmFormat", resourceCulture);
            }
        }
        
        public static string ColorProvider_DatabaseCopyFailed {
            get {
                return ResourceManager.GetString("ColorProvider_DatabaseCopyFailed", resourceCulture);
            }
        }
        
        public static string ColorProvider_DatabaseUpdated {
            get {
                return ResourceManager.GetString("ColorProvider_DatabaseUpdated", resourceCulture);
            }
        }
        
        public static string ColorSearch_ColorSimilarity {
            get {
                return ResourceManager.GetString("ColorSearch_ColorSimilarity", resourceCulture);
            }
        }
        
        public static string ColorSearch_CustomColorsGroup {
            get {
                return ResourceManager.GetString("ColorSearch_CustomColorsGroup", resourceCulture);
            }
        }
        
        public static string ColorSearch_EditColorCaption {
            get {
                return ResourceManager.GetString("ColorSearch_EditColorCaption", resourceCulture);
            }
        }
        
        public static string ColorSearch_InteractiveSearch {
            get {
                return ResourceManager.GetString("ColorSearch_InteractiveSearch", resourceCulture);
            }
        }
        
        public static string ColorSearch_MatchAllAnd {
            get {
                return ResourceManager.GetString("ColorSearch_MatchAllAnd", resourceCulture);
            }
        }
        
        public static string ColorSearch_MatchAnyOr {
            get {
                return ResourceManager.GetString("ColorSearch_MatchAnyOr", resourceCulture);
            }
        }
        
        public static string ColorSearch_MatchTypeGroup {
            get {
                return ResourceManager.GetString("ColorSearch_MatchTypeGroup", resourceCulture);
            }
        }
        
        public static string ColorSearch_MinArea {
            get {
                return ResourceManager.GetString("ColorSearch_MinArea", resourceCulture);
            }
        }
        
        public static string ColorSearch_ResetColorsCaption {
            get {
                return ResourceManager.GetString("ColorSearch_ResetColorsCaption", resourceCulture);
            }
        }
        
        public static string ColorSearch_ResetColorsQuestion {
            get {
                return ResourceManager.GetString("ColorSearch_ResetColorsQuestion", resourceCulture);
            }
        }
        
        public static string ColorSearch_SelectColorToEditMessage {
            get {
                return ResourceManager.GetString("ColorSearch_SelectColorToEditMessage", resourceCulture);
            }
        }
        
        public static string ColorSearch_Title {
            get {
                return ResourceManager.GetString("ColorSearch_Title", resourceCulture);
            }
        }
        
        public static string Commands_3DsMaxVersionEllipsis {
            get {
                return ResourceManager.GetString("Commands_3DsMaxVersionEllipsis", resourceCulture);
            }
        }
        
        public static string Commands_AssignToSelectionCaption {
            get {
                return ResourceManager.GetString("Commands_AssignToSelectionCaption", resourceCulture);
            }
        }
        
        public static string Commands_EditMaxscriptFile {
            get {
                return ResourceManager.GetString("Commands_EditMaxscriptFile", resourceCulture);
            }
        }
        
        public static string Commands_ExportTo {
            get {
                return ResourceManager.GetString("Commands_ExportTo", resourceCulture);
            }
        }
        
        public static string Commands_LargeNumberOfFilesCaption {
            get {
                return ResourceManager.GetString("Commands_LargeNumberOfFilesCaption", resourceCulture);
            }
        }
        
        public static string Commands_LargeNumberOfFilesMessage {
            get {
                return ResourceManager.GetString("Commands_LargeNumberOfFilesMessage", resourceCulture);
            }
        }
        
        public static string Commands_LoadRenderPreset {
            get {
                return ResourceManager.GetString("Commands_LoadRenderPreset", resourceCulture);
            }
        }
        
        public static string Commands_OpenInCurrent {
            get {
                return ResourceManager.GetString("Commands_OpenInCurrent", resourceCulture);
            }
        }
        
        public static string Commands_OpenInNew {
            get {
                return ResourceManager.GetString("Commands_OpenInNew", resourceCulture);
            }
        }
        
        public static string Commands_OpenThe3DsMaxSceneCaption {
            get {
                return ResourceManager.GetString("Commands_OpenThe3DsMaxSceneCaption", resourceCulture);
            }
        }
        
        public static string Commands_OpenThe3DsMaxSceneMessageFormat {
            get {
                return ResourceManager.GetString("Commands_OpenThe3DsMaxSceneMessageFormat", resourceCulture);
            }
        }
        
        public static string Commands_OpenWithAssociatedApplication {
            get {
                return ResourceManager.GetString("Commands_OpenWithAssociatedApplication", resourceCulture);
            }
        }
        
        public static string Commands_PleaseSelectFileMessage {
            get {
                return ResourceManager.GetString("Commands_PleaseSelectFileMessage", resourceCulture);
            }
        }
        
        public static string Commands_PleaseSelectModelOrIesFileMessage {
            get {
                return ResourceManager.GetString("Commands_PleaseSelectModelOrIesFileMessage", resourceCulture);
            }
        }
        
        public static string Commands_PleaseSelectOneIesFileMessage {
            get {
                return ResourceManager.GetString("Commands_PleaseSelectOneIesFileMessage", resourceCulture);
            }
        }
        
        public static string Commands_PleaseSelectOneMaterialMessage {
            get {
                return ResourceManager.GetString("Commands_PleaseSelectOneMaterialMessage", resourceCulture);
            }
        }
        
        public static string Commands_RebuildThumbnails {
            get {
                return ResourceManager.GetString("Commands_RebuildThumbnails", resourceCulture);
            }
        }
        
        public static string Commands_Refresh {
            get {
                return ResourceManager.GetString("Commands_Refresh", resourceCulture);
            }
        }
        
        public static string Commands_RefreshAssets {
            get {
                return ResourceManager.GetString("Commands_RefreshAssets", resourceCulture);
            }
        }
        
        public static string Commands_RenderThumbnails {
            get {
                return ResourceManager.GetString("Commands_RenderThumbnails", resourceCulture);
            }
        }
        
        public static string Commands_SaveMaterialsCaption {
            get {
                return ResourceManager.GetString("Commands_SaveMaterialsCaption", resourceCulture);
            }
        }
        
        public static string Commands_SaveSelectionCaption {
            get {
                return ResourceManager.GetString("Commands_SaveSelectionCaption", resourceCulture);
            }
        }
    }
}
