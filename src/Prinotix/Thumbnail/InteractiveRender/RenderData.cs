/*
 * Request objects for the render queue, each exposing through IRenderData<T> the item, output
 * file, render size and start frame. RenderData describes a list-view item with a preview file,
 * AnimationRenderData collects the rendered frames of an item and disposes their images, and
 * MaterialData describes an arbitrary object with a cache file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Thumbnail.InteractiveRender
{
    public struct RenderData : IRenderData<
        ListViewItem> {
        /// <summary>
        /// Uses the item's Name as the preview file and an empty output file, so a null item throws
        /// here.
        /// </summary>
        public RenderData(ListViewItem item, int renderSize)
            : this(item, item.Name, string.Empty, renderSize) {
        }

        public RenderData(ListViewItem item, string previewFile, string outputFile, int renderSize, int startFrame = 0) {
            Item = item;
            PreviewFile = previewFile;
            OutputFile = outputFile;
            RenderSize = renderSize;
            StartFrame = startFrame;
        }

        public string PreviewFile { get; }

        public ListViewItem Item { get; }

        public string OutputFile { get; }

        public int RenderSize { get; }

        public int StartFrame { get; }

        /// <summary>
        /// Falls back to the type name when Item is null; the other two types do the same.
        /// </summary>
        public override string ToString() => Item?.ToString() ?? base.ToString();
    }

    /// <summary>
    /// A class rather than a struct, so frames the renderer adds to Frames are seen by everyone
    /// holding the same request.
    /// </summary>
    public class AnimationRenderData : IRenderData<ListViewItem>, IDisposable
    {
        private bool _isDisposed;

        public AnimationRenderData(ListViewItem item, int renderSize, int numFrames, int startFrame = 0)
        {
            Item = item;
            OutputFile = string.Empty;
            RenderSize = renderSize;
            StartFrame = startFrame;
            NumFrames = numFrames;
            // Stays 0 until whoever fills Frames sets it.
            FramesPerSecond = 0;
            Frames = new List<Image>();
        }

        public ListViewItem Item { get; }

        public string OutputFile { get; }

        public int RenderSize { get; }

        public int StartFrame { get; }

        public int NumFrames { get; set; }

        public double FramesPerSecond { get; set; }

        public List<Image> Frames { get; }

        /// <summary>
        /// Disposes every frame image but leaves them in the list.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            foreach (var image in Frames)
            {
                image?.Dispose();
            }
        }

        public override string ToString() => Item?.ToString() ?? base.ToString();

        /// <summary>
        /// Runs only if Dispose was never called, and disposes the frame images itself.
        /// </summary>
        ~AnimationRenderData()
        {
            if (!_isDisposed)  // If GC called before Dispose
            {
                Dispose();
            }
        }
    }

    public readonly struct MaterialData : IRenderData<
        object> {
        public MaterialData(object item, string cacheFile, int matSize = 88) {
            Item = item;
            OutputFile = cacheFile;
            RenderSize = matSize;
            // Materials render a single image, so the start frame is always 0.
            StartFrame = 0;
        }

        public object Item { get; }

        public string OutputFile { get; }

        public int RenderSize { get; }

        public int StartFrame { get; }

        public override string ToString() => Item?.ToString() ?? base.ToString();
    }
}
