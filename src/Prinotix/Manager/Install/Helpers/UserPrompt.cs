using System.Windows.Forms;

namespace Prinotix.Manager.Install.Helpers
{
    /// <summary>
    /// A message for the user, always logged. A silent installation asks nothing and takes the
    /// given answer.
    /// </summary>
    internal static class UserPrompt
    {
        public static DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon, DialogResult silentResult, Logger.MessageType type)
        {
            Logger.Write(caption + ": " + message, type);

            if (FormWizard.Settings?.SilentMode == true)
            {
                return silentResult;
            }

            return MessageBox.Show(owner, message, caption, buttons, icon);
        }
    }
}
