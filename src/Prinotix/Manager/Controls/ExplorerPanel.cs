/*
 * Loads materials into MaterialTree, fills their thumbnails and shows the selected material's
 * large preview in assetViewer. The materials come from the selected explorer list item or from a
 * .max library. A background fill worker loads each node's image from the list tile's render, the
 * disk cache or a live render, then calls ShowPreviewIfNodeSelected on the UI thread. Large
 * previews are drawn centred in a 256x256 bitmap. When upscaling is enabled, small sources get a
 * pixel-hash key that is looked up in an LRU cache (_largePreviewCache plus _largePreviewOrder) or
 * sent to MaterialPreviewUpscaleQueue, whose callback fills the cache. _currentLargePreviewKey and
 * the pending key/generation pair decide which late results may still reach the viewer;
 * _lockObject guards tree and image-list changes made alongside the worker.
 */
using Prinotix.Forms.ShellControls;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using static Prinotix.Manager.Assets.Properties;
using static Prinotix.Manager.Configuration.PropertiesClass;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using Prinotix.Thumbnail;
using Prinotix.Thumbnail.InteractiveRender;
using Prinotix.Thumbnail.Upscale;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using static Prinotix.MaxOps.MaxScript;
using MaterialLibrary = Prinotix.Manager.ShellControls.MaterialLibrary;
using MaterialViewType = Prinotix.Configuration.MaterialViewType;
using PreferencesClass = Prinotix.Manager.Configuration.PropertiesClass.PreferencesClass;

namespace Prinotix.Manager.Controls
{
    public sealed partial class ExplorerPanel : UserControl
    {
        #region Private Method

        /// <summary>
        /// Shows matNode's large preview from source, a cached upscale or a new upscale request.
        /// Every branch that updates the viewer hands it a fresh bitmap from
        /// DrawLegacyLargePreview, so source stays owned by the caller. _currentLargePreviewKey
        /// records which upscale result may later replace what is on screen; it is set to null
        /// whenever none should.
        /// </summary>
        private void ShowLargeMaterialPreview(MaterialNode matNode, string animHandle, Image source)
        {
            // With no node or no image, nothing is drawn and the viewer keeps its previous
            // content.
            if (matNode == null || source == null)
            {
                return;
            }

            // A source 176 pixels wide or more is shown without upscaling. Clearing the current
            // key stops a late upscale of an earlier image from taking over the viewer.
            if (!IsLargeUpscaleEnabled() || source.Width >= 176)
            {
                _currentLargePreviewKey = null;
                assetViewer.Update(matNode.Name,
                    DrawLegacyLargePreview(source));
                return;
            }

            // The key combines the anim handle with a hash of the pixels, so a re-rendered preview
            // of the same material gets its own cache entry. When the source is not a Bitmap or
            // hashing fails, the bare handle is the key.
            string key = BuildLargePreviewKey(animHandle, source) ?? animHandle;
            _currentLargePreviewKey = key;
            // A cache hit is drawn at once and moved to the newest end of the LRU order.
            if (_largePreviewCache.TryGetValue(key, out var cached) && cached != null)
            {
                TouchLargePreview(key);
                assetViewer.Update(matNode.Name, DrawLegacyLargePreview(cached));
                return;
            }

            // Requests are tagged with the queue generation. After the generation changes, an
            // older request no longer counts as pending, and OnLargePreviewUpscaled drops its
            // result.
            long generation = MaterialPreviewUpscaleQueue.Instance.Generation;
            // The same key was already requested in this generation, so the small source is shown
            // again and no duplicate request is queued.
            if (string.Equals(_pendingLargePreviewKey, key, StringComparison.Ordinal) &&
                _pendingLargePreviewGeneration == generation)
            {
                assetViewer.Update(matNode.Name, DrawLegacyLargePreview(source));
                return;
            }

            // When the queue accepts the request, it is remembered as pending and the plain
            // preview stays until OnLargePreviewUpscaled delivers the larger image.
            if (MaterialPreviewUpscaleQueue.Instance.RequestLargePreview(
                    key,
                    source,
                    OnLargePreviewUpscaled))
            {
                _pendingLargePreviewKey = key;
                _pendingLargePreviewGeneration = generation;
                assetViewer.Update(matNode.Name, DrawLegacyLargePreview(source));
                return;
            }

            // The queue refused the request, so no result is expected; clearing the key keeps the
            // plain preview in place.
            _currentLargePreviewKey = null;
            assetViewer.Update(matNode.Name, DrawLegacyLargePreview(source));
        }

