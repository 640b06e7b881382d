using System.Windows.Forms;

namespace Prinotix.Forms.Extensions
{
    // The asset browser's status panel asks whether a control's redraw is paused before it resumes it.
    public static partial class ControlExtensions
    {
        /// <summary>Whether <see cref="SuspendDrawing"/> paused the control's redraw and nothing resumed it yet.</summary>
        public static bool IsDrawingSuspended(this Control control) => control != null && _suspended.Contains(control);
    }
}
