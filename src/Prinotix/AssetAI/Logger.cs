using System;

namespace Prinotix.AssetAI
{
    /// <summary>
    /// The indexer's progress messages: each goes to the console window (which the tray can show)
    /// and to the program's log.
    /// </summary>
    internal static class Logger
    {
        public enum LogType
        {
            Info,
            Warn,
            Error
        }

        public static void Print(string message, LogType type, bool toConsole = true, bool toLog = true)
        {
            if (toConsole)
                Console.WriteLine(message);
            if (!toLog)
                return;
            switch (type)
            {
                case LogType.Warn:
                    Prinotix.Proxy.Logging.Instance.Warn(message);
                    break;
                case LogType.Error:
                    Prinotix.Proxy.Logging.Instance.Error(message);
                    break;
                default:
                    Prinotix.Proxy.Logging.Instance.Info(message);
                    break;
            }
        }
    }
}
