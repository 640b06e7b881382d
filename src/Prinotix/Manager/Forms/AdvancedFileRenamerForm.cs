using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Forms.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using Prinotix.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;
    using Prinotix.Manager.Forms.Properties;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    public sealed partial class AdvancedFileRenamerForm : FormAdvancedFileRenamerBase
    {
        private readonly Prinotix.Product.Plugin _plugin;
        private readonly bool _folders;

        public AdvancedFileRenamerForm() : this(Array.Empty<string>(), Prinotix.Product.Plugin.None) { }

        public AdvancedFileRenamerForm(string[] files, Prinotix.Product.Plugin plugin)
            : this((files ?? Array.Empty<string>()).Select(file => new RenameItem(file))
                .ToArray(), plugin)
        { }

        public AdvancedFileRenamerForm(IReadOnlyList<RenameItem> items, Prinotix.Product.Plugin plugin, bool modelTokens = false)
            : base(items)
        {
            _plugin = plugin;
            // Any folder among the items switches the whole dialog into folder mode. Options are
            // then stored in a local text file and not in application settings, and immediate
            // apply is turned off.
            _folders = items != null && items.Any(item => item != null && item.IsFolder);
            // Set before InitializeComponent and InitListView, so code that runs during
            // construction already sees the final value.
            AllowModelTokens = modelTokens;
            InitializeComponent();
            Text = _folders ? Resources.Renamer_TitleFolder : Resources.Renamer_TitleFile;
            InitListView();

            // Subscribed last, so the handler cannot fire while the form is still being built.
            OnUpdateNewFileName += AdvancedFileRenamerForm_OnUpdateNewFileName;
        }

        private static string FolderSettingsPath
        {
            get
            {
                // One file per Windows user under local application data. Its directory is created
                // only when the file is written.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotix", "data", "folder_rename_settings.txt");
            }
        }

        private static System.Collections.Generic.Dictionary<string, string> ReadFolderSettings()
        {
            // Keys are case-sensitive, so "find" and "Find" are different entries.
            var result = new System.Collections.Generic.Dictionary<string, string>(StringComparer.Ordinal);
            try
            {
                if (!File.Exists(FolderSettingsPath))
                {
                    return result;
                }

                // Each line is "key=escaped value". The split is at the first '=', and the
                // escaping keeps any '=' or line break in a value from breaking the format.
                foreach (var line in File.ReadAllLines(FolderSettingsPath))
                {
                    var index = line.IndexOf('=');
                    // A line with no '=' (index -1) or an empty key (index 0) is skipped. A
                    // repeated key keeps its last value.
                    if (index > 0)
                    {
                        result[line.Substring(0, index)] = Uri.UnescapeDataString(line.Substring(index + 1));
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is UriFormatException)
            {
                Logging.Instance.Error(ex, "Folder rename settings were not read");
            }

            return result;
        }

        private static void WriteFolderSettings(System.Collections.Generic.Dictionary<string, string> values)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FolderSettingsPath));
                // A null value is written as empty, so a null read back from a control never
                // produces the text "null".
                File.WriteAllLines(FolderSettingsPath, values.Select(pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value ?? string.Empty)));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Logging.Instance.Error(ex, "Folder rename settings were not saved");
            }
        }

        private static string GetText(System.Collections.Generic.Dictionary<string, string> values, string key, string fallback)
        {
            return values.TryGetValue(key, out string value) ? value : fallback;
        }

        private static bool GetFlag(System.Collections.Generic.Dictionary<string, string> values, string key, bool fallback)
        {
            // A value that is missing or does not parse falls back. bool.TryParse accepts "True"
            // and "false" regardless of case.
            return values.TryGetValue(key, out string value) && bool.TryParse(value, out bool result)
                ? result
                : fallback;
        }

        /// <summary>
        /// Clamped to the control's range because assigning an out-of-range Value to a
        /// NumericUpDown throws. For example, a stored 500 with Maximum 100 loads as 100.
        /// </summary>
        private static decimal GetNumber(System.Collections.Generic.Dictionary<string, string> values, string key, decimal fallback, System.Windows.Forms.NumericUpDown box)
        {
            // Parsed with the current culture, which is the same culture ToString used when
            // saving.
            decimal value = values.TryGetValue(key, out string text) && decimal.TryParse(text, out decimal parsed)
                ? parsed
                : fallback;
            return Math.Min(box.Maximum, Math.Max(box.Minimum, value));
        }

        private void LoadFolderSettings()
        {
            var values = ReadFolderSettings();
            textBoxFind.Text = GetText(values, "Find", string.Empty);
            textBoxReplace.Text = GetText(values, "Replace", string.Empty);
            textBoxFileMask.Text = GetText(values, "FileMask", "[N]");
            numericUpDownCounter.Value = GetNumber(values, "CounterStart", 1, numericUpDownCounter);
            numericUpDownStep.Value = GetNumber(values, "CounterStep", 1, numericUpDownStep);
            numericUpDownDigits.Value = GetNumber(values, "CounterDigits", 2, numericUpDownDigits);
            checkBoxIgnoreCase.Checked = GetFlag(values, "IgnoreCase", true);
            checkBoxRegEx.Checked = GetFlag(values, "Regex", false);
            // Path, extension and disk options are forced on in folder mode and are not read from
            // the file. Init disables the path and disk boxes for the same reason.
            checkBoxIgnorePath.Checked = true;
            checkBoxIgnoreExtensions.Checked = true;
            checkBoxReplaceDiacritic.Checked = GetFlag(values, "ReplaceDiacritic", false);
            checkBoxCyrillictoLatin.Checked = GetFlag(values, "CyrillictoLatin", false);
            checkBoxRenameOnHdd.Checked = true;
            // A non-numeric or out-of-range index falls back to 0, because setting SelectedIndex
            // outside the item range throws.
            int parsedCase = int.TryParse(GetText(values, "FileNameCase", "0"), out int value) ? value : 0;
            comboBoxUpper.SelectedIndex = parsedCase >= 0 && parsedCase < comboBoxUpper.Items.Count ? parsedCase : 0;
            // Runs after the base options are set, and reads from the same dictionary.
            LoadFolderAiSettings(values);
        }

        private void SaveFolderSettings()
        {
            var values = new System.Collections.Generic.Dictionary<string, string>
            {
                ["Find"] = textBoxFind.Text,
                ["Replace"] = textBoxReplace.Text,
                ["FileMask"] = textBoxFileMask.Text,
                ["CounterStart"] = numericUpDownCounter.Value.ToString(),
                ["CounterStep"] = numericUpDownStep.Value.ToString(),
                ["CounterDigits"] = numericUpDownDigits.Value.ToString(),
                ["IgnoreCase"] = checkBoxIgnoreCase.Checked.ToString(),
                ["Regex"] = checkBoxRegEx.Checked.ToString(),
                ["ReplaceDiacritic"] = checkBoxReplaceDiacritic.Checked.ToString(),
                ["CyrillictoLatin"] = checkBoxCyrillictoLatin.Checked.ToString(),
                ["FileNameCase"] = comboBoxUpper.SelectedIndex.ToString()
            };
            // These entries are merged last, so they overwrite a base entry with the same key.
            foreach (var pair in SaveFolderAiSettings())
            {
                values[pair.Key] = pair.Value;
            }
            WriteFolderSettings(values);
        }

        protected override void ResetRenameSettings()
        {
            if (!_folders)
            {
                base.ResetRenameSettings();
                return;
            }
            try
            {
                // File.Delete does not throw when the file is absent. Reloading afterwards puts
                // every control back to its default.
                File.Delete(FolderSettingsPath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Logging.Instance.Error(ex, "Folder rename settings were not reset");
            }
            LoadFolderSettings();
        }

        protected override void LoadSettings()
        {
            if (_folders)
            {
                LoadFolderSettings();
                return;
            }
            // An empty StringCollection setting can load as null, so one is created before it is
            // used to fill the autocomplete list.
            if (Settings.Default.FindAutocomplete == null)
            {
                Settings.Default.FindAutocomplete = new System.Collections.Specialized.StringCollection();
            }

            FillTextBoxAutoComplete(textBoxFind, Settings.Default.FindAutocomplete);

            if (Settings.Default.ReplaceAutocomplete == null)
            {
                Settings.Default.ReplaceAutocomplete = new System.Collections.Specialized.StringCollection();
            }

            FillTextBoxAutoComplete(textBoxReplace, Settings.Default.ReplaceAutocomplete);

            textBoxFileMask.Text = Settings.Default.FileMask;
            numericUpDownCounter.Value = Settings.Default.CounterStart;
            numericUpDownStep.Value = Settings.Default.CounterStep;
            numericUpDownDigits.Value = Settings.Default.CounterDigits;
            checkBoxIgnoreCase.Checked = Settings.Default.IgnoreCase;
            checkBoxRegEx.Checked = Settings.Default.Regex;
            checkBoxIgnorePath.Checked = Settings.Default.IgnorePaths;
            checkBoxIgnoreExtensions.Checked = Settings.Default.IgnoreExtensions;
            checkBoxReplaceDiacritic.Checked = Settings.Default.ReplaceDiacritic;
            checkBoxCyrillictoLatin.Checked = Settings.Default.CyrillictoLatin;
            checkBoxRenameOnHdd.Checked = Settings.Default.RenameOnHdd;
            // Taken as stored. A value outside the combo box range throws here.
            comboBoxUpper.SelectedIndex = Settings.Default.FileNameCase;
        }

        protected override void SaveSettings()
        {
            if (_folders)
            {
                SaveFolderSettings();
                return;
            }
            FillAutoComplete(textBoxFind, Settings.Default.FindAutocomplete);
            FillAutoComplete(textBoxReplace, Settings.Default.ReplaceAutocomplete);

            Settings.Default.FileMask = textBoxFileMask.Text;
            // The casts drop any fraction. The integer settings cannot hold the decimal values of
            // the controls.
            Settings.Default.CounterStart = (int)numericUpDownCounter.Value;
            Settings.Default.CounterStep = (int)numericUpDownStep.Value;
            Settings.Default.CounterDigits = (int)numericUpDownDigits.Value;
            Settings.Default.ReplaceDiacritic = checkBoxReplaceDiacritic.Checked;
            Settings.Default.CyrillictoLatin = checkBoxCyrillictoLatin.Checked;
            Settings.Default.IgnoreCase = checkBoxIgnoreCase.Checked;
            Settings.Default.Regex = checkBoxRegEx.Checked;
            Settings.Default.IgnorePaths = checkBoxIgnorePath.Checked;
            Settings.Default.IgnoreExtensions = checkBoxIgnoreExtensions.Checked;
            Settings.Default.RenameOnHdd = checkBoxRenameOnHdd.Checked;
            Settings.Default.FileNameCase = comboBoxUpper.SelectedIndex;
        }

        private void AdvancedFileRenamerForm_OnUpdateNewFileName(object sender, EventArgs e)
        {
            // Any change to a new name turns off the path button again.
            buttonPath.Enabled = false;
        }

        protected override void Init()
        {
            // Does nothing during preloading. Once loading has started, it also does nothing while
            // a fill is still running and rows already exist, which stops refreshes from nesting.
            if (IsPreLoading)
            {
                return;
            }

            if (IsLoading && assetListView.Items.Count > 0)
            {
                return;
            }

            IsLoading = true;

            // The list is cleared and refilled in one batch. Items are collected first and then
            // added with a single AddRange.
            assetListView.BeginUpdateRefresh();

            assetListView.Items.Clear();

            var list = new List<ShellListItem>();

            ShellListItem item;

            foreach (var listItem in usedFiles)
            {
                item = new ShellListItem(listItem.ResolvedFile)
                {
                    HideStatusBorder = _folders
                };

                if (IsIgnorePath)
                {
                    item.Text = AssetPath.GetFileName(listItem.ResolvedFile);
                }
                else
                {
                    item.Text = listItem.ResolvedFile;
                }
                item.SubItems.Add(item.Text);
                // The directory column is filled only when paths are hidden from the name column.
                // IsIgnorePath is always true here, so it is always filled.
                if (IsIgnorePath)
                {
                    item.SubItems.Add(AssetPath.GetDirectoryName(listItem.ResolvedFile));

                }
                // The tag holds the full path even when the text shows only the file name.
                item.Tag = listItem.ResolvedFile;
                list.Add(item);
            }

            assetListView.Items.AddRange(list.ToArray());

            if (assetListView.SmallImageList != null)
            {
                // The image width is shrunk to 1 pixel and the list is then detached, so no icon
                // space is kept before the names.
                assetListView.SmallImageList.ImageSize = new System.Drawing.Size(1,
                assetListView.SmallImageList.ImageSize.Height);
                assetListView.SmallImageList = null;
            }

            assetListView.EndUpdateRefresh(false);

            checkBoxIgnorePath.Enabled = false;
            checkBoxIgnorePath.Checked = true;

            checkBoxRenameOnHdd.Enabled = false;
            checkBoxRenameOnHdd.Checked = true;

            buttonPath.Enabled = false;

            IsLoading = false;
        }

        protected override void InitListView()
        {
            // Built here instead of in the designer because the list view needs the plugin passed
            // to the constructor. Only three of the four columns are added; the status column is
            // created and set up but never placed in the list.
            assetListView = new ShellListView(_plugin);

            columnHeaderOldName = new ListViewColumn(assetListView);
            columnHeaderNewName = new ListViewColumn(assetListView);
            columnHeaderStatus = new ListViewColumn(assetListView);
            columnHeaderPath = new ListViewColumn(assetListView);
            // 
            // columnHeaderOldName
            // 
            columnHeaderOldName.ColumnType = ListColumnType.CONTROL;
            columnHeaderOldName.Text = Resources.Renamer_ColumnOldName;
            columnHeaderOldName.Width = 143;
            // 
            // columnHeaderNewName
            // 
            columnHeaderNewName.ColumnType = ListColumnType.CONTROL;
            columnHeaderNewName.Text = Resources.Renamer_ColumnNewName;
            columnHeaderNewName.Width = 182;
            // 
            // columnHeaderStatus
            // 
            columnHeaderStatus.ColumnType = ListColumnType.STATUS;
            columnHeaderStatus.DisplayIndex = 2;
            columnHeaderStatus.Text = Resources.Renamer_ColumnStatus;
            columnHeaderStatus.Width = 103;
            // 
            // columnHeaderPath
            // 
            columnHeaderPath.ColumnType = ListColumnType.PATH;
            columnHeaderPath.Text = Resources.Renamer_ColumnPath;
            columnHeaderPath.Width = 308;
            // 
            // assetListView
            // 
            assetListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeaderOldName,
            columnHeaderNewName,
            columnHeaderPath});
            assetListView.Dock = System.Windows.Forms.DockStyle.Fill;
            assetListView.FullRowSelect = true;
            assetListView.AllowDrop = false;
            assetListView.SelectByKeyBoard = true;
            assetListView.HideSelection = false;
            assetListView.UseCompatibleStateImageBehavior = false;
            assetListView.GridLines = true;
            assetListView.Location = new System.Drawing.Point(0, 119);
            assetListView.Name = "listView1";
            assetListView.Size = new System.Drawing.Size(761, 194);
            assetListView.TabIndex = 2;
            assetListView.UseCompatibleStateImageBehavior = false;
            assetListView.View = ListViewType.Detail;
            assetListView.VirtualMode = true;
            // In folder mode the text set in Init is used as given.
            assetListView.ManualItemText = _folders;

            panelListView.Controls.Add(assetListView);
        }

        /// <summary>
        /// Fixed by the constructor argument and false by default.
        /// </summary>
        protected override bool AllowModelTokens { get; }
        protected override bool NamesHaveExtension => !_folders;
        /// <summary>
        /// Names always carry a directory, even though the list shows it in a separate column.
        /// </summary>
        protected override bool NamesHaveDirectory => true;
        public override bool SupportsImmediateApply => !_folders;

        protected override void ApplyRenamedPaths(IReadOnlyList<NameMapping> mappings)
        {
            // Stored paths are updated first, because Init rebuilds every row from usedFiles.
            UpdateUsedPaths(mappings);
            Init();
        }

        protected override bool IsIgnorePath
        {
            get
            {
                return true;
            }
        }
    }
}
