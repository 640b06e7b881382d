/*
 * Connects a shell list view to the host's material libraries. It fills favourite material folders
 * from the tree database and drops stored previews when a library file's stamp changes. It answers
 * MAXScript navigation requests with list items built from host libraries, and when navigation
 * leaves a library it stores the rendered previews on a pool thread. Libraries loaded from files
 * sit in a static, path-keyed cache shared by every instance, which GetLibrary, Saved, IsCurrent
 * and Forget use only while locked on that dictionary. The constructor wires the handlers; when
 * the list view is disposed, isDisposed is set and the static MAXScript event is detached.
 */
using Autodesk.Max;
using Prinotix.Configuration;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static Prinotix.Manager.Settings.TreeDataBase;
using NavigateEventArgs = Prinotix.Manager.ShellControls.NavigateEventArgs;

namespace Prinotix.Manager
{
    public sealed class MaterialsCache
    {
        #region Fields

        private const bool SAVE_MATLIB_CACHE = false;
        /// <summary>
        /// At most this many previews are snapshotted each time navigation leaves a library; the
        /// rest are not stored that time.
        /// </summary>
        private const int PersistPreviewsLimit = 200;
        /// <summary>
        /// Set once the list view is disposed; the event handlers return early after that.
        /// </summary>
        private bool isDisposed = false;
        private readonly ShellListView _listView;
        private readonly PluginContext _properties;
        /// <summary>
        /// Maps a material's host handle to the cache library file it should be written to; filled
        /// only for materials whose cache file does not exist yet.
        /// </summary>
        private readonly ConcurrentDictionary<long, string> _processedMaterials;
        /// <summary>
        /// Shared by all instances and keyed by library path, ignoring case; guarded, together with
        /// _savedBefore, by locking this dictionary.
        /// </summary>
        private static readonly Dictionary<string, MaterialCache> _materialCache = new Dictionary<string, MaterialCache>(StringComparer.OrdinalIgnoreCase);
        /// <summary>A library file's date before the plug-in last saved it (what a save that keeps the date sets back).</summary>
        private static readonly Dictionary<string, DateTime> _savedBefore = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Constructor

        public MaterialsCache(ShellListView listView, PluginContext properties) {
            _listView = listView;
            _properties = properties;
            // Previews are persisted before navigation, while the current library's list and
            // images still exist.
            _listView.BeforeNavigate += ListView_PersistRenderedPreviews;
            _listView.GetItems += ListView_GetItems;
            _processedMaterials = new ConcurrentDictionary<long, string>();
            // The event is static, so it would keep this instance reachable; the Disposed handler
            // below removes the subscription.
            MaxScript.NavigateToMaterial += MaxScript_NavigateToMaterial;
            _listView.Disposed += (sender, e) => {
                isDisposed = true;
                MaxScript.NavigateToMaterial -= MaxScript_NavigateToMaterial;
            };
        }

        #endregion

        #region ListView Methods

        /// <summary>
        /// Favourite folders of the materials tree are filled entirely from the database and marked
        /// handled; library file nodes only get their stored previews checked, and all other nodes
        /// go to default handling.
        /// </summary>
        private void ListView_GetItems(object sender, GetItemsEventArgs e) {
            if (e.Node is Favorites favNode && favNode.TreeView is TreeviewAsset tv &&
                tv.Type == AssetCategory.Materials) {
                e.ListItems.AddRange(GetMaterialItems(favNode));
                e.Handled = true;
                return;
            }
            if (e.Node is MaterialLibrary matNode) {
                // A node without a database row has no stored previews or stamp to compare.
                if (matNode.DbIndex < 1) {
	                return;
                }
                InvalidatePreviewsIfLibraryChanged(matNode);
                // The event is marked handled only when items were already supplied; an empty list
                // lets the default loading run.
                e.Handled = e.ListItems.Count > 0;
            }
        }

