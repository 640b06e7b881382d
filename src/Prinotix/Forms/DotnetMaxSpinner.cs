using System;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A number box with up and down arrows in the look of 3ds Max's spinners; its value can stand for
    /// a length in the scene's units (<see cref="UseWorldUnits"/>), which a derived spinner formats.
    /// </summary>
    public class DotnetMaxSpinner : NumericUpDown
    {
        private bool _useWorldUnits;

        public DotnetMaxSpinner()
        {
            Minimum = -1000000;
            Maximum = 1000000;
        }

        /// <summary>Raised when <see cref="UseWorldUnits"/> changes.</summary>
        public event EventHandler UseWorldUnitsValueChanged;

        /// <summary>Whether the value is a length in the scene's units.</summary>
        public bool UseWorldUnits
        {
            get => _useWorldUnits;
            set
            {
                if (_useWorldUnits == value) return;
                _useWorldUnits = value;
                UseWorldUnitsValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The value as a float.</summary>
        public float FloatValue => (float)Value;

        /// <summary>The box the value is typed in.</summary>
        public TextBox TextBoxEdit => Controls.OfType<TextBox>().First();
    }
}
