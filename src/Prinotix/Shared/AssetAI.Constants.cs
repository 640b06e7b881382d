using Prinotix;

using System.Diagnostics;                     // Process.GetCurrentProcess()
using System.IO;
using System.Net.Sockets;
using System.IO.Pipes;



using Microsoft.Win32;
using static Prinotix.Shared.AssetAI;

namespace Prinotix.Shared
{
    public static partial class AssetAI
    {
        public static class Constants
        {
            public const string AIEnginesName = "AI-Engines";

            // ------------------------------------------
            // Session-scoped IPC names (one instance per Windows session).
            // Named pipes are not session-isolated, so the command pipe name is
            // suffixed with the session ID and each session gets its own pipe.
            // ------------------------------------------
            // Returns the session ID of the current process.
            private static int GetCurrentSessionId()
            {
                using (var proc = Process.GetCurrentProcess())
                    return proc.SessionId;
            }

            // Builders — call these wherever a session-scoped name is needed.
            public static string GetCommandPipeName(int sessionId) =>
                LegacyPipeName + "_" + sessionId;

            public const string LegacyPipeName = "PrinotixAssetAI_CommandPipe";

            // Pre-computed once per process (SessionId never changes during a session).
            public static readonly int SessionId = GetCurrentSessionId();
            /// <summary>
            /// PipeName is built from SessionId, so SessionId must stay declared above it. Static
            /// fields are initialised in textual order, and moving PipeName first would build the
            /// name from a SessionId of 0.
            /// </summary>
            public static readonly string PipeName = GetCommandPipeName(SessionId);

            // Event and mutex names are not session-scoped.
            public const string ClassifyingEventName = "PrinotixAssetAI_Classifying";
            public const string PausedEventName = "PrinotixAssetAI_Paused";
            public const string MutexName = "PrinotixAssetAI_SingleInstance";

            /// <summary>
            /// RootPath and ConfigPath both end with a separator. ConfigPath is derived from
            /// RootPath, so it must be declared after it.
            /// </summary>
            public static readonly string RootPath = Path.Combine(PluginPaths.AppDataFolder, AIEnginesName) + Path.DirectorySeparatorChar;
            public static readonly string ConfigPath = Path.Combine(RootPath, "config") + Path.DirectorySeparatorChar;
            public const string ApplicationName = "Prinotix.AssetAI";

            public const string ApplicationTrayName = "Prinotix.AssetAI.Tray";

            /// <summary>
            /// Adds or removes the current user's Run entry that starts the tray app at logon. Any
            /// failure is swallowed, so callers never learn whether the change took effect.
            /// </summary>
            public static void AIClassifierStartupRegistry(bool enable)
            {
                try
                {
                    // The key is opened writable. If it is missing the call returns null and
                    // nothing is changed.
                    using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
                    {
                        if (rk == null)
                            return;

                        if (enable)
                        {
                            string exePath = Path.Combine(RootPath, "bin", ApplicationTrayName + ".exe");

                            // Enabling is skipped when the exe is not installed, so the entry
                            // never points at a missing file. The path is quoted so a folder with
                            // spaces still launches.
                            if (File.Exists(exePath))
                                rk.SetValue(ApplicationTrayName, $"\"{exePath}\"");
                        }
                        else
                            rk.DeleteValue(ApplicationTrayName, false);
                    }
                }
                catch { }
            }
        }
    }
}
