using System.IO;

namespace Prinotix.Manager
{
    /// <summary>
    /// Whether the main window's previous session ended normally: a marker file in the settings
    /// folder stands while a session runs, so one found at the start means the last session did
    /// not close (then the last folder is not opened again at once).
    /// </summary>
    public static class SessionState
    {
        private const string MARKER = "session.running";
        private static string _marker;

        public static bool PreviousSessionCrashed { get; private set; }

        public static void Begin(string settingsFolder)
        {
            Directory.CreateDirectory(settingsFolder);
            _marker = Path.Combine(settingsFolder, MARKER);
            PreviousSessionCrashed = File.Exists(_marker);
            File.WriteAllText(_marker, string.Empty);
        }

        public static void End()
        {
            if (_marker != null && File.Exists(_marker))
                File.Delete(_marker);
            _marker = null;
        }
    }
}
