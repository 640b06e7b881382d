using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Manager.Controls;
using System.Diagnostics;
using Prinotix.Manager.Controls.MaterialPreview;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.ManagerObjects;
using System.Collections.Concurrent;
using System.IO;
using Prinotix.Drawing.ColorConverter;
using Prinotix.Resources.Properties;
using static Prinotix.Maxscript.MaxscriptUtility;

namespace Prinotix.Manager
{
    public sealed partial class BatchRenderRelink: MetroForm
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BatchRenderRelink));
            this.findReplacePanel = new System.Windows.Forms.Panel();
            this.findReplaceGroupBox = new Prinotix.Forms.GroupBox();
            this.panelFindReplace = new System.Windows.Forms.Panel();
            this.btnCopyText = new Prinotix.Forms.Button();
            this.edtFindText = new Prinotix.Forms.TextBoxEx();
            this.edtReplace = new Prinotix.Forms.TextBoxEx();
            this.findLabel = new Prinotix.Forms.Label();
            this.chkIgnoreCase = new Prinotix.Forms.CheckBox();
            this.replaceLabel = new Prinotix.Forms.Label();
            this.closeItem = new Prinotix.Forms.ToolStripButtonsMenuItem();
            this.collectPanel = new Prinotix.Manager.Controls.CollectPanel();
            this.panelCollectRightParent = new System.Windows.Forms.Panel();
            this.SetRelativePath = new Prinotix.Forms.Button();
            this.btnSetArchivePath = new Prinotix.Forms.Button();
            this.textBoxArchivePath = new Prinotix.Forms.ComboBoxEx();
            this.splitContainerBottom = new System.Windows.Forms.SplitContainer();
            this.splitContainerTop = new System.Windows.Forms.SplitContainer();
            this.groupBoxModel = new Prinotix.Forms.GroupBox();
            this.ModelFolders = new Prinotix.Forms.ListViewExtended();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.BatchContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.BatchMenuItemExpandFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripLevel = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.allunlimitedDethToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.currentDirsOnlyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.levelsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.levelsToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.levelsToolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.BatchMenuItemExpandFiles = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.BatchMenuItemRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.BatchMenuItemLoad = new System.Windows.Forms.ToolStripMenuItem();
            this.BatchMenuItemExplore = new System.Windows.Forms.ToolStripMenuItem();
            this.panelModels = new System.Windows.Forms.Panel();
            this.AddModelsFolder = new Prinotix.Forms.Button();
            this.AddModelFiles = new Prinotix.Forms.Button();
            this.RemoveModelFolders = new Prinotix.Forms.Button();
            this.groupBoxMaterial = new Prinotix.Forms.GroupBox();
            this.MaterialFolders = new Prinotix.Forms.ListViewExtended();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.panelMaterials = new System.Windows.Forms.Panel();
            this.AddMaterialsFolder = new Prinotix.Forms.Button();
            this.AddMaterialFiles = new Prinotix.Forms.Button();
            this.RemoveMaterialFolders = new Prinotix.Forms.Button();
            this.groupBoxIES = new Prinotix.Forms.GroupBox();
            this.IesFolders = new Prinotix.Forms.ListViewExtended();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.panelIesFolder = new System.Windows.Forms.Panel();
            this.panelParentIes = new System.Windows.Forms.Panel();
            this.AddIesFolder = new Prinotix.Forms.Button();
            this.AddIesFiles = new Prinotix.Forms.Button();
            this.RemoveIesFolders = new Prinotix.Forms.Button();
            this.IncludeSubFolders = new Prinotix.Forms.CheckBox();
            this.customizeToolStripMenuItem = new Prinotix.Forms.ContextMenuStripEx();
            this.logFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.keepALogFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openLogDirectoryMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.useDarkThemeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.renderSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemHelp = new Prinotix.Forms.ContextMenuStripEx();
            this.HelpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.VideoTutorsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorActivate = new System.Windows.Forms.ToolStripSeparator();
            this.ActivateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.SupportRequestMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorUpdates = new System.Windows.Forms.ToolStripSeparator();
            this.ChekUpdateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.SetScriptFileButton = new Prinotix.Forms.Button();
            this.button3dExtension = new Prinotix.Forms.Button();
            this.contextMenuStrip3dExtension = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.panelIes = new System.Windows.Forms.Panel();
            this.panelMainTop = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBoxBatchRendSettings = new Prinotix.Forms.GroupBox();
            this.RenderSettingsButton = new Prinotix.Forms.Button();
            this.RenderBatchCheckBox = new Prinotix.Forms.CheckBox();
            this.SkipExistingImages = new Prinotix.Forms.CheckBox();
            this.groupBoxBatchCollectSettings = new Prinotix.Forms.GroupBox();
            this.CheckBoxBatchCollectSearchInSubDirs = new Prinotix.Forms.CheckBox();
            this.panelCollectArchive = new System.Windows.Forms.Panel();
            this.BatchCollectFiles = new Prinotix.Forms.CheckBox();
            this.BatchArchiveFiles = new Prinotix.Forms.CheckBox();
            this.CheckBoxEnableBatchAssetTracking = new Prinotix.Forms.CheckBox();
            this.panelRelink = new System.Windows.Forms.Panel();
            this.panelFastRelink = new System.Windows.Forms.Panel();
            this.BatchFastRelink = new Prinotix.Forms.CheckBox();
            this.CheckBoxBatchSearchRelink = new Prinotix.Forms.CheckBox();
            this.CheckBoxBatchFindReplace = new Prinotix.Forms.CheckBox();
            this.panelScript = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBoxUseScript = new Prinotix.Forms.GroupBox();
            this.UseScriptCheckBox = new Prinotix.Forms.CheckBox();
            this.panelPostOpenScript = new System.Windows.Forms.Panel();
            this.EditScriptButton = new Prinotix.Forms.Button();
            this.ExecuteScriptButton = new Prinotix.Forms.Button();
            this.ScriptTextBox = new Prinotix.Forms.TextBoxEx();
            this.panelMainBottom = new System.Windows.Forms.Panel();
            this.groupBoxIncludeAssetTypes = new Prinotix.Forms.GroupBox();
            this.chkIncludeIES = new Prinotix.Forms.CheckBox();
            this.chkIncludeMaterials = new Prinotix.Forms.CheckBox();
            this.chkIncludeModels = new Prinotix.Forms.CheckBox();
            this.panelStart = new System.Windows.Forms.Panel();
            this.ButtonStart = new Prinotix.Forms.Button();
            this.findReplacePanel.SuspendLayout();
            this.findReplaceGroupBox.SuspendLayout();
            this.panelFindReplace.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerBottom)).BeginInit();
            this.splitContainerBottom.Panel1.SuspendLayout();
            this.splitContainerBottom.Panel2.SuspendLayout();
            this.splitContainerBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTop)).BeginInit();
            this.splitContainerTop.Panel1.SuspendLayout();
            this.splitContainerTop.Panel2.SuspendLayout();
            this.splitContainerTop.SuspendLayout();
            this.groupBoxModel.SuspendLayout();
            this.BatchContextMenu.SuspendLayout();
            this.contextMenuStripLevel.SuspendLayout();
            this.panelModels.SuspendLayout();
            this.groupBoxMaterial.SuspendLayout();
            this.panelMaterials.SuspendLayout();
            this.groupBoxIES.SuspendLayout();
            this.panelIesFolder.SuspendLayout();
            this.contextMenuStrip3dExtension.SuspendLayout();
            this.panelParentIes.SuspendLayout();
            this.panelIes.SuspendLayout();
            this.panelRelink.SuspendLayout();
            this.panelFastRelink.SuspendLayout();
            this.panelMainTop.SuspendLayout();
            this.groupBoxBatchRendSettings.SuspendLayout();
            this.groupBoxBatchCollectSettings.SuspendLayout();
            this.panelScript.SuspendLayout();
            this.groupBoxUseScript.SuspendLayout();
            this.panelPostOpenScript.SuspendLayout();
            this.panelMainBottom.SuspendLayout();
            this.groupBoxIncludeAssetTypes.SuspendLayout();
            this.panelStart.SuspendLayout();
            this.panelCollectRightParent.SuspendLayout();
            this.collectPanel.CollectRightPanel.SuspendLayout();
            this.collectPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // findReplacePanel
            // 
            this.findReplacePanel.AutoSize = true;
            this.findReplacePanel.Controls.Add(this.findReplaceGroupBox);
            this.findReplacePanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.findReplacePanel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.findReplacePanel.Location = new System.Drawing.Point(0, 509);
            this.findReplacePanel.Name = "findReplacePanel";
            this.findReplacePanel.Size = new System.Drawing.Size(542, 96);
            this.findReplacePanel.TabIndex = 5;
            this.findReplacePanel.Visible = false;
            // 
            // findReplaceGroupBox
            // 
            this.findReplaceGroupBox.Controls.Add(this.panelFindReplace);
            this.findReplaceGroupBox.Controls.Add(this.findLabel);
            this.findReplaceGroupBox.Controls.Add(this.chkIgnoreCase);
            this.findReplaceGroupBox.Controls.Add(this.replaceLabel);
            this.findReplaceGroupBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.findReplaceGroupBox.Location = new System.Drawing.Point(2, 6);
            this.findReplaceGroupBox.Name = "findReplaceGroupBox";
            this.findReplaceGroupBox.Size = new System.Drawing.Size(401, 87);
            this.findReplaceGroupBox.TabIndex = 0;
            this.findReplaceGroupBox.TabStop = false;
            this.findReplaceGroupBox.Text = "Find&&Replace";
            // 
            // panelFindReplace
            // 
            this.panelFindReplace.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelFindReplace.Controls.Add(this.btnCopyText);
            this.panelFindReplace.Controls.Add(this.edtFindText);
            this.panelFindReplace.Controls.Add(this.edtReplace);
            this.panelFindReplace.Location = new System.Drawing.Point(2, 33);
            this.panelFindReplace.Name = "panelFindReplace";
            this.panelFindReplace.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.panelFindReplace.Size = new System.Drawing.Size(394, 20);
            this.panelFindReplace.TabIndex = 1;
            // 
            // btnCopyText
            // 
            this.btnCopyText.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnCopyText.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnCopyText.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnCopyText.Location = new System.Drawing.Point(180, 0);
            this.btnCopyText.Name = "btnCopyText";
            this.btnCopyText.Size = new System.Drawing.Size(35, 20);
            this.btnCopyText.TabIndex = 3;
            this.btnCopyText.Text = ">";
            this.toolTip1.SetToolTip(this.btnCopyText, "Copy");
            // 
            // edtFindText
            // 
            this.edtFindText.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.edtFindText.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.edtFindText.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.edtFindText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtFindText.Dock = System.Windows.Forms.DockStyle.Left;
            this.edtFindText.ForeColor = System.Drawing.SystemColors.ControlText;
            this.edtFindText.Location = new System.Drawing.Point(10, 0);
            this.edtFindText.Name = "edtFindText";
            this.edtFindText.Placeholder = null;
            this.edtFindText.Size = new System.Drawing.Size(170, 20);
            this.edtFindText.TabIndex = 1;
            // 
            // edtReplace
            // 
            this.edtReplace.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.edtReplace.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.edtReplace.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.edtReplace.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtReplace.Dock = System.Windows.Forms.DockStyle.Right;
            this.edtReplace.ForeColor = System.Drawing.SystemColors.ControlText;
            this.edtReplace.Location = new System.Drawing.Point(214, 0);
            this.edtReplace.Name = "edtReplace";
            this.edtReplace.Placeholder = null;
            this.edtReplace.Size = new System.Drawing.Size(170, 20);
            this.edtReplace.TabIndex = 5;
            // 
            // findLabel
            // 
            this.findLabel.Location = new System.Drawing.Point(8, 16);
            this.findLabel.Name = "findLabel";
            this.findLabel.Size = new System.Drawing.Size(100, 16);
            this.findLabel.TabIndex = 0;
            this.findLabel.Text = "Find:";
            // 
            // chkIgnoreCase
            // 
            this.chkIgnoreCase.AutoSize = true;
            this.chkIgnoreCase.Checked = true;
            this.chkIgnoreCase.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIgnoreCase.Location = new System.Drawing.Point(12, 59);
            this.chkIgnoreCase.Name = "chkIgnoreCase";
            this.chkIgnoreCase.Size = new System.Drawing.Size(82, 18);
            this.chkIgnoreCase.TabIndex = 2;
            this.chkIgnoreCase.Text = "Ignore Case";
            // 
            // replaceLabel
            // 
            this.replaceLabel.Location = new System.Drawing.Point(221, 14);
            this.replaceLabel.Name = "replaceLabel";
            this.replaceLabel.Size = new System.Drawing.Size(100, 16);
            this.replaceLabel.TabIndex = 4;
            this.replaceLabel.Text = "Replace:";
            // 
            // closeItem
            // 
            this.closeItem.BackColor = System.Drawing.Color.Transparent;
            this.closeItem.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.closeItem.Name = "closeItem";
            this.closeItem.Size = new System.Drawing.Size(155, 22);
            this.closeItem.UseEditButton = false;
            this.closeItem.UseRemoveButton = true;
            // 
            // collectPanel
            //  
            this.collectPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.collectPanel.Location = new System.Drawing.Point(0, 463);
            this.collectPanel.Name = "collectPanel";
            this.collectPanel.Padding = new System.Windows.Forms.Padding(2, 4, 2, 6);
            this.collectPanel.Size = new System.Drawing.Size(542, 155);
            this.collectPanel.BorderStyle = BorderStyle.None;
            this.collectPanel.Controls.Add(panelCollectRightParent);
            this.collectPanel.TabIndex = 4;
            this.collectPanel.MouseDown += CaptionMessage;
            //
            // collectRightPanel
            // 
            this.collectPanel.CollectRightPanel.Size = new System.Drawing.Size(400, 155);
            //
            // panelCollectRightParent
            // 
            this.panelCollectRightParent.Controls.Add(this.collectPanel.CollectRightPanel);
            this.collectPanel.CollectRightPanel.Dock = DockStyle.Fill;
            this.panelCollectRightParent.Dock = DockStyle.Left;
            this.panelCollectRightParent.BorderStyle = BorderStyle.FixedSingle;
            this.panelCollectRightParent.Location = new System.Drawing.Point(0, 463);
            this.panelCollectRightParent.Name = "panelCollectRightParent";
            this.panelCollectRightParent.Size = new System.Drawing.Size(400, 155);
            this.panelCollectRightParent.Padding = new System.Windows.Forms.Padding(6);
            // 
            // SetRelativePath
            // 
            this.SetRelativePath.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.SetRelativePath.Location = new System.Drawing.Point(350, 0);
            this.SetRelativePath.Name = "SetRelativePath";
            this.SetRelativePath.Size = new System.Drawing.Size(20, 20);
            this.SetRelativePath.TabIndex = 5;
            this.SetRelativePath.Text = "R";
            this.toolTip1.SetToolTip(this.SetRelativePath, "Set relative paths");
            // 
            // btnSetArchivePath
            // 
            this.btnSetArchivePath.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnSetArchivePath.Location = new System.Drawing.Point(350, 0);
            this.btnSetArchivePath.Margin = new System.Windows.Forms.Padding(0);
            this.btnSetArchivePath.Name = "btnSetArchivePath";
            this.btnSetArchivePath.Size = new System.Drawing.Size(26, 20);
            this.btnSetArchivePath.TabIndex = 4;
            this.btnSetArchivePath.Text = "...";
            this.btnSetArchivePath.Visible = false;
            this.toolTip1.SetToolTip(this.btnSetArchivePath, "Set path");
            // 
            // textBoxArchivePath
            //
            this.textBoxArchivePath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.textBoxArchivePath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.textBoxArchivePath.Location = new System.Drawing.Point(0, 0);
            this.textBoxArchivePath.Name = "textBoxArchivePath";
            this.textBoxArchivePath.Padding = new System.Windows.Forms.Padding(2);
            this.textBoxArchivePath.Size = new System.Drawing.Size(348, 22);
            this.textBoxArchivePath.TabIndex = 3;
            this.textBoxArchivePath.Visible = false;
            //
            // splitContainerBottom
            // 
            this.splitContainerBottom.BorderStyle = BorderStyle.None;
            this.splitContainerBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerBottom.IsSplitterFixed = true;
            this.splitContainerBottom.Location = new System.Drawing.Point(0, 32);
            this.splitContainerBottom.Name = "splitContainerBottom";
            this.splitContainerBottom.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerBottom.Panel1
            // 
            this.splitContainerBottom.Panel1.Controls.Add(this.splitContainerTop);
            this.splitContainerBottom.Panel1.Padding = new System.Windows.Forms.Padding(2);
            this.splitContainerBottom.Panel1MinSize = 100;
            // 
            // splitContainerBottom.Panel2
            // 
            this.splitContainerBottom.Panel2.Controls.Add(this.panelParentIes);
            this.splitContainerBottom.Panel2.Padding = new System.Windows.Forms.Padding(3);
            this.splitContainerBottom.Panel2MinSize = 100;
            this.splitContainerBottom.Size = new System.Drawing.Size(542, 431);
            this.splitContainerBottom.SplitterDistance = 206;
            this.splitContainerBottom.SplitterWidth = 1;
            this.splitContainerBottom.TabIndex = 1;
            // 
            // splitContainerTop
            // 
            this.splitContainerTop.BorderStyle = BorderStyle.None;
            this.splitContainerTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerTop.IsSplitterFixed = true;
            this.splitContainerTop.Location = new System.Drawing.Point(0, 0);
            this.splitContainerTop.Name = "splitContainerTop";
            this.splitContainerTop.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerTop.Panel1
            // 
            this.splitContainerTop.Panel1.Controls.Add(this.groupBoxModel);
            this.splitContainerTop.Panel1.Padding = new System.Windows.Forms.Padding(0);
            this.splitContainerTop.Panel1MinSize = 100;
            // 
            // splitContainerTop.Panel2
            // 
            this.splitContainerTop.Panel2.Controls.Add(this.groupBoxMaterial);
            this.splitContainerTop.Panel2.Padding = new System.Windows.Forms.Padding(0);
            this.splitContainerTop.Panel2MinSize = 100;
            this.splitContainerTop.Size = new System.Drawing.Size(542, 206);
            this.splitContainerTop.SplitterDistance = 100;
            this.splitContainerTop.TabIndex = 0;
            //
            // groupBoxModel
            // 
            this.groupBoxModel.Controls.Add(this.ModelFolders);
            this.groupBoxModel.Controls.Add(this.panelModels);
            this.groupBoxModel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxModel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxModel.Location = new System.Drawing.Point(3, 3);
            this.groupBoxModel.Name = "groupBoxModel";
            this.groupBoxModel.Size = new System.Drawing.Size(534, 92);
            this.groupBoxModel.TabIndex = 2;
            this.groupBoxModel.TabStop = false;
            this.groupBoxModel.Text = "3d Models : ";
            // 
            // ModelFolders
            // 
            this.ModelFolders.CheckBoxes = true;
            this.ModelFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3});
            this.ModelFolders.ContextMenuStrip = this.BatchContextMenu;
            this.ModelFolders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ModelFolders.FullRowSelect = true;
            this.ModelFolders.GridLines = true;
            this.ModelFolders.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.ModelFolders.HideSelection = false;
            this.ModelFolders.Location = new System.Drawing.Point(119, 16);
            this.ModelFolders.Name = "ModelFolders";
            this.ModelFolders.ShowItemToolTips = true;
            this.ModelFolders.Size = new System.Drawing.Size(412, 73);
            this.ModelFolders.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.ModelFolders.TabIndex = 0;
            this.ModelFolders.Tag = Prinotix.Forms.ShellControls.TreeViewType.Meshes;
            this.ModelFolders.UseCompatibleStateImageBehavior = false;
            this.ModelFolders.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Width = 270;
            // 
            // BatchContextMenu
            // 
            this.BatchContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.BatchMenuItemExpandFolder,
            this.BatchMenuItemExpandFiles,
            this.toolStripSeparator2,
            this.BatchMenuItemRemove,
            this.toolStripSeparator3,
            this.BatchMenuItemLoad,
            this.BatchMenuItemExplore});
            this.BatchContextMenu.Name = "BatchContextMenu";
            this.BatchContextMenu.ShowImageMargin = false;
            this.BatchContextMenu.Size = new System.Drawing.Size(167, 126);
            // 
            // BatchMenuItemExpandFolder
            // 
            this.BatchMenuItemExpandFolder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.BatchMenuItemExpandFolder.DropDown = this.contextMenuStripLevel;
            this.BatchMenuItemExpandFolder.Name = "BatchMenuItemExpandFolder";
            this.BatchMenuItemExpandFolder.Size = new System.Drawing.Size(166, 22);
            this.BatchMenuItemExpandFolder.Text = "Expand to Folders";
            // 
            // contextMenuStripLevel
            // 
            this.contextMenuStripLevel.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.allunlimitedDethToolStripMenuItem,
            this.currentDirsOnlyToolStripMenuItem,
            this.levelsToolStripMenuItem1,
            this.levelsToolStripMenuItem2,
            this.levelsToolStripMenuItem3});
            this.contextMenuStripLevel.Name = "contextMenuStripLevel";
            this.contextMenuStripLevel.OwnerItem = this.BatchMenuItemExpandFiles;
            this.contextMenuStripLevel.ShowImageMargin = false;
            this.contextMenuStripLevel.Size = new System.Drawing.Size(158, 114);
            // 
            // allunlimitedDethToolStripMenuItem
            // 
            this.allunlimitedDethToolStripMenuItem.Name = "allunlimitedDethToolStripMenuItem";
            this.allunlimitedDethToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.allunlimitedDethToolStripMenuItem.Tag = -1;
            this.allunlimitedDethToolStripMenuItem.Text = "all (unlimited depth)";
            // 
            // currentDirsOnlyToolStripMenuItem
            // 
            this.currentDirsOnlyToolStripMenuItem.Name = "currentDirsOnlyToolStripMenuItem";
            this.currentDirsOnlyToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.currentDirsOnlyToolStripMenuItem.Tag = 0;
            this.currentDirsOnlyToolStripMenuItem.Text = "current dir(s) only";
            // 
            // levelsToolStripMenuItem1
            //  
            this.levelsToolStripMenuItem1.Name = "levelsToolStripMenuItem1";
            this.levelsToolStripMenuItem1.Size = new System.Drawing.Size(157, 22);
            this.levelsToolStripMenuItem1.Tag = 1;
            this.levelsToolStripMenuItem1.Text = "1 level(s)";
            // 
            // levelsToolStripMenuItem2
            //  
            this.levelsToolStripMenuItem2.Name = "levelsToolStripMenuItem2";
            this.levelsToolStripMenuItem2.Size = new System.Drawing.Size(157, 22);
            this.levelsToolStripMenuItem2.Tag = 2;
            this.levelsToolStripMenuItem2.Text = "2 level(s)";
            // 
            // levelsToolStripMenuItem3
            //  
            this.levelsToolStripMenuItem3.Name = "levelsToolStripMenuItem3";
            this.levelsToolStripMenuItem3.Size = new System.Drawing.Size(157, 22);
            this.levelsToolStripMenuItem3.Tag = 3;
            this.levelsToolStripMenuItem3.Text = "3 level(s)";
            // 
            // BatchMenuItemExpandFiles
            // 
            this.BatchMenuItemExpandFiles.DropDown = this.contextMenuStripLevel;
            this.BatchMenuItemExpandFiles.Name = "BatchMenuItemExpandFiles";
            this.BatchMenuItemExpandFiles.Size = new System.Drawing.Size(166, 22);
            this.BatchMenuItemExpandFiles.Text = "Expand to Files";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(163, 6);
            // 
            // BatchMenuItemRemove
            // 
            this.BatchMenuItemRemove.Name = "BatchMenuItemRemove";
            this.BatchMenuItemRemove.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.BatchMenuItemRemove.Size = new System.Drawing.Size(166, 22);
            this.BatchMenuItemRemove.Text = "Remove from List";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(163, 6);
            // 
            // BatchMenuItemLoad
            // 
            this.BatchMenuItemLoad.Name = "BatchMenuItemLoad";
            this.BatchMenuItemLoad.Size = new System.Drawing.Size(166, 22);
            this.BatchMenuItemLoad.Text = "Load file";
            // 
            // BatchMenuItemExplore
            // 
            this.BatchMenuItemExplore.Name = "BatchMenuItemExplore";
            this.BatchMenuItemExplore.Size = new System.Drawing.Size(166, 22);
            this.BatchMenuItemExplore.Text = "Explore";
            // 
            // panelModels
            // 
            this.panelModels.Controls.Add(this.AddModelsFolder);
            this.panelModels.Controls.Add(this.AddModelFiles);
            this.panelModels.Controls.Add(this.RemoveModelFolders);
            this.panelModels.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelModels.Location = new System.Drawing.Point(3, 16);
            this.panelModels.Name = "panelModels";
            this.panelModels.Padding = new System.Windows.Forms.Padding(2);
            this.panelModels.Size = new System.Drawing.Size(116, 73);
            this.panelModels.TabIndex = 1;
            this.panelModels.MouseDown += CaptionMessage;
            // 
            // AddModelsFolder
            // 
            this.AddModelsFolder.AutoSize = true;
            this.AddModelsFolder.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AddModelsFolder.Location = new System.Drawing.Point(2, -9);
            this.AddModelsFolder.Name = "AddModelsFolder";
            this.AddModelsFolder.Size = new System.Drawing.Size(112, 26);
            this.AddModelsFolder.TabIndex = 2;
            this.AddModelsFolder.Text = "Add Folder";
            // 
            // AddModelFiles
            // 
            this.AddModelFiles.AutoSize = true;
            this.AddModelFiles.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AddModelFiles.Location = new System.Drawing.Point(2, 17);
            this.AddModelFiles.Name = "AddModelFiles";
            this.AddModelFiles.Size = new System.Drawing.Size(112, 27);
            this.AddModelFiles.TabIndex = 2;
            this.AddModelFiles.Text = "Add Files";
            // 
            // RemoveModelFolders
            // 
            this.RemoveModelFolders.AutoSize = true;
            this.RemoveModelFolders.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.RemoveModelFolders.Location = new System.Drawing.Point(2, 44);
            this.RemoveModelFolders.Name = "RemoveModelFolders";
            this.RemoveModelFolders.Size = new System.Drawing.Size(112, 27);
            this.RemoveModelFolders.TabIndex = 0;
            this.RemoveModelFolders.Text = "Remove";
            // 
            // groupBoxMaterial
            // 
            this.groupBoxMaterial.Controls.Add(this.MaterialFolders);
            this.groupBoxMaterial.Controls.Add(this.panelMaterials);
            this.groupBoxMaterial.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxMaterial.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxMaterial.Location = new System.Drawing.Point(3, 3);
            this.groupBoxMaterial.Name = "groupBoxMaterial";
            this.groupBoxMaterial.Size = new System.Drawing.Size(534, 94);
            this.groupBoxMaterial.TabIndex = 1;
            this.groupBoxMaterial.TabStop = false;
            this.groupBoxMaterial.Text = "Materials :";
            // 
            // MaterialFolders
            // 
            this.MaterialFolders.CheckBoxes = true;
            this.MaterialFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2});
            this.MaterialFolders.ContextMenuStrip = this.BatchContextMenu;
            this.MaterialFolders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MaterialFolders.FullRowSelect = true;
            this.MaterialFolders.GridLines = true;
            this.MaterialFolders.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.MaterialFolders.HideSelection = false;
            this.MaterialFolders.Location = new System.Drawing.Point(119, 16);
            this.MaterialFolders.Name = "MaterialFolders";
            this.MaterialFolders.SelectByKeyBoard = false;
            this.MaterialFolders.ShowItemToolTips = true;
            this.MaterialFolders.Size = new System.Drawing.Size(412, 75);
            this.MaterialFolders.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.MaterialFolders.TabIndex = 0;
            this.MaterialFolders.Tag = Prinotix.Forms.ShellControls.TreeViewType.Materials;
            this.MaterialFolders.UseCompatibleStateImageBehavior = false;
            this.MaterialFolders.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Width = 270;
            // 
            // panelMaterials
            // 
            this.panelMaterials.Controls.Add(this.AddMaterialsFolder);
            this.panelMaterials.Controls.Add(this.AddMaterialFiles);
            this.panelMaterials.Controls.Add(this.RemoveMaterialFolders);
            this.panelMaterials.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelMaterials.Location = new System.Drawing.Point(3, 16);
            this.panelMaterials.Name = "panelMaterials";
            this.panelMaterials.Padding = new System.Windows.Forms.Padding(2);
            this.panelMaterials.Size = new System.Drawing.Size(116, 75);
            this.panelMaterials.TabIndex = 1;
            this.panelMaterials.MouseDown += CaptionMessage;
            // 
            // AddMaterialsFolder
            //  
            this.AddMaterialsFolder.AutoSize = true;
            this.AddMaterialsFolder.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AddMaterialsFolder.Location = new System.Drawing.Point(2, -7);
            this.AddMaterialsFolder.Name = "AddMaterialsFolder";
            this.AddMaterialsFolder.Size = new System.Drawing.Size(112, 26);
            this.AddMaterialsFolder.TabIndex = 2;
            this.AddMaterialsFolder.Text = "Add Folder";
            // 
            // AddMaterialFiles
            // 
            this.AddMaterialFiles.AutoSize = true;
            this.AddMaterialFiles.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AddMaterialFiles.Location = new System.Drawing.Point(2, 19);
            this.AddMaterialFiles.Name = "AddMaterialFiles";
            this.AddMaterialFiles.Size = new System.Drawing.Size(112, 27);
            this.AddMaterialFiles.TabIndex = 2;
            this.AddMaterialFiles.Text = "Add Files";
            // 
            // RemoveMaterialFolders
            // 
            this.RemoveMaterialFolders.AutoSize = true;
            this.RemoveMaterialFolders.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.RemoveMaterialFolders.Location = new System.Drawing.Point(2, 46);
            this.RemoveMaterialFolders.Name = "RemoveMaterialFolders";
            this.RemoveMaterialFolders.Size = new System.Drawing.Size(112, 27);
            this.RemoveMaterialFolders.TabIndex = 0;
            this.RemoveMaterialFolders.Text = "Remove";
            // 
            // panelParentIes
            // 
            this.panelParentIes.Controls.Add(this.groupBoxIES);
            this.panelParentIes.Padding = new System.Windows.Forms.Padding(0);
            this.panelParentIes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelParentIes.Location = new System.Drawing.Point(0, 0);
            this.panelParentIes.Name = "panelParentIes";
            this.panelParentIes.Size = new System.Drawing.Size(534, 216);
            this.panelParentIes.TabStop = false;
            // 
            // groupBoxIES
            // 
            this.groupBoxIES.Controls.Add(this.IesFolders);
            this.groupBoxIES.Controls.Add(this.panelIesFolder);
            this.groupBoxIES.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxIES.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxIES.Location = new System.Drawing.Point(3, 3);
            this.groupBoxIES.Name = "groupBoxIES";
            this.groupBoxIES.Size = new System.Drawing.Size(534, 216);
            this.groupBoxIES.TabIndex = 0;
            this.groupBoxIES.TabStop = false;
            this.groupBoxIES.Text = "IES :";
            // 
            // IesFolders
            // 
            this.IesFolders.CheckBoxes = true;
            this.IesFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.IesFolders.ContextMenuStrip = this.BatchContextMenu;
            this.IesFolders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.IesFolders.FullRowSelect = true;
            this.IesFolders.GridLines = true;
            this.IesFolders.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.IesFolders.HideSelection = false;
            this.IesFolders.Location = new System.Drawing.Point(119, 16);
            this.IesFolders.Name = "IesFolders";
            this.IesFolders.ShowItemToolTips = true;
            this.IesFolders.Size = new System.Drawing.Size(412, 197);
            this.IesFolders.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.IesFolders.TabIndex = 0;
            this.IesFolders.Tag = Prinotix.Forms.ShellControls.TreeViewType.IES;
            this.IesFolders.UseCompatibleStateImageBehavior = false;
            this.IesFolders.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 270;
            // 
            // panelIesFolder
            // 
            this.panelIesFolder.Controls.Add(this.AddIesFolder);
            this.panelIesFolder.Controls.Add(this.AddIesFiles);
            this.panelIesFolder.Controls.Add(this.RemoveIesFolders);
            this.panelIesFolder.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelIesFolder.Location = new System.Drawing.Point(3, 16);
            this.panelIesFolder.Name = "panelIesFolder";
            this.panelIesFolder.Padding = new System.Windows.Forms.Padding(2);
            this.panelIesFolder.Size = new System.Drawing.Size(116, 197);
            this.panelIesFolder.TabIndex = 1;
            this.panelIesFolder.MouseDown += CaptionMessage;
            // 
            // AddIesFolder
            // 
            this.AddIesFolder.AutoSize = true;
            this.AddIesFolder.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AddIesFolder.Location = new System.Drawing.Point(2, 114);
            this.AddIesFolder.Name = "AddIesFolder";
            this.AddIesFolder.Size = new System.Drawing.Size(112, 27);
            this.AddIesFolder.TabIndex = 2;
            this.AddIesFolder.Text = "Add Folder";
            // 
            // AddIesFiles
            // 
            this.AddIesFiles.AutoSize = true;
            this.AddIesFiles.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AddIesFiles.Location = new System.Drawing.Point(2, 141);
            this.AddIesFiles.Name = "AddIesFiles";
            this.AddIesFiles.Size = new System.Drawing.Size(112, 27);
            this.AddIesFiles.TabIndex = 2;
            this.AddIesFiles.Text = "Add Files";
            // 
            // RemoveIesFolders
            // 
            this.RemoveIesFolders.AutoSize = true;
            this.RemoveIesFolders.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.RemoveIesFolders.Location = new System.Drawing.Point(2, 168);
            this.RemoveIesFolders.Name = "RemoveIesFolders";
            this.RemoveIesFolders.Size = new System.Drawing.Size(112, 27);
            this.RemoveIesFolders.TabIndex = 0;
            this.RemoveIesFolders.Text = "Remove";
            // 
            // customizeToolStripMenuItem
            // 
            this.customizeToolStripMenuItem.BackColor = System.Drawing.SystemColors.Control;
            this.customizeToolStripMenuItem.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.logFileMenuItem,
            this.useDarkThemeToolStripMenuItem,
            this.toolStripSeparator1,
            this.renderSettingsToolStripMenuItem,
            this.preferencesToolStripMenuItem});
            this.customizeToolStripMenuItem.ForeColor = System.Drawing.SystemColors.ControlText;
            this.customizeToolStripMenuItem.Name = "customizeToolStripMenuItem";
            this.customizeToolStripMenuItem.Size = new System.Drawing.Size(75, 25);
            this.customizeToolStripMenuItem.Text = "Customize";
            // 
            // logFileMenuItem
            // 
            this.logFileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.keepALogFileMenuItem,
            this.openLogDirectoryMenuItem});
            this.logFileMenuItem.Name = "logFileMenuItem";
            this.logFileMenuItem.Size = new System.Drawing.Size(160, 22);
            this.logFileMenuItem.Text = "Logging";
            // 
            // keepALogFileMenuItem
            // 
            this.keepALogFileMenuItem.CheckOnClick = true;
            this.keepALogFileMenuItem.Name = "keepALogFileMenuItem";
            this.keepALogFileMenuItem.Size = new System.Drawing.Size(156, 22);
            this.keepALogFileMenuItem.Text = "Enable Logging";
            // 
            // openLogDirectoryMenuItem
            // 
            this.openLogDirectoryMenuItem.Name = "openLogDirectoryMenuItem";
            this.openLogDirectoryMenuItem.Size = new System.Drawing.Size(156, 22);
            this.openLogDirectoryMenuItem.Text = "View Logs";
            // 
            // useDarkThemeToolStripMenuItem
            // 
            this.useDarkThemeToolStripMenuItem.CheckOnClick = true;
            this.useDarkThemeToolStripMenuItem.Name = "useDarkThemeToolStripMenuItem";
            this.useDarkThemeToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.useDarkThemeToolStripMenuItem.Text = "Use Dark Theme";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(157, 6);
            // 
            // renderSettingsToolStripMenuItem
            // 
            this.renderSettingsToolStripMenuItem.Name = "renderSettingsToolStripMenuItem";
            this.renderSettingsToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.renderSettingsToolStripMenuItem.Text = "Render Settings";
            // 
            // preferencesToolStripMenuItem
            // 
            this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
            this.preferencesToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.preferencesToolStripMenuItem.Text = "Preferences";
            // 
            // ToolStripMenuItemHelp
            // 
            this.ToolStripMenuItemHelp.BackColor = System.Drawing.SystemColors.Control;
            this.ToolStripMenuItemHelp.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.HelpMenuItem,
            this.VideoTutorsMenuItem,
            this.toolStripSeparatorActivate,
            this.ActivateMenuItem,
            this.toolStripSeparator6,
            this.SupportRequestMenuItem,
            this.toolStripSeparatorUpdates,
            this.ChekUpdateMenuItem,
            this.AboutMenuItem});
            this.ToolStripMenuItemHelp.ForeColor = System.Drawing.SystemColors.ControlText;
            this.ToolStripMenuItemHelp.Name = "ToolStripMenuItemHelp";
            this.ToolStripMenuItemHelp.Size = new System.Drawing.Size(44, 25);
            this.ToolStripMenuItemHelp.Text = "Help";
            // 
            // HelpMenuItem
            // 
            this.HelpMenuItem.Name = "HelpMenuItem";
            this.HelpMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F1;
            this.HelpMenuItem.Size = new System.Drawing.Size(207, 22);
            this.HelpMenuItem.Text = "Help";
            // 
            // VideoTutorsMenuItem
            // 
            this.VideoTutorsMenuItem.Name = "VideoTutorsMenuItem";
            this.VideoTutorsMenuItem.Size = new System.Drawing.Size(207, 22);
            this.VideoTutorsMenuItem.Text = "Video Tutorials";
            // 
            // toolStripSeparatorActivate
            // 
            this.toolStripSeparatorActivate.Name = "toolStripSeparatorActivate";
            this.toolStripSeparatorActivate.Size = new System.Drawing.Size(204, 6);
            // 
            // ActivateMenuItem
            //
            this.ActivateMenuItem.Name = "ActivateMenuItem";
            this.ActivateMenuItem.Size = new System.Drawing.Size(207, 22);
            this.ActivateMenuItem.Text = "Activation";
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(204, 6);
            // 
            // SupportRequestMenuItem
            // 
            this.SupportRequestMenuItem.Name = "SupportRequestMenuItem";
            this.SupportRequestMenuItem.Size = new System.Drawing.Size(207, 22);
            this.SupportRequestMenuItem.Text = "Create Support Request...";
            // 
            // toolStripSeparatorUpdates
            // 
            this.toolStripSeparatorUpdates.Name = "toolStripSeparatorUpdates";
            this.toolStripSeparatorUpdates.Size = new System.Drawing.Size(204, 6);
            // 
            // ChekUpdateMenuItem
            // 
            this.ChekUpdateMenuItem.Name = "ChekUpdateMenuItem";
            this.ChekUpdateMenuItem.Size = new System.Drawing.Size(207, 22);
            this.ChekUpdateMenuItem.Text = "Check for Updates";
            // 
            // AboutMenuItem
            // 
            this.AboutMenuItem.Name = "AboutMenuItem";
            this.AboutMenuItem.Size = new System.Drawing.Size(207, 22);
            this.AboutMenuItem.Text = "About";
            // 
            // button3dExtension
            // 
            this.button3dExtension.AutoSize = true;
            this.button3dExtension.BackgroundImage = Prinotix.Resources.Properties.Resources.arrow;
            this.button3dExtension.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.button3dExtension.Location = new System.Drawing.Point(95, 18);
            this.button3dExtension.Name = "button3dExtension";
            this.button3dExtension.Size = new System.Drawing.Size(14, 10);
            this.button3dExtension.TabIndex = 7;
            this.toolTip1.SetToolTip(this.button3dExtension, "3d model file formats");
            this.button3dExtension.Click += new System.EventHandler(this.button3dExtension_Click);
            // 
            // contextMenuStrip3dExtension
            // 
            this.contextMenuStrip3dExtension.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator4,
            this.toolStripMenuItemEdit});
            this.contextMenuStrip3dExtension.Name = "contextMenuStrip3dExtension";
            this.contextMenuStrip3dExtension.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStrip3dExtension.ShowCheckMargin = true;
            this.contextMenuStrip3dExtension.ShowImageMargin = false;
            this.contextMenuStrip3dExtension.Size = new System.Drawing.Size(95, 32);
            this.contextMenuStrip3dExtension.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip3dExtension_Opening);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(91, 6);
            // 
            // toolStripMenuItemEdit
            // 
            this.toolStripMenuItemEdit.Name = "toolStripMenuItemEdit";
            this.toolStripMenuItemEdit.Size = new System.Drawing.Size(94, 22);
            this.toolStripMenuItemEdit.Text = "Edit";
            // 
            // panelIes
            // 
            this.panelIes.Controls.Add(this.panelMainTop);
            this.panelIes.Controls.Add(this.panelScript);
            this.panelIes.Controls.Add(this.panelMainBottom);
            this.panelIes.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelIes.Location = new System.Drawing.Point(0, 618);
            this.panelIes.Name = "panelIes";
            this.panelIes.Size = new System.Drawing.Size(542, 245);
            this.panelIes.TabIndex = 3;
            this.panelIes.MouseDown += CaptionMessage;
            // 
            // panelMainTop
            // 
            this.panelMainTop.AutoSize = true;
            this.panelMainTop.Controls.Add(this.groupBoxBatchRendSettings);
            this.panelMainTop.Controls.Add(this.groupBoxBatchCollectSettings);
            this.panelMainTop.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelMainTop.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panelMainTop.Location = new System.Drawing.Point(3, 3);
            this.panelMainTop.Name = "panelMainTop";
            this.panelMainTop.Padding = new System.Windows.Forms.Padding(3);
            this.panelMainTop.Size = new System.Drawing.Size(542, 100);
            this.panelMainTop.TabIndex = 0;
            this.panelMainTop.MouseDown += CaptionMessage;
            // 
            // groupBoxBatchRendSettings
            //
            this.groupBoxBatchRendSettings.Controls.Add(this.RenderSettingsButton);
            this.groupBoxBatchRendSettings.Controls.Add(this.RenderBatchCheckBox);
            this.groupBoxBatchRendSettings.Controls.Add(this.SkipExistingImages);
            this.groupBoxBatchRendSettings.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBoxBatchRendSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxBatchRendSettings.Margin = new System.Windows.Forms.Padding(0);
            this.groupBoxBatchRendSettings.Location = new System.Drawing.Point(4, 6);
            this.groupBoxBatchRendSettings.MinimumSize = new System.Drawing.Size(0, 98);
            this.groupBoxBatchRendSettings.Name = "groupBoxBatchRendSettings";
            this.groupBoxBatchRendSettings.Size = new System.Drawing.Size(192, 98);
            this.groupBoxBatchRendSettings.TabIndex = 1;
            this.groupBoxBatchRendSettings.TabStop = false;
            this.groupBoxBatchRendSettings.MouseDown += CaptionMessage;
            // 
            // groupBoxBatchCollectSettings
            // 
            this.groupBoxBatchCollectSettings.Controls.Add(this.CheckBoxBatchCollectSearchInSubDirs);
            this.groupBoxBatchCollectSettings.Controls.Add(panelCollectArchive);
            this.panelCollectArchive.Controls.Add(this.BatchCollectFiles);
            this.panelCollectArchive.Controls.Add(this.BatchArchiveFiles);
            this.groupBoxBatchCollectSettings.Controls.Add(this.CheckBoxEnableBatchAssetTracking);
            this.groupBoxBatchCollectSettings.Controls.Add(this.panelRelink);
            this.groupBoxBatchCollectSettings.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBoxBatchCollectSettings.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxBatchCollectSettings.Location = new System.Drawing.Point(205, 6);
            this.groupBoxBatchCollectSettings.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
            this.groupBoxBatchCollectSettings.Name = "groupBoxBatchCollectSettings";
            this.groupBoxBatchCollectSettings.Padding = new System.Windows.Forms.Padding(8, 6, 3, 3);
            this.groupBoxBatchCollectSettings.MinimumSize = new System.Drawing.Size(0, 98);
            this.groupBoxBatchCollectSettings.Size = new System.Drawing.Size(204, 98);
            this.groupBoxBatchCollectSettings.TabIndex = 0;
            this.groupBoxBatchCollectSettings.TabStop = false;
            this.groupBoxBatchCollectSettings.MouseDown += CaptionMessage;

            // 
            // RenderSettingsButton
            // 
            this.RenderSettingsButton.AutoSize = true;
            this.RenderSettingsButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.RenderSettingsButton.Location = new System.Drawing.Point(3, 45);
            this.RenderSettingsButton.Name = "RenderSettingsButton";
            this.RenderSettingsButton.Size = new System.Drawing.Size(186, 27);
            this.RenderSettingsButton.TabIndex = 2;
            this.RenderSettingsButton.Text = "Render Settings";
            // 
            // RenderBatchCheckBox
            // 
            this.RenderBatchCheckBox.AutoSize = true;
            this.RenderBatchCheckBox.Location = new System.Drawing.Point(0, 0);
            this.RenderBatchCheckBox.Name = "RenderBatchCheckBox";
            this.RenderBatchCheckBox.Size = new System.Drawing.Size(152, 18);
            this.RenderBatchCheckBox.TabIndex = 0;
            this.RenderBatchCheckBox.Text = "Batch-Thumbnails Render";
            // 
            // SkipExistingImages
            // 
            this.SkipExistingImages.AutoSize = true;
            this.SkipExistingImages.Location = new System.Drawing.Point(15, 25);
            this.SkipExistingImages.Name = "SkipExistingImages";
            this.SkipExistingImages.Size = new System.Drawing.Size(142, 18);
            this.SkipExistingImages.TabIndex = 1;
            this.SkipExistingImages.Text = "Skip existing thumbnails";
            // 
            // CheckBoxBatchCollectSearchInSubDirs
            // 
            this.CheckBoxBatchCollectSearchInSubDirs.AutoSize = true;
            this.CheckBoxBatchCollectSearchInSubDirs.Dock = System.Windows.Forms.DockStyle.Top;
            this.CheckBoxBatchCollectSearchInSubDirs.Location = new System.Drawing.Point(8, 55);
            this.CheckBoxBatchCollectSearchInSubDirs.Name = "CheckBoxBatchCollectSearchInSubDirs";
            this.CheckBoxBatchCollectSearchInSubDirs.Size = new System.Drawing.Size(190, 18);
            this.CheckBoxBatchCollectSearchInSubDirs.TabIndex = 3;
            this.CheckBoxBatchCollectSearchInSubDirs.Text = "Recursive subfolders...";
            // 
            // panelCollectArchive
            // 
            this.panelCollectArchive.AutoSize = false;
            this.panelCollectArchive.Dock = DockStyle.Top;
            this.panelCollectArchive.Location = new System.Drawing.Point(8, 19);
            this.panelCollectArchive.Name = "BatchCollectFiles";
            this.panelCollectArchive.Size = new System.Drawing.Size(190, 20);
            this.panelCollectArchive.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            // 
            // BatchCollectFiles
            // 
            this.BatchCollectFiles.AutoSize = true;
            this.BatchCollectFiles.Dock = DockStyle.Left;
            this.BatchCollectFiles.Location = new System.Drawing.Point(8, 19);
            this.BatchCollectFiles.Name = "BatchCollectFiles";
            this.BatchCollectFiles.Size = new System.Drawing.Size(190, 18);
            this.BatchCollectFiles.TabIndex = 1;
            this.BatchCollectFiles.Text = "Collect files...";
            // 
            // BatchArchiveFiles
            // 
            this.BatchArchiveFiles.AutoSize = true;
            this.BatchArchiveFiles.Dock = DockStyle.Right;
            this.BatchArchiveFiles.Location = new System.Drawing.Point(8, 19);
            this.BatchArchiveFiles.Name = "BatchArchiveFiles";
            this.BatchArchiveFiles.Size = new System.Drawing.Size(190, 18);
            this.BatchArchiveFiles.TabIndex = 1;
            this.BatchArchiveFiles.Text = "Archive files...";
            // 
            // CheckBoxEnableBatchAssetTracking
            // 
            this.CheckBoxEnableBatchAssetTracking.AutoSize = true;
            this.CheckBoxEnableBatchAssetTracking.Location = new System.Drawing.Point(0, 0);
            this.CheckBoxEnableBatchAssetTracking.Name = "CheckBoxEnableBatchAssetTracking";
            this.CheckBoxEnableBatchAssetTracking.Size = new System.Drawing.Size(131, 18);
            this.CheckBoxEnableBatchAssetTracking.TabIndex = 0;
            this.CheckBoxEnableBatchAssetTracking.Text = "Batch Asset Tracking";
            // 
            // panelRelink
            //
            this.panelRelink.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelRelink.Controls.Add(this.panelFastRelink);
            this.panelRelink.Controls.Add(this.CheckBoxBatchSearchRelink);
            this.panelRelink.Controls.Add(this.CheckBoxBatchFindReplace);
            this.panelRelink.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelRelink.Location = new System.Drawing.Point(8, 19);
            this.panelRelink.Name = "panelRelink";
            this.panelRelink.Padding = new System.Windows.Forms.Padding(2);
            this.panelRelink.Size = new System.Drawing.Size(191, 40);
            this.panelRelink.TabIndex = 4;
            // 
            // CheckBoxBatchSearchRelink
            // 
            this.CheckBoxBatchSearchRelink.AutoSize = true;
            this.CheckBoxBatchSearchRelink.Location = new System.Drawing.Point(2, 2);
            this.CheckBoxBatchSearchRelink.Name = "CheckBoxBatchSearchRelink";
            this.CheckBoxBatchSearchRelink.Size = new System.Drawing.Size(95, 18);
            this.CheckBoxBatchSearchRelink.TabIndex = 2;
            this.CheckBoxBatchSearchRelink.Text = "Search&&Relink";
            // 
            // panelFastRelink
            // 
            this.panelFastRelink.AutoSize = true;
            this.panelFastRelink.Controls.Add(this.BatchFastRelink);
            this.panelFastRelink.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFastRelink.Location = new System.Drawing.Point(2, 18);
            this.panelFastRelink.Name = "panelFastRelink";
            this.panelFastRelink.Padding = new System.Windows.Forms.Padding(16, 0, 0, 0);
            this.panelFastRelink.Size = new System.Drawing.Size(185, 18);
            this.panelFastRelink.TabIndex = 2;
            this.panelFastRelink.Text = "Fast Mode";
            // 
            // BatchFastRelink
            // 
            this.BatchFastRelink.AutoSize = true;
            this.BatchFastRelink.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BatchFastRelink.Location = new System.Drawing.Point(16, 0);
            this.BatchFastRelink.Name = "BatchFastRelink";
            this.BatchFastRelink.Size = new System.Drawing.Size(169, 18);
            this.BatchFastRelink.TabIndex = 2;
            this.BatchFastRelink.Text = "Fast Mode";
            // 
            // CheckBoxBatchFindReplace
            // 
            this.CheckBoxBatchFindReplace.AutoSize = true;
            this.CheckBoxBatchFindReplace.Location = new System.Drawing.Point(100, 2);
            this.CheckBoxBatchFindReplace.Name = "CheckBoxBatchFindReplace";
            this.CheckBoxBatchFindReplace.Size = new System.Drawing.Size(91, 18);
            this.CheckBoxBatchFindReplace.TabIndex = 3;
            this.CheckBoxBatchFindReplace.Text = "Find&&Replace";
            // 
            // panelScript
            // 
            this.panelScript.AutoSize = true;
            this.panelScript.Controls.Add(this.groupBoxUseScript);
            this.panelScript.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelScript.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panelScript.Location = new System.Drawing.Point(0, 93);
            this.panelScript.Name = "panelScript";
            this.panelScript.Size = new System.Drawing.Size(542, 62);
            this.panelScript.TabIndex = 6;
            // 
            // groupBoxUseScript
            // 
            this.groupBoxUseScript.AutoSize = true;
            this.groupBoxUseScript.Controls.Add(this.UseScriptCheckBox);
            this.groupBoxUseScript.Controls.Add(this.panelPostOpenScript);
            this.groupBoxUseScript.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBoxUseScript.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxUseScript.Location = new System.Drawing.Point(6, 6);
            this.groupBoxUseScript.MinimumSize = new System.Drawing.Size(400, 50);
            this.groupBoxUseScript.Name = "groupBoxUseScript";
            this.groupBoxUseScript.Padding = new System.Windows.Forms.Padding(5, 10, 5, 5);
            this.groupBoxUseScript.Size = new System.Drawing.Size(400, 50);
            this.groupBoxUseScript.TabIndex = 2;
            this.groupBoxUseScript.TabStop = false;
            this.groupBoxUseScript.MouseDown += CaptionMessage;
            // 
            // UseScriptCheckBox
            // 
            this.UseScriptCheckBox.AutoSize = true;
            this.UseScriptCheckBox.Location = new System.Drawing.Point(0, 0);
            this.UseScriptCheckBox.Name = "UseScriptCheckBox";
            this.UseScriptCheckBox.Size = new System.Drawing.Size(106, 18);
            this.UseScriptCheckBox.TabIndex = 0;
            this.UseScriptCheckBox.Text = "Script:";
            // 
            // panelPostOpenScript
            // 
            this.panelPostOpenScript.Controls.Add(this.ScriptTextBox);
            this.panelPostOpenScript.Controls.Add(this.SetScriptFileButton);
            this.panelPostOpenScript.Controls.Add(this.EditScriptButton);
            this.panelPostOpenScript.Controls.Add(this.ExecuteScriptButton);
            this.panelPostOpenScript.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPostOpenScript.Location = new System.Drawing.Point(5, 23);
            this.panelPostOpenScript.Name = "panelPostOpenScript";
            this.panelPostOpenScript.Size = new System.Drawing.Size(390, 22);
            this.panelPostOpenScript.TabIndex = 3;
            // 
            // SetScriptFileButton
            // 
            this.SetScriptFileButton.AutoSize = true;
            this.SetScriptFileButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.SetScriptFileButton.Location = new System.Drawing.Point(185, 0);
            this.SetScriptFileButton.Name = "SetScriptFileButton";
            this.SetScriptFileButton.Size = new System.Drawing.Size(52, 22);
            this.SetScriptFileButton.TabIndex = 3;
            this.SetScriptFileButton.Text = "File...";
            this.toolTip1.SetToolTip(this.SetScriptFileButton, "Select maxscript file");
            // 
            // EditScriptButton
            // 
            this.EditScriptButton.AutoSize = true;
            this.EditScriptButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.EditScriptButton.Location = new System.Drawing.Point(237, 0);
            this.EditScriptButton.Name = "EditScriptButton";
            this.EditScriptButton.Size = new System.Drawing.Size(54, 22);
            this.EditScriptButton.TabIndex = 4;
            this.EditScriptButton.Text = "Edit...";
            // 
            // ExecuteScriptButton
            //
            this.ExecuteScriptButton.AutoSize = true;
            this.ExecuteScriptButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.ExecuteScriptButton.Location = new System.Drawing.Point(291, 0);
            this.ExecuteScriptButton.Name = "ExecuteScriptButton";
            this.ExecuteScriptButton.Size = new System.Drawing.Size(84, 22);
            this.ExecuteScriptButton.TabIndex = 5;
            this.ExecuteScriptButton.Text = "Execute Now";
            this.toolTip1.SetToolTip(this.ExecuteScriptButton, "Execute maxscript.");
            // 
            // ScriptTextBox
            //
            this.ScriptTextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.ScriptTextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
            this.ScriptTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ScriptTextBox.Location = new System.Drawing.Point(0, 0);
            this.ScriptTextBox.Name = "ScriptTextBox";
            this.ScriptTextBox.Padding = new System.Windows.Forms.Padding(2);
            this.ScriptTextBox.Size = new System.Drawing.Size(390, 22);
            this.ScriptTextBox.TabIndex = 2;
            // 
            // panelMainBottom
            //
            this.panelMainBottom.Controls.Add(this.groupBoxIncludeAssetTypes);
            this.panelMainBottom.Controls.Add(this.panelStart);
            this.panelMainBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelMainBottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panelMainBottom.Location = new System.Drawing.Point(0, 155);
            this.panelMainBottom.Name = "panelMainBottom";
            this.panelMainBottom.Size = new System.Drawing.Size(542, 80);
            this.panelMainBottom.TabIndex = 5;
            // 
            // groupBoxIncludeAssetTypes
            // 
            this.groupBoxIncludeAssetTypes.Controls.Add(this.button3dExtension);
            this.groupBoxIncludeAssetTypes.Controls.Add(this.IncludeSubFolders);
            this.groupBoxIncludeAssetTypes.Controls.Add(this.chkIncludeIES);
            this.groupBoxIncludeAssetTypes.Controls.Add(this.chkIncludeMaterials);
            this.groupBoxIncludeAssetTypes.Controls.Add(this.chkIncludeModels);
            this.groupBoxIncludeAssetTypes.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxIncludeAssetTypes.Location = new System.Drawing.Point(3, 3);
            this.groupBoxIncludeAssetTypes.MinimumSize = new System.Drawing.Size(190, 0);
            this.groupBoxIncludeAssetTypes.Name = "groupBoxIncludeAssetTypes";
            this.groupBoxIncludeAssetTypes.Padding = new System.Windows.Forms.Padding(8, 3, 3, 3);
            this.groupBoxIncludeAssetTypes.Size = new System.Drawing.Size(210, 74);
            this.groupBoxIncludeAssetTypes.TabIndex = 4;
            this.groupBoxIncludeAssetTypes.TabStop = false;
            this.groupBoxIncludeAssetTypes.Text = "Include:";
            this.groupBoxIncludeAssetTypes.MouseDown += CaptionMessage;
            // 
            // chkIncludeIES
            // 
            this.chkIncludeIES.AutoSize = true;
            this.chkIncludeIES.Dock = DockStyle.Top;
            this.chkIncludeIES.Location = new System.Drawing.Point(8, 52);
            this.chkIncludeIES.Name = "chkIncludeIES";
            this.chkIncludeIES.Size = new System.Drawing.Size(197, 18);
            this.chkIncludeIES.TabIndex = 3;
            this.chkIncludeIES.Text = "IES";
            // 
            // chkIncludeMaterials
            //
            this.chkIncludeMaterials.AutoSize = true;
            this.chkIncludeMaterials.Dock = DockStyle.Top;
            this.chkIncludeMaterials.Location = new System.Drawing.Point(8, 34);
            this.chkIncludeMaterials.Name = "chkIncludeMaterials";
            this.chkIncludeMaterials.Size = new System.Drawing.Size(197, 18);
            this.chkIncludeMaterials.TabIndex = 2;
            this.chkIncludeMaterials.Text = "Materials";
            // 
            // chkIncludeModels
            // 
            this.chkIncludeModels.AutoSize = true;
            this.chkIncludeModels.Dock = DockStyle.Top;
            this.chkIncludeModels.Location = new System.Drawing.Point(8, 16);
            this.chkIncludeModels.Name = "chkIncludeModels";
            this.chkIncludeModels.Size = new System.Drawing.Size(197, 18);
            this.chkIncludeModels.TabIndex = 1;
            this.chkIncludeModels.Text = "3d Models";
            // 
            // panelStart
            // 
            this.panelStart.Controls.Add(this.ButtonStart);
            this.panelStart.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panelStart.Location = new System.Drawing.Point(220, 4);
            this.panelStart.Name = "panelStart";
            this.panelStart.Padding = new System.Windows.Forms.Padding(1, 4, 4, 4);
            this.panelStart.Size = new System.Drawing.Size(195, 74);
            this.panelStart.TabIndex = 5;
            // 
            // ButtonStart
            // 
            this.ButtonStart.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.ButtonStart.Location = new System.Drawing.Point(0, 4);
            this.ButtonStart.Name = "ButtonStart";
            this.ButtonStart.Size = new System.Drawing.Size(185, 69);
            this.ButtonStart.TabIndex = 3;
            this.ButtonStart.Text = "START";
            // 
            // IncludeSubFolders
            // 
            this.IncludeSubFolders.AutoSize = true;
            this.ButtonStart.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.IncludeSubFolders.Location = new System.Drawing.Point(93, 55);
            this.IncludeSubFolders.Name = "IncludeSubFolders";
            this.IncludeSubFolders.Size = new System.Drawing.Size(185, 18);
            this.IncludeSubFolders.TabIndex = 1;
            this.IncludeSubFolders.Text = "Process subfolders";
            // 
            // BatchRenderRelink
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(542, 850);
            this.Controls.Add(this.splitContainerBottom);
            this.Controls.Add(this.collectPanel);
            this.Controls.Add(this.findReplacePanel);
            this.Controls.Add(this.panelIes);
            this.Location = new System.Drawing.Point(0, 0);
            this.MinimumSize = new System.Drawing.Size(422, 710);
            this.Name = "BatchRenderRelink";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BatchRenderRelink";
            this.SizeChanged += BatchRenderRelink_SizeChanged;
            this.FormClosing += RenderThumbnail_FormClosing;
            this.Load += new EventHandler(RenderThumbnail_Shown);
            this.findReplacePanel.ResumeLayout(false);
            this.findReplaceGroupBox.ResumeLayout(false);
            this.findReplaceGroupBox.PerformLayout();
            this.panelFindReplace.ResumeLayout(false);
            this.panelFindReplace.PerformLayout();
            this.collectPanel.ResumeLayout(false);
            this.collectPanel.PerformLayout();
            this.splitContainerBottom.Panel1.ResumeLayout(false);
            this.splitContainerBottom.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerBottom)).EndInit();
            this.splitContainerBottom.ResumeLayout(false);
            this.splitContainerTop.Panel1.ResumeLayout(false);
            this.splitContainerTop.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTop)).EndInit();
            this.splitContainerTop.ResumeLayout(false);
            this.groupBoxModel.ResumeLayout(false);
            this.BatchContextMenu.ResumeLayout(false);
            this.contextMenuStripLevel.ResumeLayout(false);
            this.panelModels.ResumeLayout(false);
            this.panelModels.PerformLayout();
            this.groupBoxMaterial.ResumeLayout(false);
            this.panelMaterials.ResumeLayout(false);
            this.panelMaterials.PerformLayout();
            this.groupBoxIES.ResumeLayout(false);
            this.panelIesFolder.ResumeLayout(false);
            this.panelIesFolder.PerformLayout();
            this.contextMenuStrip3dExtension.ResumeLayout(false);
            this.panelCollectRightParent.ResumeLayout(false);
            this.panelCollectRightParent.PerformLayout();
            this.collectPanel.CollectRightPanel.ResumeLayout(false);
            this.collectPanel.CollectRightPanel.PerformLayout();
            this.panelParentIes.ResumeLayout(false);
            this.panelParentIes.PerformLayout();
            this.panelIes.ResumeLayout(false);
            this.panelIes.PerformLayout();
            this.panelMainTop.ResumeLayout(false);
            this.groupBoxBatchRendSettings.ResumeLayout(false);
            this.groupBoxBatchRendSettings.PerformLayout();
            this.groupBoxBatchCollectSettings.ResumeLayout(false);
            this.groupBoxBatchCollectSettings.PerformLayout();
            this.panelCollectArchive.ResumeLayout(false);
            this.panelCollectArchive.PerformLayout();
            this.panelRelink.ResumeLayout(false);
            this.panelRelink.PerformLayout();
            this.panelFastRelink.ResumeLayout(false);
            this.panelFastRelink.PerformLayout();
            this.panelScript.ResumeLayout(false);
            this.panelScript.PerformLayout();
            this.groupBoxUseScript.ResumeLayout(false);
            this.groupBoxUseScript.PerformLayout();
            this.panelPostOpenScript.ResumeLayout(false);
            this.panelPostOpenScript.PerformLayout();
            this.panelMainBottom.ResumeLayout(false);
            this.groupBoxIncludeAssetTypes.ResumeLayout(false);
            this.groupBoxIncludeAssetTypes.PerformLayout();
            this.panelStart.ResumeLayout(false);
            this.panelStart.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
