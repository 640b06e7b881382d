namespace Prinotix.Manager.Install
{
    partial class PageInstallFinal
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.linkLabelImage = new System.Windows.Forms.LinkLabel();
            this.labelInstalling = new System.Windows.Forms.Label();
            this.panelMain = new System.Windows.Forms.Panel();
            this.panelInstallPath = new System.Windows.Forms.Panel();
            this.groupBox1 = new Prinotix.Forms.GroupBox();
            this.panelTranslateLanguages = new System.Windows.Forms.Panel();
            this.flowLayoutPanelLanguages = new System.Windows.Forms.FlowLayoutPanel();
            this.labelTranslateLanguages = new Prinotix.Forms.Label();
            this.checkBoxAIClassifierStartup = new Prinotix.Forms.CheckBox();
            this.checkBoxInstallAIClassifier = new Prinotix.Forms.CheckBox();
            this.buttonInstallPath = new Prinotix.Forms.Button();
            this.textBoxInstallPath = new Prinotix.Forms.TextBoxEx();
            this.panelDemoAssets = new System.Windows.Forms.Panel();
            this.groupBoxDemoAssets = new Prinotix.Forms.GroupBox();
            this.buttonDemoSetPath = new Prinotix.Forms.Button();
            this.textBoxExInstallDemoAssets = new Prinotix.Forms.TextBoxEx();
            this.checkBoxInstallDemoAssets = new Prinotix.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panelSetup = new System.Windows.Forms.Panel();
            this.buttonCancel = new Prinotix.Forms.Button();
            this.buttonSetup = new Prinotix.Forms.Button();
            this.labelInfo = new System.Windows.Forms.Label();
            this.panelBack = new System.Windows.Forms.Panel();
            this.panelImageHolder = new System.Windows.Forms.Panel();
            this.panelEmailPanel = new System.Windows.Forms.Panel();
            this.panelStandart = new System.Windows.Forms.Panel();
            this.buttonBack = new Prinotix.Forms.Button();
            this.linkLabelEmail = new System.Windows.Forms.LinkLabel();
            this.panelDownloadProgress = new System.Windows.Forms.Panel();
            this.labelDownloadInfo = new System.Windows.Forms.Label();
            this.buttonCancelDownload = new Prinotix.Forms.Button();
            this.progressBar1 = new Prinotix.Forms.ProgressBar();
            this.toolTipAdvanced1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelMain.SuspendLayout();
            this.panelInstallPath.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panelTranslateLanguages.SuspendLayout();
            this.panelDemoAssets.SuspendLayout();
            this.groupBoxDemoAssets.SuspendLayout();
            this.panelSetup.SuspendLayout();
            this.panelBack.SuspendLayout();
            this.panelImageHolder.SuspendLayout();
            this.panelEmailPanel.SuspendLayout();
            this.panelStandart.SuspendLayout();
            this.panelDownloadProgress.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 10);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(300, 342);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 10;
            this.pictureBox1.TabStop = false;
            // 
            // linkLabelImage
            // 
            this.linkLabelImage.AutoSize = true;
            this.linkLabelImage.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelImage.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.linkLabelImage.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabelImage.ForeColor = System.Drawing.Color.Gray;
            this.linkLabelImage.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkLabelImage.LinkColor = System.Drawing.Color.Silver;
            this.linkLabelImage.Location = new System.Drawing.Point(0, 339);
            this.linkLabelImage.Name = "linkLabelImage";
            this.linkLabelImage.Size = new System.Drawing.Size(105, 13);
            this.linkLabelImage.TabIndex = 9;
            this.linkLabelImage.TabStop = true;
            this.linkLabelImage.Text = "image by Jamie Rowe";
            this.linkLabelImage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.linkLabelImage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.label_LinkClicked);
            // 
            // labelInstalling
            // 
            this.labelInstalling.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelInstalling.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelInstalling.Location = new System.Drawing.Point(0, 0);
            this.labelInstalling.Name = "labelInstalling";
            this.labelInstalling.Size = new System.Drawing.Size(282, 39);
            this.labelInstalling.TabIndex = 14;
            this.labelInstalling.Text = "Installing Project Manager\r\n";
            this.labelInstalling.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelInstalling.UseCompatibleTextRendering = true;
            this.labelInstalling.UseMnemonic = false;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.panelInstallPath);
            this.panelMain.Controls.Add(this.panelDemoAssets);
            this.panelMain.Controls.Add(this.label2);
            this.panelMain.Controls.Add(this.labelInstalling);
            this.panelMain.Controls.Add(this.panelSetup);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(300, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(282, 370);
            this.panelMain.TabIndex = 8;
            // 
            // panelInstallPath
            // 
            this.panelInstallPath.Controls.Add(this.groupBox1);
            this.panelInstallPath.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelInstallPath.Location = new System.Drawing.Point(0, 36);
            this.panelInstallPath.Name = "panelInstallPath";
            this.panelInstallPath.Padding = new System.Windows.Forms.Padding(8, 4, 3, 3);
            this.panelInstallPath.Size = new System.Drawing.Size(282, 212);
            this.panelInstallPath.TabIndex = 20;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.panelTranslateLanguages);
            this.groupBox1.Controls.Add(this.labelTranslateLanguages);
            this.groupBox1.Controls.Add(this.checkBoxAIClassifierStartup);
            this.groupBox1.Controls.Add(this.checkBoxInstallAIClassifier);
            this.groupBox1.Controls.Add(this.buttonInstallPath);
            this.groupBox1.Controls.Add(this.textBoxInstallPath);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(8, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.groupBox1.Size = new System.Drawing.Size(271, 205);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "AI Classifier Engine:";
            // 
            // panelTranslateLanguages
            // 
            this.panelTranslateLanguages.Controls.Add(this.flowLayoutPanelLanguages);
            this.panelTranslateLanguages.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTranslateLanguages.Location = new System.Drawing.Point(2, 86);
            this.panelTranslateLanguages.Name = "panelTranslateLanguages";
            this.panelTranslateLanguages.Size = new System.Drawing.Size(267, 117);
            this.panelTranslateLanguages.TabIndex = 27;
            // 
            // flowLayoutPanelLanguages
            // 
            this.flowLayoutPanelLanguages.AutoScroll = true;
            this.flowLayoutPanelLanguages.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanelLanguages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelLanguages.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelLanguages.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanelLanguages.Name = "flowLayoutPanelLanguages";
            this.flowLayoutPanelLanguages.Size = new System.Drawing.Size(267, 117);
            this.flowLayoutPanelLanguages.TabIndex = 0;
            this.flowLayoutPanelLanguages.WrapContents = false;
            // 
            // labelTranslateLanguages
            // 
            this.labelTranslateLanguages.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTranslateLanguages.Location = new System.Drawing.Point(2, 58);
            this.labelTranslateLanguages.Name = "labelTranslateLanguages";
            this.labelTranslateLanguages.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.labelTranslateLanguages.Size = new System.Drawing.Size(267, 28);
            this.labelTranslateLanguages.TabIndex = 26;
            this.labelTranslateLanguages.Text = "Select languages for AI-powered search:\r\nsearch assets in your native language\r\n";
            this.labelTranslateLanguages.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // checkBoxAIClassifierStartup
            // 
            this.checkBoxAIClassifierStartup.AutoSize = true;
            this.checkBoxAIClassifierStartup.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxAIClassifierStartup.Location = new System.Drawing.Point(2, 34);
            this.checkBoxAIClassifierStartup.Name = "checkBoxAIClassifierStartup";
            this.checkBoxAIClassifierStartup.Padding = new System.Windows.Forms.Padding(6, 2, 0, 4);
            this.checkBoxAIClassifierStartup.Size = new System.Drawing.Size(267, 24);
            this.checkBoxAIClassifierStartup.TabIndex = 25;
            this.checkBoxAIClassifierStartup.Text = "Start";
            this.checkBoxAIClassifierStartup.UseVisualStyleBackColor = true;
            // 
            // checkBoxInstallAIClassifier
            // 
            this.checkBoxInstallAIClassifier.AutoSize = true;
            this.checkBoxInstallAIClassifier.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxInstallAIClassifier.Location = new System.Drawing.Point(2, 16);
            this.checkBoxInstallAIClassifier.Name = "checkBoxInstallAIClassifier";
            this.checkBoxInstallAIClassifier.Size = new System.Drawing.Size(267, 18);
            this.checkBoxInstallAIClassifier.TabIndex = 24;
            this.checkBoxInstallAIClassifier.Text = "Install AI Classifier";
            this.checkBoxInstallAIClassifier.UseVisualStyleBackColor = true;
            // 
            // buttonInstallPath
            // 
            this.buttonInstallPath.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonInstallPath.Location = new System.Drawing.Point(197, 39);
            this.buttonInstallPath.Name = "buttonInstallPath";
            this.buttonInstallPath.Size = new System.Drawing.Size(23, 23);
            this.buttonInstallPath.TabIndex = 22;
            this.buttonInstallPath.Text = "...";
            this.buttonInstallPath.UseVisualStyleBackColor = true;
            this.buttonInstallPath.Visible = false;
            // 
            // textBoxInstallPath
            // 
            this.textBoxInstallPath.Location = new System.Drawing.Point(118, 41);
            this.textBoxInstallPath.Name = "textBoxInstallPath";
            this.textBoxInstallPath.ReadOnly = true;
            this.textBoxInstallPath.Size = new System.Drawing.Size(77, 20);
            this.textBoxInstallPath.TabIndex = 21;
            this.textBoxInstallPath.Visible = false;
            // 
            // panelDemoAssets
            // 
            this.panelDemoAssets.Controls.Add(this.groupBoxDemoAssets);
            this.panelDemoAssets.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelDemoAssets.Location = new System.Drawing.Point(0, 248);
            this.panelDemoAssets.Name = "panelDemoAssets";
            this.panelDemoAssets.Padding = new System.Windows.Forms.Padding(8, 8, 3, 3);
            this.panelDemoAssets.Size = new System.Drawing.Size(282, 74);
            this.panelDemoAssets.TabIndex = 19;
            // 
            // groupBoxDemoAssets
            // 
            this.groupBoxDemoAssets.Controls.Add(this.buttonDemoSetPath);
            this.groupBoxDemoAssets.Controls.Add(this.textBoxExInstallDemoAssets);
            this.groupBoxDemoAssets.Controls.Add(this.checkBoxInstallDemoAssets);
            this.groupBoxDemoAssets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxDemoAssets.Location = new System.Drawing.Point(8, 8);
            this.groupBoxDemoAssets.Name = "groupBoxDemoAssets";
            this.groupBoxDemoAssets.Padding = new System.Windows.Forms.Padding(6, 3, 3, 3);
            this.groupBoxDemoAssets.Size = new System.Drawing.Size(271, 63);
            this.groupBoxDemoAssets.TabIndex = 0;
            this.groupBoxDemoAssets.TabStop = false;
            this.groupBoxDemoAssets.Text = "Demo Assets:";
            // 
            // buttonDemoSetPath
            // 
            this.buttonDemoSetPath.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonDemoSetPath.Location = new System.Drawing.Point(235, 36);
            this.buttonDemoSetPath.Name = "buttonDemoSetPath";
            this.buttonDemoSetPath.Size = new System.Drawing.Size(23, 23);
            this.buttonDemoSetPath.TabIndex = 22;
            this.buttonDemoSetPath.Text = "...";
            this.buttonDemoSetPath.UseVisualStyleBackColor = true;
            // 
            // textBoxExInstallDemoAssets
            // 
            this.textBoxExInstallDemoAssets.Location = new System.Drawing.Point(6, 39);
            this.textBoxExInstallDemoAssets.Name = "textBoxExInstallDemoAssets";
            this.textBoxExInstallDemoAssets.ReadOnly = true;
            this.textBoxExInstallDemoAssets.Size = new System.Drawing.Size(223, 20);
            this.textBoxExInstallDemoAssets.TabIndex = 21;
            // 
            // checkBoxInstallDemoAssets
            // 
            this.checkBoxInstallDemoAssets.AutoSize = true;
            this.checkBoxInstallDemoAssets.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBoxInstallDemoAssets.Location = new System.Drawing.Point(6, 16);
            this.checkBoxInstallDemoAssets.Name = "checkBoxInstallDemoAssets";
            this.checkBoxInstallDemoAssets.Size = new System.Drawing.Size(262, 18);
            this.checkBoxInstallDemoAssets.TabIndex = 20;
            this.checkBoxInstallDemoAssets.Text = "Install Demo Assets";
            this.checkBoxInstallDemoAssets.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Location = new System.Drawing.Point(0, 39);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(282, 10);
            this.label2.TabIndex = 8;
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panelSetup
            // 
            this.panelSetup.Controls.Add(this.buttonCancel);
            this.panelSetup.Controls.Add(this.buttonSetup);
            this.panelSetup.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelSetup.Location = new System.Drawing.Point(0, 322);
            this.panelSetup.Name = "panelSetup";
            this.panelSetup.Size = new System.Drawing.Size(282, 48);
            this.panelSetup.TabIndex = 11;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(142, 7);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(124, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonSetup
            // 
            this.buttonSetup.FlatAppearance.BorderColor = System.Drawing.Color.DeepSkyBlue;
            this.buttonSetup.Location = new System.Drawing.Point(14, 7);
            this.buttonSetup.Name = "buttonSetup";
            this.buttonSetup.Size = new System.Drawing.Size(124, 23);
            this.buttonSetup.TabIndex = 1;
            this.buttonSetup.Text = "Setup";
            this.buttonSetup.UseVisualStyleBackColor = true;
            this.buttonSetup.Click += new System.EventHandler(this.buttonSetup_Click);
            // 
            // labelInfo
            // 
            this.labelInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelInfo.Location = new System.Drawing.Point(0, 0);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(582, 25);
            this.labelInfo.TabIndex = 11;
            this.labelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panelBack
            // 
            this.panelBack.Controls.Add(this.panelMain);
            this.panelBack.Controls.Add(this.panelImageHolder);
            this.panelBack.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBack.Location = new System.Drawing.Point(4, 4);
            this.panelBack.Name = "panelBack";
            this.panelBack.Size = new System.Drawing.Size(582, 370);
            this.panelBack.TabIndex = 10;
            // 
            // panelImageHolder
            // 
            this.panelImageHolder.Controls.Add(this.linkLabelImage);
            this.panelImageHolder.Controls.Add(this.pictureBox1);
            this.panelImageHolder.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelImageHolder.Location = new System.Drawing.Point(0, 0);
            this.panelImageHolder.Name = "panelImageHolder";
            this.panelImageHolder.Padding = new System.Windows.Forms.Padding(0, 10, 0, 18);
            this.panelImageHolder.Size = new System.Drawing.Size(300, 370);
            this.panelImageHolder.TabIndex = 11;
            // 
            // panelEmailPanel
            // 
            this.panelEmailPanel.Controls.Add(this.panelStandart);
            this.panelEmailPanel.Controls.Add(this.panelDownloadProgress);
            this.panelEmailPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelEmailPanel.Location = new System.Drawing.Point(4, 374);
            this.panelEmailPanel.Name = "panelEmailPanel";
            this.panelEmailPanel.Size = new System.Drawing.Size(582, 25);
            this.panelEmailPanel.TabIndex = 11;
            // 
            // panelStandart
            // 
            this.panelStandart.Controls.Add(this.buttonBack);
            this.panelStandart.Controls.Add(this.labelInfo);
            this.panelStandart.Controls.Add(this.linkLabelEmail);
            this.panelStandart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelStandart.Location = new System.Drawing.Point(0, 0);
            this.panelStandart.Name = "panelStandart";
            this.panelStandart.Size = new System.Drawing.Size(582, 25);
            this.panelStandart.TabIndex = 11;
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBack.Location = new System.Drawing.Point(558, 2);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(24, 23);
            this.buttonBack.TabIndex = 13;
            this.buttonBack.Text = "<";
            this.buttonBack.UseVisualStyleBackColor = true;
            this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
            // 
            // linkLabelEmail
            // 
            this.linkLabelEmail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.linkLabelEmail.LinkArea = new System.Windows.Forms.LinkArea(0, 30);
            this.linkLabelEmail.LinkColor = System.Drawing.Color.Silver;
            this.linkLabelEmail.Location = new System.Drawing.Point(0, 0);
            this.linkLabelEmail.Name = "linkLabelEmail";
            this.linkLabelEmail.Size = new System.Drawing.Size(582, 25);
            this.linkLabelEmail.TabIndex = 8;
            this.linkLabelEmail.TabStop = true;
            this.linkLabelEmail.Text = "e-mail: support@vendor.example";
            this.linkLabelEmail.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkLabelEmail.Visible = false;
            this.linkLabelEmail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.label_LinkClicked);
            // 
            // panelDownloadProgress
            // 
            this.panelDownloadProgress.Controls.Add(this.labelDownloadInfo);
            this.panelDownloadProgress.Controls.Add(this.buttonCancelDownload);
            this.panelDownloadProgress.Controls.Add(this.progressBar1);
            this.panelDownloadProgress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelDownloadProgress.Location = new System.Drawing.Point(0, 0);
            this.panelDownloadProgress.Name = "panelDownloadProgress";
            this.panelDownloadProgress.Size = new System.Drawing.Size(582, 25);
            this.panelDownloadProgress.TabIndex = 11;
            this.panelDownloadProgress.Visible = false;
            // 
            // labelDownloadInfo
            // 
            this.labelDownloadInfo.Dock = System.Windows.Forms.DockStyle.Right;
            this.labelDownloadInfo.Location = new System.Drawing.Point(346, 0);
            this.labelDownloadInfo.Name = "labelDownloadInfo";
            this.labelDownloadInfo.Size = new System.Drawing.Size(126, 25);
            this.labelDownloadInfo.TabIndex = 14;
            this.labelDownloadInfo.Text = "Download AI Classifier";
            this.labelDownloadInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // buttonCancelDownload
            // 
            this.buttonCancelDownload.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancelDownload.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonCancelDownload.Location = new System.Drawing.Point(472, 0);
            this.buttonCancelDownload.Name = "buttonCancelDownload";
            this.buttonCancelDownload.Size = new System.Drawing.Size(110, 25);
            this.buttonCancelDownload.TabIndex = 10;
            this.buttonCancelDownload.Text = "Cancel";
            this.buttonCancelDownload.UseVisualStyleBackColor = true;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Left;
            this.progressBar1.Location = new System.Drawing.Point(0, 0);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(416, 25);
            this.progressBar1.TabIndex = 9;
            this.progressBar1.Value = 80;
            // 
            // toolTipAdvanced1
            // 
            this.toolTipAdvanced1.AutoPopDelay = 1000;
            this.toolTipAdvanced1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.toolTipAdvanced1.ForeColor = System.Drawing.Color.White;
            this.toolTipAdvanced1.InitialDelay = 100;
            this.toolTipAdvanced1.ReshowDelay = 100;
            this.toolTipAdvanced1.ShowAlways = true;
            // 
            // PageInstallFinal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(77)))), ((int)(((byte)(77)))), ((int)(((byte)(77)))));
            this.Controls.Add(this.panelBack);
            this.Controls.Add(this.panelEmailPanel);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.Name = "PageInstallFinal";
            this.Padding = new System.Windows.Forms.Padding(4);
            this.Size = new System.Drawing.Size(590, 403);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelMain.ResumeLayout(false);
            this.panelInstallPath.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panelTranslateLanguages.ResumeLayout(false);
            this.panelDemoAssets.ResumeLayout(false);
            this.groupBoxDemoAssets.ResumeLayout(false);
            this.groupBoxDemoAssets.PerformLayout();
            this.panelSetup.ResumeLayout(false);
            this.panelBack.ResumeLayout(false);
            this.panelImageHolder.ResumeLayout(false);
            this.panelImageHolder.PerformLayout();
            this.panelEmailPanel.ResumeLayout(false);
            this.panelStandart.ResumeLayout(false);
            this.panelDownloadProgress.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.PictureBox pictureBox1;
        private Prinotix.Forms.Button buttonSetup;
        private Prinotix.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelInstalling;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.LinkLabel linkLabelImage;
        private System.Windows.Forms.Panel panelBack;
        private System.Windows.Forms.Panel panelEmailPanel;
        private System.Windows.Forms.LinkLabel linkLabelEmail;
        private System.Windows.Forms.ToolTip toolTipAdvanced1;
        private System.Windows.Forms.Panel panelDemoAssets;
        private Prinotix.Forms.GroupBox groupBoxDemoAssets;
        private Prinotix.Forms.TextBoxEx textBoxExInstallDemoAssets;
        private Prinotix.Forms.CheckBox checkBoxInstallDemoAssets;
        private Prinotix.Forms.Button buttonDemoSetPath;
        private System.Windows.Forms.Panel panelSetup;
        private System.Windows.Forms.Panel panelInstallPath;
        private Prinotix.Forms.GroupBox groupBox1;
        private Prinotix.Forms.Button buttonInstallPath;
        private Prinotix.Forms.TextBoxEx textBoxInstallPath;
        private System.Windows.Forms.Panel panelImageHolder;
        private Prinotix.Forms.CheckBox checkBoxInstallAIClassifier;
        private Prinotix.Forms.Button buttonBack;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Panel panelDownloadProgress;
        private Prinotix.Forms.Button buttonCancelDownload;
        private Prinotix.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Panel panelStandart;
        private System.Windows.Forms.Label labelDownloadInfo;
        private Prinotix.Forms.CheckBox checkBoxAIClassifierStartup;
        private Prinotix.Forms.Label labelTranslateLanguages;
        private System.Windows.Forms.Panel panelTranslateLanguages;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelLanguages;
    }
}
