/*
 * Runs an installer wizard window that shows a fixed sequence of page controls one at a time
 * inside a shared container panel. Pages raise ButtonPress with Next, Back or Cancel, and the form
 * either moves an index through its page list or closes. Settings and Options are static, so all
 * code reads the same values, and each constructor call replaces them. Closing goes through one
 * confirmation path unless Settings already marks the run as cancelled or installed. That path
 * prompts the user, or in silent mode records an exit code instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Prinotix.Manager.Install.Helpers;
using Prinotix.Manager.Install.Localization;
using Prinotix.Manager.Install.Properties;
using Prinotix.Manager.Install.Controls;
using Prinotix.Forms;

namespace Prinotix.Manager.Install
{
    using Prinotix.Manager.Install.Localization;
    using Prinotix.Manager.Install.Properties;
    using WrapperForm = Prinotix.Manager.Install.Controls.WrapperForm;
    public class FormWizard : WrapperForm
    {
        /// <summary>
        /// Kept index-aligned with ImagesData: the image chosen at position i is credited with
        /// entry i, so both arrays must keep the same length and order.
        /// </summary>
        private static readonly System.Drawing.Image[] InstallImages = new System.Drawing.Image[] { Resources.image_1, Resources.image_2, Resources.image_3, Resources.image_4, Resources.image_6_2, Resources.image_7 };

        private static readonly ImageData[] ImagesData = new ImageData[] {
            new ImageData { Author = "Artist One", Url = "https://artist-one.example/" },
            new ImageData{Author="Artist Two",Url="https://artist-two.example/gallery/exterior"},
            new ImageData{Author="Artist Three",Url="https://artist-three.example/"},
            new ImageData{Author="Artist Four",Url="https://artist-four.example/"},
            new ImageData{Author="Artist Five",Url="https://artist-five.example/"},
            new ImageData{Author="Artist Six",Url="http://artist-six.example/film/"}
        };

        /// <summary>
        /// Index of the image shown last, shared across calls; -1 means none has been shown yet.
        /// </summary>
        private static int UsedImage = -1;

        private struct ImageData
        {
            public string Author;
            public string Url;
        }

        /// <summary>
        /// Static so other code can reach the same settings; it is assigned by the constructor, so
        /// it stays null until a FormWizard is built.
        /// </summary>
        internal static Settings Settings;

        internal static SilentOptions Options = new SilentOptions();

        private IContainer components;
        private Panel panelTopBanner;
        private PictureBox pictureBoxHeader;
        private Panel panelBack;
        private Panel panelPageContainer;

        public int ExitCode { get; internal set; }

        public FormWizard(Settings settings) : this(settings, new SilentOptions())
        {
        }

        private readonly List<WizardPage> _pages = new List<WizardPage>();
        private int _currentIndex = -1;

        public FormWizard(Settings settings, SilentOptions options)
        {
            InitializeComponent();

            Settings = settings;
            Options = options ?? new SilentOptions();

            // Very silent runs keep the form out of the taskbar, make it fully transparent and
            // move it to a fixed far-negative position; the Shown handler also skips activating
            // it.
            if (Settings.VerySilent == true)
            {
                ShowInTaskbar = false;
                Opacity = 0.0;
                StartPosition = FormStartPosition.Manual;
                Location = new System.Drawing.Point(-32000, -32000);
            }

            // Page building waits for Load, so pages are created only once the form's handle
            // exists.
            Load += FormWizard_Load;
            Shown += FormWizard_Shown;
        }

        private void FormWizard_Load(object sender, EventArgs e)
        {
            var title = Settings.PluginName;
            if (Settings.Demo == true)
            {
                title = title + " Demo";
            }

            // Example: PluginName "Foo", Demo true and Version "2.1" give the title "Foo Demo
            // v2.1".
            title = title + " v" + Settings.Version;
            Text = title;

            pictureBoxHeader.Image = Settings.Demo == true ? Resources.SetupImage_Demo : Resources.SetupImage;
            // This Tag is what label_LinkClicked opens when the header picture is clicked.
            pictureBoxHeader.Tag = "https://vendor.example";

            BuildPages();
            NavigateTo(0);
        }

        private void FormWizard_Shown(object sender, EventArgs e)
        {
            if (Settings.VerySilent == true)
            {
                return;
            }

            // Setting TopMost briefly while activating raises the window above others; clearing it
            // again lets other windows cover it normally.
            TopMost = true;
            Activate();
            TopMost = false;
            Activate();
            Focus();
        }

        private void BuildPages()
        {
            // The array order is the wizard order: Next moves one entry forward and Back one entry
            // back. Each entry must also be a WizardPage, or the casts below throw
            // InvalidCastException.
            var pages = new UserControl[] {
                new PageInstallStart(),
                new PageLicense(),
                new PageSelectMaxVersion(),
                new PagePluginSettings(),
                new PageInstallFinal()
            };

            foreach (UserControl p in pages)
            {
                p.Dock = DockStyle.Fill;
                ((WizardPage)p).ButtonPress += WizardPage_ButtonPress;

                panelPageContainer.Controls.Add(p);
                // Pages start hidden; NavigateTo shows one at a time.
                p.Hide();

                _pages.Add((WizardPage)p);
            }
        }

        private void WizardPage_ButtonPress(ActionType action)
        {
            if (IsDisposed == true || Disposing == true)
            {
                return;
            }

            // Once installed, any button simply closes the form; OnFormClosing then skips
            // confirmation because Installed is true.
            if (Settings.Installed == true)
            {
                Close();
                return;
            }

            var _ = _pages[_currentIndex];

            switch (action)
            {
                case ActionType.Next:
                    NavigateTo(_currentIndex + 1);
                    break;

                case ActionType.Back:
                    NavigateTo(_currentIndex - 1);
                    break;

                case ActionType.Cancel:
                    if (ConfirmCancel() == true)
                    {
                        // Cancel is set before Close so OnFormClosing returns early instead of
                        // asking a second time.
                        Settings.Cancel = true;
                        Close();
                    }
                    break;
            }
        }

        private void NavigateTo(int index)
        {
            // Out-of-range targets are ignored, so Back on the first page and Next on the last
            // page do nothing.
            if (index < 0 || index >= _pages.Count)
            {
                return;
            }

            if (_currentIndex >= 0 && _currentIndex < _pages.Count)
            {
                ((UserControl)_pages[_currentIndex]).Hide();
            }

            _currentIndex = index;
            var next = _pages[_currentIndex];
            var nextControl = (UserControl)next;

            // ShowPage is called before the control becomes visible.
            next.ShowPage();
            if (IsDisposed == true || Disposing == true || IsHandleCreated == false)
            {
                return;
            }

            // If ShowPage triggered another navigation, _currentIndex now points elsewhere and
            // that nested call already handled its page, so this call stops.
            if (_currentIndex != index)
            {
                return;
            }

            nextControl.Show();
            nextControl.BringToFront();
            next.DefaultButton.Focus();
            return;
        }

        /// <summary>
        /// Picks a random image different from the previous pick. With 6 images and UsedImage 2,
        /// draws repeat until one of 0, 1, 3, 4 or 5 appears; on the first call UsedImage is -1, so
        /// any draw is accepted. The link label gets the matching credit and keeps its URL in Tag.
        /// </summary>
        internal static void UpdateBackgroundImage(PictureBox pictureBox, LinkLabel linkLabel)
        {
            var rand = new Random();
            var imageIndex = UsedImage;
            while (imageIndex == UsedImage || imageIndex < 0)
            {
                imageIndex = rand.Next(InstallImages.Length);
            }
            UsedImage = imageIndex;

            pictureBox.Image = InstallImages[imageIndex];

            linkLabel.Text = "image by " + ImagesData[imageIndex].Author;
            linkLabel.Tag = ImagesData[imageIndex].Url;
            linkLabel.BackColor = System.Drawing.Color.FromArgb(60, System.Drawing.Color.Black);
        }

        /// <summary>
        /// Unless the run is already cancelled or installed, closing needs ConfirmCancel to return
        /// true; otherwise e.Cancel keeps the form open.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            if (Settings.Cancel == true || Settings.Installed == true)
            {
                return;
            }

            e.Cancel = !ConfirmCancel();
        }

        /// <summary>
        /// Stores exitCode and marks the run cancelled before Close, so OnFormClosing skips
        /// ConfirmCancel and the given code is not replaced.
        /// </summary>
        internal void AbortSilent(int exitCode, string message)
        {
            Logger.Write(message, Logger.MessageType.Error);
            this.ExitCode = exitCode;
            Settings.Cancel = true;
            Close();
        }

        private bool ConfirmCancel()
        {
            // Silent mode never prompts and always allows the cancel. If no exit code was set and
            // installation did not finish, it logs an error and sets ExitCode to 7; an earlier
            // nonzero code, such as one from AbortSilent, is kept.
            if (Settings.SilentMode == true)
            {
                if (ExitCode == 0 && Settings.Installed != true)
                {
                    Logger.Write("Silent installation was interrupted before it finished.", Logger.MessageType.Error);
                    ExitCode = 7;
                }
                return true;
            }

            // No is the default button, so pressing Enter declines the cancel.
            return MessageBox.Show(this, string.Format(Strings.Cancel_Message, Settings.PluginName), Strings.Cancel_Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
        }

        /// <summary>
        /// Shared click handler: a control whose Tag is set has that Tag text passed to
        /// Settings.Start, and a control without a Tag does nothing.
        /// </summary>
        private void label_LinkClicked(object sender, EventArgs e)
        {
            var control = sender as Control;
            if (control?.Tag != null)
            {
                Settings.Start(control.Tag.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a banner strip docked to the top (78 pixels, 10 of them bottom padding below the
        /// header picture) over a fill panel holding the page container; 78 + 403 gives the
        /// 481-pixel client height. panelBack is added before panelTopBanner, so docking places the
        /// banner first and the fill panel takes the remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            panelTopBanner = new Panel();
            pictureBoxHeader = new PictureBox();
            panelBack = new Panel();
            panelPageContainer = new Panel();
            panelTopBanner.SuspendLayout();
            ((ISupportInitialize)pictureBoxHeader).BeginInit();
            panelBack.SuspendLayout();
            SuspendLayout();

            // panelTopBanner
            panelTopBanner.Controls.Add(pictureBoxHeader);
            panelTopBanner.Dock = DockStyle.Top;
            panelTopBanner.Location = new System.Drawing.Point(0, 0);
            panelTopBanner.Name = "panelTopBanner";
            panelTopBanner.Padding = new Padding(0, 0, 0, 10);
            panelTopBanner.Size = new System.Drawing.Size(590, 78);
            panelTopBanner.TabIndex = 0;

            // pictureBoxHeader
            pictureBoxHeader.BackColor = System.Drawing.Color.FromArgb(77, 77, 77);
            pictureBoxHeader.Cursor = Cursors.Hand;
            pictureBoxHeader.Dock = DockStyle.Fill;
            pictureBoxHeader.Image = Resources.SetupImage;
            pictureBoxHeader.Location = new System.Drawing.Point(0, 0);
            pictureBoxHeader.Name = "pictureBoxHeader";
            pictureBoxHeader.Size = new System.Drawing.Size(590, 68);
            pictureBoxHeader.TabIndex = 0;
            pictureBoxHeader.TabStop = false;
            pictureBoxHeader.Click += label_LinkClicked;

            // panelBack
            panelBack.Controls.Add(panelPageContainer);
            panelBack.Dock = DockStyle.Fill;
            panelBack.Location = new System.Drawing.Point(0, 78);
            panelBack.Name = "panelBack";
            panelBack.Size = new System.Drawing.Size(590, 403);
            panelBack.TabIndex = 1;

            // panelPageContainer
            panelPageContainer.Dock = DockStyle.Fill;
            panelPageContainer.Location = new System.Drawing.Point(0, 0);
            panelPageContainer.Name = "panelPageContainer";
            panelPageContainer.Size = new System.Drawing.Size(590, 403);
            panelPageContainer.TabIndex = 1;

            // FormWizard
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(77, 77, 77);
            ClientSize = new System.Drawing.Size(590, 481);
            Controls.Add(panelBack);
            Controls.Add(panelTopBanner);
            ForeColor = SystemColors.ControlLight;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = Resources.prinotix_main;
            MaximizeBox = false;
            Name = "FormWizard";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Setup";

            panelTopBanner.ResumeLayout(false);
            ((ISupportInitialize)pictureBoxHeader).EndInit();
            panelBack.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
