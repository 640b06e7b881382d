/*
 * Defines the asset-manager list-view commands that relink, strip, resolve, browse for, copy, show
 * in the viewport or remove the file paths of the selected asset list items. Each command derives
 * from AssetListItemCommand and recomputes Enabled in UpdateState from its own filtered
 * GetAllowedItems. Execute returns early when that leaves the command disabled. Batch loops call
 * AssetFile.SetAssetFileName item by item, passing whether more than one item is involved. They
 * first capture the result of the GetAutoTabbing MaxScript command, and afterwards send
 * MaxNotificationsToggleAll and hand the captured value back to GetAutoTabbing. Commands that
 * rename refresh MainForm.AssetUtility with NotificationCode.AssetsChanged when at least one call
 * reported a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Forms;
using Prinotix.MaxBindings;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Relinks the selected assets to a new path (F4), using a per-file dialog for one item and a
    /// folder-style dialog for several.
    /// </summary>
    internal class SetAssetPath : AssetListItemCommand
    {
        public SetAssetPath(Plugin plugin, ListView listView) : base(plugin, listView)
        {
            Name = CommandNames.SetAssetPath;
            ShortcutKeys = Keys.F4; //事件的快捷键
        }

        public override void Execute()
        {
            // Enabled is recomputed from the current selection here rather than taken from the
            // last refresh, so a shortcut press cannot run this on a selection that no longer
            // qualifies.
            UpdateState();
            if (!Enabled)
                return;
            var items = GetAllowedItems();

            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();
            // Paired with EndUpdateRefresh below, so the list's refresh is deferred while paths
            // change. Filtering is then reapplied once the paths are final.
            assetList.BeginUpdateRefresh();

            bool changed;
            // A count of zero cannot reach here, because Enabled requires at least one allowed
            // item. So the else branch handles two or more items.
            if (items.Count == 1)
                changed = SetSingleItemPath(items[0]);
            else
                changed = SetMultiplyItemsPath(items);

            // AssetUtility is refreshed only when SetAssetFileName reported a change, so a
            // cancelled dialog costs no full refresh.
            if (changed)
            {
                if (MainForm != null && MainForm.AssetUtility != null)
                {
                    MainForm.AssetUtility.Refresh(false, NotificationCode.AssetsChanged);
                }
            }
            
            assetList.EndUpdateRefresh();
            assetList.FilterItems();
            Cursor.Current = Cursors.Default;
            Cursor.Show();
        }

        public override void UpdateState()
        {
            // Requires both the base IsEnable check and a non-empty allowed selection.
            Enabled = IsEnable() && GetAllowedItems().Count > 0;
        }

        /// <summary>
        /// Returns false without showing any dialog when the item, its AssetFile, or relinking
        /// permission is missing. Otherwise it returns what SetAssetFileName reports for the path
        /// chosen in RenameAssetFileForm.
        /// </summary>
        bool SetSingleItemPath(AssetListItem item)
        {
            if(item == null || item.AssetFile == null || !item.AssetFile.CanRelink) return false;

            var af = item.AssetFile;
            
            var af_linkStatus = af.FileStatus.ToString();
            // Copy is offered in the dialog only when the file can be both relinked and copied.
            var af_allowCopy = af.CanRelink && af.CanCopy;
            
            var form = new RenameAssetFileForm(af.AssetFileName, af.ResolvedFile, af_linkStatus, af_allowCopy);
            if (form.ShowDialog(ListView) == DialogResult.Cancel) return false;
            
            // 设置文件路径
            var path = form.FilePath;
            // A ticked shell-rename box maps to SetPath.ShellRename here. The multi-item path maps
            // it to SetPath.AllowShellRename instead.
            var shellRename = (form.AllowShellRename ? SetPath.ShellRename : SetPath.None);
            return item.AssetFile.SetAssetFileName(path, false, shellRename);
        }

        /// <summary>
        /// Shows SetAssetsPathForm starting at the MaxScript map input path, with a list of the
        /// selection's folders. Each item is then renamed into the chosen folder, keeping its own
        /// file name.
        /// </summary>
        bool SetMultiplyItemsPath(List<AssetListItem> items)
        {
            // The shell-rename option is offered if at least one item can be both relinked and
            // copied.
            bool allowShellRename =
                items.Any(item => item.AssetFile != null && item.AssetFile.CanRelink && item.AssetFile.CanCopy);

            //获取当前选择的列表中的所有共享/路径
            List<string> publicList = new List<string>();
            // Collects each distinct ResolvedPath, skipping Unchecked files, plus its counterpart
            // form. A local path adds its share form, and a share adds its local form. The
            // counterpart is added only when it differs by ordinal comparison. For example, two
            // items in the same folder contribute that folder once.
            foreach (AssetListItem itemAssetItem in items)
            {
                if (itemAssetItem.AssetFile.FileStatus == Manager.Assets.Status.Unchecked) continue;
                if (publicList.Contains(itemAssetItem.AssetFile.ResolvedPath)) continue;
                
                publicList.Add(itemAssetItem.AssetFile.ResolvedPath);
                string share = Shares.IsLocalPath(itemAssetItem.AssetFile.ResolvedPath) ? Shares.Instance.PathToShare(itemAssetItem.AssetFile.ResolvedPath) : Shares.Instance.ShareToPath(itemAssetItem.AssetFile.ResolvedPath);
                if (share != itemAssetItem.AssetFile.ResolvedPath)
                    publicList.Add(share);
            }
            var form = new SetAssetsPathForm(
                MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.GetMapInputPath, null) as string, 
                publicList, 
                allowShellRename);

            if (form.ShowDialog(ListView) == DialogResult.Cancel) return false;

            var path = form.FilePath;
            var shellRename = (form.AllowShellRename ? SetPath.AllowShellRename : SetPath.None);
            // The GetFilesInformation update runs only when shell rename was not chosen. Since
            // items is passed by ref, the loop below works on whatever list UpdatePaths leaves
            // there.
            if (shellRename == SetPath.None)
                UpdatePaths(ref items, AtsOpsCommands.GetFilesInformation, path);

            bool shouldBreak = false;
            bool changed = false;
            bool multipal = items.Count > 1;

            // The value captured here is passed back to GetAutoTabbing in the finally block, once
            // the loop has finished.
            bool initialAutoAssetTrackingState = MaxScript.OnMaxScriptCommand<bool>(ListView,MaxScriptCommands.GetAutoTabbing, true);
            try
            {
                foreach (AssetListItem item in items)
                {
                    // The new path keeps the file name and swaps the folder. For example, chosen
                    // folder D:\maps with asset C:\old\wood.jpg gives D:\maps\wood.jpg.
                    var newPath = AssetPath.Combine(path, AssetPath.GetFileName(item.AssetFile.AssetFileName));
                    if (item.AssetFile.SetAssetFileName(newPath, ref shouldBreak, multipal, shellRename))
                        changed = true;
                    // SetAssetFileName can set shouldBreak through its ref parameter. The
                    // remaining items are then skipped, and the finally block still runs.
                    if (shouldBreak)
                        return changed;
                }
                return changed;
            }
            finally
            {
                MaxScript.OnMaxScriptCommand(ListView,MaxScriptCommands.MaxNotificationsToggleAll,null);
                MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.GetAutoTabbing, initialAutoAssetTrackingState);
            }
        }
    }

    /// <summary>
    /// Replaces each selected asset's stored path with its bare file name, after a yes/no
    /// confirmation.
    /// </summary>
    internal class StripAssetPaths : AssetListItemCommand {

        public StripAssetPaths(Plugin plugin, ListView listView)
            : base(plugin, listView) {
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
                return;

            // Choosing No leaves the list untouched, before any cursor change or refresh bracket
            // begins.
            if(MessageBox.Show(ListView, "选择项目条带路径?", "条带路径", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;

            var items = GetAllowedItems();

            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();
            assetList.BeginUpdateRefresh();
            // The refresh bracket closes before AssetUtility is refreshed, so filtering reflects
            // the stripped names first.
            bool changed = StripPaths(items);
            assetList.EndUpdateRefresh();
            assetList.FilterItems();

            if (changed)
            {
                if (MainForm != null && MainForm.AssetUtility != null)
                {
                    MainForm.AssetUtility.Refresh(false, NotificationCode.AssetsChanged);
                }
            }
            Cursor.Current = Cursors.Default;
            Cursor.Show();
        }

        /// <summary>
        /// Runs the GetFilesInformation update with an empty path, then renames each item to its
        /// file name alone. For example, C:\maps\wood.jpg becomes wood.jpg.
        /// </summary>
        bool StripPaths(List<AssetListItem> items)
        {
            bool changed = false;

            UpdatePaths(ref items, AtsOpsCommands.GetFilesInformation, String.Empty);

            bool multipal = items.Count > 1;
            // Captured before the loop and passed back to GetAutoTabbing after
            // MaxNotificationsToggleAll.
            bool initialAutoAssetTrackingState = MaxScript.OnMaxScriptCommand<bool>(ListView, MaxScriptCommands.GetAutoTabbing, true);

            foreach (AssetListItem item in items)
            {
                var newPath = AssetPath.GetFileName(item.AssetFile.AssetFileName);
                if (item.AssetFile.SetAssetFileName(newPath, multipal))
                    changed = true;
            }

            MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.MaxNotificationsToggleAll, null);
            MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.GetAutoTabbing, initialAutoAssetTrackingState);
            return changed;
        }

        public override void UpdateState()
        {
            // Unlike most commands here, the count of allowed items is the only condition;
            // IsEnable is not consulted.
            Enabled = GetAllowedItems().Count > 0;
        }

        protected override List<AssetListItem> GetAllowedItems() {
            List<AssetListItem> result = base.GetAllowedItems();
            // Items whose AssetFilePath is null or empty are dropped, since they have no directory
            // part to strip.
            result.RemoveAll(item => string.IsNullOrEmpty(item.AssetFile.AssetFilePath));
            return result;
        }
    }

    /// <summary>
    /// Rewrites each found asset's stored name to its resolved file (F3). MaxNotifications are
    /// paused for the whole operation.
    /// </summary>
    internal class ResolvePaths : AssetListItemCommand {

        public ResolvePaths(Plugin plugin, ListView listView)
            : base(plugin, listView) {
            Name = CommandNames.ResolvePaths;
            ShortcutKeys = Keys.F3;
        } // ResolvePaths()

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;

            List<AssetListItem> items = GetAllowedItems();
            // Pause is matched by the Resume at the end of Execute, after the optional
            // AssetUtility refresh.
            MaxNotifications.Instance.Pause();
            assetList.BeginUpdateRefresh();
            bool changed = Setpath(items);
            assetList.EndUpdateRefresh();
            assetList.FilterItems();

            if (changed)
            {
                if (MainForm != null && MainForm.AssetUtility != null)
                {
                    MainForm.AssetUtility.Refresh(false, NotificationCode.AssetsChanged);
                }
            }
            MaxNotifications.Instance.Resume();
        }

        /// <summary>
        /// Runs the ResolveFilenames update on the list by ref, then sets each item's name to its
        /// ResolvedFile.
        /// </summary>
        bool Setpath(List<AssetListItem> items)
        {
            bool changed = false;

            UpdatePaths(ref items, AtsOpsCommands.ResolveFilenames, null);
            bool multipal = items.Count > 1;
            
            bool initialAutoAssetTrackingState = MaxScript.OnMaxScriptCommand<bool>(ListView, MaxScriptCommands.GetAutoTabbing, true);
            foreach (AssetListItem item in items)
                if (item.AssetFile.SetAssetFileName(item.AssetFile.ResolvedFile, multipal))
                    changed = true;
            MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.MaxNotificationsToggleAll, null);
            MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.GetAutoTabbing, initialAutoAssetTrackingState);

            return changed;
        }

        public override void UpdateState()
        {
            // Visibility follows the asset list. While hidden, Enabled keeps whatever value it
            // last had.
            Visible = assetList != null && assetList.Visible;
            if (!Visible) return;
            
            Enabled = GetAllowedItems().Count > 0;
        }

        protected override List<AssetListItem> GetAllowedItems() {
            List<AssetListItem> result = base.GetAllowedItems();
            // Only items with Status.Found stay, since the others have no resolved file to write
            // back.
            result.RemoveAll(item => item.AssetFile.FileStatus != Manager.Assets.Status.Found);
            return result;
        }
    }

    /// <summary>
    /// Lets the user pick one existing file via a MaxScript open dialog and links every selected
    /// item to that same file.
    /// </summary>
    internal class BrowseSetPath : AssetListItemCommand {

        public BrowseSetPath(Plugin plugin, ListView listView)
            : base(plugin, listView) {
        } // BrowseSetPath()

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;

            var items = GetAllowedItems();
            
            // With more than one item, the user must confirm that all of them will point to the
            // single chosen file.
            if (items.Count != 1 && MessageBox.Show(ListView, "你真的想为不同的文件设置一个链接吗？?", "浏览", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;
            var data = MaxScript.OnExecuteMaxScript<object>(GetScriptQuery(items));
            // The rename runs only when the script returned a string naming an existing file. Any
            // other result ends the command without changes.
            if(data is string && Prinotix.IO.FileEx.Exists(data.ToString())) {
                if(Setpath(items, data.ToString())) {
                    if (MainForm != null && MainForm.AssetUtility != null)
                    {
                        MainForm.AssetUtility.Refresh(false, NotificationCode.AssetsChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the MaxScript open-dialog expression. getBitmapOpenFileName is used only when
        /// every item's name passes OnCanImportBitmap; the first failure switches to
        /// getOpenFileName.
        /// </summary>
        static string GetScriptQuery(List<AssetListItem> items) {
            bool bitmaps = true;
            foreach (AssetListItem item in items)
            {
                if (MaxScript.OnCanImportBitmap(item.AssetFile.AssetFileName, false)) continue;
                
                bitmaps = false;
                break;
            }

            var assetListItem = items.FirstOrDefault(itm=>itm.AssetFile.CanCopy);
            // The dialog starts at the first copyable item's resolved file. Otherwise it starts at
            // the first item's name without extension. items[0] exists because Enabled needs at
            // least one item.
            string basePath = assetListItem != null ? assetListItem.AssetFile.ResolvedFile : AssetPath.GetFileNameWithoutExtension(items[0].AssetFile.AssetFileName);

            string result;
            if(bitmaps)
                result = string.Format("(getBitmapOpenFileName caption:\"设置新链接\" filename:(\"{0}\"))", MaxScript.GetSafePath(basePath));
            else {
                // The filter string has one entry per extension, de-duplicated ignoring case,
                // followed by a catch-all *.* entry. For example, a.JPG, b.jpg and c.png give
                // entries for .JPG and .png only.
                string types = string.Empty;
                List<string> foundTypes = new List<string>();
                foreach (AssetListItem item in items) 
                {
                    string ext = AssetPath.GetExtension(item.AssetFile.AssetFileName);
                    if (foundTypes.Contains(ext,StringComparer.OrdinalIgnoreCase)) continue;
                    foundTypes.Add(ext);
                    types += "(*" + ext + ")|*" + ext + "|";
                }
                types += "所有|*.*|";
                result = string.Format("(getOpenFileName caption:\"设置新链接\" filename:(\"{0}\") types:\"{1}\" historyCategory:\"assetBrowse\")", MaxScript.GetSafePath(basePath), types);
            }
            return result;
        }

        /// <summary>
        /// Points every item at targetPath, wrapped in the same GetAutoTabbing capture and restore
        /// as the other batch loops.
        /// </summary>
        bool Setpath(List<AssetListItem> items, string targetPath) {
            bool changed = false;

            bool multipal = items.Count > 1;
            bool initialAutoAssetTrackingState = MaxScript.OnMaxScriptCommand<bool>(ListView, MaxScriptCommands.GetAutoTabbing, true);
            foreach (AssetListItem item in items)
                if (item.AssetFile.SetAssetFileName(targetPath, multipal))
                    changed = true;
            MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.MaxNotificationsToggleAll, null);
            MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.GetAutoTabbing, initialAutoAssetTrackingState);
            
            return changed;
        }

        public override void UpdateState()
        {
            Enabled = IsEnable() && GetAllowedItems().Count > 0;
        }
    }

    /// <summary>
    /// Copies the resolved file paths of the copyable selected items to the clipboard (Ctrl+C).
    /// </summary>
    internal class AssetCopy : AssetListItemCommand {

        public AssetCopy(Plugin plugin, ListView listView)
            : base(plugin, listView) {

            Caption = "Copy";
            Name = CommandNames.Unknown; // no internal command name
            ShortcutKeys = Keys.C | Keys.Control;
        } // AssetCopy()

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
                return;

            UpdateClipboard();
        }

        public override void UpdateState()
        {
            Enabled = IsEnable() && GetAllowedItems().Count > 0;
        }

        protected override List<AssetListItem> GetAllowedItems() {
            List<AssetListItem> result = base.GetAllowedItems();
            // Items whose AssetFile cannot be copied are excluded, both for enabling and for the
            // clipboard contents.
            result.RemoveAll(item => !item.AssetFile.CanCopy);
            return result;
        }

        /// <summary>
        /// Builds a DataObject carrying the same resolved paths twice: as newline-joined text and
        /// as a FileDrop string array.
        /// </summary>
        void UpdateClipboard()
        {
            DataObject data = new DataObject();
            string[] filePaths = GetAllowedItems().Select(itm => itm.AssetFile.ResolvedFile).ToArray();
            string lines = string.Join(Environment.NewLine, filePaths);
            data.SetData(DataFormats.Text, lines);
            data.SetData(DataFormats.FileDrop, filePaths);
            Clipboard.SetDataObject(data);
        }
    }

    /// <summary>
    /// Moves the selected copyable assets into a chosen folder (F5), letting SetAssetFileName use
    /// SetPath.AllowShellRename.
    /// </summary>
    internal class CopyAssetsTo : AssetListItemCommand {

        public CopyAssetsTo(Plugin plugin, ListView listView)
            : base(plugin, listView) {
            Name = CommandNames.CopyAssetsTo;
            ShortcutKeys = Keys.F5;
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
                return;

            var items = GetAllowedItems();

            assetList.BeginUpdateRefresh();
            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();
            bool changed = CopyItems(items);
            if (changed)
            {
                if (MainForm != null)
                {
                    assetList.EndUpdateRefresh();
                    if (MainForm.AssetUtility != null)
                    {
                        // This refresh passes true as its first argument, where the other commands
                        // pass false.
                        MainForm.AssetUtility.Refresh(true, NotificationCode.AssetsChanged);
                    }
                }
            }
            assetList.EndUpdateRefresh();

            Cursor.Current = Cursors.Default;
            Cursor.Show();
        }

        public override void UpdateState()
        {
            Enabled = IsEnable() && GetAllowedItems().Count > 0;
        }

        protected override List<AssetListItem> GetAllowedItems() {
            List<AssetListItem> result = base.GetAllowedItems();
            result.RemoveAll(item => !item.AssetFile.CanCopy);
            return result;
        }

        bool CopyItems(List<AssetListItem> items) {
            bool changed = false;

            List<string> publicList = new List<string>();
            foreach (AssetListItem itemAssetItem in items)
            {
                if ((itemAssetItem.AssetFile.FileStatus == Manager.Assets.Status.Unchecked)) continue;
                if (publicList.Contains(itemAssetItem.AssetFile.ResolvedPath)) continue;

                publicList.Add(itemAssetItem.AssetFile.ResolvedPath);
                string share = Shares.IsLocalPath(itemAssetItem.AssetFile.ResolvedPath) ? Shares.Instance.PathToShare(itemAssetItem.AssetFile.ResolvedPath) : Shares.Instance.ShareToPath(itemAssetItem.AssetFile.ResolvedPath);
                if (!share.Equals(itemAssetItem.AssetFile.ResolvedPath, StringComparison.OrdinalIgnoreCase))
                {
                    publicList.Add(share);
                }
            }

            // The folder browser starts at the path returned by the GetMapInputPath MaxScript
            // command. It is disposed on both the cancel path and the accept path.
            var form =
                new Forms.FolderBrowser(MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.GetMapInputPath, null) as string,
                                        false);
            if (form.ShowDialog(ListView) == DialogResult.Cancel)
            {
                form.Dispose();
                return changed;
            }
            var path = form.SelectedPath;
            form.Dispose();

            bool shouldBreak = false;
            bool multipal = items.Count > 1;
            bool initialAutoAssetTrackingState = MaxScript.OnMaxScriptCommand<bool>(ListView, MaxScriptCommands.GetAutoTabbing, true);

            try
            {
                foreach (AssetListItem item in items)
                {
                    // Each item keeps its file name in the selected folder. For example, folder
                    // E:\out with C:\maps\wood.jpg gives E:\out\wood.jpg.
                    var newPath = AssetPath.Combine(path, AssetPath.GetFileName(item.AssetFile.AssetFileName));
                    if (item.AssetFile.SetAssetFileName(newPath, ref shouldBreak, multipal, SetPath.AllowShellRename))
                        changed = true;
                    // A shouldBreak set by SetAssetFileName stops the loop. The finally block
                    // still restores the captured GetAutoTabbing value.
                    if (shouldBreak)
                        return changed;
                }
                return changed;
            }
            finally
            {
                MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.MaxNotificationsToggleAll, null);
                MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.GetAutoTabbing, initialAutoAssetTrackingState);
            }
        }
    }

    /// <summary>
    /// Sends the selected scene-root asset names to the ShowMapsInViewport MaxScript command.
    /// </summary>
    internal class ShowMapinViewport : AssetListItemCommand {

        public ShowMapinViewport(Plugin plugin, ListView listView)
            : base(plugin, listView) {
        } // ShowMapinViewport()

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;

            var paths = GetAllowedItems().Select(item => item.AssetFile.AssetFileName); //获取“文件访问”的所有文件路径
            MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.ShowMapsInViewport, paths.ToArray());

        }

        public override void UpdateState()
        {
            Enabled = IsEnable() && GetAllowedItems().Count > 0;
        }

        protected override List<AssetListItem> GetAllowedItems() {
            List<AssetListItem> result = base.GetAllowedItems();
            // Only assets whose parent has SceneType.SceneRoot qualify. The subclass below
            // inherits this filter.
            result.RemoveAll(item => item.AssetFile.Parent.SceneType != SceneType.SceneRoot);
            return result;
        }
    }

    /// <summary>
    /// Reuses the parent's state and filtering and only swaps the MaxScript command for
    /// DisableMapsInViewport.
    /// </summary>
    internal class DisableMapinViewport : ShowMapinViewport {
        public DisableMapinViewport(Plugin plugin, ListView listView)
            : base(plugin, listView) {
        } // ShowMapinViewport()

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;

            var paths = GetAllowedItems().Select(item => item.AssetFile.AssetFileName); //获取“文件访问”的所有文件路径
            MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.DisableMapsInViewport, paths.ToArray());
        }
    }

    /// <summary>
    /// After an OK/Cancel warning, sends the selected scene-root asset names to the
    /// RemoveLinksFromScene MaxScript command.
    /// </summary>
    internal class RemoveLinksFromScene : AssetListItemCommand {

        public RemoveLinksFromScene(Plugin plugin, ListView listView)
            : base(plugin, listView) {
            Caption = "从场景中删除链接";
        } // RemoveLinksFromScene()

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            if (MessageBox.Show(ListView, "从场景中删除链接\n此操作无法撤消!\n您确定吗?", Caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) return;

            var paths = GetAllowedItems().Select(item => item.AssetFile.AssetFileName);
            // The asset list, not ListView, is passed as the first argument to this call.
            MaxScript.OnMaxScriptCommand(assetList, MaxScriptCommands.RemoveLinksFromScene, paths.ToArray());
        }

        public override void UpdateState()
        {
            Enabled = IsEnable() && GetAllowedItems().Count > 0;
        }

        protected override List<AssetListItem> GetAllowedItems() {
            List<AssetListItem> result = base.GetAllowedItems();
            result.RemoveAll(item => item.AssetFile.Parent.SceneType != SceneType.SceneRoot);
            return result;
        }
    }

    /// <summary>
    /// Clears the link of every allowed item by setting its asset file name to an empty string,
    /// after an OK/Cancel warning.
    /// </summary>
    internal class RemoveLinksFromFile : AssetListItemCommand {

        public RemoveLinksFromFile(Plugin plugin, ListView listView)
            : base(plugin, listView) {
            Caption = "删除链接(s)";
        } // RemoveLinksFromFile()

        public override void Execute()
        {
            UpdateState();
            if (!Enabled) return;
            if (MessageBox.Show(ListView, "删除链接(s)\n你确定吗?", Caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) return;

            var items = GetAllowedItems();

            bool shouldBreak = false;
            bool changed = false;
            bool multipal = items.Count > 1;
            bool initialAutoAssetTrackingState = MaxScript.OnMaxScriptCommand<bool>(ListView, MaxScriptCommands.GetAutoTabbing, true);
            foreach (AssetListItem item in items)
            {
                // The loop ends at the first call that sets shouldBreak. The notification toggle
                // and the GetAutoTabbing restore still run after it.
                if (item.AssetFile.SetAssetFileName(string.Empty, ref shouldBreak, multipal))
                    changed = true;
                if (shouldBreak)
                    break;
            }
            MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.MaxNotificationsToggleAll, null);
            MaxScript.OnMaxScriptCommand(ListView, MaxScriptCommands.GetAutoTabbing, initialAutoAssetTrackingState);

            if (changed && MainForm != null && MainForm.AssetUtility != null)
                MainForm.AssetUtility.Refresh(false, NotificationCode.AssetsChanged);
        }

        public override void UpdateState()
        {
            // Uses the unfiltered base selection, so any allowed item can have its link removed.
            Enabled = IsEnable() && GetAllowedItems().Count > 0;
        }
    }
}