        /// <summary>
        /// Returns animHandle + "#" + 16 hex digits of a 64-bit FNV-1a hash over the bitmap's
        /// pixels, so equal pixels give equal keys. Returns null for an image that is not a Bitmap
        /// or on any exception; the caller then uses the bare handle.
        /// </summary>
        private static string BuildLargePreviewKey(string animHandle, Image source)
        {
            Bitmap bitmap = source as Bitmap;
            if (bitmap == null)
            {
                return null;
            }

            BitmapData data = null;
            try
            {
                Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                // Locking as Format32bppArgb gives 4 bytes per pixel whatever the stored format,
                // so equal pixels hash the same even when the bitmaps store them in different
                // formats.
                data = bitmap.LockBits(
                    rect,
                    ImageLockMode.ReadOnly,
                    PixelFormat.Format32bppArgb);

                // FNV-1a: each byte is XORed into the hash, which is then multiplied by the prime.
                // The ulong product wraps modulo 2^64 in C#'s default unchecked context.
                ulong hash = 14695981039346656037UL;
                int rowBytes = bitmap.Width * 4;
                byte[] row = new byte[rowBytes];
                for (int y = 0; y < bitmap.Height; y++)
                {
                    // Each row starts at Scan0 + y*Stride, because Stride, not rowBytes, is the
                    // step between rows in the locked layout. For example, an 88-pixel-wide bitmap
                    // copies 352 bytes per row.
                    Marshal.Copy(
                        IntPtr.Add(data.Scan0, y * data.Stride),
                        row,
                        0,
                        rowBytes);
                    for (int i = 0; i < rowBytes; i++)
                    {
                        hash ^= row[i];
                        hash *= 1099511628211UL;
                    }
                }

                // "x16" pads to 16 lowercase hex digits, so keys compare reliably with the ordinal
                // comparisons used elsewhere.
                return animHandle + "#" + hash.ToString("x16");
            }
            catch (System.Exception)
            {
                return null;
            }
            finally
            {
                // Unlocks only if LockBits succeeded. A failure while unlocking is swallowed, so
                // the value already returned from try or catch stands.
                if (data != null)
                {
                    try { bitmap.UnlockBits(data); } catch (System.Exception) { }
                }
            }
        }

