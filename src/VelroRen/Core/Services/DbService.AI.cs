/*
 * Reads the gallery paths of several parents in one query. Each id becomes its own parameter. File
 * rows whose parentColumn holds one of them are joined to their filedata rows and grouped by
 * parent, keeping the query's ListIndex-then-ID order within each list. A null or empty id list,
 * or a null table, gives an empty dictionary.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using VelroRen.Core.Types;

namespace VelroRen.Core.Services
{
    public abstract partial class DbService
    {
        /// <summary>
        /// The gallery previews of the given files, in gallery order: for each parent id, the paths
        /// of the filedata rows linked to it through parentColumn (ParentFileId for files).
        /// </summary>
        public Dictionary<long, List<string>> GetGalleryShortCutsBatch(List<long> parentIds, Column parentColumn)
        {
            var result = new Dictionary<long, List<string>>();
            if (parentIds == null || parentIds.Count == 0)
                return result;

            // One parameter per id, so three ids put three placeholders in the IN list.
            var parameters = new List<DbParameter>();
            for (int i = 0; i < parentIds.Count; i++)
                parameters.Add(DbConnector.GetDbParameter($"@parent{i}", (object)parentIds[i]));

            string query = $"SELECT f.{parentColumn} AS ParentKey, d.{Column.Path} FROM {Tables.file} f " +
                           $"INNER JOIN {Tables.filedata} d ON d.{Column.ID} = f.{Column.FileDataId} " +
                           $"WHERE f.{parentColumn} IN ({string.Join(",", parameters.Select(p => p.ParameterName))}) " +
                           $"ORDER BY f.{Column.ListIndex}, f.{Column.ID}";
            using (DataTable table = DbConnector.GetTable(query, parameters))
            {
                if (table == null)
                    return result;
                foreach (DataRow row in table.Rows)
                {
                    long parentId = System.Convert.ToInt64(row["ParentKey"]);
                    // The first row of a parent creates its list, so parents without linked rows
                    // get no key.
                    if (!result.TryGetValue(parentId, out List<string> paths))
                        result[parentId] = paths = new List<string>();
                    // A DBNull path becomes null through the as cast.
                    paths.Add(row[Column.Path.ToString()] as string);
                }
            }
            return result;
        }
    }
}
