using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Prinotix.Tests
{
    /// <summary>
    /// The user's data folder (LOCALAPPDATA, under Mono XDG_DATA_HOME) of the test run: a new folder, set and fixed
    /// before any test runs, since the plug-in fixes its settings root the first time it is asked for and the log its
    /// folder with its first line. Test runs of other checkouts on the same machine then keep to their own settings,
    /// catalogues and logs; tests that change the data folder for a while don't take them along.
    /// </summary>
    internal static class DataHome
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            var dataHome = Path.Combine(Path.GetTempPath(), "prinotix-tests", "data-home-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            RuntimeHelpers.RunClassConstructor(typeof(Shared.PluginPaths).TypeHandle);
            Proxy.Logging.Instance.Info("Test run");
        }
    }
}
