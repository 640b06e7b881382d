/*
 * A prompt offering the full version when a locked demo asset is opened. The constructor builds
 * the layout, gives the footnote an italic copy of the form font, fills in localized text and
 * applies the colour theme. Both buttons go through CloseWithAnswer, which records the choice in
 * GetFullVersionRequested and sets DialogResult before closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Forms {
    using Prinotix.Manager.Localization.Properties;
    public sealed partial class DemoOfferForm : MetroForm {
        private Font _footnoteFont;

        public DemoOfferForm() {
            InitializeComponent();
            // The italic font belongs to the form and is released in Dispose.
            _footnoteFont = new Font(Font.FontFamily, Font.Size, FontStyle.Italic);
            linkFootnote.Font = _footnoteFont;
            ApplyLocalization();
            UseDarkTheme = ColorTheme.UseDarkTheme;
            ColorTheme.SetColor(this, false);
        }

        public bool GetFullVersionRequested { get; private set; }

        private void ApplyLocalization() {
            Text = Resources.DemoOffer_Title;
            labelBody.Text = Resources.DemoOffer_Body;
            buttonGetFullVersion.Text = Resources.DemoOffer_GetFullVersion;
            buttonNotNow.Text = Resources.DemoOffer_NotNow;

            const string url = "https://vendor-site.example/discounts/free-additional-license-of-asset-manager/";
            string footnote = Resources.DemoOffer_Footnote;
            string link = Resources.DemoOffer_SeeConditions;
            linkFootnote.Text = footnote + " " + link;
            linkFootnote.Links.Clear();
            // Only the text after the footnote and its separating space is clickable. For example,
            // a 20-character footnote and a 15-character link give a span starting at 21 with
            // length 15.
            linkFootnote.Links.Add(footnote.Length + 1, link.Length, url);
        }

        private void buttonGetFullVersion_Click(object sender, EventArgs e) {
            CloseWithAnswer(getFullVersion: true);
        }

        private void buttonNotNow_Click(object sender, EventArgs e) {
            CloseWithAnswer(getFullVersion: false);
        }

        /// <summary>
        /// Closing through the title bar skips this method, so GetFullVersionRequested stays false.
        /// Escape triggers the CancelButton, which leads here with false.
        /// </summary>
        private void CloseWithAnswer(bool getFullVersion) {
            GetFullVersionRequested = getFullVersion;
            DialogResult = getFullVersion ? DialogResult.OK : DialogResult.Cancel;
            Close();
        }

        private void linkFootnote_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // If the clicked link carries no string data, the same fixed address as the footnote
            // link is opened.
            Helpers.OpenUrl(e.Link.LinkData as string ?? "https://vendor-site.example/discounts/free-additional-license-of-asset-manager/");
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);

            if(disposing) {
                _footnoteFont?.Dispose();
            }
        }
    }
}
