/*
 * Groups paths by parent folder and opens one shell window per group with the named entries
 * selected. The first overload drops blank paths and trims trailing separators before grouping,
 * then passes each group's names to the second. The second overload parses the folder and each
 * name into shell item ID lists, passes them to SHOpenFolderAndSelectItems, and frees every list
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Prinotix.IO.Shell
{
    /// <summary>
    /// Opens the folder of files or folders in the file manager with them selected (Windows
    /// Explorer through SHOpenFolderAndSelectItems, one window per folder). Elsewhere the desktop's
    /// opener shows each folder, without a selection.
    /// </summary>
    public static class ShowSelectedInExplorer
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHParseDisplayName(string name, IntPtr bindingContext, out IntPtr pidl, uint sfgaoIn, out uint sfgaoOut);

        [DllImport("shell32.dll")]
        private static extern int SHOpenFolderAndSelectItems(IntPtr folder, uint count, IntPtr[] items, uint flags);

        [DllImport("ole32.dll")]
        private static extern void CoTaskMemFree(IntPtr pv);

        public static void FilesOrFolders(IEnumerable<string> paths)
        {
            // Grouping ignores case, so "C:\Maps\a.png" and "c:\maps\b.png" share one window.
            foreach (var group in paths.Where(path => !string.IsNullOrWhiteSpace(path))
                         .GroupBy(path => AssetPath.GetDirectoryName(path.TrimEnd('\\', '/')), StringComparer.OrdinalIgnoreCase))
            {
                FilesOrFolders(group.Key, group.Select(AssetPath.GetFileName));
            }
        }

        /// <summary>Shows parentDirectory with the given names in it selected.</summary>
        public static void FilesOrFolders(string parentDirectory, IEnumerable<string> fileNames)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                Helpers.OpenFile(parentDirectory);
                return;
            }

            var items = new List<IntPtr>();
            IntPtr folder = IntPtr.Zero;
            try
            {
                // A nonzero result means the folder could not be parsed, so nothing opens. The
                // finally block still runs and frees only the lists that were set.
                if (SHParseDisplayName(parentDirectory, IntPtr.Zero, out folder, 0, out _) != 0)
                    return;
                foreach (var name in fileNames ?? Enumerable.Empty<string>())
                {
                    // Names that fail to parse are skipped, so the window selects only the rest.
                    if (SHParseDisplayName(Path.Combine(parentDirectory, name), IntPtr.Zero, out var item, 0, out _) == 0)
                        items.Add(item);
                }
                SHOpenFolderAndSelectItems(folder, (uint)items.Count, items.ToArray(), 0);
            }
            finally
            {
                // The shell allocates these lists, and they are freed only after the open call has
                // used them.
                items.ForEach(CoTaskMemFree);
                if (folder != IntPtr.Zero)
                    CoTaskMemFree(folder);
            }
        }
    }
}
