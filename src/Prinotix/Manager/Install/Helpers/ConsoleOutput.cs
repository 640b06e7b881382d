using System;
using System.Runtime.InteropServices;

namespace Prinotix.Manager.Install.Helpers
{
    /// <summary>
    /// Text for the console that started the installer (help, command-line errors). On Windows the
    /// installer is a window program without a console of its own, so it attaches to its parent's.
    /// </summary>
    internal static class ConsoleOutput
    {
        private const int ATTACH_PARENT_PROCESS = -1;
        private static bool _attached;

        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int processId);

        public static void Write(string text)
        {
            if (!_attached && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                AttachConsole(ATTACH_PARENT_PROCESS);
            }
            _attached = true;

            Console.WriteLine(text);
        }
    }
}
