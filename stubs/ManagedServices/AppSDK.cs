// Stand-in for 3ds Max's ManagedServices assembly: AppSDK and PathSDK. The host's window is the
// first window this process opened; its folders come from the settings (Autodesk.Max
// HostSettings), each a folder on this machine.
using System;
using System.Windows.Forms;
using Autodesk.Max;

namespace ManagedServices
{
    public static class AppSDK
    {
        public enum MaxCustomCursors
        {
            DropNot,
            DropOk,
        }

        public static IntPtr GetMaxHWND()
        {
            return Application.OpenForms.Count > 0 ? Application.OpenForms[0].Handle : IntPtr.Zero;
        }

        /// <summary>The stand-in's scene has no selection lock.</summary>
        public static bool IsSelectionLocked()
        {
            return false;
        }

        public static IntPtr GetMaxCustomCursor(MaxCustomCursors cursor)
        {
            return cursor == MaxCustomCursors.DropOk ? Cursors.Default.Handle : Cursors.No.Handle;
        }
    }

    public static class PathSDK
    {
        public enum DirectoryID
        {
            MaxSystemStartUp,
            MaxUserStartUp,
            MaxSystemScripts,
            MaxUserScripts,
            MaxUserMacroScripts,
        }

        public static string GetDirectoryPath(DirectoryID id)
        {
            return HostSettings.GetFolder(id.ToString());
        }
    }

    /// <summary>Docks a form in the host's frame; here the form stays a window of its own.</summary>
    public class WinFormDockingFrame
    {
        public WinFormDockingFrame(Form form)
        {
            Form = form;
        }

        public Form Form { get; }
    }
}
