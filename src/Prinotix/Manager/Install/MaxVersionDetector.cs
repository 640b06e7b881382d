/*
 * Finds installed 3ds Max versions from the caller's minimum year onward, keyed by year so each
 * year appears once, and returns them sorted oldest first. Machine and then user environment
 * variables are scanned first. Only when they yield nothing are the per-user local application
 * data folders scanned, and those results carry no install directory. Both scans reject years more
 * than two past the current one, and every result gets a scripts path from BuildUserScriptsPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Prinotix.Manager.Install {
    public static class MaxVersionDetector {
        /// <summary>
        /// Captures the four-digit year from a variable name such as ADSK_3DSMAX_x64_2024, ignoring
        /// case.
        /// </summary>
        static readonly Regex EnvVarPattern = new Regex(@"^ADSK_3DSMAX_x64_(\d{4})$", RegexOptions.IgnoreCase);

        public class MaxInstall {
            public int Year { get; set; }
            public string InstallDir { get; set; }
            public string UserScriptsPath { get; set; }
            public override string ToString() { return string.Format("3ds Max {0}", Year); }
        }

        public static List<MaxInstall> Detect(int minVersion) {
            Dictionary<int, MaxInstall> result = new Dictionary<int, MaxInstall>();

            DetectFromEnvVars(result, minVersion);
            if (result.Count == 0) DetectFromAppData(result, minVersion);

            var list = new List<MaxInstall>(result.Values);
            // Sorts ascending, so 2025, 2023, 2024 becomes 2023, 2024, 2025.
            list.Sort((a, b) => a.Year.CompareTo(b.Year));
            return list;
        }

        static void DetectFromEnvVars(Dictionary<int, MaxInstall> result, int minVersion) {
            EnvironmentVariableTarget[] targets = new[] {
                EnvironmentVariableTarget.Machine,
                EnvironmentVariableTarget.User
            };

            int maxYear = DateTime.Now.Year + 2;

            foreach (var target in targets) {
                // The catch covers one target at a time, so a failure while reading machine
                // variables still lets user variables be scanned.
                try {
                    foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables(target)) {
                        var key = entry.Key?.ToString() ?? string.Empty;
                        var match = EnvVarPattern.Match(key);
                        int year;
                        if (match.Success
                            && int.TryParse(match.Groups[1].Value, out year)
                            && year >= minVersion
                            && year <= maxYear) {
                            var installDir = entry.Value?.ToString() ?? string.Empty;
                            // The first hit for a year is stored. A later hit for the same year,
                            // such as a user variable after a machine variable, replaces it only
                            // if its directory exists.
                            if (!result.ContainsKey(year) || Directory.Exists(installDir)) {
                                result[year] = new MaxInstall {
                                    Year = year,
                                    InstallDir = installDir,
                                    UserScriptsPath = BuildUserScriptsPath(year)
                                };
                            }
                        }
                    }
                } catch {}
            }
        }

        static void DetectFromAppData(Dictionary<int, MaxInstall> result, int minVersion) {
            try {
                var yearsDir = Path.Combine(UserEnvironment.LocalAppData, "Autodesk", "3dsMax");
                if (!Directory.Exists(yearsDir)) return;

                // Accepts folder names like "2024 - 64bit" and also "2024-64bit", since spaces
                // around the hyphen are optional.
                var dirPattern = new Regex(@"^(\d{4})\s*-\s*64bit$", RegexOptions.IgnoreCase);
                int maxYear = DateTime.Now.Year + 2;

                foreach (var dir in Directory.GetDirectories(yearsDir)) {
                    var folderName = Path.GetFileName(dir);
                    var match = dirPattern.Match(folderName);
                    int year;
                    if (match.Success
                        && int.TryParse(match.Groups[1].Value, out year)
                        && year >= minVersion
                        && year <= maxYear
                        && !result.ContainsKey(year)) {
                        result[year] = new MaxInstall {
                            Year = year,
                            InstallDir = null,
                            UserScriptsPath = BuildUserScriptsPath(year)
                        };
                    }
                }
            } catch {}
        }

        /// <summary>
        /// Always uses the ENU subfolder and the spaced folder name, so 2024 gives
        /// LocalAppData\Autodesk\3dsMax\2024 - 64bit\ENU\scripts.
        /// </summary>
        public static string BuildUserScriptsPath(int maxYear) {
            var localAppData = UserEnvironment.LocalAppData;
            return Path.Combine(localAppData,
                "Autodesk", "3dsMax", string.Format("{0} - 64bit", maxYear),
                "ENU", "scripts");
        }
    }
}
