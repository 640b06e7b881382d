using System;
using Prinotix.Manager.Controls;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.ScrollControls;
using Button = Prinotix.Forms.Button;
using GroupBox = Prinotix.Forms.GroupBox;
using Label = Prinotix.Forms.Label;
using CheckBox = Prinotix.Forms.CheckBox;
using Panel = System.Windows.Forms.Panel;
namespace Prinotix.Manager
{
    public sealed partial class BatchRenderRelink
    {

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.button3dExtension = new Button();
            this.contextMenuStrip3dExtension = new ContextMenuStrip(this.components);
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.findReplacePanel = new System.Windows.Forms.Panel();
            this.findReplaceGroupBox = new GroupBox();
            this.panelFindReplace = new System.Windows.Forms.Panel();
            this.btnCopyText = new Button();
            this.edtFindText = new TextBoxEx();
            this.edtReplace = new TextBoxEx();
            this.findLabel = new Label();
            this.chkIgnoreCase = new CheckBox();
            this.replaceLabel = new Label();
            this.closeItem = new Prinotix.Forms.ToolStripButtonsMenuItem();
            this.groupBoxModel = new GroupBox();
            this.ModelFolders = new ListViewExtended();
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
            this.AddModelsFolder = new Button();
            this.AddModelFiles = new Button();
            this.RemoveModelFolders = new Button();
            this.groupBoxMaterial = new GroupBox();
            this.MaterialFolders = new ListViewExtended();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.panelMaterials = new System.Windows.Forms.Panel();
            this.AddMaterialsFolder = new Button();
            this.AddMaterialFiles = new Button();
            this.RemoveMaterialFolders = new Button();
            this.CheckBoxProcessSubFolders = new CheckBox();
            this.customizeToolStripMenuItem = new Prinotix.Forms.ContextMenuStripEx(this.components);
            this.logFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.keepALogFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openLogDirectoryMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.useDarkThemeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.renderSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemHelp = new Prinotix.Forms.ContextMenuStripEx(this.components);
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
            this.panelIes = new Panel();
            this.panel1 = new Panel();
            this.groupBoxBatchRender = new GroupBox();
            this.RenderSettingsButton = new Button();
            this.checkBoxRenderOverwrite = new CheckBox();
            this.checkBoxEnableBatchRender = new CheckBox();
            this.groupBoxUseScript = new GroupBox();
            this.ExecuteScriptButton = new Button();
            this.EditScriptButton = new Button();
            this.SetScriptFileButton = new Button();
            this.ScriptTextBox = new TextBoxEx();
            this.UseScriptCheckBox = new CheckBox();
            this.panelMainBottom = new Panel();
            this.panelStart = new Panel();
            this.ButtonStart = new Button();
            this.groupBoxIncludeAssetTypes = new GroupBox();
            this.chkIncludeMaterials = new CheckBox();
            this.chkIncludeModels = new CheckBox();
            this.checkBoxFastMode = new CheckBox();
            this.CheckBoxEnableBatchAssetTracking = new CheckBox();
            this.panelAssetRelinkLeft = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panelRelink = new System.Windows.Forms.Panel();
            this.panelProgress = new Panel();
            this.progressBarSubProcess = new Prinotix.Forms.ProgressBar();
            this.buttonCancel = new Button();
            this.progressBarProcess = new Prinotix.Forms.ProgressBar();
            this.progressLabel = new Prinotix.Forms.Label();
            this.flatTabControl1 = new FlatTabControl();
            this.tabPage3DModels = new System.Windows.Forms.TabPage();
            this.tabPageMaterialLibraries = new System.Windows.Forms.TabPage();
            this.collectPanel = new CollectPanel();
            this.contextMenuStrip3dExtension.SuspendLayout();
            this.findReplacePanel.SuspendLayout();
            this.findReplaceGroupBox.SuspendLayout();
            this.panelFindReplace.SuspendLayout();
            this.groupBoxModel.SuspendLayout();
            this.BatchContextMenu.SuspendLayout();
            this.contextMenuStripLevel.SuspendLayout();
            this.panelModels.SuspendLayout();
            this.groupBoxMaterial.SuspendLayout();
            this.panelMaterials.SuspendLayout();
            this.customizeToolStripMenuItem.SuspendLayout();
            this.ToolStripMenuItemHelp.SuspendLayout();
            this.panelIes.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBoxBatchRender.SuspendLayout();
            this.groupBoxUseScript.SuspendLayout();
            this.panelMainBottom.SuspendLayout();
            this.panelStart.SuspendLayout();
            this.groupBoxIncludeAssetTypes.SuspendLayout();
            this.panelProgress.SuspendLayout();
            this.flatTabControl1.SuspendLayout();
            this.tabPage3DModels.SuspendLayout();
            this.tabPageMaterialLibraries.SuspendLayout();
            this.SuspendLayout();
            //
            //HeaderPanel
            //
            this.HeaderPanel.Location = new System.Drawing.Point(0, 4);
            this.HeaderPanel.Size = new System.Drawing.Size(584, 0);
            //
            //button3dExtension
            //
            this.button3dExtension.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.button3dExtension.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button3dExtension.Location = new System.Drawing.Point(95, 18);
            this.button3dExtension.Name = "button3dExtension";
            this.button3dExtension.Size = new System.Drawing.Size(32, 16);
            this.button3dExtension.TabIndex = 7;
            this.button3dExtension.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.button3dExtension, "3d model file formats for rendering");
            this.button3dExtension.Click += new System.EventHandler(this.button3dExtension_Click);
            //
            //contextMenuStrip3dExtension
            //
            this.contextMenuStrip3dExtension.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.toolStripSeparator4, this.toolStripMenuItemEdit});
            this.contextMenuStrip3dExtension.Name = "contextMenuStrip3dExtension";
            this.contextMenuStrip3dExtension.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStrip3dExtension.ShowCheckMargin = true;
            this.contextMenuStrip3dExtension.ShowImageMargin = false;
            this.contextMenuStrip3dExtension.Size = new System.Drawing.Size(95, 32);
            this.contextMenuStrip3dExtension.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip3dExtension_Opening);
            //
            //toolStripSeparator4
            //
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(91, 6);
            //
            //toolStripMenuItemEdit
            //
            this.toolStripMenuItemEdit.Name = "toolStripMenuItemEdit";
            this.toolStripMenuItemEdit.Size = new System.Drawing.Size(94, 22);
            this.toolStripMenuItemEdit.Text = "Edit";
            //
            //findReplacePanel
            //
            this.findReplacePanel.Controls.Add(this.findReplaceGroupBox);
            this.findReplacePanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.findReplacePanel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.findReplacePanel.Location = new System.Drawing.Point(0, 4);
            this.findReplacePanel.Name = "findReplacePanel";
            this.findReplacePanel.Size = new System.Drawing.Size(584, 96);
            this.findReplacePanel.TabIndex = 5;
            this.findReplacePanel.Visible = false;
            //
            //findReplaceGroupBox
            //
            this.findReplaceGroupBox.Controls.Add(this.panelFindReplace);
            this.findReplaceGroupBox.Controls.Add(this.findLabel);
            this.findReplaceGroupBox.Controls.Add(this.chkIgnoreCase);
            this.findReplaceGroupBox.Controls.Add(this.replaceLabel);
            this.findReplaceGroupBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.findReplaceGroupBox.Location = new System.Drawing.Point(0, 6);
            this.findReplaceGroupBox.Name = "findReplaceGroupBox";
            this.findReplaceGroupBox.Padding = new System.Windows.Forms.Padding(4, 3, 3, 3);
            this.findReplaceGroupBox.Size = new System.Drawing.Size(581, 87);
            this.findReplaceGroupBox.TabIndex = 0;
            this.findReplaceGroupBox.TabStop = false;
            this.findReplaceGroupBox.Text = "Find&&Replace";
            //
            //panelFindReplace
            //
            this.panelFindReplace.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelFindReplace.Controls.Add(this.btnCopyText);
            this.panelFindReplace.Controls.Add(this.edtFindText);
            this.panelFindReplace.Controls.Add(this.edtReplace);
            this.panelFindReplace.Location = new System.Drawing.Point(2, 34);
            this.panelFindReplace.Name = "panelFindReplace";
            this.panelFindReplace.Padding = new System.Windows.Forms.Padding(6,0,5,0);
            this.panelFindReplace.Size = new System.Drawing.Size(576, 20);
            this.panelFindReplace.TabIndex = 1;
            //
            //btnCopyText
            //
            this.btnCopyText.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnCopyText.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnCopyText.Location = new System.Drawing.Point(271, 0);
            this.btnCopyText.Name = "btnCopyText";
            this.btnCopyText.Size = new System.Drawing.Size(34, 20);
            this.btnCopyText.TabIndex = 3;
            this.btnCopyText.Text = ">";
            this.toolTip1.SetToolTip(this.btnCopyText, "Copy");
            //
            //edtFindText
            //
            this.edtFindText.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.edtFindText.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.edtFindText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtFindText.Dock = System.Windows.Forms.DockStyle.Left;
            this.edtFindText.Location = new System.Drawing.Point(6, 0);
            this.edtFindText.Name = "edtFindText";
            this.edtFindText.Placeholder = "";
            this.edtFindText.Size = new System.Drawing.Size(264, 20);
            this.edtFindText.TabIndex = 1;
            //
            //edtReplace
            //
            this.edtReplace.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.edtReplace.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.edtReplace.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtReplace.Dock = System.Windows.Forms.DockStyle.Right;
            this.edtReplace.Location = new System.Drawing.Point(307, 0);
            this.edtReplace.Name = "edtReplace";
            this.edtReplace.Placeholder = "";
            this.edtReplace.Size = new System.Drawing.Size(264, 20);
            this.edtReplace.TabIndex = 5;
            //
            //findLabel
            //
            this.findLabel.Location = new System.Drawing.Point(6, 16);
            this.findLabel.Name = "findLabel";
            this.findLabel.Size = new System.Drawing.Size(100, 16);
            this.findLabel.TabIndex = 0;
            this.findLabel.Text = "Find:";
            this.findLabel.UnderlineOffset = 0F;
            //
            //chkIgnoreCase
            //
            this.chkIgnoreCase.AutoSize = true;
            this.chkIgnoreCase.Checked = true;
            this.chkIgnoreCase.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIgnoreCase.Location = new System.Drawing.Point(9, 59);
            this.chkIgnoreCase.Name = "chkIgnoreCase";
            this.chkIgnoreCase.Size = new System.Drawing.Size(82, 18);
            this.chkIgnoreCase.TabIndex = 2;
            this.chkIgnoreCase.Text = "Ignore Case";
            //
            //replaceLabel
            //
            this.replaceLabel.Location = new System.Drawing.Point(239, 14);
            this.replaceLabel.Name = "replaceLabel";
            this.replaceLabel.Size = new System.Drawing.Size(100, 16);
            this.replaceLabel.TabIndex = 4;
            this.replaceLabel.Text = "Replace:";
            //
            //closeItem
            //
            this.closeItem.BackColor = System.Drawing.Color.Transparent;
            this.closeItem.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.closeItem.Name = "closeItem";
            this.closeItem.Size = new System.Drawing.Size(1289, 22);
            this.closeItem.UseEditButton = false;
            this.closeItem.UseRemoveButton = true;
            //
            //groupBoxModel
            //
            this.groupBoxModel.Controls.Add(this.ModelFolders);
            this.groupBoxModel.Controls.Add(this.panelModels);
            this.groupBoxModel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxModel.Enabled = false;
            this.groupBoxModel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxModel.Location = new System.Drawing.Point(3, 3);
            this.groupBoxModel.Name = "groupBoxModel";
            this.groupBoxModel.Size = new System.Drawing.Size(578, 151);
            this.groupBoxModel.TabIndex = 2;
            this.groupBoxModel.TabStop = false;
            this.groupBoxModel.Text = "3D Models:";
            //
            //ModelFolders
            //
            this.ModelFolders.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ModelFolders.CheckBoxes = true;
            this.ModelFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.columnHeader3});
            this.ModelFolders.ContextMenuStrip = this.BatchContextMenu;
            this.ModelFolders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ModelFolders.FullRowSelect = true;
            this.ModelFolders.GridLines = true;
            this.ModelFolders.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.ModelFolders.HideSelection = false;
            this.ModelFolders.ImageSize = 0;
            this.ModelFolders.Location = new System.Drawing.Point(103, 16);
            this.ModelFolders.Name = "ModelFolders";
            this.ModelFolders.ScrollType = ScrollListView.Scroll.Both;
            this.ModelFolders.ShowItemToolTips = true;
            this.ModelFolders.Size = new System.Drawing.Size(472, 132);
            this.ModelFolders.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.ModelFolders.TabIndex = 0;
            this.ModelFolders.Tag = Prinotix.Configuration.AssetCategory.Models;
            this.ModelFolders.UseCompatibleStateImageBehavior = false;
            this.ModelFolders.View = System.Windows.Forms.View.Details;
            //
            //columnHeader3
            //
            this.columnHeader3.Width = 270;
            //
            //BatchContextMenu
            //
            this.BatchContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.BatchMenuItemExpandFolder, this.BatchMenuItemExpandFiles, this.toolStripSeparator2, this.BatchMenuItemRemove, this.toolStripSeparator3, this.BatchMenuItemLoad, this.BatchMenuItemExplore});
            this.BatchContextMenu.Name = "BatchContextMenu";
            this.BatchContextMenu.ShowImageMargin = false;
            this.BatchContextMenu.Size = new System.Drawing.Size(167, 126);
            //
            //BatchMenuItemExpandFolder
            //
            this.BatchMenuItemExpandFolder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.BatchMenuItemExpandFolder.DropDown = this.contextMenuStripLevel;
            this.BatchMenuItemExpandFolder.Name = "BatchMenuItemExpandFolder";
            this.BatchMenuItemExpandFolder.Size = new System.Drawing.Size(166, 22);
            this.BatchMenuItemExpandFolder.Text = "Expand to Folders";
            //
            //contextMenuStripLevel
            //
            this.contextMenuStripLevel.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.allunlimitedDethToolStripMenuItem, this.currentDirsOnlyToolStripMenuItem, this.levelsToolStripMenuItem1, this.levelsToolStripMenuItem2, this.levelsToolStripMenuItem3});
            this.contextMenuStripLevel.Name = "contextMenuStripLevel";
            this.contextMenuStripLevel.OwnerItem = this.BatchMenuItemExpandFiles;
            this.contextMenuStripLevel.ShowImageMargin = false;
            this.contextMenuStripLevel.Size = new System.Drawing.Size(158, 114);
            //
            //allunlimitedDethToolStripMenuItem
            //
            this.allunlimitedDethToolStripMenuItem.Name = "allunlimitedDethToolStripMenuItem";
            this.allunlimitedDethToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.allunlimitedDethToolStripMenuItem.Tag = -1;
            this.allunlimitedDethToolStripMenuItem.Text = "all (unlimited depth)";
            //
            //currentDirsOnlyToolStripMenuItem
            //
            this.currentDirsOnlyToolStripMenuItem.Name = "currentDirsOnlyToolStripMenuItem";
            this.currentDirsOnlyToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.currentDirsOnlyToolStripMenuItem.Tag = 0;
            this.currentDirsOnlyToolStripMenuItem.Text = "current dir(s) only";
            //
            //levelsToolStripMenuItem1
            //
            this.levelsToolStripMenuItem1.Name = "levelsToolStripMenuItem1";
            this.levelsToolStripMenuItem1.Size = new System.Drawing.Size(157, 22);
            this.levelsToolStripMenuItem1.Tag = 1;
            this.levelsToolStripMenuItem1.Text = "1 level(s)";
            //
            //levelsToolStripMenuItem2
            //
            this.levelsToolStripMenuItem2.Name = "levelsToolStripMenuItem2";
            this.levelsToolStripMenuItem2.Size = new System.Drawing.Size(157, 22);
            this.levelsToolStripMenuItem2.Tag = 2;
            this.levelsToolStripMenuItem2.Text = "2 level(s)";
            //
            //levelsToolStripMenuItem3
            //
            this.levelsToolStripMenuItem3.Name = "levelsToolStripMenuItem3";
            this.levelsToolStripMenuItem3.Size = new System.Drawing.Size(157, 22);
            this.levelsToolStripMenuItem3.Tag = 3;
            this.levelsToolStripMenuItem3.Text = "3 level(s)";
            //
            //BatchMenuItemExpandFiles
            //
            this.BatchMenuItemExpandFiles.DropDown = this.contextMenuStripLevel;
            this.BatchMenuItemExpandFiles.Name = "BatchMenuItemExpandFiles";
            this.BatchMenuItemExpandFiles.Size = new System.Drawing.Size(166, 22);
            this.BatchMenuItemExpandFiles.Text = "Expand to Files";
            //
            //toolStripSeparator2
            //
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(163, 6);
            //
            //BatchMenuItemRemove
            //
            this.BatchMenuItemRemove.Name = "BatchMenuItemRemove";
            this.BatchMenuItemRemove.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.BatchMenuItemRemove.Size = new System.Drawing.Size(166, 22);
            this.BatchMenuItemRemove.Text = "Remove from List";
            //
            //toolStripSeparator3
            //
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(163, 6);
            //
            //BatchMenuItemLoad
            //
            this.BatchMenuItemLoad.Name = "BatchMenuItemLoad";
            this.BatchMenuItemLoad.Size = new System.Drawing.Size(166, 22);
            this.BatchMenuItemLoad.Text = "Load file";
            //
            //BatchMenuItemExplore
            //
            this.BatchMenuItemExplore.Name = "BatchMenuItemExplore";
            this.BatchMenuItemExplore.Size = new System.Drawing.Size(166, 22);
            this.BatchMenuItemExplore.Text = "Explore";
            //
            //panelModels
            //
            this.panelModels.Controls.Add(this.AddModelsFolder);
            this.panelModels.Controls.Add(this.AddModelFiles);
            this.panelModels.Controls.Add(this.RemoveModelFolders);
            this.panelModels.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelModels.Location = new System.Drawing.Point(3, 16);
            this.panelModels.Name = "panelModels";
            this.panelModels.Padding = new System.Windows.Forms.Padding(2);
            this.panelModels.Size = new System.Drawing.Size(100, 132);
            this.panelModels.TabIndex = 1;
            this.panelModels.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CaptionMessage);
            //
            //AddModelsFolder
            //
            this.AddModelsFolder.AutoSize = true;
            this.AddModelsFolder.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AddModelsFolder.Location = new System.Drawing.Point(2, 50);
            this.AddModelsFolder.Name = "AddModelsFolder";
            this.AddModelsFolder.Size = new System.Drawing.Size(96, 26);
            this.AddModelsFolder.TabIndex = 2;
            this.AddModelsFolder.Text = "Add Folder";
            //
            //AddModelFiles
            //
            this.AddModelFiles.AutoSize = true;
            this.AddModelFiles.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AddModelFiles.Location = new System.Drawing.Point(2, 76);
            this.AddModelFiles.Name = "AddModelFiles";
            this.AddModelFiles.Size = new System.Drawing.Size(96, 27);
            this.AddModelFiles.TabIndex = 2;
            this.AddModelFiles.Text = "Add Files";
            //
            //RemoveModelFolders
            //
            this.RemoveModelFolders.AutoSize = true;
            this.RemoveModelFolders.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.RemoveModelFolders.Location = new System.Drawing.Point(2, 103);
            this.RemoveModelFolders.Name = "RemoveModelFolders";
            this.RemoveModelFolders.Size = new System.Drawing.Size(96, 27);
            this.RemoveModelFolders.TabIndex = 0;
            this.RemoveModelFolders.Text = "Remove";
            //
            //groupBoxMaterial
            //
            this.groupBoxMaterial.Controls.Add(this.MaterialFolders);
            this.groupBoxMaterial.Controls.Add(this.panelMaterials);
            this.groupBoxMaterial.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxMaterial.Enabled = false;
            this.groupBoxMaterial.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxMaterial.Location = new System.Drawing.Point(3, 3);
            this.groupBoxMaterial.Name = "groupBoxMaterial";
            this.groupBoxMaterial.Size = new System.Drawing.Size(578, 151);
            this.groupBoxMaterial.TabIndex = 1;
            this.groupBoxMaterial.TabStop = false;
            this.groupBoxMaterial.Text = "Material Libraries:";
            //
            //MaterialFolders
            //
            this.MaterialFolders.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.MaterialFolders.CheckBoxes = true;
            this.MaterialFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.columnHeader2});
            this.MaterialFolders.ContextMenuStrip = this.BatchContextMenu;
            this.MaterialFolders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MaterialFolders.FullRowSelect = true;
            this.MaterialFolders.GridLines = true;
            this.MaterialFolders.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.MaterialFolders.HideSelection = false;
            this.MaterialFolders.ImageSize = 0;
            this.MaterialFolders.Location = new System.Drawing.Point(103, 16);
            this.MaterialFolders.Name = "MaterialFolders";
            this.MaterialFolders.ScrollType = ScrollListView.Scroll.Both;
            this.MaterialFolders.ShowItemToolTips = true;
            this.MaterialFolders.Size = new System.Drawing.Size(472, 132);
            this.MaterialFolders.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.MaterialFolders.TabIndex = 0;
            this.MaterialFolders.Tag = Prinotix.Configuration.AssetCategory.Materials;
            this.MaterialFolders.UseCompatibleStateImageBehavior = false;
            this.MaterialFolders.View = System.Windows.Forms.View.Details;
            //
            //columnHeader2
            //
            this.columnHeader2.Width = 270;
            //
            //panelMaterials
            //
            this.panelMaterials.Controls.Add(this.AddMaterialsFolder);
            this.panelMaterials.Controls.Add(this.AddMaterialFiles);
            this.panelMaterials.Controls.Add(this.RemoveMaterialFolders);
            this.panelMaterials.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelMaterials.Location = new System.Drawing.Point(3, 16);
            this.panelMaterials.Name = "panelMaterials";
            this.panelMaterials.Padding = new System.Windows.Forms.Padding(2);
            this.panelMaterials.Size = new System.Drawing.Size(100, 132);
            this.panelMaterials.TabIndex = 1;
            this.panelMaterials.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CaptionMessage);
            //
            //AddMaterialsFolder
            //
            this.AddMaterialsFolder.AutoSize = true;
            this.AddMaterialsFolder.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AddMaterialsFolder.Location = new System.Drawing.Point(2, 50);
            this.AddMaterialsFolder.Name = "AddMaterialsFolder";
            this.AddMaterialsFolder.Size = new System.Drawing.Size(96, 26);
            this.AddMaterialsFolder.TabIndex = 2;
            this.AddMaterialsFolder.Text = "Add Folder";
            //
            //AddMaterialFiles
            //
            this.AddMaterialFiles.AutoSize = true;
            this.AddMaterialFiles.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AddMaterialFiles.Location = new System.Drawing.Point(2, 76);
            this.AddMaterialFiles.Name = "AddMaterialFiles";
            this.AddMaterialFiles.Size = new System.Drawing.Size(96, 27);
            this.AddMaterialFiles.TabIndex = 2;
            this.AddMaterialFiles.Text = "Add Files";
            //
            //RemoveMaterialFolders
            //
            this.RemoveMaterialFolders.AutoSize = true;
            this.RemoveMaterialFolders.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.RemoveMaterialFolders.Location = new System.Drawing.Point(2, 103);
            this.RemoveMaterialFolders.Name = "RemoveMaterialFolders";
            this.RemoveMaterialFolders.Size = new System.Drawing.Size(96, 27);
            this.RemoveMaterialFolders.TabIndex = 0;
            this.RemoveMaterialFolders.Text = "Remove";
            //
            //CheckBoxProcessSubFolders
            //
            this.CheckBoxProcessSubFolders.AutoSize = true;
            this.CheckBoxProcessSubFolders.Location = new System.Drawing.Point(18, 53);
            this.CheckBoxProcessSubFolders.Name = "CheckBoxProcessSubFolders";
            this.CheckBoxProcessSubFolders.Size = new System.Drawing.Size(116, 18);
            this.CheckBoxProcessSubFolders.TabIndex = 0;
            this.CheckBoxProcessSubFolders.Text = "Process subfolders";
            //
            //customizeToolStripMenuItem
            //
            this.customizeToolStripMenuItem.BackColor = System.Drawing.SystemColors.Control;
            this.customizeToolStripMenuItem.ForeColor = System.Drawing.SystemColors.ControlText;
            this.customizeToolStripMenuItem.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.logFileMenuItem, this.useDarkThemeToolStripMenuItem, this.toolStripSeparator1, this.renderSettingsToolStripMenuItem, this.preferencesToolStripMenuItem});
            this.customizeToolStripMenuItem.Name = "customizeToolStripMenuItem";
            this.customizeToolStripMenuItem.Size = new System.Drawing.Size(161, 98);
            this.customizeToolStripMenuItem.Text = "Customize";
            //
            //logFileMenuItem
            //
            this.logFileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {this.keepALogFileMenuItem, this.openLogDirectoryMenuItem});
            this.logFileMenuItem.Name = "logFileMenuItem";
            this.logFileMenuItem.Size = new System.Drawing.Size(160, 22);
            this.logFileMenuItem.Text = "Logging";
            //
            //keepALogFileMenuItem
            //
            this.keepALogFileMenuItem.CheckOnClick = true;
            this.keepALogFileMenuItem.Name = "keepALogFileMenuItem";
            this.keepALogFileMenuItem.Size = new System.Drawing.Size(156, 22);
            this.keepALogFileMenuItem.Text = "Enable Logging";
            //
            //openLogDirectoryMenuItem
            //
            this.openLogDirectoryMenuItem.Name = "openLogDirectoryMenuItem";
            this.openLogDirectoryMenuItem.Size = new System.Drawing.Size(156, 22);
            this.openLogDirectoryMenuItem.Text = "View Logs";
            //
            //useDarkThemeToolStripMenuItem
            //
            this.useDarkThemeToolStripMenuItem.CheckOnClick = true;
            this.useDarkThemeToolStripMenuItem.Name = "useDarkThemeToolStripMenuItem";
            this.useDarkThemeToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.useDarkThemeToolStripMenuItem.Text = "Use Dark Theme";
            //
            //toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(157, 6);
            //
            //renderSettingsToolStripMenuItem
            //
            this.renderSettingsToolStripMenuItem.Name = "renderSettingsToolStripMenuItem";
            this.renderSettingsToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.renderSettingsToolStripMenuItem.Text = "Render Settings";
            //
            //preferencesToolStripMenuItem
            //
            this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
            this.preferencesToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.preferencesToolStripMenuItem.Text = "Preferences";
            //
            //ToolStripMenuItemHelp
            //
            this.ToolStripMenuItemHelp.BackColor = System.Drawing.SystemColors.Control;
            this.ToolStripMenuItemHelp.ForeColor = System.Drawing.SystemColors.ControlText;
            this.ToolStripMenuItemHelp.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {this.HelpMenuItem, this.VideoTutorsMenuItem, this.toolStripSeparatorActivate, this.ActivateMenuItem, this.toolStripSeparator6, this.SupportRequestMenuItem, this.toolStripSeparatorUpdates, this.ChekUpdateMenuItem, this.AboutMenuItem});
            this.ToolStripMenuItemHelp.Name = "ToolStripMenuItemHelp";
            this.ToolStripMenuItemHelp.Size = new System.Drawing.Size(208, 154);
            this.ToolStripMenuItemHelp.Text = "Help";
            //
            //HelpMenuItem
            //
            this.HelpMenuItem.Name = "HelpMenuItem";
            this.HelpMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F1;
            this.HelpMenuItem.Size = new System.Drawing.Size(207, 22);
            this.HelpMenuItem.Text = "Help";
            //
            //VideoTutorsMenuItem
            //
            this.VideoTutorsMenuItem.Name = "VideoTutorsMenuItem";
            this.VideoTutorsMenuItem.Size = new System.Drawing.Size(207, 22);
            this.VideoTutorsMenuItem.Text = "Video Tutorials";
            //
            //toolStripSeparatorActivate
            //
            this.toolStripSeparatorActivate.Name = "toolStripSeparatorActivate";
            this.toolStripSeparatorActivate.Size = new System.Drawing.Size(204, 6);
            //
            //ActivateMenuItem
            //
            this.ActivateMenuItem.Name = "ActivateMenuItem";
            this.ActivateMenuItem.Size = new System.Drawing.Size(207, 22);
            this.ActivateMenuItem.Text = "Activation";
            //
            //toolStripSeparator6
            //
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(204, 6);
            //
            //SupportRequestMenuItem
            //
            this.SupportRequestMenuItem.Name = "SupportRequestMenuItem";
            this.SupportRequestMenuItem.Size = new System.Drawing.Size(207, 22);
            this.SupportRequestMenuItem.Text = "Create Support Request...";
            //
            //toolStripSeparatorUpdates
            //
            this.toolStripSeparatorUpdates.Name = "toolStripSeparatorUpdates";
            this.toolStripSeparatorUpdates.Size = new System.Drawing.Size(204, 6);
            //
            //ChekUpdateMenuItem
            //
            this.ChekUpdateMenuItem.Name = "ChekUpdateMenuItem";
            this.ChekUpdateMenuItem.Size = new System.Drawing.Size(207, 22);
            this.ChekUpdateMenuItem.Text = "Check for Updates";
            //
            //AboutMenuItem
            //
            this.AboutMenuItem.Name = "AboutMenuItem";
            this.AboutMenuItem.Size = new System.Drawing.Size(207, 22);
            this.AboutMenuItem.Text = "About";
            
            // 
            // toolTip1
            // 
            this.toolTip1.MaxWidth = 0;
            this.toolTip1.ShowShadows = false;

            //
            //panelIes
            //
            this.panelIes.AutoSize = true;
            this.panelIes.Controls.Add(this.findReplacePanel);
            this.panelIes.Controls.Add(this.collectPanel);
            this.panelIes.Controls.Add(this.panel1);
            this.panelIes.Controls.Add(this.panelMainBottom);
            this.panelIes.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelIes.Location = new System.Drawing.Point(0, 188);
            this.panelIes.Name = "panelIes";
            this.panelIes.Padding = new System.Windows.Forms.Padding(0,4,0,0);
            this.panelIes.Size = new System.Drawing.Size(584, 582);
            this.panelIes.TabIndex = 3;
            this.panelIes.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CaptionMessage);
            //
            //panel1
            //
            this.panel1.Controls.Add(this.groupBoxBatchRender);
            this.panel1.Controls.Add(this.groupBoxUseScript);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 382);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(1,4,4,4);
            this.panel1.Size = new System.Drawing.Size(584, 110);
            this.panel1.TabIndex = 6;
            //
            //groupBoxBatchRender
            //
            this.groupBoxBatchRender.Controls.Add(this.RenderSettingsButton);
            this.groupBoxBatchRender.Controls.Add(this.checkBoxRenderOverwrite);
            this.groupBoxBatchRender.Controls.Add(this.checkBoxEnableBatchRender);
            this.groupBoxBatchRender.Location = new System.Drawing.Point(3, 9);
            this.groupBoxBatchRender.MinimumSize = new System.Drawing.Size(190, 0);
            this.groupBoxBatchRender.Name = "groupBoxBatchRender";
            this.groupBoxBatchRender.Size = new System.Drawing.Size(578, 44);
            this.groupBoxBatchRender.TabIndex = 6;
            this.groupBoxBatchRender.TabStop = false;
            //
            //RenderSettingsButton
            //
            this.RenderSettingsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.RenderSettingsButton.Location = new System.Drawing.Point(360, 13);
            this.RenderSettingsButton.Name = "RenderSettingsButton";
            this.RenderSettingsButton.Size = new System.Drawing.Size(213, 24);
            this.RenderSettingsButton.TabIndex = 8;
            this.RenderSettingsButton.Text = "Render Settings";
            //
            //checkBoxRenderOverwrite
            //
            this.checkBoxRenderOverwrite.AutoSize = true;
            this.checkBoxRenderOverwrite.Location = new System.Drawing.Point(18, 20);
            this.checkBoxRenderOverwrite.Name = "checkBoxRenderOverwrite";
            this.checkBoxRenderOverwrite.Size = new System.Drawing.Size(168, 18);
            this.checkBoxRenderOverwrite.TabIndex = 7;
            this.checkBoxRenderOverwrite.Text = "Overwrite existing thumbnails";
            //
            //checkBoxEnableBatchRender
            //
            this.checkBoxEnableBatchRender.AutoSize = true;
            this.checkBoxEnableBatchRender.Location = new System.Drawing.Point(-1, -3);
            this.checkBoxEnableBatchRender.Name = "checkBoxEnableBatchRender";
            this.checkBoxEnableBatchRender.Size = new System.Drawing.Size(89, 18);
            this.checkBoxEnableBatchRender.TabIndex = 6;
            this.checkBoxEnableBatchRender.Text = "Batch Render";
            //
            //groupBoxUseScript
            //
            this.groupBoxUseScript.Controls.Add(this.ExecuteScriptButton);
            this.groupBoxUseScript.Controls.Add(this.EditScriptButton);
            this.groupBoxUseScript.Controls.Add(this.SetScriptFileButton);
            this.groupBoxUseScript.Controls.Add(this.ScriptTextBox);
            this.groupBoxUseScript.Controls.Add(this.UseScriptCheckBox);
            this.groupBoxUseScript.Location = new System.Drawing.Point(3, 60);
            this.groupBoxUseScript.MinimumSize = new System.Drawing.Size(190, 0);
            this.groupBoxUseScript.Name = "groupBoxUseScript";
            this.groupBoxUseScript.Padding = new System.Windows.Forms.Padding(9,3,3,3);
            this.groupBoxUseScript.Size = new System.Drawing.Size(578, 42);
            this.groupBoxUseScript.TabIndex = 7;
            this.groupBoxUseScript.TabStop = false;
            //
            //ExecuteScriptButton
            //
            this.ExecuteScriptButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ExecuteScriptButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.ExecuteScriptButton.Location = new System.Drawing.Point(492, 16);
            this.ExecuteScriptButton.Name = "ExecuteScriptButton";
            this.ExecuteScriptButton.Size = new System.Drawing.Size(82, 20);
            this.ExecuteScriptButton.TabIndex = 12;
            this.ExecuteScriptButton.Text = "Execute Now";
            //
            //EditScriptButton
            //
            this.EditScriptButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.EditScriptButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.EditScriptButton.Location = new System.Drawing.Point(423, 16);
            this.EditScriptButton.Name = "EditScriptButton";
            this.EditScriptButton.Size = new System.Drawing.Size(66, 20);
            this.EditScriptButton.TabIndex = 11;
            this.EditScriptButton.Text = "Edit...";
            //
            //SetScriptFileButton
            //
            this.SetScriptFileButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.SetScriptFileButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.SetScriptFileButton.Location = new System.Drawing.Point(360, 16);
            this.SetScriptFileButton.Name = "SetScriptFileButton";
            this.SetScriptFileButton.Size = new System.Drawing.Size(60, 20);
            this.SetScriptFileButton.TabIndex = 10;
            this.SetScriptFileButton.Text = "File...";
            //
            //ScriptTextBox
            //
            this.ScriptTextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.ScriptTextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.ScriptTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ScriptTextBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.ScriptTextBox.Location = new System.Drawing.Point(9, 16);
            this.ScriptTextBox.Name = "ScriptTextBox";
            this.ScriptTextBox.Placeholder = "";
            this.ScriptTextBox.Size = new System.Drawing.Size(345, 20);
            this.ScriptTextBox.TabIndex = 9;
            //
            //UseScriptCheckBox
            //
            this.UseScriptCheckBox.AutoSize = true;
            this.UseScriptCheckBox.Location = new System.Drawing.Point(-1, -3);
            this.UseScriptCheckBox.Name = "UseScriptCheckBox";
            this.UseScriptCheckBox.Size = new System.Drawing.Size(52, 18);
            this.UseScriptCheckBox.TabIndex = 6;
            this.UseScriptCheckBox.Text = "Script:";
            //
            //panelMainBottom
            //
            this.panelMainBottom.Controls.Add(this.panelStart);
            this.panelMainBottom.Controls.Add(this.groupBoxIncludeAssetTypes);
            this.panelMainBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelMainBottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panelMainBottom.Location = new System.Drawing.Point(0, 492);
            this.panelMainBottom.Name = "panelMainBottom";
            this.panelMainBottom.Padding = new System.Windows.Forms.Padding(6);
            this.panelMainBottom.Size = new System.Drawing.Size(584, 90);
            this.panelMainBottom.TabIndex = 5;
            //
            //panelStart
            //
            this.panelStart.Controls.Add(this.ButtonStart);
            this.panelStart.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelStart.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panelStart.Location = new System.Drawing.Point(318, 6);
            this.panelStart.Name = "panelStart";
            this.panelStart.Padding = new System.Windows.Forms.Padding(10,10,4,10);
            this.panelStart.Size = new System.Drawing.Size(263, 78);
            this.panelStart.TabIndex = 5;
            //
            //ButtonStart
            //
            this.ButtonStart.Dock = System.Windows.Forms.DockStyle.Right;
            this.ButtonStart.Location = new System.Drawing.Point(42, 10);
            this.ButtonStart.Name = "ButtonStart";
            this.ButtonStart.Size = new System.Drawing.Size(217, 58);
            this.ButtonStart.TabIndex = 3;
            this.ButtonStart.Text = "START";
            //
            //groupBoxIncludeAssetTypes
            //
            this.groupBoxIncludeAssetTypes.Controls.Add(this.button3dExtension);
            this.groupBoxIncludeAssetTypes.Controls.Add(this.CheckBoxProcessSubFolders);
            this.groupBoxIncludeAssetTypes.Controls.Add(this.chkIncludeMaterials);
            this.groupBoxIncludeAssetTypes.Controls.Add(this.chkIncludeModels);
            this.groupBoxIncludeAssetTypes.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBoxIncludeAssetTypes.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxIncludeAssetTypes.Location = new System.Drawing.Point(6, 6);
            this.groupBoxIncludeAssetTypes.MinimumSize = new System.Drawing.Size(190, 0);
            this.groupBoxIncludeAssetTypes.Name = "groupBoxIncludeAssetTypes";
            this.groupBoxIncludeAssetTypes.Padding = new System.Windows.Forms.Padding(9,3,3,3);
            this.groupBoxIncludeAssetTypes.Size = new System.Drawing.Size(312, 78);
            this.groupBoxIncludeAssetTypes.TabIndex = 4;
            this.groupBoxIncludeAssetTypes.TabStop = false;
            this.groupBoxIncludeAssetTypes.Text = "Include:";
            this.groupBoxIncludeAssetTypes.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CaptionMessage);
            //
            //chkIncludeMaterials
            //
            this.chkIncludeMaterials.AutoSize = true;
            this.chkIncludeMaterials.Dock = System.Windows.Forms.DockStyle.Top;
            this.chkIncludeMaterials.Location = new System.Drawing.Point(9, 34);
            this.chkIncludeMaterials.Name = "chkIncludeMaterials";
            this.chkIncludeMaterials.Size = new System.Drawing.Size(300, 18);
            this.chkIncludeMaterials.TabIndex = 2;
            this.chkIncludeMaterials.Text = "Materials";
            //
            //chkIncludeModels
            //
            this.chkIncludeModels.AutoSize = true;
            this.chkIncludeModels.Dock = System.Windows.Forms.DockStyle.Top;
            this.chkIncludeModels.Location = new System.Drawing.Point(9, 16);
            this.chkIncludeModels.Name = "chkIncludeModels";
            this.chkIncludeModels.Size = new System.Drawing.Size(300, 18);
            this.chkIncludeModels.TabIndex = 1;
            this.chkIncludeModels.Text = "3d Models";
            //
            //checkBoxFastMode
            //
            this.checkBoxFastMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxFastMode.AutoSize = true;
            this.checkBoxFastMode.Location = new System.Drawing.Point(276, -1);
            this.checkBoxFastMode.Name = "checkBoxFastMode";
            this.checkBoxFastMode.Size = new System.Drawing.Size(74, 18);
            this.checkBoxFastMode.TabIndex = 8;
            this.checkBoxFastMode.Text = "Fast Mode";
            //
            //CheckBoxEnableBatchAssetTracking
            //
            this.CheckBoxEnableBatchAssetTracking.AutoSize = true;
            this.CheckBoxEnableBatchAssetTracking.Location = new System.Drawing.Point(0, -1);
            this.CheckBoxEnableBatchAssetTracking.Name = "CheckBoxEnableBatchAssetTracking";
            this.CheckBoxEnableBatchAssetTracking.Size = new System.Drawing.Size(127, 18);
            this.CheckBoxEnableBatchAssetTracking.TabIndex = 5;
            this.CheckBoxEnableBatchAssetTracking.Text = "Batch Asset Tracking";
            //
            //panelAssetRelinkLeft
            //
            this.panelAssetRelinkLeft.Location = new System.Drawing.Point(0, 0);
            this.panelAssetRelinkLeft.Name = "panelAssetRelinkLeft";
            this.panelAssetRelinkLeft.Size = new System.Drawing.Size(200, 100);
            this.panelAssetRelinkLeft.TabIndex = 0;
            //
            //panel2
            //
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(200, 100);
            this.panel2.TabIndex = 0;
            //
            //panelRelink
            //
            this.panelRelink.Location = new System.Drawing.Point(0, 0);
            this.panelRelink.Name = "panelRelink";
            this.panelRelink.Size = new System.Drawing.Size(200, 100);
            this.panelRelink.TabIndex = 0;
            //
            //panelProgress
            //
            this.panelProgress.Controls.Add(this.progressBarSubProcess);
            this.panelProgress.Controls.Add(this.buttonCancel);
            this.panelProgress.Controls.Add(this.progressBarProcess);
            this.panelProgress.Controls.Add(this.progressLabel);
            this.panelProgress.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelProgress.Location = new System.Drawing.Point(0, 770);
            this.panelProgress.MaximumSize = new System.Drawing.Size(580, 30);
            this.panelProgress.Name = "panelProgress";
            this.panelProgress.Padding = new System.Windows.Forms.Padding(4);
            this.panelProgress.Size = new System.Drawing.Size(580, 30);
            this.panelProgress.TabIndex = 3;
            //
            //progressBarSubProcess
            //
            this.progressBarSubProcess.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBarSubProcess.Location = new System.Drawing.Point(124, 18);
            this.progressBarSubProcess.Name = "progressBarSubProcess";
            this.progressBarSubProcess.Size = new System.Drawing.Size(377, 8);
            this.progressBarSubProcess.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBarSubProcess.TabIndex = 1;
            this.progressBarSubProcess.Visible = false;
            //
            //buttonCancel
            //
            this.buttonCancel.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonCancel.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonCancel.Location = new System.Drawing.Point(501, 4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 22);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "STOP";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Visible = false;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            //
            //progressBarProcess
            //
            this.progressBarProcess.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressBarProcess.Location = new System.Drawing.Point(124, 4);
            this.progressBarProcess.Name = "progressBarProcess";
            this.progressBarProcess.Size = new System.Drawing.Size(452, 22);
            this.progressBarProcess.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBarProcess.TabIndex = 1;
            this.progressBarProcess.Visible = false;
            //
            //progressLabel
            //
            this.progressLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.progressLabel.Location = new System.Drawing.Point(4, 4);
            this.progressLabel.Name = "progressLabel";
            this.progressLabel.Size = new System.Drawing.Size(120, 22);
            this.progressLabel.TabIndex = 3;
            this.progressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.progressLabel.UnderlineOffset = 0F;
            this.progressLabel.Visible = false;
            //
            //flatTabControl1
            //
            this.flatTabControl1.BackGroundColor = System.Drawing.Color.Empty;
            this.flatTabControl1.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.flatTabControl1.Controls.Add(this.tabPage3DModels);
            this.flatTabControl1.Controls.Add(this.tabPageMaterialLibraries);
            this.flatTabControl1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.flatTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flatTabControl1.DrawMode = System.Windows.Forms.TabDrawMode.Normal;
            this.flatTabControl1.ItemSize = new System.Drawing.Size(287, 27);
            this.flatTabControl1.Location = new System.Drawing.Point(0, 4);
            this.flatTabControl1.Name = "flatTabControl1";
            this.flatTabControl1.SelectedIndex = 0;
            this.flatTabControl1.Size = new System.Drawing.Size(584, 184);
            this.flatTabControl1.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.flatTabControl1.TabIndex = 3;
            //
            //tabPage3DModels
            //
            this.tabPage3DModels.Controls.Add(this.groupBoxModel);
            this.tabPage3DModels.Cursor = System.Windows.Forms.Cursors.Default;
            this.tabPage3DModels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPage3DModels.Location = new System.Drawing.Point(0, 27);
            this.tabPage3DModels.Name = "tabPage3DModels";
            this.tabPage3DModels.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3DModels.Size = new System.Drawing.Size(584, 157);
            this.tabPage3DModels.TabIndex = 0;
            this.tabPage3DModels.Text = "3D Models";
            this.tabPage3DModels.UseVisualStyleBackColor = true;
            //
            //tabPageMaterialLibraries
            //
            this.tabPageMaterialLibraries.Controls.Add(this.groupBoxMaterial);
            this.tabPageMaterialLibraries.Cursor = System.Windows.Forms.Cursors.Default;
            this.tabPageMaterialLibraries.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPageMaterialLibraries.Location = new System.Drawing.Point(0, 27);
            this.tabPageMaterialLibraries.Name = "tabPageMaterialLibraries";
            this.tabPageMaterialLibraries.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMaterialLibraries.Size = new System.Drawing.Size(584, 157);
            this.tabPageMaterialLibraries.TabIndex = 1;
            this.tabPageMaterialLibraries.Text = "Material Libraries";
            this.tabPageMaterialLibraries.UseVisualStyleBackColor = true;


            
            // 
            // collectPanel
            // 
            this.collectPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.collectPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.collectPanel.Location = new System.Drawing.Point(0, 100);
            this.collectPanel.Name = "collectPanel";
            this.collectPanel.Padding = new Padding(2, 0, 2, 4);
            this.collectPanel.Size = new System.Drawing.Size(584, 282);
            this.collectPanel.TabIndex = 5;
            this.collectPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CaptionMessage);


            //
            //BatchRenderRelink
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 800);
            this.Controls.Add(this.flatTabControl1);
            this.Controls.Add(this.panelIes);
            this.Controls.Add(this.panelProgress);
            this.Controls.Add(this.checkBoxFastMode);
            this.Controls.Add(this.CheckBoxEnableBatchAssetTracking);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.MinimumSize = new System.Drawing.Size(584, 800);
            this.Name = "BatchRenderRelink";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "BatchRelink";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RenderThumbnail_FormClosing);
            this.Load += new System.EventHandler(this.RenderThumbnail_Load);
            this.Controls.SetChildIndex(this.HeaderPanel, 0);
            this.Controls.SetChildIndex(this.CheckBoxEnableBatchAssetTracking, 0);
            this.Controls.SetChildIndex(this.checkBoxFastMode, 0);
            this.Controls.SetChildIndex(this.panelProgress, 0);
            this.Controls.SetChildIndex(this.panelIes, 0);
            this.Controls.SetChildIndex(this.flatTabControl1, 0);
            this.contextMenuStrip3dExtension.ResumeLayout(false);
            this.findReplacePanel.ResumeLayout(false);
            this.findReplaceGroupBox.ResumeLayout(false);
            this.findReplaceGroupBox.PerformLayout();
            this.panelFindReplace.ResumeLayout(false);
            this.panelFindReplace.PerformLayout();
            this.groupBoxModel.ResumeLayout(false);
            this.BatchContextMenu.ResumeLayout(false);
            this.contextMenuStripLevel.ResumeLayout(false);
            this.panelModels.ResumeLayout(false);
            this.panelModels.PerformLayout();
            this.groupBoxMaterial.ResumeLayout(false);
            this.panelMaterials.ResumeLayout(false);
            this.panelMaterials.PerformLayout();
            this.customizeToolStripMenuItem.ResumeLayout(false);
            this.ToolStripMenuItemHelp.ResumeLayout(false);
            this.panelIes.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.groupBoxBatchRender.ResumeLayout(false);
            this.groupBoxBatchRender.PerformLayout();
            this.groupBoxUseScript.ResumeLayout(false);
            this.groupBoxUseScript.PerformLayout();
            this.panelMainBottom.ResumeLayout(false);
            this.panelStart.ResumeLayout(false);
            this.groupBoxIncludeAssetTypes.ResumeLayout(false);
            this.groupBoxIncludeAssetTypes.PerformLayout();
            this.panelProgress.ResumeLayout(false);
            this.flatTabControl1.ResumeLayout(false);
            this.tabPage3DModels.ResumeLayout(false);
            this.tabPageMaterialLibraries.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
   }
}
