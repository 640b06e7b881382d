namespace Prinotix.Manager.Localization.Properties {
    public partial class Resources {
        
        public static string MaterialLibraryDragDrop_DeleteMaterialsFromLibraryCaption {
            get {
                return ResourceManager.GetString("MaterialLibraryDragDrop_DeleteMaterialsFromLibraryCaption", resourceCulture);
            }
        }
        
        public static string MaterialLibraryDragDrop_DeletePermanentlyQuestion {
            get {
                return ResourceManager.GetString("MaterialLibraryDragDrop_DeletePermanentlyQuestion", resourceCulture);
            }
        }
        
        public static string MaterialLibraryDragDrop_DeletePermanentlyQuestionsFormat {
            get {
                return ResourceManager.GetString("MaterialLibraryDragDrop_DeletePermanentlyQuestionsFormat", resourceCulture);
            }
        }
        
        public static string MaterialsPanel_AutoRenameTooltip {
            get {
                return ResourceManager.GetString("MaterialsPanel_AutoRenameTooltip", resourceCulture);
            }
        }
        
        public static string MaterialsPanel_ConstrainProportions {
            get {
                return ResourceManager.GetString("MaterialsPanel_ConstrainProportions", resourceCulture);
            }
        }
        
        public static string MaterialsPanel_KeepName {
            get {
                return ResourceManager.GetString("MaterialsPanel_KeepName", resourceCulture);
            }
        }
        
        public static string MaterialsPanel_KeepNameTooltip {
            get {
                return ResourceManager.GetString("MaterialsPanel_KeepNameTooltip", resourceCulture);
            }
        }
        
        public static string MaterialsPanel_MaterialOptionsColon {
            get {
                return ResourceManager.GetString("MaterialsPanel_MaterialOptionsColon", resourceCulture);
            }
        }
        
        public static string MaterialsPanel_OverrideMappingSizeColon {
            get {
                return ResourceManager.GetString("MaterialsPanel_OverrideMappingSizeColon", resourceCulture);
            }
        }
        
        public static string MaterialsPanel_RestoreWithModifiers {
            get {
                return ResourceManager.GetString("MaterialsPanel_RestoreWithModifiers", resourceCulture);
            }
        }
        
        public static string MaterialsPanel_SaveCopyMaterialsWithBitmaps {
            get {
                return ResourceManager.GetString("MaterialsPanel_SaveCopyMaterialsWithBitmaps", resourceCulture);
            }
        }
        
        public static string MaterialsPanel_TextureMap {
            get {
                return ResourceManager.GetString("MaterialsPanel_TextureMap", resourceCulture);
            }
        }
        
        public static string MaterialsPanel_UseMergedMaterialTooltip {
            get {
                return ResourceManager.GetString("MaterialsPanel_UseMergedMaterialTooltip", resourceCulture);
            }
        }
        
        public static string MaterialsPanel_UseRealWorld {
            get {
                return ResourceManager.GetString("MaterialsPanel_UseRealWorld", resourceCulture);
            }
        }
        
        public static string MaterialsPanel_UseSceneMaterialTooltip {
            get {
                return ResourceManager.GetString("MaterialsPanel_UseSceneMaterialTooltip", resourceCulture);
            }
        }
        
        public static string MaterialTreeView_Collapse {
            get {
                return ResourceManager.GetString("MaterialTreeView_Collapse", resourceCulture);
            }
        }
        
        public static string MaterialTreeView_Cut {
            get {
                return ResourceManager.GetString("MaterialTreeView_Cut", resourceCulture);
            }
        }
        
        public static string MaterialTreeView_Expand {
            get {
                return ResourceManager.GetString("MaterialTreeView_Expand", resourceCulture);
            }
        }
        
        public static string MaterialTreeView_PasteCopy {
            get {
                return ResourceManager.GetString("MaterialTreeView_PasteCopy", resourceCulture);
            }
        }
        
        public static string MaterialTreeView_PasteInstance {
            get {
                return ResourceManager.GetString("MaterialTreeView_PasteInstance", resourceCulture);
            }
        }
        
        public static string MaterialTreeView_RevealInExplorer {
            get {
                return ResourceManager.GetString("MaterialTreeView_RevealInExplorer", resourceCulture);
            }
        }
        
        public static string MaterialTreeViewMenu_ShowInViewPort {
            get {
                return ResourceManager.GetString("MaterialTreeViewMenu_ShowInViewPort", resourceCulture);
            }
        }
        
        public static string MaxCommands_MaterialAlreadyExistsFormat {
            get {
                return ResourceManager.GetString("MaxCommands_MaterialAlreadyExistsFormat", resourceCulture);
            }
        }
        
        public static string MaxCommands_RenameMaterialCaption {
            get {
                return ResourceManager.GetString("MaxCommands_RenameMaterialCaption", resourceCulture);
            }
        }
        
        public static string MaxCommands_Replace {
            get {
                return ResourceManager.GetString("MaxCommands_Replace", resourceCulture);
            }
        }
        
        public static string MergeOptions_DisplayDialog {
            get {
                return ResourceManager.GetString("MergeOptions_DisplayDialog", resourceCulture);
            }
        }
        
        public static string MergeOptions_ShowDialogTooltip {
            get {
                return ResourceManager.GetString("MergeOptions_ShowDialogTooltip", resourceCulture);
            }
        }
        
        public static string MiskFormEvents_OpenHelpFileCaption {
            get {
                return ResourceManager.GetString("MiskFormEvents_OpenHelpFileCaption", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_ActiveCountFormat {
            get {
                return ResourceManager.GetString("ModelDropMenu_ActiveCountFormat", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_AlignMode {
            get {
                return ResourceManager.GetString("ModelDropMenu_AlignMode", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_AlignSmart {
            get {
                return ResourceManager.GetString("ModelDropMenu_AlignSmart", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_AlignToNormal {
            get {
                return ResourceManager.GetString("ModelDropMenu_AlignToNormal", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_ApplyExcludeFilters {
            get {
                return ResourceManager.GetString("ModelDropMenu_ApplyExcludeFilters", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_Clone {
            get {
                return ResourceManager.GetString("ModelDropMenu_Clone", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_Copy {
            get {
                return ResourceManager.GetString("ModelDropMenu_Copy", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_CustomExpression {
            get {
                return ResourceManager.GetString("ModelDropMenu_CustomExpression", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_DontShowMenu {
            get {
                return ResourceManager.GetString("ModelDropMenu_DontShowMenu", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_DontShowMenuTooltip {
            get {
                return ResourceManager.GetString("ModelDropMenu_DontShowMenuTooltip", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_ExcludeFilters {
            get {
                return ResourceManager.GetString("ModelDropMenu_ExcludeFilters", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_FilesFormat {
            get {
                return ResourceManager.GetString("ModelDropMenu_FilesFormat", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_ImportWithOptions {
            get {
                return ResourceManager.GetString("ModelDropMenu_ImportWithOptions", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_Instance {
            get {
                return ResourceManager.GetString("ModelDropMenu_Instance", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_Materials {
            get {
                return ResourceManager.GetString("ModelDropMenu_Materials", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_MergeAs {
            get {
                return ResourceManager.GetString("ModelDropMenu_MergeAs", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_MergedCountFormat {
            get {
                return ResourceManager.GetString("ModelDropMenu_MergedCountFormat", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_MergeDialogStep {
            get {
                return ResourceManager.GetString("ModelDropMenu_MergeDialogStep", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_MergeOriginalPosition {
            get {
                return ResourceManager.GetString("ModelDropMenu_MergeOriginalPosition", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_ObjectsCountFormat {
            get {
                return ResourceManager.GetString("ModelDropMenu_ObjectsCountFormat", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_PlaceAndPaint {
            get {
                return ResourceManager.GetString("ModelDropMenu_PlaceAndPaint", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_PlaceAndPaintOnGroup {
            get {
                return ResourceManager.GetString("ModelDropMenu_PlaceAndPaintOnGroup", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_PlaceAndPaintOnObject {
            get {
                return ResourceManager.GetString("ModelDropMenu_PlaceAndPaintOnObject", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_PlaceAtCursor {
            get {
                return ResourceManager.GetString("ModelDropMenu_PlaceAtCursor", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_PlaceMode {
            get {
                return ResourceManager.GetString("ModelDropMenu_PlaceMode", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_PlaceOn {
            get {
                return ResourceManager.GetString("ModelDropMenu_PlaceOn", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_Proxy {
            get {
                return ResourceManager.GetString("ModelDropMenu_Proxy", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_Regular {
            get {
                return ResourceManager.GetString("ModelDropMenu_Regular", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_ReplaceGroup {
            get {
                return ResourceManager.GetString("ModelDropMenu_ReplaceGroup", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_ReplaceObject {
            get {
                return ResourceManager.GetString("ModelDropMenu_ReplaceObject", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_ReplaceUnderCursor {
            get {
                return ResourceManager.GetString("ModelDropMenu_ReplaceUnderCursor", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_SiniProxSi {
            get {
                return ResourceManager.GetString("ModelDropMenu_SiniProxSi", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_SmartRefs {
            get {
                return ResourceManager.GetString("ModelDropMenu_SmartRefs", resourceCulture);
            }
        }
        
        public static string ModelDropMenu_XrefObjects {
            get {
                return ResourceManager.GetString("ModelDropMenu_XrefObjects", resourceCulture);
            }
        }
        
        public static string ModelsPanel_AutoRenameMergedMaterial {
            get {
                return ResourceManager.GetString("ModelsPanel_AutoRenameMergedMaterial", resourceCulture);
            }
        }
        
        public static string ModelsPanel_AutoRenameTooltip {
            get {
                return ResourceManager.GetString("ModelsPanel_AutoRenameTooltip", resourceCulture);
            }
        }
        
        public static string ModelsPanel_CustomExpressionTooltip {
            get {
                return ResourceManager.GetString("ModelsPanel_CustomExpressionTooltip", resourceCulture);
            }
        }
        
        public static string ModelsPanel_DefaultPreset {
            get {
                return ResourceManager.GetString("ModelsPanel_DefaultPreset", resourceCulture);
            }
        }
        
        public static string ModelsPanel_ExcludeObjectsByClass {
            get {
                return ResourceManager.GetString("ModelsPanel_ExcludeObjectsByClass", resourceCulture);
            }
        }
        
        public static string ModelsPanel_ExcludePresetCaption {
            get {
                return ResourceManager.GetString("ModelsPanel_ExcludePresetCaption", resourceCulture);
            }
        }
        
        public static string ModelsPanel_ExcludePresetsFormat {
            get {
                return ResourceManager.GetString("ModelsPanel_ExcludePresetsFormat", resourceCulture);
            }
        }
        
        public static string ModelsPanel_ExcludePresetsTooltip {
            get {
                return ResourceManager.GetString("ModelsPanel_ExcludePresetsTooltip", resourceCulture);
            }
        }
        
        public static string ModelsPanel_HiddenFrozenNotRenderable {
            get {
                return ResourceManager.GetString("ModelsPanel_HiddenFrozenNotRenderable", resourceCulture);
            }
        }
        
        public static string ModelsPanel_MaterialMergeOptionsColon {
            get {
                return ResourceManager.GetString("ModelsPanel_MaterialMergeOptionsColon", resourceCulture);
            }
        }
        
        public static string ModelsPanel_MergeAsProxyCaption {
            get {
                return ResourceManager.GetString("ModelsPanel_MergeAsProxyCaption", resourceCulture);
            }
        }
        
        public static string ModelsPanel_MergeAsSiniProxSi {
            get {
                return ResourceManager.GetString("ModelsPanel_MergeAsSiniProxSi", resourceCulture);
            }
        }
        
        public static string ModelsPanel_MergeAsSmartRefs {
            get {
                return ResourceManager.GetString("ModelsPanel_MergeAsSmartRefs", resourceCulture);
            }
        }
        
        public static string ModelsPanel_MergeAsTooltip {
            get {
                return ResourceManager.GetString("ModelsPanel_MergeAsTooltip", resourceCulture);
            }
        }
        
        public static string ModelsPanel_ModelMergeOptionsColon {
            get {
                return ResourceManager.GetString("ModelsPanel_ModelMergeOptionsColon", resourceCulture);
            }
        }
        
        public static string ModelsPanel_PresetAlreadyExistsFormat {
            get {
                return ResourceManager.GetString("ModelsPanel_PresetAlreadyExistsFormat", resourceCulture);
            }
        }
        
        public static string ModelsPanel_RemovePresetCaption {
            get {
                return ResourceManager.GetString("ModelsPanel_RemovePresetCaption", resourceCulture);
            }
        }
        
        public static string ModelsPanel_RemovePresetQuestionFormat {
            get {
                return ResourceManager.GetString("ModelsPanel_RemovePresetQuestionFormat", resourceCulture);
            }
        }
        
        public static string ModelsPanel_SaveAsPreset {
            get {
                return ResourceManager.GetString("ModelsPanel_SaveAsPreset", resourceCulture);
            }
        }
        
        public static string ModelsPanel_SaveExcludedAsPresetQuestion {
            get {
                return ResourceManager.GetString("ModelsPanel_SaveExcludedAsPresetQuestion", resourceCulture);
            }
        }
        
        public static string ModelsPanel_ShapesNotRenderable {
            get {
                return ResourceManager.GetString("ModelsPanel_ShapesNotRenderable", resourceCulture);
            }
        }
        
        public static string ModelsPanel_UseExistingProxyFile {
            get {
                return ResourceManager.GetString("ModelsPanel_UseExistingProxyFile", resourceCulture);
            }
        }
        
        public static string ModelsPanel_UseMergedMaterial {
            get {
                return ResourceManager.GetString("ModelsPanel_UseMergedMaterial", resourceCulture);
            }
        }
        
        public static string ModelsPanel_UseMergedMaterialTooltip {
            get {
                return ResourceManager.GetString("ModelsPanel_UseMergedMaterialTooltip", resourceCulture);
            }
        }
        
        public static string ModelsPanel_UseSceneMaterial {
            get {
                return ResourceManager.GetString("ModelsPanel_UseSceneMaterial", resourceCulture);
            }
        }
        
        public static string ModelsPanel_UseSceneMaterialTooltip {
            get {
                return ResourceManager.GetString("ModelsPanel_UseSceneMaterialTooltip", resourceCulture);
            }
        }
        
        public static string ModelsPanel_XrefOptions {
            get {
                return ResourceManager.GetString("ModelsPanel_XrefOptions", resourceCulture);
            }
        }
        
        public static string MySql_ConnectionErrorCaption {
            get {
                return ResourceManager.GetString("MySql_ConnectionErrorCaption", resourceCulture);
            }
        }
        
        public static string MySql_ContactAdminMessage {
            get {
                return ResourceManager.GetString("MySql_ContactAdminMessage", resourceCulture);
            }
        }
        
        public static string MySql_ErrorCodeLabel {
            get {
                return ResourceManager.GetString("MySql_ErrorCodeLabel", resourceCulture);
            }
        }
        
        public static string MySql_InvalidCredentialsMessage {
            get {
                return ResourceManager.GetString("MySql_InvalidCredentialsMessage", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_AddFont {
            get {
                return ResourceManager.GetString("NodeColorsPanel_AddFont", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_AddFontToDatabaseMessage {
            get {
                return ResourceManager.GetString("NodeColorsPanel_AddFontToDatabaseMessage", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_AddSvg {
            get {
                return ResourceManager.GetString("NodeColorsPanel_AddSvg", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_AiSuggested {
            get {
                return ResourceManager.GetString("NodeColorsPanel_AiSuggested", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_ApplyToSubFolders {
            get {
                return ResourceManager.GetString("NodeColorsPanel_ApplyToSubFolders", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_AssignIconCaption {
            get {
                return ResourceManager.GetString("NodeColorsPanel_AssignIconCaption", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_AutoAssignResultFormat {
            get {
                return ResourceManager.GetString("NodeColorsPanel_AutoAssignResultFormat", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_AutoAssignToSelection {
            get {
                return ResourceManager.GetString("NodeColorsPanel_AutoAssignToSelection", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_AutoAssignToSelectionTooltip {
            get {
                return ResourceManager.GetString("NodeColorsPanel_AutoAssignToSelectionTooltip", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_CantAddSvgFilesMessage {
            get {
                return ResourceManager.GetString("NodeColorsPanel_CantAddSvgFilesMessage", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_Colors {
            get {
                return ResourceManager.GetString("NodeColorsPanel_Colors", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_EditColorsEllipsis {
            get {
                return ResourceManager.GetString("NodeColorsPanel_EditColorsEllipsis", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_FilterPlaceholder {
            get {
                return ResourceManager.GetString("NodeColorsPanel_FilterPlaceholder", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_FontAlreadyInDatabaseMessage {
            get {
                return ResourceManager.GetString("NodeColorsPanel_FontAlreadyInDatabaseMessage", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_Icons {
            get {
                return ResourceManager.GetString("NodeColorsPanel_Icons", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_IconsSetColon {
            get {
                return ResourceManager.GetString("NodeColorsPanel_IconsSetColon", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_ManageIconsSets {
            get {
                return ResourceManager.GetString("NodeColorsPanel_ManageIconsSets", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_RemoveCurrentSet {
            get {
                return ResourceManager.GetString("NodeColorsPanel_RemoveCurrentSet", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_RemoveCurrentSetQuestion {
            get {
                return ResourceManager.GetString("NodeColorsPanel_RemoveCurrentSetQuestion", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_RemoveSetFromDatabaseQuestion {
            get {
                return ResourceManager.GetString("NodeColorsPanel_RemoveSetFromDatabaseQuestion", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_ResetIconsToDefault {
            get {
                return ResourceManager.GetString("NodeColorsPanel_ResetIconsToDefault", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_ResetToDefaultColor {
            get {
                return ResourceManager.GetString("NodeColorsPanel_ResetToDefaultColor", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_StoreFontCaption {
            get {
                return ResourceManager.GetString("NodeColorsPanel_StoreFontCaption", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_StoreSvgCaption {
            get {
                return ResourceManager.GetString("NodeColorsPanel_StoreSvgCaption", resourceCulture);
            }
        }
        
        public static string NodeColorsPanel_StoreToDatabase {
            get {
                return ResourceManager.GetString("NodeColorsPanel_StoreToDatabase", resourceCulture);
            }
        }
        
        public static string OnlineOffline_AccessDeniedMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_AccessDeniedMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_ActivationCaption {
            get {
                return ResourceManager.GetString("OnlineOffline_ActivationCaption", resourceCulture);
            }
        }
        
        public static string OnlineOffline_ActivationDescription {
            get {
                return ResourceManager.GetString("OnlineOffline_ActivationDescription", resourceCulture);
            }
        }
        
        public static string OnlineOffline_ActivationKeyGroup {
            get {
                return ResourceManager.GetString("OnlineOffline_ActivationKeyGroup", resourceCulture);
            }
        }
        
        public static string OnlineOffline_AllFilesFilter {
            get {
                return ResourceManager.GetString("OnlineOffline_AllFilesFilter", resourceCulture);
            }
        }
        
        public static string OnlineOffline_Apply {
            get {
                return ResourceManager.GetString("OnlineOffline_Apply", resourceCulture);
            }
        }
        
        public static string OnlineOffline_ApplyLicenseCaption {
            get {
                return ResourceManager.GetString("OnlineOffline_ApplyLicenseCaption", resourceCulture);
            }
        }
        
        public static string OnlineOffline_CertificateNotTrustedMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_CertificateNotTrustedMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_ChooseHowText {
            get {
                return ResourceManager.GetString("OnlineOffline_ChooseHowText", resourceCulture);
            }
        }
        
        public static string OnlineOffline_DashboardLinkWord {
            get {
                return ResourceManager.GetString("OnlineOffline_DashboardLinkWord", resourceCulture);
            }
        }
        
        public static string OnlineOffline_DashboardPrefix {
            get {
                return ResourceManager.GetString("OnlineOffline_DashboardPrefix", resourceCulture);
            }
        }
        
        public static string OnlineOffline_DashboardSuffix {
            get {
                return ResourceManager.GetString("OnlineOffline_DashboardSuffix", resourceCulture);
            }
        }
        
        public static string OnlineOffline_DashboardTail {
            get {
                return ResourceManager.GetString("OnlineOffline_DashboardTail", resourceCulture);
            }
        }
        
        public static string OnlineOffline_DemoActivateMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_DemoActivateMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_DemoInstallFullMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_DemoInstallFullMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_DnsFailedMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_DnsFailedMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_DownloadFullVersionCaption {
            get {
                return ResourceManager.GetString("OnlineOffline_DownloadFullVersionCaption", resourceCulture);
            }
        }
        
        public static string OnlineOffline_DownloadFullVersionMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_DownloadFullVersionMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_EchoUnreachableMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_EchoUnreachableMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_EnterActivationKey {
            get {
                return ResourceManager.GetString("OnlineOffline_EnterActivationKey", resourceCulture);
            }
        }
        
        public static string OnlineOffline_ErrorCaption {
            get {
                return ResourceManager.GetString("OnlineOffline_ErrorCaption", resourceCulture);
            }
        }
        
        public static string OnlineOffline_FirewallBlockedMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_FirewallBlockedMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_GenerateIdErrorMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_GenerateIdErrorMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_GenerateIdFile {
            get {
                return ResourceManager.GetString("OnlineOffline_GenerateIdFile", resourceCulture);
            }
        }
        
        public static string OnlineOffline_HostsBlockedMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_HostsBlockedMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_HttpErrorMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_HttpErrorMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_HttpsInterceptedMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_HttpsInterceptedMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_KeyFileFilter {
            get {
                return ResourceManager.GetString("OnlineOffline_KeyFileFilter", resourceCulture);
            }
        }
        
        public static string OnlineOffline_KeyNotAppliedMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_KeyNotAppliedMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_LicenseAppliedMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_LicenseAppliedMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_LicenseFileGroup {
            get {
                return ResourceManager.GetString("OnlineOffline_LicenseFileGroup", resourceCulture);
            }
        }
        
        public static string OnlineOffline_LicenseIsActive {
            get {
                return ResourceManager.GetString("OnlineOffline_LicenseIsActive", resourceCulture);
            }
        }
        
        public static string OnlineOffline_LicenseNotAppliedMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_LicenseNotAppliedMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_ModifiedInTransitMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_ModifiedInTransitMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_MoveLicenseButton {
            get {
                return ResourceManager.GetString("OnlineOffline_MoveLicenseButton", resourceCulture);
            }
        }
        
        public static string OnlineOffline_MoveLicenseDescription {
            get {
                return ResourceManager.GetString("OnlineOffline_MoveLicenseDescription", resourceCulture);
            }
        }
        
        public static string OnlineOffline_MoveLicenseGroup {
            get {
                return ResourceManager.GetString("OnlineOffline_MoveLicenseGroup", resourceCulture);
            }
        }
        
        public static string OnlineOffline_OfflineDescription {
            get {
                return ResourceManager.GetString("OnlineOffline_OfflineDescription", resourceCulture);
            }
        }
        
        public static string OnlineOffline_OpenLinkCaption {
            get {
                return ResourceManager.GetString("OnlineOffline_OpenLinkCaption", resourceCulture);
            }
        }
        
        public static string OnlineOffline_PingFailedMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_PingFailedMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_RateLimitedMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_RateLimitedMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_SelectFileTitle {
            get {
                return ResourceManager.GetString("OnlineOffline_SelectFileTitle", resourceCulture);
            }
        }
        
        public static string OnlineOffline_SelectLicenseFileMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_SelectLicenseFileMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_SendIdFileMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_SendIdFileMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_SpecifyLicenseFile {
            get {
                return ResourceManager.GetString("OnlineOffline_SpecifyLicenseFile", resourceCulture);
            }
        }
        
        public static string OnlineOffline_SpecifyValidDirectory {
            get {
                return ResourceManager.GetString("OnlineOffline_SpecifyValidDirectory", resourceCulture);
            }
        }
        
        public static string OnlineOffline_SwitchOnlineLicense {
            get {
                return ResourceManager.GetString("OnlineOffline_SwitchOnlineLicense", resourceCulture);
            }
        }
        
        public static string OnlineOffline_TabMoveLicense {
            get {
                return ResourceManager.GetString("OnlineOffline_TabMoveLicense", resourceCulture);
            }
        }
        
        public static string OnlineOffline_TabOffline {
            get {
                return ResourceManager.GetString("OnlineOffline_TabOffline", resourceCulture);
            }
        }
        
        public static string OnlineOffline_TabOnlineActivation {
            get {
                return ResourceManager.GetString("OnlineOffline_TabOnlineActivation", resourceCulture);
            }
        }
        
        public static string OnlineOffline_TcpFailedMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_TcpFailedMessage", resourceCulture);
            }
        }
        
        public static string OnlineOffline_Title {
            get {
                return ResourceManager.GetString("OnlineOffline_Title", resourceCulture);
            }
        }
        
        public static string OnlineOffline_TlsFailedFallback {
            get {
                return ResourceManager.GetString("OnlineOffline_TlsFailedFallback", resourceCulture);
            }
        }
        
        public static string OnlineOffline_TlsFailedPrefix {
            get {
                return ResourceManager.GetString("OnlineOffline_TlsFailedPrefix", resourceCulture);
            }
        }
        
        public static string OnlineOffline_TryAgainDashboardMessage {
            get {
                return ResourceManager.GetString("OnlineOffline_TryAgainDashboardMessage", resourceCulture);
            }
        }
        
        public static string PbrSettings_AmbientOcclusion {
            get {
                return ResourceManager.GetString("PbrSettings_AmbientOcclusion", resourceCulture);
            }
        }
        
        public static string PbrSettings_BaseColor {
            get {
                return ResourceManager.GetString("PbrSettings_BaseColor", resourceCulture);
            }
        }
        
        public static string PbrSettings_Displacement {
            get {
                return ResourceManager.GetString("PbrSettings_Displacement", resourceCulture);
            }
        }
        
        public static string PbrSettings_EditTemplate {
            get {
                return ResourceManager.GetString("PbrSettings_EditTemplate", resourceCulture);
            }
        }
        
        public static string PbrSettings_Emission {
            get {
                return ResourceManager.GetString("PbrSettings_Emission", resourceCulture);
            }
        }
        
        public static string PbrSettings_Glossiness {
            get {
                return ResourceManager.GetString("PbrSettings_Glossiness", resourceCulture);
            }
        }
    }
}
