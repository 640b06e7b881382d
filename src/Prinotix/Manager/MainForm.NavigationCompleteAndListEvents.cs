/*
 * Reacts to the file list finishing a navigation and handles the list's own events. On navigation
 * it finishes the list redraw, syncs the address box, and switches Max notification callbacks to
 * suit the kind of folder shown. It may also list subdirectories, tag library materials, check an
 * empty archive in the background, send new items to AssetAI and start a smart-category search.
 * The other handlers rename files or materials after a label edit, insert a model or open an asset
 * on double-click, and accept file drops onto material libraries. Fields shared across calls
 * include _archiveCheckGeneration, _lastClassifyFiles, _selNodes and _isFilterItems.
 */
using Autodesk.Max;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ScrollControls;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Assets;
using static Prinotix.Manager.Assets.Dependents;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Forms;
using Prinotix.Manager.MaxCommands;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Prinotix.Shared;
using Prinotix.Thumbnail;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Prinotix.Manager;
using AssetAI = Prinotix.Shared.AssetAI;

public sealed partial class MainForm : MainFormBase
{
    /// <summary>
    /// Runs once per finished navigation; sets e.KeepDrawingSuspended when a search is about to
    /// refill the list, so the caller keeps drawing frozen.
    /// </summary>
    private void OnNavigationComplete(object sender, NavigationCompleteEventArgs e)
    {
        // The animator is stopped before the closing check, so it stops even while the form shuts
        // down.
        animator?.Stop();
        if (base.IsClosing)
        {
            return;
        }
        // A disposed or disposing list cannot be touched, so the rest of the work is skipped.
        if (ExplorerFilesList == null || ExplorerFilesList.IsDisposed || ExplorerFilesList.Disposing)
        {
            return;
        }
        // Unsubscribing first keeps exactly one subscription, however many navigations run.
        ExplorerFilesList.OnFilterItems -= ExplorerFilesList_OnFilterItems;
        ExplorerFilesList.OnFilterItems += ExplorerFilesList_OnFilterItems;
        if (ExplorerFilesList.Items.Count > 0)
        {
            // Scrolls the new contents back to the top.
            ExplorerFilesList.EnsureVisible(0);
        }
        base.StatusDataPanel.UpdateStatusDataPanel();
        // The list's own node wins; the event's node is the fallback. History is left unchanged
        // because this navigation already went through it.
        if (ExplorerFilesList.CurrentNode == null)
        {
            base.ExplorerNavigationPanel.AddressComboBox.UpdateNode(e.CurrentNode, modifyBackAndForward: false);
        }
        else
        {
            base.ExplorerNavigationPanel.AddressComboBox.UpdateNode(ExplorerFilesList.CurrentNode, modifyBackAndForward: false);
        }
        // Both callbacks are stopped first, then only the one matching the new folder is
        // restarted. For example, going from a SelectedMaterialsLibrary to a plain folder leaves
        // both stopped.
        MaxNotifications.Instance.StopCallBack(NotificationCode.FileDropped);
        MaxNotifications.Instance.StopCallBack(NotificationCode.MtlEditor);
        if (e.CurrentNode is SceneMaterialFolder)
        {
            if (e.CurrentNode is SceneMaterialLibrary)
            {
                MaxNotifications.Instance.StartCallBack(NotificationCode.MtlEditor);
            }
            if (e.CurrentNode is MaterialEditorLibrary)
            {
                MaxNotifications.Instance.StartCallBack(NotificationCode.MtlEditor);
            }
            if (e.CurrentNode is SelectedMaterialsLibrary)
            {
                MaxNotifications.Instance.StartCallBack(NotificationCode.FileDropped);
            }
        }
        ((ListView)ExplorerFilesList).EndUpdate();
        // Invalidating with true also repaints child controls.
        ExplorerFilesList.Invalidate(true);
        // An immediate repaint is forced only when the list is not in update mode.
        if (!((ScrollListView)ExplorerFilesList).InUpdateMode)
        {
            ExplorerFilesList.Update();
        }
        bool showsSubdirectories = false;
        // Subdirectories are shown only for nodes flagged ShowSubDirs, outside the Materials tree,
        // and never while filtering.
        if (e.CurrentNode != null && e.CurrentNode.Flags.HasFlag(NodeFlags.ShowSubDirs) && CurrentTreeView != null && CurrentTreeView.Type != AssetCategory.Materials && !e.FilterMode)
        {
            // Children are loaded on demand, only when the node has none yet.
            if (e.CurrentNode.Nodes.Count == 0)
            {
                e.CurrentNode.UpdateNodes(true, true);
            }
            if (e.CurrentNode.Nodes.Count > 0)
            {
                showsSubdirectories = true;
                // When the list is still empty and can be frozen, drawing stays suspended while
                // the subdirectories are added.
                if (ExplorerFilesList.Items.Count == 0 && FreezeListForSearch())
                {
                    e.KeepDrawingSuspended = true;
                }
                DisplaySubdirectories();
            }
        }
        // Takes a snapshot of the tree selection at this moment.
        _selNodes = ActiveTreeView.SelectedNodes.ToArray();
        // The status panel is refreshed again for Favorites without subdirectories, or for any
        // empty list.
        if (!showsSubdirectories && ExplorerFilesList.CurrentNode is Favorites && !e.FilterMode)
        {
            base.StatusDataPanel.UpdateStatusDataPanel();
        }
        else if (ExplorerFilesList.Items.Count == 0)
        {
            base.StatusDataPanel.UpdateStatusDataPanel();
        }
        treeSettingsPanel.UpdateButtons(e.CurrentNode);
        if (e.CurrentNode != null)
        {
            Proxy.Logging.Instance.Info($"Navigation complete {e.CurrentNode} FilterMode:{e.FilterMode} {sender}");
        }
        Proxy.Logging.Instance.TraceDebug(Proxy.Logging.GetCurrentMethod() ?? "");
        // Scene libraries are skipped. In other libraries, each item with CustAttrib 0 gets an
        // attribute set. The library is saved once if any item lacked one, even when every call
        // returned 0.
        if (ExplorerFilesList.CurrentNode is MaterialLibrary materialLibrary && !(ExplorerFilesList.CurrentNode is SceneMaterialLibrary))
        {
            MaterialListItem[] unassignedItems = (from matItem in ExplorerFilesList.GetAllItems(false).Cast<MaterialListItem>().ToList().Select((MaterialListItem matItem) => matItem)
                where matItem.MaterialInfo.CustAttrib == 0
                select matItem).ToArray();
            foreach (MaterialListItem materialListItem in unassignedItems)
            {
                var custAttrib = MaxScript.OnMaterialAttribute(ExplorerFilesList, materialListItem.MaterialInfo.AnimHandle, AttributeEventArgs.Action.Set, materialLibrary.Name);
                if (custAttrib > 0)
                {
                    materialListItem.MaterialInfo.CustAttrib = custAttrib;
                }
            }
            if (unassignedItems.Length != 0)
            {
                MaxScript.OnSaveMaterialLibrary(materialLibrary.AnimHandle, materialLibrary.Name, true);
            }
        }
        UpdateFormTitle();
        // An empty result caused by active filters offers a reset. An empty unfiltered folder may
        // be an archive that the shell could not open.
        if (_isFilterItems && ExplorerFilesList.Items.Count == 0)
        {
            resetFiltersLabel.Show();
        }
        else if (!e.FilterMode && ExplorerFilesList.Items.Count == 0)
        {
            CheckOpenedArchive(ExplorerFilesList.CurrentNode?.NodeShell);
        }
        if (ExplorerFilesList.Items.Count > 0)
        {
            StartClassification();
        }
        // The embedding filters are refreshed on every navigation, whether or not the list has
        // items.
        RefreshEmbeddingFiltersForCurrentItems();
        // A smart-category search starts only outside filter mode, and only when at most one tree
        // node is selected.
        if (e.FilterMode || !(ExplorerFilesList.CurrentNode is SmartCategory current))
        {
            return;
        }
        if (ActiveTreeView == null || ActiveTreeView.SelectedNodes.Length <= 1)
        {
            if (FreezeListForSearch())
            {
                e.KeepDrawingSuspended = true;
            }
            StartSmartCategorySearch(current);
        }
    }