        /// <summary>
        /// Returns a new 256x256 bitmap with source centred on the tree's background colour; the
        /// caller must dispose it. A source larger than 256 on either side is copied unchanged. A
        /// source at least 176 wide keeps its size and uses nearest-neighbour sampling, while a
        /// smaller one is doubled with bicubic filtering. For example, 88x88 becomes 176x176 at
        /// offset (40,40), and 200x150 stays 200x150 at (28,53).
        /// </summary>
        private Bitmap DrawLegacyLargePreview(Image source)
        {
            if (source.Width > 256 || source.Height > 256)
            {
                return new Bitmap(source);
            }

            bool preserveSourceResolution = source.Width >= 176;
            int displayWidth = preserveSourceResolution
                ? source.Width : source.Width * 2;
            int displayHeight = preserveSourceResolution
                ? source.Height : source.Height * 2;

            Bitmap bitmap = new Bitmap(256, 256);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(MaterialTree.BackColor);

                int x = (256 - displayWidth) / 2;
                int y = (256 - displayHeight) / 2;
                graphics.InterpolationMode = preserveSourceResolution
                    ? System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor
                    : System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // Half pixel offset together with the TileFlipXY wrap mode makes edge sampling
                // reuse the source's own border pixels rather than blend in pixels from outside
                // it.
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;

                using (ImageAttributes wrapAttributes = new ImageAttributes())
                {
                    wrapAttributes.SetWrapMode(
                        System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(
                        source,
                        new Rectangle(x, y, displayWidth, displayHeight),
                        0,
                        0,
                        source.Width,
                        source.Height,
                        GraphicsUnit.Pixel,
                        wrapAttributes);
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Handles a finished upscale and moves the work onto the UI thread through InvokeIfNeeded.
        /// The callback owns upscaled: each early exit disposes it, and once it is passed to
        /// CacheLargePreview, the cache owns it.
        /// </summary>
        private void OnLargePreviewUpscaled(UpscaleRequest request, Bitmap upscaled)
        {
            // The check is repeated inside the delegate because the control can start disposing
            // between this check and the marshalled call.
            if (IsDisposed || Disposing)
            {
                upscaled?.Dispose();
                return;
            }

            try
            {
                this.InvokeIfNeeded(() =>
                {
                    try
                    {
                        if (IsDisposed || Disposing)
                        {
                            upscaled?.Dispose();
                            return;
                        }

                        // Clears the pending marker only when this result answers the exact key
                        // and generation that ShowLargeMaterialPreview recorded. A result for an
                        // older key therefore leaves a newer pending request in place.
                        if (string.Equals(
                                _pendingLargePreviewKey,
                                request.Key,
                                StringComparison.Ordinal) &&
                            _pendingLargePreviewGeneration == request.Generation)
                        {
                            _pendingLargePreviewKey = null;
                        }

                        // A result from an earlier queue generation is discarded without caching,
                        // even if its key is still current.
                        if (request.Generation != MaterialPreviewUpscaleQueue.Instance.Generation)
                        {
                            upscaled?.Dispose();
                            return;
                        }

                        bool isCurrent = _currentLargePreviewKey != null && string.Equals(
                            _currentLargePreviewKey,
                            request.Key,
                            StringComparison.Ordinal);
                        // With no upscaled image, or with display of upscales switched off, a
                        // still-current selection is redrawn from the tree's own image.
                        // ShowLegacyLargePreviewFromTree also clears the current key.
                        if (upscaled == null || !MaterialPreviewUpscaleHook.ShowUpscaled)
                        {
                            upscaled?.Dispose();
                            if (isCurrent)
                            {
                                ShowLegacyLargePreviewFromTree();
                            }
                            return;
                        }

                        // The result is cached even when another material is now selected, so
                        // returning to that material later hits the cache in
                        // ShowLargeMaterialPreview.
                        CacheLargePreview(request.Key, upscaled);
                        if (!isCurrent)
                        {
                            return;
                        }

                        // The viewer title comes from the node selected now.
                        // DrawLegacyLargePreview copies the upscaled bitmap, and the original
                        // stays in the cache.
                        if (!(MaterialTree.SelectedNode is MaterialNode selectedNode))
                        {
                            return;
                        }

                        assetViewer.Update(
                            selectedNode.Name,
                            DrawLegacyLargePreview(upscaled));
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.TraceDebug(
                            $"{Logging.GetCurrentMethod()} {ex}");
                    }
                });
            }
            catch (Exception ex)
            {
                // The delegate catches its own exceptions, so this handler covers failures raised
                // by InvokeIfNeeded itself.
                upscaled?.Dispose();
                Logging.Instance.TraceDebug(
                    $"{Logging.GetCurrentMethod()} {ex}");
            }
        }

        /// <summary>
        /// Redraws the selected material's plain preview from MaterialTree's image for its anim
        /// handle. It also clears the current key so no later upscale replaces that preview. The
        /// image from GetImage is disposed in finally, so the viewer receives a separate bitmap.
        /// </summary>
        private void ShowLegacyLargePreviewFromTree()
        {
            if (!(MaterialTree.SelectedNode is MaterialNode matNode) ||
                matNode.MaterialInfo == null)
            {
                return;
            }

            Image source = null;
            try
            {
                source = MaterialTree.GetImage(matNode.MaterialInfo.AnimHandle.ToString());
                if (source == null)
                {
                    return;
                }

                assetViewer.Update(
                    matNode.Name,
                    DrawLegacyLargePreview(source));
                // The key is cleared only after the viewer update succeeds; when no image exists,
                // it is left unchanged.
                _currentLargePreviewKey = null;
            }
            catch (Exception ex)
            {
                Logging.Instance.TraceDebug(
                    $"{Logging.GetCurrentMethod()} {ex}");
            }
            finally
            {
                source?.Dispose();
            }
        }

        /// <summary>
        /// Stores bitmap under key in an LRU cache of at most LargePreviewCacheCapacity entries;
        /// the cache then owns the bitmap. Replacing an existing key refreshes its position and
        /// disposes the old bitmap unless it is the same object. A new key goes to the newest end,
        /// and the oldest keys are removed and disposed until the count fits. For example, with
        /// capacity 2 and A, B cached, adding C evicts and disposes A.
        /// </summary>
        private void CacheLargePreview(string key, Bitmap bitmap)
        {
            if (_largePreviewCache.TryGetValue(key, out var old))
            {
                _largePreviewCache[key] = bitmap;
                TouchLargePreview(key);
                if (old != null && !ReferenceEquals(old, bitmap))
                {
                    old.Dispose();
                }
                return;
            }

            _largePreviewCache[key] = bitmap;
            _largePreviewOrder.AddLast(key);
            // The loop evicts as many entries as needed; the null check on First only guards an
            // empty list.
            while (_largePreviewOrder.Count > LargePreviewCacheCapacity)
            {
                LinkedListNode<string> first = _largePreviewOrder.First;
                if (first == null)
                {
                    break;
                }

                _largePreviewOrder.RemoveFirst();
                if (_largePreviewCache.TryGetValue(first.Value, out var dropped))
                {
                    _largePreviewCache.Remove(first.Value);
                    dropped?.Dispose();
                }
            }
        }

        /// <summary>
        /// Moves key to the newest end of _largePreviewOrder. The same node object is re-added, so
        /// nothing is allocated. Find is a linear scan, so each touch costs time proportional to
        /// the number of cached keys, which the capacity bounds.
        /// </summary>
        private void TouchLargePreview(string key)
        {
            LinkedListNode<string> node = _largePreviewOrder.Find(key);
            if (node == null)
            {
                return;
            }

            _largePreviewOrder.Remove(node);
            _largePreviewOrder.AddLast(node);
        }

        /// <summary>
        /// Disposes every cached bitmap and forgets both the current and the pending key. A result
        /// arriving later is then neither shown nor treated as pending, though
        /// OnLargePreviewUpscaled may still cache it if its generation matches.
        /// </summary>
        private void ClearLargePreviewCache()
        {
            foreach (Bitmap bitmap in _largePreviewCache.Values)
            {
                try { bitmap?.Dispose(); }
                catch (Exception) { }
            }
            _largePreviewCache.Clear();
            _largePreviewOrder.Clear();
            _currentLargePreviewKey = null;
            _pendingLargePreviewKey = null;
        }

        /// <summary>
        /// Tears down in order: the upscale queue's scope is cancelled, the cache is emptied, then
        /// the upscale service is unloaded. Any exception is logged and not rethrown, so a failure
        /// in an earlier step skips the later ones.
        /// </summary>
        private void DisposeMaterialPreviewUpscale()
        {
            try
            {
                MaterialPreviewUpscaleQueue.Instance.CancelScope();
                ClearLargePreviewCache();
                ImageUpscaleService.Instance.Unload();
            }
            catch (Exception ex)
            {
                Logging.Instance.TraceDebug(
                    $"{Logging.GetCurrentMethod()} {ex}");
            }
        }

        private bool IsLargeUpscaleEnabled()
        {
            MaterialPreviewUpscaleHook.ShowUpscaled = false;
            return false;
        }

        private bool IsLargeUpscaleEnabledLegacy()
        {
            try
            {
                PreferencesClass preferences = _properties?.Config?.Properties?.Preferences;
                if (preferences == null)
                {
                    return false;
                }

                MaterialPreviewUpscaleHook.ShowUpscaled = preferences.MaterialPreviewUpscale;
                MaterialPreviewUpscaleQueue
                    .Instance
                    .Configure(
                        preferences.MaterialPreviewUpscale,
                        preferences.MaterialPreviewUpscaleDevice,
                        preferences.MaterialPreviewUpscaleBatchSize,
                        preferences.MaterialPreviewUpscaleAntiRing);

                return preferences.MaterialPreviewUpscale &&
                       MaterialPreviewUpscaleQueue.Instance.IsAvailable;
            }
            catch (Exception ex)
            {
                Logging.Instance.TraceDebug(
                    $"{Logging.GetCurrentMethod()} {ex}");
                return false;
            }
        }

        /// <summary>
        /// Called after a node receives its image. The anim handle is read before marshalling, and
        /// ShowPreviewIfNodeSelected redraws only when this exact node is still the selected one.
        /// </summary>
        private void NotifyMaterialPreviewReady(MaterialNode matNode)
        {
            if (matNode?.MaterialInfo == null || IsDisposed || Disposing)
            {
                return;
            }

            string animHandle = matNode.MaterialInfo.AnimHandle.ToString();
            try
            {
                this.InvokeIfNeeded(() =>
                {
                    ShowPreviewIfNodeSelected(animHandle, matNode);
                });
            }
            catch (Exception ex)
            {
                Logging.Instance.TraceDebug(
                    $"{Logging.GetCurrentMethod()} {ex}");
            }
        }

        /// <summary>
        /// Reacts to the tree reporting a changed image. BeginInvoke always posts, even on the UI
        /// thread, so the redraw runs after the current handler returns; it needs a created handle,
        /// hence the IsHandleCreated check. A null expected node accepts whichever material is
        /// selected, as long as its handle matches.
        /// </summary>
        private void MaterialTree_PreviewImageChanged(object sender, string animHandle)
        {
            if (string.IsNullOrWhiteSpace(animHandle) || IsDisposed || Disposing ||
                !IsHandleCreated)
            {
                return;
            }

            try
            {
                BeginInvoke(new Action(() =>
                {
                    ShowPreviewIfNodeSelected(animHandle, null);
                }));
            }
            catch (Exception ex)
            {
                Logging.Instance.TraceDebug(
                    $"{Logging.GetCurrentMethod()} {ex}");
            }
        }

        /// <summary>
        /// Shows the large preview only when the selected node is a material whose anim handle
        /// equals animHandle and, if expectedNode is given, is that very node. Otherwise it
        /// returns, so stale notices are ignored. The image fetched from the tree is disposed in
        /// finally; ShowLargeMaterialPreview puts only copies into the viewer.
        /// </summary>
        private void ShowPreviewIfNodeSelected(
            string animHandle,
            MaterialNode expectedNode)
        {
            Image image = null;

            try
            {
                if (IsDisposed || Disposing)
                {
                    return;
                }

                if (!(MaterialTree.SelectedNode is MaterialNode matNode) ||
                    matNode.MaterialInfo == null)
                {
                    return;
                }

                if (expectedNode != null && matNode != expectedNode)
                {
                    return;
                }

                if (!string.Equals(
                        matNode.MaterialInfo.AnimHandle.ToString(),
                        animHandle,
                        StringComparison.Ordinal))
                {
                    return;
                }

                image = MaterialTree.GetImage(animHandle);
                if (image == null)
                {
                    return;
                }

                ShowLargeMaterialPreview(matNode, animHandle, image);

                // Placeholders are updated only after a preview was actually shown.
                UpdatePlaceHoldersVisibility();
            }
            catch (Exception ex)
            {
                Logging.Instance.TraceDebug(
                    $"{Logging.GetCurrentMethod()} {ex}");
            }
            finally
            {
                image?.Dispose();
            }
        }

        /// <summary>
        /// Keeps MaterialTree in step with the single selected list item when the explorer's tree
        /// supports materials; otherwise it stops the fill worker and empties the tree. It records
        /// cacheMatItem, clears the nodes and shows the item's thumbnail. For a material or scene
        /// utility preset, it then rebuilds the tree with OnFillMaterialTree or re-adds the node
        /// saved on the item, selects the first node and fills images.
        /// </summary>
        private void UpdateMaterialTreeView()
        {
            if (explorerListView.TreeView == null) return;

            if (IsMaterialTreeSupport(explorerListView.TreeView))
            {
                if (explorerListView.SelectedIndices.Count == 1)
                {
                    // The same item is still selected and its stored node is the tree's root, so
                    // the tree and image list are kept as they are.
                    if (explorerListView
                            .GetSelectedItem<ListViewItem>(0) == cacheMatItem &&
                        MaterialTree.Nodes.Count > 0)
                    {
                        var selectedMatItem = cacheMatItem;

                        if (selectedMatItem != null &&
                            selectedMatItem.MaterialNode == MaterialTree.Nodes[0])
                        {
                            return;
                        }
                    }
                }

                // Recorded before the visibility checks, so cacheMatItem follows the selection
                // even while the panel is hidden or several items are selected.
                cacheMatItem = explorerListView.GetSelectedItem<ListViewItem>(0)
                    as MaterialListItem;

                if (MaterialTree.Nodes.Count > 0)
                {
                    // Nodes are cleared under the same lock that guards images added by the
                    // thumbnail code.
                    lock (_lockObject)
                    {
                        MaterialTree.Nodes.Clear();
                    }
                }

                if (explorerListView.SelectedIndices.Count != 1 ||
                    !MaterialTreeViewPanel.Visible)
                {
                    return;
                }

                if (cacheMatItem?.Thumbnail != null)
                {
                    // The viewer gets a copy, so the list item keeps its own thumbnail.
                    assetViewer.Update(
                        string.Empty,
                        new Bitmap(cacheMatItem.Thumbnail));

                    _placeholderTop.Visible = false;
                }
                else
                {
                    ClearPictureBox();
                }

                if (explorerListView.TreeView == null) throw new NullReferenceException("UpdateMaterialTreeView");

                if (!(explorerListView.TreeView.SelectedNode is IMaterialLibrary)) return;

                if (cacheMatItem == null ||
                    !cacheMatItem.MaterialInfo.SuperClass.HasAnyEnum(
                        MaterialSuperClass.Material
                      , MaterialSuperClass.Sceneutilitypreset)) return;

                // The first visit builds the tree and stores its root on the item. Later visits
                // add that stored node back, keeping its children without filling the tree again.
                if (cacheMatItem.MaterialNode == null)
                {
                    OnFillMaterialTree(MaterialTree, cacheMatItem, cacheMatItem.MaterialInfo.AnimHandle);

                    if (MaterialTree.Nodes.Count > 0)
                    {
                        cacheMatItem.MaterialNode = (MaterialNode)MaterialTree.Nodes[0];
                    }
                }
                else
                {
                    MaterialTree.Nodes.Add(cacheMatItem.MaterialNode);
                }

                if (MaterialTree.Nodes.Count > 0)
                {
                    SelectFirstMaterialNode();
                }

                // In Large view, the image list is set up directly; other views go through
                // FillLargeImageList for the item.
                if (MaterialTree.View == MaterialViewType.Large)
                {
                    MaterialTree.SetupImageList(MaterialViewType.Large, true);
                    return;
                }

                FillLargeImageList(cacheMatItem);
                return;
            }

            if (MaterialTree != null && MaterialTree.Nodes.Count > 0)
            {
                // The busy worker is stopped first, so it does not add images for nodes that are
                // about to be cleared.
                if (fillMatNodeWorker != null && fillMatNodeWorker.IsBusy)
                {
                    fillMatNodeWorker.Stop();
                }

                MaterialTree.Nodes.Clear();
                MaterialTree.ClearImageList(false);
            }
        }

        /// <summary>
        /// Loads a .max file as a material library in the material tree panel.
        /// Called when a .max file is selected and the material view mode is active.
        /// </summary>
        private void LoadMaxFileAsMaterialLibrary()
        {
            if (explorerListView.TreeView == null) return;
            if (explorerListView.SelectedIndices.Count != 1 ||
                !MaterialTreeViewPanel.Visible)
            {
                return;
            }

            var selectedItem = explorerListView.GetSelectedItem<ListViewItem>(0)
                as MaxFileListItem;

            if (selectedItem == null) return;

            // MaterialTree_BeforeExpand and the thumbnail worker read this field, and they stop or
            // do nothing once it no longer matches a valid item.
            _cacheMaxFileItem = selectedItem;

            // Clear previous tree
            if (MaterialTree.Nodes.Count > 0)
            {
                lock (_lockObject)
                {
                    MaterialTree.Nodes.Clear();
                }
            }

            ClearPictureBox();
            UpdatePlaceHoldersVisibility();

            // Get materials from the .max file via the material library
            var matLib = new MaterialLibrary(selectedItem.Name);
            // Only MaterialListItem entries of the result become nodes; any other items are
            // skipped.
            var materials = OnNavigateToMaterial(explorerListView, matLib);

            if (materials == null || materials.Length == 0) return;

            // Fill the tree with materials
            foreach (var item in materials)
            {
                if (!(item is MaterialListItem matItem)) continue;

                var material = matItem.MaterialInfo;
                var node = new MaterialNode(matItem.DisplayText, matItem.Text, material);

                // Each node is set up, added as a root and linked back to its list item through
                // MaterialNode.
                MaterialTree.SetupNode(node, true);
                MaterialTree.Nodes.Add(node);
                matItem.MaterialNode = node;

                // A material with subs gets one placeholder child whose Tag is the list item. The
                // placeholder makes the node expandable, and MaterialTree_BeforeExpand replaces it
                // with the real sub-materials on first expand.
                if (material.HasSubs)
                {
                    node.Nodes.Add(new TreeNode { Tag = matItem });
                }
            }

            if (MaterialTree.Nodes.Count > 0)
            {
                SelectFirstMaterialNode();
            }

            FillLargeImageListForMaxFile();
        }

        /// <summary>
        /// Fills the image list of the material tree for a loaded .max file.
        /// </summary>
        private void FillLargeImageListForMaxFile()
        {
            // In Large view, setting up the image list takes the place of the worker pass;
            // otherwise the worker renders thumbnails for the root nodes. Every branch ends with
            // ResumeDrawing(true).
            if (MaterialTree.View == MaterialViewType.Large)
            {
                MaterialTree.SetupImageList(MaterialViewType.Large, false);
                MaterialTree.ResumeDrawing(true);
                return;
            }

            if (_cacheMaxFileItem == null)
            {
                MaterialTree.ResumeDrawing(true);
                return;
            }

            MaterialTree.EndUpdate();

            if (MaterialTree.Nodes.Count > 0)
            {
                MaterialTree.Nodes[0].EnsureVisibleFixScrolling();
            }

            int maxSteps = MaterialTree.Nodes.Count;
            MaterialRenderProgressBar.Value = 0;
            MaterialRenderProgressBar.Maximum = maxSteps;
            // The progress bar counts root nodes and is shown only for more than one. For example,
            // five materials give Maximum 5, while a single material hides the bar.
            MaterialRenderProgressBar.Visible = maxSteps > 1;

            // FillMaxFileThumbnailsDoWork runs on the worker, with _cacheMaxFileItem as the
            // worker's item.
            fillMatNodeWorker.Start(FillMaxFileThumbnailsDoWork, _cacheMaxFileItem, false);
            MaterialTree.ResumeDrawing(true);
        }

        /// <summary>
        /// Background worker for filling thumbnails for .max file materials.
        /// </summary>
        private void FillMaxFileThumbnailsDoWork(object obj)
        {
            FillThumbnailsForMaxFile(MaterialTree.Nodes);
        }

        /// <summary>
        /// Fills thumbnails for nodes from a .max file, checking the image list first for cached thumbnails.
        /// </summary>
        private void FillThumbnailsForMaxFile(TreeNodeCollection nodes)
        {
            // Runs on the fill worker over the given collection only, without descending into
            // children. An image already in the tree's image list is reused and announced;
            // otherwise SetupMaterialNodePreview loads or renders one. _cacheMaxFileItem is
            // rechecked before and after each node, so a change of selection stops the pass after
            // at most the current node. Progress is reported once per node.
            if (_cacheMaxFileItem == null || !IsValidWorkerItem(_cacheMaxFileItem) ||
                fillMatNodeWorker.CancellationPending)
            {
                MaterialRenderProgressBar.Visible = false;
                return;
            }

            string matLibFile = _cacheMaxFileItem.Name;
            // The stamp is computed once and passed, together with the file name, to the
            // cache-file lookups for every node.
            string md5Material = MatLibStamp.ForCacheName(matLibFile);

            foreach (var childNode in nodes)
            {
                if (!(childNode is MaterialNode matNode))
                {
                    continue;
                }

                if (!IsValidWorkerItem(_cacheMaxFileItem))
                {
                    fillMatNodeWorker.ReportProgress(0, null);
                    return;
                }

                string key = matNode.MaterialInfo.AnimHandle.ToString();

                // Check image list cache first (for .max file materials)
                if (MaterialTree.ImageList.Images.ContainsKey(key))
                {
                    MaterialTree.SetupNode(matNode, MaterialTree.View);
                    NotifyMaterialPreviewReady(matNode);
                }
                else
                {
                    // AllowRendering decides per node whether the tile render, the disk cache and
                    // a live render may be used; when it is false, no image is loaded.
                    bool isAllowRendering = AllowRendering(matNode);

                    if (!SetupMaterialNodePreview(
                            matNode,
                            _cacheMaxFileItem,
                            matLibFile,
                            md5Material,
                            isAllowRendering))
                    {
                        // SetupMaterialNodePreview returns false only for a null node, and that
                        // ends the pass.
                        return;
                    }
                }

                fillMatNodeWorker.ReportProgress(0, null);

                if (!IsValidWorkerItem(_cacheMaxFileItem))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Finds an image for matNode in order: the list tile's cached render (root node only),
        /// then the node's disk cache file, then a live render that is saved to the cache file.
        /// Each found image is added to MaterialTree under the node's anim handle. Returns false
        /// only for a null node; otherwise it returns true, including when the selection changed
        /// part-way through.
        /// </summary>
        private bool SetupMaterialNodePreview(
            MaterialNode matNode,
            System.Windows.Forms.ListViewItem cacheItem,
            string matLibFile,
            string md5Material,
            bool isAllowRendering)
        {
            if (matNode == null)
            {
                return false;
            }

            Image image = isAllowRendering
                ? GetTileRenderForRootNode(
                    matNode,
                    cacheItem as MaterialListItem)
                : null;

            if (image == null)
            {
                image = GetMaterialImageFromCache(
                    matNode,
                    matLibFile,
                    md5Material,
                    isAllowRendering);
            }

            if (isAllowRendering)
            {
                string key = matNode.MaterialInfo.AnimHandle.ToString();

                if (image != null)
                {
                    // The list item changed while the image was loading, so it is not added.
                    // Returning true lets the caller's own validity check end the pass.
                    if (!IsValidWorkerItem(cacheItem))
                    {
                        return true;
                    }

                    // Added under the lock shared with the tree clearing in UpdateMaterialTreeView
                    // and LoadMaxFileAsMaterialLibrary.
                    lock (_lockObject)
                    {
                        MaterialTree.AddImage(key, image);
                    }

                    MaterialTree.SetupNode(matNode, MaterialTree.View);
                }

                if (image == null)
                {
                    string cacheFile = GetCacheFileName(
                        matNode,
                        matLibFile,
                        md5Material);

                    MaterialData materialData = new MaterialData(
                        matNode,
                        cacheFile,
                        88);

                    image = OnRenderMaterialPreview(
                        ListView,
                        materialData);

                    if (image != null)
                    {
                        MaterialTree.AddImage(key, image);
                        MaterialTree.SetupNode(matNode, MaterialTree.View);
                        // The render is saved to cacheFile, so later passes find it through
                        // GetMaterialImageFromCache.
                        SaveNodeRender(
                            image,
                            cacheFile);
                    }
                    Application.DoEvents();
                }
            }

            // A node without any image is set up with SetupNode(matNode, true); a node with an
            // image also triggers a large-preview refresh.
            if (image == null)
            {
                MaterialTree.SetupNode(matNode, true);
            }
            else
            {
                NotifyMaterialPreviewReady(matNode);
            }

            return true;
        }

        /// <summary>
        /// Loads the node's cache file through Drawing.Thumbnail.ThumbnailFromFile, but only if
        /// rendering is allowed, the file exists and MaterialPreviewUpscaleHook does not mark it
        /// stale for this material. Otherwise it returns null.
        /// </summary>
        private static Image GetMaterialImageFromCache(
            MaterialNode matNode,
            string matLibFile,
            string md5Material,
            bool isAllowRendering)
        {
            if (!isAllowRendering)
            {
                return null;
            }

            Image image = null;
            string cacheFile = GetCacheFileName(matNode, matLibFile, md5Material);

            if (!string.IsNullOrWhiteSpace(cacheFile) && File.Exists(cacheFile) &&
                !MaterialPreviewUpscaleHook.IsStaleRenderedPreview(
                    matNode.MaterialInfo,
                    cacheFile))
            {
                image = Drawing.Thumbnail.ThumbnailFromFile(
                    cacheFile,
                    null,
                    null,
                    512);
            }

            return image;
        }

        /// <summary>
        /// Reuses the list tile's render only when the tile and the node share an anim handle and
        /// the tile has no ThumbFile. Its CacheFile must also exist and not be stale. Any exception
        /// is logged and treated as no image, so the caller falls back to the node's own cache
        /// file.
        /// </summary>
        private static Image GetTileRenderForRootNode(
            MaterialNode matNode,
            MaterialListItem tile)
        {
            try
            {
                if (tile?.MaterialInfo == null ||
                    matNode?.MaterialInfo == null ||
                    tile.MaterialInfo.AnimHandle != matNode.MaterialInfo.AnimHandle ||
                    !string.IsNullOrWhiteSpace(tile.DependentFiles.ThumbFile))
                {
                    return null;
                }

                string cacheFile = tile.DependentFiles?.CacheFile;
                if (string.IsNullOrWhiteSpace(cacheFile) || !File.Exists(cacheFile) ||
                    MaterialPreviewUpscaleHook.IsStaleRenderedPreview(
                        tile.MaterialInfo,
                        cacheFile))
                {
                    return null;
                }

                return Drawing.Thumbnail.ThumbnailFromFile(
                    cacheFile,
                    null,
                    null,
                    512);
            }
            catch (Exception ex)
            {
                Logging.Instance.TraceDebug(
                    $"{Logging.GetCurrentMethod()} {ex}");
                return null;
            }
        }

        /// <summary>
        /// Writes the render to cacheFile unless the image is null, the path is blank or
        /// MaterialSampleRender flags the image as incompatible; such images are therefore not
        /// stored on disk through this path. Write failures are logged, and the in-memory image is
        /// still used.
        /// </summary>
        private static void SaveNodeRender(Image image, string cacheFile)
        {
            if (image == null || string.IsNullOrWhiteSpace(cacheFile) ||
                MaterialSampleRender.IsIncompatiblePreview(image))
            {
                return;
            }

            try
            {
                Drawing.Thumbnail.SaveThumbnail(image, cacheFile);
            }
            catch (Exception ex)
            {
                Logging.Instance.TraceDebug(
                    $"{Logging.GetCurrentMethod()} {ex}");
            }
        }

        /// <summary>
        /// Handles lazy loading of sub-materials when a tree node is expanded.
        /// </summary>
        private void MaterialTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Acts only on trees loaded from a .max file. A single child tagged with a
            // MaterialListItem is the placeholder added by LoadMaxFileAsMaterialLibrary.
            if (_cacheMaxFileItem == null) return;
            if (e.Node?.Nodes == null || e.Node.Nodes.Count == 0) return;

            // If the node has only one child with a Tag, it's a placeholder
            if (e.Node.Nodes.Count == 1)
            {
                if (e.Node.Nodes[0].Tag is MaterialListItem listItem)
                {
                    e.Node.Nodes.Clear();

                    // Load sub-materials
                    int childCount = MaterialTree.Nodes.Count;
                    // OnFillMaterialTree is checked for a new root node at index childCount. For
                    // example, with 4 roots the new one lands at index 4; it is taken, removed
                    // from the roots and its children moved under the expanded node.
                    OnFillMaterialTree(
                        MaterialTree, listItem, listItem.MaterialInfo.AnimHandle);

                    if (childCount != MaterialTree.Nodes.Count)
                    {
                        var childNode =
                            (MaterialNode)MaterialTree.Nodes[childCount];

                        MaterialTree.Nodes.RemoveAt(childCount);

                        // Move sub-nodes to the expanded node
                        List<TreeNode> nodesAdded = new List<TreeNode>();

                        // Children are cloned because they still belong to the removed node's
                        // collection, and WinForms rejects a node that is already in another
                        // collection.
                        foreach (TreeNode n in childNode.Nodes)
                        {
                            nodesAdded.Add((TreeNode)n.Clone());
                        }

                        e.Node.Nodes.AddRange(nodesAdded.ToArray());
                    }
                }
            }

            // A node left without sub-materials gets no thumbnail pass.
            if (e.Node.Nodes.Count == 0) return;

            // Render sub-node thumbnails through the worker
            var childNodes = e.Node.Nodes;
            int maxSteps = childNodes.Count;
            MaterialRenderProgressBar.Value = 0;
            MaterialRenderProgressBar.Maximum = maxSteps;
            MaterialRenderProgressBar.Visible = maxSteps > 1;

            // The worker renders thumbnails for just these children, and the progress bar counts
            // them. FillThumbnailsForMaxFile reuses images already in the image list, so expanding
            // a node again reuses them instead of rendering anew.
            fillMatNodeWorker.Start(
                _ => FillThumbnailsForMaxFile(childNodes), _cacheMaxFileItem, false);
        }

        /// <summary>
        /// Selects the first root and refreshes its preview directly in the cases where AfterSelect
        /// would not fire. That happens before the tree's handle exists, or when the node is
        /// already selected, since assigning the current selection raises no event. The second
        /// check confirms that the assignment took effect.
        /// </summary>
        private void SelectFirstMaterialNode()
        {
            if (MaterialTree.Nodes.Count == 0)
            {
                return;
            }

            TreeNode firstNode = MaterialTree.Nodes[0];
            bool wasToInitialize = !MaterialTree.IsHandleCreated ||
                                   MaterialTree.SelectedNode == firstNode;
            MaterialTree.SelectedNode = firstNode;
            if (wasToInitialize && MaterialTree.SelectedNode == firstNode)
            {
                UpdateSelectedMaterialPreview(firstNode as MaterialNode);
            }
        }
        #endregion
    }
}
