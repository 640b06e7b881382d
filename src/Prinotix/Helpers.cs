using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Prinotix
{
    public static partial class Helpers
    {
        /// <summary>
        /// The path is handed to the shell, so a document opens in its associated program. Start
        /// returns false when no new process is started, for example when an existing one takes the
        /// request. Disposing the Process object releases only its handle, not the started program.
        /// </summary>
        public static bool OpenFile(string file)
        {
            var psi = new ProcessStartInfo
            {
                FileName = file,
                UseShellExecute = true,
            };

            // Mono's shell execute runs a document that exists instead of opening it; elsewhere
            // than Windows the desktop's opener takes it.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                psi = new ProcessStartInfo("xdg-open", "\"" + file + "\"") { UseShellExecute = false };
            }

            using (Process proc = new Process { StartInfo = psi })
            {
                return proc.Start();
            }
        }

        /// <summary>
        /// Opens a URL in the default browser.
        /// </summary>
        public static bool OpenUrl(string url)
        {
            // Emulate an explicit `start "" "<url>"`: the quoted payload is treated as a
            // document to open, not executed. Embedded quotes can't break out of the title.
            string arg = (url ?? string.Empty).Replace("\"", "%22");

            // cmd runs hidden so no console flashes. The /c switch ends cmd once start has passed
            // the URL to the shell.
            var psi = new ProcessStartInfo
            {
                FileName = "cmd",
                Arguments = "/c start \"\" \"" + arg + "\"",
                UseShellExecute = true,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
            };

            // Elsewhere than Windows there is no cmd: the desktop's opener takes the address.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                psi = new ProcessStartInfo("xdg-open", "\"" + arg + "\"") { UseShellExecute = false };
            }

            using (Process proc = new Process { StartInfo = psi })
            {
                return proc.Start();
            }

        }

        public static class DependencyChecker
        {
            // Windows API constants for secure DLL loading
            private const uint DONT_RESOLVE_DLL_REFERENCES = 0x00000001;
            private const uint LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800;
            private const uint LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;

            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

            [DllImport("kernel32.dll", SetLastError = true)]
            private static extern bool FreeLibrary(IntPtr hModule);

            /// <summary>
            /// Verifies that a dll is available using safe loading flags to prevent DLL hijacking.
            /// </summary>
            /// <param name="dllName">Name of the dll</param>
            /// <returns></returns>
            public static bool IsDllAvailable(string dllName)
            {
                // Use safe flags: DONT_RESOLVE_DLL_REFERENCES prevents loading dependent DLLs
                // LOAD_LIBRARY_SEARCH_DEFAULT_DIRS restricts search to safe directories
                IntPtr handle = LoadLibraryEx(dllName, IntPtr.Zero, DONT_RESOLVE_DLL_REFERENCES | LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);
                if (handle == IntPtr.Zero)
                {
                    return false;
                }

                // The module was loaded only to prove that it resolves, so the handle is released
                // at once.
                FreeLibrary(handle);
                return true;
            }

            /// <summary>
            /// Verifies that a dll is available using safe loading flags and returns detailed error information.
            /// </summary>
            /// <param name="dllName">Name of the dll</param>
            /// <param name="errorCode">Error code if loading fails (will be 0 if successful)</param>
            /// <returns>True if dll is available, false otherwise</returns>
            public static bool IsDllAvailable(string dllName, out int errorCode)
            {
                // Use safe flags: DONT_RESOLVE_DLL_REFERENCES prevents loading dependent DLLs
                // LOAD_LIBRARY_SEARCH_DEFAULT_DIRS restricts search to safe directories
                IntPtr handle = LoadLibraryEx(dllName, IntPtr.Zero, DONT_RESOLVE_DLL_REFERENCES | LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);
                if (handle == IntPtr.Zero)
                {
                    // This must be read straight after the failed call, before any other interop
                    // can overwrite the captured error.
                    errorCode = Marshal.GetLastWin32Error();
                    return false;
                }

                // An out parameter must be assigned on every path. Here 0 marks success.
                errorCode = 0;
                FreeLibrary(handle);
                return true;
            }
        }
    }
}
