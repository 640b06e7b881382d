using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Forms.VisualStyles
{
    /// <summary>
    /// Shows a dialog modally over its owner, with the owner dimmed by a translucent layer until
    /// the dialog closes.
    /// </summary>
    public static class BlurHelper
    {
        public static DialogResult ShowDialogWithBlur(this Form owner, Form dialog)
        {
            if (owner == null || !owner.Visible || owner.WindowState == FormWindowState.Minimized)
                return dialog.ShowDialog(owner);

            using var layer = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                Bounds = owner.Bounds,
                BackColor = Color.Black,
                Opacity = 0.4,
                Owner = owner,
            };
            layer.Show();
            try
            {
                return dialog.ShowDialog(owner);
            }
            finally
            {
                layer.Close();
            }
        }
    }
}
