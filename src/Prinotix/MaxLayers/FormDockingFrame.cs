/*
 * Passes a Windows Forms form to the base docking frame and adds an enumeration of dock states.
 */
using System.Windows.Forms;
using ManagedServices;

namespace Prinotix.MaxLayers
{
    public sealed class FormDockingFrame : WinFormDockingFrame
    {
        public enum FormDockState
        {
            Disabled = -1,
            Float = -1,
            /// <summary>
            /// Left, Right, Top and Bottom each take a distinct power of two.
            /// </summary>
            Left = 1,
            Right = 2,
            Top = 4,
            Bottom = 8,
        }

        public FormDockingFrame(Form form) : base(form)
        {
        }
    }
}
