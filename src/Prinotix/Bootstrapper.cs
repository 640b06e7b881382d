/*
 * Builds full paths for six dependency DLLs inside one folder and passes them to
 * AssemblyResolver.Initialize. Every overload ends in that same call; they differ only in where
 * the paths come from.
 */
using System;
using System.IO;
using System.Reflection;
using static Prinotix.Helpers;

namespace Prinotix
{
    public static class Bootstrapper
    {
        public static void InitializeDependencies(string binDirectory)
        {
            // The paths are only combined here, and nothing checks that the files exist before
            // they are handed on.
            string memoryDll = Path.Combine(binDirectory, "System.Memory.dll");
            string compilerServicesDll = Path.Combine(binDirectory, "System.Runtime.CompilerServices.Unsafe.dll");
            string loggingDll = Path.Combine(binDirectory, "Microsoft.Extensions.Logging.Abstractions.dll");
            string diagnosticDll = Path.Combine(binDirectory, "System.Diagnostics.DiagnosticSource.dll");
            string buffersDll = Path.Combine(binDirectory, "System.Buffers.dll");
            string asyncDll = Path.Combine(binDirectory, "Microsoft.Bcl.AsyncInterfaces.dll");

            AssemblyResolver.Initialize(new[]
            {
                memoryDll,
                compilerServicesDll,
                loggingDll,
                diagnosticDll,
                buffersDll,
                asyncDll
            });
        }

        public static void InitializeDependencies()
        {
            // Uses the folder of the assembly containing this code, so the six DLLs are expected
            // to sit beside it.
            string binDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            InitializeDependencies(binDir);
        }

        /// <summary>
        /// Forwards caller-chosen paths unchanged, skipping the fixed list of six names.
        /// </summary>
        public static void InitializeDependencies(string[] assemblyPaths)
        {
            AssemblyResolver.Initialize(assemblyPaths);
        }
    }
}
