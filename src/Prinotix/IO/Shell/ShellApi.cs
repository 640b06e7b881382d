using System;
using System.Runtime.InteropServices;

namespace Prinotix.IO.Shell
{
    /// <summary>Calls of shell32.</summary>
    public static class ShellApi
    {
        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
        private static extern void NativeSHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Tells the shell that an item changed, so its cached listing is read again. Where shell32 is not there
        /// the file system is read directly each time, so there is nothing to tell.
        /// </summary>
        public static void SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                NativeSHChangeNotify(eventId, flags, item1, item2);
            }
        }
    }
}
