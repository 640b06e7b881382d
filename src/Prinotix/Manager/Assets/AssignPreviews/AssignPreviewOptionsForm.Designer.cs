namespace Prinotix.Manager.Assets.AssignPreviews
{
    partial class AssignPreviewOptionsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Prinotix.Manager.Localization.Properties.Resources.LocaleChanged -= Loc_LocaleChanged;
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.listViewExtensions = new Prinotix.Forms.ListViewExtended();
            this.columnExtension = new System.Windows.Forms.ColumnHeader();
            this.columnDescription = new System.Windows.Forms.ColumnHeader();
            this.label1 = new Prinotix.Forms.Label();
            this.checkBoxIncludeSubdirectories = new Prinotix.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.buttonContinue = new Prinotix.Forms.Button();
            this.buttonCancel = new Prinotix.Forms.Button();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Location = new System.Drawing.Point(8, 8);
            this.HeaderPanel.Size = new System.Drawing.Size(322, 0);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.listViewExtensions);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.checkBoxIncludeSubdirectories);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(8, 8);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 1);
            this.panel1.Size = new System.Drawing.Size(322, 367);
            this.panel1.TabIndex = 0;
            // 
            // listViewExtensions
            // 
            this.listViewExtensions.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listViewExtensions.CheckBoxes = true;
            this.listViewExtensions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnExtension,
            this.columnDescription});
            this.listViewExtensions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewExtensions.GridLines = true;
            this.listViewExtensions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewExtensions.HideSelection = false;
            this.listViewExtensions.ImageSize = 0;
            this.listViewExtensions.Location = new System.Drawing.Point(0, 51);
            this.listViewExtensions.Name = "listViewExtensions";
            this.listViewExtensions.ScrollType = Prinotix.Forms.ScrollControls.ScrollListView.Scroll.Vertical;
            this.listViewExtensions.Size = new System.Drawing.Size(322, 284);
            this.listViewExtensions.TabIndex = 1;
            this.listViewExtensions.UseCompatibleStateImageBehavior = false;
            this.listViewExtensions.View = System.Windows.Forms.View.Details;
            // 
            // columnExtension
            // 
            this.columnExtension.Width = 80;
            // 
            // columnDescription
            // 
            this.columnDescription.Width = 216;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Location = new System.Drawing.Point(0, 28);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.label1.Size = new System.Drawing.Size(321, 23);
            this.label1.TabIndex = 4;
            this.label1.Text = "Process Extensions:";
            // 
            // checkBoxIncludeSubdirectories
            // 
            this.checkBoxIncludeSubdirectories.AutoSize = true;
            this.checkBoxIncludeSubdirectories.Checked = true;
            this.checkBoxIncludeSubdirectories.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxIncludeSubdirectories.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxIncludeSubdirectories.Location = new System.Drawing.Point(0, 0);
            this.checkBoxIncludeSubdirectories.Name = "checkBoxIncludeSubdirectories";
            this.checkBoxIncludeSubdirectories.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.checkBoxIncludeSubdirectories.Size = new System.Drawing.Size(322, 28);
            this.checkBoxIncludeSubdirectories.TabIndex = 0;
            this.checkBoxIncludeSubdirectories.Text = "Process Sub-Directories";
            this.checkBoxIncludeSubdirectories.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.AutoSize = true;
            this.panel2.Controls.Add(this.buttonContinue);
            this.panel2.Controls.Add(this.buttonCancel);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 335);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.panel2.Size = new System.Drawing.Size(322, 31);
            this.panel2.TabIndex = 5;
            // 
            // buttonContinue
            // 
            this.buttonContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonContinue.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonContinue.Enabled = false;
            this.buttonContinue.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonContinue.Location = new System.Drawing.Point(221, 4);
            this.buttonContinue.Name = "buttonContinue";
            this.buttonContinue.Size = new System.Drawing.Size(98, 23);
            this.buttonContinue.TabIndex = 2;
            this.buttonContinue.Text = "Continue";
            this.buttonContinue.UseVisualStyleBackColor = true;
            this.buttonContinue.Click += new System.EventHandler(this.buttonContinue_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Cursor = System.Windows.Forms.Cursors.Default;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.buttonCancel.Location = new System.Drawing.Point(111, 4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(104, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // AssignPreviewOptionsForm
            // 
            this.AcceptButton = this.buttonContinue;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(338, 381);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AssignPreviewOptionsForm";
            this.Padding = new System.Windows.Forms.Padding(8, 8, 8, 6);
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.Controls.SetChildIndex(this.HeaderPanel, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private Prinotix.Forms.Button buttonCancel;
        private Prinotix.Forms.Button buttonContinue;
        private Prinotix.Forms.ListViewExtended listViewExtensions;
        private System.Windows.Forms.ColumnHeader columnExtension;
        private System.Windows.Forms.ColumnHeader columnDescription;
        private Prinotix.Forms.CheckBox checkBoxIncludeSubdirectories;
        private Prinotix.Forms.Label label1;
        private System.Windows.Forms.Panel panel2;
    }
}
