using System;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A menu item that behaves as a radio button: checking it unchecks the radio items beside it.
    /// </summary>
    public class RadioToolStripMenuItem : ToolStripMenuItem
    {
        public RadioToolStripMenuItem()
        {
            CheckOnClick = true;
        }

        public RadioToolStripMenuItem(string text) : base(text)
        {
            CheckOnClick = true;
        }

        protected override void OnClick(EventArgs e)
        {
            // A checked radio item stays checked when clicked again.
            if (Checked)
            {
                CheckOnClick = false;
                base.OnClick(e);
                CheckOnClick = true;
                return;
            }
            base.OnClick(e);
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            if (!Checked || Owner == null)
                return;
            foreach (ToolStripItem item in Owner.Items)
            {
                if (item != this && item is RadioToolStripMenuItem radio && radio.Checked)
                    radio.Checked = false;
            }
        }
    }
}
