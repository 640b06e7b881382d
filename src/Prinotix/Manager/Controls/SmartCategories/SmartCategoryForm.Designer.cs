namespace Prinotix.Manager.Controls.SmartCategories
{
    partial class SmartCategoryForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
        private Prinotix.Forms.Label labelName;
        private Prinotix.Forms.TextBoxEx textBoxName;
        private System.Windows.Forms.ToolStrip toolStripIcon;
        private System.Windows.Forms.ToolStripSplitButton iconButton;
        private Prinotix.Forms.Label labelParent;
        private System.Windows.Forms.Panel panelParentTree;
        private System.Windows.Forms.Panel panelParentFilter;
        private System.Windows.Forms.Label labelQuery;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutButtons;
        private Prinotix.Forms.Button buttonApply;
        private Prinotix.Forms.Button buttonCancel;
        private System.Windows.Forms.Panel panelQueryTitle;
        private Prinotix.Forms.GroupBox groupBoxQueryTitle;
        private Prinotix.Forms.ToolTipAdvanced toolTip1;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.panelQueryTitle = new System.Windows.Forms.Panel();
            this.groupBoxQueryTitle = new Prinotix.Forms.GroupBox();
            this.labelQuery = new System.Windows.Forms.Label();
            this.labelName = new Prinotix.Forms.Label();
            this.textBoxName = new Prinotix.Forms.TextBoxEx();
            this.toolStripIcon = new System.Windows.Forms.ToolStrip();
            this.iconButton = new System.Windows.Forms.ToolStripSplitButton();
            this.labelParent = new Prinotix.Forms.Label();
            this.panelParentTree = new System.Windows.Forms.Panel();
            this.panelParentFilter = new System.Windows.Forms.Panel();
            this.flowLayoutButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonApply = new Prinotix.Forms.Button();
            this.buttonCancel = new Prinotix.Forms.Button();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.tableLayoutMain.SuspendLayout();
            this.panelQueryTitle.SuspendLayout();
            this.groupBoxQueryTitle.SuspendLayout();
            this.toolStripIcon.SuspendLayout();
            this.flowLayoutButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Location = new System.Drawing.Point(0, 4);
            this.HeaderPanel.Size = new System.Drawing.Size(444, 0);
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 3;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.Controls.Add(this.panelQueryTitle, 0, 4);
            this.tableLayoutMain.Controls.Add(this.labelName, 0, 0);
            this.tableLayoutMain.Controls.Add(this.textBoxName, 1, 0);
            this.tableLayoutMain.Controls.Add(this.toolStripIcon, 2, 0);
            this.tableLayoutMain.Controls.Add(this.labelParent, 0, 1);
            this.tableLayoutMain.Controls.Add(this.panelParentTree, 0, 2);
            this.tableLayoutMain.Controls.Add(this.panelParentFilter, 0, 3);
            this.tableLayoutMain.Controls.Add(this.flowLayoutButtons, 0, 6);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 4);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.Padding = new System.Windows.Forms.Padding(9, 6, 9, 9);
            this.tableLayoutMain.RowCount = 7;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.Size = new System.Drawing.Size(444, 597);
            this.tableLayoutMain.TabIndex = 0;
            // 
            // panelQueryTitle
            // 
            this.tableLayoutMain.SetColumnSpan(this.panelQueryTitle, 3);
            this.panelQueryTitle.Controls.Add(this.groupBoxQueryTitle);
            this.panelQueryTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelQueryTitle.Location = new System.Drawing.Point(12, 435);
            this.panelQueryTitle.Name = "panelQueryTitle";
            this.panelQueryTitle.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.panelQueryTitle.Size = new System.Drawing.Size(420, 102);
            this.panelQueryTitle.TabIndex = 0;
            // 
            // groupBoxQueryTitle
            // 
            this.groupBoxQueryTitle.Controls.Add(this.labelQuery);
            this.groupBoxQueryTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxQueryTitle.Location = new System.Drawing.Point(0, 6);
            this.groupBoxQueryTitle.Name = "groupBoxQueryTitle";
            this.groupBoxQueryTitle.Size = new System.Drawing.Size(420, 96);
            this.groupBoxQueryTitle.TabIndex = 8;
            this.groupBoxQueryTitle.TabStop = false;
            this.groupBoxQueryTitle.Text = "Search Query:";
            // 
            // labelQuery
            // 
            this.labelQuery.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelQuery.Location = new System.Drawing.Point(3, 16);
            this.labelQuery.Margin = new System.Windows.Forms.Padding(12, 3, 3, 3);
            this.labelQuery.Name = "labelQuery";
            this.labelQuery.Padding = new System.Windows.Forms.Padding(10, 2, 1, 1);
            this.labelQuery.Size = new System.Drawing.Size(414, 77);
            this.labelQuery.TabIndex = 7;
            this.labelQuery.Text = "AND · Name";
            // 
            // labelName
            // 
            this.labelName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(12, 8);
            this.labelName.Name = "labelName";
            this.labelName.Padding = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.labelName.Size = new System.Drawing.Size(38, 21);
            this.labelName.TabIndex = 0;
            this.labelName.Text = "Name:";
            // 
            // textBoxName
            // 
            this.textBoxName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxName.Location = new System.Drawing.Point(56, 9);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Placeholder = "";
            this.textBoxName.Size = new System.Drawing.Size(358, 20);
            this.textBoxName.TabIndex = 1;
            // 
            // toolStripIcon
            //
            this.toolStripIcon.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.toolStripIcon.CanOverflow = false;
            this.toolStripIcon.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripIcon.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.iconButton });
            this.toolStripIcon.Location = new System.Drawing.Point(417, 6);
            this.toolStripIcon.Name = "toolStripIcon";
            this.toolStripIcon.Padding = new System.Windows.Forms.Padding(0);
            this.toolStripIcon.Size = new System.Drawing.Size(18, 25);
            this.toolStripIcon.TabIndex = 2;
            // 
            // iconButton
            // 
            this.iconButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.iconButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.iconButton.Name = "iconButton";
            this.iconButton.Size = new System.Drawing.Size(16, 22);
            //
            // labelParent
            // 
            this.labelParent.AutoSize = true;
            this.tableLayoutMain.SetColumnSpan(this.labelParent, 3);
            this.labelParent.Location = new System.Drawing.Point(12, 40);
            this.labelParent.Margin = new System.Windows.Forms.Padding(3, 8, 3, 3);
            this.labelParent.Name = "labelParent";
            this.labelParent.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.labelParent.Size = new System.Drawing.Size(86, 23);
            this.labelParent.TabIndex = 3;
            this.labelParent.Text = "Parent Category:";
            // 
            // panelParentTree
            // 
            this.tableLayoutMain.SetColumnSpan(this.panelParentTree, 3);
            this.panelParentTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelParentTree.Location = new System.Drawing.Point(12, 69);
            this.panelParentTree.Name = "panelParentTree";
            this.panelParentTree.Size = new System.Drawing.Size(420, 332);
            this.panelParentTree.TabIndex = 4;
            // 
            // panelParentFilter
            // 
            this.tableLayoutMain.SetColumnSpan(this.panelParentFilter, 3);
            this.panelParentFilter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelParentFilter.Location = new System.Drawing.Point(12, 407);
            this.panelParentFilter.Name = "panelParentFilter";
            this.panelParentFilter.Size = new System.Drawing.Size(420, 22);
            this.panelParentFilter.TabIndex = 5;
            // 
            // flowLayoutButtons
            // 
            this.flowLayoutButtons.AutoSize = true;
            this.flowLayoutButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutMain.SetColumnSpan(this.flowLayoutButtons, 3);
            this.flowLayoutButtons.Controls.Add(this.buttonApply);
            this.flowLayoutButtons.Controls.Add(this.buttonCancel);
            this.flowLayoutButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutButtons.Location = new System.Drawing.Point(9, 552);
            this.flowLayoutButtons.Margin = new System.Windows.Forms.Padding(0, 12, 0, 0);
            this.flowLayoutButtons.Name = "flowLayoutButtons";
            this.flowLayoutButtons.Size = new System.Drawing.Size(426, 36);
            this.flowLayoutButtons.TabIndex = 8;
            // 
            // buttonApply
            // 
            this.buttonApply.Location = new System.Drawing.Point(338, 3);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new System.Drawing.Size(85, 30);
            this.buttonApply.TabIndex = 0;
            this.buttonApply.Text = "Apply";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(247, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(85, 30);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            // 
            // toolTip1
            // 
            this.toolTip1.MaxWidth = 0;
            this.toolTip1.ShowShadows = false;
            // 
            // SmartCategoryForm
            // 
            this.AcceptButton = this.buttonApply;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(444, 601);
            this.Controls.Add(this.tableLayoutMain);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(360, 420);
            this.Name = "SmartCategoryForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Smart Category";
            this.Controls.SetChildIndex(this.HeaderPanel, 0);
            this.Controls.SetChildIndex(this.tableLayoutMain, 0);
            this.tableLayoutMain.ResumeLayout(false);
            this.tableLayoutMain.PerformLayout();
            this.panelQueryTitle.ResumeLayout(false);
            this.groupBoxQueryTitle.ResumeLayout(false);
            this.toolStripIcon.ResumeLayout(false);
            this.toolStripIcon.PerformLayout();
            this.flowLayoutButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
