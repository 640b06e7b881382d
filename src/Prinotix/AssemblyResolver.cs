using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Prinotix
{
    public static partial class Helpers
    {
        public static class AssemblyResolver
        {
            /// <summary>
            /// Full paths of the known assemblies the resolver can supply.
            /// </summary>
            private static readonly List<string> _knownAssemblies = [];

            /// <summary>
            /// Combines each known assembly name with <paramref name="directory"/> and initializes the resolver with the resulting paths.
            /// </summary>
            /// <param name="directory">Directory that holds the known assemblies.</param>
            /// <param name="knownAssemblies">Assembly file names; the entries are replaced by their full paths.</param>
            public static void Initialize(string directory, string[] knownAssemblies)
            {
                // The array passed in is changed in place: each entry becomes directory plus name.
                if (knownAssemblies == null || knownAssemblies.Length == 0)
                {
                    return;
                }

                for (int i = 0; i < knownAssemblies.Length; i++)
                {
                    // Combine the directory with the known assembly name to get the full path.
                    knownAssemblies[i] = Path.Combine(directory, knownAssemblies[i]);
                }

                Initialize(knownAssemblies);
            }

            /// <summary>
            /// Initializes the assembly resolver by checking if the assemblies specified in the <paramref name="knownAssemblies"/> array 
            /// are already loaded in the current application domain (in-process DLLs). <br/>
            /// If they are already loaded, it will log a warning message.
            /// </summary>
            /// <param name="knownAssemblies">An array of known assembly names to be checked.</param>
            public static void Initialize(string[] knownAssemblies)
            {
                if (knownAssemblies == null || knownAssemblies.Length == 0)
                {
                    return;
                }

                var loadedMap = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

                // Only the first assembly with a given simple name is kept, so later duplicates
                // loaded under another version are ignored.
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var name = a.GetName().Name;
                    if (!loadedMap.ContainsKey(name))
                        loadedMap[name] = a;
                }

                foreach (var knownAssembly in knownAssemblies)
                {
                    // Paths accumulate across calls without duplicates, so calling this more than
                    // once adds to the set.
                    if (!_knownAssemblies.Contains(knownAssembly, StringComparer.OrdinalIgnoreCase))
                        _knownAssemblies.Add(knownAssembly);

                    // Check if the assembly is already loaded in the current application domain or if there is a name conflict.
                    var knownName = Path.GetFileNameWithoutExtension(knownAssembly);

                    if (loadedMap.TryGetValue(knownName, out var inProc))
                    {
                        Prinotix.Proxy.Logging.Instance.Warn($"[AssemblyResolver] Already loaded before resolver: {knownName} v{inProc.GetName().Version} from '{inProc.Location}'");
                    }
                }

                // Every known assembly not already loaded is loaded now by simple name, and load
                // failures are skipped quietly. A load that fails by name can still reach the
                // handler below.
                foreach (var knownAssembly in _knownAssemblies)
                {
                    var knownName = Path.GetFileNameWithoutExtension(knownAssembly);
                    if (!loadedMap.ContainsKey(knownName))
                    {
                        try
                        {
                            var asm = Assembly.Load(new AssemblyName(knownName));
                            Prinotix.Proxy.Logging.Instance.Info($"[AssemblyResolver] Made resident {knownName} v{asm.GetName().Version} from '{asm.Location}'");
                        }
                        catch { }
                    }
                }

                if (!TrySubscribeAlcResolving())
                {
                    // The handler is removed before it is added, so repeated calls subscribe it
                    // only once.
                    AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                    AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                }
            }

            private static bool _alcSubscribed;

            /// <summary>
            /// Tries to subscribe to the AssemblyLoadContext.Resolving event.
            /// </summary>
            /// <returns>true if the handler is subscribed; otherwise false.</returns>
            private static bool TrySubscribeAlcResolving()
            {
                if (_alcSubscribed)
                    return true;

                try
                {
                    // Avoids compile-time dependency on .NET Core AssemblyLoadContext
                    var alcType = Type.GetType("System.Runtime.Loader.AssemblyLoadContext, System.Runtime.Loader", throwOnError: false);
                    if (alcType == null)
                        return false;

                    var defaultAlc = alcType.GetProperty("Default", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                    var ev = alcType.GetEvent("Resolving");
                    if (defaultAlc == null || ev == null)
                        return false;

                    var method = typeof(AssemblyResolver).GetMethod(nameof(OnResolving), BindingFlags.NonPublic | BindingFlags.Static)!;
                    var handler = Delegate.CreateDelegate(ev.EventHandlerType!, method);
                    ev.AddEventHandler(defaultAlc, handler);
                    _alcSubscribed = true;
                    return true;
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Error(ex);
                    return false;
                }
            }

            private static Assembly? OnResolving(object context, AssemblyName requestedName)
            {
                var name = requestedName.Name + ".dll";

                // The match is by file-name suffix, so "Foo.dll" would also match a path ending in
                // "MyFoo.dll", and the first entry wins.
                var fullPath = _knownAssemblies.FirstOrDefault(assembly => assembly.EndsWith(name, StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrEmpty(fullPath))
                {
                    return null;
                }


                // If already loaded.
                var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, requestedName.Name, StringComparison.OrdinalIgnoreCase));
                if (loaded != null)
                {
                    Prinotix.Proxy.Logging.Instance.Info($"[AssemblyResolver] Resolved {requestedName.Name} -> resident v{loaded.GetName().Version} for requested v{requestedName.Version}");
                    return loaded;
                }

                if (!File.Exists(fullPath))
                {
                    return null;
                }

                try
                {
                    // LoadFrom loads into the load-from context.
                    var asm = Assembly.LoadFrom(fullPath);
                    Prinotix.Proxy.Logging.Instance.Info($"[AssemblyResolver] Resolved {requestedName.Name} -> bin v{asm.GetName().Version} from '{fullPath}'");
                    return asm;
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Error(ex);
                    return null;
                }
            }

            private static Assembly? CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
            {
                var requestedName = new AssemblyName(args.Name);
                return OnResolving(null, requestedName);
            }
        }
    }
}
