namespace Prinotix.Manager.Install {
    partial class FormInstallStart {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInstallStart));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonNext = new Prinotix.Manager.Install.Controls.Button();
            this.buttonCancel = new Prinotix.Manager.Install.Controls.Button();
            this.checkBoxUninstall = new Prinotix.Manager.Install.Controls.CheckBox();
            this.checkBoxLicense = new Prinotix.Manager.Install.Controls.CheckBox();
            this.linkLabelLicense = new System.Windows.Forms.LinkLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelVisitSite = new System.Windows.Forms.LinkLabel();
            this.label2 = new System.Windows.Forms.Label();
            this.linkLabelImage = new System.Windows.Forms.LinkLabel();
            this.panelBack = new System.Windows.Forms.Panel();
            this.panelTopBanner = new System.Windows.Forms.Panel();
            this.pictureBoxHeader = new System.Windows.Forms.PictureBox();
            this.panelEmailPanel = new System.Windows.Forms.Panel();
            this.linkLabelEmail = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.panelBack.SuspendLayout();
            this.panelTopBanner.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxHeader)).BeginInit();
            this.panelEmailPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBox1.Image = global::Prinotix.Manager.Install.Properties.Resources._1;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(300, 335);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // buttonNext
            // 
            this.buttonNext.Enabled = true;
            this.buttonNext.FlatAppearance.BorderColor = System.Drawing.Color.DeepSkyBlue;
            this.buttonNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonNext.Location = new System.Drawing.Point(6, 260);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(110, 23);
            this.buttonNext.TabIndex = 1;
            this.buttonNext.Text = "Next >";
            this.buttonNext.UseVisualStyleBackColor = true;
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCancel.Location = new System.Drawing.Point(122, 260);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(110, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // checkBoxUninstall
            // 
            this.checkBoxUninstall.AutoSize = true;
            this.checkBoxUninstall.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.checkBoxUninstall.Location = new System.Drawing.Point(0, 312);
            this.checkBoxUninstall.Name = "checkBoxUninstall";
            this.checkBoxUninstall.Padding = new System.Windows.Forms.Padding(6, 6, 0, 0);
            this.checkBoxUninstall.Size = new System.Drawing.Size(236, 23);
            this.checkBoxUninstall.TabIndex = 3;
            this.checkBoxUninstall.Text = "Uninstall";
            this.checkBoxUninstall.UseVisualStyleBackColor = true;
            this.checkBoxUninstall.CheckedChanged += new System.EventHandler(this.checkBoxLicense_CheckedChanged);
            // 
            // checkBoxLicense
            // 
            this.checkBoxLicense.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.checkBoxLicense.Location = new System.Drawing.Point(0, 287);
            this.checkBoxLicense.Name = "checkBoxLicense";
            this.checkBoxLicense.Padding = new System.Windows.Forms.Padding(6, 0, 0, 0);
            this.checkBoxLicense.Size = new System.Drawing.Size(236, 25);
            this.checkBoxLicense.TabIndex = 5;
            this.checkBoxLicense.Text = "I read and accept the license agreement";
            this.checkBoxLicense.UseVisualStyleBackColor = true;
            this.checkBoxLicense.CheckedChanged += new System.EventHandler(this.checkBoxLicense_CheckedChanged);
            // 
            // linkLabelLicense
            // 
            this.linkLabelLicense.AutoSize = true;
            this.linkLabelLicense.LinkArea = new System.Windows.Forms.LinkArea(0, 17);
            this.linkLabelLicense.LinkColor = System.Drawing.Color.DeepSkyBlue;
            this.linkLabelLicense.Location = new System.Drawing.Point(129, 292);
            this.linkLabelLicense.Name = "linkLabelLicense";
            this.linkLabelLicense.Size = new System.Drawing.Size(93, 13);
            this.linkLabelLicense.TabIndex = 6;
            this.linkLabelLicense.TabStop = true;
            this.linkLabelLicense.Text = "license agreement";
            this.linkLabelLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelLicense_LinkClicked);
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(236, 64);
            this.label1.TabIndex = 7;
            this.label1.Text = "Installing Project Manager\r\nfor 3ds Max\r\n";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.labelVisitSite);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.linkLabelLicense);
            this.panel1.Controls.Add(this.checkBoxLicense);
            this.panel1.Controls.Add(this.checkBoxUninstall);
            this.panel1.Controls.Add(this.buttonCancel);
            this.panel1.Controls.Add(this.buttonNext);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(300, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(236, 335);
            this.panel1.TabIndex = 8;
            // 
            // labelVisitSite
            // 
            this.labelVisitSite.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelVisitSite.LinkArea = new System.Windows.Forms.LinkArea(13, 14);
            this.labelVisitSite.LinkColor = System.Drawing.Color.DeepSkyBlue;
            this.labelVisitSite.Location = new System.Drawing.Point(0, 129);
            this.labelVisitSite.Name = "labelVisitSite";
            this.labelVisitSite.Size = new System.Drawing.Size(236, 59);
            this.labelVisitSite.TabIndex = 9;
            this.labelVisitSite.TabStop = true;
            this.labelVisitSite.Text = "Please visit vendor.example\r\nto receive upcoming releases, \r\nsupport and news abo" +
    "ut special offers";
            this.labelVisitSite.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelVisitSite.UseCompatibleTextRendering = true;
            this.labelVisitSite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.label_LinkClicked);
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Location = new System.Drawing.Point(0, 64);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(236, 65);
            this.label2.TabIndex = 8;
            this.label2.Text = "Thanks for choosing Prinotix software";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // linkLabelImage
            // 
            this.linkLabelImage.AutoSize = true;
            this.linkLabelImage.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelImage.ForeColor = System.Drawing.Color.Gray;
            this.linkLabelImage.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkLabelImage.LinkColor = System.Drawing.Color.Silver;
            this.linkLabelImage.Location = new System.Drawing.Point(171, 318);
            this.linkLabelImage.Name = "linkLabelImage";
            this.linkLabelImage.Size = new System.Drawing.Size(125, 13);
            this.linkLabelImage.TabIndex = 9;
            this.linkLabelImage.TabStop = true;
            this.linkLabelImage.Text = "image by imagestudio.example";
            this.linkLabelImage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.label_LinkClicked);
            // 
            // panelBack
            // 
            this.panelBack.Controls.Add(this.linkLabelImage);
            this.panelBack.Controls.Add(this.panel1);
            this.panelBack.Controls.Add(this.pictureBox1);
            this.panelBack.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBack.Location = new System.Drawing.Point(4, 82);
            this.panelBack.Name = "panelBack";
            this.panelBack.Size = new System.Drawing.Size(536, 335);
            this.panelBack.TabIndex = 10;
            // 
            // panelTopBanner
            // 
            this.panelTopBanner.Controls.Add(this.pictureBoxHeader);
            this.panelTopBanner.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTopBanner.Location = new System.Drawing.Point(4, 4);
            this.panelTopBanner.Name = "panelTopBanner";
            this.panelTopBanner.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.panelTopBanner.Size = new System.Drawing.Size(536, 78);
            this.panelTopBanner.TabIndex = 10;
            // 
            // pictureBoxHeader
            // 
            this.pictureBoxHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(77)))), ((int)(((byte)(77)))), ((int)(((byte)(77)))));
            this.pictureBoxHeader.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBoxHeader.Image = global::Prinotix.Manager.Install.Properties.Resources.SetupImage;
            this.pictureBoxHeader.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxHeader.Name = "pictureBoxHeader";
            this.pictureBoxHeader.Size = new System.Drawing.Size(536, 68);
            this.pictureBoxHeader.TabIndex = 0;
            this.pictureBoxHeader.TabStop = false;
            this.pictureBoxHeader.Click += new System.EventHandler(this.pictureBox2_Click);
            // 
            // panelEmailPanel
            // 
            this.panelEmailPanel.Controls.Add(this.linkLabelEmail);
            this.panelEmailPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelEmailPanel.Location = new System.Drawing.Point(4, 417);
            this.panelEmailPanel.Name = "panelEmailPanel";
            this.panelEmailPanel.Size = new System.Drawing.Size(536, 25);
            this.panelEmailPanel.TabIndex = 10;
            // 
            // linkLabelEmail
            // 
            this.linkLabelEmail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.linkLabelEmail.LinkArea = new System.Windows.Forms.LinkArea(0, 30);
            this.linkLabelEmail.LinkColor = System.Drawing.Color.Silver;
            this.linkLabelEmail.Location = new System.Drawing.Point(0, 0);
            this.linkLabelEmail.Name = "linkLabelEmail";
            this.linkLabelEmail.Size = new System.Drawing.Size(536, 25);
            this.linkLabelEmail.TabIndex = 8;
            this.linkLabelEmail.TabStop = true;
            this.linkLabelEmail.Text = "e-mail: support@vendor.example";
            this.linkLabelEmail.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkLabelEmail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.label_LinkClicked);
            // 
            // FormInstallStart
            // 
            this.AcceptButton = this.buttonNext;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(77)))), ((int)(((byte)(77)))), ((int)(((byte)(77)))));
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(544, 446);
            this.Controls.Add(this.panelBack);
            this.Controls.Add(this.panelTopBanner);
            this.Controls.Add(this.panelEmailPanel);
            this.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FormInstallStart";
            this.Padding = new System.Windows.Forms.Padding(4);
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Setup";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panelBack.ResumeLayout(false);
            this.panelBack.PerformLayout();
            this.panelTopBanner.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxHeader)).EndInit();
            this.panelEmailPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
