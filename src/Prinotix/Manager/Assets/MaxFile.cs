/*
 * Models a scene file as a node in a tree of assets. Each MaxFile owns an AssetFileCollection of
 * dependents, which can be plain AssetFile entries or nested MaxFile entries for referenced
 * scenes, so lookups such as GetXrefs recurse through the whole tree. Dependents are added through
 * AddAsset or AddxRef and removed through Remove, which also detaches any tree node or list item
 * bound to them. Path edits are announced through a before/after event pair; after the change
 * event fires, other dependents of the changed asset's parent that now share the new path are
 * passed to Remove. FileInfo is cached and rebuilt only when the status or the name it depends on
 * no longer matches.
 */
using Autodesk.Max;
using Prinotix.Extensions;
using Prinotix.IO;
using Prinotix.MaxOps;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Prinotix.Manager.Assets
{
    public class MaxFile : AssetFileBase
    {
        public event EventHandler<AssetPathChangeEventArgs> BeforePathChanged;
        public event EventHandler<AssetPathChangeEventArgs> AssetPathChanged;

        private bool _isDisabled;
        private MaxFileInfo fileInfo;

        /// <summary>
        /// Assigns SceneType before IsDisabled because the IsDisabled setter ignores writes while
        /// SceneType is 0; in the reverse order isDisabled would always be dropped.
        /// </summary>
        internal MaxFile(string fileName, string resolvedFile, Status fileStatus, SceneType scenetype, bool isDisabled, MaxFile parentMaxFile)
            : base(fileName, resolvedFile, fileStatus, parentMaxFile)
        {
            DependentFiles = new AssetFileCollection(this);
            SceneType = scenetype;
            IsDisabled = isDisabled;
        }

        /// <summary>
        /// Builds a root entry with status Ok, no parent and a resolved name equal to its file
        /// name. With SceneType 0 the IsDisabled setter ignores every write, so such a file stays
        /// enabled.
        /// </summary>
        internal MaxFile(string fileName) : base(fileName, fileName, Status.Ok, null)
        {
            DependentFiles = new AssetFileCollection(this);
            SceneType = 0;
        }

        internal void OnBeforePathChanged(AssetPathChangeEventArgs e)
        {
            BeforePathChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The duplicate cleanup in UpdateDependets runs only when at least one handler is attached
        /// to AssetPathChanged; with no subscribers, neither the event nor the cleanup happens.
        /// </summary>
        internal void OnAssetPathChanged(AssetPathChangeEventArgs e)
        {
            if (AssetPathChanged != null)
            {
                AssetPathChanged(this, e);
                UpdateDependets(e);
            }
        }

        /// <summary>
        /// Stops when a handler set Cancel or when the changed item has no parent collection.
        /// Otherwise it gathers every other dependent of that parent whose AssetFileName matches
        /// the new path under AssetPath.IsPathEquals and passes each to Remove. Remove acts only on
        /// entries held in this file's own DependentFiles and returns false for anything else.
        /// </summary>
        private void UpdateDependets(AssetPathChangeEventArgs e)
        {
            if (e.Cancel || e.ListItem?.AssetFile?.Parent?.DependentFiles == null)
            {
                return;
            }

            List<AssetFileBase> findList = e.ListItem.AssetFile.Parent.DependentFiles.FindAll(item => item != e.ListItem.AssetFile && AssetPath.IsPathEquals(item.AssetFileName, e.NewPath));
            if (findList == null || findList.Count == 0)
            {
                return;
            }

            foreach (var item in findList)
            {
                Remove(item);
            }
        }

        /// <summary>
        /// Used only for get XRefFile information, modified or not
        /// </summary>
        public AssetFileCollection DependentFiles { get; }

        /// <summary>
        /// Get FileInfo, recalculate FileInfo when fileName changed。
        /// </summary>
        public MaxFileInfo FileInfo
        {
            get
            {
                // Reuses the cached info only when it was built from the name the current status
                // points to: AssetFileName for Ok, ResolvedFile for Found. For example, after a
                // change from Ok to Found the cached info is rebuilt from ResolvedFile, unless
                // both names are equal.
                if (fileInfo != null)
                {
                    if (FileStatus == Status.Ok && AssetPath.IsPathEquals(fileInfo.FileName, AssetFileName))
                    {
                        return fileInfo;
                    }

                    if (FileStatus == Status.Found && AssetPath.IsPathEquals(fileInfo.FileName, ResolvedFile))
                    {
                        return fileInfo;
                    }
                }

                // A blank name returns null and leaves the cache untouched. A Missing status
                // clears the cache and returns null, and any status other than Ok, Found or
                // Missing throws.
                if (string.IsNullOrWhiteSpace(AssetFileName))
                {
                    return null;
                }
                switch (FileStatus)
                {
                    case Status.Ok:
                        fileInfo = new MaxFileInfo(AssetFileName, true);
                        break;
                    case Status.Found:
                        fileInfo = new MaxFileInfo(ResolvedFile, true);
                        break;
                    case Status.Missing:
                        fileInfo = null;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return fileInfo;
            }
        }

        public SceneType SceneType { get; }

        public TreeListViewNode TreeNode { get; set; }

        /// <summary>
        /// Writes are dropped while SceneType is 0, so only entries built with a nonzero scene type
        /// can be disabled.
        /// </summary>
        public bool IsDisabled
        {
            get => _isDisabled;
            set
            {
                if (SceneType == 0)
                {
                    return;
                }
                _isDisabled = value;
            }
        }

        /// <summary>
        /// Reading FileInfo may build a new MaxFileInfo on first access, so this property is more
        /// than a flag lookup.
        /// </summary>
        public bool IsMetadataSupport
        {
            get
            {
                if (FileInfo == null)
                {
                    return false;
                }
                return FileInfo.IsMetadataSupport;
            }
        }

        /// <summary>
        /// 取得OK的依賴檔案
        /// </summary>
        public string[] OkFiles => AssetFileCollection.AssetToString(DependentFiles, false, (int)Status.Ok);

        /// <summary>
        /// 取得已找到的依賴檔案
        /// </summary>
        public string[] FoundFiles => AssetFileCollection.AssetToString(DependentFiles, false, (int)Status.Found);

        /// <summary>
        /// 取得缺失的依賴檔案
        /// </summary>
        public string[] MissingFiles => AssetFileCollection.AssetToString(DependentFiles, false, (int)Status.Missing);

        public string[] DependentFileNames => AssetFileCollection.AssetToString(DependentFiles, false, -1);

        /// <summary>
        /// Builds the array in DependentFiles order, so index i matches the i-th dependent. Unlike
        /// DependentFileNames, it reads ResolvedFile directly.
        /// </summary>
        public string[] ResolvedFileNames
        {
            get
            {
                var v = new string[DependentFiles.Count];
                for (var i = 0; i < DependentFiles.Count; i++)
                {
                    v[i] = DependentFiles[i].ResolvedFile;
                }
                return v;
            }
        }

        public bool IsCurrent { get; internal set; }

        /// <summary>
        /// Extensions come from direct dependents only, one entry per distinct string. The default
        /// string comparison is case-sensitive, so ".JPG" and ".jpg" stay separate.
        /// </summary>
        public List<string> SceneFileTypes =>
            DependentFiles.Select(item => item.Extension).Distinct().ToList();

        /// <summary>
        /// Narrows SceneFileTypes to the extensions MaxScript.OnCanImportBitmap accepts. The result
        /// is rebuilt as a new list on every read.
        /// </summary>
        public IEnumerable<string> ImageFileTypes
        {
            get
            {
                List<string> extensions = SceneFileTypes;
                return extensions.Where(ext => MaxScript.OnCanImportBitmap(ext, false)).ToList();
            }
        }

        /// <summary>
        /// Looks for an existing dependent by case-insensitive AssetFileName first. A match is
        /// returned unchanged, even when its resolved path or status differs from the arguments, so
        /// repeated calls add no duplicates.
        /// </summary>
        public AssetFileBase AddAsset(string asset, string resolved, int status)
        {
            AssetFileBase file =
                DependentFiles.FirstOrDefault(@file => @file.AssetFileName.Equals(asset, StringComparison.OrdinalIgnoreCase));
            if (file != null)
            {
                return file;
            }
            AssetFileBase tmpFile = new AssetFile(asset, resolved, (Status)status, this);
            AddAsset(tmpFile);
            return tmpFile;
        }

        /// <summary>
        /// Detaches the UI before dropping the entry from the collection: a MaxFile's TreeNode is
        /// removed and cleared, and any ParentItem is removed. When the entry is not in this file's
        /// DependentFiles, it returns false and touches nothing.
        /// </summary>
        public bool Remove(AssetFileBase assetFile)
        {
            if (DependentFiles.Contains(assetFile))
            {
                if (assetFile is MaxFile maxFile)
                {
                    maxFile.TreeNode?.Remove();
                    maxFile.TreeNode = null;
                }
                assetFile.ParentItem?.Remove();
                DependentFiles.Remove(assetFile);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike AddAsset(string, string, int), this adds a new nested MaxFile without checking
        /// for an existing entry with the same name. The int arguments are cast straight to Status
        /// and SceneType.
        /// </summary>
        public MaxFile AddxRef(string asset, string resolved, int status, int xrefType, bool isDisabled)
        {
            var file = new MaxFile(asset, resolved, (Status)status, (SceneType)xrefType, isDisabled, this);
            AddAsset(file);
            return file;
        }

        /// <summary>
        /// SceneType.xRefFile makes the private walk accept any child scene type, so this overload
        /// returns every direct MaxFile child.
        /// </summary>
        public MaxFile[] GetXrefs()
        {
            return GetXrefs(SceneType.xRefFile);
        }

        /// <summary>
        /// 取得XRefs檔案
        /// </summary>
        public MaxFile[] GetXrefs(int status)
        {
            // The int is cast to SceneType without any range check.
            return GetXrefs((SceneType)status);
        }

        /// <summary>
        /// 取得XRefs檔案
        /// </summary>
        /// <param name="type">XRefScene, Xref, PhotometricFile, CacheAnimFile</param>
        public MaxFile[] GetXrefs(SceneType type)
        {
            // The list is filled in the depth-first order of the tree walk.
            var files = new List<MaxFile>();
            GetXrefs(this, type, ref files);
            return files.ToArray();
        }

        private void AddAsset(AssetFileBase assetFile)
        {
            DependentFiles.Add(assetFile);
        }

        /// <summary>
        /// Walks the whole nested tree but collects only direct children of this file.
        /// SceneType.xRefFile acts as a wildcard that accepts any child scene type; non-MaxFile
        /// dependents arrive as null and stop the recursion.
        /// </summary>
        private void GetXrefs(MaxFile maxFile, SceneType type, ref List<MaxFile> files)
        {
            if (maxFile == null)
            {
                return;
            }
            if (maxFile.Parent == this)
            {
                if (type == SceneType.xRefFile || maxFile.SceneType == type)
                {
                    files.Add(maxFile);
                }
            }
            foreach (var f in maxFile.DependentFiles)
            {
                GetXrefs(f as MaxFile, type, ref files);
            }
        }
    }
}
