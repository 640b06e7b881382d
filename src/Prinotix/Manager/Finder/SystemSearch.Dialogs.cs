using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Prinotix.Manager.Finder
{
    /// <summary>The wildcard searches that the preview assignment calls.</summary>
    public static partial class SystemSearch
    {
        public static IEnumerable<string> GetFiles(string directory, string pattern, SearchOption option, bool doEvents = false)
        {
            return GetEntries(directory, pattern, option == SearchOption.AllDirectories ? -1 : 0, false, doEvents);
        }

        public static IEnumerable<string> GetDirectories(string directory, string pattern, SearchOption option, bool doEvents = false)
        {
            return GetEntries(directory, pattern, option == SearchOption.AllDirectories ? -1 : 0, true, doEvents);
        }

        /// <summary>Level 0 lists the folder's own subfolders, each further level one step deeper; -1 has no limit.</summary>
        public static string[] GetDirectories(string directory, string pattern, int level, bool doEvents = false)
        {
            return GetEntries(directory, pattern, level, true, doEvents).ToArray();
        }

        /// <summary>
        /// The files that match a wildcard pattern whatever the case of their names, as Windows matches
        /// them; other systems tell case apart in a pattern, so there the names are matched here.
        /// </summary>
        public static IEnumerable<string> EnumerateFiles(string directory, string pattern, SearchOption option)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return Directory.EnumerateFiles(directory, pattern, option);
            }
            var regex = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            return Directory.EnumerateFiles(directory, "*", option).Where(file => regex.IsMatch(Path.GetFileName(file)));
        }

        // An unreadable or missing folder adds nothing, as in GetFileEntry.
        private static IEnumerable<string> GetEntries(string directory, string pattern, int level, bool searchDirs, bool doEvents)
        {
            string[] entries, subDirectories;
            try
            {
                entries = searchDirs ? Directory.GetDirectories(directory, pattern) : EnumerateFiles(directory, pattern, SearchOption.TopDirectoryOnly).ToArray();
                subDirectories = level == 0 ? Array.Empty<string>() : Directory.GetDirectories(directory);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                entries = subDirectories = Array.Empty<string>();
            }

            foreach (var entry in entries)
            {
                yield return entry;
            }

            foreach (var subDirectory in subDirectories)
            {
                if (doEvents)
                {
                    Application.DoEvents();
                }

                foreach (var entry in GetEntries(subDirectory, pattern, level - 1, searchDirs, doEvents))
                {
                    yield return entry;
                }
            }
        }
    }
}
