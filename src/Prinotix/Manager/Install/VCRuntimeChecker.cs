/*
 * Decides whether the 64-bit Visual C++ 14 runtime is new enough by combining a registry version
 * check with a file check in the native system folder, and logs an error when it is not.
 */
using System;
using System.IO;
using Prinotix.Manager.Install.Helpers;
using Microsoft.Win32;

namespace Prinotix.Manager.Install {
    static class VCRuntimeChecker {
        const string RuntimeKey = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";
        public const string DownloadUrl = "https://aka.ms/vc14/vc_redist.x64.exe";

        static readonly Version MinVersion = new Version(14, 50);

        public static Version GetInstalledVersion() {
            try {
                // Opens the 64-bit registry view so that a 32-bit process is not redirected to the
                // WOW6432Node copy of the key.
                using (var host = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = host.OpenSubKey(RuntimeKey)) {
                    if (key == null) return null;
                    // Any Installed value other than 1, including a missing value, counts as not
                    // installed.
                    if (Convert.ToInt32(key.GetValue("Installed", 0)) != 1) return null;

                    int major = Convert.ToInt32(key.GetValue("Major", 0));
                    int minor = Convert.ToInt32(key.GetValue("Minor", 0));
                    int build = Convert.ToInt32(key.GetValue("Bld", 0));
                    // Missing Major, Minor or Bld values become 0.
                    return new Version(major, minor, build);
                }
            } catch (Exception ex) {
                Logger.Write("VC++ runtime: unable to read registry: " + ex.Message, Logger.MessageType.Error);
                return null;
            }
        }

        // sufficient when both: the registry reports the expected runtime version, and the native
        // DLL the classifier needs is physically present on disk.
        public static bool IsUpToDate() {
            Version v = GetInstalledVersion();
            // Version compares component by component, so 14.44.35211 is below 14.50 while 14.50.0
            // meets it.
            bool ok = v != null && v >= MinVersion && File.Exists(Path.Combine(GetNativeSystemDirectory(), "vcruntime140_1.dll"));

            if (!ok) {
                Logger.Write(string.Format("VC++ runtime is missing or outdated (installed: {0}, required: {1}+) — AI classifier and material preview upscaling will not work."
                    , (v != null ? v.ToString() : "none"), MinVersion), Logger.MessageType.Error);
            }

            return ok;
        }

        static string GetNativeSystemDirectory() {
            // A 32-bit process on 64-bit Windows is redirected from System32 to SysWOW64; the
            // Sysnative path reaches the real 64-bit folder.
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess) {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative");
            }
            return Environment.SystemDirectory;
        }
    }
}
