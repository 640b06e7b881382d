/*
 * Dialog that collects a cache-clearing choice, which the caller reads through Days and
 * RemoveMissing after it closes. Clear and Remove Missing both return DialogResult.OK, so
 * RemoveMissing is what tells them apart.
 */
using System;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;
    public partial class ClearDatabaseCache : MetroForm
    {
        public ClearDatabaseCache()
        {
            InitializeComponent();

            ColorTheme.SetColor(this, false);

            Text = Resources.ClearDbCache_Title;

            label1.Text = Resources.ClearDbCache_Days;
            label2.Text = Resources.ClearDbCache_OlderThanLabel;
            buttonClearNow.Text = Resources.Preferences_Clear;
            buttonCancel.Text = Resources.Common_Cancel;
            buttonRemoveMissing.Text = Resources.ClearDbCache_RemoveMissing;
        }

        public int Days
        {
            // The designer limits this value to 0 to 10000 and starts it at 30. The label
            // describes 0 as clearing the entire cache.
            get { return (int)flatNumericUpDownDays.Value; }
        }

        public bool RemoveMissing
        {
            get;
            private set;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonClearNow_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonRemoveMissing_Click(object sender, EventArgs e)
        {
            // This is set before Close, so the caller sees true once ShowDialog returns OK.
            RemoveMissing = true;
            Close();
        }
    }
}
