using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Prinotix.Thumbnail.Upscale
{
    /// <summary>
    /// Loads the native upscaler and the ONNX Runtime / DirectML libraries it depends on.
    /// </summary>
    /// <remarks>
    /// All absolute-path loads go through <c>LoadLibraryEx</c> with
    /// <c>LOAD_WITH_ALTERED_SEARCH_PATH</c> which makes the OS resolve the DLL's own
    /// dependencies from the directory that contains it.
    ///
    /// Runtime folder selection:
    ///   1. If <c>onnxruntime.dll</c> already lives in the plugin's AI folder, it wins.
    ///   2. Otherwise the shared bundle at
    ///      <c>%LocalAppData%\Prinotix\AI-Engines\bin\GPU</c> is used.
    ///   3. Fail with a clear <see cref="LastError"/> if neither path is populated.
    /// </remarks>
    internal static class UpscaleEngineLocator
    {
        internal const string ModelFileName = "x4plus_88px_fp16.onnx";
        internal const string EngineDirEnvironmentVariable = "PRINOTIX_UPSCALE_ENGINE_DIR";

        private const string OnnxRuntimeDll = "onnxruntime.dll";
        private const string DirectMlDll = "DirectML.dll";
        private const uint LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        private static readonly object SyncRoot = new object();
        private static bool _loaded;
        private static string _engineDirectory;
        private static string _modelPath;
        private static string _lastError;

        internal static string EngineDirectory
        {
            get { return _engineDirectory; }
        }

        internal static string ModelPath
        {
            get { return _modelPath; }
        }

        internal static string LastError
        {
            get { return _lastError; }
        }

        /// <summary>
        /// Idempotent and serialized by SyncRoot; after one success later calls return true without
        /// touching the disk, while a failed attempt leaves _loaded false so the next call retries
        /// from the start.
        /// </summary>
        internal static bool EnsureLoaded()
        {
            lock (SyncRoot)
            {
                if (_loaded)
                {
                    return true;
                }

                String pluginDir = GetPluginAiDirectory();
                _modelPath = pluginDir != null ? Path.Combine(pluginDir, ModelFileName) : null;
                // The model is checked before any native load so a missing file fails without
                // putting DLLs into the process.
                if (_modelPath == null || !File.Exists(_modelPath))
                {
                    _lastError = "Upscale model not found: " + (_modelPath ?? "<plugin dir unknown>");
                    return false;
                }

                String nativePath = Path.Combine(pluginDir, "Prinotix.Upscale.Native.dll");
                if (!File.Exists(nativePath))
                {
                    _lastError = "Native upscaler not found: " + nativePath;
                    return false;
                }

                // Borrow path: if another component already loaded onnxruntime.dll into this
                // process, skip our own runtime loads and use the resident module.
                bool borrowed = GetModuleHandle(OnnxRuntimeDll) != IntPtr.Zero;

                if (!borrowed)
                {
                    String runtimeDir = FindRuntimeDirectory(pluginDir);
                    if (runtimeDir == null)
                    {
                        _lastError = "onnxruntime.dll not found next to the plugin or in AI-Engines";
                        return false;
                    }

                    // DirectML.dll is loaded before onnxruntime.dll so the runtime's import of it
                    // binds to the copy in the same folder.
                    if (!TryLoad(Path.Combine(runtimeDir, DirectMlDll))
                        || !TryLoad(Path.Combine(runtimeDir, OnnxRuntimeDll)))
                    {
                        return false;
                    }
                }

                // The native upscaler is loaded only after the runtime, so its own import of
                // onnxruntime.dll binds to the module already resident.
                if (!TryLoad(nativePath))
                {
                    return false;
                }

                // Compatibility gate: a borrowed or outdated runtime may not match the native
                // upscaler -- refuse the native path rather than fault.
                if (!IsRuntimeCompatible(borrowed))
                {
                    return false;
                }

                // EngineDirectory is set only once every load and the probe have succeeded; until
                // then it stays null.
                _engineDirectory = pluginDir;
                _loaded = true;
                return true;
            }
        }

        /// <summary>
        /// Calls into the native library, so this must run only after TryLoad(nativePath) has
        /// succeeded. A result of zero or less counts as incompatible.
        /// </summary>
        private static bool IsRuntimeCompatible(bool borrowed)
        {
            int stride;
            try
            {
                stride = UpscaleNative.UpscaleProbeOrtApi();
            }
            catch (Exception ex)
            {
                _lastError = "ONNX Runtime probe failed: " + ex.Message;
                return false;
            }

            if (stride > 0)
            {
                return true;
            }

            // The message depends on whether the runtime was borrowed or loaded by this class from
            // its own folder.
            _lastError = borrowed
                ? "Incompatible onnxruntime.dll is already loaded in this process by another "
                  + "component - upscaling disabled to avoid a crash"
                : "onnxruntime.dll next to the plugin is too old for the native upscaler";

            return false;
        }

        /// <summary>
        /// Returns the override folder when set and existing, else the "AI" subfolder beside this
        /// assembly, or null if neither can be resolved.
        /// </summary>
        private static String GetPluginAiDirectory()
        {
            // Setting PRINOTIX_UPSCALE_ENGINE_DIR overrides the plugin location.
            try
            {
                String overridePath = Environment.GetEnvironmentVariable(EngineDirEnvironmentVariable);
                if (!String.IsNullOrEmpty(overridePath) && Directory.Exists(overridePath))
                {
                    return overridePath;
                }
            }
            catch (Exception)
            {
                // fall through to default
            }

            try
            {
                String assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (String.IsNullOrEmpty(assemblyDir))
                {
                    return null;
                }
                return Path.Combine(assemblyDir, "AI");
            }
            catch (Exception ex)
            {
                _lastError = "Cannot resolve plugin directory: " + ex.Message;
                return null;
            }
        }

        private static String FindRuntimeDirectory(String pluginAiDir)
        {
            // A runtime in the plugin's AI folder wins over the shared bundle under
            // LocalApplicationData.
            if (pluginAiDir != null && File.Exists(Path.Combine(pluginAiDir, OnnxRuntimeDll)))
            {
                return pluginAiDir;
            }

            try
            {
                String localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                String path = Path.Combine(localAppData, "Prinotix\\AI-Engines\\bin\\GPU");
                if (File.Exists(Path.Combine(path, OnnxRuntimeDll)))
                {
                    return path;
                }
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Sets _lastError on failure; a handle that is returned is never freed, so the library
        /// stays loaded for the life of the process.
        /// </summary>
        private static bool TryLoad(String path)
        {
            if (!File.Exists(path))
            {
                _lastError = "Missing native library: " + path;
                return false;
            }

            // LOAD_WITH_ALTERED_SEARCH_PATH tells the OS to resolve the DLL's transitive
            // imports from the directory of the DLL being loaded.
            IntPtr handle = LoadLibraryEx(path, IntPtr.Zero, LOAD_WITH_ALTERED_SEARCH_PATH);
            if (handle == IntPtr.Zero)
            {
                int err = Marshal.GetLastWin32Error();
                _lastError = "LoadLibraryEx failed for " + path + " (win32 error " + err + ")";
                return false;
            }

            return true;
        }
    }
}
