/*
 * Imports an external SQLite database, attached as connectDatabase, into this service's database
 * by copying its repositories, tags, items and item-tag links into the directorydata, directory,
 * filedata and file tables with set-based SQL. Replace mode empties the target tables and keeps
 * source item IDs. Append mode keeps existing rows, hangs new nodes under "imported" roots and
 * maps source item IDs to target IDs by full path. Temporary columns carry source tag IDs while
 * the tag tree is rebuilt, after which search indexes are filled and previews are attached. Local
 * variables pass root IDs and counts between the steps, so the steps must run in order.
 */
using System.Data;
using System.Linq;
using Prinotix.Classes.Extensions;
using Tables = VelroRen.Core.Types.Tables;
using Column = VelroRen.Core.Types.Column;

namespace VelroRen.Core.Services
{
    public abstract partial class DbService : System.IDisposable
    {
        /// <summary>
        /// databasePath is the target file opened here, sourceDatabasePath is attached read-side,
        /// and append selects between keeping and replacing existing target rows; the nested
        /// functions below read the locals declared before them, so they only work when called from
        /// the main block in its order.
        /// </summary>
        private void ImportConnectDatabaseCore(string databasePath, string sourceDatabasePath, bool append)
        {
            // ForeignKeys = false means any foreign key constraints in the target schema are not
            // enforced on this connection during the bulk deletes, inserts and the later ParentId
            // rewrite.
            var connectionStringBuilder = new System.Data.SQLite.SQLiteConnectionStringBuilder
            {
                DataSource = databasePath,
                ForeignKeys = false
            };
            var connectionString = connectionStringBuilder.ToString();

            Prinotix.Proxy.Logging.Instance.Info($"ImportConnectDatabase: '{sourceDatabasePath}' -> '{databasePath}'");
            // In replace mode both root IDs and maxDirectoryIdBefore stay 0, which makes
            // FillSearchIndex seed from every top-level directory; the counters only feed the
            // summary log line.
            long importedCatalogId = 0;
            long importedFavoritesId = 0;
            long maxDirectoryIdBefore = 0;
            int repositoriesInserted = 0;
            int tagsInserted = 0;
            int itemsInserted = 0;
            int itemTagsInserted = 0;
            // Filled inside the connection block just before DETACH and consumed by AddPreviews
            // after the connection is closed.
            System.Data.DataTable galleryData;

            // Returns the directory ID of a top-level category-2 directory of the given type whose
            // directorydata path is "imported", creating the directorydata and directory rows when
            // none exists; repeated appends therefore reuse the same two roots, and ORDER BY ID
            // LIMIT 1 picks the oldest when several match.
            long EnsureImportedRoot(System.Data.SQLite.SQLiteConnection connection, Types.DirectoryType type)
            {
                using (var command = new System.Data.SQLite.SQLiteCommand($@"
                    SELECT {Tables.directory}.{Column.ID}
                    FROM {Tables.directory}
                    JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID} = {Tables.directory}.{Column.DirectoryDataId}
                    WHERE {Tables.directory}.{Column.DirectoryType} = {(int)type}
                      AND {Tables.directory}.{Column.Category} = 2
                      AND {Tables.directory}.{Column.ParentId} IS NULL
                      AND {Tables.directorydata}.{Column.Path} = @name
                    ORDER BY {Tables.directory}.{Column.ID} LIMIT 1;", connection))
                {
                    command.Parameters.AddWithValue("@name", "imported");
                    var existing = command.ExecuteScalar();
                    // ExecuteScalar gives null when the query returns no row, and DBNull when the
                    // selected value is NULL; either case falls through to creating the root.
                    if (existing != null && existing != System.DBNull.Value)
                    {
                        return System.Convert.ToInt64(existing);
                    }
                }

                using (var commandRepo = new System.Data.SQLite.SQLiteCommand($@"INSERT INTO {Tables.directorydata} ({Column.Path}, {Column.HashData}) VALUES (@name, '');", connection))
                {
                    commandRepo.Parameters.AddWithValue("@name", "imported");
                    commandRepo.ExecuteNonQuery();
                }
                // Read right after the insert on the same connection, so it is the new
                // directorydata ID that the directory row below points to through DirectoryDataId.
                var repoId = connection.LastInsertRowId;

                // ListIndex becomes one past the highest ListIndex among top-level category-2
                // directories, or 0 when there are none, because IFNULL turns a missing MAX into
                // -1; with existing indexes 0, 1 and 4 the new root gets 5.
                using (var commandDir = new System.Data.SQLite.SQLiteCommand($@"
                    INSERT INTO {Tables.directory}
                        ({Column.ListIndex}, {Column.DirectoryType}, {Column.Category}, {Column.ParentId},
                         {Column.DirectoryDataId}, {Column.Timestamp}, {Column.SearchIndex})
                    VALUES (
                        (SELECT IFNULL(MAX({Column.ListIndex}), -1) + 1 FROM {Tables.directory}
                         WHERE {Column.ParentId} IS NULL AND {Column.Category} = 2),
                        {(int)type}, 2, NULL, {repoId}, strftime('%s','now'), @searchIndex);", connection))
                {
                    commandDir.Parameters.AddWithValue("@searchIndex", BuildSearchIndex("imported"));
                    commandDir.ExecuteNonQuery();
                }
                // This is the directory row ID, not the directorydata ID read earlier.
                return connection.LastInsertRowId;
            }

            // Returns one row per source item that has previews: GROUP_CONCAT joins all its
            // OriginalFullPathEnc values with ':::' and ParentPath is the item's FullPath; the
            // inner join drops items without previews, and the query needs connectDatabase to
            // still be attached.
            System.Data.DataTable GetGalleryData(System.Data.SQLite.SQLiteConnection connection)
            {
                var query = @"
                            SELECT
                                Previews.Item_ID,
                                GROUP_CONCAT(Previews.OriginalFullPathEnc, ':::') AS Paths,
                                Items.FullPath AS ParentPath
                            FROM
                                connectDatabase.Previews
                            JOIN
                                connectDatabase.Items ON Items.ID = Previews.Item_ID
                            GROUP BY
                                Previews.Item_ID;";

                var dataTable = new System.Data.DataTable();
                // Only the adapter is disposed here; the filled DataTable is handed to the caller,
                // which passes it to AddPreviews where it is disposed.
                using var dataAdapter = new System.Data.SQLite.SQLiteDataAdapter(query, connection);
                dataAdapter.Fill(dataTable);
                return dataTable;
            }

            // For each item the joined paths are split back into a list; an item whose single
            // preview is the item itself (path starting with the item path) or the same name with
            // .jpg or .png loses that preview and is skipped. Example: item "C:\a\pic.tif" with
            // one preview "C:\a\pic.jpg" gives without = "C:\a\pic", the .jpg test matches and
            // nothing is attached; with two previews nothing is removed.
            void AddPreviews(System.Data.DataTable rows)
            {
                if (rows == null)
                {
                    return;
                }
                using (rows)
                {
                    var candidateNames = new System.Collections.Generic.List<string>();
                    var entries = new System.Collections.Generic.List<(string Name, System.Collections.Generic.List<string> Paths)>();
                    foreach (System.Data.DataRow row in rows.Rows)
                    {
                        var paths = row.Field<string>("Paths").Split(new[] { ":::" }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
                        var itemName = row.Field<string>("ParentPath");
                        if (paths.Count == 1)
                        {
                            // Because this branch needs exactly one path, the loop body runs once,
                            // and counting down keeps RemoveAt from shifting an index still to be
                            // visited.
                            for (var i = paths.Count - 1; i >= 0; i--)
                            {
                                var path = paths[i];
                                var without = System.IO.Path.ChangeExtension(itemName, null);
                                if (path.StartIgnoreCase(itemName) || (without + ".jpg").EqualsIgnoreCase(path) || (without + ".png").EqualsIgnoreCase(path))
                                {
                                    paths.RemoveAt(i);
                                }
                            }
                        }
                        if (paths.Count >= 1)
                        {
                            candidateNames.Add(itemName);
                            entries.Add((itemName, paths));
                        }
                    }

                    if (candidateNames.Count == 0)
                    {
                        return;
                    }

                    // Only positive IDs are kept; paths are grouped case-insensitively and the
                    // first ID of each group wins, and the dictionary also compares keys
                    // case-insensitively, so an item name that differs only in letter case from
                    // the stored path still finds its ID.
                    var idByName = GetDataItemIDs(candidateNames, Tables.filedata)
                        .Where(x => x.id > 0)
                        .GroupBy(x => x.path, System.StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(g => g.Key, g => g.First().id, System.StringComparer.OrdinalIgnoreCase);

                    var attached = 0;
                    foreach (var (itemName, paths) in entries)
                    {
                        // Items with no filedata match are skipped; the log line shows how many of
                        // the candidate items were attached.
                        if (idByName.TryGetValue(itemName, out var itemId))
                        {
                            // Called once per matched item with all of its remaining preview paths
                            // at once.
                            AddAttachShortCuts(itemId, paths, Column.ParentFileId, false, true);
                            attached++;
                        }
                    }
                    Prinotix.Proxy.Logging.Instance.Info($"ImportConnectDatabase: previews attached for {attached} of {entries.Count} items");
                }
            }

            // A recursive CTE rebuilds a backslash-joined path for each directory, seeded by
            // top-level directories or direct children of the imported roots newer than
            // maxDirectoryIdBefore; descendants are followed whatever their ID. In append mode a
            // tag "Animals" under the imported Favorites root with child "Cats" yields "Animals"
            // and "Animals\Cats", with no "imported" prefix. The roots themselves were created
            // before maxDirectoryIdBefore was read, so they are not reindexed.
            void FillSearchIndex(System.Data.SQLite.SQLiteConnection connection)
            {
                var selectSql = $@"
                WITH RECURSIVE chain({Column.ID}, FullPath, Depth) AS (
                    SELECT {Tables.directory}.{Column.ID},
                           {Tables.directorydata}.{Column.Path},
                           0
                    FROM {Tables.directory}
                    JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID} = {Tables.directory}.{Column.DirectoryDataId}
                    -- Режим додавання: лише нові ноди (ID > maxDirectoryIdBefore); діти кореня imported
                    -- рахуються як корені (без префікса imported). У режимі заміни maxDirectoryIdBefore = 0.
                    WHERE ({Tables.directory}.{Column.ParentId} IS NULL
                           OR {Tables.directory}.{Column.ParentId} IN ({importedCatalogId}, {importedFavoritesId}))
                      AND {Tables.directory}.{Column.ID} > {maxDirectoryIdBefore}
                    UNION ALL
                    SELECT {Tables.directory}.{Column.ID},
                           chain.FullPath || '\' || {Tables.directorydata}.{Column.Path},
                           chain.Depth + 1
                    FROM {Tables.directory}
                    JOIN {Tables.directorydata} ON {Tables.directorydata}.{Column.ID} = {Tables.directory}.{Column.DirectoryDataId}
                    JOIN chain ON {Tables.directory}.{Column.ParentId} = chain.{Column.ID}
                    -- страховка від циклу ParentId у джерелі: дерево тегів Connecter значно мілкіше
                    WHERE chain.Depth < 64
                )
                SELECT {Column.ID}, FullPath FROM chain;";

                // All results are collected first so the reader over directory is closed before
                // any UPDATE runs on the same connection.
                var entries = new System.Collections.Generic.List<(long Id, string IndexText)>();
                using (var cmd = new System.Data.SQLite.SQLiteCommand(selectSql, connection))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var dirId = reader.GetInt64(0);
                        var fullPath = reader.IsDBNull(1) ? null : reader.GetString(1);
                        entries.Add((dirId, BuildSearchIndex(fullPath)));
                    }
                }

                // Nothing to write when no directory matched the seeds, which also skips opening a
                // transaction and the log line.
                if (entries.Count == 0)
                {
                    return;
                }

                // One transaction and one command are reused for every row, with only the two
                // parameter values changed per iteration, so all updates are committed together.
                using (var transaction = connection.BeginTransaction())
                using (var command = new System.Data.SQLite.SQLiteCommand(
                    $"UPDATE {Tables.directory} SET {Column.SearchIndex} = @searchIndex WHERE {Column.ID} = @id;",
                    connection, transaction))
                {
                    var sp = command.CreateParameter();
                    sp.ParameterName = "@searchIndex";
                    command.Parameters.Add(sp);

                    var ip = command.CreateParameter();
                    ip.ParameterName = "@id";
                    command.Parameters.Add(ip);

                    foreach (var (id, indexText) in entries)
                    {
                        sp.Value = indexText;
                        ip.Value = id;
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
                Prinotix.Proxy.Logging.Instance.Info($"ImportConnectDatabase: {Column.SearchIndex} filled for {entries.Count} directories");
            }

            using (var connection = new System.Data.SQLite.SQLiteConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();

                // The path is passed as a parameter; every later query refers to the alias
                // connectDatabase, so this must come first and be matched by the DETACH at the
                // end.
                using (var command = new System.Data.SQLite.SQLiteCommand("ATTACH DATABASE @sourcePath AS connectDatabase;", connection))
                {
                    command.Parameters.AddWithValue("@sourcePath", sourceDatabasePath);
                    command.ExecuteNonQuery();
                }

                using (var command = new System.Data.SQLite.SQLiteCommand(connection))
                {
                    if (append)
                    {
                        // The roots are ensured before MAX(ID) is read, so their IDs are at most
                        // maxDirectoryIdBefore and every directory added after this point is
                        // strictly greater.
                        importedCatalogId = EnsureImportedRoot(connection, Types.DirectoryType.Catalog);
                        importedFavoritesId = EnsureImportedRoot(connection, Types.DirectoryType.Favorites);
                        command.CommandText = $"SELECT IFNULL(MAX({Column.ID}), 0) FROM {Tables.directory};";
                        maxDirectoryIdBefore = System.Convert.ToInt64(command.ExecuteScalar());
                    }
                    else
                    {
                        // Replace mode empties only the directory tables here; filedata, file and
                        // keywords are emptied later in the item step.
                        command.CommandText = $@"DELETE FROM {Tables.directorydata}; " + $@"DELETE FROM {Tables.directory};";
                        command.ExecuteNonQuery();
                    }

                    // In append mode a repository whose FullPath already exists in directorydata
                    // is not inserted again; in replace mode all are inserted in source ID order,
                    // and the affected row count becomes repositoriesInserted.
                    var repoFilter = append ? $@"WHERE NOT EXISTS (SELECT 1 FROM {Tables.directorydata} " + $@"WHERE {Tables.directorydata}.{Column.Path} = connectDatabase.Repositories.FullPath) " : string.Empty;
                    command.CommandText = $@"
                    INSERT INTO {Tables.directorydata} ({Column.Path} )
                    SELECT FullPath FROM connectDatabase.Repositories {repoFilter}ORDER BY ID;";
                    repositoriesInserted = command.ExecuteNonQuery();

                    if (append)
                    {
                        // MIN picks one directorydata row when several share the path; one
                        // directory per source repository is placed under the imported Catalog
                        // root, and the NOT EXISTS skips repositories already linked there, so a
                        // second append of the same source adds no repository nodes.
                        var repoIdByPath = $"(SELECT MIN({Tables.directorydata}.{Column.ID}) FROM {Tables.directorydata} " + $@"WHERE {Tables.directorydata}.{Column.Path} = connectDatabase.Repositories.FullPath)";
                        command.CommandText = $@"
                        INSERT INTO {Tables.directory} (Category, Timestamp, DirectoryType, ParentId, DirectoryDataId)
                        SELECT 2, strftime('%s','now'), 1, {importedCatalogId}, {repoIdByPath}
                        FROM connectDatabase.Repositories
                        WHERE NOT EXISTS (
                            SELECT 1 FROM {Tables.directory}
                            WHERE {Tables.directory}.{Column.ParentId} = {importedCatalogId}
                            AND {Tables.directory}.{Column.DirectoryDataId} = {repoIdByPath})
                        ORDER BY connectDatabase.Repositories.ID;";
                    }
                    else
                    {
                        // Directorydata was emptied above, so at this point it holds only the
                        // repository paths just inserted, and each becomes a top-level directory
                        // pointing at it.
                        command.CommandText = $@"
                        INSERT INTO {Tables.directory} (Category, Timestamp, DirectoryType, ParentId, DirectoryDataId)
                        SELECT 2, strftime('%s','now'), 1, NULL, ID
                        FROM {Tables.directorydata}
                        WHERE {Column.Path} IN (SELECT FullPath FROM connectDatabase.Repositories);";
                    }
                    command.ExecuteNonQuery();
                }

                using (var command = new System.Data.SQLite.SQLiteCommand(connection))
                {
                    // Важливо: якщо вже є тимчасові колонки, то видаляємо їх,
                    // щоб уникли помилки при першому ALTER TABLE
                    if (append)
                    {
                        // Only append mode checks for the three columns; replace mode goes
                        // straight to ADD COLUMN and falls back on the catch below.
                        System.Collections.Generic.List<(Types.Tables Table, string Column)> staleArtifacts = new System.Collections.Generic.List<(Types.Tables Table, string Column)>
                        {
                            (Tables.directorydata, "ExternalGuid"),
                            (Tables.directory, "tempTagID"),
                            (Tables.directory, "tempTagParent_ID")
                        };
                        foreach (var (Table, Column) in staleArtifacts)
                        {
                            command.CommandText = $"SELECT COUNT(*) FROM pragma_table_info('{Table}') WHERE name = '{Column}';";
                            if (System.Convert.ToInt64(command.ExecuteScalar()) > 0)
                            {
                                command.CommandText = $"ALTER TABLE {Table} DROP COLUMN {Column};";
                                command.ExecuteNonQuery();
                            }
                        }
                    }

                    // The three ALTER statements run as one command; when it fails, the error is
                    // logged and the import continues on the assumption that the columns are
                    // there.
                    command.CommandText = $@"
                    ALTER TABLE {Tables.directorydata} ADD COLUMN ExternalGuid TEXT;
                    ALTER TABLE {Tables.directory} ADD COLUMN tempTagID INTEGER;
                    ALTER TABLE {Tables.directory} ADD COLUMN tempTagParent_ID INTEGER;";
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (System.Data.SQLite.SQLiteException ex)
                    {
                        Prinotix.Proxy.Logging.Instance.Error(ex, "ImportConnectDatabase: temp columns might already exist. Continuing.");
                    }

                    // Every source tag becomes a new directorydata row with its Guid in
                    // ExternalGuid, in both modes and without a duplicate check.
                    command.CommandText = $@"
                    INSERT INTO {Tables.directorydata} ({Column.Path} , ExternalGuid)
                    SELECT Name, Guid FROM connectDatabase.Tags ORDER BY ID;";
                    tagsInserted = command.ExecuteNonQuery();

                    // Append matches by ExternalGuid because a tag name may equal an existing
                    // path, and since the column was just re-created only this run's rows carry a
                    // Guid; replace matches by Path = Name.
                    var tagIdMatch = append ? $"{Tables.directorydata}.ExternalGuid = t.Guid" : $"{Tables.directorydata}.{Column.Path} = t.Name";

                    // One directory per source tag with its source ID and source parent ID kept in
                    // the temporary columns; ParentId stays NULL until the next statement.
                    command.CommandText = $@"
                    INSERT INTO {Tables.directory} (Category, Timestamp, DirectoryType, DirectoryDataId, tempTagID, tempTagParent_ID)
                    SELECT 2, strftime('%s', 'now'), 3,
                           (SELECT {Tables.directorydata}.ID FROM {Tables.directorydata} WHERE {tagIdMatch}),
                           t.ID, t.Parent_ID
                    FROM connectDatabase.Tags t;";
                    command.ExecuteNonQuery();

                    // A directory whose tempTagParent_ID equals another row's tempTagID gets that
                    // row's ID as ParentId; for tag 7 with parent 3, the row holding tempTagID 7
                    // points to the row holding tempTagID 3. The EXISTS filter leaves every other
                    // row, including repository nodes, with its ParentId untouched instead of
                    // setting it to NULL.
                    command.CommandText = $@"
                    UPDATE {Tables.directory}
                    SET ParentId = (
                        SELECT d2.ID
                        FROM {Tables.directory} AS d2
                        WHERE d2.tempTagID = {Tables.directory}.tempTagParent_ID
                    )
                    WHERE EXISTS (
                        SELECT 1
                        FROM {Tables.directory} AS d2
                        WHERE d2.tempTagID = {Tables.directory}.tempTagParent_ID
                    );";
                    command.ExecuteNonQuery();

                    if (append)
                    {
                        // Tags still without a parent after the previous step are moved under the
                        // imported Favorites root.
                        command.CommandText = $@"
                        UPDATE {Tables.directory}
                        SET ParentId = {importedFavoritesId}
                        WHERE tempTagID IS NOT NULL AND ParentId IS NULL;";
                        command.ExecuteNonQuery();

                        // старые item_id связей не сходятся с Items.ID целевой БД,
                        // поэтому каждый файл маппится на Items.ID по полному пути
                        command.CommandText = @"
                        CREATE TEMP TABLE IF NOT EXISTS importItemMap (OldId INTEGER PRIMARY KEY, NewId INTEGER NOT NULL);
                        DELETE FROM temp.importItemMap;";
                        command.ExecuteNonQuery();

                        // Adds a filedata row for each source item path not already present; GROUP
                        // BY FullPath COLLATE NOCASE merges source items whose paths differ only
                        // in letter case into one row.
                        command.CommandText = $@"
                        INSERT INTO {Tables.filedata} ({Column.Path} , {Column.UserComment})
                        SELECT FullPath, Description FROM connectDatabase.Items
                        WHERE NOT EXISTS (SELECT 1 FROM {Tables.filedata}
                                          WHERE {Tables.filedata}.{Column.Path} = connectDatabase.Items.FullPath)
                        GROUP BY FullPath COLLATE NOCASE;
                        ";
                        itemsInserted = command.ExecuteNonQuery();

                        // Maps each source item ID to the smallest filedata ID with the same path;
                        // OldId is the primary key, so INSERT OR IGNORE keeps one mapping per
                        // source item, and items with no exactly matching path get no mapping.
                        command.CommandText = $@"
                        INSERT OR IGNORE INTO temp.{"importItemMap"} (OldId, NewId)
                        SELECT connectDatabase.Items.ID,
                               (SELECT MIN({Tables.filedata}.{Column.ID}) FROM {Tables.filedata}
                                WHERE {Tables.filedata}.{Column.Path} = connectDatabase.Items.FullPath)
                        FROM connectDatabase.Items
                        WHERE EXISTS (SELECT 1 FROM {Tables.filedata}
                                      WHERE {Tables.filedata}.{Column.Path} = connectDatabase.Items.FullPath);
                        ";
                        command.ExecuteNonQuery();

                        // One file row per source item-tag link; the inner joins drop links whose
                        // item has no mapping or whose tag has no directory carrying that
                        // tempTagID.
                        command.CommandText = $@"
                        INSERT INTO {Tables.file} ({Column.FileDataId},{Column.ParentId}, {Column.Timestamp})
                        SELECT temp.{"importItemMap"}.NewId,
                               {Tables.directory}.{Column.ID},
                               strftime('%s', 'now')
                        FROM connectDatabase.items_tags
                        JOIN temp.{"importItemMap"} ON temp.{"importItemMap"}.OldId = items_tags.item_id
                        JOIN {Tables.directory} ON {Tables.directory}.tempTagID = items_tags.tag_id;
                        ";
                        itemTagsInserted = command.ExecuteNonQuery();
                        // Create, then empty, then drop leaves no mapping rows behind for a later
                        // run on this connection.
                        command.CommandText = "DROP TABLE IF EXISTS temp.importItemMap;";
                        command.ExecuteNonQuery();
                    }
                    else
                    {
                        command.CommandText = $@"
                        DELETE FROM {Tables.keywords};
                        DELETE FROM {Tables.filedata};
                        DELETE FROM {Tables.file};
                        ";
                        command.ExecuteNonQuery();

                        // Source Items.ID is kept as the filedata ID, so items_tags.item_id can be
                        // used as FileDataId directly below without any mapping table.
                        command.CommandText = $@"
                        INSERT INTO {Tables.filedata} ({Column.ID}, {Column.Path} , {Column.UserComment})
                        SELECT ID, FullPath, Description FROM connectDatabase.Items;
                        ";
                        itemsInserted = command.ExecuteNonQuery();

                        command.CommandText = $@"
                        INSERT INTO {Tables.file} ({Column.FileDataId},{Column.ParentId}, {Column.Timestamp})
                        SELECT items_tags.item_id,
                               {Tables.directory}.{Column.ID},
                               strftime('%s', 'now')
                        FROM connectDatabase.items_tags
                        JOIN {Tables.directory} ON {Tables.directory}.tempTagID = items_tags.tag_id;
                        ";
                        itemTagsInserted = command.ExecuteNonQuery();
                    }
                }

                Prinotix.Proxy.Logging.Instance.Info($"ImportConnectDatabase: imported {repositoriesInserted} repositories, {tagsInserted} tags, " +
                    $"{itemsInserted} items, {itemTagsInserted} item-tag links");

                // Runs after all directory rows and ParentId links are final, because the paths it
                // builds follow ParentId chains.
                FillSearchIndex(connection);

                // видаляємо імпортом створені тимчасові колонки перенесених таблиць
                var leftoverColumns = new System.Collections.Generic.Dictionary<Types.Tables, System.Collections.Generic.List<string>>
                {
                    { Tables.directorydata, new System.Collections.Generic.List<string> { "ExternalGuid" } },
                    { Tables.directory, new System.Collections.Generic.List<string> { "tempTagID", "tempTagParent_ID" } }
                };
                // A fresh command per table whose CommandText starts empty and is concatenated
                // into one batch such as "ALTER ... DROP COLUMN tempTagID;ALTER ... DROP COLUMN
                // tempTagParent_ID;"; any failure here propagates out of the method.
                foreach (var entry in leftoverColumns)
                {
                    using (var command = new System.Data.SQLite.SQLiteCommand(connection))
                    {
                        foreach (var columnName in entry.Value)
                        {
                            command.CommandText += $"ALTER TABLE {entry.Key} DROP COLUMN {columnName};";
                        }
                        command.ExecuteNonQuery();
                    }
                }

                // Read before DETACH because the query references connectDatabase tables.
                galleryData = GetGalleryData(connection);

                using (var command = new System.Data.SQLite.SQLiteCommand("DETACH DATABASE connectDatabase;", connection))
                {
                    command.ExecuteNonQuery();
                }
                connection.Close();
            }

            if (append)
            {
                _cache.Clear();
            }

            // Runs after the connection is closed, resolving item IDs through GetDataItemIDs
            // against the rows written above; galleryData is disposed inside AddPreviews.
            AddPreviews(galleryData);
        }
    }
}
