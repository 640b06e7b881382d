namespace Prinotix.Manager.Forms.Properties
{
    /// <summary>The renamers' settings: file and asset modes, window size, renderer formats, translation.</summary>
    public sealed partial class Settings
    {
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection FindAutocomplete {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["FindAutocomplete"])); }
            set { this["FindAutocomplete"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection ReplaceAutocomplete {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ReplaceAutocomplete"])); }
            set { this["ReplaceAutocomplete"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[N][E]")]
        public string FileMask {
            get { return ((string)(this["FileMask"])); }
            set { this["FileMask"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int CounterStart {
            get { return ((int)(this["CounterStart"])); }
            set { this["CounterStart"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int CounterStep {
            get { return ((int)(this["CounterStep"])); }
            set { this["CounterStep"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int CounterDigits {
            get { return ((int)(this["CounterDigits"])); }
            set { this["CounterDigits"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IgnoreCase {
            get { return ((bool)(this["IgnoreCase"])); }
            set { this["IgnoreCase"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Regex {
            get { return ((bool)(this["Regex"])); }
            set { this["Regex"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IgnorePaths {
            get { return ((bool)(this["IgnorePaths"])); }
            set { this["IgnorePaths"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IgnoreExtensions {
            get { return ((bool)(this["IgnoreExtensions"])); }
            set { this["IgnoreExtensions"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ReplaceDiacritic {
            get { return ((bool)(this["ReplaceDiacritic"])); }
            set { this["ReplaceDiacritic"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CyrillictoLatin {
            get { return ((bool)(this["CyrillictoLatin"])); }
            set { this["CyrillictoLatin"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RenameOnHdd {
            get { return ((bool)(this["RenameOnHdd"])); }
            set { this["RenameOnHdd"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FileNameCase {
            get { return ((int)(this["FileNameCase"])); }
            set { this["FileNameCase"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection AssetFindAutocomplete {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["AssetFindAutocomplete"])); }
            set { this["AssetFindAutocomplete"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection AssetReplaceAutocomplete {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["AssetReplaceAutocomplete"])); }
            set { this["AssetReplaceAutocomplete"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[N][E]")]
        public string AssetFileMask {
            get { return ((string)(this["AssetFileMask"])); }
            set { this["AssetFileMask"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int AssetCounterStart {
            get { return ((int)(this["AssetCounterStart"])); }
            set { this["AssetCounterStart"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int AssetCounterStep {
            get { return ((int)(this["AssetCounterStep"])); }
            set { this["AssetCounterStep"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int AssetCounterDigits {
            get { return ((int)(this["AssetCounterDigits"])); }
            set { this["AssetCounterDigits"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AssetIgnoreCase {
            get { return ((bool)(this["AssetIgnoreCase"])); }
            set { this["AssetIgnoreCase"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AssetRegex {
            get { return ((bool)(this["AssetRegex"])); }
            set { this["AssetRegex"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AssetIgnorePaths {
            get { return ((bool)(this["AssetIgnorePaths"])); }
            set { this["AssetIgnorePaths"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AssetIgnoreExtensions {
            get { return ((bool)(this["AssetIgnoreExtensions"])); }
            set { this["AssetIgnoreExtensions"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AssetReplaceDiacritic {
            get { return ((bool)(this["AssetReplaceDiacritic"])); }
            set { this["AssetReplaceDiacritic"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AssetCyrillictoLatin {
            get { return ((bool)(this["AssetCyrillictoLatin"])); }
            set { this["AssetCyrillictoLatin"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AssetRenameOnHdd {
            get { return ((bool)(this["AssetRenameOnHdd"])); }
            set { this["AssetRenameOnHdd"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AssetFileNameCase {
            get { return ((int)(this["AssetFileNameCase"])); }
            set { this["AssetFileNameCase"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("900, 600")]
        public global::System.Drawing.Size RenamerFormSize {
            get { return ((global::System.Drawing.Size)(this["RenamerFormSize"])); }
            set { this["RenamerFormSize"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RendererFormats {
            get { return ((string)(this["RendererFormats"])); }
            set { this["RendererFormats"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TranslateFrom {
            get { return ((string)(this["TranslateFrom"])); }
            set { this["TranslateFrom"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TranslateTo {
            get { return ((string)(this["TranslateTo"])); }
            set { this["TranslateTo"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TranslateKeepNumbers {
            get { return ((bool)(this["TranslateKeepNumbers"])); }
            set { this["TranslateKeepNumbers"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TranslateKeepRenderer {
            get { return ((bool)(this["TranslateKeepRenderer"])); }
            set { this["TranslateKeepRenderer"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TranslateSplitCamel {
            get { return ((bool)(this["TranslateSplitCamel"])); }
            set { this["TranslateSplitCamel"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TranslateCase {
            get { return ((int)(this["TranslateCase"])); }
            set { this["TranslateCase"] = value; }
        }

        // The AI name mode's parts, case, source and mask (the defaults are the reset's).
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AiNameStyle {
            get { return ((bool)(this["AiNameStyle"])); }
            set { this["AiNameStyle"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AiNameColor {
            get { return ((bool)(this["AiNameColor"])); }
            set { this["AiNameColor"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AiNameMaterial {
            get { return ((bool)(this["AiNameMaterial"])); }
            set { this["AiNameMaterial"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int AiNameCase {
            get { return ((int)(this["AiNameCase"])); }
            set { this["AiNameCase"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AiNameSmart {
            get { return ((bool)(this["AiNameSmart"])); }
            set { this["AiNameSmart"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AiNameSource {
            get { return ((int)(this["AiNameSource"])); }
            set { this["AiNameSource"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AiNameMask {
            get { return ((string)(this["AiNameMask"])); }
            set { this["AiNameMask"] = value; }
        }
    }
}
