using System;
using Prinotix.IO.Shell;

namespace Prinotix.IO
{
    /// <summary>Drops files into the folder a file manager window shows (a window of the Windows shell).</summary>
    public static class ShellDropHelper
    {
        /// <summary>Copies the files into the folder the window shows; false when it shows none, or the shell is not there.</summary>
        public static bool CopyFilesToExplorerFolder(IntPtr explorerWindow, string[] files)
        {
            var folder = GetExplorerFolder(explorerWindow);
            return folder != null && files != null && files.Length > 0 && new FileOperation(files, folder).Copy(false);
        }

        /// <summary>The folder shown by the shell window of that handle, asked of the shell's automation object.</summary>
        private static string GetExplorerFolder(IntPtr explorerWindow)
        {
            var shellType = Type.GetTypeFromProgID("Shell.Application");
            if (shellType == null || explorerWindow == IntPtr.Zero)
                return null;
            dynamic shell = Activator.CreateInstance(shellType);
            foreach (dynamic window in shell.Windows())
            {
                if (new IntPtr((long)window.HWND) == explorerWindow)
                    return window.Document.Folder.Self.Path;
            }
            return null;
        }
    }
}
