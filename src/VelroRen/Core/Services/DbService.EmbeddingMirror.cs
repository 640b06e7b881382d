  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.Common;
  using System.Data.SQLite;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Security.Cryptography;
  using System.Text;
  using System.Threading;
  using Prinotix.Extensions;
  using Prinotix.Proxy;
  
  namespace VelroRen.Core.Services
  {
    public abstract partial class DbService : IDisposable
    {
      public bool OptimizeEmbeddingMirror(string sqlitePath)
      {
        if (string.IsNullOrWhiteSpace(sqlitePath) || !File.Exists(sqlitePath)) return false;
        try
        {
          using SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitePath + ";");
          conn.Open();
          // analysis_limit caps the number of rows ANALYZE samples per index, which keeps the call
          // short on large mirrors.
          Exec(conn, "PRAGMA analysis_limit=1000; ANALYZE; PRAGMA optimize;");
          return true;
        }
        catch (Exception ex)
        {
          Logging.Instance.Error(ex, $"OptimizeEmbeddingMirror failed: {sqlitePath}");
          return false;
        }
      }

      private static System.Threading.Mutex CreateMirrorMutex(string sqlitePath)
      {
        string normalized = Path.GetFullPath(sqlitePath).ToUpperInvariant();
        using SHA1 sha1 = SHA1.Create();
        byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(normalized));
        StringBuilder builder = new StringBuilder(hash.Length * 2);
        foreach (byte b in hash)
        {
          builder.Append(b.ToString("x2"));
        }
        // Two paths that differ only in letter case or relative form give the same mutex name,
        // because the full path is upper-cased before hashing. "Local\" keeps the mutex to the
        // current session, so only processes in the same session serialize on it.
        return new System.Threading.Mutex(false, "Local\\Prinotix.EmbeddingMirror." + builder);
      }

      private static bool TryAcquireMirrorMutex(System.Threading.Mutex mutex, TimeSpan timeout, string sqlitePath)
      {
        try
        {
          return mutex.WaitOne(timeout);
        }
        catch (System.Threading.AbandonedMutexException)
        {
          // A process was terminated while holding it.
          Logging.Instance.Warn($"Embedding mirror mutex was abandoned by a terminated process: '{sqlitePath}'");
          // The abandoned mutex now belongs to this thread, so the caller goes on as if it had
          // acquired it and must still release it. The mirror may hold a half-written transaction
          // from the terminated process.
          return true;
        }
      }
      
      private long CountSourceEmbeddings()
      {
        // -1 tells the caller that the count could not be read, as opposed to an empty table.
        long count = -1L;
        DbConnector.ExecuteReader($"SELECT COUNT(*) FROM {Types.Tables.filedata_embedding}", null, delegate(DbDataReader reader)
        {
          if (reader.Read()) count = Convert.ToInt64(reader.GetValue(0));
        });
        return count;
      }
      
      private static long CountMirrorRows(string sqlitePath)
      {
        try
        {
          using SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitePath + ";Read Only=True;");
          conn.Open();
          using SQLiteCommand command = conn.CreateCommand();
          command.CommandText = $"SELECT COUNT(*) FROM {Types.Tables.filedata_embedding};";
          return Convert.ToInt64(command.ExecuteScalar());
        }
        catch (Exception ex)
        {
          Logging.Instance.Warn("CountMirrorRows failed for '" + sqlitePath + "': " + ex.Message);
          return 0L;
        }
      }
      
      // Started-utc and rebuild_id of the mirror's last finished rebuild. started_utc == 0 = invalid.
      private static bool TryReadMirrorMeta(string sqlitePath, out long startedUtc, out string rebuildId,
        out string sourceIdentity)
      {
        startedUtc = 0;
        rebuildId = null;
        sourceIdentity = null;
        if (!File.Exists(sqlitePath)) return false;
        try
        {
          using SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitePath + ";Read Only=True;");
          conn.Open();
          Dictionary<string, string> values = ReadMirrorMetaValues(conn);
          // A missing or unparsable timestamp leaves startedUtc at 0, which marks the metadata
          // invalid.
          if (values.TryGetValue("rebuild_started_utc", out string started))
            long.TryParse(started, out startedUtc);
          values.TryGetValue("rebuild_id", out rebuildId);
          values.TryGetValue(MirrorSourceIdentityKey, out sourceIdentity);
          return startedUtc > 0;
        }
        catch (Exception ex)
        {
          Logging.Instance.Warn("TryReadMirrorMeta failed for '" + sqlitePath + "': " + ex.Message);
          return false;
        }
      }
      
      /// <summary>
      /// Reads the whole mirror_meta table in ONE statement.
      /// </summary>
      private static Dictionary<string, string> ReadMirrorMetaValues(SQLiteConnection conn)
      {
        Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.Ordinal);
        if (!TableExists(conn, MirrorMetaTable)) return values;
        using SQLiteCommand command = conn.CreateCommand();
        command.CommandText = "SELECT key, value FROM mirror_meta;";
        using SQLiteDataReader reader = command.ExecuteReader();
        while (reader.Read())
        {
          // Rows with a null key are ignored. A later duplicate key overwrites the earlier one.
          if (!reader.IsDBNull(0))
            values[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
        }
        return values;
      }
      
      private static string ReadMirrorSourceIdentity(SQLiteConnection conn)
      {
        // An empty stored identity counts as no identity, so the mirror is reported as Legacy.
        return ReadMirrorMetaValues(conn).TryGetValue(MirrorSourceIdentityKey, out string identity)
          && !string.IsNullOrEmpty(identity)
            ? identity
            : null;
      }
      
      /// <summary>
      /// Positive source-instance proof of a mirror: the identity stored in the mirror must equal
      /// this instance's database identity.
      /// </summary>
      public MirrorSourceState GetMirrorSourceState(string sqlitePath, out string mirrorIdentity)
      {
        mirrorIdentity = null;
        if (string.IsNullOrWhiteSpace(sqlitePath) || !File.Exists(sqlitePath)) return MirrorSourceState.Missing;
        try
        {
          using SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitePath + ";Read Only=True;");
          conn.Open();
          mirrorIdentity = ReadMirrorSourceIdentity(conn);
        }
        catch (Exception ex)
        {
          Logging.Instance.Warn("GetMirrorSourceState failed for '" + sqlitePath + "': " + ex.Message);
          return MirrorSourceState.Unreadable;
        }
      
        if (mirrorIdentity == null) return MirrorSourceState.Legacy;
        string source = GetDatabaseIdentity(this);
        // An unknown source identity is reported as Foreign, so a mirror is never claimed without
        // a positive match.
        if (source == null || !StringComparer.Ordinal.Equals(source, mirrorIdentity))
          return MirrorSourceState.Foreign;
        return MirrorSourceState.Matches;
      }
      
      /// <summary>
      /// Guard for adopting a LEGACY mirror (no source identity) without a rebuild: the mirror's
      /// row count must be close to the current source's.
      /// </summary>
      public static bool IsLegacyMirrorRowCountPlausible(long mirrorRows, long sourceRows)
      {
        if (mirrorRows < 0 || sourceRows < 0) return false;
        // The allowed difference is 1 % of the source count, but never less than 100 rows. With
        // sourceRows = 50 000 the limit is 500, so a mirror of 49 600 rows passes and one of 49
        // 400 fails. With sourceRows = 2 000 the limit is 100.
        return Math.Abs(mirrorRows - sourceRows) <= Math.Max(100L, sourceRows / 100L);
      }
      
      /// <summary>
      /// Marks a legacy (identity-less) mirror with the current source identity instead of rebuilding
      /// it. Acquires the mirror mutex. Returns false and leaves the mirror untouched when the
      /// state is not (legacy with a plausible row count).
      /// </summary>
      public bool TryAdoptLegacyMirror(string sqlitePath, out string reason)
      {
        reason = null;
        if (string.IsNullOrWhiteSpace(sqlitePath) || DbConnector == null)
        {
          reason = "no mirror path or source connector";
          return false;
        }
      
        using System.Threading.Mutex mirrorMutex = CreateMirrorMutex(sqlitePath);
        if (!TryAcquireMirrorMutex(mirrorMutex, MirrorDeleteWaitTimeout, sqlitePath))
        {
          reason = "timed out waiting for the mirror mutex";
          return false;
        }
        try
        {
          return TryAdoptLegacyMirrorLocked(sqlitePath, out reason);
        }
        finally
        {
          mirrorMutex.ReleaseMutex();
        }
      }
      
      private bool TryAdoptLegacyMirrorLocked(string sqlitePath, out string reason)
      {
        reason = null;
        MirrorSourceState state = GetMirrorSourceState(sqlitePath, out string mirrorIdentity);
        switch (state)
        {
          // The states left after this switch fall through to the legacy path, which needs an
          // identity before anything else.
          case MirrorSourceState.Matches: return true;
          case MirrorSourceState.Missing: reason = "mirror file missing";return false;
          case MirrorSourceState.Unreadable: reason = "mirror metadata unreadable";return false;
          case MirrorSourceState.Foreign: reason = $"mirror was built from another database ({mirrorIdentity})";return false;
        }
      
        string sourceIdentity = GetDatabaseIdentity(this);
        if (sourceIdentity == null) { reason = "source database identity is unknown"; return false; }
      
        try
        {
          long sourceRows = CountSourceEmbeddings();
          // CountSourceEmbeddings returns -1 when the reader produced no row.
          if (sourceRows < 0) { reason = "source row count is unavailable"; return false; }
          long mirrorRows = CountMirrorRows(sqlitePath);
          // A read failure in CountMirrorRows gives 0, which passes only when the source has at
          // most 100 rows.
          if (!IsLegacyMirrorRowCountPlausible(mirrorRows, sourceRows))
          {
            reason = $"legacy mirror does not match the source: mirror={mirrorRows} source={sourceRows}";
            return false;
          }
      
          using SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitePath + ";");
          conn.Open();
          Exec(conn, "CREATE TABLE IF NOT EXISTS mirror_meta (key TEXT PRIMARY KEY, value TEXT);");
          using SQLiteCommand command = conn.CreateCommand();
          command.CommandText = "INSERT OR REPLACE INTO mirror_meta (key, value) VALUES ('source_identity', @source);";
          SQLiteParameter p = command.CreateParameter();
          p.ParameterName = "@source";
          p.Value = sourceIdentity;
          command.Parameters.Add(p);
          command.ExecuteNonQuery();
          // the in-memory cache of this mirror now also belongs to this source identity
          lock (_vectorCachesMapLock)
          {
            // Only a cache without an identity is labelled. A cache already tied to an identity
            // keeps it.
            if (_vectorCaches.TryGetValue(sqlitePath, out VectorCache cache) && cache != null && cache.SourceIdentity == null)
              cache.SourceIdentity = sourceIdentity;
          }
          Logging.Instance.Info($"Embedding mirror: legacy mirror '{sqlitePath}' adopted as '{sourceIdentity}' without rebuild (mirror={mirrorRows}, source={sourceRows})");
          return true;
        }
        catch (Exception ex)
        {
          Logging.Instance.Error(ex, "TryAdoptLegacyMirror failed: " + sqlitePath);
          reason = "adoption failed: " + ex.Message;
          return false;
        }
      }
      
      /// <summary>
      /// Whether this instance's source may write point updates into the mirror under
      /// <paramref name="sqlitePath"/>. Caller holds the mirror mutex. A legacy mirror gets
      /// one adoption attempt per process; everything else stays untouched and one warning
      /// is logged per mirror and reason.
      /// </summary>
      private bool IsMirrorOwnedLocked(string sqlitePath)
      {
        MirrorSourceState state = GetMirrorSourceState(sqlitePath, out string mirrorIdentity);
        if (state == MirrorSourceState.Matches) return true;
      
        string reason;
        if (state == MirrorSourceState.Legacy)
        {
          bool firstAttempt;
          // The attempt is recorded before it runs, so a failed adoption is not repeated on every
          // write in this process. Only a rebuild can bring such a mirror back into use.
          lock (_mirrorOwnershipLock) firstAttempt = _legacyAdoptionAttempted.Add(sqlitePath);
          if (!firstAttempt)
            reason = "legacy mirror could not be adopted earlier, waiting for rebuild";
          else if (TryAdoptLegacyMirrorLocked(sqlitePath, out reason))
            return true;
        }
        else
        {
          reason = state == MirrorSourceState.Foreign
            ? $"mirror was built from another database ({mirrorIdentity})"
            : $"mirror state {state}";
        }
      
        bool firstWarning;
        // Warnings are keyed by path and reason, so each distinct reason is logged once per mirror
        // per process.
        lock (_mirrorOwnershipLock) firstWarning = _foreignMirrorWarnings.Add(sqlitePath + "|" + reason);
        if (firstWarning)
        {
          Logging.Instance.Warn("Embedding mirror '" + sqlitePath + "' does not belong to '" + GetDatabaseIdentity(this)
            + "', point updates skipped: " + reason);
        }
        return false;
      }
      
      /// <summary>True when the given rebuild id was produced by this process.</summary>
      private static bool IsMirrorRebuiltByThisProcess(string rebuildId)
      {
        if (string.IsNullOrEmpty(rebuildId)) return false;
        lock (_mirrorRebuildIdsLock) return _mirrorRebuildIdsThisProcess.Contains(rebuildId);
      }
      
      private static void ReplaceMirrorFile(string tempPath, string sqlitePath)
      {
        Stopwatch sw = Stopwatch.StartNew();
        int attempt = 0;
        while (true)
        {
          try
          {
            // Remove leftover sidecars: a stale journal next to the freshly renamed file would make
            // SQLite roll the new file back.
            foreach (string sidecar in new[] { sqlitePath + "-wal", sqlitePath + "-shm", sqlitePath + "-journal" })
              if (File.Exists(sidecar)) File.Delete(sidecar);
            // File.Replace needs an existing target, so a first build is moved into place instead.
            // The temp file must be on the same volume for either call.
            if (File.Exists(sqlitePath)) File.Replace(tempPath, sqlitePath, null, true);
            else File.Move(tempPath, sqlitePath);
            if (attempt > 0)
              Logging.Instance.Info($"ReplaceMirrorFile: '{sqlitePath}' replaced after {attempt} retries ({sw.ElapsedMilliseconds} ms)");
            return;
          }
          // Windows cannot replace a file another process still has open; retry within the
          // timeout, after that the exception propagates to the caller.
          catch (Exception ex) when ((ex is IOException || ex is UnauthorizedAccessException) && sw.Elapsed < MirrorReplaceTimeout)
          {
            if (attempt++ == 0)
              Logging.Instance.Info($"ReplaceMirrorFile: '{sqlitePath}' is in use ({ex.Message}), retrying for up to {MirrorReplaceTimeout.TotalSeconds:F0} s");
            // Between retries the thread sleeps for filesSplitSize milliseconds.
            Thread.Sleep(filesSplitSize);
          }
        }
      }

      /// <summary>
      /// Forces a full mirror rebuild on the next embedding rebuild. Each marker carries its own
      /// timestamp in the name; only markers strictly OLDER than the rebuild's start are cleared,
      /// so a marker written while a rebuild is running survives for a second rebuild.
      /// </summary>
      public static void MarkMirrorNeedsRebuild(string sqlitePath, string reason)
      {
        if (string.IsNullOrWhiteSpace(sqlitePath)) return;
        try
        {
          // The ticks come first and are followed by '-', which is the format GetRebuildMarkers
          // parses. The GUID keeps markers written in the same tick distinct.
          string marker = $"{sqlitePath}{MirrorRebuildMarkerInfix}{DateTime.UtcNow.Ticks}-{Guid.NewGuid():N}";
          File.WriteAllText(marker, reason ?? string.Empty);
          Logging.Instance.Warn("Embedding mirror marked for forced rebuild: '" + sqlitePath + "' — " + reason);
        }
        catch (Exception ex)
        {
          Logging.Instance.Error(ex, "MarkMirrorNeedsRebuild failed: '" + sqlitePath + "' (" + reason + ")");
        }
      }
      
      /// <summary>
      /// True when any forced-rebuild marker exists, parsable or not, or the markers cannot be listed.
      /// </summary>
      public static bool IsMirrorRebuildRequested(string sqlitePath)
      {
        return TryReadRebuildMarker(sqlitePath, out _, out _);
      }
      
      /// <summary>
      /// Markers live next to the mirror's database file. Each name carries its creation ticks
      /// followed by '-'; unparsable names get MaxValue, so a rebuild never clears them.
      /// </summary>
      private static List<(string path, long markedUtc)> GetRebuildMarkers(string sqlitePath)
      {
        var markers = new List<(string, long)>();
        try
        {
          string fullPath = Path.GetFullPath(sqlitePath);
          string dir = Path.GetDirectoryName(fullPath);
          string prefix = Path.GetFileName(fullPath) + MirrorRebuildMarkerInfix;
          if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return markers;
          foreach (string path in Directory.GetFiles(dir, prefix + "*"))
          {
            string name = Path.GetFileName(path);
            if (!name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;
            string rest = name.Substring(prefix.Length);
            int dash = rest.IndexOf('-');
            // A name with no ticks before the first '-' gets MaxValue. A marker of that kind is
            // never older than any rebuild start, so it is never cleared and it keeps requesting
            // rebuilds.
            long markedUtc = dash > 0 && long.TryParse(rest.Substring(0, dash), out long parsed) ? parsed : long.MaxValue;
            markers.Add((path, markedUtc));
          }
          return markers;
        }
        catch (Exception ex)
        {
          Logging.Instance.Warn("GetRebuildMarkers failed for '" + sqlitePath + "': " + ex.Message);
          // null = unknown, the consumers fall back onto their safe default
          return null;
        }
      }
      
      private static bool TryReadRebuildMarker(string sqlitePath, out long markedUtc, out string reason)
      {
        markedUtc = 0;
        reason = null;
        if (string.IsNullOrWhiteSpace(sqlitePath)) return false;
        List<(string path, long markedUtc)> markers = GetRebuildMarkers(sqlitePath);
        if (markers == null)
        {
          // Unlistable = unknown: report a marker rather than claiming there is none.
          markedUtc = long.MaxValue;
          reason = "rebuild markers could not be listed";
          return true;
        }
        if (markers.Count == 0) return false;
        // the newest marker is the one reported
        (string path, long markedUtc) newest = markers[0];
        foreach (var marker in markers) if (marker.markedUtc > newest.markedUtc) newest = marker;
        markedUtc = newest.markedUtc;
        try { reason = File.ReadAllText(newest.path); } catch (Exception ex) { reason = "unreadable marker: " + ex.Message; }
        if (markers.Count > 1) reason += $" (+{markers.Count - 1} more)";
        return true;
      }
      
      /// <summary>
      /// Removes markers older than the rebuild's start; markers written while the rebuild
      /// was already running survive for a second pass.
      /// </summary>
      private static void ClearRebuildMarkersOlderThan(string sqlitePath, long rebuildStartedUtc)
      {
        List<(string path, long markedUtc)> markers = GetRebuildMarkers(sqlitePath);
        if (markers == null) return;
        int cleared = 0;
        foreach (var old in markers)
        {
          // Markers written at or after the rebuild start survive. They may describe changes that
          // the running rebuild did not see.
          if (old.markedUtc >= rebuildStartedUtc) continue;
          try { File.Delete(old.path); cleared++; }
          catch (Exception ex) { Logging.Instance.Warn("Failed to clear forced-rebuild marker '" + old.path + "': " + ex.Message); }
        }
        if (cleared > 0)
          Logging.Instance.Info($"Embedding mirror: {cleared} forced-rebuild marker(s) cleared for '{sqlitePath}'");
      }

      // Deletes a SQLite database file together with its -wal, -shm and -journal sidecars.
      private static void DeleteSqliteFileSet(string path)
      {
        foreach (string candidate in new[] { path, path + "-wal", path + "-shm", path + "-journal" })
        {
          try
          {
            if (File.Exists(candidate)) File.Delete(candidate);
          }
          catch (Exception ex)
          {
            Logging.Instance.Warn("DeleteSqliteFileSet: failed to delete '" + candidate + "': " + ex.Message);
          }
        }
      }

      // Deletes stale ".building-" temp files left behind by an interrupted rebuild.
      private static void CleanupOrphanedBuildingFiles(string sqlitePath)
      {
        try
        {
          string dir = Path.GetDirectoryName(Path.GetFullPath(sqlitePath));
          string nameFilter = Path.GetFileName(sqlitePath) + ".building-";
          if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return;
          foreach (string candidate in Directory.GetFiles(dir, Path.GetFileName(sqlitePath) + ".building-*"))
          {
            if (Path.GetFileName(candidate).StartsWith(nameFilter, StringComparison.OrdinalIgnoreCase))
            {
              try { File.Delete(candidate); } catch (Exception ex) { Logging.Instance.Warn("CleanupOrphanedBuildingFiles: failed to delete '" + candidate + "': " + ex.Message); }
            }
          }
        }
        catch (Exception ex)
        {
          Logging.Instance.Warn("CleanupOrphanedBuildingFiles failed for '" + sqlitePath + "': " + ex.Message);
        }
      }
      
      private void RebuildVecIndex(SQLiteConnection conn)
      {
        string vecPath = ResolveVecExtensionPath();
        if (vecPath == null)
        {
          Logging.Instance.Info("RebuildVecIndex: vec0.dll not found next to the module, vec_items skipped.");
          return;
        }
      
        conn.EnableExtensions(true);
        conn.LoadExtension(vecPath, "sqlite3_vec_init");
        // The extension must be loaded before vec_items can be dropped or created, because it is a
        // vec0 virtual table.
        Exec(conn, "DROP TABLE IF EXISTS vec_items;");
      
        int dimensions = 0;
        using (SQLiteCommand sample = conn.CreateCommand())
        {
          sample.CommandText = $"SELECT {Types.Column.EMBEDDING} FROM {Types.Tables.filedata_embedding} WHERE {Types.Column.EMBEDDING} IS NOT NULL LIMIT 1;";
          // The blob stores one two-byte half-precision value per dimension, so a 768-byte blob
          // gives 384 dimensions.
          if (sample.ExecuteScalar() is byte[] blob) dimensions = blob.Length / 2;
        }
        // When no page has an embedding, vec_items has already been dropped and is not recreated.
        if (dimensions == 0) return;
      
        Exec(conn, $"CREATE VIRTUAL TABLE {VecItemsTable} USING vec0({Types.Column.ID} INTEGER PRIMARY KEY, {Types.Column.EMBEDDING} int8[{dimensions}]);");
      
        using SQLiteCommand read = conn.CreateCommand();
        read.CommandText = $"SELECT {Types.Column.FileDataId}, {Types.Column.EMBEDDING} FROM {Types.Tables.filedata_embedding}";
        using SQLiteTransaction tx = conn.BeginTransaction();
        using SQLiteCommand insert = conn.CreateCommand();
        insert.Transaction = tx;
        insert.CommandText = $"INSERT INTO {VecItemsTable} ({Types.Column.ID}, {Types.Column.EMBEDDING}) VALUES (@id, vec_int8(@emb));";
        SQLiteParameter idParam = insert.CreateParameter(); idParam.ParameterName = "@id"; insert.Parameters.Add(idParam);
        SQLiteParameter embParam = insert.CreateParameter(); embParam.ParameterName = "@emb"; insert.Parameters.Add(embParam);
        insert.Prepare();
      
        using SQLiteDataReader reader = read.ExecuteReader();
        while (reader.Read())
        {
          if (reader.IsDBNull(1)) continue;
          byte[] blob = (byte[])reader.GetValue(1);
          // Rows whose length differs from the first sample are left out of the index, because
          // vec0 requires a fixed dimension.
          if (blob.Length / 2 != dimensions) continue;
          float[] emb = DecodeHalfBlob(blob);
          // Vectors are normalized before int8 quantization, so that each component lies in the
          // unit range the quantizer expects.
          emb = NormalizeCopy(emb);
          idParam.Value = reader.GetInt64(0);
          embParam.Value = QuantizeInt8Unit(emb);
          insert.ExecuteNonQuery();
        }
        tx.Commit();
      }
      
      public bool WriteIncrementalEmbeddings(string sqlitePath, IEnumerable<(long id, byte[] embedding)> rows)
      {
        if (string.IsNullOrWhiteSpace(sqlitePath) || !File.Exists(sqlitePath) || rows == null) return false;
        List<(long id, byte[] embedding)> rowList = new List<(long id, byte[] embedding)>(rows);
        using System.Threading.Mutex mirrorMutex = CreateMirrorMutex(sqlitePath);
        if (!TryAcquireMirrorMutex(mirrorMutex, TimeSpan.Zero, sqlitePath))
        {
          // When another process holds the mutex, the rows are handed to a deferred resync instead
          // of blocking, and true is returned because the change is not lost.
          DeferMirrorResync(sqlitePath, rowList);
          return true;
        }
        try
        {
          // A mirror built from a different database is never written. False here means no resync
          // is queued either.
          if (!IsMirrorOwnedLocked(sqlitePath)) return false;
          if (WriteIncrementalEmbeddingsLocked(sqlitePath, rowList)) return true;
          // A failed write is treated like a busy mirror and is retried through the deferred
          // resync.
          DeferMirrorResync(sqlitePath, rowList);
          return true;
        }
        finally
        {
          mirrorMutex.ReleaseMutex();
        }
      }
      
      private bool WriteIncrementalEmbeddingsLocked(string sqlitePath, List<(long id, byte[] embedding)> rowList)
      {
        const int batchSize = 500;
        try
        {
          using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqlitePath + ";"))
          {
            conn.Open();
            Exec(conn, "PRAGMA journal_mode=WAL;");
            // With synchronous=OFF, a power loss can lose committed writes. The mirror is derived
            // data and can be rebuilt from the source.
            Exec(conn, "PRAGMA synchronous=OFF;");
            bool hasVecItems = TableExists(conn, VecItemsTable);
            string vecPath = null;
            if (hasVecItems)
            {
              vecPath = ResolveVecExtensionPath();
              // Without the extension, only the page table is updated and vec_items goes stale
              // until the next index rebuild.
              if (vecPath == null)
                hasVecItems = false;
              else
              {
                conn.EnableExtensions(true);
                conn.LoadExtension(vecPath, "sqlite3_vec_init");
              }
            }
      
            using SQLiteTransaction tx = conn.BeginTransaction();
            using SQLiteCommand update = conn.CreateCommand();
            using SQLiteCommand deleteVec = hasVecItems ? conn.CreateCommand() : null;
            using SQLiteCommand insertVec = hasVecItems ? conn.CreateCommand() : null;
            update.Transaction = tx;
            update.CommandText = $"INSERT OR REPLACE INTO {Types.Tables.filedata_embedding} ({Types.Column.FileDataId}, {Types.Column.EMBEDDING}) VALUES (@id, @emb);";
            SQLiteParameter idParam = update.CreateParameter();
            idParam.ParameterName = "@id";
            update.Parameters.Add(idParam);
            SQLiteParameter embParam = update.CreateParameter();
            embParam.ParameterName = "@emb";
            update.Parameters.Add(embParam);
            update.Prepare();
      
            DbParameter deleteIdParam = null;
            DbParameter insertIdParam = null;
            DbParameter insertEmbParam = null;
            if (hasVecItems)
            {
              deleteVec.Transaction = tx;
              deleteVec.CommandText = $"DELETE FROM {VecItemsTable} WHERE {Types.Column.ID} = @id;";
              deleteIdParam = deleteVec.CreateParameter();
              deleteIdParam.ParameterName = "@id";
              deleteVec.Parameters.Add(deleteIdParam);
              deleteVec.Prepare();
              insertVec.Transaction = tx;
              insertVec.CommandText = $"INSERT INTO {VecItemsTable} ({Types.Column.ID}, {Types.Column.EMBEDDING}) VALUES (@id, vec_int8(@emb));";
              insertIdParam = insertVec.CreateParameter();
              insertIdParam.ParameterName = "@id";
              insertVec.Parameters.Add(insertIdParam);
              insertEmbParam = insertVec.CreateParameter();
              insertEmbParam.ParameterName = "@emb";
              insertVec.Parameters.Add(insertEmbParam);
              insertVec.Prepare();
            }
      
            for (int start = 0; start < rowList.Count; start += batchSize)
            {
              int count = Math.Min(batchSize, rowList.Count - start);
              for (int i = 0; i < count; i++)
              {
                var row = rowList[start + i];
                // Null or empty embeddings are skipped in both the page table and the index. They
                // never delete an existing entry.
                if (row.embedding == null || row.embedding.Length == 0) continue;
                idParam.Value = row.id;
                embParam.Value = row.embedding;
                update.ExecuteNonQuery();
                if (hasVecItems)
                {
                  float[] emb = NormalizeCopy(DecodeHalfBlob(row.embedding));
                  deleteIdParam.Value = row.id;
                  // The old vector is deleted first, because the vec0 insert is a plain INSERT and
                  // would fail on an id that already exists.
                  deleteVec.ExecuteNonQuery();
                  insertIdParam.Value = row.id;
                  insertEmbParam.Value = QuantizeInt8Unit(emb);
                  insertVec.ExecuteNonQuery();
                }
              }
            }
      
            tx.Commit();
          }
          // The binary cache is updated only after the commit succeeds. If this call throws, the
          // method returns false and the rows are resynced.
          UpdateBinaryCacheIncremental(sqlitePath, rowList);
          return true;
        }
        catch (Exception ex)
        {
          Logging.Instance.Error(ex, "WriteIncrementalEmbeddings failed: " + sqlitePath);
          return false;
        }
      }
      
      public bool DeleteEmbeddingsFromMirror(string sqlitePath, IReadOnlyCollection<long> ids)
      {
        // If the sync fails, the mirror still holds rows that were deleted from the source, so a
        // forced rebuild is marked.
        if (SyncMirrorIdsFromSource(sqlitePath, ids, MirrorDeleteWaitTimeout))
          return true;
        // When ids is null, the marker reason reports 0 deletions.
        MarkMirrorNeedsRebuild(sqlitePath, $"{(ids != null ? ids.Count : 0)} deleted embedding(s) could not be removed from the mirror");
        return false;
      }
    }
  }
