/*
 * A dialog that asks whether to replace all instanced objects or only the selected ones, and
 * offers three merge options that are loaded from and written back to the MergeOptions of the
 * configuration passed in. The constructor builds the controls, loads the saved check states,
 * themes the form and applies localized text. A caller may then call SetTargetName to put a
 * specific name in the question. A click on any button records that button and closes the form,
 * and OnClosing copies the check states into the public properties and the settings. The caller
 * learns the choice from the clicked button's DialogResult: OK for all, No for selection only,
 * Cancel otherwise.
 */
using Prinotix.Manager.Localization.Properties;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.VisualStyles;
using Label = Prinotix.Forms.Label;
using GroupBox = Prinotix.Forms.GroupBox;
using Button = Prinotix.Forms.Button;
using CheckBox = Prinotix.Forms.CheckBox;
using Prinotix.Forms;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;
    public class ReplaceForm : MetroForm
    {
        /// <summary>
        /// Stays null until a button's Click handler runs, which is how OnClosing tells a button
        /// close from any other close.
        /// </summary>
        private System.Windows.Forms.Button clickedButton;
        /// <summary>
        /// Its MergeOptions supply the initial check states and receive the values written in
        /// OnClosing.
        /// </summary>
        private readonly Manager.Configuration _settings;

        public ReplaceForm(Manager.Configuration settings)
        {
            // Must run first, because every following line uses controls that it creates.
            InitializeComponent();
            ShowIcon = false;
            _settings = settings;
            keepSelection.Checked = _settings.MergeOptions.KeepSelection;
            resetPivotReplace.Checked = _settings.MergeOptions.ResetPivotReplace;
            keepHierarchy.Checked = _settings.MergeOptions.KeepHierarchy;
            // Keep Hierarchy starts disabled whenever Keep Selection is on, matching the rule the
            // CheckedChanged handler applies later.
            keepHierarchy.Enabled = !keepSelection.Checked;
            ColorTheme.SetColor(this, false);
            // The handler is attached after the saved values are loaded, so setting Checked above
            // does not raise it.
            keepSelection.CheckedChanged += KeepSelection_CheckedChanged;
            // Runs last and overwrites the English designer texts and the Keep Hierarchy tooltip
            // with resource strings.
            ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            Text = Resources.ReplaceForm_Title;
            label1.Text = Resources.ReplaceForm_Question;
            buttonReplaceAll.Text = Resources.ReplaceForm_AllInstanced;
            buttonReplaceSelection.Text = Resources.ReplaceForm_SelectionOnly;
            buttonCancel.Text = Resources.Common_Cancel;
            keepSelection.Text = Resources.ReplaceForm_KeepSelection;
            resetPivotReplace.Text = Resources.ReplaceForm_ResetPivot;
            keepHierarchy.Text = Resources.ReplaceForm_KeepHierarchy;
            toolTipAdvanced1.SetToolTip(keepHierarchy, Resources.ReplaceForm_KeepHierarchyTooltip);
        }

        /// <summary>
        /// These three values are set only in OnClosing after a button click, so they stay false if
        /// the form closes any other way.
        /// </summary>
        public bool KeepSelection { get; private set; }
        public bool KeepHierarchy { get; private set; }
        public bool ResetPivotReplace { get; private set; }

        /// <summary>
        /// Overrides texts set by ApplyLocalization, so it only has an effect when called after
        /// construction. The button allows 18 characters, so a 25-character name becomes its first
        /// 17 characters plus "…".
        /// </summary>
        public void SetTargetName(string targetName)
        {
            // A null, empty or whitespace name leaves the generic question and button text in
            // place.
            if (string.IsNullOrWhiteSpace(targetName)) return;

            label1.Text = string.Format(Resources.ReplaceForm_QuestionTargetFormat, Shorten(targetName, 40));
            buttonReplaceSelection.Text = string.Format(Resources.ReplaceForm_OnlyTargetFormat, Shorten(targetName, 18));
            // The tooltip shows the full name, since the button text may be cut to 18 characters.
            toolTipAdvanced1.SetToolTip(buttonReplaceSelection, targetName);
        }

        private static string Shorten(string text, int maxLength)
        {
            // The ellipsis takes one of the allowed characters, so the result is exactly maxLength
            // long: a 50-character name with a limit of 40 becomes 39 characters plus "…".
            return text.Length <= maxLength ? text : text.Substring(0, maxLength - 1) + "…";
        }

        /// <summary>
        /// Only the enabled state changes and the check mark is left alone, so a ticked Keep
        /// Hierarchy shows ticked again once Keep Selection is cleared.
        /// </summary>
        private void KeepSelection_CheckedChanged(object sender, EventArgs e)
        {
            keepHierarchy.Enabled = !keepSelection.Checked;
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            // Options are read and saved for every button, including Cancel, but not when the
            // dialog closes without a button click, for example via the title bar close box.
            if (clickedButton != null)
            {
                KeepSelection = keepSelection.Checked;
                ResetPivotReplace = resetPivotReplace.Checked;
                // Keep Hierarchy only counts while it is enabled, that is while Keep Selection is
                // off; a ticked but greyed-out box yields false.
                KeepHierarchy = keepHierarchy.Checked && keepHierarchy.Enabled;
                _settings.MergeOptions.KeepSelection = KeepSelection;
                _settings.MergeOptions.ResetPivotReplace = ResetPivotReplace;
                // Persists the raw check state, not the effective value, so a ticked but disabled
                // Keep Hierarchy is remembered for the next time Keep Selection is cleared.
                _settings.MergeOptions.KeepHierarchy = keepHierarchy.Checked;
            }
            // Runs after the values are stored, so Closing event handlers can already read the
            // properties.
            base.OnClosing(e);
        }


        private void button_Click(object sender, EventArgs e)
        {
            // Any of the three buttons marks the dialog as answered; which one was clicked is
            // reported through its DialogResult.
            clickedButton = (System.Windows.Forms.Button)sender;
            // Closing with clickedButton set lets OnClosing store the options.
            Close();
        }

        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Button buttonReplaceAll;
        private Button buttonReplaceSelection;
        private Button buttonCancel;
        private GroupBox groupBox1;
        private CheckBox keepSelection;
        private CheckBox resetPivotReplace;
        private CheckBox keepHierarchy;
        private ToolTipAdvanced toolTipAdvanced1;

        /// <summary>
        /// Disposing the container also releases the tooltip component that was created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// CancelButton maps Escape to buttonCancel, which runs button_Click like a mouse click, so
        /// options are saved on Escape too.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            label1 = new Prinotix.Forms.Label();
            buttonReplaceAll = new Prinotix.Forms.Button();
            buttonReplaceSelection = new Prinotix.Forms.Button();
            buttonCancel = new Prinotix.Forms.Button();
            groupBox1 = new Prinotix.Forms.GroupBox();
            keepSelection = new Prinotix.Forms.CheckBox();
            resetPivotReplace = new Prinotix.Forms.CheckBox();
            keepHierarchy = new Prinotix.Forms.CheckBox();
            toolTipAdvanced1 = new ToolTipAdvanced(components);
            SuspendLayout();
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(6, 35);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(273, 13);
            label1.TabIndex = 0;
            label1.Text = "Replace all instanced objects, or just the selected ones?";
            // 
            // buttonReplaceAll
            // 
            buttonReplaceAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            buttonReplaceAll.DialogResult = DialogResult.OK;
            buttonReplaceAll.Location = new System.Drawing.Point(4, 57);
            buttonReplaceAll.Name = "buttonReplaceAll";
            buttonReplaceAll.Size = new System.Drawing.Size(109, 23);
            buttonReplaceAll.TabIndex = 1;
            buttonReplaceAll.Text = "All instanced";
            buttonReplaceAll.Click += button_Click;
            // 
            // buttonReplaceSelection
            // 
            buttonReplaceSelection.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            buttonReplaceSelection.DialogResult = DialogResult.No;
            buttonReplaceSelection.Location = new System.Drawing.Point(113, 57);
            buttonReplaceSelection.Name = "buttonReplaceSelection";
            buttonReplaceSelection.Size = new System.Drawing.Size(109, 23);
            buttonReplaceSelection.TabIndex = 2;
            buttonReplaceSelection.Text = "Selection only";
            buttonReplaceSelection.Click += button_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(222, 57);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(109, 23);
            buttonCancel.TabIndex = 3;
            buttonCancel.Text = "Cancel";
            buttonCancel.Click += button_Click;
            // 
            // groupBox1
            // 
            groupBox1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            groupBox1.Location = new System.Drawing.Point(-24, 87);
            groupBox1.MaximumSize = new System.Drawing.Size(0, 1);
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new Padding(0);
            groupBox1.Size = new System.Drawing.Size(0, 1);
            groupBox1.TabIndex = 4;
            groupBox1.TabStop = false;
            // 
            // keepSelection
            // 
            keepSelection.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            keepSelection.AutoSize = true;
            keepSelection.Location = new System.Drawing.Point(10, 94);
            keepSelection.Name = "keepSelection";
            keepSelection.Size = new System.Drawing.Size(96, 18);
            keepSelection.TabIndex = 5;
            keepSelection.Text = "Keep Selection";
            // 
            // resetPivotReplace
            // 
            resetPivotReplace.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            resetPivotReplace.AutoSize = true;
            resetPivotReplace.Location = new System.Drawing.Point(124, 94);
            resetPivotReplace.Name = "resetPivotReplace";
            resetPivotReplace.Size = new System.Drawing.Size(78, 18);
            resetPivotReplace.TabIndex = 6;
            resetPivotReplace.Text = "Reset Pivot";
            // 
            // keepHierarchy
            // 
            keepHierarchy.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            keepHierarchy.AutoSize = true;
            keepHierarchy.Location = new System.Drawing.Point(223, 94);
            keepHierarchy.Name = "keepHierarchy";
            keepHierarchy.Size = new System.Drawing.Size(113, 18);
            keepHierarchy.TabIndex = 7;
            keepHierarchy.Text = "Keep Hierarchy ?  ";
            toolTipAdvanced1.SetToolTip(keepHierarchy, "Keep Hierarchy, if possible\n(Old and new object must have the same superclass)");
            // 
            // toolTipAdvanced1
            // 
            toolTipAdvanced1.UserDraw = false;
            // 
            // ReplaceForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(336, 115);
            Controls.Add(keepHierarchy);
            Controls.Add(resetPivotReplace);
            Controls.Add(keepSelection);
            Controls.Add(buttonCancel);
            Controls.Add(buttonReplaceSelection);
            Controls.Add(buttonReplaceAll);
            Controls.Add(label1);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ReplaceForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Replace Object";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
