/*
 * Declares the P/Invoke surface of the native upscaler library: status codes, the sequential
 * structs passed across the boundary, and cdecl entry points. UpscaleInit takes a model path, an
 * optional cache directory and load parameters. UpscaleRun reads an array of BGRA images and fills
 * a matching output array, which is then handed back through FreeResults. GetLastError copies the
 * native error text into a managed string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Prinotix.Thumbnail.Upscale
{
    internal static class UpscaleNative
    {
        internal const string DllName = "Prinotix.Upscale.Native.dll";

        /// <summary>
        /// The native calls return plain ints, so results are compared against these values after a
        /// cast.
        /// </summary>
        internal enum UpscaleStatus
        {
            Ok              = 0,
            NotInitialized  = 1,
            ModelNotFound   = 2,
            GpuUnavailable  = 3,
            Cancelled       = 4,
            InvalidArg      = 5,
            Failed          = 6,
        }

        /// <summary>
        /// Pack = 4 with only int fields gives three consecutive 4-byte fields that must match the
        /// native struct exactly.
        /// </summary>
        /// <summary>How the session runs its graph; the value goes into UpscaleLoadParams.ExecutionMode.</summary>
        internal static class UpscaleExecutionMode
        {
            internal const int Adaptive = 0;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct UpscaleLoadParams
        {
            public int DeviceId;
            public int ThreadPriority;
            public int ExecutionMode;
        }

        /// <summary>
        /// BgraData points at rows of 4 bytes per pixel, and Stride is the byte distance between
        /// rows; a 100-pixel-wide image needs at least 400.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct UpscaleImageIn
        {
            public IntPtr BgraData;
            public Int32  Width;
            public Int32  Height;
            public Int32  Stride;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct UpscaleImageOut
        {
            public IntPtr BgraData;
            public Int32  Width;
            public Int32  Height;
            public Int32  Stride;
        }

        /// <summary>
        /// Both strings are marshalled as UTF-8 explicitly, so the Ansi CharSet does not affect
        /// them. The params struct is passed by value.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl,
                   CharSet = CharSet.Ansi)]
        internal static extern int UpscaleInit(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string modelPath,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string optCacheDir,
            UpscaleLoadParams loadParams,
            int inputSize,
            int scale);

        // ONNX Runtime ABI check; returns a positive value when the loaded runtime is compatible.
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int UpscaleProbeOrtApi();

        /// <summary>
        /// I1 reads the return as a one-byte bool instead of the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool UpscaleIsReady();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int UpscaleGetDeviceId();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int UpscaleWarmUp(int batchSize);

        /// <summary>
        /// [In] copies images toward native code only, while [In, Out] copies the entries that
        /// native code fills back into outImages after the call.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int UpscaleRun(
            [In] UpscaleImageIn[] images,
            int count,
            [In, Out] UpscaleImageOut[] outImages);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl,
                   EntryPoint = "UpscaleFreeResults")]
        private static extern void UpscaleFreeResultsNative(
            [In, Out] UpscaleImageOut[] outImages, int count);

        /// <summary>
        /// A null array or a count of zero or less skips the native call; otherwise count is passed
        /// as given.
        /// </summary>
        internal static void FreeResults(UpscaleImageOut[] outImages, int count)
        {
            if (outImages == null || count <= 0)
            {
                return;
            }

            UpscaleFreeResultsNative(outImages, count);
        }

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UpscaleSetAntiRing(int tolerance);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UpscaleSetOutputSize(int size);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UpscaleCancel();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UpscaleResetCancel();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UpscaleShutdown();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl,
                   EntryPoint = "UpscaleGetLastError")]
        private static extern int UpscaleGetLastErrorNative(byte[] buffer, int bufferLen);

        /// <summary>
        /// Reads up to 1024 bytes of UTF-8 text. A length of zero or less, or any exception, gives
        /// an empty string, so callers never get an exception from this call.
        /// </summary>
        internal static string GetLastError()
        {
            try
            {
                byte[] buf = new byte[1024];
                int len = UpscaleGetLastErrorNative(buf, buf.Length);
                return len > 0 ? Encoding.UTF8.GetString(buf, 0, len) : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
