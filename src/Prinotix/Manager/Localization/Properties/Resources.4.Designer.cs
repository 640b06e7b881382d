namespace Prinotix.Manager.Localization.Properties {
    public partial class Resources {
        
        public static string Commands_SelectionHasNoMaterialsMessage {
            get {
                return ResourceManager.GetString("Commands_SelectionHasNoMaterialsMessage", resourceCulture);
            }
        }
        
        public static string Commands_SelectionSetEmptyForReplacingMessage {
            get {
                return ResourceManager.GetString("Commands_SelectionSetEmptyForReplacingMessage", resourceCulture);
            }
        }
        
        public static string Commands_SelectionSetEmptyMessage {
            get {
                return ResourceManager.GetString("Commands_SelectionSetEmptyMessage", resourceCulture);
            }
        }
        
        public static string Commands_SelectMaterialLibraryFileMessage {
            get {
                return ResourceManager.GetString("Commands_SelectMaterialLibraryFileMessage", resourceCulture);
            }
        }
        
        public static string Commands_SelectObjects {
            get {
                return ResourceManager.GetString("Commands_SelectObjects", resourceCulture);
            }
        }
        
        public static string Commands_SetAsDefault {
            get {
                return ResourceManager.GetString("Commands_SetAsDefault", resourceCulture);
            }
        }
        
        public static string Commands_UnableToOpenFileFormat {
            get {
                return ResourceManager.GetString("Commands_UnableToOpenFileFormat", resourceCulture);
            }
        }
        
        public static string CommandServer_PausedPromptMsg {
            get {
                return ResourceManager.GetString("CommandServer_PausedPromptMsg", resourceCulture);
            }
        }
        
        public static string CommandServer_PausedTitle {
            get {
                return ResourceManager.GetString("CommandServer_PausedTitle", resourceCulture);
            }
        }
        
        public static string Common_Add {
            get {
                return ResourceManager.GetString("Common_Add", resourceCulture);
            }
        }
        
        public static string Common_AndWord {
            get {
                return ResourceManager.GetString("Common_AndWord", resourceCulture);
            }
        }
        
        public static string Common_Apply {
            get {
                return ResourceManager.GetString("Common_Apply", resourceCulture);
            }
        }
        
        public static string Common_Cancel {
            get {
                return ResourceManager.GetString("Common_Cancel", resourceCulture);
            }
        }
        
        public static string Common_Catalog {
            get {
                return ResourceManager.GetString("Common_Catalog", resourceCulture);
            }
        }
        
        public static string Common_Close {
            get {
                return ResourceManager.GetString("Common_Close", resourceCulture);
            }
        }
        
        public static string Common_CollectPath {
            get {
                return ResourceManager.GetString("Common_CollectPath", resourceCulture);
            }
        }
        
        public static string Common_Continue {
            get {
                return ResourceManager.GetString("Common_Continue", resourceCulture);
            }
        }
        
        public static string Common_Copy {
            get {
                return ResourceManager.GetString("Common_Copy", resourceCulture);
            }
        }
        
        public static string Common_CurrentColon {
            get {
                return ResourceManager.GetString("Common_CurrentColon", resourceCulture);
            }
        }
        
        public static string Common_CurrentlyDisabled {
            get {
                return ResourceManager.GetString("Common_CurrentlyDisabled", resourceCulture);
            }
        }
        
        public static string Common_Database {
            get {
                return ResourceManager.GetString("Common_Database", resourceCulture);
            }
        }
        
        public static string Common_Edit {
            get {
                return ResourceManager.GetString("Common_Edit", resourceCulture);
            }
        }
        
        public static string Common_EmptyBracket {
            get {
                return ResourceManager.GetString("Common_EmptyBracket", resourceCulture);
            }
        }
        
        public static string Common_Error {
            get {
                return ResourceManager.GetString("Common_Error", resourceCulture);
            }
        }
        
        public static string Common_ErrorExclaim {
            get {
                return ResourceManager.GetString("Common_ErrorExclaim", resourceCulture);
            }
        }
        
        public static string Common_FiltersColon {
            get {
                return ResourceManager.GetString("Common_FiltersColon", resourceCulture);
            }
        }
        
        public static string Common_Folder {
            get {
                return ResourceManager.GetString("Common_Folder", resourceCulture);
            }
        }
        
        public static string Common_GeneralColon {
            get {
                return ResourceManager.GetString("Common_GeneralColon", resourceCulture);
            }
        }
        
        public static string Common_Help {
            get {
                return ResourceManager.GetString("Common_Help", resourceCulture);
            }
        }
        
        public static string Common_Move {
            get {
                return ResourceManager.GetString("Common_Move", resourceCulture);
            }
        }
        
        public static string Common_Name {
            get {
                return ResourceManager.GetString("Common_Name", resourceCulture);
            }
        }
        
        public static string Common_OK {
            get {
                return ResourceManager.GetString("Common_OK", resourceCulture);
            }
        }
        
        public static string Common_Remove {
            get {
                return ResourceManager.GetString("Common_Remove", resourceCulture);
            }
        }
        
        public static string Common_Rename {
            get {
                return ResourceManager.GetString("Common_Rename", resourceCulture);
            }
        }
        
        public static string Common_Reset {
            get {
                return ResourceManager.GetString("Common_Reset", resourceCulture);
            }
        }
        
        public static string Common_Search {
            get {
                return ResourceManager.GetString("Common_Search", resourceCulture);
            }
        }
        
        public static string Common_SearchColon {
            get {
                return ResourceManager.GetString("Common_SearchColon", resourceCulture);
            }
        }
        
        public static string Common_Settings {
            get {
                return ResourceManager.GetString("Common_Settings", resourceCulture);
            }
        }
        
        public static string Common_Start {
            get {
                return ResourceManager.GetString("Common_Start", resourceCulture);
            }
        }
        
        public static string Common_Stop {
            get {
                return ResourceManager.GetString("Common_Stop", resourceCulture);
            }
        }
        
        public static string Common_TargetPath {
            get {
                return ResourceManager.GetString("Common_TargetPath", resourceCulture);
            }
        }
        
        public static string Common_Tools {
            get {
                return ResourceManager.GetString("Common_Tools", resourceCulture);
            }
        }
        
        public static string Common_Warning {
            get {
                return ResourceManager.GetString("Common_Warning", resourceCulture);
            }
        }
        
        public static string ConsoleHostForm_Title {
            get {
                return ResourceManager.GetString("ConsoleHostForm_Title", resourceCulture);
            }
        }
        
        public static string ConvertDbPaths_ByMask {
            get {
                return ResourceManager.GetString("ConvertDbPaths_ByMask", resourceCulture);
            }
        }
        
        public static string ConvertDbPaths_ChooseOptionMessage {
            get {
                return ResourceManager.GetString("ConvertDbPaths_ChooseOptionMessage", resourceCulture);
            }
        }
        
        public static string ConvertDbPaths_ChooseOptionTitle {
            get {
                return ResourceManager.GetString("ConvertDbPaths_ChooseOptionTitle", resourceCulture);
            }
        }
        
        public static string ConvertDbPaths_MaskColon {
            get {
                return ResourceManager.GetString("ConvertDbPaths_MaskColon", resourceCulture);
            }
        }
        
        public static string ConvertDbPaths_SpecifyPathsMessage {
            get {
                return ResourceManager.GetString("ConvertDbPaths_SpecifyPathsMessage", resourceCulture);
            }
        }
        
        public static string ConvertDbPaths_SpecifyPathsTitle {
            get {
                return ResourceManager.GetString("ConvertDbPaths_SpecifyPathsTitle", resourceCulture);
            }
        }
        
        public static string ConvertDbPaths_Title {
            get {
                return ResourceManager.GetString("ConvertDbPaths_Title", resourceCulture);
            }
        }
        
        public static string ConvertDbPaths_ToLocal {
            get {
                return ResourceManager.GetString("ConvertDbPaths_ToLocal", resourceCulture);
            }
        }
        
        public static string ConvertDbPaths_ToNetwork {
            get {
                return ResourceManager.GetString("ConvertDbPaths_ToNetwork", resourceCulture);
            }
        }
        
        public static string ConvertDbPaths_UseMappedDrives {
            get {
                return ResourceManager.GetString("ConvertDbPaths_UseMappedDrives", resourceCulture);
            }
        }
        
        public static string ConvertDbPaths_UseRegex {
            get {
                return ResourceManager.GetString("ConvertDbPaths_UseRegex", resourceCulture);
            }
        }
        
        public static string ConvertImages_AccessDenied {
            get {
                return ResourceManager.GetString("ConvertImages_AccessDenied", resourceCulture);
            }
        }
        
        public static string ConvertImages_AllowStretch {
            get {
                return ResourceManager.GetString("ConvertImages_AllowStretch", resourceCulture);
            }
        }
        
        public static string ConvertImages_BackColor {
            get {
                return ResourceManager.GetString("ConvertImages_BackColor", resourceCulture);
            }
        }
        
        public static string ConvertImages_ChangeGamma {
            get {
                return ResourceManager.GetString("ConvertImages_ChangeGamma", resourceCulture);
            }
        }
        
        public static string ConvertImages_Compression {
            get {
                return ResourceManager.GetString("ConvertImages_Compression", resourceCulture);
            }
        }
        
        public static string ConvertImages_Convert {
            get {
                return ResourceManager.GetString("ConvertImages_Convert", resourceCulture);
            }
        }
        
        public static string ConvertImages_ConvertToGreyscale {
            get {
                return ResourceManager.GetString("ConvertImages_ConvertToGreyscale", resourceCulture);
            }
        }
        
        public static string ConvertImages_DeleteOriginal {
            get {
                return ResourceManager.GetString("ConvertImages_DeleteOriginal", resourceCulture);
            }
        }
        
        public static string ConvertImages_DeleteOriginalConfirmMessage {
            get {
                return ResourceManager.GetString("ConvertImages_DeleteOriginalConfirmMessage", resourceCulture);
            }
        }
        
        public static string ConvertImages_DeleteOriginalConfirmTitle {
            get {
                return ResourceManager.GetString("ConvertImages_DeleteOriginalConfirmTitle", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_ActInPlace {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_ActInPlace", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_ActNumbered {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_ActNumbered", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_ActSkipped {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_ActSkipped", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_DeleteNoEffect {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_DeleteNoEffect", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_NewAutoRename {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_NewAutoRename", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_NewOverwrite {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_NewOverwrite", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_NewSkip {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_NewSkip", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_OriginalDelete {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_OriginalDelete", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_OriginalKept {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_OriginalKept", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_OriginalRecycle {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_OriginalRecycle", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_ReplacedRecycle {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_ReplacedRecycle", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_SameAutoRename {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_SameAutoRename", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_SameFormatNote {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_SameFormatNote", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_SameOverwrite {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_SameOverwrite", resourceCulture);
            }
        }
        
        public static string ConvertImages_Desc_SameSkip {
            get {
                return ResourceManager.GetString("ConvertImages_Desc_SameSkip", resourceCulture);
            }
        }
        
        public static string ConvertImages_ErrorFile {
            get {
                return ResourceManager.GetString("ConvertImages_ErrorFile", resourceCulture);
            }
        }
        
        public static string ConvertImages_ErrorProcessingMessage {
            get {
                return ResourceManager.GetString("ConvertImages_ErrorProcessingMessage", resourceCulture);
            }
        }
        
        public static string ConvertImages_Format {
            get {
                return ResourceManager.GetString("ConvertImages_Format", resourceCulture);
            }
        }
        
        public static string ConvertImages_Height {
            get {
                return ResourceManager.GetString("ConvertImages_Height", resourceCulture);
            }
        }
        
        public static string ConvertImages_IccNotSaved {
            get {
                return ResourceManager.GetString("ConvertImages_IccNotSaved", resourceCulture);
            }
        }
        
        public static string ConvertImages_Image {
            get {
                return ResourceManager.GetString("ConvertImages_Image", resourceCulture);
            }
        }
        
        public static string ConvertImages_JpegQuality {
            get {
                return ResourceManager.GetString("ConvertImages_JpegQuality", resourceCulture);
            }
        }
        
        public static string ConvertImages_KeepIccProfile {
            get {
                return ResourceManager.GetString("ConvertImages_KeepIccProfile", resourceCulture);
            }
        }
        
        public static string ConvertImages_KeepIccProfileHint {
            get {
                return ResourceManager.GetString("ConvertImages_KeepIccProfileHint", resourceCulture);
            }
        }
        
        public static string ConvertImages_MaketxCaption {
            get {
                return ResourceManager.GetString("ConvertImages_MaketxCaption", resourceCulture);
            }
        }
        
        public static string ConvertImages_MissingFile {
            get {
                return ResourceManager.GetString("ConvertImages_MissingFile", resourceCulture);
            }
        }
        
        public static string ConvertImages_MissingSuffix {
            get {
                return ResourceManager.GetString("ConvertImages_MissingSuffix", resourceCulture);
            }
        }
        
        public static string ConvertImages_Mode {
            get {
                return ResourceManager.GetString("ConvertImages_Mode", resourceCulture);
            }
        }
        
        public static string ConvertImages_NameCollision {
            get {
                return ResourceManager.GetString("ConvertImages_NameCollision", resourceCulture);
            }
        }
        
        public static string ConvertImages_NoFreeSpace {
            get {
                return ResourceManager.GetString("ConvertImages_NoFreeSpace", resourceCulture);
            }
        }
        
        public static string ConvertImages_OriginalFiles {
            get {
                return ResourceManager.GetString("ConvertImages_OriginalFiles", resourceCulture);
            }
        }
        
        public static string ConvertImages_OriginalNotDeleted {
            get {
                return ResourceManager.GetString("ConvertImages_OriginalNotDeleted", resourceCulture);
            }
        }
        
        public static string ConvertImages_Output {
            get {
                return ResourceManager.GetString("ConvertImages_Output", resourceCulture);
            }
        }
        
        public static string ConvertImages_OutputPath {
            get {
                return ResourceManager.GetString("ConvertImages_OutputPath", resourceCulture);
            }
        }
        
        public static string ConvertImages_PathTooLong {
            get {
                return ResourceManager.GetString("ConvertImages_PathTooLong", resourceCulture);
            }
        }
        
        public static string ConvertImages_Prefix {
            get {
                return ResourceManager.GetString("ConvertImages_Prefix", resourceCulture);
            }
        }
        
        public static string ConvertImages_PreserveAlpha {
            get {
                return ResourceManager.GetString("ConvertImages_PreserveAlpha", resourceCulture);
            }
        }
        
        public static string ConvertImages_Presets {
            get {
                return ResourceManager.GetString("ConvertImages_Presets", resourceCulture);
            }
        }
        
        public static string ConvertImages_Resample {
            get {
                return ResourceManager.GetString("ConvertImages_Resample", resourceCulture);
            }
        }
        
        public static string ConvertImages_Resize {
            get {
                return ResourceManager.GetString("ConvertImages_Resize", resourceCulture);
            }
        }
        
        public static string ConvertImages_RleCompression {
            get {
                return ResourceManager.GetString("ConvertImages_RleCompression", resourceCulture);
            }
        }
        
        public static string ConvertImages_Settings {
            get {
                return ResourceManager.GetString("ConvertImages_Settings", resourceCulture);
            }
        }
        
        public static string ConvertImages_Size {
            get {
                return ResourceManager.GetString("ConvertImages_Size", resourceCulture);
            }
        }
        
        public static string ConvertImages_SpecifyMaketxMessage {
            get {
                return ResourceManager.GetString("ConvertImages_SpecifyMaketxMessage", resourceCulture);
            }
        }
        
        public static string ConvertImages_SpecifyMaketxTitle {
            get {
                return ResourceManager.GetString("ConvertImages_SpecifyMaketxTitle", resourceCulture);
            }
        }
        
        public static string ConvertImages_Start {
            get {
                return ResourceManager.GetString("ConvertImages_Start", resourceCulture);
            }
        }
        
        public static string ConvertImages_StopConfirmMessage {
            get {
                return ResourceManager.GetString("ConvertImages_StopConfirmMessage", resourceCulture);
            }
        }
        
        public static string ConvertImages_StopConfirmTitle {
            get {
                return ResourceManager.GetString("ConvertImages_StopConfirmTitle", resourceCulture);
            }
        }
        
        public static string ConvertImages_Suffix {
            get {
                return ResourceManager.GetString("ConvertImages_Suffix", resourceCulture);
            }
        }
        
        public static string ConvertImages_SummaryErrors {
            get {
                return ResourceManager.GetString("ConvertImages_SummaryErrors", resourceCulture);
            }
        }
        
        public static string ConvertImages_SummaryLog {
            get {
                return ResourceManager.GetString("ConvertImages_SummaryLog", resourceCulture);
            }
        }
        
        public static string ConvertImages_SummaryMore {
            get {
                return ResourceManager.GetString("ConvertImages_SummaryMore", resourceCulture);
            }
        }
        
        public static string ConvertImages_SummaryProcessed {
            get {
                return ResourceManager.GetString("ConvertImages_SummaryProcessed", resourceCulture);
            }
        }
        
        public static string ConvertImages_SummarySkipped {
            get {
                return ResourceManager.GetString("ConvertImages_SummarySkipped", resourceCulture);
            }
        }
        
        public static string ConvertImages_SummaryUpdated {
            get {
                return ResourceManager.GetString("ConvertImages_SummaryUpdated", resourceCulture);
            }
        }
        
        public static string ConvertImages_TimeElapsed {
            get {
                return ResourceManager.GetString("ConvertImages_TimeElapsed", resourceCulture);
            }
        }
        
        public static string ConvertImages_TimeElapsedRemaining {
            get {
                return ResourceManager.GetString("ConvertImages_TimeElapsedRemaining", resourceCulture);
            }
        }
        
        public static string ConvertImages_Title {
            get {
                return ResourceManager.GetString("ConvertImages_Title", resourceCulture);
            }
        }
        
        public static string ConvertImages_UnreadableFile {
            get {
                return ResourceManager.GetString("ConvertImages_UnreadableFile", resourceCulture);
            }
        }
        
        public static string ConvertImages_UpdateScenePaths {
            get {
                return ResourceManager.GetString("ConvertImages_UpdateScenePaths", resourceCulture);
            }
        }
        
        public static string ConvertImages_UseRecycleBin {
            get {
                return ResourceManager.GetString("ConvertImages_UseRecycleBin", resourceCulture);
            }
        }
        
        public static string ConvertImages_Width {
            get {
                return ResourceManager.GetString("ConvertImages_Width", resourceCulture);
            }
        }
        
        public static string ConvertImages_WriteLog {
            get {
                return ResourceManager.GetString("ConvertImages_WriteLog", resourceCulture);
            }
        }
        
        public static string CustomColors_EditColor {
            get {
                return ResourceManager.GetString("CustomColors_EditColor", resourceCulture);
            }
        }
        
        public static string CustomColors_NameMustBeUnique {
            get {
                return ResourceManager.GetString("CustomColors_NameMustBeUnique", resourceCulture);
            }
        }
        
        public static string CustomColors_NamePlaceholder {
            get {
                return ResourceManager.GetString("CustomColors_NamePlaceholder", resourceCulture);
            }
        }
        
        public static string CustomColors_Rename {
            get {
                return ResourceManager.GetString("CustomColors_Rename", resourceCulture);
            }
        }
        
        public static string CustomColors_Title {
            get {
                return ResourceManager.GetString("CustomColors_Title", resourceCulture);
            }
        }
        
        public static string CustomExcludeExpression_DisableOtherFilters {
            get {
                return ResourceManager.GetString("CustomExcludeExpression_DisableOtherFilters", resourceCulture);
            }
        }
        
        public static string CustomExcludeExpression_InsertExample {
            get {
                return ResourceManager.GetString("CustomExcludeExpression_InsertExample", resourceCulture);
            }
        }
        
        public static string CustomExcludeExpression_Save {
            get {
                return ResourceManager.GetString("CustomExcludeExpression_Save", resourceCulture);
            }
        }
        
        public static string CustomExcludeExpression_SaveChangesCaption {
            get {
                return ResourceManager.GetString("CustomExcludeExpression_SaveChangesCaption", resourceCulture);
            }
        }
        
        public static string CustomExcludeExpression_SettingsChangedQuestion {
            get {
                return ResourceManager.GetString("CustomExcludeExpression_SettingsChangedQuestion", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_AddChangeIcon {
            get {
                return ResourceManager.GetString("CustomizeInterface_AddChangeIcon", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_AddIconTooltipFormat {
            get {
                return ResourceManager.GetString("CustomizeInterface_AddIconTooltipFormat", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_AddNewItem {
            get {
                return ResourceManager.GetString("CustomizeInterface_AddNewItem", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_AllowShortcut {
            get {
                return ResourceManager.GetString("CustomizeInterface_AllowShortcut", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_Assign {
            get {
                return ResourceManager.GetString("CustomizeInterface_Assign", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_CantReassignShortcut {
            get {
                return ResourceManager.GetString("CustomizeInterface_CantReassignShortcut", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_CategoryIES {
            get {
                return ResourceManager.GetString("CustomizeInterface_CategoryIES", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_CategoryMaterials {
            get {
                return ResourceManager.GetString("CustomizeInterface_CategoryMaterials", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_CategoryModels {
            get {
                return ResourceManager.GetString("CustomizeInterface_CategoryModels", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_CategoryTextures {
            get {
                return ResourceManager.GetString("CustomizeInterface_CategoryTextures", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_CustomMenusGroup {
            get {
                return ResourceManager.GetString("CustomizeInterface_CustomMenusGroup", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_DoubleClickEditScript {
            get {
                return ResourceManager.GetString("CustomizeInterface_DoubleClickEditScript", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_FileTooBig {
            get {
                return ResourceManager.GetString("CustomizeInterface_FileTooBig", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_OverwriteShortcutCaption {
            get {
                return ResourceManager.GetString("CustomizeInterface_OverwriteShortcutCaption", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_RemoveIcon {
            get {
                return ResourceManager.GetString("CustomizeInterface_RemoveIcon", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_RemoveItem {
            get {
                return ResourceManager.GetString("CustomizeInterface_RemoveItem", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_RenameMenu {
            get {
                return ResourceManager.GetString("CustomizeInterface_RenameMenu", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_SetPathEllipsis {
            get {
                return ResourceManager.GetString("CustomizeInterface_SetPathEllipsis", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_ShortcutAssignedToFormat {
            get {
                return ResourceManager.GetString("CustomizeInterface_ShortcutAssignedToFormat", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_ShortcutGroup {
            get {
                return ResourceManager.GetString("CustomizeInterface_ShortcutGroup", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_ShortcutUsedCaption {
            get {
                return ResourceManager.GetString("CustomizeInterface_ShortcutUsedCaption", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_ShowInToolbar {
            get {
                return ResourceManager.GetString("CustomizeInterface_ShowInToolbar", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_ShowInTreeView {
            get {
                return ResourceManager.GetString("CustomizeInterface_ShowInTreeView", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_TabShortcuts {
            get {
                return ResourceManager.GetString("CustomizeInterface_TabShortcuts", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_TabSystemShortcuts {
            get {
                return ResourceManager.GetString("CustomizeInterface_TabSystemShortcuts", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_TabToolbars {
            get {
                return ResourceManager.GetString("CustomizeInterface_TabToolbars", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_TabUserMenus {
            get {
                return ResourceManager.GetString("CustomizeInterface_TabUserMenus", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_Title {
            get {
                return ResourceManager.GetString("CustomizeInterface_Title", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_ToolbarGroup {
            get {
                return ResourceManager.GetString("CustomizeInterface_ToolbarGroup", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_UseForCategory {
            get {
                return ResourceManager.GetString("CustomizeInterface_UseForCategory", resourceCulture);
            }
        }
        
        public static string CustomizeInterface_UsePngFormat {
            get {
                return ResourceManager.GetString("CustomizeInterface_UsePngFormat", resourceCulture);
            }
        }
        
        public static string CustomizeMenu_AutoCollapseFolders {
            get {
                return ResourceManager.GetString("CustomizeMenu_AutoCollapseFolders", resourceCulture);
            }
        }
        
        public static string CustomizeMenu_ConfigureExternalFilePaths {
            get {
                return ResourceManager.GetString("CustomizeMenu_ConfigureExternalFilePaths", resourceCulture);
            }
        }
        
        public static string CustomizeMenu_DisableInteractiveRenderingIes {
            get {
                return ResourceManager.GetString("CustomizeMenu_DisableInteractiveRenderingIes", resourceCulture);
            }
        }
        
        public static string CustomizeMenu_Language {
            get {
                return ResourceManager.GetString("CustomizeMenu_Language", resourceCulture);
            }
        }
        
        public static string CustomizeMenu_LanguageAppliedMessage {
            get {
                return ResourceManager.GetString("CustomizeMenu_LanguageAppliedMessage", resourceCulture);
            }
        }
        
        public static string CustomizeMenu_LanguageSystemDefault {
            get {
                return ResourceManager.GetString("CustomizeMenu_LanguageSystemDefault", resourceCulture);
            }
        }
        
        public static string DataBaseSettings_MySqlConnectFailMessage {
            get {
                return ResourceManager.GetString("DataBaseSettings_MySqlConnectFailMessage", resourceCulture);
            }
        }
        
        public static string DataBaseSettings_MySqlDatabaseCaption {
            get {
                return ResourceManager.GetString("DataBaseSettings_MySqlDatabaseCaption", resourceCulture);
            }
        }
        
        public static string DataBaseSettings_SwitchingToLocalMessage {
            get {
                return ResourceManager.GetString("DataBaseSettings_SwitchingToLocalMessage", resourceCulture);
            }
        }
        
        public static string DataBaseSettings_UpdateDatabaseCaption {
            get {
                return ResourceManager.GetString("DataBaseSettings_UpdateDatabaseCaption", resourceCulture);
            }
        }
        
        public static string DataBaseSettings_VersionWarningCaptionFormat {
            get {
                return ResourceManager.GetString("DataBaseSettings_VersionWarningCaptionFormat", resourceCulture);
            }
        }
        
        public static string DataBaseSettings_VersionWarningFormat {
            get {
                return ResourceManager.GetString("DataBaseSettings_VersionWarningFormat", resourceCulture);
            }
        }
        
        public static string DemoOffer_Body {
            get {
                return ResourceManager.GetString("DemoOffer_Body", resourceCulture);
            }
        }
        
        public static string DemoOffer_Footnote {
            get {
                return ResourceManager.GetString("DemoOffer_Footnote", resourceCulture);
            }
        }
        
        public static string DemoOffer_GetFullVersion {
            get {
                return ResourceManager.GetString("DemoOffer_GetFullVersion", resourceCulture);
            }
        }
        
        public static string DemoOffer_NotNow {
            get {
                return ResourceManager.GetString("DemoOffer_NotNow", resourceCulture);
            }
        }
        
        public static string DemoOffer_SeeConditions {
            get {
                return ResourceManager.GetString("DemoOffer_SeeConditions", resourceCulture);
            }
        }
        
        public static string DemoOffer_StatusHint {
            get {
                return ResourceManager.GetString("DemoOffer_StatusHint", resourceCulture);
            }
        }
        
        public static string DemoOffer_Title {
            get {
                return ResourceManager.GetString("DemoOffer_Title", resourceCulture);
            }
        }
        
        public static string DirectoryEx_CouldNotCreateFolderFormat {
            get {
                return ResourceManager.GetString("DirectoryEx_CouldNotCreateFolderFormat", resourceCulture);
            }
        }
        
        public static string DirectoryEx_CreateDirectoryCaption {
            get {
                return ResourceManager.GetString("DirectoryEx_CreateDirectoryCaption", resourceCulture);
            }
        }
        
        public static string DragDrop_CategoryFallback {
            get {
                return ResourceManager.GetString("DragDrop_CategoryFallback", resourceCulture);
            }
        }
        
        public static string EditCommand_BulkAssetRenamerCaption {
            get {
                return ResourceManager.GetString("EditCommand_BulkAssetRenamerCaption", resourceCulture);
            }
        }
        
        public static string EditCommand_ClearGalleryQuestion {
            get {
                return ResourceManager.GetString("EditCommand_ClearGalleryQuestion", resourceCulture);
            }
        }
        
        public static string EditCommand_ConvertImagesCaption {
            get {
                return ResourceManager.GetString("EditCommand_ConvertImagesCaption", resourceCulture);
            }
        }
        
        public static string EditCommand_DeleteFromMaterialLibrary {
            get {
                return ResourceManager.GetString("EditCommand_DeleteFromMaterialLibrary", resourceCulture);
            }
        }
        
        public static string EditCommand_ExtractCaption {
            get {
                return ResourceManager.GetString("EditCommand_ExtractCaption", resourceCulture);
            }
        }
        
        public static string EditCommand_ExtractionCancelledCaption {
            get {
                return ResourceManager.GetString("EditCommand_ExtractionCancelledCaption", resourceCulture);
            }
        }
        
        public static string EditCommand_ExtractionCancelledMessage {
            get {
                return ResourceManager.GetString("EditCommand_ExtractionCancelledMessage", resourceCulture);
            }
        }
        
        public static string EditCommand_ExtractionFailedCaption {
            get {
                return ResourceManager.GetString("EditCommand_ExtractionFailedCaption", resourceCulture);
            }
        }
    }
}
