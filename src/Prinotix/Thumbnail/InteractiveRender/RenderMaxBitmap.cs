using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Classes;
using Prinotix.Drawing;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;

namespace Prinotix.Thumbnail.InteractiveRender
{
    /// <summary>
    /// Sample the thumbnails for files using MaxBitmap.
    /// </summary>
	public sealed class RenderMaxBitmap : RenderBase<ListViewItem>
	{
		#region Private Constants
		private const long BMM_SINGLEFRAME = -2000000L;

		private const int BMM_TRUE_64 = 7;

		private const int COPY_IMAGE_RESIZE_LO_QUALITY = 1;													// Lower quality image
		private const int COPY_IMAGE_RESIZE_HI_QUALITY = 2;													// Higher quality image
		#endregion
		
		#region Private Fields
		private readonly IBitmapTex texMapTemp;
		#endregion

		#region Constructor (s)
		/// <summary>
		/// Constructor.
		/// </summary>
		public RenderMaxBitmap()
		{
			IGlobal globalInterface = GlobalInterface.Instance;
			bool quietMode = globalInterface.COREInterface.SetQuietMode(true);

			texMapTemp = globalInterface.COREInterface13.CreateInstance(SClass_ID.Texmap, GlobalInterface.Instance.NewDefaultBitmapTex.ClassID) as IBitmapTex;
			
			globalInterface.COREInterface.SetQuietMode(quietMode);
		}
		#endregion
		
		#region Internal Methods
		protected override void RenderItems()
		{
			IRenderData<ListViewItem> data = null;
			Size imageSize = new Size(512, 512);

			while (RenderDataItems.Count > 0)
			{
				if (IsDisposed)
				{
					ClearRenderItems();
					return;
				}

				if (!TryPopRenderItem(out data))
				{
					continue;
				}
				if (!(data?.Item is ListItemBase) || string.IsNullOrWhiteSpace(data.OutputFile))
				{
					continue;
				}

				ListItemBase listItem = data.Item as ListItemBase;
				if (listItem == null)
				{
					continue;
				}

				// Check to see if we already have this thumbnail
				if (File.Exists(data.OutputFile))
				{
					if (!IsDisposed && listItem.Thumbnail == null)
					{
						listItem.HasThumbnail = ThumbFlag.ThumbSaved;
						listItem.Invalidate(true);
					}

					continue;
				}

				Image image = null;
				ThumbFlag result = ThumbFlag.ThumbFailed;

				// Wait until there isn't another render happening (render controller can interrupt this by not sending a signal)
				_pauseEvent.WaitOne(Timeout.Infinite);
				
				try
				{
					// An item that already failed is skipped, but execution still reaches the
					// OnAfterRenderItem call below and reports ThumbFailed for it again.
					if (listItem.HasThumbnail.HasFlag(ThumbFlag.ThumbFailed))
					{
						continue;
					}

					// Tells Render(item, ...) that a queued render is in progress, so an
					// interactive request waits briefly for it.
					isPauseOneRender = true;

					// Extract the bitmap info from the thumbnail
					// if we can't find the dimensions of the original file
					BitmapInfo bitmapInfo = default;
					// RenderData items may point to a separate preview file; any other item is
					// loaded from its own name.
					string fileName = data is RenderData rd ? rd.PreviewFile : data.Item.Name;
					var thumbnail = LoadBitmap(fileName, imageSize, ref bitmapInfo, data.StartFrame, 1);
					// BitmapInfo is only replaced when something was read and it differs, so the
					// description is not rebuilt on every render.
					if (bitmapInfo != default && listItem.BitmapInfo != bitmapInfo)
					{
						listItem.BitmapInfo = bitmapInfo;
						listItem.ItemData.UpdateDescription();
					}
					image = thumbnail is not { Length: > 0 } ? null : thumbnail[0];

					if (!string.IsNullOrWhiteSpace(data.OutputFile) && image != null)
					{
						result = ThumbFlag.ThumbRendered | ThumbFlag.ThumbSystemGenerated;
						// The image details are stored inside the saved thumbnail so they can be
						// read back without opening the source file.
						string imageTags = string.Join(Environment.NewLine, bitmapInfo.Format());

						// Set the thumbnail property to the image tags
						Prinotix.Drawing.Thumbnail.SetPropertyItem(image, imageTags);

						// Save the thumbnail to the output file
						Prinotix.Drawing.Thumbnail.SaveThumbnail(image, data.OutputFile);
					}
				}
				catch (Exception ex)
				{
					Logging.Instance.Error(ex);
				}

				// After disposal the image has no receiver, so it is disposed here rather than
				// handed on.
				if (!IsDisposed)
				{
					OnAfterRenderItem(data, result, image);
					isPauseOneRender = false;
				}
				else
				{
					image?.Dispose();
				}
			}
		}

