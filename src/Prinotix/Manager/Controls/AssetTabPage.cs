using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.Assets;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Controls
{
    /// <summary>
    /// The main window's asset tracking tab: the list of the scene's assets under its tool strip.
    /// </summary>
    public sealed class AssetTabPage : UserControl
    {
        public AssetTabPage(Plugin plugin)
        {
            AssetFilesList = new AssetListView(plugin) { Dock = DockStyle.Fill, Name = "AssetFilesList" };
            AssetToolsStrip = new ToolStripEx { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, Name = "AssetToolsStrip" };
            Controls.Add(AssetFilesList);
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
