/*
 * Logging contract with levels from Debug to Fatal, most taking either text or an exception, plus
 * a switch to turn output off and the folder the logs are written to.
 */
using System;

namespace Prinotix.BaseInterface
{
    public interface ILogging
    {
        void Info(string message);
        void Warn(Exception value);
        void Warn(string message);
        void Error(string message);
        void Error(Exception value);
        void Error(string exception, string message, object value = null);
        void Error(Exception exception, string message, object value = null);
        void Fatal(string value);
        void Fatal(Exception value);
        void Debug<T>(T value);

        bool Disabled { get; set; }
        string Directory { get; }
    }
}
