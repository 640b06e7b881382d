namespace Prinotix.Manager.Install
{
    partial class PagePluginSettings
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            panelBack = new System.Windows.Forms.Panel();
            panelMain = new System.Windows.Forms.Panel();
            checkBoxOverrideSettings = new Prinotix.Forms.CheckBox();
            groupBoxOverrideSettings = new Prinotix.Forms.GroupBox();
            chkInstall_menu = new Prinotix.Forms.CheckBox();
            chkUseDeleteKey = new Prinotix.Forms.CheckBox();
            panelAutoRelink = new System.Windows.Forms.Panel();
            labelAutoRelinkHelp = new System.Windows.Forms.Label();
            chkAutoRelinkModels = new Prinotix.Forms.CheckBox();
            chkAutoRelinkMaterials = new Prinotix.Forms.CheckBox();
            chkCheckUpdates = new Prinotix.Forms.CheckBox();
            labelInstalling = new System.Windows.Forms.Label();
            panelSetup = new System.Windows.Forms.Panel();
            buttonCancel = new Prinotix.Forms.Button();
            buttonNext = new Prinotix.Forms.Button();
            panelImageHolder = new System.Windows.Forms.Panel();
            linkLabelImage = new System.Windows.Forms.LinkLabel();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            toolTipAdvanced1 = new System.Windows.Forms.ToolTip(components);
            panelEmailPanel = new System.Windows.Forms.Panel();
            buttonBack = new Prinotix.Forms.Button();
            labelInfo = new System.Windows.Forms.Label();
            linkLabelEmail = new System.Windows.Forms.LinkLabel();
            panelBack.SuspendLayout();
            panelMain.SuspendLayout();
            groupBoxOverrideSettings.SuspendLayout();
            panelAutoRelink.SuspendLayout();
            panelSetup.SuspendLayout();
            panelImageHolder.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
            panelEmailPanel.SuspendLayout();
            SuspendLayout();
            // 
            // panelBack
            // 
            panelBack.Controls.Add(panelMain);
            panelBack.Controls.Add(panelImageHolder);
            panelBack.Dock = System.Windows.Forms.DockStyle.Fill;
            panelBack.Location = new System.Drawing.Point(4, 4);
            panelBack.Name = "panelBack";
            panelBack.Size = new System.Drawing.Size(582, 370);
            panelBack.TabIndex = 11;
            // 
            // panelMain
            // 
            panelMain.Controls.Add(checkBoxOverrideSettings);
            panelMain.Controls.Add(groupBoxOverrideSettings);
            panelMain.Controls.Add(labelInstalling);
            panelMain.Controls.Add(panelSetup);
            panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            panelMain.Location = new System.Drawing.Point(300, 0);
            panelMain.Name = "panelMain";
            panelMain.Size = new System.Drawing.Size(282, 370);
            panelMain.TabIndex = 8;
            // 
            // checkBoxOverrideSettings
            // 
            checkBoxOverrideSettings.AutoSize = true;
            checkBoxOverrideSettings.Location = new System.Drawing.Point(5, 106);
            checkBoxOverrideSettings.Name = "checkBoxOverrideSettings";
            checkBoxOverrideSettings.Padding = new System.Windows.Forms.Padding(2, 10, 0, 4);
            checkBoxOverrideSettings.Size = new System.Drawing.Size(111, 32);
            checkBoxOverrideSettings.TabIndex = 25;
            checkBoxOverrideSettings.Text = "Override settings:";
            checkBoxOverrideSettings.UseVisualStyleBackColor = true;
            checkBoxOverrideSettings.CheckedChanged += checkBoxOverrideSettings_CheckedChanged;
            // 
            // groupBoxOverrideSettings
            // 
            groupBoxOverrideSettings.Controls.Add(chkInstall_menu);
            groupBoxOverrideSettings.Controls.Add(chkUseDeleteKey);
            groupBoxOverrideSettings.Controls.Add(panelAutoRelink);
            groupBoxOverrideSettings.Controls.Add(chkCheckUpdates);
            groupBoxOverrideSettings.Enabled = false;
            groupBoxOverrideSettings.Location = new System.Drawing.Point(10, 118);
            groupBoxOverrideSettings.Name = "groupBoxOverrideSettings";
            groupBoxOverrideSettings.Padding = new System.Windows.Forms.Padding(4);
            groupBoxOverrideSettings.Size = new System.Drawing.Size(256, 179);
            groupBoxOverrideSettings.TabIndex = 25;
            groupBoxOverrideSettings.TabStop = false;
            // 
            // chkInstall_menu
            // 
            chkInstall_menu.AutoSize = true;
            chkInstall_menu.Checked = true;
            chkInstall_menu.CheckState = System.Windows.Forms.CheckState.Checked;
            chkInstall_menu.Dock = System.Windows.Forms.DockStyle.Bottom;
            chkInstall_menu.Location = new System.Drawing.Point(4, 18);
            chkInstall_menu.Name = "chkInstall_menu";
            chkInstall_menu.Padding = new System.Windows.Forms.Padding(4, 10, 0, 4);
            chkInstall_menu.Size = new System.Drawing.Size(248, 32);
            chkInstall_menu.TabIndex = 18;
            chkInstall_menu.Text = "Install Menu";
            chkInstall_menu.UseVisualStyleBackColor = true;
            // 
            // chkUseDeleteKey
            // 
            chkUseDeleteKey.AutoSize = true;
            chkUseDeleteKey.Checked = true;
            chkUseDeleteKey.CheckState = System.Windows.Forms.CheckState.Checked;
            chkUseDeleteKey.Dock = System.Windows.Forms.DockStyle.Bottom;
            chkUseDeleteKey.Location = new System.Drawing.Point(4, 50);
            chkUseDeleteKey.Name = "chkUseDeleteKey";
            chkUseDeleteKey.Padding = new System.Windows.Forms.Padding(4, 10, 0, 4);
            chkUseDeleteKey.Size = new System.Drawing.Size(248, 32);
            chkUseDeleteKey.TabIndex = 19;
            chkUseDeleteKey.Text = "Use Delete Key";
            chkUseDeleteKey.UseVisualStyleBackColor = true;
            // 
            // panelAutoRelink
            // 
            panelAutoRelink.Controls.Add(labelAutoRelinkHelp);
            panelAutoRelink.Controls.Add(chkAutoRelinkModels);
            panelAutoRelink.Controls.Add(chkAutoRelinkMaterials);
            panelAutoRelink.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelAutoRelink.Location = new System.Drawing.Point(4, 82);
            panelAutoRelink.Name = "panelAutoRelink";
            panelAutoRelink.Size = new System.Drawing.Size(248, 61);
            panelAutoRelink.TabIndex = 2;
            // 
            // labelAutoRelinkHelp
            // 
            labelAutoRelinkHelp.BackColor = System.Drawing.Color.Gray;
            labelAutoRelinkHelp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            labelAutoRelinkHelp.Location = new System.Drawing.Point(189, 6);
            labelAutoRelinkHelp.Name = "labelAutoRelinkHelp";
            labelAutoRelinkHelp.Size = new System.Drawing.Size(23, 23);
            labelAutoRelinkHelp.TabIndex = 23;
            labelAutoRelinkHelp.Text = "?";
            labelAutoRelinkHelp.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTipAdvanced1.SetToolTip(labelAutoRelinkHelp, "Auto-Relink may significantly slow down the merging process. ");
            // 
            // chkAutoRelinkModels
            // 
            chkAutoRelinkModels.AutoSize = true;
            chkAutoRelinkModels.Checked = true;
            chkAutoRelinkModels.CheckState = System.Windows.Forms.CheckState.Checked;
            chkAutoRelinkModels.Dock = System.Windows.Forms.DockStyle.Bottom;
            chkAutoRelinkModels.Location = new System.Drawing.Point(0, -3);
            chkAutoRelinkModels.Name = "chkAutoRelinkModels";
            chkAutoRelinkModels.Padding = new System.Windows.Forms.Padding(4, 10, 0, 4);
            chkAutoRelinkModels.Size = new System.Drawing.Size(248, 32);
            chkAutoRelinkModels.TabIndex = 22;
            chkAutoRelinkModels.Text = "Auto-Relink Models";
            chkAutoRelinkModels.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            chkAutoRelinkModels.UseMnemonic = false;
            chkAutoRelinkModels.UseVisualStyleBackColor = true;
            // 
            // chkAutoRelinkMaterials
            // 
            chkAutoRelinkMaterials.AutoSize = true;
            chkAutoRelinkMaterials.Checked = true;
            chkAutoRelinkMaterials.CheckState = System.Windows.Forms.CheckState.Checked;
            chkAutoRelinkMaterials.Dock = System.Windows.Forms.DockStyle.Bottom;
            chkAutoRelinkMaterials.Location = new System.Drawing.Point(0, 29);
            chkAutoRelinkMaterials.Name = "chkAutoRelinkMaterials";
            chkAutoRelinkMaterials.Padding = new System.Windows.Forms.Padding(4, 10, 0, 4);
            chkAutoRelinkMaterials.Size = new System.Drawing.Size(248, 32);
            chkAutoRelinkMaterials.TabIndex = 24;
            chkAutoRelinkMaterials.Text = "Auto-Relink Materials";
            chkAutoRelinkMaterials.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            chkAutoRelinkMaterials.UseMnemonic = false;
            chkAutoRelinkMaterials.UseVisualStyleBackColor = true;
            // 
            // chkCheckUpdates
            // 
            chkCheckUpdates.AutoSize = true;
            chkCheckUpdates.Checked = true;
            chkCheckUpdates.CheckState = System.Windows.Forms.CheckState.Checked;
            chkCheckUpdates.Dock = System.Windows.Forms.DockStyle.Bottom;
            chkCheckUpdates.Location = new System.Drawing.Point(4, 143);
            chkCheckUpdates.Name = "chkCheckUpdates";
            chkCheckUpdates.Padding = new System.Windows.Forms.Padding(4, 10, 0, 4);
            chkCheckUpdates.Size = new System.Drawing.Size(248, 32);
            chkCheckUpdates.TabIndex = 20;
            chkCheckUpdates.Text = "Check for Updates at Startup";
            chkCheckUpdates.UseVisualStyleBackColor = true;
            // 
            // labelInstalling
            // 
            labelInstalling.Dock = System.Windows.Forms.DockStyle.Top;
            labelInstalling.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
            labelInstalling.Location = new System.Drawing.Point(0, 0);
            labelInstalling.Name = "labelInstalling";
            labelInstalling.Size = new System.Drawing.Size(282, 39);
            labelInstalling.TabIndex = 21;
            labelInstalling.Text = "Installing Project Manager\r\n";
            labelInstalling.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            labelInstalling.UseCompatibleTextRendering = true;
            labelInstalling.UseMnemonic = false;
            // 
            // panelSetup
            // 
            panelSetup.Controls.Add(buttonCancel);
            panelSetup.Controls.Add(buttonNext);
            panelSetup.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelSetup.Location = new System.Drawing.Point(0, 322);
            panelSetup.Name = "panelSetup";
            panelSetup.Size = new System.Drawing.Size(282, 48);
            panelSetup.TabIndex = 3;
            // 
            // buttonCancel
            // 
            buttonCancel.Location = new System.Drawing.Point(142, 7);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(124, 23);
            buttonCancel.TabIndex = 2;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += buttonCancel_Click;
            // 
            // buttonNext
            // 
            buttonNext.FlatAppearance.BorderColor = System.Drawing.Color.DeepSkyBlue;
            buttonNext.Location = new System.Drawing.Point(14, 7);
            buttonNext.Name = "buttonNext";
            buttonNext.Size = new System.Drawing.Size(124, 23);
            buttonNext.TabIndex = 1;
            buttonNext.Text = "Next >";
            buttonNext.UseVisualStyleBackColor = true;
            buttonNext.Click += buttonNext_Click;
            // 
            // panelImageHolder
            // 
            panelImageHolder.Controls.Add(linkLabelImage);
            panelImageHolder.Controls.Add(pictureBox1);
            panelImageHolder.Dock = System.Windows.Forms.DockStyle.Left;
            panelImageHolder.Location = new System.Drawing.Point(0, 0);
            panelImageHolder.Name = "panelImageHolder";
            panelImageHolder.Padding = new System.Windows.Forms.Padding(0, 10, 0, 18);
            panelImageHolder.Size = new System.Drawing.Size(300, 370);
            panelImageHolder.TabIndex = 12;
            // 
            // linkLabelImage
            // 
            linkLabelImage.AutoSize = true;
            linkLabelImage.BackColor = System.Drawing.Color.Transparent;
            linkLabelImage.Dock = System.Windows.Forms.DockStyle.Bottom;
            linkLabelImage.ForeColor = System.Drawing.Color.Gray;
            linkLabelImage.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            linkLabelImage.LinkColor = System.Drawing.Color.Silver;
            linkLabelImage.Location = new System.Drawing.Point(0, 339);
            linkLabelImage.Name = "linkLabelImage";
            linkLabelImage.Size = new System.Drawing.Size(125, 13);
            linkLabelImage.TabIndex = 1;
            linkLabelImage.TabStop = true;
            linkLabelImage.Text = "image by znakvisual.com";
            linkLabelImage.LinkClicked += label_LinkClicked;
            // 
            // pictureBox1
            // 
            pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            pictureBox1.Location = new System.Drawing.Point(0, 10);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(300, 342);
            pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            // 
            // toolTipAdvanced1
            // 
            toolTipAdvanced1.AutoPopDelay = 1000;
            toolTipAdvanced1.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            toolTipAdvanced1.ForeColor = System.Drawing.Color.White;
            toolTipAdvanced1.InitialDelay = 100;
            toolTipAdvanced1.ReshowDelay = 100;
            toolTipAdvanced1.ShowAlways = true;
            // 
            // panelEmailPanel
            // 
            panelEmailPanel.Controls.Add(buttonBack);
            panelEmailPanel.Controls.Add(labelInfo);
            panelEmailPanel.Controls.Add(linkLabelEmail);
            panelEmailPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelEmailPanel.Location = new System.Drawing.Point(4, 374);
            panelEmailPanel.Name = "panelEmailPanel";
            panelEmailPanel.Size = new System.Drawing.Size(582, 25);
            panelEmailPanel.TabIndex = 12;
            // 
            // buttonBack
            // 
            buttonBack.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            buttonBack.Location = new System.Drawing.Point(558, 2);
            buttonBack.Name = "buttonBack";
            buttonBack.Size = new System.Drawing.Size(24, 23);
            buttonBack.TabIndex = 13;
            buttonBack.Text = "<";
            buttonBack.UseVisualStyleBackColor = true;
            buttonBack.Click += buttonBack_Click;
            // 
            // labelInfo
            // 
            labelInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            labelInfo.Location = new System.Drawing.Point(0, 0);
            labelInfo.Name = "labelInfo";
            labelInfo.Size = new System.Drawing.Size(582, 25);
            labelInfo.TabIndex = 11;
            labelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // linkLabelEmail
            // 
            linkLabelEmail.Dock = System.Windows.Forms.DockStyle.Fill;
            linkLabelEmail.LinkArea = new System.Windows.Forms.LinkArea(0, 30);
            linkLabelEmail.LinkColor = System.Drawing.Color.Silver;
            linkLabelEmail.Location = new System.Drawing.Point(0, 0);
            linkLabelEmail.Name = "linkLabelEmail";
            linkLabelEmail.Size = new System.Drawing.Size(582, 25);
            linkLabelEmail.TabIndex = 8;
            linkLabelEmail.TabStop = true;
            linkLabelEmail.Text = "e-mail: support@vendor.example";
            linkLabelEmail.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            linkLabelEmail.Visible = false;
            // 
            // PagePluginSettings
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(77, 77, 77);
            Controls.Add(panelBack);
            Controls.Add(panelEmailPanel);
            ForeColor = System.Drawing.SystemColors.ControlLight;
            Name = "PagePluginSettings";
            Padding = new System.Windows.Forms.Padding(4);
            Size = new System.Drawing.Size(590, 403);
            panelBack.ResumeLayout(false);
            panelMain.ResumeLayout(false);
            panelMain.PerformLayout();
            groupBoxOverrideSettings.ResumeLayout(false);
            groupBoxOverrideSettings.PerformLayout();
            panelAutoRelink.ResumeLayout(false);
            panelAutoRelink.PerformLayout();
            panelSetup.ResumeLayout(false);
            panelImageHolder.ResumeLayout(false);
            panelImageHolder.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
            panelEmailPanel.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Panel panelBack;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.Panel panelSetup;
        private Prinotix.Forms.Button buttonNext;
        private Prinotix.Forms.Button buttonCancel;
        private System.Windows.Forms.Panel panelImageHolder;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.LinkLabel linkLabelImage;
        private Prinotix.Forms.CheckBox chkUseDeleteKey;
        private Prinotix.Forms.CheckBox chkInstall_menu;
        private Prinotix.Forms.CheckBox chkAutoRelinkModels;
        private Prinotix.Forms.CheckBox chkCheckUpdates;
        private System.Windows.Forms.Label labelAutoRelinkHelp;
        private System.Windows.Forms.Label labelInstalling;
        private Prinotix.Forms.CheckBox chkAutoRelinkMaterials;
        private System.Windows.Forms.ToolTip toolTipAdvanced1;
        private System.Windows.Forms.Panel panelEmailPanel;
        private Prinotix.Forms.Button buttonBack;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.LinkLabel linkLabelEmail;
        private Prinotix.Forms.GroupBox groupBoxOverrideSettings;
        private Prinotix.Forms.CheckBox checkBoxOverrideSettings;
        private System.Windows.Forms.Panel panelAutoRelink;
    }
}
