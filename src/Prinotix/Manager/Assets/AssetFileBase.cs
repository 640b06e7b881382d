/*
 * Holds one file referenced from a 3ds Max file: the path as written, the path it resolves to, and
 * its status. It also ties that file to its owning MaxFile and to the list item that shows it. A
 * path change is not applied here. SetAssetFileName raises the owner's cancellable before-change
 * event and then its changed event. Update writes the new paths and status, and then refreshes the
 * bound list item's shell, thumbnail flags, colours and column text on the list's thread.
 * SetParentItem must bind an AssetListItem before SetAssetFileName or Update can do their list
 * work.
 */
using System;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using System.IO;
using System.Windows.Forms;
using Prinotix.Thumbnail;

namespace Prinotix.Manager.Assets
{
    public abstract class AssetFileBase : AssetItem
    {
        protected AssetFileBase(string fileName, string resolvedFile, Status fileStatus, MaxFile parent) : base(fileName, resolvedFile, fileStatus)
        {
            // This runs before Parent is assigned, so any log from SetResolvedFile can name an
            // owner only when this object is itself a MaxFile.
            SetResolvedFile(resolvedFile ?? string.Empty);
            Parent = parent;
        }

        public MaxFile Parent { get; set; }

        internal ListItemBase ParentItem { get; private set; }

        public bool SetAssetFileName(string path, ref bool cancel, bool multiplyProcessing, bool retargetAssets = true, SetPath setPathFlag = SetPath.Default)
        {
            // The check is case-sensitive, so a path that differs only in case still raises the
            // events.
            if (string.Equals(this.AssetFileName, path) && string.Equals(this.ResolvedFile, path))
                return false;

            // ParentItem must already be an AssetListItem bound through SetParentItem, because the
            // event args read the item's AssetFile when they are built.
            AssetListItem assetListItem = (AssetListItem)this.ParentItem;
            AssetPathChangeEventArgs pathChangeEventArgs = new AssetPathChangeEventArgs(assetListItem, path, setPathFlag, multiplyProcessing, retargetAssets);
            // Before-change handlers may set Cancel, or change NewPath, before the changed event
            // fires.
            this.Parent.OnBeforePathChanged(pathChangeEventArgs);
            if (pathChangeEventArgs.Cancel)
            {
                cancel = true;
                return false;
            }
            this.Parent.OnAssetPathChanged(pathChangeEventArgs);
            return true;
        }

        /// <summary>
        /// For callers that don't need to know whether a handler cancelled the change.
        /// </summary>
        public bool SetAssetFileName(string path, bool multiplyProcessing, bool retargetAssets = true, SetPath setPathFlag = SetPath.Default)
        {
            bool cancel = false;
            return this.SetAssetFileName(path, ref cancel, multiplyProcessing, retargetAssets, setPathFlag);
        }

        public string AssetFilePath => Prinotix.IO.AssetPath.GetDirectoryName(AssetFileName);

        public string ResolvedPath => Prinotix.IO.AssetPath.GetDirectoryName(ResolvedFile);

        public string Extension => Prinotix.IO.AssetPath.GetExtension(this.AssetFileName).ToLowerInvariant();

        public bool CanRelink
        {
	        get
	        {
	            if (Parent == null)
	                return false;
	            // Relinking needs an owning file that is either the root scene or a file with
	            // metadata support.
	            return Parent.SceneType == SceneType.Root || Parent.IsMetadataSupport;
	        }
        }

        public bool CanCopy => Prinotix.IO.AssetPath.IsValidPath(ResolvedFile) && FileEx.Exists(ResolvedFile) && this.FileStatus != Status.Missing;

        /// <summary>
        /// Takes the status as a raw integer and casts it unchecked to Status.
        /// </summary>
        public void Update(string newPath, string resolvedPath, int status) => this.Update(newPath, resolvedPath, (Status)status);

        private void UpdateText()
        {
            // Only runs when the bound item sits in a ListViewBase; every column's text is then
            // rebuilt for it.
            if (!(this.ParentItem?.ListView is ListViewBase parentItem))
                return;
            foreach (ListViewColumn column in parentItem.Columns)
                parentItem.SetItemText(this.ParentItem, column);
        }

        public void Update(string newPath, string resolvedPath, Status status, bool update = true)
        {
            ListViewBase listView;
            this.AssetFileName = newPath;
            this.ResolvedFile = resolvedPath;
            this.FileStatus = status;
            // With update false, or with no bound list item, only the three fields change and the
            // UI is left as it was.
            if (!update || this.ParentItem == null)
                return;
            ShellData shell = null;
            if (status != Status.Missing)
            {
                try
                {
                    string fullPath = Prinotix.IO.AssetPath.GetFullPath(resolvedPath);
                    shell = new ShellData(fullPath);
                    this.ParentItem.HasThumbnail = ThumbFlag.Get;
                    this.ParentItem.SetShell(shell);
                }
                catch (Exception ex)
                {
                    // If shell data can't be built, the error is logged and shell stays null, so
                    // the missing-file placeholder below is used.
                    Prinotix.Proxy.Logging.Instance.Error(ex, resolvedPath, null);
                }
            }
            if (shell == null)
            {
                string tempPath = Prinotix.IO.AssetPath.Combine(System.IO.Path.GetTempPath(), "PrinotixTmp");
                DirectoryEx.CreateDirectory(tempPath);
                // The placeholder is named after the extension; for example, ".tif" gives
                // PrinotixTmp\.tif, shared by all missing files of that type.
                string fileName = Prinotix.IO.AssetPath.Combine(tempPath, Prinotix.IO.AssetPath.FixPathFileName(this.Extension));
                // The empty placeholder file is created once and then reused, so that a shell icon
                // for the file type can be shown.
                if (!string.IsNullOrWhiteSpace(this.Extension) && !System.IO.File.Exists(fileName))
                {
                    System.IO.Directory.CreateDirectory(tempPath);
                    System.IO.File.Create(fileName).Close();
                }
                ShellData shellData = new ShellData(fileName);
                this.ParentItem.SetShell(shellData);
                // Even a file whose status is not Missing is shown as missing when its shell could
                // not be loaded.
                this.ParentItem.HasThumbnail = ThumbFlag.TypeId | ThumbFlag.IsExistsFile;
                this.ParentItem.ItemStatus = Status.Missing;
            }
            AssetListItem.UpdateColors(this.ParentItem, status);
            if (this.ParentItem.ListView == null)
                return;
            listView = (ListViewBase)this.ParentItem.ListView;
            // The image key and the text are changed on the list view's own thread.
            listView.InvokeIfNeeded(() =>
            {
                listView.AddImageKeyItem(this.ParentItem);
                this.UpdateText();
            });
        }

        public override string ToString() => this.AssetFileName;

        private void SetResolvedFile(string value)
        {
            if (value == null)
                return;
            this.ResolvedFile = value;
            // Only the file names are compared. If the resolved file names a different file, the
            // written path is kept as the resolved path and the mismatch is logged.
            if (!Prinotix.IO.AssetPath.IsFileNameEquals(AssetFileName, value))
            {
                this.ResolvedFile = this.AssetFileName;
                MaxFile owner = Parent;
                if (owner == null && this is MaxFile)
                    owner = (MaxFile)this;
                string logText = string.Format("Incorrect path to resolved file!\n3ds Max file:{0}\nAssetFileName: {1}\nResolvedFile: {2}", owner, AssetFileName, value);
                Prinotix.Proxy.Logging.Instance.Error(logText);
            }
        }

        internal void SetParentItem(ListItemBase parentItem) => ParentItem = parentItem;
    }
}
