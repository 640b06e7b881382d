namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using Prinotix.Manager.Commands;
    using Prinotix.Manager.Localization.Properties;

    public sealed class AssetListViewMenu : CommandsContextMenu
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private ToolStripMenuItemWithCommand RenameLinkMenuItem;
        private ToolStripMenuItemWithCommand RenameLinkAndFileMenuItem;
        private ToolStripMenuItemWithCommand SetPathMenuItem;
        private ToolStripMenuItemWithCommand RetargetCommonRootMenuItem;
        private ToolStripMenuItemWithCommand StripPathsMenuItem;
        private ToolStripMenuItemWithCommand BrowseMenuItem;
        private ToolStripMenuItemWithCommand CopyMenuItem;
        private ToolStripMenuItemWithCommand CopyToMenuItem;
        private ToolStripMenuItemWithCommand MoveToMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItemWithCommand ViewImageMenuItem;
        private ToolStripMenuItemWithCommand convertImageToolStripMenuItem;
        private ToolStripMenuItemWithCommand SelectObjectsMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItemWithCommand ShowMapinViewportMenuItem;
        private ToolStripMenuItemWithCommand DisableMapinViewportMenuItem;
        private ToolStripMenuItemWithCommand RemoveLinkfromSceneMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItemWithCommand BrowseinPMExplorerMenuItem;
        private ToolStripMenuItemWithCommand RevealinWindowsExplorerMenuItem;
        private ToolStripSeparator separatorExitMenuItem;
        private ToolStripMenuItemWithCommand hideMenuItem;
        private ToolStripMenuItemWithCommand exitMenuItem;
   
        public AssetListViewMenu()
        {
            this.InitializeComponent();
            this.ApplyLocalization();
            this.Menu = this.contextMenu;
            this.Menu.Opening +=
                new System.ComponentModel.CancelEventHandler(this.ContextMenuOpening);
            this.Menu.Opened +=
                new System.EventHandler(this.ContextMenuOpened);
            this.Menu.Closing += 
                new System.Windows.Forms.ToolStripDropDownClosingEventHandler(MenuClosing);
        }

        protected override void ApplyLocalization()
        {
            RenameLinkMenuItem.Text = Resources.AssetListViewMenu_RenameLink;
            RenameLinkAndFileMenuItem.Text = Resources.AssetListViewMenu_RenameLinkAndFile;
            SetPathMenuItem.Text = Resources.Preferences_TooltipSetPath;
            RetargetCommonRootMenuItem.Text = Resources.AssetListViewMenu_RetargetCommonRoot;
            StripPathsMenuItem.Text = Resources.AssetListViewMenu_StripPaths;
            BrowseMenuItem.Text = Resources.AssetCommands_BrowseCaption;
            CopyMenuItem.Text = Resources.Common_Copy;
            CopyToMenuItem.Text = Resources.AssetListViewMenu_CopyTo;
            MoveToMenuItem.Text = Resources.AssetListViewMenu_MoveTo;
            ViewImageMenuItem.Text = Resources.EditCommand_OpenPreview;
            convertImageToolStripMenuItem.Text = Resources.EditCommand_ConvertImagesCaption;
            SelectObjectsMenuItem.Text = Resources.Commands_SelectObjects;
            ShowMapinViewportMenuItem.Text = Resources.AssetTabPage_ShowMapInViewportTooltip;
            DisableMapinViewportMenuItem.Text = Resources.AssetListViewMenu_DisableMapInViewport;
            RemoveLinkfromSceneMenuItem.Text = Resources.AssetCommands_RemoveLinkFromScene;
            RevealinWindowsExplorerMenuItem.Text = Resources.MaterialTreeView_RevealInExplorer;
            BrowseinPMExplorerMenuItem.Text = Resources.ExplorerCommands_RevealFileLocationManager;
            hideMenuItem.Text = Resources.ExplorerMenu_Hide;
            exitMenuItem.Text = Resources.ExplorerMenu_Exit;
        }

        public override void AddMenuCommands(Product.Plugin plugin, Control parent)
        {
            parent.ContextMenuStrip = this.Menu;

            this.RenameLinkMenuItem.AddCommand(new RenameAssetLink(plugin, parent as Assets.AssetListView), true);
            this.RenameLinkAndFileMenuItem.AddCommand(new RenameLinkAndFile(plugin, parent as Assets.AssetListView), true);
            this.SetPathMenuItem.AddCommand(new SetAssetPath(plugin, parent as Assets.AssetListView), true);
            this.RetargetCommonRootMenuItem.AddCommand(new RetargetCommonRoot(plugin, parent as Assets.AssetListView), true);
            this.BrowseMenuItem.AddCommand(new BrowseSetPath(plugin, parent as Assets.AssetListView));
            this.StripPathsMenuItem.AddCommand(new StripAssetPaths(plugin, parent as Assets.AssetListView));

            var listView = parent as ShellControls.ListViewBase;
            this.CopyToMenuItem.AddCommand(new CopyAssetsTo(plugin, listView));
            this.MoveToMenuItem.AddCommand(new MoveAssetsTo(plugin, listView));
            this.CopyMenuItem.AddCommand(new AssetCopy(plugin, listView));
            this.ViewImageMenuItem.AddCommand(new OpenPreview(plugin, listView));
            this.convertImageToolStripMenuItem.AddCommand(new ConvertImages(listView));
            this.SelectObjectsMenuItem.AddCommand(new SelectAssetDependencyObjects(plugin, listView), true);
            this.ShowMapinViewportMenuItem.AddCommand(new ShowMapInViewport(plugin, listView), true);
            this.DisableMapinViewportMenuItem.AddCommand(new DisableMapinViewport(plugin, listView), true);
            this.RemoveLinkfromSceneMenuItem.AddCommand(new RemoveLinksFromScene(plugin, listView));
            this.BrowseinPMExplorerMenuItem.AddCommand(new BrowseInPmExplorerFromAsset(plugin, parent as Assets.AssetListView));
            this.RevealinWindowsExplorerMenuItem.AddCommand(new BrowseInWindowsExplorer(plugin, parent));
            this.hideMenuItem.AddCommand(new HideApplication(plugin, parent.FindForm(), Menu));
            this.exitMenuItem.AddCommand(new ExitApplication(plugin, parent.FindForm(), this.Menu));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.RenameLinkMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.convertImageToolStripMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.RenameLinkAndFileMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.SetPathMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.RetargetCommonRootMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.StripPathsMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.BrowseMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.CopyMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.CopyToMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.MoveToMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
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
            this.RetargetCommonRootMenuItem,
            this.StripPathsMenuItem,
            this.BrowseMenuItem,
            this.CopyMenuItem,
            this.CopyToMenuItem,
            this.MoveToMenuItem,
            this.toolStripSeparator1,
            this.ViewImageMenuItem,
            this.convertImageToolStripMenuItem,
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
            this.RenameLinkMenuItem.Text = "Rename Link";
            // 
            // RenameLinkAndFileMenuItem
            // 
            this.RenameLinkAndFileMenuItem.Name = "RenameLinkAndFileMenuItem";
            this.RenameLinkAndFileMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F2 | System.Windows.Forms.Keys.Shift)));
            this.RenameLinkAndFileMenuItem.Size = new System.Drawing.Size(220, 22);
            this.RenameLinkAndFileMenuItem.Text = "Rename Link&File";
            // 
            // SetPathMenuItem
            // 
            this.SetPathMenuItem.Name = "SetPath";
            this.SetPathMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F4;
            this.SetPathMenuItem.Size = new System.Drawing.Size(220, 22);
            this.SetPathMenuItem.Text = "Set Path";
            // 
            // RetargetCommonRootMenuItem
            // 
            this.RetargetCommonRootMenuItem.Name = "RetargetCommonRootMenuItem";
            this.RetargetCommonRootMenuItem.Size = new System.Drawing.Size(220, 22);
            this.RetargetCommonRootMenuItem.Text = "Retarget Common Root";
            // 
            // StripPathsMenuItem
            // 
            this.StripPathsMenuItem.Name = "StripPathMenuItem";
            this.StripPathsMenuItem.Size = new System.Drawing.Size(220, 22);
            this.StripPathsMenuItem.Text = "Strip Path(s)";
            // 
            // BrowseMenuItem
            // 
            this.BrowseMenuItem.Name = "Browse";
            this.BrowseMenuItem.Size = new System.Drawing.Size(220, 22);
            this.BrowseMenuItem.Text = "Browse";
            // 
            // CopyMenuItem
            // 
            this.CopyMenuItem.Name = "Copy";
            this.CopyMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control)));
            this.CopyMenuItem.Size = new System.Drawing.Size(220, 22);
            this.CopyMenuItem.Text = "&Copy";
            // 
            // CopyToMenuItem
            // 
            this.CopyToMenuItem.Name = "Copyto";
            this.CopyToMenuItem.Size = new System.Drawing.Size(220, 22);
            this.CopyToMenuItem.Text = "Copy to";
            // 
            // MoveToMenuItem
            // 
            this.MoveToMenuItem.Name = "MoveToMenuItem";
            this.MoveToMenuItem.Size = new System.Drawing.Size(193, 22);
            this.MoveToMenuItem.Text = "Move to";
            // 
            // ViewImageMenuItem
            // 
            this.ViewImageMenuItem.Name = "ViewImage";
            this.ViewImageMenuItem.Size = new System.Drawing.Size(220, 22);
            this.ViewImageMenuItem.Text = "View Image";
            this.ViewImageMenuItem.ShortcutKeyDisplayString = System.Windows.Forms.Keys.Space.ToString();

            // 
            // convertImageToolStripMenuItem
            // 
            this.convertImageToolStripMenuItem.Name = "convertImageToolStripMenuItem";
            this.convertImageToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.convertImageToolStripMenuItem.Text = "Convert Image(s)";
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
            this.SelectObjectsMenuItem.Text = "Select Objects";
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
            this.ShowMapinViewportMenuItem.Text = "Show Map in Viewport";
            // 
            // DisableMapinViewportMenuItem
            // 
            this.DisableMapinViewportMenuItem.Name = "DisableMapinViewport";
            this.DisableMapinViewportMenuItem.Size = new System.Drawing.Size(220, 22);
            this.DisableMapinViewportMenuItem.Text = "Disable Map in Viewport";
            // 
            // RemoveLinkfromSceneMenuItem
            // 
            this.RemoveLinkfromSceneMenuItem.Name = "RemoveLinkfromScene";
            this.RemoveLinkfromSceneMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.RemoveLinkfromSceneMenuItem.Size = new System.Drawing.Size(220, 22);
            this.RemoveLinkfromSceneMenuItem.Text = "Remove Link from Scene";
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
            this.BrowseinPMExplorerMenuItem.Text = Resources.ExplorerCommands_RevealFileLocationManager;
            // 
            // RevealinWindowsExplorerMenuItem
            // 
            this.RevealinWindowsExplorerMenuItem.Name = "RevealinWindowsExplorer";
            this.RevealinWindowsExplorerMenuItem.Size = new System.Drawing.Size(220, 22);
            this.RevealinWindowsExplorerMenuItem.Text = "Reveal in Windows Explorer";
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
            this.hideMenuItem.Text = "Hide";
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "ExitMenuItem";
            this.exitMenuItem.Size = new System.Drawing.Size(220, 22);
            this.exitMenuItem.Text = "Exit";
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
