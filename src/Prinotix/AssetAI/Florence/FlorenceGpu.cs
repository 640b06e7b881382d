/*
 * Decides whether the Florence vision encoder may use a DirectML adapter and explains the
 * decision. It reads the Device setting from Settings.ini, where -1 means CPU and a missing value
 * gives -2. It then checks in turn that the DirectML runtime loads, that the adapter's memory can
 * be queried, that it is not integrated, and that it has at least 2048 MB free. Native load
 * failures are logged and reported as unavailable.
 */
using System;
using System.IO;
using Prinotix.AssetAI.TextSearch;
using Prinotix.Proxy;
using Prinotix.Settings;
using static Prinotix.Shared.AssetAI;

namespace Prinotix.AssetAI.Florence
{
    /// <summary>Resolves the video card used by the AI image captioning.</summary>
    internal static class FlorenceGpu
    {
        // The device setting uses -1 for the CPU.
        private const int SettingCpu = -1;

        private const string SettingsSection = "Settings";

        private const string SettingsFile = "Settings.ini";

        // Minimum free video memory for the vision encoder.
        private const long MinFreeVramMb = 2048;

        /// <summary>Gets the adapter index when the GPU can be used.</summary>
        public static bool TryGetAdapter(out int adapterId, out string reason)
        {
            adapterId = -1;

            try
            {
                int setting = IniSettings.GetIniSettingType<int>(Path.Combine(Constants.ConfigPath, SettingsFile), SettingsSection, "Device", -2);
                if (setting == SettingCpu)
                {
                    reason = "CPU is selected in Settings.ini";
                    return false;
                }

                if (!TextQueryPipeline.PinNativeOrt())
                {
                    reason = "the DirectML onnxruntime.dll is not available";
                    return false;
                }

                if (!Native.GetGpuMemoryInfo(setting, out GpuMemoryInfo info))
                {
                    reason = "cannot query the GPU memory";
                    return false;
                }

                if (info.isIntegrated != 0)
                {
                    reason = "the adapter is integrated";
                    return false;
                }

                // Example: a budget of 6144 MB with 4500 MB in use leaves 1644 MB, below the
                // minimum, so the GPU is refused.
                long freeMb = (long)info.budgetMB - (long)info.currentUsageMB;
                if (freeMb < MinFreeVramMb)
                {
                    reason = "not enough free VRAM (" + freeMb + " MB, need " + MinFreeVramMb + " MB)";
                    return false;
                }

                // The returned id comes from the memory query result, not from the setting itself.
                adapterId = info.deviceId;
                reason = "adapter " + info.deviceId + ", free VRAM " + freeMb + " MB";
                return true;
            }
            catch (Exception exception) when (exception is EntryPointNotFoundException || exception is DllNotFoundException || exception is BadImageFormatException)
            {
                reason = "native GPU support is not available: " + exception.Message;
                Logging.Instance.Debug("[Florence] " + reason);
                return false;
            }
        }
    }
}
