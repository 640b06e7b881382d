using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Configuration;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;

namespace Prinotix.Manager.Controls
{
    /// <summary>
    /// The explorer panel's lower half: the preview of the focused item above, and below it one of
    /// three tabs (the item's gallery, its material tree, the assets of a scene file), each with a
    /// placeholder while it has nothing to show.
    /// </summary>
    public sealed partial class ExplorerPanel
    {
        /// <summary>The item, the gallery index and the file whose picture the preview shows.</summary>
        private (ListItemBase, int, string) _currentPictureItem;

        private GalleryPanelType _galleryPanelType = GalleryPanelType.None;
        private Image _galleryRenderImage;

        /// <summary>Whether the tree's items have material trees (material libraries and scene assets).</summary>
        internal static bool IsMaterialTreeSupport(TreeviewAsset tree)
        {
            return tree != null && (tree.Type & AssetCategory.MaterialAsset) != 0;
        }

        private bool IsGalleryVisible()
        {
            return !GalleryPanelSplit.Panel2Collapsed && GalleryParent.Visible;
        }

        private ListViewBase ActiveGalleryList => _galleryPanelType == GalleryPanelType.Assets ? assetListView : galleryListView;

        private void ClearPictureBox()
        {
            _currentPictureItem = default;
            assetViewer.Clear();
        }

        private void ClearAssets()
        {
            if (assetListView.Items.Count > 0)
                assetListView.ClearItems();
        }

        /// <summary>The placeholders stand where the preview or the active tab has nothing to show.</summary>
        private void UpdatePlaceHoldersVisibility()
        {
            if (_placeholderTop.Parent == null)
            {
                _placeholderTop.Dock = DockStyle.Fill;
                GalleryParent.Panel1.Controls.Add(_placeholderTop);
            }
            if (_galleryPlaceholder.Parent == null)
            {
                _galleryPlaceholder.Dock = DockStyle.Fill;
                GalleryParent.Panel2.Controls.Add(_galleryPlaceholder);
            }

            _placeholderTop.Visible = !_switchProcessing && !assetViewer.HasImage();
            _galleryPlaceholder.Visible = !_switchProcessing && (_galleryPanelType == GalleryPanelType.MaterialTree
                ? MaterialTree.Nodes.Count == 0
                : ActiveGalleryList.Items.Count == 0);
            if (_placeholderTop.Visible)
                _placeholderTop.BringToFront();
            if (_galleryPlaceholder.Visible)
                _galleryPlaceholder.BringToFront();
        }

        /// <summary>
        /// Opens the tab for the list's tree: <paramref name="type"/>, or for List the tab saved for
        /// the tree (the material tree where the tree has one, else the gallery).
        /// </summary>
        private void UpdateGalleryPanel(bool ignoreIfSameType, GalleryPanelType type = GalleryPanelType.List)
        {
            TreeviewAsset tree = explorerListView.TreeView;
            if (tree == null)
                return;

            bool materialTree = IsMaterialTreeSupport(tree);
            buttonMaterialTreeTab.Visible = materialTree;
            if (type == GalleryPanelType.List || type == GalleryPanelType.None)
            {
                var saved = _properties.Config.Explorer.GalleryPanel;
                if (saved == null || !saved.TryGetValue(tree.Type, out type) || type == GalleryPanelType.None || type == GalleryPanelType.List)
                    type = materialTree ? GalleryPanelType.MaterialTree : GalleryPanelType.Gallery;
            }
            if (type == GalleryPanelType.MaterialTree && !materialTree)
                type = GalleryPanelType.Gallery;
            if (ignoreIfSameType && type == _galleryPanelType)
                return;

            OpenGalleryPanel(type);
        }

        private void OpenGalleryPanel(GalleryPanelType type)
        {
            _galleryPanelType = type;
            buttonGalleryTab.Checked = type == GalleryPanelType.Gallery;
            buttonMaterialTreeTab.Checked = type == GalleryPanelType.MaterialTree;
            buttonAssetsTab.Checked = type == GalleryPanelType.Assets;
            galleryListView.Visible = type == GalleryPanelType.Gallery;
            MaterialTreeViewPanel.Visible = type == GalleryPanelType.MaterialTree;
            assetListView.Visible = type == GalleryPanelType.Assets;
            GalleryViewType.Visible = type != GalleryPanelType.MaterialTree;
            materialViewType.Visible = type == GalleryPanelType.MaterialTree;
            UpdateActiveGallery(false);
        }

