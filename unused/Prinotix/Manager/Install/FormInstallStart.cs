/*
 * Shows the first window of the installer, offering install or uninstall. On Load it builds the
 * title and header image from Settings and stores each link's target in that control's Tag. Next
 * either raises Uninstall and closes unless a handler cancels, or hides this form and shows
 * FormInstallProcess modally. OnInstallStart is passed to that form so it can raise Install.
 * Settings must be assigned before the form loads, since Load reads it without a check.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Prinotix.Manager.Install.Controls;
using Prinotix.Manager.Install.Properties;
using LinkLabel = System.Windows.Forms.LinkLabel;

namespace Prinotix.Manager.Install {
    using Prinotix.Manager.Install.Properties;
    public partial class FormInstallStart : Form
    {

        private System.Windows.Forms.PictureBox pictureBox1;
        private Prinotix.Manager.Install.Controls.Button buttonNext;
        private Prinotix.Manager.Install.Controls.Button buttonCancel;
        private Prinotix.Manager.Install.Controls.CheckBox checkBoxUninstall;
        private Prinotix.Manager.Install.Controls.CheckBox checkBoxLicense;
        private System.Windows.Forms.LinkLabel linkLabelLicense;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.LinkLabel labelVisitSite;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.LinkLabel linkLabelImage;
        private System.Windows.Forms.Panel panelBack;
        private System.Windows.Forms.Panel panelTopBanner;
        private System.Windows.Forms.PictureBox pictureBoxHeader;
        private System.Windows.Forms.Panel panelEmailPanel;
        private System.Windows.Forms.LinkLabel linkLabelEmail;

        public FormInstallStart()
        {
            InitializeComponent();
            // Reparenting onto pictureBox1 makes the Transparent background show the picture
            // instead of the panel. The label's Location is then relative to pictureBox1.
            linkLabelImage.Parent = pictureBox1;
            linkLabelImage.BackColor = System.Drawing.Color.Transparent;

            Load += FormInstallStart_Load;
        }

        /// <summary>
        /// Raised only through OnInstallStart, which FormInstallProcess receives as a callback.
        /// </summary>
        public event EventHandler Install;

        /// <summary>
        /// A handler can set Cancel to keep this form open after an uninstall request.
        /// </summary>
        public event EventHandler<CancelEventArgs> Uninstall;

        public Settings Settings { get; set; }

        private void OnInstallStart(Form sender)
        {
            Install?.Invoke(sender, EventArgs.Empty);
        }

        private void FormInstallStart_Load(object sender, EventArgs e)
        {
            // With PluginName "X", Demo set and Version "1.2", the title becomes "X Demo v1.2".
            var t = Settings.PluginName;
            if (Settings.Demo)
            {
                t += " Demo";
            }
            t += " v" + Settings.Version;
            Text = t;
            if (Settings.Demo)
            {
                pictureBoxHeader.Image = Resources.SetupImage_Demo;
            }
            else
            {
                pictureBoxHeader.Image = Resources.SetupImage;
            }
            // The license Tag is a relative path, combined later with Settings.InstallerPath; the
            // other Tags are passed straight to Settings.Start.
            linkLabelLicense.Tag = @"Help\License.rtf";
            labelVisitSite.Tag = @"https://vendor.example";
            linkLabelImage.Tag = "http://imagestudio.example";
            linkLabelEmail.Tag = "mailto:support@vendor.example?subject=" + Settings.PluginName;

            // Uninstall can be chosen only when the install root already exists.
            checkBoxUninstall.Enabled = Directory.Exists(Settings.RootPath);

            // When IsBeta is set, the welcome step is skipped by running Next immediately. With no
            // box checked, this takes the install branch.
            if (Settings.IsBeta)
            {
                buttonNext_Click(buttonNext, EventArgs.Empty);
            }
        }

        private void checkBoxLicense_CheckedChanged(object sender, EventArgs e)
        {
            // This is shared by both checkboxes. The designer starts buttonNext enabled, so the
            // rule takes effect after the first change.
            buttonNext.Enabled = checkBoxLicense.Checked || checkBoxUninstall.Checked;
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            if (checkBoxUninstall.Checked)
            {
                var args = new CancelEventArgs();
                Uninstall?.Invoke(this, args);

                if (args.Cancel == false)
                {
                    Close();
                }
            }
            else
            {
                // The form is hidden while the modal process window runs, with the MAXHWND window
                // as owner. It closes once that window returns.
                Hide();
                var formInstallWorking = new FormInstallProcess(Settings, OnInstallStart);
                formInstallWorking.ShowDialog(new WindowWrapper(Settings.MAXHWND));
                Close();
            }
        }

        private void linkLabelLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var path = Path.Combine(Settings.InstallerPath, linkLabelLicense.Tag.ToString());
            Settings.Start(path);
        }

        private void label_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var label = (LinkLabel)sender;
            Settings.Start(label.Tag.ToString());
        }

        /// <summary>
        /// The header picture opens the same address as labelVisitSite.
        /// </summary>
        private void pictureBox2_Click(object sender, EventArgs e)
        {
            Settings.Start(labelVisitSite.Tag.ToString());
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }

}