        /// <summary>
        /// A materials preview depends on the material library it lives in. The tree database
        /// caches the previews together with a stamp of the library; while the stamp matches,
        /// the render step is skipped and the stored preview is reused.
        /// </summary>
        private void InvalidatePreviewsIfLibraryChanged(MaterialLibrary matNode) {
            try {
                TreeDataBase dataBase = _properties.DataBase;
                // Nothing is checked when the database is missing, unavailable or read-only, since
                // the new stamp could not be written.
                if (dataBase == null || !dataBase.IsDatabaseAvalible || dataBase.ReadOnly) {
                    return;
                }
                // Stamp of the library file as it is now.
                string newStamp = MatLibStamp.ForDatabase(matNode.Name);
                if (newStamp == null) {
                    // The library could not be read this time; never invalidate on that, the
                    // previews cached earlier may still be perfectly valid.
                    return;
                }
                string storedStamp = dataBase.GetMatLibHash(matNode);
                if (string.Equals(storedStamp, newStamp, StringComparison.Ordinal)) {
                    return;
                }
                if (MatLibStamp.IsLegacyDatabaseStamp(storedStamp, matNode.Name)) {
                    // Stamped by an older installation: adopt the new stamp so the check
                    // does not repeat.
                    dataBase.UpdateMatLibHash(matNode);
                    return;
                }
                // A blank stored stamp means nothing was recorded yet, so there is nothing to
                // invalidate and only the stamp is written below.
                if (!string.IsNullOrWhiteSpace(storedStamp)) {
                    // If the deletion fails, the old stamp stays, so the mismatch is found again
                    // and deletion retried on the next visit.
                    if (!dataBase.DeleteMaterialPreviews(matNode, out int deleted)) {
                        Logging.Instance.Error("Material library changed, but previews were not invalidated: " + matNode.Name);
                        return;
                    }
                    Logging.Instance.Info(string.Format("Material library changed, previews invalidated: {0} ({1})", matNode.Name, deleted));
                    // The list view's in-memory previews are dropped too; otherwise the stale
                    // images would still be shown.
                    _listView.CacheThread?.ForgetMaterialPreviews();
                }
                // Reached on a first stamp or after a successful deletion; recording the current
                // stamp makes the next visit match.
                dataBase.UpdateMatLibHash(matNode);
            } catch (Exception ex) {
                Logging.Instance.Error(ex, $"{Logging.GetCurrentMethod()} {matNode?.Name}");
            }
        }

        /// <summary>
        /// The materials of a library as list items: a library file's from the host's library it is
        /// loaded into, the scene's from the host's scene, the material editor's and the selected
        /// objects' from the handles that MAXScript gives.
        /// </summary>
        private void MaxScript_NavigateToMaterial(object sender, NavigateToMaterialEventArgs e) {
            // Returns when items were already supplied or the library is not an IMaterialLibrary.
            // A library file resolves through the path cache, the scene resolves to the host's
            // scene materials, and anything else resolves to null.
            if (isDisposed || e.MatItems.Length > 0 || e.MatLibrary is not IMaterialLibrary node) return;
            IMtlBaseLib library = e.MatLibrary switch {
                MaterialLibrary file => GetLibrary(file),
                SceneMaterialLibrary => GlobalInterface.Instance.COREInterface.SceneMtls,
                _ => null
            };
            IEnumerable<IMtlBase> materials;
            if (library != null) {
                // The host handle is a UIntPtr; it goes through ulong to long to be stored on the
                // node.
                node.AnimHandle = (long)(ulong)GlobalInterface.Instance.Animatable.GetHandleByAnim(library);
                // This is lazy: the library is read only when MatItems is built below.
                materials = Enumerable.Range(0, library.Count).Select(index => library[index]);
            } else if (e.MatLibrary is MaterialEditorLibrary or SelectedMaterialsLibrary) {
                // The editor and the selection have no host library object, so MAXScript returns
                // each material's handle as a string.
                string script = e.MatLibrary is MaterialEditorLibrary
                    ? "for m in meditMaterials collect (getHandleByAnim m) as string"
                    : "for o in selection where isProperty o #material and o.material != undefined collect (getHandleByAnim o.material) as string";
                // A null script result counts as no handles. A handle that does not parse, or that
                // is not a material or map, yields null and is filtered out below.
                materials = (MaxScript.OnExecuteMaxScript<string[]>(script) ?? Array.Empty<string>())
                    .Select(handle => ulong.TryParse(handle, out ulong value) ? GlobalInterface.Instance.Animatable.GetAnimByHandle((UIntPtr)value) as IMtlBase : null);
            } else {
                return;
            }
            // Nulls are dropped before numbering, so slots run 1, 2, 3 over the remaining
            // materials only. Items from the editor or the selection get parent handle 0.
            e.MatItems = materials.Where(mtl => mtl != null).Select((mtl, index) => {
                var item = CreateItem(mtl, index + 1, library == null ? 0 : node.AnimHandle, node);
                // Each item's custom attribute value is read through MAXScript, using the
                // material's own handle and the library name.
                item.MaterialInfo.CustAttrib = MaxScript.OnMaterialAttribute(sender, item.MaterialInfo.AnimHandle, AttributeEventArgs.Action.Read, e.MatLibrary.Name);
                return item;
            }).ToArray();
        }

