using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Localization;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    using TextBoxFilter = Prinotix.Forms.TextBoxFilter;

    /// <summary>
    /// The main window's navigation bar: the Open menu, the address box of the shown folder and the
    /// search strip, whose text and options start the main window's search.
    /// </summary>
    public sealed class ExplorerNavigation : UserControl
    {
        private readonly PluginContext _properties;
        private readonly SearchToolStrip _searchStrip;
        private readonly ToolStripEx _openStrip;
        private readonly ToolStripButton _back = new ToolStripButton(Resources.ExplorerNavigation_Back) { Enabled = false };
        private readonly ToolStripButton _forward = new ToolStripButton(Resources.ExplorerNavigation_Forward) { Enabled = false };
        private MainFormBase _mainForm;

        public ExplorerNavigation(PluginContext properties)
        {
            _properties = properties;
            AddressComboBox = new AddressComboBox { Dock = DockStyle.Fill, Name = "AddressComboBox" };
            _searchStrip = new SearchToolStrip { Dock = DockStyle.Right, GripStyle = ToolStripGripStyle.Hidden, Name = "SearchToolStrip" };
            OpenFileDropDown = new ToolStripSplitButton(Resources.ExplorerNavigation_OpenFileCaption) { Name = "OpenFileDropDown" };
            _openStrip = new ToolStripEx { Dock = DockStyle.Left, GripStyle = ToolStripGripStyle.Hidden, AutoSize = true };
            _openStrip.Items.AddRange(new ToolStripItem[] { _back, _forward, OpenFileDropDown });
            _back.Click += (sender, e) => NavigateHistory(back: true);
            _forward.Click += (sender, e) => NavigateHistory(back: false);

            var openItem = new ToolStripMenuItem(Resources.ExplorerNavigation_OpenFileCaption) { ShortcutKeys = Keys.Control | Keys.O };
            openItem.Click += OpenItem_Click;
            OpenFileDropDown.DropDownItems.Add(openItem);

            Controls.Add(AddressComboBox);
            Controls.Add(_openStrip);
            Controls.Add(_searchStrip);
            // The bar is as tall as the taller of the address box and the search strip, plus 4
            // pixels.
            Height = Math.Max(AddressComboBox.Height, _searchStrip.Height) + 4;
            _searchStrip.SizeChanged += (sender, e) => SearchStripWidthChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler SearchStripWidthChanged;

        public AddressComboBox AddressComboBox { get; }

        public ToolStripSplitButton OpenFileDropDown { get; }

        /// <summary>Checked while a search started from the box shows its results.</summary>
        public ToolStripSplitButtonEx SearchButton => _searchStrip.SearchButton;

        public TextBoxFilter TextBoxSearch => _searchStrip.TextBoxSearch;

        /// <summary>The path the address box shows.</summary>
        public string BreadcrumbPath
        {
            get => AddressComboBox.Text;
            set => AddressComboBox.Text = value ?? string.Empty;
        }

        /// <summary>Whether the address box shows its folder tree.</summary>
        public bool ExplorerPathExpanded { get; set; }

        /// <summary>Hooks the search strip to the window: Enter or the search button searches, the options set the search flags.</summary>
        public void SetMainForm(MainFormBase mainForm)
        {
            // Only the first non-null window is taken, so a second call cannot hook the search
            // handlers twice.
            if (_mainForm != null || mainForm == null)
                return;

            _mainForm = mainForm;
            SearchButton.ButtonClick += (sender, e) => StartSearch();
            TextBoxSearch.KeyDown += TextBoxSearch_KeyDown;
            // With interactive search on, every edit searches; Enter and the button search as
            // well.
            TextBoxSearch.TextChanged += (sender, e) =>
            {
                if (_properties.Config.Preferences.InteractiveSearch)
                    StartSearch();
            };

            SearchFlags flags = _properties.Config.Preferences.SearchFlag;
            // Only drop-down items whose Tag is a SearchFlags value take part; the others are left
            // alone.
            foreach (ToolStripMenuItem item in SearchButton.DropDownItems.OfType<ToolStripMenuItem>().Where(item => item.Tag is SearchFlags))
            {
                var flag = (SearchFlags)item.Tag;
                // A flag of several bits checks only when all of them are set, because of the
                // masking. The check is set before the handler below is added, so it does not
                // write the preference back.
                item.Checked = (flags & flag) == flag;
                item.CheckedChanged += (sender, e) =>
                {
                    // Each item changes only its own bits of the saved flags.
                    if (item.Checked)
                        _properties.Config.Preferences.SearchFlag |= flag;
                    else
                        _properties.Config.Preferences.SearchFlag &= ~flag;
                };
            }

            if (mainForm.ExplorerFilesList != null)
                mainForm.ExplorerFilesList.NavigationComplete += (sender, e) => UpdateHistoryButtons();

            // As with the flag items, the box is checked before its handler is added, so loading
            // it saves nothing.
            _searchStrip.InteractiveSearch.Checked = _properties.Config.Preferences.InteractiveSearch;
            _searchStrip.InteractiveSearch.CheckedChanged += (sender, e) =>
                _properties.Config.Preferences.InteractiveSearch = _searchStrip.InteractiveSearch.Checked;
            UpdateSearchPlaceholder();
        }

        /// <summary>Back and Forward are offered while the tab's history has a folder that way.</summary>
        private void UpdateHistoryButtons()
        {
            History history = _mainForm?.CurrentCategoryInfo?.History;
            // Only the nearest entry each way matters. With no window, tab or history both stay
            // null and the buttons turn off.
            History.PathInfo? back = history?.Back.Count > 0 ? history.Back[0] : null;
            History.PathInfo? forward = history?.Forward.Count > 0 ? history.Forward[0] : null;
            _back.Enabled = back.HasValue;
            _back.ToolTipText = back.HasValue ? string.Format(Resources.ExplorerNavigation_BackToFormat, back.Value.ShellPath) : null;
            _forward.Enabled = forward.HasValue;
            _forward.ToolTipText = forward.HasValue ? string.Format(Resources.ExplorerNavigation_ForwardToFormat, forward.Value.ShellPath) : null;
        }

        /// <summary>Shows the folder before (or after) the current one in the tab's history.</summary>
        private void NavigateHistory(bool back)
        {
            History history = _mainForm?.CurrentCategoryInfo?.History;
            var steps = back ? history?.Back : history?.Forward;
            // When there is no window, steps is null, so this returns before _mainForm is used.
            if (steps == null || steps.Count == 0 || _mainForm.ExplorerFilesList == null)
                return;

            history.HistoryNavigate(_mainForm.ExplorerFilesList, steps[0], back);
            // The buttons are refreshed here as well as on NavigationComplete.
            UpdateHistoryButtons();
        }

        /// <summary>The box names what it searches: the shown category.</summary>
        public void UpdateSearchPlaceholder()
        {
            // Before the window has its category trees (its handle), the box names no category.
            AssetCategory? category = _mainForm?.CategoryInfoDictionary == null ? null : _mainForm.CurrentTreeView?.Type;
            // For example, "Search" and a category description give "Search" followed by that
            // description.
            TextBoxSearch.Placeholder = category == null
                ? Resources.Common_Search
                : $"{Resources.Common_Search} {category.Value.GetLocalizedDescription()}";
        }

        /// <summary>Keeps the newest entries first, each once, at most <paramref name="maxItems"/>, and saves them.</summary>
        internal static void UpdateStringCollection(StringCollection collection, List<string> items, int maxItems)
        {
            if (collection == null || items == null)
                return;

            // The first entry in each case-insensitive group wins, so items must list the newest
            // first; blank entries are dropped. For example ["a", "A", " ", "b"] with maxItems 1
            // gives ["a"]. A maxItems of zero or less keeps nothing.
            List<string> kept = items.Where(item => !string.IsNullOrWhiteSpace(item))
                .Distinct(StringComparer.OrdinalIgnoreCase).Take(maxItems).ToList();
            collection.Clear();
            collection.AddRange(kept.ToArray());
            // Settings are saved on every call, even when the list did not change.
            Prinotix.Manager.Forms.Properties.Settings.Default.Save();
        }

        private void StartSearch()
        {
            _mainForm?.StartSearch(TextBoxSearch.Text);
        }

        private void TextBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;

            // SuppressKeyPress keeps the Enter character from reaching the text box.
            e.Handled = e.SuppressKeyPress = true;
            StartSearch();
        }

        /// <summary>Opens the selected files in their programs; with none selected it says so.</summary>
        private void OpenItem_Click(object sender, EventArgs e)
        {
            // A missing file list counts as nothing selected.
            if (_mainForm?.ExplorerFilesList == null || _mainForm.ExplorerFilesList.SelectedIndices.Count == 0)
            {
                MessageBox.Show(this, Resources.ExplorerNavigation_SelectFilesToOpenMessage, Resources.ExplorerNavigation_SelectFilesCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // When no command is registered under that name, the click does nothing.
            CommandManager.GetCommand(_properties.Plugin, CommandNames.ShellOpenFileItem)?.Execute();
        }
    }
}
