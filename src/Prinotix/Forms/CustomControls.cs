using System.ComponentModel;
using System.Diagnostics;

namespace Prinotix.Forms
{
    /// <summary>
    /// Helpers shared by the custom controls.
    /// </summary>
    public static class CustomControls
    {
        private static bool? _isInDesignMode;

        /// <summary>
        /// True when the controls are created by a forms designer rather than by the running program.
        /// </summary>
        public static bool IsInDesignMode()
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return true;

            if (_isInDesignMode == null)
            {
                using (var process = Process.GetCurrentProcess())
                    _isInDesignMode = process.ProcessName.ToLowerInvariant() == "devenv";
            }
            return _isInDesignMode.Value;
        }
    }
}
