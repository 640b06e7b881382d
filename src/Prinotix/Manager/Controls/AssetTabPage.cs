using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Controls
{
    /// <summary>
    /// The main window's asset tracking tab: the scene with its xref scenes and the list of the current scene's assets,
    /// under its tool strip.
    /// </summary>
    public sealed class AssetTabPage : UserControl
    {
        public AssetTabPage(Plugin plugin)
        {
            AssetFilesList = new AssetListView(plugin) { Dock = DockStyle.Fill, Name = "AssetFilesList" };
            // The scene's assets: name, path, size and status, as their rows hold them.
            AssetFilesList.Columns.AddRange(new[] { ListColumnType.Name, ListColumnType.AssetPath, ListColumnType.Size, ListColumnType.Status }
                .Select(type => (ColumnHeader)new ListViewColumn(AssetFilesList, type)).ToArray());
            // Above it, the scene and its xref scenes; the one picked is the list's current scene.
            AssetFilesList.ScenesListView = new MaxTreeListView(plugin) { Dock = DockStyle.Top, Height = 80, Name = "ScenesListView" };
            foreach (var type in new[] { ListColumnType.Name, ListColumnType.AssetPath, ListColumnType.Extension, ListColumnType.Status })
                AssetFilesList.ScenesListView.Columns.Add(new ListViewColumn(AssetFilesList, type).Text, 120, HorizontalAlignment.Left);
            AssetToolsStrip = new ToolStripEx { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, Name = "AssetToolsStrip" };
            Controls.Add(AssetFilesList);
            Controls.Add(AssetFilesList.ScenesListView);
            Controls.Add(AssetToolsStrip);
        }

        public AssetListView AssetFilesList { get; }

        public ToolStrip AssetToolsStrip { get; }

        /// <summary>The panels below the list that take the theme's panel colour (none on this tab).</summary>
        public Control[] BottomPanels { get; } = new Control[0];

        /// <summary>The width the status panel fits its columns to.</summary>
        public int PanelsWidth => AssetFilesList.Width;

        /// <summary>The window the tab belongs to.</summary>
        public MainFormBase MainForm { get; private set; }

        public void SetMainForm(MainFormBase mainForm) => MainForm = mainForm;
    }
}
