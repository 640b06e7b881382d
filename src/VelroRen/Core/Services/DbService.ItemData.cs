/*
 * Reads and writes item metadata for files and materials through DbConnector. GetFilesItemData
 * answers from the in-memory cache first, then fetches the misses in chunks, one aggregated SQL
 * query per chunk, caching each row and returning items in request order. The single-item
 * GetFileItemData overloads go through a private helper that can turn a path into a filedata id
 * before calling the batch method. AddFile, AddFiles and AddItemData clear _cache after they
 * write, so later reads query again. GetFilesCachedMeta and UpdateFilesCachedMeta read and write
 * the version, renderer and modified columns of filedata in batches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Prinotix;
using Prinotix.DataBase;
using Prinotix.Classes.Extensions;
using Prinotix.Proxy;
using Prinotix.TimeUtils;
using VelroRen.Core.Contracts;
using VelroRen.Core.Connectors;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Tables = VelroRen.Core.Types.Tables;

namespace VelroRen.Core.Services;

public abstract partial class DbService : IDisposable
{
    /// <summary>
    /// Returns one ItemData per requested id that is cached or found in the database, in the order
    /// of filedataId. Ids that are absent or hidden are left out. A repeated id yields a repeated
    /// entry.
    /// </summary>
    public List<ItemData> GetFilesItemData(List<long> filedataId, bool excludeHidden = true)
    {
        List<ItemData> items = [];

        if (filedataId == null || !filedataId.Any()) return items;

        // Removes ids below 1 from the caller's list itself, not from a copy. The final loop walks
        // the same list, so removed ids never reach the result.
        filedataId.RemoveAll(id => id < 1);
        if (!filedataId.Any()) return items;

        List<long> missing = new List<long>(filedataId.Count);
        Dictionary<long, ItemData> cachedHits = new Dictionary<long, ItemData>();

        foreach (long id in filedataId)
        {
            // A repeated id that is already a cache hit is not looked up again. A repeated miss is
            // added to missing again, which only repeats the value in the SQL IN list.
            if (cachedHits.ContainsKey(id)) continue;
            if (GetFromCache(id, out ItemData cached))
            {
                cachedHits[id] = cached;
            }
            else
            {
                missing.Add(id);
            }
        }

        // When every id is a cache hit, the result is rebuilt in request order and no query runs.
        if (missing.Count == 0)
        {
            foreach (long id in filedataId)
            {
                if (cachedHits.TryGetValue(id, out ItemData hit))
                {
                    items.Add(hit);
                }
            }
            return items;
        }

        // MY_SQL_SET_MODE is prefixed to the query text only when the connector is a
        // MySqlConnector; other connectors get the bare query.
        string mySqlSetMode = string.Empty;
        if (DbConnector is Connectors.MySqlConnector)
            mySqlSetMode = MY_SQL_SET_MODE;

        Dictionary<long, ItemData> fetchedById = new Dictionary<long, ItemData>();

        // Misses are queried splitSize at a time. If splitSize were 100, 250 misses would run
        // three queries of 100, 100 and 50 ids. Every chunk's rows go into the same fetchedById
        // map.
        foreach (var chunk in missing.Chunk(splitSize))
        {
            // The ids are longs, so the IN list is written into the SQL as literal numbers and not
            // as parameters.
            String variadicFilesIds = string.Join(",", chunk);

            // Nested Concat calls combine six expressions for each directory placement, using "$"
            // as the separator argument: directory id, directory path, directory type, keyword,
            // score and search index. COALESCE puts '' or 0 in place of a missing keyword, score
            // or search index.
            string categoriesColumn = Concat(Concat(Concat(Concat(Concat(
                    $"{Tables.directory}.{Column.ID}",
                    $"{Tables.directorydata}.{Column.Path}", "$"),
                $"{Tables.directory}.{Column.DirectoryType}", "$"),
                $"COALESCE({Tables.keywords}.{Column.Keyword}, '')", "$"),
                $"COALESCE(parentFile.{Column.Score}, 0)", "$"),
                $"COALESCE({Tables.directory}.{Column.SearchIndex}, '')", "$");

            // Builds one value per image colour from its index, L, A, B and percent, using "|" as
            // the separator argument.
            string colorsColumn = Concat(Concat(Concat(Concat(
                    $"{Tables.imageColors}.{Column.ColorIndex}", $"{Tables.imageColors}.{Column.L}", "|"),
                $"{Tables.imageColors}.{Column.A}", "|"),
                $"{Tables.imageColors}.{Column.B}", "|"),
                $"{Tables.imageColors}.{Column.Percent}", "|");

            // CategoryAgg groups the file rows of each filedata id with their directories and
            // keywords, leaving out excluded placements when excludeHidden is true. ColorsAgg
            // gathers the colours of each id. GalleryAgg counts the file rows whose ParentFileId
            // is one of the ids and keeps the smallest such row id. The main select joins that
            // smallest row as the thumbnail (childFile, childFileData). Because every CTE is
            // grouped per id and the thumbnail join matches a single id, each filedata row yields
            // at most one result row.
            string innerJoinSource = mySqlSetMode +
                                     "WITH CategoryAgg AS (" +
                                     $"  SELECT parentFile.{Column.FileDataId} AS {Column.FileDataId}, " +
                                     $"         GROUP_CONCAT(DISTINCT({categoriesColumn})) AS {Column.Category}Data " +
                                     $"    FROM {Tables.file.ToString()} AS parentFile " +
                                     $"    LEFT JOIN {Tables.directory.ToString()} " +
                                     $"           ON {Tables.directory.ToString()}.{Column.ID} = parentFile.{Column.ParentId} " +
                                     $"    LEFT JOIN {Tables.directorydata.ToString()} " +
                                     $"           ON {Tables.directorydata.ToString()}.{Column.ID} = {Tables.directory.ToString()}.{Column.DirectoryDataId} " +
                                     $"    LEFT JOIN {Tables.keywords.ToString()} " +
                                     $"           ON {Tables.keywords.ToString()}.{Column.ID} = parentFile.{Column.KeywordId} " +
                                     $"   WHERE parentFile.{Column.FileDataId} IN ({variadicFilesIds}) " +
                                     (excludeHidden ? $" AND (parentFile.{Column.IsExcluded} = 0) " : "") +
                                     $"   GROUP BY parentFile.{Column.FileDataId}" +
                                     "), ColorsAgg AS (" +
                                     $"  SELECT {Column.FileDataId}, " +
                                     $"         GROUP_CONCAT(DISTINCT({colorsColumn})) AS ColorsData " +
                                     $"    FROM {Tables.imageColors.ToString()} " +
                                     $"   WHERE {Column.FileDataId} IN ({variadicFilesIds}) " +
                                     $"   GROUP BY {Column.FileDataId}" +
                                     "), GalleryAgg AS (" +
                                     $"  SELECT {Tables.file.ToString()}.{Column.ParentFileId}, " +
                                     $"         COUNT({Tables.file.ToString()}.{Column.ID}) AS NumGallery, " +
                                     $"         MIN({Tables.file.ToString()}.{Column.ID}) AS FirstThumbID " +
                                     $"    FROM {Tables.file.ToString()} " +
                                     $"    JOIN {Tables.filedata.ToString()} ON {Tables.filedata.ToString()}.{Column.ID} = {Tables.file.ToString()}.{Column.FileDataId} " +
                                     $"   WHERE {Tables.file.ToString()}.{Column.ParentFileId} IN ({variadicFilesIds}) " +
                                     $"   GROUP BY {Tables.file.ToString()}.{Column.ParentFileId}" +
                                     ") " +
                                     $"SELECT {Tables.filedata.ToString()}.{Column.ID} AS Parent_FileID, " +
                                     $"       {Tables.filedata.ToString()}.{Column.Path} AS Parent_FilePath, " +
                                     $"       cat.{Column.Category}Data, " +
                                     $"       col.ColorsData, " +
                                     $"       childFileData.{Column.ID} AS FileData_ThumbID, " +
                                     $"       childFile.{Column.ID} AS ThumbnailID, " +
                                     $"       childFile.{Column.ListIndex} AS GalleryIndex, " +
                                     $"       childFileData.{Column.Path}, " +
                                     $"       {Tables.filedata.ToString()}.{Column.Rating}, " +
                                     $"       {Tables.filedata.ToString()}.{Column.ColorLabel}, " +
                                     $"       {Tables.filedata.ToString()}.{Column.UserComment}, " +
                                     $"       {Tables.filedata.ToString()}.{Column.FileVersion}, " +
                                     $"       {Tables.filedata.ToString()}.{Column.FileRenderer}, " +
                                     $"       {Tables.filedata.ToString()}.{Column.FileModified}, " +
                                     $"       COALESCE(gal.NumGallery, 0) AS NumGallery " +
                                     $"  FROM {Tables.filedata.ToString()} " +
                                     $"  LEFT JOIN CategoryAgg cat ON cat.{Column.FileDataId} = {Tables.filedata.ToString()}.{Column.ID} " +
                                     $"  LEFT JOIN ColorsAgg   col ON col.{Column.FileDataId} = {Tables.filedata.ToString()}.{Column.ID} " +
                                     $"  LEFT JOIN GalleryAgg  gal ON gal.{Column.ParentFileId} = {Tables.filedata.ToString()}.{Column.ID} " +
                                     $"  LEFT JOIN {Tables.file.ToString()} AS childFile " +
                                     $"         ON childFile.{Column.ID} = gal.FirstThumbID " +
                                     $"  LEFT JOIN {Tables.filedata.ToString()} AS childFileData " +
                                     $"         ON childFileData.{Column.ID} = childFile.{Column.FileDataId} " +
                                     $" WHERE {Tables.filedata.ToString()}.{Column.ID} IN ({variadicFilesIds}) ";

            // Keeps a filedata row when it has no file row at all, or when at least one of its
            // file rows is not excluded. A filedata whose every placement is excluded drops out,
            // so an unplaced filedata is still returned.
            if (excludeHidden)
                innerJoinSource += $" AND (NOT EXISTS (SELECT 1 FROM {Tables.file.ToString()} pf " +
                                   $"                   WHERE pf.{Column.FileDataId} = {Tables.filedata.ToString()}.{Column.ID}) " +
                                   $"      OR EXISTS (SELECT 1 FROM {Tables.file.ToString()} pf " +
                                   $"                  WHERE pf.{Column.FileDataId} = {Tables.filedata.ToString()}.{Column.ID} " +
                                   $"                    AND (pf.{Column.IsExcluded} = 0))) ";

            // This only orders the rows inside one chunk. The order of the returned list comes
            // from the loop over filedataId further down.
            innerJoinSource += $" ORDER BY childFile.{Column.ListIndex}";

            using (var table = DbConnector.GetTable(innerJoinSource))
            {
                foreach (DataRow row in table.Rows)
                {
                    // Parent_FilePath is read from the row and passed both to ItemData and to
                    // UpdateCache, so the cached entry carries the path.
                    var filePath = row.Field<string>("Parent_FilePath");
                    var item = new ItemData(row, filePath);
                    // Keyed by the ItemData's own Id. The reassembly loop matches requested ids
                    // against this key.
                    fetchedById[item.Id] = item;
                    UpdateCache(item, filePath);
                }
            }
        }

        // Merges cache hits and fetched rows back into request order. A hit from the cache takes
        // precedence over a fetched row for the same id.
        foreach (long id in filedataId)
        {
            if (cachedHits.TryGetValue(id, out ItemData hit))
            {
                items.Add(hit);
            }
            else if (fetchedById.TryGetValue(id, out ItemData fetched))
            {
                items.Add(fetched);
            }
        }

        return items;
    }

    /// <summary>
    /// Needs a positive id or a non-blank path; otherwise it returns default. The cache is checked
    /// with filedataId before any path lookup. The path is resolved only when the id is exactly 0.
    /// For example, -1 with a path skips resolution, and GetFilesItemData then drops -1, so default
    /// comes back.
    /// </summary>
    private ItemData GetFileItemData(
                                        long filedataId, 
                                        string parsingName,
                                        bool excludeHidden = true)
    {
        if (String.IsNullOrWhiteSpace(parsingName) && filedataId < 1)
            return default;

        if (GetFromCache(filedataId, out ItemData idt)) return idt;

        if (filedataId == 0)
        {
            // GetDataItemID returning null becomes 0, so an unknown path ends in default.
            filedataId = GetDataItemID(parsingName, Tables.filedata) ?? default;
            if (filedataId == 0) return default;
        }

        var items = GetFilesItemData(new List<long> { filedataId }, excludeHidden);
        // FirstOrDefault gives default when the row does not exist or was filtered as hidden.
        return items.FirstOrDefault();
    }

    public ItemData GetFileItemData(string parsingName, bool excludeHidden = true)
    {
        // Passes id 0 so the helper resolves parsingName to a filedata id.
        return GetFileItemData(0, parsingName, excludeHidden);
    }

    public ItemData GetFileItemData(long filedataId, bool excludeHidden = true)
    {
        // Passes an empty path, so a non-positive id returns default without a query.
        return GetFileItemData(filedataId, string.Empty, excludeHidden);
    }

    /// <summary>
    /// Finds the materialdata behind materialId through the matJoin alias. It then joins every
    /// material row that shares that materialdata, so categories are gathered across all of those
    /// placements. NumGallery counts the file rows whose ParentMaterialId points at the
    /// materialdata. The row is grouped per materialdata and limited to one. The result is not
    /// cached.
    /// </summary>
    public ItemData GetMaterialItemData(long materialId)
    {
        if (materialId < 1) return default;

        string mySqlSetMode = String.Empty;
        if (DbConnector is Connectors.MySqlConnector)
            mySqlSetMode = MY_SQL_SET_MODE;

        string categoriesColumn = Concat(Concat(
                                                $"{Tables.directory}.{Column.ID}",
                                                $"{Tables.directorydata}.{Column.Path}", "$"), 
                                $"{Tables.directory}.{Column.DirectoryType}", "$");

        // The integer values of FavoritesType, comma-joined, limit the directory join to
        // directories of those types. Placements elsewhere add no category data.
        string FavoritesAllowedColumn = string.Join(",", EnumExtensions.ToArray<FavoritesType, int>());

        mySqlSetMode += $"SELECT {Tables.materialdata.ToString()}.{Column.ID} as Parent_FileID," +
                        $" GROUP_CONCAT(DISTINCT({categoriesColumn})) as {Column.Category}Data," +
                        $" childFileData.{Column.ID} as FileData_ThumbID," +
                        $" childFile.{Column.ID} as ThumbnailID," +
                        $" childFile.{Column.ListIndex} as GalleryIndex," +
                        $" childFileData.{Column.Path}," +
                        $" {Tables.materialdata.ToString()}.{Column.Rating}," +
                        $" {Tables.materialdata.ToString()}.{Column.ColorLabel}," +
                        $" {Tables.materialdata.ToString()}.{Column.UserComment}," +
                        $" (SELECT COUNT({Tables.file.ToString()}.{Column.ID}) AS the_count FROM {Tables.file.ToString()}" +
                        $" JOIN {Tables.filedata.ToString()} ON {Tables.filedata.ToString()}.{Column.ID} = {Tables.file.ToString()}.{Column.FileDataId}" +
                        $" WHERE {Tables.file.ToString()}.{Column.ParentMaterialId} = {Tables.materialdata.ToString()}.{Column.ID}" +
                        $" GROUP BY {Tables.file.ToString()}.{Column.ParentMaterialId}) as NumGallery" +
                        $" FROM {Tables.material.ToString()} " +
                        $" LEFT JOIN {Tables.materialdata.ToString()} ON {Tables.materialdata.ToString()}.{Column.ID}={Tables.material.ToString()}.{Column.MaterialDataId}" +
                        $" LEFT JOIN {Tables.material.ToString()} as matJoin ON {Tables.materialdata.ToString()}.{Column.ID}=matJoin.{Column.MaterialDataId}" +
                        $" LEFT JOIN {Tables.directory.ToString()} ON {Tables.directory.ToString()}.{Column.ID}={Tables.material.ToString()}.{Column.ParentId} " +
                        $" AND {Tables.directory.ToString()}.{Column.DirectoryType} IN({FavoritesAllowedColumn})" +
                        $" LEFT JOIN {Tables.directorydata.ToString()} ON {Tables.directorydata.ToString()}.{Column.ID}={Tables.directory.ToString()}.{Column.DirectoryDataId} " +
                        $" LEFT JOIN {Tables.file.ToString()} as childFile ON childFile.{Column.ParentMaterialId} = {Tables.materialdata.ToString()}.{Column.ID} " +
                        $" LEFT JOIN {Tables.filedata.ToString()} as childFileData ON childFileData.{Column.ID} = childFile.{Column.FileDataId} " +
                        $" WHERE matJoin.{Column.ID}={materialId} " +
                        $"  GROUP BY  Parent_FileID " +
                        $" ORDER BY childFile.{Column.ListIndex} " +
                        " LIMIT 1";

        using (var table = DbConnector.GetTable(mySqlSetMode))
        {   
            if (table.Rows.Count > 0)
            {
                // The path argument is empty here, unlike the file query, which passes
                // Parent_FilePath.
                return new ItemData(table.Rows[0], "");                
            }
        }

        return default;
    }

    /// <summary>
    /// Returns the filedata id for path, inserting the row if it is not there yet. When parentId is
    /// given, it also creates a file row linking that filedata to the parent, unless such a link
    /// already exists.
    /// </summary>
    public long? AddFile(string path, long? parentId, long listIndex = 0)
    {
        long? id = GetDataItemID(path, Tables.filedata);

        // An existing path with no parent returns right away, with no write and no cache clear.
        if (id != null && parentId == null) return id;

        if (id == null)
        {
            // The path is sent as a parameter. The numeric values in the link insert below are
            // written directly into the SQL.
            var addFileSource = $"INSERT INTO {Tables.filedata.ToString()} ({Column.Path}) VALUES (@{Column.Path});";
            var paramsList = new DbParameter[]
            {

                DbConnector.GetDbParameter($"@{Column.Path}", path)
            };            

            try
            {
                DbConnector.UpdateTable(addFileSource, paramsList);
                // The new id is read from the connector straight after the insert, before any
                // other statement runs on it.
                id = DbConnector.LastInsertedRowId;
            } catch(Exception ex)
            {
                Logging.Instance.Error(ex, addFileSource);
                // A failed filedata insert is logged with its SQL and rethrown to the caller.
                throw;
            }
        }

        // A newly inserted filedata with no parent returns here, before the cache clear at the
        // end.
        if (parentId == null) return id;

        if (id != null)
        {
            // Looks for an existing link with the same filedata and parent, so calling again with
            // the same pair adds no second file row.
            string checkSource = $"SELECT {Column.ID} FROM {Tables.file.ToString()} WHERE {Column.FileDataId}={id.Value}" +
                    $" AND {Column.ParentId}={parentId.Value}";

            using (DataTable checkTable = DbConnector.GetTable(checkSource))
            {
                if (checkTable != null && checkTable.Rows.Count > 0)
                {
                    return id;
                }

                // The new link stores listIndex and the current Unix timestamp.
                string addFileListJoinSource = $"INSERT INTO {Tables.file.ToString()} ({Column.ListIndex}, {Column.Timestamp}, {Column.ParentId}, {Column.FileDataId}) " +
                    $"VALUES ({listIndex}, {UnixTime.GetNowUnixTimestamp()}, {parentId.Value}, {id.Value});";

                // A failed link insert is only logged. The method still returns the filedata id
                // and clears the cache.
                try
                {
                    DbConnector.UpdateTable(addFileListJoinSource, null);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, addFileListJoinSource);
                }
            }                
        }

        _cache.Clear();
        return id;
    }


    /// <summary>
    /// Splits the paths into groups of filesSplitSize. With 500, for example, 1200 paths run as
    /// 500, 500 and 200. Each group gets its SQL and parameters from GetFilesQuery, which
    /// AddUniqueFileDataPaths then runs.
    /// </summary>
    public void AddFiles(List<string> files)
    {
        if (files == null || files.Count < 1) return;

        if (files.Count > filesSplitSize)
        {
            foreach (var chunk in files.Chunk(filesSplitSize))
            {
                // Chunk yields arrays, and GetFilesQuery takes a List by ref, so each chunk is
                // copied into a list variable first.
                var filesPart = chunk.ToList();
                var sql = GetFilesQuery(ref filesPart);                
                AddUniqueFileDataPaths(sql.Item1, sql.Item2);
            }
        } else {
            var sql = GetFilesQuery(ref files);
            AddUniqueFileDataPaths(sql.Item1, sql.Item2);
        }

        // The cache is cleared once after all groups, not after each group.
        _cache.Clear();
    }

    /// <summary>
    /// Writes one column of a single filedata or materialdata row through a parameter. Any other
    /// table throws. Returns false without writing when fileId is null or not positive.
    /// </summary>
    public bool AddItemData<T>(long? fileId, Tables table, Column column, T data)
    {
        if (table != Tables.filedata && table != Tables.materialdata)
            throw new ArgumentException(nameof(table) + String.Format(": Must be {0} or {1}", Tables.filedata, Tables.materialdata));
        
        if (fileId == null || fileId <= 0) return false;

        object? value = data;
        // A blank or whitespace-only string is stored as NULL, so "  " becomes DBNull. A null
        // value of any type also becomes DBNull through the ?? below.
        if (typeof(T) == typeof(string))
        {
            if (data is string strData && string.IsNullOrWhiteSpace(strData))
            {
                value = null;
            }
        }
        var paramsList = new DbParameter[]
        {
            DbConnector.GetDbParameter("@" + column.ToString(), value ?? DBNull.Value)
        };

        // Table and column names come from the enum values and fileId is written as a number. Only
        // the value travels as a parameter.
        string sql =
            $"UPDATE {table} SET {column}=@{column} WHERE {Column.ID}={fileId};";
        DbConnector.UpdateTable(sql, paramsList, true);
        
        _cache.Clear();
        return true;
    }

    /// <summary>
    /// Builds one UPDATE per entry and runs all of them in a single UpdateTable call. mtimeSeconds
    /// is written to FileVersion, fileRev to FileRenderer and size to FileModified. Entries with a
    /// non-positive fileId are skipped. _cache is not cleared here.
    /// </summary>
    public void UpdateFilesCachedMeta(IList<(long fileId, int mtimeSeconds, string fileRev, long size)> updates)
    {
        if (updates == null || updates.Count == 0) return;
        var queries = new List<string>(updates.Count);
        var ps = new List<DbParameter>(updates.Count);
        int i = 0;
        foreach (var u in updates)
        {
            if (u.fileId <= 0) continue;
            // The counter i rises only for kept entries, so the names @fr0, @fr1 and onward stay
            // unique and match the parameter list one to one.
            string pRev = $"@fr{i}";
            queries.Add($"UPDATE {Tables.filedata} SET " +
                        $"{Column.FileVersion}={u.mtimeSeconds}, " +
                        $"{Column.FileRenderer}={pRev}, " +
                        $"{Column.FileModified}={u.size} " +
                        $"WHERE {Column.ID}={u.fileId};");
            // A null fileRev is sent as DBNull.
            ps.Add(DbConnector.GetDbParameter(pRev, (object?)u.fileRev ?? DBNull.Value));
            i++;
        }
        if (queries.Count == 0) return;
        DbConnector.UpdateTable(queries, ps, true);
    }

    /// <summary>
    /// Returns cached metadata keyed by path, compared case-insensitively. Paths not found in
    /// filedata are simply absent from the result.
    /// </summary>
    public Dictionary<string, (long fileId, int mtimeSeconds, long size)> GetFilesCachedMeta(IList<string> paths)
    {
        var result = new Dictionary<string, (long fileId, int mtimeSeconds, long size)>(
            StringComparer.OrdinalIgnoreCase);
        if (paths == null || paths.Count == 0) return result;

        // Reads filesSplitSize paths per query. The parameter names @mp0 and onward start again in
        // each chunk, because each chunk runs as its own statement.
        for (int offset = 0; offset < paths.Count; offset += filesSplitSize)
        {
            var chunk = paths.Skip(offset).Take(filesSplitSize).ToList();
            var ps = new List<DbParameter>(chunk.Count);
            var sb = new StringBuilder();
            for (int i = 0; i < chunk.Count; i++)
            {
                var pname = $"@mp{i}";
                if (i > 0) sb.Append(',');
                sb.Append(pname);
                ps.Add(DbConnector.GetDbParameter(pname, chunk[i]));
            }

            string sql = $"SELECT {Column.ID}, {Column.Path}, {Column.FileVersion}, {Column.FileModified} " +
                         $"FROM {Tables.filedata} WHERE {Column.Path} IN ({sb})";
            // A null connector or a null table skips that chunk and moves on to the next.
            using var dt = DbConnector?.GetTable(sql, ps.ToArray());
            if (dt == null) continue;

            foreach (DataRow row in dt.Rows)
            {
                // The key is the path as stored in the database. Because the comparer ignores
                // case, a caller can look it up with different casing. If two stored paths differ
                // only in case, the later row overwrites the earlier one.
                var p = row.Field<string>(Column.Path);
                if (p == null) continue;
                long id = row.Field<long>(Column.ID);
                // A FileVersion or FileModified that comes back null reads as 0.
                int mtime = row.FieldConvert<int>(Column.FileVersion) ?? 0;
                long size = row.FieldConvert<long>(Column.FileModified) ?? 0L;
                result[p] = (id, mtime, size);
            }
        }
        return result;
    }
}
