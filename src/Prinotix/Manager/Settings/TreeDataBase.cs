/*
 * Connects the asset manager's tree and list views to the database service. It turns tree nodes
 * into directory rows and rows back into nodes, finds files and materials under chosen parents,
 * and keeps gallery links, category links and material rows in step with the views. It also stores
 * rendered material previews as JPEG blobs. Most writes go through DbService or raw SQL on its
 * DbConnector, then call DbListener.ResetTime. Preview writes and preview deletions share one
 * static lock and a set of epoch counters, so a preview captured before a deletion is dropped
 * rather than written back. Rename work can be chained on a single task queue that later renames
 * wait for.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.IO;
using Prinotix.IO.Shell;
using Prinotix.Manager.Assets;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Localization;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Prinotix.Thumbnail;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Helpers;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using VelroRen.Core;
using TimeUtils = Prinotix.TimeUtils;
using NameMapping = Prinotix.IO.Shell.NameMapping;
using Tables = VelroRen.Core.Types.Tables;


namespace Prinotix.Manager.Settings
{
    public sealed partial class TreeDataBase
    {
        /// <summary>
        /// Static, so every TreeDataBase instance shares it. WriteMaterialImage holds it across the
        /// stamp check and the row check-then-write. The preview deletions hold it while they raise
        /// epochs and delete, so a write and a deletion never interleave.
        /// </summary>
        private static readonly object MaterialImageWriteLock = new();
        /// <summary>
        /// Per-material invalidation counters keyed by the CustAttrib value. A key that was never
        /// invalidated reads as 0 through GetMaterialPreviewEpoch. InvalidatePreviewEpoch raises a
        /// key by one on each deletion.
        /// </summary>
        private static readonly ConcurrentDictionary<long, long> _materialPreviewEpochs = new();
        /// <summary>
        /// Global invalidation counter, raised only when a library deletion cannot list its
        /// materials. It is read with Interlocked.Read, so the 64-bit value is never seen torn.
        /// </summary>
        private static long _globalPreviewEpoch;

        /// <summary>
        /// Epoch values captured at one moment, which IsPreviewStampCurrent compares later.
        /// Example: a stamp is taken with Global 0 and Material 0, then DeleteMaterialPreview for
        /// that CustAttrib raises the material epoch to 1; the stamp no longer matches, and a write
        /// carrying it is dropped.
        /// </summary>
        public struct MaterialPreviewStamp
        {
            internal MaterialPreviewStamp(long custAttrib, long global, long material)
            {
                CustAttrib = custAttrib;
                Global = global;
                Material = material;
            }

            public long CustAttrib { get; }

            /// <summary>
            /// Compared only by IsPreviewStampCurrent. A single increment of the global counter
            /// makes every outstanding stamp stale at once.
            /// </summary>
            internal long Global { get; }

            internal long Material { get; }
        }

        /// <summary>
        /// A full-size render deferred off the UI thread: the cache file is read and its
        /// preview extracted only when the image is resolved.
        /// </summary>
        internal sealed class RenderedPreviewFileRequest
        {
            /// <summary>
            /// Path of the cache file whose decoded image is the candidate preview.
            /// </summary>
            private readonly string _cacheFile;
            /// <summary>
            /// Minimum width the file's image must reach to count as a full-size render.
            /// </summary>
            private readonly int _renderedSize;
            /// <summary>
            /// When false, any width is accepted, because there is no minimum render size to
            /// enforce.
            /// </summary>
            private readonly bool _renderingEnabled;

            internal RenderedPreviewFileRequest(string cacheFile, int renderedSize, bool renderingEnabled)
            {
                _cacheFile = cacheFile;
                _renderedSize = renderedSize;
                _renderingEnabled = renderingEnabled;
            }

            /// <summary>
            /// The extracted preview, or null when the file is unreadable or not a full-size render.
            /// </summary>
            internal Bitmap Load()
            {
                try
                {
                    // A missing file yields null without an exception, so callers treat it like an
                    // unusable file.
                    if (!File.Exists(_cacheFile))
                        return null;

                    // The bytes are read in one call, so the file handle is released before
                    // decoding, and decoding then runs from memory.
                    var bytes = File.ReadAllBytes(_cacheFile);
                    using var stream = new MemoryStream(bytes);
                    using var rendered = Image.FromStream(stream);
                    // An image detected as upscaled is rejected, so only a real render can be
                    // returned as the full-size preview.
                    if (MaterialPreviewUpscaleHook.IsUpscaledImage(rendered))
                        return null;
                    // Example with a rendered size of 512: a 512-wide file is copied and returned.
                    // A 256-wide file returns null while rendering is enabled, but is returned
                    // when it is disabled. The copy is needed because the decoded image depends on
                    // the memory stream, which the using statements dispose.
                    return rendered.Width >= _renderedSize || !_renderingEnabled
                        ? new Bitmap(rendered)
                        : null;
                }
                catch (Exception e)
                {
                    // Any failure, including a corrupt or locked file, is logged at trace level
                    // and reported as null instead of thrown.
                    Logging.Instance.TraceDebug($"{Logging.GetCurrentMethod()} {e}");
                    return null;
                }
            }
        }

        /// <summary>
        /// Holds what is needed to persist one material preview later: an already copied bitmap or
        /// a deferred file read, the item's original JPEG bytes, and the epoch stamp taken at
        /// creation. The owner disposes it to release the bitmap.
        /// </summary>
        public sealed class MaterialPreviewSnapshot : IDisposable
        {
            /// <summary>
            /// Cleared after the first resolve, so the cache file is read at most once.
            /// </summary>
            private RenderedPreviewFileRequest _fileRequest;

            private MaterialPreviewSnapshot(int custAttrib, Bitmap image,
                RenderedPreviewFileRequest fileRequest, byte[] originalJpeg)
            {
                CustAttrib = custAttrib;
                Image = image;
                _fileRequest = fileRequest;
                OriginalJpeg = originalJpeg;
                // Because the stamp is taken here, any preview deletion for this material after
                // creation makes the later write through UpdateMaterialPreviews fail its stamp
                // check.
                Stamp = CapturePreviewStamp(custAttrib);
            }

            public int CustAttrib { get; }

            public MaterialPreviewStamp Stamp { get; }

            /// <summary>
            /// Normally null while a deferred full-size render still awaits its file read.
            /// </summary>
            public Bitmap Image { get; private set; }

            /// <summary>
            /// Loads a deferred full-size render from its cache file exactly once per snapshot,
            /// so a snapshot that is stored and re-encoded never decodes the file twice.
            /// </summary>
            public Bitmap ResolveImage()
            {
                // The request is cleared even when Load returns null. A failed read is therefore
                // not retried, and Image stays null for the rest of the snapshot's life.
                if (Image == null && _fileRequest != null)
                {
                    Image = _fileRequest.Load();
                    _fileRequest = null;
                }
                return Image;
            }

            public byte[] OriginalJpeg { get; }

            public static MaterialPreviewSnapshot TryCreate(MaterialListItem item)
            {
                // A null item gives a null image here, so this test also covers a null item before
                // MaterialInfo is touched.
                var image = item?.Thumbnail;
                if (image == null || item.MaterialInfo == null)
                    return null;

                // Only stored materials (DbIndex of 1 or more) with a nonzero CustAttrib qualify,
                // because the later write finds the material data row from the CustAttrib.
                if (item.DbIndex < 1
                    || item.MaterialInfo.CustAttrib == 0)
                    return null;

                // A preview already persisted by AddMaterialImage is not snapshotted again.
                if (item.PreviewPersisted)
                    return null;

                // Skips timed-out thumbnails, and thumbnails that fail the Updating or Rendered
                // flag test as HasThumbFlag evaluates it. AddMaterials gates preview storage with
                // the same two tests.
                if (EnumHelpers.HasThumbFlag(item.HasThumbnail, ThumbFlag.TimedOut)
                    || !EnumHelpers.HasThumbFlag(item.HasThumbnail, ThumbFlag.Updating | ThumbFlag.Rendered))
                    return null;

                // Yields either an immediate bitmap copy or, for a full-size render whose
                // thumbnail is smaller, a file request to run later. Both null means there is
                // nothing worth storing.
                Bitmap snapshot = GetFullRenderedThumbnail(item, out var fileRequest);

                if (snapshot == null && fileRequest == null)
                    return null;

                // The item's original preview JPEG travels with the snapshot.
                return new MaterialPreviewSnapshot(item.MaterialInfo.CustAttrib, snapshot, fileRequest,
                    item.OriginalPreviewJpeg);
            }

            /// <summary>
            /// Releases only the bitmap, and sets Image to null so the property no longer exposes a
            /// disposed image.
            /// </summary>
            public void Dispose()
            {
                Image?.Dispose();
                Image = null;
            }
        }

        /// <summary>
        /// Tells RecurseFill to leave out categories of the listed types that have neither files
        /// nor child nodes. The default value has Enable false and Types null; RecurseFill tests
        /// Enable first, so Types is never read in that case.
        /// </summary>
        public struct SkipNodes
        {
            public SkipNodes(bool skip)
            {
                Enable = skip;
                // The constructor always lists AiFavorites alone and sets Level to
                // SEARCH_ALL_SUBFOLDERS. RecurseFill treats that level as every level below the
                // top.
                Types = new[] { DirectoryType.AiFavorites };
                Level = SEARCH_ALL_SUBFOLDERS;
            }

            public bool Enable { get; set; }

            public DirectoryType[] Types { get; set; }

            public int Level { get; set; }
        }

        /// <summary>
        /// Sentinel level. Subtracting one on each recursion step never brings it to 0, so walks
        /// using it go to full depth.
        /// </summary>
        private const int SEARCH_ALL_SUBFOLDERS = -1;
        /// <summary>
        /// Quality value that EncodeJpeg passes to the GDI+ JPEG encoder, on its 0 to 100 scale.
        /// </summary>
        private const long JPEG_QUALITY = 98L;
        /// <summary>
        /// Upper bound on the values placed in one IN list or parameter set. GetDataBaseAssets,
        /// CopyGalleryLinks and DeleteMaterialPreviews over CustAttrib values all batch by it.
        /// </summary>
        private const int BatchSize = 500;

        public static MaterialPreviewStamp CapturePreviewStamp(long custAttrib)
        {
            // Reads both counters now. A stamp stays current only while neither counter has moved
            // since.
            return new MaterialPreviewStamp(custAttrib, Interlocked.Read(ref _globalPreviewEpoch),
                GetMaterialPreviewEpoch(custAttrib));
        }

        public static bool IsPreviewStampCurrent(MaterialPreviewStamp stamp)
        {
            // Both counters must be unchanged, so either a per-material or a global invalidation
            // makes the stamp stale.
            return stamp.Global == Interlocked.Read(ref _globalPreviewEpoch)
                   && stamp.Material == GetMaterialPreviewEpoch(stamp.CustAttrib);
        }

        private static long GetMaterialPreviewEpoch(long custAttrib)
        {
            // An absent key reads as 0. That is also the value before the first invalidation,
            // since AddOrUpdate stores 1 on the first bump.
            return _materialPreviewEpochs.TryGetValue(custAttrib, out var epoch) ? epoch : 0L;
        }

        public TreeDataBase(DbService dbService)
        {
            DbService = dbService;
        }

        internal DbService DbService { get; set; }

        private readonly object _fileOperationsLock = new();

        /// <summary>
        /// Starts as a completed task, so the first queued operation runs immediately. Each
        /// EnqueueFileOperation call replaces it with a continuation of itself.
        /// </summary>
        private Task _fileOperationsTail = Task.CompletedTask;

        public DbService GetDbService()
        {
            return DbService;
        }

        public SQLType SQLType
        {
            get
            {
                // Decided by the runtime type of the service; any other service type reports
                // Unknown.
                if (DbService is SQLiteService)
                    return SQLType.SQLite;
                if (DbService is MySqlService)
                    return SQLType.MySQL;
                return SQLType.Unknown;
            }
        }

        public DataBaseListener DbListener { get; internal set; }

        public bool ReadOnly
        {
            get
            {
                // Passes through to the connector, so setting it here affects every user of that
                // connector. CopyGalleryLinks returns early while it is true.
                return DbService.DbConnector.ReadOnly;
            }
            set
            {
                DbService.DbConnector.ReadOnly = value;
            }
        }

        public bool IsDatabaseAvalible
        {
            get
            {
                return DbService.IsDatabaseAvalible;
            }
        }

        public IEnumerable<string> GetItemsByCategory(FolderBase node, int level = 0, bool excludeHidden = true, int maxItems = 0)
        {
            return GetItemsByCategoryWithId(node, level, excludeHidden, maxItems).Select(x => x.Path);
        }

        public IEnumerable<(long Id, string Path)> GetItemsByCategoryWithId(FolderBase node, int level = 0, bool excludeHidden = true, int maxItems = 0)
        {
            // Only Favorites nodes can hold items. Any other node yields an empty list without a
            // query.
            if (node is not Favorites)
                return new List<(long Id, string Path)>();

            var nodesIds = new List<long>();
            // Level 0 searches just this node. Any other level gathers the node and its
            // descendants with a positive DbIndex down that many levels; SEARCH_ALL_SUBFOLDERS
            // goes all the way down.
            if (level != 0)
            {
                GetSubNodes(node, level, nodesIds);
            }
            else
            {
                nodesIds.Add(node.DbIndex);
            }

            return DbService.GetItemsByCategoriesWithId(nodesIds, null, excludeHidden, maxItems);
        }

        public long? AddFile(string path, long? parentId = null, int nodeIndex = 0)
        {
            // Blank paths are rejected before any database call and reported as null.
            if (string.IsNullOrWhiteSpace(path))
                return null;

            var fileId = DbService.AddFile(path, parentId, nodeIndex);
            // Like the other writes in this class, this resets the listener's timer after the
            // change.
            DbListener?.ResetTime();
            return fileId;
        }

        public bool AddItemData<T>(long? itemId, Tables table, Column column, T data)
        {
            // No id means nothing to write, so false is returned without a database call.
            if (!itemId.HasValue)
                return false;
            var result = DbService.AddItemData(itemId, table, column, data);
            DbListener?.ResetTime();
            return result;
        }

        public T GetItemData<T>(long? itemId, Tables table, Column column)
        {
            // No id returns default(T): null for a reference type, 0 for a number.
            if (!itemId.HasValue)
                return default;
            T value = DbService.GetItemData<T>(itemId, table, column);
            return value;
        }

        public List<string> FindFiles(IEnumerable<ShellTreeNode> parentNodes, int level, DbService.SearchSettings settings, long start = 0, int limit = 0, bool excludeHidden = true)
        {
            // Fills the parent directories and ids from the nodes only when the caller left both
            // empty.
            PrepareSearchParents(parentNodes, level, settings);

            var files = new List<string>();
            // A representative search is never split and always runs as one query.
            var repSearch = settings.SearchFlags.HasFlag(VelroRen.Core.Services.SearchFlags.UseRepSearch);
            // Splits when directories plus ids exceed 150. If either array is null, the lifted sum
            // is null and the comparison is false, so a split needs both arrays. Example: 120
            // directories and 40 ids give 160, which splits; 100 and 40 do not.
            var splitSearch = !repSearch && settings.Parent.Directories?.Length + settings.Parent.IDs?.Length > 150;
            // With more than 50 directories, they are first collapsed to shared parent folders by
            // GetParentDirectories, and the results are later filtered back to the original
            // folders.
            var groupDirectories = settings.Parent.Directories?.Length > 50;
            if (splitSearch)
            {
                // Chunks of 75 keep each query's parameter list bounded.
                var directoryChunks = groupDirectories
                    ? GetParentDirectories().Chunk(75)
                    : settings.Parent.Directories.Chunk(75);
                // IDs is not null here, because a split needs both arrays, as traced above.
                var idChunks = settings.Parent.IDs.Chunk(75);
                // Chunks run on a clone, so the per-chunk parents assigned below do not overwrite
                // the caller's lists.
                var chunkSettings = (DbService.SearchSettings)settings.Clone();

                foreach (var dirData in directoryChunks)
                {
                    chunkSettings.Parent.Directories = dirData.ToArray();
                    if (chunkSettings.Parent.Directories.Length == 0)
                        continue;

                    // Directory chunks run with no ids and id chunks run with no directories, so
                    // each query is bounded by one kind of parent.
                    chunkSettings.Parent.IDs = Array.Empty<long>();

                    // start and limit apply to each chunk separately. With a limit, the merged
                    // list can exceed it before duplicates are removed.
                    var actionFiles = DbService.FindFilesInSubFoldersCTE(chunkSettings, start, limit, excludeHidden);
                    if (groupDirectories)
                    {
                        // The set holds the original directories, not the collapsed parents, so
                        // files the collapsed query pulled from sibling folders are dropped.
                        // Example: C:\A\x, C:\A\y and C:\A\z collapse to C:\A\; a file in C:\A\w\
                        // matches none of the three and is removed.
                        var directorySet = new HashSet<string>(settings.Parent.Directories, StringComparer.OrdinalIgnoreCase);
                        actionFiles.RemoveAll(file =>
                        {
                            // A separator is appended to the file's folder, so the prefix test
                            // compares whole folder names against directories that end with a
                            // separator.
                            var fileDir = Path.GetDirectoryName(file) + Path.DirectorySeparatorChar;
                            return directorySet.All(dir =>
                                !fileDir.StartsWith(dir, StringComparison.OrdinalIgnoreCase));
                        });
                    }

                    files.AddRange(actionFiles);
                }

                foreach (var idData in idChunks)
                {
                    chunkSettings.Parent.IDs = idData.ToArray();
                    if (chunkSettings.Parent.IDs.Length == 0)
                        continue;
                    chunkSettings.Parent.Directories = Array.Empty<string>();
                    var actionFiles = DbService.FindFilesInSubFoldersCTE(chunkSettings, start, limit, excludeHidden);
                    files.AddRange(actionFiles);
                }

                // Chunks and collapsed parents can return the same file more than once, so
                // duplicates are removed ignoring case.
                files = files.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }
            else
            {
                files = DbService.FindFilesInSubFoldersCTE(settings, start, limit, excludeHidden);
            }

            return files;

            // Collapses directories. Any parent holding more than two of them replaces them, and a
            // directory lying inside another kept entry is dropped. Example: C:\A\x, C:\A\y,
            // C:\A\z and C:\B\q give C:\A\ and C:\B\q\.
            List<string> GetParentDirectories()
            {
                // Builds full paths without trailing separators, so GetDirectoryName returns the
                // real parent rather than the folder itself.
                var directories = settings.Parent.Directories.Select(dir => Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar)).ToList();
                var parentGroups = directories.Select(dir => new { OriginalPath = dir, ParentPath = Path.GetDirectoryName(dir) }).GroupBy(id => id.ParentPath, StringComparer.OrdinalIgnoreCase).ToList();
                var resultDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var group in parentGroups)
                {
                    // Three or more siblings are replaced by their parent; one or two are kept as
                    // they are. Path.Combine with an empty second part returns the first part
                    // unchanged.
                    if (group.Count() > 2)
                        resultDirectories.Add(Path.Combine(group.Key, ""));
                    else
                        resultDirectories.UnionWith(group.Select(entry => Path.Combine(entry.OriginalPath, "")));
                }

                // Removes entries nested under another entry, then gives each result a trailing
                // separator.
                var filteredDirectories = resultDirectories.Where(dir => !resultDirectories.Any(otherDir => dir != otherDir && dir.StartsWith(otherDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))).Select(dir => Path.GetFullPath(dir + Path.DirectorySeparatorChar)).ToList();
                return filteredDirectories;
            }
        }

        public void PrepareSearchParents(IEnumerable<ShellTreeNode> parentNodes, int level, DbService.SearchSettings settings)
        {
            // A parent that reports IsEmpty is reset to default before the emptiness test.
            if (settings.Parent.IsEmpty)
                settings.Parent = default;
            var fillParents = (settings.Parent.Directories == null || settings.Parent.Directories.Length == 0)
                              && (settings.Parent.IDs == null || settings.Parent.IDs.Length == 0);
            // Directories or ids supplied by the caller are kept untouched, and the node walk is
            // skipped.
            if (!fillParents)
                return;

            var parentDirs = new List<string>();
            var parentIds = new List<long>();
            FillSearchSettingsDirectories(parentNodes, level, parentDirs, parentIds);
            settings.Parent.Directories = parentDirs.ToArray();
            settings.Parent.IDs = parentIds.ToArray();
            var dirTypes = new List<DirectoryType>();
            // Records one entry per distinct node type; AddUnique skips repeats.
            foreach (var parentNode in parentNodes)
            {
                var dirType = GetNodeType(parentNode);
                dirTypes.AddUnique(dirType);
            }

            settings.Parent.DirectoryTypes = dirTypes.ToArray();
        }

        public DataTable FindMaterials(IEnumerable<ShellTreeNode> parentNodes, int level, DbService.SearchSettings settings, string renderer)
        {
            // Unlike PrepareSearchParents, this always discards any parent set by the caller and
            // rebuilds it from the nodes.
            settings.Parent = default;
            var parentDirs = new List<string>();
            var parentIds = new List<long>();
            FillSearchSettingsDirectories(parentNodes, level, parentDirs, parentIds);
            // Material search needs at least one library or catalog id. Only shell-less Catalog
            // nodes and MaterialLibrary nodes with a positive DbIndex contribute ids, so none
            // means null is returned without a query.
            if (parentIds.Count == 0)
                return null;
            settings.Parent.Directories = parentDirs.ToArray();
            settings.Parent.IDs = parentIds.ToArray();
            var dirTypes = new List<DirectoryType>();
            foreach (var parentNode in parentNodes)
            {
                var dirType = GetNodeType(parentNode);
                dirTypes.AddUnique(dirType);
            }

            settings.Parent.DirectoryTypes = dirTypes.ToArray();
            var files = DbService.FindMaterials(settings, renderer);
            return files;
        }

        /// <summary>
        /// Turns rows of the GetMaterials result into list items. Each row's library node comes
        /// from the given node, from nodes resolved for earlier rows, from a search of the material
        /// trees, or from a newly created detached node. parentNodesNum reports how many libraries
        /// were resolved that way.
        /// </summary>
        public static List<MaterialListItem> GetMaterialsFromDataBase(DataTable dTable,
            IEnumerable<ShellTreeNode> materialNodes,
            out int parentNodesNum,
            FolderBase matNode = null)
        {
            var materials = new List<MaterialListItem>();
            parentNodesNum = 0;
            // A null table is logged and gives an empty list with a count of 0.
            if (dTable == null)
            {
                Logging.Instance.Error(new NullReferenceException(nameof(dTable)));
                return materials;
            }

            var mNode = matNode as MaterialLibrary;
            var matLibraries = new List<MaterialLibrary>();
            foreach (DataRow localRow in dTable.Rows)
            {
                var localName = localRow.Field<string>(Column.Class) ?? string.Empty;
                // Starting values for the Material constructor. The renderer and CustAttrib are
                // replaced below when the row has values for them.
                var localRenderer = 2;
                var localSlotindex = 0;
                var localCustAttrib = 0;
                // The Data row's ListIndex is passed as the second slot index of the material.
                var localSlotindex1 = (int)(localRow.Field<long?>(Column.ListIndex) ?? 0);
                var localMaterial = new Assets.Properties.Material(localRenderer, localName, localSlotindex, localSlotindex1, localCustAttrib);
                var localRenderer1 = localRow.Field<long?>(Column.Renderer);
                if (localRenderer1.HasValue)
                    localMaterial.Renderer = (RenderFlags)(int)localRenderer1.Value;
                // The HashData column holds the CustAttrib value, narrowed to int. AddMaterials
                // writes it there.
                var localAnimhandle = localRow.Field<long?>(Column.HashData);
                if (localAnimhandle.HasValue)
                    localMaterial.CustAttrib = (int)localAnimhandle.Value;

                var localText = localRow.Field<string>(Column.FullName) ?? string.Empty;
                var localLocalizedname = localRow.Field<string>(Column.Name) ?? string.Empty;
                // When a library node is given, every row uses it and matLibraries stays empty, so
                // parentNodesNum is 0.
                var localMatLibraryNode = mNode;
                if (localMatLibraryNode == null)
                {
                    // Reads the matlibNode-prefixed id alias that GetMaterials puts in its SELECT;
                    // a missing value becomes 0.
                    var parentDbIndex = localRow.Field<long?>($"{"matlibNode"}{Column.ID}") ?? 0;
                    localMatLibraryNode = matLibraries.FirstOrDefault(node => node.DbIndex == parentDbIndex);
                    if (localMatLibraryNode == null)
                    {
                        var subPath = localRow.Field<string>($"{"matlibNode"}{Column.Path}");
                        TreeNode[] nodes = null;
                        // Finds nodes by key, searching every subtree; the first material tree
                        // with a match wins.
                        foreach (var node in materialNodes)
                        {
                            nodes = node.Nodes.Find(subPath, true);
                            if (nodes.Length != 0) break;
                        }

                        // A match found in the tree is cast to MaterialLibrary. Without a match, a
                        // detached MaterialLibrary is created from the path and given the row's
                        // library id.
                        if (nodes != null && nodes.Length != 0)
                            localMatLibraryNode = (MaterialLibrary)nodes[0];
                        else
                            localMatLibraryNode = new MaterialLibrary(subPath) { DbIndex = parentDbIndex };

                        // Caching the node lets later rows with the same library id reuse it
                        // instead of searching again.
                        if (localMatLibraryNode != null)
                            matLibraries.Add(localMatLibraryNode);
                    }
                }

                var localMaterialListItem = new MaterialListItem(localText, localLocalizedname, localMatLibraryNode, localMaterial) { DbIndex = localRow.Field<long?>(Column.ID) ?? 0 };
                var localDependentFiles = localRow.Field<string>(Column.LinksArray) ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(localDependentFiles))
                {
                    // LinksArray holds newline-separated map paths, the format AddMaterials
                    // writes; empty lines are dropped.
                    var localLines = localDependentFiles.Split([Environment.NewLine], StringSplitOptions.RemoveEmptyEntries);
                    var localAssetItems = new List<AssetItem>();
                    foreach (var line in localLines)
                    {
                        var status = Status.Ok;
                        // Existence is checked on disk at load time, so the status reflects the
                        // files as they are now.
                        if (!File.Exists(line))
                            status = Status.Missing;
                        var localAssetItem = new AssetItem(line, line, (int)status);
                        localAssetItems.Add(localAssetItem);
                    }

                    localMaterialListItem.DependentFiles.SetUsedMaps(localAssetItems.ToArray());
                }

                materials.Add(localMaterialListItem);
            }

            // Counts the distinct libraries resolved per row; it is 0 when a library node was
            // passed in.
            parentNodesNum = matLibraries.Count;
            return materials;
        }

        /// <summary>
        /// Walks nodes to gather search parents. Shell-backed nodes add their normalized folder
        /// once, ignoring case; MaterialLibrary or shell-less Catalog nodes with a positive DbIndex
        /// add their id. A level of 0 stops at these nodes, each recursion subtracts one, and
        /// SEARCH_ALL_SUBFOLDERS reaches every descendant.
        /// </summary>
        private static void FillSearchSettingsDirectories(IEnumerable nodes, int level, ICollection<string> parentDirs, ICollection<long> parentIds)
        {
            // The collection is typed loosely, so entries that are not ShellTreeNode are skipped.
            foreach (TreeNode node in nodes)
            {
                if (node is not ShellTreeNode subNode)
                    continue;

                if (subNode.NodeShell != null)
                {
                    var directory = AssetPath.NormalizeDir(subNode.Name);
                    if (!parentDirs.Any(dir => string.Equals(dir, directory, StringComparison.OrdinalIgnoreCase)))
                        parentDirs.Add(directory);

                    // Shell-backed nodes other than MaterialLibrary contribute only a folder. The
                    // continue also skips their descent into children.
                    if (subNode is not MaterialLibrary library)
                        continue;

                    if (library.DbIndex > 0)
                        parentIds.Add(library.DbIndex);
                }
                else if (subNode is Catalog { DbIndex: > 0 } catalog)
                {
                    parentIds.Add(catalog.DbIndex);
                }

                if (level != 0)
                {
                    // Database-backed folders are refreshed on the tree's UI thread before
                    // descending, so their child nodes are present for the walk.
                    if (subNode is FolderBase { DbIndex: > 0 })
                    {
                        var treeView = subNode.TreeView;
                        if (treeView != null)
                            treeView.InvokeIfNeeded(() => { subNode.UpdateNodes(false, false); });
                    }

                    FillSearchSettingsDirectories(subNode.Nodes, level - 1, parentDirs, parentIds);
                }
            }
        }

        public bool AddAttachShortCuts(IDataBaseItem parentItem, List<string> shortcutPaths, bool insertAtFirst = false)
        {
            // A missing or unsaved parent (DbIndex below 1) is rejected, and an unsaved one is
            // logged with its index.
            if (parentItem == null || parentItem.DbIndex < 1)
            {
                if (parentItem != null)
                    Logging.Instance.Warn($"{parentItem} {parentItem.DbIndex}");
                return false;
            }

            // Links are attached through the file parent column; the material variant below uses
            // the material parent column.
            var result = DbService.AddAttachShortCuts(parentItem.DbIndex, shortcutPaths, Column.ParentFileId, insertAtFirst, false);
            DbListener?.ResetTime();
            return result;
        }

        public string[] GetDataBaseAssets(string[] searchAssets)
        {
            // An empty input gives an empty result without touching the database.
            if (searchAssets.Length == 0)
                return Array.Empty<string>();

            var dbConnector = GetDbService().DbConnector;

            var resultPaths = new List<string>();

            // Queries run in batches of BatchSize names, and each batch returns its own matches.
            for (var skip = 0; skip < searchAssets.Length; skip += BatchSize)
            {
                var batch = searchAssets.Skip(skip).Take(BatchSize).ToArray();
                var newStrings = ProcessBatch(batch, dbConnector);
                resultPaths.AddRange(newStrings);
            }

            // Null and whitespace paths returned by a batch are removed before returning.
            resultPaths.RemoveAll(string.IsNullOrWhiteSpace);

            return resultPaths.ToArray();
        }

        /// <summary>
        /// Looks up stored paths by bare file name. Each rooted input also produces a partial path
        /// of its last folder plus file name, used to prefer a row from that folder. Every stored
        /// path found for a name is then returned as well.
        /// </summary>
        private static IEnumerable<string> ProcessBatch(string[] batch, SQLAbsConnector connector)
        {
            var query = $"SELECT {Column.Path} ";
            query += $" FROM {Tables.filedata} ";

            query += " WHERE ";
            var querys = new List<string>();
            var dbParameters = new List<DbParameter>();
            var shortCuts = new List<string>();
            for (var i = 0; i < batch.Length; i++)
            {
                var file = batch[i];
                var fileName = AssetPath.GetFileName(file);
                // Inputs without a file name, such as a folder path, are left out of the query.
                if (string.IsNullOrWhiteSpace(fileName))
                    continue;
                if (AssetPath.IsPathRooted(file))
                {
                    var directoryName = AssetPath.GetFileName(AssetPath.GetDirectoryName(file));
                    if (!string.IsNullOrWhiteSpace(directoryName))
                    {
                        // Example: C:\tex\wood\oak.jpg yields \wood\oak.jpg, which matches any
                        // stored path ending in that folder and file.
                        var partialPath = @"\" + directoryName + @"\" + fileName;
                        shortCuts.AddUnique(partialPath);
                    }
                }

                // Parameter names use the position in the batch, so skipped entries leave gaps but
                // names stay unique.
                var parameterName = $"@{Column.Path}{i}";
                querys.Add($" {Column.FileName} = {parameterName}");
                dbParameters.Add(connector.GetDbParameter(parameterName, fileName));
            }

            query += "(" + string.Join(" OR ", querys) + ")";
            // GROUP BY returns each stored path once.
            query += $" GROUP BY {Column.Path}";
            var foundFullPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var table = connector.GetTable(query, dbParameters))
            {
                foreach (DataRow row in table.Rows)
                {
                    foundFullPaths.Add(row.Field<string>(Column.Path));
                }
            }

            // FilterPaths picks one path per name, preferring one in the expected folder.
            var filteredPaths = FilterPaths(foundFullPaths, shortCuts);

            // All found paths are then added to that set, so the batch returns every stored path
            // whose file name matched. The set keeps each path once, ignoring case.
            foreach (var fullPath in foundFullPaths)
            {
                filteredPaths.Add(fullPath);
            }

            return filteredPaths;

            // For each partial path, picks the first full path ending with it and removes that
            // file name from the lookup. Every name left in the lookup then contributes its first
            // path.
            HashSet<string> FilterPaths(HashSet<string> fullPaths, List<string> partialPaths)
            {
                // Full paths grouped by lowercase file name.
                var lookup = fullPaths
                    .GroupBy(fp => Path.GetFileName(fp).ToLowerInvariant())
                    .ToDictionary(g => g.Key, g => g.ToList());

                var matches = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var partialPath in partialPaths)
                {
                    var match = fullPaths.FirstOrDefault(fp =>
                        fp.EndsWith(partialPath, StringComparison.OrdinalIgnoreCase));
                    if (match != null)
                    {
                        matches.Add(match);
                        var foundName = Path.GetFileName(match).ToLowerInvariant();
                        // Once a name is matched by folder, its other candidates are no longer
                        // picked.
                        lookup.Remove(foundName);
                    }
                }

                foreach (var kvp in lookup)
                {
                    if (kvp.Value.Count > 0)
                    {
                        matches.Add(kvp.Value.First());
                    }
                }

                return matches;
            }
        }

        public bool AddAttachMaterialShortCuts(long? parentMaterialDataID, List<string> shortcutPaths, bool insertAtFirst = false)
        {
            // A null material data id is logged and rejected; any other value, including zero or
            // negative, is passed on.
            if (parentMaterialDataID == null)
            {
                Logging.Instance.Warn($"{Logging.GetCurrentMethod()}: invalid {nameof(parentMaterialDataID)} (null)");
                return false;
            }

            var result = DbService.AddAttachShortCuts(parentMaterialDataID.Value, shortcutPaths, Column.ParentMaterialId, insertAtFirst, false);
            DbListener?.ResetTime();
            return result;
        }

        /// <summary>
        /// Builds a map from DbIndex to list position and hands it to the service. The moved item
        /// first gets its IndexOf position. When the list holds more than one item, the loop then
        /// writes each item's own Index, the moved one included, so the IndexOf value only survives
        /// for a single-item list.
        /// </summary>
        public void ReorderShortCuts(IDataBaseItem parentIitem, IDataBaseItem item, List<IDataBaseItem> items)
        {
            var orderedItems = new Dictionary<long, int>();
            var dbIndex = item.DbIndex;
            var newIndex = items.IndexOf(item);
            orderedItems[dbIndex] = newIndex;
            if (items.Count > 1)
            {
                foreach (var currItem in items)
                {
                    orderedItems[currItem.DbIndex] = currItem.Index;
                }
            }

            // Material parents store links in the material column; all others use the file column.
            var targetColumn = parentIitem is MaterialListItem
                ? Column.ParentMaterialId
                : Column.ParentFileId;
            DbListener?.ResetTime();
            DbService.ReorderShortCuts(parentIitem.DbIndex, orderedItems, targetColumn);
        }

        public void RemoveGalleryShortCuts(List<IDataBaseItem> databaseItems, List<string> shortcutPaths = null)
        {
            // A null or empty list does nothing.
            if (databaseItems == null || databaseItems.Count < 1)
                return;

            Column targetColumn;
            // Unsaved items (DbIndex 0 or below) are left out of the ids.
            List<long> idsToRemove = databaseItems.Select(item => item.DbIndex).Where(index => index > 0).ToList();

            // A single material in the list switches the column for every item.
            if (databaseItems.Any(item => item is MaterialListItem))
                targetColumn = Column.ParentMaterialId;
            else
                targetColumn = Column.ParentFileId;

            // Without paths, every gallery link of the items is removed in one call. With paths,
            // only those links are removed, item by item.
            if (shortcutPaths == null)
            {
                try
                {
                    DbService.RemoveAllGalleryShortCuts(idsToRemove.ToList(), targetColumn);
                }
                catch (Exception localE)
                {
                    // Failures are logged, not thrown, and the timer is still reset below.
                    Logging.Instance.Error(localE);
                }
            }
            else
            {
                foreach (var localDatabaseItem in idsToRemove)
                {
                    try
                    {
                        DbService.RemoveGalleryShortCuts(localDatabaseItem, targetColumn, shortcutPaths);
                    }
                    catch (Exception localE)
                    {
                        Logging.Instance.Error(localE);
                    }
                }
            }

            DbListener?.ResetTime();
        }

        public void RemoveGalleryShortCutsByMask(List<string> maskList, IEnumerable<long> databaseItems, AssetCategory category)
        {
            // An empty mask list removes nothing.
            if (maskList == null || !maskList.Any())
                return;

            var targetColumn = category == AssetCategory.Materials ? Column.ParentMaterialId : Column.ParentFileId;

            // A null item list applies the masks across the whole category, which is passed to the
            // service.
            if (databaseItems == null)
            {
                try
                {
                    DbService.RemoveGalleryShortCutsByMask(maskList, null, targetColumn, ConvertToDbCategory(category));
                }
                catch (Exception localE)
                {
                    Logging.Instance.Error(localE);
                }
            }
            else
            {
                // An empty, non-null item list removes nothing, which differs from null.
                if (!databaseItems.Any())
                    return;
                if (category == AssetCategory.Materials)
                {
                    // Material ids are mapped to their material data ids, which is what the
                    // material column references; if none are found, nothing is removed.
                    databaseItems = DbService.GetMaterialDataID(databaseItems).ToList();
                    if (!databaseItems.Any())
                        return;
                }

                try
                {
                    DbService.RemoveGalleryShortCutsByMask(maskList, databaseItems, targetColumn);
                }
                catch (Exception localE)
                {
                    Logging.Instance.Error(localE);
                }
            }

            DbListener?.ResetTime();
        }

        /// <summary>
        /// Only Favorites nodes that are not SmartCategory accept shortcut files.
        /// </summary>
        public static bool CanHoldFiles(FolderBase node) => node is Favorites and not SmartCategory;

        public bool AddShortCuts(FolderBase parentNode, List<string> shortcutPaths)
        {
            // Null paths, a node that cannot hold files, or an unsaved node (DbIndex below 1) give
            // false without a call.
            if (shortcutPaths == null || !CanHoldFiles(parentNode) || parentNode.DbIndex < 1)
                return false;
            var result = DbService.AddShortCuts(parentNode.DbIndex, shortcutPaths);
            DbListener?.ResetTime();
            return result;
        }

        public bool AddMaterialsToCategories(FolderBase parentNode, List<MaterialListItem> items)
        {
            // Same entry checks as AddShortCuts, applied to material items.
            if (items == null || !CanHoldFiles(parentNode) || parentNode.DbIndex < 1)
                return false;
            // Ids go straight into the SQL text as numbers; no parameters are used.
            var ids = items.Select(item => item.DbIndex);
            var selectOldestMaterials = $"SELECT {Column.MaterialDataId} FROM  {Tables.material}" +
                                        $" WHERE {Column.ID} IN({string.Join(",", ids)})";
            // For each material row already under the parent, finds which given items share its
            // MaterialDataId. Those item ids come back in the DBIndex column.
            var sqlQuery = $"SELECT {Tables.material}.{Column.ID} AS {Tables.material}{Column.ID}, mm.{Column.ID} AS DBIndex " +
                           $"FROM {Tables.material} " +
                           $"LEFT JOIN {Tables.material} AS mm " +
                           $"ON mm.{Column.ID} IN ({string.Join(",", ids)}) " +
                           $"AND mm.{Column.MaterialDataId} = {Tables.material}.{Column.MaterialDataId} " +
                           $"WHERE {Tables.material}.{Column.ParentId} = {parentNode.DbIndex} " +
                           $"AND {Tables.material}.{Column.MaterialDataId} IN ({selectOldestMaterials})";


            using (var dTable = DbService.DbConnector.GetTable(sqlQuery))
            {
                var rows = dTable?.Rows;
                if (rows is { Count: > 0 } )
                {
                    var existingIds = new HashSet<long?>(
                        dTable.Rows.Cast<DataRow>().Select(row => row.Field<long?>("DBIndex")));
                    // Removes items already linked under the parent, and unsaved items, from the
                    // caller's list, so the list is changed in place.
                    items.RemoveAll(item => item.DbIndex < 1 || existingIds.Contains(item.DbIndex));
                }
            }

            // If no items are left to add, the result is false.
            if (items.Count < 1)
                return false;
            var date = TimeUtils.UnixTime.GetNowUnixTimestamp();
            sqlQuery = $"INSERT INTO {Tables.material} ({Column.Timestamp}, {Column.ParentId},{Column.MaterialDataId}) " +
                       $" VALUES ";
            foreach (var item in items)
            {
                // Each value tuple reads the item's MaterialDataId through a derived table named
                // subMat. The string ends with the parenthesis that closes the tuple.
                selectOldestMaterials = $" SELECT {"subMat"}.{Column.MaterialDataId} " +
                                        $"FROM ( SELECT {Tables.material}.{Column.MaterialDataId} " +
                                        $"FROM {Tables.material} WHERE {Tables.material}.{Column.ID}={item.DbIndex} LIMIT 1) as  {"subMat"})";
                // Every new row shares one timestamp and the parent id.
                sqlQuery += $"({date},{parentNode.DbIndex},( {selectOldestMaterials} ),";
            }

            // Removes the comma left after the last tuple.
            sqlQuery = sqlQuery.TrimEnd(',');
            var result = DbService.DbConnector.UpdateTable(sqlQuery);
            DbListener?.ResetTime();
            return result;
        }

        public void RenameShortCuts(List<NameMapping> fileList)
        {
            if (fileList == null || fileList.Count == 0)
                return;

            // With MySQL the rename is always queued, and the method returns before it runs. A
            // copy of the list is queued because the core removes entries from the list it
            // receives.
            if (DbService.DbConnector is VelroRen.Core.Connectors.MySqlConnector)
            {
                var queuedList = new List<NameMapping>(fileList);
                EnqueueFileOperation(() => RenameShortCutsCore(queuedList));
                return;
            }

            // Otherwise waits up to 30 seconds for earlier queued work, so renames keep their
            // order, then renames synchronously.
            if (WaitFileOperations(30000))
            {
                RenameShortCutsCore(fileList);
                return;
            }

            // After a timeout, the rename joins the queue behind the pending work instead.
            Logging.Instance.Warn("RenameShortCuts: file operations queue is still busy - rename is queued");
            var queuedFileList = new List<NameMapping>(fileList);
            EnqueueFileOperation(() => RenameShortCutsCore(queuedFileList));
        }

        /// <summary>
        /// Always queued. The returned task completes after both the rename and the callback have
        /// run. An empty list returns a completed task, and the callback is not called.
        /// </summary>
        public Task RenameShortCutsAsync(List<NameMapping> fileList, Action completed = null)
        {
            if (fileList == null || fileList.Count == 0)
                return Task.CompletedTask;

            var queuedFileList = new List<NameMapping>(fileList);
            return EnqueueFileOperation(() =>
            {
                RenameShortCutsCore(queuedFileList);
                completed?.Invoke();
            });
        }

        /// <summary>
        /// Chains work after everything queued before it, on the thread pool, so operations run one
        /// at a time in call order. The lock keeps two callers from chaining onto the same tail.
        /// </summary>
        public Task EnqueueFileOperation(Action work)
        {
            // A null action is rejected before anything is queued.
            if (work == null)
                throw new ArgumentNullException(nameof(work));

            lock (_fileOperationsLock)
            {
                // TaskContinuationOptions.None runs the continuation whatever the previous task's
                // outcome.
                _fileOperationsTail = _fileOperationsTail.ContinueWith(previous =>
                {
                    try
                    {
                        work();
                    }
                    catch (Exception localE)
                    {
                        // Exceptions are logged inside the continuation, so the returned task does
                        // not fault and waiters never see a failing operation.
                        Logging.Instance.Error(localE, nameof(EnqueueFileOperation));
                    }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
                // The returned task completes when this work has run.
                return _fileOperationsTail;
            }
        }

        /// <summary>
        /// Waits for the work queued so far; work queued after the tail is read is not awaited.
        /// Returns false when the timeout passes first.
        /// </summary>
        public bool WaitFileOperations(int timeoutMs = 30000)
        {
            Task tail;
            lock (_fileOperationsLock)
            {
                // The tail is read under the lock but waited on outside it, so enqueuers are not
                // blocked during the wait.
                tail = _fileOperationsTail;
            }

            try
            {
                return tail.Wait(timeoutMs);
            }
            catch (Exception localE)
            {
                Logging.Instance.Error(localE, nameof(WaitFileOperations));
                // A failed wait is logged and counted as finished.
                return true;
            }
        }

        /// <summary>
        /// Gives copies of files the same gallery links as their sources, and returns the
        /// destination paths that received links. Returns an empty list in read-only mode or when
        /// no source has a gallery.
        /// </summary>
        public List<string> CopyGalleryLinks(IEnumerable<NameMapping> copiedFiles)
        {
            var copiedPaths = new List<string>();
            if (copiedFiles == null || ReadOnly)
                return copiedPaths;

            // Drops null mappings, blank paths, and mappings whose old and new paths are equal
            // ignoring case.
            var mappings = copiedFiles.Where(mapping => mapping != null
                && !string.IsNullOrWhiteSpace(mapping.OldPath)
                && !string.IsNullOrWhiteSpace(mapping.NewPath)
                && !string.Equals(mapping.OldPath, mapping.NewPath, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (mappings.Count == 0)
                return copiedPaths;

            // Only gallery members (targets of ShortCuts entries) are relevant.
            var sourceIds = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            // Looks up source file ids; entries without a positive id or a path are ignored.
            foreach (var item in DbService.GetDataItemIDs(
                         mappings.Select(m => m.OldPath).Distinct(StringComparer.OrdinalIgnoreCase).ToList(), Tables.filedata))
            {
                if (item.id > 0 && !string.IsNullOrWhiteSpace(item.path))
                    sourceIds[item.path] = item.id;
            }

            if (sourceIds.Count == 0)
                return copiedPaths;

            // Members are read in ListIndex order, which keeps the gallery order of each source
            // item.
            var galleries = new Dictionary<long, List<long>>();
            var sourceIdList = sourceIds.Values.Distinct().ToList();
            // Reads gallery members in batches of BatchSize source ids.
            for (var skip = 0; skip < sourceIdList.Count; skip += BatchSize)
            {
                var batch = sourceIdList.Skip(skip).Take(BatchSize);
                var gallerySql = $"SELECT {Column.ParentFileId}, {Column.FileDataId} FROM {Tables.file} " +
                                 $"WHERE {Column.ParentFileId} IN ({string.Join(",", batch)}) " +
                                 $"ORDER BY {Column.ParentFileId}, {Column.ListIndex}";
                using var galleryTable = DbService.DbConnector.GetTable(gallerySql);
                if (galleryTable == null)
                    continue;
                foreach (DataRow row in galleryTable.Rows)
                {
                    var itemId = row.Field<long?>(Column.FileDataId);
                    if (!itemId.HasValue)
                        continue;
                    // Groups members by gallery owner; rows without a member id are skipped.
                    var galleryId = row.Field<long>(Column.ParentFileId);
                    if (!galleries.TryGetValue(galleryId, out var members))
                        galleries[galleryId] = members = new List<long>();
                    members.Add(itemId.Value);
                }
            }

            if (galleries.Count == 0)
                return copiedPaths;

            // Only sources that own a gallery go on.
            var mappingsWithGallery = mappings.Where(mapping =>
                sourceIds.TryGetValue(mapping.OldPath, out var sourceId) && galleries.ContainsKey(sourceId)).ToList();
            if (mappingsWithGallery.Count == 0)
                return copiedPaths;

            // New paths are stored first so they get file ids, which are then read back.
            DbService.AddFiles(mappingsWithGallery.Select(mapping => mapping.NewPath).Distinct(StringComparer.OrdinalIgnoreCase).ToList());
            var newIds = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in DbService.GetDataItemIDs(
                         mappingsWithGallery.Select(m => m.NewPath).Distinct(StringComparer.OrdinalIgnoreCase).ToList(), Tables.filedata))
            {
                if (item.id > 0 && !string.IsNullOrWhiteSpace(item.path))
                    newIds[item.path] = item.id;
            }

            var galleriesForNewIds = new Dictionary<long, List<long>>();
            foreach (var mapping in mappingsWithGallery)
            {
                var sourceId = sourceIds[mapping.OldPath];
                // A new id equal to the source id means the same row, so nothing is copied for it.
                if (newIds.TryGetValue(mapping.NewPath, out var newGalleryId) && newGalleryId != sourceId)
                {
                    // The new file gets the source's member list, in the same order.
                    galleriesForNewIds[newGalleryId] = galleries[sourceId];
                    copiedPaths.Add(mapping.NewPath);
                }
            }

            if (galleriesForNewIds.Count > 0)
            {
                // All new galleries are attached in one call.
                DbService.AddAttachShortCutsByIds(galleriesForNewIds);
                DbListener?.ResetTime();
            }

            return copiedPaths;
        }

        private void RenameShortCutsCore(List<NameMapping> fileList)
        {
            if (fileList == null || fileList.Count == 0)
                return;

            // Removes mappings whose paths are equal or differ only by case. This changes the list
            // passed in, which is why callers pass copies.
            fileList.RemoveAll(m => string.Equals(m.OldPath, m.NewPath, StringComparison.OrdinalIgnoreCase));
            if (fileList.Count == 0)
                return;

            // Collects the distinct source folders, ignoring case.
            var sourceDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var mapping in fileList)
            {
                var directory = AssetPath.GetDirectoryName(mapping.OldPath);
                if (!string.IsNullOrWhiteSpace(directory))
                    sourceDirectories.Add(directory);
            }

            // When no file of the batch is referenced in the database, the rename is skipped.
            var hasReferences = false;
            var connector = DbService.DbConnector;
            foreach (var directory in sourceDirectories)
            {
                // Counts stored paths under each folder with LIKE folder\%; the search stops at
                // the first folder with a match.
                DbParameter[] countParameters =
                {
                    connector.GetDbParameter($"@{Column.Path}", directory + @"\%")
                };
                var countQuery = $"SELECT COUNT(*) as {Column.ValuesString} FROM {Tables.filedata} " +
                                 $"WHERE {Column.Path} LIKE @{Column.Path} ESCAPE '|'";
                using var countTable = connector.GetTable(countQuery, countParameters);
                var countRows = countTable?.Rows;
                if (countRows is { Count: > 0 } && countRows[0].Field<long>(Column.ValuesString) > 0)
                {
                    hasReferences = true;
                    break;
                }
            }

            if (!hasReferences)
                return;

            // Converts the mappings to the service's mapping type.
            var databaseShortCuts = new List<VelroRen.Core.Helpers.NameMapping>(fileList.Count);
            foreach (var mapping in fileList)
                databaseShortCuts.Add(new VelroRen.Core.Helpers.NameMapping(mapping.OldPath, mapping.NewPath));
            DbService.RenameShortCuts(databaseShortCuts, false);
            // Afterwards, the service is asked to make the new paths unique.
            DbService.MakeFilesUnique(databaseShortCuts.Select(shortcut => shortcut.NewPath).ToList());
            DbListener?.ResetTime();
        }

        public void RemoveShortCuts(FolderBase parentNode, List<string> shortcutPaths)
        {
            // A null or empty list removes nothing.
            if (shortcutPaths == null || shortcutPaths.Count == 0)
                return;

            // Smart categories remove nothing. Plain Favorites categories remove only their own
            // links. Any other parent removes the paths with a null parent id. The last argument
            // tells whether the parent is an AiFavorites node.
            if (parentNode is SmartCategory)
                return;
            else if (parentNode is Favorites && !parentNode.Flags.HasAnyEnum(NodeFlags.AllToolkitFile, NodeFlags.MaterialLibrary))
            {
                // A plain Favorites category must be saved; an unsaved one throws
                // NullReferenceException.
                if (parentNode.DbIndex < 1)
                    throw new NullReferenceException();
                DbService.RemoveShortCuts(shortcutPaths, parentNode.DbIndex, parentNode is AiFavorites);
            }
            else
                DbService.RemoveShortCuts(shortcutPaths, null, parentNode is AiFavorites);

            DbListener?.ResetTime();
        }

        public List<string> GetGallery(IDataBaseItem item)
        {
            var list = new List<string>();
            // A null item gives an empty list.
            if (item == null)
                return list;

            var columns = item is MaterialListItem ? Column.ParentMaterialId : Column.ParentFileId;
            // The item type picks the parent column, as in ReorderShortCuts.
            list = DbService.GetGalleryShortCuts(item.DbIndex, columns, true).ToList();
            return list;
        }

        public List<long> GetItemsWithGallery<T>(T parent, AssetCategory treeType)
        {
            // T must be long or string at run time; anything else, or null, throws
            // ArgumentNullException.
            if (parent == null || parent.GetType() != typeof(long) && parent.GetType() != typeof(string))
                throw new ArgumentNullException(nameof(parent));
            var items = new List<long>();
            string sqlQuery;
            if (treeType == AssetCategory.Materials)
            {
                // For materials, parent is a directory id inserted into the SQL. Every material
                // row under it is returned once, with or without links, because the join is a LEFT
                // JOIN.
                sqlQuery = $"SELECT {Tables.material}.{Column.ID} FROM {Tables.material}" +
                           $" LEFT JOIN {Tables.file} ON {Tables.file}.{Column.ParentMaterialId} = {Tables.material}.{Column.ID}" +
                           $" WHERE {Tables.material}.{Column.ParentId}={parent}" +
                           $" GROUP BY {Tables.material}.{Column.ID}";
                using var dTable = DbService.DbConnector.GetTable(sqlQuery);
                if (dTable is { Rows.Count: > 0 })
                {
                    foreach (DataRow row in dTable.Rows)
                    {
                        items.Add(row.Field<long?>(Column.ID) ?? 0);
                    }
                }
            }
            else
            {
                // For files, parent is a path prefix matched with LIKE prefix%.
                var pathFileName = DbService.DbConnector.GetDbParameter($"@{Column.Path}", $"{parent}%");
                sqlQuery = $"SELECT {Tables.file}.{Column.ID} FROM {Tables.file}" +
                           $" LEFT JOIN {Tables.filedata} ON {Tables.file}.{Column.ParentFileId} = {Tables.filedata}.{Column.ID}" +
                           $" WHERE {Tables.filedata}.{Column.Path} Like @{Column.Path}" +
                           $" GROUP BY {Tables.filedata}.{Column.ID}";
                using var dTable = DbService.DbConnector.GetTable(sqlQuery, new List<DbParameter> { pathFileName });
                if (dTable is { Rows.Count: > 0 })
                {
                    foreach (DataRow row in dTable.Rows)
                    {
                        items.Add(row.Field<long?>(Column.ID) ?? 0);
                    }
                }
            }

            return items;
        }

        public List<ItemData> GetFilesItemData(List<ListItemBase> items, bool excludeHidden = true)
        {
            // Capacity comes from the input size; null or empty input returns the empty list.
            var result = new List<ItemData>(items?.Count ?? 0);
            if (items == null || items.Count == 0)
                return result;

            var ids = new List<long>();
            var names = new List<string>();

            foreach (ListItemBase item in items)
            {
                // Initialized items with a saved index are looked up by id; all others by name,
                // and items with an empty name are skipped.
                if (item is IDataBaseItem dbItem && dbItem.IsInit && dbItem.DbIndex > 0)
                {
                    ids.Add(dbItem.DbIndex);
                    continue;
                }

                if (!string.IsNullOrEmpty(item.Name))
                    names.Add(item.Name);
            }

            // Results for ids come first and results for names second, so the output order is not
            // the input order.
            if (ids.Count > 0)
                result.AddRange(DbService.GetFilesItemData(ids, excludeHidden));
            if (names.Count > 0)
                result.AddRange(DbService.GetFilesItemData(names, excludeHidden));

            return result;
        }

        public List<ItemData> GetFilesItemData(List<string> files) => DbService.GetFilesItemData(files);

        public List<ItemData> GetFilesItemData(IEnumerable<long> filedataId, bool excludeHidden = true)
        {
            return DbService.GetFilesItemData(filedataId.ToList(), excludeHidden);
        }

        public void UpdateFilesCachedMeta(IList<(long dataId, int dpi, string colorSpace, long mTime)> updates)
        {
            // No call is made when the service is null.
            DbService?.UpdateFilesCachedMeta(updates);
        }

        public void FillItemData(ListItemBase item)
        {
            // Only items that are IDataBaseItem are filled.
            if (item is not IDataBaseItem dbItem)
                return;

            if (item is MaterialListItem materialItem)
            {
                // Material items always query by DbIndex, even when it is not positive.
                var materialData = DbService.GetMaterialItemData(materialItem.DbIndex);
                item.SetItemData(materialData);
                return;
            }

            if (dbItem.DbIndex > 0)
            {
                var fileData = DbService.GetFileItemData(dbItem.DbIndex);
                // An Id below 1 means the row was not found, so the item gets a placeholder with
                // no data and its name.
                if (fileData.Id < 1)
                {
                    item.SetItemData(new ItemData(null, item.Name));
                    return;
                }
                item.SetItemData(fileData);
                return;
            }

            // Only initialized items with DbIndex 0 get a placeholder; uninitialized items and
            // negative indexes are left unchanged.
            if (dbItem is { IsInit: true, DbIndex: 0 })
                item.SetItemData(new ItemData(null, item.Name));
        }

        public List<CategoriesData> GetCategories(List<ListItemBase> items, AssetCategory treeType, int limit = -1, bool excludeHidden = true)
        {
            var categories = new List<CategoriesData>();
            using var dTable = GetCategoriesData(items, treeType, limit, excludeHidden);
            var idColumnName = $"{Column.Category}{Column.ID}";
            // A null or empty table gives an empty list.
            if (dTable == null || dTable.Rows.Count <= 0)
                return categories;

            foreach (DataRow dataRow in dTable.Rows)
            {
                var id = dataRow.Field<long?>(idColumnName);
                // Rows from the LEFT JOIN with no category id are skipped.
                if (!id.HasValue)
                    continue;
                var nodeType = dataRow.Field<long>(Column.DirectoryType);
                // The Keyword and SearchIndex columns are passed as pathIndex and previousPath.
                var pathIndex = dataRow.Field<string>(Column.Keyword);
                var previousPath = dataRow.Field<string>(Column.SearchIndex);
                var dbData = new CategoriesData(id.Value, dataRow.Field<string>(Column.Path),
                    (DirectoryType)(int)nodeType, pathIndex, previousPath);
                categories.Add(dbData);
            }

            return categories;
        }

        /// <summary>
        /// Gets all categories data.
        /// </summary>
        /// <param name="items"> Paths for which is necessary to find category </param>
        /// <param name="limit">Limit for result DataTable</param>
        public DataTable GetCategoriesData(List<ListItemBase> items, AssetCategory treeType, int limit = -1, bool excludeHidden = true)
        {
            // Creates one path parameter per item, named by position; the material branch does not
            // reference them.
            var parameters = new List<DbParameter>(items.Count);
            var fIndex = 0;
            foreach (var item in items)
            {
                var parameter = DbService.DbConnector.GetDbParameter($"@{Column.Path}{fIndex}", item.Name);
                parameters.Add(parameter);
                fIndex++;
            }

            var sqlQuery = "";
            // Restricts results to the directory types listed in FavoritesType.
            var dirTypes = string.Join(",", Prinotix.Classes.Extensions.EnumExtensions.ToArray<FavoritesType, int>());

            if (DbService.DbConnector is VelroRen.Core.Connectors.MySqlConnector)
            {
                // With MySQL, the session first drops ONLY_FULL_GROUP_BY, because the query
                // selects columns outside its GROUP BY, and raises group_concat_max_len.
                sqlQuery = "SET sql_mode=(SELECT REPLACE(@@sql_mode, 'ONLY_FULL_GROUP_BY', ''));" +
                           "SET group_concat_max_len = 1000000;";
            }

            var idColumnName = $"{Column.Category}{Column.ID}";
            if (treeType == AssetCategory.Materials)
            {
                var matIds = new List<long>();
                foreach (var item in items)
                {
                    // Items must be IDataBaseItem here; any other item throws
                    // InvalidCastException.
                    matIds.Add(((IDataBaseItem)item).DbIndex);
                }

                var matIdString = string.Join(",", matIds);
                var matAlt = "matParentData";

                // Finds each category directory holding a material row that shares a
                // MaterialDataId with one of the given materials, counting matches per category.
                // Keyword is selected as NULL so the columns match the file branch.
                sqlQuery += $"SELECT {Tables.directory}.{Column.ID} as {idColumnName}," +
                            $" {Tables.directorydata}.{Column.Path}" +
                            $", COUNT({matAlt}.{Column.ID}) AS {Tables.filedata}Count" +
                            $", {Tables.directory}.{Column.DirectoryType}" +
                            $", {Tables.directory}.{Column.SearchIndex}" +
                            $", NULL as {Column.Keyword}" +
                            $" FROM {Tables.material}" +
                            $" LEFT JOIN {Tables.material} as {matAlt} ON {matAlt}.{Column.ID} IN({matIdString})" +
                            $" LEFT JOIN {Tables.directory} ON {Tables.directory}.{Column.ID}={Tables.material}.{Column.ParentId} " +
                            $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId} " +
                            $" WHERE {Tables.material}.{Column.MaterialDataId} = {matAlt}.{Column.MaterialDataId} " +
                            $" AND {Tables.directory}.{Column.Category}={(int)ConvertToDbCategory(treeType)}" +
                            $" AND {Column.DirectoryType} IN({dirTypes})" +
                            $" GROUP BY {idColumnName}";
            }
            else
            {
                var commaSeparatedParams = new List<string>();
                for (var i = 0; i < items.Count; i++)
                {
                    commaSeparatedParams.Add($"@{Column.Path}{i}");
                }

                var queryCommans = string.Join(",", commaSeparatedParams);

                // Finds each directory that links to one of the given file paths and counts the
                // links. The category and directory type filters sit in the join conditions.
                sqlQuery += $"SELECT {Tables.directory}.{Column.ID} as { idColumnName}" +
                            $", {Tables.directorydata}.{Column.Path}" +
                            $", COUNT({Tables.filedata}.{Column.Path}) AS {Tables.filedata}Count" +
                            $", {Tables.directory}.{Column.DirectoryType}" +
                            $", {Tables.directory}.{Column.SearchIndex}" +
                            $", {Tables.keywords}.{Column.Keyword}" +
                            $" FROM {Tables.filedata}" +
                            $" LEFT JOIN {Tables.file} ON {Tables.file}.{Column.FileDataId}={Tables.filedata}.{Column.ID} " +
                            $" LEFT JOIN {Tables.directory} ON {Tables.directory}.{Column.ID}={Tables.file}.{Column.ParentId} " +
                            $" AND {Tables.directory}.{Column.Category}={(int)ConvertToDbCategory(treeType)}" +
                            $" AND {Column.DirectoryType} IN({dirTypes})" +
                            $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId} " +
                            $" LEFT JOIN {Tables.keywords} ON {Tables.keywords}.{Column.ID}={Tables.file}.{Column.KeywordId} " +
                            $" WHERE {Tables.filedata}.{Column.Path} IN ({queryCommans}) ";

                // Hidden links are left out by requiring IsExcluded = 0 on the joined link row.
                if (excludeHidden)
                    sqlQuery += $" AND ({Tables.file}.{Column.IsExcluded} = 0) ";

                // One row per directory data id.
                sqlQuery += $" GROUP BY {Tables.directorydata}.{Column.ID}";
            }

            // A limit of 0 or less adds no LIMIT clause.
            if (limit > 0)
                sqlQuery += $"  LIMIT {limit}";

            // The caller owns the returned table and disposes it.
            var dTable = DbService.DbConnector.GetTable(sqlQuery, parameters);
            return dTable;
        }


        public string GetMatlibFile(long materialDbIndex)
        {
            // An invalid index is only logged; the query still runs.
            if (materialDbIndex < 1)
                Logging.Instance.Error($"{Logging.GetCurrentMethod()}: invalid {nameof(materialDbIndex)}: {materialDbIndex}");

            var sqlQuery = GetParentMatlibData(materialDbIndex);
            using var dTable = DbService.DbConnector.GetTable(sqlQuery);
            // The first row's Path is returned; with no rows, an empty string.
            if (dTable is { Rows.Count: > 0 })
            {
                var dirName = dTable.Rows[0].Field<string>(Column.Path);
                return dirName;
            }

            return string.Empty;
        }

        private static string GetParentMatlibData(long materialDbIndex)
        {
            // Finds material library directories holding a material row that shares a
            // MaterialDataId with the given material, skipping directories with an empty path.
            var sqlQuery =
                $" SELECT {Tables.directorydata}.{Column.Path},{Tables.directory}.{Column.ID} FROM {Tables.material} " +
                $" LEFT JOIN {Tables.directory} ON {Column.DirectoryType}={(int)DirectoryType.MaterialLibrary}" +
                $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId}" +
                $" LEFT JOIN {Tables.material} as matParentData ON matParentData.{Column.ID}={materialDbIndex}" +
                $" WHERE {Tables.material}.{Column.ParentId}={Tables.directory}.{Column.ID} AND IFNULL({Tables.directorydata}.{Column.Path},'')!='' " +
                $" AND {Tables.material}.{Column.MaterialDataId}=matParentData.{Column.MaterialDataId}";
            return sqlQuery;
        }


        /// <summary>
        /// Returns all columns of the material data rows joined with their material rows under the
        /// given parent.
        /// </summary>
        public DataTable GetMaterialsData(long parentDbIndex)
        {
            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} has been invoked");
            // An index below 1 returns null without a query.
            if (parentDbIndex < 1)
                return null;

            var sqlQuery = "SELECT * " +
                           $" FROM {Tables.materialdata} " +
                           $" LEFT Join {Tables.material} ON {Tables.material}.{Column.MaterialDataId} = {Tables.materialdata}.{Column.ID} " +
                           $" WHERE {Tables.material}.{Column.ParentId}={parentDbIndex}";

            DataTable dTable = null;
            // A failed query is logged with its SQL and reported as null.
            try
            {
                dTable = DbService.DbConnector.GetTable(sqlQuery);
            }
            catch (Exception localE)
            {
                Logging.Instance.Error(localE, sqlQuery);
            }

            return dTable;
        }

        /// <summary>
        /// Reads every material under the node with its data, stored preview image and library
        /// path. GetMaterialsFromDataBase reads the aliased column names. On MySQL the same session
        /// settings as GetCategoriesData come first. Returns null if the query fails.
        /// </summary>
        public DataTable GetMaterials(FolderBase node, string renderer)
        {
            var dirType = GetNodeType(node);
            var groupConcatMaxLen = string.Empty;

            if (DbService.DbConnector is VelroRen.Core.Connectors.MySqlConnector)
            {
                groupConcatMaxLen = "SET sql_mode=(SELECT REPLACE(@@sql_mode, 'ONLY_FULL_GROUP_BY', ''));" +
                                    "SET group_concat_max_len = 1000000;";
            }

            // matParentData is the material row under the node; the unaliased material row finds
            // the library that holds the same material data.
            groupConcatMaxLen += $"SELECT {Tables.materialdata}.{Column.ID} AS {Tables.materialdata}{Column.ID}, {"matParentData"}.{Column.ID}, " +
                                 $" {"matParentData"}.{Column.ListIndex}, {Column.Class},{Tables.materialdata}.{Column.Renderer}," +
                                 $" {Column.Name}, {Column.FullName}, {Column.Image}, {Tables.materialdata}.{Column.LinksArray}, " +
                                 $"  {Tables.materialdata}.{Column.HashData}, " +
                                 $"{Tables.directorydata}.{Column.Path} as {"matlibNode"}{Column.Path}, " +
                                 $"{Tables.directory}.{Column.ID} as {Tables.directory}{Column.ID}, " +
                                 $" {"matlibNode"}.{Column.ID} as { "matlibNode"}{Column.ID}" +
                                 $" FROM ({Tables.material},{Tables.materialdata} )" +
                                 $" LEFT Join {Tables.material} as {"matParentData"} ON {"matParentData"}.{Column.ParentId} = {node.DbIndex} " +
                                 $" LEFT Join {Tables.matrenderimage} ON {Tables.materialdata}.{Column.ID} = {Tables.matrenderimage}.{Column.MaterialDataId} ";
            var parameters = new List<DbParameter>();
            if (!string.IsNullOrWhiteSpace(renderer))
            {
                // Appended inside the matrenderimage join condition, so materials without an image
                // for this renderer still appear, with an empty image.
                groupConcatMaxLen += $" AND {Tables.matrenderimage}.{Column.Renderer}=@{Column.Renderer} ";
                parameters.Add(DbService.DbConnector.GetDbParameter($"@{Column.Renderer}", renderer));
            }

            groupConcatMaxLen += $" LEFT JOIN {Tables.directory} ON {Tables.directory}.{Column.DirectoryType}=({(int)dirType}) " +
                                 $" AND {Tables.directory}.{Column.Category} = {(int)AssetCategory.Materials}" +
                                 $" AND {"matParentData"}.{Column.ParentId}={Tables.directory}.{Column.ID} " +

                                 $" LEFT JOIN {Tables.directory} as {"matlibNode"} ON {"matlibNode"}.{Column.DirectoryType}=({(int)DirectoryType.MaterialLibrary})" +
                                 $" AND {Tables.material}.{Column.ParentId}={"matlibNode"}.{Column.ID}" +
                                 $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}={"matlibNode"}.{Column.DirectoryDataId}";

            // Keeps only rows whose library path is not empty.
            groupConcatMaxLen += " WHERE " +
                                 $" {Tables.material}.{Column.MaterialDataId}={Tables.materialdata}.{Column.ID} AND"
                                 + $" {"matParentData"}.{Column.MaterialDataId}={Tables.materialdata}.{Column.ID} AND" +
                                 $" IFNULL({Tables.directorydata}.{Column.Path},'')!='' ";
            groupConcatMaxLen += $" GROUP BY {Tables.materialdata}.{Column.ID}";
            // Rows come back in the position order stored under the node.
            groupConcatMaxLen += $" ORDER BY {"matParentData"}.{Column.ListIndex}";
            DataTable dTable = null;
            try
            {
                dTable = DbService.DbConnector.GetTable(groupConcatMaxLen, parameters);
            }
            catch (Exception localE)
            {
                Logging.Instance.Error(localE, groupConcatMaxLen);
            }

            return dTable;
        }

        public Image GetMaterialImage(long materialId, string renderer) =>
            GetMaterialImage(materialId, renderer, out _);

        /// <summary>
        /// Loads the stored preview for a material and renderer, returning null when there is no
        /// row or image. originalJpeg receives the raw stored bytes, or null on failure.
        /// </summary>
        public Image GetMaterialImage(long materialId, string renderer, out byte[] originalJpeg, bool preferUpscaled = true)
        {
            originalJpeg = null;
            Logging.Instance.Debug($"{Logging.GetCurrentMethod()} has been invoked");
            var sqlQuery = $"SELECT {Column.Image} FROM {Tables.matrenderimage}" +
                           $" LEFT JOIN {Tables.material} ON {Tables.material}.{Column.ID}={materialId} " +
                           $" WHERE {Tables.matrenderimage}.{Column.MaterialDataId}= {Tables.material}.{Column.MaterialDataId}";
            sqlQuery += $" AND {Column.Renderer}=@{Column.Renderer}";
            Image image = null;
            try
            {
                var parameters = new List<DbParameter>
                {
                    DbService.DbConnector.GetDbParameter($"@{Column.Renderer}", renderer)
                };
                using var dTable = DbService.DbConnector.GetTable(sqlQuery, parameters);
                if (dTable == null || dTable.Rows.Count == 0)
                    return null;

                var imageData = dTable.Rows[0]?.Field<byte[]>(Column.Image);
                if (imageData != null)
                {
                    using (var stream = new MemoryStream(imageData))
                    {
                        // GDI+ needs the stream alive while a Bitmap made from it is in use;
                        // copying into a new Bitmap lets the stream be disposed.
                        using var image1 = new Bitmap(stream);
                        image = new Bitmap(image1);
                    }

                    originalJpeg = imageData;
                }
            }
            catch (Exception localE)
            {
                Logging.Instance.Error(localE, sqlQuery);
                originalJpeg = null;
            }

            return image;
        }

        /// <summary>
        /// For each item: ensures a CustAttrib, upserts the material data row, and then, under a
        /// saved parent, inserts or updates the material row and stores a preview. Items without a
        /// CustAttrib that cannot get one are skipped with a warning.
        /// </summary>
        public void AddMaterials(IList<MaterialListItem> items, FolderBase parentNode, string renderer)
        {
            if (items == null || items.Count < 1)
                return;

            Logging.Instance.Debug(
                $"{Logging.GetCurrentMethod()} has been invoked: {parentNode} {items.FirstOrDefault()}");
            var parentDbIndex = parentNode.DbIndex;
            var date = TimeUtils.UnixTime.GetNowUnixTimestamp();
            foreach (var item in items)
            {
                // Reset so a row id left by the previous item is not mistaken for this item's
                // insert.
                DbService.DbConnector.LastInsertedRowId = 0;
                if (item.MaterialInfo.CustAttrib == 0)
                {
                    // A zero CustAttrib is requested from MaxScript, and only a positive result is
                    // accepted.
                    var custAttrId = MaxScript.OnMaterialAttribute(
                        item.ListView, item.MaterialInfo.AnimHandle, AttributeEventArgs.Action.Add,
                        parentNode.Name);
                    if (custAttrId > 0)
                    {
                        item.MaterialInfo.CustAttrib = custAttrId;
                    }
                    else
                    {
                        Logging.Instance.Warn($"{Logging.GetCurrentMethod()}: {nameof(item.MaterialInfo.CustAttrib)}={item.MaterialInfo.CustAttrib}");
                        continue;
                    }
                }

                long lastDataId = 0;
                var mapNamesInfo = item.DependentFiles.UsedMaps.Select(map => map.AssetFileName);
                var cells = string.Join(Environment.NewLine, mapNamesInfo);
                var sqlQuery = "INSERT ";
                // SQLite uses INSERT OR REPLACE and MySQL uses ON DUPLICATE KEY UPDATE; other
                // connectors get a plain INSERT. The CustAttrib is inlined as a number.
                if (DbService.DbConnector is SQLiteConnector)
                    sqlQuery += " OR REPLACE ";
                sqlQuery += $"INTO {Tables.materialdata} ({Column.Name}, {Column.FullName}, {Column.Class}, {Column.Renderer}, {Column.LinksArray}, {Column.HashData}) " +
                            $" VALUES ( @{Column.Name}, @{Column.FullName}, @{Column.Class}, @{Column.Renderer}, @{Column.LinksArray}, {item.MaterialInfo.CustAttrib} ) ";
                if (DbService.DbConnector is VelroRen.Core.Connectors.MySqlConnector)
                {
                    sqlQuery += $" ON DUPLICATE KEY UPDATE {Column.Name}=@{Column.Name}, {Column.FullName}=@{Column.FullName},";
                    sqlQuery += $" {Column.Class}=@{Column.Class}, {Column.Renderer}=@{Column.Renderer}, {Column.LinksArray}=@{Column.LinksArray} ";
                }

                DbParameter[] dbParams =
                {
                    DbService.DbConnector.GetDbParameter($"@{Column.Name}", item.Name),
                    DbService.DbConnector.GetDbParameter($"@{Column.FullName}", item.DisplayText),
                    DbService.DbConnector.GetDbParameter($"@{Column.Class}", item.MaterialInfo.Localizedname),
                    DbService.DbConnector.GetDbParameter($"@{Column.Renderer}", (long)item.MaterialInfo.Renderer),
                    DbService.DbConnector.GetDbParameter($"@{Column.LinksArray}", cells)
                };

                try
                {
                    DbService.DbConnector.UpdateTable(sqlQuery, dbParams);
                    // A positive last id means a row was inserted; otherwise the id is looked up
                    // below.
                    if (DbService.DbConnector.LastInsertedRowId > 0 )
                    {
                        lastDataId = DbService.DbConnector.LastInsertedRowId;
                    }
                }
                catch (Exception localE)
                {
                    Logging.Instance.Error(localE, sqlQuery);
                    // A failed upsert is logged and the item is skipped.
                    continue;
                }

                // Under an unsaved parent, only the material data row is written.
                if (parentNode.DbIndex == 0L)
                    continue;

                if (lastDataId == 0)
                {
                    // On the update path, the data row is found by CustAttrib.
                    var dataId = DbService.GetMaterialDataItemID(item.MaterialInfo.CustAttrib);
                    if (dataId != null)
                        lastDataId = dataId.Value;
                }

                if (lastDataId == 0)
                    continue;

                // Items without a saved index get -1 here.
                if (item.DbIndex <= 0)
                    item.DbIndex = -1;

                // Checks for an existing link between this data row and the parent; the item's
                // SlotIndex is written as ListIndex.
                sqlQuery = $"SELECT {Column.ID} FROM {Tables.material} " +
                           $"WHERE {Column.MaterialDataId}={lastDataId} AND {Column.ParentId}={parentDbIndex};";

                using (var dTable = DbService.DbConnector.GetTable(sqlQuery))
                {
                    if (dTable == null || dTable.Rows.Count == 0)
                    {
                        sqlQuery = $"INSERT INTO {Tables.material} ({Column.ListIndex}, {Column.Timestamp}, {Column.ParentId}, {Column.MaterialDataId}) " +
                                   $" VALUES ({item.MaterialInfo.SlotIndex}, {date}, {parentDbIndex}, {lastDataId});";
                    }
                    else
                    {
                        sqlQuery = $"UPDATE {Tables.material} SET {Column.ListIndex}={item.MaterialInfo.SlotIndex}, {Column.Timestamp}={date}," +
                                   $" {Column.ParentId}={parentDbIndex}, {Column.MaterialDataId}={lastDataId} " +
                                   $" WHERE {Column.ID}={dTable.Rows[0].Field<long>(Column.ID)}";
                    }
                }

                DbService.DbConnector.UpdateTable(sqlQuery);

                // The preview is stored only for a thumbnail that did not time out and that either
                // passes the Updating or Rendered flag test or comes from the cache.
                if (item.Thumbnail == null || EnumHelpers.HasThumbFlag(item.HasThumbnail, ThumbFlag.TimedOut))
                    continue;

                if (!EnumHelpers.HasThumbFlag(item.HasThumbnail, ThumbFlag.Updating | ThumbFlag.Rendered)
                    && item.ItemData.GetPreviewType(Size.Empty) != ThumbType.FromCache)
                    continue;

                AddMaterialImage(item, renderer, lastDataId, date);
            }

            DbListener?.ResetTime();
        }

        /// <summary>
        /// For items with a CustAttrib, updates the material data row found through the item's
        /// material row and moves that row under the parent, in one batch. A preview is stored only
        /// when a renderer is given.
        /// </summary>
        public void UpdateMaterials(MaterialListItem[] items, FolderBase parentNode, string renderer = null)
        {
            if (items == null || items.Length < 1)
                return;

            Logging.Instance.Debug(
                $"{Logging.GetCurrentMethod()} has been invoked: {parentNode} {items.FirstOrDefault()}");
            var date = TimeUtils.UnixTime.GetNowUnixTimestamp();
            foreach (var item in items)
            {
                DbService.DbConnector.LastInsertedRowId = 0;
                if (item.MaterialInfo.CustAttrib == 0)
                    continue;

                var mapNamesInfo = item.DependentFiles.UsedMaps.Select(map => map.AssetFileName);
                var cells = string.Join(Environment.NewLine, mapNamesInfo);
                // The data row is found through the material row, not by CustAttrib.
                var sqlQuery = $" UPDATE {Tables.materialdata} SET {Column.Name}=@{Column.Name}, {Column.FullName}=@{Column.FullName}," +
                               $" {Column.Class}=@{Column.Class}, {Column.Renderer}=@{Column.Renderer}, {Column.LinksArray}=@{Column.LinksArray}, {Column.HashData}={item.MaterialInfo.CustAttrib} " +
                               $" WHERE {Tables.materialdata}.{Column.ID}=" +
                               $"( SELECT {Tables.material}.{Column.MaterialDataId} " +
                               $"FROM {Tables.material} WHERE {Tables.material}.{Column.ID}={item.DbIndex} LIMIT 1 );";

                DbParameter[] dbParams =
                {
                    DbService.DbConnector.GetDbParameter($"@{Column.Name}", item.Name),
                    DbService.DbConnector.GetDbParameter($"@{Column.FullName}", item.DisplayText),
                    DbService.DbConnector.GetDbParameter($"@{Column.Class}",
                        item.MaterialInfo.Localizedname),
                    DbService.DbConnector.GetDbParameter($"@{Column.Renderer}", (long)item.MaterialInfo.Renderer),
                    DbService.DbConnector.GetDbParameter($"@{Column.LinksArray}", cells)
                };

                // Appended after the semicolon, so both statements go in one UpdateTable call with
                // the same parameters.
                sqlQuery += $" UPDATE {Tables.material} SET {Column.ParentId}={parentNode.DbIndex}" +
                            $" WHERE {Column.ID}={item.DbIndex}";
                try
                {
                    DbService.DbConnector.UpdateTable(sqlQuery, dbParams);
                }
                catch (Exception localE)
                {
                    Logging.Instance.Error(localE, sqlQuery);
                    continue;
                }

                if (string.IsNullOrWhiteSpace(renderer) || item.Thumbnail == null ||
                    EnumHelpers.HasThumbFlag(item.HasThumbnail, ThumbFlag.TimedOut))
                    continue;

                if (EnumHelpers.HasThumbFlag(item.HasThumbnail, ThumbFlag.Updating | ThumbFlag.Rendered))
                {
                    var materialDataId = DbService.GetMaterialDataItemID(item.MaterialInfo.CustAttrib);
                    AddMaterialImage(item, renderer, materialDataId, date);
                }
            }

            DbListener?.ResetTime();
        }

        public bool RemoveMaterialImage(MaterialListItem item, string renderer = null)
        {
            if (item == null)
                return false;

            // The data row is found by CustAttrib; if none is found, the result is false.
            var materialDataId = DbService.GetMaterialDataItemID(item.MaterialInfo.CustAttrib);
            if (materialDataId == null)
                return false;
            var sqlQuery = $"DELETE FROM {Tables.matrenderimage} " +
                           $" WHERE {Column.MaterialDataId}={materialDataId.Value}";
            var parameters = new List<DbParameter>();
            // A null renderer deletes the images of every renderer for the material.
            if (renderer != null)
            {
                sqlQuery += $" AND {Column.Renderer}=@{Column.Renderer}";
                parameters.Add(DbService.DbConnector.GetDbParameter($"@{Column.Renderer}", renderer));
            }

            return DbService.DbConnector.UpdateTable(sqlQuery, parameters, true);
        }

        internal static Bitmap GetFullRenderedPreview(MaterialListItem item)
        {
            // Returns the immediate copy when there is one; otherwise reads the cache file now.
            // The caller owns the bitmap.
            var rendered = GetFullRenderedThumbnail(item, out var fileRequest);
            if (rendered != null)
                return rendered;
            return fileRequest?.Load();
        }

        /// <summary>
        /// Returns a copy of the thumbnail, or null plus a deferred file request, or null alone.
        /// Example with a rendered size of 512: a 512-wide thumbnail is copied; a 128-wide
        /// thumbnail of a full-size render gives a request for its cache file; an incompatible or
        /// upscaled thumbnail gives nothing.
        /// </summary>
        internal static Bitmap GetFullRenderedThumbnail(MaterialListItem item, out RenderedPreviewFileRequest fileRequest)
        {
            fileRequest = null;
            var thumbnail = item?.Thumbnail;
            if (thumbnail == null)
                return null;

            if (item.IncompatiblePreview)
                return null;
            if (MaterialPreviewUpscaleHook.IsUpscaledImage(thumbnail))
                return null;

            var renderedSize = MaterialPreviewUpscaleHook.RenderedPreviewSize;
            // Materials that are not full-size rendered use the thumbnail at its current size.
            if (!MaterialPreviewUpscaleHook.IsFullSizeRendered(item.MaterialInfo) || thumbnail.Width >= renderedSize)
                return new Bitmap(thumbnail);

            var cacheFile = item.DependentFiles?.CacheFile;
            if (string.IsNullOrWhiteSpace(cacheFile))
                return null;
            // Rendering counts as enabled when the minimum rendered preview size is positive;
            // RenderedPreviewFileRequest.Load relies on this.
            fileRequest = new RenderedPreviewFileRequest(cacheFile, renderedSize,
                MaterialPreviewUpscaleHook.MinimumRenderedPreviewSize > 0);
            return null;
        }

        public bool WriteRenderedMaterialPreview(long materialCustAttrib, string renderer, Image image,
            MaterialPreviewStamp? expectedStamp = null)
        {
            // Needs an image, a nonzero CustAttrib and a renderer.
            if (image == null || materialCustAttrib == 0 || string.IsNullOrWhiteSpace(renderer))
                return false;

            if (!IsDatabaseAvalible)
                return false;

            try
            {
                var materialDataId = DbService.GetMaterialDataItemID(materialCustAttrib);
                if (materialDataId == null)
                    return false;

                // If no JPEG encoder exists, EncodeJpeg returns null and WriteMaterialImage
                // rejects the write.
                return WriteMaterialImage(materialDataId.Value, renderer, EncodeJpeg(image), null,
                    expectedStamp: expectedStamp);
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e, Logging.GetCurrentMethod());
                return false;
            }
        }

        private bool AddMaterialImage(MaterialListItem item, string renderer, long? materialDataId,
            long timeStamp = 0)
        {
            if (item?.Thumbnail == null || materialDataId == null)
                return false;

            bool saved;
            // The bitmap is disposed after encoding.
            using (var outputImage = GetFullRenderedPreview(item))
            {
                if (outputImage == null)
                    return false;

                saved = WriteMaterialImage(materialDataId.Value, renderer, EncodeJpeg(outputImage), null,
                    timeStamp);
            }

            // Marks the item so TryCreate does not snapshot it again.
            if (saved)
                item.PreviewPersisted = true;
            return saved;
        }

        /// <summary>
        /// Writes each snapshot's resolved image as JPEG if its stamp is still current, and returns
        /// the count written. A failure on one snapshot is logged and the loop goes on. The
        /// snapshots are not disposed here.
        /// </summary>
        public int UpdateMaterialPreviews(IList<MaterialPreviewSnapshot> snapshots, string renderer)
        {
            if (snapshots == null || snapshots.Count == 0 || string.IsNullOrWhiteSpace(renderer))
                return 0;
            if (!IsDatabaseAvalible)
                return 0;

            var updated = 0;
            foreach (var snapshot in snapshots)
            {
                try
                {
                    // May read the cache file now, at most once per snapshot.
                    var bitmap = snapshot?.ResolveImage();
                    if (bitmap == null)
                        continue;
                    var materialDataId = DbService.GetMaterialDataItemID(snapshot.CustAttrib);
                    if (materialDataId == null)
                        continue;
                    var payload = EncodeJpeg(bitmap);
                    var saved = WriteMaterialImage(materialDataId.Value, renderer, payload, null,
                        expectedStamp: snapshot.Stamp);
                    if (saved) updated++;
                }
                catch (Exception localE)
                {
                    Logging.Instance.Error(localE, Logging.GetCurrentMethod() ?? "");
                }
            }

            // The timer is reset once for the whole batch, and only if something was written.
            if (updated > 0)
                DbListener?.ResetTime();

            return updated;
        }

        public bool WriteMaterialPreview(long materialCustAttrib, string renderer,
            byte[] originalJpeg, byte[] upscaledJpeg, byte[] expectedOriginalJpeg = null,
            MaterialPreviewStamp? expectedStamp = null)
        {
            // Requires upscaled bytes and a renderer. The bytes stored are originalJpeg, or
            // expectedOriginalJpeg when originalJpeg is null.
            if (upscaledJpeg == null || upscaledJpeg.Length == 0 || string.IsNullOrWhiteSpace(renderer))
                return false;

            if (materialCustAttrib == 0)
                return false;

            if (!IsDatabaseAvalible)
                return false;

            try
            {
                var materialDataId = DbService.GetMaterialDataItemID(materialCustAttrib);
                if (materialDataId == null)
                    return false;

                var saved = WriteMaterialImage(materialDataId.Value, renderer, originalJpeg, upscaledJpeg,
                    0, expectedOriginalJpeg, expectedStamp);
                // The timer is reset only after a successful write.
                if (saved)
                    DbListener?.ResetTime();

                return saved;
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e, Logging.GetCurrentMethod() ?? "");
                return false;
            }
        }

        /// <summary>
        /// Serialized because the existence check and the following INSERT/UPDATE form
        /// one logical operation and must never interleave.
        /// </summary>
        private bool WriteMaterialImage(long materialDataId, string renderer,
            byte[] originalJpeg, byte[] upscaledJpeg, long timeStamp = 0,
            byte[] expectedOriginalJpeg = null, MaterialPreviewStamp? expectedStamp = null)
        {
            // With neither image there is nothing to store.
            if (originalJpeg == null && upscaledJpeg == null)
                return false;
            // Without a new original, an expected original is required, since that is what gets
            // written back.
            if (originalJpeg == null && expectedOriginalJpeg == null)
                return false;

            lock (MaterialImageWriteLock)
            {
                // The stamp is checked inside the lock that deletions hold while raising epochs. A
                // deletion either comes first and this write is dropped, or comes after and
                // removes the written row.
                if (expectedStamp.HasValue && !IsPreviewStampCurrent(expectedStamp.Value))
                {
                    Logging.Instance.TraceDebug(
                        $"{Logging.GetCurrentMethod()}: preview invalidated meanwhile, stale write dropped, MaterialDataId={materialDataId}");
                    return false;
                }
                // Without a new original, the expected one is written back, once it is found still
                // stored.
                return WriteMaterialImageLocked(materialDataId, renderer, originalJpeg ?? expectedOriginalJpeg,
                    timeStamp, expectedOriginalJpeg);
            }
        }

        private bool WriteMaterialImageLocked(long materialDataId, string renderer,
            byte[] originalJpeg, long timeStamp, byte[] expectedOriginalJpeg = null)
        {
            if (originalJpeg == null)
                return false;

            // A timestamp of zero means now.
            timeStamp = timeStamp == 0 ? TimeUtils.UnixTime.GetNowUnixTimestamp() : timeStamp;
            // Finds the material's image row by data id only. The first row found is the one
            // compared and updated, whatever its renderer.
            var sqlQuery = $"SELECT {Column.ID}, {Column.Image} FROM {Tables.matrenderimage} " +
                           $" WHERE {Column.MaterialDataId}={materialDataId}";
            using var dTable = DbService.DbConnector.GetTable(sqlQuery);
            var exists = dTable != null && dTable.Rows.Count > 0;
            // A write made for an expected original is dropped once another image has replaced it.
            if (expectedOriginalJpeg != null &&
                (!exists || !expectedOriginalJpeg.SequenceEqual(dTable.Rows[0].Field<byte[]>(Column.Image) ?? Array.Empty<byte>())))
                return false;

            string query;
            var parameters = new List<DbParameter>
            {
                DbService.DbConnector.GetDbParameter($"@{Column.Image}", originalJpeg),
                DbService.DbConnector.GetDbParameter($"@{Column.Renderer}", renderer)
            };
            // Updates the existing row, renderer included, or inserts a new one.
            if (exists)
            {
                var rowId = dTable.Rows[0].Field<long>(Column.ID);
                query = $"UPDATE {Tables.matrenderimage} SET {Column.Timestamp}={timeStamp}, {Column.Renderer}=@{Column.Renderer}, " +
                        $"{Column.Image}=@{Column.Image}" +
                        $" WHERE {Column.ID}={rowId}";
            }
            else
            {
                query = $" INSERT INTO {Tables.matrenderimage} ({Column.Timestamp}, {Column.Renderer}, {Column.Image}, {Column.MaterialDataId})" +
                        $" VALUES ({timeStamp}, @{Column.Renderer}, @{Column.Image}, {materialDataId});";
            }

            try
            {
                var result = DbService.DbConnector.UpdateTable(new List<string> { query }, parameters);
                // Success needs the connector to report success and at least one changed row.
                return result.IsSuccess && result.AffectedRows > 0;
            }
            catch (Exception localE)
            {
                Logging.Instance.Error(localE, query);
                return false;
            }
        }

        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            var codecs = ImageCodecInfo.GetImageEncoders();
            // Returns the first encoder whose format id matches, or null when none does.
            return codecs.FirstOrDefault(codec => codec.FormatID == format.Guid);
        }

        public static byte[] EncodeJpeg(Image image)
        {
            var encoder = GetEncoder(ImageFormat.Jpeg);
            // Without a JPEG encoder the result is null, not an exception.
            if (encoder == null)
                return null;

            using var stream = new MemoryStream();
            using (var encoderParameters = new EncoderParameters(1))
            {
                encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, JPEG_QUALITY);
                // Saves into memory at the configured quality.
                image.Save(stream, encoder, encoderParameters);
            }

            return stream.ToArray();
        }

        /// <summary>
        /// Removes material rows by id, either from one plain Favorites category or, for other
        /// parents, with no parent id.
        /// </summary>
        public void RemoveMaterials(FolderBase parentNode, List<long> dbIndexes)
        {
            // Null or empty ids, or no parent, remove nothing.
            if (dbIndexes == null || dbIndexes.Count == 0 || parentNode == null)
                return;

            if (parentNode is SmartCategory)
                return;

            // Plain Favorites categories remove only their own links and must be saved; an unsaved
            // one throws NullReferenceException.
            if (parentNode is Favorites && !parentNode.Flags.HasAnyEnum(NodeFlags.AllToolkitFile, NodeFlags.MaterialLibrary))
            {
                if (parentNode.DbIndex < 1)
                    throw new NullReferenceException();
                DbService.RemoveMaterials(dbIndexes, parentNode.DbIndex);
            }
            else
                DbService.RemoveMaterials(dbIndexes, null);

            DbListener?.ResetTime();
        }

        public string GetMatLibHash(FolderBase matNode)
        {
            // An unsaved or missing node gives null.
            if (matNode == null || matNode.DbIndex < 1)
                return null;

            using var dTable = GetNodeData(matNode.DbIndex);
            if (dTable == null || dTable.Rows.Count == 0)
                return null;

            // The library stamp is stored in the HashData column of the directorydata row.
            return dTable.Rows[0].Field<string>(Column.HashData);
        }

        /// <summary>
        /// Deletes every stored preview of the materials under the library and returns the deleted
        /// row count through deleted.
        /// </summary>
        public bool DeleteMaterialPreviews(FolderBase matNode, out int deleted)
        {
            deleted = 0;
            if (matNode == null || matNode.DbIndex < 1 || DbService?.DbConnector == null)
                return false;

            var sqlQuery = $"DELETE FROM {Tables.matrenderimage} WHERE {Column.MaterialDataId} IN " +
                           $"(SELECT {Column.MaterialDataId} FROM {Tables.material} WHERE {Column.ParentId} = {matNode.DbIndex});";

            lock (MaterialImageWriteLock)
            {
                // Epochs are raised before the DELETE and inside the lock, so snapshots taken
                // earlier fail their stamp check instead of restoring previews.
                InvalidateLibraryPreviewEpochs(matNode.DbIndex);
                try
                {
                    var result = DbService.DbConnector.UpdateTable(new List<string> { sqlQuery }, null);
                    if (!result.IsSuccess)
                        return false;

                    // AffectedRows is the number of preview rows removed.
                    deleted = result.AffectedRows;
                    DbListener?.ResetTime();
                    return true;
                }
                catch (Exception localE)
                {
                    Logging.Instance.Error(localE, sqlQuery);
                    return false;
                }
            }
        }

        public bool DeleteMaterialPreview(MaterialListItem item)
        {
            if (item?.MaterialInfo == null)
                return false;

            return DeleteMaterialPreview(item.MaterialInfo.CustAttrib);
        }

        public bool DeleteMaterialPreview(int custAttrib)
        {
            if (DbService?.DbConnector == null)
                return false;

            // Zero matches no material data, so this reports success with nothing deleted.
            if (custAttrib == 0)
                return true;

            // Matches data rows by the HashData column, where the CustAttrib is stored, formatted
            // with the invariant culture.
            var sqlQuery = $"DELETE FROM {Tables.matrenderimage} WHERE {Column.MaterialDataId} IN " +
                           $"(SELECT {Column.ID} FROM {Tables.materialdata} " +
                           $"WHERE {Column.HashData}={custAttrib.ToString(CultureInfo.InvariantCulture)});";

            lock (MaterialImageWriteLock)
            {
                // The epoch is raised even if the DELETE then fails.
                InvalidatePreviewEpoch(custAttrib);
                try
                {
                    if (!DbService.DbConnector.UpdateTable(new List<string> { sqlQuery }, null).IsSuccess)
                        return false;

                    DbListener?.ResetTime();
                    return true;
                }
                catch (Exception localE)
                {
                    Logging.Instance.Error(localE, sqlQuery);
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes the previews of many materials by CustAttrib, raising each one's epoch first.
        /// </summary>
        public bool DeleteMaterialPreviews(IEnumerable<int> custAttribs)
        {
            if (DbService?.DbConnector == null)
                return false;

            // Zeros and duplicates are dropped, and an empty result counts as success.
            var custAttribList = custAttribs?.Where(custAttrib => custAttrib != 0).Distinct().ToList();
            if (custAttribList == null || custAttribList.Count == 0)
                return true;

            var queries = new List<string>();
            // Builds one DELETE per batch of BatchSize values and sends them together.
            for (var skip = 0; skip < custAttribList.Count; skip += BatchSize)
            {
                var batch = string.Join(",", custAttribList.Skip(skip).Take(BatchSize)
                    .Select(custAttrib => custAttrib.ToString(CultureInfo.InvariantCulture)));
                queries.Add($"DELETE FROM {Tables.matrenderimage} WHERE {Column.MaterialDataId} IN " +
                            $"(SELECT {Column.ID} FROM {Tables.materialdata} WHERE {Column.HashData} IN ({batch}));");
            }

            lock (MaterialImageWriteLock)
            {
                foreach (var custAttrib in custAttribList)
                    InvalidatePreviewEpoch(custAttrib);

                try
                {
                    if (!DbService.DbConnector.UpdateTable(queries, null).IsSuccess)
                        return false;

                    DbListener?.ResetTime();
                    return true;
                }
                catch (Exception localE)
                {
                    Logging.Instance.Error(localE, string.Join(Environment.NewLine, queries));
                    return false;
                }
            }
        }

        private void InvalidateLibraryPreviewEpochs(long libraryDbIndex)
        {
            // Reads the HashData values of the materials under the library so each one can be
            // invalidated.
            var sqlQuery = $"SELECT {Tables.materialdata}.{Column.HashData} FROM {Tables.material} " +
                           $"INNER JOIN {Tables.materialdata} ON {Tables.materialdata}.{Column.ID}={Tables.material}.{Column.MaterialDataId} " +
                           $"WHERE {Tables.material}.{Column.ParentId}={libraryDbIndex}";
            try
            {
                using var dTable = DbService.DbConnector.GetTable(sqlQuery);
                // For a table with at least one column, each non-null value is invalidated and the
                // method returns. A null table or a failed query falls through to the global bump.
                if (dTable != null && dTable.Columns.Count > 0)
                {
                    foreach (DataRow row in dTable.Rows)
                    {
                        var value = row[0];
                        if (value != null && value is not DBNull)
                            InvalidatePreviewEpoch(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    }

                    return;
                }
            }
            catch (Exception localE)
            {
                Logging.Instance.Error(localE, sqlQuery);
            }

            // The affected materials are unknown: every outstanding stamp becomes stale.
            Interlocked.Increment(ref _globalPreviewEpoch);
        }

        private static void InvalidatePreviewEpoch(long custAttrib)
        {
            // Stores 1 on the first bump and adds one afterwards; each call makes stamps captured
            // earlier for that key stale.
            _materialPreviewEpochs.AddOrUpdate(custAttrib, 1, static (_, epoch) => epoch + 1);
        }

        public bool UpdateMatLibHash(FolderBase matNode)
        {
            if (matNode == null || matNode.DbIndex < 1 || matNode is not MaterialLibrary)
                return false;

            // The stamp is computed from the library path; null means none could be made.
            var hash = MatLibStamp.ForDatabase(matNode.Name);
            if (hash == null)
                return false;

            var connector = DbService?.DbConnector;
            if (connector == null)
                return false;

            // The directorydata row is found through the directory row's DirectoryDataId.
            var sqlQuery = $"UPDATE {Tables.directorydata} SET {Column.HashData}=@{Column.HashData} " +
                           $"WHERE {Tables.directorydata}.{Column.ID}=(SELECT {Column.DirectoryDataId} FROM {Tables.directory} WHERE {Tables.directory}.{Column.ID}={matNode.DbIndex} LIMIT 1 )";
            var parameters = new List<DbParameter>
            {
                connector.GetDbParameter($"@{Column.HashData}", hash)
            };
            var result = connector.UpdateTable(sqlQuery, parameters, true);
            if (result)
                DbListener?.ResetTime();
            return result;
        }

        public long? GetMaterialDataItemID(MaterialListItem item)
        {
            if (item == null)
                return null;

            return GetMaterialDataItemID(item.DbIndex, item.MaterialInfo.CustAttrib);
        }

        public long? GetMaterialDataItemID(long matDbIndex, int custAttrib)
        {
            // Starts at 0, so with neither a saved index nor a positive CustAttrib the result is 0
            // rather than null.
            long? dataId = 0;
            // The material row's index takes precedence over the CustAttrib.
            if (matDbIndex > 0)
            {
                var sqlQuery = $"SELECT {Column.MaterialDataId} FROM {Tables.material} " +
                               $" WHERE {Column.ID}={matDbIndex} ";
                dataId = DbService.GetValue<long?>(sqlQuery, Column.MaterialDataId);
            }
            else if (custAttrib > 0)
            {
                var sqlQuery = $"SELECT {Column.ID} FROM {Tables.materialdata} " +
                               $" WHERE {Column.HashData}={custAttrib} ";
                dataId = DbService.GetValue<long?>(sqlQuery, Column.ID);
            }

            return dataId;
        }

        public void DeleteNode(FolderBase node)
        {
            if (node == null)
                return;

            // Only system folders, libraries and catalogs are deleted; other node types only reset
            // the timer.
            switch (node)
            {
                case ISystemFolder:
                case MaterialLibrary:
                    // System folders and libraries are removed by name.
                    DbService.DeleteNode(node.Name);
                    break;
                case Catalog:
                case DemoCatalog:
                    // Catalogs are removed by id from directorydata.
                    DbService.RemoveNodes(new[] { node.DbIndex }, Tables.directorydata);
                    break;
            }

            DbListener?.ResetTime();
        }

        public void RemoveNode(FolderBase node)
        {
            if (node == null)
                return;

            // Removes the directory row by id, whatever the node type.
            DbService.RemoveNodes(new[] { node.DbIndex }, Tables.directory);
            DbListener?.ResetTime();
        }

        /// <summary>
        /// Reports whether any directory row names this one as its parent; unsaved ids and a
        /// missing connector give false.
        /// </summary>
        public bool HasChildDirectories(long dbIndex)
        {
            if (dbIndex < 1 || DbService?.DbConnector == null)
                return false;

            var queryString = $"SELECT COUNT(*) FROM {Tables.directory} WHERE {Column.ParentId} = {dbIndex};";
            var count = DbService.DbConnector.GetVar(queryString, 0, null);
            return count != null && Convert.ToInt64(count) > 0;
        }

        /// <summary>
        /// Moves a saved node. It reads the stored category, updates parent, category and position,
        /// moves children to the new category if it changed, renames, then rewrites sibling
        /// positions. A node without a stored row is left alone.
        /// </summary>
        public void MoveNode(FolderBase node, string oldPath)
        {
            if (!IsDataBaseNode(node))
                return;

            var type = ConvertToDbCategory(GetTreeType(node));
            var queryString = $"SELECT {Column.Category} FROM {Tables.directory} WHERE {Column.ID} = {node.DbIndex};";

            using var dTable = DbService.DbConnector.GetTable(queryString);
            DbCategory dbType;
            if (dTable != null && dTable.Rows.Count > 0)
            {
                dbType = (DbCategory)dTable.Rows[0].Field<long>(Column.Category);
            }
            else
            {
                return;
            }

            DbService.MoveNode(node.DbIndex, GetParentId(node), type, node.Index);
            // A category change is pushed down to every database child.
            if (dbType != type)
                UpdateNodesCategory(node, type);
            // Catalogs are renamed by name alone; other nodes also pass the old path.
            if (node is Catalog)
                DbService.UpdateNodeRename(node.DbIndex, node.Name);
            else
                DbService.UpdateNodeRename(node.DbIndex, node.Name, oldPath);

            UpdateNodesIndex(node);
            DbListener?.ResetTime();
        }

        public void UpdateNodeIndex(FolderBase node)
        {
            if (!IsDataBaseNode(node))
                return;

            var type = ConvertToDbCategory(GetTreeType(node));
            var queryString = $"SELECT {Column.Category} FROM {Tables.directory} WHERE {Column.ID} = {node.DbIndex};";
            using var dTable = DbService.DbConnector.GetTable(queryString);
            // The position is written only for a stored node, but sibling indexes are rewritten
            // either way.
            if (dTable is { Rows.Count: > 0 })
                DbService.MoveNode(node.DbIndex, GetParentId(node), type, node.Index);
            UpdateNodesIndex(node);
        }

        /// <summary>
        /// Gives every database-backed descendant the new category, keeping each under its current
        /// parent and position.
        /// </summary>
        private void UpdateNodesCategory(FolderBase node, DbCategory dbNewCategory)
        {
            if (!IsDataBaseNode(node))
                return;
            foreach (TreeNode currNode in node.Nodes)
            {
                if (currNode is not FolderBase subNode || !IsDataBaseNode(subNode))
                    continue;
                DbService.MoveNode(subNode.DbIndex, node.DbIndex, dbNewCategory, subNode.Index);
                UpdateNodesCategory(subNode, dbNewCategory);
            }

            DbListener?.ResetTime();
        }

        private void UpdateNodesIndex(FolderBase node)
        {
            // A DefaultNode placeholder as the last child means the parent has not loaded its
            // children. They are loaded first, so real indexes are written.
            if (node.Parent != null && node.Parent.Nodes.Count > 0 &&
                node.Parent.Nodes[node.Parent.Nodes.Count - 1] is DefaultNode)
                node.Parent.UpdateNodes(true);
            var nodes = node.Parent == null ? node.TreeView.Nodes : node.Parent.Nodes;
            // Maps each sibling's DbIndex to its current position, starting with this node.
            var dbNodeIndexes = new Dictionary<long, int> { { node.DbIndex, node.Index } };
            if (nodes.Count > 1)
            {
                foreach (TreeNode currNode in nodes)
                {
                    if (currNode is FolderBase subNode)
                        dbNodeIndexes[subNode.DbIndex] = subNode.Index;
                }
            }

            DbService.UpdateNodesIndex(dbNodeIndexes);
            DbListener?.ResetTime();
        }


        /// <summary>
        /// Stores a copy of the node as a new row, copies a Favorites node's links from the source,
        /// and repeats this for each child of a catalog.
        /// </summary>
        public bool CopyNode(FolderBase node)
        {
            if (!IsDataBaseNode(node))
                return false;

            // Kept before AddNode, because AddNode replaces DbIndex with the new row's id.
            var sourceId = node.DbIndex;
            // The smart query is reloaded from the source row, so the copy stores the saved query.
            if (node is SmartCategory copiedSmart && sourceId > 0)
                RefreshSmartCategoryQuery(copiedSmart, sourceId);

            var addedId = AddNode(node);
            if (!addedId.HasValue)
                return false;
            if (node is Favorites && sourceId > 0)
                CopyShortCuts(node, sourceId, null);
            if (node is Catalog)
            {
                foreach (TreeNode currNode in node.Nodes)
                {
                    if (currNode is FolderBase subNode)
                        CopyNode(subNode);
                }
            }

            DbListener?.ResetTime();
            return true;
        }

        private void RefreshSmartCategoryQuery(SmartCategory node, long sourceId)
        {
            try
            {
                // A null or invalid query leaves the node's query as it is.
                var query = SearchRequest.FromJson(DbService?.GetSmartCategoryQuery(sourceId));
                if (query != null)
                    node.Query = query;
            }
            catch (Exception e)
            {
                Logging.Instance.Error(e, $"CopyNode: query of Smart Category {sourceId} was not read");
            }
        }


        public void UpdateNodeRename(FolderBase node, string oldPath, string newPath = null)
        {
            if (node == null)
                return;

            // Catalogs rename to their node name; other nodes need an old path.
            var isCatalog = node is Catalog;
            if (!isCatalog && string.IsNullOrWhiteSpace(oldPath))
                return;
            var dbIndex = node.DbIndex;
            // Bitwise OR evaluates both sides. A blank new path or a catalog takes node.Name.
            // Example: a folder with newPath null takes node.Name, and a catalog ignores any
            // newPath.
            newPath = string.IsNullOrWhiteSpace(newPath) | isCatalog ? node.Name : newPath;
            void UpdateRename()
            {
                if (isCatalog)
                {
                    DbService.UpdateNodeRename(dbIndex, newPath);
                }
                else
                {
                    DbService.UpdateNodeRename(dbIndex, newPath, oldPath);
                }

                DbListener?.ResetTime();
            }

            // Waits for queued file operations so renames apply in order; after a timeout, the
            // rename is queued instead.
            if (WaitFileOperations(30000))
            {
                UpdateRename();
                return;
            }

            Logging.Instance.Warn("UpdateNodeRename: file operations queue is still busy - folder rename is queued");
            EnqueueFileOperation(UpdateRename);
        }

        public void CopyShortCuts(FolderBase parentNode, long oldParentId, List<string> shortcutPaths)
        {
            // Nothing is copied to a node that cannot hold files.
            if (!CanHoldFiles(parentNode))
                return;
            DbService.CopyShortCuts(oldParentId, parentNode.DbIndex, shortcutPaths);
            DbListener?.ResetTime();
        }

        public void CopyShortCuts(FolderBase parentNode, FolderBase oldParent, List<string> shortcutPaths)
        {
            if (!CanHoldFiles(parentNode) || parentNode.DbIndex < 1)
                return;
            // When the old parent is not a saved plain Favorites category, the paths are added as
            // new links instead of copied.
            if (oldParent is not Favorites || oldParent.DbIndex < 1 || oldParent.Flags.HasAnyEnum(NodeFlags.AllToolkitFile, NodeFlags.MaterialLibrary))
            {
                AddShortCuts(parentNode, shortcutPaths);
                return;
            }

            // The overload called here also resets the timer.
            CopyShortCuts(parentNode, oldParent.DbIndex, shortcutPaths);

            DbListener?.ResetTime();
        }

        public void MoveMaterialShortCuts(FolderBase parentNode, FolderBase oldParent, List<MaterialListItem> matItems)
        {
            // Only saved Favorites targets are accepted.
            if (parentNode is not Favorites || parentNode.DbIndex < 1)
                return;
            if (oldParent is not Favorites || oldParent.DbIndex < 1)
            {
                Logging.Instance.Error(Logging.GetCurrentMethod() + ": invalid oldParent (null)");
                return;
            }

            // Moves every material row under the old parent to the new one. When items are given,
            // only rows whose MaterialDataId matches one of theirs are moved.
            var sqlQuery = $"UPDATE {Tables.material} SET {Column.ParentId} = {parentNode.DbIndex} WHERE {Column.ParentId} = {oldParent.DbIndex}";
            var subMatsPresent = matItems != null && matItems.Count > 0;
            if (subMatsPresent)
            {
                var ids = matItems.Select(item => item.DbIndex);
                var selectOldestMaterials = $"SELECT {"subMat"}.{Column.MaterialDataId} FROM (SELECT {Column.MaterialDataId} " +
                                            $"FROM {Tables.material} WHERE {Column.ID} IN ({string.Join(",", ids)})) as {"subMat"}";
                sqlQuery += $" AND {Tables.material}.{Column.MaterialDataId} IN ({selectOldestMaterials})";
                try
                {
                    DbService.DbConnector.UpdateTable(sqlQuery, null, true);
                }
                catch (Exception localE)
                {
                    Logging.Instance.Error(localE);
                    // Errors are logged and rethrown to the caller.
                    throw;
                }
            }
            else
            {
                try
                {
                    DbService.DbConnector.UpdateTable(sqlQuery, null, true);
                }
                catch (Exception localE)
                {
                    Logging.Instance.Error(localE);
                    throw;
                }
            }


            DbListener?.ResetTime();
        }

        public long? AddNode(FolderBase node, bool includeSubnodes = false)
        {
            if (node == null || !IsDataBaseNode(node))
                return null;

            // GetParentId gives null for most nodes, and null is passed on as null. A 0 comes from
            // a parent or stored parent id of 0 and is replaced by 1.
            var parentId = GetParentId(node);
            if (parentId == 0)
                parentId = 1; //Main node can't find parentId. Then set to 1
            var type = ConvertToDbCategory(GetTreeType(node));
            var nodeType = GetNodeType(node);
            long? result = null;
            // Node types without a case, such as AiFavorites, add nothing and return null.
            switch (nodeType)
            {
                case DirectoryType.Directory:
                    result = DbService.AddDirectory(DirectoryType.Directory, node.Name, parentId, node.Index, type);
                    break;
                case DirectoryType.Catalog:
                    result = DbService.AddDirectory(DirectoryType.Catalog, node.Name, parentId, node.Index, type);
                    break;
                case DirectoryType.DemoCatalog:
                    result = DbService.AddDirectory(DirectoryType.DemoCatalog, node.Name, parentId, node.Index, type);
                    break;
                case DirectoryType.Recent:
                    result = DbService.AddDirectory(DirectoryType.Recent, node.Name, parentId, node.Index, type);
                    break;
                case DirectoryType.Favorites:
                    result = DbService.AddDirectory(DirectoryType.Favorites, node.Name, parentId, node.Index, type);
                    break;
                case DirectoryType.SmartCategory:
                    var query = (node as SmartCategory)?.Query;
                    // A Smart Category without a query is logged and not stored.
                    if (query == null)
                    {
                        Logging.Instance.Error($"AddNode: Smart Category '{node.Name}' has no query — not added");
                        break;
                    }
                    result = DbService.AddSmartCategory(node.Name, parentId, node.Index, type, query.ToJson());
                    break;
                case DirectoryType.MaterialLibrary:
                    result = DbService.AddDirectory(DirectoryType.MaterialLibrary, node.Name, parentId, node.Index, type);
                    break;
            }

            if (result == null)
                return null;
            // The node takes the new row's id.
            node.DbIndex = result.Value;
            // Catalog children are added recursively only when requested.
            if (includeSubnodes && node is Catalog)
            {
                foreach (TreeNode currNode in node.Nodes)
                {
                    if (IsDataBaseNode(currNode as FolderBase))
                        AddNode((FolderBase)currNode, true);
                }
            }

            DbListener?.ResetTime();
            return node.DbIndex;
        }

        public void FillTreeView(TreeviewAsset treeView)
        {
            treeView.BeginUpdate();

            // Material trees get a Scene Materials folder at the top, before the database folders.
            bool enableSceneMaterial = treeView.Type == AssetCategory.Materials;

            if (enableSceneMaterial)
            {
                FolderBase node = new SceneMaterialFolder("Scene Materials");
                node.UpdateNodes(true, true);
                treeView.Nodes.Insert(0, node);
            }

            // Rows with a null ParentId become top-level nodes.
            using var dTable = DbService.GetAllDirectories(ConvertToDbCategory(treeView.Type));
            RecurseFill(treeView, treeView.Nodes, dTable, null);
            treeView.EndUpdate();
            treeView.Refresh();
            DbListener?.ResetTime();
            Logging.Instance.Info($"FillTreeView {treeView} {treeView.Name}");
        }

        public void FillCategories(TreeviewAsset treeView, SkipNodes skipNodes = default)
        {
            // EndUpdate runs in finally, so a failure while filling does not leave the tree
            // frozen.
            treeView.BeginUpdate();
            try
            {
                using var dTable = DbService.GetAllCategories(ConvertToDbCategory(treeView.Type));
                RecurseFill(treeView, treeView.Nodes, dTable, null, skipNodes: skipNodes);
                AssignSmartCategoryQueries(treeView);
            }
            finally
            {
                treeView.EndUpdate();
            }

            treeView.Refresh();
            DbListener?.ResetTime();
            Logging.Instance.Info($"FillCategories {treeView} {treeView.Name}");
        }

        /// <summary>
        /// Loads the JSON query of every assigned Smart Category in one query.
        /// Ids are tree-specific: queries are loaded only for nodes of this tree.
        /// </summary>
        public void AssignSmartCategoryQueries(TreeviewAsset treeView)
        {
            // Nothing happens without a tree.
            if (treeView == null)
                return;

            // Collects Smart Categories at any depth, but does not search below AiFavorites nodes
            // or below a Smart Category.
            void CollectSmartCategories(TreeNodeCollection nodes, List<SmartCategory> result)
            {
                foreach (TreeNode node in nodes)
                {
                    if (node is SmartCategory sc)
                        result.Add(sc);
                    else if (node is not AiFavorites && node.Nodes.Count > 0)
                        CollectSmartCategories(node.Nodes, result);
                }
            }

            var categories = new List<SmartCategory>();
            CollectSmartCategories(treeView.Nodes, categories);
            if (categories.Count == 0)
                return;

            Dictionary<long, string> queries;
            try
            {
                // A failed load is logged and leaves every query as it was.
                queries = DbService.GetSmartCategoryQueries(ConvertToDbCategory(treeView.Type));
            }
            catch (Exception localE)
            {
                Logging.Instance.Error(localE,
                    $"{nameof(AssignSmartCategoryQueries)}: queries of {categories.Count} Smart Categories were not loaded");
                return;
            }

            foreach (var category in categories)
            {
                // An id missing from the result, or JSON that does not parse, sets the query to
                // null and logs a warning.
                category.Query = queries.TryGetValue(category.DbIndex, out var json)
                    ? SearchRequest.FromJson(json)
                    : null;
                if (category.Query == null)
                    Logging.Instance.Warn(
                        $"{nameof(AssignSmartCategoryQueries)}: Smart Category '{category.Name}' ({category.DbIndex}) has no valid query");
            }
        }

        /// <summary>
        /// Reconciles the AI categories of the category tree in place with the given
        /// category table and the set of categories that have files. Selected and current
        /// nodes are left untouched.
        /// </summary>
        /// <returns>False when the tree cannot be updated, or when a protected node kept
        /// part of the update from being applied.</returns>
        public bool RefreshAiCategories(TreeviewAsset treeView, DataTable categories,
            HashSet<long> categoriesWithFiles, out bool changed)
        {
            // Builds the desired tree detached and marks selected and current nodes, with their
            // ancestors, as protected. It then reconciles AI branches in place and restores
            // expansion and scroll position. Returns false on a disposed, updating or filtered
            // tree; changed reports whether the tree was touched.
            changed = false;
            if (treeView is not TreeviewCategory tree || tree.IsDisposed
                || tree.InUpdateMode || tree.IsFiltered)
                return false;

            var desired = new TreeNode();
            // SkipNodes(true) drops empty AiFavorites categories. The snapshot set replaces
            // database lookups, and subnode updates are skipped.
            RecurseFill(tree, desired.Nodes, categories, null, skipNodes: new SkipNodes(true),
                updateSubnodes: false, snapshotCategoriesWithFiles: categoriesWithFiles);

            var protectedNodes = new HashSet<TreeNode>();
            foreach (var protectedNode in tree.SelectedNodes.Cast<TreeNode>()
                         .Concat(new[] { tree.SelectedNode, tree.ListView?.CurrentNode })
                         .Where(node => node != null))
            {
                // Ancestors are protected too, so a protected node is never detached along with
                // its parent.
                for (var node = protectedNode; node != null; node = node.Parent)
                    protectedNodes.Add(node);
            }

            // protected by selection or current material category
            var protectedIds = new HashSet<long>(protectedNodes.OfType<FolderBase>()
                .Where(node => ReferenceEquals(node.TreeView, tree))
                .Select(node => node.DbIndex));

            // Saved so scrolling can be restored after nodes are removed.
            var topNode = tree.TopNode;

            var expanded = new List<TreeNode>();
            void CaptureExpanded(TreeNodeCollection nodes)
            {
                foreach (TreeNode node in nodes)
                {
                    if (node.IsExpanded)
                        expanded.Add(node);
                    CaptureExpanded(node.Nodes);
                }
            }

            // Expanded nodes are recorded before any change so they can be expanded again.
            CaptureExpanded(tree.Nodes);

            bool updating = false;
            bool complete = true;

            void UpdatingBegin()
            {
                // Enters update mode once, on the first real change. If nothing changes, the tree
                // never enters update mode and changed stays false.
                if (updating)
                    return;
                updating = true;
                tree.UpdatingAiCategories = true;
                tree.BeginUpdateRefresh();
            }

            bool HasProtectedDescendant(FolderBase node)
            {
                // Looks for a protected id anywhere in a desired subtree, since inserting that
                // subtree would create a second node for it.
                if (protectedIds.Contains(node.DbIndex))
                    return true;
                return node.Nodes.OfType<FolderBase>().Any(HasProtectedDescendant);
            }

            try
            {
                // Removes, replaces, renames and reorders nodes only inside AI branches. Other
                // nodes are only descended into, to reach AI branches below them.
                void Reconcile(TreeNodeCollection current, TreeNodeCollection desiredSiblings, bool inAiBranch)
                {
                    var desiredChildren = desiredSiblings.OfType<FolderBase>().ToArray();
                    var desiredIds = new HashSet<long>(desiredChildren.Select(node => node.DbIndex));

                    // A copy is iterated so removals do not disturb enumeration. A node missing
                    // from the desired set is removed only inside an AI branch or when it is
                    // AiFavorites.
                    foreach (var node in current.OfType<FolderBase>().ToArray())
                    {
                        if ((inAiBranch || node is AiFavorites) && !desiredIds.Contains(node.DbIndex))
                        {
                            // A protected node is kept, and the result is marked incomplete.
                            if (protectedNodes.Contains(node))
                                complete = false;
                            else
                            {
                                UpdatingBegin();
                                node.Remove();
                            }
                        }
                    }

                    for (int desiredIndex = 0; desiredIndex < desiredChildren.Length; desiredIndex++)
                    {
                        var next = desiredChildren[desiredIndex];
                        // Existing nodes are matched by DbIndex, not by name.
                        var existing = current.OfType<FolderBase>().FirstOrDefault(node => node.DbIndex == next.DbIndex);
                        bool inAi = inAiBranch || next is AiFavorites || existing is AiFavorites;

                        // A node whose class differs from the desired one is removed, and the
                        // desired node is inserted below.
                        if (inAi && existing != null && existing.GetType() != next.GetType())
                        {
                            if (protectedNodes.Contains(existing))
                            {
                                complete = false;
                                continue;
                            }

                            UpdatingBegin();
                            existing.Remove();
                            existing = null;
                        }

                        if (!inAi)
                        {
                            if (existing != null)
                                Reconcile(existing.Nodes, next.Nodes, false);
                            continue;
                        }

                        if (existing == null)
                        {
                            if (HasProtectedDescendant(next))
                            {
                                complete = false;
                                continue;
                            }

                            UpdatingBegin();
                            // The desired node is moved out of the detached tree into place.
                            // Math.Min clamps the index when earlier nodes are missing; for
                            // example, desiredIndex 3 with two current nodes inserts at 2.
                            next.Remove();
                            current.Insert(Math.Min(desiredIndex, current.Count), next);
                            continue;
                        }

                        // Name and text are copied onto the existing node, so it stays the same
                        // object.
                        if (existing.Name != next.Name || existing.Text != next.Text)
                        {
                            if (protectedNodes.Contains(existing))
                            {
                                complete = false;
                            }
                            else
                            {
                                UpdatingBegin();
                                existing.Name = next.Name;
                                existing.Text = next.Text;
                            }
                        }

                        if (existing.Index != desiredIndex)
                        {
                            if (protectedNodes.Contains(existing))
                            {
                                complete = false;
                            }
                            else
                            {
                                UpdatingBegin();
                                existing.Remove();
                                current.Insert(Math.Min(desiredIndex, current.Count), existing);
                            }
                        }

                        // Children are reconciled as part of an AI branch.
                        Reconcile(existing.Nodes, next.Nodes, true);
                    }
                }

                Reconcile(tree.Nodes, desired.Nodes, false);
            }
            finally
            {
                // changed is set even if reconciliation threw.
                changed = updating;
                if (updating)
                {
                    try
                    {
                        foreach (var node in expanded)
                        {
                            // Re-expands nodes that were expanded before and are still in this
                            // tree.
                            if (ReferenceEquals(node.TreeView, tree) && !node.IsExpanded)
                                node.Expand();
                        }

                        // Node removal can change view topology and clamp TreeView.TopNode.
                        if (ReferenceEquals(topNode?.TreeView, tree))
                            tree.TopNode = topNode;
                    }
                    finally
                    {
                        // Update mode ends in finally, even if restoring failed.
                        tree.EndUpdateRefresh();
                        tree.UpdatingAiCategories = false;
                    }
                }
            }

            return complete;
        }


        /// <summary>
        /// Fills treeNodes with nodes for the rows whose ParentId equals level (null for the top)
        /// and recurses for each node's children. The tree filter and SkipNodes can drop nodes.
        /// </summary>
        private void RecurseFill(TreeviewAsset treeView, TreeNodeCollection treeNodes,
            DataTable dTable, long? level,
            FolderBase parent = null, string fullPath = "", SkipNodes skipNodes = default,
            int currentLevel = 0, HashSet<long> snapshotCategoriesWithFiles = null, bool updateSubnodes = true)
        {
            // A null table or one without columns adds nothing.
            if (dTable == null || dTable.Columns.Count == 0)
                return;
            var addNodes = new List<FolderBase>();
            // With long? equality, a null level matches rows whose ParentId is null.
            var levelNodes = dTable.AsEnumerable().Where(row => row.Field<long?>(Column.ParentId) == level);
            if (!levelNodes.Any())
                return;

            // Skipping applies at the configured level, or, with SEARCH_ALL_SUBFOLDERS, at every
            // level below the top; in that mode the top level is never skipped.
            var skip = skipNodes.Enable && (skipNodes.Level == currentLevel
                                            || (skipNodes.Level == SEARCH_ALL_SUBFOLDERS && currentLevel > 0));
            HashSet<long> categoriesWithFiles = null;
            if (skip)
            {
                var categoryIds = levelNodes.Select(row => row.Field<long>(Column.ID)).ToList();
                // A supplied snapshot replaces the database query.
                categoriesWithFiles = snapshotCategoriesWithFiles ?? DbService.GetCategoriesWithFiles(categoryIds);
            }

            foreach (var row in levelNodes)
            {
                var node = MakeNode(row, parent, treeView.Type);
                if (node == null)
                    continue;
                // Without skipping, the set is null and this is false, but it is only read when
                // skipping.
                var hasDataOnCategory = categoriesWithFiles?.Contains(node.DbIndex) ?? false;

                var title = !string.IsNullOrWhiteSpace(fullPath) ? @$"{fullPath}\{node.Text}" : node.Text;
                // Take into account the tree pattern filter when recursing into subdirectories
                if (!treeView.FilterNode(node, title)) continue;

                // Children are filled first, so the skip test below can see whether the node has
                // any.
                RecurseFill(treeView, node.Nodes, dTable, node.DbIndex,
                    parent: node, fullPath: title, skipNodes: skipNodes, currentLevel: currentLevel + 1, snapshotCategoriesWithFiles: snapshotCategoriesWithFiles, updateSubnodes: updateSubnodes);

                var dirType = (DirectoryType)(int)row.Field<long>(Column.DirectoryType);
                if (skip && skipNodes.Types.Contains(dirType))
                {
                    // Skippable categories are kept only when they have files or child nodes.
                    var hasChildren = node.Nodes.Count > 0;
                    if (!hasDataOnCategory && !hasChildren)
                        continue;
                }

                addNodes.Add(node);
            }

            if (addNodes.Count == 0) return;

            // All nodes of a level are added in one call.
            treeNodes.AddRange(addNodes.Cast<TreeNode>().ToArray());

            if (updateSubnodes)
                treeNodes.UpdateSubnodes();
        }

        private static FolderBase MakeNode(DataRow row, FolderBase parent, AssetCategory treeType)
        {
            // Rows without a path make no node.
            var nodeName = row.Field<string>(Column.Path);
            if (string.IsNullOrWhiteSpace(nodeName))
                return null;
            FolderBase node = null;
            var nodeType = (DirectoryType)(int)row.Field<long>(Column.DirectoryType);
            switch (nodeType)
            {
                case DirectoryType.Directory:
                    if (treeType == AssetCategory.Materials)
                        node = new MaterialFolder(nodeName);
                    else
                        node = new SystemFolder(nodeName);

                    // Directory nodes get a DefaultNode placeholder child, which UpdateNodesIndex
                    // treats as not yet loaded.
                    node.Nodes.Add(new DefaultNode());
                    break;
                case DirectoryType.Catalog:
                    node = new Catalog(nodeName);
                    break;
                case DirectoryType.DemoCatalog:
                    node = new DemoCatalog(nodeName);
                    break;
                case DirectoryType.Favorites:
                    node = new Favorites(nodeName);
                    break;
                case DirectoryType.SmartCategory:
                    node = new SmartCategory(nodeName);
                    break;
                case DirectoryType.AiFavorites:
                    node = new AiFavorites(nodeName);
                    // The category prefix is left out when the grandparent is named Brands.
                    var skipCategoryPrefix = parent?.Parent != null
                                             && string.Equals(parent.Parent.Name, "Brands", StringComparison.OrdinalIgnoreCase);
                    node.Text = AiNameLocalization.GetCategoryName(nodeName, skipCategoryPrefix);
                    node.ToolTipText = string.Format(Localization.Properties.Resources.AiFavorites_TooltipFormat, node.Text);
                    break;
                case DirectoryType.Recent:
                    node = new RecentAssets(nodeName);
                    if (treeType == AssetCategory.Materials)
                        node.Text = Localization.Properties.Resources.Recent_RecentMaterials;
                    else
                        node.Text = Localization.Properties.Resources.Recent_RecentAssets;
                    node.ToolTipText = string.Empty;
                    break;
                case DirectoryType.MaterialLibrary:
                    // Material libraries are made only under a Catalog parent. Anywhere else,
                    // including with a null parent, the row makes no node.
                    if (parent is Catalog)
                        node = new MaterialLibrary(nodeName);
                    break;
                case DirectoryType.SaveAllowed:
                case DirectoryType.Version:
                // These directory types are never shown as nodes.
                case DirectoryType.RemoveFonts:
                    break;
                default:
                    // Unknown types are logged and give no node.
                    Logging.Instance.Error(new ArgumentOutOfRangeException(Logging.GetCurrentMethod(), nodeType.ToString()));
                    break;
            }

            if (node != null)
            {
                // The node's DbIndex is the row's ID.
                var dbIndex = row.Field<long>(Column.ID);
                node.DbIndex = dbIndex;
            }

            return node;
        }

        private static bool IsDataBaseNode(TreeNode node)
        {
            if (node == null)
                return false;

            // Libraries, catalogs, children of catalogs and top-level nodes of a tree count as
            // stored in the database.
            if (node is MaterialLibrary ||
                node is Catalog ||
            node.Parent is Catalog ||
                node is DemoCatalog ||
                (node.TreeView != null && node.TreeView.Nodes.Contains(node)))
                return true;

            return false;
        }

        private long? GetParentId(FolderBase node)
        {
            if (!IsDataBaseNode(node))
                return null;

            // Children of catalogs use the catalog's id.
            if (node.Parent is Catalog)
                return node.Parent.DbIndex;

            if (node.Parent is DemoCatalog)
                return node.Parent.DbIndex;

            if (node is MaterialLibrary)
            {
                if (node.Parent == null)
                {
                    // A detached library reads its parent from its own stored row.
                    using var dTable = GetNodeData(node.DbIndex);
                    if (dTable != null && dTable.Rows.Count > 0)
                    {
                        var parent = dTable.Rows[0].Field<long>(Column.ParentId);

                        return parent;
                    }

                    return null;
                }

                return node.Parent.DbIndex;
            }

            // Top-level nodes and any other node have no parent id.
            if (node.TreeView != null && node.TreeView.Nodes.Contains(node))
                return null;
            return null;
        }

        private static DirectoryType GetNodeType(TreeNode node)
        {
            // A null node throws NullReferenceException.
            if (node == null)
                throw new NullReferenceException();

            // The first matching pattern wins, so RecentAssets, AiFavorites and SmartCategory are
            // tested before Favorites. A node matching none is a Directory.
            return node switch
            {
                RecentAssets => DirectoryType.Recent,
                AiFavorites => DirectoryType.AiFavorites,
                SmartCategory => DirectoryType.SmartCategory,
                Favorites => DirectoryType.Favorites,
                Catalog => DirectoryType.Catalog,
                DemoCatalog => DirectoryType.DemoCatalog,
                MaterialLibrary => DirectoryType.MaterialLibrary,
                _ => DirectoryType.Directory
            };
        }

        private static AssetCategory GetTreeType(TreeNode node)
        {
            // Libraries are always materials. A node outside a tree gets AllTypes, which
            // ConvertToDbCategory does not map and throws for.
            if (node is MaterialLibrary)
                return AssetCategory.Materials;
            if (node?.TreeView == null)
                return AssetCategory.AllTypes;
            if (node.TreeView is TreeviewAsset treeView)
                return treeView.Type;
            throw new NullReferenceException(node.ToString());
        }
        /// <summary>
        /// Only the four asset categories map; any other value throws ArgumentException.
        /// </summary>
        public static DbCategory ConvertToDbCategory(AssetCategory assetType) => assetType switch
        {
            AssetCategory.Models => DbCategory.Models,
            AssetCategory.Materials => DbCategory.Materials,
            AssetCategory.Textures => DbCategory.Textures,
            AssetCategory.IES => DbCategory.IES,
            _ => throw new ArgumentException(assetType + ": Unknown category!")
        };

        public void UpdateDataBase(bool afterUpdate = false)
        {
            DbService.UpdateDataBase(afterUpdate);
            DbListener?.ResetTime();
        }

        public void CreateDataBase()
        {
            DbService.CreateDataBase();
            DbListener?.ResetTime();
        }

        public void DropTables(Tables tables)
        {
            DbService.DropTables(tables);
        }

        public void CreateTables(Tables tables)
        {
            DbService.CreateTables(tables);
            DbListener?.ResetTime();
        }

        public List<string> GetPaths(DbItemType type, int startLimit = 0, int limitTotal = -1)
        {
            return DbService.GetPaths(new[] { type }, startLimit, limitTotal);
        }

        public List<string> GetPaths(IEnumerable<DbItemType> types, int startLimit = 0, int limitTotal = -1)
        {
            return DbService.GetPaths(types, startLimit, limitTotal);
        }

        public void UpdatePaths(List<NameMapping> paths, Tables table, bool makeUnique)
        {
            // Converts the mappings to the service's mapping type.
            var databasePaths = new List<VelroRen.Core.Helpers.NameMapping>(paths.Count);
            foreach (var path in paths)
            {
                databasePaths.Add(new VelroRen.Core.Helpers.NameMapping(path.OldPath, path.NewPath));
            }

            DbService.UpdatePaths(databasePaths, table, makeUnique);
            DbListener?.ResetTime();
        }

        public int GetNumNodes(Tables tables = Tables.directory)
        {
            return DbService.GetNumNodes(tables);
        }

        public bool UpdateOption(string data, OptionId option)
        {
            // The timer is reset before the write.
            DbListener?.ResetTime();
            return DbService.UpdateOption(data, option);
        }

        public string GetOption(OptionId option)
        {
            return DbService.GetOption<string>(option, Column.Data);
        }

        /// <summary>
        /// Adds the node and, while level is not 0, its descendants with a positive DbIndex.
        /// Children with a zero or negative index are skipped along with their subtrees.
        /// SEARCH_ALL_SUBFOLDERS never reaches 0, so it goes to full depth.
        /// </summary>
        private static void GetSubNodes(FolderBase node, int level, List<long> nodeIds)
        {
            if (node == null)
                return;

            if (node.DbIndex > 0)
                nodeIds.AddUnique(node.DbIndex);

            if (level == 0)
                return;

            foreach (TreeNode currNode in node.Nodes)
            {
                if (currNode is FolderBase subNode)
                {
                    if (subNode.DbIndex > 0)
                        GetSubNodes(subNode, level - 1, nodeIds);
                }
            }
        }

        /// <summary>
        /// Walks up from the node, adding the id of every saved Favorites node on the way, the node
        /// itself included.
        /// </summary>
        private static void GetParentNodes(FolderBase node, ICollection<long> nodeIds)
        {
            var currentNode = node;
            while (currentNode != null)
            {
                if (currentNode is Favorites && currentNode.DbIndex > 0)
                    nodeIds.Add(currentNode.DbIndex);

                currentNode = currentNode.Parent;
            }
        }

        public void UpdateTable(string query)
        {
            DbService?.UpdateTable(query);
            // The timer is reset only for a non-blank query.
            if (!string.IsNullOrWhiteSpace(query))
                DbListener?.ResetTime();
        }

        public FolderBase GetNode(long nodeDbIndex)
        {
            FolderBase node = null;
            using (var dataRow = GetNodeData(nodeDbIndex))
            {
                if (dataRow is { Rows.Count: > 0 })
                {
                    // The stored Category value is cast to AssetCategory to choose the node
                    // class.
                    var type = (AssetCategory)(int)dataRow.Rows[0].Field<long>(Column.Category);
                    // The node is made without a parent. MakeNode makes libraries only under a
                    // catalog, so MaterialLibrary rows give null.
                    node = MakeNode(dataRow.Rows[0], null, type);
                }
            }

            return node;
        }

        public DataTable GetNodeData(long nodeDbIndex)
        {
            var query = $"SELECT * FROM {Tables.directory}" +
                        $" LEFT JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID}={Tables.directory}.{Column.DirectoryDataId}" +
                        $" WHERE {Tables.directory}.{Column.ID}={nodeDbIndex}";
            // Null when there is no service or connector; otherwise the caller disposes the table.
            return DbService?.DbConnector?.GetTable(query);
        }
    }
}
