/*
 * This partial class reacts to the explorer list view's events and pairs stored material data with
 * library items. On clearing, and before a navigation, it stops every renderer and empties the
 * gallery, material tree, picture box and assets. After a navigation it fills in database item
 * data for visible items and starts caching them, or, for asset tracking, refreshes the gallery
 * and asset panels. TryReconnectMaterial matches unindexed materials to database rows by name,
 * pushes each index through MaxScript and saves the library if anything changed. Dispose releases
 * the preview upscaler and the tab buttons' checked images.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Prinotix.Thumbnail;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Microsoft.WindowsAPICodePack.Shell;
using NavigateEventArgs = Prinotix.Manager.ShellControls.NavigateEventArgs;

namespace Prinotix.Manager.Controls
{
    using InteractiveRender = Prinotix.Thumbnail.InteractiveRender;
    public sealed partial class ExplorerPanel : UserControl
    {
        private void ExplorerListView_OnClearItems(object sender, EventArgs e)
        {
            // The handler can fire while the panel or list view is being torn down, so it exits
            // when either is disposed or the tree view is gone.
            if (explorerListView?.TreeView == null || explorerListView.IsDisposed || IsDisposed)
            { return; }
            MaterialRenderProgressBar.Visible = false;

            // Renderers are stopped before the views are emptied, so no render work remains aimed
            // at the items being removed.
            RenderMaxBitmap?.Stop();
            RenderIES?.Stop();
            RenderMaterial?.Stop();
            RenderSubstance?.Stop();
            Render3dFiles?.Stop();
            // Only a full clear cancels the upscale queue scope and drops the large preview cache;
            // BeforeNavigate leaves both alone.
            InteractiveRender.MaterialPreviewUpscaleQueue.Instance.CancelScope();

            ClearLargePreviewCache();

            galleryListView.ClearItems();
            MaterialTree.Nodes.Clear();
            ClearPictureBox();
            ClearAssets();
            UpdatePlaceHoldersVisibility();

            // Both placeholders are shown, and the top one is raised above the emptied views.
            _placeholderTop.Visible = _galleryPlaceholder.Visible = true;
            _placeholderTop.BringToFront();

            this.ResumeDrawing(false);
        }

        /// <summary>
        /// Runs the same teardown as OnClearItems, except for the upscale queue, the preview cache,
        /// the placeholders and the drawing resume.
        /// </summary>
        private void explorerListView_BeforeNavigate(object sender, NavigateEventArgs e)
        {
            if (explorerListView?.TreeView == null || explorerListView.IsDisposed || IsDisposed)
            {
                return;
            }

            MaterialRenderProgressBar.Visible = false;

            RenderMaxBitmap?.Stop();
            RenderIES?.Stop();
            RenderMaterial?.Stop();
            RenderSubstance?.Stop();
            Render3dFiles?.Stop();

            galleryListView.ClearItems();
            MaterialTree.Nodes.Clear();
            ClearPictureBox();
            ClearAssets();
            UpdatePlaceHoldersVisibility();
        }

        private void ExplorerListView_SelectionComplete(object sender, EventArgs e)
        {
            UpdateActiveGallery(false);
        }

        private void ExplorerListView_NavigationComplete(object sender, NavigationCompleteEventArgs e)
        {
            // A cached material item that is detached from its list view or has a negative index
            // means the material tree is stale, so the tree and its image list are cleared.
            if (cacheMatItem != null)
            {
                if (cacheMatItem.ListView == null || cacheMatItem.Index < 0)
                {
                    MaterialTree.Nodes.Clear();
                    MaterialTree.ClearImageList(false);
                }
            }

            if (explorerListView.TreeView == null) { return; }

            if (_parentForm.CurrentCategory != AssetCategory.AssetTracking)
            {
                var visible = explorerListView.GetAllItems(true);

                var node = explorerListView.CurrentNode;

                // Nodes flagged NoMetadata or Place skip the database lookup, but their items are
                // still cached below.
                if (node != null && !node.Flags.HasFlag(NodeFlags.NoMetadata) && !node.Flags.HasFlag(NodeFlags.Place))
                {
                    // Only the first 2000 visible items are scanned, and of those only named,
                    // uninitialized ones are queried; with 2500 visible and 300 uninitialized
                    // among the first 2000, 300 are looked up.
                    var toInit = visible.Take(2000).ToList().Where(it => !it.ItemData.IsInit && !string.IsNullOrEmpty(it.Name)).ToList();
                    if (toInit.Count > 0)
                    {
                        explorerListView.BeginUpdateRefresh();
                        var items = _parentForm.PluginContext.DataBase.GetFilesItemData(toInit, true);

                        if (items != null && items.Any())
                        {
                            // Names are keyed case-insensitively and duplicates keep their first
                            // record, so "Chair.max" and "chair.max" share one entry; items with
                            // no match stay uninitialized.
                            var lookup = items.GroupBy(dt => dt.Name, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
                            foreach (var item in toInit)
                            {
                                if (lookup.TryGetValue(item.Name, out var itemData))
                                {
                                    // Items are set without their own update, and the batch is
                                    // refreshed once by EndUpdateRefresh.
                                    item.SetItemData(itemData, update:false);
                                }
                            }
                        }
                        explorerListView.EndUpdateRefresh(false);
                    }
                }

                // The item snapshot and the list's generation are captured now, so the deferred
                // call can tell whether the list has changed since.
                var matCacheList = visible.ToArray();
                var cacheGeneration = explorerListView.ItemsGeneration;
                if (explorerListView.IsHandleCreated && !explorerListView.IsDisposed && !explorerListView.Disposing)
                {
                    // Caching is posted to the message loop; if ItemsGeneration has moved on in
                    // the meantime, the old snapshot is dropped rather than cached.
                    explorerListView.BeginInvoke(new Action(() =>
                    {
                        if (explorerListView.IsDisposed || explorerListView.ItemsGeneration != cacheGeneration)
                        {
                            return;
                        }

                        explorerListView.StartCacheItems(matCacheList);
                    }));
                }
                else if (!explorerListView.IsDisposed)
                {
                    // Without a window handle BeginInvoke cannot be used, so caching runs at once.
                    explorerListView.StartCacheItems(matCacheList);
                }
            }
            else
            {
                // In small icon view with an empty image list, the material library icon is
                // registered under the "MaterialLibrary" key.
                if (e.CurrentNode is MaterialLibrary && explorerListView.View == ListViewType.SmallIcon && explorerListView.SmallImageList != null &&
                    explorerListView.SmallImageList.Images.Count == 0)
                {
                    var icon_x = PluginContext.MaterialShell.GetIconBitmap(DefaultIconSize.Small);
                    explorerListView.SmallImageList.Images.Add("MaterialLibrary", icon_x);
                }

                UpdateGalleryPanel(false);

                // The assets gallery is refreshed only when the assets tab is checked and the tree
                // is an asset tracking tree.
                if (buttonAssetsTab.Checked && explorerListView.TreeView.Type == AssetCategory.AssetTracking)
                {
                    UpdateAssetsGallery(null, true);
                }
            }
        }

        /// <summary>
        /// Gives stored material indices to list items that lack a custom attribute, matching them
        /// to database rows by display name.
        /// </summary>
        private void TryReconnectMaterial(MaterialLibrary matlibNode)
        {
            if (matlibNode == null) { return; }

            // A DbIndex of zero ends the method before any database access.
            if (matlibNode.DbIndex == 0) { return; }

            var visible = explorerListView.GetAllItems(false).Cast<MaterialListItem>();

            bool needsUpdate = false;

            DataTable data = null;

            var updated = new List<ListItemBase>();

            foreach (var item in visible)
            {
                if (item.MaterialInfo.CustAttrib == 0)
                {
                    // The material table is loaded once, for the first item that needs it, and
                    // reused for the rest.
                    data ??= _properties.DataBase.GetMaterialsData(matlibNode.DbIndex);

                    if (data == null) { return; }
                    // An empty table is disposed here, because this return skips the cleanup at
                    // the end.
                    if (data.Rows.Count == 0) { data.Dispose(); return; }

                    foreach (DataRow row in data.Rows)
                    {
                        // The match is exact and case-sensitive; a null row name counts as empty.
                        if ((row.Field<string>(Column.Name) ?? string.Empty) != item.DisplayText) { continue; }

                        var matIndex = row.Field<long?>(Column.MatIndex);

                        // A null or non-positive index leaves the item unchanged.
                        if (matIndex > 0)
                        {
                            item.MaterialInfo.CustAttrib = (int)matIndex.Value;

                            // An item counts as updated only when the MaxScript call returns a
                            // value above zero.
                            if (MaxScript.OnMaterialAttribute(explorerListView, item.MaterialInfo.AnimHandle,
                                    AttributeEventArgs.Action.SetAttributeByIndex, matlibNode.Name,
                                    item.MaterialInfo.CustAttrib
                                    ) > 0)
                            {
                                updated.Add(item);
                                needsUpdate = true;
                            }
                        }
                    }
                }
            }

            if (needsUpdate)
            {
                // The library is saved once after all items are processed, and then only the
                // changed items are reset.
                MaxScript.OnSaveMaterialLibrary(matlibNode.AnimHandle, matlibNode.Name, true);
                explorerListView.ResetItemsData(updated);
            }

            // Data stays null when no item lacked a custom attribute.
            data?.Clear();
            data?.Dispose();
        }

        public InteractiveRender.RenderMaterial RenderMaterial { get; }

        public InteractiveRender.Render3dFiles Render3dFiles { get; }

        public InteractiveRender.RenderSubstance RenderSubstance { get; }

        public InteractiveRender.RenderIES RenderIES { get; }

        public InteractiveRender.RenderMaxBitmap RenderMaxBitmap { get; }

        /// <summary>
        /// The view accessors return null in the designer.
        /// </summary>
        public ShellListView ListView => CustomControls.IsInDesignMode() ? null : this.explorerListView;

        public ShellListView GalleryListView => CustomControls.IsInDesignMode() ? null : this.galleryListView;

        public AssetListView AssetListView => CustomControls.IsInDesignMode() ? null : this.assetListView;

        public AssetViewer Viewer => CustomControls.IsInDesignMode() ? null : this.assetViewer;

        protected override void Dispose(bool disposing)
        {
            // Managed resources are released only on an explicit dispose, not on finalization.
            if (disposing)
            {
                DisposeMaterialPreviewUpscale();
                this.ReplaceGalleryRenderImage(null);
                this.buttonGalleryTab?.CheckedImage?.Dispose();
                this.buttonMaterialTreeTab?.CheckedImage?.Dispose();
                this.buttonAssetsTab?.CheckedImage?.Dispose();
                this.button_3d_view?.CheckedImage?.Dispose();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
