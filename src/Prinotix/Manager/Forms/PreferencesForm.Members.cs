using System;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Manager.Forms
{
    /// <summary>The preferences' start, state and events that the other parts of the form use.</summary>
    public sealed partial class PreferencesForm
    {
        /// <summary>Raised when any preferences window has closed.</summary>
        public static event EventHandler AfterPreferencesClose;

        /// <summary>Raised when a preferences window opens, before it reads the settings (windows that hold settings save them).</summary>
        public static event EventHandler BeforePreferencesOpen;

        public event EventHandler DatabaseRestored;

        public event EventHandler<NodeColorsSyncEventArgs> NodeColorsSyncRequested;

        /// <summary>The tags of the controls that one plug-in hides as a group.</summary>
        public enum SettingsGroups
        {
            SubstanceRender
        }

        /// <summary>How the database's paths are converted when the window closes.</summary>
        public enum ConvertPaths
        {
            None,
            Local,
            Network,
            Mapped,
            ByMask,
            ByMaskRegex
        }

        /// <summary>The import menu's entry for a Connecter database file.</summary>
        private enum AdvancedDatabase
        {
            Connecter
        }

        /// <summary>The material preview sizes in the order of the preview combo; index 0 is "disabled".</summary>
        private static readonly int[] MaterialPreviewItemSizes = { 0, 88, 128, 256, 512 };

        private readonly PluginContext _properties;
        private readonly SettingsBase _settings;
        private readonly string _settingsPath;
        private readonly (SQLType sqlType, string connection) _sqlTypeAtStart;
        private bool valChanging;
        private SQLType databaseOptimized;
        private int _lastDatabaseProgress = -1;
        private bool _regexConvertBackupDone;
        private bool _copyNodeTablesRetrying;
        private FolderBrowserDialog _folderBrowserDialog;
        private ToolStripSeparator _importSQLiteSeparator;
        private ToolStripMenuItem _importSQLiteFromFileMenuItem;
        private ToolStripMenuItem _importSQLiteFromInstallationsMenuItem;

        public PreferencesForm(Product.Plugin plugin, string settingsPath, PluginContext properties)
        {
            ParentPlugin = plugin;
            BeforePreferencesOpen?.Invoke(this, EventArgs.Empty);
            _settingsPath = settingsPath;
            _properties = properties;
            _settings = properties.Config.GetSettings();
            _sqlTypeAtStart = GetSqlType();

            InitializeComponent();
            ApplyLocalization();
            SetupDataBaseBackup();

            foreach (Control box in new Control[] { textBoxSqlHost, textBoxSqlPort, textBoxSqlUsername, textBoxSqlPassword })
            {
                box.GotFocus += TextBoxSql_GotFocus;
                box.LostFocus += TextBoxSql_LostFocus;
            }
            FormClosing += PreferencesForm_FormClosing;
            FormClosed += PreferencesForm_FormClosed;
        }

        /// <summary>Days of database cache to clear, as chosen in the clear-cache dialog.</summary>
        public int ClearDatabaseCache { get; private set; }

        private Prinotix.Configuration.Settings SettingsMain => _settings as Prinotix.Configuration.Settings;

        private BatchSettings BatchSettings => _settings as BatchSettings;

        private RelinkSettings RelinkSettings => BatchSettings?.Relink ?? SettingsMain.Relink;

        private FolderBrowserDialog FolderBrowserDialog => _folderBrowserDialog ??= new FolderBrowserDialog();

        private void UpdateColors()
        {
            ColorTheme.SetColor(this, false);
        }

        private void ComboBoxExtractOverwrite_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A temp extract path forces AlwaysOverwrite; only a choice the user can make is kept.
            if (comboBoxExtractOverwrite.Enabled && comboBoxExtractOverwrite.SelectedIndex >= 0)
            {
                _properties.Config.MergeOptions.ExtractArchivePolicy = (ExtractPolicy)comboBoxExtractOverwrite.SelectedIndex;
            }
        }
    }
}
