/*
 * Writes the conversion batch's log lines to one log file per run. StartRun drops the current
 * logger under the lock, and the next WriteLine creates a new one whose file name carries the
 * current local time. All writes share that lock, so parallel workers append to the same file.
 * Info writes only when the WriteLog setting is on; Skip, Error and ErrorSummary always write. Any
 * failure while creating the logger or writing is swallowed.
 */
using System;
using System.Collections.Generic;

namespace Prinotix.Manager.Forms
{
    internal sealed class ConvertLog
    {
        internal void StartRun()
        {
            lock (_lock)
            {
                _logger = null;            // 배치마다 별도 파일 (새 실행 시 다시 생성)
            }
        }

        internal void Info(string message)
        {
            if (!Convert_Images.Properties.Settings.Default.WriteLog) { return; }   // 옵션 비활성 시 기록 안 함
            WriteLine(message);
        }

        internal void ErrorSummary(IReadOnlyList<string> failedFiles)
        {
            if (failedFiles == null || failedFiles.Count == 0) { return; }   // 오류 없으면 기록 안 함
            // One header line, then each path on its own indented line, e.g. two failures give
            // "=== Files with errors (2):" followed by two lines.
            WriteLine("=== Files with errors (" + failedFiles.Count + "):" + string.Concat(System.Linq.Enumerable.Select(failedFiles, (path) => System.Environment.NewLine + "    " + path)));
        }

        internal void Skip(string message)
        {
            WriteLine(message);                                     // 건너뜀 — 무조건
        }

        internal void Error(string message, Exception ex = null)
        {
            WriteLine("ERROR: " + message + (ex == null ? string.Empty : System.Environment.NewLine + ex.ToString()));   // 오류 — 무조건
        }

        /// <summary>변환 로그 저장 폴더 (null이면 프로세스 로그 폴더)</summary>
        internal string BaseDirectory { get; set; }

        /// <summary>
        /// Falls back to the process log folder when BaseDirectory is null.
        /// </summary>
        internal string Directory => System.IO.Path.Combine(BaseDirectory ?? Prinotix.Proxy.Logging.Instance.Directory, "Convert Images");

        private void WriteLine(string line)
        {
            try
            {
                lock (_lock)
                {
                    // The logger is created only on the first write after StartRun, so a run that
                    // logs nothing creates no logger.
                    if (_logger == null)
                    {
                        Prinotix.AutoLogger logger = new Prinotix.AutoLogger();
                        logger.Initialize(BaseDirectory ?? Prinotix.Proxy.Logging.Instance.Directory, System.String.Format("Convert Images-{0:yyyy-MM-dd HH-mm-ss}.log", System.DateTime.Now), "Convert Images", "Convert Images", 100, 30);
                        _logger = logger;
                    }
                    _logger.Write(line, true);
                }
            }
            catch (Exception) { }  // 로그 실패가 변환을 중단시키면 안 됨
        }

        private readonly object _lock = new object();
        private Prinotix.AutoLogger _logger;
    }
}
