using Prinotix.Forms;
using Prinotix.Forms.ScrollControls;

namespace Prinotix.Manager
{
    partial class SearchDirsFilterForm
    {
        private System.ComponentModel.IContainer components = null;

        private Prinotix.Forms.TextBoxEx textBoxExcludeList;
        private Prinotix.Forms.Label labelExcludeInclude;
        private Prinotix.Forms.Label label2;
        private System.Windows.Forms.Panel panelExclude;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panelExtensions;
        private Prinotix.Forms.Label label3;
        private Prinotix.Forms.Label label4;
        private System.Windows.Forms.Panel panel4;
        private Prinotix.Forms.Button buttonAddExclude;
        private Prinotix.Forms.ListViewExtended listViewFilters;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private Prinotix.Forms.Button buttonClose;
        private Prinotix.Forms.CheckBox checkBoxDisable;
        private Prinotix.Forms.ToolTipAdvanced toolTip1;
        private Prinotix.Forms.RadioButton radioButtonInclude;
        private Prinotix.Forms.RadioButton radioButtonExclude;
        protected override void Dispose(bool disposing)
        {
            if(disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.textBoxExcludeList = new Prinotix.Forms.TextBoxEx();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.label2 = new Prinotix.Forms.Label();
            this.label3 = new Prinotix.Forms.Label();
            this.labelExcludeInclude = new Prinotix.Forms.Label();
            this.panelExclude = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.radioButtonInclude = new Prinotix.Forms.RadioButton();
            this.radioButtonExclude = new Prinotix.Forms.RadioButton();
            this.buttonClose = new Prinotix.Forms.Button();
            this.checkBoxDisable = new Prinotix.Forms.CheckBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.buttonAddExclude = new Prinotix.Forms.Button();
            this.panelExtensions = new System.Windows.Forms.Panel();
            this.listViewFilters = new Prinotix.Forms.ListViewExtended();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.label4 = new Prinotix.Forms.Label();
            this.panelExclude.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panelExtensions.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Location = new System.Drawing.Point(0, 4);
            this.HeaderPanel.Size = new System.Drawing.Size(267, 0);
            // 
            // textBoxExcludeList
            // 
            this.textBoxExcludeList.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.textBoxExcludeList.Location = new System.Drawing.Point(3, 23);
            this.textBoxExcludeList.Multiline = true;
            this.textBoxExcludeList.Name = "textBoxExcludeList";
            this.textBoxExcludeList.Size = new System.Drawing.Size(115, 208);
            this.textBoxExcludeList.TabIndex = 1;
            // 
            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 250;
            this.toolTip1.ShowAlways = true;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label2.Location = new System.Drawing.Point(100, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(15, 15);
            this.label2.TabIndex = 3;
            this.label2.Text = "?";
            this.toolTip1.SetToolTip(this.label2, "Type one per line or add from the recently used list\r\nSupports * wildcard");
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label3.Location = new System.Drawing.Point(100, 5);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(15, 15);
            this.label3.TabIndex = 3;
            this.label3.Text = "?";
            this.toolTip1.SetToolTip(this.label3, "List of most used filters\r\nJust to simplify reusing");
            // 
            // labelExcludeInclude
            // 
            this.labelExcludeInclude.AutoSize = true;
            this.labelExcludeInclude.Location = new System.Drawing.Point(3, 4);
            this.labelExcludeInclude.Name = "labelExcludeInclude";
            this.labelExcludeInclude.Size = new System.Drawing.Size(48, 13);
            this.labelExcludeInclude.TabIndex = 2;
            this.labelExcludeInclude.Text = "Exclude:";
            // 
            // panelExclude
            // 
            this.panelExclude.Controls.Add(this.textBoxExcludeList);
            this.panelExclude.Controls.Add(this.label2);
            this.panelExclude.Controls.Add(this.labelExcludeInclude);
            this.panelExclude.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelExclude.Location = new System.Drawing.Point(144, 0);
            this.panelExclude.Name = "panelExclude";
            this.panelExclude.Padding = new System.Windows.Forms.Padding(3);
            this.panelExclude.Size = new System.Drawing.Size(121, 234);
            this.panelExclude.TabIndex = 4;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.radioButtonInclude);
            this.panel2.Controls.Add(this.radioButtonExclude);
            this.panel2.Controls.Add(this.buttonClose);
            this.panel2.Controls.Add(this.checkBoxDisable);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 238);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(267, 59);
            this.panel2.TabIndex = 5;
            // 
            // radioButtonInclude
            // 
            this.radioButtonInclude.AutoSize = true;
            this.radioButtonInclude.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.radioButtonInclude.Location = new System.Drawing.Point(9, 14);
            this.radioButtonInclude.Name = "radioButtonInclude";
            this.radioButtonInclude.Size = new System.Drawing.Size(58, 18);
            this.radioButtonInclude.TabIndex = 3;
            this.radioButtonInclude.Text = "Include";
            this.radioButtonInclude.UseVisualStyleBackColor = true;
            this.radioButtonInclude.CheckedChanged += new System.EventHandler(this.radioButtonInclude_CheckedChanged);
            // 
            // radioButtonExclude
            // 
            this.radioButtonExclude.AutoSize = true;
            this.radioButtonExclude.Checked = true;
            this.radioButtonExclude.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.radioButtonExclude.Location = new System.Drawing.Point(9, 34);
            this.radioButtonExclude.Name = "radioButtonExclude";
            this.radioButtonExclude.Size = new System.Drawing.Size(62, 18);
            this.radioButtonExclude.TabIndex = 2;
            this.radioButtonExclude.TabStop = true;
            this.radioButtonExclude.Text = "Exclude";
            this.radioButtonExclude.UseVisualStyleBackColor = true;
            this.radioButtonExclude.CheckedChanged += new System.EventHandler(this.radioButtonExclude_CheckedChanged);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonClose.Location = new System.Drawing.Point(141, 28);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(121, 26);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // checkBoxDisable
            // 
            this.checkBoxDisable.AutoSize = true;
            this.checkBoxDisable.Location = new System.Drawing.Point(140, 6);
            this.checkBoxDisable.Name = "checkBoxDisable";
            this.checkBoxDisable.Size = new System.Drawing.Size(58, 18);
            this.checkBoxDisable.TabIndex = 0;
            this.checkBoxDisable.Text = "Disable";
            this.checkBoxDisable.UseVisualStyleBackColor = true;
            this.checkBoxDisable.CheckedChanged += new System.EventHandler(this.checkBoxDisable_CheckedChanged);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.panelExclude);
            this.panel3.Controls.Add(this.panel4);
            this.panel3.Controls.Add(this.panelExtensions);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(267, 234);
            this.panel3.TabIndex = 6;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.buttonAddExclude);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel4.Location = new System.Drawing.Point(121, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(23, 234);
            this.panel4.TabIndex = 5;
            // 
            // buttonAddExclude
            // 
            this.buttonAddExclude.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonAddExclude.Location = new System.Drawing.Point(4, 111);
            this.buttonAddExclude.Name = "buttonAddExclude";
            this.buttonAddExclude.Size = new System.Drawing.Size(15, 23);
            this.buttonAddExclude.TabIndex = 0;
            this.buttonAddExclude.Text = ">";
            this.buttonAddExclude.UseVisualStyleBackColor = true;
            this.buttonAddExclude.Click += new System.EventHandler(this.buttonAddExclude_Click);
            // 
            // panelExtensions
            // 
            this.panelExtensions.Controls.Add(this.listViewFilters);
            this.panelExtensions.Controls.Add(this.label3);
            this.panelExtensions.Controls.Add(this.label4);
            this.panelExtensions.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelExtensions.Location = new System.Drawing.Point(0, 0);
            this.panelExtensions.Name = "panelExtensions";
            this.panelExtensions.Padding = new System.Windows.Forms.Padding(3);
            this.panelExtensions.Size = new System.Drawing.Size(121, 234);
            this.panelExtensions.TabIndex = 6;
            // 
            // listViewFilters
            // 
            this.listViewFilters.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listViewFilters.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listViewFilters.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.listViewFilters.FullRowSelect = true;
            this.listViewFilters.GridLines = true;
            this.listViewFilters.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewFilters.HideSelection = false;
            this.listViewFilters.ImageSize = 0;
            this.listViewFilters.Location = new System.Drawing.Point(3, 23);
            this.listViewFilters.Name = "listViewFilters";
            this.listViewFilters.Size = new System.Drawing.Size(115, 208);
            this.listViewFilters.TabIndex = 4;
            this.listViewFilters.UseCompatibleStateImageBehavior = false;
            this.listViewFilters.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 90;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(0, 4);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(78, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "Recently used:";
            // 
            // SearchDirsFilterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(267, 297);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SearchDirsFilterForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Search Directories Filters";
            this.Controls.SetChildIndex(this.HeaderPanel, 0);
            this.Controls.SetChildIndex(this.panel2, 0);
            this.Controls.SetChildIndex(this.panel3, 0);
            this.panelExclude.ResumeLayout(false);
            this.panelExclude.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panelExtensions.ResumeLayout(false);
            this.panelExtensions.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
