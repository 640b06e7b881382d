/*
 * Builds a fixed context menu of twelve entries (nine command items and three separators). Once
 * AddMenuCommands receives the tree control, it attaches the menu to that control and binds each
 * item to a command built from the plugin and the tree. The constructor must run first, because it
 * creates the strip that Menu returns and hooks the inherited opening and opened handlers. No item
 * has a command until AddMenuCommands runs.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Prinotix.Manager.Commands;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    /// <summary>
    /// Context menu for the referenced-scene tree. Each item runs a command bound to the tree
    /// passed to AddMenuCommands.
    /// </summary>
    public sealed class Asset3DsMaxMenu : CommandsContextMenu
    {
        /// <summary>
        /// Owns contextMenu, since the strip is created with this container, so Dispose releases
        /// the strip through it.
        /// </summary>
        private IContainer components;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItemWithCommand OpenMenuItem;
        private ToolStripMenuItemWithCommand MergeMenuItem;
        private ToolStripMenuItemWithCommand EnableMenuItem;
        private ToolStripMenuItemWithCommand RemoveMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItemWithCommand XRefObjectsDialogMenuItem;
        private ToolStripMenuItemWithCommand XRefScenesDialogMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItemWithCommand ShowMapsMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItemWithCommand browseInPMExplorerToolStripMenuItem;
        private ToolStripMenuItemWithCommand RevealinWindowsExplorerMenuItem;

        public override ContextMenuStrip Menu
        {
            get
            {
                return contextMenu;
            }
        }

        public Asset3DsMaxMenu()
        {
            // Must come before the two subscriptions, because Menu is null until
            // InitializeComponent creates the strip.
            InitializeComponent();
            Menu.Opening += ContextMenuOpening;
            Menu.Opened += ContextMenuOpened;
        }

        /// <summary>
        /// The menu is attached to parent before any check, and the first seven commands are built
        /// even when parent is not a MaxTreeListView.
        /// </summary>
        public override void AddMenuCommands(Plugin plugin, Control parent)
        {
            // A null parent throws here, before any command is created.
            parent.ContextMenuStrip = Menu;
            // A parent that is not a MaxTreeListView yields null here rather than an exception.
            var treeView = parent as Assets.MaxTreeListView;
            OpenMenuItem.AddCommand(new OpenMaxFile(plugin, treeView));
            MergeMenuItem.AddCommand(new XrefMerge(plugin, treeView));
            EnableMenuItem.AddCommand(new XrefEnable(plugin, treeView));
            RemoveMenuItem.AddCommand(new XrefRemove(plugin, treeView));

            XRefObjectsDialogMenuItem.AddCommand(new XRefObjectsDialog(plugin, treeView));
            XRefScenesDialogMenuItem.AddCommand(new XRefScenesDialog(plugin, treeView));
            ShowMapsMenuItem.AddCommand(new XRefSetCurrent(plugin, treeView));

            // The null check comes only here, so a parent of the wrong type fails after the menu and
            // the earlier commands are already set up.
            if (treeView == null)
                throw new NullReferenceException("parent");

            browseInPMExplorerToolStripMenuItem.AddCommand(new XRefBrowseInPmExplorer(plugin, treeView));

            RevealinWindowsExplorerMenuItem.AddCommand(new BrowseInWindowsExplorer(plugin, treeView));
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
        /// Creates every item and the strip, then fixes the display order through Items.AddRange,
        /// which differs from the creation order. For example, the PM explorer item is created last
        /// but is shown before the Windows Explorer item. The strip shows a check margin and no
        /// image margin.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.OpenMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.MergeMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.EnableMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.RemoveMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.XRefObjectsDialogMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.XRefScenesDialogMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.ShowMapsMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.RevealinWindowsExplorerMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.browseInPMExplorerToolStripMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // OpenMenuItem
            // 
            this.OpenMenuItem.Name = "Open";
            this.OpenMenuItem.Size = new System.Drawing.Size(218, 22);
            this.OpenMenuItem.Text = "打开";
            // 
            // MergeMenuItem
            // 
            this.MergeMenuItem.Name = "Merge";
            this.MergeMenuItem.Size = new System.Drawing.Size(218, 22);
            this.MergeMenuItem.Text = "合并";
            // 
            // EnableMenuItem
            // 
            this.EnableMenuItem.Name = "Enable";
            this.EnableMenuItem.Size = new System.Drawing.Size(218, 22);
            this.EnableMenuItem.Text = "启用";
            // 
            // RemoveMenuItem
            // 
            this.RemoveMenuItem.Name = "Remove";
            this.RemoveMenuItem.Size = new System.Drawing.Size(218, 22);
            this.RemoveMenuItem.Text = "删除";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(215, 6);
            // 
            // XRefObjectsDialogMenuItem
            // 
            this.XRefObjectsDialogMenuItem.Name = "XRefObjectsDialog";
            this.XRefObjectsDialogMenuItem.Size = new System.Drawing.Size(218, 22);
            this.XRefObjectsDialogMenuItem.Text = "外部参考对象对话框";
            // 
            // XRefScenesDialogMenuItem
            // 
            this.XRefScenesDialogMenuItem.Name = "XRefScenesDialog";
            this.XRefScenesDialogMenuItem.Size = new System.Drawing.Size(218, 22);
            this.XRefScenesDialogMenuItem.Text = "外部参考场景对话框";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(215, 6);
            // 
            // ShowMapsMenuItem
            // 
            this.ShowMapsMenuItem.Name = "ShowMaps";
            this.ShowMapsMenuItem.Size = new System.Drawing.Size(218, 22);
            this.ShowMapsMenuItem.Text = "显示贴图";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(215, 6);
            // 
            // RevealinWindowsExplorerMenuItem
            // 
            this.RevealinWindowsExplorerMenuItem.Name = "RevealinWindowsExplorer";
            this.RevealinWindowsExplorerMenuItem.Size = new System.Drawing.Size(218, 22);
            this.RevealinWindowsExplorerMenuItem.Text = "在Windows资源管理器中显示";
            // 
            // browseInPMExplorerToolStripMenuItem
            // 
            this.browseInPMExplorerToolStripMenuItem.Name = "browseInPMExplorerToolStripMenuItem";
            this.browseInPMExplorerToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.browseInPMExplorerToolStripMenuItem.Text = "在PM资源管理器中浏览";
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.OpenMenuItem,
            this.MergeMenuItem,
            this.EnableMenuItem,
            this.RemoveMenuItem,
            this.toolStripSeparator1,
            this.XRefObjectsDialogMenuItem,
            this.XRefScenesDialogMenuItem,
            this.toolStripSeparator2,
            this.ShowMapsMenuItem,
            this.toolStripSeparator3,
            this.browseInPMExplorerToolStripMenuItem,
            this.RevealinWindowsExplorerMenuItem});
            this.contextMenu.Name = "Asset3dsMaxContextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu.ShowCheckMargin = true;
            this.contextMenu.ShowImageMargin = false;
            this.contextMenu.Size = new System.Drawing.Size(219, 220);
            // 
            // Asset3DsMaxMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Asset3DsMaxMenu";
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
