using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.TreeViewData;
using VelroRen.Core.Helpers;
namespace Prinotix.Manager.Controls.ToolMenuStrip;

using Resources = Prinotix.Manager.Localization.Properties.Resources;

/// <summary>
/// The folder colour palette of the tree's settings strip: a click on a colour colours the
/// selected folder (and its subfolders when asked), "reset" takes its colour off, "edit" opens the
/// palette's editor; the pin keeps the palette open. Beside the colours, the icons of the chosen icon
/// set: a click gives the selected folders that icon, "reset" their default image; the sets are
/// added and removed here, and where the AI index is available it suggests icons for the selected
/// folders' names and assigns them.
/// </summary>
public sealed class NodeColorsPanel : UserControl
{
    private readonly ColorGridControl _grid = new ColorGridControl { Dock = DockStyle.Fill, DragReorderEnabled = false };
    private readonly CheckBox _toSubfolders = new CheckBox { Dock = DockStyle.Bottom, AutoSize = true };
    private readonly LinkLabel _reset = new LinkLabel { Dock = DockStyle.Bottom, AutoSize = true };
    private readonly LinkLabel _edit = new LinkLabel { Dock = DockStyle.Bottom, AutoSize = true };
    /// <summary>The icon sets' chooser: the sets of the colour database, and "AI suggested" where the AI index is available.</summary>
    internal readonly ComboBox comboBoxIcons = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = nameof(IconsLoader.FontData.Name) };
    private readonly Label _iconsSet = new Label { Dock = DockStyle.Top, AutoSize = true };
    private readonly ImageList _images = new ImageList { ImageSize = new Size(IconSize, IconSize), ColorDepth = ColorDepth.Depth32Bit };
    private readonly ListView _icons = new ListView { Dock = DockStyle.Fill, View = View.SmallIcon, MultiSelect = false, Activation = ItemActivation.OneClick, ShowItemToolTips = true, BackColor = Color.FromArgb(65, 65, 65) };
    private readonly LinkLabel _resetIcons = new LinkLabel { Dock = DockStyle.Bottom, AutoSize = true };
    private readonly LinkLabel _manage = new LinkLabel { Dock = DockStyle.Bottom, AutoSize = true };
    private readonly LinkLabel _autoAssign = new LinkLabel { Dock = DockStyle.Bottom, AutoSize = true };
    private readonly ToolStripMenuItem _addSvg = new ToolStripMenuItem();
    private readonly ToolStripMenuItem _addFont = new ToolStripMenuItem();
    private readonly ToolStripMenuItem _removeSet = new ToolStripMenuItem();
    private readonly ToolTip _toolTip = new ToolTip();
    /// <summary>The chooser's "AI suggested" entry: no set of the database.</summary>
    private readonly IconsLoader.FontData _aiSuggested = new IconsLoader.FontData { ID = -1 };
    private const int IconSize = 24;
    private FolderBase _node;
    private TreeNodesData _nodesData;
    /// <summary>The set whose icons the list shows.</summary>
    private IconsLoader.FontData _shownSet;
    /// <summary>While the chooser is filled, its choice shows nothing.</summary>
    private bool _filling;

    public NodeColorsPanel()
    {
        ButtonPin = new CheckBox { Appearance = Appearance.Button, Size = new Size(20, 20), BackgroundImageLayout = ImageLayout.Zoom };
        ButtonClose = new Button { Text = "×", Size = new Size(20, 20), FlatStyle = FlatStyle.Flat };
        var header = new FlowLayoutPanel { Dock = DockStyle.Top, FlowDirection = FlowDirection.RightToLeft, Height = 24 };
        header.Controls.Add(ButtonClose);
        header.Controls.Add(ButtonPin);
        // The icons stand right of the colours, below the header.
        var icons = new Panel { Dock = DockStyle.Right, Width = 260 };
        _icons.SmallImageList = _images;
        icons.Controls.Add(_icons);
        icons.Controls.Add(_autoAssign);
        icons.Controls.Add(_manage);
        icons.Controls.Add(_resetIcons);
        icons.Controls.Add(comboBoxIcons);
        icons.Controls.Add(_iconsSet);
        _manage.ContextMenuStrip = new ContextMenuStrip();
        _manage.ContextMenuStrip.Items.AddRange(new ToolStripItem[] { _addSvg, _addFont, _removeSet });
        Controls.Add(_grid);
        Controls.Add(_toSubfolders);
        Controls.Add(_reset);
        Controls.Add(_edit);
        Controls.Add(icons);
        Controls.Add(header);
        // A fixed size: a menu that sizes its items to their preferred size (Mono's) keeps the whole palette.
        MinimumSize = MaximumSize = new Size(520, 320);
        Size = MaximumSize;

        // Only a click picks: the grid also makes its first colour current when it is filled or shown.
        ((System.Windows.Forms.DataGridView)_grid.Controls[0]).CellClick += (sender, e) =>
        {
            Color? color = _grid.GetColor();
            if (color.HasValue && _node != null)
                AssignColorClick?.Invoke(this, new AssignColorEventArgs(color.Value, _toSubfolders.Checked));
        };
        _reset.LinkClicked += (sender, e) => AssignColorClick?.Invoke(this, new AssignColorEventArgs(Color.Empty, _toSubfolders.Checked));
        _edit.LinkClicked += (sender, e) => EditColors?.Invoke(this, EventArgs.Empty);
        comboBoxIcons.SelectedIndexChanged += (sender, e) =>
        {
            if (!_filling)
                ShowIcons();
        };
        _icons.ItemActivate += (sender, e) =>
        {
            if (_icons.FocusedItem?.Tag is long iconId && _node != null)
                AssignColorClick?.Invoke(this, new AssignColorEventArgs(iconId));
        };
        _resetIcons.LinkClicked += (sender, e) => AssignColorClick?.Invoke(this, new AssignColorEventArgs(0L));
        _manage.LinkClicked += (sender, e) => _manage.ContextMenuStrip.Show(_manage, new Point(0, _manage.Height));
        _manage.ContextMenuStrip.Opening += (sender, e) => _removeSet.Enabled = comboBoxIcons.SelectedItem is IconsLoader.FontData set && set != _aiSuggested;
        _addSvg.Click += (sender, e) => AddSvg();
        _addFont.Click += (sender, e) => AddFont();
        _removeSet.Click += (sender, e) => RemoveSet();
        _autoAssign.LinkClicked += (sender, e) => AutoAssign();
        UpdatePanel();
    }

    public event EventHandler<AssignColorEventArgs> AssignColorClick;

    public event EventHandler EditColors;

    public CheckBox ButtonPin { get; }

    public Button ButtonClose { get; }

    /// <summary>The default palette: used where the catalogue holds no colours.</summary>
    public static List<ColorGridControl.ColorData> GetPaletteDictionary()
    {
        return new List<ColorGridControl.ColorData>
        {
            new("Red", Color.FromArgb(232, 72, 85)),
            new("Orange", Color.FromArgb(247, 148, 29)),
            new("Yellow", Color.FromArgb(250, 210, 50)),
            new("Green", Color.FromArgb(76, 175, 80)),
            new("Cyan", Color.FromArgb(0, 188, 212)),
            new("Blue", Color.FromArgb(33, 150, 243)),
            new("Purple", Color.FromArgb(156, 39, 176)),
            new("Gray", Color.FromArgb(158, 158, 158))
        };
    }

    public void GeneratePalette(List<ColorGridControl.ColorData> colors)
    {
        _grid.SetColors(colors ?? GetPaletteDictionary(), 4);
    }

    /// <summary>The texts in the window's language, and the icon sets of the database.</summary>
    public void UpdatePanel()
    {
        // The palette keeps the system's background, so its text keeps the system's colour (the themed menu hands it the theme's).
        ForeColor = SystemColors.ControlText;
        _toSubfolders.Text = Resources.NodeColorsPanel_ApplyToSubFolders;
        _reset.Text = Resources.NodeColorsPanel_ResetToDefaultColor;
        _edit.Text = Resources.NodeColorsPanel_EditColorsEllipsis;
        _iconsSet.Text = Resources.NodeColorsPanel_IconsSetColon;
        _resetIcons.Text = Resources.NodeColorsPanel_ResetIconsToDefault;
        _manage.Text = Resources.NodeColorsPanel_ManageIconsSets;
        _addSvg.Text = Resources.NodeColorsPanel_AddSvg;
        _addFont.Text = Resources.NodeColorsPanel_AddFont;
        _removeSet.Text = Resources.NodeColorsPanel_RemoveCurrentSet;
        _autoAssign.Text = Resources.NodeColorsPanel_AutoAssignToSelection;
        _toolTip.SetToolTip(_autoAssign, Resources.NodeColorsPanel_AutoAssignToSelectionTooltip);
        _aiSuggested.Name = Resources.NodeColorsPanel_AiSuggested;
        _autoAssign.Visible = IconAiIndex.IsAvailable;
        FillChooser(0);
    }

    /// <summary>The folder the palette colours; none disables it.</summary>
    public void UpdateNode(FolderBase node)
    {
        _node = node;
        Enabled = node != null;
    }

    public void UpdateNodeData(TreeNodesData nodesData)
    {
        _nodesData = nodesData;
        _shownSet = null;
        // The icons shown belong to the former data's store.
        _icons.Items.Clear();
    }

    /// <summary>The window of the palette's folder: the palette's dialogs belong to it.</summary>
    private IWin32Window DialogOwner => _node?.TreeView?.FindForm();

    /// <summary>The folders selected in the tree of the palette's folder.</summary>
    private List<FolderBase> SelectedFolders() =>
        (_node?.TreeView as TreeViewBase)?.SelectedNodes.OfType<FolderBase>().ToList() ?? new List<FolderBase>();

    /// <summary>Lists the sets, choosing the one of the given id, else the one chosen before, else the first.</summary>
    private void FillChooser(long setId)
    {
        var previous = comboBoxIcons.SelectedItem as IconsLoader.FontData;
        var sets = new List<IconsLoader.FontData>();
        if (IconAiIndex.IsAvailable)
            sets.Add(_aiSuggested);
        sets.AddRange(_nodesData?.ColorProvider?.IconsLoader?.GetFonts(false) ?? new IconsLoader.FontData[0]);
        _filling = true;
        comboBoxIcons.Items.Clear();
        comboBoxIcons.Items.AddRange(sets.ToArray());
        comboBoxIcons.SelectedItem = sets.FirstOrDefault(set => set.ID == setId) ?? sets.FirstOrDefault(set => set.ID == previous?.ID)
                                     ?? sets.FirstOrDefault(set => set != _aiSuggested) ?? sets.FirstOrDefault();
        _filling = false;
        ShowIcons();
    }

    /// <summary>The chosen set's icons; the AI's suggestions are asked again for the folders selected now.</summary>
    private void ShowIcons()
    {
        var set = comboBoxIcons.SelectedItem as IconsLoader.FontData;
        if (set == _shownSet && set != _aiSuggested)
            return;
        _shownSet = set;
        _icons.Items.Clear();
        _images.Images.Clear();
        var provider = _nodesData?.ColorProvider;
        if (set == null || provider == null)
            return;

        var names = new Dictionary<long, string>();
        if (set == _aiSuggested)
        {
            foreach (var id in IconAiIndex.Suggest(provider, SelectedFolders().Select(folder => folder.Text), CancellationToken.None))
                names[id] = null;
        }
        else
        {
            using var table = provider.LoadIcons(set.ID);
            foreach (DataRow row in table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                names[Convert.ToInt64(row["ID"])] = row["Name"] as string;
        }

        var images = provider.IconsLoader.GetImages(names.Keys.ToArray(), IconSize);
        var items = new List<ListViewItem>();
        foreach (var icon in names)
        {
            if (!images.TryGetValue(icon.Key.ToString(), out var image))
                continue;
            _images.Images.Add(icon.Key.ToString(), image);
            // A blank text, not an empty one: Mono lays out items without text one to a row.
            items.Add(new ListViewItem { Text = " ", ImageKey = icon.Key.ToString(), Tag = icon.Key, ToolTipText = icon.Value });
        }
        _icons.Items.AddRange(items.ToArray());
    }

    /// <summary>The chosen .svg files, stored as one set under the name asked.</summary>
    private void AddSvg()
    {
        using var dialog = new OpenFileDialog { Title = Resources.NodeColorsPanel_StoreSvgCaption, Filter = "SVG (*.svg)|*.svg", Multiselect = true };
        if (dialog.ShowDialog(DialogOwner) != DialogResult.OK)
            return;

        var icons = new List<IconsLoader.IconData>();
        foreach (var file in dialog.FileNames)
        {
            try
            {
                var svg = File.ReadAllText(file);
                if (svg.IndexOf("<svg", StringComparison.OrdinalIgnoreCase) >= 0)
                    icons.Add(new IconsLoader.IconData { Name = Path.GetFileNameWithoutExtension(file), Data = svg });
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Proxy.Logging.Instance.Warn($"{file} cannot be read: {ex.Message}");
            }
        }

        if (icons.Count == 0)
        {
            MessageBox.Show(DialogOwner, Resources.NodeColorsPanel_CantAddSvgFilesMessage, Resources.NodeColorsPanel_StoreSvgCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        var folder = Path.GetDirectoryName(dialog.FileNames[0]);
        var name = AskSetName(Path.GetFileName(folder));
        var provider = _nodesData.ColorProvider;
        if (name != null && provider.StoreSvgToDatabase(name, folder, icons))
            SetsChanged(provider.GetFonId(name));
    }

    /// <summary>The chosen font file, stored with its characters as a set, unless the database holds it.</summary>
    private void AddFont()
    {
        using var dialog = new OpenFileDialog { Title = Resources.NodeColorsPanel_StoreFontCaption, Filter = "Fonts (*.ttf;*.otf)|*.ttf;*.otf" };
        if (dialog.ShowDialog(DialogOwner) != DialogResult.OK)
            return;

        var data = File.ReadAllBytes(dialog.FileName);
        var hash = Crypto.GetMD5Hash(data);
        var provider = _nodesData.ColorProvider;
        if (provider.FontExists(hash))
        {
            MessageBox.Show(DialogOwner, Resources.NodeColorsPanel_FontAlreadyInDatabaseMessage, Resources.NodeColorsPanel_StoreFontCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var icons = IconsLoader.ReadFontIcons(data);
        if (icons.Count == 0)
            return;
        var name = AskSetName(Path.GetFileNameWithoutExtension(dialog.FileName));
        if (name != null && provider.StoreFontToDatabase(name, dialog.FileName, data, icons))
        {
            MessageBox.Show(DialogOwner, Resources.NodeColorsPanel_AddFontToDatabaseMessage, Resources.NodeColorsPanel_StoreFontCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            SetsChanged(provider.GetFonId(hash));
        }
    }

    /// <summary>The new set's name, starting from the one given; null when cancelled or blank.</summary>
    private string AskSetName(string name)
    {
        using var naming = new NameForm(name) { Text = Resources.NodeColorsPanel_StoreToDatabase };
        return naming.ShowDialog(DialogOwner) == DialogResult.OK && !string.IsNullOrWhiteSpace(naming.ReturnName) ? naming.ReturnName.Trim() : null;
    }

    /// <summary>The chosen set and its icons leave the database, once the user agrees.</summary>
    private void RemoveSet()
    {
        if (!(comboBoxIcons.SelectedItem is IconsLoader.FontData set) || set == _aiSuggested ||
            MessageBox.Show(DialogOwner, Resources.NodeColorsPanel_RemoveSetFromDatabaseQuestion, Resources.NodeColorsPanel_RemoveCurrentSetQuestion,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;
        _nodesData.ColorProvider.RemoveFont(set.ID);
        SetsChanged(0);
    }

    /// <summary>After a set is added or removed: the tree's icons and the icon index follow, and the chooser lists the sets.</summary>
    private void SetsChanged(long setId)
    {
        var tree = _node?.TreeView;
        _nodesData.RefreshIcons(tree);
        if (tree != null)
        {
            // The tree's folders take their icons from the database again: a removed set's go back to their default images.
            _nodesData.Clear();
            _nodesData.ResetDecoration(tree.Nodes);
            _nodesData.UpdateChildNodesOf(tree.Nodes.OfType<FolderBase>());
        }
        IconEmbeddingScanner.Wake();
        _shownSet = null;
        FillChooser(setId);
    }

    /// <summary>Each selected folder gets the icon the AI index finds best for its name; the count is reported.</summary>
    private void AutoAssign()
    {
        var folders = SelectedFolders();
        var matches = IconAiIndex.Top1ForNames(_nodesData?.ColorProvider, folders.Select(folder => folder.Text));
        var icons = new Dictionary<FolderBase, long>();
        foreach (var folder in folders)
        {
            var name = IconAiIndex.CleanName(folder.Text);
            if (name != null && matches.TryGetValue(name, out var match))
                icons[folder] = match.IconId;
        }

        AssignColorClick?.Invoke(this, new AssignColorEventArgs(icons));
        MessageBox.Show(DialogOwner, string.Format(Resources.NodeColorsPanel_AutoAssignResultFormat, icons.Count), Resources.NodeColorsPanel_AssignIconCaption,
            MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
}
