using System;
using System.Runtime.InteropServices;

namespace Prinotix.Forms
{
    /// <summary>
    /// Whether the system's autocomplete list of a text box is open (Enter then picks a suggestion instead
    /// of starting the search). Windows shows it as a top-level "Auto-Suggest Dropdown" window; where user32
    /// is missing no such list exists.
    /// </summary>
    public static class AutoCompleteWatcher
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        public static bool IsAutoCompleteOpen
        {
            get
            {
                try
                {
                    IntPtr window = FindWindow("Auto-Suggest Dropdown", null);
                    return window != IntPtr.Zero && WinApi.User32.IsWindowVisible(window);
                }
                catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                {
                    return false;
                }
            }
        }
    }
}
