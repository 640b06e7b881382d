/*
 * Fills the asset gallery with the external files referenced by the focused explorer item. Inside
 * a material library node it gathers the cached used maps of every listed material and fetches the
 * missing ones in one batched query; otherwise, for a max-file item, it loads file info off the UI
 * thread, checks metadata support and reads the asset list. The collected entries become AssetFile
 * objects, with ".."-relative paths resolved against the max file's folder, and are attached to
 * the gallery's current max file and shown in the asset list view. Each call cancels the token of
 * the previous call, and `_switchProcessing` is raised while the list is rebuilt.
 */
using System.Linq;
using Prinotix.Forms.Extensions;

namespace Prinotix.Manager.Controls
{
    public sealed partial class ExplorerPanel
    {
        /// <summary>
        /// Orders list items by their current Index, so a sort with this comparer keeps the
        /// existing display order.
        /// </summary>
        private class ListViewIndexComparer : System.Collections.IComparer, System.Collections.Generic.IComparer<System.Windows.Forms.ListViewItem>
        {
            public int Compare(System.Windows.Forms.ListViewItem x, System.Windows.Forms.ListViewItem y)
            {
                // A null on either side counts as equal rather than throwing.
                if (x == null || y == null) { return 0; }
                // Example: Index 5 against Index 2 gives 3, a positive result, so x sorts after y.
                return x.Index - y.Index;
            }
            public int Compare(object x, object y)
            {
                // The non-generic path casts directly, so any object that is not a ListItemBase
                // throws InvalidCastException here.
                Prinotix.Manager.ShellControls.ListItemBase first = (Prinotix.Manager.ShellControls.ListItemBase)x;
                Prinotix.Manager.ShellControls.ListItemBase second = (Prinotix.Manager.ShellControls.ListItemBase)y;
                return Compare(first, second);
            }
        }
        /// <summary>
        /// Immutable holder for a rendered image, set once by the constructor.
        /// </summary>
        private sealed class MaterialRenderGalleryTag
        {
            public MaterialRenderGalleryTag(System.Drawing.Image image)
            {
                Image = image;
            }
            public System.Drawing.Image Image { get; }
        }
        /// <summary>
        /// Being async void, exceptions never reach the caller; the outer catch logs them instead.
        /// A non-null item is used instead of the focused item, and refresh is passed on to
        /// GetAssetFiles.
        /// </summary>
        private async void UpdateAssetsGallery(Prinotix.Manager.ShellControls.ListItemBase item = null, bool refresh = false)
        {
            // A hidden gallery skips all work, including cancelling an earlier call.
            if (!IsGalleryVisible()) return;
            // The new token source is stored before the old one is cancelled, so an earlier call
            // still awaiting sees cancellation when it checks its token after its awaits.
            System.Threading.CancellationTokenSource old = _updateAssetsGalleryCts;
            _updateAssetsGalleryCts = new System.Threading.CancellationTokenSource();
            System.Threading.CancellationToken cancellationToken = _updateAssetsGalleryCts.Token;
            if (old != null)
            {
                // Cancel can throw if a registered callback throws; that is ignored so the old
                // source is still disposed.
                try { old.Cancel(); }
                catch { }
                old.Dispose();
            }
            try
            {
                if (explorerListView?.TreeView == null) return;

                // With no explicit item and no focused item, the gallery is emptied.
                Prinotix.Manager.ShellControls.ListItemBase focusedItem = item ?? explorerListView.GetFocusedItem() as Prinotix.Manager.ShellControls.ListItemBase;
                if (!(focusedItem is { }))
                {
                    ClearAssets();
                    return;
                }
                bool runAssetParsing = false;
                System.Collections.Generic.List<Prinotix.Manager.Assets.AssetItem> assetResults = new System.Collections.Generic.List<Prinotix.Manager.Assets.AssetItem>();
                string selectedMaxFile = null;
                // In a material library all items of the list are gathered, not just the focused
                // one.
                if (explorerListView.CurrentNode is Prinotix.Manager.ShellControls.MaterialLibrary)
                {
                    string selectedItemName = explorerListView.CurrentNode?.NodeShell?.ParsingName;
                    selectedMaxFile = selectedItemName;
                    runAssetParsing = true;
                    System.Collections.Generic.IEnumerable<Prinotix.Manager.ShellControls.ListItemBase> allItems = ListView.GetAllItems();
                    System.Collections.Generic.List<System.Windows.Forms.ListViewItem> noUsedMapsList = new System.Collections.Generic.List<System.Windows.Forms.ListViewItem>();
                    foreach (Prinotix.Manager.ShellControls.ListItemBase x in allItems)
                    {
                        // Items with cached maps reuse them; the rest are collected for a single
                        // batched query.
                        if (x.DependentFiles.UsedMaps.Count == 0)
                        {
                            noUsedMapsList.Add(x);
                        }
                        else
                        {
                            assetResults.AddRange(x.DependentFiles.UsedMaps);
                        }
                    }
                    // The result is read as parallel to noUsedMapsList: entry i belongs to item i.
                    Prinotix.Manager.Assets.AssetItem[][] assetsUsedSummary = Prinotix.MaxOps.MaxScript.OnGetMaterialsUsedMaps(explorerListView?.CurrentNode, noUsedMapsList);
                    // Returning here leaves the gallery's existing content in place instead of
                    // clearing it.
                    if (assetsUsedSummary.Length + assetResults.Count == 0 || explorerListView?.CurrentNode?.TreeView == null || explorerListView.CurrentNode.TreeView.IsDisposed)
                    {
                        return;
                    }

                    for (int i = 0; i < noUsedMapsList.Count; i++)
                    {
                        Prinotix.Manager.Assets.AssetItem[] summary = assetsUsedSummary[i];
                        // The cast assumes every item without cached maps is a MaterialListItem;
                        // any other type throws and ends in the outer catch.
                        Prinotix.Manager.ShellControls.MaterialListItem mtlItem = (Prinotix.Manager.ShellControls.MaterialListItem)noUsedMapsList[i];
                        assetResults.AddRange(summary);
                        // Caching the maps lets the next call take the cached path for this item.
                        mtlItem.DependentFiles.SetUsedMaps(summary);
                    }
                }
                else
                {
                    Prinotix.Manager.ShellControls.MaxFileListItem maxItem = focusedItem as Prinotix.Manager.ShellControls.MaxFileListItem;
                    if (maxItem != null)
                    {
                        bool isSupported;
                        // Already loaded info is used directly; otherwise it is loaded on the
                        // thread pool.
                        Prinotix.Manager.Assets.MaxFileInfo fileInfo = maxItem.FileInfoIfLoaded ?? await System.Threading.Tasks.Task.Run(() => maxItem.FileInfo, cancellationToken);
                        isSupported = await Prinotix.Manager.Assets.MaxFileInfo.IsMetadataSupportAsync(fileInfo, cancellationToken);
                        System.Collections.Generic.List<Prinotix.Manager.Assets.AssetItem> assetFiles = null;
                        if (isSupported)
                        {
                            assetFiles = await System.Threading.Tasks.Task.Run(() =>
                            {
                                System.Collections.Generic.List<Prinotix.Manager.Assets.AssetItem> results = fileInfo.GetAssetFiles(true, refresh);
                                results?.RemoveAll((x) => string.IsNullOrWhiteSpace(x.AssetFileName));
                                return results;
                            }, cancellationToken);
                        }
                        var (success, returnResults) = (isSupported, assetFiles);

                        // After the awaits a newer call may have replaced the token, or the panel
                        // may be gone, so stop before touching controls.
                        if (IsDisposed || Disposing || cancellationToken.IsCancellationRequested) return;

                        if (success)
                        {
                            selectedMaxFile = maxItem.Name;
                            // Demo items and items without file info are not parsed; an empty
                            // result list also turns parsing off.
                            runAssetParsing = !maxItem.isDemo && fileInfo is { };
                            if (runAssetParsing && returnResults != null)
                            {
                                assetResults = returnResults;
                                runAssetParsing &= assetResults.Any();
                            }
                        }
                        // The top placeholder text depends on whether any assets were collected.
                        if (!assetResults.Any())
                        {
                            _placeholderTop.PlaceholderText = Prinotix.Manager.Localization.Properties.Resources.ExplorerGallery_NoAssetsFoundMessage;
                        }
                        else
                        {
                            _placeholderTop.PlaceholderText = Prinotix.Manager.Localization.Properties.Resources.ExplorerGallery_RequiresMaxFileMessage;
                        }
                    }
                }
                // Reached when neither branch enabled parsing, including a focused item that is
                // not a max-file item.
                if (!runAssetParsing)
                {
                    ClearAssets();
                    return;
                }
                try
                {
                    // Drawing is suspended and the list put in update mode so the rebuild paints
                    // once; the finally block resumes drawing.
                    GalleryParent.SuspendDrawing();
                    _switchProcessing = true;
                    System.Collections.Generic.List<Prinotix.Manager.Assets.AssetFile> filesResolved = new System.Collections.Generic.List<Prinotix.Manager.Assets.AssetFile>(assetResults.Count);
                    assetListView.BeginUpdate();
                    ClearAssets();
                    assetListView.SetCurrentMaxFile(selectedMaxFile);
                    // In the library branch selectedMaxFile is the node's parsing name, so mainDir
                    // is that path's parent folder.
                    string mainDir = System.IO.Path.GetDirectoryName(selectedMaxFile);
                    foreach (Prinotix.Manager.Assets.AssetItem add in assetResults)
                    {
                        string resolvedFile = add.ResolvedFile;
                        Prinotix.Manager.Assets.Status status = add.FileStatus;
                        // Only paths starting with ".." are treated as relative; for example
                        // "..\maps\a.png" is combined with mainDir, and the status becomes Found
                        // only if the combined file exists, otherwise the original status stays.
                        if (resolvedFile.StartsWith(".."))
                        {
                            resolvedFile = Prinotix.IO.AssetPath.ConvertRelativeToAbsolute(mainDir, resolvedFile);

                            if (System.IO.File.Exists(resolvedFile))
                            {
                                status = Prinotix.Manager.Assets.Status.Found;
                            }
                        }

                        Prinotix.Manager.Assets.AssetFile assetFileResolved = new Prinotix.Manager.Assets.AssetFile(add.AssetFileName, resolvedFile, status, assetListView.CurrentMaxFile);
                        filesResolved.Add(assetFileResolved);
                    }
                    // The resolved files are attached to the current max file, which is then set
                    // again so the list view picks them up.
                    assetListView.CurrentMaxFile.DependentFiles.AddRange(filesResolved.ToArray());
                    assetListView.SetCurrentMaxFile(assetListView.CurrentMaxFile);
                    System.Collections.Generic.List<Prinotix.Manager.ShellControls.ListItemBase> allItems = assetListView.GetAllItems().ToList();
                    // Adding items and finishing the update run on the UI thread, since this
                    // method may continue on another thread after its awaits.
                    assetListView.InvokeIfNeeded(() =>
                    {
                        var items = assetListView.Items;
                        System.Windows.Forms.ListViewItem[] newItems = allItems.ToArray();
                        items.AddRange(newItems);
                        assetListView.StartCacheItems(allItems);
                        FitGalleryColumns(galleryListView);
                        assetListView.EndUpdate();
                        // The first asset is selected so the gallery opens with a selection.
                        if (assetListView.Items.Count > 0)
                        {
                            assetListView.Items[0].Selected = true;
                        }
                        if (assetListView.CurrentMaxFile != null)
                        {
                            // Path-change events of the max file are subscribed here so edits to
                            // asset paths reach this panel.
                            assetListView.CurrentMaxFile.BeforePathChanged += CurrentMaxFile_BeforePathChanged;
                            assetListView.CurrentMaxFile.AssetPathChanged += CurrentMaxFile_AssetPathChanged;
                        }
                        assetListView.FitColumns();
                    });
                    FitGalleryColumns(assetListView);
                }
                finally
                {
                    // Resetting the flag and placeholders in finally keeps the panel usable even
                    // when the rebuild throws.
                    _switchProcessing = false;
                    UpdatePlaceHoldersVisibility();
                    GalleryParent.ResumeDrawing();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, including cancellation raised by Task.Run, is only logged at debug
                // level.
                Prinotix.Proxy.Logging.Instance.Debug($"UpdateAssetsGallery: {ex}");
            }
        }
    }
}
