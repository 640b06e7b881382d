using System;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A flat numeric up-down box. Once bound to its parent (BindToTarget) it takes the parent's
    /// colours, the edit field in the text box shade, and follows when they change.
    /// </summary>
    public class FlatNumericUpDown : NumericUpDown
    {
        private Control _target;

        public FlatNumericUpDown()
        {
            BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>
        /// Binds the control's colours to its parent, now and whenever the parent changes.
        /// </summary>
        public void BindToTarget()
        {
            ParentChanged -= Target_Changed;
            ParentChanged += Target_Changed;
            Attach(Parent);
        }

        private void Attach(Control target)
        {
            if (_target != null)
            {
                _target.BackColorChanged -= Target_Changed;
                _target.ForeColorChanged -= Target_Changed;
            }
            _target = target;
            if (_target == null)
                return;
            _target.BackColorChanged += Target_Changed;
            _target.ForeColorChanged += Target_Changed;
            ApplyColors();
        }

        private void Target_Changed(object sender, EventArgs e)
        {
            if (_target != Parent)
                Attach(Parent);
            else
                ApplyColors();
        }

        private void ApplyColors()
        {
            BackColor = ColorTheme.GetTextBoxColor(_target.BackColor);
            ForeColor = _target.ForeColor;
        }
    }
}
