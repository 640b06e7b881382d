/*
 * First page of the install wizard. The constructor fills the language list from
 * LocalizationManager.Supported. ShowPage selects the current language, writes the localized texts
 * and stores the link targets in control Tags. In beta or silent mode it then moves on as if Next
 * had been pressed. Choosing another language applies that culture and rewrites the texts. Next
 * and Cancel are reported to the host through ButtonPress.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Manager.Install.Localization;

namespace Prinotix.Manager.Install
{
    using Prinotix.Manager.Install.Localization;
    public partial class PageInstallStart : UserControl, WizardPage
    {
        /// <summary>
        /// False while SelectCurrentLanguage sets the index in code, so the change handler does not
        /// call LocalizationManager.Apply for that selection.
        /// </summary>
        private bool _languageComboInitialized;

        public PageInstallStart()
        {
            InitializeComponent();
            if (DesignMode) return;

            linkLabelImage.Font = new Font(linkLabelImage.Font.FontFamily, 7, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            // With the picture box as parent, the transparent background shows the image behind
            // the credit text.
            linkLabelImage.Parent = pictureBox1;
            linkLabelImage.BackColor = Color.Transparent;
            buttonBack.Hide();

            foreach (var language in LocalizationManager.Supported)
            {
                comboBoxLanguage.Items.Add(language);
            }
        }

        public Prinotix.Forms.Button DefaultButton
        {
            get
            {
                return buttonNext;
            }
        }

        public void ShowPage()
        {
            buttonBack.Hide();
            FormWizard.UpdateBackgroundImage(pictureBox1, linkLabelImage);
            SelectCurrentLanguage();
            ApplyLocalization();

            // label_LinkClicked reads these Tags, so they must be set before a click; the e-mail
            // subject is the plugin name.
            labelVisitSite.Tag = "https://3d-prinotix.com";
            linkLabelEmail.Tag = "mailto:support@3d-prinotix.com?subject=" + FormWizard.Settings.PluginName;
            // DoEvents handles pending window messages before the page raises ButtonPress with
            // Next on its own.
            if (FormWizard.Settings.IsBeta || FormWizard.Settings.SilentMode)
            {
                Application.DoEvents();
                buttonNext_Click(buttonNext, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Selects the item whose culture name equals the current culture. If none matches, it
        /// takes the first item; an empty list leaves nothing selected.
        /// </summary>
        private void SelectCurrentLanguage()
        {
            _languageComboInitialized = false;

            for (int i = 0; i < comboBoxLanguage.Items.Count; i++)
            {
                var language = comboBoxLanguage.Items[i] as LanguageOption;
                if (language != null && language.Culture.Name == LocalizationManager.Current.Name)
                {
                    comboBoxLanguage.SelectedIndex = i;
                    break;
                }
            }

            if (comboBoxLanguage.SelectedIndex < 0 && comboBoxLanguage.Items.Count > 0)
            {
                comboBoxLanguage.SelectedIndex = 0;
            }

            _languageComboInitialized = true;
        }

        private void comboBoxLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores changes made while SelectCurrentLanguage is running.
            if (!_languageComboInitialized)
            {
                return;
            }

            var language = comboBoxLanguage.SelectedItem as LanguageOption;
            // An item that is not a LanguageOption, or no selection, leaves the culture unchanged.
            if (language == null)
            {
                return;
            }

            LocalizationManager.Apply(language.Culture);
            ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            // The plugin name is put into the localized heading through string.Format.
            label1.Text = string.Format(Strings.Start_Installing, FormWizard.Settings.PluginName);
            label2.Text = Strings.Start_Thanks;
            labelLanguage.Text = Strings.Language_Label;
            buttonNext.Text = Strings.Common_Next;
            buttonCancel.Text = Strings.Common_Cancel;
            labelVisitSite.Text = Strings.Start_VisitSite;

            // The link area is found again each time because a translation can move the domain. In
            // "Please visit 3d-prinotix.com" it starts at 13 with length 14; if the domain is
            // missing, no part of the text is a link.
            int linkStart = labelVisitSite.Text.IndexOf("3d-prinotix.com", StringComparison.Ordinal);
            labelVisitSite.LinkArea = linkStart >= 0 ? new LinkArea(linkStart, "3d-prinotix.com".Length) : new LinkArea(0, 0);
        }

        private void checkBoxLicense_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            // With no subscriber, pressing the button does nothing.
            if (ButtonPress!= null)
                ButtonPress(ActionType.Next);
        }

        private void label_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The clicked control's Tag is turned into a string and passed to Settings.Start.
            Settings.Start(((Control)sender).Tag.ToString());
        }

        private void pictureBox2_Click(object sender, EventArgs e)
        {
            Settings.Start(labelVisitSite.Tag.ToString());
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (ButtonPress != null)
                ButtonPress(ActionType.Cancel);
        }

        /// <summary>
        /// Raised with Next or Cancel, for the wizard host to act on.
        /// </summary>
        public event Action<ActionType> ButtonPress;
    }
}
