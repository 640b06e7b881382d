/*
 * Shows a wizard page with one checkbox per supported year and hands the ticked install records on
 * when Next is pressed. The constructor runs detection once and builds the list, enabling only the
 * detected years and pre-ticking those recorded in the registry. ShowPage runs each time the page
 * appears: it refreshes texts, button state and links, and in silent or beta mode it ticks the
 * requested years and presses Next itself. Each checkbox carries its install record in Tag, and
 * _checkBoxes is the state read by the button-state check, the silent selection and the Next
 * handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Manager.Install.Helpers;
using Prinotix.Manager.Install.Localization;
using Microsoft.Win32;

namespace Prinotix.Manager.Install
{
    using Prinotix.Manager.Install.Localization;
    public class PageSelectMaxVersion : UserControl, WizardPage
    {
        /// <summary>
        /// Lower bound of the listed years, also passed to detection; the upper constant caps the
        /// list even when newer installs are detected.
        /// </summary>
        private const int MIN_SUPPORTED_VERSION = 2016;
        private const int MAX_SUPPORTED_VERSION = 2027;

        /// <summary>
        /// The versions selected by the user. Populated when Next is pressed.
        /// </summary>
        public List<MaxVersionDetector.MaxInstall> SelectedVersions { get; private set; } = new List<MaxVersionDetector.MaxInstall>();

        public Prinotix.Forms.Button DefaultButton
        {
            get { return buttonNext; }
        }

        /// <summary>
        /// Raised when the user presses Next, Back or Cancel.
        /// </summary>
        public event Action<ActionType> ButtonPress;

        /// <summary>
        /// Filled once in the constructor; BuildVersionList keys it by Year through ToDictionary,
        /// so two records with the same year would throw there.
        /// </summary>
        private readonly List<MaxVersionDetector.MaxInstall> _detectedVersions;
        /// <summary>
        /// Kept in ascending year order, so index 0 is the oldest year and Last() is the newest.
        /// </summary>
        private readonly List<Prinotix.Forms.CheckBox> _checkBoxes = new List<Prinotix.Forms.CheckBox>();

        private IContainer components;
        private Panel panelBack;
        private Panel panelMain;
        private Label labelTitle;
        private Panel panelVersionsWrapper;
        private Prinotix.Forms.GroupBox groupBoxVersions;
        private Panel panelVersions;
        private Panel panelSetup;
        private Prinotix.Forms.Button buttonNext;
        private Prinotix.Forms.Button buttonCancel;
        private Panel panelImageHolder;
        private PictureBox pictureBox1;
        private LinkLabel linkLabelImage;
        private Panel panelEmailPanel;
        private Prinotix.Forms.Button buttonBack;
        private Label labelInfo;
        private LinkLabel linkLabelEmail;

        public PageSelectMaxVersion()
        {
            InitializeComponent();

            DarkScrollBar.Apply(panelVersions, true);

            // Must run before BuildVersionList, which reads these results to enable boxes.
            _detectedVersions = MaxVersionDetector.Detect(MIN_SUPPORTED_VERSION);
            BuildVersionList();
        }

        public void ShowPage()
        {
            ApplyLocalization();
            UpdateButtonState();
            FormWizard.UpdateBackgroundImage(pictureBox1, linkLabelImage);
            // The mailto target is kept in Tag, with the plugin name as the subject.
            linkLabelEmail.Tag = "mailto:support@installer.example?subject=" + FormWizard.Settings.PluginName;

            // Silent mode: respond to the /MAXVERSIONS=... switch instead of
            // auto-ticking the detected versions.
            if ((FormWizard.Settings.IsBeta || FormWizard.Settings.SilentMode) && ApplyRequestedVersions())
            {
                // Lets queued window messages, such as the checkbox changes just made, be
                // processed before moving on.
                Application.DoEvents();
                // Calls the handler directly, which copies the ticked installs into
                // SelectedVersions and raises ButtonPress with Next.
                buttonNext_Click(buttonNext, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Apply the versions requested through /MAXVERSIONS (or an empty
        /// request meaning "all detected") onto the checkboxes. Returns false
        /// when no 3ds Max matching the request is installed — the wizard is
        /// then aborted with an explicit error (exit code 2).
        /// </summary>
        private bool ApplyRequestedVersions()
        {
            var requested = FormWizard.Settings.MaxVersions;
            // If the option is set or no years were requested, every enabled box is ticked.
            bool allVersions = FormWizard.Options.AllMaxVersions ||
                               requested == null || requested.Length == 0;

            foreach (var checkBox in _checkBoxes)
            {
                // Never force-enable a version that has no installation.
                if (!checkBox.Enabled)
                {
                    checkBox.Checked = false;
                    continue;
                }

                int year = ((MaxVersionDetector.MaxInstall)checkBox.Tag).Year;
                // Example: with 2018 and 2020 detected and a request of 2020 and 2022, only the
                // 2020 box ends up ticked. Each assignment fires CheckedChanged, which refreshes
                // Next.
                checkBox.Checked = allVersions || requested.Contains(year);
            }

            if (_checkBoxes.Any(c => c.Checked))
            {
                var applied = _checkBoxes.Where(c => c.Checked)
                                         .Select(c => ((MaxVersionDetector.MaxInstall)c.Tag).Year);
                Logger.Write("Silent install target versions: " +
                             string.Join(", ", applied), Logger.MessageType.Info);
                return true;
            }

            // Builds the reason text from the detected years, or "none" when detection found
            // nothing.
            string detected = _detectedVersions.Count > 0
                ? string.Join(", ", _detectedVersions.Select(v => v.Year))
                : "none";
            string reason = allVersions
                ? "No 3ds Max installation found (detected: " + detected + ")."
                : "None of the requested 3ds Max versions (" +
                  string.Join(",", requested) + ") is installed (detected: " + detected + ").";

            // Exit code 2 = MAXVERSIONS matched no installed 3ds Max.
            if (FindForm() is FormWizard wizard)
                wizard.AbortSilent(2, reason);
            else
                Logger.Write(reason, Logger.MessageType.Error);
            // With false, ShowPage does not press Next, and the page stays where it is.
            return false;
        }

        private void BuildVersionList()
        {
            // Clearing both the panel and the list keeps them in step if this runs again.
            panelVersions.Controls.Clear();
            _checkBoxes.Clear();

            // Range: MIN_SUPPORTED_VERSION up to current year (or newest detected), capped at MAX_SUPPORTED_VERSION
            var detectedByYear = _detectedVersions.ToDictionary(v => v.Year);
            // Example: with detected years 2018 and 2022 and a current year of 2020, max(2020,
            // 2022) is 2022 and min(2027, 2022) is 2022. Detected years above the cap get no
            // checkbox.
            int maxYear = detectedByYear.Count > 0
                ? Math.Min(MAX_SUPPORTED_VERSION, Math.Max(DateTime.Now.Year, detectedByYear.Keys.Max()))
                : Math.Min(MAX_SUPPORTED_VERSION, DateTime.Now.Year);
            // Yields maxYear - 2016 + 1 consecutive years; with maxYear 2022 that is seven years,
            // 2016 to 2022.
            var years = Enumerable.Range(MIN_SUPPORTED_VERSION, maxYear - MIN_SUPPORTED_VERSION + 1).ToList();

            var controls = new List<Control>();
            foreach (var year in years)
            {
                bool detected = detectedByYear.ContainsKey(year);
                MaxVersionDetector.MaxInstall install;
                if (detected)
                {
                    install = detectedByYear[year];
                }
                else
                {
                    // An undetected year gets a placeholder record with a computed scripts path,
                    // so every Tag holds a MaxInstall, which the casts elsewhere rely on.
                    install = new MaxVersionDetector.MaxInstall
                    {
                        Year = year,
                        UserScriptsPath = MaxVersionDetector.BuildUserScriptsPath(year)
                    };
                }

                var checkBox = new Prinotix.Forms.CheckBox
                {
                    Text = string.Format("3ds Max {0}", year),
                    Tag = install,
                    AutoSize = true,
                    Dock = DockStyle.Top,
                    Padding = new Padding(10, 6, 0, 0),
                    UseVisualStyleBackColor = true,
                    Enabled = detected
                };
                // Every tick change re-evaluates whether Next may be pressed.
                checkBox.CheckedChanged += (s, e) => UpdateButtonState();

                _checkBoxes.Add(checkBox);
            }

            // Add in reverse order so Dock=Top stacks them oldest-first top-to-bottom
            for (int i = _checkBoxes.Count - 1; i >= 0; i--)
            {
                controls.Add(_checkBoxes[i]);
            }

            panelVersions.Controls.AddRange(controls.ToArray());

            if (_checkBoxes.Count > 0)
                panelVersions.ScrollControlIntoView(_checkBoxes.Last());

            // Pre-check versions that were installed during a previous setup.
            // Registry components look like "max2026", while MaxVersionDetector.MaxInstall.Year stores "2026".
            var installedYears = GetInstalledYearsFromRegistry();
            if (installedYears.Count > 0)
            {
                foreach (var checkBox in _checkBoxes.Where(c => c.Enabled))
                {
                    int year = ((MaxVersionDetector.MaxInstall)checkBox.Tag).Year;
                    // Only enabled boxes are touched; an enabled year not found in the registry
                    // stays unticked. If the registry yields nothing, all boxes stay unticked and
                    // Next stays disabled.
                    checkBox.Checked = installedYears.Contains(year);
                }
            }
        }

        private void UpdateButtonState()
        {
            // Next is enabled only while at least one box is ticked.
            buttonNext.Enabled = _checkBoxes.Any(c => c.Checked);
        }

        private void ApplyLocalization()
        {
            labelTitle.Text = Strings.MaxVer_Title;
            groupBoxVersions.Text = Strings.MaxVer_GroupBox;
            buttonNext.Text = Strings.Common_Next;
            buttonCancel.Text = Strings.Common_Cancel;
            buttonBack.Text = Strings.Common_Back;
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            // Cleared first so that repeated Next presses do not accumulate duplicates.
            SelectedVersions.Clear();
            foreach (var checkBox in _checkBoxes.Where(c => c.Checked))
            {
                SelectedVersions.Add((MaxVersionDetector.MaxInstall)checkBox.Tag);
            }

            // No event is raised for an empty selection.
            if (SelectedVersions.Count == 0) return;

            // Persist selection for the finish message
            FormWizard.Settings.MaxVersions = SelectedVersions.Select(v => v.Year).ToArray();

            ButtonPress?.Invoke(ActionType.Next);
        }

        private void buttonBack_Click(object sender, EventArgs e)
        {
            ButtonPress?.Invoke(ActionType.Back);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            ButtonPress?.Invoke(ActionType.Cancel);
        }

        /// <summary>
        /// Reads the 3ds Max year list stored by the Inno Setup script under the
        /// application uninstall registry key. Returns an empty set if not found.
        /// </summary>
        private HashSet<int> GetInstalledYearsFromRegistry()
        {
            var result = new HashSet<int>();
            try
            {
                // Looks under the 32-bit view of HKEY_LOCAL_MACHINE's uninstall entries, keyed by
                // the application GUID.
                string uninstallKey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{"
                                      + FormWizard.Settings.AppGuid + "}}_is1";

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(uninstallKey))
                {
                    if (key == null) return result;

                    string selected = key.GetValue("Inno Setup: Selected Components") as string;
                    if (string.IsNullOrEmpty(selected)) return result;

                    // Components look like "max2026", "max2024", "standalone"
                    foreach (var part in selected.Split(','))
                    {
                        // Example: "max2024" becomes "2024" and parses, while "standalone" fails
                        // to parse and is skipped.
                        var trimmed = part.Trim().ToLowerInvariant().Replace("max", "");
                        if (int.TryParse(trimmed, out int year))
                            result.Add(year);
                    }
                }
            }
            catch
            {
            }

            // Any exception while reading is swallowed, and the set collected so far is returned,
            // possibly empty.
            return result;
        }

        private void label_LinkClicked(object sender, EventArgs e)
        {
            // Only acts on a control with a Tag and passes its text to Settings.Start.
            if (sender is Control control && control.Tag != null)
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
        /// Lays out a 300-pixel image panel on the left and the title, scrolling version list and
        /// Next/Cancel row on the right. A bottom strip holds the back button and a hidden email
        /// link. Next starts disabled until a box is ticked.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelBack = new Panel();
            this.panelMain = new Panel();
            this.panelVersionsWrapper = new Panel();
            this.groupBoxVersions = new Prinotix.Forms.GroupBox();
            this.panelVersions = new Panel();
            this.labelTitle = new Label();
            this.panelSetup = new Panel();
            this.buttonCancel = new Prinotix.Forms.Button();
            this.buttonNext = new Prinotix.Forms.Button();
            this.panelImageHolder = new Panel();
            this.linkLabelImage = new LinkLabel();
            this.pictureBox1 = new PictureBox();
            this.panelEmailPanel = new Panel();
            this.buttonBack = new Prinotix.Forms.Button();
            this.labelInfo = new Label();
            this.linkLabelEmail = new LinkLabel();
            this.panelBack.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.panelVersionsWrapper.SuspendLayout();
            this.groupBoxVersions.SuspendLayout();
            this.panelSetup.SuspendLayout();
            this.panelImageHolder.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelEmailPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelBack
            // 
            this.panelBack.Controls.Add(this.panelMain);
            this.panelBack.Controls.Add(this.panelImageHolder);
            this.panelBack.Dock = DockStyle.Fill;
            this.panelBack.Location = new Point(4, 4);
            this.panelBack.Name = "panelBack";
            this.panelBack.Size = new Size(582, 370);
            this.panelBack.TabIndex = 11;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.panelVersionsWrapper);
            this.panelMain.Controls.Add(this.labelTitle);
            this.panelMain.Controls.Add(this.panelSetup);
            this.panelMain.Dock = DockStyle.Fill;
            this.panelMain.Location = new Point(300, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new Size(282, 370);
            this.panelMain.TabIndex = 8;
            // 
            // panelVersionsWrapper
            // 
            this.panelVersionsWrapper.Controls.Add(this.groupBoxVersions);
            this.panelVersionsWrapper.Dock = DockStyle.Fill;
            this.panelVersionsWrapper.Location = new Point(0, 32);
            this.panelVersionsWrapper.Name = "panelVersionsWrapper";
            this.panelVersionsWrapper.Padding = new Padding(2, 4, 2, 8);
            this.panelVersionsWrapper.Size = new Size(282, 290);
            this.panelVersionsWrapper.TabIndex = 2;
            // 
            // groupBoxVersions
            // 
            this.groupBoxVersions.Controls.Add(this.panelVersions);
            this.groupBoxVersions.Dock = DockStyle.Fill;
            this.groupBoxVersions.Location = new Point(2, 4);
            this.groupBoxVersions.Name = "groupBoxVersions";
            this.groupBoxVersions.Padding = new Padding(6, 8, 6, 6);
            this.groupBoxVersions.Size = new Size(278, 278);
            this.groupBoxVersions.TabIndex = 0;
            this.groupBoxVersions.TabStop = false;
            this.groupBoxVersions.Text = "Select 3ds Max version(s) to install for:";
            // 
            // panelVersions
            // 
            this.panelVersions.AutoScroll = true;
            this.panelVersions.BorderStyle = BorderStyle.FixedSingle;
            this.panelVersions.Dock = DockStyle.Fill;
            this.panelVersions.Location = new Point(6, 21);
            this.panelVersions.Name = "panelVersions";
            this.panelVersions.Size = new Size(266, 251);
            this.panelVersions.TabIndex = 0;
            // 
            // labelTitle
            // 
            this.labelTitle.Dock = DockStyle.Top;
            this.labelTitle.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.labelTitle.Location = new Point(0, 0);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(282, 32);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Select 3ds Max Version";
            this.labelTitle.TextAlign = ContentAlignment.MiddleCenter;
            this.labelTitle.UseMnemonic = false;
            // 
            // panelSetup
            // 
            this.panelSetup.Controls.Add(this.buttonCancel);
            this.panelSetup.Controls.Add(this.buttonNext);
            this.panelSetup.Dock = DockStyle.Bottom;
            this.panelSetup.Location = new Point(0, 322);
            this.panelSetup.Name = "panelSetup";
            this.panelSetup.Size = new Size(282, 48);
            this.panelSetup.TabIndex = 3;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new Point(142, 7);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(124, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonNext
            // 
            this.buttonNext.Enabled = false;
            this.buttonNext.FlatAppearance.BorderColor = Color.DeepSkyBlue;
            this.buttonNext.Location = new Point(14, 7);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new Size(124, 23);
            this.buttonNext.TabIndex = 1;
            this.buttonNext.Text = "Next >";
            this.buttonNext.UseVisualStyleBackColor = true;
            this.buttonNext.Click += new EventHandler(this.buttonNext_Click);
            // 
            // panelImageHolder
            // 
            this.panelImageHolder.Controls.Add(this.linkLabelImage);
            this.panelImageHolder.Controls.Add(this.pictureBox1);
            this.panelImageHolder.Dock = DockStyle.Left;
            this.panelImageHolder.Location = new Point(0, 0);
            this.panelImageHolder.Name = "panelImageHolder";
            this.panelImageHolder.Padding = new Padding(0, 10, 0, 18);
            this.panelImageHolder.Size = new Size(300, 370);
            this.panelImageHolder.TabIndex = 12;
            // 
            // linkLabelImage
            // 
            this.linkLabelImage.AutoSize = true;
            this.linkLabelImage.BackColor = Color.Transparent;
            this.linkLabelImage.Dock = DockStyle.Bottom;
            this.linkLabelImage.ForeColor = Color.Gray;
            this.linkLabelImage.LinkBehavior = LinkBehavior.NeverUnderline;
            this.linkLabelImage.LinkColor = Color.Silver;
            this.linkLabelImage.Location = new Point(0, 339);
            this.linkLabelImage.Name = "linkLabelImage";
            this.linkLabelImage.Size = new Size(125, 13);
            this.linkLabelImage.TabIndex = 1;
            this.linkLabelImage.TabStop = true;
            this.linkLabelImage.Text = "image by artwork.example";
            this.linkLabelImage.LinkClicked += new LinkLabelLinkClickedEventHandler(this.label_LinkClicked);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = DockStyle.Fill;
            this.pictureBox1.Location = new Point(0, 10);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(300, 342);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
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
            this.linkLabelEmail.Text = "e-mail: support@installer.example";
            this.linkLabelEmail.TextAlign = ContentAlignment.MiddleCenter;
            this.linkLabelEmail.Visible = false;
            // 
            // PageSelectMaxVersion
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(77, 77, 77);
            this.Controls.Add(this.panelBack);
            this.Controls.Add(this.panelEmailPanel);
            this.ForeColor = SystemColors.ControlLight;
            this.Name = "PageSelectMaxVersion";
            this.Padding = new Padding(4);
            this.Size = new Size(590, 403);
            this.panelBack.ResumeLayout(false);
            this.panelMain.ResumeLayout(false);
            this.panelVersionsWrapper.ResumeLayout(false);
            this.groupBoxVersions.ResumeLayout(false);
            this.panelSetup.ResumeLayout(false);
            this.panelImageHolder.ResumeLayout(false);
            this.panelImageHolder.PerformLayout();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelEmailPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Carries a list of selected install records, storing the reference passed in.
    /// </summary>
    public class MaxVersionSelectedEventArgs : EventArgs
    {
        public List<MaxVersionDetector.MaxInstall> Selected { get; }

        public MaxVersionSelectedEventArgs(List<MaxVersionDetector.MaxInstall> selected)
        {
            Selected = selected;
        }
    }
}
