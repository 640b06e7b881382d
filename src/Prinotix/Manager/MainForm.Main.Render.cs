using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Prinotix.Shared;
using Prinotix.Thumbnail;

namespace Prinotix.Manager;

/// <summary>
/// The main window's turntable of an animated 3D file, and its answers to the host's render,
/// drop, texture and reclassify requests.
/// </summary>
public sealed partial class MainForm
{
    /// <summary>
    /// The loop of the 3D render thread: the animated file the user played is rendered frame by frame into
    /// the animator (the frames also reach its list item as they come); then the thread waits until another
    /// file is played.
    /// </summary>
    private void RenderModel()
    {
        while (!Disposing && !IsDisposed && !IsClosing)
        {
            var item = renderItem?.Parent as ListItemBase;
            if (item != null && animator != null && animator.Target == item && item.ListView != null)
            {
                try
                {
                    render3D ??= new Render3D();
                    render3D.RenderFrame -= Render3D_RenderFrame;
                    render3D.RenderFrame += Render3D_RenderFrame;
                    double frames = BVH_NUM_FRAMES;
                    var images = render3D.GetAnimation(item.Name, new Size(256, 256), ref frames, out double framesPerSecond);
                    if (images.Count > 0 && animator != null && animator.Target == item)
                    {
                        animator.FramesPerSecond = framesPerSecond > 0 ? framesPerSecond : 25;
                        animator.AddImages(images, true, false);
                        if (renderItem != null && renderItem.Checked)
                            animator.Start(0);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex);
                }
            }

            // The thread waits until the user plays another file.
            while (animator != null && item != null && item == animator.Target && !IsClosing)
                Thread.Sleep(100);
            _waitHandle?.WaitOne();
            _waitHandle?.Reset();
        }
    }

    private Render3D _previewRender3D;

    /// <summary>
    /// A 3D file without a preview gets one rendered from its model (formats the 3D renderer reads); a picture
    /// that the host reads and .NET does not is read through the host's bitmaps (the explorer's RenderMaxBitmap).
    /// </summary>
    private void MaxScript_RenderPreview(object sender, Prinotix.Thumbnail.Render.RenderEventArgs<ListViewItem> e)
    {
        if (!(e.Item?.Item is ListItemBase item))
            return;
        if (!Render3D.IsExtensionSupported(Path.GetExtension(item.Name)))
        {
            string file = e.Item is Prinotix.Thumbnail.InteractiveRender.RenderData data ? data.PreviewFile : item.Name;
            if (!MaxScript.OnCanImportBitmap(file, false) || ExplorerPanel?.RenderMaxBitmap == null)
                return;
            // A caller that waits gets the picture; other requests are queued, and the picture goes to their output file.
            if (!e.SingleThread)
            {
                ExplorerPanel.RenderMaxBitmap.Render(e.Item);
                return;
            }
            e.Image = ExplorerPanel.RenderMaxBitmap.Render(item, file, e.Item.RenderSize, e.Item.StartFrame, 1)?.FirstOrDefault();
            e.ThumbFlag = e.Image == null ? ThumbFlag.Error : ThumbFlag.Rendered;
            return;
        }
        if (Render3D.Disable3dInteractiveRendering)
            return;
        try
        {
            _previewRender3D ??= new Render3D();
            e.Image = _previewRender3D.GetImage(item.Name, new Size(e.Item.RenderSize, e.Item.RenderSize));
            e.ThumbFlag = e.Image == null ? ThumbFlag.Error : ThumbFlag.Rendered;
        }
        catch (Exception ex)
        {
            Logging.Instance.Error(ex, item.Name);
            e.ThumbFlag = ThumbFlag.Error;
        }
    }

    /// <summary>A material dropped on scene objects is assigned to them in the host.</summary>
    private void MaxScript_DragDropMaterialsItems(object sender, DragDropMaterialsItemsEventArgs e)
    {
        var item = e.DragData?.ListItems?.OfType<MaterialListItem>().FirstOrDefault();
        var material = item?.MaterialInfo;
        if (material == null || material.AnimHandle == 0 || e.TargetNodeHandles.Length == 0)
        {
            e.Cancel = true;
            return;
        }

        MaxScript.OnExecuteMaxScript($"(local m = getAnimByHandle {material.AnimHandle}; if m != undefined and m.name == {Quote(item.Name)} do for h in #({string.Join(", ", e.TargetNodeHandles)}) do " +
                                     "(local n = getAnimByHandle h; if isValidNode n do n.material = m))", Plugin);
    }

    /// <summary>A texture map made from a dropped picture takes the size the texture options give (real-world or tiling).</summary>
    private void MaxScript_CreateTexture(object sender, CreateTextureEventArgs e)
    {
        var texture = e.TextureInfo;
        if (texture?.Texture == null)
            return;
        var options = PluginContext.Config.MergeOptions.Texture;
        bool realWorld = options.UseRealWorld == 1;
        float width = realWorld ? options.BitmapWidthRealWorld : options.BitmapWidth;
        float height = realWorld ? options.BitmapHeightRealWorld : options.BitmapHeight;
        if (options.BitmapProportions && texture.BitmapWidth > 0)
            height = width * texture.BitmapHeight / texture.BitmapWidth;
        texture.RealWorldScale = realWorld;
        texture.Width = width;
        texture.Height = height;
    }

    /// <summary>The files are sent to the AI indexer to be classified (models) or their colours read (pictures) again.</summary>
    private void MaxScript_ReclassifyFiles(object sender, ReclassifyFilesEventArgs e)
    {
        if (e.Files.Count == 0)
            return;
        string list = Path.GetTempFileName();
        File.WriteAllLines(list, e.Files, Encoding.UTF8);
        foreach (string file in e.Files)
            _lastClassifyFiles.Add(file);
        var mode = e.Type == AssetCategory.Textures ? Prinotix.Shared.AssetAI.AnalyzeMode.Colors : Prinotix.Shared.AssetAI.AnalyzeMode.Classify;
        Prinotix.Shared.AssetAI.SendArgumentsToRunningInstance(new[]
        {
            $"--{Prinotix.Shared.AssetAI.Arguments.filelist}\n{list}",
            $"--{Prinotix.Shared.AssetAI.Arguments.assetType}\n{e.Type}",
            $"--{Prinotix.Shared.AssetAI.Arguments.maxVersion}\n{MaxScript.MaxVersion}",
            $"--{Prinotix.Shared.AssetAI.Arguments.analyzeMode}\n{mode}",
        });
    }

    /// <summary>A colour label badge gets a frame in the list's text colour, so that a light label stays visible on a light preview.</summary>
    private void ExplorerFilesList_ItemControlDraw(object sender, ItemControlDrawEventArgs e)
    {
        var control = e.Item;
        if (control?.Parent == null || control.Overlay.IsEmpty || !control.Type.HasFlag(ItemControlType.OverLay1))
            return;
        var bounds = control.GetBounds(control.Parent.Bounds);
        using var pen = new Pen(ExplorerFilesList?.ForeColor ?? Color.Black);
        e.Graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
    }
}
