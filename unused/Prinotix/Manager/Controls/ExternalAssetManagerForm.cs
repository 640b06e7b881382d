/*
 * Constructs the relink dialog and carries out its path work: resolving missing assets, reacting
 * to renames and path changes, and running search, collect and relink. The constructor
 * deduplicates the incoming assets and quick-resolves missing ones before any list item exists. It
 * also lays out the collect panel and makes sure the INI file exists. Label edits and the current
 * file's path events resolve new paths through FindResolvedFile and FastResolveAssets, then
 * refresh the counts. AssetFiles reports each remaining item's original name against its current
 * name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Assets.Tracking;
using Prinotix.Manager.Controls.ManagerContextMenu;
using Prinotix.Manager.Finder;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Prinotix.Resources;
using Prinotix.Settings;

namespace Prinotix.Manager.Controls
{
    public sealed partial class ExternalAssetManagerForm : MetroForm
    {
        /// <summary>
        /// ParentFile is assigned before FastResolveAssets, which searches from its folder.
        /// _iniFile is assigned before FillSearchGrid, which reads it.
        /// </summary>
        public ExternalAssetManagerForm(Prinotix.Product.Plugin plugin, TreeViewType type, string parentFile, List<AssetItem> usedFiles, bool includeXref = false)
        {
            InitializeComponent();

            ((ButtonBase)buttonApply).Image = ImageUtils.ChangeColor(
                ImageResources.check_mark, Forms.VisualStyles.ThemeColors.CheckBoxMouseOverColor, true);

            _type = type;
            CommonProperties = CommonProperties.GetProperty(plugin);
            _includeXref = includeXref;
            ParentFile = parentFile;
            // Duplicates under AssetItemEqualityComparer are dropped first, so each index into
            // usedFiles stands for one distinct asset.
            usedFiles = usedFiles.DistinctBy(new AssetItemEqualityComparer()).ToList();
            // Missing assets that the quick name search locates get the found path before the list
            // is built.
            FastResolveAssets(parentFile, ref usedFiles);
            this.usedFiles = usedFiles;
            assetItemsRelation = new List<AssetItemsInfo>(usedFiles.Count);

            duplicateOption = DuplicateFileCollect.PromtUser;

            ((Control)collectPanel.collect_group).Visible = false;
            collectPanel.panelInclude.Visible = false;

            // The browse button and subfolder box move left by the width of the relative-path
            // button. That button is then placed at the right edge of the subfolder box, at the
            // same top position.
            int top_pos = ((Control)collectPanel.textBoxCollectPath).Location.Y;
            ((Control)collectPanel.btnSetCollectPath).Location = new Point(((Control)collectPanel.btnSetCollectPath).Location.X - ((Control)SetRelativePath).Width, top_pos);
            ((Control)collectPanel.textBoxCollectSubdirectory).Location = new Point(((Control)collectPanel.textBoxCollectSubdirectory).Location.X - ((Control)SetRelativePath).Width, top_pos);
            collectPanel.panelTextBoxBottom.Controls.Add(SetRelativePath);
            ((Control)collectPanel.textBoxCollectPath).Width = ((Control)collectPanel.btnSetCollectPath).Location.X - 1;

            _iniFile = AssetPath.Combine(CommonProperties.Paths.Settings, "ExplorerRelink.ini");
            // Creates an empty file so later INI reads and writes find one. The stream is disposed
            // at once to release the file handle.
            if (!File.Exists(_iniFile))
            {
                File.Create(_iniFile).Dispose();
            }

            FillSearchGrid();

            ((Control)collectPanel.textBoxCollectSubdirectory).Location = new Point(((Control)collectPanel.textBoxCollectSubdirectory).Location.X, top_pos);
            ((Control)collectPanel.btnSetCollectPath).Location = new Point(((Control)collectPanel.btnSetCollectPath).Location.X, top_pos);

            int subFolderRight = ((Control)collectPanel.textBoxCollectSubdirectory).Location.X + ((Control)collectPanel.textBoxCollectSubdirectory).Width;
            ((Control)SetRelativePath).Height = ((Control)collectPanel.textBoxCollectPath).Height;
            ((Control)SetRelativePath).Location = new Point(subFolderRight, top_pos);

            ((Control)collectPanel.label_map_dir).Location = new Point(((Control)collectPanel.textBoxCollectSubdirectory).Location.X - 2, 2);
            collectPanel.BorderStyle = BorderStyle.None;

            // Load builds the list, Shown restores the options and attaches the control handlers,
            // and FormClosing saves and confirms.
            Shown += AssignPathExplorer_Shown;
            FormClosing += AssignPathExplorer_FormClosing;
            Load += AssignPathExplorer_Load;
        }

        /// <summary>
        /// Contain old and new name
        /// </summary>
        public ReadOnlyCollection<NameMapping> AssetFiles
        {
            // Built once from assetItemsRelation and cached until Exclude clears it. Each entry
            // pairs the name in usedFiles at the stored Index with the item's current asset name.
            // Example: an item first named a.png and renamed to b.png gives OldPath a.png and
            // NewPath b.png. A duplicate merged by the filter maps its own original name to the
            // surviving item's current name.
            get
            {
                if (_assetFiles != null)
                {
                    return _assetFiles.AsReadOnly();
                }

                _assetFiles = new List<NameMapping>(usedFiles.Count);
                foreach (AssetItemsInfo info in assetItemsRelation)
                {
                    _assetFiles.Add(new NameMapping(usedFiles[info.Index].AssetFileName, info.Item.AssetFile.AssetFileName));
                }

                return _assetFiles.AsReadOnly();
            }
        }

        /// <summary>
        /// Ignores a cancelled or empty edit, and items with no parent on their asset file. The
        /// label becomes a file name in the asset's current folder. An existing file gives status
        /// Ok; otherwise FindResolvedFile starts from Missing with the typed path as its first
        /// guess. The item is updated and _isUpdated is set, so Cancel asks before closing.
        /// </summary>
        private void AssetListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (e.CancelEdit || string.IsNullOrEmpty(e.Label))
            {
                return;
            }

            var fileItem = assetListView.Items[e.Item] as AssetListItem;

            if (fileItem == null || fileItem.AssetFile == null || fileItem.AssetFile.Parent == null)
            {
                return;
            }

            string currentAssetPath = AssetPath.Combine(fileItem.AssetFile.AssetFilePath, e.Label);
            string currentResolvedFile = currentAssetPath;
            var status = Status.Missing;

            if (FileEx.Exists(currentAssetPath))
            {
                status = Status.Ok;
            }
            else
            {
                FindResolvedFile(fileItem.AssetFile, currentAssetPath, ref currentResolvedFile, ref status);
            }

            fileItem.AssetFile.Update(currentAssetPath, currentResolvedFile, status);
            _isUpdated = true;
            UpdateCheckBoxes();
        }

        /// <summary>
        /// Skips an event that is already cancelled. Otherwise it resolves the new path the same
        /// way as a label edit, updates the item and counts, then sets e.Cancel after the update
        /// has been made here.
        /// </summary>
        private void CurrentMaxFile_AssetPathChanged(object sender, AssetPathChangeEventArgs e)
        {
            if (e.Cancel)
            {
                return;
            }

            _isUpdated = true;
            string currentResolvedFile = e.NewPath;
            var status = Status.Missing;

            if (FileEx.Exists(e.NewPath))
            {
                status = Status.Ok;
            }
            else
            {
                FindResolvedFile(e.ListItem.AssetFile, e.NewPath, ref currentResolvedFile, ref status);
            }

            e.ListItem.AssetFile.Update(e.NewPath, currentResolvedFile, status);
            UpdateCheckBoxes();
            e.Cancel = true;
        }

        /// <summary>
        /// Does nothing while the list is in update mode. By default it refilters first, then
        /// writes the current file's missing, found and ok counts into the box captions. Callers
        /// that have just filtered pass false.
        /// </summary>
        private void UpdateCheckBoxes(bool filter = true)
        {
            if (assetListView.InUpdateMode)
            {
                return;
            }

            if (filter)
            {
                assetListView.FilterItems();
            }

            checkBoxMissingStatus.Text = "丢失:" + assetListView.CurrentMaxFile.MissingFiles.Length;
            checkBoxFoundStatus.Text = "找到:" + assetListView.CurrentMaxFile.FoundFiles.Length;
            checkBoxOkStatus.Text = "确认:" + assetListView.CurrentMaxFile.OkFiles.Length;
        }

        /// <summary>
        /// With OnlyAssetPath, a relative new path that differs from the resolved file is
        /// quick-searched, and the item is updated when a different resolved path comes back. With
        /// other flags, MoveFoundFile means move and anything else means copy. This applies only
        /// when the item has an existing resolved file. The start helper runs if the target differs
        /// from the current name and already exists; otherwise the end helper runs. A false result
        /// cancels, and the target path and cancel flag the helpers return are written back to the
        /// event.
        /// </summary>
        private void CurrentMaxFile_BeforePathChanged(object sender, AssetPathChangeEventArgs e)
        {
            if (e.Cancel)
            {
                return;
            }

            if (e.SetPathFlag == Manager.Assets.SetPath.OnlyAssetPath)
            {
                string newPath = e.NewPath;
                if (!Path.IsPathRooted(newPath) && !AssetPath.IsPathEquals(newPath, e.ListItem.AssetFile.ResolvedFile))
                {
                    // Если путь нельзя признать как существующий файл и найденный файл не является абсолютным
                    // то нужно сделать быстрый поиск
                    Status fileStatus = Status.Missing;
                    var paths = new List<AssetItem>
                    {
                        new AssetItem(newPath, newPath, (int)fileStatus)
                    };
                    // The one-item list lets the batch resolver search by file name under the
                    // parent's folder and the collect folder.
                    FastResolveAssets(ParentFile, ref paths);

                    string resolvedFile = paths[0].ResolvedFile;
                    fileStatus = paths[0].FileStatus;
                    if (!AssetPath.IsPathEquals(newPath, resolvedFile))
                    {
                        e.ListItem.AssetFile.Update(newPath, resolvedFile, fileStatus);
                    }
                }

                return;
            }

            FileOperationType operationType = e.SetPathFlag == Manager.Assets.SetPath.MoveFoundFile
                                                  ? FileOperationType.Move
                                                  : FileOperationType.Copy;

            if (e.ListItem.AssetFile.FileStatus != Status.Missing && FileEx.Exists(e.ListItem.AssetFile.ResolvedFile))
            {
                string path = e.NewPath;
                bool cancel = e.Cancel;

                if (!e.ListItem.AssetFile.AssetFileName.Equals(path, StringComparison.OrdinalIgnoreCase) && FileEx.Exists(path))
                {
                    bool logOperation = false;
                    if (!Manager.Assets.Tracking.Utility.ShellFileProcessStart(
                        e.ListItem, operationType, ref path, ref cancel, ref duplicateOption, ref logOperation))
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    if (!Manager.Assets.Tracking.Utility.ShellFileProcessEnd(e.ListItem, operationType, ref path, false))
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                e.Cancel = cancel;
                e.NewPath = path;
            }
        }

        /// <summary>
        /// Returns true when it stops early: search cancelled, nothing found while relinking,
        /// collect folder not created, or a rename cancelled. It returns false after a finished run
        /// or a failed copy. With collect on, found files are deduplicated by name, copied to the
        /// collect folder in one shell operation, and each asset is renamed into it. With collect
        /// off, each found asset that is not already Ok is relinked to its found path.
        /// </summary>
        private bool StartSearchAndCollect()
        {
            List<string> foundFiles;
            bool cancel = false;

            if (SearchRelink.Checked)
            {
                SearchAssets(out foundFiles, ref cancel);
            }
            else
            {
                foundFiles = new List<string>();
            }

            if (cancel)
            {
                return true;
            }

            // Pairs each missing item with a found file of the same name, and every other item
            // with its current resolved file.
            Dictionary<AssetListItem, string> revealFoundAssets = GetRevealFoundAssets(foundFiles);

            if (SearchRelink.Checked && revealFoundAssets.Count <= 0)
            {
                return true;
            }

            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();

            assetListView.BeginUpdateRefresh();
            Logging.Instance.Info(this + "开始搜索&&收集");

            try
            {
                if (CollectFiles.Checked)
                {
                    string collectPath = GetCollectFullPath();
                    if (!DirectoryEx.CreateDirectory(collectPath, true))
                    {
                        return true;
                    }

                    var fileOperationType = Manager.Assets.SetPath.OnlyFoundFile;
                    Logging.Instance.Info(this + "开始收集");

                    // Only the top level of the collect folder is checked for files that are
                    // already there.
                    string[] alreadyCollectedFiles = Directory.GetFiles(collectPath, "*", SearchOption.TopDirectoryOnly);
                    var filesForCollect = new Dictionary<AssetListItem, string>();

                    // remove same files
                    foreach (KeyValuePair<AssetListItem, string> file in revealFoundAssets)
                    {
                        // A later asset whose file name matches one already queued, or one already
                        // in the collect folder, is not copied again.
                        if (filesForCollect.Any(sameFile => AssetPath.IsFileNameEquals(file.Value, sameFile.Value)))
                        {
                            continue;
                        }

                        if (alreadyCollectedFiles.Any(sameFile => AssetPath.IsFileNameEquals(file.Value, sameFile)))
                        {
                            continue;
                        }

                        filesForCollect.Add(file.Key, file.Value);
                    }

                    // Один запрос на копирование отмаппированных файлов
                    var madMaps = new List<NameMapping>();
                    foreach (KeyValuePair<AssetListItem, string> item in filesForCollect)
                    {
                        var newAssetPath = AssetPath.Combine(collectPath, AssetPath.GetFileName(item.Key.AssetFile.AssetFileName));

                        // A source already at its collect location needs no copy. A second source
                        // for the same target is skipped, so the request never writes one target
                        // twice.
                        if (AssetPath.IsPathEquals(newAssetPath, item.Value))
                        {
                            continue;
                        }

                        if (madMaps.Any(name => AssetPath.IsPathEquals(name.NewPath, newAssetPath)))
                        {
                            continue;
                        }

                        var mad = new NameMapping(item.Value, newAssetPath);
                        madMaps.Add(mad);
                    }

                    if (madMaps.Count > 0)
                    {
                        var fileOperations = new FileOperation(madMaps.ToArray());
                        if (!fileOperations.DoOperation(FileOperationType.Copy, false))
                        {
                            return false;
                        }

                        // After a successful copy, each queued item is set to Ok with its source
                        // path as resolved file, unless it already has that name and is Ok.
                        foreach (KeyValuePair<AssetListItem, string> item in filesForCollect)
                        {
                            if (!AssetPath.IsPathEquals(item.Key.AssetFile.AssetFileName, item.Value) ||
                                item.Key.AssetFile.FileStatus != Status.Ok)
                            {
                                item.Key.AssetFile.Update(item.Key.AssetFile.AssetFileName, item.Value, Status.Ok);
                            }
                        }
                    }

                    var assetUpdated = 0;

                    // Если будет отмаппированно одно, относительные пути не понадобятся
                    var relativePath = revealFoundAssets.Count > 1;
                    // Turns batch mode on for the loop and keeps the previous state, which the
                    // finally block restores even after an early return.
                    var useBatchUpdate = MaxScript.OnMaxScriptCommand<bool>(assetListView, MaxScriptCommands.BatchSetState, true);
                    try
                    {
                        foreach (KeyValuePair<AssetListItem, string> item in revealFoundAssets)
                        {
                            AssetListItem fileItem = item.Key;
                            string resolvedFile = item.Value;
                            string collectedFile = AssetPath.Combine(collectPath, AssetPath.GetFileName(fileItem.AssetFile.AssetFileName));
                            var status = fileItem.AssetFile.FileStatus;

                            // An asset that is not missing and already named for its collect path
                            // needs no change.
                            if (status != Status.Missing && AssetPath.IsPathEquals(fileItem.AssetFile.AssetFileName, collectedFile))
                            {
                                continue;
                            }

                            // A missing asset first takes the found file as its resolved path, so
                            // the rename below has a source to work from.
                            if (status == Status.Missing)
                            {
                                fileItem.AssetFile.Update(fileItem.AssetFile.AssetFileName, resolvedFile, Status.Missing);
                            }

                            fileItem.AssetFile.SetAssetFileName(collectedFile, ref cancel, relativePath, fileOperationType);
                            assetUpdated++;

                            if (cancel)
                            {
                                return true;
                            }
                        }
                    }
                    finally
                    {
                        // Example: with two or more found assets relativePath is true and SetPaths
                        // is sent; with one it is not.
                        if (relativePath)
                        {
                            MaxScript.OnMaxScriptCommand(assetListView, MaxScriptCommands.SetPaths);
                        }

                        MaxScript.OnMaxScriptCommand(assetListView, MaxScriptCommands.BatchSetState, useBatchUpdate);
                    }

                    return false;
                }

                Logging.Instance.Info(this + "开始重新链接");
                foreach (KeyValuePair<AssetListItem, string> item in revealFoundAssets)
                {
                    AssetListItem fileItem = item.Key;
                    string resolvedFile = item.Value;

                    // Without collecting, relinking sets both the name and the resolved path to
                    // the found file.
                    if (fileItem.AssetFile.FileStatus != Status.Ok)
                    {
                        fileItem.AssetFile.Update(resolvedFile, resolvedFile, Status.Ok);
                    }
                }
            }
            finally
            {
                // The duplicate choice made by the user lasts only for one run.
                duplicateOption = DuplicateFileCollect.PromtUser;
                assetListView.EndUpdateRefresh();
                Cursor.Current = Cursors.Default;
                Cursor.Show();
                assetListView.FilterItems();
            }

            return false;
        }

        /// <summary>
        /// The search roots are the parent file's folder, the collect folder and every checked
        /// saved directory, each added once. Grid rows are saved first, so the INI holds what the
        /// grid shows. Only the file names of missing assets are searched. With no missing names no
        /// search runs and foundFiles stays empty; a cancelled search sets cancel.
        /// </summary>
        private void SearchAssets(out List<string> foundFiles, ref bool cancel)
        {
            foundFiles = new List<string>();
            if (!SearchRelink.Checked)
            {
                return;
            }

            SaveSearchDirs();

            var searchRelativePathes = new List<string>
            {
                Path.GetDirectoryName(ParentFile)
            };

            searchRelativePathes.AddUnique(GetCollectFullPath());

            foreach (string itm in IniSettings.GetIniSetting(_iniFile, "SearchDirs" + _type, true))
            {
                if (IniSettings.GetIniSettingType(_iniFile, "SearchDirs" + _type, itm, false))
                {
                    searchRelativePathes.AddUnique(itm, true);
                }
            }

            var assetNames = new List<string>();

            foreach (ListItemBase listItem in assetListView.GetAllItems())
            {
                var assetListItem = listItem as AssetListItem;
                if (assetListItem != null)
                {
                    if (assetListItem.AssetFile.FileStatus == Status.Missing)
                    {
                        string assetName = assetListItem.AssetFile.AssetFileName;
                        if (!string.IsNullOrEmpty(assetName))
                        {
                            // Папка может быть битой
                            // Нужно получить их имя для поиска
                            assetNames.AddUnique(AssetPath.GetFileName(assetName), true);
                        }
                    }
                }
            }

            if (assetNames.Count == 0)
            {
                return;
            }

            var assetSearch = new AssetSearch(
                CommonProperties.Plugin, searchRelativePathes.ToArray(), assetNames.ToArray(), SearchInSubdirs.Checked);
            assetSearch.Start(this);
            if (assetSearch.Cancel)
            {
                cancel = true;
                return;
            }

            foundFiles.AddRange(assetSearch.FoundFiles);
        }

        private Dictionary<AssetListItem, string> CollectAssets(List<string> filesForCollect, ref bool cancel)
        {
            var assetsForCollect = new Dictionary<AssetListItem, string>();
            if (!CollectFiles.Checked)
            {
                return assetsForCollect;
            }

            assetsForCollect = GetRevealFoundAssets(filesForCollect);

            if (assetsForCollect.Count <= 0)
            {
                cancel = true;
                return assetsForCollect;
            }

            string collectPath = GetCollectFullPath();
            if (!DirectoryEx.CreateDirectory(collectPath, true))
            {
                cancel = true;
                return assetsForCollect;
            }

            const SetPath fileOperationType = Manager.Assets.SetPath.OnlyFoundFile;

            // релевантное количество ассетов для выставление относительных путей
            bool relativePath = assetsForCollect.Count > 1;
            var useBatchUpdate = MaxScript.OnMaxScriptCommand<bool>(assetListView, MaxScriptCommands.BatchSetState, true);
            try
            {
                foreach (KeyValuePair<AssetListItem, string> item in assetsForCollect)
                {
                    AssetListItem fileItem = item.Key;
                    string collectedFile = AssetPath.Combine(collectPath, AssetPath.GetFileName(fileItem.AssetFile.AssetFileName));
                    fileItem.AssetFile.SetAssetFileName(collectedFile, ref cancel, relativePath, fileOperationType);

                    if (cancel)
                    {
                        return assetsForCollect;
                    }
                }
            }
            finally
            {
                MaxScript.OnMaxScriptCommand(assetListView, MaxScriptCommands.SetPaths);
                MaxScript.OnMaxScriptCommand(assetListView, MaxScriptCommands.BatchSetState, useBatchUpdate);
            }

            return assetsForCollect;
        }

        /// <summary>
        /// For a missing item, the first found file with the same file name is used; a missing item
        /// with no match is left out. Every other item maps to its own resolved file. Example: two
        /// found files named wood.jpg map a missing wood.jpg to whichever comes first in the list.
        /// </summary>
        private Dictionary<AssetListItem, string> GetRevealFoundAssets(List<string> filesForCollect)
        {
            List<AssetListItem> assetItems = assetListView.GetAllItems().Cast<AssetListItem>().ToList();

            var assetsForCollect = new Dictionary<AssetListItem, string>();
            foreach (AssetListItem assetItem in assetItems)
            {
                if (assetItem == null)
                {
                    continue;
                }

                if (assetItem.AssetFile.FileStatus == Status.Missing)
                {
                    string filePath = filesForCollect.FirstOrDefault(
                        file => AssetPath.IsFileNameEquals(file, assetItem.AssetFile.AssetFileName));

                    if (filePath != null)
                    {
                        assetsForCollect.Add(assetItem, filePath);
                    }
                    continue;
                }

                string resolvedFile = assetItem.AssetFile.ResolvedFile;
                assetsForCollect.Add(assetItem, resolvedFile);
            }

            return assetsForCollect;
        }

        private void CopyUsingWinShell(List<NameMapping> nameMapping)
        {
            var fileOperations = new FileOperation(nameMapping.ToArray());
            FileOperation.OwnerWindow = MaxScript.GetMaxHWND();

            try
            {
                if (!fileOperations.DoOperation(FileOperationType.Copy, false))
                {
                    return;
                }

                List<AssetListItem> newAssetItems = assetListView.GetAllItems().Cast<AssetListItem>().ToList();
                foreach (NameMapping nameMap in fileOperations.OperationResult)
                {
                    NameMapping nameMapping1 = nameMap;
                    List<AssetListItem> foundItems = newAssetItems.FindAll(
                        item => AssetPath.IsPathEquals(nameMapping1.OldPath, item.AssetFile.ResolvedFile));

                    if (foundItems == null || foundItems.Count == 0)
                    {
                        continue;
                    }

                    foreach (AssetListItem fileItem in foundItems)
                    {
                        fileItem.AssetFile.Update(nameMap.NewPath, nameMap.NewPath, Status.Ok);
                    }
                }
            }
            finally
            {
                nameMapping = null;
                fileOperations = null;
                GC.Collect();
                UpdateCheckBoxes();
            }
        }

        /// <summary>
        /// Gets options from form. Radio Path settings
        /// </summary>
        /// <returns>Path for collecting</returns>
        private string GetCollectFullPath()
        {
            // The FilePath token becomes the parent file's folder. The FileName token becomes a
            // Maps subfolder, prefixed with the parent file's name unless the type is Max.
            // Example: for a non-Max type with both tokens, a parent file scenes/room.ext gives
            // scenes/room/Maps.
            string path = collectPanel.textBoxCollectPath.Text;
            string subfolder = collectPanel.textBoxCollectSubdirectory.Text;

            if (path.Equals("FilePath", StringComparison.OrdinalIgnoreCase))
            {
                path = Path.GetDirectoryName(ParentFile);
            }

            if (subfolder.Equals("FileName", StringComparison.OrdinalIgnoreCase))
            {
                if (_type == TreeViewType.Max)
                {
                    subfolder = @"\Maps";
                }
                else
                {
                    subfolder = Path.GetFileNameWithoutExtension(ParentFile) + @"\Maps";
                }
            }

            path = AssetPath.Combine(path, subfolder);
            return path;
        }

        /// <summary>
        /// Does nothing unless status is Missing. If the previous resolved file has the same file
        /// name as the current guess and still exists, it is reused and the status becomes Found.
        /// Otherwise a one-item quick search fills in the path and status, which stay as passed in
        /// when nothing is found.
        /// </summary>
        private void FindResolvedFile(AssetItem prevItem, string newPath, ref string resolvedFile, ref Status status)
        {
            if (status != Status.Missing)
            {
                return;
            }

            if (AssetPath.IsFileNameEquals(prevItem.ResolvedFile, resolvedFile) &&
                FileEx.Exists(prevItem.ResolvedFile))
            {
                resolvedFile = prevItem.ResolvedFile;
                status = Status.Found;
            }
            else
            {
                var paths = new List<AssetItem>
                {
                    new AssetItem(newPath, resolvedFile, (int)status)
                };

                FastResolveAssets(ParentFile, ref paths);
                resolvedFile = paths[0].ResolvedFile;
                status = paths[0].FileStatus;
            }
        }

        /// <summary>
        /// Joins the regex-escaped file names of named missing assets into one alternation filter.
        /// Example: a.png and b.png give a\.png|b\.png. It searches the folder of a rooted root
        /// path, or a relative root as is, then the collect folder when it is a legal path. Each
        /// missing asset then takes the first found file with the same name. Nothing runs when no
        /// named asset is missing.
        /// </summary>
        private void FastResolveAssets(string rootDirectory, ref List<AssetItem> assetFiles)
        {
            var searchFilters = new List<string>();

            foreach (AssetItem item in assetFiles)
            {
                if (item.FileStatus == Status.Missing && !string.IsNullOrEmpty(item.AssetFileName))
                {
                    string name = AssetPath.GetFileName(item.AssetFileName);
                    searchFilters.AddUnique(Regex.Escape(name), true);
                }
            }

            if (searchFilters.Count <= 0)
            {
                return;
            }

            string fsRootDirectory = Path.IsPathRooted(rootDirectory) ? Path.GetDirectoryName(rootDirectory) : rootDirectory;

            var foundAssets = new List<string>();
            var filter = string.Join("|", searchFilters.ToArray());
            searchFilters.Clear();
            SystemSearch.GetFiles(fsRootDirectory, ref foundAssets, 2, filter);

            // return new collect point 
            string collectPath = GetCollectFullPath();
            if (AssetPath.IsLegalPath(collectPath))
            {
                SystemSearch.GetFiles(collectPath, ref foundAssets, 1, filter);
            }

            // fix path
            if (foundAssets.Count > 0)
            {
                for (var index = 0; index < assetFiles.Count; index++)
                {
                    AssetItem item = assetFiles[index];
                    if (item.FileStatus == Status.Missing && !string.IsNullOrEmpty(item.AssetFileName))
                    {
                        string known = foundAssets.FirstOrDefault(
                            file => AssetPath.IsFileNameEquals(file, item.AssetFileName));

                        if (!string.IsNullOrEmpty(known))
                        {
                            assetFiles[index] = new AssetItem(item.AssetFileName, known, 1);
                        }
                    }
                }

                foundAssets.Clear();
            }
        }
    }
}