        /// <summary>Fills the open tab and the preview for the focused item of the list.</summary>
        internal void UpdateActiveGallery(bool suspended)
        {
            if (IsDisposed || explorerListView?.TreeView == null)
                return;

            if (suspended)
                GalleryParent.SuspendDrawing();
            try
            {
                switch (_galleryPanelType)
                {
                    case GalleryPanelType.MaterialTree:
                        UpdateMaterialTreeView();
                        break;
                    case GalleryPanelType.Assets:
                        ShowPicture(explorerListView.GetFocusedItem() as ListItemBase);
                        UpdateAssetsGallery();
                        break;
                    default:
                        UpdateGallery();
                        break;
                }
                UpdatePlaceHoldersVisibility();
            }
            finally
            {
                if (suspended)
                    GalleryParent.ResumeDrawing();
            }
        }

        /// <summary>The gallery tab: the pictures kept for the focused item, the first of them previewed.</summary>
        private void UpdateGallery()
        {
            ClearGalleryItems();
            ListItemBase item = explorerListView.GetFocusedItem() as ListItemBase;
            if (item == null || explorerListView.SelectedIndices.Count == 0)
                return;

            galleryListView.ParentItem = item;
            ListItemBase[] files = (item.ItemData.GetGallery() ?? Enumerable.Empty<string>())
                .Where(file => !string.IsNullOrWhiteSpace(file))
                .Select(file => (ListItemBase)new ShellListItem(new ShellData(file)) { Name = file, Text = Path.GetFileName(file) })
                .ToArray();
            if (files.Length > 0)
            {
                galleryListView.AddItems(files, false);
                galleryListView.StartCacheItems(files);
                FitGalleryColumns(galleryListView);
            }
            ShowPicture(item);
        }

        /// <summary>The preview shows the item's file, or its thumbnail where the viewer cannot show the file.</summary>
        private void ShowPicture(ListItemBase item, int index = -1, string file = null)
        {
            if (item == null)
            {
                ClearPictureBox();
                return;
            }

            file ??= item.Name;
            if (_currentPictureItem.Item1 == item && _currentPictureItem.Item2 == index && _currentPictureItem.Item3 == file)
                return;

            _currentPictureItem = (item, index, file);
            Image thumbnail = item.Thumbnail;
            assetViewer.Update(file, thumbnail != null ? new Bitmap(thumbnail) : null);
        }

        /// <summary>Sizes the tab's tiles so that the chosen number of columns fills its width.</summary>
        private void FitGalleryColumns(ListViewBase list)
        {
            if (list == null || list.IsDisposed || explorerListView.TreeView == null)
                return;

            int columns = GalleryColumnCount();
            int width = Math.Max(32, (list.ClientSize.Width - SystemInformation.VerticalScrollBarWidth) / columns - 8);
            list.ImageSize = Math.Min(width, 512);
        }

        private int GalleryColumnCount()
        {
            var columns = _properties.Config.Explorer.GalleryColumns;
            return columns != null && columns.TryGetValue(explorerListView.TreeView.Type, out int count) && count > 0 ? count : 2;
        }

        private void GalleryViewType_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            int columns = Array.IndexOf(new ToolStripItem[] { itemRows1, itemRows2, itemRows3, itemRows4 }, e.ClickedItem) + 1;
            if (columns <= 0 || explorerListView.TreeView == null)
                return;

            _properties.Config.Explorer.GalleryColumns ??= new Prinotix.Generic.SerializableDictionary<AssetCategory, int>();
            _properties.Config.Explorer.GalleryColumns[explorerListView.TreeView.Type] = columns;
            FitGalleryColumns(ActiveGalleryList);
        }

        /// <summary>The width of the lower half is kept for each kind of tree.</summary>
        private void GalleryPanelSplit_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (explorerListView.TreeView == null || _switchProcessing)
                return;

