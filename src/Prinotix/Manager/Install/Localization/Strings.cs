/*
 * Maps each installer text to a typed property that asks one shared ResourceManager for the
 * resource with the same key, in the language held by Culture. LocalizationManager.Apply sets
 * Culture together with the thread's UI culture. Every property reads its resource again on each
 * access, so a text read after a language change comes in the new language, while a text already
 * put on a control keeps the old one until it is read again. The manager is built on first use.
 * Each lookup falls back from the given culture to its parent language and then to the neutral
 * resources embedded in this assembly.
 */
using System.Globalization;
using System.Resources;

namespace Prinotix.Manager.Install.Localization
{
    /// <summary>
    /// The installer's texts (Strings.resx beside this file), in the language
    /// <see cref="LocalizationManager"/> applies.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Backing store for ResourceManager; it stays null until the first text is read.
        /// </summary>
        private static ResourceManager resourceMan;

        /// <summary>
        /// Built on first use. The base name must equal the manifest name of the embedded Strings
        /// resources, which is the namespace followed by the file name. If the resx is moved or
        /// renamed and this string is not changed, reading any property throws
        /// MissingManifestResourceException, because no neutral resources can be found.
        /// </summary>
        internal static ResourceManager ResourceManager
            => resourceMan ??= new ResourceManager("Prinotix.Manager.Install.Localization.Strings", typeof(Strings).Assembly);