        #endregion

        #region Materials Methods

        /// <summary>
        /// The host's library that holds a library file's materials: loaded once, and again after the
        /// file changed on disk; the node takes its handle. Null when the file is missing.
        /// </summary>
        internal static IMtlBaseLib GetLibrary(MaterialLibrary node) {
            // The library's file path is both the node name and the cache key.
            string path = node.Name;
            lock (_materialCache) {
                // A cached library is reused only if the file still matches it and the host still
                // resolves the stored handle to a library.
                if (_materialCache.TryGetValue(path, out MaterialCache cached) && IsCurrent(cached) &&
                    GlobalInterface.Instance.Animatable.GetAnimByHandle((UIntPtr)(ulong)cached.AnimHandle) is IMtlBaseLib loaded) {
                    node.AnimHandle = cached.AnimHandle;
                    return loaded;
                }
                // A missing file gives null; any cache entry for it is left in place.
                if (!File.Exists(path)) return null;
                // A fresh load makes the file on disk the reference, so any remembered pre-save
                // date no longer applies.
                _savedBefore.Remove(path);
                IMtlBaseLib library = GlobalInterface.Instance.MtlBaseLib.Create();
                using (IInterface9 core = GlobalInterface.Instance.UtilGetCOREInterface9()) {
                    core.LoadMaterialLib(path, library);
                }
                // The new handle is stored on the node, which is then passed to the cache entry.
                node.AnimHandle = (long)(ulong)GlobalInterface.Instance.Animatable.GetHandleByAnim(library);
                _materialCache[path] = new MaterialCache(path, node);
                return library;
            }
        }

        /// <summary>
        /// The library of that handle was saved to the file, whose date was <paramref name="before"/>: the
        /// loaded library stays the file's if it was so before, whether the save keeps the file's date or not;
        /// any other is loaded again from the file.
        /// </summary>
        internal static void Saved(long animHandle, string path, DateTime before) {
            lock (_materialCache) {
                if (!_materialCache.TryGetValue(path, out MaterialCache cached)) return;
                // The library counts as current when the pre-save date equals the date it was
                // cached with, or equals the pre-save date remembered from an earlier save.
                bool wasCurrent = cached.ModifiedTime == before || _savedBefore.TryGetValue(path, out DateTime kept) && kept == before;
                if (cached.AnimHandle == animHandle && wasCurrent) {
                    // Same library, still current: the entry is rebuilt for the saved file and the
                    // pre-save date is remembered, so IsCurrent also accepts a file whose date was
                    // set back to it.
                    _materialCache[path] = new MaterialCache(path, cached.MatLib);
                    _savedBefore[path] = before;
                } else {
                    // Another library was saved over the file, or this one was stale: the entry is
                    // dropped so that GetLibrary loads the file again.
                    _materialCache.Remove(path);
                    _savedBefore.Remove(path);
                }
            }
        }

        /// <summary>Whether the file is as the library was loaded or saved (a save may set the file's date back).</summary>
        private static bool IsCurrent(MaterialCache cached) =>
            !cached.IsChanged() || _savedBefore.TryGetValue(cached.Path, out DateTime before) && File.GetLastWriteTime(cached.Path) == before;

        /// <summary>The library file is loaded again from disk the next time it is asked for.</summary>
        internal static void Forget(string path) {
            lock (_materialCache) {
                _materialCache.Remove(path);
                _savedBefore.Remove(path);
            }
        }

        /// <summary>The list item of a material or map in a library (its slot counted from 1, as MAXScript does).</summary>
        internal static MaterialListItem CreateItem(IMtlBase mtl, int slot, long parentAnimHandle, IMaterialLibrary library) =>
            new(MaxLayers.Utilities.GetMaterialFullName(mtl), mtl.Name, library, MaterialInfo(mtl, slot, parentAnimHandle));

