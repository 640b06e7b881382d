/*
 * Renders images of IES light profiles through a native library and returns them as GDI+ bitmaps.
 * Each public method first checks, once per process, that the library is in a PATH folder whose
 * path names a plugin. It then calls the native renderer, builds a Bitmap from the returned handle
 * and frees that handle. Null is returned when the library is missing or the renderer gives no
 * handle.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Prinotix.Proxy;
using IO = System.IO;
namespace Prinotix.Manager.Thumbnail {
	internal static class IesRender
	{
		private const string IES_RENDER_DLL = "IesRender.dll";

		private static bool? _isIesRender;
		/// <summary>
		/// Reference size for zoom scaling: zoom is multiplied by outputSize / 512, so zoom 2.5 at
		/// 256 px becomes 1.25.
		/// </summary>
		private const double MAX_IMAGE_SIZE = 512D;

		#region DLL declarations

		[DllImport(IES_RENDER_DLL)]
		private static extern IntPtr RenderIes(string filename, int size, int cx, int cy,
			double rx = 0, double ry = 0, double rz = 0, double mult = 1, double dist = 0.1, double zoom = 1,
			bool exposive = false, int kelvin = 6300);

		[DllImport(IES_RENDER_DLL)]
		private static extern IntPtr RenderIesDiagram(string filename, int size, bool simple);

		[DllImport(IES_RENDER_DLL)]
		private static extern bool deleteIESBitmap(IntPtr handle);

		#endregion

		public static Bitmap GetIesImage(string filename, int outputSize, double intensity = 0.45, double wallDistance = 0.075, double zoom = 2.5, bool exposive = true, double xangle = 0, double yangle = 0, double zangle = 0, int kelvin = 6300)
		{

			if (!ExistIesDll())
				return null;

			double iesZoom = zoom * (outputSize / (double)MAX_IMAGE_SIZE);
			// The light centre is at half the output width and just above half the height: for 512
			// px, 256 - (1/15) truncates to 255.
			var size = (int)(outputSize / 2D);
			//offset the light toward the top of the image, eventually of use for preview images
			var position = (int)((outputSize / 2D) - ((outputSize / (double)MAX_IMAGE_SIZE) / 15.00D));

			IntPtr ies = RenderIes(filename, outputSize, size, position, xangle, yangle, zangle, intensity, wallDistance, iesZoom, exposive, kelvin);
			if (ies == IntPtr.Zero)
				return null;

			// FromHbitmap copies the image, so freeing the native handle right afterwards leaves
			// the returned Bitmap usable.
			Bitmap bmp = Image.FromHbitmap(ies);
			deleteIESBitmap(ies);
			return bmp;
		}

		/// <summary>
		/// Like the first overload, but the caller gives the light centre directly instead of the
		/// computed near-centre position.
		/// </summary>
		public static Bitmap GetIesImage(string filename, int outputSize, int offsetX, int offsetY, double intensity = 0.45, double wallDistance = 0.075, double zoom = 2.5, bool exposive = true, double xangle = 0, double yangle = 0, double zangle = 0, int kelvin = 6300)
		{

			if (!ExistIesDll())
				return null;


			double iesZoom = zoom * (outputSize / (double)MAX_IMAGE_SIZE);
			IntPtr ies = RenderIes(filename, outputSize, offsetX, offsetY, xangle, yangle, zangle, intensity, wallDistance, iesZoom, exposive, kelvin);
			if (ies == IntPtr.Zero)
				return null;

			Bitmap bmp = Image.FromHbitmap(ies);
			deleteIESBitmap(ies);
			return bmp;
		}

		public static Bitmap GetIesDiagramm(string filename, int outputSize, bool simple = false)
		{
			if (!ExistIesDll())
				return null;

			IntPtr ies = RenderIesDiagram(filename, outputSize, simple);
			if (ies == IntPtr.Zero)
				return null;

			Bitmap bmp = Image.FromHbitmap(ies);
			deleteIESBitmap(ies);
			return bmp;
		}

		private static bool ExistIesDll()
		{
			if (!_isIesRender.HasValue)
			{
				// The cache is set to false before the scan, so a failed search is remembered and
				// PATH is not scanned again in this process.
				_isIesRender = false;
				var allPluginNames = Enum.GetNames(typeof(Product.Plugin));
				string[] paths = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(new[] { IO.Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);

				for (int i = 0; i < paths.Length; i++)
				{
					string path = paths[i];
					try
					{
						// A folder counts only if its path contains some plugin enum name,
						// ignoring case, and it holds the DLL; errors from odd PATH entries are
						// logged and the scan continues.
						if (allPluginNames.Any(plugin => path.IndexOf(plugin, StringComparison.OrdinalIgnoreCase) >= 0) && IO.File.Exists(IO.Path.Combine(path, IES_RENDER_DLL)))
						{
							_isIesRender = true;
							return true;
						}
					}
					catch (Exception ex)
					{
						Logging.Instance.Error(ex);
					}
				}
			}
			return _isIesRender.Value;
		}
	}
}
