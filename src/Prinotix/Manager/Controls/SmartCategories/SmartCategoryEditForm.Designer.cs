using Prinotix.Forms;

namespace Prinotix.Manager.Controls.SmartCategories;

partial class SmartCategoryEditForm
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
    private Prinotix.Forms.Label labelQuery;
    private Prinotix.Forms.TextBoxEx textBoxQuery;
    private Prinotix.Forms.Label labelMode;
    private Prinotix.Forms.ComboBoxEx comboMode;
    private Prinotix.Forms.Label labelFields;
    private System.Windows.Forms.FlowLayoutPanel flowFields;
    private Prinotix.Forms.CheckBox checkBoxName;
    private Prinotix.Forms.CheckBox checkBoxFullPath;
    private Prinotix.Forms.CheckBox checkBoxDescription;
    private Prinotix.Forms.CheckBox checkBoxCategories;
    private Prinotix.Forms.CheckBox checkBoxEverywhere;
    private Prinotix.Forms.Label labelLanguage;
    private System.Windows.Forms.ToolStrip toolStripLanguage;
    private System.Windows.Forms.ToolStripDropDownButton languageButton;
    private Prinotix.Forms.Label labelSimilarity;
    private System.Windows.Forms.Panel panelSimilarity;
    private Prinotix.Forms.TrackBar trackBarSimilarity;
    private Prinotix.Forms.Label labelSimilarityValue;
    private System.Windows.Forms.Label labelStatus;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutButtons;
    private Prinotix.Forms.Button buttonOk;
    private Prinotix.Forms.Button buttonCancel;
    private Prinotix.Forms.ToolTipAdvanced toolTip1;

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
        this.labelQuery = new Prinotix.Forms.Label();
        this.textBoxQuery = new Prinotix.Forms.TextBoxEx();
        this.labelMode = new Prinotix.Forms.Label();
        this.comboMode = new Prinotix.Forms.ComboBoxEx();
        this.labelFields = new Prinotix.Forms.Label();
        this.flowFields = new System.Windows.Forms.FlowLayoutPanel();
        this.checkBoxName = new Prinotix.Forms.CheckBox();
        this.checkBoxFullPath = new Prinotix.Forms.CheckBox();
        this.checkBoxDescription = new Prinotix.Forms.CheckBox();
        this.checkBoxCategories = new Prinotix.Forms.CheckBox();
        this.checkBoxEverywhere = new Prinotix.Forms.CheckBox();
        this.labelLanguage = new Prinotix.Forms.Label();
        this.toolStripLanguage = new System.Windows.Forms.ToolStrip();
        this.languageButton = new System.Windows.Forms.ToolStripDropDownButton();
        this.labelSimilarity = new Prinotix.Forms.Label();
        this.panelSimilarity = new System.Windows.Forms.Panel();
        this.trackBarSimilarity = new Prinotix.Forms.TrackBar();
        this.labelSimilarityValue = new Prinotix.Forms.Label();
        this.labelStatus = new System.Windows.Forms.Label();
        this.flowLayoutButtons = new System.Windows.Forms.FlowLayoutPanel();
        this.buttonOk = new Prinotix.Forms.Button();
        this.buttonCancel = new Prinotix.Forms.Button();
        this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
        this.tableLayoutMain.SuspendLayout();
        this.flowFields.SuspendLayout();
        this.toolStripLanguage.SuspendLayout();
        this.panelSimilarity.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.trackBarSimilarity)).BeginInit();
        this.flowLayoutButtons.SuspendLayout();
        this.SuspendLayout();
        //
        // HeaderPanel
        //
        this.HeaderPanel.Location = new System.Drawing.Point(0, 4);
        this.HeaderPanel.Size = new System.Drawing.Size(460, 0);
        //
        // tableLayoutMain
        //
        this.tableLayoutMain.ColumnCount = 2;
        this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutMain.Controls.Add(this.labelQuery, 0, 0);
        this.tableLayoutMain.Controls.Add(this.textBoxQuery, 1, 0);
        this.tableLayoutMain.Controls.Add(this.labelMode, 0, 1);
        this.tableLayoutMain.Controls.Add(this.comboMode, 1, 1);
        this.tableLayoutMain.Controls.Add(this.labelFields, 0, 2);
        this.tableLayoutMain.Controls.Add(this.flowFields, 1, 2);
        this.tableLayoutMain.Controls.Add(this.labelLanguage, 0, 3);
        this.tableLayoutMain.Controls.Add(this.toolStripLanguage, 1, 3);
        this.tableLayoutMain.Controls.Add(this.labelSimilarity, 0, 4);
        this.tableLayoutMain.Controls.Add(this.panelSimilarity, 1, 4);
        this.tableLayoutMain.Controls.Add(this.labelStatus, 0, 5);
        this.tableLayoutMain.Controls.Add(this.flowLayoutButtons, 0, 6);
        this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutMain.Location = new System.Drawing.Point(0, 4);
        this.tableLayoutMain.Name = "tableLayoutMain";
        this.tableLayoutMain.Padding = new System.Windows.Forms.Padding(9, 6, 9, 9);
        this.tableLayoutMain.RowCount = 7;
        this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutMain.Size = new System.Drawing.Size(460, 257);
        this.tableLayoutMain.TabIndex = 0;
        //
        // labelQuery
        //
        this.labelQuery.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelQuery.AutoSize = true;
        this.labelQuery.Location = new System.Drawing.Point(12, 12);
        this.labelQuery.Name = "labelQuery";
        this.labelQuery.Size = new System.Drawing.Size(38, 13);
        this.labelQuery.TabIndex = 0;
        this.labelQuery.Text = "Query:";
        //
        // textBoxQuery
        //
        this.textBoxQuery.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textBoxQuery.Location = new System.Drawing.Point(76, 9);
        this.textBoxQuery.Name = "textBoxQuery";
        this.textBoxQuery.Placeholder = "";
        this.textBoxQuery.Size = new System.Drawing.Size(372, 20);
        this.textBoxQuery.TabIndex = 1;
        //
        // labelMode
        //
        this.labelMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelMode.AutoSize = true;
        this.labelMode.Location = new System.Drawing.Point(12, 39);
        this.labelMode.Name = "labelMode";
        this.labelMode.Size = new System.Drawing.Size(34, 13);
        this.labelMode.TabIndex = 2;
        this.labelMode.Text = "Type:";
        //
        // comboMode
        //
        this.comboMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.comboMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboMode.Location = new System.Drawing.Point(76, 35);
        this.comboMode.Name = "comboMode";
        this.comboMode.Size = new System.Drawing.Size(180, 21);
        this.comboMode.TabIndex = 3;
        //
        // labelFields
        //
        this.labelFields.AutoSize = true;
        this.labelFields.Location = new System.Drawing.Point(12, 65);
        this.labelFields.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
        this.labelFields.Name = "labelFields";
        this.labelFields.Size = new System.Drawing.Size(37, 13);
        this.labelFields.TabIndex = 4;
        this.labelFields.Text = "Fields:";
        //
        // flowFields
        //
        this.flowFields.AutoSize = true;
        this.flowFields.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.flowFields.Controls.Add(this.checkBoxName);
        this.flowFields.Controls.Add(this.checkBoxFullPath);
        this.flowFields.Controls.Add(this.checkBoxDescription);
        this.flowFields.Controls.Add(this.checkBoxCategories);
        this.flowFields.Controls.Add(this.checkBoxEverywhere);
        this.flowFields.Dock = System.Windows.Forms.DockStyle.Fill;
        this.flowFields.Location = new System.Drawing.Point(73, 59);
        this.flowFields.Margin = new System.Windows.Forms.Padding(0);
        this.flowFields.Name = "flowFields";
        this.flowFields.Size = new System.Drawing.Size(378, 24);
        this.flowFields.TabIndex = 5;
        //
        // checkBoxName
        //
        this.checkBoxName.AutoSize = true;
        this.checkBoxName.Location = new System.Drawing.Point(3, 3);
        this.checkBoxName.Name = "checkBoxName";
        this.checkBoxName.Size = new System.Drawing.Size(50, 18);
        this.checkBoxName.TabIndex = 0;
        this.checkBoxName.Text = "Name";
        //
        // checkBoxFullPath
        //
        this.checkBoxFullPath.AutoSize = true;
        this.checkBoxFullPath.Location = new System.Drawing.Point(59, 3);
        this.checkBoxFullPath.Name = "checkBoxFullPath";
        this.checkBoxFullPath.Size = new System.Drawing.Size(65, 18);
        this.checkBoxFullPath.TabIndex = 1;
        this.checkBoxFullPath.Text = "Full Path";
        //
        // checkBoxDescription
        //
        this.checkBoxDescription.AutoSize = true;
        this.checkBoxDescription.Location = new System.Drawing.Point(130, 3);
        this.checkBoxDescription.Name = "checkBoxDescription";
        this.checkBoxDescription.Size = new System.Drawing.Size(77, 18);
        this.checkBoxDescription.TabIndex = 2;
        this.checkBoxDescription.Text = "Description";
        //
        // checkBoxCategories
        //
        this.checkBoxCategories.AutoSize = true;
        this.checkBoxCategories.Location = new System.Drawing.Point(213, 3);
        this.checkBoxCategories.Name = "checkBoxCategories";
        this.checkBoxCategories.Size = new System.Drawing.Size(75, 18);
        this.checkBoxCategories.TabIndex = 3;
        this.checkBoxCategories.Text = "Categories";
        //
        // checkBoxEverywhere
        //
        this.checkBoxEverywhere.AutoSize = true;
        this.checkBoxEverywhere.Location = new System.Drawing.Point(294, 3);
        this.checkBoxEverywhere.Name = "checkBoxEverywhere";
        this.checkBoxEverywhere.Size = new System.Drawing.Size(80, 18);
        this.checkBoxEverywhere.TabIndex = 4;
        this.checkBoxEverywhere.Text = "Everywhere";
        //
        // labelLanguage
        //
        this.labelLanguage.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelLanguage.AutoSize = true;
        this.labelLanguage.Location = new System.Drawing.Point(12, 89);
        this.labelLanguage.Name = "labelLanguage";
        this.labelLanguage.Size = new System.Drawing.Size(58, 13);
        this.labelLanguage.TabIndex = 6;
        this.labelLanguage.Text = "Language:";
        //
        // toolStripLanguage
        //
        this.toolStripLanguage.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.toolStripLanguage.CanOverflow = false;
        this.toolStripLanguage.Dock = System.Windows.Forms.DockStyle.None;
        this.toolStripLanguage.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        this.toolStripLanguage.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.languageButton});
        this.toolStripLanguage.Location = new System.Drawing.Point(73, 83);
        this.toolStripLanguage.Name = "toolStripLanguage";
        this.toolStripLanguage.Padding = new System.Windows.Forms.Padding(0);
        this.toolStripLanguage.Size = new System.Drawing.Size(117, 25);
        this.toolStripLanguage.TabIndex = 7;
        //
        // languageButton
        //
        this.languageButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.languageButton.Name = "languageButton";
        this.languageButton.Size = new System.Drawing.Size(115, 22);
        this.languageButton.Text = "Current Language";
        //
        // labelSimilarity
        //
        this.labelSimilarity.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelSimilarity.AutoSize = true;
        this.labelSimilarity.Location = new System.Drawing.Point(12, 118);
        this.labelSimilarity.Name = "labelSimilarity";
        this.labelSimilarity.Size = new System.Drawing.Size(50, 13);
        this.labelSimilarity.TabIndex = 8;
        this.labelSimilarity.Text = "Similarity:";
        //
        // panelSimilarity
        //
        this.panelSimilarity.Controls.Add(this.trackBarSimilarity);
        this.panelSimilarity.Controls.Add(this.labelSimilarityValue);
        this.panelSimilarity.Dock = System.Windows.Forms.DockStyle.Fill;
        this.panelSimilarity.Location = new System.Drawing.Point(76, 111);
        this.panelSimilarity.Name = "panelSimilarity";
        this.panelSimilarity.Size = new System.Drawing.Size(372, 28);
        this.panelSimilarity.TabIndex = 9;
        //
        // trackBarSimilarity
        //
        this.trackBarSimilarity.AutoSize = false;
        this.trackBarSimilarity.Dock = System.Windows.Forms.DockStyle.Fill;
        this.trackBarSimilarity.Location = new System.Drawing.Point(0, 0);
        this.trackBarSimilarity.Maximum = 75;
        this.trackBarSimilarity.Minimum = 10;
        this.trackBarSimilarity.Name = "trackBarSimilarity";
        this.trackBarSimilarity.Size = new System.Drawing.Size(332, 28);
        this.trackBarSimilarity.TabIndex = 0;
        this.trackBarSimilarity.TickStyle = System.Windows.Forms.TickStyle.None;
        this.trackBarSimilarity.Value = 20;
        //
        // labelSimilarityValue
        //
        this.labelSimilarityValue.Dock = System.Windows.Forms.DockStyle.Right;
        this.labelSimilarityValue.Location = new System.Drawing.Point(332, 0);
        this.labelSimilarityValue.Name = "labelSimilarityValue";
        this.labelSimilarityValue.Size = new System.Drawing.Size(40, 28);
        this.labelSimilarityValue.TabIndex = 1;
        this.labelSimilarityValue.Text = "20%";
        this.labelSimilarityValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // labelStatus
        //
        this.labelStatus.AutoSize = true;
        this.tableLayoutMain.SetColumnSpan(this.labelStatus, 2);
        this.labelStatus.Dock = System.Windows.Forms.DockStyle.Fill;
        this.labelStatus.Location = new System.Drawing.Point(12, 150);
        this.labelStatus.Margin = new System.Windows.Forms.Padding(3, 8, 3, 3);
        this.labelStatus.Name = "labelStatus";
        this.labelStatus.Size = new System.Drawing.Size(436, 51);
        this.labelStatus.TabIndex = 10;
        this.labelStatus.Text = "Changes are previewed in the file list.";
        //
        // flowLayoutButtons
        //
        this.flowLayoutButtons.AutoSize = true;
        this.flowLayoutButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutMain.SetColumnSpan(this.flowLayoutButtons, 2);
        this.flowLayoutButtons.Controls.Add(this.buttonOk);
        this.flowLayoutButtons.Controls.Add(this.buttonCancel);
        this.flowLayoutButtons.Dock = System.Windows.Forms.DockStyle.Fill;
        this.flowLayoutButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
        this.flowLayoutButtons.Location = new System.Drawing.Point(9, 212);
        this.flowLayoutButtons.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
        this.flowLayoutButtons.Name = "flowLayoutButtons";
        this.flowLayoutButtons.Size = new System.Drawing.Size(442, 36);
        this.flowLayoutButtons.TabIndex = 11;
        //
        // buttonOk
        //
        this.buttonOk.Location = new System.Drawing.Point(354, 3);
        this.buttonOk.Name = "buttonOk";
        this.buttonOk.Size = new System.Drawing.Size(85, 30);
        this.buttonOk.TabIndex = 0;
        this.buttonOk.Text = "OK";
        //
        // buttonCancel
        //
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonCancel.Location = new System.Drawing.Point(263, 3);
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
        // SmartCategoryEditForm
        //
        this.AcceptButton = this.buttonOk;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.CancelButton = this.buttonCancel;
        this.ClientSize = new System.Drawing.Size(460, 261);
        this.Controls.Add(this.tableLayoutMain);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(380, 300);
        this.Name = "SmartCategoryEditForm";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.Text = "Edit Smart Category";
        this.Controls.SetChildIndex(this.HeaderPanel, 0);
        this.Controls.SetChildIndex(this.tableLayoutMain, 0);
        this.tableLayoutMain.ResumeLayout(false);
        this.tableLayoutMain.PerformLayout();
        this.flowFields.ResumeLayout(false);
        this.flowFields.PerformLayout();
        this.toolStripLanguage.ResumeLayout(false);
        this.toolStripLanguage.PerformLayout();
        this.panelSimilarity.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.trackBarSimilarity)).EndInit();
        this.flowLayoutButtons.ResumeLayout(false);
        this.ResumeLayout(false);

    }
}