        /// <summary>What the lists and the material tree keep of a material or map: its kind, class, handle and slot, its bitmap's file.</summary>
        internal static Assets.Properties.Material MaterialInfo(IMtlBase mtl, int slot, long parentAnimHandle) {
            // Anything whose super class is not Material is treated as a texture map.
            var superClass = mtl.SuperClassID == SClass_ID.Material ? Assets.Properties.MaterialSuperClass.Material : Assets.Properties.MaterialSuperClass.TextureMap;
            long animHandle = (long)(ulong)GlobalInterface.Instance.Animatable.GetHandleByAnim(mtl);
            // HasSubs is true when any sub-texmap slot is filled; BitmapPath is empty unless the
            // map is a bitmap texture.
            return new Assets.Properties.Material(superClass, mtl.ClassName, animHandle, slot, parentAnimHandle) {
                HasSubs = Enumerable.Range(0, mtl.NumSubTexmaps).Any(index => mtl.GetSubTexmap(index) != null),
                BitmapPath = (mtl as IBitmapTex)?.MapName ?? string.Empty
            };
        }

        private IEnumerable<MaterialListItem> GetMaterialItems(FolderBase matNode) {
            List<MaterialListItem> result = new();

            // Index 0 means no database row; the list then stays empty, and it also stays empty
            // when the tree has no nodes.
            if (matNode != null && matNode.DbIndex != 0) {
                using DataTable dTable = _properties.DataBase.GetMaterials(matNode, Scene.Renderers.MeditRend);

                var tNodes = _listView.TreeView?.Nodes?.Cast<ShellTreeNode>().ToArray();
                if (tNodes != null) {
                    result = TreeDataBase.GetMaterialsFromDataBase(dTable, tNodes, out _, matNode);
                }
            }
            return result;
        }

