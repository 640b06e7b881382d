/*
 * Renders material thumbnails, both for a queue of list items and tree nodes and on demand through
 * Render. GetMaterialThumbnail turns a material's anim handle into a Max animatable and routes it
 * by kind. Manager and scene classes get a drawn text tile, texmaps go to RenderTexMap, and
 * materials go to RenderBitmap. RenderBitmap first tries RenderSample on the thread that owns a
 * shared hidden control, then falls back to a postage stamp. Static flags shared by every instance
 * feed UpdatePreviewThreshold, which publishes the expected preview sizes to
 * MaterialPreviewUpscaleHook. A queue generation counter lets a queue clear cancel renders already
 * in progress.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Manager.ShellControls;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Forms.Extensions;
using Prinotix.Thumbnail;
using Prinotix.Drawing;
using Prinotix.Proxy;
using Prinotix.Classes.Extensions;

namespace Prinotix.Thumbnail.InteractiveRender
{
    public sealed class RenderMaterial : RenderBase<object>, IDisposable
    {
        /// <summary>
        /// Shared by all instances and created on the thread that runs the constructor.
        /// RenderSample marshals sample renders to that thread through InvokeIfNeeded.
        /// </summary>
        static volatile Control _mainThreadInvoker;
        /// <summary>
        /// Once set by an Unsupported result, RenderBitmap skips RenderSample from then on; no code
        /// here clears it.
        /// </summary>
        static volatile bool _sampleRenderUnsupported;
        // Set when the active renderer crashes on the sample node, so PStamp is used instead.
        // Cleared again once a sample render goes through.
        static volatile bool _currentRendererCrashed;

        // Invalidates queued work when the render queue is cleared.
        int _queueGeneration;

        // A background sample render gives up after this many retries, when another render
        // is still active.
        const int BusyRetries = 240;

        /// <summary>
        /// When set, RenderItems drops the whole queue and GetMaterialThumbnail returns null for
        /// every material.
        /// </summary>
        static volatile bool _disableRenderMaterial = false;

        /// <summary>Edge length of a full-size PStamp preview.</summary>
        const int PStampPreviewSize = 88;
        /// <summary>
        /// True only while PreviewRenderSize was last set to exactly 88. It sends RenderBitmap
        /// straight to CreatePStamp.
        /// </summary>
        static volatile bool _pstampMode = false;

        /// <summary>
        /// A window handle belongs to the thread that creates it, so the first instance (or the one
        /// after the control is lost) decides which thread runs sample renders.
        /// </summary>
        public RenderMaterial()
        {
            Control invoker = _mainThreadInvoker;
            if (invoker == null || invoker.IsDisposed || !invoker.IsHandleCreated)
            {
                Control control = new Control();
                control.CreateControl();
                _mainThreadInvoker = control;
            }
            UpdatePreviewThreshold();
        }

        /// <summary>
        /// Cancellation for on-demand Render. Unlike QueueItemCancellation it ignores the queue
        /// generation, so clearing the queue does not stop it.
        /// </summary>
        private bool IsRenderCancelled()
        {
            return IsDisposed || IsDisposing;
        }

        /// <summary>
        /// Bumping the counter makes every cancellation closure captured before the clear report
        /// true, so a RenderSample retry loop for a stale item stops at its next check.
        /// </summary>
        protected override void OnRenderQueueCleared()
        {
            base.OnRenderQueueCleared();
            Interlocked.Increment(ref _queueGeneration);
        }

        /// <summary>
        /// For example, a closure captured at generation 3 returns false until a clear raises the
        /// counter to 4, then returns true for good.
        /// </summary>
        private Func<bool> QueueItemCancellation(int generation)
        {
            return () => IsDisposed || IsDisposing || Volatile.Read(ref _queueGeneration) != generation;
        }

        internal static bool DisableRenderMaterial
        {
            get
            {
                return _disableRenderMaterial;
            }
            set
            {
                _disableRenderMaterial = value;
                // The disable flag changes MinimumRenderedPreviewSize, so the hook sizes are
                // recomputed on every set.
                UpdatePreviewThreshold();
            }
        }

        /// <summary>Edge length of the rendered material preview. 88 selects PStamp mode.</summary>
        internal static int PreviewRenderSize
        {
            get
            {
                return MaterialSampleRender.PreviewSize;
            }
            set
            {
                // Setting 88 turns PStamp mode on and both hook sizes become 0. Setting 128 turns
                // it off, and both become 128 unless another flag is set.
                _pstampMode = value == PStampPreviewSize;
                MaterialSampleRender.PreviewSize = value;
                UpdatePreviewThreshold();
            }
        }

        private static void UpdatePreviewThreshold()
        {
            // The minimum drops to 0 if any of the four flags is set, while the rendered size
            // ignores the disable flag. For example, with only the disable flag set and
            // PreviewSize 128, the minimum is 0 and the rendered size stays 128.
            MaterialPreviewUpscaleHook.MinimumRenderedPreviewSize =
                _disableRenderMaterial || _sampleRenderUnsupported || _currentRendererCrashed || _pstampMode
                    ? 0
                    : MaterialSampleRender.PreviewSize;
            MaterialPreviewUpscaleHook.RenderedPreviewSize =
                _sampleRenderUnsupported || _currentRendererCrashed || _pstampMode
                    ? 0
                    : MaterialSampleRender.PreviewSize;
        }

        /// <summary>
        /// While the queue worker has isPauseOneRender set, this waits up to ten 200 ms rounds
        /// (about 2 s), pumping messages so pending work on this thread can run. After that it
        /// renders anyway.
        /// </summary>
        public override Image Render(object item, int renderSize, int frame = 0)
        {
            for (int i = 0; isPauseOneRender && i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(200);
            }

            if (IsDisposed || IsDisposing)
                return null;

            return GetMaterialThumbnail(item as Prinotix.Manager.Assets.Properties.Material, renderSize, IsRenderCancelled);
        }

        /// <summary>
        /// Drains the queue on the worker. Each item is either skipped, kept because its file is
        /// current, or rendered and reported through OnAfterRenderItem.
        /// </summary>
        protected override void RenderItems()
        {
            IRenderData<object> item;

            if (IsDisposed || IsDisposing) return;

            while (RenderDataItems.Count > 0)
            {
                // ClearRenderItems empties the queue, so the continue ends the loop on its next
                // condition check.
                if (DisableRenderMaterial)
                {
                    ClearRenderItems();
                    continue;
                }

                if (IsDisposed)
                {
                    ClearRenderItems();
                    return;
                }

                // If the pop fails or the item has no output file or payload, the else branch
                // waits 10 ms on the pause event before retrying.
                if (TryPopRenderItem(out item) &&
                    item != null &&
                    string.IsNullOrWhiteSpace(item.OutputFile) == false &&
                    item.Item != null &&
                    DisableRenderMaterial == false
                    )
                {
                    // CompareExchange with 0 and 0 reads the counter atomically without changing
                    // it. The value is taken before rendering, so a clear during the render
                    // cancels this item.
                    var cancelGeneration = Interlocked.CompareExchange(ref _queueGeneration, 0, 0);
                    var cancellation = QueueItemCancellation(cancelGeneration);
                    // Stays null when the payload is neither a MaterialListItem nor a
                    // MaterialNode; it is only passed to the stale-preview check.
                    var materialInfo = (item.Item as MaterialListItem)?.MaterialInfo ?? (item.Item as MaterialNode)?.MaterialInfo;

                    // An existing thumbnail is kept unless the hook reports it as a stale rendered
                    // preview; a list item with no image is marked Error.
                    if (File.Exists(item.OutputFile) && MaterialPreviewUpscaleHook.IsStaleRenderedPreview(materialInfo, item.OutputFile) == false)
                    {
                        if (IsDisposed == false && item.Item is MaterialListItem listItem && listItem.Thumbnail == null)
                        {
                            listItem.HasThumbnail = ThumbFlag.Error;
                            listItem.Invalidate(true);
                        }
                    }
                    else
                    {
                        Image image = null;
                        var thumbFlag = ThumbFlag.Cancel;

                        // A timeout of -1 blocks for as long as the worker is paused.
                        _pauseEvent.WaitOne(-1);

                        try
                        {
                            // Returning here leaves the popped item without an OnAfterRenderItem
                            // call.
                            if (IsDisposed || IsDisposing) return;

                            // Tells the on-demand Render that a queued item is in progress, so it
                            // waits briefly.
                            isPauseOneRender = true;

                            if (item.Item is MaterialListItem listItem)
                            {
                                // A continue inside try jumps to the next loop pass, so detached
                                // or cancelled items get no OnAfterRenderItem call.
                                if (listItem.ListView == null || listItem.HasThumbnail.HasFlag(ThumbFlag.Cancel))
                                {
                                    //Skip rendering
                                    isPauseOneRender = false;
                                    continue;
                                }

                                // Uses the size stored with the queued item, not
                                // PreviewRenderSize. Payloads of other types leave image null and
                                // are reported with the Cancel flag.
                                image = GetMaterialThumbnail(listItem.MaterialInfo, item.RenderSize, cancellation);
                            }
                            else if (item.Item is MaterialNode materialNode)
                            {
                                if (materialNode.TreeView == null)
                                {
                                    //Skip rendering
                                    isPauseOneRender = false;
                                    continue;
                                }

                                image = GetMaterialThumbnail(materialNode.MaterialInfo, item.RenderSize, cancellation);
                            }

                            // A placeholder from CreateIncompatiblePreview is not saved, so the
                            // flag stays Cancel, though the image still reaches OnAfterRenderItem.
                            if (string.IsNullOrWhiteSpace(item.OutputFile) == false && image != null &&
                                !MaterialSampleRender.IsIncompatiblePreview(image)
                                )
                            {
                                thumbFlag = ThumbFlag.Rendered | ThumbFlag.Render;

                                // Previews up to 88 wide are scaled to 176 before saving, so both
                                // 24 and 88 become 176×176. A 256 preview keeps 256.
                                var size = image.Width <= PStampPreviewSize ? 176 : image.Width;
                                using (var resized = new Bitmap(image, new Size(size, size)))
                                    resized.SaveThumbnail(item.OutputFile);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure here is logged and the item is reported with its flag
                            // still Cancel.
                            Logging.Instance.Error(ex);
                        }

                        // After disposal nothing takes the image, so it is disposed here.
                        if (IsDisposed == false)
                        {
                            OnAfterRenderItem(item, thumbFlag, image);
                            isPauseOneRender = false;
                        }
                        else
                        {
                            image?.Dispose();
                        }

                        isPauseOneRender = false;
                    }
                }
                else
                    _pauseEvent.WaitOne(10);
            }
        }

        /// <summary>
        /// Gets material thumbnail
        /// </summary>
        /// <param name="materialInfo">The material info.</param>
        /// <param name="renderSize">The render size.</param>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions]
        static Image GetMaterialThumbnail(Material materialInfo, int renderSize, Func<bool> isCancelled)
        {
            // A zero anim handle cannot be looked up, so these cases return null before any Max
            // call.
            if (DisableRenderMaterial || materialInfo.MissingBitmap || materialInfo.AnimHandle == 0) return null;

            // materialClass
            if (materialInfo.SuperClass.HasAnyEnum(MaterialSuperClass.Manager, MaterialSuperClass.Scene))
            {
                // Manager and scene classes have no renderable material, so they get a black tile
                // with the localized name and " class" in grey.
                var bmp = new Bitmap(renderSize, renderSize);

                using (var g = Graphics.FromImage(bmp))
                {
                    g.FillRectangle(Brushes.Black, 0, 0, renderSize, renderSize);

                    // For example, 256 gives a 12.8 pt font (256/20) and 88 gives about 9.8 pt
                    // (88/9).
                    float size = renderSize > PStampPreviewSize ? renderSize / 20f : renderSize / 9f;
                    using (var font = new Font(new FontFamily("Tahoma"), size, FontStyle.Bold))
                    {
                        var rect = new RectangleF(Point.Empty, bmp.Size);
                        using (var format = new StringFormat(StringFormatFlags.FitBlackBox)
                        {
                            Alignment = StringAlignment.Center,
                            LineAlignment = StringAlignment.Center,
                            Trimming = StringTrimming.Word
                        })

                        using (var brush = new SolidBrush(Color.FromArgb(140, 160, 160, 160)))
                            g.DrawString(materialInfo.Localizedname + " class", font, brush, rect, format);
                    }
                }

                return bmp;
            }

            var animHandle = (UIntPtr)(ulong)materialInfo.AnimHandle;

            try
            {
                // The wrapper is disposed after routing. For texmaps, RenderTexMap finishes inside
                // this block.
                using (var animatable = GlobalInterface.Instance.Animatable.GetAnimByHandle(animHandle))
                {
                    if (animatable == null) return null;

                    if (GlobalInterface.Instance.IsTex(animatable)) return RenderTexMap(animatable as ITexmap, new Size(renderSize, renderSize));

                    if (GlobalInterface.Instance.IsMtlBase(animatable) == false) return null;

                    PostageStampSize matSize;

                    // Maps the pixel size to a stamp size: up to 24 is thumb, 25 to 32 is catalog,
                    // and anything larger, such as 48, is full.
                    if (renderSize <= 24)
                        matSize = PostageStampSize.matThumb;
                    else if (renderSize <= 32)
                        matSize = PostageStampSize.matCatalog;
                    else
                        matSize = PostageStampSize.matFull;

                    return RenderBitmap(animatable as IMtlBase, matSize, isCancelled);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the lookup or rendering are logged with the material and end in
                // null.
                Logging.Instance.Error(ex, materialInfo.ToString());
            }
            return null;
        }

        /// <summary>
        /// Renders bitmap
        /// </summary>
        /// <param name="mtl">material base</param>
        /// <param name="matSize">The mat size.</param>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions]
        static Image RenderBitmap(IMtlBase mtl, PostageStampSize matSize, Func<bool> isCancelled)
        {
            if (mtl == null) return null;

            // An incompatible material gets a placeholder at the preview size for matSize instead
            // of a render.
            if (IsMtlRendererCompatible(mtl) == false)
            {
                // MtlRender would only fall back to the best renderer that handles this material
                Logging.Instance.Warn("Skip material thumbnail (incompatible with active renderer): " + mtl.Name);
                return MaterialSampleRender.CreateIncompatiblePreview(PreviewSize(matSize));
            }

            Logging.Instance.Info("Render material: " + mtl.Name);

            // A null result with usePStamp false, from cancellation, skipping or exhausted
            // retries, is returned as is, without a PStamp fallback.
            if (!_sampleRenderUnsupported && !_pstampMode && _mainThreadInvoker != null)
            {
                Image image = RenderSample(mtl, matSize, isCancelled, out bool usePStamp);
                if (!usePStamp) return image;
            }

            try
            {
                // A failed hierarchy update means no stamp is attempted.
                UpdateMaterialHierarchy(mtl);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "UpdateMaterialHierarchy: " + mtl.Name);
                return null;
            }

            using (var pstamp = mtl.CreatePStamp(matSize, true))
            {
                if (pstamp == null) return null;

                var pImage = pstamp.Image;
                var width = pstamp.Width;
                // Stamps narrower than 5 pixels or with fewer than 16 bytes are rejected.
                if (width < 5 || pImage == null || pImage.Length < 16) return null;

                // Pixels are 3 bytes each with blue first, which is why byte w+2 becomes red. The
                // loop expects width*width*3 bytes.
                var image = new Bitmap(width, width);
                var lineSize = width * 3;

                // Rows are stored bottom-up: width is decremented before each row, so with width
                // 32 the row at offset 0 lands on y=31 and the row at offset 96 on y=30.
                for (int i = 0; i < pImage.Length; i += lineSize)
                {
                    width--;
                    for (int j = 0, w = i; j < lineSize / 3; ++j)
                    {
                        var color = Color.FromArgb(pImage[w + 2], pImage[w + 1], pImage[w]);
                        image.SetPixel(j, width, color);
                        w += 3;
                    }
                }
                return image;
            }
        }

        /// <summary>
        /// Renders the sample node through a material edit renderer instead of the PStamp cache.
        /// usePStamp is true when this call only failed, so PStamp should take over instead.
        /// </summary>
        static Image RenderSample(IMtlBase mtl, PostageStampSize matSize, Func<bool> isCancelled, out bool usePStamp)
        {
            // usePStamp is set only for RendererCrashed and Unsupported. Every other exit leaves
            // it false.
            usePStamp = false;
            var size = PreviewSize(matSize);

            // Runs up to 241 attempts (0 through 240). Each Busy result waits up to 500 ms, so a
            // wait for another render can last about two minutes.
            for (int attempt = 0; attempt <= BusyRetries; attempt++)
            {
                // Read the invoker again every time, because the control may have gone away while waiting
                var invoker = _mainThreadInvoker;
                if (invoker == null || DisableRenderMaterial || (isCancelled?.Invoke() ?? false)) return null;

                Bitmap image = null;
                var status = SampleRenderStatus.Failed;
                // These defaults stand if the delegate never runs, so that case is handled by the
                // default branch as Failed.
                var detail = "not invoked (the main-thread control is gone)";
                var cancelled = false;
                var rendererCalled = false;

                // The delegate writes the captured locals on the invoker's thread, and the code
                // reads them once InvokeIfNeeded returns.
                invoker.InvokeIfNeeded(() =>
                {
                    try
                    {
                        if (isCancelled?.Invoke() ?? false)
                        {
                            cancelled = true;
                            return;
                        }
                        // The status is checked before UpdateMaterialHierarchy, so nothing touches
                        // the material while another render is active.
                        if (MaterialSampleRender.IsRenderActive())
                        {
                            status = SampleRenderStatus.Busy;
                            detail = "a render is active";
                            return;
                        }
                        UpdateMaterialHierarchy(mtl);
                        // rendererCalled is set only when Render returns without throwing. The
                        // default branch uses it to tell a real renderer result from a failure
                        // beforehand.
                        image = MaterialSampleRender.Render(mtl, GetMaterialEditorRenderer(), size, out status, out detail);
                        rendererCalled = true;
                    }
                    catch (Exception ex)
                    {
                        // Only an exception that IsMissingApi recognizes marks sample rendering as
                        // Unsupported for good; any other exception is a one-off Failed.
                        status = MaterialSampleRender.IsMissingApi(ex)
                            ? SampleRenderStatus.Unsupported
                            : SampleRenderStatus.Failed;
                        detail = ex.GetType().Name + ": " + ex.Message;
                    }
                });

                if (cancelled) return null;

                switch (status)
                {
                    case SampleRenderStatus.Ok:
                        if (_currentRendererCrashed)
                        {
                            // The renderer answers again, so stop skipping it and re-evaluate limits
                            _currentRendererCrashed = false;
                            UpdatePreviewThreshold();
                        }
                        return image;
                    case SampleRenderStatus.Busy:
                        // On the owning thread, sleeping would keep the active render from
                        // finishing, so the material is skipped instead.
                        if (invoker.InvokeRequired == false)
                        {
                            // Already on the main thread, so waiting here would block the active render
                            Logging.Instance.Warn("Skip material thumbnail (another render is active): " + mtl.Name);
                            return null;
                        }
                        // Sleeps in 50 ms steps and stops early when cancelled. The next attempt
                        // then returns null at its cancellation check.
                        for (int i = 0; i < 10 && !(isCancelled?.Invoke() ?? false); i++)
                            Thread.Sleep(50);
                        continue;
                    case SampleRenderStatus.RendererCrashed:
                        // PStamp may still work, so fall back to it while the renderer keeps crashing.
                        if (!_currentRendererCrashed)
                        {
                            _currentRendererCrashed = true;
                            UpdatePreviewThreshold();
                            Logging.Instance.Warn("Material sample render: the renderer crashed on the sample node, using PStamp for it: " + detail);
                        }
                        usePStamp = true;
                        return null;
                    // Permanent for the process, and it also zeroes both hook sizes through
                    // UpdatePreviewThreshold.
                    case SampleRenderStatus.Unsupported:
                        _sampleRenderUnsupported = true;
                        UpdatePreviewThreshold();
                        usePStamp = true;
                        Logging.Instance.Warn("Material sample render is not supported here, using PStamp: " + detail);
                        return null;
                    default:
                        // Covers Failed and any other status. The crash flag is cleared only when
                        // the renderer actually ran this time.
                        if (status == SampleRenderStatus.Failed && rendererCalled && _currentRendererCrashed)
                        {
                            // The renderer was called and did not crash, so stop treating it as crashed.
                            _currentRendererCrashed = false;
                            UpdatePreviewThreshold();
                        }

                        Logging.Instance.Warn("Skip material thumbnail (" + detail + "): " + mtl.Name);
                        return MaterialSampleRender.CreateIncompatiblePreview(size);
                }
            }

            // Reached only when every attempt came back Busy.
            Logging.Instance.Warn("Skip material thumbnail (another render is still active): " + mtl.Name);
            return null;
        }

        /// <summary>Target edge length of the rendered preview for the requested catalog size.</summary>
        static int PreviewSize(PostageStampSize matSize)
        {
            // Full uses the configured preview size, catalog uses 32, and every other value,
            // including matThumb, uses 24.
            switch (matSize)
            {
                case PostageStampSize.matFull:
                    return MaterialSampleRender.PreviewSize;
                case PostageStampSize.matCatalog:
                    return 32;
                default:
                    return 24;
            }
        }

        /// <summary>
        /// Renderer the Material Editor uses, so the preview looks like what it would render by itself.
        /// </summary>
        static IRenderer GetMaterialEditorRenderer()
        {
            // With the Material Editor renderer locked, the production renderer is used instead.
            var coreInterface = GlobalInterface.Instance.COREInterface;
            return coreInterface.MEditRendererLocked
                ? coreInterface.GetProductionRenderer(false)
                : coreInterface.GetMEditRenderer(false);
        }

        /// <summary>
        /// Material Update Material Reference
        /// </summary>
        /// <param name="mtlBase">The Root Material</param>
        static void UpdateMaterialHierarchy(IMtlBase mtlBase)
        {
            if (mtlBase == null) return;

            // Evaluates the material at time 100 only, with an interval that starts and ends at
            // that same time.
            var interval = GlobalInterface.Instance.Interval.Create(100, 100);
            mtlBase.Update(100, interval);
        }

        /// <summary>
        /// Check if the material is compatible with the renderer
        /// </summary>
        /// <param name="mtl">material base</param>
        static bool IsMtlRendererCompatible(IMtlBase mtl)
        {
            // Returns false for a null material, a missing renderer or class directory, unknown
            // class descriptors, or any exception. RenderBitmap then shows the incompatible
            // placeholder.
            if (mtl == null) return false;

            try
            {
                var g = GlobalInterface.Instance;
                var ci = g.COREInterface;

                // Find the material class and its actual renderer
                var renderer = ci.MEditRendererLocked ? ci.GetProductionRenderer(false) : ci.GetMEditRenderer(false);
                if (renderer == null) return false;

                var cd = g.ClassDirectory.Instance;
                if (cd == null) return false;

                // Get class descriptions
                var mtlClassDesc = cd.FindClass(mtl.SuperClassID, mtl.ClassID);
                var rendererClassDesc = cd.FindClass(renderer.SuperClassID, renderer.ClassID);

                if (mtlClassDesc == null || rendererClassDesc == null) return false;

                //Scanline Renderer
                if (renderer.ClassID.PartA == 1 && renderer.ClassID.PartB == 0) return true;

                // Default scanline renderer Super class ID = 0xF00 = 3840
                // Default scanline renderer class ID = {1, 0}
                var rendererSuperClassId = SClass_ID.Renderer;
                // The scanline descriptor is looked up by superclass Renderer and class ID {1, 0}.
                // The temporary Class_ID is disposed after the lookup.
                IClassDesc scanlineRendererClassDesc;
                using (var rendererClassId = g.Class_ID.Create(1, 0))
                    scanlineRendererClassDesc = cd.FindClass(rendererSuperClassId, rendererClassId);

                // A material that works with the scanline renderer counts as compatible even if
                // the active renderer is different.
                if (scanlineRendererClassDesc != null &&
                    g.AreMtlAndRendererCompatible(mtlClassDesc, scanlineRendererClassDesc))
                    return true;

                // Check material compatibility with the renderer
                return g.AreMtlAndRendererCompatible(mtlClassDesc, rendererClassDesc);
            }
            catch(Exception ex)
            {
                Logging.Instance.Error(ex, "IsMtlRendererCompatible");
            }

            return false;
        }
    }
}
