using System;
using System.Runtime.InteropServices;
using Prinotix.WinApi.Window;

namespace Prinotix.Manager
{
    /// <summary>
    /// The product's licence state, as the update check asks for it. Each product's licence
    /// answer comes from its native WinApi library through <see cref="DragDropTarget"/>; outside
    /// Windows those libraries are the stand-in of stubs/WinApi, which never reports a licence.
    /// </summary>
    public static partial class License
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "SetDllDirectoryW")]
        private static extern bool NativeSetDllDirectory(string path);

        /// <summary>
        /// Lets the product's native libraries load from the given folder. Outside Windows the
        /// runtime looks beside the assemblies already.
        /// </summary>
        public static void SetDllDirectory(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                NativeSetDllDirectory(path);
            }
        }

        /// <summary>
        /// A product with no WinApi library of its own has no licence to report.
        /// </summary>
        public static bool IsFullVersion(Product.Plugin plugin, bool checkOnline, int maxVersion)
        {
            try
            {
                return DragDropTarget.GetLicenseInfo(plugin);
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// The hash of the product's licence key. The key is kept by the product's licence library,
        /// which is not rebuilt here: no licence is ever reported, so there is no key to hash.
        /// </summary>
        public static string GetLicenseMd5(Product.Plugin plugin)
        {
            return string.Empty;
        }
    }
}
