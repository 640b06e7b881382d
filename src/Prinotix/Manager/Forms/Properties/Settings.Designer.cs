namespace Prinotix.Manager.Forms.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.14.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection HistoryPaths {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["HistoryPaths"]));
            }
            set {
                this["HistoryPaths"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("465, 440")]
        public global::System.Drawing.Size FormSize {
            get {
                return ((global::System.Drawing.Size)(this["FormSize"]));
            }
            set {
                this["FormSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("220")]
        public int addressFormHeight {
            get {
                return ((int)(this["addressFormHeight"]));
            }
            set {
                this["addressFormHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection AssetHistoryPaths {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["AssetHistoryPaths"]));
            }
            set {
                this["AssetHistoryPaths"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("25")]
        public int MaxHistoryPathCount {
            get {
                return ((int)(this["MaxHistoryPathCount"]));
            }
            set {
                this["MaxHistoryPathCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsMaximized {
            get {
                return ((bool)(this["IsMaximized"]));
            }
            set {
                this["IsMaximized"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PDF file is generated using Project Manager (vendor-site.example)")]
        public string BottomText {
            get {
                return ((string)(this["BottomText"]));
            }
            set {
                this["BottomText"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int Columns {
            get {
                return ((int)(this["Columns"]));
            }
            set {
                this["Columns"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentSearchModels {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentSearchModels"]));
            }
            set {
                this["RecentSearchModels"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentSearchMaterials {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentSearchMaterials"]));
            }
            set {
                this["RecentSearchMaterials"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentSearchTextures {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentSearchTextures"]));
            }
            set {
                this["RecentSearchTextures"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentSearchIES {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentSearchIES"]));
            }
            set {
                this["RecentSearchIES"] = value;
            }
        }
        
        /// <summary>
        /// Use to store manager version.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SettingsVersion {
            get {
                return ((string)(this["SettingsVersion"]));
            }
            set {
                this["SettingsVersion"] = value;
            }
        }
        
        /// <summary>
        /// Store the recent global filter models.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentFilterModels {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentFilterModels"]));
            }
            set {
                this["RecentFilterModels"] = value;
            }
        }
        
        /// <summary>
        /// Store the recent global filter materials.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentFilterMaterials {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentFilterMaterials"]));
            }
            set {
                this["RecentFilterMaterials"] = value;
            }
        }
        
        /// <summary>
        /// Store the recent global filter textures.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentFilterTextures {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentFilterTextures"]));
            }
            set {
                this["RecentFilterTextures"] = value;
            }
        }
        
        /// <summary>
        /// Store the recent global filter ies text items.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentFilterIES {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentFilterIES"]));
            }
            set {
                this["RecentFilterIES"] = value;
            }
        }
    }
}