        /// <summary>
        /// The culture passed to every lookup; while it is null, ResourceManager uses the thread's
        /// CurrentUICulture instead. With fr-CA, for example, a lookup tries fr-CA, then fr, then
        /// the neutral resources. Supported holds only en-US, so a non-English culture set here
        /// ends at the neutral texts unless satellite resources exist for it.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each property passes its own name as the key. Keys are matched case-sensitively, so if a
        /// key is renamed in the resx and the string here is not, the property returns null rather
        /// than throwing. The text is returned exactly as stored, and the caller fills any
        /// placeholders in it.
        /// </summary>
        internal static string AI_Caption => ResourceManager.GetString("AI_Caption", Culture);
        internal static string AI_DownloadCancelled => ResourceManager.GetString("AI_DownloadCancelled", Culture);
        internal static string AI_DownloadFailed => ResourceManager.GetString("AI_DownloadFailed", Culture);
        internal static string AI_DownloadRateLimited => ResourceManager.GetString("AI_DownloadRateLimited", Culture);
        internal static string AI_InstallFailed => ResourceManager.GetString("AI_InstallFailed", Culture);
        /// <summary>
        /// The AI_Language keys are separate entries from the plain AI_ ones with the same endings.
        /// For example, AI_DownloadFailed and AI_LanguageDownloadFailed can hold different wording,
        /// and each must be present in the resx, or its property returns null.
        /// </summary>
        internal static string AI_LanguageDownloadCancelled => ResourceManager.GetString("AI_LanguageDownloadCancelled", Culture);
        internal static string AI_LanguageDownloadFailed => ResourceManager.GetString("AI_LanguageDownloadFailed", Culture);
        internal static string AI_LanguageDownloadRateLimited => ResourceManager.GetString("AI_LanguageDownloadRateLimited", Culture);
        internal static string AI_LanguageInstallFailed => ResourceManager.GetString("AI_LanguageInstallFailed", Culture);
        internal static string Cancel_Caption => ResourceManager.GetString("Cancel_Caption", Culture);
        internal static string Cancel_Message => ResourceManager.GetString("Cancel_Message", Culture);
        /// <summary>
        /// Keys are grouped by the prefix before the underscore. A text read from more than one
        /// place keeps a single key, so an edit to its resx entry reaches every reader of the
        /// property.
        /// </summary>
        internal static string Common_Back => ResourceManager.GetString("Common_Back", Culture);
        internal static string Common_Cancel => ResourceManager.GetString("Common_Cancel", Culture);
        internal static string Common_Close => ResourceManager.GetString("Common_Close", Culture);
        internal static string Common_Error => ResourceManager.GetString("Common_Error", Culture);
        internal static string Common_Help => ResourceManager.GetString("Common_Help", Culture);
        internal static string Common_Next => ResourceManager.GetString("Common_Next", Culture);
        internal static string Common_Setup => ResourceManager.GetString("Common_Setup", Culture);
        internal static string Common_Wait => ResourceManager.GetString("Common_Wait", Culture);
        /// <summary>
        /// The Demo_ keys are distinct from the Final_Demo ones, so renaming or removing one set
        /// leaves the other untouched.
        /// </summary>
        internal static string Demo_AccessSiteError => ResourceManager.GetString("Demo_AccessSiteError", Culture);
        internal static string Demo_DownloadError => ResourceManager.GetString("Demo_DownloadError", Culture);
        internal static string Demo_InstallCaption => ResourceManager.GetString("Demo_InstallCaption", Culture);
        internal static string Demo_UnzipError => ResourceManager.GetString("Demo_UnzipError", Culture);
        /// <summary>
        /// The Final_ keys form the largest group. Pairs whose names end in Caption and Message or
        /// Confirm share a stem, as Final_RestartRequiredCaption does with
        /// Final_RestartRequiredMessage. Both halves must be translated for a prompt to read in one
        /// language, because a half missing from a satellite falls back to the neutral text alone.
        /// </summary>
        internal static string Final_AIGroup => ResourceManager.GetString("Final_AIGroup", Culture);
        internal static string Final_AIModelMissingCaption => ResourceManager.GetString("Final_AIModelMissingCaption", Culture);
        internal static string Final_AIModelMissingMessage => ResourceManager.GetString("Final_AIModelMissingMessage", Culture);
        internal static string Final_AIStart => ResourceManager.GetString("Final_AIStart", Culture);
        internal static string Final_AITextModelMissingCaption => ResourceManager.GetString("Final_AITextModelMissingCaption", Culture);
        internal static string Final_AITextModelMissingMessage => ResourceManager.GetString("Final_AITextModelMissingMessage", Culture);
        /// <summary>
        /// The properties are sorted by key in ordinal order, with upper-case letters before
        /// lower-case ones. That is why Final_AITextModelMissingCaption comes before
        /// Final_AccessDenied. Keeping this order makes the property for a resx key easy to find.
        /// </summary>
        internal static string Final_AccessDenied => ResourceManager.GetString("Final_AccessDenied", Culture);
        internal static string Final_AccessDeniedCaption => ResourceManager.GetString("Final_AccessDeniedCaption", Culture);
        internal static string Final_CancelDownloadCaption => ResourceManager.GetString("Final_CancelDownloadCaption", Culture);
        internal static string Final_CancelDownloadConfirm => ResourceManager.GetString("Final_CancelDownloadConfirm", Culture);
        internal static string Final_ChangePathCaption => ResourceManager.GetString("Final_ChangePathCaption", Culture);
        internal static string Final_ChangePathConfirm => ResourceManager.GetString("Final_ChangePathConfirm", Culture);
        internal static string Final_DemoGroup => ResourceManager.GetString("Final_DemoGroup", Culture);
        internal static string Final_DemoPathTip => ResourceManager.GetString("Final_DemoPathTip", Culture);
        internal static string Final_DownloadAI => ResourceManager.GetString("Final_DownloadAI", Culture);
        internal static string Final_DownloadAIProgress => ResourceManager.GetString("Final_DownloadAIProgress", Culture);
        internal static string Final_DownloadAITextProgress => ResourceManager.GetString("Final_DownloadAITextProgress", Culture);
        internal static string Final_DownloadDemoModels => ResourceManager.GetString("Final_DownloadDemoModels", Culture);
        internal static string Final_DownloadRetrying => ResourceManager.GetString("Final_DownloadRetrying", Culture);
        internal static string Final_DownloadTranslateProgress => ResourceManager.GetString("Final_DownloadTranslateProgress", Culture);
        internal static string Final_InstallAI => ResourceManager.GetString("Final_InstallAI", Culture);
        internal static string Final_InstallCompleteCaption => ResourceManager.GetString("Final_InstallCompleteCaption", Culture);
        internal static string Final_InstallDemo => ResourceManager.GetString("Final_InstallDemo", Culture);
        internal static string Final_InstallDemoTip => ResourceManager.GetString("Final_InstallDemoTip", Culture);
        internal static string Final_InstallFailedMessage => ResourceManager.GetString("Final_InstallFailedMessage", Culture);
        internal static string Final_InstallSuccess => ResourceManager.GetString("Final_InstallSuccess", Culture);
        internal static string Final_InstalledForUser => ResourceManager.GetString("Final_InstalledForUser", Culture);
        internal static string Final_InvalidDemoPath => ResourceManager.GetString("Final_InvalidDemoPath", Culture);
        internal static string Final_InvalidPathCaption => ResourceManager.GetString("Final_InvalidPathCaption", Culture);
        internal static string Final_InvalidPathNetwork => ResourceManager.GetString("Final_InvalidPathNetwork", Culture);
        internal static string Final_MaxRunningCaption => ResourceManager.GetString("Final_MaxRunningCaption", Culture);
        internal static string Final_MaxRunningMessage => ResourceManager.GetString("Final_MaxRunningMessage", Culture);
        internal static string Final_RestartFailedCaption => ResourceManager.GetString("Final_RestartFailedCaption", Culture);
        internal static string Final_RestartFailedMessage => ResourceManager.GetString("Final_RestartFailedMessage", Culture);
        internal static string Final_RestartRequiredCaption => ResourceManager.GetString("Final_RestartRequiredCaption", Culture);
        internal static string Final_RestartRequiredMessage => ResourceManager.GetString("Final_RestartRequiredMessage", Culture);
        internal static string Final_SelectFolderTitle => ResourceManager.GetString("Final_SelectFolderTitle", Culture);
        internal static string Final_SetAIPathTitle => ResourceManager.GetString("Final_SetAIPathTitle", Culture);
        internal static string Final_TranslateLangMulti => ResourceManager.GetString("Final_TranslateLangMulti", Culture);
        internal static string Final_TranslateLanguagesLabel => ResourceManager.GetString("Final_TranslateLanguagesLabel", Culture);
        internal static string Final_TranslateModelMissingCaption => ResourceManager.GetString("Final_TranslateModelMissingCaption", Culture);
        internal static string Final_TranslateModelMissingMessage => ResourceManager.GetString("Final_TranslateModelMissingMessage", Culture);
        internal static string Final_UninstallAICaption => ResourceManager.GetString("Final_UninstallAICaption", Culture);
        internal static string Final_UninstallAIConfirm => ResourceManager.GetString("Final_UninstallAIConfirm", Culture);
        internal static string Final_UninstallDemoCaption => ResourceManager.GetString("Final_UninstallDemoCaption", Culture);
        internal static string Final_UninstallDemoConfirm => ResourceManager.GetString("Final_UninstallDemoConfirm", Culture);
        internal static string Final_VCRuntimeMissingCaption => ResourceManager.GetString("Final_VCRuntimeMissingCaption", Culture);
        internal static string Final_VCRuntimeOutdatedMessage => ResourceManager.GetString("Final_VCRuntimeOutdatedMessage", Culture);
        /// <summary>
        /// When Culture names a language whose satellite lacks a key, only that key falls back to
        /// the neutral text and the others stay translated, so one screen can mix two languages.
        /// </summary>
        internal static string Language_Label => ResourceManager.GetString("Language_Label", Culture);
        internal static string License_Accept => ResourceManager.GetString("License_Accept", Culture);
        internal static string License_LoadError => ResourceManager.GetString("License_LoadError", Culture);
        internal static string License_Title => ResourceManager.GetString("License_Title", Culture);
        internal static string MaxVer_GroupBox => ResourceManager.GetString("MaxVer_GroupBox", Culture);
        internal static string MaxVer_Title => ResourceManager.GetString("MaxVer_Title", Culture);
        internal static string Plugin_AutoRelinkMaterials => ResourceManager.GetString("Plugin_AutoRelinkMaterials", Culture);
        internal static string Plugin_AutoRelinkModels => ResourceManager.GetString("Plugin_AutoRelinkModels", Culture);
        internal static string Plugin_AutoRelinkTip => ResourceManager.GetString("Plugin_AutoRelinkTip", Culture);
        internal static string Plugin_CheckUpdates => ResourceManager.GetString("Plugin_CheckUpdates", Culture);
        internal static string Plugin_InstallMenu => ResourceManager.GetString("Plugin_InstallMenu", Culture);
        internal static string Plugin_Installing => ResourceManager.GetString("Plugin_Installing", Culture);
        internal static string Plugin_Override => ResourceManager.GetString("Plugin_Override", Culture);
        internal static string Plugin_UseDeleteKey => ResourceManager.GetString("Plugin_UseDeleteKey", Culture);
        /// <summary>
        /// The Start_ texts close the list. A new key goes into its ordinal place among the
        /// properties and needs an entry of exactly the same name in Strings.resx.
        /// </summary>
        internal static string Start_Installing => ResourceManager.GetString("Start_Installing", Culture);
        internal static string Start_Thanks => ResourceManager.GetString("Start_Thanks", Culture);
        internal static string Start_VisitSite => ResourceManager.GetString("Start_VisitSite", Culture);
    }
}
