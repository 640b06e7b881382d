using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using Autodesk.Max;
using Prinotix.MaxOps;

namespace Prinotix.Thumbnail.InteractiveRender;

/// <summary>
/// The material previews rendered by the host's material editor renderer at the preview size of
/// the preferences, and the stamp that stands for a material the active renderer cannot show.
/// </summary>
internal static class MaterialSampleRender
{
    private static readonly ConditionalWeakTable<Image, object> IncompatiblePreviews = new();

    /// <summary>Edge length of a rendered preview (88, 128, 256 or 512).</summary>
    public static int PreviewSize { get; set; } = 88;

    /// <summary>Whether the host is rendering: a sample render then waits.</summary>
    public static bool IsRenderActive()
    {
        return MaxScript.OnExecuteMaxScript<bool>("(isRendering())", 0);
    }

    /// <summary>
    /// Renders the material's sample with the renderer and scales it to the size; without a renderer
    /// or an image from the host the status says that sample rendering is not to be had here.
    /// </summary>
    public static Bitmap Render(IMtlBase mtl, IRenderer renderer, int size, out SampleRenderStatus status, out string detail)
    {
        if (mtl == null || renderer == null)
        {
            status = SampleRenderStatus.Unsupported;
            detail = "no material editor renderer";
            return null;
        }

        using IPStamp stamp = mtl.CreatePStamp(PostageStampSize.matFull, true);
        if (stamp?.Image == null || stamp.Width < 5 || stamp.Image.Length < stamp.Width * stamp.Width * 3)
        {
            status = SampleRenderStatus.Unsupported;
            detail = "the renderer gave no sample image";
            return null;
        }

        var sample = new Bitmap(stamp.Width, stamp.Width);
        byte[] pixels = stamp.Image;
        for (int y = 0; y < stamp.Width; y++)
        {
            for (int x = 0; x < stamp.Width; x++)
            {
                // Rows are stored bottom-up, three bytes a pixel in BGR order.
                int i = ((stamp.Width - 1 - y) * stamp.Width + x) * 3;
                sample.SetPixel(x, y, Color.FromArgb(pixels[i + 2], pixels[i + 1], pixels[i]));
            }
        }

        status = SampleRenderStatus.Ok;
        detail = string.Empty;
        if (sample.Width == size)
            return sample;

        using (sample)
        {
            var scaled = new Bitmap(size, size);
            using (Graphics graphics = Graphics.FromImage(scaled))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(sample, 0, 0, size, size);
            }
            return scaled;
        }
    }

    /// <summary>Whether the exception says that the host lacks the sample render's functions.</summary>
    public static bool IsMissingApi(Exception exception)
    {
        return exception is MissingMethodException || exception is EntryPointNotFoundException
               || exception is NotImplementedException || exception is TypeLoadException;
    }

    /// <summary>A grey stamp with a cross: the active renderer cannot show the material.</summary>
    public static Image CreateIncompatiblePreview(int size)
    {
        size = Math.Max(8, size);
        var image = new Bitmap(size, size);
        using (Graphics graphics = Graphics.FromImage(image))
        using (var pen = new Pen(Color.FromArgb(150, 150, 150), Math.Max(1f, size / 32f)))
        {
            graphics.Clear(Color.FromArgb(70, 70, 72));
            graphics.DrawLine(pen, size / 4f, size / 4f, size * 3 / 4f, size * 3 / 4f);
            graphics.DrawLine(pen, size * 3 / 4f, size / 4f, size / 4f, size * 3 / 4f);
        }
        IncompatiblePreviews.Add(image, null);
        return image;
    }

    /// <summary>Whether the image is such a stamp (it is not kept as the material's preview).</summary>
    public static bool IsIncompatiblePreview(Image image)
    {
        return image != null && IncompatiblePreviews.TryGetValue(image, out _);
    }
}
