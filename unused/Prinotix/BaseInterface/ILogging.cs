/*
 * Defines the logging contract: messages or exceptions at info, warning, error, fatal and generic
 * debug levels, plus a settable Disabled flag and a read-only Directory string.
 */
using System;

namespace Prinotix.BaseInterface
{
    /// <summary>
    /// 日志记录接口
    /// </summary>
    public interface ILogging
    {
        void Info(string message);

        void Warn(Exception value);

        void Warn(string message);

        void Error(string message);

        void Error(Exception value);

        void Error(Exception exception, string message, object value = null);

        void Fatal(Exception value);

        void Debug<T>(T value);

        bool Disabled { get; set; }

        string Directory { get; }
    }
}