    /// <summary>
    /// Decides off the UI thread why an archive folder shows no items. The label is updated through
    /// BeginInvoke.
    /// </summary>
    private void CheckOpenedArchive(ShellObject archiveShell)
    {
        string archivePath = archiveShell?.ParsingName;
        // Non-archives and paths missing on disk are ignored.
        if (!ArchiveHelper.IsArchive(archivePath) || !File.Exists(archivePath))
        {
            return;
        }
        // The shell is enumerated on the calling thread, before the task starts.
        bool shellHasItems = HasAnyShellItems(archiveShell);
        // The message is shown only if _archiveCheckGeneration still equals this captured value
        // when the UI callback runs.
        int generation = _archiveCheckGeneration;
        Task.Run(delegate
        {
            ArchiveHelper.TryReadEntries(archivePath, out var entries, out var exception);
            if (exception != null)
            {
                Proxy.Logging.Instance.Error(exception, "Archive is damaged", archivePath);
            }
            string archiveMsg = null;
            // A read error takes precedence. For example, 5 entries and an empty shell listing
            // give the message that the archive was not opened by Windows. 5 entries with a read
            // exception give the damaged message instead.
            if (exception != null)
            {
                archiveMsg = string.Format(Prinotix.Manager.Localization.Properties.Resources.InitControls_ArchiveDamaged, exception.Message);
            }
            else if (entries > 0 && !shellHasItems)
            {
                archiveMsg = Prinotix.Manager.Localization.Properties.Resources.InitControls_ArchiveNotOpenedByWindows;
            }
            // BeginInvoke needs a window handle, so nothing is posted without one.
            if (archiveMsg != null && !base.IsClosing && this.IsHandleCreated)
            {
                try
                {
                    this.BeginInvoke((Action)delegate
                    {
                        // Checked again on the UI thread, since the list may have filled or a new
                        // check may have started in the meantime.
                        if (!base.IsClosing && generation == _archiveCheckGeneration && ExplorerFilesList.Items.Count <= 0)
                        {
                            archiveProblemLabel.Text = archiveMsg;
                            archiveProblemLabel.Show();
                            archiveProblemLabel.BringToFront();
                        }
                    });
                }
                catch (InvalidOperationException)
                {
                }
            }
        });
    }

