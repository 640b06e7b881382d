/*
 * Builds the right-click menu for a MaterialTreeView and lets its shortcut keys run the same
 * commands. InitializeComponent creates the items and the strip, and Menu returns that strip.
 * AddMenuCommands then attaches the strip to the tree and binds one command object to each item.
 * It also subscribes to the tree's KeyUp, so shortcuts work only after that call.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    public sealed class MaterialTreeViewMenu : CommandsContextMenu
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        IContainer components;

        ToolStripMenuItemWithCommand Rename;
        ToolStripMenuItemWithCommand SetPath;

        System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        ToolStripMenuItemWithCommand Copy;
        ToolStripMenuItemWithCommand Cut;

        ToolStripMenuItemWithCommand Remove;
        System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        ToolStripMenuItemWithCommand PasteCopy;
        ToolStripMenuItemWithCommand PasteInstance;
        System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        ToolStripMenuItemWithCommand RevealinWindowsExplorerMenuItem;
        System.Windows.Forms.ContextMenuStrip contextMenu;

        /// <summary>
        /// InitializeComponent must run first, because Menu returns the strip it creates and the
        /// event hookups below would otherwise hit null.
        /// </summary>
        public MaterialTreeViewMenu()
        {
            InitializeComponent();
            this.Menu.Opening += ContextMenuOpening;
            this.Menu.Opened += ContextMenuOpened;
            this.Menu.Closing += MenuClosing;
        }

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
            CommonProperties = CommonProperties.GetProperty(plugin);
            // The menu is assigned before the type check, so a parent that is not a
            // MaterialTreeView still gets the strip before the exception is thrown.
            parent.ContextMenuStrip = this.Menu;
            var tree = parent as MaterialTreeView;
            if (tree == null)
                throw new NullReferenceException("AddMenuCommands");

            // Each command receives the plugin and the tree, so it acts on whatever the tree
            // exposes when it runs.
            Rename.AddCommand(new RenameMaterial(plugin, tree), false);
            SetPath.AddCommand(new SetPathMaterial(plugin, tree), false);
            Copy.AddCommand(new CopyMaterial(plugin, tree), false);
            Cut.AddCommand(new CutMaterial(plugin, tree), false);
            Remove.AddCommand(new RemoveMaterial(plugin, tree), false);
            PasteCopy.AddCommand(new PasteMaterial(plugin, tree), false);
            PasteInstance.AddCommand(new PasteMaterialInstance(plugin, tree), false);
            RevealinWindowsExplorerMenuItem.AddCommand(new BrowseTextureInWindowsExplorer(plugin, tree), false);

            // This is a completeness check: each command item must now have a command, and
            // separators fall out of the cast. An item added in the designer without a binding
            // here fails at setup, not at click time.
            foreach (object entry in Menu.Items)
            {
                var item = entry as ToolStripMenuItemWithCommand;
                if (item != null && item.Command == null)
                {
                    throw new NullReferenceException("项目的未知命令: " + item.Text);
                }
            }
            tree.KeyUp += MaterialTreeKeyUp;
        }

        void MaterialTreeKeyUp(object sender, KeyEventArgs e)
        {
            // Shortcut handling scans items in menu order and runs only the first match. For
            // example, Ctrl+X gives KeyData X|Control, which equals Cut's ShortcutKeys.
            foreach (object entry in Menu.Items)
            {
                var item = entry as ToolStripMenuItemWithCommand;
                // KeyData holds the modifier bits too, so Ctrl+C (C|Control) matches as F2 does.
                // The None check stops items without a shortcut from matching.
                if (item != null && item.ShortcutKeys != Keys.None && item.ShortcutKeys == e.KeyData)
                {
                    // Remove, SetPath and the paste items have no ShortcutKeys, so only Rename
                    // (F2), Copy and Cut can be reached from the keyboard here.
                    item.Command.Execute();
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // contextMenu was created with the components container, so disposing the container
            // also disposes the strip.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Rename = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.SetPath = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.Copy = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.Cut = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.Remove = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.PasteCopy = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.PasteInstance = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.RevealinWindowsExplorerMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // Rename
            // 
            this.Rename.Name = "Rename";
            this.Rename.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.Rename.Size = new System.Drawing.Size(157, 22);
            this.Rename.Text = "重命名";
            // 
            // SetPath
            // 
            this.SetPath.Name = "SetPath";
            this.SetPath.Size = new System.Drawing.Size(157, 22);
            this.SetPath.Text = "路径设置";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(154, 6);
            // 
            // Copy
            // 
            this.Copy.Name = "Copy";
            this.Copy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control)));
            this.Copy.Size = new System.Drawing.Size(157, 22);
            this.Copy.Text = "复制";
            // 
            // Cut
            // 
            this.Cut.Name = "Cut";
            this.Cut.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.X | System.Windows.Forms.Keys.Control)));
            this.Cut.Size = new System.Drawing.Size(157, 22);
            this.Cut.Text = "剪切";
            // 
            // Remove
            // 
            this.Remove.Name = "Remove";
            this.Remove.Size = new System.Drawing.Size(157, 22);
            this.Remove.Text = "删除";
            // 
            // PasteCopy
            // 
            this.PasteCopy.Name = "PasteCopy";
            this.PasteCopy.Size = new System.Drawing.Size(157, 22);
            this.PasteCopy.Text = "粘贴(复制)";
            // 
            // PasteInstance
            // 
            this.PasteInstance.Name = "PasteInstance";
            this.PasteInstance.Size = new System.Drawing.Size(157, 22);
            this.PasteInstance.Text = "粘贴(实例)";
            // 
            // RevealinWindowsExplorerMenuItem
            // 
            this.RevealinWindowsExplorerMenuItem.Name = "revealInWindowsExplorerToolStripMenuItem";
            this.RevealinWindowsExplorerMenuItem.Size = new System.Drawing.Size(220, 22);
            this.RevealinWindowsExplorerMenuItem.Text = "在Windows资源管理器中显示";
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Rename,
            this.SetPath,
            this.toolStripSeparator2,
            this.Copy,
            this.Cut,
            this.Remove,
            this.toolStripSeparator1,
            this.PasteCopy,
            this.PasteInstance,
            this.toolStripSeparator3,
            this.RevealinWindowsExplorerMenuItem});
            this.contextMenu.Name = "TreeViewContextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu.ShowCheckMargin = true;
            this.contextMenu.ShowImageMargin = false;
            this.contextMenu.Size = new System.Drawing.Size(158, 170);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(154, 6);
            // 
            // MaterialTreeViewMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MaterialTreeViewMenu";
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
