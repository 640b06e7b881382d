/*
 * Shows material previews and builds material tree thumbnails for the explorer panel, and hosts
 * the pivot-point dialog. Selecting a tree node shows a large preview, taken from the tree's image
 * list, the disk cache or a synchronous MaxScript render. Choosing a material list item starts
 * fillMatNodeWorker, which walks the tree depth-first and reports one progress step per node to
 * MaterialRenderProgressBar. Finished renders come back through UpdateTreeFromRender, which drops
 * results for items that are no longer selected. Every image is keyed by the material's AnimHandle
 * string, and writes to the image list are taken under _lockObject. The pivot dialog's closing
 * handler saves the chosen pivot and redraws the pivot button.
 */
using Autodesk.Max;
using Prinotix.Thumbnail.InteractiveRender;
using Prinotix.Forms.ShellControls;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.AssetViewer;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Prinotix.Shared;
using Prinotix.Thumbnail;
using Prinotix.Thumbnail.Render;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls
{
    using static Prinotix.Manager.Assets.Properties;
    using Prinotix.Manager.Localization.Properties;
    public sealed partial class ExplorerPanel : UserControl
    { 
        private void MaterialTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The `as` cast gives null for any node that is not a MaterialNode, and
            // UpdateSelectedMaterialPreview then returns without doing anything.
            UpdateSelectedMaterialPreview(e.Node as MaterialNode);
        }

        private void UpdateSelectedMaterialPreview(MaterialNode matNode)
        {
            if (matNode?.MaterialInfo == null)
            {
                return;
            }
             
            // Drawing is suspended so the preview swap is painted once. The finally block resumes
            // it even when an exception is caught.
            GalleryParent.SuspendDrawing();
            try
            {        
                // The AnimHandle string is the single image-list key for a material.
                // UpdateTreeFromRender, FillLargeImageList and FillThumbnails use the same key, so
                // they all share one image per material.
                var key = matNode.MaterialInfo.AnimHandle.ToString();
                var loaded = false;
                var previewImage = MaterialTree.GetImage(key);

                // An image under 80 pixels tall is treated as a small tree icon, not a large
                // preview. For example, a 64-pixel icon triggers a reload. The reload happens only
                // when a max file item is cached; otherwise the existing image, or null, is used
                // as is.
                if (previewImage == null || previewImage.Height < 80)
                {
                    if (_cacheMaxFileItem!=null)
                    {
                        // This flag records that the image came from the cache or a render, so it
                        // is written back into the tree under the key further down.
                        loaded = true;
                        previewImage?.Dispose(); 
                        var fullPath      = _cacheMaxFileItem.Name;
                        var cacheName     = MatLibStamp.ForCacheName(fullPath);
                        var allowRendering= AllowRendering(matNode);
                        // The disk cache is tried first. Only on a miss is the material rendered
                        // synchronously through MaxScript, with an empty init script.
                        previewImage      = GetMaterialImageFromCache(matNode, fullPath, cacheName, allowRendering);
                        if (previewImage == null)
                        {
                            string customInitScript = string.Empty;
                            var materialData = new MaterialData(matNode, customInitScript, 88);
                            previewImage = MaxScript.OnRenderMaterialPreview(this.ListView, materialData);
                        }
                    }
                }
                if (previewImage != null)
                {
                    if (loaded)
                    {
                        MaterialTree.AddImage(key, previewImage);
                    }
                    ShowLargeMaterialPreview(matNode, key, previewImage);
                }
                else
                {
                    // If there is no image from any source, the picture box is cleared instead of
                    // showing a stale preview.
                    this.ClearPictureBox();
                } 
                UpdatePlaceHoldersVisibility();
            }
            catch (Exception ex)
            {
                // Exceptions are logged at debug level and swallowed, so a failed preview never
                // escapes the selection event.
                Logging.Instance.TraceDebug(string.Format("{0} {1}", Logging.GetCurrentMethod(), ex));
            }
            finally
            {
                GalleryParent.ResumeDrawing();
            } 
        }
 
        private void Materials_AfterRenderItem(object sender, RenderEventArgs<object> e)
        {
            // The rendered item is whatever was queued for rendering, either a MaterialNode or a
            // MaterialListItem. UpdateTreeFromRender accepts both.
            UpdateTreeFromRender(e.Item.Item, e.Image);
        }
        /// <summary>
        /// Ensure the call to Rendering is done on the MainThread
        /// </summary>
        /// <param name="renderedItem"></param>
        /// <param name="image"></param>
        internal void UpdateTreeFromRender(object renderedItem, Image image)
        {
            // Render results arrive after the request, so the panel may already be closing.
            if (this.IsDisposed || Disposing )
            {
                return;
            }

            MaterialNode renderedMatNode = renderedItem as MaterialNode;
            MaterialListItem renderedMatItem = renderedItem as MaterialListItem;
            if (renderedMatItem != null)
            {
                // could happen the material is been rendered twice (and received twice)
                if (renderedMatItem != cacheMatItem)
                {
                    return;
                }
                // A list item result is resolved to its tree node, so both kinds of input share
                // the code below.
                renderedMatNode = renderedMatItem.MaterialNode;
            }
            
            // The node's TreeView must be this MaterialTree. This drops results for nodes that
            // were removed or belong to another tree.
            if (renderedMatNode?.MaterialInfo != null
                && renderedMatNode.TreeView == MaterialTree)
            {
                // The result is used only while exactly one list item is selected and that item is
                // still the cached material item or max file item. A result for an earlier
                // selection is discarded.
                var item = explorerListView.SelectedIndices.Count == 1 ? explorerListView.GetSelectedItem(0) : null;
                if (!(item != null && MaterialTree.Nodes.Count > 0
                    && (item == cacheMatItem || item ==_cacheMaxFileItem)))
                {
                    return;
                }
                var key = renderedMatNode.MaterialInfo.AnimHandle.ToString(); 
                // A null image means the render produced nothing. The node is set up with the true
                // flag, and nothing is stored or announced.
                if (image == null)
                {
                    MaterialTree.SetupNode(renderedMatNode, true);
                }
                else
                {
                    // The same lock guards the image list in FillLargeImageList, because images
                    // are added from more than one path.
                    lock (_lockObject)
                    {
                        MaterialTree.AddImage(key, image);
                    }
                    MaterialTree.SetupNode(renderedMatNode, false);
                    NotifyMaterialPreviewReady(renderedMatNode); 
                }
                // Each accepted result advances the progress bar by one step through
                // FillMatNodeWorker_ProgressChanged.
                fillMatNodeWorker.ReportProgress(0);

            }
        }

        private void Materials_RenderCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
             
            // The bar is hidden only once the thumbnail worker has stopped, so a render finishing
            // mid-walk does not hide progress that is still running.
            if (!fillMatNodeWorker.IsBusy)
            {
                if ((MaterialRenderProgressBar.Visible))
                {
                    MaterialRenderProgressBar.Visible = false;
                }
            }
        }

        /// <summary>
        /// Only set the visual nodes using the RenderThread:
        /// </summary>
        /// <param name="item"></param>
        private void FillLargeImageList(MaterialListItem item)
        {
            // The Large view only rebuilds its image list and returns, so no thumbnail walk is
            // started.
            if (this.MaterialTree.View == MaterialViewType.Large)
            {
                this.MaterialTree.SetupImageList(MaterialViewType.Large, false);
                return;
            }  
            
            // Only items still in a list view whose material is a scene material or a texture map
            // go on to fill thumbnails.
            if (item?.ListView == null || !item.MaterialInfo.SuperClass.HasAnyEnum(MaterialSuperClass.SceneMaterial, MaterialSuperClass.TextureMap)) { return; }


            var currentMatNode = item.MaterialNode;
            if (currentMatNode != null)
            {
                var key = item.MaterialInfo.AnimHandle.ToString();
                if (item.Thumbnail!=null)
                {
                    // The item's own thumbnail seeds the image list only when there is no separate
                    // thumb file and the key is not already present.
                    if (string.IsNullOrWhiteSpace(item.DependentFiles.ThumbFile))
                    {
                        if (!MaterialTree.ImageList.Images.ContainsKey(key))
                        {
                            lock (_lockObject)
                            {
                                MaterialTree.AddImage(key, item.Thumbnail);
                            }
                        }
                    }
                }
                NotifyMaterialPreviewReady(currentMatNode); 
            }

            if (IsMaterialTreeSupport(this.explorerListView.TreeView))
            {
                this.MaterialTree.ExpandAll();
            }
              
            this.MaterialTree.EndUpdate();
            if (this.MaterialTree.Nodes.Count > 0)
            {
                // The view scrolls back to the first node after the tree is refilled.
                this.MaterialTree.Nodes[0].EnsureVisibleFixScrolling();
            }
              
            // GetNodeCount(true) counts nested nodes too, matching the walk in FillThumbnails,
            // which reports once per node at every depth. For example, a material with two maps
            // gives 3, so the bar has Maximum 3 and is shown.
            var nodeCount = MaterialTree.GetNodeCount(true);
           
            var refreshThumbnailPreview = false;

            // With several nodes and no node on the item, an open material editor in mode 0 is
            // closed before the walk. The flag records this so the completion handler can open the
            // editor again.
            if (nodeCount > 1 && currentMatNode is null)
            {
                using (var max = GlobalInterface.Instance.UtilGetCOREInterface13())
                { 
                    var mode = max.MtlDlgMode;
                    refreshThumbnailPreview = mode == 0 && max.IsMtlDlgShowing;
                    if (refreshThumbnailPreview) { max.CloseMtlDlg(mode); }
                } 
            }
               
            MaterialRenderProgressBar.Value = 0;
            MaterialRenderProgressBar.Maximum = nodeCount;
            MaterialRenderProgressBar.Visible = nodeCount > 1;
            // The walk runs through the worker, which is why FillThumbnails marshals its own UI
            // change with BeginInvoke.
            fillMatNodeWorker.Start(this.FillMatNodeWorkerDoWork, item, refreshThumbnailPreview); 
       }

        private void FillMatNodeWorkerDoWork(object obj)
        {
            this.FillThumbnails(this.MaterialTree.Nodes);
        }

        private void FillMatNodeWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (this.IsDisposed || this.Disposing)
            {
                return;
            }
            // A pending cancellation hides the bar instead of advancing it.
            if (fillMatNodeWorker.CancellationPending)
            {
                MaterialRenderProgressBar.Visible = false;
                this.Update();
                return;
            }


            // Both node iterations and render results report progress, so Value only rises while
            // it is below Maximum. ProgressBar throws if Value goes above Maximum. For example,
            // with Maximum 3 and Value 2 the value becomes 3 and the bar hides, and later reports
            // leave it at 3.
            if (MaterialRenderProgressBar.Maximum > MaterialRenderProgressBar.Value)
            {
                MaterialRenderProgressBar.Visible = true;
                ++MaterialRenderProgressBar.Value;
            }
            if (MaterialRenderProgressBar.Value >= MaterialRenderProgressBar.Maximum)
            {
                MaterialRenderProgressBar.Visible = false;
            }
            this.Update();
        }

        private void FillMatNodeWorker_RunWorkerCompleted(object sender, RunThreadCompletedEventArgs e)
        {
            if (this.IsDisposed || this.Disposing)
            {
                return;
            }
            MaterialRenderProgressBar.Visible = false;
             
            // When the completion options carry true, the material editor is opened again in mode
            // 0.
            if (e.Options is bool isShowing && isShowing)
            {
                using (var max = GlobalInterface.Instance.UtilGetCOREInterface13())
                {                 
                    max.OpenMtlDlg(0);
                }
            }

            this.Refresh();
        }

        private void FillThumbnails(TreeNodeCollection nodes)
        {
            // The walk stops if the cached item has left the list or cancellation is pending. The
            // bar is hidden through BeginInvoke because this code runs on the worker.
            if (!IsValidWorkerItem(cacheMatItem) || fillMatNodeWorker.CancellationPending)
            {
                this.BeginInvoke(new Action(() => MaterialRenderProgressBar.Visible = false));
                return;
            }

            var dependentFiles = cacheMatItem.DependentFiles; 
            string matLibFile          = dependentFiles.MatLibFile;
            bool isMaterialMaxFile = true;
            string md5File = string.Empty;
            // For a scene material folder, the open scene file acts as the library. An unsaved or
            // missing scene uses a fixed placeholder for both names and skips the stamp
            // calculation.
            if (this.explorerListView.CurrentNode is SceneMaterialFolder)
            {
                matLibFile = Scene.MaxFileName;
                if (string.IsNullOrWhiteSpace(matLibFile) || !System.IO.File.Exists(matLibFile))
                {
                    matLibFile = md5File = "undefined.max";//no need to calculate full filename
                    isMaterialMaxFile = false;
                }
            }
           
            if (isMaterialMaxFile)
            {
                md5File = MatLibStamp.ForCacheName(matLibFile); 
            }

            _ = dependentFiles.HasMissing;
            //iterate all nodes and force the create a new preview (not from the material editor).
            foreach (MaterialNode node in nodes)
            {
                if (!IsValidWorkerItem(cacheMatItem))
                {
                    fillMatNodeWorker.ReportProgress(0);
                    return;
                }
                var key = node.MaterialInfo.AnimHandle.ToString();
                // A node that already has an image is only set up and announced. A false result
                // from SetupMaterialNodePreview ends the walk at this level only; the parent level
                // keeps looping.
                if (MaterialTree.ImageList.Images.ContainsKey(key))
                {
                    MaterialTree.SetupNode(node, this.MaterialTree.View);
                    NotifyMaterialPreviewReady(node); 
                }
                else
                {
                 
                   bool requiresThumbnailPreview = true;
                   if (!SetupMaterialNodePreview(
                        node, cacheMatItem, matLibFile, md5File, requiresThumbnailPreview))
                    {
                        return;
                    }  
                } 
 
                // One report per node, at every depth, matches the nested node count used for the
                // bar's Maximum.
                fillMatNodeWorker.ReportProgress(0);

                // Validity is checked again before descending into children, because the selection
                // can change while a preview is being built.
                if (!IsValidWorkerItem(cacheMatItem))
                {
                    return;
                }

                FillThumbnails(node.Nodes);
            }
        }

        private static string GetCacheFileName(MaterialNode node, string matLibFile, string md5File)
        {
            // A blank library path or a node without material data yields an empty name rather
            // than a cache path.
            if (string.IsNullOrWhiteSpace(matLibFile) || node?.MaterialInfo == null)
            {
                return string.Empty;
            }

            Material sceneMaterial = node.MaterialInfo;
            // The cache name is the upper-cased file name from AssetPath.GetFileName, a dot, the
            // hash of a combined suffix, and .jpeg, placed under PluginPaths.CacheMaterials.
            // Changing any part of the suffix, such as renderer, slot, bitmap path or tree path,
            // gives a different file.
            string file = AssetPath.GetFileName(matLibFile.ToUpperInvariant())+".";
            string handleOrIndex = string.Empty;

            //must not use material name since V-Ray replaces some chars like space for digits!
            if (".max".Equals(AssetPath.GetExtension(matLibFile), System.StringComparison.OrdinalIgnoreCase))
            {
                // Only .max libraries add the handle. Other libraries rely on the slot index and
                // tree path to keep names apart.
                handleOrIndex = sceneMaterial.AnimHandle.ToString();
            }

            string suffix = $".{md5File}.{node.Text.ToUpperInvariant()}.{sceneMaterial.Localizedname}.{sceneMaterial.SuperClass}.{sceneMaterial.BitmapPath}.{Scene.Renderers.MeditRend}.{sceneMaterial.SlotIndex}.{node.FullPath.ToUpperInvariant()}.{handleOrIndex}";
            return AssetPath.Combine(PluginPaths.CacheMaterials, file + suffix.GetHashCode().ToString() + ".jpeg");
        }

        private bool IsValidWorkerItem(ListViewItem item)
        {
            // An item is valid while the worker accepts it and it still sits in a list view with a
            // non-negative index.
            return fillMatNodeWorker.IsValid(item) && item != null && item.Index > -1 && item.ListView != null;
        }

       
        private static bool AllowRendering(MaterialNode node)
        { 
            // This returns true for every node, so cache lookups always allow rendering.
            return true;
        }

        private static bool SubNodesHasMissing(MaterialNode node)
        {  
            // The check covers the node itself and then its descendants recursively. Children that
            // are not MaterialNodes are skipped.
            if (node.MaterialInfo.MissingBitmap)
            {
                return true;
            }
            foreach (object child in node.Nodes)
            {
                if (!(child is MaterialNode childNode))
                {
                    continue;
                }

                if (childNode.MaterialInfo.MissingBitmap)
                {
                    return true;
                }

                if (SubNodesHasMissing(childNode))
                {
                    return true;
                }
            }
            return false;
        }
 
        private void FillTestData()
        {
            // This builds a fixed sample tree with zeroed handles. map1 is cloned before node2 is
            // added to it, so the clone has no child.
            MaterialTree.Nodes.Clear();
            Material materialInfo0 = new Material(MaterialSuperClass.SceneMaterial, "VrayMtl", 0L, 0, 0L);
            var node1 = new MaterialNode("ConcretePlates02 (VrayMtl)", "ConcretePlates02", materialInfo0);
            Material materialInfo1 = new Material(MaterialSuperClass.TextureMap, "VrayBitmap", 0L, 0, 0L);
            var map1 = new MaterialNode("Mapping source: ConcretePlates02 (VRayBitmap: ConcretePlates02.jpg)", "ConcretePlates02", materialInfo1);
            this.MaterialTree.SetupNode(node1, true);
            this.MaterialTree.SetupNode(map1, true);
            node1.Nodes.Add(map1);
            node1.Nodes.Add((TreeNode)map1.Clone());
            Material materialInfo2 = new Material(MaterialSuperClass.TextureMap, "VrayBitmap", 0L, 0, 0L);
            var node2 = new MaterialNode("Mapping source: ConcretePlates03 (VRayBitmap: ConcretePlates02.jpg)", "ConcretePlates02", materialInfo2);
            this.MaterialTree.SetupNode(node2, true);
            map1.Nodes.Add(node2);
            this.MaterialTree.Nodes.Add(node1);
            node1.ExpandAll();
            MaterialTree.SetupImageList(MaterialTree.View, true); 

        }
        /// <summary>
        /// This is used to toggle between what is memory intensive and what is not.
        /// </summary>
        private void materialViewType_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The dropdown shows the clicked item's image, and only that item stays checked.
            materialViewType.Image = e.ClickedItem.Image;
            foreach (var item in materialViewType.DropDown.Items)
            {
                if (item is ToolStripMenuItem menuItem)
                { 
                    menuItem.Checked = menuItem.Equals(e.ClickedItem);
                }
            }
            if (e.ClickedItem.Tag is MaterialViewType type)
            {
                var previousView = this.MaterialTree.View;
                if (previousView != type)
                {
                    // The chosen view is saved to the explorer config. Leaving the Large view
                    // clears the image list, which makes the count zero and forces the refill
                    // below.
                    this._properties.Config.Explorer.MaterialTreeViewType = type;
                    this.MaterialTree.View = type;
                    if (previousView == MaterialViewType.Large)
                    {
                        this.MaterialTree.ImageList.Images.Clear();
                    }

                }

                // With a material item selected and no images loaded, thumbnails are refilled for
                // that item. Otherwise, if a max file item is cached, the max-file path is used.
                if (explorerListView.GetSelectedItem(0) is MaterialListItem item
                    && MaterialTree.ImageList.Images.Count==0)
                {
                    this.FillLargeImageList(item);
                }
                else if (explorerListView.SelectedIndices.Count > 0 && _cacheMaxFileItem != null)
                {
                    this.FillLargeImageListForMaxFile();
                }
            }
        }
 
        private void buttonPivotAlign_Click(object sender, EventArgs e)
        {
             
            ShowSetupPivotDialog();
        }

        public void ShowSetupPivotDialog()
        {
            // This is a fixed 260-pixel square dialog, centred on the panel.
            var form = new Form
            {
                FormBorderStyle        = FormBorderStyle.FixedSingle,
                StartPosition          = FormStartPosition.CenterParent, 
                ShowInTaskbar          = false,
                Text                   = Resources.ExplorerPanel_SetupPivotPointTitle,
                Size                   = new Size(260, 260),
                ClientSize             = new Size(260, 260),
                Padding                = new Padding(2),
                ShowIcon               = false,
                MinimizeBox            = false,
                MaximizeBox            = false                
            };
            var panel = new Prinotix.Manager.Forms.PivotPointPanel
            {
                Dock = DockStyle.Fill
            };
            form.Controls.Add(panel);

            form.BackColor = panel.BackColor = PanelPlaceObjects.BackColor;

            // With no stored setting, "PivotCenterBottom" is activated.
            var activePivot = PanelPlaceObjects.GetIniSetting(PlaceObjectsPanel.Settings.ActivePivot, "PivotCenterBottom");
            panel.ActivatePivot(activePivot);

            // The settings are saved in FormClosing, so closing the dialog in any way stores the
            // current pivot.
            form.FormClosing += PivotForm_FormClosing;
            form.ShowDialog(this);
        }

        private void PivotForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Controls[0] is the pivot panel, the only control added to the form.
            var panel    = (Prinotix.Manager.Forms.PivotPointPanel)((Form)sender).Controls[0];
            int maxSize = PanelPlaceObjects.ButtonPivotAlign.Height;
            // A square image the height of the pivot button is saved to _pivotActiveImage. A clone
            // is assigned to the button because the using block disposes the original.
            using (var img = panel.GetImage(maxSize, maxSize))
            {
                img.SaveThumbnail(_pivotActiveImage);
                PanelPlaceObjects.ButtonPivotAlign.BackgroundImage = (Image)img.Clone();
            }
            PanelPlaceObjects.SaveSetting(PlaceObjectsPanel.Settings.ActivePivot, panel.ActivePivot);
            PanelPlaceObjects.SaveSetting(PlaceObjectsPanel.Settings.ActivePivotTitle, panel.ActivePivotTitle);
            toolTip1.SetToolTip(PanelPlaceObjects.OverwritePivot, panel.ActivePivotTitle);
        }
    }
}
