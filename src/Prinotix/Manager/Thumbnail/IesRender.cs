/*
 * Wraps a native IesRender.dll that draws light previews and light diagrams from IES files into
 * GDI bitmaps. Each result is copied into a managed Bitmap, and then the native handle is freed.
 * Before calling native code, each public method checks whether the DLL lies in a PATH folder
 * whose name contains a Plugin name. That result is cached until UpdatePaths clears it. The
 * methods return null when the DLL is not found or when the native call gives a zero handle.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.Proxy;

namespace Prinotix.Manager.Thumbnail {

    internal static class IesRender {
        private const string IES_RENDER_DLL = "IesRender.dll";
        private static bool? _isIesRender;
        /// <summary>
        /// This is the reference size for zoom: zoom is scaled by outputSize/512, so outputSize 256
        /// with zoom 2.5 passes 1.25.
        /// </summary>
        private const double MAX_IMAGE_SIZE = 512.0;

        [DllImport(IES_RENDER_DLL)]
        private static extern IntPtr RenderIes(string filename, int size, int cx, int cy, double rx = 0.0, double ry = 0.0,
            double rz = 0.0, double mult = 1.0, double dist = 0.1, double zoom = 1.0, bool exposive = false, int kelvin = 6300);

        [DllImport(IES_RENDER_DLL)]
        private static extern IntPtr RenderIesDiagram(string filename, int size, bool simple);

        [DllImport(IES_RENDER_DLL)]
        private static extern bool deleteIESBitmap(IntPtr handle);

        public static Bitmap GetIesImage(string filename, int outputSize, double intensity = 0.45, double wallDistance = 0.075, double zoom = 2.5, bool exposive = true,
            double xangle = 0.0, double yangle = 0.0, double zangle = 0.0, int kelvin = 6300) {
            if (!ExistIesDll()) return null;

            var delta = zoom * (outputSize / MAX_IMAGE_SIZE);
            var center = (int)(outputSize / 2.0);
            // The lamp sits just above centre: for 512 the value is 256 - 1/15 = 255.93, which
            // truncates to 255, and for 256 it is 127.97, which truncates to 127.
            var lampPosition = (int)(outputSize / 2.0 - outputSize / MAX_IMAGE_SIZE / 15.0);

            var p = RenderIes(filename, outputSize, center, lampPosition, xangle, yangle, zangle, intensity, wallDistance, delta, exposive, kelvin);
            if (p == IntPtr.Zero)
                return null;
            // FromHbitmap copies the pixels, so the native bitmap can be deleted right after this
            // and must not be deleted before it.
            var image = Image.FromHbitmap(p);
            deleteIESBitmap(p);
            return image;
        }

        /// <summary>
        /// Generates an image from IES data.
        /// </summary>
        public static Bitmap GetIesImage(string filename, int outputSize, int offsetX, int offsetY, double intensity = 0.45, double wallDistance = 0.075, double zoom = 2.5, bool exposive = true,
            double xangle = 0.0, double yangle = 0.0, double zangle = 0.0, int kelvin = 6300) {
            if (!ExistIesDll()) return null;

            var delta = zoom * (outputSize / MAX_IMAGE_SIZE);
            // Here the caller's offsets take the place of the centre and lamp position that the
            // other overload derives.
            var p = RenderIes(filename, outputSize, offsetX, offsetY, xangle, yangle, zangle, intensity, wallDistance, delta, exposive, kelvin);
            if (p == IntPtr.Zero)
                return null;
            var image = Image.FromHbitmap(p);
            deleteIESBitmap(p);
            return image;
        }

        public static Bitmap GetIesDiagramm(string filename, int outputSize, bool simple = false) {
            if (!ExistIesDll()) return null;

            // The simple flag is passed unchanged to the native renderer.
            var p = RenderIesDiagram(filename, outputSize, simple);
            if (p == IntPtr.Zero)
                return null;
            var image = Image.FromHbitmap(p);
            deleteIESBitmap(p);
            return image;
        }

        /// <summary>
        /// The first result is cached for the process lifetime, so installing the renderer later
        /// needs a restart. Only PATH folders whose name contains a Plugin enum name are checked. A
        /// folder that throws is logged and skipped.
        /// </summary>
        /// <summary>Looks for the renderer again (a plug-in's folder has joined the PATH).</summary>
        public static void UpdatePaths() => _isIesRender = null;

        private static bool ExistIesDll() {
            if (_isIesRender != null) return _isIesRender.Value;
            // Setting false before the scan caches a miss, so a PATH with no match is not scanned
            // again on later calls.
            _isIesRender = false;
            var plugins = Enum.GetNames(typeof(Plugin));
            // A missing PATH gives an empty list, and empty entries between separators are
            // dropped.
            var environmentPaths = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var path in environmentPaths) {
                try {
                    // A folder counts only if its path contains any Plugin enum name, compared
                    // without case, and it also holds the DLL.
                    if (!plugins.Any(plugin => path.IndexOf(plugin, StringComparison.OrdinalIgnoreCase) >= 0) ||
                        !File.Exists(Path.Combine(path, IES_RENDER_DLL))) continue;

                    _isIesRender = true;
                    return true;
                } catch (Exception ex) {
                    // A folder that throws is logged, and the scan moves on to the next one.
                    Logging.Instance.Error(ex);
                }
            }

            return _isIesRender.Value;
        }
    }
}
