/*
 * Builds the asset-list context menu. AddMenuCommands attaches it to the given control, binds each
 * command item to the plugin and the list, and stores the list. On each opening, Menu_Opening
 * reads that list's selection to enable or disable Exclude, and clicking Exclude raises
 * ExcludeItemClicked instead of running a command. The constructor must come first because it
 * creates the strip that Menu returns. Until AddMenuCommands runs, no command is bound, the stored
 * list is null and Exclude clicks go nowhere.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    /// <summary>
    /// Context menu for an asset list. Each item runs a command bound to the list passed to
    /// AddMenuCommands; Exclude is raised to subscribers instead.
    /// </summary>
    public sealed class AssignPathExplorerMenu : CommandsContextMenu
    {
        private System.ComponentModel.IContainer components;

        private ContextMenuStrip contextMenu;
        /// <summary>
        /// Set in AddMenuCommands and read only by Menu_Opening. It stays null before that call, or
        /// when the parent is not an AssetListViewBase.
        /// </summary>
        private AssetListViewBase _parentList;
        private ToolStripMenuItemWithCommand RenameMenuItem;
        private ToolStripMenuItemWithCommand SetPathMenuItem;
        private ToolStripMenuItemWithCommand StripPathsMenuItem;
        private ToolStripMenuItemWithCommand BrowseMenuItem;
        private ToolStripMenuItemWithCommand resolvePaths;
        private ToolStripMenuItemWithCommand CopyMenuItem;
        private ToolStripMenuItemWithCommand CopyToMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItemWithCommand ViewImageMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItemWithCommand RevealinWindowsExplorerMenuItem;
        /// <summary>
        /// Plain menu item, not a command item: its click is forwarded through ExcludeItemClicked,
        /// and it is enabled or disabled on opening.
        /// </summary>
        internal ToolStripMenuItem excludeToolStripMenuItem;
        private ToolStripMenuItemWithCommand RemoveLinkfromSceneMenuItem;

        /// <summary>
        /// Raised with the exclude item as sender and empty event arguments.
        /// </summary>
        internal event EventHandler ExcludeItemClicked;

        public override ContextMenuStrip Menu
        {
            get
            {
                return contextMenu;
            }
        }

        public AssignPathExplorerMenu()
        {
            InitializeComponent();
            // Base opening and opened handlers are hooked here, so they run before the
            // Menu_Opening handler added later in AddMenuCommands.
            Menu.Opening += ContextMenuOpening;
            Menu.Opened += ContextMenuOpened;
        }

        /// <summary>
        /// Every command receives parent as AssetListViewBase, so a parent of another type gives
        /// the commands a null list, while Reveal in Explorer still gets the raw control.
        /// </summary>
        public override void AddMenuCommands(Plugin plugin, Control parent)
        {
            // A null parent throws here, before any command is bound.
            parent.ContextMenuStrip = Menu;

            RenameMenuItem.AddCommand(new RenameAssetLink(plugin, parent as AssetListViewBase));
            SetPathMenuItem.AddCommand(new SetAssetPath(plugin, parent as AssetListViewBase));
            BrowseMenuItem.AddCommand(new BrowseSetPath(plugin, parent as AssetListViewBase));
            resolvePaths.AddCommand(new ResolvePaths(plugin, parent as AssetListViewBase));
            StripPathsMenuItem.AddCommand(new StripAssetPaths(plugin, parent as AssetListViewBase));
            RemoveLinkfromSceneMenuItem.AddCommand(new RemoveLinksFromFile(plugin, parent as AssetListViewBase));
            CopyToMenuItem.AddCommand(new CopyAssetsTo(plugin, parent as AssetListViewBase));
            CopyMenuItem.AddCommand(new AssetCopy(plugin, parent as AssetListViewBase));
            ViewImageMenuItem.AddCommand(new ViewImage(plugin, parent as AssetListViewBase));

            // Receives parent without conversion, so this command gets the control even when the
            // casts above give null.
            RevealinWindowsExplorerMenuItem.AddCommand(new BrowseInWindowsExplorer(plugin, parent));

            _parentList = parent as AssetListViewBase;
            // Subscribed on every call, so calling this twice makes the handler run twice per
            // opening.
            Menu.Opening += Menu_Opening;

            // Like the Opening subscription, this is added on every call, so after a second call
            // one click raises ExcludeItemClicked twice.
            excludeToolStripMenuItem.Click += new EventHandler(ExcludeToolStripMenuItem_Click);
        }

        private void ExcludeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // With no subscribers, the click does nothing.
            if (ExcludeItemClicked != null)
            {
                ExcludeItemClicked(excludeToolStripMenuItem, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Exclude is enabled only while at least one row is selected. With no list attached it
        /// keeps its previous state.
        /// </summary>
        private void Menu_Opening(object sender, CancelEventArgs e)
        {
            if (_parentList != null)
            {
                // For example, three selected rows give a Count of 3 and enable the item, while
                // none gives 0 and disables it. The opening itself is never cancelled.
                excludeToolStripMenuItem.Enabled = _parentList.SelectedIndices.Count > 0;
            }

        }

        #region 组件设计器生成的代码
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The AddRange order sets what the user sees: eight path and copy items, a separator, View
        /// Image, a separator, Exclude, then Reveal in Windows Explorer. The assigned shortcut keys
        /// are F2 rename, F3 resolve paths, F4 set path, F5 copy to, Ctrl+C copy and Delete remove
        /// link.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.RenameMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.resolvePaths = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.SetPathMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.BrowseMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.CopyMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.CopyToMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.StripPathsMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ViewImageMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.RevealinWindowsExplorerMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.excludeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RemoveLinkfromSceneMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RenameMenuItem,
            this.resolvePaths,
            this.SetPathMenuItem,
            this.BrowseMenuItem,
            this.CopyMenuItem,
            this.CopyToMenuItem,
            this.StripPathsMenuItem,
            this.RemoveLinkfromSceneMenuItem,
            this.toolStripSeparator1,
            this.ViewImageMenuItem,
            this.toolStripSeparator2,
            this.excludeToolStripMenuItem,
            this.RevealinWindowsExplorerMenuItem});
            this.contextMenu.Name = "AssetListViewContextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu.ShowImageMargin = false;
            this.contextMenu.Size = new System.Drawing.Size(194, 258);
            // 
            // RenameMenuItem
            // 
            this.RenameMenuItem.Name = "RenameMenuItem";
            this.RenameMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.RenameMenuItem.Size = new System.Drawing.Size(193, 22);
            this.RenameMenuItem.Text = "重命名链接";
            // 
            // resolvePaths
            // 
            this.resolvePaths.Name = "resolvePaths";
            this.resolvePaths.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.resolvePaths.Size = new System.Drawing.Size(193, 22);
            this.resolvePaths.Text = "解决路径";
            // 
            // SetPathMenuItem
            // 
            this.SetPathMenuItem.Name = "SetPathMenuItem";
            this.SetPathMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F4;
            this.SetPathMenuItem.Size = new System.Drawing.Size(193, 22);
            this.SetPathMenuItem.Text = "路径设置";
            // 
            // BrowseMenuItem
            // 
            this.BrowseMenuItem.Name = "BrowseMenuItem";
            this.BrowseMenuItem.Size = new System.Drawing.Size(193, 22);
            this.BrowseMenuItem.Text = "浏览";
            // 
            // CopyMenuItem
            // 
            this.CopyMenuItem.Name = "CopyMenuItem";
            this.CopyMenuItem.ShortcutKeys = System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control;
            this.CopyMenuItem.Size = new System.Drawing.Size(193, 22);
            this.CopyMenuItem.Text = "复制(&C)";
            // 
            // CopyToMenuItem
            // 
            this.CopyToMenuItem.Name = "CopyToMenuItem";
            this.CopyToMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.CopyToMenuItem.Size = new System.Drawing.Size(193, 22);
            this.CopyToMenuItem.Text = "复制到";
            // 
            // StripPathsMenuItem
            // 
            this.StripPathsMenuItem.Name = "StripPathsMenuItem";
            this.StripPathsMenuItem.Size = new System.Drawing.Size(193, 22);
            this.StripPathsMenuItem.Text = "条带路径(s)";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(190, 6);
            // 
            // ViewImageMenuItem
            // 
            this.ViewImageMenuItem.Name = "ViewImageMenuItem";
            this.ViewImageMenuItem.Size = new System.Drawing.Size(193, 22);
            this.ViewImageMenuItem.Text = "查看图像";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(190, 6);
            // 
            // RevealinWindowsExplorerMenuItem
            // 
            this.RevealinWindowsExplorerMenuItem.Name = "RevealinWindowsExplorerMenuItem";
            this.RevealinWindowsExplorerMenuItem.Size = new System.Drawing.Size(193, 22);
            this.RevealinWindowsExplorerMenuItem.Text = "在Windows资源管理器中显示";
            // 
            // excludeToolStripMenuItem
            // 
            this.excludeToolStripMenuItem.Name = "excludeToolStripMenuItem";
            this.excludeToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            this.excludeToolStripMenuItem.Text = "从列表中排除";
            // 
            // RemoveLinkfromSceneMenuItem
            // 
            this.RemoveLinkfromSceneMenuItem.Name = "RemoveLinkfromScene";
            this.RemoveLinkfromSceneMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.RemoveLinkfromSceneMenuItem.Size = new System.Drawing.Size(220, 22);
            this.RemoveLinkfromSceneMenuItem.Text = "删除链接";
            // 
            // AssignPathExplorerMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Menu.Name = "";
            this.Name = "AssignPathExplorerMenu";
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
