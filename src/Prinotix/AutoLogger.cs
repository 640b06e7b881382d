/*
 * Writes UTF-8 text lines to one log file in a chosen folder and prunes older logs that share its
 * prefix. Initialize must run first: it sets the folder, builds the file path and deletes files
 * that are too old or past the count limit. Every Write overload then appends to that path and
 * opens the file again on each call.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;

namespace Prinotix
{
    /// <summary>
    /// AutoLogger class
    /// Just Logging Easily
    /// default 100 files up, default pre-fix name is "Log-yyyy-MM-dd HH-mm.log"
    /// default 30 days after deleted
    /// </summary>
    public class AutoLogger
    {
        private string _logDirectory;
        private string _logPrefix;
        private string _currentLogPath;
        private int _maxLogFiles = 100;
        private int _maxLogAgeDays = 30;

        /// <summary>
        /// AutoLogger class - initialize the log folder and file.
        /// </summary>
        /// <param name="baseDirectory">Required to set the foler path</param>
        /// <param name="fileName">Defaults to a name built from the prefix and the current time</param>
        public void Initialize(
            string baseDirectory,
            string fileName = null,
            string subFolder = null,
            string logPrefix = "Log",
            int maxLogFiles = 100,
            int maxLogAgeDays = 30)
        {
            _logPrefix = logPrefix;
            _maxLogFiles = maxLogFiles;
            _maxLogAgeDays = maxLogAgeDays;

            // create folder
            if (string.IsNullOrEmpty(subFolder))
                _logDirectory = baseDirectory;
            else
                _logDirectory = Path.Combine(baseDirectory, subFolder);

            // CreateDirectory also creates any missing parent folders, so a nested subFolder
            // works.
            if (!Directory.Exists(_logDirectory))
                Directory.CreateDirectory(_logDirectory);

            // create file name
            CreateLogFileName(fileName);

            // cleanup old logfile
            CleanupOldLogs();
        }

        /// <summary>
        /// Without a given name the file is named from the prefix and the local time to the minute,
        /// e.g. prefix "Log" at 14:05 gives "Log-yyyy-MM-dd 14-05.log" with the day filled in. A
        /// second Initialize in the same minute gets the same path and appends to that file.
        /// </summary>
        private void CreateLogFileName(string fileName)
        {
            var now = DateTime.Now;
            if (string.IsNullOrWhiteSpace(fileName))
                fileName = $"{_logPrefix}-{now:yyyy-MM-dd HH-mm}.log";

            _currentLogPath = Path.Combine(_logDirectory, fileName);
        }

        /// <summary>
        /// Only files named as the prefix, a dash, anything, then the current file's extension are
        /// considered, so a custom fileName with another extension changes which files are pruned.
        /// </summary>
        private void CleanupOldLogs()
        {
            try
            {
                // Newest first, so a file's index in this list is its rank by age.
                var logFiles = Directory.GetFiles(_logDirectory, _logPrefix + "-*" + Path.GetExtension(_currentLogPath))
                                       .Select(f => new FileInfo(f))
                                       .OrderByDescending(f => f.LastWriteTime)
                                       .ToList();

                var cutoffDate = DateTime.Now.AddDays(-_maxLogAgeDays);

                // A file is deleted if it was last written before the cutoff or if it falls
                // outside the _maxLogFiles newest; with the default 100, the 101st newest and all
                // older ones go. The current file counts only if it already exists.
                foreach (var file in logFiles.Where(f => f.LastWriteTime < cutoffDate || logFiles.IndexOf(f) >= _maxLogFiles).ToList())
                {
                    // A file that cannot be deleted is skipped so the remaining files are still
                    // tried.
                    try
                    {
                        file.Delete();
                    }
                    catch { }
                }
            }
            catch (Exception) { } // silent
        }

        /// <summary>
        /// Write a date time line
        /// </summary>
        public void WriteTime(DateTime time)
        {
            // Writes only the bracketed time, e.g. "[yyyy-MM-dd 14:05:09]", as its own line.
            string timeString = $"[{time:yyyy-MM-dd HH:mm:ss}]";
            Write(timeString);
        }

        /// <summary>
        /// write log
        /// </summary>
        public void Write(string message, bool appendTime = false)
        {
            // Any failure, such as a locked file or a path never set by Initialize, is swallowed
            // and the message is dropped without notice.
            try
            {
                string content;
                // appendTime puts the bracketed local time and a space before the message.
                if (appendTime)
                    content = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}";
                else
                    content = message;

                File.AppendAllText(
                    _currentLogPath,
                    content + Environment.NewLine,
                    Encoding.UTF8);
            }
            catch (Exception) { } // silent
        }

        /// <summary>
        /// write log
        /// </summary>
        public void Write(string format, params object[] args)
        {
            // Formatting happens outside any catch, so a format string that does not match args
            // throws to the caller.
            string log = string.Format(format, args);
            Write(log);
        }

        /// <summary>
        /// write log
        /// </summary>
        public void Write(params string[] messages)
        {
            // Each message goes on its own line through one stream opened in append mode; this
            // overload has no catch, so I/O errors reach the caller.
            using (var writer = new StreamWriter(OutFilename, append: true, Encoding.UTF8))
            {
                foreach (var message in messages)
                    writer.WriteLine(message);
            }
        }

        /// <summary>
        /// Write exception
        /// </summary>
        public void WriteError(string message, Exception ex = null)
        {
            // The exception's ToString, with its type, message and stack trace, follows on the
            // next line.
            var content = "ERROR: " + message;
            if (ex != null)
                content += Environment.NewLine + ex;

            Write(content);
        }

        public string OutFilename => _currentLogPath;
        public string LogDirectory => _logDirectory;
    }
}
