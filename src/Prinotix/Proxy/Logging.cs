/*
 * Forwards ILogging calls to a logger object created at run time from Prinotix.Logging.dll in this
 * assembly's folder. Instance must be read before any other member, because it loads that assembly
 * and sets the shared _proxy that the members call. Calls are bound at run time, so a member the
 * loaded type lacks fails only when it is called. Most overloads taking an exception turn it into
 * its ToString text before forwarding.
 */
using Prinotix.BaseInterface;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Prinotix.Proxy
{
    public sealed class Logging : ILogging
    {
        private static Logging _instance;
        private const string ASSEMBLY_NAME = "Prinotix.Logging";
        /// <summary>
        /// Dynamic because the loaded type is unknown at compile time; while it is null, every
        /// forwarding member throws.
        /// </summary>
        private static dynamic _proxy;

        public void SetLogFileName(string fileName)
        {
            _proxy.SetLogFileName(fileName);
        }

        public void Info(string message)
        {
            _proxy.Info(message);
        }
        public void Warn(Exception exception)
        {
            _proxy.Warn(exception?.ToString());
        }
        public void Warn(string message)
        {
            _proxy.Warn(message);
        }
        public void Error(string message)
        {
            _proxy.Error(message);
        }
        public void Error(Exception exception)
        {
            Error(exception?.ToString());
        }
        public void Error(string exception, string message, object value = null)
        {
            _proxy.Error(exception, message, value);
        }
        public void Error(Exception exception, string message, object value = null)
        {
            // The first argument becomes the exception text, a newline and the message, and the
            // message is passed again on its own; a null exception leaves only the newline and the
            // message.
            Error(exception?.ToString() + Environment.NewLine + message, message, value);
        }
        public void Fatal(string exception)
        {
            _proxy.Fatal(exception);
        }
        public void Fatal(Exception exception)
        {
            Fatal(exception?.ToString());
        }
        public void Debug<T>(T value)
        {
            _proxy.Debug(value?.ToString());
        }
        public void TraceDebug<T>(T value, int levels = 1, string message = null)
        {
            // not implemented
        }

        public bool Disabled
        {
            get => _proxy.Disabled;
            set => _proxy.Disabled = value;
        }
        public string Directory => _proxy.Directory;

        public static Logging Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                // Load the logging assembly and create its logger
                var path = Path.Combine(AssemblyDirectory, $"{ASSEMBLY_NAME}.dll");
                var instance = new Logging();
                // The type is looked up by the same name as the assembly and built with its
                // parameterless constructor.
                _proxy = Activator.CreateInstance(Assembly.LoadFrom(path).GetType(ASSEMBLY_NAME));

                // Stores this instance only if none is stored yet, so later reads return the
                // stored one.
                Interlocked.CompareExchange(ref _instance, instance, null);
                return _instance;
            }
        }

        private static string AssemblyDirectory =>
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// NoInlining keeps this method in its own stack frame, so frame 1 is the method that
        /// called it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethod()
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);
            return sf.GetMethod().Name;
        }

        public static string GetCallerInfo(
            [CallerMemberName] string method = "",
            [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0)
        {
            var file2 = Path.GetFileNameWithoutExtension(file);
            return $"{file2}.{method}:{line}";
        }
    }
}
