using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Prinotix.IO
{
    /// <summary>
    /// Finds the external programs that the "open with" list offers (ProgramsList).
    /// </summary>
    public static partial class ShellHelper
    {
        private const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

        /// <summary>
        /// Looks the program up under the App Paths keys of the machine and of the user: each hit adds the
        /// key's default value (the executable) or else its Path value (the folder) to appRegPath, and the
        /// key to registryPaths.
        /// </summary>
        public static void FindExecutableRegistry(string appName, ref List<string> appRegPath, ref List<string> registryPaths)
        {
            var keyName = AppPaths + (appName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? appName : appName + ".exe");
            foreach (var root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (var key = root.OpenSubKey(keyName))
                {
                    var path = (key?.GetValue(string.Empty) ?? key?.GetValue("Path")) as string;
                    if (string.IsNullOrWhiteSpace(path))
                        continue;

                    appRegPath.Add(path.Trim('"'));
                    registryPaths.Add(key.Name);
                }
            }
        }

        /// <summary>
        /// A V-Ray tool for the given 3ds Max release (e.g. 2024): looked for in the folders that V-Ray's
        /// VRAY…_FOR_3DSMAX{year}_MAIN… variables name, in their "tools" sibling, and in V-Ray's default
        /// install folder. Empty when it is not there.
        /// </summary>
        public static string FindVray(string appName, int maxVersion)
        {
            var folders = new List<string>();
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                var name = variable.Key.ToString().ToUpperInvariant();
                if (!name.StartsWith("VRAY") || !name.Contains("_FOR_3DSMAX" + maxVersion + "_MAIN"))
                    continue;

                var folder = variable.Value.ToString().TrimEnd('\\', '/');
                folders.Add(folder);
                folders.Add(Path.Combine(Path.GetDirectoryName(folder) ?? folder, "tools"));
            }

            var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            folders.Add(Path.Combine(programFiles, "Chaos Group", "V-Ray", "3ds Max " + maxVersion, "tools"));
            foreach (var folder in folders)
            {
                var path = Path.Combine(folder, appName);
                if (File.Exists(path))
                    return path;
            }

            return string.Empty;
        }
    }
}
