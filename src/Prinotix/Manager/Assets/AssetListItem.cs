/*
 * Wraps an asset file record as a list row: each constructor shows the file name, then fills
 * subitems with path, an empty column, status and extension, and colors the row by status.
 * Assigning AssetFile also hands this row to the record through SetParentItem, so the record and
 * the row point at each other. Name and Shell are recomputed from the record's ResolvedFile on
 * every read, and Shell caches a ShellData that is dropped once its path stops matching. ExistFile
 * and ItemStatus report on the record's owning scene and status rather than on anything stored in
 * the row.
 */
using Autodesk.Max;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Manager.Assets
{
    public class AssetListItem : ListItemBase
    {
        private AssetFileBase _assetFile;

        /// <summary>
        /// Takes ShellData already in hand and passes it to the base class; SetNameFromShell runs
        /// only when it is non-null. The subitem order must stay the same as in the path-based
        /// constructor.
        /// </summary>
        internal AssetListItem(AssetFileBase assetFile, ShellData shell) : base(shell)
        {
            this.AssetFile = assetFile;
            this.Text = AssetPath.GetFileName(assetFile.AssetFileName);
            UpdateColors(this, assetFile.FileStatus);
            this.SubItems.AddRange(new string[] { assetFile.AssetFilePath, string.Empty, assetFile.FileStatus.ToString(), assetFile.Extension });
            if (shell != null) SetNameFromShell();
        }

        /// <summary>
        /// Path-based variant: unlike the shell constructor, it never calls SetNameFromShell.
        /// </summary>
        public AssetListItem(AssetFileBase assetFile, string path) : base(path)
        {
            this.AssetFile = assetFile;
            this.Text = AssetPath.GetFileName(assetFile.AssetFileName);
            UpdateColors(this, assetFile.FileStatus);
            this.SubItems.AddRange(new string[] { assetFile.AssetFilePath, string.Empty, assetFile.FileStatus.ToString(), assetFile.Extension });
        }

        public AssetFileBase AssetFile
        {
            get
            {
                return _assetFile;
            }
            // A null value throws on SetParentItem, so both constructors need a non-null
            // assetFile; they also dereference it before this point.
            private set
            {
                _assetFile = value;
                _assetFile.SetParentItem(this);
            }
        }

        protected override void InitDependentFiles()
        {
            // Dependents are created once, on first need, and reused afterwards.
            if (dependentFiles == null)
            {
                dependentFiles = Dependents.GetDependentsClass(null, this);
            }
        }

        public override bool ExistFile
        {
            get
            {
                // A row counts as existing only when its file has a parent scene that is current,
                // is not a backup and is not disabled; a missing file or parent gives false.
                if (this.AssetFile?.Parent == null) return false;
                if (this.AssetFile.Parent.IsCurrent == false || this.AssetFile.Parent.SceneType == SceneType.Backup || this.AssetFile.Parent.IsDisabled) return false;
                return true;
            }
        }

        public override Status ItemStatus
        {
            get
            {
                if (this.AssetFile != null) return this.AssetFile.FileStatus;
                return Status.Invalid;
            }
        }

        public override string Name
        {
            get
            {
                if (this.AssetFile != null)
                {
                    // Keeps base.Name in step with ResolvedFile, writing it only when it differs,
                    // so a resolved path that changes between reads is picked up on the next
                    // access.
                    if (base.Name != this.AssetFile.ResolvedFile)
                    {
                        base.Name = this.AssetFile.ResolvedFile;
                    }
                    return this.AssetFile.ResolvedFile;
                }
                return base.Name;
            }
        }

        public override ShellData Shell
        {
            get
            {
                // An Invalid file never gets a new shell; whatever is cached is returned
                // unchanged.
                if (this.AssetFile != null && this.AssetFile.FileStatus != Status.Invalid)
                {
                    // A cached shell whose parsing name differs from the resolved full path is
                    // dropped, unless it is a long path whose own full form matches. Example: a
                    // cache for C:\a\x.png while ResolvedFile is now C:\b\x.png is dropped and
                    // rebuilt below.
                    if (_shell != null && AssetPath.IsPathEquals(_shell.ParsingName, AssetPath.GetFullPath(this.AssetFile.ResolvedFile)) == false)
                    {
                        if (AssetPath.IsLongPath(_shell.ParsingName) == false || AssetPath.IsPathEquals(AssetPath.GetFullPath(_shell.ParsingName), AssetPath.GetFullPath(this.AssetFile.ResolvedFile)) == false)
                        {
                            _shell = null;
                        }
                    }

                    // A new shell is built only for rooted paths that exist on disk, so relative
                    // or missing files leave Shell null. The row text is then refreshed through
                    // InvokeIfNeeded so the update runs on the list's thread.
                    if (_shell == null && AssetPath.IsPathRooted(this.AssetFile.ResolvedFile) && FileEx.Exists(this.AssetFile.ResolvedFile))
                    {
                        string path = AssetPath.GetFullPath(this.AssetFile.ResolvedFile);
                        _shell = new ShellData(path);
                        if (this.ListView is ListViewBase listView)
                        {
                            listView.InvokeIfNeeded(() =>
                            {
                                listView.SetItemText(this);
                            });
                        }
                    }
                }

                return _shell;
            }
        }

        /// <summary>
        /// Color depends only on status: AutodeskReference gets beige, Invalid a fixed custom
        /// background, and any other status resets both colors to Color.Empty so the list defaults
        /// apply. A null item is ignored.
        /// </summary>
        internal static void UpdateColors(ListItemBase parentItem, Status status)
        {
            if (parentItem == null) return;
            switch (status)
            {
                case Status.AutodeskReference:
                    parentItem.BackColor = Color.Beige;
                    parentItem.ForeColor = Color.Black;
                    break;
                case Status.Invalid:
                    parentItem.BackColor = Color.FromArgb(0xFF, 0xE6, 0xAF, 0x8C);
                    parentItem.ForeColor = Color.Black;
                    break;
                default:
                    parentItem.BackColor = Color.Empty;
                    parentItem.ForeColor = Color.Empty;
                    break;
            }
        }
    }
}
