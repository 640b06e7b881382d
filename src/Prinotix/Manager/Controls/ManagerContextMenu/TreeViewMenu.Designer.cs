using Prinotix.Forms;
using Prinotix.Manager.Commands;

namespace Prinotix.Manager.Controls.ManagerContextMenu
{
    partial class TreeViewMenu
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private ToolStripMenuItemWithCommand NewCatalog;
        private ToolStripMenuItemWithCommand NewFolder;
        private ToolStripMenuItemWithCommand NewMaterialLibrary;
        private ToolStripMenuItemWithCommand AddFolder;
        private ToolStripMenuItemWithCommand SaveSceneMatToLibrary;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItemWithCommand Rename;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItemWithCommand IncludeToCatalog;
        private ToolStripMenuItemWithCommand ConvertToCatalog;
        private ToolStripMenuItemWithCommand MovetoTopLevel;
        private ToolStripMenuItemWithCommand MoveAbove;
        private ToolStripMenuItemWithCommand MoveBelow;
        private ToolStripMenuItemWithCommand SortByName;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItemWithCommand RefreshMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItemWithCommand Copy;
        private ToolStripMenuItemWithCommand Cut;
        private ToolStripMenuItemWithCommand Paste;
        private ToolStripMenuItemWithCommand ExtractArchive;
        private ToolStripMenuItemWithCommand DeletefromHardDrive;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItemWithCommand removeFolderFromDatabase;
        private ToolStripMenuItemWithCommand hideFolderFromTreeview;
        private ToolStripMenuItemWithCommand updateNodePath;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItemWithCommand AddtoBatchRenderRelink;
        private ToolStripMenuItemWithCommand AutoAssignPreviewItem;
        private ToolStripMenuItemWithCommand reclassifyAIMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItemWithCommand manageAssetFilesMenuItem;
        private ToolStripMenuItemWithCommand OpeninMaterialMapBrowser;
        private ToolStripMenuItemWithCommand RevealinWindowsExplorer;
        private System.Windows.Forms.ToolStripMenuItem customMenuToolStripMenuItem;
        private ContextMenuStripEx userCustomDropDown;
        private System.Windows.Forms.ToolStripMenuItem userAddCustomMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorCustom;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.NewCatalog = new ToolStripMenuItemWithCommand();
            this.NewFolder = new ToolStripMenuItemWithCommand();
            this.NewMaterialLibrary = new ToolStripMenuItemWithCommand();
            this.AddFolder = new ToolStripMenuItemWithCommand();
            this.SaveSceneMatToLibrary = new ToolStripMenuItemWithCommand();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.Rename = new ToolStripMenuItemWithCommand();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.ConvertToCatalog = new ToolStripMenuItemWithCommand();
            this.IncludeToCatalog = new ToolStripMenuItemWithCommand();
            this.MovetoTopLevel = new ToolStripMenuItemWithCommand();
            this.MoveAbove = new ToolStripMenuItemWithCommand();
            this.MoveBelow = new ToolStripMenuItemWithCommand();
            this.SortByName = new ToolStripMenuItemWithCommand();
            this.userCustomDropDown = new ContextMenuStripEx();
            this.customMenuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userAddCustomMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorCustom = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.RefreshMenuItem = new ToolStripMenuItemWithCommand();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.Copy = new ToolStripMenuItemWithCommand();
            this.Cut = new ToolStripMenuItemWithCommand();
            this.Paste = new ToolStripMenuItemWithCommand();
            this.DeletefromHardDrive = new ToolStripMenuItemWithCommand();
            this.ExtractArchive = new ToolStripMenuItemWithCommand();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.removeFolderFromDatabase = new ToolStripMenuItemWithCommand();
            this.hideFolderFromTreeview = new ToolStripMenuItemWithCommand();
            this.updateNodePath = new ToolStripMenuItemWithCommand();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.AddtoBatchRenderRelink = new ToolStripMenuItemWithCommand();
            this.AutoAssignPreviewItem = new ToolStripMenuItemWithCommand();
            this.reclassifyAIMenuItem = new ToolStripMenuItemWithCommand();
            this.OpeninMaterialMapBrowser = new ToolStripMenuItemWithCommand();
            this.manageAssetFilesMenuItem = new ToolStripMenuItemWithCommand();
            this.RevealinWindowsExplorer = new ToolStripMenuItemWithCommand();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // NewCatalog
            // 
            this.NewCatalog.Name = "AddCatalog";
            this.NewCatalog.Text = "New Catalog";
            // 
            // AddFolder
            // 
            this.AddFolder.Name = "AddFolder";
            this.AddFolder.Text = "Add Folder";
            // 
            // NewFolder
            // 
            this.NewFolder.Name = "NewFolder";
            this.NewFolder.Text = "New Folder";
            // 
            // NewMaterialLibrary
            // 
            this.NewMaterialLibrary.Name = "NewMaterialLibrary";
            this.NewMaterialLibrary.Text = "New Material Library";
            // 
            // SaveSceneMatToLibrary
            // 
            this.SaveSceneMatToLibrary.Name = "SaveSceneMatToLibrary";
            this.SaveSceneMatToLibrary.Text = "Save As";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // Rename
            // 
            this.Rename.Name = "Rename";
            this.Rename.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.Rename.Text = "Rename";
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            // 
            // IncludeToCatalog
            // 
            this.IncludeToCatalog.Name = "IncludeToCatalog";
            this.IncludeToCatalog.Text = "Include to Catalog";
            // 
            // ConvertToCatalog
            // 
            this.ConvertToCatalog.Name = "ConverttoCatalog";
            this.ConvertToCatalog.Text = "Convert to Catalog";
            // 
            // MovetoTopLevel
            // 
            this.MovetoTopLevel.Name = "MovetoTopLevel";
            this.MovetoTopLevel.Text = "Move to Top Level";
            // 
            // MoveAbove
            // 
            this.MoveAbove.Name = "MoveAbove";
            this.MoveAbove.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Up)));
            this.MoveAbove.Text = "Move Above";
            // 
            // MoveBelow
            // 
            this.MoveBelow.Name = "MoveBelow";
            this.MoveBelow.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Space)
            | System.Windows.Forms.Keys.Back)));
            this.MoveBelow.Text = "Move Below";
            // 
            // SortByName
            // 
            this.SortByName.Name = "SortByName";
            this.SortByName.Text = "Sort By Name";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // RefreshMenuItem
            // 
            this.RefreshMenuItem.Name = "Refresh";
            this.RefreshMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.RefreshMenuItem.Text = "Refresh";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            // 
            // Copy
            // 
            this.Copy.Name = "Copy";
            this.Copy.Text = "Copy";
            // 
            // Cut
            // 
            this.Cut.Name = "Cut";
            this.Cut.Text = "Cut";
            // 
            // Paste
            // 
            this.Paste.Name = "Paste";
            this.Paste.Text = "Paste";
            // 
            // DeletefromHardDrive
            // 
            this.DeletefromHardDrive.Name = "DeletefromHardDrive";
            this.DeletefromHardDrive.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.DeletefromHardDrive.Text = "Delete from Drive";
            // 
            // ExtractArchive
            // 
            this.ExtractArchive.Name = "ExtractArchive";
            this.ExtractArchive.Text = "Extract";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            // 
            // removeFolderFromDatabase
            // 
            this.removeFolderFromDatabase.Name = "removeFolderFromDatabase";
            this.removeFolderFromDatabase.Text = "Hide folder from \"Models\" category";
            // 
            // hideFolderFromTreeview
            // 
            this.hideFolderFromTreeview.Name = "hideFolderFromTreeview";
            this.hideFolderFromTreeview.Text = "Hide folder from \"Models\" category";
            // 
            // updateNodePath
            // 
            this.updateNodePath.Name = "updateNodePath";
            this.updateNodePath.Text = "Update Path";
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            // 
            // AddtoBatchRenderRelink
            // 
            this.AddtoBatchRenderRelink.Name = "AddtoBatchRenderRelink";
            this.AddtoBatchRenderRelink.Text = "Add to Batch Render&Relink";
            // 
            // AutoAssignPreviewItem
            // 
            this.AutoAssignPreviewItem.Name = "AutoAssignPreviewItem";
            this.AutoAssignPreviewItem.Text = "Auto-Assign Previews";
            // 
            // reclassifyAIMenuItem
            // 
            this.reclassifyAIMenuItem.Name = "reclassifyAIMenuItem";
            this.reclassifyAIMenuItem.Text = "Reclassify AI";
            // 
            // manageAssetFilesMenuItem
            // 
            this.manageAssetFilesMenuItem.Name = "manageAssetFilesMenuItem";
            this.manageAssetFilesMenuItem.Text = "Manage Asset Files";
            // 
            // OpeninMaterialMapBrowser
            // 
            this.OpeninMaterialMapBrowser.Name = "OpeninMaterialMapBrowser";
            this.OpeninMaterialMapBrowser.Text = "Open in Material/Map Browser";
            // 
            // RevealinWindowsExplorer
            // 
            this.RevealinWindowsExplorer.Name = "RevealinWindowsExplorer";
            this.RevealinWindowsExplorer.Text = "Reveal in Windows Explorer";

            // 
            // userCustomDropDown
            // 
            this.userCustomDropDown.Items.Add(this.userAddCustomMenuItem);
            this.userCustomDropDown.Name = "userCustomDropDown";
            this.userCustomDropDown.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.userCustomDropDown.ShowImageMargin = false;
            this.userCustomDropDown.Size = new System.Drawing.Size(160, 48);
            // 
            // customMenuToolStripMenuItem
            // 
            this.customMenuToolStripMenuItem.DropDown = this.userCustomDropDown;
            this.customMenuToolStripMenuItem.Name = "customMenuToolStripMenuItem";
            this.customMenuToolStripMenuItem.Text = "Custom Menu";
            // 
            // userAddCustomMenuItem
            // 
            this.userAddCustomMenuItem.Name = "userAddCustomMenuItem";
            this.userAddCustomMenuItem.Size = new System.Drawing.Size(155, 22);
            this.userAddCustomMenuItem.Text = "Customize User Interface";
            this.userAddCustomMenuItem.AutoSize = true;
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewFolder,
            this.NewCatalog,
            this.AddFolder,
            this.NewMaterialLibrary,
            this.SaveSceneMatToLibrary,
            this.toolStripSeparator1,
            this.Rename,
            this.toolStripSeparator7,
            this.IncludeToCatalog,
            this.ConvertToCatalog,
            this.MovetoTopLevel,
            this.MoveAbove,
            this.MoveBelow,
            this.SortByName,
            this.toolStripSeparator3,
            this.RefreshMenuItem,
            this.toolStripSeparator4,
            this.Copy,
            this.Cut,
            this.Paste,
            this.ExtractArchive,
            this.DeletefromHardDrive,
            this.toolStripSeparator5,
            this.hideFolderFromTreeview,
            this.removeFolderFromDatabase,
            this.updateNodePath,
            this.toolStripSeparator6,
            this.customMenuToolStripMenuItem,
            this.toolStripSeparatorCustom,
            this.AddtoBatchRenderRelink,
            this.AutoAssignPreviewItem,
            this.reclassifyAIMenuItem,
            this.toolStripSeparator8,
            this.manageAssetFilesMenuItem,
            this.OpeninMaterialMapBrowser,
            this.RevealinWindowsExplorer});
            this.contextMenu.Name = "TreeViewContextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu.ShowImageMargin = false;
            this.contextMenu.ShowCheckMargin = true;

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
