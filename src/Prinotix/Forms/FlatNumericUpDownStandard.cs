using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// The flat numeric box in the standard theme colours: it keeps the system colours of an
    /// ordinary up-down box instead of taking its parent's.
    /// </summary>
    public class FlatNumericUpDownStandard : NumericUpDown
    {
        public FlatNumericUpDownStandard()
        {
            BorderStyle = BorderStyle.FixedSingle;
        }
    }
}