    /// <summary>
    /// Returns true as soon as the first child of any kind is enumerated. Non-folders, and
    /// enumeration errors (after logging), count as empty.
    /// </summary>
    private static bool HasAnyShellItems(ShellObject shell)
    {
        if (!(shell is ShellFolder shellFolder))
        {
            return false;
        }
        try
        {
            ShellFolderEnumerationOptions options = ShellFolderEnumerationOptions.Folders | ShellFolderEnumerationOptions.NonFolders | ShellFolderEnumerationOptions.Storage;
            using IEnumerator<ShellObject> enumerator = shellFolder.GetEnumerator(options);
            return enumerator.MoveNext();
        }
        catch (Exception ex)
        {
            Proxy.Logging.Instance.Debug("HasAnyShellItems " + shell.ParsingName + ": " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Sends items that are not yet analyzed to a running AssetAI instance, as models to classify
    /// or textures to read colors from.
    /// </summary>
    private void StartClassification()
    {
        if (ActiveTreeView == null || !ActiveTreeView.Type.HasAnyEnum(AssetCategory.Models, AssetCategory.Textures))
        {
            return;
        }
        // Items in AiFavorites are never sent.
        if (ExplorerFilesList.CurrentNode is AiFavorites)
        {
            return;
        }
        // An item needs analysis if its data is not initialized. A texture also needs it if it has
        // no color data. A model also needs it if it has no category of an aitypes type with a
        // positive score.
        List<ListItemBase> itemsToAnalyze = ExplorerFilesList.GetAllItems(true).Where(delegate (ListItemBase item)
        {
            if (item?.ItemData == null || item.ListView == null)
            {
                return false;
            }
            if (!item.ItemData.IsInit)
            {
                return true;
            }
            return ActiveTreeView.Type == AssetCategory.Textures ? (!item.ItemData.ColorsData.Any()) : !item.ItemData.Categories.Any((CategoriesData itm) => aitypes.Contains(itm.Type) && itm.Score > 0);
        }).ToList();
        if (!itemsToAnalyze.Any())
        {
            return;
        }
        // Names already sent in earlier navigations are dropped, so each name is sent at most once
        // until the set is cleared.
        List<string> source = itemsToAnalyze.Select((ListItemBase item) => item.Name).Where((string name) => !_lastClassifyFiles.Contains(name)).ToList();
        if (!source.Any())
        {
            return;
        }
        // The set is cleared only once it holds more than 100000 names, and before the new batch
        // is added, so its size stays bounded.
        if (_lastClassifyFiles.Count > 100000)
        {
            _lastClassifyFiles.Clear();
        }
        foreach (string name in source)
        {
            _lastClassifyFiles.Add(name);
        }
        // The names are written one per line in UTF-8, and only the temp file path is passed on.
        string tempFileName = Path.GetTempFileName();
        File.WriteAllLines(tempFileName, source, System.Text.Encoding.UTF8);
        List<string> arguments = new List<string>();
        // Each argument is the option name and its value, separated by a newline.
        arguments.Add($"--{AssetAI.Arguments.filelist}\n{tempFileName}");
        arguments.Add($"--{AssetAI.Arguments.assetType}\n{ActiveTreeView.Type}");
        arguments.Add($"--{AssetAI.Arguments.maxVersion}\n{MaxScript.MaxVersion}");
        // Models use Classify mode and Textures use Colors mode. Each branch sends its own
        // arguments.
        if (ActiveTreeView.Type == AssetCategory.Models)
        {
            arguments.Add($"--{AssetAI.Arguments.analyzeMode}\n{AssetAI.AnalyzeMode.Classify}");
            AssetAI.SendArgumentsToRunningInstance(arguments.ToArray());
            return;
        }
        if (ActiveTreeView.Type == AssetCategory.Textures)
        {
            arguments.Add($"--{AssetAI.Arguments.analyzeMode}\n{AssetAI.AnalyzeMode.Colors}");
            AssetAI.SendArgumentsToRunningInstance(arguments.ToArray());
        }
    }

    /// <summary>
    /// Shows the demo offer's link text as a timed hint in the status panel.
    /// </summary>
    private void ExplorerFilesList_LockedItemAccessed(object sender, LockedItemEventArgs e)
    {
        _demoOffer.HandleLockedItemAccess(delegate (string text, Action onClick)
        {
            base.StatusDataPanel.ShowLinkHint(text, onClick, DemoOffer.HintDurationMs);
        });
    }

    private void ExplorerFilesList_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        // Acts only on a double-click with exactly one selected item.
        if (!(sender is ShellListView shellListView) || shellListView.SelectedIndices.Count != 1)
        {
            return;
        }
        ListItemBase listItemBase = ((ListView)shellListView).GetSelectedItem(0) as ListItemBase;
        // OnFilterDragDropItems may remove the item from the list; a model is inserted only if it
        // remains.
        if (ItemsFilter.FilterItem(AssetCategory.Models, listItemBase))
        {
            List<ListViewItem> items = new List<ListViewItem>(1) { listItemBase };
            MaxScript.OnFilterDragDropItems(shellListView, items);
            if (items.Count != 0)
            {
                DragData dd = new DragData(shellListView.CurrentNode, items.First(), fromFileExplorer: true);
                MaxScript.OnInsertModel(shellListView, dd);
            }
        }
        else if (ItemsFilter.FilterItem(AssetCategory.Materials, listItemBase) || ItemsFilter.FilterItem(AssetCategory.Textures, listItemBase))
        {
            // Materials and textures go to the open-in-external-application command, when that
            // command exists.
            CommandManager.GetCommand(base.Plugin, CommandNames.OpenInExternalApplication)?.Execute();
        }
    }

    /// <summary>
    /// Applies a confirmed label edit to the underlying file or material, then refreshes the caches
    /// and the status panel.
    /// </summary>
    private void ExplorerFilesList_AfterLabelEdit(object sender, LabelEditEventArgs e)
    {
        ListViewBase lv = sender as ListViewBase;
        if (e.CancelEdit || ExplorerFilesList == null || lv == null)
        {
            return;
        }
        // The database cache and the image cache are refreshed before the rename.
        if (Product.SupportDataBase(base.Plugin))
        {
            base.PluginContext.DataBase?.GetDbService()?.UpdateCache();
        }
        lv.CacheThread?.ImageCache?.ClearCache();
        ListViewItem item = lv.Items[e.Item];
        if (item is MaterialListItem matItem)
        {
            RenameMaterialItem(ExplorerFilesList, matItem, e.Label);
        }
        else if (item is ShellListItem sli)
        {
            if (string.IsNullOrWhiteSpace(sli.Name) || string.IsNullOrWhiteSpace(e.Label) || sli.Shell == null)
            {
                return;
            }
            // A .lnk item is renamed through its shell parsing name instead of its Name.
            string oldPath = (sli.Text.EndsIgnoreCase(".lnk") ? sli.Shell.ParsingName : sli.Name);
            // Only the file-name part of the label is kept, so a label containing a path still
            // renames the item inside its current directory.
            string newPath = AssetPath.Combine(AssetPath.GetDirectoryName(oldPath), AssetPath.GetFileName(e.Label));
            // An unchanged path only updates the displayed text.
            if (oldPath.Equals(newPath))
            {
                item.Text = e.Label;
                return;
            }
            FileOperation fileOperation = new FileOperation(new string[1] { oldPath }, new string[1] { newPath });
            // After a successful silent rename, the item, shortcuts in the database and dependent
            // assets are all updated from the operation's results.
            if (fileOperation.DoOperationSilent(FileOperationType.Rename))
            {
                item.Text = e.Label;
                List<NameMapping> renamed = new List<NameMapping>();
                renamed.AddRange(fileOperation.OperationResult);
                MassItemsRename.RenameShellItem(ExplorerFilesList, sli, newPath, renamed);
                // The shell is rebuilt from the first result's NewPath, which may differ from
                // newPath.
                sli.SetShell(new ShellData(fileOperation.OperationResult[0].NewPath));
                base.PluginContext.DataBase.RenameShortCuts(renamed);
                MassItemsRename.UpdateAssets(ExplorerFilesList, renamed.ToArray());
                lv.InvokeIfNeeded(delegate
                {
                    ExplorerFilesList.Invalidate(lv.ClientRectangle);
                });
            }
        }
        ((Control)this).InvokeIfNeeded(delegate
        {
            // With a selection, the status panel shows the selected items. If the edited item is
            // the focused one, its thumbnail is marked for reassignment and the gallery is
            // refreshed.
            if (lv.SelectedIndices.Count != 0)
            {
                ListItemBase[] states = lv.SelectedShellItems.ToArray();
                if (lv.SelectedIndices.Count > 0)
                {
                    StatusDataPanel.UpdateData(states);
                }
                if (item is ListItemBase listItem && item == lv.GetFocusedItem())
                {
                    StatusDataPanel.UpdateStatusDataPanel();
                    listItem.HasThumbnail = ThumbFlag.ReAssign;
                    ExplorerPanel.UpdateActiveGallery(suspended: true);
                }
            }
        });
    }

    /// <summary>
    /// In a scene folder only the Max material and the item are renamed. In a material library, the
    /// dependent files, library file, cache and database follow as well.
    /// </summary>
    private void RenameMaterialItem(ShellListView listView, MaterialListItem matItem, string newLabel)
    {
        // Finds the Max material by its anim handle. If it is not an IMtlBase, neither the
        // material nor the item is renamed here.
        void UpdateMaterial()
        {
            if (!(GlobalInterface.Instance.Animatable.GetAnimByHandle((UIntPtr)matItem.MaterialInfo.AnimHandle) is IMtlBase mtlBase))
            {
                return;
            }
            mtlBase.Name = newLabel;
            matItem.SetName(newLabel);
            matItem.Text = newLabel;
            matItem.DisplayText = Prinotix.MaxLayers.Utilities.GetMaterialFullName(mtlBase);
            matItem.Text = newLabel;
        }
        // The used maps are captured before Reset and applied again after it. The database is
        // updated only for a library node and a positive DbIndex.
        void UpdateMaterialItem(MaterialLibrary matlibraryNode)
        {
            AssetItem[] usedMaps = matItem.DependentFiles.UsedMaps.ToArray();
            matItem.Reset();
            if (matItem.MaterialNode != null)
            {
                matItem.MaterialNode.Name = newLabel;
                matItem.MaterialNode.Text = matItem.DisplayText;
            }
            if (matlibraryNode != null && matItem.DbIndex > 0)
            {
                base.PluginContext.DataBase.UpdateMaterials(new MaterialListItem[1] { matItem }, matlibraryNode);
            }
            matItem.DependentFiles.SetUsedMaps(usedMaps);
        }
        if (matItem?.Name == null || string.IsNullOrWhiteSpace(newLabel) || matItem.MaterialInfo == null)
        {
            return;
        }
        // A name equal to the current one, compared case-sensitively, needs no work.
        if (matItem.Name.Equals(newLabel))
        {
            return;
        }
        if (listView.CurrentNode is SceneMaterialFolder)
        {
            UpdateMaterial();
            UpdateMaterialItem(null);
        }
        else
        {
            if (!(listView.CurrentNode is MaterialLibrary materialLibrary))
            {
                return;
            }
            // AutoRenameMaterial may rewrite newLabel through ref; returning false cancels the
            // whole rename.
            if (!MaterialCommands.AutoRenameMaterial(listView, matItem, ref newLabel, materialLibrary))
            {
                return;
            }
            // Dependent files are renamed before the material itself.
            UpdateMaterialDependents(matItem, newLabel, materialLibrary);
            UpdateMaterial();
            // Library work runs only when the library file exists on disk.
            if (File.Exists(materialLibrary.Name))
            {
                long parentDbIndex = (matItem.ParentNode as MaterialLibrary)?.DbIndex ?? 0;
                var custAttrib = MaxScript.OnMaterialAttribute(listView, matItem.MaterialInfo.AnimHandle, AttributeEventArgs.Action.Set, materialLibrary.Name);
                if (custAttrib > 0)
                {
                    matItem.MaterialInfo.CustAttrib = custAttrib;
                }
                // The cache library file is deleted before the save, and its path is looked up
                // again afterwards to write the renamed material into a new cache library.
                FileEx.Delete(MaterialDependents.GetCacheMatLibFile(matItem, parentDbIndex));
                if (MaxScript.OnSaveMaterialLibrary(materialLibrary.AnimHandle, materialLibrary.Name, false))
                {
                    base.PluginContext.DataBase?.UpdateMatLibHash(materialLibrary);
                }
                string cacheMatLibFile = MaterialDependents.GetCacheMatLibFile(matItem, parentDbIndex);
                if (!string.IsNullOrWhiteSpace(cacheMatLibFile))
                {
                    MaxScript.AddMaterialToNewLibraryAndSave(matItem.MaterialInfo.AnimHandle, cacheMatLibFile);
                }
                else
                {
                    // Logs the values used to find the cache library so a missing cache file can
                    // be traced.
                    Proxy.Logging.Instance.Warn("RenameMaterialItem: no cache matlib for '" + newLabel + "' in '" + materialLibrary.Name + "' " + $"(CustAttrib={matItem.MaterialInfo.CustAttrib}, parentDbIndex={parentDbIndex}, matId={custAttrib})");
                }
            }
            UpdateMaterialItem(materialLibrary);
        }
    }

    /// <summary>
    /// Collects dependent-file mappings of every type for the new name and renames them all in one
    /// silent operation. Its result is ignored, and nothing runs when there are no mappings.
    /// </summary>
    private static void UpdateMaterialDependents(ListItemBase matItem, string newLabel, MaterialLibrary matlibNode)
    {
        Dictionary<DependentsType, List<NameMapping>> maps = new Dictionary<DependentsType, List<NameMapping>>();
        ArrayList paths = new ArrayList();
        matItem.DependentFiles.GetAllDependents(ref maps, ref paths, newLabel, matlibNode);
        if (maps.Count <= 0)
        {
            return;
        }
        List<NameMapping> mappings = new List<NameMapping>();
        foreach (List<NameMapping> mappingsOfType in maps.Values)
        {
            mappings.AddRange(mappingsOfType);
        }
        FileOperation fileOperation = new FileOperation(mappings.ToArray());
        fileOperation.DoOperationSilent(FileOperationType.Rename);
    }

    private void ExplorerFilesList_DragOver(object sender, DragEventArgs e)
    {
        // Drops are considered only for a MaterialLibrary in the Materials tree, and only with
        // V-Ray scanned material support.
        if (CurrentTreeView == null || CurrentTreeView.Type != AssetCategory.Materials || !(ExplorerFilesList.CurrentNode is MaterialLibrary) || !PluginManager.Material.IsVRayScannedMtlSupport())
        {
            return;
        }
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            DragDropHandler dragDropHandler = DragDropHandler.GetDragDropHandler(CurrentTreeView, (FolderBase)ExplorerFilesList.CurrentNode);
            // The Copy effect is set only when a handler exists and accepts the data; otherwise
            // the effect is left as it is.
            if (dragDropHandler != null && dragDropHandler.IsValidDropTarget(e.Data))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }
    }

    private void ExplorerFilesList_DragDrop(object sender, DragEventArgs e)
    {
        // Uses the same guards as DragOver, then passes dropped files to the handler for the
        // current library.
        if (CurrentTreeView == null || CurrentTreeView.Type != AssetCategory.Materials || !(ExplorerFilesList.CurrentNode is MaterialLibrary) || !PluginManager.Material.IsVRayScannedMtlSupport())
        {
            return;
        }
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            DragDropHandler dragDropHandler = DragDropHandler.GetDragDropHandler(CurrentTreeView, (FolderBase)ExplorerFilesList.CurrentNode);
            if (dragDropHandler != null)
            {
                dragDropHandler.HandleDrop(e.Data);
            }
        }
    }
}
