/*
 * Keeps named sets of reference images in one SQLite database file, together with each image's
 * analysis results, crop data and check flag, plus a small key/value table of application state.
 * The constructor opens a single connection, turns on foreign keys, and creates or extends the
 * schema. After that, each public method runs parameterized commands under one shared lock. Set
 * names are unique regardless of letter case, enforced by a NOCASE unique index that CreateSet,
 * EnsureSet and RenameSet rely on. Deleting a set removes its images through the cascading foreign
 * key, and Dispose closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace Prinotix.ImageStorage
{
    public sealed class ReferenceSet
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// One row of the images table; null members are written as SQL NULL, and NULL columns come
    /// back as null.
    /// </summary>
    public sealed class ReferenceImageRecord
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Ext { get; set; }
        public byte[] Data { get; set; }
        public string Colors { get; set; }
        public string Categories { get; set; }
        public byte[] Embedding { get; set; }
        public string CropRect { get; set; }
        public byte[] CropData { get; set; }
        public byte[] OverlayData { get; set; }
        /// <summary>
        /// Defaults to true, like the checked column's DEFAULT 1; a NULL read back is also treated
        /// as true.
        /// </summary>
        public bool Checked { get; set; } = true;
    }

    /// <summary>
    /// Owns one connection for its whole lifetime; Dispose closes it.
    /// </summary>
    public sealed class ReferenceSetStore : IDisposable
    {
        private readonly SQLiteConnection _conn;
        /// <summary>
        /// Lets Dispose close the connection only once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Every public method locks this, so commands from different threads never run on the
        /// shared connection at the same time.
        /// </summary>
        private readonly object _sync = new object();

        public ReferenceSetStore(string dbPath)
        {
            // A whitespace-only path is rejected as well as null or empty.
            if (string.IsNullOrWhiteSpace(dbPath)) throw new ArgumentNullException(nameof(dbPath));
            var dir = Path.GetDirectoryName(dbPath);
            // Creates any missing parent folders; a bare file name has no directory part and opens
            // relative to the working directory.
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

            // WAL mode: allows readers and a writer to proceed concurrently.
            var sb = new SQLiteConnectionStringBuilder
            {
                DataSource = dbPath,
                ForeignKeys = true,
                JournalMode = SQLiteJournalModeEnum.Wal,
                SyncMode = SynchronizationModes.Normal,
                BusyTimeout = 5000,
            };
            // BusyTimeout is in milliseconds, so a command waits up to five seconds for another
            // connection's lock before failing.
            _conn = new SQLiteConnection(sb.ToString());
            _conn.Open();
            using (var cmd = _conn.CreateCommand())
            {
                // Switches foreign keys on at the SQL level as well, which the ON DELETE CASCADE
                // on images needs; temp_store=MEMORY keeps temporary tables and indices in memory.
                cmd.CommandText = "PRAGMA foreign_keys=ON; PRAGMA temp_store=MEMORY;";
                cmd.ExecuteNonQuery();
            }

            // Runs without the lock because no other thread can reach the instance before the
            // constructor returns.
            CreateSchemaIfNeeded();
        }

        /// <summary>
        /// Repeatable on every open: each statement uses IF NOT EXISTS and EnsureColumn checks
        /// before altering, so new and existing files both end up with the same columns.
        /// </summary>
        private void CreateSchemaIfNeeded()
        {
            using (var cmd = _conn.CreateCommand())
            {
                // Times are stored as Unix seconds. The unique index inherits the column's NOCASE
                // collation, so "Red" and "red" cannot both exist.
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS sets(
                        id          INTEGER PRIMARY KEY AUTOINCREMENT,
                        name        TEXT NOT NULL COLLATE NOCASE,
                        created_utc INTEGER NOT NULL
                    );
                    CREATE UNIQUE INDEX IF NOT EXISTS ux_sets_name ON sets(name);

                    CREATE TABLE IF NOT EXISTS images(
                        id          INTEGER PRIMARY KEY AUTOINCREMENT,
                        set_id      INTEGER NOT NULL REFERENCES sets(id) ON DELETE CASCADE,
                        name        TEXT,
                        ext         TEXT,
                        data        BLOB,
                        colors      TEXT,
                        categories  TEXT,
                        embedding   BLOB,
                        checked     INTEGER NOT NULL DEFAULT 1,
                        added_utc   INTEGER NOT NULL
                    );
                    CREATE INDEX IF NOT EXISTS ix_images_set ON images(set_id);

                    CREATE TABLE IF NOT EXISTS app_state(
                        key   TEXT PRIMARY KEY,
                        value TEXT
                    );
                ";
                cmd.ExecuteNonQuery();
            }

            // On a fresh file the CREATE already includes checked, so only crop_rect, crop_data
            // and overlay_data are added. An images table lacking all four gets four ALTERs, and
            // its existing rows receive checked = 1 from the default.
            EnsureColumn("images", "checked", "INTEGER NOT NULL DEFAULT 1");
            EnsureColumn("images", "crop_rect", "TEXT");
            EnsureColumn("images", "crop_data", "BLOB");
            EnsureColumn("images", "overlay_data", "BLOB");
        }

        private void EnsureColumn(string table, string column, string definition)
        {
            var exists = false;
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = $"PRAGMA table_info({table});";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Field 1 of each table_info row is the column name; the comparison
                        // ignores case, as SQLite does for column names.
                        if (string.Equals(reader.GetString(1), column, StringComparison.OrdinalIgnoreCase))
                        {
                            exists = true;
                            break;
                        }
                    }
                }
            }

            if (exists) return;

            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = $"ALTER TABLE {table} ADD COLUMN {column} {definition};";
                cmd.ExecuteNonQuery();
            }
        }

        public List<ReferenceSet> GetSets()
        {
            var list = new List<ReferenceSet>();
            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    // Sorted without regard to case, matching how set names are compared
                    // everywhere else in this class.
                    cmd.CommandText = "SELECT id, name FROM sets ORDER BY name COLLATE NOCASE;";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new ReferenceSet
                            {
                                Id = reader.GetInt64(0),
                                Name = reader.GetString(1),
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Creates a new set and returns its id, or returns -1 when the name is blank or already
        /// taken in any letter case.
        /// </summary>
        public long CreateSet(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return -1;
            // Trimming first makes " Red " and "Red" the same name for both the insert and the
            // lookup.
            name = name.Trim();

            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = @"
                        INSERT OR IGNORE INTO sets(name, created_utc) VALUES(@name, @utc);
                        SELECT id FROM sets WHERE name = @name COLLATE NOCASE;";
                    cmd.Parameters.AddWithValue("@name", name);
                    cmd.Parameters.AddWithValue("@utc", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                    // Checked before the INSERT runs, since afterwards the row would always exist.
                    // Example: with "Red" stored, CreateSet("red") finds it, the insert is
                    // ignored, the SELECT yields Red's id, and -1 is returned.
                    var exists = SetNameExists(name);
                    // The INSERT yields no rows, so the scalar is the id from the SELECT.
                    var result = cmd.ExecuteScalar();
                    var id = result == null || result == DBNull.Value ? -1L : Convert.ToInt64(result);
                    return exists ? -1L : id;
                }
            }
        }

        private bool SetNameExists(string name)
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(1) FROM sets WHERE name = @name COLLATE NOCASE;";
                cmd.Parameters.AddWithValue("@name", name);
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Returns the id whether the set was just created or already existed; -1 means a blank
        /// name or no row found.
        /// </summary>
        public long EnsureSet(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return -1;
            name = name.Trim();

            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = @"
                        INSERT OR IGNORE INTO sets(name, created_utc) VALUES(@name, @utc);
                        SELECT id FROM sets WHERE name = @name COLLATE NOCASE;";
                    cmd.Parameters.AddWithValue("@name", name);
                    cmd.Parameters.AddWithValue("@utc", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                    var result = cmd.ExecuteScalar();
                    return result == null || result == DBNull.Value ? -1L : Convert.ToInt64(result);
                }
            }
        }

        /// <summary>
        /// Returns false for a blank name, a name another set already uses in any case, or an id
        /// with no row. Changing only the case of a set's own name passes, because its own id is
        /// excluded from the check.
        /// </summary>
        public bool RenameSet(long setId, string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;
            name = name.Trim();

            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(1) FROM sets WHERE name = @name COLLATE NOCASE AND id <> @id;";
                    cmd.Parameters.AddWithValue("@name", name);
                    cmd.Parameters.AddWithValue("@id", setId);
                    if (Convert.ToInt64(cmd.ExecuteScalar()) > 0) return false;
                }

                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "UPDATE sets SET name = @name WHERE id = @id;";
                    cmd.Parameters.AddWithValue("@name", name);
                    cmd.Parameters.AddWithValue("@id", setId);
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// The cascade on images.set_id also deletes all of the set's images; an unknown id changes
        /// nothing.
        /// </summary>
        public void DeleteSet(long setId)
        {
            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM sets WHERE id = @id;";
                    cmd.Parameters.AddWithValue("@id", setId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the new image id. setId must name an existing set, or the foreign key check
        /// fails and the command throws.
        /// </summary>
        public long AddImage(long setId, ReferenceImageRecord rec)
        {
            if (rec == null) throw new ArgumentNullException(nameof(rec));

            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    // last_insert_rowid runs in the same command while the lock is held, so it
                    // returns this insert's id.
                    cmd.CommandText = @"
                        INSERT INTO images(set_id, name, ext, data, colors, categories, embedding, checked, crop_rect, crop_data, overlay_data, added_utc)
                        VALUES(@set, @name, @ext, @data, @colors, @categories, @embedding, @checked, @cropRect, @cropData, @overlayData, @utc);
                        SELECT last_insert_rowid();";
                    cmd.Parameters.AddWithValue("@set", setId);
                    cmd.Parameters.AddWithValue("@name", (object)rec.Name ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@ext", (object)rec.Ext ?? DBNull.Value);
                    AddBlob(cmd, "@data", rec.Data);
                    cmd.Parameters.AddWithValue("@colors", (object)rec.Colors ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@categories", (object)rec.Categories ?? DBNull.Value);
                    AddBlob(cmd, "@embedding", rec.Embedding);
                    // Stored as 1 or 0, which GetImages reads back as nonzero for true.
                    cmd.Parameters.AddWithValue("@checked", rec.Checked ? 1 : 0);
                    cmd.Parameters.AddWithValue("@cropRect", (object)rec.CropRect ?? DBNull.Value);
                    AddBlob(cmd, "@cropData", rec.CropData);
                    AddBlob(cmd, "@overlayData", rec.OverlayData);
                    cmd.Parameters.AddWithValue("@utc", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                    return Convert.ToInt64(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Overwrites all three analysis columns together, so a null argument clears that column;
        /// an unknown id updates nothing.
        /// </summary>
        public void UpdateImageAnalysis(long imageId, string colors, string categories, byte[] embedding)
        {
            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = @"
                        UPDATE images SET
                            colors     = @colors,
                            categories = @categories,
                            embedding  = @embedding
                        WHERE id = @id;";
                    cmd.Parameters.AddWithValue("@colors", (object)colors ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@categories", (object)categories ?? DBNull.Value);
                    AddBlob(cmd, "@embedding", embedding);
                    cmd.Parameters.AddWithValue("@id", imageId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Replaces the crop data and clears colors, categories and embedding in the same
        /// statement. Those columns stay NULL until UpdateImageAnalysis writes them again.
        /// </summary>
        public void UpdateImageCrop(long imageId, string cropRect, byte[] cropData, byte[] overlayData)
        {
            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = @"
                        UPDATE images SET
                            crop_rect    = @cropRect,
                            crop_data    = @cropData,
                            overlay_data = @overlayData,
                            colors       = NULL,
                            categories   = NULL,
                            embedding    = NULL
                        WHERE id = @id;";
                    cmd.Parameters.AddWithValue("@cropRect", (object)cropRect ?? DBNull.Value);
                    AddBlob(cmd, "@cropData", cropData);
                    AddBlob(cmd, "@overlayData", overlayData);
                    cmd.Parameters.AddWithValue("@id", imageId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void UpdateImageChecked(long imageId, bool isChecked)
        {
            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = @"UPDATE images SET checked = @checked WHERE id = @id;";
                    cmd.Parameters.AddWithValue("@checked", isChecked ? 1 : 0);
                    cmd.Parameters.AddWithValue("@id", imageId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void RemoveImage(long imageId)
        {
            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM images WHERE id = @id;";
                    cmd.Parameters.AddWithValue("@id", imageId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the set's images but keeps the set row itself.
        /// </summary>
        public void ClearImages(long setId)
        {
            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM images WHERE set_id = @set;";
                    cmd.Parameters.AddWithValue("@set", setId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the set's images in ascending id order, which is insertion order; an unknown set
        /// gives an empty list.
        /// </summary>
        public List<ReferenceImageRecord> GetImages(long setId)
        {
            var list = new List<ReferenceImageRecord>();
            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = @"
                        SELECT id, name, ext, data, colors, categories, embedding, checked, crop_rect, crop_data, overlay_data
                        FROM images WHERE set_id = @set ORDER BY id;";
                    cmd.Parameters.AddWithValue("@set", setId);
                    // Sequential access requires reading columns in ascending order, which the
                    // initializer below does from 0 to 10. Reordering those reads would break
                    // them.
                    using (var reader = cmd.ExecuteReader(System.Data.CommandBehavior.SequentialAccess))
                    {
                        while (reader.Read())
                        {
                            list.Add(new ReferenceImageRecord
                            {
                                Id = reader.GetInt64(0),
                                Name = reader.IsDBNull(1) ? null : reader.GetString(1),
                                Ext = reader.IsDBNull(2) ? null : reader.GetString(2),
                                Data = reader.IsDBNull(3) ? null : (byte[])reader.GetValue(3),
                                Colors = reader.IsDBNull(4) ? null : reader.GetString(4),
                                Categories = reader.IsDBNull(5) ? null : reader.GetString(5),
                                Embedding = reader.IsDBNull(6) ? null : (byte[])reader.GetValue(6),
                                Checked = reader.IsDBNull(7) || reader.GetInt64(7) != 0,
                                CropRect = reader.IsDBNull(8) ? null : reader.GetString(8),
                                CropData = reader.IsDBNull(9) ? null : (byte[])reader.GetValue(9),
                                OverlayData = reader.IsDBNull(10) ? null : (byte[])reader.GetValue(10),
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns null for an empty key, a missing key or a stored NULL, so callers cannot tell
        /// these cases apart.
        /// </summary>
        public string GetState(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT value FROM app_state WHERE key = @key;";
                    cmd.Parameters.AddWithValue("@key", key);
                    var obj = cmd.ExecuteScalar();
                    return obj == null || obj == DBNull.Value ? null : obj.ToString();
                }
            }
        }

        /// <summary>
        /// Inserts the key or overwrites its value; an empty key is ignored, and a null value
        /// stores NULL.
        /// </summary>
        public void SetState(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) return;
            lock (_sync)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = @"
                        INSERT INTO app_state(key, value) VALUES(@key, @value)
                        ON CONFLICT(key) DO UPDATE SET value = excluded.value;";
                    cmd.Parameters.AddWithValue("@key", key);
                    cmd.Parameters.AddWithValue("@value", (object)value ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Binds a binary-typed parameter; a null array is stored as SQL NULL.
        /// </summary>
        private static void AddBlob(SQLiteCommand cmd, string name, byte[] value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            p.DbType = System.Data.DbType.Binary;
            p.Value = (object)value ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        /// <summary>
        /// A second call returns at once, and any error raised while closing is swallowed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try { _conn?.Close(); _conn?.Dispose(); } catch { }
        }
    }
}
