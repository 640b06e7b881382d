/*
 * Four settings dialogs built on MetroForm or CustomMenuForm, each filling its controls from a
 * settings object in its constructor. The sort and PBR dialogs write back only when closed with
 * OK, while CustomizeInterfaceForm changes its Shortcuts list as boxes are ticked, whatever the
 * dialog's result. SortAssetsForm maps asset kinds to collect folders in an editable grid and, in
 * its full form, also shows the model and material sorting switches; SortAssetsFormSimple reuses
 * it with those switches hidden. PbrTexturesSettingsForm edits one PBRSettings object read from
 * the settings folder and saves it on OK.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms;
using Prinotix.Manager.Commands;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Forms
{
    using Resources = Prinotix.Manager.Localization.Properties.Resources;

    /// <summary>
    /// The collect folders by kind of asset: each row sends one kind (e.g. "&lt;proxies&gt;") into one
    /// folder; a row is used while ticked. The full dialog also switches sorting on for models and
    /// materials.
    /// </summary>
    public class SortAssetsForm : MetroForm
    {
        private readonly RelinkSettings _settings;
        /// <summary>
        /// AllowUserToAddRows leaves a trailing new row for entering another kind; Apply skips that
        /// row.
        /// </summary>
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = true, RowHeadersVisible = false };
        private readonly System.Windows.Forms.CheckBox _models = new System.Windows.Forms.CheckBox { Dock = DockStyle.Top, AutoSize = true };
        private readonly System.Windows.Forms.CheckBox _materials = new System.Windows.Forms.CheckBox { Dock = DockStyle.Top, AutoSize = true };

        public SortAssetsForm(RelinkSettings settings) : this(settings, true)
        {
        }

        /// <summary>
        /// kinds decides whether the model and material check boxes are shown and, through Apply,
        /// whether their settings are written.
        /// </summary>
        protected SortAssetsForm(RelinkSettings settings, bool kinds)
        {
            _settings = settings;
            Text = Resources.SortAssets_ColumnDirectory;
            _grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = string.Empty, Width = 30 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = Resources.SortAssets_ColumnAssetType, Width = 160 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = Resources.SortAssets_ColumnDirectory, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
            // With no saved rows the defaults are shown; they become saved settings only when the
            // dialog closes with OK.
            foreach (KeyValuePair<RelinkSettings.SortData, bool> sort in settings.SortSettings ?? settings.GetSortSettingsDefault())
                _grid.Rows.Add(sort.Value, sort.Key.AssetType, sort.Key.Directory);
            _models.Text = Resources.SortAssets_Models3D;
            _models.Checked = settings.EnableSortModels;
            _materials.Text = Resources.SortAssets_Materials;
            _materials.Checked = settings.EnableSortMaterials;
            _models.Visible = _materials.Visible = kinds;
            RenameAssetFileForm.AddFields(this, _models, _materials);
            Controls.Add(_grid);
            // Docking works from the back of the z-order, so bringing the filling grid to the
            // front makes it take only the space the top-docked fields leave.
            _grid.BringToFront();
            Height = 360;
            // Closing any other way, including with the window's close box, leaves the settings
            // untouched.
            FormClosing += (sender, e) =>
            {
                if (DialogResult == DialogResult.OK)
                    Apply();
            };
        }

        private void Apply()
        {
            var sorts = new Prinotix.Generic.SerializableDictionary<RelinkSettings.SortData, bool>();
            foreach (DataGridViewRow row in _grid.Rows.Cast<DataGridViewRow>().Where(row => !row.IsNewRow))
            {
                var data = new RelinkSettings.SortData { AssetType = row.Cells[1].Value as string, Directory = row.Cells[2].Value as string };
                // Rows with a blank kind are dropped, and a row whose SortData is already a key is
                // also dropped, so the first one wins; the directory may be empty. An unticked or
                // never-set check cell counts as false.
                if (!string.IsNullOrWhiteSpace(data.AssetType) && !sorts.ContainsKey(data))
                    sorts.Add(data, row.Cells[0].Value is true);
            }
            _settings.SortSettings = sorts;
            // SortAssetsFormSimple hides these boxes, so it leaves both sorting flags as they
            // were.
            if (_models.Visible)
            {
                _settings.EnableSortModels = _models.Checked;
                _settings.EnableSortMaterials = _materials.Checked;
            }
        }
    }

    /// <summary>The collect folders of bitmaps: the rows alone.</summary>
    public class SortAssetsFormSimple : SortAssetsForm
    {
        public SortAssetsFormSimple(RelinkSettings settings) : base(settings, false)
        {
        }
    }

    /// <summary>
    /// The name parts that tell a PBR texture's channel (base colour, roughness, normal …), kept in
    /// the settings folder; the page opened first is the physically based set (0) or the single
    /// texture set (1).
    /// </summary>
    public class PbrTexturesSettingsForm : MetroForm
    {
        public const string SettingsFile = "PbrTextures.xml";

        public PbrTexturesSettingsForm(string settingsPath, int page, Plugin plugin)
        {
            // A null settingsPath leaves only the bare file name to read.
            PBRSettings settings = PBRSettings.ReadSettings(Path.Combine(settingsPath ?? string.Empty, SettingsFile));
            Text = Resources.PbrSettings_Title;
            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(new TabPage(Resources.PbrSettings_TabPhysicallyBased));
            tabs.TabPages.Add(new TabPage(Resources.PbrSettings_TabSingleTexture));
            // Both pages edit the same settings object; the page argument only decides which grid
            // is shown first.
            tabs.TabPages[0].Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = settings, ToolbarVisible = false });
            tabs.TabPages[1].Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = settings, ToolbarVisible = false });
            // An index outside the two pages, e.g. 2 or -1, opens page 0.
            tabs.SelectedIndex = page >= 0 && page < tabs.TabCount ? page : 0;
            var reset = new System.Windows.Forms.Button { Text = Resources.PbrSettings_Reset, Dock = DockStyle.Top };
            reset.Click += (sender, e) =>
            {
                if (MessageBox.Show(this, Resources.PbrSettings_ResetConfirmMessage, Text, MessageBoxButtons.OKCancel) != DialogResult.OK)
                    return;
                settings.Reset();
                // The grids are refreshed because they do not see a reset made on the object
                // outside them.
                foreach (TabPage tab in tabs.TabPages)
                    ((PropertyGrid)tab.Controls[0]).Refresh();
            };
            RenameAssetFileForm.AddFields(this, reset);
            Controls.Add(tabs);
            tabs.BringToFront();
            Height = 480;
            // Reset changes the object at once, but only an OK close saves it; otherwise the file
            // stays as it was read.
            FormClosing += (sender, e) =>
            {
                if (DialogResult == DialogResult.OK)
                    settings.Save();
            };
        }
    }

    /// <summary>
    /// The main window's customize dialog: the user's scripts and their places (the menu dialog),
    /// with the command shortcuts that may be changed: each is allowed while ticked. The callers
    /// apply the list when the dialog has closed.
    /// </summary>
    public class CustomizeInterfaceForm : CustomMenuForm
    {
        public CustomizeInterfaceForm(UserCustomizeInterface customizeInterface, AssetCategory currentCategory, List<Prinotix.Configuration.Shortcut> shortcuts)
            : base(customizeInterface, currentCategory)
        {
            // A null list becomes an empty one, so callers always get a list back.
            Shortcuts = shortcuts ?? new List<Prinotix.Configuration.Shortcut>();
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            list.Columns.Add(Resources.CustomizeInterface_AllowShortcut, 190);
            list.Columns.Add(Resources.MainForm_HotKeys, 100);
            // Items are added in list order, so an item's index is the index of its shortcut in
            // Shortcuts.
            foreach (var shortcut in Shortcuts)
                list.Items.Add(new ListViewItem(new[] { shortcut.Description ?? shortcut.Name, shortcut.ToString() }) { Checked = shortcut.Enabled });
            list.ItemChecked += (sender, e) =>
            {
                var shortcut = Shortcuts[e.Item.Index];
                shortcut.Enabled = e.Item.Checked;
                // Writing the element back keeps the change whether Shortcut is a struct, in which
                // case shortcut is a copy, or a class.
                Shortcuts[e.Item.Index] = shortcut;
            };
            var group = new Prinotix.Forms.GroupBox { Text = Resources.CustomizeInterface_TabSystemShortcuts, Dock = DockStyle.Right, Width = 320, Padding = new Padding(6) };
            group.Controls.Add(list);
            Controls.Add(group);
            // The client area grows by the group's width, so the right-docked group does not take
            // room from the base dialog's content.
            ClientSize = new System.Drawing.Size(ClientSize.Width + group.Width, ClientSize.Height);
        }

        public List<Prinotix.Configuration.Shortcut> Shortcuts { get; }
    }
}
