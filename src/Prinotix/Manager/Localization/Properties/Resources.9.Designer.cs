namespace Prinotix.Manager.Localization.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resources {
        
        public static string Preferences_PromptOnDragDrop {
            get {
                return ResourceManager.GetString("Preferences_PromptOnDragDrop", resourceCulture);
            }
        }
        
        public static string Preferences_ProxyMerge {
            get {
                return ResourceManager.GetString("Preferences_ProxyMerge", resourceCulture);
            }
        }
        
        public static string Preferences_RecommendedVersions {
            get {
                return ResourceManager.GetString("Preferences_RecommendedVersions", resourceCulture);
            }
        }
        
        public static string Preferences_RecommendedVersionsFormat {
            get {
                return ResourceManager.GetString("Preferences_RecommendedVersionsFormat", resourceCulture);
            }
        }
        
        public static string Preferences_RefreshAtStart {
            get {
                return ResourceManager.GetString("Preferences_RefreshAtStart", resourceCulture);
            }
        }
        
        public static string Preferences_RelinkCollect {
            get {
                return ResourceManager.GetString("Preferences_RelinkCollect", resourceCulture);
            }
        }
        
        public static string Preferences_RelinkMiscellaneous {
            get {
                return ResourceManager.GetString("Preferences_RelinkMiscellaneous", resourceCulture);
            }
        }
        
        public static string Preferences_RemoveMissingDirsConfirmMessage {
            get {
                return ResourceManager.GetString("Preferences_RemoveMissingDirsConfirmMessage", resourceCulture);
            }
        }
        
        public static string Preferences_RemoveMissingDirsFilesConfirmMessage {
            get {
                return ResourceManager.GetString("Preferences_RemoveMissingDirsFilesConfirmMessage", resourceCulture);
            }
        }
        
        public static string Preferences_RemoveMissingOptimizeCaption {
            get {
                return ResourceManager.GetString("Preferences_RemoveMissingOptimizeCaption", resourceCulture);
            }
        }
        
        public static string Preferences_RemoveOrphanedRecordsConfirmMessage {
            get {
                return ResourceManager.GetString("Preferences_RemoveOrphanedRecordsConfirmMessage", resourceCulture);
            }
        }
        
        public static string Preferences_Renderer {
            get {
                return ResourceManager.GetString("Preferences_Renderer", resourceCulture);
            }
        }
        
        public static string Preferences_ResetPath {
            get {
                return ResourceManager.GetString("Preferences_ResetPath", resourceCulture);
            }
        }
        
        public static string Preferences_ResetSettings {
            get {
                return ResourceManager.GetString("Preferences_ResetSettings", resourceCulture);
            }
        }
        
        public static string Preferences_ResetSettingsConfirmMessage {
            get {
                return ResourceManager.GetString("Preferences_ResetSettingsConfirmMessage", resourceCulture);
            }
        }
        
        public static string Preferences_RestoreExpandedFolders {
            get {
                return ResourceManager.GetString("Preferences_RestoreExpandedFolders", resourceCulture);
            }
        }
        
        public static string Preferences_RestoreLastOpenedFolder {
            get {
                return ResourceManager.GetString("Preferences_RestoreLastOpenedFolder", resourceCulture);
            }
        }
        
        public static string Preferences_ReuseMergedModels {
            get {
                return ResourceManager.GetString("Preferences_ReuseMergedModels", resourceCulture);
            }
        }
        
        public static string Preferences_SameDatabaseFileMessage {
            get {
                return ResourceManager.GetString("Preferences_SameDatabaseFileMessage", resourceCulture);
            }
        }
        
        public static string Preferences_SearchInDatabase {
            get {
                return ResourceManager.GetString("Preferences_SearchInDatabase", resourceCulture);
            }
        }
        
        public static string Preferences_SelectDcdbFileTitle {
            get {
                return ResourceManager.GetString("Preferences_SelectDcdbFileTitle", resourceCulture);
            }
        }
        
        public static string Preferences_SelectSQLiteDatabaseTitle {
            get {
                return ResourceManager.GetString("Preferences_SelectSQLiteDatabaseTitle", resourceCulture);
            }
        }
        
        public static string Preferences_SetDatabaseCaption {
            get {
                return ResourceManager.GetString("Preferences_SetDatabaseCaption", resourceCulture);
            }
        }
        
        public static string Preferences_SetNewPath {
            get {
                return ResourceManager.GetString("Preferences_SetNewPath", resourceCulture);
            }
        }
        
        public static string Preferences_SetPathCommonTeamMessage {
            get {
                return ResourceManager.GetString("Preferences_SetPathCommonTeamMessage", resourceCulture);
            }
        }
        
        public static string Preferences_ShowTooltipsOnItems {
            get {
                return ResourceManager.GetString("Preferences_ShowTooltipsOnItems", resourceCulture);
            }
        }
        
        public static string Preferences_SkipEmptyGeometry {
            get {
                return ResourceManager.GetString("Preferences_SkipEmptyGeometry", resourceCulture);
            }
        }
        
        public static string Preferences_SQLiteDatabaseFilter {
            get {
                return ResourceManager.GetString("Preferences_SQLiteDatabaseFilter", resourceCulture);
            }
        }
        
        public static string Preferences_SQLiteDatabaseNotFoundMessage {
            get {
                return ResourceManager.GetString("Preferences_SQLiteDatabaseNotFoundMessage", resourceCulture);
            }
        }
        
        public static string Preferences_SQLiteGroup {
            get {
                return ResourceManager.GetString("Preferences_SQLiteGroup", resourceCulture);
            }
        }
        
        public static string Preferences_SQLiteRadio {
            get {
                return ResourceManager.GetString("Preferences_SQLiteRadio", resourceCulture);
            }
        }
        
        public static string Preferences_Store {
            get {
                return ResourceManager.GetString("Preferences_Store", resourceCulture);
            }
        }
        
        public static string Preferences_StoreLast {
            get {
                return ResourceManager.GetString("Preferences_StoreLast", resourceCulture);
            }
        }
        
        public static string Preferences_StorePathToDatabase {
            get {
                return ResourceManager.GetString("Preferences_StorePathToDatabase", resourceCulture);
            }
        }
        
        public static string Preferences_SubstanceRender {
            get {
                return ResourceManager.GetString("Preferences_SubstanceRender", resourceCulture);
            }
        }
        
        public static string Preferences_TabAssetTracking {
            get {
                return ResourceManager.GetString("Preferences_TabAssetTracking", resourceCulture);
            }
        }
        
        public static string Preferences_TabDataBase {
            get {
                return ResourceManager.GetString("Preferences_TabDataBase", resourceCulture);
            }
        }
        
        public static string Preferences_TabExplorer {
            get {
                return ResourceManager.GetString("Preferences_TabExplorer", resourceCulture);
            }
        }
        
        public static string Preferences_TabGeneral {
            get {
                return ResourceManager.GetString("Preferences_TabGeneral", resourceCulture);
            }
        }
        
        public static string Preferences_TestConnection {
            get {
                return ResourceManager.GetString("Preferences_TestConnection", resourceCulture);
            }
        }
        
        public static string Preferences_Textures {
            get {
                return ResourceManager.GetString("Preferences_Textures", resourceCulture);
            }
        }
        
        public static string Preferences_Title {
            get {
                return ResourceManager.GetString("Preferences_Title", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipClearBackup {
            get {
                return ResourceManager.GetString("Preferences_TooltipClearBackup", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipDisable3dInteractive {
            get {
                return ResourceManager.GetString("Preferences_TooltipDisable3dInteractive", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipDisableBitmapProxies {
            get {
                return ResourceManager.GetString("Preferences_TooltipDisableBitmapProxies", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipDragDropApplyToCategories {
            get {
                return ResourceManager.GetString("Preferences_TooltipDragDropApplyToCategories", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipDragDropDirectory {
            get {
                return ResourceManager.GetString("Preferences_TooltipDragDropDirectory", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipHideDeleteCommand {
            get {
                return ResourceManager.GetString("Preferences_TooltipHideDeleteCommand", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipImportDatabase {
            get {
                return ResourceManager.GetString("Preferences_TooltipImportDatabase", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipMaterialPreviews {
            get {
                return ResourceManager.GetString("Preferences_TooltipMaterialPreviews", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipResetPathDefault {
            get {
                return ResourceManager.GetString("Preferences_TooltipResetPathDefault", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipRestoreExpandedFolders {
            get {
                return ResourceManager.GetString("Preferences_TooltipRestoreExpandedFolders", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipRestoreLastFolder {
            get {
                return ResourceManager.GetString("Preferences_TooltipRestoreLastFolder", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipSbsrender {
            get {
                return ResourceManager.GetString("Preferences_TooltipSbsrender", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipSetNewPath {
            get {
                return ResourceManager.GetString("Preferences_TooltipSetNewPath", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipSetPath {
            get {
                return ResourceManager.GetString("Preferences_TooltipSetPath", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipSetTeamWorkPath {
            get {
                return ResourceManager.GetString("Preferences_TooltipSetTeamWorkPath", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipShowItemTooltips {
            get {
                return ResourceManager.GetString("Preferences_TooltipShowItemTooltips", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipSkipEmptyGeometry {
            get {
                return ResourceManager.GetString("Preferences_TooltipSkipEmptyGeometry", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipUseForRelink {
            get {
                return ResourceManager.GetString("Preferences_TooltipUseForRelink", resourceCulture);
            }
        }
        
        public static string Preferences_TooltipUseTeamWorkCache {
            get {
                return ResourceManager.GetString("Preferences_TooltipUseTeamWorkCache", resourceCulture);
            }
        }
        
        public static string Preferences_UseBackup {
            get {
                return ResourceManager.GetString("Preferences_UseBackup", resourceCulture);
            }
        }
        
        public static string Preferences_UseNewDatabaseButton {
            get {
                return ResourceManager.GetString("Preferences_UseNewDatabaseButton", resourceCulture);
            }
        }
        
        public static string Preferences_Username {
            get {
                return ResourceManager.GetString("Preferences_Username", resourceCulture);
            }
        }
        
        public static string Preferences_UseTeamWorkPathForCache {
            get {
                return ResourceManager.GetString("Preferences_UseTeamWorkPathForCache", resourceCulture);
            }
        }
        
        public static string Preferences_XrefOnly {
            get {
                return ResourceManager.GetString("Preferences_XrefOnly", resourceCulture);
            }
        }
        
        public static string ProgressBar_DefaultMessage {
            get {
                return ResourceManager.GetString("ProgressBar_DefaultMessage", resourceCulture);
            }
        }
        
        public static string ProgressBar_Title {
            get {
                return ResourceManager.GetString("ProgressBar_Title", resourceCulture);
            }
        }
        
        public static string Recent_RecentAssets {
            get {
                return ResourceManager.GetString("Recent_RecentAssets", resourceCulture);
            }
        }
        
        public static string Recent_RecentMaterials {
            get {
                return ResourceManager.GetString("Recent_RecentMaterials", resourceCulture);
            }
        }
        
        public static string RegexError_Caption {
            get {
                return ResourceManager.GetString("RegexError_Caption", resourceCulture);
            }
        }
        
        public static string Relink_SortCaption {
            get {
                return ResourceManager.GetString("Relink_SortCaption", resourceCulture);
            }
        }
        
        public static string RenameAsset_File {
            get {
                return ResourceManager.GetString("RenameAsset_File", resourceCulture);
            }
        }
        
        public static string RenameAsset_FileStatusPrefix {
            get {
                return ResourceManager.GetString("RenameAsset_FileStatusPrefix", resourceCulture);
            }
        }
        
        public static string RenameAsset_Path {
            get {
                return ResourceManager.GetString("RenameAsset_Path", resourceCulture);
            }
        }
        
        public static string RenameAsset_RenameOnDrive {
            get {
                return ResourceManager.GetString("RenameAsset_RenameOnDrive", resourceCulture);
            }
        }
        
        public static string RenameAsset_Title {
            get {
                return ResourceManager.GetString("RenameAsset_Title", resourceCulture);
            }
        }
        
        public static string Renamer_AiNameDone {
            get {
                return ResourceManager.GetString("Renamer_AiNameDone", resourceCulture);
            }
        }
        
        public static string Renamer_AiNameFailed {
            get {
                return ResourceManager.GetString("Renamer_AiNameFailed", resourceCulture);
            }
        }
        
        public static string Renamer_AiNameGenerate {
            get {
                return ResourceManager.GetString("Renamer_AiNameGenerate", resourceCulture);
            }
        }
        
        public static string Renamer_AiNameGenerateTip {
            get {
                return ResourceManager.GetString("Renamer_AiNameGenerateTip", resourceCulture);
            }
        }
        
        public static string Renamer_AiNameNoPreview {
            get {
                return ResourceManager.GetString("Renamer_AiNameNoPreview", resourceCulture);
            }
        }
        
        public static string Renamer_AiNameNothingChecked {
            get {
                return ResourceManager.GetString("Renamer_AiNameNothingChecked", resourceCulture);
            }
        }
        
        public static string Renamer_AiNameNothingMeaningless {
            get {
                return ResourceManager.GetString("Renamer_AiNameNothingMeaningless", resourceCulture);
            }
        }
        
        public static string Renamer_AiNameParts {
            get {
                return ResourceManager.GetString("Renamer_AiNameParts", resourceCulture);
            }
        }
        
        public static string Renamer_AiNameProgress {
            get {
                return ResourceManager.GetString("Renamer_AiNameProgress", resourceCulture);
            }
        }
        
        public static string Renamer_AiPartColor {
            get {
                return ResourceManager.GetString("Renamer_AiPartColor", resourceCulture);
            }
        }
        
        public static string Renamer_AiPartColorTip {
            get {
                return ResourceManager.GetString("Renamer_AiPartColorTip", resourceCulture);
            }
        }
        
        public static string Renamer_AiPartMaterial {
            get {
                return ResourceManager.GetString("Renamer_AiPartMaterial", resourceCulture);
            }
        }
        
        public static string Renamer_AiPartMaterialTip {
            get {
                return ResourceManager.GetString("Renamer_AiPartMaterialTip", resourceCulture);
            }
        }
        
        public static string Renamer_AiPartObject {
            get {
                return ResourceManager.GetString("Renamer_AiPartObject", resourceCulture);
            }
        }
        
        public static string Renamer_AiPartStyle {
            get {
                return ResourceManager.GetString("Renamer_AiPartStyle", resourceCulture);
            }
        }
        
        public static string Renamer_AiPartStyleTip {
            get {
                return ResourceManager.GetString("Renamer_AiPartStyleTip", resourceCulture);
            }
        }
        
        public static string Renamer_AiSmartRename {
            get {
                return ResourceManager.GetString("Renamer_AiSmartRename", resourceCulture);
            }
        }
        
        public static string Renamer_AiSmartRenameTip {
            get {
                return ResourceManager.GetString("Renamer_AiSmartRenameTip", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceClip {
            get {
                return ResourceManager.GetString("Renamer_AiSourceClip", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceClipHelp {
            get {
                return ResourceManager.GetString("Renamer_AiSourceClipHelp", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceDownloadAsk {
            get {
                return ResourceManager.GetString("Renamer_AiSourceDownloadAsk", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceDownloaded {
            get {
                return ResourceManager.GetString("Renamer_AiSourceDownloaded", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceDownloadFailed {
            get {
                return ResourceManager.GetString("Renamer_AiSourceDownloadFailed", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceDownloading {
            get {
                return ResourceManager.GetString("Renamer_AiSourceDownloading", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceDownloadTip {
            get {
                return ResourceManager.GetString("Renamer_AiSourceDownloadTip", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceFlorenceFull {
            get {
                return ResourceManager.GetString("Renamer_AiSourceFlorenceFull", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceFlorenceFullHelp {
            get {
                return ResourceManager.GetString("Renamer_AiSourceFlorenceFullHelp", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceFlorenceShort {
            get {
                return ResourceManager.GetString("Renamer_AiSourceFlorenceShort", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceFlorenceShortHelp {
            get {
                return ResourceManager.GetString("Renamer_AiSourceFlorenceShortHelp", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceLabel {
            get {
                return ResourceManager.GetString("Renamer_AiSourceLabel", resourceCulture);
            }
        }
        
        public static string Renamer_AiSourceNoService {
            get {
                return ResourceManager.GetString("Renamer_AiSourceNoService", resourceCulture);
            }
        }
        
        public static string Renamer_Apply {
            get {
                return ResourceManager.GetString("Renamer_Apply", resourceCulture);
            }
        }
        
        public static string Renamer_AppliedMessage {
            get {
                return ResourceManager.GetString("Renamer_AppliedMessage", resourceCulture);
            }
        }
        
        public static string Renamer_Cancel {
            get {
                return ResourceManager.GetString("Renamer_Cancel", resourceCulture);
            }
        }
        
        public static string Renamer_CaseFirstLetter {
            get {
                return ResourceManager.GetString("Renamer_CaseFirstLetter", resourceCulture);
            }
        }
        
        public static string Renamer_CaseFirstWord {
            get {
                return ResourceManager.GetString("Renamer_CaseFirstWord", resourceCulture);
            }
        }
        
        public static string Renamer_CaseLower {
            get {
                return ResourceManager.GetString("Renamer_CaseLower", resourceCulture);
            }
        }
        
        public static string Renamer_CaseNoChange {
            get {
                return ResourceManager.GetString("Renamer_CaseNoChange", resourceCulture);
            }
        }
        
        public static string Renamer_CaseUpper {
            get {
                return ResourceManager.GetString("Renamer_CaseUpper", resourceCulture);
            }
        }
        
        public static string Renamer_CharacterConversion {
            get {
                return ResourceManager.GetString("Renamer_CharacterConversion", resourceCulture);
            }
        }
        
        public static string Renamer_Close {
            get {
                return ResourceManager.GetString("Renamer_Close", resourceCulture);
            }
        }
        
        public static string Renamer_ColumnNewName {
            get {
                return ResourceManager.GetString("Renamer_ColumnNewName", resourceCulture);
            }
        }
        
        public static string Renamer_ColumnOldName {
            get {
                return ResourceManager.GetString("Renamer_ColumnOldName", resourceCulture);
            }
        }
        
        public static string Renamer_ColumnPath {
            get {
                return ResourceManager.GetString("Renamer_ColumnPath", resourceCulture);
            }
        }
        
        public static string Renamer_ColumnStatus {
            get {
                return ResourceManager.GetString("Renamer_ColumnStatus", resourceCulture);
            }
        }
        
        public static string Renamer_CounterButton {
            get {
                return ResourceManager.GetString("Renamer_CounterButton", resourceCulture);
            }
        }
        
        public static string Renamer_DefineCounter {
            get {
                return ResourceManager.GetString("Renamer_DefineCounter", resourceCulture);
            }
        }
        
        public static string Renamer_Digits {
            get {
                return ResourceManager.GetString("Renamer_Digits", resourceCulture);
            }
        }
        
        public static string Renamer_ExtensionButton {
            get {
                return ResourceManager.GetString("Renamer_ExtensionButton", resourceCulture);
            }
        }
        
        public static string Renamer_FileMask {
            get {
                return ResourceManager.GetString("Renamer_FileMask", resourceCulture);
            }
        }
        
        public static string Renamer_Find {
            get {
                return ResourceManager.GetString("Renamer_Find", resourceCulture);
            }
        }
        
        public static string Renamer_FindReplace {
            get {
                return ResourceManager.GetString("Renamer_FindReplace", resourceCulture);
            }
        }
        
        public static string Renamer_FolderAiMaxCategories {
            get {
                return ResourceManager.GetString("Renamer_FolderAiMaxCategories", resourceCulture);
            }
        }
        
        public static string Renamer_FolderAiMaxCategoriesTip {
            get {
                return ResourceManager.GetString("Renamer_FolderAiMaxCategoriesTip", resourceCulture);
            }
        }
        
        public static string Renamer_FolderAiMinShare {
            get {
                return ResourceManager.GetString("Renamer_FolderAiMinShare", resourceCulture);
            }
        }
        
        public static string Renamer_FolderAiMinShareTip {
            get {
                return ResourceManager.GetString("Renamer_FolderAiMinShareTip", resourceCulture);
            }
        }
        
        public static string Renamer_FolderAiNoCategories {
            get {
                return ResourceManager.GetString("Renamer_FolderAiNoCategories", resourceCulture);
            }
        }
        
        public static string Renamer_FolderAiSampleSize {
            get {
                return ResourceManager.GetString("Renamer_FolderAiSampleSize", resourceCulture);
            }
        }
        
        public static string Renamer_FolderAiSampleSizeTip {
            get {
                return ResourceManager.GetString("Renamer_FolderAiSampleSizeTip", resourceCulture);
            }
        }
        
        public static string Renamer_FoldersNotRenamed {
            get {
                return ResourceManager.GetString("Renamer_FoldersNotRenamed", resourceCulture);
            }
        }
        
        public static string Renamer_FoldersUpdateIncomplete {
            get {
                return ResourceManager.GetString("Renamer_FoldersUpdateIncomplete", resourceCulture);
            }
        }
        
        public static string Renamer_IgnoreCase {
            get {
                return ResourceManager.GetString("Renamer_IgnoreCase", resourceCulture);
            }
        }
        
        public static string Renamer_IgnoreExtensions {
            get {
                return ResourceManager.GetString("Renamer_IgnoreExtensions", resourceCulture);
            }
        }
        
        public static string Renamer_IgnorePaths {
            get {
                return ResourceManager.GetString("Renamer_IgnorePaths", resourceCulture);
            }
        }
        
        public static string Renamer_ItemsCountSuffix {
            get {
                return ResourceManager.GetString("Renamer_ItemsCountSuffix", resourceCulture);
            }
        }
        
        public static string Renamer_NameButton {
            get {
                return ResourceManager.GetString("Renamer_NameButton", resourceCulture);
            }
        }
        
        public static string Renamer_NothingToRename {
            get {
                return ResourceManager.GetString("Renamer_NothingToRename", resourceCulture);
            }
        }
        
        public static string Renamer_NothingToUndo {
            get {
                return ResourceManager.GetString("Renamer_NothingToUndo", resourceCulture);
            }
        }
        
        public static string Renamer_OnlyStatusOk {
            get {
                return ResourceManager.GetString("Renamer_OnlyStatusOk", resourceCulture);
            }
        }
        
        public static string Renamer_Options {
            get {
                return ResourceManager.GetString("Renamer_Options", resourceCulture);
            }
        }
        
        public static string Renamer_PathButton {
            get {
                return ResourceManager.GetString("Renamer_PathButton", resourceCulture);
            }
        }
        
        public static string Renamer_RegularExpression {
            get {
                return ResourceManager.GetString("Renamer_RegularExpression", resourceCulture);
            }
        }
        
        public static string Renamer_RenameOnDrive {
            get {
                return ResourceManager.GetString("Renamer_RenameOnDrive", resourceCulture);
            }
        }
        
        public static string Renamer_RendererButton {
            get {
                return ResourceManager.GetString("Renamer_RendererButton", resourceCulture);
            }
        }
        
        public static string Renamer_RendererFormatButton {
            get {
                return ResourceManager.GetString("Renamer_RendererFormatButton", resourceCulture);
            }
        }
        
        public static string Renamer_RendererFormatInvalid {
            get {
                return ResourceManager.GetString("Renamer_RendererFormatInvalid", resourceCulture);
            }
        }
        
        public static string Renamer_RendererFormatOk {
            get {
                return ResourceManager.GetString("Renamer_RendererFormatOk", resourceCulture);
            }
        }
        
        public static string Renamer_RendererFormatProblemChars {
            get {
                return ResourceManager.GetString("Renamer_RendererFormatProblemChars", resourceCulture);
            }
        }
        
        public static string Renamer_RendererFormatProblemDuplicate {
            get {
                return ResourceManager.GetString("Renamer_RendererFormatProblemDuplicate", resourceCulture);
            }
        }
        
        public static string Renamer_RendererFormatProblemTooLong {
            get {
                return ResourceManager.GetString("Renamer_RendererFormatProblemTooLong", resourceCulture);
            }
        }
        
        public static string Renamer_RendererFormatProblemTrailing {
            get {
                return ResourceManager.GetString("Renamer_RendererFormatProblemTrailing", resourceCulture);
            }
        }
        
        public static string Renamer_RendererFormatReset {
            get {
                return ResourceManager.GetString("Renamer_RendererFormatReset", resourceCulture);
            }
        }
        
        public static string Renamer_RendererFormatTitle {
            get {
                return ResourceManager.GetString("Renamer_RendererFormatTitle", resourceCulture);
            }
        }
        
        public static string Renamer_Replace {
            get {
                return ResourceManager.GetString("Renamer_Replace", resourceCulture);
            }
        }
        
        public static string Renamer_ReplaceDiacritic {
            get {
                return ResourceManager.GetString("Renamer_ReplaceDiacritic", resourceCulture);
            }
        }
        
        public static string Renamer_ResetSettings {
            get {
                return ResourceManager.GetString("Renamer_ResetSettings", resourceCulture);
            }
        }
        
        public static string Renamer_RollbackIncomplete {
            get {
                return ResourceManager.GetString("Renamer_RollbackIncomplete", resourceCulture);
            }
        }
        
        public static string Renamer_StartAt {
            get {
                return ResourceManager.GetString("Renamer_StartAt", resourceCulture);
            }
        }
        
        public static string Renamer_StepBy {
            get {
                return ResourceManager.GetString("Renamer_StepBy", resourceCulture);
            }
        }
        
        public static string Renamer_TabAiName {
            get {
                return ResourceManager.GetString("Renamer_TabAiName", resourceCulture);
            }
        }
        
        public static string Renamer_TabRename {
            get {
                return ResourceManager.GetString("Renamer_TabRename", resourceCulture);
            }
        }
        
        public static string Renamer_TabTranslate {
            get {
                return ResourceManager.GetString("Renamer_TabTranslate", resourceCulture);
            }
        }
        
        public static string Renamer_TitleAsset {
            get {
                return ResourceManager.GetString("Renamer_TitleAsset", resourceCulture);
            }
        }
        
        public static string Renamer_TitleFile {
            get {
                return ResourceManager.GetString("Renamer_TitleFile", resourceCulture);
            }
        }
        
        public static string Renamer_TitleFolder {
            get {
                return ResourceManager.GetString("Renamer_TitleFolder", resourceCulture);
            }
        }
        
        public static string Renamer_TitleMaterial {
            get {
                return ResourceManager.GetString("Renamer_TitleMaterial", resourceCulture);
            }
        }
        
        public static string Renamer_TooltipCyrillic {
            get {
                return ResourceManager.GetString("Renamer_TooltipCyrillic", resourceCulture);
            }
        }
        
        public static string Renamer_TooltipDiacritic {
            get {
                return ResourceManager.GetString("Renamer_TooltipDiacritic", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateApproximate {
            get {
                return ResourceManager.GetString("Renamer_TranslateApproximate", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateBusy {
            get {
                return ResourceManager.GetString("Renamer_TranslateBusy", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateCancelled {
            get {
                return ResourceManager.GetString("Renamer_TranslateCancelled", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateCheckAll {
            get {
                return ResourceManager.GetString("Renamer_TranslateCheckAll", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateDone {
            get {
                return ResourceManager.GetString("Renamer_TranslateDone", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateDownloadAsk {
            get {
                return ResourceManager.GetString("Renamer_TranslateDownloadAsk", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateDownloaded {
            get {
                return ResourceManager.GetString("Renamer_TranslateDownloaded", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateDownloadFailed {
            get {
                return ResourceManager.GetString("Renamer_TranslateDownloadFailed", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateDownloading {
            get {
                return ResourceManager.GetString("Renamer_TranslateDownloading", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateDownloadTip {
            get {
                return ResourceManager.GetString("Renamer_TranslateDownloadTip", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateEditHint {
            get {
                return ResourceManager.GetString("Renamer_TranslateEditHint", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateEditMenu {
            get {
                return ResourceManager.GetString("Renamer_TranslateEditMenu", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateEditName {
            get {
                return ResourceManager.GetString("Renamer_TranslateEditName", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateFailed {
            get {
                return ResourceManager.GetString("Renamer_TranslateFailed", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateFrom {
            get {
                return ResourceManager.GetString("Renamer_TranslateFrom", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateKeepNumbers {
            get {
                return ResourceManager.GetString("Renamer_TranslateKeepNumbers", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateKeepRenderer {
            get {
                return ResourceManager.GetString("Renamer_TranslateKeepRenderer", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateModels {
            get {
                return ResourceManager.GetString("Renamer_TranslateModels", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateModelsInfo {
            get {
                return ResourceManager.GetString("Renamer_TranslateModelsInfo", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateNoRoute {
            get {
                return ResourceManager.GetString("Renamer_TranslateNoRoute", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateNothingChecked {
            get {
                return ResourceManager.GetString("Renamer_TranslateNothingChecked", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateNotInstalled {
            get {
                return ResourceManager.GetString("Renamer_TranslateNotInstalled", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateQualityGood {
            get {
                return ResourceManager.GetString("Renamer_TranslateQualityGood", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateQualityReview {
            get {
                return ResourceManager.GetString("Renamer_TranslateQualityReview", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateQualityReviewTip {
            get {
                return ResourceManager.GetString("Renamer_TranslateQualityReviewTip", resourceCulture);
            }
        }
        
        public static string Renamer_TranslateResetAllEdits {
            get {
                return ResourceManager.GetString("Renamer_TranslateResetAllEdits", resourceCulture);
            }
        }
    }
}