		/// <summary>
		/// Retrieves the specified image or image sequence as <see cref="Image"/>.
		/// </summary>
		/// <param name="item">The item to evaluate.</param>
		/// <param name="renderSize">Image size.</param>
		/// <returns>An image.</returns>
		public override Image Render(ListViewItem item, int renderSize, int frame = 0)
		{
			var images = Render(item, item.Name, renderSize, frame, 1);
			return images is not { Length: > 0 } ? null : images[0];
		}
		
		/// <summary>
		/// Retrieves the specified image or image sequence as <see cref="Image"/>.
		/// </summary>
		/// <param name="item">The item to evaluate.</param>
		/// <param name="imageFile">The filename to load.</param>
		/// <param name="renderSize">Image size.</param>
		/// <param name="startFrame"><b>StartFrame</b> from <see cref="IBitmapInfo"/>.</param>
		/// <param name="numFrames">Number of frames to return as <see cref="Image"/>.</param>
		/// <returns>An image.</returns>
		public Image[] Render(ListViewItem item, string imageFile, int renderSize, int startFrame, int numFrames)
		{
			if (item == null)
			{
				return null;
			}

			try
			{
				// Pauses the queued rendering so this call and RenderItems do not use the shared
				// texture map at the same time.
				Pause();
				// The wait is capped at 10 checks of 200 ms, about 2 seconds, rather than 10
				// seconds; if the queued render is still running after that, loading goes ahead
				// anyway.
				const int secondsToDelay = 10;
				const int millisecondsDelay = secondsToDelay * 20;
				for (int i = 0; isPauseOneRender && i < secondsToDelay; i++)
				{
					Application.DoEvents();
					Thread.Sleep(millisecondsDelay);
				}

				if (IsDisposed || IsDisposing)
				{
					return null;
				}

				if (!(item is ListItemBase listItem))
				{
					return null;
				}

				Size imageSize = new Size(renderSize, renderSize);
				BitmapInfo bitmapInfo = default;
				Image[] thumbnail = LoadBitmap(imageFile, imageSize, ref bitmapInfo, startFrame, numFrames);
				
				if (bitmapInfo != default && listItem.BitmapInfo != bitmapInfo)
				{
					listItem.BitmapInfo = bitmapInfo;
					listItem.ItemData.UpdateDescription();
				}

				return thumbnail;
			}
			finally
			{
				// Resumes the queue even when loading throws or returns early.
				Resume();
			}
		}
		
		public override void Dispose()
		{
			base.Dispose();
		}
		#endregion
		
