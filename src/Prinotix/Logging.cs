/*
 * Wraps an NLog logger that writes to a size-rolled file under the user's local application data
 * folder, behind simple level-named methods. The first call to any logging method configures NLog
 * through the Log property and stores the logger in a static field, so every Logging object in the
 * process shares it. SetLogFileName must run before that first call. Setting Disabled makes every
 * method return without building or using the logger.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;

namespace Prinotix
{
    [Serializable]
    public sealed class Logging : MarshalByRefObject
    {
        /// <summary>
        /// Per-object name used for the log file, the archive files and the target; it is read only
        /// when the shared logger is first built.
        /// </summary>
        private string _logFileName = "prinotix";

        /// <summary>
        /// Sets the log file name. Must be called before any logging operations.
        /// </summary>
        /// <param name="fileName">The name of the log file (without extension)</param>
        public void SetLogFileName(string fileName)
        {
            // _instance is static, so once any Logging object has logged, no object can rename the
            // file.
            if (_instance != null)
            {
                throw new InvalidOperationException("Cannot change log file name after logging has been initialized. Call SetLogFileName before any logging operations.");
            }
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("File name cannot be empty", nameof(fileName));
            }
            _logFileName = fileName;
        }

        /// <summary>
        /// Returning null gives this remoted object an infinite lease, so it is not collected while
        /// other application domains still hold proxies to it.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        private static NLog.Logger _instance;
        private static readonly object _lockObject = new object();

        private NLog.Logger Log
        {
            get
            {
                // Early exit if already initialized - avoid lock overhead
                if (_instance != null || Disabled)
                {
                    // When Disabled is set and nothing is built yet, this returns null, which is
                    // why callers also test Log for null.
                    return _instance;
                }

                lock (_lockObject)
                {
                    // Configure NLog to not throw exceptions on startup
                    LogManager.ThrowConfigExceptions = false;

                    var config = new LoggingConfiguration();
                    var fileTarget = new FileTarget();
                    // Writes go through a background queue; once 500 entries are waiting, further
                    // entries are dropped rather than blocking the caller.
                    var asyncWrapper = new AsyncTargetWrapper(fileTarget)
                    {
                        QueueLimit = 500,
                        OverflowAction = AsyncTargetWrapperOverflowAction.Discard
                    };

                    config.AddTarget(_logFileName, asyncWrapper);

                    fileTarget.FileNameKind = NLog.Targets.FilePathKind.Absolute;
                    fileTarget.FileName = Path.Combine(Directory, $"{_logFileName}.log");
                    // The five #####s give zero-padded sequence numbers, so the first archive is
                    // prinotix.00000.log when the default name is used.
                    fileTarget.ArchiveFileName = Path.Combine(Directory, $@"archives\{_logFileName}" + ".{#####}.log");
                    fileTarget.MaxArchiveFiles = 20;
                    fileTarget.ArchiveFileKind = NLog.Targets.FilePathKind.Absolute;
                    // A file rolls over once it grows beyond 512000 bytes, about 500 KB, and only
                    // the 20 newest archives are kept.
                    fileTarget.ArchiveAboveSize = 512000;
                    fileTarget.ArchiveNumbering = ArchiveNumberingMode.Sequence;
                    fileTarget.MaxArchiveFiles = 20;
                    fileTarget.ConcurrentWrites = true;
                    fileTarget.Layout = "${longdate}|${level}|  ${message} ${exception:format=ToString}";
                    fileTarget.KeepFileOpen = true;
                    fileTarget.Encoding = Encoding.UTF8;

                    // Only Info, Warn, Error and Fatal from every logger name reach the file.
                    var rule = new LoggingRule("*", NLog.LogLevel.Info, asyncWrapper);
                    rule.DisableLoggingForLevel(NLog.LogLevel.Debug);
                    config.LoggingRules.Add(rule);

                    LogManager.Configuration = config;
                    var newInstance = LogManager.GetLogger("Logging");
                    // The atomic exchange publishes the fully configured logger, so the unlocked
                    // null check above does not see a half-built one.
                    System.Threading.Interlocked.Exchange(ref _instance, newInstance);
                    return _instance;
                }
            }
        }

        #region Logging methods

        public void Info(string message)
        {
            if (!Disabled && Log != null && Log.IsInfoEnabled)
            {
                Log.Info(message);
            }
        }

        public void Warn(Exception value)
        {
            if (!Disabled && Log != null && Log.IsWarnEnabled)
            {
                Log.Warn(value);
            }
        }

        public void Warn(string message)
        {
            if (!Disabled && Log != null && Log.IsWarnEnabled)
            {
                Log.Warn(message);
            }
        }

        public void Error(string message)
        {
            if (!Disabled && Log != null && Log.IsErrorEnabled)
            {
                Log.Error(message);
            }
        }

        public void Error(Exception value)
        {
            if (!Disabled && Log != null && Log.IsErrorEnabled)
            {
                // A null exception passes null on as the message text.
                this.Error(value?.ToString());
            }
        }

        public void Error(string exception, string message, object value = null)
        {
            if (!Disabled && Log != null && Log.IsErrorEnabled)
            {
                // Nonnull parts each go on their own line; for example exception "E", message "m"
                // and value null produce "E", a newline, then "m".
                Log.Error("{0}{1}{2}", exception, message != null ? Environment.NewLine + message : "", value != null ? Environment.NewLine + value.ToString() : "");
            }
        }

        public void Error(Exception exception, string message, object value = null)
        {
            if (!Disabled && Log != null && Log.IsErrorEnabled)
            {
                this.Error(exception?.ToString(), message, value);
            }
        }

        public void Fatal(string value)
        {
            if (!Disabled && Log != null && Log.IsFatalEnabled)
            {
                Log.Fatal(value);
            }
        }

        public void Fatal(Exception value)
        {
            if (!Disabled && Log != null && Log.IsFatalEnabled)
            {
                Fatal(value?.ToString());
            }
        }

        /// <summary>
        /// Under the rule built in Log, IsDebugEnabled is false, so with this configuration nothing
        /// is written.
        /// </summary>
        public void Debug<T>(T value)
        {
            if (!Disabled && Log != null && Log.IsDebugEnabled)
            {
                Log.Debug(value);
            }
        }

        #endregion

        public bool Disabled { get; set; }

        /// <summary>
        /// The path is built again on each read, and archives go into its archives subfolder.
        /// </summary>
        public string Directory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Prinotix\data\logs");
    }
}
