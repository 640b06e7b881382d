using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Manager.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.TreeViewData;
namespace Prinotix.Manager.Controls.ToolMenuStrip;

using Resources = Prinotix.Manager.Localization.Properties.Resources;

/// <summary>
/// The folder colour palette of the tree's settings strip: a click on a colour colours the
/// selected folder (and its subfolders when asked), "reset" takes its colour off, "edit" opens the
/// palette's editor; the pin keeps the palette open.
/// </summary>
public sealed class NodeColorsPanel : UserControl
{
    private readonly ColorGridControl _grid = new ColorGridControl { Dock = DockStyle.Fill, DragReorderEnabled = false };
    private readonly CheckBox _toSubfolders = new CheckBox { Dock = DockStyle.Bottom, AutoSize = true };
    private readonly LinkLabel _reset = new LinkLabel { Dock = DockStyle.Bottom, AutoSize = true };
    private readonly LinkLabel _edit = new LinkLabel { Dock = DockStyle.Bottom, AutoSize = true };
    /// <summary>The icon sets' chooser; the catalogue here has no icon sets, so it stays hidden.</summary>
    internal readonly ComboBox comboBoxIcons = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
    private FolderBase _node;
    private TreeNodesData _nodesData;

    public NodeColorsPanel()
    {
        ButtonPin = new CheckBox { Appearance = Appearance.Button, Size = new Size(20, 20), BackgroundImageLayout = ImageLayout.Zoom };
        ButtonClose = new Button { Text = "×", Size = new Size(20, 20), FlatStyle = FlatStyle.Flat };
        var header = new FlowLayoutPanel { Dock = DockStyle.Top, FlowDirection = FlowDirection.RightToLeft, Height = 24 };
        header.Controls.Add(ButtonClose);
        header.Controls.Add(ButtonPin);
        Controls.Add(_grid);
        Controls.Add(_toSubfolders);
        Controls.Add(_reset);
        Controls.Add(_edit);
        Controls.Add(comboBoxIcons);
        Controls.Add(header);
        // A fixed size: a menu that sizes its items to their preferred size (Mono's) keeps the whole palette.
        MinimumSize = MaximumSize = new Size(260, 320);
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

    /// <summary>The texts in the window's language.</summary>
    public void UpdatePanel()
    {
        _toSubfolders.Text = Resources.NodeColorsPanel_ApplyToSubFolders;
        _reset.Text = Resources.NodeColorsPanel_ResetToDefaultColor;
        _edit.Text = Resources.NodeColorsPanel_EditColorsEllipsis;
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
    }
}
