using System;
using System.Linq;

namespace Prinotix
{
    /// <summary>
    /// Tells whether the code runs under a unit test runner rather than in the host.
    /// </summary>
    public static class UnitTestDetector
    {
        private static readonly string[] TestFrameworks = { "xunit", "nunit", "Microsoft.VisualStudio.TestPlatform" };

        public static bool IsInUnitTest { get; } = AppDomain.CurrentDomain.GetAssemblies()
            .Any(assembly => TestFrameworks.Any(name => assembly.FullName.StartsWith(name, StringComparison.OrdinalIgnoreCase)));
    }
}
