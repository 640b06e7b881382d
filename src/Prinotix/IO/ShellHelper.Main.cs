using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Prinotix.IO
{
    /// <summary>The program a file opens with, and the shell's "Open with" choice (the main window's Open command).</summary>
    public static partial class ShellHelper
    {
        private const int ASSOCSTR_EXECUTABLE = 2;

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int AssocQueryString(int flags, int str, string assoc, string extra, StringBuilder outBuffer, ref uint outSize);

        /// <summary>The executable that opens the file's kind of file; null where the system names none.</summary>
        public static string GetAssociated(string filePath)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || string.IsNullOrWhiteSpace(filePath))
                return null;

            uint size = 1024;
            var buffer = new StringBuilder((int)size);
            return AssocQueryString(0, ASSOCSTR_EXECUTABLE, System.IO.Path.GetExtension(filePath), null, buffer, ref size) == 0
                ? buffer.ToString()
                : null;
        }

        /// <summary>Lets the user choose the program: Windows' "Open with" dialog, the desktop's opener elsewhere.</summary>
        public static void OpenAs(IntPtr owner, string filePath)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Process.Start("rundll32.exe", $"shell32.dll,OpenAs_RunDLL {filePath}");
            else
                Process.Start(new ProcessStartInfo("xdg-open", $"\"{filePath}\"") { UseShellExecute = false });
        }
    }
}