		#region Private Methods
		/// <summary>
		/// Native bitmap loading can corrupt process state; this attribute lets such exceptions
		/// reach callers' catch blocks instead of ending the process.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private Image[] LoadBitmap(string imagePath, Size imageSize, ref BitmapInfo bitmapData, int startFrame = 0, int numFrames = 1)
		{
			if (string.IsNullOrWhiteSpace(imagePath))
			{
				return null;
			}

			List<Image> imageFiles = new List<Image>();

			// Formats FreeImage can read skip the texture map entirely and always give a single
			// frame.
			if (Prinotix.Drawing.Thumbnail.Formats.IsFreeImageFormat(imagePath))
			{
				Image thumbnail = Prinotix.Drawing.Thumbnail.ThumbnailFromFile(imagePath, null, null, imageSize.Width);
				imageFiles.Add(thumbnail);
				bitmapData = BitmapInfo.GetBitmapInfo(thumbnail);
				return imageFiles.ToArray();
			}

			if (texMapTemp == null)
			{
				return null;
			}

			// Clamps startFrame to 0..frames-1 and numFrames to 1..frames-1. Example: 10 frames,
			// startFrame 12, numFrames 20 gives startFrame 9, numFrames 9, and returns 10 - 18 =
			// -8.
			int GetBitmapFrames(int bitmapFrames)
			{
				if (startFrame >= bitmapFrames)
				{
					startFrame = bitmapFrames - 1;
				}

				if (startFrame < 0)
				{
					startFrame = 0;
				}

				if (numFrames >= bitmapFrames)
				{
					numFrames = bitmapFrames - 1;
				}

				if (numFrames < 1)
				{
					numFrames = 1;
				}

				return bitmapFrames - (startFrame * 2);
			}

			IGlobal globalInterface = GlobalInterface.Instance;
			// Starts at 1, so the first branch always runs and the frame count is only read from
			// the file inside it.
			int bitmapFrames = 1;

			texMapTemp.SetMapName(imagePath, false);
			using (IBitmap bitmapOriginal = texMapTemp.GetBitmap(0))
			{
				if (bitmapOriginal?.Storage?.Bi == null)
				{
					return null;
				}

				Size originalSize = new Size(bitmapOriginal.Width, bitmapOriginal.Height);
				Size newSize = ImageUtils.GetSizedImageBounds(originalSize, imageSize);

				using (IBitmapInfo bitmapInfo = globalInterface.BitmapInfo.Create())
				{
					if (numFrames == 1 || bitmapFrames < 2)
					{
						bitmapInfo.Copy(bitmapOriginal.Storage.Bi);
						bitmapData = new BitmapInfo(bitmapInfo);
						bitmapFrames = GetBitmapFrames(bitmapInfo.NumberFrames);
						// The current frame has to be set on the info before GoTo, otherwise the
						// first frame would be read.
						bitmapInfo.SetCurrentFrame(startFrame);
						bitmapOriginal.GoTo(bitmapInfo);
						ResizeImage(bitmapInfo, bitmapOriginal, newSize, imageFiles);
						bitmapOriginal.Close(bitmapInfo);
						bitmapInfo.ResetPiData();
					}

					if (numFrames > 1 && bitmapFrames > 1)
					{
						// Spreads frames evenly. Example: 30 frames and 5 wanted gives 6, sampling
						// frames 6, 12, 18 and 24; the loop stops when the next index would reach
						// 30.
						int frameInterval = bitmapFrames / numFrames;
						if (frameInterval == 0)
						{
							frameInterval = 1;
						}

						for (int startIndex = frameInterval, frameIndex = 0; startIndex < bitmapFrames && frameIndex < numFrames; frameIndex++)
						{
							bitmapInfo.Copy(bitmapOriginal.Storage.Bi);
							bitmapInfo.SetCurrentFrame(startIndex);
							bitmapOriginal.GoTo(bitmapInfo);
							ResizeImage(bitmapInfo, bitmapOriginal, newSize, imageFiles);
							bitmapOriginal.Close(bitmapInfo);
							bitmapInfo.ResetPiData();
							startIndex += frameInterval;
						}
					}

					// Closes and releases the source bitmap through the manager, since the using
					// block alone does not remove it from the manager.
					bitmapOriginal.Close(bitmapInfo);
					bitmapInfo.ResetPiData();
					globalInterface.TheManager.DelBitmap(bitmapOriginal);
				}

				// Large sources leave big native and managed buffers behind, so a collection is
				// forced after them.
				if (originalSize.Width > 1200 || originalSize.Height > 1200)
				{
					GC.Collect();
				}

				return imageFiles.ToArray();
			}
		}

		private static bool ResizeImage(IBitmapInfo bitmapInfo, IBitmap bitmapOriginal, Size newSize, ICollection<Image> imageFiles, int quality = COPY_IMAGE_RESIZE_HI_QUALITY)
		{
			if (bitmapInfo == null)
			{
				return false;
			}

			IGlobal globalInterface = GlobalInterface.Instance;
			// The casts to ushort assume the size stays at 65535 or less.
			bitmapInfo.SetWidth((ushort) newSize.Width);
			bitmapInfo.SetHeight((ushort) newSize.Height);
			// The copy is made at 64-bit colour depth before it is converted to a .NET image.
			bitmapInfo.SetType(BMM_TRUE_64);
			using (IBitmap bitmap = globalInterface.TheManager.Create(bitmapInfo))
			{
				if (bitmap == null)
				{
					return false;
				}

				// quality is used for downsizing and the low quality mode for upsizing.
				bitmap.CopyImage(bitmapOriginal, quality, COPY_IMAGE_RESIZE_LO_QUALITY);

				try
				{
					Image image = CopyToBitmap(bitmap);
					if (image != null)
					{
						imageFiles.Add(image);
					}
				}
				catch (Exception e)
				{
					Logging.Instance.Error(e);
					return false;
				}
				finally
				{
					// The temporary bitmap is closed and released even when conversion fails, so
					// the manager does not keep it.
					bitmap.Close(bitmapInfo);
					globalInterface.TheManager.DelBitmap(bitmap);
				}
			}

			return true;
		}
		#endregion
	}
}
