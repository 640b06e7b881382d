using System;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// The spinner of the merge panels' texture sizes: an up-down box whose value may be shown in the
    /// host's world units (the derived spinner formats and decodes its text box through MAXScript then).
    /// </summary>
    public class DotnetMaxSpinner : NumericUpDown
    {
        private bool _useWorldUnits;

        public DotnetMaxSpinner()
        {
            Maximum = decimal.MaxValue;
        }

        public event EventHandler UseWorldUnitsValueChanged;

        public bool UseWorldUnits
        {
            get => _useWorldUnits;
            set
            {
                if (_useWorldUnits == value) { return; }
                _useWorldUnits = value;
                UseWorldUnitsValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public float FloatValue => Convert.ToSingle(Value);

        /// <summary>The box's own text box.</summary>
        public TextBox TextBoxEdit => Controls.OfType<TextBox>().First();
    }
}
