/*
 * Builds the right-click menu for the asset folder tree. InitializeComponent creates the strip and
 * its items in display order, and the constructor then hooks the opening, opened and closing
 * handlers to that strip. AddMenuCommands attaches the strip to a parent control, binds one
 * command object to each item, and then checks the top-level items. The constructor must run
 * before AddMenuCommands, because the strip and item fields stay null until InitializeComponent
 * creates them.
 */
using System;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Proxy;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    /// <summary>
    /// Context menu for the asset folder tree; every item must be bound to a named command before
    /// the menu is used.
    /// </summary>
    public sealed class TreeViewMenu : CommandsContextMenu
    {
        public TreeViewMenu()
        {
            // This must come before the handler hookups below. contextMenu is null until
            // InitializeComponent creates it, so Menu would return null and the first += would
            // throw.
            InitializeComponent();
            // Handlers attach to the designer-built strip, which is why Menu is overridden to
            // return the same instance each time.
            Menu.Opening += ContextMenuOpening;
            Menu.Opened += ContextMenuOpened;
            Menu.Closing += MenuClosing;
        }

        public override ContextMenuStrip Menu
        {
            get
            {
                // This returns the designer field rather than a new strip, so every caller and
                // every parent that receives Menu shares this one instance.
                return contextMenu;
            }
        }

        /// <summary>
        /// Call once per parent: the parent's ContextMenuStrip is replaced, and items that are not
        /// tree-specific receive the raw control rather than a TreeviewAsset.
        /// </summary>
        public override void AddMenuCommands(Plugin plugin, Control parent)
        {
            // This is reassigned on each call, so after several calls the value from the last
            // plugin passed is kept.
            CommonProperties = CommonProperties.GetProperty(plugin);
            // If this is called for two parents, both point at the same strip, and their items end
            // up bound to whichever parent was passed last.
            parent.ContextMenuStrip = Menu;

            // Commands built from "parent as TreeviewAsset" get null when the parent is some other
            // control type.
            NewCatalog.AddCommand(new Commands.NewCatalog(plugin, parent as TreeviewAsset), true);
            NewFolder.AddCommand(new Commands.NewFolder(plugin, parent as TreeviewAsset), true);
            NewMaterialLibrary.AddCommand(new Commands.NewMaterialLibrary(plugin, parent as TreeviewAsset), true);
            AddFolder.AddCommand(new Commands.AddFolder(plugin, parent as TreeviewAsset), true);
            SaveSceneMatToLibrary.AddCommand(new Commands.SaveMatToLibrary(plugin, parent as TreeviewAsset), true);
            // Rename, Copy, Cut, Paste and Delete take the raw parent plus an explicit
            // CommandNames value for tree nodes. The tree-only commands receive no name argument.
            Rename.AddCommand(new Commands.Rename(plugin, parent, CommandNames.RenameTreeNode), true);
            DisplaySubdirectories.AddCommand(new Commands.ShowSubDirs(plugin, parent as TreeviewAsset), true);
            ConvertToCatalog.AddCommand(new Commands.ConvertToCatalog(plugin, parent as TreeviewAsset), true);
            MovetoTopLevel.AddCommand(new Commands.MovetoTopLevel(plugin, parent as TreeviewAsset), true);
            MoveAbove.AddCommand(new Commands.MoveAbove(plugin, parent as TreeviewAsset), true);
            MoveBelow.AddCommand(new Commands.MoveBelow(plugin, parent as TreeviewAsset), true);
            RefreshMenuItem.AddCommand(new Commands.RefreshTreeView(plugin, parent as TreeviewAsset), true);
            Copy.AddCommand(new Commands.Copy(plugin, parent, CommandNames.CopyTreeNode), true);
            Cut.AddCommand(new Commands.Cut(plugin, parent, CommandNames.CutTreeNode), true);
            Paste.AddCommand(new Commands.Paste(plugin, parent, CommandNames.PasteTreeNode), true);
            DeletefromHardDrive.AddCommand(new Commands.Delete(plugin, parent, CommandNames.DeleteTreeNode), true);
            removeFolderFromCategory.AddCommand(new Commands.RemoveFolderFromCategory(plugin, parent as TreeviewAsset), true);
            // The last three commands also take the parent as a plain Control, so they are not
            // tied to TreeviewAsset.
            AddtoBatchRenderRelink.AddCommand(new Commands.AddtoBatchRenderRelink(plugin, parent), true);
            OpeninMaterialMapBrowser.AddCommand(new Commands.OpeninMaterialMapBrowser(plugin, parent), true);
            RevealinWindowsExplorer.AddCommand(new Commands.BrowseInWindowsExplorer(plugin, parent), true);

            // Only top-level items are checked; separators and nested drop-down items are skipped.
            foreach (var item in Menu.Items)
            {
                // The as cast returns null for any ToolStripItem that is not a
                // ToolStripMenuItemWithCommand, and those items pass through without either check.
                var menuItem = item as ToolStripMenuItemWithCommand;
                if (menuItem != null)
                {
                    // Fails fast at setup if a designer item was added without a command, rather
                    // than failing later when the menu opens.
                    if (menuItem.Command == null)
                    {
                        // The message ends with the item's display Text so the unbound item can be
                        // identified. When this throws, the parent's strip has already been
                        // replaced and every command above is already bound.
                        throw new NullReferenceException("项目的未知命令: " + menuItem.Text);
                    }

                    // CommandNames.None marks a command whose constructor never assigned a Name.
                    if (menuItem.Command.Name == CommandNames.None)
                    {
                        // The same partial state applies here. Checks stop at the first failing
                        // item, so later items are never examined.
                        throw new NullReferenceException("项目的未知命令名称: " + menuItem.Text);
                    }
                }
            }
        }

        /// <summary>
        /// Disposing the components container also disposes contextMenu, because the strip is
        /// created with that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false, the managed container is left alone and only the base
            // cleanup runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// This is the single strip returned by Menu. It is created with the components container,
        /// which therefore owns its disposal.
        /// </summary>
        System.Windows.Forms.ContextMenuStrip contextMenu;
        /// <summary>
        /// Each command item must be bound in AddMenuCommands. An item added to the strip without a
        /// matching AddCommand call makes the check loop throw.
        /// </summary>
        ToolStripMenuItemWithCommand NewCatalog;
        ToolStripMenuItemWithCommand NewFolder;
        ToolStripMenuItemWithCommand NewMaterialLibrary;
        ToolStripMenuItemWithCommand AddFolder;
        ToolStripMenuItemWithCommand SaveSceneMatToLibrary;
        /// <summary>
        /// Separators carry no command and are never bound; the check loop passes over them.
        /// </summary>
        ToolStripSeparator toolStripSeparator1;
        ToolStripMenuItemWithCommand Rename;
        ToolStripSeparator toolStripSeparator2;
        ToolStripMenuItemWithCommand DisplaySubdirectories;
        ToolStripSeparator toolStripSeparator7;
        ToolStripMenuItemWithCommand ConvertToCatalog;
        ToolStripMenuItemWithCommand MovetoTopLevel;
        ToolStripMenuItemWithCommand MoveAbove;
        ToolStripMenuItemWithCommand MoveBelow;
        ToolStripSeparator toolStripSeparator3;
        /// <summary>
        /// The field name differs from the item Name it is given at design time. Because the Name
        /// property is set separately, a lookup by Name must use that value and not the field name.
        /// </summary>
        ToolStripMenuItemWithCommand RefreshMenuItem;
        ToolStripSeparator toolStripSeparator4;
        ToolStripMenuItemWithCommand Copy;
        ToolStripMenuItemWithCommand Cut;
        ToolStripMenuItemWithCommand Paste;
        ToolStripMenuItemWithCommand DeletefromHardDrive;
        ToolStripSeparator toolStripSeparator5;
        /// <summary>
        /// This field also has a design-time Name that differs from the field name, so a search of
        /// the strip by Name has to use that Name.
        /// </summary>
        ToolStripMenuItemWithCommand removeFolderFromCategory;
        ToolStripSeparator toolStripSeparator6;
        ToolStripMenuItemWithCommand AddtoBatchRenderRelink;
        ToolStripMenuItemWithCommand OpeninMaterialMapBrowser;
        /// <summary>
        /// This is the last entry in the strip's AddRange, so it appears at the bottom of the menu
        /// below the final separator.
        /// </summary>
        ToolStripMenuItemWithCommand RevealinWindowsExplorer;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.NewCatalog = new ToolStripMenuItemWithCommand();
            this.NewFolder = new ToolStripMenuItemWithCommand();
            this.NewMaterialLibrary = new ToolStripMenuItemWithCommand();
            this.AddFolder = new ToolStripMenuItemWithCommand();
            this.SaveSceneMatToLibrary = new ToolStripMenuItemWithCommand();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.Rename = new ToolStripMenuItemWithCommand();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.DisplaySubdirectories = new ToolStripMenuItemWithCommand();
            this.toolStripSeparator7 = new ToolStripSeparator();
            this.ConvertToCatalog = new ToolStripMenuItemWithCommand();
            this.MovetoTopLevel = new ToolStripMenuItemWithCommand();
            this.MoveAbove = new ToolStripMenuItemWithCommand();
            this.MoveBelow = new ToolStripMenuItemWithCommand();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.RefreshMenuItem = new ToolStripMenuItemWithCommand();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.Copy = new ToolStripMenuItemWithCommand();
            this.Cut = new ToolStripMenuItemWithCommand();
            this.Paste = new ToolStripMenuItemWithCommand();
            this.DeletefromHardDrive = new ToolStripMenuItemWithCommand();
            this.toolStripSeparator5 = new ToolStripSeparator();
            this.removeFolderFromCategory = new ToolStripMenuItemWithCommand();
            this.toolStripSeparator6 = new ToolStripSeparator();
            this.AddtoBatchRenderRelink = new ToolStripMenuItemWithCommand();
            this.OpeninMaterialMapBrowser = new ToolStripMenuItemWithCommand();
            this.RevealinWindowsExplorer = new ToolStripMenuItemWithCommand();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();

            this.NewCatalog.Name = "AddCatalog";
            this.NewCatalog.Text = "新目录";

            this.AddFolder.Name = "AddFolder";
            this.AddFolder.Text = "添加文件夹";

            this.NewFolder.Name = "NewFolder";
            this.NewFolder.Text = "新文件夹";

            this.NewMaterialLibrary.Name = "NewMaterialLibrary";
            this.NewMaterialLibrary.Text = "新材质库";

            this.SaveSceneMatToLibrary.Name = "SaveSceneMatToLibrary";
            this.SaveSceneMatToLibrary.Text = "另存为";

            this.toolStripSeparator1.Name = "toolStripSeparator1";

            this.Rename.Name = "Rename";
            this.Rename.ShortcutKeys = Keys.F2;
            this.Rename.Text = "重命名";

            this.toolStripSeparator2.Name = "toolStripSeparator2";

            this.DisplaySubdirectories.Name = "DisplaySubdirectories";
            this.DisplaySubdirectories.Text = "在子文件夹中显示文件";
            this.DisplaySubdirectories.Checked = false;

            this.toolStripSeparator7.Name = "toolStripSeparator7";

            this.ConvertToCatalog.Name = "ConverttoCatalog";
            this.ConvertToCatalog.Text = "转换为目录";

            this.MovetoTopLevel.Name = "MovetoTopLevel";
            this.MovetoTopLevel.Text = "移至顶级";

            this.MoveAbove.Name = "MoveAbove";
            this.MoveAbove.ShortcutKeys = Keys.Control | Keys.Space | Keys.MButton | Keys.RButton;
            this.MoveAbove.Text = "上移";

            this.MoveBelow.Name = "MoveBelow";
            this.MoveBelow.ShortcutKeys = Keys.Control | Keys.Space | Keys.Back;
            this.MoveBelow.Text = "下移";

            this.toolStripSeparator3.Name = "toolStripSeparator3";

            this.RefreshMenuItem.Name = "Refresh";
            this.RefreshMenuItem.ShortcutKeys = Keys.F5;
            this.RefreshMenuItem.Text = "刷新";

            this.toolStripSeparator4.Name = "toolStripSeparator4";

            this.Copy.Name = "Copy";
            this.Copy.Text = "复制";

            this.Cut.Name = "Cut";
            this.Cut.Text = "剪切";

            this.Paste.Name = "Paste";
            this.Paste.Text = "粘贴";

            this.DeletefromHardDrive.Name = "DeletefromHardDrive";
            this.DeletefromHardDrive.ShortcutKeys = Keys.Delete;
            this.DeletefromHardDrive.Text = "从硬盘删除";
            
            this.toolStripSeparator5.Name = "toolStripSeparator5";

            this.removeFolderFromCategory.Name = "HidefolderfromModelscategory";
            this.removeFolderFromCategory.Text = "隐藏\"模型\"类别中的文件夹";

            this.toolStripSeparator6.Name = "toolStripSeparator6";

            this.AddtoBatchRenderRelink.Name = "AddtoBatchRenderRelink";
            this.AddtoBatchRenderRelink.Text = "添加到批处理渲染&&重新链接";

            this.OpeninMaterialMapBrowser.Name = "OpeninMaterialMapBrowser";
            this.OpeninMaterialMapBrowser.Text = "在材质/贴图浏览器中打开";

            this.RevealinWindowsExplorer.Name = "RevealinWindowsExplorer";
            this.RevealinWindowsExplorer.Text = "在Windows资源管理器中显示";

            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewFolder,
            this.NewCatalog,
            this.AddFolder,
            this.NewMaterialLibrary,
            this.SaveSceneMatToLibrary,
            this.toolStripSeparator1,
            this.Rename,
            this.toolStripSeparator2,
            this.DisplaySubdirectories,
            this.toolStripSeparator7,
            this.ConvertToCatalog,
            this.MovetoTopLevel,
            this.MoveAbove,
            this.MoveBelow,
            this.toolStripSeparator3,
            this.RefreshMenuItem,
            this.toolStripSeparator4,
            this.Copy,
            this.Cut,
            this.Paste,
            this.DeletefromHardDrive,
            this.toolStripSeparator5,
            this.removeFolderFromCategory,
            this.toolStripSeparator6,
            this.AddtoBatchRenderRelink,
            this.OpeninMaterialMapBrowser,
            this.RevealinWindowsExplorer});
            this.contextMenu.Name = "TreeViewContextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu.ShowImageMargin = false;
            this.contextMenu.ShowCheckMargin = true;

            //
            // TreeViewMenu
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "TreeViewMenu";
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        
        #endregion
    }

}
