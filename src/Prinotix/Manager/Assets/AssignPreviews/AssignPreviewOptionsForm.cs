/*
 * Option dialog shown before previews are assigned for one asset category. It lists the given
 * extensions, with descriptions, as check boxes next to a subdirectory toggle, all pre-filled from
 * that category's saved settings. Continue is enabled only while at least one extension is
 * checked. Closing with OK writes the choices back to the same settings and saves them, after
 * which the caller reads IncludeSubdirectories and ProcessExtensions. For models, the full listed
 * set is stored as well, so that extensions appearing later can be told apart from ones the user
 * unchecked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using System.Linq;
using Prinotix.Configuration;
using Prinotix.Manager.Assets.AssignPreviews.Properties;
using System.Configuration;
using System.Collections.Specialized;
using System.Diagnostics;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    using Prinotix.Manager.Assets.AssignPreviews.Properties;
    using Prinotix.Manager.Localization.Properties;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    using AssetFile = Prinotix.IO.AssetFile;
    public partial class AssignPreviewOptionsForm : MetroForm
    {
        /// <summary>
        /// Selects which group of settings is read at construction and written on close.
        /// </summary>
        private readonly AssetCategory _type;

        public AssignPreviewOptionsForm(AssetCategory type, string[] extensions)
        {
            _type = type;
            // Runs before anything else reads settings, so a malformed user config file is handled
            // first.
            CheckSettings();
            InitializeComponent();
            ShowIcon = false;

            ApplyLocalization();

            if (DesignMode)
                return;

            List<string> settingsProcessExtensions;
            var settingsKnownExtensions = new List<string>();

            switch (_type)
            {
                // Models
                case AssetCategory.Models:
                    settingsProcessExtensions = Settings.Default.ProcessExtensionsModels.Cast<string>().ToList();
                    // Only models keep a known-extensions list; for the other categories it stays
                    // empty, which turns off the new-extension rule below.
                    settingsKnownExtensions = Settings.Default.KnownExtensionsModels?.Cast<string>().ToList() ?? settingsKnownExtensions;
                    checkBoxIncludeSubdirectories.Checked = Settings.Default.IncludeSubdirectoriesModels;
                    break;
                // Texures
                case AssetCategory.Textures:
                    settingsProcessExtensions = Settings.Default.ProcessExtensionsTextures.Cast<string>().ToList();
                    checkBoxIncludeSubdirectories.Checked = Settings.Default.IncludeSubdirectoriesTextures;
                    break;
                // IES Profiles
                case AssetCategory.IES:
                    settingsProcessExtensions = Settings.Default.ProcessExtensionsIES.Cast<string>().ToList();
                    checkBoxIncludeSubdirectories.Checked = Settings.Default.IncludeSubdirectoriesIES;
                    break;
                default:
                    // Categories other than these three have no settings and are rejected.
                    throw new ArgumentOutOfRangeException();
            }

            // Remove empty values, in case an empty line somehow breaks through the file allowing.
            settingsProcessExtensions.RemoveAll(string.IsNullOrWhiteSpace);
            settingsKnownExtensions.RemoveAll(string.IsNullOrWhiteSpace);

            foreach (var extension in extensions)
            {
                // Item text is upper-cased, so saved extensions are upper case; the comparisons
                // below ignore case.
                var lItem = new ListViewItem(extension.ToUpperInvariant());
                lItem.SubItems.Add(ItemDescription.GetFileDescription(extension));
                // An item is checked when nothing was saved yet, when it was saved as processed,
                // or when a known list exists and lacks it. Example: known MAX and FBX, processed
                // MAX; for max, fbx and obj the boxes are MAX on, FBX off, and OBJ on as new.
                lItem.Checked = settingsProcessExtensions.Count == 0
                                || settingsProcessExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase)
                                || (settingsKnownExtensions.Count > 0 && !settingsKnownExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase));
                listViewExtensions.Items.Add(lItem);
            }

            listViewExtensions.HeaderStyle = ColumnHeaderStyle.None;
            listViewExtensions.FullRowSelect = true;
            ColorTheme.SetColor(this, false);
            listViewExtensions.ItemChecked += ListView_ItemCheck;
            FormClosing += AssignPreviewOptionsForm_FormClosing;
            Shown += (s, e) => { buttonContinue.Focus(); };
            // ItemChecked fires only on changes, so this call sets the initial button state from
            // the pre-checked items.
            ListView_ItemCheck(listViewExtensions, EventArgs.Empty);
            // Unsubscribed in Dispose.
            Resources.LocaleChanged += Loc_LocaleChanged;
        }

        private void Loc_LocaleChanged(object sender, EventArgs e) => ApplyLocalization();

        /// <summary>
        /// Also runs on every locale change, replacing the designer text.
        /// </summary>
        private void ApplyLocalization()
        {
            Text = Resources.AssignPreviews_OptionsTitle;
            buttonCancel.Text = Resources.Common_Cancel;
            buttonContinue.Text = Resources.Common_Continue;
            label1.Text = Resources.AssignPreviews_ProcessExtensions;
            checkBoxIncludeSubdirectories.Text = Resources.AssignPreviews_ProcessSubdirectories;
        }

        private void ListView_ItemCheck(object sender, EventArgs e) => buttonContinue.Enabled = listViewExtensions.CheckedItems.Count > 0;

        private void AssignPreviewOptionsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only the OK path saves; Cancel or closing the window leaves the settings untouched.
            if (DialogResult == DialogResult.OK)
            {
                switch (_type)
                {
                    case AssetCategory.Models:
                        Settings.Default.IncludeSubdirectoriesModels = IncludeSubdirectories;
                        Settings.Default.ProcessExtensionsModels.Clear();
                        Settings.Default.ProcessExtensionsModels.AddRange(ProcessExtensions);
                        // Unlike the process lists, this setting may be null, so it is created
                        // before being filled.
                        if (Settings.Default.KnownExtensionsModels == null)
                            Settings.Default.KnownExtensionsModels = new StringCollection();
                        Settings.Default.KnownExtensionsModels.Clear();
                        Settings.Default.KnownExtensionsModels.AddRange(AllExtensions);
                        break;
                    case AssetCategory.Textures:
                        Settings.Default.IncludeSubdirectoriesTextures = IncludeSubdirectories;
                        Settings.Default.ProcessExtensionsTextures.Clear();
                        Settings.Default.ProcessExtensionsTextures.AddRange(ProcessExtensions);
                        break;
                    case AssetCategory.IES:
                        Settings.Default.IncludeSubdirectoriesIES = IncludeSubdirectories;
                        Settings.Default.ProcessExtensionsIES.Clear();
                        Settings.Default.ProcessExtensionsIES.AddRange(ProcessExtensions);
                        break;
                }

                Settings.Default.Save();

                // With nothing checked, the caller receives Cancel instead of starting a run with
                // no extensions.
                if (ProcessExtensions.Length < 1)
                    DialogResult = DialogResult.Cancel;
            }
        }

        public bool IncludeSubdirectories => checkBoxIncludeSubdirectories.Checked;

        /// <summary>
        /// Upper-case text of the checked items, in list order.
        /// </summary>
        public string[] ProcessExtensions
        {
            get
            {
                var items = new List<string>();
                foreach (ListViewItem item in listViewExtensions.CheckedItems)
                    items.Add(item.Text);
                return items.ToArray();
            }
        }

        /// <summary>
        /// Every listed extension, checked or not, saved as the known set for models.
        /// </summary>
        private string[] AllExtensions => listViewExtensions.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();

        /// <summary>
        /// Reads settings so that the configuration system loads the user config. If that file is
        /// malformed, ConfigurationErrorsException names it and it is deleted.
        /// </summary>
        private static void CheckSettings()
        {
            try
            {
                var filePath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                var d = Settings.Default.DirectoryFilter;
                if (Settings.Default.ProcessExtensionsModels != null)
                    Trace.Write(string.Empty);
            }
            catch (ConfigurationErrorsException ex)
            {
                if (AssetFile.Exists(ex.Filename))
                    AssetFile.Delete(ex.Filename);
            }
        }

        #region Buttons

        /// <summary>
        /// The designer gives each button a DialogResult, so Close leaves OK or Cancel for the
        /// FormClosing handler to act on.
        /// </summary>
        private void buttonContinue_Click(object sender, EventArgs e) => Close();

        private void buttonCancel_Click(object sender, EventArgs e) => Close();

        #endregion Buttons
    }
}
