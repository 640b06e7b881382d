/*
 * Builds a Windows Forms context menu for an asset list whose items each run a bound command.
 * InitializeComponent creates the items, sets their text and shortcut keys, and places them in
 * contextMenu in display order. The constructor then hooks the base class's Opening and Opened
 * handlers to that strip. AddMenuCommands later attaches the strip to a parent control and binds
 * one command per item. The parent and the plug-in reach the commands only through that call.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    /// <summary>
    /// Context menu for an asset list. The commands are bound in AddMenuCommands, not in the
    /// constructor, so the menu has no actions until that method runs.
    /// </summary>
    public sealed class AssetListViewMenu : CommandsContextMenu
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        IContainer components;

        /// <summary>
        /// Command items in menu order. InitializeComponent gives six of them shortcut keys: F2,
        /// Shift+F2, F4, Ctrl+C, F5 and Delete. The others have no shortcut.
        /// </summary>
        ToolStripMenuItemWithCommand RenameLinkMenuItem;
        ToolStripMenuItemWithCommand RenameLinkAndFileMenuItem;
        ToolStripMenuItemWithCommand SetPathMenuItem;
        ToolStripMenuItemWithCommand StripPathsMenuItem;
        ToolStripMenuItemWithCommand BrowseMenuItem;
        ToolStripMenuItemWithCommand CopyMenuItem;
        ToolStripMenuItemWithCommand CopyToMenuItem;
        System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        ToolStripMenuItemWithCommand ViewImageMenuItem;
        ToolStripMenuItemWithCommand SelectObjectsMenuItem;
        System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        ToolStripMenuItemWithCommand ShowMapinViewportMenuItem;
        ToolStripMenuItemWithCommand DisableMapinViewportMenuItem;
        ToolStripMenuItemWithCommand RemoveLinkfromSceneMenuItem;
        System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        ToolStripMenuItemWithCommand BrowseinPMExplorerMenuItem;
        ToolStripMenuItemWithCommand RevealinWindowsExplorerMenuItem;

        /// <summary>
        /// Separator placed just before the Hide and Exit items, which close the menu's item list.
        /// </summary>
        System.Windows.Forms.ToolStripSeparator separatorExitMenuItem;
        ToolStripMenuItemWithCommand hideMenuItem;
        ToolStripMenuItemWithCommand exitMenuItem;
        /// <summary>
        /// The strip that Menu returns. It is created with the components container, so disposing
        /// that container also disposes the strip.
        /// </summary>
        System.Windows.Forms.ContextMenuStrip contextMenu;

        /// <summary>
        /// After construction every item exists but has no command until AddMenuCommands runs.
        /// </summary>
        public AssetListViewMenu()
        {
            InitializeComponent();
            // These handlers come from the base class and are attached after InitializeComponent,
            // because contextMenu does not exist before that call.
            this.Menu.Opening += ContextMenuOpening;
            this.Menu.Opened += ContextMenuOpened;
        }

        /// <summary>
        /// Every command is bound to this strip, and it is handed to the parent control, so each
        /// instance holds exactly one menu.
        /// </summary>
        public override ContextMenuStrip Menu
        {
            get
            {
                return this.contextMenu; ;
            }
        }

        /// <summary>
        /// 将命令添加到上下文菜单。
        /// </summary>
        /// <param name="plugin">插件。</param>
        /// <param name="parent">菜单的父控件。</param>
        public override void AddMenuCommands(Plugin plugin, Control parent)
        {
            // Assigning the strip here makes the parent's right-click open this menu. Call this
            // method once per parent, because each call binds a new command to every item.
            parent.ContextMenuStrip = this.Menu;
            // Some commands get the parent cast to AssetListView and others to ListView. A parent
            // that is neither type gives those commands a null view.
            RenameLinkMenuItem.AddCommand(new RenameAssetLink(plugin, parent as AssetListView), true);
            // Link and file renaming, path setting, browsing and path stripping all receive the
            // parent as an AssetListView.
            RenameLinkAndFileMenuItem.AddCommand(new RenameLinkAndFile(plugin, parent as AssetListView), true);
            SetPathMenuItem.AddCommand(new SetAssetPath(plugin, parent as AssetListView), true);
            BrowseMenuItem.AddCommand(new BrowseSetPath(plugin, parent as AssetListView), false);
            StripPathsMenuItem.AddCommand(new StripAssetPaths(plugin, parent as AssetListView), false);
            // The copy, view, select, map display and link removal commands receive the parent as
            // a ListView instead.
            CopyToMenuItem.AddCommand(new CopyAssetsTo(plugin, parent as ListView), false);
            CopyMenuItem.AddCommand(new AssetCopy(plugin, parent as ListView), false);
            ViewImageMenuItem.AddCommand(new ViewImage(plugin, parent as ListView), false);
            SelectObjectsMenuItem.AddCommand(new SelectAssetDependencyObjects(plugin, parent as ListView), true);
            ShowMapinViewportMenuItem.AddCommand(new ShowMapinViewport(plugin, parent as ListView), false);
            DisableMapinViewportMenuItem.AddCommand(new DisableMapinViewport(plugin, parent as ListView), false);
            RemoveLinkfromSceneMenuItem.AddCommand(new RemoveLinksFromScene(plugin, parent as ListView), false);
            BrowseinPMExplorerMenuItem.AddCommand(new BrowseInPmExplorerFromAsset(plugin, parent as AssetListView), false);
            // This command receives the parent uncast, so it gets a non-null control whatever the
            // parent's type.
            RevealinWindowsExplorerMenuItem.AddCommand(new BrowseInWindowsExplorer(plugin, parent), false);
            // Hide and Exit get the form that contains the parent, plus the menu itself. If the
            // parent is not yet placed on a form, FindForm returns null.
            hideMenuItem.AddCommand(new HideApplication(plugin, parent.FindForm(), Menu), false);
            // FindForm is evaluated again here, so Hide and Exit each look up the containing form
            // on their own.
            exitMenuItem.AddCommand(new ExitApplication(plugin, parent.FindForm(), Menu), false);
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false, managed objects are left alone. The null check covers an
            // instance whose InitializeComponent never assigned components.
            if (disposing && (components != null)) {
                // Disposes contextMenu and its items through the container that owns them.
                components.Dispose();
            }
            // The base class is disposed after the container, so the menu is released first.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.RenameLinkMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.RenameLinkAndFileMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.SetPathMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.StripPathsMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.BrowseMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.CopyMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.CopyToMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.ViewImageMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.SelectObjectsMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.ShowMapinViewportMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.DisableMapinViewportMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.RemoveLinkfromSceneMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.BrowseinPMExplorerMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.RevealinWindowsExplorerMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.separatorExitMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.hideMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.exitMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RenameLinkMenuItem,
            this.RenameLinkAndFileMenuItem,
            this.SetPathMenuItem,
            this.StripPathsMenuItem,
            this.BrowseMenuItem,
            this.CopyMenuItem,
            this.CopyToMenuItem,
            this.toolStripSeparator1,
            this.ViewImageMenuItem,
            this.SelectObjectsMenuItem,
            this.toolStripSeparator2,
            this.ShowMapinViewportMenuItem,
            this.DisableMapinViewportMenuItem,
            this.RemoveLinkfromSceneMenuItem,
            this.toolStripSeparator3,
            this.BrowseinPMExplorerMenuItem,
            this.RevealinWindowsExplorerMenuItem,
            this.separatorExitMenuItem,
            this.hideMenuItem,
            this.exitMenuItem});
            this.contextMenu.Name = "AssetListViewContextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu.ShowImageMargin = false;
            this.contextMenu.Size = new System.Drawing.Size(221, 474);
            // 
            // RenameLinkMenuItem
            // 
            this.RenameLinkMenuItem.Name = "RenameLinkMenuItem";
            this.RenameLinkMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.RenameLinkMenuItem.Size = new System.Drawing.Size(220, 22);
            this.RenameLinkMenuItem.Text = "重命名链接";
            // 
            // RenameLinkAndFileMenuItem
            // 
            this.RenameLinkAndFileMenuItem.Name = "RenameLinkAndFileMenuItem";
            this.RenameLinkAndFileMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F2 | System.Windows.Forms.Keys.Shift)));
            this.RenameLinkAndFileMenuItem.Size = new System.Drawing.Size(220, 22);
            this.RenameLinkAndFileMenuItem.Text = "重命名链接&&文件";
            // 
            // SetPathMenuItem
            // 
            this.SetPathMenuItem.Name = "SetPath";
            this.SetPathMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F4;
            this.SetPathMenuItem.Size = new System.Drawing.Size(220, 22);
            this.SetPathMenuItem.Text = "路径设置";
            // 
            // StripPathsMenuItem
            // 
            this.StripPathsMenuItem.Name = "StripPathMenuItem";
            this.StripPathsMenuItem.Size = new System.Drawing.Size(220, 22);
            this.StripPathsMenuItem.Text = "条带路径(s)";
            // 
            // BrowseMenuItem
            // 
            this.BrowseMenuItem.Name = "Browse";
            this.BrowseMenuItem.Size = new System.Drawing.Size(220, 22);
            this.BrowseMenuItem.Text = "浏览";
            // 
            // CopyMenuItem
            // 
            this.CopyMenuItem.Name = "Copy";
            this.CopyMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control)));
            this.CopyMenuItem.Size = new System.Drawing.Size(220, 22);
            this.CopyMenuItem.Text = "复制(&C)";
            // 
            // CopyToMenuItem
            // 
            this.CopyToMenuItem.Name = "Copyto";
            this.CopyToMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.CopyToMenuItem.Size = new System.Drawing.Size(220, 22);
            this.CopyToMenuItem.Text = "复制到";
            // 
            // ViewImageMenuItem
            // 
            this.ViewImageMenuItem.Name = "ViewImage";
            this.ViewImageMenuItem.Size = new System.Drawing.Size(220, 22);
            this.ViewImageMenuItem.Text = "查看图像";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(217, 6);
            // 
            // SelectObjectsMenuItem
            // 
            this.SelectObjectsMenuItem.Name = "SelectObjects";
            this.SelectObjectsMenuItem.Size = new System.Drawing.Size(220, 22);
            this.SelectObjectsMenuItem.Text = "选择对象";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(217, 6);
            // 
            // ShowMapinViewportMenuItem
            // 
            this.ShowMapinViewportMenuItem.Name = "ShowMapinViewport";
            this.ShowMapinViewportMenuItem.Size = new System.Drawing.Size(220, 22);
            this.ShowMapinViewportMenuItem.Text = "在视图中显示贴图";
            // 
            // DisableMapinViewportMenuItem
            // 
            this.DisableMapinViewportMenuItem.Name = "DisableMapinViewport";
            this.DisableMapinViewportMenuItem.Size = new System.Drawing.Size(220, 22);
            this.DisableMapinViewportMenuItem.Text = "在视口中禁用贴图";
            // 
            // RemoveLinkfromSceneMenuItem
            // 
            this.RemoveLinkfromSceneMenuItem.Name = "RemoveLinkfromScene";
            this.RemoveLinkfromSceneMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.RemoveLinkfromSceneMenuItem.Size = new System.Drawing.Size(220, 22);
            this.RemoveLinkfromSceneMenuItem.Text = "从场景中删除链接";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(217, 6);
            // 
            // BrowseinPMExplorerMenuItem
            // 
            this.BrowseinPMExplorerMenuItem.Name = "BrowseinPMExplorer";
            this.BrowseinPMExplorerMenuItem.Size = new System.Drawing.Size(220, 22);
            this.BrowseinPMExplorerMenuItem.Text = "在PM资源管理器中浏览";
            // 
            // RevealinWindowsExplorerMenuItem
            // 
            this.RevealinWindowsExplorerMenuItem.Name = "RevealinWindowsExplorer";
            this.RevealinWindowsExplorerMenuItem.Size = new System.Drawing.Size(220, 22);
            this.RevealinWindowsExplorerMenuItem.Text = "在Windows资源管理器中显示";
            // 
            // separatorExitMenuItem
            // 
            this.separatorExitMenuItem.Name = "toolStripSeparator5";
            this.separatorExitMenuItem.Size = new System.Drawing.Size(217, 6);
            // 
            // hideMenuItem
            // 
            this.hideMenuItem.Name = "HideMenuItem";
            this.hideMenuItem.Size = new System.Drawing.Size(220, 22);
            this.hideMenuItem.Text = "隐藏";
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "ExitMenuItem";
            this.exitMenuItem.Size = new System.Drawing.Size(220, 22);
            this.exitMenuItem.Text = "退出";
            // 
            // AssetListViewMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "AssetListViewMenu";
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
