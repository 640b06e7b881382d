/*
 * Shows a modal dialog where the user picks how database paths are converted: to local, to network
 * (optionally through mapped drives), or by a plain or regex find/replace mask. OK validates the
 * choice, stores it in DataBasePathsConvert and closes with DialogResult.OK. A failed check shows
 * an error and leaves the dialog open. The find and replace texts live in static properties that
 * the constructor reads back, so each new instance reopens with the last stored values. One shared
 * CheckedChanged handler enables the mask controls and the mapped-drive box only while their radio
 * is selected.
 */
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Forms.Preferences
{
    using Prinotix.Manager.Localization.Properties;
    public class ConvertDatabasePathsForm : Prinotix.Forms.MetroForm
    {
        private System.ComponentModel.IContainer components;
        private Prinotix.Forms.RadioButton radioButtonConvertNetwork;
        private Prinotix.Forms.RadioButton radioButtonConvertLocal;
        private Prinotix.Forms.RadioButton radioButtonConvertByMask;
        private Prinotix.Forms.TextBoxEx textboxFind;
        private Prinotix.Forms.TextBoxEx textboxReplace;
        private Prinotix.Forms.Label label1;
        private Prinotix.Forms.Label label2;
        private Prinotix.Forms.GroupBox groupBox1;
        private Panel panel2;
        private Prinotix.Forms.Button buttonCancel;
        private Prinotix.Forms.Button buttonApply;
        private Prinotix.Forms.GroupBox groupBoxMask;
        private Prinotix.Forms.CheckBox checkBoxMapped;
        private Prinotix.Forms.CheckBox checkBoxUseRegexMask;

        public ConvertDatabasePathsForm()
        {
            // Must come first, because every later step in the constructor reads or sets controls
            // that this call creates.
            this.InitializeComponent();
            this.ShowIcon = false;
            // Closing with the title-bar button leaves this Cancel, so callers can treat anything
            // but OK as "do nothing".
            this.DialogResult = DialogResult.Cancel;
            ColorTheme.SetColor(this, false);

            // The designer checks the network option before the CheckedChanged handler is
            // attached, so the handler never ran for it; this syncs the mapped-drive box by hand.
            this.checkBoxMapped.Enabled = this.radioButtonConvertNetwork.Checked;
            // Runs after InitializeComponent so the resource strings replace the English texts the
            // designer assigned.
            this.ApplyLocalization();

            // Restore previous find/replace values
            this.textboxFind.Text = Find ?? string.Empty;
            // Find and Replace stay null until some instance stores them, which is why both fall
            // back to an empty string.
            this.textboxReplace.Text = Replace ?? string.Empty;
        }

        private void ApplyLocalization()
        {
            this.Text = Resources.ConvertDbPaths_Title;
            this.radioButtonConvertNetwork.Text = Resources.ConvertDbPaths_ToNetwork;
            this.radioButtonConvertLocal.Text = Resources.ConvertDbPaths_ToLocal;
            this.radioButtonConvertByMask.Text = Resources.ConvertDbPaths_ByMask;
            this.label1.Text = Resources.BatchRelink_FindColon;
            this.label2.Text = Resources.BatchRelink_ReplaceColon;
            this.checkBoxMapped.Text = Resources.ConvertDbPaths_UseMappedDrives;
            this.groupBoxMask.Text = Resources.ConvertDbPaths_MaskColon;
            this.checkBoxUseRegexMask.Text = Resources.ConvertDbPaths_UseRegex;
            this.buttonCancel.Text = Resources.Common_Cancel;
            this.buttonApply.Text = Resources.Common_OK;
        }

        /// <summary>
        /// Static, so the last find and replace text carries over to every later instance for the
        /// life of the process.
        /// </summary>
        public static string Find { get; private set; }

        public static string Replace { get; private set; }

        /// <summary>
        /// Set only on the OK path, so callers should read it only after ShowDialog returns OK.
        /// After Cancel it keeps whatever value it already had.
        /// </summary>
        internal PreferencesForm.ConvertPaths DataBasePathsConvert { get; private set; }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            // Cancel (and Escape, through CancelButton) still remembers the typed text; closing
            // from the title bar does not.
            Find = this.textboxFind.Text;
            Replace = this.textboxReplace.Text;
            this.Close();
        }

        private void buttonApply_Click(object sender, System.EventArgs e)
        {
            // Network starts checked, but this guard still stops OK from closing the dialog
            // without a chosen mode.
            if (!this.radioButtonConvertByMask.Checked && !this.radioButtonConvertLocal.Checked && !this.radioButtonConvertNetwork.Checked)
            {
                MessageBox.Show(this, Resources.ConvertDbPaths_ChooseOptionMessage, Resources.ConvertDbPaths_ChooseOptionTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Only a plain mask is checked: the replacement must be a legal path and must differ
            // from the find text. Regex masks skip both checks.
            if (this.radioButtonConvertByMask.Checked && !this.checkBoxUseRegexMask.Checked)
            {
                // Example: find "X:\Old" with replace "X:\Old" fails the equality test and keeps
                // the dialog open. Two empty boxes fail the same way.
                string replaceFixed = this.textboxReplace.Text;
                // Equals is ordinal and case-sensitive, so find "C:\A" with replace "c:\a" passes.
                if (!AssetPath.IsLegalPath(replaceFixed) || this.textboxFind.Text.Equals(replaceFixed))
                {
                    MessageBox.Show(this, Resources.ConvertDbPaths_SpecifyPathsMessage, Resources.ConvertDbPaths_SpecifyPathsTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            // The guard above ensures one radio is checked, so exactly one branch assigns a mode.
            // Within the mask branch, the regex check overwrites the plain ByMask value.
            if (this.radioButtonConvertByMask.Checked)
            {
                this.DataBasePathsConvert = PreferencesForm.ConvertPaths.ByMask;
                if (this.checkBoxUseRegexMask.Checked)
                    this.DataBasePathsConvert = PreferencesForm.ConvertPaths.ByMaskRegex;
                // Only the mask modes store find and replace on OK.
                Find = this.textboxFind.Text;
                Replace = this.textboxReplace.Text;
            }
            else if (this.radioButtonConvertLocal.Checked)
            {
                this.DataBasePathsConvert = PreferencesForm.ConvertPaths.Local;
            }
            else
            {
                if (this.radioButtonConvertNetwork.Checked)
                {
                    if (this.checkBoxMapped.Checked)
                        this.DataBasePathsConvert = PreferencesForm.ConvertPaths.Mapped;
                    else
                        this.DataBasePathsConvert = PreferencesForm.ConvertPaths.Network;
                }
            }
            // buttonApply has DialogResult.None, so the dialog stays open when validation returns
            // early. Only this assignment makes ShowDialog return OK.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Shared by all three radios and raised for both the one unchecked and the one checked, so
        /// it runs twice per switch; it only copies state, so repeats are harmless.
        /// </summary>
        private void radioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            // checkBoxUseRegexMask sits in groupBox1, not in groupBoxMask, so disabling the mask
            // group does not reach it. The chained assignment enables or disables both controls
            // together.
            this.groupBoxMask.Enabled = this.checkBoxUseRegexMask.Enabled = this.radioButtonConvertByMask.Checked;
            this.checkBoxMapped.Enabled = this.radioButtonConvertNetwork.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // The null check lets Dispose run safely when no component container was ever created.
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docking follows reverse add order, so panel2, added last, claims the bottom strip first
        /// and groupBox1 fills what remains. The 356x284 client area minus 4 pixels of padding on
        /// each side leaves 348x276. Taking away panel2's 30 pixels gives groupBox1's 248x246 size.
        /// </summary>
        private void InitializeComponent()
        {
            this.radioButtonConvertNetwork = new Prinotix.Forms.RadioButton();
            this.radioButtonConvertLocal = new Prinotix.Forms.RadioButton();
            this.radioButtonConvertByMask = new Prinotix.Forms.RadioButton();
            this.textboxFind = new Prinotix.Forms.TextBoxEx();
            this.textboxReplace = new Prinotix.Forms.TextBoxEx();
            this.label1 = new Prinotix.Forms.Label();
            this.label2 = new Prinotix.Forms.Label();
            this.groupBox1 = new Prinotix.Forms.GroupBox();
            this.checkBoxUseRegexMask = new Prinotix.Forms.CheckBox();
            this.checkBoxMapped = new Prinotix.Forms.CheckBox();
            this.groupBoxMask = new Prinotix.Forms.GroupBox();
            this.panel2 = new Panel();
            this.buttonCancel = new Prinotix.Forms.Button();
            this.buttonApply = new Prinotix.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBoxMask.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Location = new Point(4, 4);
            this.HeaderPanel.Size = new Size(348, 0);
            // 
            // radioButtonConvertNetwork
            // 
            this.radioButtonConvertNetwork.AutoSize = true;
            this.radioButtonConvertNetwork.Checked = true;
            this.radioButtonConvertNetwork.FlatAppearance.BorderColor = Color.Gray;
            this.radioButtonConvertNetwork.Location = new Point(6, 40);
            this.radioButtonConvertNetwork.Name = "radioButtonConvertNetwork";
            this.radioButtonConvertNetwork.Size = new Size(149, 18);
            this.radioButtonConvertNetwork.TabIndex = 1;
            this.radioButtonConvertNetwork.TabStop = true;
            this.radioButtonConvertNetwork.Text = "Convert paths to Network";
            this.radioButtonConvertNetwork.UseVisualStyleBackColor = true;
            this.radioButtonConvertNetwork.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonConvertLocal
            // 
            this.radioButtonConvertLocal.AutoSize = true;
            this.radioButtonConvertLocal.FlatAppearance.BorderColor = Color.Gray;
            this.radioButtonConvertLocal.Location = new Point(6, 16);
            this.radioButtonConvertLocal.Name = "radioButtonConvertLocal";
            this.radioButtonConvertLocal.Size = new Size(134, 18);
            this.radioButtonConvertLocal.TabIndex = 2;
            this.radioButtonConvertLocal.Text = "Convert paths to Local";
            this.radioButtonConvertLocal.UseVisualStyleBackColor = true;
            this.radioButtonConvertLocal.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonConvertByMask
            // 
            this.radioButtonConvertByMask.AutoSize = true;
            this.radioButtonConvertByMask.FlatAppearance.BorderColor = Color.Gray;
            this.radioButtonConvertByMask.Location = new Point(6, 88);
            this.radioButtonConvertByMask.Name = "radioButtonConvertByMask";
            this.radioButtonConvertByMask.Size = new Size(137, 18);
            this.radioButtonConvertByMask.TabIndex = 3;
            this.radioButtonConvertByMask.Text = "Convert paths by Mask";
            this.radioButtonConvertByMask.UseVisualStyleBackColor = true;
            this.radioButtonConvertByMask.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // textboxFind
            // 
            this.textboxFind.Location = new Point(64, 21);
            this.textboxFind.Name = "textboxFind";
            this.textboxFind.Placeholder = "";
            this.textboxFind.Size = new Size(266, 20);
            this.textboxFind.TabIndex = 4;
            // 
            // textboxReplace
            // 
            this.textboxReplace.Location = new Point(64, 61);
            this.textboxReplace.Name = "textboxReplace";
            this.textboxReplace.Placeholder = "";
            this.textboxReplace.Size = new Size(266, 20);
            this.textboxReplace.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(8, 25);
            this.label1.Name = "label1";
            this.label1.Size = new Size(30, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Find:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(8, 65);
            this.label2.Name = "label2";
            this.label2.Size = new Size(50, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Replace:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxUseRegexMask);
            this.groupBox1.Controls.Add(this.checkBoxMapped);
            this.groupBox1.Controls.Add(this.groupBoxMask);
            this.groupBox1.Controls.Add(this.radioButtonConvertNetwork);
            this.groupBox1.Controls.Add(this.radioButtonConvertLocal);
            this.groupBox1.Controls.Add(this.radioButtonConvertByMask);
            this.groupBox1.Dock = DockStyle.Fill;
            this.groupBox1.Location = new Point(4, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new Padding(5);
            this.groupBox1.Size = new Size(348, 246);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            // 
            // checkBoxUseRegexMask
            // 
            this.checkBoxUseRegexMask.AutoSize = true;
            this.checkBoxUseRegexMask.Enabled = false;
            this.checkBoxUseRegexMask.Location = new Point(26, 112);
            this.checkBoxUseRegexMask.Name = "checkBoxUseRegexMask";
            this.checkBoxUseRegexMask.Size = new Size(76, 18);
            this.checkBoxUseRegexMask.TabIndex = 11;
            this.checkBoxUseRegexMask.Text = "Use Regex";
            this.checkBoxUseRegexMask.UseVisualStyleBackColor = true;
            // 
            // checkBoxMapped
            // 
            this.checkBoxMapped.AutoSize = true;
            this.checkBoxMapped.Checked = true;
            this.checkBoxMapped.CheckState = CheckState.Checked;
            this.checkBoxMapped.Enabled = false;
            this.checkBoxMapped.Location = new Point(26, 64);
            this.checkBoxMapped.Name = "checkBoxMapped";
            this.checkBoxMapped.Size = new Size(171, 18);
            this.checkBoxMapped.TabIndex = 10;
            this.checkBoxMapped.Text = "Use mapped drives if possible";
            this.checkBoxMapped.UseVisualStyleBackColor = true;
            // 
            // groupBoxMask
            // 
            this.groupBoxMask.Controls.Add(this.label2);
            this.groupBoxMask.Controls.Add(this.textboxReplace);
            this.groupBoxMask.Controls.Add(this.textboxFind);
            this.groupBoxMask.Controls.Add(this.label1);
            this.groupBoxMask.Dock = DockStyle.Bottom;
            this.groupBoxMask.Enabled = false;
            this.groupBoxMask.Location = new Point(5, 147);
            this.groupBoxMask.Name = "groupBoxMask";
            this.groupBoxMask.Padding = new Padding(5);
            this.groupBoxMask.Size = new Size(338, 94);
            this.groupBoxMask.TabIndex = 9;
            this.groupBoxMask.TabStop = false;
            this.groupBoxMask.Text = "Mask:";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.buttonCancel);
            this.panel2.Controls.Add(this.buttonApply);
            this.panel2.Dock = DockStyle.Bottom;
            this.panel2.Location = new Point(4, 250);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(348, 30);
            this.panel2.TabIndex = 10;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.FlatAppearance.BorderColor = Color.Gray;
            this.buttonCancel.Location = new Point(263, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(80, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonApply
            // 
            this.buttonApply.DialogResult = DialogResult.None;
            this.buttonApply.FlatAppearance.BorderColor = Color.Gray;
            this.buttonApply.Location = new Point(178, 3);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new Size(80, 23);
            this.buttonApply.TabIndex = 0;
            this.buttonApply.Text = "Ok";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // ConvertDatabasePathsForm
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(356, 284);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConvertDatabasePathsForm";
            this.Padding = new Padding(4);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Convert Paths in Database";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBoxMask.ResumeLayout(false);
            this.groupBoxMask.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
