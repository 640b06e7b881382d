using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Prinotix.Manager.Install {
    public class PageLicense : UserControl, WizardPage {
        private System.ComponentModel.IContainer components = null;
        private Panel panelBack;
        private Panel panelMain;
        private Label labelTitle;
        private RichTextBox richTextBoxLicense;
        private Panel panelSetup;
        private Panel panel1;
        private Prinotix.Forms.Button buttonCancel;
        private Prinotix.Forms.Button buttonAccept;
        private Panel panelEmailPanel;
        private Prinotix.Forms.Button buttonBack;
        private Label labelInfo;
        private LinkLabel linkLabelEmail;

        public event Action<ActionType> ButtonPress;

        public Prinotix.Forms.Button DefaultButton {
            get { return buttonAccept; }
        }

        public PageLicense() {
            InitializeComponent();

            DarkScrollBar.Apply(this.richTextBoxLicense, true);
        }

        public void ShowPage() {
            ApplyLocalization();

            this.linkLabelEmail.Tag = "mailto:support@vendor.example?subject=" + FormWizard.Settings.PluginName;

            LoadLicenseRtf();

            if (FormWizard.Settings.IsBeta || FormWizard.Settings.SilentMode) {
                Helpers.Logger.Write("EULA accepted via silent install switch."
                    , Helpers.Logger.MessageType.Info);
                Application.DoEvents();
                buttonAccept_Click(this.buttonAccept, EventArgs.Empty);
            }
        }

        private void ApplyLocalization() {
            labelTitle.Text = Localization.Strings.License_Title;
            buttonAccept.Text = Localization.Strings.License_Accept;
            buttonCancel.Text = Localization.Strings.Common_Cancel;
            buttonBack.Text = Localization.Strings.Common_Back;
        }

        private void LoadLicenseRtf() {
            try {
                Assembly asm = Assembly.GetExecutingAssembly();
                string resourceName = Array.Find(asm.GetManifestResourceNames(),
                    n => n.EndsWith("License.rtf", StringComparison.OrdinalIgnoreCase));
                if (resourceName == null) return;

                richTextBoxLicense.DetectUrls = false;
                richTextBoxLicense.Rtf = string.Empty;

                richTextBoxLicense.LinkClicked += (s, ev) => {
                    Settings.Start(ev.LinkText);
                };

                using (Stream stream = asm.GetManifestResourceStream(resourceName)) {
                    richTextBoxLicense.LoadFile(stream, RichTextBoxStreamType.RichText);
                }

                richTextBoxLicense.SelectAll();
                richTextBoxLicense.SelectionColor = richTextBoxLicense.ForeColor;
                richTextBoxLicense.DeselectAll();
            } catch {
                richTextBoxLicense.Text = Localization.Strings.License_LoadError;
            }
        }

        private void buttonAccept_Click(object sender, EventArgs e) {
            ButtonPress?.Invoke(ActionType.Next);
        }

        private void buttonCancel_Click(object sender, EventArgs e) {
            ButtonPress?.Invoke(ActionType.Cancel);
        }

        private void buttonBack_Click(object sender, EventArgs e) {
            ButtonPress?.Invoke(ActionType.Back);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.panelBack = new Panel();
            this.panelMain = new Panel();
            this.richTextBoxLicense = new RichTextBox();
            this.labelTitle = new Label();
            this.panelSetup = new Panel();
            this.panel1 = new Panel();
            this.buttonCancel = new Prinotix.Forms.Button();
            this.buttonAccept = new Prinotix.Forms.Button();
            this.panelEmailPanel = new Panel();
            this.buttonBack = new Prinotix.Forms.Button();
            this.labelInfo = new Label();
            this.linkLabelEmail = new LinkLabel();
            this.panelBack.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.panelSetup.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panelEmailPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelBack
            // 
            this.panelBack.Controls.Add(this.panelMain);
            this.panelBack.Dock = DockStyle.Fill;
            this.panelBack.Location = new Point(4, 4);
            this.panelBack.Name = "panelBack";
            this.panelBack.Size = new Size(582, 370);
            this.panelBack.TabIndex = 11;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.richTextBoxLicense);
            this.panelMain.Controls.Add(this.labelTitle);
            this.panelMain.Controls.Add(this.panelSetup);
            this.panelMain.Dock = DockStyle.Fill;
            this.panelMain.Location = new Point(0, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new Size(582, 370);
            this.panelMain.TabIndex = 8;
            // 
            // richTextBoxLicense
            // 
            this.richTextBoxLicense.BackColor = Color.FromArgb(60, 60, 60);
            this.richTextBoxLicense.BorderStyle = BorderStyle.None;
            this.richTextBoxLicense.Dock = DockStyle.Fill;
            this.richTextBoxLicense.ForeColor = Color.White;
            this.richTextBoxLicense.Location = new Point(0, 42);
            this.richTextBoxLicense.Margin = new Padding(6);
            this.richTextBoxLicense.Name = "richTextBoxLicense";
            this.richTextBoxLicense.ReadOnly = true;
            this.richTextBoxLicense.ScrollBars = RichTextBoxScrollBars.Vertical;
            this.richTextBoxLicense.Size = new Size(582, 280);
            this.richTextBoxLicense.TabIndex = 1;
            this.richTextBoxLicense.Text = "";
            // 
            // labelTitle
            // 
            this.labelTitle.Dock = DockStyle.Top;
            this.labelTitle.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.labelTitle.Location = new Point(0, 0);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(582, 42);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "License Agreement";
            this.labelTitle.TextAlign = ContentAlignment.MiddleCenter;
            this.labelTitle.UseMnemonic = false;
            // 
            // panelSetup
            // 
            this.panelSetup.Controls.Add(this.panel1);
            this.panelSetup.Dock = DockStyle.Bottom;
            this.panelSetup.Location = new Point(0, 322);
            this.panelSetup.Name = "panelSetup";
            this.panelSetup.Size = new Size(582, 48);
            this.panelSetup.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonCancel);
            this.panel1.Controls.Add(this.buttonAccept);
            this.panel1.Dock = DockStyle.Right;
            this.panel1.Location = new Point(318, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(264, 48);
            this.panel1.TabIndex = 3;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonCancel.Location = new Point(151, 7);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(110, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonAccept
            // 
            this.buttonAccept.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonAccept.FlatAppearance.BorderColor = Color.DeepSkyBlue;
            this.buttonAccept.Location = new Point(3, 7);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new Size(146, 23);
            this.buttonAccept.TabIndex = 1;
            this.buttonAccept.Text = "Accept & Continue>";
            this.buttonAccept.UseMnemonic = false;
            this.buttonAccept.UseVisualStyleBackColor = true;
            this.buttonAccept.Click += new EventHandler(this.buttonAccept_Click);
            // 
            // panelEmailPanel
            // 
            this.panelEmailPanel.Controls.Add(this.buttonBack);
            this.panelEmailPanel.Controls.Add(this.labelInfo);
            this.panelEmailPanel.Controls.Add(this.linkLabelEmail);
            this.panelEmailPanel.Dock = DockStyle.Bottom;
            this.panelEmailPanel.Location = new Point(4, 374);
            this.panelEmailPanel.Name = "panelEmailPanel";
            this.panelEmailPanel.Size = new Size(582, 25);
            this.panelEmailPanel.TabIndex = 13;
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonBack.Location = new Point(558, 2);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new Size(24, 23);
            this.buttonBack.TabIndex = 13;
            this.buttonBack.Text = "<";
            this.buttonBack.UseVisualStyleBackColor = true;
            this.buttonBack.Click += new EventHandler(this.buttonBack_Click);
            // 
            // labelInfo
            // 
            this.labelInfo.Dock = DockStyle.Fill;
            this.labelInfo.Location = new Point(0, 0);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new Size(582, 25);
            this.labelInfo.TabIndex = 11;
            this.labelInfo.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // linkLabelEmail
            // 
            this.linkLabelEmail.Dock = DockStyle.Fill;
            this.linkLabelEmail.LinkArea = new LinkArea(0, 30);
            this.linkLabelEmail.LinkColor = Color.Silver;
            this.linkLabelEmail.Location = new Point(0, 0);
            this.linkLabelEmail.Name = "linkLabelEmail";
            this.linkLabelEmail.Size = new Size(582, 25);
            this.linkLabelEmail.TabIndex = 8;
            this.linkLabelEmail.TabStop = true;
            this.linkLabelEmail.Text = "e-mail: support@vendor.example";
            this.linkLabelEmail.TextAlign = ContentAlignment.MiddleCenter;
            this.linkLabelEmail.Visible = false;
            // 
            // PageLicense
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(77, 77, 77);
            this.Controls.Add(this.panelBack);
            this.Controls.Add(this.panelEmailPanel);
            this.ForeColor = SystemColors.ControlLight;
            this.Name = "PageLicense";
            this.Padding = new Padding(4);
            this.Size = new Size(590, 403);
            this.panelBack.ResumeLayout(false);
            this.panelMain.ResumeLayout(false);
            this.panelSetup.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panelEmailPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
