namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using Prinotix.Manager.Commands;
    using Prinotix.Manager.Localization.Properties;
    using Prinotix.Manager.ShellControls;
    using Prinotix.Proxy;

    public sealed class MaterialTreeViewMenu : CommandsContextMenu
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip contextMenu;

        private ToolStripMenuItemWithCommand Rename;
        private ToolStripMenuItemWithCommand SetPath;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItemWithCommand Copy;
        private ToolStripMenuItemWithCommand Cut;
        private ToolStripMenuItemWithCommand Remove;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItemWithCommand PasteCopy;
        private ToolStripMenuItemWithCommand PasteInstance;
        private ToolStripMenuItemWithCommand ShowMatMap;
        private ToolStripMenuItemWithCommand CollapseMaterials;
        private ToolStripMenuItemWithCommand ExpandMaterials;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItemWithCommand RevealinWindowsExplorerMenuItem;

        public MaterialTreeViewMenu()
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
            Rename.Text = Resources.Common_Rename;
            SetPath.Text = Resources.Preferences_TooltipSetPath;
            Copy.Text = Resources.Common_Copy;
            Cut.Text = Resources.MaterialTreeView_Cut;
            Remove.Text = Resources.Common_Remove;
            PasteCopy.Text = Resources.MaterialTreeView_PasteCopy;
            PasteInstance.Text = Resources.MaterialTreeView_PasteInstance;
            ShowMatMap.Text = Resources.MaterialTreeViewMenu_ShowInViewPort;
            RevealinWindowsExplorerMenuItem.Text = Resources.MaterialTreeView_RevealInExplorer;
        }

        public override void AddMenuCommands(Product.Plugin plugin, Control parent)
        {
            PluginContext = Manager.PluginContext.Get(plugin);
            parent.ContextMenuStrip = this.Menu;
            var materialTreeView = parent as MaterialTreeView;
            if (materialTreeView == null) {
                throw new System.NullReferenceException(Logging.GetCurrentMethod());
            }

            Rename.AddCommand(new RenameMaterial(plugin, materialTreeView));
            SetPath.AddCommand(new SetPathMaterial(plugin, materialTreeView));
            Copy.AddCommand(new CopyMaterial(plugin, materialTreeView));
            Cut.AddCommand(new CutMaterial(plugin, materialTreeView));
            Remove.AddCommand(new RemoveMaterial(plugin, materialTreeView));
            PasteCopy.AddCommand(new PasteMaterial(plugin, materialTreeView));
            PasteInstance.AddCommand(new PasteMaterialInstance(plugin, materialTreeView));
            CollapseMaterials.AddCommand(new CollapseMaterials(plugin, materialTreeView));
            ExpandMaterials.AddCommand(new ExpandMaterials(plugin, materialTreeView));
            ShowMatMap.AddCommand(new ShowMatMapInViewport(plugin, materialTreeView));
            RevealinWindowsExplorerMenuItem.AddCommand(new BrowseTextureInWindowsExplorer(plugin, materialTreeView));

            foreach (var item in this.Menu.Items) {
                var menuItem = item as ToolStripMenuItemWithCommand;
                if (menuItem != null &&
                    menuItem.Command == null) {
                    throw new System.NullReferenceException("Unknown Command for item: " + menuItem.Text);
                }
            }

            materialTreeView.KeyUp += MaterialTreeKeyUp;
        }

        private void MaterialTreeKeyUp(object sender, KeyEventArgs e)
        {
            foreach (var item in this.Menu.Items) {
                var menuItem = item as ToolStripMenuItemWithCommand;
                if (menuItem == null ||
                    menuItem.ShortcutKeys == Keys.None ||
                    menuItem.ShortcutKeys != e.KeyData) {
                    continue;
                }

                menuItem.Command.Execute();
                e.Handled = true;
                return;
            }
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
            Rename = new ToolStripMenuItemWithCommand();
            SetPath = new ToolStripMenuItemWithCommand();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            Copy = new ToolStripMenuItemWithCommand();
            Cut = new ToolStripMenuItemWithCommand();
            Remove = new ToolStripMenuItemWithCommand();
            PasteCopy = new ToolStripMenuItemWithCommand();
            PasteInstance = new ToolStripMenuItemWithCommand();
            ShowMatMap = new ToolStripMenuItemWithCommand();
            CollapseMaterials = new ToolStripMenuItemWithCommand();
            ExpandMaterials = new ToolStripMenuItemWithCommand();
            contextMenu = new System.Windows.Forms.ContextMenuStrip(components);
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.RevealinWindowsExplorerMenuItem = new Prinotix.Manager.Commands.ToolStripMenuItemWithCommand();
            contextMenu.SuspendLayout();
            SuspendLayout();
            //
            // Rename
            //
            Rename.Name = "Rename";
            Rename.ShortcutKeys = System.Windows.Forms.Keys.F2;
            Rename.Size = new System.Drawing.Size(157, 22);
            Rename.Text = "Rename";
            //
            // SetPath
            //
            SetPath.Name = "SetPath";
            SetPath.Size = new System.Drawing.Size(157, 22);
            SetPath.Text = "Set Path";
            //
            // toolStripSeparator2
            //
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(154, 6);
            //
            // Copy
            //
            Copy.Name = "Copy";
            Copy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control)));
            Copy.Size = new System.Drawing.Size(157, 22);
            Copy.Text = "Copy";
            //
            // Cut
            //
            Cut.Name = "Cut";
            Cut.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.X | System.Windows.Forms.Keys.Control)));
            Cut.Size = new System.Drawing.Size(157, 22);
            Cut.Text = "Cut";
            //
            // Remove
            //
            Remove.Name = "Remove";
            Remove.Size = new System.Drawing.Size(157, 22);
            Remove.Text = "Remove";
            //
            // PasteCopy
            //
            PasteCopy.Name = "PasteCopy";
            PasteCopy.Size = new System.Drawing.Size(157, 22);
            PasteCopy.Text = "Paste (Copy)";
            //
            // PasteInstance
            //
            PasteInstance.Name = "PasteInstance";
            PasteInstance.Size = new System.Drawing.Size(157, 22);
            PasteInstance.Text = "Paste (Instance)";
            //
            // ShowMatMap
            //
            ShowMatMap.Name = "ShowMatMap";
            ShowMatMap.Size = new System.Drawing.Size(157, 22);
            ShowMatMap.Text = "Show in ViewPort";
            //
            // RevealinWindowsExplorerMenuItem
            //
            this.RevealinWindowsExplorerMenuItem.Name = "revealInWindowsExplorerToolStripMenuItem";
            this.RevealinWindowsExplorerMenuItem.Size = new System.Drawing.Size(220, 22);
            this.RevealinWindowsExplorerMenuItem.Text = "Reveal in Windows Explorer";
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
            this.ShowMatMap,
            this.toolStripSeparator4,
            this.CollapseMaterials,
            this.ExpandMaterials,
            this.RevealinWindowsExplorerMenuItem});
            this.contextMenu.Name = "TreeViewContextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu.ShowCheckMargin = true;
            this.contextMenu.ShowImageMargin = false;
            this.contextMenu.Size = new System.Drawing.Size(158, 170);
            //
            // toolStripSeparator1
            //
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(154, 6);
            //
            // MaterialTreeViewMenu
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Name = "MaterialTreeViewMenu";
            contextMenu.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
