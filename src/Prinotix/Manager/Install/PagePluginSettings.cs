/*
 * Implements a wizard page where the user can override plugin options before installation.
 * ShowPage localizes the text and picks which options are visible from FormWizard.Settings.Plugin.
 * In beta or silent mode it also moves on by itself. Next copies the checkbox states into the
 * shared FormWizard.Settings. Next, Cancel and Back each raise ButtonPress with an ActionType for
 * the host wizard to handle.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Prinotix.Manager.Install.Localization;

namespace Prinotix.Manager.Install
{
    using Prinotix.Manager.Install.Localization;
    public partial class PagePluginSettings : UserControl, WizardPage
    {
        public PagePluginSettings()
        {
            InitializeComponent();
            
            if (DesignMode) return;
            
            // Set up the image label
            linkLabelImage.Parent = pictureBox1;
            linkLabelImage.BackColor = Color.Transparent;
        }

        public void ShowPage()
        {
            // Apply localization
            ApplyLocalization();
            
            // Update background image
            FormWizard.UpdateBackgroundImage(pictureBox1, linkLabelImage);
            
            // Set email link
            linkLabelEmail.Tag = "mailto:support@vendor.example?subject=" + FormWizard.Settings.PluginName;
            
            // Show supported 3ds Max versions
            if (FormWizard.Settings.MaxVersions != null && FormWizard.Settings.MaxVersions.Length > 0)
            {
                // Versions are joined with commas, for example 2021, 2022 and 2023 give "2021,
                // 2022, 2023". With null or empty versions the label keeps whatever text it
                // already had.
                labelInfo.Text = "3ds Max: " + string.Join(", ", FormWizard.Settings.MaxVersions.Select(y => y.ToString()));
            }

            // Configure visibility of plugin-specific options
            bool isPM = FormWizard.Settings.Plugin == Product.Plugin.ProjectManager_4 || 
                        FormWizard.Settings.Plugin == Product.Plugin.ProjectManager_3 || 
                        FormWizard.Settings.Plugin == Product.Plugin.ModelsManager_2 || 
                        FormWizard.Settings.Plugin == Product.Plugin.MaterialsManager_2;
                        
            // Only the four manager plugins in isPM get the delete-key option and the relink
            // panel; for any other plugin both stay hidden.
            chkUseDeleteKey.Visible = isPM;
            panelAutoRelink.Visible = isPM;
            
            // Show relevant auto-relink options based on plugin type
            if (FormWizard.Settings.Plugin == Product.Plugin.ProjectManager_3 || 
                FormWizard.Settings.Plugin == Product.Plugin.ProjectManager_4)
            {
                chkAutoRelinkModels.Visible = chkAutoRelinkMaterials.Visible = true;
            }
            else if (FormWizard.Settings.Plugin == Product.Plugin.ModelsManager_2)
            {
                chkAutoRelinkModels.Visible = true;
                chkAutoRelinkMaterials.Visible = false;
            }
            else if (FormWizard.Settings.Plugin == Product.Plugin.MaterialsManager_2)
            {
                chkAutoRelinkModels.Visible = false;
                chkAutoRelinkMaterials.Visible = true;
            }
            else
            {
                chkAutoRelinkModels.Visible = false;
                chkAutoRelinkMaterials.Visible = false;
            }

            // If in beta or silent mode, automatically proceed
            if (FormWizard.Settings.IsBeta || FormWizard.Settings.SilentMode)
            {
                // Pending window messages are processed first, then Next is run directly, so the
                // current checkbox states are saved without user input.
                Application.DoEvents();
                buttonNext_Click(buttonNext, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Applies localization to the page controls
        /// </summary>
        private void ApplyLocalization()
        {
            labelInstalling.Text = string.Format(Strings.Plugin_Installing, FormWizard.Settings.PluginName);
            checkBoxOverrideSettings.Text = Strings.Plugin_Override;
            chkInstall_menu.Text = Strings.Plugin_InstallMenu;
            chkUseDeleteKey.Text = Strings.Plugin_UseDeleteKey;
            chkAutoRelinkModels.Text = Strings.Plugin_AutoRelinkModels;
            chkAutoRelinkMaterials.Text = Strings.Plugin_AutoRelinkMaterials;
            toolTipAdvanced1.SetToolTip(labelAutoRelinkHelp, Strings.Plugin_AutoRelinkTip);
            chkCheckUpdates.Text = Strings.Plugin_CheckUpdates;
            buttonNext.Text = Strings.Common_Next;
            buttonCancel.Text = Strings.Common_Cancel;
            buttonBack.Text = Strings.Common_Back;
        }

        public event Action<ActionType> ButtonPress;

        private void buttonNext_Click(object sender, EventArgs e)
        {
            // OverrideSettings is always recorded. The individual values are copied only when
            // override is checked; otherwise the settings keep their earlier values. Checkboxes
            // hidden for this plugin are still copied, with their designer default of checked.
            FormWizard.Settings.OverrideSettings = checkBoxOverrideSettings.Checked;

            if (checkBoxOverrideSettings.Checked)
            {
                FormWizard.Settings.UseDeleteKey = chkUseDeleteKey.Checked;
                FormWizard.Settings.MergeRelinkModels = chkAutoRelinkModels.Checked;
                FormWizard.Settings.MergeRelinkMaterials = chkAutoRelinkMaterials.Checked;
                FormWizard.Settings.AutoCheckUpdates = chkCheckUpdates.Checked;
            }

            // With no subscribers the null-conditional call does nothing.
            ButtonPress?.Invoke(ActionType.Next);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            ButtonPress?.Invoke(ActionType.Cancel);
        }

        private void label_LinkClicked(object sender, EventArgs e)
        {
            // Only a control whose Tag is not null opens anything; the Tag text is passed to
            // Settings.Start.
            if (sender is Control control && control.Tag != null)
            {
                Settings.Start(control.Tag.ToString());
            }
        }

        private void buttonBack_Click(object sender, EventArgs e)
        {
            ButtonPress?.Invoke(ActionType.Back);
        }

        private void checkBoxOverrideSettings_CheckedChanged(object sender, EventArgs e)
        {
            // The group starts disabled in the designer, so its options become editable only while
            // override is checked.
            groupBoxOverrideSettings.Enabled = checkBoxOverrideSettings.Checked;
        }

        public Prinotix.Forms.Button DefaultButton => buttonNext;
    }
}
