/*
 * A leaf tree node for one material library file, with no children: UpdateNodes does nothing and
 * FilterNode rejects every shell item. Name, icon and Type all come from the file path. DbIndex is
 * looked up lazily in the plugin database, scoped by the parent's index. Rename and Delete first
 * run a FileOperation on disk, then rebind or remove the node, and only then call UpdateDatabase.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager;
using Prinotix.MaxOps;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using MatLIbType = Prinotix.Manager.Extensions.MatLIbType;

namespace Prinotix.Manager.ShellControls
{
    public sealed class MaterialLibrary : FolderBase, IMaterialLibrary
    {
        /// <summary>
        /// -1 means not looked up yet. A failed lookup stays -1 and is tried again on the next
        /// read.
        /// </summary>
        private long _dbIndex = -1;

        public MaterialLibrary() { }
        public MaterialLibrary(ShellObject shell) : base(shell)
        {
        }
        public MaterialLibrary(string path) : base(path)
        {
        }

        public override long DbIndex
        {
            get
            {
                // The lookup runs only while the value is -1. A node outside an asset tree gets 0,
                // and nothing is cached.
                if (_dbIndex == -1)
                {
                    if (!(TreeView is TreeviewAsset treeView))
                        return 0;

                    var context = PluginContext.Get(treeView.Plugin);
                    // The row is keyed by the node's Name, which is its path, and by the parent's
                    // DbIndex; a root passes null.
                    var dbValue = context.DataBase
                        .GetDbService()
                        .GetDataItemID(Name, Tables.directory, Parent?.DbIndex);
                    if (dbValue != null)
                        _dbIndex = dbValue.Value;
                }

                return _dbIndex;
            }
            set => _dbIndex = value;
        }
        public long AnimHandle { get; set; }

        protected override void SetupNode()
        {
            // Name holds the full path, so Nodes.Find on siblings matches by path.
            Name = SystemPath;
            ToolTipText = SystemPath;
            Text = DisplayName;
            ImageKey = SelectedImageKey = DefaultImageKey;
        }
        public override string DefaultImageKey
        {
            get
            {
                if (IsVrMat)
                    return "VrMaterialLibrary";
                return "MaterialLibrary";
            }
        }
        /// <summary>
        /// A V-Ray library is recognised when Name ends with a dot followed by the VrMat enum name.
        /// </summary>
        private bool IsVrMat => Name.EndsIgnoreCase("." + MatLIbType.VrMat);
        public override string DisplayName
        {
            get
            {
                // The extension is dropped, so "D:\L\Wood.mat" shows as "Wood".
                var fileName = Path.GetFileNameWithoutExtension(SystemPath);
                if(ShellItem == null)
                {
                    if (!string.IsNullOrWhiteSpace(fileName))
                        return fileName;
                    return SystemPath;
                }
                else return Path.GetFileNameWithoutExtension(NodeShell?.ParsingName);
            }
        }
        public override void UpdateNodes(bool refresh, bool invalidate = true)
        {

        }

        public override bool Rename(string newName, bool silent = false)
        {
            // A library whose file is missing (NodeShell null) cannot be renamed; unlike
            // FolderBase, there is no relink path.
            if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(newName) || NodeShell == null)
                return false;

            var extension = AssetPath.GetExtension(Name);
            // The old extension is kept: Name "D:\L\Wood.mat" with newName "Oak" gives
            // "D:\L\Oak.mat".
            var newPath = AssetPath.Combine(
                AssetPath.GetDirectoryName(Name), AssetPath.GetFileName(newName) + extension);

            // The comparison is case-sensitive, so a case-only rename still goes ahead.
            if (NodeShell.ParsingName.Equals(newPath))
                return false;

            var oldPath = Name;
            var oldMaps = Assets.Dependents.GetMapsFolder(oldPath);
            string[] sourcePaths;
            string[] targetPaths;
            // A matching maps folder is renamed together with the library so that the two stay
            // paired.
            if (AssetDirectory.Exists(oldMaps))
            {
                sourcePaths = new[] { oldPath, oldMaps };
                targetPaths = new[] { newPath, Assets.Dependents.GetMapsFolder(newPath) };
            }
            else
            {
                sourcePaths = new[] { oldPath };
                targetPaths = new[] { newPath };
            }

            var fo = new FileOperation(sourcePaths, targetPaths);
            var result = fo.Rename(silent);
            if (result)
            {
                // The operation can rename several paths; the library is the one that ends with
                // its extension.
                var mapping = fo.OperationResult.FirstOrDefault(nameMap =>
                    nameMap.NewPath.EndsIgnoreCase(extension));
                if (mapping == null)
                    return false;
                var oldName = Name;
                // Selection is cleared before the node is rebound and restored afterwards, so the
                // tree reselects it in its new state.
                TreeView.SelectedNode = null;
                SetShell(ShellObject.FromParsingName(mapping.NewPath), true);
                TreeView.SelectedNode = this;

                // oldName was read before SetShell changed Name; only the old path is passed, and
                // the new one comes from the node itself.
                UpdateDatabase(Operation.Rename, oldName);

                return true;
            }
            return false;
        }
        public override bool Delete()
        {
            // A library that cannot be deleted is only dropped from the database and the tree; its
            // file stays on disk.
            if (!CanDelete)
            {
                UpdateDatabase(Operation.Delete);
                Remove();
                return true;
            }

            var operation = new FileOperation();
            // OwnerWindow is set on the FileOperation type itself, so it also applies to later
            // operations.
            FileOperation.OwnerWindow = MaxScript.GetMaxHWND();
            if (operation.Delete(new[] { Name }))
            {
                // Success is confirmed by checking the disk, because the delete can be cancelled
                // or go to the recycle bin without the file actually being gone.
                if (!FileEx.Exists(Name))
                {
                    UpdateDatabase(Operation.Release);
                    Remove();
                    return true;
                }
            }

            return false;
        }
        protected override bool FilterNode(ShellObject shell)
        {
            return false;
        }
        public MatLIbType Type
        {
            get
            {
                if (IsVrMat)
                {
                    return MatLIbType.VrMat;
                }
                return MatLIbType.Mat;
            }
        }
    }
}
