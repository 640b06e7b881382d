/*
 * Works out which Visual C++ runtime packages a given set of DLL names belongs to and which of
 * those DLLs are not available, then turns the result into text for the user. The runtime
 * catalogue is read from an embedded XML resource the first time AllRuntimes is used, and is then
 * cached in _allRuntimes for the rest of the process. GetMissingLibs builds the dictionary that
 * GenerateUserReport and GenerateShortMessage both read. Both reporters filter on IsInstalled
 * themselves, so they also accept dictionaries that contain installed entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using static Prinotix.Helpers;

namespace Prinotix.Manager.Install {
    static class DependencyManager {
        /// <summary>
        /// One catalogue entry parsed from a Runtime element of the embedded XML. A property is
        /// null when its child element is absent.
        /// </summary>
        public class VCRuntimeVersion {
            public string Name { get; set; }
            public string[] DllFiles { get; set; }
            public string DownloadUrlX64 { get; set; }
            public string DownloadUrlX86 { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Result of checking one runtime. MissingDlls keeps the spelling from the catalogue, not
        /// the spelling from the caller's list.
        /// </summary>
        public class RuntimeStatus {
            public VCRuntimeVersion Runtime { get; set; }
            public bool IsInstalled { get; set; }
            public List<string> MissingDlls { get; set; }
        }

        /// <summary>
        /// Loads the catalogue on first access. Later calls return the same list instance, so any
        /// change made to it lasts for the whole process.
        /// </summary>
        static List<VCRuntimeVersion> AllRuntimes {
            get {
                if (_allRuntimes == null) {
                    _allRuntimes = LoadFromEmbeddedResourceStream();
                }
                return _allRuntimes;
            }
        }
        static List<VCRuntimeVersion> _allRuntimes = null;

        /// <summary>
        /// Returns only runtimes that own at least one requested DLL and have at least one of those
        /// DLLs reported unavailable. An empty or unmatched input gives an empty dictionary. Keys
        /// are the cached catalogue objects, which compare by reference.
        /// </summary>
        public static Dictionary<VCRuntimeVersion, RuntimeStatus> GetMissingLibs(
            string[] dllFiles
            ) {
            var missingLibs = new Dictionary<VCRuntimeVersion, RuntimeStatus>();
            // Case-insensitive set: a request for "MSVCP140.dll" matches a catalogue entry
            // "msvcp140.dll", and duplicate names in dllFiles collapse to one.
            var dllsToCheck = new HashSet<string>(dllFiles, StringComparer.OrdinalIgnoreCase);

            foreach (var runtime in AllRuntimes) {
                var status = new RuntimeStatus {
                    Runtime = runtime,
                    MissingDlls = new List<string>()
                };

                var dllsForThisRuntime = runtime.DllFiles.Where(dll => dllsToCheck.Contains(dll)).ToList();

                // Runtimes unrelated to the requested DLLs are skipped without probing the system.
                if (dllsForThisRuntime.Count == 0) continue;

                foreach (var dll in dllsForThisRuntime) {
                    if (!DependencyChecker.IsDllAvailable(dll)) {
                        status.MissingDlls.Add(dll);
                    }
                }

                // Runtimes whose DLLs are all present are never stored. Each stored entry is
                // explicitly marked not installed, so the reporters' filter keeps every entry this
                // method returns.
                if (status.MissingDlls.Count > 0) {
                    status.IsInstalled = false;
                    missingLibs[runtime] = status;
                }
            }
            return missingLibs;
        }

        /// <summary>
        /// Builds a multi-line report. When there are no uninstalled entries it returns only the
        /// short all-clear text and skips the instructions.
        /// </summary>
        public static string GenerateUserReport(Dictionary<VCRuntimeVersion, RuntimeStatus> missing) {
            var report = new StringBuilder();

            var actualMissing = missing.Where(r => !r.Value.IsInstalled).ToList();

            if (actualMissing.Count == 0) {
                report.AppendLine("✓ All required runtime libraries are installed!");
                report.AppendLine("  Installation can proceed.");
                return report.ToString();
            }

            report.AppendLine("⚠ MISSING REQUIRED COMPONENTS\n");
            report.AppendLine("The following Microsoft Visual C++ Redistributables are required but not installed:\n");

            foreach (var item in actualMissing) {
                report.AppendLine($"□ {item.Key.Name}");
                report.AppendLine($"  Missing files: {string.Join(", ", item.Value.MissingDlls)}");
                report.AppendLine($"  Purpose: {item.Key.Description}");

                // Prints two download lines only when both URLs are set and differ. Otherwise it
                // prints one line with the x64 URL, so identical URLs appear once.
                if (!string.IsNullOrEmpty(item.Key.DownloadUrlX64) &&
                    !string.IsNullOrEmpty(item.Key.DownloadUrlX86) &&
                    item.Key.DownloadUrlX64 != item.Key.DownloadUrlX86) {
                    report.AppendLine($"  Download (x64): {item.Key.DownloadUrlX64}");
                    report.AppendLine($"  Download (x86): {item.Key.DownloadUrlX86}");
                } else {
                    report.AppendLine($"  Download: {item.Key.DownloadUrlX64}");
                }
                report.AppendLine();
            }

            report.AppendLine("INSTALLATION INSTRUCTIONS:");
            report.AppendLine("1. Download and install each package listed above");
            report.AppendLine("2. Install BOTH x64 and x86 versions if available");
            report.AppendLine("3. Restart your computer after installation");
            report.AppendLine("\nSome features may not work correctly until the missing libraries are installed.");

            return report.ToString();
        }

        /// <summary>
        /// One-line summary that lists runtime names in the dictionary's enumeration order.
        /// </summary>
        public static string GenerateShortMessage(Dictionary<VCRuntimeVersion, RuntimeStatus> missing) {
            var actualMissing = missing.Where(r => !r.Value.IsInstalled).ToList();

            if (actualMissing.Count == 0) {
                return "All required dependencies are installed.";
            }

            var runtimeNames = actualMissing.Select(r => r.Key.Name).ToList();
            return $"Missing required components: {string.Join(", ", runtimeNames)}";
        }

        // loads runtimes from embedded xml.
        static List<VCRuntimeVersion> LoadFromEmbeddedResourceStream() {
            var runtimes = new List<VCRuntimeVersion>();

            Assembly asm = Assembly.GetExecutingAssembly();
            // Matches by suffix because manifest resource names carry a namespace prefix. The
            // first matching name wins.
            string resourceName = Array.Find(asm.GetManifestResourceNames(),
                name => name.EndsWith("VCRuntimeVersions.xml", StringComparison.OrdinalIgnoreCase));

            using (Stream stream = asm.GetManifestResourceStream(resourceName)) {
                if (stream == null) {
                    throw new FileNotFoundException("Embedded resource '" + resourceName + "' not found.");
                }

                var xmlDoc = XDocument.Load(stream);
                // Reads only the direct Runtime children of the root, and the list keeps document
                // order.
                var runtimeElements = xmlDoc.Root.Elements("Runtime");

                foreach (var element in runtimeElements) {

                    var runtime = new VCRuntimeVersion {
                        Name = element.Element("Name")?.Value,
                        DllFiles = element.Element("DllFiles")?.Elements("Dll").Select(d => d.Value).ToArray(),
                        DownloadUrlX64 = element.Element("DownloadUrlX64")?.Value,
                        DownloadUrlX86 = element.Element("DownloadUrlX86")?.Value,
                        Description = element.Element("Description")?.Value
                    };

                    runtimes.Add(runtime);
                }
            }

            return runtimes;
        }
    }
}
