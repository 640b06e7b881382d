using System;
using System.ComponentModel;

namespace Prinotix.Forms
{
    /// <summary>
    /// A combo box whose selection is read and set as ItemIndex and reported by IndexChanged.
    /// </summary>
    public class ComboBox : System.Windows.Forms.ComboBox
    {
        public event EventHandler IndexChanged;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ItemIndex
        {
            get => SelectedIndex;
            set => SelectedIndex = value;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            IndexChanged?.Invoke(this, e);
        }
    }
}