        private void ListView_PersistRenderedPreviews(object sender, NavigateEventArgs e) {
            List<MaterialPreviewSnapshot> snapshots = null;
            try {
                // Skipped after disposal, without a database, outside the materials tree, on a
                // node that is not a library file, or when the file is gone.
                if (isDisposed || _properties?.DataBase == null) return;
                if (_listView.TreeView?.Type != AssetCategory.Materials ||
        _listView.CurrentNode is not MaterialLibrary node) return;
                if (!File.Exists(node.Name)) return;
                // Capture live rendered previews now, because the list and its images are
                // torn down as soon as navigation away from this library completes.
                var items = _listView.GetAllItems(false)?.OfType<MaterialListItem>();
                if (items == null) return;
                // From here on the snapshots must be disposed by their owner: this method's
                // finally block until the hand-off below, and the pool thread after it.
                snapshots = [];
                foreach (MaterialListItem item in items) {
                    // Bound the per-navigation work; previews beyond this are rendered on demand.
                    if (snapshots.Count >= PersistPreviewsLimit) break;
                    // Items that give no snapshot are skipped and do not count toward the limit.
                    MaterialPreviewSnapshot snapshot = MaterialPreviewSnapshot.TryCreate(item);
                    if (snapshot != null) {
                        snapshots.Add(snapshot);
                    }
                }
                if (snapshots.Count == 0) return;
                // The database and renderer are read here on the calling thread and captured for
                // the pool thread.
                TreeDataBase database = _properties.DataBase;
                string renderer = Scene.Renderers.MeditRend;
                var owned = snapshots;
                snapshots = null; // ownership transferred to the background store
                ThreadPool.QueueUserWorkItem(_ => {
                    try {
                        // The stored count is logged only when positive; errors are logged and not
                        // rethrown.
                        int stored = database.UpdateMaterialPreviews(owned, renderer);
                        if (stored > 0) {
                            Logging.Instance.Debug($"{nameof(ListView_PersistRenderedPreviews)}: {stored} preview(s) stored");
                        }
                    } catch (Exception exception) {
                        Logging.Instance.Error(exception, nameof(ListView_PersistRenderedPreviews));
                    } finally {
                        // The pool thread disposes every snapshot, whether storing succeeded or
                        // not.
                        foreach (MaterialPreviewSnapshot snap in owned) {
                            snap.Dispose();
                        }
                    }
                });
            } catch (Exception ex) {
                Logging.Instance.Error(ex, Logging.GetCurrentMethod());
            } finally {
                // Non-null only if an exception came before the hand-off, so the snapshots taken
                // so far are released here.
                if (snapshots != null) {
                    foreach (MaterialPreviewSnapshot snap in snapshots) {
                        snap.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Syncs the current library's list with the database. It makes sure the node has a row,
        /// removes materials no longer listed, updates known ones and adds new ones. It then queues
        /// materials that lack a cache file and asks MAXScript to save the library.
        /// </summary>
        private void ListView_BeforeNavigate(object sender, NavigateEventArgs e) {
            if (_listView.TreeView?.Type != AssetCategory.Materials || _listView.CurrentNode is not MaterialLibrary) return;
            var items = _listView.GetAllItems(false).Cast<MaterialListItem>().ToArray();
            if (items.Length == 0) return;
            var node = (MaterialLibrary)_listView.CurrentNode;
            if (!File.Exists(node.Name)) return;
            // A node with no index, or whose row is missing, is added to the database first.
            if (node.DbIndex < 1) {
                _properties.DataBase.AddNode((MaterialLibrary)_listView.CurrentNode, false);
            } else {
                using var dNodeData = _properties.DataBase.GetNodeData(node.DbIndex);
                if (dNodeData == null || dNodeData.Rows.Count == 0) {
                    _properties.DataBase.AddNode((MaterialLibrary)_listView.CurrentNode, false);
                }
            }
            // Example: the database holds ids 3, 5 and 8 and the list holds 3 and 8, so 5 is
            // removed.
            var deletedMaterials = GetDeletedMaterials(node);
            _properties.DataBase.RemoveMaterials(node, deletedMaterials);
            // Items with a positive database index count as known and are updated; the others are
            // new and are added.
            var materialItems = items.Where(item => item.DbIndex > 0 && !deletedMaterials.Contains(item.DbIndex)).Select(item => item).ToList();
            var newMaterialItems = items.Where(item => item.DbIndex < 1 && !deletedMaterials.Contains(item.DbIndex)).Select(item => item).ToList();
            List<MaterialListItem> allMaterialItems = new List<MaterialListItem>(materialItems);
            allMaterialItems.AddRange(newMaterialItems);
            foreach (var material in allMaterialItems) {
                // Only materials belonging to this library get their custom attribute refreshed; a
                // read of zero or less keeps the current value.
                if (material.ParentNode != node)
                    continue;
                int matAttrib = MaxScript.OnMaterialAttribute(_listView, material.MaterialInfo.AnimHandle, MaxOps.AttributeEventArgs.Action.Read, node.Name);
                if (matAttrib > 0) {
                    material.MaterialInfo.CustAttrib = matAttrib;
                }
            }
            // Both updated and added materials are written with the material editor's renderer.
            _properties.DataBase.UpdateMaterials(materialItems.ToArray(), node, MaxOps.Scene.Renderers.MeditRend);
            _properties.DataBase.AddMaterials(newMaterialItems.ToArray(), node, MaxOps.Scene.Renderers.MeditRend);
            materialItems.AddRange(newMaterialItems);
            foreach (MaterialListItem item in materialItems) {
                // Only items with a host handle can be written to a cache file.
                if (item.MaterialInfo.AnimHandle >= 1) {
                    long matLibId = node.DbIndex;
                    string cacheMatLibFile = MaterialDependents.GetCacheMatLibFile(item, matLibId);
                    // An illegal cache path is logged and thrown, which stops the rest of this
                    // pass.
                    if (!IO.AssetPath.IsLegalPath(cacheMatLibFile)) {
                        var exception = new InvalidDataException("Invalid material path " + cacheMatLibFile);
                        Logging.Instance.Error(exception);
                        throw exception;
                    }
                    // A handle that is already queued keeps its first path.
                    if (!File.Exists(cacheMatLibFile)) {
                        _processedMaterials.TryAdd(item.MaterialInfo.AnimHandle, cacheMatLibFile);
                    }
                }
            }
            // Saving needs the library's host handle, and nothing is requested when no cache file
            // was missing.
            if (_processedMaterials.Count > 0 && node.AnimHandle > 0) {
                MaxScript.OnSaveMaterialLibrary(node.AnimHandle, node.Name, true);
            }
        }

        /// <summary>
        /// Writes each material, found by its host handle, into its own cache library file.
        /// MAXScript writes the files into a fresh temporary folder, and they are then copied over
        /// the targets. The two lists must therefore line up index by index, and the file list must
        /// not be empty.
        /// </summary>
        private static void SaveMaterialToCache(IList<string> cacheMatlibFiles, IList<long> materialHandles) {
            List<string> tempMatlibFiles = new List<string>();
            var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempPath);
            string tempFileName;
            foreach (var cacheMatlibFile in cacheMatlibFiles) {
                // A blank target keeps an empty placeholder, so later files stay aligned with
                // their handles.
                if (string.IsNullOrWhiteSpace(cacheMatlibFile)) {
                    tempMatlibFiles.Add(string.Empty);
                    continue;
                }
                tempFileName = Path.Combine(tempPath, Path.GetFileName(cacheMatlibFile));
                // The temporary name keeps the target's file name and is made safe for use in a
                // MAXScript string.
                tempMatlibFiles.Add(MaxScript.GetSafePath(tempFileName));
            }
            // For each handle, the script puts that one material into an otherwise empty library
            // and saves it to the temp file at the same index. MAXScript arrays start at 1,
            // matching the file list, and a failure prints the exception and moves on to the next
            // material.
            string script =
                "(\tlocal allMaterialHandles = #(" + string.Join(",", materialHandles) + ");" +
                "    local allMatlibFiles = #( \"" + string.Join("\",\"", tempMatlibFiles) + "\");" +
                "     local allMaterials = #();" +
                " for matHandle in allMaterialHandles do ( " +
                "\t\tlocal matFromHandle = getAnimByHandle matHandle;  " +
                "\t\tappend allMaterials matFromHandle; " +
                "\t)" +
                "\tif allMaterials.Count > 0 do (" +
                "\t\tlocal targetMatLib = MaterialLibrary();" +
                "\t\tfor index in 1 to allMaterials.Count where allMaterials[index] != undefined do try(" +
                "\t\t\tlocal mat = allMaterials[index];         if (targetMatLib.Count > 0 ) do" +
                "\t\t\t    deleteItem targetMatLib 1;" +
                "\t\t\tappend targetMatLib mat;" +
                "\t\t\tsaveTempMaterialLibrary targetMatLib allMatlibFiles[index];" +
                "\t\t\tdeleteItem targetMatLib 1;" +
                "\t\t\tmat = undefined;" +
                "\t\t)catch( (print(getCurrentException())) )" +
                "\t\tfree targetMatLib;" +
                "\t\tfree allMaterials;" +
                "\t\tfree allMatlibFiles;" +
                "\t\tfree allMaterialHandles;" +
                "\t\ttargetMatLib = undefined;" +
                "\t\tgc light:true;" +
                "\t))";
            Logging.Instance.Debug("Save Materials: " + materialHandles.Count.ToString() + " " + Path.GetFileName(IO.AssetPath.GetDirectoryName(cacheMatlibFiles[0])?.TrimEnd(Path.DirectorySeparatorChar)));
            MaxScript.OnExecuteMaxScript(script);
            for (int i = 0; i < tempMatlibFiles.Count; i++) {
                string tempMatlibFile = tempMatlibFiles[i];
                // Only temp files the script actually wrote are copied, overwriting the cache
                // file.
                if (IO.AssetFile.Exists(tempMatlibFile)) {
                    IO.AssetFile.Copy(tempMatlibFile, cacheMatlibFiles[i], true);
                }
            }
            // The temporary folder is removed together with its contents.
            IO.AssetDirectory.Delete(tempPath, true);
        }

        /// <summary>
        /// Returns the database ids of this library's materials that no longer appear in the list;
        /// the result is empty when the node has no row or the query returns nothing.
        /// </summary>
        private List<long> GetDeletedMaterials(FolderBase matNode) {
            List<long> deleteMaterials = new List<long>();
            if (matNode == null || matNode.DbIndex < 1) {
                return deleteMaterials;
            }
            DataTable dTable = _properties.DataBase.GetMaterials(matNode, null);
            if (dTable == null) {
                Logging.Instance.Error(new NullReferenceException("dTable"));
                return deleteMaterials;
            }
            List<long> existing = _listView.GetAllItems(false).Cast<MaterialListItem>().Where(item => item.DbIndex > 0).Select(item => item.DbIndex).ToList();
            using (dTable) {
                foreach (DataRow item in dTable.Rows) {
                    // A null id reads as 0 and is skipped.
                    long materialId = item.Field<long?>(Column.MaterialId).GetValueOrDefault();
                    if (materialId != 0 && !existing.Contains(materialId)) {
                        deleteMaterials.Add(materialId);
                    }
                }
            }
            return deleteMaterials;
        }

        #endregion
    }
}
