/*
 * Keeps the image conversion dialog's options as per-user settings. Each property's getter and
 * setter go through the settings base class's string-keyed indexer. One shared, synchronized
 * instance is reached through Default, so every reader and writer in the process sees the same
 * values. Until a value has been stored, a read returns the default written in the property's
 * DefaultSettingValue attribute, converted from that string to the property's type. The key string
 * inside each accessor must equal the property's name, because the base class looks a setting up
 * by the name of the property that declares it.
 */
namespace Prinotix.Manager.Forms.Convert_Images.Properties
{
    /// <summary>The user settings of the image conversion dialog (user.config).</summary>
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        /// <summary>
        /// Built once, when the type is first used; the wrapper returned by Synchronized makes the
        /// indexer lock, so concurrent reads and writes through this instance do not interleave.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Every caller gets this same instance, so a value set through one reference is seen
        /// through all others; values reach the user's configuration file only when Save is called
        /// on it.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// User scope keeps a separate value for each Windows user and allows writing at run time;
        /// the default text "True" is converted to a bool when the value is first read with nothing
        /// stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AllowConvert {
            get {
                // The indexer returns object, so the stored value is unboxed here; a value of
                // another type would throw InvalidCastException rather than fall back to the
                // default.
                return ((bool)(this["AllowConvert"]));
            }
            set {
                // The indexer raises SettingChanging, which can cancel the change, and then
                // PropertyChanged, so bound controls update before anything is saved.
                this["AllowConvert"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowPrefix {
            get {
                return ((bool)(this["AllowPrefix"]));
            }
            set {
                this["AllowPrefix"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowResize {
            get {
                return ((bool)(this["AllowResize"]));
            }
            set {
                this["AllowResize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowStretch {
            get {
                return ((bool)(this["AllowStretch"]));
            }
            set {
                this["AllowStretch"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowSuffix {
            get {
                return ((bool)(this["AllowSuffix"]));
            }
            set {
                this["AllowSuffix"] = value;
            }
        }

        /// <summary>
        /// A Color default is given as a name; the settings infrastructure converts the text
        /// "White" to that named color on the first read.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Drawing.Color AlphaBackColor {
            get {
                return ((global::System.Drawing.Color)(this["AlphaBackColor"]));
            }
            set {
                this["AlphaBackColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ChangeGamma {
            get {
                return ((bool)(this["ChangeGamma"]));
            }
            set {
                this["ChangeGamma"] = value;
            }
        }

        /// <summary>
        /// Kept as a string rather than an enum, so no conversion checks it against a fixed set of
        /// names; a first read gives "AutoRename".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AutoRename")]
        public string Collision {
            get {
                return ((string)(this["Collision"]));
            }
            set {
                this["Collision"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ConvertToGreyscale {
            get {
                return ((bool)(this["ConvertToGreyscale"]));
            }
            set {
                this["ConvertToGreyscale"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DeleteOriginal {
            get {
                return ((bool)(this["DeleteOriginal"]));
            }
            set {
                this["DeleteOriginal"] = value;
            }
        }

        /// <summary>
        /// Defaults to true, while DeleteOriginal defaults to false; the two are stored separately,
        /// and neither setter changes the other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DeleteOriginalToRecycle {
            get {
                return ((bool)(this["DeleteOriginalToRecycle"]));
            }
            set {
                this["DeleteOriginalToRecycle"] = value;
            }
        }

        /// <summary>
        /// This setting and PngCompression, TiffCompression and TgaRle are stored as plain names or
        /// flags, with no check in this class that a name is one an encoder accepts.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("EXR_DEFAULT")]
        public string ExrCompression {
            get {
                return ((string)(this["ExrCompression"]));
            }
            set {
                this["ExrCompression"] = value;
            }
        }

        /// <summary>
        /// Declared as a decimal rather than a double, so the default text "2.2" is held exactly
        /// and reads back as 2.2m instead of a binary approximation.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2.2")]
        public decimal Gamma {
            get {
                return ((decimal)(this["Gamma"]));
            }
            set {
                this["Gamma"] = value;
            }
        }

        /// <summary>
        /// Stored as a decimal with a default of 90; nothing in this class limits it to a range, so
        /// any bound has to come from the code that sets it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("90")]
        public decimal JpegQuality {
            get {
                return ((decimal)(this["JpegQuality"]));
            }
            set {
                this["JpegQuality"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool KeepIccProfile {
            get {
                return ((bool)(this["KeepIccProfile"]));
            }
            set {
                this["KeepIccProfile"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MakeTX {
            get {
                return ((string)(this["MakeTX"]));
            }
            set {
                this["MakeTX"] = value;
            }
        }

        /// <summary>
        /// ModeHeight, ModeLongest, ModeShortest, ModeSizeHeight, ModeSizeWidth and ModeWidth each
        /// default to 1024 and are stored separately, so changing one of them leaves the others at
        /// whatever the user last set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024")]
        public int ModeHeight {
            get {
                return ((int)(this["ModeHeight"]));
            }
            set {
                this["ModeHeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024")]
        public int ModeLongest {
            get {
                return ((int)(this["ModeLongest"]));
            }
            set {
                this["ModeLongest"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int ModePercent {
            get {
                return ((int)(this["ModePercent"]));
            }
            set {
                this["ModePercent"] = value;
            }
        }

        /// <summary>
        /// Text rather than an enum, defaulting to "Longest"; the setter accepts any string, so a
        /// name that matches no mode is stored as given.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Longest")]
        public string ModePrevSettings {
            get {
                return ((string)(this["ModePrevSettings"]));
            }
            set {
                this["ModePrevSettings"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024")]
        public int ModeShortest {
            get {
                return ((int)(this["ModeShortest"]));
            }
            set {
                this["ModeShortest"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024")]
        public int ModeSizeHeight {
            get {
                return ((int)(this["ModeSizeHeight"]));
            }
            set {
                this["ModeSizeHeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024")]
        public int ModeSizeWidth {
            get {
                return ((int)(this["ModeSizeWidth"]));
            }
            set {
                this["ModeSizeWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024")]
        public int ModeWidth {
            get {
                return ((int)(this["ModeWidth"]));
            }
            set {
                this["ModeWidth"] = value;
            }
        }

        /// <summary>
        /// Defaults to "JPG"; the compression options for each format are kept next to it with
        /// their own defaults, whichever format is chosen.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("JPG")]
        public string OutFormat {
            get {
                return ((string)(this["OutFormat"]));
            }
            set {
                this["OutFormat"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OutputPathSelected {
            get {
                return ((string)(this["OutputPathSelected"]));
            }
            set {
                this["OutputPathSelected"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PNG_Z_DEFAULT_COMPRESSION")]
        public string PngCompression {
            get {
                return ((string)(this["PngCompression"]));
            }
            set {
                this["PngCompression"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Prefix {
            get {
                return ((string)(this["Prefix"]));
            }
            set {
                this["Prefix"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PreserveAlpha {
            get {
                return ((bool)(this["PreserveAlpha"]));
            }
            set {
                this["PreserveAlpha"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FILTER_BICUBIC")]
        public string Resample {
            get {
                return ((string)(this["Resample"]));
            }
            set {
                this["Resample"] = value;
            }
        }

        /// <summary>
        /// Defaults to "_converted" while AllowSuffix defaults to false; the two are independent
        /// settings, so this text keeps its value whether or not the switch is on.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("_converted")]
        public string Suffix {
            get {
                return ((string)(this["Suffix"]));
            }
            set {
                this["Suffix"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TgaRle {
            get {
                return ((bool)(this["TgaRle"]));
            }
            set {
                this["TgaRle"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TIFF_LZW")]
        public string TiffCompression {
            get {
                return ((string)(this["TiffCompression"]));
            }
            set {
                this["TiffCompression"] = value;
            }
        }

        /// <summary>
        /// Like every property here, it is read and written only through the indexer, so a new
        /// setting needs its own property, a key equal to the property name, a scope attribute and
        /// a default attribute.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool WriteLog {
            get {
                return ((bool)(this["WriteLog"]));
            }
            set {
                this["WriteLog"] = value;
            }
        }
    }
}
