using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Forms
{
    /// <summary>
    /// A borderless rich text box in the theme's text box colours.
    /// </summary>
    public class WrapperRichTextBox : RichTextBox
    {
        public WrapperRichTextBox()
        {
            BorderStyle = BorderStyle.None;
            BackColor = ColorTheme.GetTextBoxColor(ColorTheme.BackColor);
            ForeColor = ColorTheme.ForeColor;
        }
    }
}
