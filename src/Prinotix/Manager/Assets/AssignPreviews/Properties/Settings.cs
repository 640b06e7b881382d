/*
 * Holds the user-scoped options of the preview assignment dialogs on top of
 * ApplicationSettingsBase, which keeps the values per user and reads them back from user.config.
 * Every property is a typed view of the base indexer: the getter casts the stored object to the
 * property type, and the setter writes it back under the same string key. The key in each indexer
 * call must equal the property name, because the base class finds its settings by the property
 * names, so a mismatch fails only at run time. Defaults come from the DefaultSettingValue
 * attributes, with string collections given as serialized XML string arrays. The shared Default
 * instance is the one object the class itself creates.
 */
namespace Prinotix.Manager.Assets.AssignPreviews.Properties
{
    /// <summary>The user settings of the preview assignment dialogs (user.config).</summary>
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        /// <summary>
        /// Created once when the type is first used. Synchronized wraps the settings object so that
        /// reads and writes from several threads are serialized through one lock.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Returns the same synchronized instance on every call, so a value set through one caller
        /// is seen by all others in the process.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Unlike the collections further down, this one has no DefaultSettingValue attribute, so
        /// the getter can return null rather than an empty collection until a value has been set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection CustomDirectories {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["CustomDirectories"]));
            }
            set {
                this["CustomDirectories"] = value;
            }
        }

        /// <summary>
        /// Kept apart from CustomDirectories under its own key. The two are separate stored lists,
        /// and writing one does not change the other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection CustomDirectoriesAll {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["CustomDirectoriesAll"]));
            }
            set {
                this["CustomDirectoriesAll"] = value;
            }
        }

        /// <summary>
        /// Has no default attribute, so the same null case as CustomDirectories applies here. The
        /// getter casts directly, so a stored value of another type throws InvalidCastException
        /// instead of returning null.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection CustomThumbnailExtensions {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["CustomThumbnailExtensions"]));
            }
            set {
                this["CustomThumbnailExtensions"] = value;
            }
        }

        /// <summary>
        /// Also has no default value. Each access casts to StringCollection, and the collection
        /// that comes back is the one held by the settings object, so changes made to it are seen
        /// by later reads.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection KnownExtensionsModels {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["KnownExtensionsModels"]));
            }
            set {
                this["KnownExtensionsModels"] = value;
            }
        }

        /// <summary>
        /// The default is an empty serialized array, so a fresh profile gets a collection with no
        /// masks rather than null.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection PreviewSorting {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["PreviewSorting"]));
            }
            set {
                this["PreviewSorting"] = value;
            }
        }

        /// <summary>
        /// The default XML deserializes to a collection with one entry. For example, the single
        /// string element gives a StringCollection whose Count is 1 and whose item 0 is ".max".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><string>.max</string></ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection ProcessExtensionsModels {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ProcessExtensionsModels"]));
            }
            set {
                this["ProcessExtensionsModels"] = value;
            }
        }

        /// <summary>
        /// The default holds nine extensions, each written with a leading dot. Compare them with
        /// values that include the dot, such as the result of Path.GetExtension, not bare names
        /// like "jpg".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><string>.jpg</string><string>.jpeg</string><string>.png</string><string>.tif</string><string>.tiff</string><string>.tga</string><string>.bmp</string><string>.exr</string><string>.hdr</string></ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection ProcessExtensionsTextures {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ProcessExtensionsTextures"]));
            }
            set {
                this["ProcessExtensionsTextures"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><string>.ies</string></ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection ProcessExtensionsIES {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ProcessExtensionsIES"]));
            }
            set {
                this["ProcessExtensionsIES"] = value;
            }
        }

        /// <summary>
        /// The default holds eight extensions. Unlike ProcessExtensionsTextures, it adds .gif and
        /// leaves out .exr and .hdr, so the two lists are kept apart and are not derived from each
        /// other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><string>.jpg</string><string>.jpeg</string><string>.png</string><string>.bmp</string><string>.gif</string><string>.tif</string><string>.tiff</string><string>.tga</string></ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection ThumbnailExtensions {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ThumbnailExtensions"]));
            }
            set {
                this["ThumbnailExtensions"] = value;
            }
        }

        /// <summary>
        /// An integer stored through the indexer. The getter unboxes it with a direct int cast, so
        /// a stored value of any other type throws instead of being converted.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DirectoryFilter {
            get {
                return ((int)(this["DirectoryFilter"]));
            }
            set {
                this["DirectoryFilter"] = value;
            }
        }

        /// <summary>
        /// The attribute text "3" is converted to an int by the settings provider when no user
        /// value exists yet. After that, the value saved for the user is used in its place.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int SearchDirs {
            get {
                return ((int)(this["SearchDirs"]));
            }
            set {
                this["SearchDirs"] = value;
            }
        }

        /// <summary>
        /// Its default matches ParentDirectoryLevel below, but the two are stored under separate
        /// keys and change on their own.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int SubDirectoriesLevel {
            get {
                return ((int)(this["SubDirectoriesLevel"]));
            }
            set {
                this["SubDirectoriesLevel"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ParentDirectoryLevel {
            get {
                return ((int)(this["ParentDirectoryLevel"]));
            }
            set {
                this["ParentDirectoryLevel"] = value;
            }
        }

        /// <summary>
        /// The key is spelled exactly like the property name. Renaming the property without
        /// changing the literal makes the getter fail at run time, and renaming both means values
        /// already saved under the old name are no longer read.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("150")]
        public int SmartComparsion {
            get {
                return ((int)(this["SmartComparsion"]));
            }
            set {
                this["SmartComparsion"] = value;
            }
        }

        /// <summary>
        /// The three IncludeSubdirectories flags share the default True but are read and written
        /// apart, one for each kind of asset list.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IncludeSubdirectoriesModels {
            get {
                return ((bool)(this["IncludeSubdirectoriesModels"]));
            }
            set {
                this["IncludeSubdirectoriesModels"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IncludeSubdirectoriesTextures {
            get {
                return ((bool)(this["IncludeSubdirectoriesTextures"]));
            }
            set {
                this["IncludeSubdirectoriesTextures"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IncludeSubdirectoriesIES {
            get {
                return ((bool)(this["IncludeSubdirectoriesIES"]));
            }
            set {
                this["IncludeSubdirectoriesIES"] = value;
            }
        }

        /// <summary>
        /// The lower-case name is also the stored key, so it has to stay as it is for user.config
        /// values saved under it to keep loading.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool checkBoxFilterDirs {
            get {
                return ((bool)(this["checkBoxFilterDirs"]));
            }
            set {
                this["checkBoxFilterDirs"] = value;
            }
        }

        /// <summary>
        /// One of four fallback flags. Only this one and FallbackPreferMaskFolders start as True,
        /// while FallbackSharedProduct and FallbackPdfCatalog start as False.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FallbackFreeImages {
            get {
                return ((bool)(this["FallbackFreeImages"]));
            }
            set {
                this["FallbackFreeImages"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FallbackSharedProduct {
            get {
                return ((bool)(this["FallbackSharedProduct"]));
            }
            set {
                this["FallbackSharedProduct"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FallbackPreferMaskFolders {
            get {
                return ((bool)(this["FallbackPreferMaskFolders"]));
            }
            set {
                this["FallbackPreferMaskFolders"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FallbackPdfCatalog {
            get {
                return ((bool)(this["FallbackPdfCatalog"]));
            }
            set {
                this["FallbackPdfCatalog"] = value;
            }
        }

        /// <summary>
        /// The value is a single string of masks, each wrapped in angle brackets and using * as a
        /// wildcard, followed by trailing text after the last bracket. Any splitting into separate
        /// masks is done by whoever reads it, not here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<*preview*><*thumb*>FileName")]
        public string textBoxFilterDirs {
            get {
                return ((string)(this["textBoxFilterDirs"]));
            }
            set {
                this["textBoxFilterDirs"] = value;
            }
        }

        /// <summary>
        /// Uses the same bracketed mask format as textBoxFilterDirs, but its default lists five
        /// masks.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<*preview*><*thumb*><*render*><*image*><*img*>")]
        public string FallbackFolderMask {
            get {
                return ((string)(this["FallbackFolderMask"]));
            }
            set {
                this["FallbackFolderMask"] = value;
            }
        }

        /// <summary>
        /// Stored as a plain string under its own key. It is read and written in the same way as
        /// SuffixSeparators and SuffixSmart, and none of them is checked here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Suffix {
            get {
                return ((string)(this["Suffix"]));
            }
            set {
                this["Suffix"] = value;
            }
        }

        /// <summary>
        /// Kept as a string rather than an enum type, so whatever text is stored comes back as it
        /// is and is not checked against a fixed set of names.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Smart")]
        public string SuffixEnum {
            get {
                return ((string)(this["SuffixEnum"]));
            }
            set {
                this["SuffixEnum"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SuffixSeparators {
            get {
                return ((string)(this["SuffixSeparators"]));
            }
            set {
                this["SuffixSeparators"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SuffixSmart {
            get {
                return ((string)(this["SuffixSmart"]));
            }
            set {
                this["SuffixSmart"] = value;
            }
        }

        /// <summary>
        /// Also kept as a string, with "Similar" as the text it starts with. Like SuffixEnum, it is
        /// stored and returned without any check on its value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Similar")]
        public string FuzzyDifference {
            get {
                return ((string)(this["FuzzyDifference"]));
            }
            set {
                this["FuzzyDifference"] = value;
            }
        }
    }
}