            _properties.Config.Explorer.GalleryWidth ??= new Prinotix.Generic.SerializableDictionary<AssetCategory, int>();
            _properties.Config.Explorer.GalleryWidth[explorerListView.TreeView.Type] = GalleryPanelSplit.SplitterDistance;
            FitGalleryColumns(ActiveGalleryList);
        }

        private void ColorThemeChanged(object sender, EventArgs e)
        {
            this.InvokeIfNeeded(() =>
            {
                BackColor = Prinotix.Forms.VisualStyles.ThemeColors.DarkColorPanel;
                assetViewer.SetBackColor(BackColor);
                _placeholderTop.BackColor = _galleryPlaceholder.BackColor = BackColor;
                Invalidate(true);
            });
        }

        /// <summary>The gallery tab's list: its items open in the preview.</summary>
        private void InitializeGalleryFilesList()
        {
            galleryListView.Dock = DockStyle.Fill;
            galleryListView.Name = "galleryListView";
            galleryListView.View = Prinotix.Forms.ListViewType.LargeIcon;
            galleryListView.MultiSelect = true;
            galleryListView.HideSelection = false;
            galleryListView.ContextMenuStrip = galleryContextMenu.Menu;
            galleryListView.ItemsSelectionCompleted += (sender, e) =>
            {
                if (galleryListView.GetFocusedItem() is ListItemBase item)
                    ShowPicture(galleryListView.ParentItem ?? item, item.Index, item.Name);
            };
        }

        /// <summary>The assets tab's list: the files that the focused scene file uses.</summary>
        private void InitializeAssetsList()
        {
            assetListView.Dock = DockStyle.Fill;
            assetListView.Name = "assetListView";
            assetListView.View = Prinotix.Forms.ListViewType.Details;
            assetListView.FullRowSelect = true;
            assetListView.HideSelection = false;
            assetListView.Visible = false;
            assetListView.ItemMouseHover += AssetListView_ItemMouseHover;
        }

        /// <summary>Hovering an asset previews its file.</summary>
        private void AssetListView_ItemMouseHover(object sender, ListViewItemMouseHoverEventArgs e)
        {
            if (e.Item is AssetListItem item && item.AssetFile != null && Prinotix.IO.AssetFile.Exists(item.AssetFile.ResolvedFile))
                ShowPicture(item, item.Index, item.AssetFile.ResolvedFile);
        }

        private void Button_3d_view_CheckedChanged(object sender, EventArgs e)
        {
            _properties.Config.Explorer.Gallery3dView = button_3d_view.Checked;
            _currentPictureItem = default;
            UpdateActiveGallery(false);
        }

        /// <summary>A screenshot of the preview was saved: the open tab is read again, so that it shows it.</summary>
        private void AssetViewer_OnScreenshotSave(string sourceFile, string screenshotFile)
        {
            if (string.IsNullOrWhiteSpace(screenshotFile) || !File.Exists(screenshotFile))
                return;

            _currentPictureItem = default;
            UpdateActiveGallery(false);
        }

        private void AssetViewer_OnOpenViewerWindow(object sender, EventArgs e)
        {
            ListItemBase item = _currentPictureItem.Item1 ?? explorerListView.GetFocusedItem() as ListItemBase;
            if (item != null && _parentForm is MainFormBase form)
            {
                form.SetAssetViewerList(item.ListView as ListViewBase);
                form.ShowAssetViewerWindow(item);
            }
        }

        /// <summary>A scene asset's path is about to change: the asset manager's checks run first.</summary>
        private void CurrentMaxFile_BeforePathChanged(object sender, AssetPathChangeEventArgs e)
        {
            if (e.Cancel || string.IsNullOrWhiteSpace(e.NewPath))
                e.Cancel = true;
        }

        /// <summary>A scene asset's path changed: its row shows the new path.</summary>
        private void CurrentMaxFile_AssetPathChanged(object sender, AssetPathChangeEventArgs e)
        {
            this.InvokeIfNeeded(() =>
            {
                e.ListItem?.Invalidate(true);
                assetListView.FitColumns();
            });
        }

        /// <summary>The rendered picture that the gallery shows for a material; the one before is disposed.</summary>
        private void ReplaceGalleryRenderImage(Image image)
        {
            Image previous = _galleryRenderImage;
            _galleryRenderImage = image;
            if (previous != null && previous != image)
                previous.Dispose();
        }
    }
}
