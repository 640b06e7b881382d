using System;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A plain form that scales by its font: on the first handle creation its AutoScaleMode becomes
    /// Font (CustomMenuForm).
    /// </summary>
    public class WrapperForm : Form
    {
        private bool _fontApplied;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_fontApplied) return;
            if (AutoScaleMode != AutoScaleMode.Font) AutoScaleMode = AutoScaleMode.Font;
            _fontApplied = true;
        }
    }
}
