using Prinotix.Forms;
using System.ComponentModel;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    partial class TreeSettingsPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("Test Item");
            this.hideDirectoriesListView = new Prinotix.Forms.ListViewExtended();
            this.hiddenFolders = new System.Windows.Forms.ColumnHeader();
            this.groupBoxTreeView = new Prinotix.Forms.GroupBox();
            this.checkBoxTreeViewSingleClickOpen = new Prinotix.Forms.CheckBox();
            this.checkBoxAutoCollapseFolders = new Prinotix.Forms.CheckBox();
            this.panelSharedColors = new System.Windows.Forms.Panel();
            this.checkBoxUseSharedColorsIcons = new Prinotix.Forms.CheckBox();
            this.buttonImportFromLocalColors = new Prinotix.Forms.Button();
            this.labelShowFiles = new Prinotix.Forms.Label();
            this.comboBoxSubDirectoriesLevel = new Prinotix.Forms.ComboBoxEx();
            this.checkBoxUseSystemIcons = new Prinotix.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonRemove = new Prinotix.Forms.Button();
            this.buttonAddHiddentToList = new Prinotix.Forms.Button();
            this.checkBoxExcludeSearch = new Prinotix.Forms.CheckBox();
            this.checkBoxShowHiddenDirectories = new Prinotix.Forms.CheckBox();
            this.groupBoxHiddenDirectories = new Prinotix.Forms.GroupBox();
            this.groupBoxCategories = new Prinotix.Forms.GroupBox();
            this.label2 = new Prinotix.Forms.Label();
            this.label1 = new Prinotix.Forms.Label();
            this.comboBoxCategoriesSubDirectoriesLevel = new Prinotix.Forms.ComboBoxEx();
            this.toolTipAdvanced1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.buttonClose = new Prinotix.Forms.Button();
            this.groupBoxTreeView.SuspendLayout();
            this.panelSharedColors.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBoxHiddenDirectories.SuspendLayout();
            this.groupBoxCategories.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // hideDirectoriesListView
            // 
            this.hideDirectoriesListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.hideDirectoriesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.hiddenFolders});
            this.hideDirectoriesListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hideDirectoriesListView.FullRowSelect = true;
            this.hideDirectoriesListView.GridLines = true;
            this.hideDirectoriesListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.hideDirectoriesListView.HideSelection = false;
            this.hideDirectoriesListView.ImageSize = 0;
            listViewItem3.StateImageIndex = 0;
            this.hideDirectoriesListView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem3});
            this.hideDirectoriesListView.Location = new System.Drawing.Point(5, 18);
            this.hideDirectoriesListView.Name = "hideDirectoriesListView";
            this.hideDirectoriesListView.ScrollType = Prinotix.Forms.ScrollControls.ScrollListView.Scroll.NoScroll;
            this.hideDirectoriesListView.ShowItemToolTips = true;
            this.hideDirectoriesListView.Size = new System.Drawing.Size(284, 121);
            this.hideDirectoriesListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.hideDirectoriesListView.TabIndex = 0;
            this.hideDirectoriesListView.UseCompatibleStateImageBehavior = false;
            this.hideDirectoriesListView.View = System.Windows.Forms.View.Details;
            this.hideDirectoriesListView.SelectedIndexChanged += new System.EventHandler(this.hideDirectoriesListView_SelectedIndexChanged);
            // 
            // hiddenFolders
            // 
            this.hiddenFolders.Width = 260;
            // 
            // groupBoxTreeView
            // 
            this.groupBoxTreeView.Controls.Add(this.comboBoxSubDirectoriesLevel);
            this.groupBoxTreeView.Controls.Add(this.labelShowFiles);
            this.groupBoxTreeView.Controls.Add(this.checkBoxTreeViewSingleClickOpen);
            this.groupBoxTreeView.Controls.Add(this.checkBoxAutoCollapseFolders);
            this.groupBoxTreeView.Controls.Add(this.panelSharedColors);
            this.groupBoxTreeView.Controls.Add(this.checkBoxUseSystemIcons);
            this.groupBoxTreeView.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxTreeView.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxTreeView.Location = new System.Drawing.Point(3, 3);
            this.groupBoxTreeView.Name = "groupBoxTreeView";
            this.groupBoxTreeView.Padding = new System.Windows.Forms.Padding(10, 2, 10, 10);
            this.groupBoxTreeView.Size = new System.Drawing.Size(294, 145);
            this.groupBoxTreeView.TabIndex = 0;
            this.groupBoxTreeView.TabStop = false;
            this.groupBoxTreeView.Text = "Common Settings:";
            // 
            // checkBoxTreeViewSingleClickOpen
            // 
            this.checkBoxTreeViewSingleClickOpen.AutoSize = true;
            this.checkBoxTreeViewSingleClickOpen.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxTreeViewSingleClickOpen.Location = new System.Drawing.Point(10, 76);
            this.checkBoxTreeViewSingleClickOpen.Name = "checkBoxTreeViewSingleClickOpen";
            this.checkBoxTreeViewSingleClickOpen.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.checkBoxTreeViewSingleClickOpen.Size = new System.Drawing.Size(274, 19);
            this.checkBoxTreeViewSingleClickOpen.TabIndex = 1;
            this.checkBoxTreeViewSingleClickOpen.Text = "Close/open folder by single-click";
            // 
            // checkBoxAutoCollapseFolders
            // 
            this.checkBoxAutoCollapseFolders.AutoSize = true;
            this.checkBoxAutoCollapseFolders.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxAutoCollapseFolders.Location = new System.Drawing.Point(10, 57);
            this.checkBoxAutoCollapseFolders.Name = "checkBoxAutoCollapseFolders";
            this.checkBoxAutoCollapseFolders.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.checkBoxAutoCollapseFolders.Size = new System.Drawing.Size(274, 19);
            this.checkBoxAutoCollapseFolders.TabIndex = 7;
            this.checkBoxAutoCollapseFolders.Text = "Auto-Collapse folders";
            // 
            // panelSharedColors
            // 
            this.panelSharedColors.Controls.Add(this.checkBoxUseSharedColorsIcons);
            this.panelSharedColors.Controls.Add(this.buttonImportFromLocalColors);
            this.panelSharedColors.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSharedColors.Location = new System.Drawing.Point(10, 34);
            this.panelSharedColors.Name = "panelSharedColors";
            this.panelSharedColors.Size = new System.Drawing.Size(274, 23);
            this.panelSharedColors.TabIndex = 11;
            // 
            // checkBoxUseSharedColorsIcons
            // 
            this.checkBoxUseSharedColorsIcons.AutoSize = true;
            this.checkBoxUseSharedColorsIcons.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBoxUseSharedColorsIcons.Location = new System.Drawing.Point(0, 0);
            this.checkBoxUseSharedColorsIcons.Name = "checkBoxUseSharedColorsIcons";
            this.checkBoxUseSharedColorsIcons.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.checkBoxUseSharedColorsIcons.Size = new System.Drawing.Size(116, 23);
            this.checkBoxUseSharedColorsIcons.TabIndex = 6;
            this.checkBoxUseSharedColorsIcons.Text = "Use Shared Colors";
            // 
            // buttonImportFromLocalColors
            // 
            this.buttonImportFromLocalColors.AutoEllipsis = true;
            this.buttonImportFromLocalColors.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonImportFromLocalColors.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonImportFromLocalColors.Location = new System.Drawing.Point(165, 0);
            this.buttonImportFromLocalColors.Name = "buttonImportFromLocalColors";
            this.buttonImportFromLocalColors.Size = new System.Drawing.Size(109, 23);
            this.buttonImportFromLocalColors.TabIndex = 4;
            this.buttonImportFromLocalColors.Text = "Import from local";
            this.buttonImportFromLocalColors.UseVisualStyleBackColor = true;
            // 
            // labelShowFiles
            // 
            this.labelShowFiles.AutoSize = true;
            this.labelShowFiles.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelShowFiles.Location = new System.Drawing.Point(10, 95);
            this.labelShowFiles.Margin = new System.Windows.Forms.Padding(0);
            this.labelShowFiles.Name = "labelShowFiles";
            this.labelShowFiles.Padding = new System.Windows.Forms.Padding(0, 2, 0, 5);
            this.labelShowFiles.Size = new System.Drawing.Size(274, 20);
            this.labelShowFiles.TabIndex = 5;
            this.labelShowFiles.Text = "Show assets in sub-folders: ";
            // 
            // comboBoxSubDirectoriesLevel
            // 
            this.comboBoxSubDirectoriesLevel.Dock = System.Windows.Forms.DockStyle.Top;
            this.comboBoxSubDirectoriesLevel.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxSubDirectoriesLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSubDirectoriesLevel.Location = new System.Drawing.Point(10, 115);
            this.comboBoxSubDirectoriesLevel.Margin = new System.Windows.Forms.Padding(0);
            this.comboBoxSubDirectoriesLevel.MinimumSize = new System.Drawing.Size(125, 0);
            this.comboBoxSubDirectoriesLevel.Name = "comboBoxSubDirectoriesLevel";
            this.comboBoxSubDirectoriesLevel.Size = new System.Drawing.Size(274, 21);
            this.comboBoxSubDirectoriesLevel.TabIndex = 4;
            this.comboBoxSubDirectoriesLevel.TabStop = false;
            // 
            // checkBoxUseSystemIcons
            // 
            this.checkBoxUseSystemIcons.AutoSize = true;
            this.checkBoxUseSystemIcons.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxUseSystemIcons.Location = new System.Drawing.Point(10, 15);
            this.checkBoxUseSystemIcons.Name = "checkBoxUseSystemIcons";
            this.checkBoxUseSystemIcons.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.checkBoxUseSystemIcons.Size = new System.Drawing.Size(274, 19);
            this.checkBoxUseSystemIcons.TabIndex = 6;
            this.checkBoxUseSystemIcons.Text = "Use System Icons";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonRemove);
            this.panel1.Controls.Add(this.buttonAddHiddentToList);
            this.panel1.Controls.Add(this.checkBoxExcludeSearch);
            this.panel1.Controls.Add(this.checkBoxShowHiddenDirectories);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(5, 139);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(5, 5, 5, 10);
            this.panel1.Size = new System.Drawing.Size(284, 60);
            this.panel1.TabIndex = 1;
            // 
            // buttonRemove
            // 
            this.buttonRemove.AutoEllipsis = true;
            this.buttonRemove.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonRemove.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonRemove.Location = new System.Drawing.Point(97, 49);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(87, 1);
            this.buttonRemove.TabIndex = 0;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            // 
            // buttonAddHiddentToList
            // 
            this.buttonAddHiddentToList.AutoEllipsis = true;
            this.buttonAddHiddentToList.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonAddHiddentToList.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonAddHiddentToList.Location = new System.Drawing.Point(5, 49);
            this.buttonAddHiddentToList.Name = "buttonAddHiddentToList";
            this.buttonAddHiddentToList.Size = new System.Drawing.Size(92, 1);
            this.buttonAddHiddentToList.TabIndex = 2;
            this.buttonAddHiddentToList.Text = "Add";
            this.buttonAddHiddentToList.UseVisualStyleBackColor = true;
            // 
            // checkBoxExcludeSearch
            // 
            this.checkBoxExcludeSearch.AutoSize = true;
            this.checkBoxExcludeSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxExcludeSearch.Location = new System.Drawing.Point(5, 27);
            this.checkBoxExcludeSearch.Name = "checkBoxExcludeSearch";
            this.checkBoxExcludeSearch.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.checkBoxExcludeSearch.Size = new System.Drawing.Size(274, 22);
            this.checkBoxExcludeSearch.TabIndex = 3;
            this.checkBoxExcludeSearch.Text = "Exclude from search";
            this.checkBoxExcludeSearch.UseVisualStyleBackColor = true;
            this.checkBoxExcludeSearch.Visible = false;
            // 
            // checkBoxShowHiddenDirectories
            // 
            this.checkBoxShowHiddenDirectories.AutoSize = true;
            this.checkBoxShowHiddenDirectories.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxShowHiddenDirectories.Location = new System.Drawing.Point(5, 5);
            this.checkBoxShowHiddenDirectories.Name = "checkBoxShowHiddenDirectories";
            this.checkBoxShowHiddenDirectories.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.checkBoxShowHiddenDirectories.Size = new System.Drawing.Size(274, 22);
            this.checkBoxShowHiddenDirectories.TabIndex = 1;
            this.checkBoxShowHiddenDirectories.Text = "Show Hidden Directories";
            this.checkBoxShowHiddenDirectories.UseVisualStyleBackColor = true;
            // 
            // groupBoxHiddenDirectories
            // 
            this.groupBoxHiddenDirectories.Controls.Add(this.hideDirectoriesListView);
            this.groupBoxHiddenDirectories.Controls.Add(this.panel1);
            this.groupBoxHiddenDirectories.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxHiddenDirectories.Location = new System.Drawing.Point(3, 148);
            this.groupBoxHiddenDirectories.Name = "groupBoxHiddenDirectories";
            this.groupBoxHiddenDirectories.Padding = new System.Windows.Forms.Padding(5);
            this.groupBoxHiddenDirectories.Size = new System.Drawing.Size(294, 204);
            this.groupBoxHiddenDirectories.TabIndex = 2;
            this.groupBoxHiddenDirectories.TabStop = false;
            this.groupBoxHiddenDirectories.Text = "Hidden Directories:";
            // 
            // groupBoxCategories
            // 
            this.groupBoxCategories.Controls.Add(this.label2);
            this.groupBoxCategories.Controls.Add(this.label1);
            this.groupBoxCategories.Controls.Add(this.comboBoxCategoriesSubDirectoriesLevel);
            this.groupBoxCategories.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBoxCategories.Location = new System.Drawing.Point(3, 365);
            this.groupBoxCategories.Name = "groupBoxCategories";
            this.groupBoxCategories.Padding = new System.Windows.Forms.Padding(10, 2, 10, 10);
            this.groupBoxCategories.Size = new System.Drawing.Size(294, 80);
            this.groupBoxCategories.TabIndex = 3;
            this.groupBoxCategories.TabStop = false;
            this.groupBoxCategories.Text = "Categories:";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(271, 25);
            this.label2.Margin = new System.Windows.Forms.Padding(0);
            this.label2.Name = "label2";
            this.label2.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
            this.label2.Size = new System.Drawing.Size(13, 18);
            this.label2.TabIndex = 8;
            this.label2.Text = "?";
            this.toolTipAdvanced1.SetToolTip(this.label2, "Applicable to all Categories");
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(2, 25);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(6, 0, 0, 5);
            this.label1.Size = new System.Drawing.Size(162, 18);
            this.label1.TabIndex = 7;
            this.label1.Text = "Show assets in sub-categories: ";
            // 
            // comboBoxCategoriesSubDirectoriesLevel
            // 
            this.comboBoxCategoriesSubDirectoriesLevel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.comboBoxCategoriesSubDirectoriesLevel.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxCategoriesSubDirectoriesLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCategoriesSubDirectoriesLevel.Location = new System.Drawing.Point(10, 49);
            this.comboBoxCategoriesSubDirectoriesLevel.Margin = new System.Windows.Forms.Padding(0);
            this.comboBoxCategoriesSubDirectoriesLevel.MinimumSize = new System.Drawing.Size(125, 0);
            this.comboBoxCategoriesSubDirectoriesLevel.Name = "comboBoxCategoriesSubDirectoriesLevel";
            this.comboBoxCategoriesSubDirectoriesLevel.Size = new System.Drawing.Size(274, 21);
            this.comboBoxCategoriesSubDirectoriesLevel.TabIndex = 6;
            this.comboBoxCategoriesSubDirectoriesLevel.TabStop = false;
            // 
            // toolTipAdvanced1
            // 
            this.toolTipAdvanced1.MaxWidth = 0;
            this.toolTipAdvanced1.ShowShadows = false;
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(3, 352);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(294, 13);
            this.panel2.TabIndex = 9;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.buttonClose);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(3, 445);
            this.panel3.Name = "panel3";
            this.panel3.Padding = new System.Windows.Forms.Padding(5, 10, 10, 5);
            this.panel3.Size = new System.Drawing.Size(294, 38);
            this.panel3.TabIndex = 10;
            // 
            // buttonClose
            // 
            this.buttonClose.AutoEllipsis = true;
            this.buttonClose.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonClose.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonClose.Location = new System.Drawing.Point(183, 10);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(101, 23);
            this.buttonClose.TabIndex = 4;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // TreeSettingsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxHiddenDirectories);
            this.Controls.Add(this.groupBoxTreeView);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.groupBoxCategories);
            this.Controls.Add(this.panel3);
            this.DoubleBuffered = true;
            this.Name = "TreeSettingsPanel";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(300, 486);
            this.groupBoxTreeView.ResumeLayout(false);
            this.groupBoxTreeView.PerformLayout();
            this.panelSharedColors.ResumeLayout(false);
            this.panelSharedColors.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBoxHiddenDirectories.ResumeLayout(false);
            this.groupBoxCategories.ResumeLayout(false);
            this.groupBoxCategories.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Prinotix.Forms.ListViewExtended hideDirectoriesListView;
        private System.Windows.Forms.ColumnHeader hiddenFolders;
        private System.Windows.Forms.Panel panel1;
        private CheckBox checkBoxShowHiddenDirectories;
        private Button buttonRemove;
        private GroupBox groupBoxHiddenDirectories;
        private GroupBox groupBoxTreeView;
        private Prinotix.Forms.CheckBox checkBoxTreeViewSingleClickOpen;
        private Label labelShowFiles;
        private Prinotix.Forms.ComboBoxEx comboBoxSubDirectoriesLevel;
        private Prinotix.Forms.CheckBox checkBoxUseSystemIcons;
        private Prinotix.Forms.CheckBox checkBoxUseSharedColorsIcons;
        private Prinotix.Forms.CheckBox checkBoxAutoCollapseFolders;
        private Button buttonAddHiddentToList;
        private GroupBox groupBoxCategories;
        private Label label1;
        private Prinotix.Forms.ComboBoxEx comboBoxCategoriesSubDirectoriesLevel;
        private Label label2;
        private ToolTipAdvanced toolTipAdvanced1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private Button buttonClose;
        private Prinotix.Forms.CheckBox checkBoxExcludeSearch;
        private System.Windows.Forms.Panel panelSharedColors;
        private Button buttonImportFromLocalColors;
    }
}
