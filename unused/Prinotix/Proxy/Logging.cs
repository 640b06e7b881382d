/*
 * Forwards every ILogging call to a logger object created from the Prinotix.Logging DLL inside a
 * separate application domain. The first read of Instance creates that domain under a lock,
 * creates the remote object into the static _proxy, and only then publishes the singleton. An
 * assembly-resolve handler on the current domain can load the logging DLL from beside this
 * assembly when normal binding fails. Calls reach the proxy through dynamic, so member names and
 * signatures are matched only at runtime.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Prinotix.Proxy
{
    using Prinotix.BaseInterface;
    /// <summary>
    /// 代理 Logging
    /// </summary>
    public sealed class Logging: ILogging
    {
        #region 私有成员

        /// <summary>
        /// Assigned only after _proxy has been created; while it is non-null, readers take the fast
        /// path and skip the lock.
        /// </summary>
        private static Logging _instance;
        private const string ASSEMBLY_NAME = "Prinotix.Logging";
        /// <summary>
        /// Held as dynamic, so each forwarded call binds by member name when it runs, and a missing
        /// member is reported only then.
        /// </summary>
        private static dynamic _proxy;
        private static readonly object LockObject = new object();

        #endregion

        #region 共有属性

        public static Logging Instance
        {
            get
            {
                if (_instance != null) return _instance;
                // Monitor is used instead of lock, so each return path must call Exit itself; a
                // failed load releases the lock before the exception propagates.
                Monitor.Enter(LockObject);
                // This second check after taking the lock is needed because another thread may
                // have finished initialization while this one waited.
                if (_instance != null)
                {
                    Monitor.Exit(LockObject);
                    return _instance;
                }
                // The logging DLL is expected to sit next to this assembly, for example
                // "<dir>\Prinotix.Logging.dll".
                string latestDllDir = Path.Combine(new[]
                {
                    AssemblyDirectory,
                    string.Format("{0}.dll", ASSEMBLY_NAME)
                });

                var instance = new Logging();

                try
                {
                    // The domain is created once and reused. If CreateInstanceFrom throws,
                    // _instance stays null, so the next read retries inside the existing domain.
                    if (DefaultAppDomain == null) LoadAppDomain();
                    _proxy = DefaultAppDomain.CreateInstanceFrom(latestDllDir, ASSEMBLY_NAME).Unwrap();
                }
                catch
                {
                    Monitor.Exit(LockObject);
                    throw;
                }
                // Published only after _proxy is assigned, so the unlocked check never sees an
                // instance without a proxy.
                Interlocked.Exchange(ref _instance, instance);

                //holding, Must unlock before materialized
                Monitor.Exit(LockObject);
                return _instance;
            }
        }

        #endregion

        #region App Domain

        /// <summary>
        /// 默认的应用程序域
        /// </summary>
        private static AppDomain DefaultAppDomain { get; set; }

        /// <summary>
        /// 生成应用程序域
        /// </summary>
        private static bool LoadAppDomain()
        {
            var setup = new AppDomainSetup();

            const string applicationName = "Prinotix.Log.Domain";
            setup.ApplicationName = applicationName;
            setup.ApplicationBase = AssemblyDirectory;

            // The new domain reuses the current domain's evidence and takes this assembly's folder
            // as its base, so the logger's own dependencies are probed there.
            DefaultAppDomain = AppDomain.CreateDomain(applicationName, AppDomain.CurrentDomain.Evidence, setup);
            // The handler is attached to the calling domain, not to the newly created one.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            return true;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            //This handler is called only when the common language runtime tries to bind to the assembly and fails.
            //尝试解析 ASSEMBLY_NAME
            if(!args.Name.Contains(ASSEMBLY_NAME)) return args.RequestingAssembly;

            try
            {
                //尝试使用当前路径加载
                var assembly = Assembly.Load(args.Name);
                if (assembly != null) return assembly;
            }
            catch
            {
                // For "Prinotix.Logging, Version=..., Culture=neutral" the first part gives
                // "<dir>\Prinotix.Logging.dll", where dir comes from this assembly's Location
                // rather than its CodeBase.
                var nameParts = args.Name.Split(',');
                var currentAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Assembly.LoadFrom(currentAssemblyPath + @"\" + nameParts[0].Trim() + ".dll");
            }
            finally
            {
                // This runs whether the try returns, falls through or the catch rethrows from
                // LoadFrom, so the handler removes itself after the first request for the logging
                // assembly.
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
            }
            return args.RequestingAssembly; // Fail
        }

        #endregion

        private static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI with escaped characters; unescaping its path turns "%20"
                // back into a space, so a folder such as "My App" resolves correctly.
                var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var uri = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }


        #region Implementation of ILogging

        /// <summary>
        /// _proxy is static, so these forwarding calls work only after Instance has loaded it.
        /// </summary>
        public void Info(string message)
        {
            _proxy.Info(message);
        }

        public void Warn(Exception value)
        {
            _proxy.Warn(value);
        }

        public void Warn(string message)
        {
            _proxy.Warn(message);
        }

        public void Error(string message)
        {
            _proxy.Error(message);
        }

        public void Error(Exception value)
        {
            _proxy.Error(value);
        }

        public void Error(Exception exception, string message, object value = null)
        {
            _proxy.Error(exception, message, value);
        }

        public void Fatal(Exception value)
        {
            _proxy.Fatal(value);
        }

        public void Debug<T>(T value)
        {
            // value is passed through dynamic dispatch, so the proxy's overload is chosen by the
            // runtime type of T.
            _proxy.Debug(value);
        }

        public bool Disabled
        {
            // Both reads and writes go straight to the proxy; nothing is cached here.
            get { return _proxy.Disabled; }
            set { _proxy.Disabled = value; }
        }

        public string Directory
        {
            get { return _proxy.Directory; }
        }

        #endregion
    }
}
