using Autodesk.Max;
using System;
using ManagedServices;
using System.Drawing;
using Prinotix.Manager.Properties;
using System.Diagnostics.Contracts;
using Prinotix.Classes.Extensions;
using Prinotix.Proxy;
using Material = Prinotix.Manager.Assets.Properties.Material;
using MaterialSuperClass = Prinotix.Manager.Assets.Properties.MaterialSuperClass;

namespace Prinotix.Manager.Thumbnail
{
	public static class Materials
	{
		/// <summary>
		/// The different types of materials. Scene, MaterialEditor or Selection.
		/// </summary>
		public enum MaterialType
		{
			Scene,
			MatEditor,
			Selection,
		}

		/// <summary>
		/// The different sizes of materials thumbnail.
		/// </summary>
		public enum MaterialSize
		{
			/// <summary>
			/// Values are passed straight to CreatePStamp as its size argument, so they must not be
			/// renumbered.
			/// </summary>
			Tiny = 2,
			Small = 0,
			Large = 1
		}

		internal static bool DisableRenderMaterial;

		private static readonly object _lockObject = new object();
		/// <summary>
		/// Gets the image of a slot material.
		/// </summary>
		/// <param name="materialInfo">slot to get the image from.</param>
		/// <param name="size">the image size we want.</param>
		/// <returns>The image of the slot material.</returns>
		public static Bitmap GetMaterialThumbnail(Material materialInfo, int size = 88)
		{
			// One lock serialises all thumbnail requests; GetThumbnail and GetBitmap take no lock
			// of their own.
			lock (_lockObject)
			{
				// Returns null when rendering is turned off or the material's bitmap is missing.
				if (!DisableRenderMaterial && (!materialInfo.MissingBitmap))
				{
					if (materialInfo.SuperClass.HasAnyEnum(MaterialSuperClass.MissingBitmap, MaterialSuperClass.MissingMap))
					{
						// create the bitmap
						var bitmap = new Bitmap(size, size);
						using (Graphics g = Graphics.FromImage(bitmap))
						{
							// fill in black
							g.FillRectangle(Brushes.Black, 0, 0, size, size);

							// compute the font size
							float fontSize = (size > 88) ? size / 20f : size / 9f;

							using (var font = new Font(new FontFamily("Tahoma"), fontSize, FontStyle.Bold))
							{
								// use a Rectangle to center the text
								var rectangle = new RectangleF(Point.Empty, bitmap.Size);
								using (StringFormat sf = new StringFormat(StringFormatFlags.FitBlackBox)
								{
									Alignment = StringAlignment.Center,
									LineAlignment = StringAlignment.Center,
									Trimming = StringTrimming.Word
								})
								{
									// draw the value
									g.DrawString(materialInfo.Localizedname + " class", font, new SolidBrush(Color.FromArgb(0x8C, 0xA0, 0xA0, 0xA0)), rectangle, sf);
								}
							}
						}
						return bitmap;
					}
					else
					{
						// Requests above 32 px use the large stamp, 25 to 32 px the small one and
						// 24 px or less the tiny one; the stamp is not scaled to the requested
						// size.
						var materialSize = size > 32 ?
													MaterialSize.Large :
													size > 24 ?
														MaterialSize.Small :
														MaterialSize.Tiny;

						var material = GetThumbnail(materialInfo, materialSize);
						return material;
					}
				}
			}
			return null;
		}

		static private Bitmap GetThumbnail(Material materialInfo, MaterialSize matSize)
		{
			// A zero handle means no scene object to look up.
			if (materialInfo.AnimHandle == 0)
				return null;

			// get the Animatable from its handle
			using (var animatable = GlobalInterface.Instance.Animatable.GetAnimByHandle((UIntPtr)materialInfo.AnimHandle))
			{
				if (animatable == null || !GlobalInterface.Instance.IsMtlBase(animatable))
				{
					return null;
				}

				// retrieve the thumbnail
				return GetBitmap(animatable as IMtlBase, matSize);
			}
		}
		#region CheckRenderer

		/// <summary>
		/// Gets a value indicating whether the material and the CAD renderer are compatible.
		/// </summary>
		/// <param name="materialInfo">material to get the info from.</param>
		/// <returns>
		/// A value indicating whether the material and the CAD renderer are compatible.
		/// </returns>
		static private Boolean AreMtlAndRendererCompatible(Material materialInfo)
		{
			// target thumbnails do not requires to switch back and from the mental ray renderer
			if((materialInfo.SuperClass) == MaterialSuperClass.Texture)
			{
				return true;
			}

			// check if the material is compatible
			return MaxscriptSDK.ExecuteBooleanMaxscriptQuery(String.Format("try(    local rend = if renderers.medit_locked then renderers.current else renderers.medit;    local isSupport = areMtlAndRendererCompatible(getAnimByHandle {0}) renderer:rend;    if (not isSupport and classOf rend == Vray and classOf VRayRT == RendererClass) do         isSupport = areMtlAndRendererCompatible(getAnimByHandle {0}) renderer:VRayRT;    isSupport)catch(false);", materialInfo.AnimHandle));
		}

		#endregion

		/// <summary>
		/// Creates a bitmap from a Material thumbnail
		/// </summary>
		/// <param name="mtl">Material to get PStamp from.</param>
		/// <param name="matSize">Size of the PStamp.</param>
		static private Bitmap GetBitmap(IMtlBase mtl, MaterialSize matSize)
		{
			if (mtl == null)
				return null;

			using (IPStamp PStamp = mtl.CreatePStamp((int)matSize, true))
			{
				// something wrong happenned
				if (PStamp == null)
					return null;

				// retrieve the data
				byte[] data = PStamp.Image;

				int size = PStamp.Width;
				var bitmap = new Bitmap(size, size);
				int rgbPixelWidth = size * 3;
				int rgbPixelsHeightHandledIndex = 0;
				// Pixel data is BGR rows stored bottom-up: each pass reads one row of width×3
				// bytes and writes it from the bottom of the bitmap upward. This assumes a square
				// stamp with no row padding.
				while (rgbPixelsHeightHandledIndex < data.Length)
				{
					size--;
					int w = 0;
					for (int i = rgbPixelsHeightHandledIndex; i < rgbPixelsHeightHandledIndex + rgbPixelWidth - 1; i += 3)
					{
						// Bytes are read in B, G, R order and passed to FromArgb as R, G, B.
						Color color = Color.FromArgb(data[i + 2], data[i + 1], data[i]);
						bitmap.SetPixel(w, size, color);
						w++;
					}
					rgbPixelsHeightHandledIndex += rgbPixelWidth;
				}
				return bitmap;
			}
		}

		static private MaterialSuperClass GetMaterialSuperClass(IMtlBase mtl)
		{
			MaterialSuperClass superClass;
			switch (mtl.SuperClassID)
			{
				case SClass_ID.Material:
					// A class name starting with "Missing" marks a material or map whose plugin
					// class is not present.
					superClass = mtl.ClassName.StartsWith("Missing") ? MaterialSuperClass.MissingBitmap : MaterialSuperClass.Material;
					break;
				case SClass_ID.Texmap:
					superClass = mtl.ClassName.StartsWith("Missing") ? MaterialSuperClass.MissingMap : MaterialSuperClass.Texture;
					break;
				default:
					superClass = MaterialSuperClass.Unknown;
					break;
			}
			return superClass;
		}
	}
}
