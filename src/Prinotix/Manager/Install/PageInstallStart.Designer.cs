namespace Prinotix.Manager.Install
{
    partial class PageInstallStart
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
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonNext = new Prinotix.Forms.Button();
            this.buttonCancel = new Prinotix.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.panelMain = new System.Windows.Forms.Panel();
            this.labelVisitSite = new System.Windows.Forms.LinkLabel();
            this.label2 = new System.Windows.Forms.Label();
            this.panelLanguage = new System.Windows.Forms.Panel();
            this.comboBoxLanguage = new Prinotix.Forms.ComboBoxEx();
            this.labelLanguage = new System.Windows.Forms.Label();
            this.panelSetup = new System.Windows.Forms.Panel();
            this.linkLabelImage = new System.Windows.Forms.LinkLabel();
            this.panelBack = new System.Windows.Forms.Panel();
            this.panelImageHolder = new System.Windows.Forms.Panel();
            this.panelEmailPanel = new System.Windows.Forms.Panel();
            this.buttonBack = new Prinotix.Forms.Button();
            this.labelInfo = new System.Windows.Forms.Label();
            this.linkLabelEmail = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelMain.SuspendLayout();
            this.panelLanguage.SuspendLayout();
            this.panelSetup.SuspendLayout();
            this.panelBack.SuspendLayout();
            this.panelImageHolder.SuspendLayout();
            this.panelEmailPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 10);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(300, 342);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // buttonNext
            // 
            this.buttonNext.FlatAppearance.BorderColor = System.Drawing.Color.DeepSkyBlue;
            this.buttonNext.Location = new System.Drawing.Point(14, 7);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(124, 23);
            this.buttonNext.TabIndex = 1;
            this.buttonNext.Text = "Next >";
            this.buttonNext.UseVisualStyleBackColor = true;
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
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
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.label1.Size = new System.Drawing.Size(282, 64);
            this.label1.TabIndex = 10;
            this.label1.Text = "Installing Project Manager\r\nfor 3ds Max\r\n";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.label1.UseMnemonic = false;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.labelVisitSite);
            this.panelMain.Controls.Add(this.label2);
            this.panelMain.Controls.Add(this.panelLanguage);
            this.panelMain.Controls.Add(this.label1);
            this.panelMain.Controls.Add(this.panelSetup);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(300, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(282, 370);
            this.panelMain.TabIndex = 8;
            // 
            // labelVisitSite
            // 
            this.labelVisitSite.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelVisitSite.LinkArea = new System.Windows.Forms.LinkArea(13, 14);
            this.labelVisitSite.LinkColor = System.Drawing.Color.DeepSkyBlue;
            this.labelVisitSite.Location = new System.Drawing.Point(0, 161);
            this.labelVisitSite.Name = "labelVisitSite";
            this.labelVisitSite.Size = new System.Drawing.Size(282, 59);
            this.labelVisitSite.TabIndex = 9;
            this.labelVisitSite.TabStop = true;
            this.labelVisitSite.Text = "Please visit 3d-prinotix.com\r\nto receive upcoming releases, \r\nsupport and news ab" +
    "out special offers";
            this.labelVisitSite.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelVisitSite.UseCompatibleTextRendering = true;
            this.labelVisitSite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.label_LinkClicked);
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Location = new System.Drawing.Point(0, 96);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(282, 65);
            this.label2.TabIndex = 8;
            this.label2.Text = "Thanks for choosing Prinotix software";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panelLanguage
            // 
            this.panelLanguage.Controls.Add(this.comboBoxLanguage);
            this.panelLanguage.Controls.Add(this.labelLanguage);
            this.panelLanguage.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelLanguage.Location = new System.Drawing.Point(0, 64);
            this.panelLanguage.Name = "panelLanguage";
            this.panelLanguage.Padding = new System.Windows.Forms.Padding(10, 6, 10, 6);
            this.panelLanguage.Size = new System.Drawing.Size(282, 32);
            this.panelLanguage.TabIndex = 12;
            // 
            // comboBoxLanguage
            // 
            this.comboBoxLanguage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLanguage.FormattingEnabled = true;
            this.comboBoxLanguage.Location = new System.Drawing.Point(78, 6);
            this.comboBoxLanguage.Name = "comboBoxLanguage";
            this.comboBoxLanguage.Size = new System.Drawing.Size(194, 21);
            this.comboBoxLanguage.TabIndex = 0;
            this.comboBoxLanguage.SelectedIndexChanged += new System.EventHandler(this.comboBoxLanguage_SelectedIndexChanged);
            // 
            // labelLanguage
            // 
            this.labelLanguage.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelLanguage.Location = new System.Drawing.Point(10, 6);
            this.labelLanguage.Name = "labelLanguage";
            this.labelLanguage.Size = new System.Drawing.Size(68, 20);
            this.labelLanguage.TabIndex = 1;
            this.labelLanguage.Text = "Language:";
            this.labelLanguage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelSetup
            // 
            this.panelSetup.Controls.Add(this.buttonCancel);
            this.panelSetup.Controls.Add(this.buttonNext);
            this.panelSetup.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelSetup.Location = new System.Drawing.Point(0, 322);
            this.panelSetup.Name = "panelSetup";
            this.panelSetup.Size = new System.Drawing.Size(282, 48);
            this.panelSetup.TabIndex = 11;
            // 
            // linkLabelImage
            // 
            this.linkLabelImage.AutoSize = true;
            this.linkLabelImage.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelImage.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.linkLabelImage.ForeColor = System.Drawing.Color.Gray;
            this.linkLabelImage.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkLabelImage.LinkColor = System.Drawing.Color.Silver;
            this.linkLabelImage.Location = new System.Drawing.Point(0, 339);
            this.linkLabelImage.Name = "linkLabelImage";
            this.linkLabelImage.Size = new System.Drawing.Size(125, 13);
            this.linkLabelImage.TabIndex = 9;
            this.linkLabelImage.TabStop = true;
            this.linkLabelImage.Text = "image by znakvisual.com";
            this.linkLabelImage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.label_LinkClicked);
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
            this.panelImageHolder.TabIndex = 10;
            // 
            // panelEmailPanel
            // 
            this.panelEmailPanel.Controls.Add(this.buttonBack);
            this.panelEmailPanel.Controls.Add(this.labelInfo);
            this.panelEmailPanel.Controls.Add(this.linkLabelEmail);
            this.panelEmailPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelEmailPanel.Location = new System.Drawing.Point(4, 374);
            this.panelEmailPanel.Name = "panelEmailPanel";
            this.panelEmailPanel.Size = new System.Drawing.Size(582, 25);
            this.panelEmailPanel.TabIndex = 13;
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBack.Location = new System.Drawing.Point(471, 2);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(110, 23);
            this.buttonBack.TabIndex = 13;
            this.buttonBack.Text = "<";
            this.buttonBack.UseVisualStyleBackColor = true;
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
            this.linkLabelEmail.Text = "e-mail: support@3d-prinotix.com";
            this.linkLabelEmail.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkLabelEmail.Visible = false;
            // 
            // PageInstallStart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(77)))), ((int)(((byte)(77)))), ((int)(((byte)(77)))));
            this.Controls.Add(this.panelBack);
            this.Controls.Add(this.panelEmailPanel);
            this.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.Name = "PageInstallStart";
            this.Padding = new System.Windows.Forms.Padding(4);
            this.Size = new System.Drawing.Size(590, 403);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelMain.ResumeLayout(false);
            this.panelLanguage.ResumeLayout(false);
            this.panelSetup.ResumeLayout(false);
            this.panelBack.ResumeLayout(false);
            this.panelImageHolder.ResumeLayout(false);
            this.panelImageHolder.PerformLayout();
            this.panelEmailPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private Prinotix.Forms.Button buttonNext;
        private Prinotix.Forms.Button buttonCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.LinkLabel labelVisitSite;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panelLanguage;
        private Prinotix.Forms.ComboBoxEx comboBoxLanguage;
        private System.Windows.Forms.Label labelLanguage;
        private System.Windows.Forms.LinkLabel linkLabelImage;
        private System.Windows.Forms.Panel panelBack;
        private System.Windows.Forms.Panel panelSetup;
        private System.Windows.Forms.Panel panelImageHolder;
        private System.Windows.Forms.Panel panelEmailPanel;
        private Prinotix.Forms.Button buttonBack;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.LinkLabel linkLabelEmail;
    }
}
