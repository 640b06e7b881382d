using System;
using System.IO;

namespace Prinotix.Manager.Install.Helpers
{
    /// <summary>
    /// The installer's log: every message goes to the product's log (<see cref="Proxy.Logging"/>) and, when
    /// /LOG names one, to that file as well.
    /// </summary>
    internal static class Logger
    {
        internal enum MessageType
        {
            Info,
            Error
        }

        private static string _extraLogFile;

        public static void SetExtraLogFile(string file)
        {
            _extraLogFile = string.IsNullOrWhiteSpace(file) ? null : Path.GetFullPath(file);
        }

        public static void Write(string message, MessageType type)
        {
            if (type == MessageType.Error)
            {
                Prinotix.Proxy.Logging.Instance.Error("[Setup] " + message);
            }
            else
            {
                Prinotix.Proxy.Logging.Instance.Info("[Setup] " + message);
            }

            if (_extraLogFile == null)
            {
                return;
            }

            try
            {
                File.AppendAllText(_extraLogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {type}: {message}{Environment.NewLine}");
            }
            catch (Exception)
            {
                // An unwritable log file does not stop the installation.
            }
        }
    }
}
