/*
 * Renders thumbnails for list items by reusing one texmap instance, pointing its filename
 * parameter at each item's name before rendering. SetupSubstanceMap creates that texmap lazily
 * under _lockObject and sets its local mode and 512×512 texture size. The queue worker RenderItems
 * and on-demand Render both render with it while holding _lockObject, and Render also pauses the
 * worker and waits briefly for its current item. DisposeRenderResources releases the texmap under
 * the same lock.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Drawing;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxLayers;
using Prinotix.Proxy;
using Prinotix.Thumbnail;

namespace Prinotix.Thumbnail.InteractiveRender
{
    public sealed class RenderSubstance : RenderBase<ListViewItem>, IDisposable
    {
        /// <summary>
        /// Single image generation (still image)
        /// </summary>
        const long BMM_SINGLEFRAME = -2000000;

        /// <summary>
        /// Texmap
        /// </summary>
        ITexmap texMapTemp;

        /// <summary>
        /// Guards every read and write of texMapTemp, from setup and filename changes through
        /// rendering and disposal.
        /// </summary>
        volatile object _lockObject = new object();

        /// <summary>
        /// The texmap is created before the item is queued, because RenderItems drops the whole
        /// queue when texMapTemp is null.
        /// </summary>
        public override void Render(IRenderData<ListViewItem> item)
        {
            if (IsDisposed || IsDisposing) return;

            SetupSubstanceMap();

            base.Render(item);
        }

        protected override void RenderItems()
        {
            // Queued thumbnails are always 512×512, whatever size the item requested.
            var size = new Size(512, 512);
            IRenderData<ListViewItem> item;

            while (RenderDataItems.Count > 0)
            {
                // Without a texmap, or after disposal, every remaining item is dropped.
                if (IsDisposed || texMapTemp == null)
                {
                    ClearRenderItems();
                    return;
                }

                if (TryPopRenderItem(out item) &&
                    item != null &&
                    item.Item is ListItemBase &&
                    string.IsNullOrWhiteSpace(item.OutputFile) == false)
                {

                    var listItem = item.Item as ListItemBase;
                    if (listItem == null) continue;

                    // Existing files are never re-rendered here; a list item with no image is
                    // marked Error.
                    if (File.Exists(item.OutputFile))
                    {
                        if (IsDisposed == false && listItem.Thumbnail == null)
                        {
                            listItem.HasThumbnail = ThumbFlag.Error;
                            listItem.Invalidate(true);
                        }
                    }
                    else
                    {
                        Image image = null;
                        var thumbFlag = ThumbFlag.Cancel;

                        _pauseEvent.WaitOne(-1);

                        try
                        {
                            // This continue runs before isPauseOneRender is set, so a cancelled
                            // item leaves the flag untouched and gets no OnAfterRenderItem call.
                            if (listItem.HasThumbnail.HasFlag(ThumbFlag.Cancel)) continue;

                            isPauseOneRender = true;

                            var substanceName = listItem.Name;
                            // Holding the lock keeps the filename change and the render together,
                            // so the on-demand Render cannot retarget the texmap in between.
                            lock (_lockObject)
                            {
                                // With no localName, every parameter is tried in order until one
                                // accepts the name. A failure skips the item with no
                                // OnAfterRenderItem call.
                                if (texMapTemp == null || UpdateTexMapFileName(texMapTemp, substanceName, propertyType: ParamType2.Filename) == false)
                                {
                                    isPauseOneRender = false;
                                    continue;
                                }
                                image = RenderTexMap(texMapTemp, size);
                            }

                            if (string.IsNullOrWhiteSpace(item.OutputFile) == false && image != null)
                            {
                                // The item name is stored in the image before saving, and the flag
                                // is set only after the save returns.
                                image.SetPropertyItem(substanceName);
                                image.SaveThumbnail(item.OutputFile);
                                thumbFlag = ThumbFlag.Rendered | ThumbFlag.Render;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.Instance.Error(ex);
                        }

                        // After disposal no consumer remains, so the image is disposed here.
                        if (IsDisposed == false)
                        {
                            OnAfterRenderItem(item, thumbFlag, image);
                            isPauseOneRender = false;
                        }
                        else
                        {
                            image?.Dispose();
                        }
                    }
                }
                else
                    _pauseEvent.WaitOne(10);
            }
        }

        public override Image Render(ListViewItem item, int renderSize, int frame = 0)
        {
            if (IsDisposed || IsDisposing) return null;
            SetupSubstanceMap();
            if (texMapTemp == null) return null;

            try
            {
                // Pause stops the worker at its next pause wait, and the loop waits up to about 2
                // s for an item in progress. The finally always calls Resume, even on early
                // returns.
                Pause();
                for (int i = 0; isPauseOneRender && i < 10; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(200);
                }

                if (IsDisposed || IsDisposing) return null;
                var listItem = item as ListItemBase;
                if (listItem == null) return null;
                var substanceName = listItem.Name;
                // Renders at the requested size and frame, unlike the queue, which uses a fixed
                // 512 and the default frame.
                var renderSizeValue = new Size(renderSize, renderSize);

                lock (_lockObject)
                {
                    // Checked again under the lock because disposal may have cleared the texmap
                    // after the first check.
                    if (texMapTemp == null) return null;
                    if (UpdateTexMapFileName(texMapTemp, substanceName, propertyType: ParamType2.Filename) == false) return null;
                    return RenderTexMap(texMapTemp, renderSizeValue, frame);
                }
            }
            finally
            {
                Resume();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Taking the lock keeps disposal from releasing the texmap while a render is using it.
        /// </summary>
        protected override void DisposeRenderResources()
        {
            lock (_lockObject)
            {
                texMapTemp?.Dispose();
                texMapTemp = null;
            }
        }

        /// <summary>
        /// Setup Substance for rendering
        /// </summary>
        private void SetupSubstanceMap()
        {
            // The null check is repeated inside the lock, so two callers cannot both create a
            // texmap.
            if (texMapTemp != null) return;
            if (IsDisposed || IsDisposing) return;

            var g = GlobalInterface.Instance;
            // Quiet mode is switched on for creation and restored to its earlier value in the
            // finally block, even when creation throws.
            var qm = g.COREInterface.SetQuietMode(true);

            var lockTaken = false;
            try
            {
                // lockTaken ensures Monitor.Exit runs only if the lock was actually acquired.
                Monitor.Enter(_lockObject, ref lockTaken);
                if (texMapTemp != null) return;
                if (IsDisposed || IsDisposing) return;

                var substance = CreateSubstance(0xA661C7FF, 0x68AB72CD);

                // This exception reaches the caller; the finally block still releases the lock and
                // restores quiet mode.
                if (substance == null) throw new Exception("Failed to create a Substance!");

                // The results of these integer writes are not checked, so the texmap is stored
                // even if a parameter was not found.
                UpdateTexMapFileName(substance, 1, "localMode", ParamType2.Int);
                UpdateTexMapFileName(substance, 512, "localTextureWidth", ParamType2.Int);
                UpdateTexMapFileName(substance, 512, "localTextureHeight", ParamType2.Int);

                texMapTemp = substance;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lockObject);

                g.COREInterface.SetQuietMode(qm);
            }
        }

        /// <summary>
        /// Returns null when the class ID cannot be built, when CreateInstance throws, or when the
        /// instance is not an ITexmap.
        /// </summary>
        static ITexmap CreateSubstance(uint aa, uint bb)
        {
            var cls = GlobalInterface.Instance.Class_ID.Create(aa, bb);
            if (cls == null) return null;
            try
            {
                var instance = GlobalInterface.Instance.COREInterface13.CreateInstance(SClass_ID.Texmap, cls);
                return instance as ITexmap;
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Update Properties of the Texmap file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="texMap">Texture Map</param>
        /// <param name="newValue">new value</param>
        /// <param name="localName">Local Name of the parameter</param>
        /// <param name="propertyType">the value type of the parameter</param>
        private static bool UpdateTexMapFileName<T>(IAnimatable texMap, T newValue, string localName = "", ParamType2 propertyType = ParamType2.Filename)
        {
            if (texMap == null) return false;

            // Scans every parameter of every block. An exception on one parameter is swallowed and
            // the scan goes on.
            for (int paramIndex = 0; paramIndex < texMap.NumParamBlocks; paramIndex++)
            {
                var paramBlock = texMap.GetParamBlock(paramIndex);

                if (paramBlock != null)
                {
                    for (int i = 0; i < paramBlock.NumParams; i++)
                    {
                        try
                        {
                            switch (propertyType)
                            {
                                case ParamType2.Filename:
                                    {
                                        // A localName skips parameters whose names differ. The
                                        // first successful update ends the scan, and a failed one
                                        // moves on to the next parameter.
                                        var pid = Utilities.GetParamBlock2Name(paramBlock, i, out string name);
                                        if (!string.IsNullOrWhiteSpace(localName) && localName != name) continue;

                                        var result = UpdateSubstance(newValue?.ToString(), paramBlock, pid);
                                        if (result) return true;
                                    }
                                    break;

                                case ParamType2.Int:
                                    {
                                        // Unlike the filename case, the first matching parameter
                                        // ends the scan with SetValue's result, even when that
                                        // result is false.
                                        var pid = Utilities.GetParamBlock2Name(paramBlock, i, out string name);
                                        if (newValue != null)
                                        {
                                            if (string.IsNullOrWhiteSpace(localName) || localName == name)
                                            {
                                                // The cast through object needs T to be exactly int.
                                                // Any other type throws, the catch swallows it, and
                                                // the scan continues.
                                                return UpdateSubstance((int)(object)newValue, paramBlock, pid);
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Updates Properties of the Substance
        /// </summary>
        /// <param name="newValue">New Value</param>
        /// <param name="block">Param Block</param>
        /// <param name="pid">Pid</param>
        private static bool UpdateSubstance(string newValue, IIParamBlock2 block, short pid)
        {
            if (newValue == null) return false;

            // A case-insensitive match with the current value counts as success without writing,
            // so re-targeting to the same name costs nothing.
            var value = block.GetStr(pid, 0, 0);
            if (newValue.Equals(value, StringComparison.OrdinalIgnoreCase) == false)
            {
                // Quiet mode is set to false after the write, whatever it was before the call.
                GlobalInterface.Instance.COREInterface.SetQuietMode(true);
                var r = block.SetValue(pid, 0, newValue, 0);
                GlobalInterface.Instance.COREInterface.SetQuietMode(false);
                return r;
            }

            return true;
        }

        /// <summary>
        /// Updates Properties of the Substance
        /// </summary>
        /// <param name="newValue">New Value</param>
        /// <param name="block">Param Block</param>
        /// <param name="pid">Pid</param>
        private static bool UpdateSubstance(int newValue, IIParamBlock2 block, short pid)
        {
            return block.SetValue(pid, 0, newValue, 1);
        }
    }
}
