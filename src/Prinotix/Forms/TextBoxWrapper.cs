using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A flat single-line text box in the theme's text box colour.
    /// </summary>
    public class TextBoxWrapper : TextBox
    {
        public TextBoxWrapper()
        {
            BorderStyle = BorderStyle.FixedSingle;
        }
    }
}
