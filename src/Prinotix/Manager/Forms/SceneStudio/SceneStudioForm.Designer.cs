namespace Prinotix.Manager.Forms.SceneStudio
{
    partial class SceneStudioForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBoxTemplate = new Prinotix.Forms.GroupBox();
            this.buttonSetPreview = new Prinotix.Forms.Button();
            this.buttonSetRenderPreset = new Prinotix.Forms.Button();
            this.buttonEdit = new Prinotix.Forms.Button();
            this.buttonDelete = new Prinotix.Forms.Button();
            this.textBoxRenderPresetPath = new Prinotix.Forms.TextBoxEx();
            this.radioButtonCustom = new Prinotix.Forms.RadioButton();
            this.label2 = new Prinotix.Forms.Label();
            this.radioButtonAuto = new Prinotix.Forms.RadioButton();
            this.textBoxDescription = new Prinotix.Forms.TextBoxEx();
            this.label1 = new Prinotix.Forms.Label();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.checkBoxStudio = new Prinotix.Forms.CheckBox();
            this.buttonClose = new Prinotix.Forms.Button();
            this.buttonAddStudio = new Prinotix.Forms.Button();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.toolTip1 = new Prinotix.Forms.ToolTipAdvanced(this.components);
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.panelTopParent = new System.Windows.Forms.Panel();
            this.groupBoxTemplate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.bottomPanel.SuspendLayout();
            this.panelTopParent.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Size = new System.Drawing.Size(480, 0);
            // 
            // groupBoxTemplate
            // 
            this.groupBoxTemplate.Controls.Add(this.buttonSetPreview);
            this.groupBoxTemplate.Controls.Add(this.buttonSetRenderPreset);
            this.groupBoxTemplate.Controls.Add(this.buttonEdit);
            this.groupBoxTemplate.Controls.Add(this.buttonDelete);
            this.groupBoxTemplate.Controls.Add(this.textBoxRenderPresetPath);
            this.groupBoxTemplate.Controls.Add(this.radioButtonCustom);
            this.groupBoxTemplate.Controls.Add(this.label2);
            this.groupBoxTemplate.Controls.Add(this.radioButtonAuto);
            this.groupBoxTemplate.Controls.Add(this.textBoxDescription);
            this.groupBoxTemplate.Controls.Add(this.label1);
            this.groupBoxTemplate.Controls.Add(this.pictureBox);
            this.groupBoxTemplate.Controls.Add(this.checkBoxStudio);
            this.groupBoxTemplate.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxTemplate.Location = new System.Drawing.Point(2, 0);
            this.groupBoxTemplate.Name = "groupBoxTemplate";
            this.groupBoxTemplate.Size = new System.Drawing.Size(468, 189);
            this.groupBoxTemplate.TabIndex = 0;
            this.groupBoxTemplate.TabStop = false;
            // 
            // buttonSetPreview
            // 
            this.buttonSetPreview.Enabled = false;
            this.buttonSetPreview.Location = new System.Drawing.Point(6, 157);
            this.buttonSetPreview.Name = "buttonSetPreview";
            this.buttonSetPreview.Size = new System.Drawing.Size(140, 23);
            this.buttonSetPreview.TabIndex = 10;
            this.buttonSetPreview.Text = "Set Custom Preview";
            this.buttonSetPreview.UseVisualStyleBackColor = true;
            this.buttonSetPreview.Click += new System.EventHandler(this.buttonSetPreview_Click);
            // 
            // buttonSetRenderPreset
            // 
            this.buttonSetRenderPreset.Enabled = false;
            this.buttonSetRenderPreset.Location = new System.Drawing.Point(394, 159);
            this.buttonSetRenderPreset.Name = "buttonSetRenderPreset";
            this.buttonSetRenderPreset.Size = new System.Drawing.Size(67, 23);
            this.buttonSetRenderPreset.TabIndex = 9;
            this.buttonSetRenderPreset.Text = "...";
            this.buttonSetRenderPreset.UseVisualStyleBackColor = true;
            this.buttonSetRenderPreset.Click += new System.EventHandler(this.buttonSetRenderPreset_Click);
            // 
            // buttonEdit
            // 
            this.buttonEdit.Enabled = false;
            this.buttonEdit.Location = new System.Drawing.Point(394, 39);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Size = new System.Drawing.Size(67, 23);
            this.buttonEdit.TabIndex = 8;
            this.buttonEdit.Text = "Edit";
            this.buttonEdit.UseVisualStyleBackColor = true;
            this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Location = new System.Drawing.Point(394, 65);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(67, 23);
            this.buttonDelete.TabIndex = 7;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // textBoxRenderPresetPath
            // 
            this.textBoxRenderPresetPath.Enabled = false;
            this.textBoxRenderPresetPath.Location = new System.Drawing.Point(232, 162);
            this.textBoxRenderPresetPath.Name = "textBoxRenderPresetPath";
            this.textBoxRenderPresetPath.Placeholder = "";
            this.textBoxRenderPresetPath.ReadOnly = true;
            this.textBoxRenderPresetPath.Size = new System.Drawing.Size(155, 20);
            this.textBoxRenderPresetPath.TabIndex = 6;
            // 
            // radioButtonCustom
            // 
            this.radioButtonCustom.AutoSize = true;
            this.radioButtonCustom.Enabled = false;
            this.radioButtonCustom.Location = new System.Drawing.Point(158, 163);
            this.radioButtonCustom.Name = "radioButtonCustom";
            this.radioButtonCustom.Size = new System.Drawing.Size(63, 18);
            this.radioButtonCustom.TabIndex = 5;
            this.radioButtonCustom.Text = "Custom:";
            this.radioButtonCustom.UseVisualStyleBackColor = true;
            this.radioButtonCustom.CheckedChanged += new System.EventHandler(this.radioButtonCustom_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(155, 127);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Render-preset:";
            // 
            // radioButtonAuto
            // 
            this.radioButtonAuto.AutoSize = true;
            this.radioButtonAuto.Checked = true;
            this.radioButtonAuto.Enabled = false;
            this.radioButtonAuto.Location = new System.Drawing.Point(158, 143);
            this.radioButtonAuto.Name = "radioButtonAuto";
            this.radioButtonAuto.Size = new System.Drawing.Size(44, 18);
            this.radioButtonAuto.TabIndex = 3;
            this.radioButtonAuto.TabStop = true;
            this.radioButtonAuto.Text = "Auto";
            this.radioButtonAuto.UseVisualStyleBackColor = true;
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.Enabled = false;
            this.textBoxDescription.Location = new System.Drawing.Point(158, 39);
            this.textBoxDescription.Multiline = true;
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Placeholder = "";
            this.textBoxDescription.Size = new System.Drawing.Size(230, 85);
            this.textBoxDescription.TabIndex = 1;
            this.textBoxDescription.TextChanged += new System.EventHandler(this.textBoxDescription_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Enabled = false;
            this.label1.Location = new System.Drawing.Point(155, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Description:";
            // 
            // pictureBox
            // 
            this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox.ImageLocation = "";
            this.pictureBox.Location = new System.Drawing.Point(6, 23);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(140, 128);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 1;
            this.pictureBox.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureBox, "Select Studio");
            this.pictureBox.Click += new System.EventHandler(this.pictureBox_Click);
            this.pictureBox.MouseEnter += new System.EventHandler(this.pictureBox_MouseEnter);
            this.pictureBox.MouseLeave += new System.EventHandler(this.pictureBox_MouseLeave);
            // 
            // checkBoxStudio
            // 
            this.checkBoxStudio.AutoCheck = false;
            this.checkBoxStudio.AutoSize = true;
            this.checkBoxStudio.Location = new System.Drawing.Point(0, 0);
            this.checkBoxStudio.Name = "checkBoxStudio";
            this.checkBoxStudio.Size = new System.Drawing.Size(74, 18);
            this.checkBoxStudio.TabIndex = 0;
            this.checkBoxStudio.Text = "Studio File";
            this.checkBoxStudio.UseVisualStyleBackColor = true;
            this.checkBoxStudio.Click += new System.EventHandler(this.checkBoxStudio_CheckedChanged);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.Location = new System.Drawing.Point(375, 3);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(105, 23);
            this.buttonClose.TabIndex = 9;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonAddStudio
            // 
            this.buttonAddStudio.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddStudio.Location = new System.Drawing.Point(265, 3);
            this.buttonAddStudio.Name = "buttonAddStudio";
            this.buttonAddStudio.Size = new System.Drawing.Size(105, 23);
            this.buttonAddStudio.TabIndex = 10;
            this.buttonAddStudio.Text = "Add Studio";
            this.buttonAddStudio.UseVisualStyleBackColor = true;
            this.buttonAddStudio.Click += new System.EventHandler(this.buttonAddStudio_Click);
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.buttonAddStudio);
            this.bottomPanel.Controls.Add(this.buttonClose);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 254);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(480, 26);
            this.bottomPanel.TabIndex = 11;
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "max";
            this.openFileDialog.Filter = "3ds Max files (*.max)|*.max";
            this.openFileDialog.RestoreDirectory = true;
            this.openFileDialog.Title = "Select Custom Studio Scene";
            // 
            // panelTopParent
            // 
            this.panelTopParent.AutoScroll = true;
            this.panelTopParent.Controls.Add(this.groupBoxTemplate);
            this.panelTopParent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTopParent.Location = new System.Drawing.Point(0, 0);
            this.panelTopParent.Name = "panelTopParent";
            this.panelTopParent.Padding = new System.Windows.Forms.Padding(2, 0, 10, 2);
            this.panelTopParent.Size = new System.Drawing.Size(480, 254);
            this.panelTopParent.TabIndex = 11;
            // 
            // SceneStudioForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 280);
            this.Controls.Add(this.panelTopParent);
            this.Controls.Add(this.bottomPanel);
            this.MaximizeBox = false;
            this.Name = "SceneStudioForm";
            this.Padding = new System.Windows.Forms.Padding(0);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Custom Model\'s Studio";
            this.Controls.SetChildIndex(this.HeaderPanel, 0);
            this.Controls.SetChildIndex(this.bottomPanel, 0);
            this.Controls.SetChildIndex(this.panelTopParent, 0);
            this.groupBoxTemplate.ResumeLayout(false);
            this.groupBoxTemplate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.bottomPanel.ResumeLayout(false);
            this.panelTopParent.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        private Prinotix.Forms.GroupBox groupBoxTemplate;
        private Prinotix.Forms.Button buttonSetRenderPreset;
        private Prinotix.Forms.Button buttonEdit;
        private Prinotix.Forms.Button buttonDelete;
        private Prinotix.Forms.TextBoxEx textBoxRenderPresetPath;
        private Prinotix.Forms.RadioButton radioButtonCustom;
        private Prinotix.Forms.Label label2;
        private Prinotix.Forms.RadioButton radioButtonAuto;
        private Prinotix.Forms.TextBoxEx textBoxDescription;
        private Prinotix.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox;
        private Prinotix.Forms.Button buttonClose;
        private Prinotix.Forms.Button buttonAddStudio;
        private System.Windows.Forms.Panel bottomPanel;
        private Prinotix.Forms.ToolTipAdvanced toolTip1;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private Prinotix.Forms.Button buttonSetPreview;
        private System.Windows.Forms.Panel panelTopParent;
        private Prinotix.Forms.CheckBox checkBoxStudio;
    }
}
