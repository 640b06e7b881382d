/*
 * Refreshes the asset list for the current scene file and carries out the file copy or move behind
 * an asset repath. Refresh(bool) either builds a new MaxFile or reuses the list's current one. The
 * private Refresh then raises BeforeSceneRefresh, raises SceneRefresh only on a full refresh,
 * raises AfterSceneRefresh, and moves the path-change handlers onto the list's current file.
 * IsUpdating is shared by the refresh and the path-change handlers, and it pauses notifications
 * from BeforePathChanged until AssetPathChanged. When the new path is an existing, different file,
 * ShellFileProcessStart compares contents and may show a compare dialog. ShellFileProcessEnd then
 * copies or moves the file and its dependents, and renames database shortcuts on moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.IO;
using Prinotix.Proxy;
using Prinotix.IO.Shell;
using Prinotix.Manager.Forms;
using Prinotix.MaxBindings;
using Prinotix.Thumbnail;
using Prinotix.Settings;
using Prinotix.MaxOps;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager;
using Plugin = Prinotix.Product.Plugin;
using Microsoft.WindowsAPICodePack.Shell;
using Prinotix.IO.Shell;
using Prinotix.Drawing;
using Prinotix.ImageStorage;

using Prinotix.Thumbnail.Assimp;
// ReSharper disable PossibleNullReferenceException

namespace Prinotix.Manager.Assets.Tracking
{
    /// <summary>
    /// Each instance serves one AssetListView, but the duplicate-collision choice is static, so a
    /// session choice is shared by every instance.
    /// </summary>
    public class Utility
    {
        private readonly AssetListView _assetList;
        private bool _isUpdating;
        /// <summary>
        /// Holds the answer chosen for name collisions during this session. Null means the plugin
        /// config value is read on each collision; only an ApplyToSession answer sets it.
        /// </summary>
        private static DuplicateFileCollect? _duplicateOption;

        public Utility(AssetListView listview)
        {
            _assetList = listview;
            // Starting at FullRefresh makes the first Refresh call rebuild the scene even when the
            // caller asked for a partial refresh.
            RefreshState = AssetsRefresh.FullRefresh;
            // Because the field is static, constructing any Utility discards a session choice made
            // through another instance.
            _duplicateOption = null;
        }

        public event EventHandler<EventArgs> BeforeSceneRefresh;
        public event EventHandler<SceneRefreshEventArgs> SceneRefresh;
        public event EventHandler<SceneRefreshEventArgs> AfterSceneRefresh;

        /// <summary>
        /// Holds the scene file whose path-change events are hooked; it is re-read from the list's
        /// CurrentMaxFile after every refresh.
        /// </summary>
        private MaxFile RootMaxFile { get; set; }

        private bool IsUpdating
        {
            get => _isUpdating;
            set
            {
                // Returning on an unchanged value keeps Pause and Resume calls from repeating for
                // the same state.
                if (_isUpdating == value) return;

                if (value)
                {
                    // Pause happens only while notifications are active, yet turning the flag off
                    // calls Resume either way.
                    if (MaxNotifications.Instance.IsActive)
                    {
                        // Disable the "file changed" detection while we're doing renames.  This
                        // avoids us getting repeated "are you sure?" dialogs while refreshing
                        // the views at the end of the operation.
                        MaxNotifications.Instance.Pause();
                    }
                }
                else
                {
                    MaxNotifications.Instance.Resume();
                }

                _isUpdating = value;
            }
        }

        public AssetsRefresh RefreshState { get; set; }


        public void Refresh(bool fullRefresh, NotificationCode notifyCode = NotificationCode.Unknown)
        {
            // A refresh requested while another refresh runs, or while a repath holds the flag
            // between BeforePathChanged and AssetPathChanged, is dropped rather than queued.
            if (IsUpdating || _assetList == null) return;
            IsUpdating = true;

            // Display a waiting mouse pointer
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            System.Windows.Forms.Cursor.Show();

            // Cached thumbnail images are cleared so they are rebuilt for the refreshed paths.
            if (_assetList.CacheThread?.ImageCache != null) _assetList.CacheThread.ImageCache.ClearCache();

            // Any result that is not a string becomes empty, and an empty path later makes
            // GetFixPath fall back to the scene's folder.
            var newCollectPath = MaxScript.OnMaxScriptCommand(_assetList, MaxScriptCommands.FormBrowseCollectPath) as string ?? string.Empty;

            var filename = Scene.MaxFileName;
            MaxFile maxFile;
            // For example, if the list shows a root file named a.max while Scene.MaxFileName is
            // b.max, the case-insensitive mismatch forces a new MaxFile and a full refresh.
            if (fullRefresh
                || RefreshState == AssetsRefresh.FullRefresh
                || _assetList.CurrentMaxFile is null
                // When the asset tab first opens and there is no scene file loaded, the plugin defaults to the 3D Max MAX file (and that's how CurrentMaxFile get set).  In these circumstances, we still need to do a refresh.
                || (_assetList.CurrentMaxFile.SceneType == SceneType.Root  &&  !_assetList.CurrentMaxFile.AssetFileName.Equals(filename, StringComparison.OrdinalIgnoreCase))
                )
            {
                // An AssetRefresh notification skips the MaxScript path refresh; every other code
                // runs it first.
                if (notifyCode is not NotificationCode.AssetRefresh)
                {
                    // Refresh the MAX paths in case any of the external references have changed names (for example, when done a "Save As...")
                    MaxScript.OnAtsOpsCommand<bool>(_assetList, AtsOpsCommands.Refresh);
                }

                maxFile = new MaxFile(filename);
                // Forcing the flag makes the private overload raise SceneRefresh even when the
                // caller asked for a partial refresh.
                fullRefresh = true;
            }
            else
            {
                maxFile = _assetList.CurrentMaxFile;
            }

            Refresh(maxFile, fullRefresh, newCollectPath, notifyCode);
        
            // Clearing the flag resumes notifications through the IsUpdating setter.
            IsUpdating = false;
        }

        private void Refresh(MaxFile parent, bool fullRefresh, string newCollectPath, NotificationCode notifyCode)
        {
            // The fix path is computed up front so that SceneRefresh handlers receive either the
            // collect path or the scene's folder.
            string fixPath = GetFixPath(newCollectPath, parent);

            // Handlers come off the previous root before the events run; afterwards the root is
            // re-read from the list, which may hold a different object.
            if (RootMaxFile is not null)
            {
                RootMaxFile.BeforePathChanged -= RootMaxFile_BeforePathChanged;
                RootMaxFile.AssetPathChanged -= RootMaxFile_AssetPathChanged;
            }

            if (fullRefresh || RefreshState == AssetsRefresh.FullRefresh) fullRefresh = true;

            BeforeSceneRefresh?.Invoke(_assetList, EventArgs.Empty);
            // On a partial refresh only the Before and After events are raised, and the list is
            // still redrawn at the end.
            if (SceneRefresh != null && fullRefresh == true)
            {
                var args = new SceneRefreshEventArgs(parent, fixPath, RefreshState, notifyCode);                
                SceneRefresh(this, args);
            }
            RootMaxFile = _assetList.CurrentMaxFile;
            if (AfterSceneRefresh != null)
            {
                // The After event's arguments carry only the file: a null collect path,
                // RefreshState None and NotifyCode Unknown.
                var args = new SceneRefreshEventArgs(RootMaxFile);
                AfterSceneRefresh(this, args);
            }

            // A completed full refresh resets the state to None, so later partial requests are
            // honoured until something sets FullRefresh again.
            if (fullRefresh || RefreshState == AssetsRefresh.FullRefresh) RefreshState = AssetsRefresh.None;

            if (RootMaxFile is not null)
            {
                // Removing each handler before adding it leaves exactly one subscription even when
                // the root is the same object as before.
                RootMaxFile.BeforePathChanged -= RootMaxFile_BeforePathChanged;
                RootMaxFile.BeforePathChanged += RootMaxFile_BeforePathChanged;
                RootMaxFile.AssetPathChanged -= RootMaxFile_AssetPathChanged;
                RootMaxFile.AssetPathChanged += RootMaxFile_AssetPathChanged;
            }

            _assetList.Refresh();
        }

        /// <summary>
        /// This is invoked after the list view has finished handling a path change - this confirmation from the list view tells us it's OK to come out of "paused" mode
        /// </summary>
        private void RootMaxFile_AssetPathChanged(object sender, AssetPathChangeEventArgs e)
        {
            // Ends the pause that BeforePathChanged started by resuming notifications through the
            // IsUpdating setter.
            IsUpdating = false;
        }

        /// <summary>
        /// This is invoked when the remap dialog starts the actual repathing action.
        /// </summary>
        private void RootMaxFile_BeforePathChanged(object sender, AssetPathChangeEventArgs e)
        {
            // ReSharper disable once RedundantAssignment
            IsUpdating = !e.Cancel;

            // Default or cancelled requests need no file work; a Move flag maps to a move, and any
            // other flag maps to a copy.
            if (e.SetPathFlag == SetPath.Default || e.Cancel) return;
            FileOperationType op = e.SetPathFlag == SetPath.Move ? FileOperationType.Move : FileOperationType.Copy;

            // File work happens only when the asset resolves to an existing file; otherwise the
            // event arguments are left as they came.
            if (e.ListItem.AssetFile.FileStatus != Status.Missing && FileEx.Exists(e.ListItem.AssetFile.ResolvedFile))
            {
                string newPath = e.NewPath;
                var cancel = e.Cancel;
                // This is the collision branch, where the destination differs from the asset's
                // name and already exists. Without a collision, ShellFileProcessEnd copies or
                // moves with overwrite.
                if (e.ListItem.AssetFile.AssetFileName.Equals(newPath, StringComparison.OrdinalIgnoreCase) == false && FileEx.Exists(newPath))
                {
                    var pluginContext = PluginContext.Get(this._assetList.Plugin);

                    DuplicateFileCollect duplicateCollectOption;
                    // A session choice takes precedence over the configured default.
                    if (_duplicateOption.HasValue == true) duplicateCollectOption = _duplicateOption.Value;
                    else duplicateCollectOption = pluginContext.Config.Relink.DuplicateFileCollect;                    

                    ActionDefault defaultAction = ActionDefault.DoNotChange;

                    var success = ShellFileProcessStart(e.ListItem, op, ref newPath, ref cancel, ref duplicateCollectOption, ref defaultAction);

                    // ApplyToSession and SetDefault store the returned option and then jump to the
                    // shared success check; any other value throws.
                    switch (defaultAction)
                    {
                        case ActionDefault.ApplyToSession:
                            _duplicateOption = duplicateCollectOption;
                            goto case ActionDefault.DoNotChange;

                        case ActionDefault.SetDefault:
                            pluginContext.Config.Relink.DuplicateFileCollect = duplicateCollectOption;
                            goto case ActionDefault.DoNotChange;

                        default:
                            throw new ArgumentOutOfRangeException();

                        case ActionDefault.DoNotChange:
                            if (success == false)
                            {
                                e.Cancel = true;
                                return;
                            }
                            break;
                    }
                }
                else if (!ShellFileProcessEnd(e.ListItem, op, ref newPath))
                {
                    e.Cancel = true;
                    return;
                }

                // Writes back the cancel flag and the path, which the helpers may have changed,
                // for example to a renamed destination or, for KeepOldPath, to the source file.
                e.Cancel = cancel;
                e.NewPath = newPath;
            }
        }

        /// <summary>
        /// Resolves a collision between the asset's file and an existing file at newAssetPath. It
        /// returns success and reports the final path, a cancel request, the chosen option and how
        /// that option should be kept, all through the ref parameters.
        /// </summary>
        public static bool ShellFileProcessStart(ListItemBase item, FileOperationType operation, ref string newAssetPath, ref bool cancel, ref DuplicateFileCollect duplicateCollectOption, ref ActionDefault defaultAction)
        {
            if (item.Shell == null) throw new NullReferenceException(nameof(item.Shell));

            // Files with equal MD5 hashes count as the same file, so the method returns true with
            // the path unchanged and copies nothing, whatever the option.
            string sourceContentHash = VelroRen.Core.Helpers.Crypto.GetMD5HashFromFile(item.Shell.ParsingName);
            string destinationContentHash = VelroRen.Core.Helpers.Crypto.GetMD5HashFromFile(newAssetPath);

            DuplicateFileCollect option = duplicateCollectOption;
            if (destinationContentHash == sourceContentHash)
            {
                // source and destination is the same file. generally it could be different file path representation mismatch (case, relative, slash, etc)
                // seems a copying operation is not desired, so just succeed and move on.
                return true;
            }

            // If the user cancels the dialog, the link is marked broken and false is returned.
            // Otherwise the dialog's option and destination replace the incoming ones, and the
            // caller's option is updated only for SetDefault or ApplyToSession.
            if (option == DuplicateFileCollect.DisplayFileCompareDialog)
            {
                var destinationFile = new ShellListItem(newAssetPath);
                BitmapCompareForm comparisonForm = new BitmapCompareForm(item.Shell.ParsingName, destinationFile?.Shell?.ParsingName);
                DialogResult result = comparisonForm.ShowDialog(BitmapCompareForm.OwnerWindow);

                if (result == DialogResult.Cancel)
                {
                    cancel = true;
                    item.HasThumbnail = ThumbFlag.LinkBroken;
                    return false;
                }

                option = comparisonForm.CollectOption;
                defaultAction = comparisonForm.DefaultAction;
                switch (defaultAction)
                {
                    case ActionDefault.SetDefault:
                        duplicateCollectOption = comparisonForm.CollectOption;
                        break;

                    case ActionDefault.ApplyToSession:
                        duplicateCollectOption = comparisonForm.CollectOption;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                    case ActionDefault.DoNotChange:
                        break;
                }

                newAssetPath = comparisonForm.DestinationFile;
            }

            switch (option)
            {
                // KeepOldPath and SetNewPath report success without any file operation here; the
                // first keeps the asset on its own file, the second points it at the destination
                // path as it stands.
                case DuplicateFileCollect.KeepOldPath:
                    newAssetPath = item.Shell.ParsingName;
                    return true;

                case DuplicateFileCollect.SetNewPath:
                    return true;

                // Passing true adds the NewName option alongside Overwrite inside
                // ShellFileProcessEnd.
                case DuplicateFileCollect.SetNewPathNotReplaceAutoRename:
                    return ShellFileProcessEnd(item, operation, ref newAssetPath, true);

                case DuplicateFileCollect.SetNewPathReplace:
                    return ShellFileProcessEnd(item, operation, ref newAssetPath);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Copies or moves the asset's file to newAssetPath and then updates its dependents. The
        /// path is normalised to a full path and replaced by the path actually used.
        /// </summary>
        public static bool ShellFileProcessEnd(ListItemBase item, FileOperationType operation, ref string newAssetPath, bool renameOnCollision = false)
        {
            if (!string.IsNullOrWhiteSpace(newAssetPath)) newAssetPath = AssetPath.GetFullPath(newAssetPath);

            if (item.Shell == null) throw new NullReferenceException(nameof(item.Shell));
            var files = new NameMapping(item.Shell.ParsingName, newAssetPath);

            // When both paths resolve to the same file, the file operation is skipped but
            // dependents are still processed.
            if (AssetPath.IsPathEquals(newAssetPath, item.Shell.ParsingName) == false)
            {
                bool result;
                FileProcess.Options opt = FileProcess.Options.Overwrite;
                // A replace uses Overwrite alone, while an auto-rename uses Overwrite combined
                // with NewName.
                if (renameOnCollision == true) opt |= FileProcess.Options.NewName;

                var fileProcess = new FileProcess(files, opt);
                switch (operation)
                {
                    case FileOperationType.Copy:
                        result = fileProcess.Copy();
                        break;
                    // Any operation other than Copy is treated as a move.
                    default:
                        result = fileProcess.Move();
                        break;
                }

                // On failure the first error is written out and false is returned before any
                // dependent is touched.
                if (result == false)
                {
                    Console.WriteLine(item.Name);
                    Console.WriteLine(fileProcess.LastErrors.FirstOrDefault());
                    Logging.Instance.Error(fileProcess.LastErrors.FirstOrDefault());
                    return false;
                }

                // The first result gives the final path, which can differ from the requested one
                // after a rename. The mapping is rebuilt so shortcut renames use the real path.
                newAssetPath = fileProcess.OperationResult[0].NewPath;
                files = new NameMapping(files.OldPath, newAssetPath);
            }


            UpdateDependentAssets(item, operation, newAssetPath, files);

            return true;
        }

        /// <summary>
        /// Update the attached dependent assets (if any)
        /// </summary>
        private static void UpdateDependentAssets(ListItemBase item, FileOperationType operation, string newAssetPath, NameMapping operationFiles)
        {
            var oldExtension = AssetPath.GetExtension(item.Shell.ParsingName);
            var newExtension = AssetPath.GetExtension(newAssetPath);
            // This is true only when the old extension is non-blank and matches the new one
            // ignoring case. For example, .jpg to .JPG gives true and dependents are processed,
            // while .jpg to .png gives false and nothing further happens.
            var extensionChange = !string.IsNullOrWhiteSpace(oldExtension) && oldExtension.Equals(newExtension, StringComparison.OrdinalIgnoreCase);

            if (extensionChange)
            {
                var folder = new SystemFolder(AssetPath.GetDirectoryName(newAssetPath));

                var files = new Dictionary<Dependents.DependentsType, List<NameMapping>>();
                var recurseArray = new ArrayList();
                if (item.DependentFiles == null) throw new NullReferenceException(Logging.GetCurrentMethod() + ": " + nameof(item.DependentFiles));
                // Dependents are collected against the new path and its folder, grouped by type,
                // and then flattened into one list.
                item.DependentFiles.GetAllDependents(ref files, ref recurseArray, newAssetPath, folder, false);

                List<NameMapping> nameMappings = new List<NameMapping>();
                foreach (List<NameMapping> list in files.Values)
                {
                    nameMappings.AddRange(list);
                }

                // Mappings whose old and new paths already match are dropped so no file is copied
                // or moved onto itself.
                nameMappings.RemoveAll(
                    file => AssetPath.IsPathEquals(file.OldPath, file.NewPath)
                );
                // The main file's mapping is always passed to the shortcut rename; dependent
                // results are added only when their operation succeeds.
                var operationResult = new List<NameMapping>{operationFiles};
                // Now sort the paths out

                if (nameMappings.Count > 0)
                {
                    var fileOperation = new FileOperation([.. nameMappings]);
                    var result = fileOperation.DoOperation(operation, false);
                    if (result == true) operationResult.AddRange(fileOperation.OperationResult);
                }

                // Update the short cut database as well if we were doing a move
                if (operation != FileOperationType.Copy)
                {
                    if (item.ListView is ListViewBase lv)
                    {
                        var pluginContext = PluginContext.Get(lv.Plugin);
                        pluginContext?.DataBase?.RenameShortCuts(operationResult);
                    }
                }
            }
        }

        /// <summary>
        /// For example, an empty path with a parent resolved to D:\proj\scene.max gives D:\proj,
        /// and a null parent gives an empty string.
        /// </summary>
        private static string GetFixPath(string path, MaxFile parent)
        {
            if (!string.IsNullOrWhiteSpace(path)) return path;

            return parent != null ? AssetPath.GetDirectoryName(parent.ResolvedFile) : string.Empty;
        }

        /// <summary>
        /// All properties are fixed at construction except RefreshState, which handlers can
        /// reassign.
        /// </summary>
        public class SceneRefreshEventArgs : EventArgs
        {            
            public SceneRefreshEventArgs(MaxFile maxFile, string newCollectPath, AssetsRefresh refreshState, NotificationCode notifyCode)
            {
                NewCollectPath = newCollectPath;
                RefreshState = refreshState;
                NotifyCode = notifyCode;
                MaxFile = maxFile;
            }

            public SceneRefreshEventArgs(MaxFile maxFile) : this(maxFile, null, AssetsRefresh.None, NotificationCode.Unknown) { }

            public string NewCollectPath { get; private set; }
            public AssetsRefresh RefreshState { get; set; }
            public NotificationCode NotifyCode { get; }
            public MaxFile MaxFile { get; private set; }
        }

        /// <summary>
        /// The values are bit flags, FullRefresh 1 and ListItemsRefresh 2, so both together are 3.
        /// This code compares only against None and FullRefresh.
        /// </summary>
        public enum AssetsRefresh
        {            
            None = 0,
            FullRefresh = 1 << 0,
            ListItemsRefresh = 1 << 1,
        }
    }
}
