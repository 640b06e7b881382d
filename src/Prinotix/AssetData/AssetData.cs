/*
 * Describes the files a scene refers to, and builds a tree of scene files from them. AssetMetaData
 * holds a file's original and resolved paths and checks whether either exists on disk, unless a
 * status has been cached. AssetData wraps one metadata instance and keeps its own copy of the two
 * paths. MaxAssetData reads a scene file as a compound file and turns each asset record into a
 * child AssetData; entries ending in .max or .maxc become nested MaxAssetData children that point
 * back through Parent. It also fills MaxFileData with the file's summary counts. Nested children
 * are not read until their own GetAssetFiles is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.MaxBindings.Plugin;
using Prinotix.Manager.Assets;

namespace Prinotix.AssetData
{
    /// <summary>
    /// Assetのメタデータ
    /// </summary>
    public class AssetMetaData
    {
        /// <summary>
        /// アセットのメタデータ
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="type"></param>
        /// <param name="fileName"></param>
        /// <param name="isRenderOutput"></param>
        public AssetMetaData(Guid guid, string type, string fileName, bool isRenderOutput = false)
        {
            // Both paths start equal, so until UpdateFileName or a subclass changes
            // ResolvedFileName, FileStatus can only report Ok or Missing.
            Guid = guid;
            Type = type;
            FileName = fileName;
            ResolvedFileName = fileName;
            IsRenderOutput = isRenderOutput;
        }

        /// <summary>
        /// アセットのメタデータ
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="type"></param>
        /// <param name="fileName"></param>
        /// <param name="resolvedFileName"></param>
        /// <param name="isRenderOutput"></param>
        public AssetMetaData(Guid guid, string type, string fileName, string resolvedFileName, bool isRenderOutput = false)
        {
            // This constructor stores resolvedFileName as given, even when null or blank, unlike
            // AssetMetaData3. AssetData's first constructor passes it a path that it has already
            // filled in.
            Guid = guid;
            Type = type;
            FileName = fileName;
            ResolvedFileName = resolvedFileName;
            IsRenderOutput = isRenderOutput;
        }

        //見つかった後のファイル名を更新する
        public void UpdateFileName(string path)
        {
            // Both paths become the found path and the cached status is dropped. The next
            // FileStatus read checks the disk again and reports Ok if the file is there, never
            // Found, because the two paths are now equal.
            ResolvedFileName = path;
            FileName = path;
            _fileStatus = null;
        }

        /// <summary>
        /// ファイルのパス
        /// 
        /// </summary>
        public string FileName { get; private set; }


        /// <summary>
        /// 見つかったファイルのパス
        /// </summary>
        public string ResolvedFileName { get; protected set; }


        /// <summary>
        /// アセットを識別することができるGUID
        /// </summary>
        public Guid Guid { get; protected set; }

        /// <summary>
        /// アセットファイルの拡張子
        /// </summary>
        public string Type { get; protected set; }

        /// <summary>
        /// ネットワークレンダリング使用時、レンダリング出力したファイルとして使うフラグ
        /// </summary>
        public bool IsRenderOutput { get; set; }

        /// <summary>
        /// ファイルが存在するかどうか
        /// </summary>
        public Status FileStatus
        {
            // The checks run in this order and the result is not stored. A file at FileName gives
            // Ok even when ResolvedFileName differs, and Found comes back only when FileName is
            // absent but ResolvedFileName exists. Example: FileName old\a.png is missing and
            // ResolvedFileName maps\a.png is present, so the result is Found.
            get
            {
                //キャッシュがあったらそのまま返却。
                if (_fileStatus.HasValue)
                {
                    // A status stored through the setter, for example by AssetData.SetStatus, wins
                    // over the disk until UpdateFileName clears it.
                    return _fileStatus.Value;
                }

                if (FileEx.Exists(FileName))
                {
                    return Status.Ok;
                }

                if (FileEx.Exists(ResolvedFileName))
                {
                    return Status.Found;
                }

                return Status.Missing;
            }

            // Writes only the cache; from then on the getter returns this value without touching
            // the disk.
            protected internal set
            {
                //キャッシュに保持しておく
                _fileStatus = value;
            }
        }


        /// <summary>
        /// 文字列表現を返却します。
        /// </summary>
        /// <returns>固有の文字列表現</returns>
        public override string ToString()
        {
            return FileName + " Resolved:" + ResolvedFileName;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public virtual AssetMetaData Clone()
        {
            // The four-argument constructor resets ResolvedFileName to FileName, so the
            // initializer copies it back afterwards. The cached status is not carried over, so the
            // clone works its status out from disk.
            return new AssetMetaData(Guid, Type, FileName, IsRenderOutput)
            {
                ResolvedFileName = ResolvedFileName
            };
        }

        #region field

        /// <summary>
        /// Null means no status is cached, and FileStatus then checks the disk on every read.
        /// </summary>
        private Status? _fileStatus;

        #endregion
    }


    /// <summary>
    /// 3dsmaxのAssetのメタデータ
    /// </summary>
    public class AssetMetaData3 : AssetMetaData
    {
        /// <summary>
        /// アセットのメタデータ
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="type"></param>
        /// <param name="fileName"></param>
        /// <param name="isRenderOutput"></param>
        public AssetMetaData3(Guid guid, string type, string fileName, bool isRenderOutput = false)
            : base(guid, type, fileName, isRenderOutput)
        {
        }

        /// <summary>
        /// アセットのメタデータ
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="type"></param>
        /// <param name="fileName"></param>
        /// <param name="resolvedFileName"></param>
        /// <param name="isRenderOutput"></param>
        public AssetMetaData3(Guid guid, string type, string fileName, string resolvedFileName, bool isRenderOutput = false)
            : this(guid, type, fileName, isRenderOutput)
        {
            // A null or blank resolved path is ignored, which leaves ResolvedFileName equal to
            // fileName as set by the base constructor. Example: (guid, type, a.max, "") gives
            // ResolvedFileName a.max.
            if (!string.IsNullOrWhiteSpace(resolvedFileName))
            {
                ResolvedFileName = resolvedFileName;
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public override AssetMetaData Clone()
        {
            // Goes through the five-argument constructor, so a blank ResolvedFileName falls back
            // to FileName in the copy; the cached status is not copied.
            return new AssetMetaData3(Guid, Type, FileName, ResolvedFileName, IsRenderOutput);
        }
    }


    /// <summary>
    /// データ
    /// </summary>
    public class AssetData
    {
        /// <summary>
        /// 見つかったファイルのパス
        /// </summary>
        public string FoundFileName { get; set; } = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="resolvedFileName"></param>
        /// <param name="type"></param>
        public AssetData(string fileName, string resolvedFileName, string type = "")
        {
            // A blank resolved path falls back to fileName, so ResolvedFileName is blank only when
            // fileName is.
            FileName = fileName;
            if (!string.IsNullOrWhiteSpace(resolvedFileName))
            {
                ResolvedFileName = resolvedFileName;
            }
            else
            {
                ResolvedFileName = fileName;
            }

            // The new metadata carries Guid.Empty and the resolved path chosen above, so its
            // FileStatus can report Found when only the resolved path exists.
            this.MetaData = new AssetMetaData(System.Guid.Empty, type, FileName, this.ResolvedFileName);
        }

        public AssetData(AssetMetaData asset)
        {
            // The given metadata instance is kept rather than copied, so UpdateFileName and
            // SetStatus here also change the caller's object. A blank resolved path falls back to
            // FileName only in this wrapper, not in the metadata.
            FileName = asset.FileName;
            if (!string.IsNullOrWhiteSpace(asset.ResolvedFileName))
            {
                ResolvedFileName = asset.ResolvedFileName;
            }
            else
            {
                ResolvedFileName = asset.FileName;
            }
            this.MetaData = asset;
        }


        /// <summary>
        /// メタデータ
        /// </summary>
        public AssetMetaData MetaData { get; private set; }

        /// <summary>
        /// Max 上に設定されているファイルの文字列
        /// </summary>
        public string FileName { get; protected set; }

        /// <summary>
        /// 見つかったファイルの文字列
        /// </summary>
        public string ResolvedFileName { get; protected set; }

        /// <summary>
        /// アセットファイル情報をアップデート
        /// </summary>
        /// <param name="path"></param>
        public void UpdateFileName(string path)
        {
            // Only ResolvedFileName changes here, while the metadata changes both of its paths.
            // Afterwards FileName keeps the original path, but MetaData.FileName equals path.
            this.ResolvedFileName = path;
            this.MetaData.UpdateFileName(path);
        }

        /// <summary>
        /// Status を更新する。
        /// </summary>
        /// <param name="status"></param>
        public void SetStatus(Status status)
        {
            // Stores the status in the metadata's cache, so MetaData.FileStatus returns it without
            // a disk check until the next UpdateFileName.
            MetaData.FileStatus = status;
        }

        /// <summary>
        /// 文字列としての詳細情報を返します。
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return FileName + " Resolved:" + ResolvedFileName;
        }
    }


    /// <summary>
    /// MaxFileのデータ
    /// </summary>
    public class MaxFileData
    {
        /// <summary>
        /// MAXのバージョン
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// 何のMaxFileのバージョンかどうか
        /// </summary>
        public int SavedAsVersion { get; set; }

        /// <summary>
        /// maxファイル説明
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Maxのレンダラ(.max)
        /// </summary>
        public string Renderer { get; set; } = string.Empty;

        /// <summary>
        /// RendererShot
        /// </summary>
        public string RendererShort => Prinotix.MaxBindings.Plugin.Renderer.GetRendererShort(Renderer);

        /// <summary>
        /// 出力ファイルの一覧
        /// </summary>
        public List<string> RenderOutputFiles { get; private set; } = new List<string>();

        /// <summary>
        /// Max のオブジェクト数(.max)
        /// </summary>
        public int Objects { get; set; }

        /// <summary>
        /// Max の Shape 数(.max)
        /// </summary>
        public int Shapes { get; internal set; }

        /// <summary>
        /// Max の ポリゴン数(.max)
        /// </summary>
        public long Faces { get; set; }

        /// <summary>
        /// Max の 頂点数(.max)
        /// </summary>
        public long Vertices { get; set; }

        /// <summary>
        /// Max のライト数(.max)
        /// </summary>
        public int Lights { get; set; }

        /// <summary>
        /// Max のカメラ数(.max)
        /// </summary>
        public int Cameras { get; set; }


        /// <summary>
        /// Shape を含む数を返却できる。
        /// </summary>
        /// <param name="includeShapes"></param>
        /// <returns></returns>
        public int GetNumObjects(bool includeShapes)
        {
            // Example: Objects 10 and Shapes 4 give 10 without shapes and 14 with them.
            if (!includeShapes) return Objects;
            return Objects + Shapes;
        }
    }


    /// <summary>
    /// MaxFileのデータ
    /// </summary>
    public class MaxAssetData : AssetData
    {
        /// <summary>
        /// MAXファイルのデータ
        /// </summary>
        /// <param name="filePath"></param>
        public MaxAssetData(string filePath) : this(filePath, filePath, null)
        {
        }

        /// <summary>
        /// MAXファイルのデータ
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="resolvedFileName"></param>
        /// <param name="parent"></param>
        public MaxAssetData(string filePath, string resolvedFileName, MaxAssetData parent = null)
            : base(filePath, resolvedFileName, "")
        {
            // Children start empty and FileData holds zeros until GetAssetFiles reads the file. A
            // null parent marks a top-level scene.
            FileData = new MaxFileData();
            Parent = parent;
            AssetFiles = new List<AssetData>();
        }

        /// <summary>
        /// MAXファイルのデータ
        /// </summary>
        /// <param name="asset"></param>
        /// <param name="parent"></param>
        private MaxAssetData(AssetMetaData asset, MaxAssetData parent = null)
            : base(asset)
        {
            // Used by SetAssetFiles when it wraps an xref record, so the child shares the record's
            // metadata and points at the scene that referenced it.
            FileData = new MaxFileData();
            Parent = parent;
            AssetFiles = new List<AssetData>();
        }

        /// <summary>
        /// MAXファイルのデータ
        /// </summary>
        public MaxFileData FileData { get; private set; }

        /// <summary>
        /// Max3以降のファイルかどうか判定する。
        /// </summary>
        public virtual bool IsMetaDataSupport
        {
            get { return MaxStreamData.IsMetadataSupport(ResolvedFileName); }
        }

        /// <summary>
        /// XREFとしてリンクされたアセットかどうか（トラバースされたかどうか）
        /// </summary>
        public bool IsXref
        {
            // A top-level scene has no parent, so only children made from .max or .maxc records,
            // or scenes given a parent through UpdateParent, count as xrefs.
            get { return Parent != null; }
        }

        /// <summary>
        /// 最上位の親を返却する。
        /// </summary>
        /// <returns></returns>
        public MaxAssetData GetTopParent()
        {
            // Follows Parent links up to the scene that has none; a scene without a parent returns
            // itself.
            var p = this;
            while (p.Parent != null)
            {
                p = p.Parent;
            }
            return p;
        }

        /// <summary>
        /// XREFが含まれているかどうか
        /// </summary>
        public bool HasXref
        {
            get
            {
                // The file is read only on the first access. The flag is set even when the file is
                // missing, so later reads never retry.
                if (!_hasAssets.HasValue)
                {
                    GetAssetFiles();
                    _hasAssets = AssetFiles.Count > 0;
                }
                // Each read scans AssetFiles again, so lists replaced through SetAssetFiles are
                // taken into account. The answer depends on names ending in .max or .maxc, not on
                // whether the children were built as MaxAssetData.
                return AssetFiles.Any(asset => IsXrefExtension(asset.FileName));
            }
        }

        /// <summary>
        /// 親MAXファイルのデータ
        /// </summary>
        public MaxAssetData Parent { get; private set; }

        /// <summary>
        /// ファイルが存在するかどうか
        /// </summary>
        public bool IsExist => File.Exists(ResolvedFileName);

        /// <summary>
        /// MAXファイルが持つアセットファイル情報
        /// </summary>
        public List<AssetData> AssetFiles { get; private set; }

        /// <summary>
        /// アセットメタ情報の一覧を返却する。
        /// </summary>
        /// <returns></returns>
        public List<AssetMetaData> GetAssetMeta()
        {
            // Returns the metadata instances themselves, not copies, so changes made through them
            // show up in the matching AssetData.
            return AssetFiles.Select(asset => asset.MetaData).ToList();
        }

        /// <summary>
        /// アセットファイルを取得
        /// </summary>
        public virtual void GetAssetFiles()
        {
            // ファイルが存在しない場合はスルー
            if (!IsExist)
            {
                // A missing file leaves AssetFiles and FileData as they were.
                return;
            }

            // The read uses ResolvedFileName, the same path the existence check used. If
            // MaxStreamData returns no compound file, nothing is changed. The using block disposes
            // the compound file after the records and summary have been read.
            using (var compoundFile = MaxStreamData.GetCompoundFile(this.ResolvedFileName, OpenMcdf.CFSUpdateMode.ReadOnly))
            {
                if (compoundFile != null)
                {
                    this.AssetFiles.Clear();
                    var metaDatas = MaxStreamData.GetAssetMetadata(compoundFile);
                    // Records are wrapped into children before the summary counts are copied into
                    // FileData. Existing children are replaced, not merged.
                    this.SetAssetFiles(metaDatas);

                    MaxStreamData.GetSummaryInformation(this.FileData, compoundFile);
                }
            }
        }

        /// <summary>
        /// 親ファイルを変更する。
        /// </summary>
        /// <param name="parent"></param>
        public void UpdateParent(MaxAssetData parent)
        {
            // Only the link changes. IsXref and GetTopParent follow it, and this scene's children
            // keep pointing at this scene.
            this.Parent = parent;
        }

        /// <summary>
        /// アセットデータを代入する。
        /// </summary>
        /// <param name="assets"></param>
        public void SetAssetFiles(IEnumerable<AssetData> assets)
        {
            // Passing this scene's own list would clear it before AddRange reads it and leave it
            // empty, so that call is skipped. Otherwise items are copied by reference, and both
            // lists share the same AssetData objects.
            if (Equals(assets, this.AssetFiles)) return;
            this.AssetFiles.Clear();
            this.AssetFiles.AddRange(assets);
        }

        /// <summary>
        /// アセットメタデータからアセットデータを代入する。
        /// </summary>
        /// <param name="assets"></param>
        void SetAssetFiles(IEnumerable<AssetMetaData> assets)
        {
            // Each record becomes one child, in order. Names ending in .max or .maxc become
            // MaxAssetData with this scene as parent, and the others become plain AssetData. Every
            // child shares its record instance, and nested scenes are not read here.
            this.AssetFiles.Clear();
            foreach (var asset in assets)
            {
                AssetData data;
                if (IsXrefExtension(asset.FileName))
                {
                    data = new MaxAssetData(asset, this);
                }
                else
                {
                    data = new AssetData(asset);
                }
                this.AssetFiles.Add(data);
            }
        }


        /// <summary>
        /// 文字列としての詳細情報を返します。
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For a top-level scene the Parent part prints blank.
            string msg = string.Format("{0} [Parent:{1}] Version:{2} Renderer:{3} Objects:{4}", FileName, Parent?.FileName, FileData.Version, FileData.Renderer, FileData.Objects);
            msg += string.Format(" Shapes:{0} Faces:{1} Vertices:{2} Lights:{3} Cameras:{4}",FileData.Shapes, FileData.Faces, FileData.Vertices, FileData.Lights, FileData.Cameras);
            return msg;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public virtual MaxAssetData Clone()
        {
            // The copy shares the child objects, whose Parent still points at this scene. It
            // starts with a new MaxFileData, so counts read by GetAssetFiles are not carried over.
            // Its metadata is new, with Guid.Empty and an empty Type.
            var data = new MaxAssetData(FileName, ResolvedFileName, Parent);
            data.SetAssetFiles(AssetFiles);
            return data;
        }

        /// <summary>
        /// Xref受け入れ拡張子かどうかを判定する。
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool IsXrefExtension(string file)
        {
            // Only the two endings .max and .maxc are checked, through EndsIgnoreCase. Any other
            // name, such as a texture, becomes a plain asset.
            return file.EndsIgnoreCase(".max") || file.EndsIgnoreCase(".maxc");
        }

        #region field

        /// <summary>
        /// Null until HasXref triggers the first read. After that only its null state is checked,
        /// never its value.
        /// </summary>
        private bool? _hasAssets;

        #endregion
    }
}
